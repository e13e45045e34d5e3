// The directory settings and directory sign-in, and the REST and mobile settings (a copy licensed with
// IntegratedAuthentication on port 8241, and a private slapd on port 8249 that TestDirectory loads from
// tests/Directory): an administrator saves the LDAP settings on Admin_LdapConfiguration.aspx as its script posts them,
// and its test fields sign a directory user in (and fail with a wrong password); with LDAP_Authenticate on, a
// directory user signs in on Default.aspx with the directory password, gets the templates of the security template
// their directory group maps to (sLdapGroupTemplate), is refused with a wrong one, and a domain from the domain list
// goes before the id; a directory user the portal does not know is made a web user with their group's template
// (VEMS_AutoCreateUsers) and kept up to date from the directory (LDAP_UdpateUserFromDS); the administrator saves the
// mobile settings through ServerApi.asmx/SaveRestAdmin, which refuses a user who is no administrator; the communicator
// lists the directory's groups by name when it is no Active Directory. Shares the settings rows with
// AdminSettingsTests, hence the collection.
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obbevo.Security.Ldap;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class DirectorySite : TestSite
    {
        public DirectorySite() : base(8241, true, "VirtualEMS,IntegratedAuthentication") { }
    }

    /// <summary>
    /// A slapd of its own (tests/Directory/slapd.conf in a run folder, loaded with tests/Directory/directory.ldif), stopped
    /// with the tests.
    /// </summary>
    public class TestDirectory : IDisposable
    {
        public const int Port = 8249;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "obbevo-slapd-" + Port);
        private readonly Process _slapd;

        public TestDirectory()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "start-site.sh")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            string source = Path.Combine(root, "tests", "Directory"), config = Path.Combine(_folder, "slapd.conf");
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
            Directory.CreateDirectory(Path.Combine(_folder, "db"));
            File.WriteAllText(config, File.ReadAllText(Path.Combine(source, "slapd.conf")).Replace("@FOLDER@", _folder));
            using (Process load = Process.Start("/usr/sbin/slapadd", "-q -f " + config + " -l " + Path.Combine(source, "directory.ldif")))
                load.WaitForExit();
            _slapd = Process.Start(new ProcessStartInfo("/usr/sbin/slapd", "-f " + config + " -h ldap://127.0.0.1:" + Port + "/ -d 0") { UseShellExecute = false });
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                        break;
                }
                catch (SocketException) when (i < 50)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public void Dispose()
        {
            if (!_slapd.HasExited)
                _slapd.Kill();
            _slapd.WaitForExit();
        }
    }

    [Collection("Settings rows")]
    public class DirectoryTests : IClassFixture<DirectorySite>, IClassFixture<TestDirectory>
    {
        private const int Id = 824100;
        private const string Admin = "admin.directorytest@example.org", Staff = "Directory Staff Requests";
        private readonly DirectorySite _site;

        public DirectoryTests(DirectorySite site)
        {
            _site = site;
        }

        [Fact]
        public void AnAdministratorSavesTheLdapSettingsAndTestsADirectorySignIn()
        {
            Setup();
            try
            {
                var cookies = SignIn(Admin, TestSite.Password);
                string saved = SaveLdapSettings(cookies, new { TestUserId = "jdoe", TestPassword = "jdoe-Pass1" });
                Assert.Contains("<strong></strong> Saved</div>", saved);
                Assert.Contains("Auth attempted with: uid=jdoe,ou=people,dc=example,dc=org<br />Authentication successful<br />", saved);
                Assert.Contains("LDAP EmailAddress = jdoe.directory@example.org<br />", saved);
                Assert.Contains("User belongs to the following groups: <br />staff,", saved);
                Assert.Equal("1", Setting("Number", "LDAP_Authenticate"));
                Assert.Equal("LDAP://127.0.0.1:8249/dc=example,dc=org", Setting("Memo", "LDAP_LDAPRootPath"));
                Assert.Equal("uid", Setting("Text", "LDAP_UserId"));
                Assert.Equal(Obbevo.Security.PasswordHelper.TripleDESEncrypt("secret"), Setting("Memo", "LDAP_LDAPPassword"));

                Uri final;
                string next = _site.Get("Admin_LdapConfiguration.aspx", out final, cookies);
                Assert.Contains("\"AuthenticateWithLdap\":true,\"UseLdapForAssignTemplates\":true,\"LdapPath\":\"LDAP://127.0.0.1:8249/dc=example,dc=org\",\"LdapUser\":\"cn=admin,dc=example,dc=org\"", next);

                string wrong = SaveLdapSettings(cookies, new { TestUserId = "jdoe", TestPassword = "Wr0ng" });
                Assert.Contains("Authentication FAILED<br />", wrong);
                Assert.DoesNotContain("Authentication successful", wrong);
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void ADirectoryUserSignsInWithTheDirectoryPasswordAndGetsTheTemplatesOfTheirGroup()
        {
            Setup();
            try
            {
                var admin = SignIn(Admin, TestSite.Password);
                SaveLdapSettings(admin, new { });

                Uri final;
                string signedIn = _site.SignIn("jdoe", new CookieContainer(), out final, "jdoe-Pass1");
                Assert.True(signedIn.Contains("vems.isAuthd = true;"), signedIn + _site.LoggedErrors);
                string templates = Regex.Match(signedIn, "vems.webTemplates = (.*);").Groups[1].Value;
                Assert.True(templates.Contains("\"Text\":\"" + Staff + "\""), templates + _site.LoggedErrors);

                string refused = _site.SignIn("jdoe", new CookieContainer(), out final, "Wr0ng");
                Assert.Contains("<p class=\"text-danger\">Login Directory Service Failure</p>", refused);
                Assert.Contains("vems.isAuthd = false;", refused);

                // With a domain list the sign-in sends DOMAIN\id: asmith's web user has the network id EXAMPLE\asmith (the directory
                // answers to it too); asmith is in no group.
                SaveLdapSettings(admin, new { LdapDomainList = "EXAMPLE,OTHER" });
                var cookies = new CookieContainer();
                string home = _site.Get("Default.aspx", out final, cookies);
                Assert.Contains("Domain List:</label>", home);
                var fields = TestSite.Fields(home, "btnLogin");
                fields["ctl00$pc$userID_input"] = "asmith";
                fields["pwdhid"] = "asmith-Pass1";
                fields["ctl00$pc$DomainList$ddl"] = "EXAMPLE";
                string domain = _site.Post("Default.aspx", fields, cookies, out final);
                Assert.True(domain.Contains("vems.isAuthd = true;"), domain + _site.LoggedErrors);
                Assert.DoesNotContain(Staff, domain);
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void ADirectoryUserThePortalDoesNotKnowIsMadeAWebUserWithTheTemplateOfTheirGroupAndKeptUpToDate()
        {
            Setup();
            try
            {
                // With VEMS_AutoCreateUsers the first sign-in makes jdoe a web user, its template from group staff; with
                // LDAP_UdpateUserFromDS a later one puts the directory's name back. Saving the LDAP page rereads the settings.
                Execute("DELETE FROM sWebUser WHERE NetworkID = 'jdoe'; UPDATE tblRegistry SET Number = 1 WHERE KeyValue IN ('VEMS_AutoCreateUsers', 'LDAP_UdpateUserFromDS')");
                SaveLdapSettings(SignIn(Admin, TestSite.Password), new { });
                Uri final;
                _site.SignIn("jdoe", new CookieContainer(), out final, "jdoe-Pass1");
                string made = Convert.ToString(TestData.Scalar("SELECT CONCAT_WS(' ', UserName, EmailAddress, Validated, TemplateID) FROM sWebUser WHERE NetworkID = 'jdoe'"));
                Assert.True(made == "John Doe jdoe.directory@example.org 1 " + (Id + 1), made + _site.LoggedErrors);

                Execute("UPDATE sWebUser SET UserName = 'Old Name', SecurityStatus = 0 WHERE NetworkID = 'jdoe'");
                string signedIn = _site.SignIn("jdoe", new CookieContainer(), out final, "jdoe-Pass1");
                Assert.True(signedIn.Contains("vems.isAuthd = true;"), signedIn + _site.LoggedErrors);
                Assert.Equal("John Doe", Convert.ToString(TestData.Scalar("SELECT UserName FROM sWebUser WHERE NetworkID = 'jdoe'")));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void AnAdministratorSavesTheMobileSettingsThatTheNextReadShows()
        {
            Setup();
            try
            {
                Uri final;
                var cookies = SignIn(Admin, TestSite.Password);
                var settings = JObject.Parse(Regex.Match(_site.Get("Admin/RestAdmin.aspx", out final, cookies), "vems.restAdminViewModel = (.*);").Groups[1].Value);
                settings["MobileAuthMethod"] = "ntlm";
                settings["NTLMRequireDomain"] = true;
                settings["NTLMDomainValue"] = "EXAMPLE";
                settings["MobileAuthHeaderVariable"] = "X-Remote-User";
                settings["MobileAuthPersistMinutes"] = "45";
                settings["MobileRequireTwoFactor"] = true;
                Assert.Equal("Saved", (string)SaveRestAdmin(settings, cookies)["Message"]);

                string next = _site.Get("Admin/RestAdmin.aspx", out final, cookies);
                Assert.Contains("\"MobileAuthMethod\":\"ntlm\",\"MobileAuthHeaderVariable\":\"X-Remote-User\"", next);
                Assert.Contains("\"MobileAuthPersistMinutes\":45,\"MobileRequireTwoFactor\":true,\"NTLMRequireDomain\":true,\"NTLMDomainValue\":\"EXAMPLE\"", next);
                Assert.Equal("Yes", Setting("DisplayValue", "MOBILE_Require2fa"));

                // A user who is no administrator is refused and nothing changes.
                settings["MobileAuthHeaderVariable"] = "X-Other";
                Assert.Contains("do not permit you to access", (string)SaveRestAdmin(settings, SignIn("user.directorytest@example.org", TestSite.Password))["Message"]);
                Assert.Equal("X-Remote-User", Setting("Text", "Mobile_AuthHeaderVariable"));
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Gets the LDAP page as the administrator, sets the settings for the test directory (and the given values) in its
        /// JSON and saves it as the page's script does; gives the page the save answers with.
        /// </summary>
        [Fact]
        public void TheGroupsOfADirectoryThatIsNoActiveDirectoryAreListedByName()
        {
            var communicator = new Communicator("LDAP://127.0.0.1:" + TestDirectory.Port + "/dc=example,dc=org", "cn=admin,dc=example,dc=org", "secret", "displayname", "telephonenumber", "", "",
                "(&(objectClass=groupOfNames)(cn={0}))", 0, false, "uid", "{0}", "groupOfNames", "cn", "member", "cn");
            DataTable groups = communicator.GetAllUserGroups((int)SecurityGroupType.All, "staff");
            Assert.Equal("staff", Assert.Single(groups.Rows.Cast<DataRow>())["Text"]);
        }

        private string SaveLdapSettings(CookieContainer cookies, object values)
        {
            Uri final;
            string page = _site.Get("Admin_LdapConfiguration.aspx", out final, cookies);
            var model = JObject.Parse(Regex.Match(page, "vems.ldapConfigurationViewModel = (.*);").Groups[1].Value);
            model.Merge(JObject.FromObject(new
            {
                AuthenticateWithLdap = true, LdapPath = "LDAP://127.0.0.1:" + TestDirectory.Port + "/dc=example,dc=org", LdapUser = "cn=admin,dc=example,dc=org",
                LdapUserPassword = "secret", AuthenticationMethod = 0, UsingActiveDirectory = false, UseCommunicationOptions = false, LdapAccount = "uid",
                txtLdapFullUserId = "", txtLdapNameProperty = "displayName", txtLdapGroupMemberUserName = "uid", UseLdapForAssignTemplates = true,
                ddlWebUserFieldToUse = 0, txtLdapDomainToAppend = "", LdapDomainList = "", TestUserId = ""
            }));
            model.Merge(JObject.FromObject(values));
            string saved = _site.Submit(page, "SaveButton", new Dictionary<string, string> { { "LdapConfiguration", model.ToString(Formatting.None) } }, cookies, out final);
            Assert.True(final.AbsolutePath == "/Admin_LdapConfiguration.aspx", saved + _site.LoggedErrors);
            return saved;
        }

        private JObject SaveRestAdmin(JObject settings, CookieContainer cookies)
        {
            return JObject.Parse((string)_site.Api("SaveRestAdmin", new { settings = settings.ToString(Formatting.None) }, cookies));
        }

        private CookieContainer SignIn(string email, string password)
        {
            var cookies = new CookieContainer();
            string page = _site.SignIn(email, cookies, password);
            Assert.True(page.Contains("vems.isAuthd = true;"), page + _site.LoggedErrors);
            return cookies;
        }

        /// <summary>
        /// An administrator and a user (e-mail sign-in), web users for the directory's jdoe and EXAMPLE\asmith (network
        /// ids), and the directory group staff mapped to a security template that has a request template.
        /// </summary>
        private static void Setup()
        {
            Cleanup();
            Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (@Id, 'Directory Test Admin'), (@Id + 1, 'Directory Test Staff'), (@Id + 2, 'Directory Test User');"
                + "INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, 'admin'), (@Id, 'login'), (@Id + 1, 'login'), (@Id + 2, 'login');"
                + "INSERT INTO sLdapGroupTemplate (GroupName, TemplateID) VALUES ('staff', @Id + 1);"
                + "INSERT INTO tblWebTemplate (TemplateID, MenuText, Mode, TimeZoneID) VALUES (@Id + 3, @Staff, 0, 1);"
                + "INSERT INTO sSecurityTemplateProcessTemplate (SecurityTemplateID, ProcessTemplateID) VALUES (@Id + 1, @Id + 3);"
                + "INSERT INTO sWebMenu (MenuID, ParentID, MenuText, Link, Sequence, AuthenticatedOnly, TemplateID, MobileDeviceEnabled, WebApp) VALUES (@Id + 3, -37, @Staff, 'RoomRequest.aspx', 50, 1, @Id + 3, 1, 1);"
                + "INSERT INTO sWebUser (UserName, EmailAddress, NetworkID, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES"
                + " ('Directory Test Admin', @Admin, NULL, @Password, 0, 1, @Id, 1), ('Directory Test User', 'user.directorytest@example.org', NULL, @Password, 0, 1, @Id + 2, 1),"
                + " ('John Doe', 'jdoe.directorytest@example.org', 'jdoe', NULL, 0, 1, @Id + 2, 1), ('Ann Smith', 'asmith.directorytest@example.org', @Asmith, NULL, 0, 1, @Id + 2, 1)");
        }

        /// <summary>
        /// Removes the test's rows and puts the settings it changes back as rows.sql has them.
        /// </summary>
        private static void Cleanup()
        {
            Execute("DELETE FROM sWebUser WHERE EmailAddress LIKE '%.directorytest@example.org' OR NetworkID = 'jdoe'; DELETE FROM sSecurityTemplateRole WHERE TemplateID BETWEEN @Id AND @Id + 2;"
                + "DELETE FROM sSecurityTemplate WHERE TemplateID BETWEEN @Id AND @Id + 2; DELETE FROM sLdapGroupTemplate WHERE TemplateID = @Id + 1;"
                + "DELETE FROM sSecurityTemplateProcessTemplate WHERE SecurityTemplateID = @Id + 1; DELETE FROM tblWebTemplate WHERE TemplateID = @Id + 3; DELETE FROM sWebMenu WHERE MenuID = @Id + 3;"
                + "CALL vems_Configuration_SaveLdapParameters(0, '', '', 0, 0, 'displayname', 'telephonenumber', '', 'cn', 'groupOfNames', 'cn', 'member', 'cn', '', '', '', '', '', '', 1, 0, 0, '', 1, '', '', '', 3, 0);"
                + "UPDATE tblRegistry SET Memo = '{}' WHERE KeyValue = 'MOBILE_EverydayAppConfigJson'; UPDATE tblRegistry SET Text = '' WHERE KeyValue IN ('Mobile_AuthHeaderVariable', 'OpenIdProviderUserInfoURL', 'SAML_HttpFormPostAttribute', 'SAML_IdentityAttributeName');"
                + "UPDATE tblRegistry SET Number = 0, DisplayValue = NULL WHERE KeyValue IN ('MOBILE_PersistAuthentication', 'MOBILE_Require2fa', 'OpenIdProviderHttpMethod', 'SAML_IdentityField');"
                + "UPDATE tblRegistry SET Number = 20 WHERE KeyValue = 'MOBILE_MinutesToRememberLogin';"
                + "UPDATE tblRegistry SET Number = 0 WHERE KeyValue IN ('VEMS_AutoCreateUsers', 'LDAP_UdpateUserFromDS');"
                + "UPDATE tblRegistry SET Memo = '' WHERE KeyValue IN ('SAML_IdpIssuer', 'SAML_SPIssuer', 'SAML_IdpRedirectURL', 'SAML_SPCallbackURL', 'SAML_IdpCertPublicPath', 'SAML_SPCertPrivatePath', 'SAML_SPCertPublicPath')");
        }

        private static string Setting(string column, string key)
        {
            return Convert.ToString(TestData.Scalar("SELECT " + column + " FROM tblRegistry WHERE KeyValue = @Key", "Key", key));
        }

        private static void Execute(string sql)
        {
            TestData.Execute(sql, "Id", Id, "Admin", Admin, "Staff", Staff, "Asmith", "EXAMPLE\\asmith", "Password", TestData.Password);
        }
    }
}
