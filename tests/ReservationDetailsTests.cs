// The reservation details page (ReservationDetails.aspx) behind the licence check (a licensed copy on port 8130): a
// signed-in web user opens a reservation of two bookings by the encrypted link the browse pages make (ReservationId and
// Date) and finds its event name and both bookings' locations in the bookings grid.
using System;
using System.Net;
using System.Text.RegularExpressions;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    /// <summary>
    /// The fixture is itself the site: xUnit creates one for the class and passes it to the
    /// constructor, with port 8130 and true given to the base.
    /// </summary>
    public class ReservationDetailsSite : TestSite
    {
        public ReservationDetailsSite() : base(8130, true) { }
    }

    public class ReservationDetailsTests : IClassFixture<ReservationDetailsSite>
    {
        /// <summary>
        /// Building, first room, reservation and first booking all take this ID, and the second
        /// room and booking take Id + 1; Cleanup deletes exactly these.
        /// </summary>
        private const int Id = 990130;
        /// <summary>
        /// The insert doesn't set the user's ID, so the user is found and deleted by this address.
        /// </summary>
        private const string Email = "details.viewer@example.org";
        private readonly ReservationDetailsSite _site;

        public ReservationDetailsTests(ReservationDetailsSite site)
        {
            _site = site;
        }

        [Fact]
        public void AUserSeesTheEventAndBothBookingsLocations()
        {
            // Clears rows left by a run that stopped before its finally, so the inserts meet no
            // existing IDs.
            Cleanup();
            // Rows go in reference order: building, its rooms, the reservation, then bookings
            // pointing to both. Both bookings fall on 2031-03-04, with local and GMT times equal:
            // Lantern Room 9:00 to 10:00 and Orchard Room 14:00 to 15:30.
            TestData.Execute("INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Details Viewer', @Email, @Password, 0, 1, 1, 1);"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'RDB', 'Details Hall', 1);"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'RD1', 'Lantern Room'), (@Id + 1, @Id, 'RD2', 'Orchard Room');"
                + "INSERT INTO tblReservation (ID, EventName) VALUES (@Id, 'Harvest Forum');"
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) VALUES "
                + "(@Id, @Id, @Id, 'Harvest Forum', 1, '2031-03-04 09:00', '2031-03-04 10:00', '2031-03-04 09:00', '2031-03-04 10:00', '2031-03-04 09:00', '2031-03-04 10:00'),"
                + "(@Id + 1, @Id, @Id + 1, 'Harvest Forum', 1, '2031-03-04 14:00', '2031-03-04 15:30', '2031-03-04 14:00', '2031-03-04 15:30', '2031-03-04 14:00', '2031-03-04 15:30')",
                "Id", Id, "Email", Email, "Password", TestData.Password);
            try
            {
                // The values set here reach the page only in encrypted form, through
                // EncryptedString.
                var query = new SiteQueryString(_site);
                query["ReservationId"] = Id.ToString();
                // The day both bookings fall on.
                query["Date"] = "2031-03-04";

                Uri final;
                var cookies = new CookieContainer();
                // The signed-in page sets vems.isAuthd to true; the container then carries that
                // session to the details page.
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
                string page = _site.Get("ReservationDetails.aspx?" + query.EncryptedString, out final, cookies);
                // Assert.True with a message, so a failure reports the page and the site's logged
                // errors, not just the path.
                Assert.True(final.AbsolutePath == "/ReservationDetails.aspx", page + _site.LoggedErrors);
                // Takes the table whose id ends in AllBookingsGrid, lazily up to its first closing
                // tag; Singleline lets the dot cross line breaks. If no table matches, Value is
                // empty and the checks below fail.
                string grid = Regex.Match(page, "<table[^>]*id=\"[^\"]*AllBookingsGrid\".*?</table>", RegexOptions.Singleline).Value;
                // Exactly two occurrences of the event name, one for each booking.
                Assert.Equal(2, Regex.Matches(grid, "Harvest Forum").Count);
                Assert.Contains("Lantern Room", grid);
                Assert.Contains("Orchard Room", grid);
            }
            finally
            {
                Cleanup();
            }
        }

        private static void Cleanup()
        {
            // Deletes children before the rows they refer to: bookings, reservation, rooms,
            // building, then the user by address.
            TestData.Execute("DELETE FROM tblBooking WHERE ID IN (@Id, @Id + 1); DELETE FROM tblReservation WHERE ID = @Id; DELETE FROM tblRoom WHERE ID IN (@Id, @Id + 1);"
                + "DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM sWebUser WHERE EmailAddress = @Email", "Id", Id, "Email", Email);
        }
    }
}
