// The two admin settings views behind the authentication licence (a licensed copy on port 8124): an
// administrator gets NoPageAccess from Admin/RestAdmin.aspx and Admin_LdapConfiguration.aspx while the
// licence lacks IntegratedAuthentication; once the copy's web.config names it, RestAdmin shows the mobile
// settings and the test's API log file, and the LDAP page the root path set in tblRegistry.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Obbevo.Data;
using Obbevo.Security;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class AdminSettingsSite : TestSite
    {
        public AdminSettingsSite() : base(8124, true) { }
    }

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
                + "UPDATE tblRegistry SET Text = '' WHERE KeyValue = 'LDAP_LDAPRootPath'";
            Execute(cleanup);
            Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (9124, 'Settings Test'); INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (9124, 'admin'), (9124, 'login');"
                + "INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Settings Admin', @Admin, @Password, 0, 1, 9124, 1)");
            try
            {
                string webConfig = Path.Combine(_site.SiteFolder, "web.config");
                string config = File.ReadAllText(webConfig);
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
                Execute("UPDATE tblRegistry SET Text = @RootPath WHERE KeyValue = 'LDAP_LDAPRootPath'");
                File.WriteAllText(webConfig, config.Replace("<appSettings>",
                    "<appSettings>\n    <add key=\"TestLicensedKeys\" value=\"VirtualEMS,IntegratedAuthentication\" />"));
                string rest = null;
                for (int i = 0; i < 60 && (rest == null || final.AbsolutePath != "/Admin/RestAdmin.aspx"); i++)
                {
                    Thread.Sleep(2000);
                    cookies = SignIn();
                    rest = _site.Get("Admin/RestAdmin.aspx", out final, cookies);
                }
                Assert.True(final.AbsolutePath == "/Admin/RestAdmin.aspx", rest + _site.LoggedErrors);
                Assert.Contains("\"MobileAuthMethod\":null,\"MobileAuthHeaderVariable\":\"\"", rest);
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
            Uri final;
            var cookies = new CookieContainer();
            string page = _site.Get("Default.aspx", out final, cookies);
            var fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(page, "<input[^>]*>"))
            {
                Match name = Regex.Match(input.Value, "name=\"([^\"]*)\"");
                if (name.Success && !input.Value.Contains("type=\"submit\""))
                    fields[name.Groups[1].Value] = WebUtility.HtmlDecode(Regex.Match(input.Value, " value=\"([^\"]*)\"").Groups[1].Value);
            }
            fields["ctl00$pc$userID_input"] = Admin;
            fields["pwdhid"] = "Sesame#42";
            fields["ctl00$pc$btnLogin"] = "Login";

            var request = (HttpWebRequest)WebRequest.Create(_site.Url + "Default.aspx");
            request.CookieContainer = cookies;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] body = Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                Assert.Contains("vems.isAuthd = true;", reader.ReadToEnd());
            return cookies;
        }

        private static void Execute(string sql)
        {
            Database db = DatabaseFactory.CreateDatabase("obbevoConnection");
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "Admin", DbType.String, Admin);
            db.AddInParameter(cmd, "RootPath", DbType.String, RootPath);
            db.AddInParameter(cmd, "Password", DbType.String, PasswordHelper.TripleDESEncrypt("Sesame#42"));
            db.ExecuteNonQuery(cmd);
        }
    }
}
