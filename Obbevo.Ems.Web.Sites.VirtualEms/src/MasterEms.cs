using System;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using Obbevo.Web.Text;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obbevo.Ems.Web.Sites.VirtualEms.Infrastructure;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Resources;
using Obbevo.Security;
using MenuItem = Obbevo.Ems.Web.Sites.VirtualEms.Models.MenuItem;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;

public class MasterEms : BaseMasterPage
{
    #region Properties

    /// <summary>
    /// Gets or sets a value indicating whether [suppress master container elements].
    /// </summary>
    /// <value>
    /// <c>true</c> if [suppress master container elements]; otherwise, <c>false</c>.
    /// </value>
    public bool SuppressMasterContainerElements { get; set; }

    /// <summary>
    /// Gets or sets the menu json.
    /// </summary>
    /// <value>
    /// The menu json.
    /// </value>
    protected string MenuJson { get; set; }

    #endregion


    protected string logoImg, logoImgMobile, outMsg, outMsgTitle, loginUrl;
    protected bool showActAs;
    protected bool showHelpTextEdit;
    protected bool showBadBrowserAlert;
    private bool _enablePageOptions;

    #region Page control declarations

    /// <summary>
    /// Control collection for current master page head section.
    /// </summary>
    protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

    /// <summary>
    /// Control collection for current master page head section.
    /// </summary>
    protected global::System.Web.UI.WebControls.ContentPlaceHolder headContentHolder;

    /// <summary>
    /// Control collection for current master page.
    /// </summary>
    protected global::System.Web.UI.HtmlControls.HtmlForm VirtualEmsForm;

    /// <summary>
    /// Control collection for current master page.
    /// </summary>
    protected global::Obbevo.Web.Controls.ApplicationLabelText ApplicationTitle;

    /// <summary>
    /// Control collection for current master page.
    /// </summary>
    protected global::System.Web.UI.WebControls.ValidationSummary Summary;

    /// <summary>
    /// Control collection for current master page.
    /// </summary>
    protected global::Obbevo.Web.Controls.WebText DefaultHelp;

    /// <summary>
    /// Control collection for current master page.
    /// </summary>
    protected global::System.Web.UI.WebControls.ContentPlaceHolder pc;

    /// <summary>
    /// Control collection for current master page.
    /// </summary>
    protected global::System.Web.UI.WebControls.Image LoadingImage;

    /// <summary>
    /// Control collection for current master page.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label LoadingText;

    /// <summary>
    /// Control collection for current master page.
    /// </summary>
    protected global::Obbevo.Web.Controls.WebText OnPageHelp;

    /// <summary>
    /// Control collection for current master page.
    /// </summary>
    protected global::System.Web.UI.WebControls.ContentPlaceHolder bottomJSHolder;

    #endregion

    /// <summary>
    /// Page_s the load.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        //Load common path to root javascript object
        if (!this.Page.IsCallback)
        {
            //write global js const and vars
            var loginUrl = "Logout.aspx";
            // Session.Timeout is in minutes and the script needs milliseconds, so a 20-minute
            // session becomes ems_sessionMilli=1200000; InvariantCulture keeps the number free of
            // group separators.
            var pathToRoot = string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "var PathToRoot = '{0}',ems_PauseToLoadMsg = \"{1}\",ems_Loading = \"{2}\",ems_sessionMilli={3},ems_timeOutUrl=\"{4}\";",
            Obbevo.Web.Core.Utilities.PathToRoot,
            ScreenText.PauseToLoadTip,
            ScreenText.Loading,
            this.Session.Timeout * 60 * 1000,
            loginUrl);

            //if this is an iframe-ignore change
            var iframeConfigSetting = System.Configuration.ConfigurationManager.AppSettings["disallowParentFrames"];
            // Only a case-insensitive "true" turns on frame breaking; any other value, or no
            // setting, leaves framing allowed.
            if (!string.IsNullOrEmpty(iframeConfigSetting) && StringComparer.OrdinalIgnoreCase.Compare(iframeConfigSetting, "true") == 0)
            {
                // Appended to the same script block, so it runs only when the master's globals are
                // registered.
                pathToRoot += "if (top.frames.length!=0){top.location=self.document.location;}";
            }

            // The type and key pair dedupes the block, so a content page that registers the same
            // key first keeps its own script.
            this.Page.ClientScript.RegisterClientScriptBlock(GetType(), "masterPageJs", pathToRoot, true);

