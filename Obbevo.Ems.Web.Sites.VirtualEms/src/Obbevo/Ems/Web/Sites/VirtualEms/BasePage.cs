/*
 * Serves as the shared base for this site's ASP.NET Web Forms pages, adding security,
 * configuration and client-script setup to every page that derives from it. On PreInit it rejects
 * postbacks whose event or view-state fields contain angle brackets, checks the license, version
 * and host-based database on first GET requests, runs portal authentication when the session has
 * no user, and applies the master page and theme. OnLoad then enforces account-state and role
 * redirects, writes localized client variables, holiday data and the callback hook, and issues or
 * checks the per-session CSRF token. Client callbacks pass through RaiseCallbackEvent, which fills
 * _callbackParameters and validates the token; the first non-empty _callbackResult wins and is
 * what GetCallbackResult returns. Holidays and tooltip fields are cached per database in the
 * ASP.NET cache, and JSON replies are assembled with the BuildJsonPair helpers.
 */
using System;
using System.Data;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Obbevo.Configuration;
using Obbevo.Data;
using Obbevo.Ems.Web.Sites.VirtualEms.Personalization;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Ems.WebText;
using Obbevo.License;
using Obbevo.Security;
using Obbevo.Web.Core;
using Obbevo.Web.Text;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    /// <summary>
    /// Implements ICallbackEventHandler so derived pages answer client callbacks through
    /// RaiseCallbackEvent and GetCallbackResult, sharing the token check and error formatting
    /// defined here.
    /// </summary>
    public class BasePage : Obbevo.Web.Core.BasePage, System.Web.UI.ICallbackEventHandler
    {
        /// <summary>
        /// Text sent back for the current callback. DidSessionTimeout and ValidateCSRFToken set it
        /// when they end a callback early, and a non-empty value makes ValidateCSRFToken return at
        /// once and ProcessCallback report false.
        /// </summary>
        protected string _callbackResult;

        #region Private Memebers
        /// <summary>
        /// One helper per page instance; it supplies CurrentLicense and the checkLicense call used
        /// by PreInit and HasAuthentication.
        /// </summary>
        readonly BasePageUtilities _basePageUtils = new BasePageUtilities();
        /// <summary>
        /// True only while no result has been written. A derived callback handler can test it after
        /// the base RaiseCallbackEvent: false means a timeout or token error is already in
        /// _callbackResult and should be returned unchanged.
        /// </summary>
        protected virtual bool ProcessCallback { get { return string.IsNullOrEmpty(_callbackResult); } }
        /// <summary>
        /// Roles a derived page may add; an empty collection means OnLoad skips the role check
        /// entirely.
        /// </summary>
        readonly System.Collections.ObjectModel.Collection<VemsRoles> _allowedRoles = new System.Collections.ObjectModel.Collection<VemsRoles>();


        /// <summary>
        /// Created lazily by PamService and kept for the rest of the page's life; stays null when
        /// the configured URL does not qualify or creation threw.
        /// </summary>
        private Service.PlanAMeeting.Service _pam;

        /// <summary>
        /// -1 means the referenced assemblies have not been scanned yet. If the license assembly is
        /// never found the value stays -1, so every later read scans again.
        /// </summary>
        private int _serverVersionFromLicenseDll = -1;
        private int _serverMinorVersionFromLicenseDll;

        /// <summary>
        /// Decrypted query string, read once from Utilities.DecryptedQueryString on first access
        /// through tempQs.
        /// </summary>
        private System.Collections.Specialized.NameValueCollection _tempQs;
        /// <summary>
        /// Taken from HttpContext.Current when the page is constructed, so a page can only be
        /// created inside a request.
        /// </summary>
        private readonly System.Web.Caching.Cache _cache = System.Web.HttpContext.Current.Cache;
        /// <summary>
        /// Together with the two fields below, created on first use by the matching override
        /// property and reused for the rest of the request.
        /// </summary>
        private Configuration.ParameterUtility _parameterObject;
        private Personalization.PersonalizationUtility _personalizationObject;
        private EmsTextDatabase _textDatabaseObject;

        /// <summary>
        /// Filled from the Holidays table the first time EmsHolidays is read while the collection
        /// is empty.
        /// </summary>
        private readonly Obbevo.Ems.Facilities.HolidaysCollection _emsHolidays = new Obbevo.Ems.Facilities.HolidaysCollection();
        /// <summary>
        /// Filled by LoadCallbackArguments in RaiseCallbackEvent. ValidateCSRFToken reads the
        /// "obbevoCSRFToken" and "router" keys from it, and HandleCallbackError logs every entry.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, object> _callbackParameters = new System.Collections.Generic.Dictionary<string, object>();
        #endregion

        public BasePage()
        {
            // Subscribing in the constructor means every derived page runs BasePage_PreInit
            // without having to override OnPreInit or call a base method.
            this.PreInit += new EventHandler(BasePage_PreInit);
        }
        #region Public Properties
        /// <summary>
        /// Returns the live collection, so a derived page adds roles to it before OnLoad runs;
        /// OnLoad redirects to NoPageAccess when it is non-empty and the principal holds none of
        /// the roles.
        /// </summary>
        public System.Collections.ObjectModel.Collection<VemsRoles> AllowedRoles { get { return _allowedRoles; } }
        /// <summary>
        /// Default property value if false, CSRF value generated on GET requests. PopWindows and classes implementing IExternalRequestHandler are always set to true
        /// </summary>
        public bool SuppressCSRFToken { get; set; }

        /// <summary>
        /// Signed-in users (id above zero) never see the captcha. Guests see it unless the
        /// disableCaptcha setting equals "true" in any letter case; a missing setting counts as
        /// empty, so the captcha shows. Example: userId -1 with the setting "TRUE" gives false.
        /// </summary>
        public static bool IsCaptchaVisible(int userId)
        {
            if (userId > 0)
                return false;
            return !String.Equals("true", System.Configuration.ConfigurationManager.AppSettings["disableCaptcha"] ?? string.Empty, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Only sites with a reserve license can be treated as mobile, and a session value
        /// MobileUseFull that converts to true forces the full site.
        /// </summary>
        public bool IsMobileBrowser
        {
            get
            {
                if (this.License.HasReserveLicense)
                {
                    if (this.Session["MobileUseFull"] != null && Obbevo.Core.Utilities.GetBool(this.Session["MobileUseFull"]))
                    {
                        return false;
                    }
                    // The agent is lowercased but the list entries are not, so an entry only
                    // matches if it is written in lowercase; a match is a plain substring test,
                    // e.g. "iphone|android" matches any agent containing "android".
                    var ua = this.Request.UserAgent.ToLower();
                    var mobileList = Obbevo.Ems.Configuration.EmsParameters.MobileDevicesList;
                    if (!string.IsNullOrEmpty(mobileList))
                    {
                        var list = mobileList.Split('|');
                        for (var i = 0; i < list.Length; i++)
                        {
                            if (ua.Contains(list[i]))
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Builds a throwaway guest identity and principal to test the role, leaving the current
        /// request's user untouched; the result therefore reflects the unauthenticated role setup,
        /// not the caller.
        /// </summary>
        public static bool IsAvailableToGuest(VemsRoles role)
        {
            var vi = new VirtualIdentity();
            VirtualSecurity.SetForUnauthenticated(vi);
            ObbevoPrincipal tempUser = new ObbevoPrincipal(vi);
            return tempUser.IsInRole(role);
        }

        /// <summary>
        /// The loginOverrideUrl app setting when it is present and non-empty, otherwise
        /// "Default.aspx"; used as the redirect target on a session timeout.
        /// </summary>
        public string LoginUrl
        {
            get
            {
                return string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["loginOverrideUrl"]) ? "Default.aspx" : System.Configuration.ConfigurationManager.AppSettings["loginOverrideUrl"];
            }
        }
        /// <summary>
        /// JSON built by JsonBuilder from the timeout message; DidSessionTimeout hands it to the
        /// client as the callback result so the client script can send the user to the login page.
        /// </summary>
        public string TimeoutRedirect { get { return Obbevo.Web.Core.JsonBuilder.ToTimeoutString(global::Resources.Messages.YourSessionTimedOut); } }

        /// <summary>
        /// Produces an object with success "0" and the session-timed-out message; only the first
        /// pair passes includeComma true, so the second pair follows it as the last member.
        /// ValidateCSRFToken returns this when the session holds no token.
        /// </summary>
        public string SessionTimeoutJsonString
        {
            get
            {
                System.Text.StringBuilder response = new System.Text.StringBuilder();
                response.Append("{");
                response.Append(BuildJsonPair("success", "0", true));
                response.Append(BuildJsonPair("msg", global::Resources.Messages.SessionTimedOut, false));
                response.Append("}");
                return response.ToString();
            }
        }
        /// <summary>
        /// Each read returns a fresh builder already holding "{" and the success "1" pair. The
        /// caller appends further pairs and must finish with CloseJsonSB to get valid JSON.
        /// </summary>
        public StringBuilder JsonSB
        {
            get
            {
                var response = new StringBuilder();
                response.Append("{");
                BuildJsonPair("success", "1", response);
                return response;
            }
        }
        /// <summary>
        /// True when the showErrorInfo app setting is "true" in any case, or when the session has
        /// any value under ShowErrorInfo (even "false"). HandleCallbackError then returns the full
        /// exception text instead of a user message.
        /// </summary>
        public bool ShowErrorInfo
        {
            get
            {
                string showError = System.Configuration.ConfigurationManager.AppSettings["showErrorInfo"];
                if (!string.IsNullOrEmpty(showError) && String.Equals("true", showError, StringComparison.InvariantCultureIgnoreCase))
                    return true;
                if (Session["ShowErrorInfo"] != null)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns a configured PlanAMeeting client or null, so callers must check for null.
        /// Authentication type 1 uses the process's default credentials, type 2 builds a
        /// NetworkCredential with the TripleDES-decrypted password, and any other value leaves the
        /// credentials unset. Any exception during setup discards the client and yields null.
        /// </summary>
        public Service.PlanAMeeting.Service PamService
        {
            get
            {
                try
                {
                    // IndexOf must be above zero, so "service.asmx" has to appear after the first
                    // character; an URL without it gives -1 and no client is created, and this
                    // test repeats on every read while _pam is null.
                    if (_pam == null && Obbevo.Ems.Configuration.EmsParameters.PamWebServiceUrl.IndexOf("service.asmx", StringComparison.InvariantCultureIgnoreCase) > 0)
                    {
                        _pam = new Service.PlanAMeeting.Service();
                        switch (Obbevo.Ems.Configuration.EmsParameters.PamSerivceAuthType)
                        {
                            case 1:
                                _pam.UseDefaultCredentials = true;
                                break;
                            case 2:
                                _pam.Credentials = new System.Net.NetworkCredential(Obbevo.Ems.Configuration.EmsParameters.PamCallingUser, Obbevo.Security.PasswordHelper.TripleDESDecrypt(Configuration.EmsParameters.PamCallingUserPwd));
                                break;
                        }
                        _pam.Url = Obbevo.Ems.Configuration.EmsParameters.PamWebServiceUrl;
                    }
                }
                catch
                {
                    _pam = null;
                }
                return _pam;
            }
        }
        #endregion

        #region Private Properties

        /// <summary>
        /// Lazy wrapper so the query string is decrypted at most once per page instance.
        /// </summary>
        private System.Collections.Specialized.NameValueCollection tempQs
        {
            get
            {
                if (_tempQs == null)
                {
                    _tempQs = Obbevo.Web.Core.Utilities.DecryptedQueryString;
                }
                return _tempQs;
            }
        }

        /// <summary>
        /// Gives the major and minor version of the referenced license assembly as a new
        /// two-element array on every read. Example: a reference to version 7.3 yields {7, 3}; if
        /// no such reference exists the result is {-1, 0}.
        /// </summary>
        private int[] serverVersionFromLicenseDll
        {
            get
            {
                if (_serverVersionFromLicenseDll == -1)
                {
                    var referencedAssemblies = System.Reflection.Assembly.GetExecutingAssembly().GetReferencedAssemblies();
                    int i;
                    int size = referencedAssemblies.Length;
                    for (i = 0; i < size; i++)
                    {
                        var assembly = referencedAssemblies[i];
                        // StartsWith is a quick case-sensitive prefilter; the exact name test that
                        // follows ignores case.
                        if (assembly.Name.StartsWith("Obbevo") && string.Equals("Obbevo.Ems.License", assembly.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            _serverVersionFromLicenseDll = assembly.Version.Major;
                            _serverMinorVersionFromLicenseDll = assembly.Version.Minor;
                            break;
                        }
                    }
                }
                return new System.Collections.Generic.List<int> { _serverVersionFromLicenseDll, _serverMinorVersionFromLicenseDll }.ToArray();
            }
        }
        #endregion

        #region Protected Properties
        /// <summary>
        /// Comes from the helper, so License reflects whatever checkLicense last loaded.
        /// </summary>
        public Ems.License.EmsLicense License { get { return _basePageUtils.CurrentLicense; } }
        public override string IsRequiredErroMessageFormat { get { return Resources.Messages.IsRequiredFormat; } }

        /// <summary>
        /// The cache key starts with the active database info, so each database has its own holiday
        /// table. Entries use a four-hour sliding expiry, and the returned DataTable is the shared
        /// cached instance, so callers should not change it.
        /// </summary>
        protected DataTable Holidays
        {
            get
            {
                DataTable toBeFilled = null;
                string key = DatabaseFactory.ActiveDbInfo() + Constants.CacheKeys.Holidays;
                if (_cache[key] == null)
                {
                    toBeFilled = Obbevo.Ems.Configuration.EmsConfigurationDb.GetHolidays();
                    // Cache.Add leaves an existing entry in place, so if another request stored
                    // the table first this one still returns the table it just loaded.
                    _cache.Add(key, toBeFilled, null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromHours(4), System.Web.Caching.CacheItemPriority.Normal, null);
                }
                else
                {
                    toBeFilled = (DataTable)_cache[key];
                }
                return toBeFilled;
            }
        }

        /// <summary>
        /// Loads once per page from Holidays; if the table has no rows the collection stays empty
        /// and the load is repeated on each read.
        /// </summary>
        public Obbevo.Ems.Facilities.HolidaysCollection EmsHolidays
        {
            get
            {
                if (_emsHolidays.Count == 0)
                {
                    _emsHolidays.LoadCollectionFromTable(Holidays);
                }
                return _emsHolidays;
            }
        }

        /// <summary>
        /// Names in the FieldName column of SecurityDatabase.ToolTipFields, cached per database and
        /// web template, so users on different templates get separate lists. The cached List is
        /// shared across requests.
        /// </summary>
        public System.Collections.Generic.List<string> ToolTipFields
        {
            get
            {
                // The template id is formatted with the invariant culture so the key does not
                // change with the user's culture.
                string key = DatabaseFactory.ActiveDbInfo() + Constants.CacheKeys.ToolTipFields + WebUser.WebTemplateId.ToString(System.Globalization.CultureInfo.InvariantCulture);
                var toBeFilled = new System.Collections.Generic.List<string>();
                if (_cache[key] == null)
                {
                    foreach (DataRow row in SecurityDatabase.ToolTipFields.Rows)
                    {
                        toBeFilled.Add(row["FieldName"].ToString());
                    }
                    _cache.Add(key, toBeFilled, null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromHours(4), System.Web.Caching.CacheItemPriority.Normal, null);
                }
                else
                {
                    toBeFilled = (System.Collections.Generic.List<string>)_cache[key];
                }
                return toBeFilled;
            }
        }

        /// <summary>
        /// Null when the current principal's identity is not a VirtualIdentity, which several
        /// members below read without a check.
        /// </summary>
        public VirtualIdentity WebUser { get { return System.Web.HttpContext.Current.User.Identity as VirtualIdentity; } }

        public ObbevoPrincipal CurrentPrincipal
        {
            get
            {
                return (HttpContext.Current.User as ObbevoPrincipal);
            }
        }

        /// <summary>
        /// A new VirtualSecurity is returned on every access; it holds no state between calls here.
        /// </summary>
        protected override IWebSecurity SecurityObject { get { return new VirtualSecurity(); } }

        #endregion

        #region database
        /// <summary>
        /// Delegates to the two-argument overload with optgroups enabled; both sort by Description
        /// ascending.
        /// </summary>
        public static Obbevo.Ems.Facilities.BuildingsCollection BuildingsDataSource(DataTable buildingsTable)
        {
            return BuildingsDataSource(buildingsTable, false);
        }
        public static Obbevo.Ems.Facilities.BuildingsCollection BuildingsDataSource(DataTable buildingsTable, bool suppressOptGroups)
        {
            return Obbevo.Ems.Facilities.BuildingsCollection.BuildingsDataSource(buildingsTable, suppressOptGroups, "Description", System.ComponentModel.ListSortDirection.Ascending);
        }

        /// <summary>
        /// Same pattern as BuildingsDataSource: optgroups enabled by default and sorting by
        /// Description ascending.
        /// </summary>
        public static Obbevo.Ems.Facilities.RoomsCollection RoomsDataSource(DataTable roomsTable)
        {
            return RoomsDataSource(roomsTable, false);
        }
        public static Obbevo.Ems.Facilities.RoomsCollection RoomsDataSource(DataTable roomsTable, bool suppressOptGroups)
        {
            return Obbevo.Ems.Facilities.RoomsCollection.RoomsDataSource(roomsTable, suppressOptGroups, "Description", System.ComponentModel.ListSortDirection.Ascending);
        }
        #endregion
        #region System Page Methods
        /// <summary>
        /// Reloads EmsParameters and empties the web text list so later reads pick up changed
        /// configuration and text.
        /// </summary>
        protected void ClearMessagesAndParameters()
        {
            Obbevo.Ems.Configuration.EmsParameters.Refresh();
            Obbevo.Web.Text.WebTextCollection.ClearList();
        }

        /// <summary>
        /// The flag is stored application-wide. When it is unset checkLicense runs; if it is still
        /// unset afterwards the user is sent to DatabaseConnectivityFailure, and otherwise the
        /// stored value is converted to bool.
        /// </summary>
        protected override bool HasAuthentication
        {
            get
            {
                if (System.Web.HttpContext.Current.Application["hasAuthentication"] == null)
                {
                    _basePageUtils.checkLicense();
                }
                if (System.Web.HttpContext.Current.Application["hasAuthentication"] == null)
                {
                    Obbevo.Web.Core.Utilities.RedirectToError("DatabaseConnectivityFailure");
                }
                return Obbevo.Core.Utilities.GetBool(System.Web.HttpContext.Current.Application["hasAuthentication"]);
            }
        }

        /// <summary>
        /// Created on first use and reused for the rest of the page's life; the two properties
        /// below follow the same pattern.
        /// </summary>
        public override IParameters ParameterObject
        {
            get
            {
                if (_parameterObject == null)
                {
                    _parameterObject = new Configuration.ParameterUtility();
                }
                return _parameterObject;
            }
        }
        public override IParameters PersonalizationObject
        {
            get
            {
                if (_personalizationObject == null)
                {
                    _personalizationObject = new PersonalizationUtility();
                }
                return _personalizationObject;
            }
        }

        public override Obbevo.Web.Text.ITextDatabase TextDatabaseObject
        {
            get
            {
                if (_textDatabaseObject == null)
                {
                    _textDatabaseObject = new EmsTextDatabase();
                }
                return _textDatabaseObject;
            }
        }

        #endregion


        #region ICallbackEventHandler Members

        /// <summary>
        /// Whatever the callback handling left in _callbackResult, including the timeout or token
        /// error JSON set earlier.
        /// </summary>
        public string GetCallbackResult()
        {
            return _callbackResult;
        }

        /// <summary>
        /// Parses the argument into _callbackParameters before validating, because
        /// ValidateCSRFToken reads the posted token from that dictionary.
        /// </summary>
        public virtual void RaiseCallbackEvent(String eventArgument)
        {
            LoadCallbackArguments(eventArgument, _callbackParameters);
            ValidateCSRFToken();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Backslash-escapes double quotes for a double-quoted JavaScript literal and turns single
        /// quotes into the HTML entity. Example: Bob's "day" becomes Bob&amp;#39;s \"day\". A null
        /// argument throws.
        /// </summary>
        protected string escapeQuotes(string toEscape)
        {
            return toEscape.Replace("\"", "\\\"").Replace("'", "&#39;");
        }

        /// <summary>
        /// If the user's session has ended ends the request
        /// Callbacks return a Json string with a redirect to Default.aspx and the user is prompted
        /// PostBack requests redirect directly, user will not see prompt
        /// </summary>
        /// <returns>True if user has been redirected or a JSON result returned</returns>
        protected bool DidSessionTimeout()
        {

            HttpCookie emsCookie = Request.Cookies["EMSCookie"];

            // Convert.ToInt32 turns a null subkey into 0 but throws FormatException on any
            // non-numeric text.
            int was_loggedIn = Convert.ToInt32(emsCookie != null ? emsCookie["loggedIn"] : "0");
            // No identity or they attempting to access a secure pages
            if (WebUser == null || WebUser.UserId <= 0)
            {// user is guest

                if (was_loggedIn == 1)
                {
                    // A normal request can be redirected outright; Timeout=true goes in an
                    // encrypted query string so the login page can show the timeout notice.
                    if (!this.Page.IsCallback)
                    {
                        //This is not a ajax query... we HAVE to do a full redirect

                        SecureQueryString parms = new SecureQueryString();
                        parms["Timeout"] = "true";
                        Obbevo.Web.Core.Utilities.RedirectUser(LoginUrl, parms.EncryptedString, true);
                        return true;
                    }
                    else
                    {
                        // If this a is a callback then we return a customized Json string, that causes a redirect
                        _callbackResult = TimeoutRedirect;
                        return true;
                    }
                }

            }
            return false;
        }
        /// <param name="callbackParameters">Pass in the original _callbackParameter dictionary</param>
        protected string HandleCallbackError(System.Exception callbackError, System.Collections.Generic.Dictionary<string, object> callbackParameters)
        {
            return HandleCallbackError(callbackError, callbackParameters, null);
        }

        /// <param name="callbackParameters">Pass in the original _callbackParameter dictionary</param>
        /// <param name="msgToShowUser">The error message that should be returned to the user</param>
        protected string HandleCallbackError(System.Exception callbackError, System.Collections.Generic.Dictionary<string, object> callbackParameters, string msgToShowUser)
        {
            if (callbackParameters != null)
            {
                string router = callbackParameters["router"].ToString();
                var moreInfo = new System.Collections.Specialized.NameValueCollection();
                moreInfo.Add("Callback Parameters", String.Empty);
                foreach (System.Collections.Generic.KeyValuePair<string, object> val in callbackParameters)
                {
                    if (val.Value != null)
                    {
                        moreInfo.Add(val.Key, val.Value.ToString());
                    }
                    else
                    {
                        moreInfo.Add(val.Key, "value was null");
                    }
                }
                Obbevo.ExceptionHandling.ExceptionPrep.LogError(callbackError, router, "Error in callback", moreInfo);
            }
            else
            {
                Obbevo.ExceptionHandling.ExceptionPrep.LogError(callbackError, "A callback somewhere");
            }
            // Only show to user if showError is true
            if (ShowErrorInfo)
            {
                return ErrorJsonString(callbackError.ToString());
            }
            else
            {
                if (string.IsNullOrEmpty(msgToShowUser))
                {
                    return ErrorJsonString(Resources.Messages.GenericCallbackErrorMsg);
                }
                return ErrorJsonString(msgToShowUser);
            }


        }

        /// <summary>
        /// Compares the token posted with the callback against the one stored in the session. It
        /// throws outside callbacks, keeps any earlier result, answers with the timeout JSON when
        /// the session has no token, and answers with the generic error and a log entry when the
        /// token is missing or different.
        /// </summary>
        protected void ValidateCSRFToken()
        {
            if (!this.Page.IsCallback)
            {
                throw new ArgumentOutOfRangeException("Only valid during callbacks");
            }
            if (!string.IsNullOrEmpty(_callbackResult)) { return; }

            if (Session["obbevoCSRFToken"] == null)
            {
                _callbackResult = SessionTimeoutJsonString;
                return;
            }
            if (!_callbackParameters.ContainsKey("obbevoCSRFToken"))
            {
                _callbackResult = ErrorJsonString(Resources.Messages.GenericCallbackErrorMsg);
                // Logging reads "router", so a callback without that key throws here instead of
                // returning the error.
                Obbevo.ExceptionHandling.ExceptionPrep.LogError(new ArgumentNullException("Missing obbevoCSRFToken"), _callbackParameters["router"].ToString(), "Error in callback");
                return;
            }
            // The session token is a Guid set in OnLoad, so its ToString is the hyphenated form
            // written to the hidden field that the client posts back.
            string passed = _callbackParameters["obbevoCSRFToken"].ToString();
            string actual = Session["obbevoCSRFToken"].ToString();

            if (passed != actual)
            {
                Obbevo.ExceptionHandling.ExceptionPrep.LogError(new InvalidOperationException("obbevoCSRFToken mismatch"), _callbackParameters["router"].ToString(), "Error in callback");
                _callbackResult = ErrorJsonString(Resources.Messages.GenericCallbackErrorMsg);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// This method is needed since after 4.0, .NET Framework encodes custom ASCII symbols of form &XXXX; using %26%23XXXX%3b.
        /// This method decodes such strings.
        /// </summary>
        /// <param name="toDecode">String to decode.</param>
        /// <returns>Decoded string.</returns>
        public string Decode(object toDecode)
        {
            // Calls ToString on the argument, so passing null throws NullReferenceException.
            return Decode(toDecode.ToString());
        }

        public string Decode(string toDecode)
        {
            return System.Web.HttpUtility.HtmlDecode(toDecode);
        }


        /// <summary>
        /// Appends the current DatabaseConnectionName so each database gets its own cookie.
        /// Example: "LastRoom" with connection "Main" becomes "LastRoomMain".
        /// </summary>
        private string buildCookieName(string cookieName)
        {
            string dbInfo = DatabaseFactory.DatabaseConnectionName;
            return cookieName + dbInfo;
        }


        /// <summary>
        /// Reuses the request cookie of the suffixed name when present, removing any response
        /// cookie of that name first so only one is sent. The value is replaced and the cookie
        /// expires one year from today's midnight.
        /// </summary>
        public void SetCookie(string name, string value)
        {
            string newName = buildCookieName(name);
            HttpCookie aCookie = Request.Cookies[newName];
            if (aCookie == null)
            {
                aCookie = new HttpCookie(newName);
            }
            else
            {
                Response.Cookies.Remove(newName);
            }

            // Set the cookie value.
            aCookie.Value = value;

            // Set the cookie expiration date.
            aCookie.Expires = DateTime.Today.AddYears(1);

            // Add the cookie.
            Response.Cookies.Add(aCookie);
        }

        /// <summary>
        /// Unlike the two-argument overload, the name is used as given with no database suffix, and
        /// nothing happens when the request did not carry the cookie.
        /// </summary>
        public void SetCookie(string name, string subkey, string value)
        {

            HttpCookie cookie = Request.Cookies[name];
            if (cookie != null)
            {
                cookie.Values.Set(subkey, value);
                Response.Cookies.Add(cookie);
            }
        }
        /// <summary>
        /// Completes the object opened by JsonSB; call it once, after the last pair.
        /// </summary>
        public string CloseJsonSB(System.Text.StringBuilder sb)
        {
            sb.Append("}");
            return sb.ToString();
        }
        /// <summary>
        /// Same shape as SessionTimeoutJsonString: success "0" plus msg holding the given text.
        /// </summary>
        public string ErrorJsonString(string errorMessage)
        {
            System.Text.StringBuilder response = new System.Text.StringBuilder();
            response.Append("{");
            response.Append(BuildJsonPair("success", "0", true));
            response.Append(BuildJsonPair("msg", errorMessage, false));
            response.Append("}");
            return response.ToString();
        }

        /// <summary>
        /// Each BuildJsonPair overload hands off to the matching WebUtilities method; the
        /// StringBuilder forms append in place instead of returning a string.
        /// </summary>
        protected string BuildJsonPair(string key, string value, bool includeComma)
        {
            return WebUtilities.BuildJsonPair(key, value, includeComma);
        }

        protected string BuildJsonPair(string key, Control controlToRenderContents, bool includeComma)
        {
            return WebUtilities.BuildJsonPair(key, controlToRenderContents, includeComma);
        }
        protected void BuildJsonPair(string key, Control controlToRenderContents, StringBuilder appendTo)
        {
            WebUtilities.BuildJsonPair(key, controlToRenderContents, appendTo);
        }
        protected void BuildJsonPair(string key, string value, StringBuilder appendTo)
        {
            WebUtilities.BuildJsonPair(key, value, appendTo);
        }
        /// <summary>
        /// The int is formatted with the invariant culture to match list item values; a value not
        /// in the list leaves the current selection unchanged.
        /// </summary>
        protected void SafeSetDropDown(int selectedValue, Obbevo.Web.Controls.DropDownWithLabel control)
        {
            SafeSetDropDown(selectedValue.ToString(System.Globalization.CultureInfo.InvariantCulture), control.DropDown);
        }
        protected void SafeSetDropDown(string selectedValue, Obbevo.Web.Controls.DropDownWithLabel control)
        {
            SafeSetDropDown(selectedValue, control.DropDown);
        }
        /// <summary>
        /// Selection goes through the item's index, and only when FindByValue finds it, so an
        /// unknown value never throws.
        /// </summary>
        protected void SafeSetDropDown(string selectedValue, System.Web.UI.WebControls.DropDownList ddl)
        {
            System.Web.UI.WebControls.ListItem item = ddl.Items.FindByValue(selectedValue);
            if (item != null)
            {
                ddl.SelectedIndex = ddl.Items.IndexOf(item);
            }
        }
        /// <summary>
        /// Strips every "__", splits on '|' and converts every segment except the last, which is
        /// always dropped, so the grid string must end with a pipe. Example: "__3|__7|" becomes
        /// "3|7|", then {"3","7",""}, giving [3, 7]; "5" alone yields an empty list.
        /// </summary>
        protected System.Collections.Generic.List<int> GetSelectedIdsFromMultiSelectGridString(string idListFromGrid)
        {
            System.Collections.Generic.List<int> toReturn = new System.Collections.Generic.List<int>();
            if (string.IsNullOrEmpty(idListFromGrid)) { return toReturn; }
            string[] vals = idListFromGrid.Replace("__", string.Empty).Split(new char[] { '|' });
            if (vals.Length - 1 == 0)
                return toReturn;
            for (int i = 0; i < vals.Length - 1; i++)
            {
                toReturn.Add(Obbevo.Core.Utilities.GetInt(vals[i]));
            }
            return toReturn;
        }

        #endregion
        /// <summary>
        /// After the base culture setup, a culture name saved in the session overrides both thread
        /// cultures; CreateSpecificCulture maps a neutral name such as "fr" to a specific culture
        /// like fr-FR.
        /// </summary>
        protected override void InitializeCulture()
        {

            base.InitializeCulture();
            if (HttpContext.Current.Session["CurrentCulture"] != null)
            {
                // Attempt to guess at the specific culture based off of the string stored in the session.
                try
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(HttpContext.Current.Session["CurrentCulture"].ToString());
                    System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                }
                catch (System.ArgumentException)
                {
                    // Proper culture string not found.
                    // Remove the session since something is wrong with it.
                    HttpContext.Current.Session["CurrentCulture"] = null;
                }
            }
        }

        /// <summary>
        /// The license assembly's major and minor version must equal the ServerVersion and
        /// ServerMinorVersion application values, or the user is sent to ServerVersionMismatch. The
        /// application's PatchNumber must then reach the minimum for that major version, or
        /// VirtualRequiresPatch is shown.
        /// </summary>
        private void checkVersion()
        {
            int iis_serverVersion = Obbevo.Core.Utilities.GetInt(HttpContext.Current.Application["ServerVersion"]);
            int iis_midVersion = Obbevo.Core.Utilities.GetInt(HttpContext.Current.Application["ServerMinorVersion"]);
            if (serverVersionFromLicenseDll[0] != iis_serverVersion || serverVersionFromLicenseDll[1] != iis_midVersion)
                Obbevo.Web.Core.Utilities.RedirectToExpectedError("ServerVersionMismatch");
            int iis_patchNumber = Obbevo.Core.Utilities.GetInt(HttpContext.Current.Application["PatchNumber"]);
            if (iis_patchNumber < Constants.Other.MinPatchNumberForVirtualInterface(iis_serverVersion))
                Obbevo.Web.Core.Utilities.RedirectToExpectedError("VirtualRequiresPatch");

        }

        #region querystring stuff

        /// <summary>
        /// Reads an int or DateTime item through the base page's typed overloads.
        /// </summary>
        public static void GetItemFromQueryString<T>(ref T item, string key, System.Collections.Specialized.NameValueCollection qs, bool redirectOnFail = true)
        {
            object value = item;
            if (value is DateTime)
            {
                DateTime date = (DateTime)value;
                Obbevo.Web.Core.BasePage.GetItemFromQueryString(ref date, key, qs, redirectOnFail);
                value = date;
            }
            else
            {
                int number = (int)value;
                Obbevo.Web.Core.BasePage.GetItemFromQueryString(ref number, key, qs, redirectOnFail);
                value = number;
            }
            item = (T)value;
        }

        /// <summary>
        /// Adds BookingId to the page's QSBuilder without clearing it, so values already added are
        /// carried into the BookingDetails link.
        /// </summary>
        public string GetNavigateUrlForEventLink(object bookingId)
        {
            this.AddQuerystringValue("BookingId", Obbevo.Core.Utilities.GetInt(bookingId));
            return Obbevo.Web.Core.Utilities.BuildVirtualPath("BookingDetails.aspx?" + this.QSBuilder.EncryptedString);
        }

        #endregion


        #region Event Handlers



        /// <summary>
        /// Only has an effect when the master page derives from BaseMasterPage; otherwise nothing
        /// happens.
        /// </summary>
        protected void EnablePageOptions()
        {
            Obbevo.Web.Core.BaseMasterPage master = this.Master as Obbevo.Web.Core.BaseMasterPage;
            if (master != null)
                master.EnablePageOptions = true;
        }
        /// <summary>
        /// With useHostNameForConnectionSwitching set to "true", the database follows the request's
        /// host name. ChangeDatabase stores the host in Session["Host"], so later requests from the
        /// same host skip the switch.
        /// </summary>
        protected void changeDbBasedOnHost()
        {
            string setting = System.Configuration.ConfigurationManager.AppSettings["useHostNameForConnectionSwitching"];
            if (!string.IsNullOrEmpty(setting) && string.Equals(setting, "true", StringComparison.InvariantCultureIgnoreCase))
            {
                Uri uri = this.Request.Url;
                if (Session["Host"] == null || Session["Host"].ToString() != uri.Host)
                {
                    ChangeDatabase(string.Empty, string.Empty, string.Empty, uri.Host);
                }

            }
        }
        /// <summary>
        /// Reads dbc, dbs and dbn through Request's combined indexer, which searches the query
        /// string, form, cookies and server variables in turn.
        /// </summary>
        protected void ChangeDatabase()
        {
            ChangeDatabase(Request["dbc"], Request["dbs"], Request["dbn"]);
        }

        protected void ChangeDatabase(string databaseConnectionName, string dbServer, string dbName)
        {
            ChangeDatabase(databaseConnectionName, dbServer, dbName, string.Empty);
        }
        /// <summary>
        /// Switches the session to another database connection and tries to sign the same user in
        /// there. The identifiers are captured before the session is cleared, preferring the
        /// Original* values when set; after the reset to a guest, the one chosen by
        /// FieldForAuthentication (email by default) is passed to Logon.
        /// </summary>
        protected void ChangeDatabase(string databaseConnectionName, string dbServer, string dbName, string applicationName)
        {
            HttpContext.Current.Application["LicenseReadOn"] = null;
            string email = null;
            string extRef = null;
            string networkId = null;
            bool userWasLoggedOn = false;
            if (WebUser.UserId > 0)
            {
                userWasLoggedOn = true;
                extRef = string.IsNullOrEmpty(WebUser.OriginalExternalReference) ? WebUser.ExternalReference : WebUser.OriginalExternalReference;
                networkId = string.IsNullOrEmpty(WebUser.OriginalNetworkId) ? WebUser.NetworkId : WebUser.OriginalNetworkId;
                email = string.IsNullOrEmpty(WebUser.OriginalEmail) ? WebUser.EmailAddress : WebUser.OriginalEmail;
            }
            // Keeping the token across Session.Clear means the hidden field already on the client
            // still matches on the next postback or callback.
            var currentValue = Session["obbevoCSRFToken"]; // Preserve any csrf token

            Session.Clear();
            Session["obbevoCSRFToken"] = currentValue;
            Session["EmsDbConn"] = DatabaseFactory.GetDatabaseConnectionName(databaseConnectionName, dbServer, dbName, applicationName);
            VirtualSecurity.SetForUnauthenticated(null);
            SetPrincipal(SecurityObject.UnauthenticatedIdentity);
            // An empty applicationName (the dbc/dbs/dbn path) leaves Session["Host"] unset after
            // the clear.
            if (!String.IsNullOrEmpty(applicationName))
                Session["Host"] = applicationName;
            if (userWasLoggedOn)
            {
                switch (Obbevo.Ems.Configuration.EmsParameters.FieldForAuthentication)
                {
                    case Obbevo.Ems.Configuration.AuthenticationFields.ExternalReference:
                        email = extRef;
                        break;
                    case Obbevo.Ems.Configuration.AuthenticationFields.NetworkId:
                        email = networkId;
                        break;
                    default:
                        break;
                }

                // Logon uses -1 and an empty password, relying on the identifier alone; if it
                // fails the user stays a guest in the new database.
                if (!string.IsNullOrEmpty(email))
                {
                    SecurityObject.Logon(email, -1, "", WebUser, License.AllowedNumberOfWebUsers);
                    if (WebUser.LoginResult == LoginResult.LoginSuccess)
                    {
                        SetPrincipal(WebUser);
                    }
                }
            }
        }

        /// <summary>
        /// Returns string.Empty if the session variable is not set
        /// </summary>

        private string getValueSession(string key)
        {
            if (Session != null && Session[key] != null)
                return Session[key].ToString();
            return string.Empty;
        }
        /// <summary>
        /// Returns string.Empty if the value is not set
        /// </summary>
        private string getValueFromNameValueCollection(System.Collections.Specialized.NameValueCollection nvc, string key)
        {
            if (nvc != null && nvc[key] != null)
                return nvc[key];
            return string.Empty;
        }
        /// <summary>
        /// Returns string.Empty if the value is not set
        /// </summary>
        private string getValueFromServerOrHeader(string key)
        {
            string val = getValueFromNameValueCollection(Request.ServerVariables, key);
            if (string.IsNullOrEmpty(val))
            {
                val = getValueFromNameValueCollection(Request.Headers, key);
            }
            return val;
        }
        /// <summary>
        /// Returns string.Empty if the value is not set
        /// </summary>
        private string getValueFromQueryString(string key)
        {
            return getValueFromNameValueCollection(Request.QueryString, key);
        }
        /// <summary>
        /// Returns string.Empty if the value is not set
        /// </summary>
        private string getValueFromForm(string key)
        {
            return getValueFromNameValueCollection(Request.Form, key);
        }
        /// <summary>
        /// Returns string.Empty if the value is not set
        /// </summary>
        private string getValueFromCookie(string key)
        {
            string cookieValue = string.Empty;
            if (Request.Cookies[Obbevo.Ems.Configuration.EmsParameters.PortalAuthenticationVariable] != null)
            {
                System.Web.HttpCookie cookie = Request.Cookies[Obbevo.Ems.Configuration.EmsParameters.PortalAuthenticationVariable];
                cookieValue = cookie.Values[key];
                if (string.IsNullOrEmpty(cookieValue))
                    cookieValue = cookie.Value;
            }
            return cookieValue;
        }

        /// <summary>
        /// Fills six identity fields through whichever source reader ProcessLogin passes in;
        /// NetworkId is looked up under PortalAuthenticationVariable itself.
        /// </summary>
        private void populateIdentityFromPortal(VirtualIdentity id, Func<string, string> getValueFromKey)
        {
            id.EmailAddress = getValueFromKey(Obbevo.Ems.Configuration.EmsParameters.PortalAuthenticationEmailVariable);
            id.Name = getValueFromKey(Obbevo.Ems.Configuration.EmsParameters.PortalAuthenticationNameVariable);
            id.Phone = getValueFromKey(Obbevo.Ems.Configuration.EmsParameters.PortalAuthenticationPhoneVariable);
            id.Fax = getValueFromKey(Obbevo.Ems.Configuration.EmsParameters.PortalAuthenticationFaxVariable);
            id.NetworkId = getValueFromKey(Obbevo.Ems.Configuration.EmsParameters.PortalAuthenticationVariable);
            id.ExternalReference = getValueFromKey(Obbevo.Ems.Configuration.EmsParameters.PortalAuthenticationExternalRefernceVariable);
        }

        /// <summary>
        /// Signs the user in and sets the principal according to the login result. Without
        /// authentication the user becomes a guest. For portal logins with auto-create enabled,
        /// profile fields are first read from the configured source; other methods leave the
        /// identity empty apart from Authentication.
        /// </summary>
        protected override void ProcessLogin(string passToLogon, AuthenticationMethod authenticationMethod, bool setNotFoundToUnauthenticated)
        {

            if (!HasAuthentication)
            {
                setUserToUnauthenticated();
                return;
            }
            VirtualIdentity userIdentity = new VirtualIdentity();
            if (authenticationMethod == AuthenticationMethod.PortalAuthentication && Obbevo.Ems.Configuration.EmsParameters.AutoCreateUsers)
            {
                switch (Obbevo.Ems.Configuration.EmsParameters.PortalAuthenticationMethod)
                {
                    case Obbevo.Core.PortalAuthenticationMethod.ServerVariable:
                        populateIdentityFromPortal(userIdentity, getValueFromServerOrHeader);
                        break;
                    case Obbevo.Core.PortalAuthenticationMethod.Session:
                        populateIdentityFromPortal(userIdentity, getValueSession);
                        break;
                    case Obbevo.Core.PortalAuthenticationMethod.Querystring:
                        populateIdentityFromPortal(userIdentity, getValueFromQueryString);
                        break;
                    case Obbevo.Core.PortalAuthenticationMethod.Form:
                        populateIdentityFromPortal(userIdentity, getValueFromForm);
                        break;
                    case Obbevo.Core.PortalAuthenticationMethod.Cookie:
                        populateIdentityFromPortal(userIdentity, getValueFromCookie);
                        break;
                }
            }
            userIdentity.Authentication = authenticationMethod;
            // The original user id comes from the identity's cookie data; Logon writes its outcome
            // into userIdentity.LoginResult, which the switch below reads.
            SecurityObject.Logon(passToLogon, userIdentity.DataForCookie.OriginalUserId, string.Empty, userIdentity, License.AllowedNumberOfWebUsers);
            switch (userIdentity.LoginResult)
            {
                case LoginResult.LoginSuccess:
                    SetPrincipal(userIdentity);
                    break;
                case LoginResult.AmbiguousUserFound:
                    SetPrincipal(userIdentity);
                    Obbevo.Web.Core.Utilities.RedirectToError("AmbiguousUser", false);
                    break;
                // Ambiguous users and users with an invalid default template still get their
                // principal set before being sent to the error page.
                case LoginResult.InvalidDefaultTemplate:
                    SetPrincipal(userIdentity);
                    Obbevo.Web.Core.Utilities.RedirectToError("InvalidDefaultTemplate", false);
                    break;
                // A user with no database record keeps the principal but is flagged for
                // AccountManagement.aspx; OnLoad performs that redirect.
                case LoginResult.NoWebUserDatabaseRecord:
                    userIdentity.RedirectToDuringSecurityCheck = "AccountManagement.aspx";
                    SetPrincipal(userIdentity);
                    break;
                // Any other result changes the user only when setNotFoundToUnauthenticated is
                // true; otherwise the current principal stays as it was.
                default:
                    if (setNotFoundToUnauthenticated)
                    {
                        setUserToUnauthenticated();
                    }
                    break;
            }
        }
        #endregion

        #region ILdap Not Implemented
        /// <summary>
        /// Every LDAP member here throws, and UseLdap below returns false.
        /// </summary>
        public override string LdapDomainAndUser { get { throw new Exception("The method or operation is not implemented."); } }

        public override string LdapFilterforSecurityGroups { get { throw new Exception("The method or operation is not implemented."); } }

        public override string LdapNameProperty { get { throw new Exception("The method or operation is not implemented."); } }

        public override string LdapPassword { get { throw new Exception("The method or operation is not implemented."); } }

        public override string LdapPhoneProperty { get { throw new Exception("The method or operation is not implemented."); } }

        public override string LdapRootPath { get { throw new Exception("The method or operation is not implemented."); } }
        public override string LdapUserQuery { get { throw new Exception("The method or operation is not implemented."); } }

        public override string LdapUserQueryWithSpace { get { throw new Exception("The method or operation is not implemented."); } }
        protected override bool UseLdap { get { return false; } }

        public override int LdapAuthenticationType { get { throw new Exception("The method or operation is not implemented."); } }

        public override string LdapFullUserId { get { throw new Exception("The method or operation is not implemented."); } }

        public override string LdapGroupCategoryName { get { throw new Exception("The method or operation is not implemented."); } }

        public override string LdapGroupMemberName { get { throw new Exception("The method or operation is not implemented."); } }

        public override string LdapGroupMemberUserName { get { throw new Exception("The method or operation is not implemented."); } }

        public override string LdapGroupName { get { throw new Exception("The method or operation is not implemented."); } }

        public override string LdapUserId { get { throw new Exception("The method or operation is not implemented."); } }

        public override bool UseAD { get { throw new Exception("The method or operation is not implemented."); } }


        #endregion
        /// <summary>
        /// For static code with no page instance: returns the session's ObbevoUser or a new guest
        /// identity, which is not saved to the session. If the guest setup throws, the partly set
        /// identity is still returned; a session value of another type makes the cast throw.
        /// </summary>
        public static Obbevo.Ems.Web.Sites.VirtualEms.Security.VirtualIdentity GetIdentityForStaticContext()
        {

            Obbevo.Ems.Web.Sites.VirtualEms.Security.VirtualIdentity currentUser = (Obbevo.Ems.Web.Sites.VirtualEms.Security.VirtualIdentity)System.Web.HttpContext.Current.Session["ObbevoUser"];
            if (currentUser == null)
            {
                currentUser = new Obbevo.Ems.Web.Sites.VirtualEms.Security.VirtualIdentity();
                try
                {
                    Obbevo.Ems.Web.Sites.VirtualEms.Security.VirtualSecurity.SetForUnauthenticated(currentUser);
                }
                catch (System.Exception)
                {
                    return currentUser;
                }
            }
            return currentUser;
        }

        /// <summary>
        /// Secure QueryString has potential issues here with the differences between encoding/decoding on both sides of the 4.0 Framework
        /// This will *kind of* help until complete replacement of the .NET ways can be figured out
        /// This method is needed because of issues with Microsoft's "fix" to Request Validation
        /// http://weblogs.asp.net/scottgu/archive/2010/08/19/upcoming-change-to-automatic-request-validation.aspx
        /// </summary>
        private void BasePage_PreInit(object sender, EventArgs e)
        {
            // Only postbacks are checked: if any of these five hidden fields contains '<' or '>',
            // the request fails with an exception whose message includes the HTML-encoded value.
            if (Page.IsPostBack)
            {
                string[] toCheck = 
                { 
                    "__EVENTTARGET", 
                    "__EVENTARGUMENT", 
                    "__VIEWSTATE", // For custom view state
                    "__VIEWSTATEENCRYPTED", 
                    "__EVENTVALIDATION" // validate event is coming form UI inputs or UserControls we placed in the Template
                };

                foreach (string key in toCheck)
                {
                    if (Request[key] != null)
                    {
                        if (Request[key].Contains("<") || Request[key].Contains(">"))
                        {
                            throw new Exception(string.Format(System.Globalization.CultureInfo.CurrentCulture, global::Resources.Messages.InitDotNetCSSXDetection, key, System.Web.HttpUtility.HtmlEncode(Request[key])));
                        }
        
                    }
                }
            }


            // License, version and host checks run only on the first GET of a page, never on
            // postbacks or callbacks.
            if (!Page.IsPostBack && !Page.IsCallback)
            {
                _basePageUtils.checkLicense();
                checkVersion();
                changeDbBasedOnHost();
            }

            // Error check - Certain pages don't require security
            // ---------------------------------------------------
            if (Session["ObbevoUser"] == null && HasAuthentication)
            {
                // Sets to guest if don't previous auth something else
                PreformPortalAuthentication(Obbevo.Ems.Configuration.EmsParameters.PortalAuthenticationMethod, Obbevo.Ems.Configuration.EmsParameters.PortalAuthenticationVariable, Obbevo.Ems.Configuration.EmsParameters.PortalAuthenticationCookieKey);
            }
            // A signed-in user with no email is sent to AccountManagement.aspx; excluding that
            // page keeps the redirect from repeating itself.
            if (WebUser != null && WebUser.UserId > 0 && string.IsNullOrEmpty(WebUser.EmailAddress) && !Obbevo.Web.Core.Utilities.IsSpecificPage("AccountManagement.aspx"))
            {
                Obbevo.Web.Core.Utilities.RedirectUser("AccountManagement.aspx");
                return;
            }

            // ---------------------------------------------------
            if (string.IsNullOrEmpty(Page.MasterPageFile))
            {
                // A page that set its own master page or theme keeps it; the configured theme is
                // applied only when its folder exists under App_Themes.
                Page.MasterPageFile = "~/" + Obbevo.Ems.Configuration.EmsParameters.VemsMasterPage;
            }

            if (string.IsNullOrEmpty(Page.Theme))
            {
                string themeName = Obbevo.Ems.Configuration.EmsParameters.VemsTheme;
                if (System.IO.Directory.Exists(Server.MapPath("~/App_Themes/" + themeName)))
                {
                    Page.Theme = themeName;
                }
            }
            if (string.IsNullOrEmpty(Page.Theme))
            {
                string themeName = Obbevo.Ems.Configuration.EmsParameters.VemsTheme;
                if (System.IO.Directory.Exists(Server.MapPath("~/App_Themes/" + themeName)))
                {
                    Page.Theme = themeName;
                }
            }
        }
        #region Page Overrides
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // no-store is applied unless SuppressCacheNoStore is set to any value, and only for
            // browsers whose MSDomVersion major is 0.
            if (string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["SuppressCacheNoStore"]) && Request.Browser.MSDomVersion.Major == 0)
            {
                Response.Cache.SetNoStore();
            }
            if (!Page.IsCallback)
            {
                if (!(Page is IPopupWindow))
                {
                    // Every non-popup page resets this flag to false, so only a popup can leave it
                    // true.
                    Session["AllowAddFromLocationDetails"] = false;
                }
                // On Default.aspx, an active signed-in user flagged during login for
                // AccountManagement.aspx is sent there.
                if (Obbevo.Web.Core.Utilities.IsSpecificPage("Default.aspx") && WebUser.RedirectToDuringSecurityCheck == "AccountManagement.aspx" && WebUser.UserId > 0 && WebUser.SecurityState == UserSecurityState.Active)
                {
                    Obbevo.Web.Core.Utilities.RedirectUser(WebUser.RedirectToDuringSecurityCheck, null, true, true);
                }

                // Error check - Certain pages don't require security
                // ---------------------------------------------------
                if (!Obbevo.Web.Core.Utilities.IsSpecificPage("ExpectedError.aspx") && !Obbevo.Web.Core.Utilities.IsSpecificPage("AccountManagement.aspx") && !Obbevo.Web.Core.Utilities.IsSpecificPage("Confirmation.aspx") && !Obbevo.Web.Core.Utilities.IsSpecificPage("Default.aspx") && WebUser.UserId > 0)
                {
                    if (!string.IsNullOrEmpty(WebUser.RedirectToDuringSecurityCheck))
                    {
                        Obbevo.Web.Core.Utilities.RedirectUser(WebUser.RedirectToDuringSecurityCheck, null, true, true);
                    }
                    switch (WebUser.SecurityState)
                    {
                        case UserSecurityState.Pending:
                            Obbevo.Web.Core.Utilities.RedirectToExpectedError("PendingUser");
                            return;
                        case UserSecurityState.Inactive:
                            Obbevo.Web.Core.Utilities.RedirectToExpectedError("InactiveUser");
                            return;
                        default:
                            break;
                    }
                }
                // ---------------------------------------------------
                // Also check the roles needed against the person logged in
                if (AllowedRoles.Count > 0 && !CurrentPrincipal.IsInAnyRole(AllowedRoles))
                {
                    Obbevo.Web.Core.Utilities.RedirectToExpectedError("NoPageAccess");
                }
                // ---------------------------------------------------


                if (string.IsNullOrEmpty(Page.Header.Title) || Page.Header.Title == "Untitled Page")
                    Page.Header.Title = Obbevo.Ems.Configuration.EmsParameters.VirtualEmsTitle(Resources.PageTitles.DefaultTitle);
                else
                    Page.Header.Title = string.Format("{0} / {1}", Page.Header.Title, Resources.PageTitles.DefaultTitle);

                #region JS vars


                // Builds one comma-separated var statement of localized strings and time-format
                // values ending with sSelectedColor, then adds two vems assignments. Most texts
                // are HTML-encoded before being placed in the double-quoted literals.
                var sb = new System.Text.StringBuilder();
                sb.AppendFormat("var ems_Help = \"{0}\",", Server.HtmlEncode(Resources.ScreenText.HelpIcoAltText));
                sb.AppendFormat("ems_timeSep = \"{0}\",", System.Globalization.DateTimeFormatInfo.CurrentInfo.TimeSeparator);
                sb.AppendFormat("ems_AM = \"{0}\",", System.Globalization.DateTimeFormatInfo.CurrentInfo.AMDesignator);
                sb.AppendFormat("ems_PM = \"{0}\",", System.Globalization.DateTimeFormatInfo.CurrentInfo.PMDesignator);
                sb.AppendFormat("ems_timeFormat = \"{0}\",", System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortTimePattern);
                sb.AppendFormat("ems_timePicker = \"{0}\",", global::Resources.ScreenText.TimePicker);
                sb.AppendFormat("ems_useHelpIcon = {0},", Configuration.EmsParameters.UseHelpTextIcon ? 1 : 0);
                sb.AppendFormat("ems_UnhandledCallback = \"{0}\",", Server.HtmlEncode(Resources.Messages.UnhandledCallback));
                sb.AppendFormat("ems_FailedToLoadCallbackXml = \"{0}\",", Server.HtmlEncode(Resources.Messages.ErrorLoadingCallbackXml));
                sb.AppendFormat("ems_NoItemSelected = \"{0}\",", Server.HtmlEncode(Resources.Messages.NoItemSelected));
                sb.AppendFormat("ems_InvalidTime = \"{0}\",", Server.HtmlEncode(Resources.Messages.InvalidTime));
                sb.AppendFormat("ems_FirstDateViolation = \"{0}\",", Server.HtmlEncode(Resources.Messages.FirstDateViolation));
                sb.AppendFormat("ems_LastDateViolation = \"{0}\",", Server.HtmlEncode(Resources.Messages.LastDateViolation));
                sb.AppendFormat("ems_InvalidDate = \"{0}\",", Server.HtmlEncode(Resources.Messages.InvalidDate));
                sb.AppendFormat("ems_CloseTheCalendar = \"{0}\",", Server.HtmlEncode(Resources.ScreenText.CloseTheCalendar));
                sb.AppendFormat("ems_LocDetails = \"{0}\",", Server.HtmlEncode(Resources.PageTitles.LocationDetails));
                sb.AppendFormat("ems_ResourceDetails = \"{0}\",", Server.HtmlEncode(Resources.PageTitles.ResourceDetails));
                sb.AppendFormat("ems_BookingDetails = \"{0}\",", Server.HtmlEncode(Resources.PageTitles.BookingDetails));
                sb.AppendFormat("ems_ResDetails = \"{0}\",", Server.HtmlEncode(Resources.PageTitles.ReservationDetails));
                // This is the same connection name buildCookieName appends, so client script can
                // use the per-database cookie names.
                sb.AppendFormat("ems_cookieHash = \"{0}\",", DatabaseFactory.DatabaseConnectionName);
                // Must match the hidden field name and the callback key that ValidateCSRFToken
                // reads.
                sb.AppendFormat("obbevoCSRFTokenField = \"{0}\",", "obbevoCSRFToken");
                sb.AppendFormat("ems_MultipleHolidaysLabel = \"{0}\",", global::Resources.ScreenText.MultipleHolidays);
                sb.AppendFormat("sSelectedColor = \"rgb(255,255,255)\";");
                sb.AppendFormat("vems.isAuthd = {0};", System.Web.HttpContext.Current.Request.IsAuthenticated.ToString().ToLower());
                sb.AppendFormat("vems.is24HrFormat = {0};", Ems.Web.Sites.VirtualEms.Helpers.CultureLocaleHelpers.IsLocale24HrFormat(Request).ToString().ToLower());
                string cancelReasons = Obbevo.Ems.Web.Sites.VirtualEms.ServerApi.GetCancelReasons();
                // Script blocks render in the order they are registered, and this one creates
                // vems, which the ClientLocalization, cancelReasons and other vems assignments
                // rely on.
                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "userLanguage",
                    string.Format("var vems = vems || {{}}; vems.userLanguage = \"{0}\";", System.Web.HttpUtility.JavaScriptStringEncode(Request.UserLanguages != null && Request.UserLanguages.Length > 0 ? Request.UserLanguages[0] : string.Empty)), true);

                // Runs on every non-callback load, pushing the current UI culture's resource
                // strings into the EmsParameters label overrides.
                PopulateLabelParameterOverrides();
                // cancelReasons is written as a raw script expression; an empty value becomes "[]"
                // so vems.cancelReasons is always an array.
                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "cancelReasons",
                    string.Format("vems.cancelReasons = {0};", (!String.IsNullOrEmpty(cancelReasons) && cancelReasons.Length > 0) ? cancelReasons : "[]"), true);
                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "hasBrowseForSpace",
                    string.Format("vems.hasBrowseForSpace = {0};", CurrentPrincipal.IsInRole(VemsRoles.spacebrowser) ? 1 : 0), true);
                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "disableSocialMedia",
                    string.Format("vems.enableSocialMedia = {0};", Configuration.EmsParameters.ShowSocialNetworkingOptions ? 1 : 0), true);
                // Mobile pages and the error page skip the client version check; the error code
                // travels in an encrypted query string.
                if (!(Page is IMobilePage) && !Obbevo.Web.Core.Utilities.IsSpecificPage("ExpectedError.aspx"))
                {
                    SecureQueryString parms = new SecureQueryString();
                    parms["errorCode"] = "IE6";
                    sb.Append(string.Format("Obbevo.checkVersion(\"{0}\");", parms.EncryptedString));
                }

                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ClientLocalization", sb.ToString(), true);

                #endregion
                #region clientcallback

                // Only pages that handle callbacks get Obbevo.pageCallback, which sends the
                // JSON-serialized emsObject with emsObject.router through the script from
                // GetScriptCallbackEventReference.
                if (Page is System.Web.UI.ICallbackEventHandler)
                {
                    Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "Callback", "Obbevo.pageCallback = function (emsObject) { " + GetScriptCallbackEventReference("' + Obbevo.JSON.stringify(emsObject) + '", "' + emsObject.router + '") + "};", true);
                }
                #endregion
                #region holidays

                // Writes ObbevoHolidays as year → month → day objects for holidays whose
                // BuildingId is -1, sorted by date. Descriptions on the same day are joined with
                // ", ". Example: two rows on one day give 'Y':{'M': {'D': {tooltip:"A, B" }}},
                // with month and day as plain numbers such as 7 and 4.
                if (Page is IRegisterHolidays)
                {
                    bool outside, outInner;
                    StringBuilder sb2 = new StringBuilder();

                    sb2.Append("var ObbevoHolidays = {"); // Root
                    var dv = new DataView(Holidays, "BuildingId = -1", "Date", DataViewRowState.CurrentRows);
                    var year = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, string>>>();
                    // First build dictionaries
                    foreach (DataRowView row in dv)
                    {

                        DateTime date = Obbevo.Core.Utilities.GetDate(row["Date"]);
                        if (!year.ContainsKey(date.Year))
                        {
                            year.Add(date.Year, new System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, string>>());
                        }

                        System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, string>> month = year[date.Year];
                        if (!month.ContainsKey(date.Month))
                        {
                            month.Add(date.Month, new System.Collections.Generic.Dictionary<int, string>());
                        }

                        System.Collections.Generic.Dictionary<int, string> day = month[date.Month];
                        if (day.ContainsKey(date.Day))
                        {
                            day[date.Day] = day[date.Day] + ", " + row["Description"];
                        }
                        else
                        {
                            day.Add(date.Day, row["Description"].ToString());
                        }
                    }
                    // Each flag adds a comma before every entry but the first at its level; the
                    // inner flags are reset after a level closes so the next parent's first child
                    // gets no comma.
                    outside = false;
                    outInner = false;
                    bool innerInner = false;
                    foreach (int yearKey in year.Keys) //years
                    {
                        if (outside)
                        {
                            sb2.Append(",");
                        }
                        sb2.AppendFormat("'{0}':{{", yearKey);
                        var months = year[yearKey];
                        foreach (int monthKey in months.Keys)
                        {
                            if (outInner)
                            {
                                sb2.Append(",");
                            }
                            var days = months[monthKey];
                            sb2.AppendFormat("'{0}': {{", monthKey);
                            foreach (int dayKey in days.Keys)
                            {
                                if (innerInner)
                                {
                                    sb2.Append(",");
                                }
                                // escapeQuotes keeps a double quote in a description from ending
                                // the tooltip string literal.
                                sb2.AppendFormat("'{0}': {{tooltip:\"{1}\" }}", dayKey, escapeQuotes(days[dayKey]));
                                innerInner = true;
                            }
                            sb2.Append("}");
                            innerInner = false;
                            outInner = true;
                        }
                        sb2.Append("}");
                        outInner = false;
                        outside = true;
                    }


                    sb2.Append("};");// close root
                    Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "holidays", sb2.ToString(), true);
                }
                #endregion
            }

            // External request handlers skip the token entirely. On a GET a Guid token is made
            // once per session unless suppressed or the page is a popup, then written to a hidden
            // field (empty when none exists). A postback other than to Default.aspx must post back
            // the session token or goes to NoPageAccess; callbacks are checked in
            // RaiseCallbackEvent instead.
            if (!(Page is IExternalRequestHandler))
            {
                if (!Page.IsPostBack)
                {
                    if (!SuppressCSRFToken && !(Page is IPopupWindow) && Session["obbevoCSRFToken"] == null)
                    {
                        Session["obbevoCSRFToken"] = System.Guid.NewGuid();
                    }

                    if (Session["obbevoCSRFToken"] == null)
                    {
                        Page.ClientScript.RegisterHiddenField("obbevoCSRFToken", string.Empty);
                    }
                    else
                    {
                        Page.ClientScript.RegisterHiddenField("obbevoCSRFToken", Session["obbevoCSRFToken"].ToString());
                    }
                }
                // Skip callbacks
                else if (!Page.IsCallback && !Obbevo.Web.Core.Utilities.IsSpecificPage("Default.aspx"))
                {
                    // no csrf token set yet, redirect to default and let them re-login
                    if (Session["obbevoCSRFToken"] == null)
                    {
                        Obbevo.Web.Core.Utilities.RedirectUser("Default.aspx");
                    }
                    //  A CSRF Attack is occurring
                    var passed = Request.Form["obbevoCSRFToken"];
                    var actual = Session["obbevoCSRFToken"].ToString();
                    if (passed != actual)
                    {
                        Obbevo.Web.Core.Utilities.RedirectToExpectedError("NoPageAccess");
                    }

                    // The field is written again because hidden fields are not kept between
                    // postbacks without registration, and the next postback needs the token.
                    Page.ClientScript.RegisterHiddenField("obbevoCSRFToken", Session["obbevoCSRFToken"].ToString());

                }

            }

        }
        #endregion

        /// <summary>
        /// Converts both ids with GetInt before delegating to the int overload.
        /// </summary>
        public void AddFacilityIdsToQueryString(object buildingId, object roomId, bool clearFirst)
        {
            AddFacilityIdsToQueryString(Obbevo.Core.Utilities.GetInt(buildingId), Obbevo.Core.Utilities.GetInt(roomId), clearFirst);
        }

        /// <summary>
        /// clearFirst empties the shared QSBuilder first so only BuildingId and RoomId are carried;
        /// otherwise they are added to what is already there.
        /// </summary>
        public void AddFacilityIdsToQueryString(int buildingId, int roomId, bool clearFirst)
        {
            if (clearFirst)
            {
                this.QSBuilder.Clear();
            }
            this.AddQuerystringValue("BuildingId", buildingId);
            this.AddQuerystringValue("RoomId", roomId);
        }

        #region overidable functionality for Local Event Host...
        /// <summary>
        /// Both GetMessage and GetError look in their resource file first and fall back to web text
        /// with the same key.
        /// </summary>
        protected string GetMessage(string key)
        {
            return getValueFromResourceFileOrWebText(key, Resources.Messages.ResourceManager);
        }

        protected string GetError(string key)
        {
            return getValueFromResourceFileOrWebText(key, Resources.Errors.ResourceManager);
        }
        /// <summary>
        /// Two keys take format arguments: ServerVersionMismatch gets the license version and the
        /// application's version, e.g. "7.3" and "7.2", and VirtualRequiresPatch gets the minimum
        /// patch number. A missing or empty resource falls back to a web text lookup with
        /// AllowEmpty turned off.
        /// </summary>
        private string getValueFromResourceFileOrWebText(string key, System.Resources.ResourceManager rm)
        {
            // These are the only two messages that have anything added, and regardless it should have something... so no need to try to get from web text
            string value;
            int serverVersion = Obbevo.Core.Utilities.GetInt(HttpContext.Current.Application["ServerVersion"]);
            int serverMinorVersion = Obbevo.Core.Utilities.GetInt(HttpContext.Current.Application["ServerMinorVersion"]);
            switch (key)
            {
                case "ServerVersionMismatch":
                    // Reads the license assembly version afresh, because this text can be shown on
                    // a request where checkVersion has already redirected.
                    string serveVer = string.Format("{0}.{1}", serverVersionFromLicenseDll[0], serverVersionFromLicenseDll[1]);
                    string date = string.Format("{0}.{1}", serverVersion, serverMinorVersion);
                    value = string.Format(rm.GetString(key), serveVer, date);
                    break;
                case "VirtualRequiresPatch":
                    value = string.Format(rm.GetString(key), Constants.Other.MinPatchNumberForVirtualInterface(serverVersion));
                    break;
                default:
                    value = rm.GetString(key);
                    break;
            }


            if (string.IsNullOrEmpty(value))
            {
                WebTextCollection fakeColl = new WebTextCollection();
                fakeColl.AllowEmpty = false;
                fakeColl.DatabaseObject = TextDatabaseObject;
                Obbevo.Web.Text.WebText theText = fakeColl.GetByLookupKey(key, -1, ParentTypes.WebTemplate, 0);
                return theText.Text;

            }
            return value;
        }
        #endregion
        /// <summary>
        /// Hands the grid, sort column, direction and data to the shared control utility unchanged.
        /// </summary>
        public void SetBindingForGrid(Obbevo.Web.Controls.ObbevoGridView grid, string sortColumn, string sortDirection, DataView data)
        {
            Obbevo.Web.Controls.Utilities.SetBindingForGrid(grid, sortColumn, sortDirection, data);
        }


        /// <summary>
        /// Reads the database-suffixed cookie; returns -1 when the cookie is absent or its value
        /// cannot be converted.
        /// </summary>
        protected int GetIdFromCookie(string cookieName)
        {
            cookieName = buildCookieName(cookieName);
            System.Web.HttpCookie cookie = Request.Cookies[cookieName];
            if (cookie == null)
                return -1;
            try
            {
                return Obbevo.Core.Utilities.GetInt(cookie.Value);
            }
            catch (FormatException)
            {
                return -1;
            }
        }
        /// <summary>
        /// Same database-suffixed naming as SetCookie; null when the cookie is absent.
        /// </summary>
        protected string GetStringFromCookie(string cookieName)
        {
            cookieName = buildCookieName(cookieName);
            System.Web.HttpCookie cookie = Request.Cookies[cookieName];
            if (cookie == null)
                return null;
            else
                return cookie.Value;
        }

        /// <summary>
        /// Copies each label and title override from the ScreenText resources into the matching
        /// EmsParameters property, so configuration-driven labels follow the current UI culture.
        /// </summary>
        private void PopulateLabelParameterOverrides()
        {
            Configuration.EmsParameters.DefaultPhoneLabelOverride = global::Resources.ScreenText.DefaultPhoneLabelOverride;
            Configuration.EmsParameters.DefaultFaxLabelOverride = global::Resources.ScreenText.DefaultFaxLabelOverride;
            Configuration.EmsParameters.RoomSizeLabelOverride = global::Resources.ScreenText.RoomSizeLabelOverride;
            Configuration.EmsParameters.BuildingTitleSingularOverride = global::Resources.ScreenText.BuildingTitleSingularOverride;
            Configuration.EmsParameters.BuildingTitlePluralOverride = global::Resources.ScreenText.BuildingTitlePluralOverride;
            Configuration.EmsParameters.RoomTitleSingularOverride = global::Resources.ScreenText.RoomTitleSingularOverride;
            Configuration.EmsParameters.RoomTitlePluralOverride = global::Resources.ScreenText.RoomTitlePluralOverride;
            Configuration.EmsParameters.AcademicUnitTitleSingularOverride = global::Resources.ScreenText.AcademicUnitTitleSingularOverride;
            Configuration.EmsParameters.AcademicUnitTitlePluralOverride = global::Resources.ScreenText.AcademicUnitTitlePluralOverride;
            Configuration.EmsParameters.SubjectTitleSingularOverride = global::Resources.ScreenText.SubjectTitleSingularOverride;
            Configuration.EmsParameters.SubjectTitlePluralOverride = global::Resources.ScreenText.SubjectTitlePluralOverride;
            Configuration.EmsParameters.DomainTitleSingularOverride = global::Resources.ScreenText.DomainTitleSingularOverride;
            Configuration.EmsParameters.DomainTitlePluralOverride = global::Resources.ScreenText.DomainTitlePluralOverride;
            Configuration.EmsParameters.EventsTitleSingularOverride = global::Resources.ScreenText.EventsTitleSingularOverride;
            Configuration.EmsParameters.EventsTitlePluralOverride = global::Resources.ScreenText.EventsTitlePluralOverride;
            Configuration.EmsParameters.GroupTitleSingularOverride = global::Resources.ScreenText.GroupTitleSingularOverride;
            Configuration.EmsParameters.GroupTitlePluralOverride = global::Resources.ScreenText.GroupTitlePluralOverride;
            Configuration.EmsParameters.FirstContactTitleOverride = global::Resources.ScreenText.FirstContactTitleOverride;
            Configuration.EmsParameters.AlternateContactTitleOverride = global::Resources.ScreenText.AlternateContactTitleOverride;
            Configuration.EmsParameters.SalesCategoryTitleSingularOverride = global::Resources.ScreenText.SalesCategoryTitleSingularOverride;
            Configuration.EmsParameters.EventCoordinatorTitleOverride = global::Resources.ScreenText.EventCoordinatorTitleOverride;
            Configuration.EmsParameters.SalesCategoryTitlePluralOverride = global::Resources.ScreenText.SalesCategoryTitlePluralOverride;
            Configuration.EmsParameters.BillingReferenceTitleSingularOverride = global::Resources.ScreenText.BillingReferenceTitleSingularOverride;
            Configuration.EmsParameters.BillingReferenceTitlePluralOverride = global::Resources.ScreenText.BillingReferenceTitlePluralOverride;
            Configuration.EmsParameters.PONumberTitleOverride = global::Resources.ScreenText.PONumberTitleOverride;
            Configuration.EmsParameters.AreaTitleSingularOverride = global::Resources.ScreenText.AreaTitleSingularOverride;
            Configuration.EmsParameters.AreaTitlePluralOverride = global::Resources.ScreenText.AreaTitlePluralOverride;
            Configuration.EmsParameters.PrivateLabelOverride = global::Resources.ScreenText.PrivateLabelOverride;
            Configuration.EmsParameters.UserIdLabelOverride = global::Resources.ScreenText.UserIdLabelOverride;
            Configuration.EmsParameters.ExternalReferenceTitleOverride = global::Resources.ScreenText.ExternalReferenceTitleOverride;
            Configuration.EmsParameters.SisTitleOverride = global::Resources.ScreenText.SisTitleOverride;
            Configuration.EmsParameters.AttendeeCompanyLabelOverride = global::Resources.ScreenText.AttendeeCompanyLabelOverride;
            Configuration.EmsParameters.AttendeeEmailLabelOverride = global::Resources.ScreenText.AttendeeEmailLabelOverride;
            Configuration.EmsParameters.AttendeeNameLabelOverride = global::Resources.ScreenText.AttendeeNameLabelOverride;
            Configuration.EmsParameters.AttendeeNotesLabelOverride = global::Resources.ScreenText.AttendeeNotesLabelOverride;
            Configuration.EmsParameters.AttendeePhoneLabelOverride = global::Resources.ScreenText.AttendeePhoneLabelOverride;
            Configuration.EmsParameters.AttendeeVisitorLabelOverride = global::Resources.ScreenText.AttendeeVisitorLabelOverride;
            Configuration.EmsParameters.WebAppLinkTextOverride = global::Resources.ScreenText.WebAppLinkTextOverride;
        }

        /// <summary>
        /// Builds an absolute confirmation link whose encrypted query string carries the type,
        /// email, user id and a UTC expiry in the "u" format. The default lifetime is 24 hours;
        /// ActivateAccount and PasswordReset read their hours from app settings, e.g. "48" gives
        /// now plus 48 hours, and non-numeric text throws FormatException.
        /// </summary>
        public static string GenerateConfirmationUrl(string confType, string emailAddr, string userId, string page = "Confirmation.aspx")
        {
            SecureQueryString parts = new SecureQueryString();
            parts["ConfirmType"] = confType;
            parts["ConfirmEmail"] = emailAddr;

            int hoursTilExpiration = 24;
            switch (confType)
            {
                case "ActivateAccount":
                    hoursTilExpiration = System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["activateAccountExpireHours"] ?? hoursTilExpiration.ToString());
                    break;
                case "PasswordReset":
                    hoursTilExpiration = System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["resetPasswordExpireHours"] ?? hoursTilExpiration.ToString());
                    break;
            }
            parts["ConfirmExpDate"] = System.DateTime.Now.AddHours(hoursTilExpiration).ToUniversalTime().ToString("u");
            parts["WebUserId"] = userId;
            return string.Format("{0}{1}?{2}", Obbevo.Web.Core.Utilities.FullPathToRoot, page, parts.EncryptedString);
        }

        /// <summary>
        /// Encrypts type, email and user id without an expiry, drops the first five characters of
        /// the encrypted string and URL-decodes the rest.
        /// </summary>
        public string GenerateQsHash(string emailType, string emailAddr, string userId = "-1")
        {
            SecureQueryString parts = new SecureQueryString();
            parts["ConfirmType"] = emailType;
            parts["ConfirmEmail"] = emailAddr;
            parts["WebUserId"] = userId;
            return System.Net.WebUtility.UrlDecode(parts.EncryptedString.Substring(5));
        }
    }
}
