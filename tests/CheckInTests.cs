// Check-in from a check-in link (Default.aspx with an encrypted BookingId and Action=checkin) behind the licence check (a
// licensed copy on port 8126 with the request feature the reservation summary asks for): the owner of a booking starting
// now in a room that requires check-in follows the link, signs in, and the booking is checked in and the summary says so;
// the link of a booking that has ended leads to the summary saying check-in is unavailable, the booking left as it was.
// A booked booking in its check-in window gets the check-in button its booking lists carry; a request does not.
using System;
using System.Data;
using System.Linq;
using System.Net;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class CheckInSite : TestSite
    {
        // The summary needs the reserve or request feature: the copy's web.config names it.
        public CheckInSite() : base(8126, true, "VirtualEMS,VirtualRequestOnly") { }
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

        [Fact]
        public void TheCheckInButtonShowsForABookedBookingInItsWindowAndNotForARequest()
        {
            var user = new VirtualIdentity { Roles = "login|allowcheckin" };
            var rows = new DataTable();
            rows.Columns.Add("Id", typeof(int));
            rows.Columns.Add("StatusTypeId", typeof(int));
            rows.Columns.Add("RequiresCheckIn", typeof(bool));
            rows.Columns.Add("CheckInMinutes", typeof(int));
            rows.Columns.Add("CanCheckIn", typeof(bool));
            foreach (string column in new[] { "TimeEventStart", "TimeEventEnd", "GmtStart", "GmtEnd" })
                rows.Columns.Add(column, typeof(DateTime));
            DateTime start = DateTime.UtcNow.AddMinutes(10);
            foreach (int statusType in new[] { (int)StatusType.BookedSpace, (int)StatusType.Wait })
                rows.Rows.Add(Id, statusType, true, 15, true, start, start.AddHours(1), start, start.AddHours(1));
            var booked = new Booking();
            booked.Load(rows.Rows[0]);
            Assert.True(booked.DisplayCheckInCheckOutButton(user, null));
            var requested = new Booking();
            requested.Load(rows.Rows[1]);
            Assert.False(requested.DisplayCheckInCheckOutButton(user, null));
        }

        /// <summary>
        /// Opens the check-in link of a booking (the sign-in page), then posts its form back as a browser does on Login.
        /// </summary>
        private string FollowAndSignIn(int bookingId, CookieContainer cookies, out Uri final)
        {
            var query = new SiteQueryString(_site);
            query["BookingId"] = bookingId.ToString();
            query["Action"] = "checkin";
            string link = "Default.aspx?" + query.EncryptedString;
            string page = _site.Get(link, out final, cookies);
            Assert.Contains("vems.isAuthd = false;", page);

            var fields = TestSite.Fields(page, "");
            fields[fields.Keys.Single(k => k.EndsWith("userID_input"))] = Email;
            fields["pwdhid"] = TestSite.Password;
            return _site.Post(link, fields, cookies, out final);
        }

        private static void Cleanup()
        {
            Execute("DELETE FROM tblBooking WHERE ID IN (@Id, @Id + 1); DELETE FROM tblReservation WHERE ID = @Id; DELETE FROM tblRoom WHERE ID = @Id;"
                + "DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM sWebUser WHERE EmailAddress = @Email");
        }

        private static object Execute(string sql)
        {
            DateTime start = DateTime.UtcNow.AddMinutes(-5);
            return TestData.Scalar(sql, "Id", Id, "Email", Email, "Password", TestData.Password, "Start", start, "End", start.AddHours(1));
        }
    }
}
