namespace Obbevo.Web.Core
{
	using System;
	using System.Collections.Specialized;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.IO;
	using System.Security;
	using System.Security.Principal;
	using System.Threading;
	using System.Web;
	using System.Web.Configuration;
	using System.Web.UI;
	using Obbevo.Configuration;
	using Obbevo.Core;
	using Obbevo.ExceptionHandling;
	using Obbevo.Security;
	using Obbevo.Web.Text;
	using Obbevo.Web.Core.Properties;

	/// <summary>
	/// Provides the functionality to maintain a common TranslationDictionary
	/// in the Page instances.
	/// </summary>
	public abstract class BasePage : Page
	{
		#region Abstract Properties

		public abstract string IsRequiredErroMessageFormat { get; }
		#endregion

		#region Security and Authenication

		/// <summary>
		/// The security object is intended to encapsulate the logic of 
		/// loading, refreshing and unloading data for the logged in user.
		/// </summary>
		protected abstract IWebSecurity SecurityObject { get; }
		protected abstract bool HasAuthentication { get; }
		protected abstract bool UseLdap { get; }
		public abstract string LdapRootPath { get; }
		public abstract string LdapDomainAndUser { get; }
		public abstract string LdapUserQuery { get; }
		public abstract string LdapUserQueryWithSpace { get; }
		public abstract string LdapFilterforSecurityGroups { get; }
		public abstract string LdapPassword { get; }
		public abstract string LdapNameProperty { get; }
		public abstract string LdapPhoneProperty { get; }
		public abstract int LdapAuthenticationType { get; }
		public abstract bool UseAD { get; }
		public abstract string LdapUserId { get; }
		public abstract string LdapFullUserId { get; }
		public abstract string LdapGroupCategoryName { get; }
		public abstract string LdapGroupName { get; }
		public abstract string LdapGroupMemberName { get; }
		public abstract string LdapGroupMemberUserName { get; }

		/// <summary>
		/// Handle logging user in with the specified login string and perhaps 
		/// method of authentication.
		/// </summary>
		/// <param name="passToLogon">Text to check for login access.</param>
		/// <param name="authenticationMethod">Defines how the passToLogon text will authenticate with our system.</param>
		protected abstract void ProcessLogin(string passToLogon,
											AuthenticationMethod authenticationMethod, bool setNotFoundToUnauthenticated);

		#endregion

		#region Parameters and Configurations

		public abstract IParameters ParameterObject
		{
			get;
		}

		public abstract ITextDatabase TextDatabaseObject
		{
			get;
		}
		public abstract IParameters PersonalizationObject
		{
			get;
		}
		#endregion

		private static object _lock = new object();

		protected BasePage()
		{
			this.Error += new EventHandler(BasePage_Error);
		}

		void BasePage_Error(object sender, System.EventArgs e)
		{
			Global.LogError(Server.GetLastError(), null, this.PageName);
			Server.ClearError();
		}

		#region Globalization and Lookup
		public virtual string PageName
		{
			get { return Global.CurrentPage; }
		}

		private SecureQueryString _qsBuilder;
		public SecureQueryString QSBuilder
		{
			get {
				if (_qsBuilder == null)
					_qsBuilder = new SecureQueryString();

				return _qsBuilder;
			}
		}

		protected void AddQuerystringValue(string key, int value)
		{
			AddQuerystringValue(key, value.ToString(CultureInfo.InvariantCulture));
		}

		protected void AddQuerystringValue(string key, string value)
		{
			this.QSBuilder[key] = value;
		}


		/// <summary>
		/// Gets the specifed querysting value.  If the value doesn't exist, or if the querystring
		/// itself is null, a redirect to error.aspx is made.
		/// </summary>
		protected static void GetItemFromQueryString(ref int item, string key, NameValueCollection qs)
		{
			GetItemFromQueryString(ref item, key, qs, true);
		}



