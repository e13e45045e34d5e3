// Test-only HTTP module, added by TestSite to a copy of the site (never to the product): it reads
// EmsLicense from the database, which holds no key, adds the features a test needs (appSetting
// "TestLicensedKeys", default VirtualEMS) to its LicensedKeys, sets its allowed web users and web
// templates (private setters) to "TestLicensedCounts" where a test names it, and stores it, with what the licence
// check (BasePageUtilities.checkLicense) keeps beside a licence it has read, where that check keeps them.
using System;
using System.Data;
using System.Web;
using System.Web.Configuration;
using Obbevo.Core.Configuration;
using Obbevo.Data;
using Obbevo.Ems.License;
using Obbevo.License;

namespace Obbevo.Tests.SiteHost
{
    public class LicensedStateModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.BeginRequest += (sender, e) =>
            {
                HttpApplicationState application = ((HttpApplication)sender).Application;
                if (application["License"] is EmsLicense && Equals(application["LicenseReadOn"], DateTime.Now.Day))
                    return;
                var license = new EmsLicense(int.Parse(WebConfigurationManager.AppSettings["LicenseId"]));
                foreach (string key in (WebConfigurationManager.AppSettings["TestLicensedKeys"] ?? "VirtualEMS").Split(','))
                    license.LicensedKeys.Add((BaseLicense.LicenseKey)Enum.Parse(typeof(BaseLicense.LicenseKey), key.Trim()));
                string counts = WebConfigurationManager.AppSettings["TestLicensedCounts"];
                if (counts != null)
                    foreach (string property in new[] { "AllowedNumberOfWebUsers", "AllowedNumberOfWebTemplates" })
                        typeof(BaseLicense).GetProperty(property).SetValue(license, int.Parse(counts));
                application["hasAuthentication"] = license.HasAuthenticationLicense;
                application["VirtualVersion"] = license.ApplicationVersion;
                application["CompanyName"] = license.CompanyName;
                Database database = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);
                DataRow version = database.ExecuteDataSet(database.GetStoredProcCommand("vems_SystemCheck_GetServerVersion")).Tables[0].Rows[0];
                foreach (string column in new[] { "PatchNumber", "ServerVersion", "ServerMinorVersion" })
                    application[column] = version[column].ToString();
                application["License"] = license;
                application["LicenseReadOn"] = DateTime.Now.Day;
            };
        }

        public void Dispose()
        {
        }
    }
}
