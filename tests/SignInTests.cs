// Sign-in on Default.aspx behind the licence check (a licensed copy of its own, as LicensedSite but on
// port 8093, since test classes run side by side): a web user the test stores (password
// encrypted as VirtualSecurity.Logon compares it, setting PasswordEncryptionMethod 1) signs in with the
// right password and is refused with the wrong one, and signs out through the Log Out item of the menu.
using System;
using System.Net;
using System.Text.RegularExpressions;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class SignInSite : TestSite
    {
        public SignInSite() : base(8093, true) { }
    }

    public class SignInTests : IClassFixture<SignInSite>
    {
        private const string Email = "signin.test@example.org";
        private readonly SignInSite _site;

        public SignInTests(SignInSite site)
        {
            _site = site;
        }

        [Fact]
        public void AWebUserSignsInWithTheRightPasswordAndIsRefusedWithAWrongOne()
        {
            Execute("DELETE FROM sWebUser WHERE EmailAddress = @Email", null);
            Execute("INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Sign In Test', @Email, @Password, 0, 1, 1, 1)",
                TestData.Password);
            try
            {
                string refused = SignIn("Wr0ng");
                Assert.Contains("<p class=\"text-danger\">Login Invalid Password</p>", refused);
                Assert.Contains("vems.isAuthd = false;", refused);

                string signedIn = SignIn("Sesame#42");
                Assert.Contains("vems.isAuthd = true;", signedIn);
                Assert.Contains("data-helpTextKey=\"vemsDefaultPageUserHelp\"", signedIn);
                Assert.Contains("\"UserTimeZone\":\"(GMT) Coordinated Universal Time\"", signedIn);
                Assert.DoesNotContain("Login Invalid Password", signedIn);
            }
            finally
            {
                Execute("DELETE FROM sWebUser WHERE EmailAddress = @Email", null);
            }
        }

        [Fact]
        public void ASignedInUserFollowsLogOutInTheMenuAndIsAGuestAgain()
        {
            Execute("DELETE FROM sWebUser WHERE EmailAddress = @Email", null);
            Execute("INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Sign In Test', @Email, @Password, 0, 1, 1, 1)",
                TestData.Password);
            try
            {
                var cookies = new CookieContainer();
                string signedIn = SignIn("Sesame#42", cookies);
                Assert.Contains("vems.isAuthd = true;", signedIn);
                string menu = Regex.Match(signedIn, "vems.menu = (.*);").Groups[1].Value;
                Assert.DoesNotContain("\"Text\":\"Login\"", menu);
                string logOut = Regex.Match(menu, "\"Text\":\"Log Out\",\"NavigateUrl\":\"([^\"]+)\"").Groups[1].Value;
                Assert.Equal("Logout.aspx", logOut);

                Uri final;
                string guest = _site.Get(logOut, out final, cookies);
                Assert.Equal("/Default.aspx", final.AbsolutePath);
                Assert.Contains("vems.isAuthd = false;", guest);
                Assert.Contains("\"Text\":\"Login\",\"NavigateUrl\":\"Default.aspx\"", guest);
                Assert.DoesNotContain("Log Out", guest);
            }
            finally
            {
                Execute("DELETE FROM sWebUser WHERE EmailAddress = @Email", null);
            }
        }

        /// <summary>
        /// Signs the test user in with the password; gives the page it ends on, Default.aspx.
        /// </summary>
        private string SignIn(string password, CookieContainer cookies = null)
        {
            Uri final;
            string page = _site.SignIn(Email, cookies ?? new CookieContainer(), out final, password);
            Assert.Equal("/Default.aspx", final.AbsolutePath);
            return page;
        }

        private static void Execute(string sql, string password)
        {
            if (password == null)
                TestData.Execute(sql, "Email", Email);
            else
                TestData.Execute(sql, "Email", Email, "Password", password);
        }
    }
}
