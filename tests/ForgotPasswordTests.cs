// Asking for a password reset on ForgotPassword.aspx behind the licence check (a licensed copy on port 8106): a web
// user the test stores gives their e-mail address and the captcha's answer read from the page; a wrong answer sends
// nothing, the right one leads to Confirmation.aspx and the reset e-mail lands in the pickup folder of the copy's
// web.config, addressed to the user, with a link that opens ChangePassword.aspx for them. The mail settings are set
// while the copy starts and put back after.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class ForgotPasswordSite : IDisposable
    {
        private static readonly string[][] Settings = { new[] { "Number", "Vems_AllowEmailMyPassword", "1" },
            new[] { "Text", "VEMS_EmailServer", "localhost" }, new[] { "Text", "VEMS_EmailSenderAddress", "portal@example.org" } };
        public readonly TestSite Site;

        public ForgotPasswordSite()
        {
            var saved = Settings.Select(s => new[] { s[0], s[1], Convert.ToString(ForgotPasswordTests.Run("SELECT " + s[0] + " FROM tblRegistry WHERE KeyValue = @Key", s[1], null)) }).ToList();
            foreach (string[] s in Settings)
                ForgotPasswordTests.Run("UPDATE tblRegistry SET " + s[0] + " = @Value WHERE KeyValue = @Key", s[1], s[2]);
            try
            {
                Site = new TestSite(8106, true);
            }
            finally
            {
                foreach (string[] s in saved)
                    ForgotPasswordTests.Run("UPDATE tblRegistry SET " + s[0] + " = @Value WHERE KeyValue = @Key", s[1], s[2]);
            }
        }

        public void Dispose()
        {
            Site.Dispose();
        }
    }

    // Its site starts with settings set for it (the mail server), which the other classes of this collection set or read too.
    [Collection("Settings at site start")]
    public class ForgotPasswordTests : IClassFixture<ForgotPasswordSite>
    {
        private const string Email = "forgot.password@example.org";
        private readonly TestSite _site;

        public ForgotPasswordTests(ForgotPasswordSite site)
        {
            _site = site.Site;
        }

        [Fact]
        public void TheRightCaptchaAnswerMailsTheResetLinkAndAWrongOneNothing()
        {
            string mail = Path.Combine(Path.GetDirectoryName(_site.SiteFolder), "mail");
            Run("DELETE FROM sWebUser WHERE EmailAddress = @Value", null, Email);
            Run("INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Forgot Password Test', @Value, '', 0, 1, 1, 1)", null, Email);
            try
            {
                Uri final;
                var cookies = new CookieContainer();
                string page = _site.Get("ForgotPassword.aspx", out final, cookies);

                page = Post(page, cookies, 1, out final);
                Assert.Equal("/ForgotPassword.aspx", final.AbsolutePath);
                Assert.Contains("Enter Valid Code", page);
                Assert.Empty(Directory.GetFiles(mail, "*.eml"));

                page = Post(page, cookies, 0, out final);
                Assert.EndsWith("/Confirmation.aspx", final.AbsolutePath);
                Assert.Contains(Email, page);

                string message = File.ReadAllText(Directory.GetFiles(mail, "*.eml").Single());
                Assert.Matches("(?m)^To: <?" + Regex.Escape(Email), message);
                // The HTML part is quoted-printable: join its soft line breaks and decode its escapes.
                string body = Regex.Replace(Regex.Replace(message, "=\r?\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
                string link = Regex.Match(body, "href=\"([^\"]*/ChangePassword\\.aspx\\?data=[^\"]+)\"").Groups[1].Value;
                Assert.StartsWith(_site.Url, link);
                Assert.Contains("<h1>Reset My Password: " + Email + "</h1>", _site.Get(link.Substring(_site.Url.Length), out final));
            }
            finally
            {
                Run("DELETE FROM sWebUser WHERE EmailAddress = @Value", null, Email);
                foreach (string file in Directory.GetFiles(mail, "*.eml"))
                    File.Delete(file);
            }
        }

        /// <summary>
        /// Posts the page's form as the Continue button does: its inputs (hidden ones, the CSRF token among them), the
        /// e-mail address, and the sum the captcha shows (a + b = ) plus <paramref name="missBy"/> as the answer.
        /// </summary>
        private string Post(string page, CookieContainer cookies, int missBy, out Uri final)
        {
            Match sum = Regex.Match(page, @"(\d+) \+ (\d+) = ");
            Assert.True(sum.Success, page);
            string answer = (int.Parse(sum.Groups[1].Value) + int.Parse(sum.Groups[2].Value) + missBy).ToString();
            return _site.Submit(page, "btnContinue", new Dictionary<string, string> { { "inputEmail", Email }, { "CaptchaCtl", answer } }, cookies, out final);
        }

        internal static object Run(string sql, string key, object value)
        {
            return TestData.Scalar(sql, "Key", key, "Value", value);
        }
    }
}
