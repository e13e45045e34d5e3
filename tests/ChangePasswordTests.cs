// Resetting a forgotten password on ChangePassword.aspx behind the licence check (a licensed copy on port 8100):
// a web user the test stores opens the page by the link of the reset e-mail (BasePage.GenerateConfirmationUrl: the
// query string encrypted with the site's key); a new password typed twice differently changes nothing, typed the
// same twice it is stored, and signing in then takes the new password and refuses the old one. The page wants a
// mail server and Vems_AllowEmailMyPassword: the site reads its settings once, so they are set while the copy
// starts and put back after.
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
using Obbevo.Web.Core;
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

    public class ChangePasswordTests : IClassFixture<ChangePasswordSite>
    {
        private const string Email = "change.password@example.org";
        private readonly TestSite _site;

        public ChangePasswordTests(ChangePasswordSite site)
        {
            _site = site.Site;
        }

        /// <summary>
        /// The site's query string, encrypted with the key of the copy's web.config without reading the web
        /// configuration in this process (as in WebTextEditTests).
        /// </summary>
        private class SiteQueryString : SecureQueryString
        {
            internal static string SiteKey;

            protected override string getValidationKey()
            {
                return null;
            }

            protected override string encryptQueryString(string queryString)
            {
                _validationKey = SiteKey;
                return "data=" + Uri.EscapeDataString(base.encryptQueryString(queryString));
            }
        }

        [Fact]
        public void TheResetLinkStoresTheNewPasswordTypedTwiceAndSignInTakesItNotTheOld()
        {
            Run("DELETE FROM sWebUser WHERE EmailAddress = @Email", null);
            Run("INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Change Password Test', @Email, @Value, 0, 1, 1, 1)",
                PasswordHelper.TripleDESEncrypt("Sesame#42"));
            try
            {
                SiteQueryString.SiteKey = Regex.Match(File.ReadAllText(Path.Combine(_site.SiteFolder, "web.config")), "key=\"QueryStringKey\" value=\"([^\"]*)\"").Groups[1].Value;
                var query = new SiteQueryString();
                query["ConfirmType"] = "PasswordReset";
                query["ConfirmEmail"] = Email;
                query["ConfirmExpDate"] = DateTime.Now.AddHours(24).ToUniversalTime().ToString("u");
                query["WebUserId"] = "-1";

                Uri final;
                var cookies = new CookieContainer();
                string page = _site.Get(Pages.ChangePassword + "?" + query.EncryptedString, out final, cookies);
                Assert.Contains("<h1>Reset My Password: " + Email + "</h1>", page);

                page = Post(page, "resetPasswordBtn", new Dictionary<string, string> { { "passwordInput", "New#Pass1" }, { "passwordVerify", "Other#1" } }, cookies, out final);
                Assert.Equal("/ChangePassword.aspx", final.AbsolutePath);
                Assert.Contains("vems.isAuthd = true;", SignIn("Sesame#42"));

                string reset = Post(page, "resetPasswordBtn", new Dictionary<string, string> { { "passwordInput", "New#Pass1" }, { "passwordVerify", "New#Pass1" } }, cookies, out final);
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
            Uri final;
            var cookies = new CookieContainer();
            string page = _site.Get("Default.aspx", out final, cookies);
            return Post(page, "btnLogin", new Dictionary<string, string> { { "userID_input", Email }, { "pwdhid", password } }, cookies, out final);
        }

        /// <summary>
        /// Posts a page's form to its action as a browser does when the button named ...<paramref name="button"/> is
        /// pressed: its inputs (hidden ones, the CSRF token among them), the given values by the end of their names.
        /// </summary>
        private string Post(string page, string button, Dictionary<string, string> values, CookieContainer cookies, out Uri final)
        {
            var fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(page, "<input[^>]*>"))
            {
                string name = Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value;
                if (name.Length > 0 && (!input.Value.Contains("type=\"submit\"") || name.EndsWith(button)))
                    fields[name] = WebUtility.HtmlDecode(Regex.Match(input.Value, " value=\"([^\"]*)\"").Groups[1].Value);
            }
            foreach (var value in values)
                fields[fields.Keys.Single(k => k.EndsWith(value.Key))] = value.Value;

            string action = WebUtility.HtmlDecode(Regex.Match(page, "<form[^>]* action=\"([^\"]*)\"").Groups[1].Value);
            var request = (HttpWebRequest)WebRequest.Create(_site.Url + action.TrimStart('/'));
            request.CookieContainer = cookies;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] body = Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                final = response.ResponseUri;
                return reader.ReadToEnd();
            }
        }

        internal static object Run(string sql, object value)
        {
            Database db = DatabaseFactory.CreateDatabase("obbevoConnection");
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "Email", DbType.String, Email);
            db.AddInParameter(cmd, "Value", DbType.String, value);
            return db.ExecuteScalar(cmd);
        }
    }
}
