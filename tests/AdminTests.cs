// The administrator's pages behind the licence check (a licensed copy of its own on port 8094): a web
// user whose security template holds the admin role opens AdminFunctions.aspx, sees the database and
// the licence read from the record without a key, and "Read License" lands on NoLicense; a user
// without the role is refused; About.aspx shows the server version.
using System;
using System.Net;
using Obbevo.Data;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class AdminSite : TestSite
    {
        public AdminSite() : base(8094, true) { }
    }

    public class AdminTests : IClassFixture<AdminSite>
    {
        private const string Admin = "admin.test@example.org", User = "admin.refused@example.org";
        private readonly AdminSite _site;

        public AdminTests(AdminSite site)
        {
            _site = site;
        }

        [Fact]
        public void AnAdministratorSeesTheDatabaseAndLicenceAndReReadsTheLicenceIntoNoLicenseAnOtherUserIsRefused()
        {
            // Rows for these two addresses and template 9094 are removed before seeding, so the
            // inserts below start from none of this test's rows, whatever an earlier run left
            // behind. Users go first, then roles, then the template, so no row that points at
            // template 9094 outlives it.
            Execute("DELETE FROM sWebUser WHERE EmailAddress IN (@Admin, @User); DELETE FROM sSecurityTemplateRole WHERE TemplateID = 9094; DELETE FROM sSecurityTemplate WHERE TemplateID = 9094");
            // Template 9094 holds both the admin and login roles. Both users are validated with
            // SecurityStatus 0, so they differ only in template. The refused user sits on template
            // 1, which this test expects to lack the admin role.
            Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (9094, 'Admin Test'); INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (9094, 'admin'), (9094, 'login');"
                + "INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Admin Test', @Admin, @Password, 0, 1, 9094, 1), ('Refused Test', @User, @Password, 0, 1, 1, 1)");
            try
            {
                var cookies = new CookieContainer();
                Uri final;
                // The sign-in answer must carry the script flag before any page is requested, so a
                // later redirect to ExpectedError.aspx cannot come from a failed sign-in.
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Admin, cookies));
                string admin = _site.Get("AdminFunctions.aspx", out final, cookies);
                // Get reports through final the address reached after any redirect, so staying on
                // /AdminFunctions.aspx shows the page was not refused.
                Assert.Equal("/AdminFunctions.aspx", final.AbsolutePath);
                Assert.Contains("id=\"ctl00_pc_ConnectionSuccess\">Yes<", admin);
                Assert.Contains("id=\"ctl00_pc_DbConnectionString\">Server=127.0.0.1;Port=3306;Database=dbo<", admin);
                Assert.Contains("id=\"ctl00_pc_ExpirationDate\">12/31/2525<", admin);
                Assert.Contains("id=\"ctl00_pc_AllowedNumberOfUsers\">0<", admin);

                // The postback is built from the HTML of the admin page just fetched, together
                // with the name readLicense, and is sent with the admin's cookies.
                string noLicense = _site.Post("AdminFunctions.aspx", TestSite.Fields(admin, "readLicense"), cookies, out final);
                Assert.Equal("/Error.aspx", final.AbsolutePath);
                Assert.Contains("did not supply license", noLicense);

                // A separate cookie container keeps the second sign-in from reusing the
                // administrator's session.
                var other = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(User, other));
                string refused = _site.Get("AdminFunctions.aspx", out final, other);
                // A missing role lands on ExpectedError.aspx. The failed licence read above lands
                // on Error.aspx instead.
                Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);
                Assert.Contains("do not permit you to access", refused);
            }
            finally
            {
                // This runs in finally, so the seeded rows are removed even when an assertion
                // throws.
                Execute("DELETE FROM sWebUser WHERE EmailAddress IN (@Admin, @User); DELETE FROM sSecurityTemplateRole WHERE TemplateID = 9094; DELETE FROM sSecurityTemplate WHERE TemplateID = 9094");
            }
        }

        [Fact]
        public void AboutShowsTheServerVersionOfTheDatabase()
        {
            Uri final;
            // No cookies are passed, so About.aspx is expected to open without signing in.
            string about = _site.Get("About.aspx", out final);
            Assert.Equal("/About.aspx", final.AbsolutePath);
            Assert.Contains("id=\"ctl00_pc_ServerVersion\">43.1<", about);
            Assert.Contains("id=\"ctl00_pc_ConnectionSuccess\">Yes<", about);
        }

        private static void Execute(string sql)
        {
            // Binds the @Admin, @User and @Password parameters by name and value pairs, so every
            // statement in this class can use all three.
            TestData.Execute(sql, "Admin", Admin, "User", User, "Password", TestData.Password);
        }
    }
}
