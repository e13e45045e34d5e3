// The billing reference and PO number lookup popups (BillingReferenceLookup.aspx / PONumberLookup.aspx?gId=..)
// behind the licence check (a licensed copy on port 8110): a signed-in web user sees their group's entries and
// looks entries up by their first letters through the pages' callbacks (posted as WebForm_DoCallback posts them).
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
    public class LookupSite : TestSite
    {
        public LookupSite() : base(8110, true) { }
    }

    public class LookupTests : IClassFixture<LookupSite>
    {
        private const int Id = 990110;
        private const string Email = "lookups@example.org";
        private readonly LookupSite _site;

        public LookupTests(LookupSite site)
        {
            _site = site;
        }

        [Fact]
        public void ASignedInUserLooksUpBillingReferencesAndPONumbersByText()
        {
            Cleanup();
            Execute("INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES (@Id, 'Lookup Test', @Email, @Password, 0, 1, 1, 1)");
            Execute("INSERT INTO tblGroup (ID, GroupName) VALUES (@Id, 'Lookup Test Group')");
            Execute("INSERT INTO tblBillingReference (GroupID, BillingReference, Description) VALUES (@Id, 'LKBR-990110', 'Found'), (@Id, 'XKBR-990110', 'Other')");
            Execute("INSERT INTO tblPONumber (GroupID, PONumber, Description) VALUES (@Id, 'LKPO-990110', 'Found'), (@Id, 'XKPO-990110', 'Other')");
            try
            {
                var cookies = new CookieContainer();
                Uri final;
                string signedIn = Post("Default.aspx", _site.Get("Default.aspx", out final, cookies), cookies,
                    new Dictionary<string, string> { { "ctl00$pc$userID_input", Email }, { "pwdhid", "Sesame#42" }, { "ctl00$pc$btnLogin", "Login" } });
                Assert.Contains("vems.isAuthd = true;", signedIn);

                foreach (var lookup in new[] { new[] { "BillingReferenceLookup.aspx", "lookupBillingReference", "billingReference", "LKBR", "XKBR" },
                                               new[] { "PONumberLookup.aspx", "lookupPONumber", "poNumber", "LKPO", "XKPO" } })
                {
                    string link = lookup[0] + "?gId=" + Id;
                    string page = _site.Get(link, out final, cookies);
                    Assert.Equal("/" + lookup[0], final.AbsolutePath);
                    Assert.Contains(lookup[4] + "-990110", page);

                    string found = Callback(link, page, cookies, "\"router\":\"" + lookup[1] + "\",\"" + lookup[2] + "\":\"" + lookup[3] + "-9901\"");
                    Assert.Contains(lookup[3] + "-990110", found);
                    Assert.DoesNotContain(lookup[4] + "-990110", found);
                }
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
            Assert.Contains("availableHtml", result);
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
                if (name.Success && !input.Value.Contains("type=\"submit\"") && !input.Value.Contains("type=\"image\""))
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
            Execute("DELETE FROM tblBillingReference WHERE GroupID = @Id");
            Execute("DELETE FROM tblPONumber WHERE GroupID = @Id");
            Execute("DELETE FROM tblGroup WHERE ID = @Id");
            Execute("DELETE FROM sWebUser WHERE WebUserID = @Id OR EmailAddress = @Email");
        }

        private static void Execute(string sql)
        {
            Database db = DatabaseFactory.CreateDatabase("obbevoConnection");
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "Id", DbType.Int32, Id);
            db.AddInParameter(cmd, "Email", DbType.String, Email);
            db.AddInParameter(cmd, "Password", DbType.String, PasswordHelper.TripleDESEncrypt("Sesame#42"));
            db.ExecuteNonQuery(cmd);
        }
    }
}
