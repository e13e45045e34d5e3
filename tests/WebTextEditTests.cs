// Editing a web text on Admin/EditWebText.aspx behind the licence check (a licensed copy on port 8096): a
// web user whose security template holds the admin role opens the page by the link Utilities.PathToEditWebText
// makes (the query string encrypted with the site's key), posts new HTML and reads it back; a user without
// the role is sent to ExpectedError.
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
    public class WebTextEditSite : TestSite
    {
        public WebTextEditSite() : base(8096, true) { }
    }

    public class WebTextEditTests : IClassFixture<WebTextEditSite>
    {
        private const string Key = "WebTextEditTest";
        private const string Admin = "webtext.admin@example.org";
        private const string User = "webtext.user@example.org";
        private const int TemplateId = 990096;
        private readonly WebTextEditSite _site;

        public WebTextEditTests(WebTextEditSite site)
        {
            _site = site;
        }

        /// <summary>
        /// The site's query string, encrypted with the key of the copy's web.config. The key is set only when
        /// encrypting, so EncryptedString skips its HttpUtility.UrlEncode (and nothing reads WebConfigurationManager):
        /// under Mono either puts the web configuration in place of this process's, hiding its connection string.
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
        public void AnAdministratorSavesNewHtmlAndAUserWithoutTheRoleIsRefused()
        {
            Cleanup();
            Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (@Id, 'Web Text Admin')");
            Execute("INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, 'login'), (@Id, 'admin')");
            Execute("INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Web Text Admin', @Admin, @Password, 0, 1, @Id, 1), ('Web Text User', @User, @Password, 0, 1, 1, 1)");
            Execute("INSERT INTO tblWebText (LookupKey, ParentTypeID, ParentID, TranslationID, Description, Text) VALUES (@Key, 0, 0, 0, 'Web text edit test', '<p>Old text</p>')");
            try
            {
                SiteQueryString.SiteKey = Regex.Match(File.ReadAllText(Path.Combine(_site.SiteFolder, "web.config")), "key=\"QueryStringKey\" value=\"([^\"]*)\"").Groups[1].Value;
                var query = new SiteQueryString();
                query[Querystring.WebTextLookupKey] = Key;
                query[Querystring.WebTextParentId] = "0";
                query[Querystring.WebTextParentType] = "0";
                string link = Pages.EditWebText + "?" + query.EncryptedString;

                Uri final;
                var user = new CookieContainer();
                SignIn(User, user);
                _site.Get(link, out final, user);
                Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);

                var admin = new CookieContainer();
                SignIn(Admin, admin);
                string page = _site.Get(link, out final, admin);
                Assert.Equal("/Admin/EditWebText.aspx", final.AbsolutePath);
                Assert.Contains("&lt;p&gt;Old text&lt;/p&gt;</textarea>", page);

                string saved = Post(link, page, admin, new Dictionary<string, string> { { "ctl00$pc$Editor1", "<p>New <b>text</b></p>" }, { "ctl00$pc$CultureSettings", "0" }, { "ctl00$pc$SaveButton", "Save" } });
                Assert.Contains("Update Successful", saved);
                Assert.Contains("&lt;p&gt;New &lt;b&gt;text&lt;/b&gt;&lt;/p&gt;</textarea>", _site.Get(link, out final, admin));
            }
            finally
            {
                Cleanup();
            }
        }

        private void SignIn(string email, CookieContainer cookies)
        {
            Uri final;
            string page = _site.Get("Default.aspx", out final, cookies);
            string signedIn = Post("Default.aspx", page, cookies, new Dictionary<string, string> { { "ctl00$pc$userID_input", email }, { "pwdhid", "Sesame#42" }, { "ctl00$pc$btnLogin", "Login" } });
            Assert.Contains("vems.isAuthd = true;", signedIn);
        }

        /// <summary>
        /// Posts a page's form back as a browser does (its inputs but the buttons, then the given fields); gives the page it ends on.
        /// </summary>
        private string Post(string path, string page, CookieContainer cookies, Dictionary<string, string> given)
        {
            var fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(page, "<input[^>]*>"))
            {
                Match name = Regex.Match(input.Value, "name=\"([^\"]*)\"");
                Match value = Regex.Match(input.Value, "value=\"([^\"]*)\"");
                if (name.Success && !input.Value.Contains("type=\"submit\""))
                    fields[name.Groups[1].Value] = WebUtility.HtmlDecode(value.Groups[1].Value);
            }
            foreach (var field in given)
                fields[field.Key] = field.Value;

            var request = (HttpWebRequest)WebRequest.Create(_site.Url + path);
            request.CookieContainer = cookies;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] body = Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static void Cleanup()
        {
            Execute("DELETE FROM sWebUser WHERE EmailAddress IN (@Admin, @User)");
            Execute("DELETE FROM sSecurityTemplateRole WHERE TemplateID = @Id");
            Execute("DELETE FROM sSecurityTemplate WHERE TemplateID = @Id");
            Execute("DELETE FROM tblWebText WHERE LookupKey = @Key");
        }

        private static void Execute(string sql)
        {
            Database db = DatabaseFactory.CreateDatabase("obbevoConnection");
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "Id", DbType.Int32, TemplateId);
            db.AddInParameter(cmd, "Admin", DbType.String, Admin);
            db.AddInParameter(cmd, "User", DbType.String, User);
            db.AddInParameter(cmd, "Key", DbType.String, Key);
            db.AddInParameter(cmd, "Password", DbType.String, PasswordHelper.TripleDESEncrypt("Sesame#42"));
            db.ExecuteNonQuery(cmd);
        }
    }
}
