/*
 * Drives an administration page. Each load checks the session, prepares the mobile redirect and
 * PAM configuration URLs, and shows the license assembly version, database connectivity, a log
 * file list and license details. It also applies the allowCustomJs setting. The toggle buttons
 * flip the session flags EditWebText, ShowErrorInfo and DisableCustomJS and relabel themselves,
 * while ClearCache_Click empties the cache and refreshes settings. Each handler hands its message
 * to the browser through a "post-message" script block that defines postMessage. readLicense_Click
 * reads a new license, stores it and the server versions in application state, and marks
 * IsLicensePostBack.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.Common;
using System.Reflection;
using Obbevo.ExceptionHandling.Loggers;
using System.Configuration;
using System.Web.Configuration;

using Obbevo.Core;
using Obbevo.Core.Configuration;
using Obbevo.Data;
using DataAccessLayer = Obbevo.Data.DatabaseFactory;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;

public partial class AdminFunctions : BasePage
{
    /// <summary>
    /// Backing field for the license property; it is null until first read and stays null if
    /// reading fails, so a later access tries again.
    /// </summary>
    private Obbevo.Ems.License.EmsLicense _license;
    /// <summary>
    /// Set on every load to an ExpectedError.aspx redirect that carries an encrypted errorCode of
    /// NoMobileAccess.
    /// </summary>
    public string MobileRedirectUrl = string.Empty;
    /// <summary>
    /// Stays empty unless the license includes Exchange and the URL derivation in Page_Load
    /// succeeds.
    /// </summary>
    public string PamUrl = string.Empty;

    #region Event Handlers

    /// <summary>
    /// Perform Static Binds and Initial Page Setup
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Stops the rest of the setup when the admin role is not open to guests and the session
        // has timed out.
        if (!BasePage.IsAvailableToGuest(Obbevo.Security.VemsRoles.admin) && DidSessionTimeout())
            return;

        Obbevo.Web.Core.SecureQueryString qs = new Obbevo.Web.Core.SecureQueryString();
        qs["errorCode"] = "NoMobileAccess";
        MobileRedirectUrl = Obbevo.Web.Core.Utilities.BuildRedirectUrl("ExpectedError.aspx", qs.EncryptedString, true);

        AllowedRoles.Add(Obbevo.Security.VemsRoles.admin);
        Master.SuppressHelpText();

        // Cleared on every load; click handlers run after Page_Load, so only a readLicense_Click
        // in the same request can set it back to "true".
        IsLicensePostBack.Value = String.Empty;
        // Both hidden fields hold either "true" or an empty string, never "false".
        HasLDAP.Value = License.HasAuthenticationLicense ? "true" : String.Empty;
        HasPAM.Value = License.HasExchangeLicense ? "true" : String.Empty;
        if (License.HasExchangeLicense)
        {
            try
            {
                // The fixed URI's last segment is "Service.asmx" (the query is not a segment), so
                // that text in the configured PAM web service URL is replaced with PamConfig.aspx.
                // If the text is absent the URL is kept unchanged, and any exception leaves PamUrl
                // empty.
                Uri emsHostName = new Uri("http://localhost/pamwebservice44/Service.asmx?WSDL");
                PamUrl = EmsParameters.PamWebServiceUrl.Replace(emsHostName.Segments.Last(), "PamConfig.aspx");
            }
            catch (Exception) { PamUrl = string.Empty; }
        }

        var assemblyReferences = Assembly.GetExecutingAssembly().GetReferencedAssemblies();

        // Finds the referenced Obbevo.Ems.License assembly and shows its full version; the loop
        // stops at the first match, and the label is untouched if nothing matches.
        for (var assemblyIndex = 0; assemblyIndex < assemblyReferences.Length; ++assemblyIndex)
        {
            if (assemblyReferences[assemblyIndex].Name.StartsWith("Obbevo") &&
                0 == StringComparer.InvariantCultureIgnoreCase.Compare("Obbevo.Ems.License", assemblyReferences[assemblyIndex].Name))
            {
                NumericVersionNumber.Text = assemblyReferences[assemblyIndex].Version.ToString();
                break;
            }
        }

        // The empty postMessage is registered only on a first, non-callback request. On postbacks
        // the click handlers register the same type and key with their own message. A second block
        // with the same type and key is ignored, so registering here as well would hide theirs.
        if (!Page.IsPostBack && !Page.IsCallback)
        {
            Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "post-message", @"var postMessage='';", true);
        }

        // Restores button captions from session flags on a first request; each caption names the
        // action the next click will take, e.g. EditWebText true shows the disable caption.
        if (!Page.IsPostBack)
        {
            if (Session["EditWebText"] != null && Obbevo.Core.Utilities.GetBool(Session["EditWebText"]))
            {
                this.EnableHelpText.Text = Resources.ScreenText.DisableHelpTextEditMode;
            }

            if (Session["DisableCustomJS"] != null && Obbevo.Core.Utilities.GetBool(Session["DisableCustomJS"]))
            {
                this.DisableCustomJavascript.Text = Resources.ScreenText.EnableCustomJs;
            }

            // A missing ShowErrorInfo flag counts as off, so the caption offers to enable detailed
            // errors.
            if (Session["ShowErrorInfo"] != null)
            {
                this.EnableDetailedError.Text = Obbevo.Core.Utilities.GetBool(Session["ShowErrorInfo"]) ? Resources.ScreenText.DisableDetailedError : Resources.ScreenText.EnableDetailedError;
            }
            else
            {
                this.EnableDetailedError.Text = Resources.ScreenText.EnableDetailedError;
            }

        }

        // These panels are rebuilt on every request, postbacks included.
        setDatabaseTable();
        buildErrorFileTable();
        setLicenseTable();

        // The custom JavaScript toggle and its help stay visible when allowCustomJs is absent or
        // parses as true; a non-bool value such as "yes", or "false", hides both.
        if (System.Configuration.ConfigurationManager.AppSettings["allowCustomJs"] != null)
        {
            bool allowCustomJs = false;
            if (!bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["allowCustomJs"], out allowCustomJs))
            {
                this.DisableCustomJavascript.Visible = DisableCustomJsHelp.Visible = false;
            }
            else
            {
                if (!allowCustomJs)
                {
                    this.DisableCustomJavascript.Visible = DisableCustomJsHelp.Visible = false;
                }
            }
        }
    }

    /// <summary>
    /// Button Click Handler for Clearing the Cache
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void ClearCache_Click(object sender, EventArgs e)
    {
        // Removes each entry from the application-wide cache by its key.
        foreach (System.Collections.DictionaryEntry entry in HttpContext.Current.Cache)
        {
            HttpContext.Current.Cache.Remove(entry.Key.ToString());
        }

        Obbevo.Ems.Web.Sites.VirtualEms.Security.VirtualSecurity.SetForUnauthenticated(null);

        EmsParameters.Refresh();
        Obbevo.Web.Text.WebTextCollection.ClearList();

        Master.OutMessage = Resources.Messages.CacheCleared;
        // Passes the result message to the browser under the same script key that Page_Load uses
        // for the empty default.
        Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "post-message", String.Format(@"var postMessage='{0}';", Master.OutMessage), true);        
    }

    /// <summary>
    /// Button Click Handler for Enabling Help Text Edit Mode
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void EnableHelpText_Click(object sender, EventArgs e)
    {
        // A missing EditWebText flag counts as off, so the first click turns edit mode on; after
        // that each click flips the flag, and the caption always names the opposite action.
        if (Session["EditWebText"] != null)
        {
            if (Obbevo.Core.Utilities.GetBool(Session["EditWebText"]))
            {
                Session["EditWebText"] = false;
                Master.OutMessage = Resources.Messages.HelpTextEditModeDisabled;
                EnableHelpText.Text = Resources.ScreenText.EnableHelpText;
            }
            else
            {
                Session["EditWebText"] = true;
                Master.OutMessage = Resources.Messages.HelpTextEditModeEnabled;
                EnableHelpText.Text = Resources.ScreenText.DisableHelpTextEditMode;
            }
        }
        else
        {
            Session["EditWebText"] = true;
            Master.OutMessage = Resources.Messages.HelpTextEditModeEnabled;
            EnableHelpText.Text = Resources.ScreenText.DisableHelpTextEditMode;
        }
        Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "post-message", String.Format(@"var postMessage='{0}';", Master.OutMessage), true);
    }

    protected void EnableDetailedError_Click(object sender, EventArgs e)
    {
        // Same toggle pattern for ShowErrorInfo: missing or false becomes true, true becomes
        // false, and the message and caption are set to match.
        if (Session["ShowErrorInfo"] != null)
        {
            if (Obbevo.Core.Utilities.GetBool(Session["ShowErrorInfo"]))
            {
                Session["ShowErrorInfo"] = false;
                Master.OutMessage = Resources.Messages.DetailedErrorModeDisabled;
                EnableDetailedError.Text = Resources.ScreenText.EnableDetailedError;
            }
            else
            {
                Session["ShowErrorInfo"] = true;
                Master.OutMessage = Resources.Messages.DetailedErrorModeEnabled;
                EnableDetailedError.Text = Resources.ScreenText.DisableDetailedError;
            }
        }
        else
        {
            Session["ShowErrorInfo"] = true;
            Master.OutMessage = Resources.Messages.DetailedErrorModeEnabled;
            EnableDetailedError.Text = Resources.ScreenText.DisableDetailedError;
        }
        Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "post-message", String.Format(@"var postMessage='{0}';", Master.OutMessage), true);
    }

    protected void DisableCustomJs_Click(object sender, EventArgs e)
    {
        // Here the flag runs against the caption: DisableCustomJS true means custom JavaScript is
        // off, so the button then offers EnableCustomJs.
        if (Session["DisableCustomJS"] != null)
        {
            if (Obbevo.Core.Utilities.GetBool(Session["DisableCustomJS"]))
            {
                Session["DisableCustomJS"] = false;
                Master.OutMessage = Resources.Messages.CustomJsEnabled;
                DisableCustomJavascript.Text = Resources.ScreenText.DisableCustomJs;
            }
            else
            {
                Session["DisableCustomJS"] = true;
                Master.OutMessage = Resources.Messages.CustomJsDisabled;
                DisableCustomJavascript.Text = Resources.ScreenText.EnableCustomJs;
            }
        }
        else
        {
            Session["DisableCustomJS"] = true;
            Master.OutMessage = Resources.Messages.CustomJsDisabled;
            DisableCustomJavascript.Text = Resources.ScreenText.EnableCustomJs;
        }

        Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "post-message", String.Format(@"var postMessage='{0}';", Master.OutMessage), true);
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Builds the log file rows as raw HTML for ErrorLogHolder: a count of all files in the
    /// directory, then one link per listed file.
    /// </summary>
    private void buildErrorFileTable()
    {
        var fileDirectory = String.Empty;

        // The LogFileDirectory setting, when present, is used as is; otherwise the site's LogFiles
        // folder is mapped to a physical path.
        if (WebConfigurationManager.AppSettings["LogFileDirectory"] == null)
        {
            fileDirectory = HttpContext.Current.Server.MapPath("~/LogFiles/");
        }
        else
        {
            fileDirectory = WebConfigurationManager.AppSettings["LogFileDirectory"];
        }

        StringBuilder htmlBuilder = new StringBuilder();

        if (Directory.Exists(fileDirectory))
        {
            DirectoryInfo di = new DirectoryInfo(fileDirectory);
            var logFiles = di.GetFiles();

            // After sorting with CompareFileAttributes on last write time, at most the first 100
            // files are linked, listed in ascending last-write order. The count still covers every
            // file, e.g. 250 files give a count of 250 but only 100 links.
            Array.Sort(logFiles, new CompareFileAttributes(CompareFileAttributes.CompareUsing.LastWriteTime));

            htmlBuilder.AppendFormat("<tr><td><span>{0}</span><span class='file-count'>{1}</span></td>",
                Resources.ScreenText.FileCount,
                logFiles.Length
                );

            foreach (FileInfo f in logFiles.Take(100).OrderBy(f => f.LastWriteTime))
            {
                htmlBuilder.AppendFormat("<tr><td><a href='LogFiles/{0}' target='_blank'>{0}</a></td></tr>", f.Name);
            }
        }
        else
        {
            // A missing directory yields a single message row instead of a count.
            htmlBuilder.Append("<tr><td>No Log Files available</td></tr>");
        }

        ErrorLogHolder.InnerHtml = htmlBuilder.ToString();
    }

    /// <summary>
    /// Runs the server version stored procedure only as a connectivity check; its rows are not read
    /// here.
    /// </summary>
    private void setDatabaseTable()
    {
        try
        {
            var database = DataAccessLayer.CreateDatabase(Defaults.ConnectionName);
            DbCommand myCommand = database.GetStoredProcCommand("vems_SystemCheck_GetServerVersion");

            DataTable serverVersions = database.ExecuteDataSet(myCommand).Tables[0];
            DbConnectionString.Text = database.ConnectionStringWithoutCredentials;
            serverVersions.Dispose();
            // Yes is set only after the query succeeds; any exception sets No and leaves the
            // connection string label unchanged.
            ConnectionSuccess.Text = "Yes";
        }
        catch (Exception)
        {
            ConnectionSuccess.Text = "No";
        }
    }

    /// <summary>
    /// Fills the license panel with the application version, additional package codes, expiry date
    /// and web user counts, the counts formatted in invariant culture.
    /// </summary>
    private void setLicenseTable()
    {
        var assemblyReferences = Assembly.GetExecutingAssembly().GetReferencedAssemblies();

        for (var assemblyIndex = 0; assemblyIndex < assemblyReferences.Length; ++assemblyIndex)
        {
            if (assemblyReferences[assemblyIndex].Name.StartsWith("Obbevo") &&
                0 == StringComparer.InvariantCultureIgnoreCase.Compare("Obbevo.Ems.License", assemblyReferences[assemblyIndex].Name))
            {
                var version = assemblyReferences[assemblyIndex].Version.ToString();
                var index = version.IndexOf(".", version.IndexOf(".") + 1);
                AppVersion.Text = index > 0 ? String.Format("v{0}", version.Substring(0, index)) : version;
                break;
            }
        }

        ProductCodes.Text = buildLicenseCodes();
        ExpirationDate.Text = license.ProductExpirationDate.ToShortDateString();
        AllowedNumberOfUsers.Text = license.AllowedNumberOfWebUsers.ToString(System.Globalization.CultureInfo.InvariantCulture);
        ActualUsers.Text = license.NumberOfActiveWebUsers.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Joins the first column of each AdditionalPackages row with ", ", e.g. rows A and B give "A,
    /// B"; a null view is replaced by an empty DataView, giving an empty string.
    /// </summary>
    private string buildLicenseCodes()
    {
        List<String> codeList = new List<string>();
        
        foreach (DataRowView row in license.AdditionalPackages ?? new DataView())
        {
            codeList.Add(row[0].ToString());
        }

        return String.Join(", ", codeList);
    }
    #endregion

    /// <summary>
    /// Reads the license once per page instance and caches it in _license. An empty or missing
    /// LicenseId setting uses the parameterless constructor; otherwise the setting is converted
    /// with GetInt. On failure the full exception text is shown in LicenseMessage and null is
    /// returned.
    /// </summary>
    private Obbevo.Ems.License.EmsLicense license
    {
        get
        {
            if (_license == null)
            {
                try
                {
                    string licenseIdString = System.Web.Configuration.WebConfigurationManager.AppSettings["LicenseId"];
                    _license = string.IsNullOrEmpty(licenseIdString)
                        ? new Obbevo.Ems.License.EmsLicense()
                        : new Obbevo.Ems.License.EmsLicense(Utilities.GetInt(licenseIdString));
                }
                catch (Exception exLicense)
                {
                    LicenseMessage.Visible = true;
                    LicenseMessage.Text = "Failed reading license: <br/> " + exLicense.ToString();
                }
            }

            return _license;
        }
    }

    /// <summary>
    /// Typed access to the master page, used for SuppressHelpText and OutMessage.
    /// </summary>
    public Obbevo.Web.Core.BaseMasterPage Master { get { return (Obbevo.Web.Core.BaseMasterPage)Page.Master; } }
    
    /// <summary>
    /// Builds a fresh license rather than using the cached property, validates it, and stores it
    /// and the database server versions in application state for the whole site.
    /// </summary>
    protected void readLicense_Click(object sender, EventArgs e)
    {
                     
        try
        {
                 
            Obbevo.Ems.License.EmsLicense licenseForConfig;

            try
            {
                String licenseIdString = WebConfigurationManager.AppSettings["LicenseId"];

                licenseForConfig = string.IsNullOrEmpty(licenseIdString) 
                    ? new Obbevo.Ems.License.EmsLicense() 
                    : new Obbevo.Ems.License.EmsLicense(Obbevo.Core.Utilities.GetInt(licenseIdString));                   
             }
             catch (Exception ex)
             {
                 // A construction failure is logged and the method returns before its final lines,
                 // so IsLicensePostBack stays empty and no message script is registered.
                 Obbevo.Web.Core.Global.LogError(ex, "DatabaseConnectivityFailure", "BasePage");
                return;
             }     

            // A license without virtual licensing, or one whose expiry date has passed, sends the
            // request to the matching error code through RedirectToError.
            if (!licenseForConfig.HasVirtualLicense)
            {
                Obbevo.Web.Core.Utilities.RedirectToError("NoLicense");
            }

            if (DateTime.Now > licenseForConfig.ProductExpirationDate)
            {
                Obbevo.Web.Core.Utilities.RedirectToError("LicenseExpired");
            }

            // Cache the license to the whole web application
            HttpContext.Current.Application["License"] = licenseForConfig;
            // Only the day of the month (1 to 31) is stored, not the full date.
            HttpContext.Current.Application["LicenseReadOn"] = DateTime.Now.Day;
            HttpContext.Current.Application["hasAuthentication"] = licenseForConfig.HasAuthenticationLicense;
            HttpContext.Current.Application["VirtualVersion"] = licenseForConfig.ApplicationVersion;
            HttpContext.Current.Application["CompanyName"] = licenseForConfig.CompanyName;

            // CompatibilityCheck
            Database database = DataAccessLayer.CreateDatabase(Defaults.ConnectionName);
            DbCommand myCommand = database.GetStoredProcCommand("vems_SystemCheck_GetServerVersion");

            DataTable serverVersions = database.ExecuteDataSet(myCommand).Tables[0];

            // The first row of the result supplies PatchNumber, ServerVersion and
            // ServerMinorVersion; an empty result throws and ends in the outer catch, which shows
            // the error message.
            HttpContext.Current.Application["PatchNumber"] = serverVersions.Rows[0]["PatchNumber"].ToString();
            HttpContext.Current.Application["ServerVersion"] = serverVersions.Rows[0]["ServerVersion"].ToString();
            HttpContext.Current.Application["ServerMinorVersion"] = serverVersions.Rows[0]["ServerMinorVersion"].ToString();

            // Refresh License Page
            setLicenseTable();
            LicenseMessage.Visible = true;
            LicenseMessage.Text = "License read successfully";
        }
        catch(Exception LicenseExc)
        {
            LicenseMessage.Visible = true;
            LicenseMessage.Text = "Error Occured Attempting to read license<br>" + LicenseExc.Message;
        }
        // Set to "true" after either success or a caught error; the message is encoded with
        // JavaScriptStringEncode before going into the single-quoted postMessage literal.
        IsLicensePostBack.Value = "true";
        Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "post-message", String.Format(@"var postMessage='{0}';", HttpUtility.JavaScriptStringEncode(LicenseMessage.Text)), true);    
    }
}
