// Check-in from a check-in link (Default.aspx with an encrypted BookingId and Action=checkin) behind the licence check (a
// licensed copy on port 8126 with the request feature the reservation summary asks for): the owner of a booking starting
// now in a room that requires check-in follows the link, signs in, and the booking is checked in and the summary says so;
// the link of a booking that has ended leads to the summary saying check-in is unavailable, the booking left as it was.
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
    public class CheckInSite : TestSite
    {
        public CheckInSite() : base(8126, true)
        {
            // The summary needs the reserve or request feature: the copy's web.config names it (the site restarts on the change).
            string webConfig = Path.Combine(SiteFolder, "web.config");
            File.WriteAllText(webConfig, File.ReadAllText(webConfig).Replace("<appSettings>",
                "<appSettings>\n    <add key=\"TestLicensedKeys\" value=\"VirtualEMS,VirtualRequestOnly\" />"));
        }
    }

    public class CheckInTests : IClassFixture<CheckInSite>
    {
        private const int Id = 990126;
        private const string Email = "checkin.owner@example.org";
        private readonly CheckInSite _site;

        public CheckInTests(CheckInSite site)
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
        public void TheOwnerFollowsTheCheckInLinkSignsInAndIsCheckedInButNotToAnEndedBooking()
        {
            Cleanup();
            Execute("INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Check In Owner', @Email, @Password, 0, 1, 1, 1);"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'CIB', 'Check In Hall', 1);"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description, RequiresCheckIn, CheckInMinutes) VALUES (@Id, @Id, 'CI1', 'Desk Room', 1, 15);"
                + "INSERT INTO tblReservation (ID, EventName, WebUserID) SELECT @Id, 'Stand-up', WebUserID FROM sWebUser WHERE EmailAddress = @Email;"
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) VALUES "
                + "(@Id, @Id, @Id, 'Stand-up', 1, @Start, @End, @Start, @End, @Start, @End),"
                + "(@Id + 1, @Id, @Id, 'Stand-up', 1, @Start - INTERVAL 1 DAY, @End - INTERVAL 1 DAY, @Start - INTERVAL 1 DAY, @End - INTERVAL 1 DAY, @Start - INTERVAL 1 DAY, @End - INTERVAL 1 DAY)");
            try
            {
                SiteQueryString.SiteKey = Regex.Match(File.ReadAllText(Path.Combine(_site.SiteFolder, "web.config")), "key=\"QueryStringKey\" value=\"([^\"]*)\"").Groups[1].Value;
                var cookies = new CookieContainer();
                Uri final;
                string page = FollowAndSignIn(Id, cookies, out final);
                Assert.True(final.AbsolutePath == "/ReservationSummary.aspx", page + _site.LoggedErrors);
                Assert.Contains("Checkin Successful", page);
                Assert.Contains("\"EventName\":\"Stand-up\"", page);
                Assert.Equal(1, Convert.ToInt32(Execute("SELECT CheckedIn FROM tblBooking WHERE ID = @Id")));

                page = FollowAndSignIn(Id + 1, new CookieContainer(), out final);
                Assert.True(final.AbsolutePath == "/ReservationSummary.aspx", page + _site.LoggedErrors);
                Assert.Contains("Checkin Unsuccessful", page);
                Assert.DoesNotContain("Checkin Successful", page);
                Assert.Equal(0, Convert.ToInt32(Execute("SELECT CheckedIn FROM tblBooking WHERE ID = @Id + 1")));
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Opens the check-in link of a booking (the sign-in page), then posts its form back as a browser does on Login.
        /// </summary>
        private string FollowAndSignIn(int bookingId, CookieContainer cookies, out Uri final)
        {
            var query = new SiteQueryString();
            query["BookingId"] = bookingId.ToString();
            query["Action"] = "checkin";
            string link = "Default.aspx?" + query.EncryptedString;
            string page = _site.Get(link, out final, cookies);
            Assert.Contains("vems.isAuthd = false;", page);

            var fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(page, "<input[^>]*>"))
            {
                Match name = Regex.Match(input.Value, "name=\"([^\"]*)\"");
                Match value = Regex.Match(input.Value, "value=\"([^\"]*)\"");
                if (name.Success)
                    fields[name.Groups[1].Value] = WebUtility.HtmlDecode(value.Groups[1].Value);
            }
            fields[fields.Keys.Single(k => k.EndsWith("userID_input"))] = Email;
            fields["pwdhid"] = "Sesame#42";

            var request = (HttpWebRequest)WebRequest.Create(_site.Url + link);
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

        private static void Cleanup()
        {
            Execute("DELETE FROM tblBooking WHERE ID IN (@Id, @Id + 1); DELETE FROM tblReservation WHERE ID = @Id; DELETE FROM tblRoom WHERE ID = @Id;"
                + "DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM sWebUser WHERE EmailAddress = @Email");
        }

        private static object Execute(string sql)
        {
            Database db = DatabaseFactory.CreateDatabase("obbevoConnection");
            var cmd = db.GetSqlStringCommand(sql);
            DateTime start = DateTime.UtcNow.AddMinutes(-5);
            db.AddInParameter(cmd, "Id", DbType.Int32, Id);
            db.AddInParameter(cmd, "Email", DbType.String, Email);
            db.AddInParameter(cmd, "Password", DbType.String, PasswordHelper.TripleDESEncrypt("Sesame#42"));
            db.AddInParameter(cmd, "Start", DbType.DateTime, start);
            db.AddInParameter(cmd, "End", DbType.DateTime, start.AddHours(1));
            return db.ExecuteScalar(cmd);
        }
    }
}
