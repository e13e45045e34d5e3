using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.Security;
using Obbevo.ExceptionHandling;
using System.Security.Principal;
using System.Web.Configuration;
using Obbevo.Web.Core.Properties;

namespace Obbevo.Web.Core
{
	public class Global : System.Web.HttpApplication
	{

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{
			try
			{
				//Open IWP needs a sessionID passed to EMS because it does not support cookies (it's an iFrame).
				String SessionToken = "ASPSESSID";
				String RealSessionToken = "ASP.NET_SESSIONID";
				
				//We only care to do something about the Upload Handler for then next step.
				if (Context.Request.Url.ToString().EndsWith("UploadHandler.ashx"))
				{
					//Check to see if the collection contains the key.
					if (Context.Request[SessionToken] != null)
					{
						UpdateCookie(RealSessionToken, Context.Request[SessionToken]);
					}
				}
			}
			catch (Exception)
			{
				Response.StatusCode = 500;
				Response.Write("Error Initializing Session");
			}
		}

		private void UpdateCookie( String cookie_name, String cookie_value) 
		{
			HttpCookie httpCookie = HttpContext.Current.Request.Cookies.Get(cookie_name);
			if (httpCookie==null)
			{
				httpCookie = new HttpCookie(cookie_name);
				HttpContext.Current.Request.Cookies.Add(httpCookie);
			}
			httpCookie.Value = cookie_value;
			HttpContext.Current.Request.Cookies.Set(httpCookie);
		}

		private void Application_Error(Object sender, EventArgs e)
		{
			if (LogError(Server.GetLastError(), null, "Global.asax"))
			{
				Server.ClearError();
			}
		}

		/// <summary>
		/// Logs any errors that pass through the passed into Global.asax.cs.
		/// </summary>
		/// <param name="error">The thrown exception.</param>
		/// <param name="errorCode">The code to pass to UrlErrorPage.</param>
		/// <param name="caughtBy">Object name the caused the handling.</param>
		/// <returns><see langword="true"/> to kill the code after log; <see langword="false"/> to continue and throw the message.</returns>
		public static bool LogError(Exception error, String errorCode, string caughtBy)
		{
			NameValueCollection nvc = new NameValueCollection();
			string logEntry;
			string displayError;

			try
			{
				Uri referrer = HttpContext.Current.Request.UrlReferrer;
				nvc.Add("Referrer", referrer.ToString());
			}
			catch
			{
				nvc.Add("Referrer", "Error trying to get it");
			}

			logEntry = ExceptionPrep.LogError(error, caughtBy, "", nvc);
			displayError = WebConfigurationManager.AppSettings[Constants.WebConfigKeys.ShowErrorInfo];

			if (displayError != null && StringComparer.OrdinalIgnoreCase.Compare(displayError, "true") == 0)
			{
				logEntry = logEntry.Replace(Environment.NewLine, "<br />");
				HttpContext.Current.Response.Write(logEntry);
			}
			else if (HttpContext.Current.Session != null)
			{
				if (HttpContext.Current.Session[Constants.ApplicationAndSessionTokens.ShowErrorInfo] != null)
				{
					logEntry = logEntry.Replace(Environment.NewLine, "<br />");
					HttpContext.Current.Response.Write(logEntry);
				}
				else
				{
					if (!Global.PageSuppressesRedirect)
					{
						Utilities.RedirectToError(errorCode, false);
					}
				}
			}
			else if (!Global.PageSuppressesRedirect)
			{
				Utilities.RedirectToError(errorCode, false);
			}
			else if (Global.PageSuppressesRedirect && error.GetType() == typeof(HttpException) && ((HttpException)error).GetHttpCode() == 404)
			{
				// Send back a proper 404 status so that the browser can know that this is a file not found error.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets a value indicating whether [page suppresses redirect].
		/// </summary>
		/// <value><c>true</c> if [page suppresses redirect]; otherwise, <c>false</c>.</value>
		public static bool PageSuppressesRedirect
		{
			get
			{
				String currentPage = CurrentPage;
				
				for (var i = 0; i < _safePages.Length; i++)
				{
					if (StringComparer.OrdinalIgnoreCase.Compare(currentPage, _safePages[i]) == 0)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Gets the current page.
		/// </summary>
		/// <value>The current page.</value>
		public static String CurrentPage
		{
			get
			{
				return VirtualPathUtility.GetFileName(HttpContext.Current.Request.Path);
			}
		}

		private void WindowsAuthentication_OnAuthenticate(object source, WindowsAuthenticationEventArgs e)
		{
			if (e == null)
			{
				throw new ArgumentNullException("e", Resources.WindowsAuthenticationEventArgs);
			}
			if (!e.Identity.IsAnonymous && e.Identity.Name.Length > 0)
			{
				Global.PreformWindowsAuthentication = true;
			}
			else
			{
				Global.PreformWindowsAuthentication = false;
			}
		}

		protected void Application_AuthorizeRequest(object sender, EventArgs e)
		{
			if (User.Identity.IsAuthenticated)
			{
				if (User.Identity is System.Security.Principal.WindowsIdentity)
				{
					// if we're using windows authentication...
					PreformWindowsAuthentication = true;
					
				}
			}
		}

		private static bool _preformWindowsAuthentication;

		/// <summary>
		/// Gets a value indicating whether this <see cref="Global"/> is Windows authenticated.
		/// </summary>
		/// <value><see langword="true"/> if Windows authenticated; otherwise, <see langword="false"/>.</value>
		public static bool PreformWindowsAuthentication
		{
			get
			{
				return _preformWindowsAuthentication;
			}
			set
			{
				_preformWindowsAuthentication = value;
			}
		}

		private void Application_EndRequest(object sender, EventArgs e)
		{
			if (this.Request.IsSecureConnection)
			{
				if (this.Response.Cookies.Count > 0)
				{
					foreach (String key in this.Response.Cookies.AllKeys)
					{
						if (key.ToLowerInvariant() == "asp.net_sessionid")
						{
							this.Response.Cookies[key].Secure = true;
						}
					}
				}
			}
		}

		private static readonly String[] _safePages = new String[]{Constants.Pages.Error, Constants.Pages.ExpectedError};

		public Global()
		{
		}
	}
}
