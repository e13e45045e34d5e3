// The booking details popup (BookingDetails.aspx) behind the licence check (a licensed copy on port 8128): a signed-in
// web user whose security template shows the event name, room and event time as tooltip fields opens a booking of theirs
// by the encrypted link the browse pages make (BookingId and ReservationId) and reads those three in the details panel.
using System;
using System.Net;
using System.Text.RegularExpressions;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    /// <summary>
    /// Because BookingDetailsTests takes this through IClassFixture, xUnit creates one instance and
    /// shares it across every test of that class.
    /// </summary>
    public class BookingDetailsSite : TestSite
    {
        public BookingDetailsSite() : base(8128, true) { }
    }

    public class BookingDetailsTests : IClassFixture<BookingDetailsSite>
    {
        /// <summary>
        /// One value serves as the primary key of every seeded row and as the template id, so
        /// Cleanup can find all of them by it.
        /// </summary>
        private const int Id = 990128;
        private const string Email = "booking.details@example.org";
        private readonly BookingDetailsSite _site;

        public BookingDetailsTests(BookingDetailsSite site)
        {
            _site = site;
        }

        [Fact]
        public void AUserReadsTheEventNameLocationAndTimeOfTheirBooking()
        {
            // Runs before seeding so that rows left with this id or address cannot collide with
            // the inserts.
            Cleanup();
            // Parents are inserted before the rows that point at them. The three tooltip fields
            // are what the details panel is expected to show. The event runs 09:00–10:30 and the
            // booking 08:30–11:00, so the time assertion below can tell which pair is displayed.
            TestData.Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (@Id, 'Booking Details');"
                + "INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, 'login');"
                + "INSERT INTO sSecurityTemplateToolTipField (TemplateID, FieldName) VALUES (@Id, 'EventName'), (@Id, 'Room'), (@Id, 'EventTime');"
                + "INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES (@Id, 'Booking Details', @Email, @Password, 0, 1, @Id, 1);"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'BDH', 'Willow Hall', 1);"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'BD1', 'Maple Room');"
                + "INSERT INTO tblReservation (ID, EventName, WebUserID) VALUES (@Id, 'Spring Planning', @Id);"
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) "
                + "VALUES (@Id, @Id, @Id, 'Spring Planning', 1, '2031-05-06 09:00', '2031-05-06 10:30', '2031-05-06 08:30', '2031-05-06 11:00', '2031-05-06 08:30', '2031-05-06 11:00')",
                "Id", Id, "Email", Email, "Password", TestData.Password);
            try
            {
                // Both ids go into a SiteQueryString, and its EncryptedString forms the query the
                // page is opened with.
                var query = new SiteQueryString(_site);
                query["BookingId"] = Id.ToString();
                query["ReservationId"] = Id.ToString();

                var cookies = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
                Uri final;
                string page = _site.Get("BookingDetails.aspx?" + query.EncryptedString, out final, cookies);
                // A failure message that carries the page and the site's logged errors shows why
                // the request was redirected.
                Assert.True(final.AbsolutePath == "/BookingDetails.aspx", page + _site.LoggedErrors);
                // Singleline lets the dot span line breaks, and the lazy .*? stops at the first
                // closing table tag. Only the details table is searched, so the same names
                // elsewhere on the page cannot satisfy the checks. If nothing matches, Value is
                // empty and the assertions fail.
                string details = Regex.Match(page, "<table[^>]*id=\"[^\"]*CoreBookingDetails_Details\".*?</table>", RegexOptions.Singleline).Value;
                Assert.Contains("Spring Planning", details);
                Assert.Contains("Maple Room", details);
                // Both "9:00 AM - 10:30" and "9:00 - 10:30" match, so the check holds for 12- and
                // 24-hour formats. The event's 9:00 start is expected, not the booking's 8:30.
                Assert.Matches("9:00( AM)? - 10:30", details);
            }
            finally
            {
                Cleanup();
            }
        }

        private static void Cleanup()
        {
            // Deletes children before parents: booking, reservation, room, building, user, tooltip
            // fields, roles, then the template. The user is also matched by address, which catches
            // a leftover account with a different id.
            TestData.Execute("DELETE FROM tblBooking WHERE ID = @Id; DELETE FROM tblReservation WHERE ID = @Id; DELETE FROM tblRoom WHERE ID = @Id;"
                + "DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM sWebUser WHERE WebUserID = @Id OR EmailAddress = @Email;"
                + "DELETE FROM sSecurityTemplateToolTipField WHERE TemplateID = @Id; DELETE FROM sSecurityTemplateRole WHERE TemplateID = @Id;"
                + "DELETE FROM sSecurityTemplate WHERE TemplateID = @Id", "Id", Id, "Email", Email);
        }
    }
}
