/*
 * Holds string constants that the web layer shares: relative script folders, query-string, session
 * and config key names, error codes, page paths, a role name and cookie names. Each is a public
 * const, so its value is compiled into the code that uses it, and callers must be rebuilt when a
 * value changes. Each key has to match the code that reads or writes the same query string,
 * session, config or cookie entry.
 */
using System;

namespace Obbevo.Web.Core.Constants
{
	public class Pathing
	{
		/// <summary>
		/// These paths have no leading slash but do end in one, because Utilities puts them after
		/// PathToRoot (which ends in "/") and before the file name: "/" + "Scripts/PageScripts/" +
		/// "grid.js" gives "/Scripts/PageScripts/grid.js".
		/// </summary>
		public const String PathToPageScripts = @"Scripts/PageScripts/";
		public const String PathToIncludes = @"Scripts/vems/";
    }

	public class Querystring
	{
		public const String BuildingId = "BuildingId";
		public const String RoomId = "RoomId";
		/// <summary>
		/// This value equals the "errorCode" literal that Utilities.RedirectToError and
		/// RedirectToExpectedError write into the encrypted query string, so the two must change
		/// together.
		/// </summary>
		public const String Error = "errorCode";
		public const String WebTextLookupKey = "LookupKey";
		public const String WebTextParentType = "ParentType";
		public const String WebTextParentId = "ParentId";
        public const String ImageId = "ImageId";
        public const String AttachmentId = "AttachmentId";

		// Used mainly for the Upload Handler
		public const String ConnectionName = "ConnectionName";
		public const String StoredProcedureName = "StoredProcName";

	    // Used for passing user credentials to an overlay application
	    public const String AuthorizationCookieName = "authCookieName";
	    public const string FromImageTable = "FromImageTable";
	    public const string ShowAvailability = "ShowAvailability";
    }

	public class Errors
	{
		public const String MissingOrInvalidQuerystringItem = "MissingOrInvalidExpectedQuerystring";
		public const String AmbiguousUser = "AmbiguousUser";
		public const String InvalidPassword = "InvalidPassword";
		public const String UserNotFound = "UserNotFound";
		public const String DatabaseConnectivityFailure = "DatabaseConnectivityFailure";
		public const String NoLicense = "NoLicense";
		public const String LicenseExpired = "LicenseExpired";
		public const String ViolatedUserCount = "ViolatedUserCount";
		public const String BadLicenseKey = "BadLicenseKey";
		public const String UnknownError = "UnknownError";
		public const String InvalidDefaultTemplate = "InvalidDefaultTemplate";
	    public const String NoAccessToPage = "NoPageAccess";
        public const String ErrorLoadingImage = "ErrorLoadingImage";
        public const String ErrorLoadingAttachment = "ErrorLoadingAttachment";
        public const String NoAccessToItem = "NoAccessToItem";
        public const String NoMobileAccess = "NoMobileAccess";
        public const String UserValidationFailed = "UserValidationFailed";
        public const String NullUser = "NullUser";
    }

	public class WebConfigKeys
	{
		/// <summary>
		/// Global.LogError reads this appSettings key. When its value equals "true", ignoring case,
		/// it writes the log entry to the response with line breaks turned into "&lt;br /&gt;".
		/// </summary>
		public const String ShowErrorInfo = "showErrorInfo";
		public const String HideBrowserWarning = "HideBrowserWarning";
	}

	public class Pages
	{
		/// <summary>
		/// Error and ExpectedError must stay bare file names. Global.PageSuppressesRedirect
		/// compares them, ignoring case, with the file name of the request path, so a folder prefix
		/// would never match.
		/// </summary>
		public const String Error = @"Error.aspx";
		public const String ExpectedError = @"ExpectedError.aspx";
		public const String Login = @"Default.aspx";
		public const String Default = @"Default.aspx";
		/// <summary>
		/// Paths with a folder, like this one, go through BuildVirtualPath, which adds PathToRoot
		/// in front of them.
		/// </summary>
		public const String EditWebText = @"Admin/EditWebText.aspx";
		public const String BrowseWebText = @"Admin/BrowseWebText.aspx";
        public const String AttachmentHandler = @"AttachmentHandler.axd";

        //Login Specific
        public const String AccountManagement = @"AccountManagement.aspx";
        public const String Confirmation = @"Confirmation.aspx";
        public const String ForgotPassword = @"ForgotPassword.aspx";
        public const String ChangePassword = @"ChangePassword.aspx";
        public const String TwoFactor = @"TwoFactor.aspx";
    }

	public class Roles
	{
		public const String Admin = @"admin";
	}

    public class ApplicationAndSessionTokens
    {
        public const String EditWebText = @"EditWebText";
        public const String LicenseReadOn = @"LicenseReadOn";
        public const String HasAuthentication = @"hasAuthentication";
        public const String ObbevoUser = @"ObbevoUser";
        public const String License = @"License";
        //Used to turn on/off detailed error messages
        public const String ShowErrorInfo = @"ShowErrorInfo";
        // Used to turn on/off Custom JavaScript For Testing Purposes
        public const String DisableCustomJs = "DisableCustomJS";
        //Session CSRF Token
        public const string ObbevoCSRFToken = "obbevoCSRFToken";
    }

    public class CookieNames
    {
        public const String Login = @"EMSCookie";
		public const String Routing = @"EmsRoutingCookie";
		public const String BadBrowser = @"EmsBadBrowserCookie";
    }
}
