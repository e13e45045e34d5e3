// Group check-in (GroupCheckin.aspx) behind the licence check (a licensed copy on port 8102): a web user whose
// security template holds the check-in role and whose external reference is a group's opens the page, sees
// the group's booking of today, and checks the group in through the page's callback, posted as the browser's
// WebForm_DoCallback posts it; the group is checked in afterwards. A user without the role is refused.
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
    public class GroupCheckinSite : TestSite
    {
        public GroupCheckinSite() : base(8102, true) { }
    }

    public class GroupCheckinTests : IClassFixture<GroupCheckinSite>
    {
        private const int Id = 990102;
        private const string Email = "group.checkin@example.org", Refused = "group.refused@example.org";
        private readonly GroupCheckinSite _site;

        public GroupCheckinTests(GroupCheckinSite site)
        {
            _site = site;
        }

        [Fact]
        public void AUserWithTheCheckinRoleChecksTheGroupInThroughTheCallbackAndAnOtherUserIsRefused()
        {
            Cleanup();
            Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (9102, 'Check-in Test'); INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (9102, 'allowcheckin'), (9102, 'login');"
                + "INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID, ExternalReference) VALUES "
                + "(@Id, 'Check-in Test', @Email, @Password, 0, 1, 9102, 1, 'GC990102'), (@Id + 1, 'Refused Test', @Refused, @Password, 0, 1, 1, 1, 'GC990102');"
                + "INSERT INTO tblGroup (ID, GroupName, ExternalReference) VALUES (@Id, 'Chess Club', 'GC990102');"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'GCB', 'East Wing', 1);"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'GC1', 'Room 7');"
                + "INSERT INTO tblReservation (ID, EventName, GroupID) VALUES (@Id, 'Club Night', @Id);"
                // today (the user's time zone is UTC) from 23:00 to 23:59
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) "
                + "VALUES (@Id, @Id, @Id, 'Club Night', 1, @Start, @End, @Start, @End, @Start, @End)");
            try
            {
                var cookies = new CookieContainer();
                Uri final;
                SignIn(Email, cookies);
                string page = _site.Get("GroupCheckin.aspx", out final, cookies);
                Assert.Equal("/GroupCheckin.aspx", final.AbsolutePath);
                Assert.Contains("Bookings: Chess Club", page);
                Assert.Contains("<td>Club Night</td><td>East Wing - Room 7</td>", page);
                Assert.Contains("id=\"ctl00_pc_groupStatus\">Group Hasnt Checked In<", page);
                Assert.Contains("Obbevo.LG.toggleCheckin(990102, 990102, 990102);\">Checkin</a>", page);

                string answer = Callback(page, "toggleCheckin\", \"groupId\": 990102, \"buildingId\": 990102, \"bookingId\": 990102", cookies);
                Assert.StartsWith("0|{\"bookingsHtml\":", answer);
                Assert.Contains("\\>Check Out</a\\>", answer);
                Assert.EndsWith("\"checkinHtml\":\"Group Is Currently\"}", answer);
                Assert.Equal("990102 1", Query("SELECT CONCAT(c.BookingID, ' ', b.CheckedIn) FROM tblGroupCheckIn c JOIN tblBooking b ON b.ID = c.BookingID WHERE c.GroupID = @Id AND c.CheckInDate = DATE(@Start)"));
                Assert.EndsWith("\"checkinHtml\":\"Group Is Currently\"}", Callback(page, "getBookings\"", cookies));

                var other = new CookieContainer();
                SignIn(Refused, other);
                string refused = _site.Get("GroupCheckin.aspx", out final, other);
                Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);
                Assert.Contains("do not permit you to access", refused);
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
            var fields = Fields(page, "btnLogin");
            fields[fields.Keys.Single(k => k.EndsWith("userID_input"))] = email;
            fields["pwdhid"] = "Sesame#42";
            Assert.Contains("vems.isAuthd = true;", Post("Default.aspx", fields, cookies));
        }

        /// <summary>
        /// Posts a callback of the page as WebForm_DoCallback does: the form's fields, __CALLBACKID and
        /// __CALLBACKPARAM (the router and its values, with the page's CSRF token).
        /// </summary>
        private string Callback(string page, string routerAndValues, CookieContainer cookies)
        {
            var fields = Fields(page, null);
            fields["__CALLBACKID"] = "__Page";
            fields["__CALLBACKPARAM"] = "{\"router\": \"" + routerAndValues + ", \"obbevoCSRFToken\": \"" + fields["obbevoCSRFToken"] + "\"}";
            return Post("GroupCheckin.aspx", fields, cookies);
        }

        private static Dictionary<string, string> Fields(string page, string button)
        {
            var fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(page, "<input[^>]*>"))
            {
                Match name = Regex.Match(input.Value, "name=\"([^\"]*)\"");
                if (name.Success && (!input.Value.Contains("type=\"submit\"") || (button != null && name.Groups[1].Value.EndsWith(button))))
                    fields[name.Groups[1].Value] = WebUtility.HtmlDecode(Regex.Match(input.Value, " value=\"([^\"]*)\"").Groups[1].Value);
            }
            return fields;
        }

        private string Post(string path, Dictionary<string, string> fields, CookieContainer cookies)
        {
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
            Execute("DELETE FROM tblGroupCheckIn WHERE GroupID = @Id; DELETE FROM tblBooking WHERE ID = @Id; DELETE FROM tblReservation WHERE ID = @Id; DELETE FROM tblRoom WHERE ID = @Id;"
                + "DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM tblGroup WHERE ID = @Id; DELETE FROM sWebUser WHERE WebUserID IN (@Id, @Id + 1) OR EmailAddress IN (@Email, @Refused);"
                + "DELETE FROM sSecurityTemplateRole WHERE TemplateID = 9102; DELETE FROM sSecurityTemplate WHERE TemplateID = 9102");
        }

        private static void Execute(string sql)
        {
            Database db = DatabaseFactory.CreateDatabase("obbevoConnection");
            db.ExecuteNonQuery(Command(db, sql));
        }

        private static string Query(string sql)
        {
            Database db = DatabaseFactory.CreateDatabase("obbevoConnection");
            return Convert.ToString(db.ExecuteDataSet(Command(db, sql)).Tables[0].Rows[0][0]);
        }

        private static System.Data.Common.DbCommand Command(Database db, string sql)
        {
            var cmd = db.GetSqlStringCommand(sql);
            DateTime today = DateTime.UtcNow.Date;
            db.AddInParameter(cmd, "Id", DbType.Int32, Id);
            db.AddInParameter(cmd, "Email", DbType.String, Email);
            db.AddInParameter(cmd, "Refused", DbType.String, Refused);
            db.AddInParameter(cmd, "Password", DbType.String, PasswordHelper.TripleDESEncrypt("Sesame#42"));
            db.AddInParameter(cmd, "Start", DbType.DateTime, today.AddHours(23));
            db.AddInParameter(cmd, "End", DbType.DateTime, today.AddMinutes(1439));
            return cmd;
        }
    }
}
