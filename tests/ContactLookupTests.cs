// The contact lookup popup (Contact_lookup.aspx?gId=..&ProcessTemplateId=..) behind the licence check (a licensed
// copy on port 8104): a signed-in web user adds another group as a contact of their group through the page's
// addContact callback (posted as WebForm_DoCallback posts it), sees it listed, and makes it the default.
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
    public class ContactLookupSite : TestSite
    {
        public ContactLookupSite() : base(8104, true) { }
    }

    public class ContactLookupTests : IClassFixture<ContactLookupSite>
    {
        private const int Id = 990104;
        private const int ContactGroupId = 990105;
        private const string Email = "contact.lookup@example.org";
        private readonly ContactLookupSite _site;

        public ContactLookupTests(ContactLookupSite site)
        {
            _site = site;
        }

        [Fact]
        public void ASignedInUserAddsAContactToTheirGroupAndMakesItTheDefault()
        {
            Cleanup();
            Execute("INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES (@Id, 'Contact Lookup Test', @Email, @Password, 0, 1, 1, 1)");
            Execute("INSERT INTO tblGroup (ID, GroupName, Phone, EmailAddress) VALUES (@Id, 'Lookup Test Group', '555-0100', 'group@example.org'), (@ContactGroupId, 'Jordan Rivers', '555-0105', 'jordan@example.org')");
            try
            {
                var cookies = new CookieContainer();
                Uri final;
                string signedIn = Post("Default.aspx", _site.Get("Default.aspx", out final, cookies), cookies,
                    new Dictionary<string, string> { { "ctl00$pc$userID_input", Email }, { "pwdhid", "Sesame#42" }, { "ctl00$pc$btnLogin", "Login" } });
                Assert.Contains("vems.isAuthd = true;", signedIn);

                string link = "Contact_lookup.aspx?gId=" + Id + "&ProcessTemplateId=1";
                string page = _site.Get(link, out final, cookies);
                Assert.Equal("/Contact_lookup.aspx", final.AbsolutePath);

                string added = Callback(link, page, cookies, "\"router\":\"addContact\",\"groupId\":" + ContactGroupId);
                Assert.Contains("\"contactName\":\"Jordan Rivers\"", added);
                int contactId = Convert.ToInt32(Scalar("SELECT ID FROM tblContact WHERE GroupID = @Id AND ContactGroupID = @ContactGroupId AND Contact = 'Jordan Rivers' AND Active = 1"));
                Assert.Contains("\"contactId\":\"" + contactId + "\"", added);
                Assert.Contains("<td>Jordan Rivers</td>", _site.Get(link, out final, cookies));

                string madeDefault = Callback(link, page, cookies, "\"router\":\"setDefaultContact\",\"contactId\":" + contactId);
                Assert.Contains("Jordan Rivers</td\\><td\\>Yes</td\\>", madeDefault);
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT IsDefault FROM tblContact WHERE ID = " + contactId)));
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Posts a client callback as WebForm_DoCallback does: the form's fields with __CALLBACKID and __CALLBACKPARAM
        /// (JSON with the router, the other values and the page's CSRF token).
        /// </summary>
        private string Callback(string path, string page, CookieContainer cookies, string values)
        {
            string token = Regex.Match(page, "name=\"obbevoCSRFToken\" id=\"obbevoCSRFToken\" value=\"([^\"]*)\"").Groups[1].Value;
            string result = Post(path, page, cookies, new Dictionary<string, string>
            {
                { "__CALLBACKID", "__Page" },
                { "__CALLBACKPARAM", "{" + values + ",\"obbevoCSRFToken\":\"" + token + "\"}" }
            });
            Assert.DoesNotContain("\"success\":\"0\"", result);
            return result;
        }

        /// <summary>
        /// Posts a page's form back (its inputs but the buttons, then the given fields); gives the answer.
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
            Execute("DELETE FROM tblContact WHERE GroupID = @Id");
            Execute("DELETE FROM tblGroup WHERE ID IN (@Id, @ContactGroupId)");
            Execute("DELETE FROM sWebUser WHERE WebUserID = @Id OR EmailAddress = @Email");
        }

        private static void Execute(string sql)
        {
            Database db = DatabaseFactory.CreateDatabase("obbevoConnection");
            db.ExecuteNonQuery(Command(db, sql));
        }

        private static object Scalar(string sql)
        {
            Database db = DatabaseFactory.CreateDatabase("obbevoConnection");
            return db.ExecuteScalar(Command(db, sql));
        }

        private static System.Data.Common.DbCommand Command(Database db, string sql)
        {
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "Id", DbType.Int32, Id);
            db.AddInParameter(cmd, "ContactGroupId", DbType.Int32, ContactGroupId);
            db.AddInParameter(cmd, "Email", DbType.String, Email);
            db.AddInParameter(cmd, "Password", DbType.String, PasswordHelper.TripleDESEncrypt("Sesame#42"));
            return cmd;
        }
    }
}
