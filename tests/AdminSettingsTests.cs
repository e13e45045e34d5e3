// The two admin settings views behind the authentication licence (a licensed copy on port 8124): an
// administrator gets NoPageAccess from Admin/RestAdmin.aspx and Admin_LdapConfiguration.aspx while the
// licence lacks IntegratedAuthentication; once the copy's web.config names it, RestAdmin shows the mobile
// settings (with the mobile SAML request URL set in tblRegistry) and the test's API log file, and the LDAP page the
// root path set in tblRegistry.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class AdminSettingsSite : TestSite
    {
        public AdminSettingsSite() : base(8124, true) { }
    }

    [Collection("Settings rows")]
    public class AdminSettingsTests : IClassFixture<AdminSettingsSite>
    {
        private const string Admin = "settings.admin@example.org", RootPath = "LDAP://ldap.settings.test/dc=example,dc=org";
        private readonly AdminSettingsSite _site;

        public AdminSettingsTests(AdminSettingsSite site)
        {
            _site = site;
        }

        [Fact]
        public void AnAdministratorSeesTheSettingsOnlyWithTheAuthenticationLicence()
        {
            const string cleanup = "DELETE FROM sWebUser WHERE EmailAddress = @Admin; DELETE FROM sSecurityTemplateRole WHERE TemplateID = 9124; DELETE FROM sSecurityTemplate WHERE TemplateID = 9124;"
                + "UPDATE tblRegistry SET Memo = '' WHERE KeyValue IN ('LDAP_LDAPRootPath', 'MOBILE_SAMLRequestURL')";
            Execute(cleanup);
            Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (9124, 'Settings Test'); INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (9124, 'admin'), (9124, 'login');"
                + "INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Settings Admin', @Admin, @Password, 0, 1, 9124, 1)");
            try
            {
                string config = File.ReadAllText(Path.Combine(_site.SiteFolder, "web.config"));
                string logs = Regex.Match(config, "key=\"APILogFileDirectory\" value=\"([^\"]*)\"").Groups[1].Value;
                Directory.CreateDirectory(logs);
                File.WriteAllText(Path.Combine(logs, "settings-test.log"), "test");

                // The module's default licence (VirtualEMS) lacks the authentication feature.
                Uri final = null;
                var cookies = SignIn();
                foreach (string page in new[] { "Admin/RestAdmin.aspx", "Admin_LdapConfiguration.aspx" })
                {
                    string refused = _site.Get(page, out final, cookies);
                    Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);
                    Assert.Contains("do not permit you to access", refused);
                }

                // With the feature named in the copy's web.config the site restarts and reads the setting afresh.
                Execute("UPDATE tblRegistry SET Memo = @RootPath WHERE KeyValue = 'LDAP_LDAPRootPath';"
                    + "UPDATE tblRegistry SET Memo = 'https://idp.settings.test/mobile' WHERE KeyValue = 'MOBILE_SAMLRequestURL'");
                _site.LicenseFeatures("VirtualEMS,IntegratedAuthentication");
                string rest = null;
                for (int i = 0; i < 60 && (rest == null || final.AbsolutePath != "/Admin/RestAdmin.aspx"); i++)
                {
                    Thread.Sleep(2000);
                    cookies = SignIn();
                    rest = _site.Get("Admin/RestAdmin.aspx", out final, cookies);
                }
                Assert.True(final.AbsolutePath == "/Admin/RestAdmin.aspx", rest + _site.LoggedErrors);
                Assert.Contains("\"MobileAuthMethod\":null,\"MobileAuthHeaderVariable\":\"\",\"MobileSAMLRequestURL\":\"https://idp.settings.test/mobile\"", rest);
                Assert.Contains("<a href='APILogFiles/settings-test.log' target='_blank'>settings-test.log</a>", rest);

                string ldap = _site.Get("Admin_LdapConfiguration.aspx", out final, cookies);
                Assert.True(final.AbsolutePath == "/Admin_LdapConfiguration.aspx", ldap + _site.LoggedErrors);
                Assert.Contains("\"LdapPath\":\"" + RootPath + "\"", ldap);
                Assert.Contains("name=\"ctl00$pc$SaveButton\"", ldap);
            }
            finally
            {
                Execute(cleanup);
            }
        }

        private CookieContainer SignIn()
        {
            var cookies = new CookieContainer();
            Assert.Contains("vems.isAuthd = true;", _site.SignIn(Admin, cookies));
            return cookies;
        }

        private static void Execute(string sql)
        {
            TestData.Execute(sql, "Admin", Admin, "RootPath", RootPath, "Password", TestData.Password);
        }
    }
}
