// Group check-in (GroupCheckin.aspx) behind the licence check (a licensed copy on port 8102): a web user whose
// security template holds the check-in role and whose external reference is a group's opens the page, sees
// the group's booking of today, and checks the group in through the page's callback, posted as the browser's
// WebForm_DoCallback posts it; the group is checked in afterwards. A user without the role is refused.
using System;
using System.Net;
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
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
                string page = _site.Get("GroupCheckin.aspx", out final, cookies);
                Assert.Equal("/GroupCheckin.aspx", final.AbsolutePath);
                Assert.Contains("Bookings: Chess Club", page);
                Assert.Contains("<td>Club Night</td><td>East Wing - Room 7</td>", page);
                Assert.Contains("id=\"ctl00_pc_groupStatus\">Group Hasnt Checked In<", page);
                Assert.Contains("Obbevo.LG.toggleCheckin(990102, 990102, 990102);\">Checkin</a>", page);

                string answer = _site.Callback("GroupCheckin.aspx", page, cookies, "\"router\": \"toggleCheckin\", \"groupId\": 990102, \"buildingId\": 990102, \"bookingId\": 990102");
                Assert.StartsWith("0|{\"bookingsHtml\":", answer);
                Assert.Contains("\\u003eCheck Out</a\\u003e", answer);
                Assert.EndsWith("\"checkinHtml\":\"Group Is Currently\"}", answer);
                Assert.Equal("990102 1", Query("SELECT CONCAT(c.BookingID, ' ', b.CheckedIn) FROM tblGroupCheckIn c JOIN tblBooking b ON b.ID = c.BookingID WHERE c.GroupID = @Id AND c.CheckInDate = DATE(@Start)"));
                Assert.EndsWith("\"checkinHtml\":\"Group Is Currently\"}", _site.Callback("GroupCheckin.aspx", page, cookies, "\"router\": \"getBookings\""));

                var other = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Refused, other));
                string refused = _site.Get("GroupCheckin.aspx", out final, other);
                Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);
                Assert.Contains("do not permit you to access", refused);
            }
            finally
            {
                Cleanup();
            }
        }

        private static void Cleanup()
        {
            Execute("DELETE FROM tblGroupCheckIn WHERE GroupID = @Id; DELETE FROM tblBooking WHERE ID = @Id; DELETE FROM tblReservation WHERE ID = @Id; DELETE FROM tblRoom WHERE ID = @Id;"
                + "DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM tblGroup WHERE ID = @Id; DELETE FROM sWebUser WHERE WebUserID IN (@Id, @Id + 1) OR EmailAddress IN (@Email, @Refused);"
                + "DELETE FROM sSecurityTemplateRole WHERE TemplateID = 9102; DELETE FROM sSecurityTemplate WHERE TemplateID = 9102");
        }

        private static void Execute(string sql)
        {
            TestData.Execute(sql, Values());
        }

        private static string Query(string sql)
        {
            return Convert.ToString(TestData.Scalar(sql, Values()));
        }

        private static object[] Values()
        {
            DateTime today = DateTime.UtcNow.Date;
            return new object[] { "Id", Id, "Email", Email, "Refused", Refused, "Password", TestData.Password, "Start", today.AddHours(23), "End", today.AddMinutes(1439) };
        }
    }
}