		/// <summary>
		/// Given a nameValueCollection (i.e. from the querystring), get the integer datatype item.
		/// </summary>
		public static void GetItemFromQueryString(ref int item, string key, NameValueCollection qs, bool redirectOnFail)
		{
			if (qs == null)
			{
				if (redirectOnFail)
				{
					redirectToErrorForInvalidQueryString();
				}
				else
				{
					return;
				}
			}
			try
			{
				if (redirectOnFail && qs[key] == null)
				{
					redirectToErrorForInvalidQueryString();
				}

				if (qs[key] != null)
				{
					item = Obbevo.Core.Utilities.GetInt(qs[key]);
				}
			}
			catch (FormatException)
			{
				if (redirectOnFail)
				{
					redirectToErrorForInvalidQueryString();
				}
			}
			catch (NullReferenceException)
			{
				if (redirectOnFail)
				{
					redirectToErrorForInvalidQueryString();
				}
			}
			catch (InvalidCastException)
			{
				if (redirectOnFail)
				{
					redirectToErrorForInvalidQueryString();
				}
			}
		}

		/// <summary>
		/// Given a nameValueCollection (i.e. from the querystring), get the DateTime datatype item.
		/// </summary>
		public static void GetItemFromQueryString(ref DateTime item, string key, NameValueCollection qs, bool redirectOnFail)
		{
			if (qs == null)
			{
				throw new ArgumentNullException("qs", Resources.NameValueCollectionCantBeNull);
			}
			try
			{
				if (redirectOnFail && qs[key] == null)
				{
					redirectToErrorForInvalidQueryString();
				}

				if (qs[key] != null)
				{
					item = Obbevo.Core.Utilities.GetLocalizedDate(qs[key]);
				}
			}
			catch (FormatException)
			{
				if (redirectOnFail)
				{
					redirectToErrorForInvalidQueryString();
				}
			}
			catch (NullReferenceException)
			{
				if (redirectOnFail)
				{
					redirectToErrorForInvalidQueryString();
				}
			}
			catch (InvalidCastException)
			{
				if (redirectOnFail)
				{
					redirectToErrorForInvalidQueryString();
				}
			}
		}

		/// <summary>
		/// Given a nameValueCollection (i.e. from the querystring), get the string datatype item.
		/// </summary>
		public static string GetItemFromQueryString(string key, NameValueCollection qs, bool redirectOnFail)
		{
			if (qs == null)
			{
				throw new ArgumentNullException("qs", Resources.NameValueCollectionCantBeNull);
			}
			try
			{
				if (redirectOnFail && qs[key] == null)
				{
					redirectToErrorForInvalidQueryString();
				}
				return qs[key];
			}
			catch (NullReferenceException)
			{
				if (redirectOnFail)
				{
					redirectToErrorForInvalidQueryString();
				}
				return null;
			}
		}

		private static void redirectToErrorForInvalidQueryString()
		{
			Utilities.RedirectToExpectedError("MissingOrInvalidExpectedQuerystring");
		}

		#endregion

		#region Overridden Page Methods

