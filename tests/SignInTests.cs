// Sign-in on Default.aspx behind the licence check (a licensed copy of its own, as LicensedSite but on
// port 8093, since test classes run side by side): a web user the test stores (password
// encrypted as VirtualSecurity.Logon compares it, setting PasswordEncryptionMethod 1) signs in with the
// right password and is refused with the wrong one, and signs out through the Log Out item of the menu.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Obbevo.Data;
using Obbevo.Security;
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
                PasswordHelper.TripleDESEncrypt("Sesame#42"));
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
                PasswordHelper.TripleDESEncrypt("Sesame#42"));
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
        /// Fetches Default.aspx and posts its form back as a browser does on Login; gives the page it ends on.
        /// </summary>
        private string SignIn(string password, CookieContainer cookies = null)
        {
            cookies = cookies ?? new CookieContainer();
            Uri final;
            string page = _site.Get("Default.aspx", out final, cookies);
            var fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(page, "<input[^>]*>"))
            {
                Match name = Regex.Match(input.Value, "name=\"([^\"]*)\"");
                Match value = Regex.Match(input.Value, "value=\"([^\"]*)\"");
                if (name.Success)
                    fields[name.Groups[1].Value] = WebUtility.HtmlDecode(value.Groups[1].Value);
            }
            fields[fields.Keys.Single(k => k.EndsWith("userID_input"))] = Email;
            fields["pwdhid"] = password;

            var request = (HttpWebRequest)WebRequest.Create(_site.Url + "Default.aspx");
            request.CookieContainer = cookies;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] body = Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                Assert.Equal("/Default.aspx", response.ResponseUri.AbsolutePath);
                return reader.ReadToEnd();
            }
        }

        private static void Execute(string sql, string password)
        {
            Database db = DatabaseFactory.CreateDatabase("obbevoConnection");
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "Email", DbType.String, Email);
            if (password != null)
                db.AddInParameter(cmd, "Password", DbType.String, password);
            db.ExecuteNonQuery(cmd);
        }
    }
}