            // activate the Enhanced UI Menu Mechanism
            var principal = new ObbevoPrincipal(HttpContext.Current.User.Identity);
            // The identity may not be a VirtualIdentity, in which case vIdentity is null and
            // MenuHelper receives null.
            var vIdentity = principal.Identity as VirtualIdentity;
            var baseMenu = new MenuHelper(vIdentity, principal);
            List<MenuItem> menus = null;
            
            menus = baseMenu.BuildMenu();

            // The built menu goes to the page as JSON; a null list serializes to "null", so client
            // code must handle that.
            MenuJson = Newtonsoft.Json.JsonConvert.SerializeObject(menus);

            //set page properties
            showActAs =
                   (BasePage.GetIdentityForStaticContext().Delegates != null
                        ? BasePage.GetIdentityForStaticContext().Delegates.Rows.Count
                        : 0) > 1 && principal.IsInRole(VemsRoles.admin);

            // Editing help text needs the session flag to be both present and true by GetBool.
            showHelpTextEdit = (Session["EditWebText"] != null && Obbevo.Core.Utilities.GetBool(Session["EditWebText"]));


            //Only empty master message and title if there was an actual out message to display
            if (!this.Page.IsPostBack || !this.Page.EnableViewState)
            {
                // On a first load, or when view state is off, no prior message can carry over, so
                // it is cleared; a postback with view state keeps it.
                OutMessage = string.Empty;
            }

            // get custom and default logo images
            try
            {
                // get custom logo image
                string customLogoimg = Directory.GetFiles(Server.MapPath("~/Images"))
                   .Where(file => file.ToLower().Contains("customlogo."))
                   .FirstOrDefault();

                // get default logo image
                logoImg = Path.GetFileName(customLogoimg ??
                             Directory.GetFiles(Server.MapPath("~/Images"))
                                 .Where(file => file.ToLower().Contains("logo."))
                                 .FirstOrDefault());

                // get custom logo image used for mobile
                string customMobileLogoimg = Directory.GetFiles(Server.MapPath("~/Images"))
                  .Where(file => file.ToLower().Contains("customlogomobile."))
                  .FirstOrDefault();

                // if a custom logo img is used and a custom image for mobile is not - use to logoimg else
                // get mobile specific image
                if (customMobileLogoimg == null && customLogoimg != null)
                {
                    // A custom desktop logo with no custom mobile logo is also used on mobile, so
                    // a stock mobile logo is never mixed with a custom brand.
                    logoImgMobile = logoImg;
                }
                else
                {
                    // Otherwise the order is the custom mobile logo, then any file whose name
                    // contains "logomobile.".
                    logoImgMobile = Path.GetFileName(customMobileLogoimg ??
                                     Directory.GetFiles(Server.MapPath("~/Images"))
                                         .Where(file => file.ToLower().Contains("logomobile."))
                                         .FirstOrDefault());
                }
            }
            catch (Exception)
            {
                // we don't need to handle the exception since it will just result in a no logo image
            }

