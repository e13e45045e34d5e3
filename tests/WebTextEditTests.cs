// Editing a web text on Admin/EditWebText.aspx behind the licence check (a licensed copy on port 8096): a
// web user whose security template holds the admin role opens the page by the link Utilities.PathToEditWebText
// makes (the query string encrypted with the site's key), posts new HTML and reads it back; a user without
// the role is sent to ExpectedError. With the edit mode switched on (Admin Functions), the home page's help text has an
// Edit link to that page for its key, and the text saved there shows on the home page.
using System;
using System.Collections.Generic;
using System.Net;
using Obbevo.Tests.SiteHost;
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
                var query = new SiteQueryString(_site);
                query[Querystring.WebTextLookupKey] = Key;
                query[Querystring.WebTextParentId] = "0";
                query[Querystring.WebTextParentType] = "0";
                string link = Pages.EditWebText + "?" + query.EncryptedString;

                Uri final;
                var user = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(User, user));
                _site.Get(link, out final, user);
                Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);

                var admin = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Admin, admin));
                string page = _site.Get(link, out final, admin);
                Assert.Equal("/Admin/EditWebText.aspx", final.AbsolutePath);
                Assert.Contains("&lt;p&gt;Old text&lt;/p&gt;</textarea>", page);

                string saved = _site.PostBack(link, page, admin, new Dictionary<string, string> { { "ctl00$pc$Editor1", "<p>New <b>text</b></p>" }, { "ctl00$pc$CultureSettings", "0" }, { "ctl00$pc$SaveButton", "Save" } });
                Assert.Contains("Update Successful", saved);
                Assert.Contains("&lt;p&gt;New &lt;b&gt;text&lt;/b&gt;&lt;/p&gt;</textarea>", _site.Get(link, out final, admin));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void WithEditModeOnTheHomeTextsEditLinkOpensItsEditPageAndTheSavedTextShowsOnTheHomePage()
        {
            Cleanup();
            Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (@Id, 'Web Text Admin')");
            Execute("INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, 'login'), (@Id, 'admin')");
            Execute("INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Web Text Admin', @Admin, @Password, 0, 1, @Id, 1)");
            try
            {
                Uri final;
                var admin = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Admin, admin));
                Assert.DoesNotContain("HelpTextEditLink", _site.Get("Default.aspx", out final, admin));
                _site.Post("AdminFunctions.aspx", TestSite.Fields(_site.Get("AdminFunctions.aspx", out final, admin), "EnableHelpText"), admin, out final);

                string home = _site.Get("Default.aspx", out final, admin);
                string link = WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Match(home, "<a href=\"/?([^\"]*)\" class=\"HelpTextEditLink\" data-helpTextKey='vemsDefaultPageMain'").Groups[1].Value);
                string page = _site.Get(link, out final, admin);
                Assert.Equal("/Admin/EditWebText.aspx", final.AbsolutePath);
                _site.PostBack(link, page, admin, new Dictionary<string, string> { { "ctl00$pc$Editor1", "<p>Welcome to the <b>portal</b></p>" }, { "ctl00$pc$CultureSettings", "0" }, { "ctl00$pc$SaveButton", "Save" } });
                Assert.Contains("<p>Welcome to the <b>portal</b></p>", _site.Get("Default.aspx", out final, admin));
            }
            finally
            {
                Cleanup();
            }
        }

        private static void Cleanup()
        {
            Execute("DELETE FROM sWebUser WHERE EmailAddress IN (@Admin, @User)");
            Execute("DELETE FROM sSecurityTemplateRole WHERE TemplateID = @Id");
            Execute("DELETE FROM sSecurityTemplate WHERE TemplateID = @Id");
            Execute("DELETE FROM tblWebText WHERE LookupKey IN (@Key, 'vemsDefaultPageMain')");
        }

        private static void Execute(string sql)
        {
            TestData.Execute(sql, "Id", TemplateId, "Admin", Admin, "User", User, "Key", Key, "Password", TestData.Password);
        }
    }
}