		/// <summary>
		/// Initialize the Page object.
		/// </summary>
		protected override void OnPreInit(EventArgs e)
		{
			if (Cache["TranslationDictionaries"] == null)
			{
				// build new dic's and cache it.
				Dictionary<string, StringDictionary> oTemp = new Dictionary<string, StringDictionary>();
				try
				{
					// load the translations and store them in the cache...
					DataTable oTrans = TextDatabaseObject.GetTranslations;
					for (int i = 0; i < oTrans.Rows.Count; i++)
					{
						string key = oTrans.Rows[i][0].ToString();
						string culture = oTrans.Rows[i][2].ToString();
						string value = oTrans.Rows[i][1].ToString();
						if (!(oTemp.ContainsKey(culture)))
						{
							lock (BasePage._lock)
							{
								if (!(oTemp.ContainsKey(culture)))
								{
									// this uses our shared global lock.
									oTemp.Add(culture, new StringDictionary());
								}
							}
						}
						if (!(oTemp[culture].ContainsKey(key)))
						{
							lock (BasePage._lock)
							{
								if (!(oTemp[culture].ContainsKey(key)))
								{
									// this uses our shared global lock.
									oTemp[culture].Add(key, value);
								}
							}
						}
					}
				}
					// intended for deployment problems
				catch (Exception ex)
				{
					ExceptionPrep.LogError(ex, "Loading Translation Dictionary");
				}

				Cache.Add("TranslationDictionaries", oTemp, null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromHours(12), System.Web.Caching.CacheItemPriority.NotRemovable, null);
			}

			if (Request.Browser.Browser.ToLowerInvariant().IndexOf("safari") >= 0)
			{
				this.Page.ClientTarget = "uplevel";
			}

			string pagename = Global.CurrentPage;
			if (StringComparer.OrdinalIgnoreCase.Compare(pagename, "Error.aspx") == 0)
			{
				return;
			}


			if (HasAuthentication)
			{
				string userName = HttpContext.Current.User.Identity.Name;
				try
				{
					try
					{
						// Note: We need to restore the security object while all the page logic is dealing with it.
						BaseWebIdentity obbevoUser = SecurityObject.EmptyIdentity;
						if (Session["ObbevoUser"] != null && Session["ObbevoUser"] is BaseWebIdentity)
						{
							obbevoUser = (BaseWebIdentity)Session["ObbevoUser"];
							if (Global.PreformWindowsAuthentication)
							{
								obbevoUser.Authentication = AuthenticationMethod.WindowsAuthentication;
							}
							SetPrincipal(obbevoUser);
						}
						else if (Global.PreformWindowsAuthentication)
						{
							processWindowsLogin(userName);
						}
						else
						{
							setUserToUnauthenticated();
						}
					}
						// something DB related
					catch (Exception ex)
					{
						Global.LogError(ex, null, "Inner Authentication try on PreInit in global base.");
						return;
					}
				}
					// something web config related
				catch (Exception ex)
				{
					Global.LogError(ex, null, "Caught during PreInit on global base.");
					return;
				}
			}

			// just in case... this should be caught earlier.
			if (Session["ObbevoUser"] == null)
			{
				setUserToUnauthenticated();
			}
			else
			{
				SetPrincipal((BaseWebIdentity)this.Session["ObbevoUser"]);
			}

			base.OnPreInit(e);
		}

		#endregion

		#region Helpers
		public string GetScriptCallbackEventReference(string args, string ctx)
		{
			return Page.ClientScript.GetCallbackEventReference(this, "'" + args + "'",
															"Obbevo.handleCallback", "'" + ctx + "'",
															"Obbevo.errorCallback", true);
		}

		/// <summary>
		/// Gets the literal text associated with a control's html rendering.
		/// </summary>
		/// <param name="controlToRender"></param>
		/// <returns></returns>
		public static string RenderContentsOfControl(Control controlToRender)
		{
			if (controlToRender == null)
			{
				throw new ArgumentNullException("controlToRender", Resources.CantRenderNullControl);
			}
			using (StringWriter sw = new StringWriter(CultureInfo.CurrentCulture))
			{
				HtmlTextWriter writer = new HtmlTextWriter(sw);
				controlToRender.RenderControl(writer);
				writer.Flush();
				return sw.ToString();
			}
		}

		#endregion

		#region Windows Authentication

		private bool ignoreWindowsAuthentication
		{
			get
			{
				bool ignoreWindowsAuth;
				bool.TryParse(WebConfigurationManager.AppSettings["IgnoreWindowsAuthentication"], out ignoreWindowsAuth);
				return ignoreWindowsAuth;
			}
		}

		private void processWindowsLogin(string name)
		{
			if (ignoreWindowsAuthentication || !HasAuthentication)
			{
				setUserToUnauthenticated();
				return;
			}

			ProcessLogin(name, AuthenticationMethod.WindowsAuthentication, true);
		}
		#endregion

		#region Ajax Callback

		/// <summary>
		/// Take the javascript-delimited json string and load the values out of it.
		/// This function could be overridden to provide more type control.. but for now
		/// just call the base to set basic values with JsonReader-compatible items
		/// in them.
		/// </summary>
		public virtual void LoadCallbackArguments(string jsonString, Dictionary<string, object> callbackDictionary)
		{
			using (Newtonsoft.Json.JsonTextReader jsonReader = new Newtonsoft.Json.JsonTextReader(new StringReader(jsonString)) { DateParseHandling = Newtonsoft.Json.DateParseHandling.None })
			{
				if (jsonReader.Read())
				{
					while (jsonReader.Read())
					{
						if (jsonReader.TokenType == Newtonsoft.Json.JsonToken.EndObject) // } encountered.
						{
							return;
						}
						string key = jsonReader.Value.ToString();
						jsonReader.Read();
						object value = jsonReader.Value;
						callbackDictionary.Add(key, value);
					}
				}
			}
		}
		#endregion

