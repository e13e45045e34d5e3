// Cancelling and reconfirming bookings on a licensed copy (port 8200, the reserve feature with its web user and template
// counts). The owner opens CancelBookings.aspx by the reservation summary's link and cancels one of three bookings with a
// reason and notes through the page's callback, then the other two, and the summary's link goes; the cancel-reason dialog
// gets its template's rule (a reason required, with the reason list's message, or not) and the reasons, and another
// user's link is refused. The owner reconfirms a booking on ReconfirmBookings.aspx from its reconfirmation link. A
// signed-out user follows a cancel and a reconfirm link as the e-mails build them (LinkLander.aspx naming the database)
// and a cancel link to Login.aspx, signs in on the sign-in page they land on and is taken to the page to finish.
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Obbevo.Data;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class CancelBookingsSite : TestSite
    {
        // The reservation summary needs HasReserveLicense: the feature and allowed web users and templates.
        public CancelBookingsSite() : base(8200, true, "VirtualEMS", 9999) { }
    }

    public class CancelBookingsTests : IClassFixture<CancelBookingsSite>
    {
        private const int Id = 820000;
        private const string Owner = "owner@cancelbookings.example.org";
        private const string Other = "other@cancelbookings.example.org";
        private readonly CancelBookingsSite _site;

        public CancelBookingsTests(CancelBookingsSite site)
        {
            _site = site;
        }

        [Fact]
        public void TheOwnerCancelsOneOfThreeBookingsWithAReasonThenTheOtherTwo()
        {
            Setup(1);
            try
            {
                var cookies = new CookieContainer();
                Uri final;
                _site.SignIn(Owner, cookies);
                string link = CancelLink(cookies);
                string page = _site.Get(link, out final, cookies);
                Assert.True(final.AbsolutePath == "/CancelBookings.aspx", page + _site.LoggedErrors);
                Assert.Contains("\"eventName\":\"Quarterly Review\"", page);
                Assert.Equal(3, Regex.Matches(page, "\"AllowCancel\":true").Count);

                _site.Callback(link, page, cookies, "\"router\":\"cancelBookings\",\"reservationId\":" + Id + ",\"bookingIds\":\"" + Id + "|\",\"cancelReason\":" + (Id + 1) + ",\"cancelNotes\":\"Room too small\"");
                Assert.Equal("4/" + (Id + 1) + "/Room too small/Cancel Bookings Owner;1/-/-;1/-/-", Bookings());

                page = _site.Get(link, out final, cookies);
                Assert.Equal(2, Regex.Matches(page, "\"AllowCancel\":true").Count);
                _site.Callback(link, page, cookies, "\"router\":\"cancelBookings\",\"reservationId\":" + Id + ",\"bookingIds\":\"" + (Id + 1) + "|" + (Id + 2) + "|\",\"cancelReason\":" + Id + ",\"cancelNotes\":\"\"");
                Assert.Equal("4/" + (Id + 1) + "/Room too small/Cancel Bookings Owner;4/" + Id + "//Cancel Bookings Owner;4/" + Id + "//Cancel Bookings Owner", Bookings());
                Assert.Null(CancelLink(cookies));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheDialogAsksAReasonWhereTheTemplateRequiresOneAndAnotherUsersLinkIsRefused()
        {
            Setup(1);
            try
            {
                var cookies = new CookieContainer();
                Uri final;
                _site.SignIn(Owner, cookies);
                string link = CancelLink(cookies);
                string page = _site.Get(link, out final, cookies);
                Assert.Contains("requireCancelReason = 1,", page);
                Assert.Contains(".errorMsg = \"Cancel Reason Is Required\";", page);
                Assert.Contains("Obbevo.CancelReasons.add(new Obbevo.CancelReason(" + (Id + 1) + ", 1));", page);
                Assert.Contains("Obbevo.CancelReasons.add(new Obbevo.CancelReason(" + Id + ", 0));", page);
                Assert.Contains("src=\"/Scripts/vems/cancel-reasons.js\"", page);

                Execute("UPDATE tblWebTemplate SET RequireCancelReason = 0 WHERE TemplateID = @Id");
                page = _site.Get(link, out final, cookies);
                Assert.Contains("requireCancelReason = 0,", page);
                Assert.DoesNotContain("Cancel Reason Is Required", page);

                var other = new CookieContainer();
                _site.SignIn(Other, other);
                _site.Get(link, out final, other);
                Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);
                Assert.Equal("1/-/-;1/-/-;1/-/-", Bookings());
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheOwnerReconfirmsTheLinkedBooking()
        {
            Setup(2);
            try
            {
                var cookies = new CookieContainer();
                Uri final;
                _site.SignIn(Owner, cookies);
                string link = "ReconfirmBookings.aspx?" + Query("StatusId", 1, "BookingId", Id + 1);
                string page = _site.Get(link, out final, cookies);
                Assert.True(final.AbsolutePath == "/ReconfirmBookings.aspx", page + _site.LoggedErrors);
                Assert.Contains("\"selectedBookingIds\":[" + (Id + 1) + "]", page);
                Assert.Contains("\"Location\":\"Cancel Hall - Elm Room\"", page);

                Assert.Contains("Reconfirm Bookings Success Message", _site.Callback(link, page, cookies, "\"router\":\"reconfirmBookings\",\"bookingIds\":\"" + (Id + 1) + "|\""));
                Assert.Equal("2/-/-;1/-/-/Cancel Bookings Owner;2/-/-", Bookings());
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void ASignedOutUserFollowsTheEmailedLinksSignsInAndLandsOnThePageToFinish()
        {
            Setup(2);
            try
            {
                string[] database = DatabaseFactory.GetActiveServerAndDBNames();
                Assert.Equal("/CancelBookings.aspx", FollowAndSignIn("Login.aspx?" + Query("BookingId", Id, "Action", "cancel")));
                Assert.Equal("/CancelBookings.aspx", FollowAndSignIn("LinkLander.aspx?" + Query("BookingId", Id, "Action", "cancel", "dbs", database[0], "dbn", database[1])));
                Assert.Equal("/ReconfirmBookings.aspx", FollowAndSignIn("LinkLander.aspx?" + Query("BookingId", Id + 2, "StatusId", 1, "dbs", database[0], "dbn", database[1])));
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Opens a link signed out (the sign-in page), signs in there as a browser does; gives the page it ends on.
        /// </summary>
        private string FollowAndSignIn(string link)
        {
            var cookies = new CookieContainer();
            Uri final;
            string page = _site.Get(link, out final, cookies);
            Assert.Equal("/Default.aspx", final.AbsolutePath);
            Assert.Contains("vems.isAuthd = false;", page);
            var fields = TestSite.Fields(page, "");
            fields[fields.Keys.Single(k => k.EndsWith("userID_input"))] = Owner;
            fields["pwdhid"] = TestSite.Password;
            page = _site.Post(final.PathAndQuery, fields, cookies, out final);
            Assert.True(page.Contains("Quarterly Review"), page + _site.LoggedErrors);
            return final.AbsolutePath;
        }

        /// <summary>
        /// The site's encrypted query string of the names and values (a SiteQueryString encrypts once).
        /// </summary>
        private string Query(params object[] namesAndValues)
        {
            var query = new SiteQueryString(_site);
            for (int i = 0; i < namesAndValues.Length; i += 2)
                query[(string)namesAndValues[i]] = namesAndValues[i + 1].ToString();
            return query.EncryptedString;
        }

        /// <summary>
        /// The reservation summary's link to cancel bookings (null when it offers none).
        /// </summary>
        private string CancelLink(CookieContainer cookies)
        {
            Uri final;
            Match link = Regex.Match(_site.Get("ReservationSummary.aspx?" + Query("ReservationId", Id), out final, cookies), "\"CancelBookingsLink\":\"/([^\"]+)\"");
            return link.Success ? link.Groups[1].Value : null;
        }

        /// <summary>
        /// A reservation of three bookings in status statusId, made by the owner with a template that requires a cancel
        /// reason; two cancel reasons, the second needing notes.
        /// </summary>
        private static void Setup(int statusId)
        {
            Cleanup();
            Execute("INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES "
                + "('Cancel Bookings Owner', @Owner, @Password, 0, 1, 1, 1), ('Cancel Bookings Other', @Other, @Password, 0, 1, 1, 1);"
                + "INSERT INTO tblWebTemplate (TemplateID, MenuText, RequireCancelReason) VALUES (@Id, 'Cancel Bookings Rooms', 1);"
                + "INSERT INTO tblCancelReason (ID, CancelReason, RequireNotes) VALUES (@Id, 'Plans changed', 0), (@Id + 1, 'Other', 1);"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'CBB', 'Cancel Hall', 1);"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'CB1', 'Oak Room'), (@Id + 1, @Id, 'CB2', 'Elm Room'), (@Id + 2, @Id, 'CB3', 'Ash Room');"
                + "INSERT INTO tblReservation (ID, EventName, WebUserID, WebTemplateID) SELECT @Id, 'Quarterly Review', WebUserID, @Id FROM sWebUser WHERE EmailAddress = @Owner;"
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) VALUES "
                + "(@Id, @Id, @Id, 'Quarterly Review', @Status, '2031-05-06 09:00', '2031-05-06 10:00', '2031-05-06 09:00', '2031-05-06 10:00', '2031-05-06 09:00', '2031-05-06 10:00'),"
                + "(@Id + 1, @Id, @Id + 1, 'Quarterly Review', @Status, '2031-05-07 09:00', '2031-05-07 10:00', '2031-05-07 09:00', '2031-05-07 10:00', '2031-05-07 09:00', '2031-05-07 10:00'),"
                + "(@Id + 2, @Id, @Id + 2, 'Quarterly Review', @Status, '2031-05-08 09:00', '2031-05-08 10:00', '2031-05-08 09:00', '2031-05-08 10:00', '2031-05-08 09:00', '2031-05-08 10:00')",
                "Status", statusId);
        }

        /// <summary>
        /// Status, cancel reason, notes and audit name of the three bookings ("-" for none).
        /// </summary>
        private static string Bookings()
        {
            return (string)TestData.Scalar("SELECT GROUP_CONCAT(CONCAT(StatusID, '/', IFNULL(CancelReasonID, '-'), '/', IFNULL(CancelNotes, '-'), IFNULL(CONCAT('/', AuditName), ''))"
                + " ORDER BY ID SEPARATOR ';') FROM tblBooking WHERE ReservationID = @Id", "Id", Id);
        }

        private static void Cleanup()
        {
            Execute("DELETE FROM tblBooking WHERE ReservationID = @Id; DELETE FROM tblReservation WHERE ID = @Id; DELETE FROM tblRoom WHERE ID BETWEEN @Id AND @Id + 2;"
                + "DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM tblCancelReason WHERE ID IN (@Id, @Id + 1); DELETE FROM tblWebTemplate WHERE TemplateID = @Id;"
                + "DELETE FROM sWebUser WHERE EmailAddress IN (@Owner, @Other)");
        }

        private static void Execute(string sql, params object[] more)
        {
            TestData.Execute(sql, new object[] { "Id", Id, "Owner", Owner, "Other", Other, "Password", TestData.Password }.Concat(more).ToArray());
        }
    }
}
