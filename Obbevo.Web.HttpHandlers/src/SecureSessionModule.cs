/*
 * Binds the ASP.NET session cookie to the client by appending an HMAC-SHA1 of the session id, the
 * first two parts of the client address and the user agent. On EndRequest the MAC is appended to
 * any outgoing session cookie. On BeginRequest an incoming cookie is split, its MAC is recomputed
 * and compared, and the value is cut back to the bare id. The key comes from the SessionKey app
 * setting and is held in a static field shared by every module instance; without it, both handlers
 * do nothing.
 */
#region Using Statements

using System;
using System.Web;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;
using System.Web.Configuration;

#endregion

namespace Obbevo.Web.HttpHandlers {
	/// <summary>
	/// SecureSessionModule
	/// </summary>
	public class SecureSessionModule : IHttpModule {
		#region Private Constants and static's

		private static string _validationKey;

		#endregion

		#region Constructor

		public SecureSessionModule() {
		}

		#endregion

		#region IHttpModule Members

		public void Init(HttpApplication context) {

			if(_validationKey == null) {
				_validationKey = getValidationKey();
			}

			context.BeginRequest += new System.EventHandler(this.onBeginRequest);
			context.EndRequest   += new System.EventHandler(this.onEndRequest);
		}
		public void Dispose() {
		}

		#endregion

		#region Private Methods

		private void onBeginRequest(object sender, EventArgs e) {
			if(_validationKey == null)
				return;

			HttpApplication app = (HttpApplication) sender;
			HttpRequest request = app.Request;
			HttpCookie session = getCookie(request, "ASP.NET_SessionId");

			if(session != null) {
				// A valid value is 24 id characters plus a 28-character Base64 MAC of the 20-byte
				// hash, 52 in all. A value shorter than the id alone is rejected at once.
				if(session.Value.Length < 24) {
					throw new InvalidSessionException(Resources.AttemptedSessionSpoofing);
				}

				string id = session.Value.Substring(0, 24);

				string mac = session.Value.Substring(24);

				string mac2 = getSessionIdMac(id, request.UserHostAddress, request.UserAgent, _validationKey);

				if(string.CompareOrdinal(mac, mac2) != 0)
					throw new InvalidSessionException(Resources.AttemptedSessionSpoofing);

				// Resetting the value to the bare id lets later code in the request read the
				// session id without the MAC.
				session.Value = id;
			}
		}

		private void onEndRequest(object sender, EventArgs e) {
			if(_validationKey == null)
				return;

			HttpApplication app   = sender as HttpApplication;
			HttpRequest     request = app.Request;
			HttpCookie      session = getCookie(app.Response, "ASP.NET_SessionId");

			if(session != null)	{
				// The outgoing cookie holds the bare id here, so this MAC matches what
				// onBeginRequest rebuilds while the address prefix and agent stay the same.
				session.Value += getSessionIdMac(session.Value, request.UserHostAddress, request.UserAgent, _validationKey);
			}
		}

		private string getValidationKey() {
			return WebConfigurationManager.AppSettings["SessionKey"];
		}

		private static HttpCookie getCookie(HttpRequest request, string name) {
			return findCookie(request.Cookies, name);
		}

		private static HttpCookie getCookie(HttpResponse response, string name) {
			return findCookie(response.Cookies, name);
		}

		private static HttpCookie findCookie(HttpCookieCollection cookies, string name){
			int count = cookies.Count;
			for (int i = 0; i < count; i++) {
				// A case-insensitive linear scan in which the first matching cookie wins; null
				// means there is none.
				if (string.Compare(cookies[i].Name, name, true, CultureInfo.InvariantCulture) == 0)
				{
					return cookies[i];
				}
			}
			return null;
		}

		private static string getSessionIdMac(string id, string ip, string agent, string key) {
			StringBuilder sb1 = new StringBuilder(id, 512);

			int secondDot = ip.IndexOf('.', ip.IndexOf('.') + 1);
			sb1.Append(secondDot >= 0 ? ip.Substring(0, secondDot) : ip);
			sb1.Append(agent);

			using(HMACSHA1 sha1 = new HMACSHA1(Encoding.UTF8.GetBytes(key))) {
				return Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(sb1.ToString())));
			}
		}

		#endregion
	}
}
