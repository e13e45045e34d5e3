// The .ics download (ICSDownload.aspx) behind the licence check (a licensed copy on port 8098): a signed-in
// web user downloads the booking of a reservation of theirs (the page reads BookingId and ReservationId from
// the query string) and gets one calendar event with its name, location and UTC times; a guest gets 403.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class IcsDownloadSite : TestSite
    {
        /// <summary>
        /// Fixture: one site on port 8098 shared by the class's tests.
        /// </summary>
        public IcsDownloadSite() : base(8098, true) { }
    }

    public class IcsDownloadTests : IClassFixture<IcsDownloadSite>
    {
        /// <summary>
        /// Key of every row the test inserts, and the BookingId and ReservationId of the link.
        /// </summary>
        private const int Id = 990098;
        private const string Email = "ics.download@example.org";
        private readonly IcsDownloadSite _site;

        public IcsDownloadTests(IcsDownloadSite site)
        {
            _site = site;
        }

        [Fact]
        public void ASignedInUserDownloadsTheirBookingAsOneEventAndAGuestIsRefused()
        {
            Cleanup();
            Execute("INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES (@Id, 'Ics Download Test', @Email, @Password, 0, 1, 1, 1)");
            Execute("INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'ICS', 'North Hall', 2)");
            Execute("INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'ICS1', 'Room 101')");
            // Ties the reservation to the test user through WebUserID.
            Execute("INSERT INTO tblReservation (ID, EventName, WebUserID) VALUES (@Id, 'Planning Days', @Id)");
            // The event runs 09:00-10:30 Eastern (14:00-15:30 UTC) inside a booking from 08:30 to 11:00.
            Execute("INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) " +
                "VALUES (@Id, @Id, @Id, 'Budget Review', 1, '2031-03-04 09:00', '2031-03-04 10:30', '2031-03-04 08:30', '2031-03-04 11:00', '2031-03-04 13:30', '2031-03-04 16:00')");
            try
            {
                string link = "ICSDownload.aspx?BookingId=" + Id + "&ReservationId=" + Id;
                string contentType;
                // A fresh, empty cookie container makes this a guest request. Because redirects
                // are not followed, the 403 itself is seen.
                Assert.Equal(HttpStatusCode.Forbidden, Download(link, new CookieContainer(), out contentType));

                var cookies = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
                string calendar;
                Assert.Equal(HttpStatusCode.OK, Download(link, cookies, out contentType, out calendar));
                Assert.Equal("text/calendar", contentType);
                // Exactly one VEVENT: the reservation's single booking.
                Assert.Single(Regex.Matches(calendar, "BEGIN:VEVENT").Cast<Match>());
                Assert.Contains("\r\nSUMMARY:Budget Review\r\n", calendar);
                Assert.Contains("\r\nLOCATION:Room 101 - North Hall\r\n", calendar);
                // The expected times are the event's 09:00 to 10:30 shifted by five hours. They
                // are neither the booking's 08:30 to 11:00 nor its stored GMT times of 13:30 to
                // 16:00.
                Assert.Contains("\r\nDTSTART:20310304T140000Z\r\n", calendar);
                Assert.Contains("\r\nDTEND:20310304T153000Z\r\n", calendar);
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Same as the overload below with the body thrown away.
        /// </summary>
        private HttpStatusCode Download(string path, CookieContainer cookies, out string contentType)
        {
            string body;
            return Download(path, cookies, out contentType, out body);
        }

        /// <summary>
        /// Redirects are not followed, so a redirect's own status is returned. An error status
        /// makes GetResponse throw a WebException that carries the response, and that response is
        /// read like a success. Errors without a response, such as a refused connection, still
        /// throw. The body is read as UTF-8 whatever charset the header names.
        /// </summary>
        private HttpStatusCode Download(string path, CookieContainer cookies, out string contentType, out string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(_site.Url + path);
            request.CookieContainer = cookies;
            request.AllowAutoRedirect = false;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            // Disposes the response, closing the connection, once the status and body are read.
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                contentType = response.ContentType;
                body = reader.ReadToEnd();
                return response.StatusCode;
            }
        }

        /// <summary>
        /// Children first: booking, reservation, room, building, then the user, also matched by
        /// e-mail.
        /// </summary>
        private static void Cleanup()
        {
            Execute("DELETE FROM tblBooking WHERE ID = @Id");
            Execute("DELETE FROM tblReservation WHERE ID = @Id");
            Execute("DELETE FROM tblRoom WHERE ID = @Id");
            Execute("DELETE FROM tblBuilding WHERE ID = @Id");
            Execute("DELETE FROM sWebUser WHERE WebUserID = @Id OR EmailAddress = @Email");
        }

        private static void Execute(string sql)
        {
            // Passes Id, Email and Password as name/value pairs for the statement's parameters.
            TestData.Execute(sql, "Id", Id, "Email", Email, "Password", TestData.Password);
        }
    }
}
