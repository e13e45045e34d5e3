public partial class AdminFunctions
{
    protected global::System.Web.UI.WebControls.HiddenField HasLDAP;
    protected global::System.Web.UI.WebControls.HiddenField HasPAM;
    protected global::System.Web.UI.WebControls.Literal VirtualEmsVersion;
    protected global::System.Web.UI.WebControls.Literal NumericVersionNumber;
    protected global::System.Web.UI.WebControls.Label ConnectionSuccess;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl DbConnectionStringLabel;
    protected global::System.Web.UI.WebControls.Label DbConnectionString;
    protected global::System.Web.UI.WebControls.Label ClearCacheHelp;
    protected global::System.Web.UI.WebControls.Button EnableHelpText;
    protected global::System.Web.UI.WebControls.Label EnableHelpTextEditModeHelp;
    protected global::System.Web.UI.WebControls.Button EnableDetailedError;
    protected global::System.Web.UI.WebControls.Label EnableDetailedErrorHelp;
    protected global::System.Web.UI.WebControls.Button DisableCustomJavascript;
    protected global::System.Web.UI.WebControls.Label DisableCustomJsHelp;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl ErrorLogHolder;
    protected global::System.Web.UI.WebControls.Button readLicense;
    protected global::System.Web.UI.WebControls.HiddenField IsLicensePostBack;
    protected global::System.Web.UI.WebControls.Label LicenseMessage;
    protected global::System.Web.UI.WebControls.Label AppVersion;
    protected global::System.Web.UI.WebControls.Label ProductCodes;
    protected global::System.Web.UI.WebControls.Label ExpirationDate;
    protected global::System.Web.UI.WebControls.Label AllowedNumberOfUsers;
    protected global::System.Web.UI.WebControls.Label ActualUsers;
}
