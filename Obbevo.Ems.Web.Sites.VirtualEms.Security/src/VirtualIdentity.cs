using System;
using System.Collections;
using System.Data;

using Obbevo.Ems.Web.Sites.VirtualEms.Security.Interfaces;
using Obbevo.Security;
using Obbevo.Security.Interfaces;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Security
{
    /// <summary>
    /// This implementation of IWebIdentity provides identity information for a web application.
    /// </summary>
    [Serializable]
    public class VirtualIdentity : BaseWebIdentity, IVirtualIdentity
    {

        #region Fields

        private string _networkId;
        private int _timezoneId;
        private DataTable _delegates;
        private string _calendarPathText = "";
        private MenuItemCollection _menu = new MenuItemCollection();
        private double _todaysGmtBias;
        private string _originalUserName;
        /// <summary>
        /// Starts at -1 until the page loader sets it, so a non-negative value shows that an
        /// original user was recorded.
        /// </summary>
        private int _originalUserId = -1;
        private string _originalEmail;
        private bool _emailOptOut;
        private bool _validated;

        /// <summary>
        /// The original user's templates and menus are kept apart from the current user's, because
        /// they drive the UI in delegate mode.
        /// </summary>
        private WebTemplateCollection<WebTemplate> _originalTemplates = new WebTemplateCollection<WebTemplate>();
        private MenuItemCollection _originalMenu = new MenuItemCollection();

        private WebTemplateCollection<WebTemplate> _templates = new WebTemplateCollection<WebTemplate>();
        /// <summary>
        /// New identities start out allowed to log in until a loader changes the state.
        /// </summary>
        private UserSecurityState _securityState = UserSecurityState.Active;
        #endregion

        #region Constructors

        public VirtualIdentity()
            : base()
        {
        }

        #endregion

        #region Properties

        public override string LogonName
        {
            get
            {
                // Under either directory sign-in method the logon name is the network ID. It is
                // null until NetworkId is set, even if the base class holds a name.
                if (this.Authentication == AuthenticationMethod.DirectoryService || this.Authentication == AuthenticationMethod.WindowsAuthentication)
                {
                    return this.NetworkId;
                }
                return base.LogonName;
            }
        }

        // From LDS
        public string NetworkId
        {
            get
            {
                return this._networkId;
            }
            set
            {
                this._networkId = value;
            }
        }

        // From Configuration Context
        public int TimeZoneId
        {
            get
            {
                return _timezoneId;
            }

            set
            {
                this._timezoneId = value;
            }
        }

        // From Configuration Context
        public string TimeZoneDescription
        {
            get;
            set;
        }

        // From Configuration Context
        public string CalendarPathText
        {
            get
            {
                return this._calendarPathText;
            }
            set
            {
                this._calendarPathText = value;
            }
        }

        // From userDataLoader - SET IN CONTEXT
        // This returns those users whom I have assigned privileges to act on my behalf.
        public DataTable Delegates
        {
            // Null until a loader assigns it, so readers must allow for a missing table.
            get { return _delegates; }
            set { _delegates = value; }
        }

        // This is returned by the userDataLoader(if LDS user), or from the Configuration Context (Same CONTEXT) MenuItemCollection
        public MenuItemCollection Menu
        {
            // There is no setter, so callers fill this collection in place and the reference never
            // changes.
            get { return this._menu; }
        }

        public bool IsInRole(VemsRoles requestedRole, string roleList)
        {
            // The list is split on '|' and matched exactly, case included, against the enum
            // member's name; for example, "Admin|Editor" matches only VemsRoles.Admin or
            // VemsRoles.Editor, and whitespace around a name stops it matching. roleList must not
            // be null, or Split throws.
            ArrayList roleArray = new ArrayList(roleList.Split('|'));

            if (roleArray == null) return false;
            if (roleArray.Contains(requestedRole.ToString()))
            {
                return true;
            }
            return false;
        }

        // This is returned by userDataLoader (if LDS user)
        public double TodaysGmtBias
        {
            get { return this._todaysGmtBias; }
            set { this._todaysGmtBias = value; }
        }

        // A convenience datetime property, equivalent to the datetime representation of today from the users timezone relative perspective.
        public DateTime TodayForUser
        {
            get
            {
                // A time zone id of zero or less means no user time zone is set, so the server
                // clock is used instead of UTC plus the bias.
                if (TimeZoneId > 0)
                {
                    // TodaysGmtBias is a count of minutes added to UTC; a bias of -300 gives UTC
                    // minus five hours. The result is the start of that day, like DateTime.Today.
                    return DateTime.UtcNow.AddMinutes(TodaysGmtBias).Date;
                }
                else
                {
                    return DateTime.Today;
                }
            }
        }


        // A convenience datetime property, equivalent to a UTC instant adjusted to the users timezone relative perspective.
        public DateTime NowForUser
        {
            get
            {
                if (TimeZoneId > 0)
                {
                    // The bias holds for today only, so an instant on another day may need a
                    // different offset.
                    return DateTime.UtcNow.AddMinutes(TodaysGmtBias);
                }
                else
                {
                    return DateTime.Now;
                }
            }
        }

        // A convenience property who's value is set by the page loader in the case of user-switching possibilites
        public int OriginalUserId
        {
            get { return this._originalUserId; }
            set { this._originalUserId = value; }
        }

        // A convenience property who's value is set by the page loader in the case of user-switching possibilites
        public string OriginalUserName
        {
            get { return this._originalUserName; }
            set { this._originalUserName = value; }
        }

        // A convenience property who's value is set by the page loader in the case of user-switching possibilities
        public string OriginalEmail
        {
            get { return this._originalEmail; }
            set { this._originalEmail = value; }
        }

        // A convenience property who's value is set by the page loader in the case of user-switching possibilities
        public string OriginalExternalReference
        {
            get;
            set;
        }

        public string OriginalNetworkId
        {
            get;
            set;
        }

        // A convenience property that is used to log actual user transactions
        public override string AuditName
        {
            get
            {
                // While acting on someone else's behalf, audit records carry the original user's
                // name, so the person who really acted is logged. An empty or null original name
                // falls back to the current Name.
                if (string.IsNullOrEmpty(this.OriginalUserName)) return this.Name;
                else return this.OriginalUserName;
            }
        }

        // Returns the value of the Config Context so that the UIconstructor
        // can determine whether or not to display email offers
        public bool EmailOptOut
        {
            get { return this._emailOptOut; }
            set { this._emailOptOut = value; }
        }

        // These are templates defined by the original user of the session if a delegate mode is activated.
        // It is the templates of the orginal user that are used to generate the UI.
        public WebTemplateCollection<WebTemplate> OriginalTemplates
        {
            get { return this._originalTemplates; }
        }

        // It is the menus of the orginal user that are used to generate the UI.
        public MenuItemCollection OriginalMenu
        {
            get { return this._originalMenu; }
        }

        // Templates are page-level configurations (top, left, bottom and centered content) that get their
        // attributes and content from the database, unique per user
        public WebTemplateCollection<WebTemplate> Templates
        {
            // Read-only reference; templates are added to this collection instead of replacing it.
            get { return this._templates; }
        }

        public UserSecurityState SecurityState
        {
            get { return this._securityState; }
            set { this._securityState = value; }
        }

        public bool Validated { get => this._validated; set => this._validated = value; }
        /// <summary>
        /// Null means no two-factor state has been set.
        /// </summary>
        public int? TwoFactorState { get; set; }
        #endregion

    }
}
