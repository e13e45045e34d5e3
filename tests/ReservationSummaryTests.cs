// The reservation summary (ReservationSummary.aspx) behind the licence check (a licensed copy on port 8114, with the
// request feature the page asks for): the web user who made a reservation of two bookings opens it by its encrypted
// link and finds its event name and both bookings' rooms and times; another user gets the same reservation view-only.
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
using Xunit;

namespace Obbevo.Tests
{
    public class ReservationSummarySite : TestSite
    {
        public ReservationSummarySite() : base(8114, true)
        {
            // The page needs the reserve or request feature: the copy's web.config names it (the site restarts on the change).
            string webConfig = Path.Combine(SiteFolder, "web.config");
            File.WriteAllText(webConfig, File.ReadAllText(webConfig).Replace("<appSettings>",
                "<appSettings>\n    <add key=\"TestLicensedKeys\" value=\"VirtualEMS,VirtualRequestOnly\" />"));
        }
    }

    public class ReservationSummaryTests : IClassFixture<ReservationSummarySite>
    {
        private const int Id = 990114;
        private const string Owner = "summary.owner@example.org";
        private const string Other = "summary.other@example.org";
        private readonly ReservationSummarySite _site;

        public ReservationSummaryTests(ReservationSummarySite site)
        {
            _site = site;
        }

        /// <summary>
        /// The link's query string, encrypted with the key of the copy's web.config (see WebTextEditTests).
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
        public void TheOwnerSeesTheEventAndBothBookingsAndAnotherUserOnlyViews()
        {
            Cleanup();
            Execute("INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Summary Owner', @Owner, @Password, 0, 1, 1, 1), ('Summary Other', @Other, @Password, 0, 1, 1, 1);"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'RSB', 'Summary Hall', 1);"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'RS1', 'Garden Room'), (@Id + 1, @Id, 'RS2', 'Tower Room');"
                + "INSERT INTO tblReservation (ID, EventName, WebUserID) SELECT @Id, 'Planning Day', WebUserID FROM sWebUser WHERE EmailAddress = @Owner;"
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) VALUES "
                + "(@Id, @Id, @Id, 'Planning Day', 1, '2031-03-04 09:00', '2031-03-04 10:00', '2031-03-04 09:00', '2031-03-04 10:00', '2031-03-04 09:00', '2031-03-04 10:00'),"
                + "(@Id + 1, @Id, @Id + 1, 'Planning Day', 1, '2031-03-04 14:00', '2031-03-04 15:30', '2031-03-04 14:00', '2031-03-04 15:30', '2031-03-04 14:00', '2031-03-04 15:30')");
            try
            {
                SiteQueryString.SiteKey = Regex.Match(File.ReadAllText(Path.Combine(_site.SiteFolder, "web.config")), "key=\"QueryStringKey\" value=\"([^\"]*)\"").Groups[1].Value;
                var query = new SiteQueryString();
                query["ReservationId"] = Id.ToString();
                string link = "ReservationSummary.aspx?" + query.EncryptedString;

                Uri final;
                var owner = new CookieContainer();
                SignIn(Owner, owner);
                string page = _site.Get(link, out final, owner);
                Assert.True(final.AbsolutePath == "/ReservationSummary.aspx", page + _site.LoggedErrors);
                Assert.Contains("\"EventName\":\"Planning Day\"", page);
                Assert.Contains("\"RoomDescription\":\"Garden Room\"", page);
                Assert.Contains("\"EventStart\":\"2031-03-04T09:00:00\",\"EventEnd\":\"2031-03-04T10:00:00\"", page);
                Assert.Contains("\"RoomDescription\":\"Tower Room\"", page);
                Assert.Contains("\"EventStart\":\"2031-03-04T14:00:00\",\"EventEnd\":\"2031-03-04T15:30:00\"", page);
                Assert.Contains("\"WebUserIsOwner\":true", page);
                Assert.Contains("\"ViewOnly\":false", page);

                var other = new CookieContainer();
                SignIn(Other, other);
                page = _site.Get(link, out final, other);
                Assert.Contains("\"WebUserIsOwner\":false", page);
                Assert.Contains("\"ViewOnly\":true", page);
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
            Execute("DELETE FROM tblBooking WHERE ID IN (@Id, @Id + 1); DELETE FROM tblReservation WHERE ID = @Id; DELETE FROM tblRoom WHERE ID IN (@Id, @Id + 1);"
                + "DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM sWebUser WHERE EmailAddress IN (@Owner, @Other)");
        }

        private static void Execute(string sql)
        {
            Database db = DatabaseFactory.CreateDatabase("obbevoConnection");
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "Id", DbType.Int32, Id);
            db.AddInParameter(cmd, "Owner", DbType.String, Owner);
            db.AddInParameter(cmd, "Other", DbType.String, Other);
            db.AddInParameter(cmd, "Password", DbType.String, PasswordHelper.TripleDESEncrypt("Sesame#42"));
            db.ExecuteNonQuery(cmd);
        }
    }
}