            // entry page path is optionally overridden
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["loginOverrideUrl"]))
            {
                // An override URL is used exactly as configured, with no query string added.
                this.loginUrl = ConfigurationManager.AppSettings["loginOverrideUrl"];
            }
            else // default entry page behavior
            {
                // The default entry page opens on tab 0, passed through an encrypted query string.
                var queryString = new SecureQueryString {{"DefaultTab", 0.ToString()}};
                this.loginUrl = string.Format("{0}?{1}", "Default.aspx", queryString.EncryptedString);
            }
        }
    }

    /// <summary>
    /// Gets or sets the application title text.
    /// </summary>
    /// <value>The application title text.</value>
    public string ApplicationTitleText
    {
        get 
        {
            return this.ApplicationTitle.Text;
        }

        set 
        {
            this.ApplicationTitle.Text = value;
        }
    }

    /// <summary>
    /// Gets or sets the out message.
    /// </summary>
    /// <value>The out message.</value>
    public override string OutMessage
    {
        get
        {
            // Both getter and setter map null to empty, so callers never see null.
            return outMsg ?? string.Empty;
        }

        set
        {
            outMsg = value ?? string.Empty;
        }
    }

    /// <summary>
    /// Gets or sets the out message title.
    /// </summary>
    /// <value>The out message title.</value>
    public override string OutMessageTitle
    {
        get
        {
            return outMsgTitle ?? string.Empty;
        }

        set
        {
            outMsgTitle = value ?? string.Empty;
        }
    }

    /// <summary>
    /// Gets the form's error summary.
    /// </summary>
    /// <value>The form's error summary.</value>
    public override ValidationSummary ErrorSummary
    {
        get 
        {
            if (this.Summary == null)
            {
                // The message says the master page must supply a ValidationSummary with id
                // "Summary"; a null control here fails on first use.
                throw new Exception("Your master page must supply a Validation Summary with id of Summary");
            }

            return this.Summary;
        }
    }

    /// <summary>
    /// Gets the default content holder.
    /// </summary>
    /// <value>
    /// The default content holder.
    /// </value>
    public override ContentPlaceHolder PageContentHolder
    {
        get
        {
            return pc;
        }
    }
     
    /// <summary>
    /// Gets or sets the lookup key for default help.
    /// </summary>
    /// <value>
    /// The lookup key for default help.
    /// </value>
    public override string DefaultHelpLookupKey
    {
        get
        {
            return DefaultHelp.LookupKey;
        }

        set
        {
            DefaultHelp.LookupKey = value;
        }
    }

    /// <summary>
    /// Sets the default help parent values.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="parentType">Type of the parent.</param>
    /// <param name="parentId">The parent id.</param>
    public override void SetDefaultHelpParentValues(string key, ParentTypes parentType, int parentId)
    {
        // Same as the four-argument overload with forceLookup set to false.
        this.SetDefaultHelpParentValues(key, parentType, parentId, false);
    }

    /// <summary>
    /// Sets the default help parent values.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="parentType">Type of the parent.</param>
    /// <param name="parentId">The parent id.</param>
    /// <param name="forceLookup">if set to <c>true</c> [force lookup].</param>
    public override void SetDefaultHelpParentValues(string key, ParentTypes parentType, int parentId, bool forceLookup)
    {
        DefaultHelp.LookupKey = key;
        DefaultHelp.ParentType = parentType;
        DefaultHelp.ParentId = parentId;
        DefaultHelp.ForceLookup = forceLookup;
    }

    /// <summary>
    /// Gets or sets the page label.
    /// </summary>
    /// <value>
    /// The page label.
    /// </value>
    /// <exception cref="System.NotSupportedException"></exception>
    public override string PageLabel
    {
        get
        {
            // Both accessors always throw, so any page that touches PageLabel fails at run time.
            throw new NotSupportedException("Virtual EMS has dropped the support for page labels");
        }

        set
        {
            throw new NotSupportedException("Virtual EMS has dropped the support for page labels");
        }
    }

    /// <summary>
    /// Gets or sets the page label lookup key.
    /// </summary>
    /// <value>
    /// The page label lookup key.
    /// </value>
    /// <exception cref="System.NotSupportedException"></exception>
    public override string PageLabelLookupKey
    {
        get
        {
            throw new NotSupportedException("Virtual EMS has dropped the support for page labels");
        }

        set
        {
            throw new NotSupportedException("Virtual EMS has dropped the support for page labels");
        }
    }

    /// <summary>
    /// Suppresses the help text.
    /// </summary>
    public override void SuppressHelpText()
    {
        // AllowEmpty is set together with hiding, so the hidden help control allows empty text.
        this.DefaultHelp.AllowEmpty = true;
        this.DefaultHelp.Visible = false;
    }

    /// <summary>
    /// Gets or sets a value indicating whether [enable page options].
    /// </summary>
    /// <value>
    /// <c>true</c> if [enable page options]; otherwise, <c>false</c>.
    /// </value>
    public override bool EnablePageOptions
    {
        get
        {
            return _enablePageOptions;
        }
        set
        {
            _enablePageOptions = value;
        }
    }

    /// <summary>
    /// Android App Store URL.
    /// </summary>
    /// <value>
    /// The Android URL.
    /// </value>
    public string AndroidAppStoreURL
    {
        get
        {
            return EmsParameters.AndroidAppStoreUrl;
        }
    }

    /// <summary>
    /// IOS App Store URL.
    /// </summary>
    /// <value>
    /// The IOS URL.
    /// </value>
    public string IOSAppStoreURL
    {
        get
        {
            return EmsParameters.IOSAppStoreUrl;
        }
    }

    /// <summary>
    /// Gets the field used for authentication.
    /// </summary>
    public AuthenticationFields AuthenticationField
    {
        get
        {
            return EmsParameters.FieldForAuthentication;
        }
    }

    public void EnableDelegation()
    {
    }

    /// <summary>
    /// Handles the SelectedIndexChanged event of the DelegatesBox control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    protected void DelegatesBox_SelectedIndexChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Handles the PreRender event of the Page control.
    /// </summary>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    protected override void OnPreRender(EventArgs e)
    {
        // Base pre-render runs first, then the theme CSS, then custom scripts, then the theme,
        // then the header data-bind, so the data-bind sees every registration.
        base.OnPreRender(e);

        //register core Master styles
        RegisterCustomCss();

        bool allowJs = false;

        // A missing or unparsable allowCustomJs leaves custom scripts off.
        if (System.Configuration.ConfigurationManager.AppSettings["allowCustomJs"] != null
            && bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["allowCustomJs"], out allowJs))
        {
            // if allow then
            if (allowJs)
            {
                //do not load custom scripts unless the user has not disabled them
                if (Session["DisableCustomJS"] == null || !Obbevo.Core.Utilities.GetBool(Session["DisableCustomJS"]))
                {
                    //register custom Ems Scripts
                    RegisterCustomScripts();
                }
            }
        }

        //register custom styles
        RegisterCustomTheme();

        // Binds expressions in the page header after the custom CSS and theme have been
        // registered.
        this.Page.Header.DataBind();

        var hideBrowserAlert = System.Configuration.ConfigurationManager.AppSettings["HideBrowserWarning"];
        // A case-insensitive "true" for HideBrowserWarning suppresses the warning for everyone.
        if (!string.IsNullOrEmpty(hideBrowserAlert)
            && StringComparer.InvariantCultureIgnoreCase.Compare("true", hideBrowserAlert) == 0)
        {
            showBadBrowserAlert = false;
        }
        else
        {
            //validate the bad browser cookie hasn't been set
            HttpCookie cookie = Request.Cookies["EmsBadBrowserCookie"];
            // The cookie marks that this browser has been checked once, so the check and any alert
            // run only until the cookie comes back.
            if (cookie == null)
            {
                var browserToLower = (Request.Browser.Browser.ToLowerInvariant());
                // A version string that is not a plain number falls back to the major version.
                decimal version;
                if (!decimal.TryParse(Request.Browser.Version, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out version))
                {
                    version = Request.Browser.MajorVersion;
                }
                switch (browserToLower)
                {
                    case "chrome":
                        showBadBrowserAlert = version < 25;
                        break;
                    case "firefox":
                        showBadBrowserAlert = version < 45;
                        break;
                    // A browser reported as "ie" whose user agent contains "safari/" is held to
                    // the Safari rule, version 6; otherwise the IE rule, version 10.
                    case "ie":
                        //determine whether if is safari
                        if (Request.ServerVariables["HTTP_USER_AGENT"].ToLowerInvariant().Contains("safari/"))
                        {
                            showBadBrowserAlert = version < 6;
                        }
                        else
                        {
                            showBadBrowserAlert = version < 10;
                        }
                        break;
                    case "internetexplorer":
                        showBadBrowserAlert = version < 10;
                        break;
                    case "safari":
                        showBadBrowserAlert = version < 9;
                        break;
                    default:
                        // Any browser name not listed is treated as unsupported and warned.
                        showBadBrowserAlert = true;
                        break;
                }

                // The cookie has no expiry set, so it lasts only for the browser session and the
                // check repeats in a new session.
                cookie = new HttpCookie("EmsBadBrowserCookie");
                Response.Cookies.Add(cookie);
            }
        }
    }

    /// <summary>
    /// Registers the custom css.
    /// </summary>
    protected override void RegisterCustomCss()
    {
        var cssFile = EmsParameters.ThemeStyleSheet;
        if (!string.IsNullOrEmpty(cssFile))
        {
            // A theme stylesheet is added only if the file exists under ~/Content, so a bad
            // setting is ignored.
            if (File.Exists(Server.MapPath("~/Content/" + cssFile)))
            {
                this.CustomCssList.Add("~/Content/" + cssFile);
            }
        }

        //add custom css files
        base.RegisterCustomCss();

        var styleContent = EmsParameters.ThemeStyles;
        if (!string.IsNullOrEmpty(styleContent))
        {
            //Add any custom styles.
            this.CustomCssText = string.Format("<style>{0}</style>", styleContent);
        }

    }

    /// <summary>
    /// Setting the help text to center.
    /// </summary>
    public override void SetHelpTextToCenter()
    {
        // Always throws; callers of SetHelpTextToCenter fail on this master page.
        throw new Exception("The method or operation is not implemented.");
    }
}
