// Resetting a forgotten password on ChangePassword.aspx behind the licence check (a licensed copy on port 8100):
// a web user the test stores opens the page by the link of the reset e-mail (BasePage.GenerateConfirmationUrl: the
// query string encrypted with the site's key); a new password typed twice differently changes nothing, typed the
// same twice it is stored, and signing in then takes the new password and refuses the old one. The page wants a
// mail server and Vems_AllowEmailMyPassword: the site reads its settings once, so they are set while the copy
// starts and put back after.
using System;
using System.Collections.Generic;
using System.Net;
using Obbevo.Tests.SiteHost;
using Obbevo.Web.Core.Constants;
using Xunit;

namespace Obbevo.Tests
{
    public class ChangePasswordSite : IDisposable
    {
        public readonly TestSite Site;

        public ChangePasswordSite()
        {
            object allow = ChangePasswordTests.Run("SELECT Number FROM tblRegistry WHERE KeyValue = 'Vems_AllowEmailMyPassword'", null);
            object server = ChangePasswordTests.Run("SELECT Text FROM tblRegistry WHERE KeyValue = 'VEMS_EmailServer'", null);
            ChangePasswordTests.Run("UPDATE tblRegistry SET Number = 1 WHERE KeyValue = 'Vems_AllowEmailMyPassword'; UPDATE tblRegistry SET Text = 'localhost' WHERE KeyValue = 'VEMS_EmailServer'", null);
            try
            {
                Site = new TestSite(8100, true);
            }
            finally
            {
                ChangePasswordTests.Run("UPDATE tblRegistry SET Number = @Value WHERE KeyValue = 'Vems_AllowEmailMyPassword'", allow);
                ChangePasswordTests.Run("UPDATE tblRegistry SET Text = @Value WHERE KeyValue = 'VEMS_EmailServer'", server);
            }
        }

        public void Dispose()
        {
            Site.Dispose();
        }
    }

    // Its site starts with settings set for it (the mail server), which the other classes of this collection set or read too.
    [Collection("Settings at site start")]
    public class ChangePasswordTests : IClassFixture<ChangePasswordSite>
    {
        private const string Email = "change.password@example.org";
        private readonly TestSite _site;

        public ChangePasswordTests(ChangePasswordSite site)
        {
            _site = site.Site;
        }

        [Fact]
        public void TheResetLinkStoresTheNewPasswordTypedTwiceAndSignInTakesItNotTheOld()
        {
            Run("DELETE FROM sWebUser WHERE EmailAddress = @Email", null);
            Run("INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Change Password Test', @Email, @Value, 0, 1, 1, 1)",
                TestData.Password);
            try
            {
                var query = new SiteQueryString(_site);
                query["ConfirmType"] = "PasswordReset";
                query["ConfirmEmail"] = Email;
                query["ConfirmExpDate"] = DateTime.Now.AddHours(24).ToUniversalTime().ToString("u");
                query["WebUserId"] = "-1";

                Uri final;
                var cookies = new CookieContainer();
                string page = _site.Get(Pages.ChangePassword + "?" + query.EncryptedString, out final, cookies);
                Assert.Contains("<h1>Reset My Password: " + Email + "</h1>", page);

                page = _site.Submit(page, "resetPasswordBtn", new Dictionary<string, string> { { "passwordInput", "New#Pass1" }, { "passwordVerify", "Other#1" } }, cookies, out final);
                Assert.Equal("/ChangePassword.aspx", final.AbsolutePath);
                Assert.Contains("vems.isAuthd = true;", SignIn("Sesame#42"));

                string reset = _site.Submit(page, "resetPasswordBtn", new Dictionary<string, string> { { "passwordInput", "New#Pass1" }, { "passwordVerify", "New#Pass1" } }, cookies, out final);
                Assert.Equal("/Default.aspx", final.AbsolutePath);
                Assert.Contains("vems.confirmType = \"PasswordReset\";", reset);

                Assert.Contains("vems.isAuthd = true;", SignIn("New#Pass1"));
                string refused = SignIn("Sesame#42");
                Assert.Contains("<p class=\"text-danger\">Login Invalid Password</p>", refused);
                Assert.Contains("vems.isAuthd = false;", refused);
            }
            finally
            {
                Run("DELETE FROM sWebUser WHERE EmailAddress = @Email", null);
            }
        }

        private string SignIn(string password)
        {
            return _site.SignIn(Email, new CookieContainer(), password);
        }

        internal static object Run(string sql, object value)
        {
            return TestData.Scalar(sql, "Email", Email, "Value", value);
        }
    }
}
