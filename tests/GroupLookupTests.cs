// The group lookup popup (GroupLookup.aspx?ProcessTemplateId=..) behind the licence check (a licensed copy on
// port 8108): a signed-in web user finds a group through the page's getGroupsContaining callback, adds it to the
// groups they can book for with addGroup and takes it off again with removeGroup (posted as WebForm_DoCallback does).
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
    public class GroupLookupSite : TestSite
    {
        public GroupLookupSite() : base(8108, true) { }
    }

    public class GroupLookupTests : IClassFixture<GroupLookupSite>
    {
        private const int Id = 990108;
        private const int GroupId = 990109;
        private const string Email = "group.lookup@example.org";
        private readonly GroupLookupSite _site;

        public GroupLookupTests(GroupLookupSite site)
        {
            _site = site;
        }

        [Fact]
        public void ASignedInUserFindsAGroupAddsItAndRemovesIt()
        {
            Cleanup();
            Execute("INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES (@Id, 'Group Lookup Test', @Email, @Password, 0, 1, 1, 1)");
            Execute("INSERT INTO tblGroup (ID, GroupName) VALUES (@GroupId, 'Quillfeather Lookup Group')");
            try
            {
                var cookies = new CookieContainer();
                Uri final;
                string signedIn = Post("Default.aspx", _site.Get("Default.aspx", out final, cookies), cookies,
                    new Dictionary<string, string> { { "ctl00$pc$userID_input", Email }, { "pwdhid", "Sesame#42" }, { "ctl00$pc$btnLogin", "Login" } });
                Assert.Contains("vems.isAuthd = true;", signedIn);

                const string link = "GroupLookup.aspx?ProcessTemplateId=1";
                string page = _site.Get(link, out final, cookies);
                Assert.Equal("/GroupLookup.aspx", final.AbsolutePath);

                string found = Callback(link, page, cookies, "\"router\":\"getGroupsContaining\",\"groupNameContains\":\"Quillfeather\"");
                Assert.Contains("addGroup\\\", {groupId: " + GroupId + "})", found);
                Assert.Contains("Quillfeather Lookup Group", found);

                string added = Callback(link, page, cookies, "\"router\":\"addGroup\",\"groupId\":" + GroupId);
                Assert.Contains("\"groupsOnUserHtml\"", added);
                Assert.Contains("Quillfeather Lookup Group", added);
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM sWebUserGroup WHERE WebUserID = @Id AND GroupID = @GroupId AND ProcessTemplateID = 1")));
                Assert.Contains("groupLookup(\"removeGroup\", {groupId: " + GroupId + "})", _site.Get(link, out final, cookies));

                string removed = Callback(link, page, cookies, "\"router\":\"removeGroup\",\"groupId\":" + GroupId);
                Assert.Contains("\"groupsOnUserHtml\"", removed);
                Assert.DoesNotContain("Quillfeather Lookup Group", removed);
                Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM sWebUserGroup WHERE WebUserID = @Id")));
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
            Execute("DELETE FROM sWebUserGroup WHERE WebUserID = @Id");
            Execute("DELETE FROM tblGroup WHERE ID = @GroupId");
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
            db.AddInParameter(cmd, "GroupId", DbType.Int32, GroupId);
            db.AddInParameter(cmd, "Email", DbType.String, Email);
            db.AddInParameter(cmd, "Password", DbType.String, PasswordHelper.TripleDESEncrypt("Sesame#42"));
            return cmd;
        }
    }
}