		#region Portal Validation
		protected bool PortalValidated
		{
			get
			{
				bool portalValidated;
				bool.TryParse(WebConfigurationManager.AppSettings["PortalAuthLockdown"], out portalValidated);
				return (!portalValidated || (StringComparer.OrdinalIgnoreCase.Compare(Global.CurrentPage, "PortalAuth.aspx") == 0 && ValidateFromPortal()));
			}
		}

		/// <summary>
		/// Virtual so that derived pages can impose their own validation, e.g. on thresholds or source IP.
		///
		/// The functionality, thus far, is that if you access the portalAuth.aspx, you agree to be authenticated.
		/// </summary>
		public virtual bool ValidateFromPortal()
		{
			return true;
		}
		#endregion
		protected void setUserToUnauthenticated()
		{
			try
			{
				SetPrincipal(SecurityObject.UnauthenticatedIdentity);
			}
				// If we can't set the user to Unauthenticated, WCF likely went down.
			catch (Exception ex)
			{
				ExceptionPrep.LogError(ex, "Set User To Unauthenticated");
			}
		}

		/// <summary>
		/// Looks up the login in the given source and logs the user in with portal authentication.
		/// </summary>
		/// <remarks>
		/// If Portal Validation is enabled for the global, AND we hit another asp page besides
		/// portalAuth.aspx...then PortalValidated will be false and all this work has
		/// no impact whatsoever.
		/// </remarks>
		protected void PreformPortalAuthentication(PortalAuthenticationMethod searchIn, string searchFor, string cookieKey)
		{
			if (PortalValidated)
			{
				string login = null;

				switch (searchIn)
				{
					case PortalAuthenticationMethod.ServerVariable :
						if (this.Request.ServerVariables[searchFor] != null)
							login = this.Request.ServerVariables[searchFor];
						else if (this.Request.Headers[searchFor] != null)
							login = this.Request.Headers[searchFor];
						break;

					case PortalAuthenticationMethod.Session :
						if (this.Session[searchFor] != null)
							login = this.Session[searchFor].ToString();
						break;

					case PortalAuthenticationMethod.Querystring :
						if (this.Request.QueryString[searchFor] != null)
							login = this.Request.QueryString[searchFor];
						break;

					case PortalAuthenticationMethod.Form :
						if (this.Request.Form[searchFor] != null)
							login = this.Request.Form[searchFor];
						break;

					case PortalAuthenticationMethod.Cookie :
						if (this.Request.Cookies[searchFor] != null)
						{
							HttpCookie cookie = this.Request.Cookies[searchFor];
							login = cookie.Values[cookieKey];
							if (string.IsNullOrEmpty(login))
								login = cookie.Value;
						}
						break;
				}

				if (!string.IsNullOrEmpty(login))
				{
					ProcessLogin(login, AuthenticationMethod.PortalAuthentication, false);
				}
			}
		}

		#region User Management
		/// <summary>
		/// Assigns an externally-constructed principal to this request context.
		/// </summary>
		public void SetPrincipal(BaseWebIdentity id)
		{
			ObbevoPrincipal obbevoPrincipal = SecurityObject.LoadIdentity(id);

			// set our thread of execution to be resolved with this principal...
			HttpContext.Current.User = obbevoPrincipal;
			Thread.CurrentPrincipal = obbevoPrincipal;

			// prevent unauthenticated users (say, suddenly logged out?)
			// from overwriting their last known good session.. don't know when
			// session will be cleared/logged out so don't want a user suddenly 
			// to be unauthenticated due to a page suddenly reverting to 
			// unauth... this only flags users in when they've previously
			// authenticated...
			if (id.UserId > 0)
			{
				HttpContext.Current.Session["ObbevoUser"] = id;
			}
		}
		#endregion

		#region Set Page Title Functionality
		public void SetDefaultHelpLookupKey(string key)
		{
			BaseMasterPage obbevoMaster = this.Master as BaseMasterPage;
			if (obbevoMaster != null && string.IsNullOrEmpty(obbevoMaster.DefaultHelpLookupKey))
			{
				obbevoMaster.DefaultHelpLookupKey = key;
			}
		}
		#endregion
	}
}
