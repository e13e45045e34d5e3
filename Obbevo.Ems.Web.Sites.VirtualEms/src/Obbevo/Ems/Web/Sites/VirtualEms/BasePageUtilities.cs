namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Configuration;
    using Obbevo.Core;
    using Obbevo.Core.Configuration;
    using Obbevo.Data;
    using Obbevo.Ems.License;
    using Errors = Obbevo.Web.Core.Constants.Errors;

    /// <summary>
    /// Reads the licence once a day and keeps it for the whole application, as the licence page
    /// of the administration functions does.
    /// </summary>
    public class BasePageUtilities
    {
        /// <summary>
        /// The licence cached by checkLicense, or null when no valid licence has been read.
        /// </summary>
        public EmsLicense CurrentLicense
        {
            get { return HttpContext.Current.Application["License"] as EmsLicense; }
        }

        /// <summary>
        /// Reads the licence when none is cached for today. Without the portal licence the user is
        /// sent to NoLicense, past its date to LicenseExpired, and the licence is not cached.
        /// </summary>
        public void checkLicense()
        {
            HttpApplicationState application = HttpContext.Current.Application;
            if (application["License"] is EmsLicense && Equals(application["LicenseReadOn"], DateTime.Now.Day))
                return;

            EmsLicense license;
            try
            {
                string licenseIdString = WebConfigurationManager.AppSettings["LicenseId"];
                license = string.IsNullOrEmpty(licenseIdString)
                    ? new EmsLicense()
                    : new EmsLicense(Utilities.GetInt(licenseIdString));
            }
            catch (Exception ex)
            {
                Obbevo.Web.Core.Global.LogError(ex, Errors.DatabaseConnectivityFailure, "BasePage");
                return;
            }

            // Known before the licence is judged, so the error pages can still run.
            application["hasAuthentication"] = license.HasAuthenticationLicense;
            application["VirtualVersion"] = license.ApplicationVersion;
            application["CompanyName"] = license.CompanyName;

            Database database = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);
            DataTable serverVersions = database.ExecuteDataSet(database.GetStoredProcCommand("vems_SystemCheck_GetServerVersion")).Tables[0];
            application["PatchNumber"] = serverVersions.Rows[0]["PatchNumber"].ToString();
            application["ServerVersion"] = serverVersions.Rows[0]["ServerVersion"].ToString();
            application["ServerMinorVersion"] = serverVersions.Rows[0]["ServerMinorVersion"].ToString();

            string refusal = Refusal(license);
            if (refusal != null)
            {
                Obbevo.Web.Core.Utilities.RedirectToExpectedError(refusal);
                return;
            }

            application["License"] = license;
            application["LicenseReadOn"] = DateTime.Now.Day;
        }

        /// <summary>
        /// The error that refuses a licence: NoLicense without the portal licence, LicenseExpired
        /// past its date; null when it may be used.
        /// </summary>
        public static string Refusal(EmsLicense license)
        {
            if (!license.HasVirtualLicense)
                return Errors.NoLicense;
            if (DateTime.Now > license.ProductExpirationDate)
                return Errors.LicenseExpired;
            return null;
        }
    }
}
