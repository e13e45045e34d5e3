// Test-only HTTP module, added by TestSite to a copy of the site (never to the product): it reads
// EmsLicense from the database, which holds no key, adds the features a test needs (appSetting
// "TestLicensedKeys", default VirtualEMS) to its LicensedKeys, and stores it where the licence check
// keeps the licence it has read.
using System;
using System.Web;
using System.Web.Configuration;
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
                application["License"] = license;
                application["LicenseReadOn"] = DateTime.Now.Day;
            };
        }

        public void Dispose()
        {
        }
    }
}
