/*
 * Serves the site's home and sign-in page, and also forwards links that carry reservation, booking
 * or two-factor values in the query string. On the first load, Page_Load reads those values and
 * calls redirectUser(false). For a signed-in, active, validated user, redirectUser sends the
 * request on to the summary, cancel, check-in, reconfirm or two-factor page. For anyone else it
 * either saves routing values in a cookie before SAML sign-in or logs the user in from the
 * booking. On every request the page builds the sign-in view model and template JSON and emits the
 * event data as script variables. On the login button, the typed name is joined to a domain and
 * passed to handleLogin, which turns WebUser.LoginResult into a redirect or a message that
 * OnPreRender may still replace.
 */
using Obbevo.Core;
using Obbevo.Ems.Web.Sites.VirtualEms.Infrastructure;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Security;
using Obbevo.Web.Core;
using Obbevo.Web.Text;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using Utilities = Obbevo.Web.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class _Default : BasePage
    {
        /// <summary>
        /// Milliseconds. For signed-in users it is reloaded from the refreshInterval app setting
        /// and raised to at least 60000: a missing or non-numeric setting parses to 0 and becomes
        /// 60000, "30000" becomes 60000, and "120000" is kept.
        /// </summary>
        protected int AutoRefreshInterval = 60000; //1 minute
        /// <summary>
        /// Read from the refreshMyBookings app setting for signed-in users only; bool.TryParse
        /// leaves it false when the setting is missing or not a boolean.
        /// </summary>
        protected bool AutoRefreshBookings = false;
        /// <summary>
        /// Set on every first load by SetClassicRequestLink to an encrypted link to the classic
        /// request form.
        /// </summary>
        protected string ClassicRequestLink = string.Empty;
        /// <summary>
        /// Filled with the quote-escaped update-success text only when the query string carries
        /// ReservationEdit above 0.
        /// </summary>
        protected string LoadActionMessage = string.Empty;
        /// <summary>
        /// Set together with FloormapWebserviceUrl only on a first, non-callback, non-forwarded
        /// load by a user whose UserId is above 0; otherwise both stay empty.
        /// </summary>
        protected string FloorMapHash = string.Empty;
        protected string FloormapWebserviceUrl = string.Empty;

        #region Passed in through Querystring on pageload for handling checkin,reconfirm,cancel and view scenarios
        /// <summary>
        /// -1 means absent. Page_Load forwards when either id is above -1, but redirectUser acts on
        /// an id only when it is above 0.
        /// </summary>
        private Int32 _reservationId = -1;
        private Int32 _bookingId = -1;
        #endregion

        /// <summary>
        /// Compared case-insensitively with "cancel" and "checkin"; any other value, including
        /// none, sends a booking link to the reconfirm page.
        /// </summary>
        private string _action;
        /// <summary>
        /// Only passed on to ReconfirmBookings.aspx in the query string.
        /// </summary>
        private int _statusId;
        /// <summary>
        /// Read on first load only, so it stays 0 on postbacks; a value above 0 leads to
        /// TwoFactor.aspx or, when not signed in, to the login URL.
        /// </summary>
        private int _twofa;
        /// <summary>
        /// Comes from the Timeout query value through Convert.ToBoolean, which gives false for a
        /// missing value and throws FormatException for text other than "true" or "false".
        /// </summary>
        protected bool Timeout;
        /// <summary>
        /// True when the PendingAcct query value is "true"; it puts the pending-account text into
        /// litValidationMsg.
        /// </summary>
        protected bool ShowPendingAcctError;

        /// <summary>
        /// Selects which confirmation email Page_Load sends; empty when absent, so the switch falls
        /// to its default.
        /// </summary>
        protected string ConfMsgType = string.Empty;
        protected string ConfEmail = string.Empty;
        /// <summary>
        /// JSON of event counts for the month, built from the user's today or, on a forwarded load,
        /// an empty EventCounts list so client script still gets an object.
        /// </summary>
        public string EventCountsForMonth { get; set; }
        public string WebTemplates { get; set; }
        /// <summary>
        /// JSON of SignInViewModel, rebuilt on postbacks as well as first loads.
        /// </summary>
        protected string SignInViewModelJson { get; set; }

        /// <summary>
        /// Runs two phases: a first-load-only phase for help, forwarding and confirmation emails,
        /// then a phase shared by every request. Query values are read again in the second phase,
        /// so the fields are filled on postbacks too, when btnLogin_Click and redirectUser need
        /// them.
        /// </summary>
        protected void Page_Load(Object sender, EventArgs e)
        {
            SetDefaultHelpLookupKey("vemsDefaultPageHelp");
            // Decrypted once and reused for every lookup below.
            var querystring = Utilities.DecryptedQueryString;
            Title = Resources.PageTitles.Home;
            var forwarded = false;

            if (!Page.IsPostBack)
            {
                var masterPage = Master as MasterEms;

                // Chooses which help controls show: guests get guestHelp and the guest main text,
                // signed-in users get userHelp.
                var identity = GetIdentityForStaticContext();
                if (!identity.IsAuthenticated)
                {
                    // in guest login mode, the get started help is displayed instead of the user help button which is the opposite for default login mode
                     HomeHelp.LookupKey = "vemsDefaultPageMainGuest";
                    userHelp.Visible = false;
                }
                else
                {
                    bool.TryParse(ConfigurationManager.AppSettings["refreshMyBookings"], out AutoRefreshBookings);
                    int.TryParse(ConfigurationManager.AppSettings["refreshInterval"], out AutoRefreshInterval);
                    // Keeps the refresh interval at no less than one minute, whatever the setting
                    // holds.
                    AutoRefreshInterval = AutoRefreshInterval < 60000 ? 60000 : AutoRefreshInterval;

                    
                    guestHelp.Visible = false;

                }

                if (masterPage != null)
                {
                    masterPage.EnableDelegation();
                    // The help-edit anchor shows only when the user is signed in and the
                    // EditWebText session flag reads true.
                    loginHelpEdit.Visible = identity.IsAuthenticated && Session["EditWebText"] != null && Obbevo.Core.Utilities.GetBool(Session["EditWebText"]);
                }

                // OBBEVO-15240 Help Edit link needed in guest mode, but only available for user with edit help rights or mgr

                if (loginHelpEdit.Visible && BasePage.GetItemFromQueryString("loginedit", querystring, false) == "1")
                {
                    // With loginedit=1 and edit rights, the page tells its script to load in login
                    // form and shows the guest help text, so the guest view can be edited.
                    Page.ClientScript.RegisterClientScriptBlock(GetType(), "loadAsLogin", "var loadAsLogin = true;", true);
                    HomeHelp.LookupKey = "vemsDefaultPageMainGuest";
                    userHelp.Visible = false;
                }


                // These ids, StatusId, Action and twofa are read here so the forwarding test below
                // can run before any other first-load work.
                GetItemFromQueryString(ref _reservationId, "ReservationId", querystring, false);
                GetItemFromQueryString(ref _bookingId, "BookingId", querystring, false);
                // To handle a few features, we need StatusId from the querystring
                GetItemFromQueryString(ref _statusId, "StatusId", querystring, false);
                _action = GetItemFromQueryString("Action", querystring, false);
                GetItemFromQueryString(ref _twofa, "twofa", querystring, false);

                // Forward the user to the requested page but only after the required authentication has succeeded
                if (_reservationId > -1 || _bookingId > -1 || _twofa > 0)
                {
                    // false means that a failed ownership check, not a completed login, is the
                    // only way to go back to Default.aspx. forwarded then makes the event-data
                    // step emit placeholders instead of querying.
                    redirectUser(false);
                    forwarded = true;
                }

                // Null is turned into empty so the switch always has a value to test.
                ConfMsgType = GetItemFromQueryString("ConfirmType", querystring, false) ?? string.Empty;
                ConfEmail = GetItemFromQueryString("ConfirmEmail", querystring, false) ?? string.Empty;

                // After account activation or password reset, a success email is sent through
                // ServerApi with a query hash built from the template name, the address and a user
                // id of "-1".
                switch (ConfMsgType)
                {
                    case "ActivateAccount":
                        ServerApi.SendEmail(GenerateQsHash("SignUpSuccess", ConfEmail, "-1"));
                        break;
                    case "PasswordReset":
                        ServerApi.SendEmail(GenerateQsHash("PasswordResetSuccess", ConfEmail, "-1"));
                        break;
                    default:
                        break;
                }
                SetClassicRequestLink();

                var reservationEdit = 0;
                // ReservationEdit above 0 means the visitor came back from editing a reservation,
                // so a success message is prepared.
                GetItemFromQueryString(ref reservationEdit, "ReservationEdit", querystring, false);
                if (reservationEdit > 0)
                {
                    LoadActionMessage = escapeQuotes(Resources.Messages.ReservationUpdatedSuccess); 
                }
            }
            //Needed for both Postbacks and not
            var ssmodel = new SignInViewModel
            {
                ShowCreateAccountButton = IsAvailableToGuest(VemsRoles.createaccount),
                AllowSignIn = IsAvailableToGuest(VemsRoles.login),
                AccountButtonText = (Configuration.EmsParameters.DefaultWebUserSecurityState == SecurityState.Active) ? escapeQuotes(Resources.ScreenText.CreateAccount) : escapeQuotes(Resources.ScreenText.RequestAccount),
                RequestRoomText = escapeQuotes(Resources.ScreenText.RequestRoom),
                AllowUnauthenticatedRequest = Configuration.EmsParameters.AllowUnauthenticatedRequest,
                DefaultTab = Configuration.EmsParameters.DefaultHomePage,
                DefaultTabUnauthenticated = Configuration.EmsParameters.DefaultHomePageUnauthenticated
            };

            // A DefaultTab query value replaces both default tabs. When it is absent, "-1" keeps
            // the configured ones; for example, DefaultTab=2 casts 2 to HomePageTypes for both.
            // Non-numeric text makes Convert.ToInt32 throw FormatException.
            var tabDirective = Convert.ToInt32(GetItemFromQueryString("DefaultTab", querystring, false) ?? "-1");
            if (tabDirective != -1)
            {
                ssmodel.DefaultTab = (HomePageTypes)tabDirective;
                ssmodel.DefaultTabUnauthenticated = (HomePageTypes)tabDirective;
            }

            SignInViewModelJson = JsonConvert.SerializeObject(ssmodel);

            #region Load Templates from tms_Config
            // The principal wraps the current request identity. Its as-cast VirtualIdentity feeds
            // MenuHelper here and TodayForUser in the event queries below.
            ObbevoPrincipal dp = new ObbevoPrincipal(HttpContext.Current.User.Identity);
            var ident = dp.Identity as VirtualIdentity;
            var menuHelper = new MenuHelper(ident, dp);
            
            // Template items from MenuHelper are serialized on every request, postbacks included.
            WebTemplates = JsonConvert.SerializeObject(menuHelper.BuildTemplateItems());
            #endregion

            SetDefaultHelpLookupKey("VemsLoginHelp");
            Master.RegisterPageCss("login");

            // A Timeout flag resets loggedIn in EMSCookie to "0".
            Timeout = Convert.ToBoolean(GetItemFromQueryString("Timeout", querystring, false));

            //cookie hack...make session cookies non-persistent
            if (Timeout)
            {
                SetCookie("EMSCookie", "loggedIn", "0");
            }
            
            // Read again because the first read above ran only on first load, and the page object
            // is new on each request. On a postback, handleLogin's redirectUser(true) uses these
            // values.
            GetItemFromQueryString(ref _reservationId, "ReservationId", querystring, false);
            GetItemFromQueryString(ref _bookingId, "BookingId", querystring, false);
            
            // To handle a few features, we need StatusId from the querystring
            GetItemFromQueryString(ref _statusId, "StatusId", querystring, false);
            _action = GetItemFromQueryString("Action", querystring, false);

            // Unlike Timeout, this shows a message and leaves the cookie alone.
            ShowPendingAcctError = Convert.ToBoolean(GetItemFromQueryString("PendingAcct", querystring, false));
            if (ShowPendingAcctError)
            {
                litValidationMsg.Text = Resources.Messages.LoginAccountPending;
            }

            if (!Page.IsPostBack)
            {
                //Check For SMTP Settings
                if (!Emailer.HaveEmailParameters || !Configuration.EmsParameters.AllowEmailMyPassword)
                {
                    forgotPasswordContainer.Visible = false;
                    
                }

                //Population Domain List
                if (string.IsNullOrEmpty(Configuration.EmsParameters.LdapDomainList))
                {
                    DomainList.Visible = false;
                }
                else
                {
                    // The SortedList keys the list by domain name, so it binds in sorted order.
                    // Parts are not trimmed, so "A, B" yields "A" and " B", and a repeated name
                    // such as "A,B,A" makes SortedList.Add throw ArgumentException.
                    var sl = new System.Collections.SortedList();
                    var containers = Configuration.EmsParameters.LdapDomainList.Split(',');
                    for (var i = 0; i < containers.Length;i++)
                    {
                        sl.Add(containers[i],containers[i]);
                    }
                    DomainList.DataSource = sl;
                    DomainList.DataBind();

                }

                // Runs after the domain list is bound and its visibility decided, so the stored
                // domain can be selected.
                getLogonNameFromCookie();
            }


            // populate events for today
            string eventsForToday = "[]";
            // Both start as "[]" so the script blocks below are still valid when no data is
            // loaded.
            string eventsForMonth = "[]";

            if (!forwarded)
            {
         
                // Month counts are fetched on every non-forwarded request, postbacks included;
                // today's events and booked dates only on a first load by a signed-in user.
                EventCountsForMonth = ServerApi.GetEventCountsBydate(ident.TodayForUser);
                if (!Page.IsPostBack && !Page.IsCallback && WebUser.UserId > 0)
                {
                    //get the hash right away the js could need it 

                    FloormapWebserviceUrl = Configuration.EmsParameters.FloorMappingWebServiceUrl;
                    FloorMapHash = Obbevo.Ems.Security.SecurityHash.GetFloorMapHash();

                    eventsForToday = ServerApi.SetMyRequestDataVar(ident.TodayForUser);
                    eventsForMonth = ServerApi.GetUserBookedDatesForMonth(ident.TodayForUser);
                }
            }
            else
            {

                // must produce valid variable initialized
                EventCountsForMonth = JsonConvert.SerializeObject(new EventCountModel() { EventCounts = new List<EventCount>() });
                // A forwarded load is leaving the page, so empty models stand in for real data and
                // eventsForMonth stays "[]".
                eventsForToday = JsonConvert.SerializeObject(new MyRequestsDataModel());

            }
            // The JSON strings are written into the script as literal values, so each must be
            // valid JSON.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "todaysEventsForUser", string.Format("vems.todaysEventsForUser = {0};", eventsForToday), true);
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "eventsForMonth", string.Format("Obbevo.eventsForMonth = {0};", eventsForMonth), true);


            // The loginOverrideUrl app setting is placed inside single quotes; when the setting is
            // missing the result is an empty string.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "loginOverrideUrl", string.Format("Obbevo.loginOverrideUrl = '{0}';", ConfigurationManager.AppSettings["loginOverrideUrl"]), true); 
        }

        /// <summary>
        /// Runs after Page_Load and the click handler. With no default web template it overwrites
        /// any login message and disables the login button.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            //OBBEVO-21084 Do no let user sign in or request account until default security template in place
            if (Configuration.EmsParameters.DefaultWebTemplate==0)
            {
               litValidationMsg.Text=Resources.Messages.LoginInvalidDefaultSecurityTemplate;
                btnLogin.Enabled = false;
            }
        }

        /// <summary>
        /// Sends the request on, using the query-derived fields. Signed-in users go to the target
        /// page; others get SAML routing, booking-key login or the login URL. sendToDefault is true
        /// after a login, so a user with no target lands on Default.aspx.
        /// </summary>
        private void redirectUser(bool sendToDefault)
        {
            // All three must hold: a real user id, Active state and a validated account.
            if (WebUser.UserId > 0 && WebUser.SecurityState == UserSecurityState.Active && WebUser.Validated)
            {
                if (_reservationId > 0)
                {
                    // A reservation link opens the summary only for the reservation's owner;
                    // anyone else is sent to Default.aspx.
                    if (ReservationsDatabase.DoesWebUserOwnReservation(_reservationId))
                    {
                        QSBuilder["ReservationId"] = _reservationId.ToString(CultureInfo.InvariantCulture);
                        Utilities.RedirectUser("ReservationSummary.aspx", QSBuilder.EncryptedString);
                    }
                    else
                    {
                        // Reservation Summary via email... only allowed by reservation owner 
                        sendToDefault = true;
                    }
                }
                else if (_bookingId > 0)
                {
                    // ReservationId is still -1 here when the link carried only a booking id; the
                    // check-in branch fills it from the booking row.
                    QSBuilder["ReservationId"] = _reservationId.ToString(CultureInfo.InvariantCulture);
                    QSBuilder["BookingId"] = _bookingId.ToString(CultureInfo.InvariantCulture);

                    if (String.Compare(_action, "cancel", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        Utilities.RedirectUser("CancelBookings.aspx", QSBuilder.EncryptedString);
                    }
                    else if (String.Compare(_action, "checkin", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        var dt = ReservationsDatabase.GetBookingById(_bookingId, false, false);
                        var booking = new Booking();
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            booking.Load(dt.Rows[0]);
                            if (_reservationId <= 0)
                            {
                                // Example: a check-in link with BookingId=57 and no reservation id
                                // takes ReservationID from booking 57's row.
                                _reservationId = Obbevo.Core.Utilities.GetInt(dt.Rows[0]["ReservationID"]);
                            }
                            QSBuilder["ReservationId"] = _reservationId.ToString(CultureInfo.InvariantCulture);
                            // Load and check for status
                            if (booking.GmtEnd > DateTime.UtcNow && booking.StatusType == Configuration.StatusType.BookedSpace)
                            {
                                ReservationsDatabase.ReservationSummaryBookingCheckin(0, _bookingId, 1, -1, "");
                                QSBuilder["ShowCheckInSuccess"] = "1";
                                Utilities.RedirectUser("ReservationSummary.aspx", QSBuilder.EncryptedString);
                            }
                            else
                            {
                                // cannot checkin one that is not pending check-in
                                QSBuilder["ShowCheckInUnavailable"] = "1";
                            }

                        }
                        else
                        {
                            // cannot checkin missing booking
                            QSBuilder["ShowCheckInUnavailable"] = "1";
                        }

                        // The unavailable cases reach the summary page through this redirect, with
                        // ShowCheckInUnavailable set.
                        Utilities.RedirectUser("ReservationSummary.aspx", QSBuilder.EncryptedString);
                    }
                    else
                    {
                        // Any action other than cancel or checkin, including none, goes to
                        // reconfirmation with StatusId.
                        QSBuilder["StatusId"] = _statusId.ToString(CultureInfo.InvariantCulture);
                        Utilities.RedirectUser("ReconfirmBookings.aspx", QSBuilder.EncryptedString);
                    }
                }
                else if (_twofa > 0)
                {
                    Utilities.RedirectUser("TwoFactor.aspx", "");
                }

                if (sendToDefault)
                {
                    // With endResponse true the rest of the request is not run.
                    Response.Redirect("Default.aspx", true);
                }
            }
            else
            {   if (_reservationId > 0)
                {
                    var useSaml = false;
                    // A missing or non-boolean useSaml setting leaves SAML off.
                    bool.TryParse(ConfigurationManager.AppSettings["useSaml"],out useSaml);
                    if (useSaml)
                    {
                        // save info asked for on the request sent to the IDP.....
                        var routingSessionCookie = Request.Cookies["EmsRoutingCookie"];
                        if (routingSessionCookie == null)
                        {
                            routingSessionCookie = new HttpCookie("EmsRoutingCookie");
                        }
                        else
                        {
                            // Removing any cookie already in the response before Add leaves a
                            // single EmsRoutingCookie there.
                            Response.Cookies.Remove("EmsRoutingCookie");
                        }
                        routingSessionCookie["reservationId"] = _reservationId.ToString(CultureInfo.InvariantCulture);
                        routingSessionCookie["action"] = _action;
                        routingSessionCookie["bookingId"] = _bookingId.ToString(CultureInfo.InvariantCulture);
                        //using a session cookie to keep the request initial information when we are bouncing the user to the IDP
                        routingSessionCookie.Expires = DateTime.Now.AddMinutes(5);
                        Response.Cookies.Add(routingSessionCookie);


                        Utilities.RedirectUser(LoginUrl);
                        
                    }

                }
                // email with bookingId (only used for viewing with no QS encryption!)
                if (_bookingId > 0 && !Configuration.EmsParameters.RequireAuthenticationFromLink)
                {
                    // When RequireAuthenticationFromLink is off, a booking id logs in the
                    // booking's login key with an empty password. An Active result then calls
                    // redirectUser(true) and takes the signed-in branch.
                    var userId = SecurityDatabase.GetLoginKeyForBooking(_bookingId);
                    handleLogin(userId, string.Empty);
                }

                if( _twofa > 0 )
                    Utilities.RedirectUser(LoginUrl);

            }
        }

        /// <summary>
        /// Runs on postback after Page_Load has reloaded the query fields, so a login can still
        /// forward to the page the link asked for.
        /// </summary>
        protected void btnLogin_Click(object sender, EventArgs e)
        {
            Page.Validate();

            if (Page.IsValid)
            {
                // Matches any posted key containing userID_input, so a container-prefixed name
                // such as ctl00$main$userID_input is found.
                string userIdField = Request.Form.AllKeys.FirstOrDefault(k => k.Contains("userID_input"));

                string userId = Request.Form[userIdField];
                // The password is read from the pwdhid form field and HTML-decoded before use.
                string pwd = Server.HtmlDecode(Request.Form["pwdhid"]);

                //cookie hack no persistence of cookies
                var myCookie = Request.Cookies["EMSCookie"];
                if (myCookie == null)
                {
                    myCookie = new HttpCookie("EMSCookie");
                }
                else
                {
                    Response.Cookies.Remove("EMSCookie");
                }
                myCookie["email"] = userId;
                myCookie["domain"] = DomainList.Visible ? DomainList.SelectedValue : string.Empty;
                myCookie["loggedIn"] = "0";
                // Kept for a year so getLogonNameFromCookie can prefill the last user name and
                // domain; loggedIn stays "0" until a login succeeds.
                myCookie.Expires = DateTime.Today.AddYears(1);
                Response.Cookies.Add(myCookie);

                //Check to see if we need to append the domain...
                if ((userId.IndexOf("\\") == -1) && userId.IndexOf("@") == -1)
                {
                    string containerToAppend = Configuration.EmsParameters.LdapDomainToAppendToUsers;
                    if (!string.IsNullOrEmpty(containerToAppend))
                    {
                        if (!containerToAppend.EndsWith("\\"))
                            containerToAppend += "\\";
                    }
                    else if(DomainList.Visible)
                    {
                        containerToAppend = DomainList.SelectedValue + "\\";
                    }

                    userId = containerToAppend + userId;
                }

                // The result is shown through litValidationMsg or a redirect, and OnPreRender may
                // still replace it.
                handleLogin(userId, pwd);
            }
        }

        private void handleLogin(string userId, string pwd)
        {

            // Logon fills WebUser, and its LoginResult and SecurityState decide everything below.
            SecurityObject.Logon(userId, -1, pwd, WebUser,  License.AllowedNumberOfWebUsers);

            switch (WebUser.LoginResult)
            {
                case Obbevo.Security.LoginResult.LoginSuccess:
                    {
                        // Only an Active account gets a principal and loggedIn "1"; Pending and
                        // Inactive get messages, and any other state leaves the page as is.
                        switch (WebUser.SecurityState)
                        {
                            case UserSecurityState.Active:
                                SetPrincipal(WebUser);
                                SetCookie("EMSCookie", "loggedIn", "1");
                                // true so that a user with no link target is sent to Default.aspx.
                                redirectUser(true);
                                break;
                            case UserSecurityState.Pending:
                                litValidationMsg.Text = Resources.Messages.LoginAccountPending;
                                break;
                            case UserSecurityState.Inactive:
                                litValidationMsg.Text = Resources.Messages.LoginAccountInactive;
                                break;
                        }

                        break;
                    }
                case Obbevo.Security.LoginResult.AmbiguousUserFound:
                    {
                        litValidationMsg.Text = Resources.Messages.LoginAmbigous;
                        break;
                    }
                case Obbevo.Security.LoginResult.InvalidPassword:
                    {
                        litValidationMsg.Text = Resources.Messages.LoginInvalidPassword;
                        break;
                    }
                case Obbevo.Security.LoginResult.UserNotFound:
                    {
                        litValidationMsg.Text = Resources.Messages.LoginUserNotFound;
                        break;
                    }
                case Obbevo.Security.LoginResult.ResetPassword:
                    {
                        // The principal is set before the redirect so that AccountManagement.aspx
                        // sees a signed-in user for the password reset.
                        SetPrincipal(WebUser);
                        Utilities.RedirectUser("AccountManagement.aspx");
                        break;
                    }

                case Obbevo.Security.LoginResult.DirectoryServiceAuthenticationFailure:
                    {
                        litValidationMsg.Text = Resources.Messages.LoginDirectoryServiceFailure;
                        break;
                    }

                case Obbevo.Security.LoginResult.UserNotValidated:
                case Obbevo.Security.LoginResult.InActiveUser:
                    {
                        // Both unvalidated and inactive users get a link that calls vems.sendEmail
                        // with a SignUpConfirmation hash for their address and id, placed into the
                        // message's format slot.
                        var qs = GenerateQsHash("SignUpConfirmation", WebUser.EmailAddress, WebUser.UserId.ToString());

                        litValidationMsg.Text = string.Format(Resources.Messages.LoginUserNotValidated,
                                                              "<a role=\"button\" href=\"#\" onclick=\"vems.sendEmail('" + qs + "')\">" + Resources.Messages.LoginUserNotValidatedLink + "</a>");
                        break;
                    }
            }
        }

        /// <summary>
        /// Fills the user name box and its data-cookie-value attribute from EMSCookie's email
        /// value; the domain is restored only when the list is shown.
        /// </summary>
        private void getLogonNameFromCookie()
        {
            var myCookie = Request.Cookies["EMSCookie"];
            if (myCookie != null)
            {
                userID_input.Attributes["data-cookie-value"] = myCookie.Values["email"];
                userID_input.Text = myCookie.Values["email"];

                if(DomainList.Visible)
                    SafeSetDropDown(myCookie.Values["domain"], DomainList);
            }
        }

        private void SetClassicRequestLink()
        {
            // ProcessTemplateId "-1" is encrypted into the query so the classic form opens without
            // a chosen template.
            var qs = new SecureQueryString();
            qs["ProcessTemplateId"] = "-1";
            ClassicRequestLink = Utilities.BuildVirtualPath("ClassicRequestForm.aspx?" + qs.EncryptedString);
        }

        /// <summary>
        /// Hides the base Master with a BaseMasterPage-typed one so RegisterPageCss can be called
        /// without a cast.
        /// </summary>
        public new Obbevo.Web.Core.BaseMasterPage Master
        {
            get { return (Obbevo.Web.Core.BaseMasterPage)base.Master; }
        }
    }

}
