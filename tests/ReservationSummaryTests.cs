// The reservation summary (ReservationSummary.aspx) behind the licence check (a licensed copy on port 8114, with the
// request feature the page asks for): the web user who made a reservation of two bookings opens it by its encrypted
// link and finds its event name and both bookings' rooms and times; another user gets the same reservation view-only.
using System;
using System.Net;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    /// <summary>
    /// One instance per test class through IClassFixture; the base gets port 8114, true and the
    /// feature list.
    /// </summary>
    public class ReservationSummarySite : TestSite
    {
        // The page needs the reserve or request feature: the copy's web.config names it.
        public ReservationSummarySite() : base(8114, true, "VirtualEMS,VirtualRequestOnly") { }
    }

    public class ReservationSummaryTests : IClassFixture<ReservationSummarySite>
    {
        /// <summary>
        /// Building, first room, reservation and first booking take this ID; the second room and
        /// booking take Id + 1.
        /// </summary>
        private const int Id = 990114;
        /// <summary>
        /// The reservation is tied to this user's WebUserID.
        /// </summary>
        private const string Owner = "summary.owner@example.org";
        /// <summary>
        /// A second signed-in user who doesn't own the reservation.
        /// </summary>
        private const string Other = "summary.other@example.org";
        private readonly ReservationSummarySite _site;

        public ReservationSummaryTests(ReservationSummarySite site)
        {
            _site = site;
        }

        [Fact]
        public void TheOwnerSeesTheEventAndBothBookingsAndAnotherUserOnlyViews()
        {
            // Removes leftovers of a run that stopped before its finally.
            Cleanup();
            // The reservation takes WebUserID from a select on the owner's address, because the
            // insert just before it assigns that ID; if no owner row existed, no reservation would
            // be inserted. Both users share TestData.Password through Execute.
            Execute("INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Summary Owner', @Owner, @Password, 0, 1, 1, 1), ('Summary Other', @Other, @Password, 0, 1, 1, 1);"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'RSB', 'Summary Hall', 1);"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'RS1', 'Garden Room'), (@Id + 1, @Id, 'RS2', 'Tower Room');"
                + "INSERT INTO tblReservation (ID, EventName, WebUserID) SELECT @Id, 'Planning Day', WebUserID FROM sWebUser WHERE EmailAddress = @Owner;"
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) VALUES "
                + "(@Id, @Id, @Id, 'Planning Day', 1, '2031-03-04 09:00', '2031-03-04 10:00', '2031-03-04 09:00', '2031-03-04 10:00', '2031-03-04 09:00', '2031-03-04 10:00'),"
                + "(@Id + 1, @Id, @Id + 1, 'Planning Day', 1, '2031-03-04 14:00', '2031-03-04 15:30', '2031-03-04 14:00', '2031-03-04 15:30', '2031-03-04 14:00', '2031-03-04 15:30')");
            try
            {
                var query = new SiteQueryString(_site);
                query["ReservationId"] = Id.ToString();
                // One encrypted link serves both users, so the views differ only by session.
                string link = "ReservationSummary.aspx?" + query.EncryptedString;

                Uri final;
                var owner = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Owner, owner));
                string page = _site.Get(link, out final, owner);
                // On failure, the message carries the page and the site's logged errors.
                Assert.True(final.AbsolutePath == "/ReservationSummary.aspx", page + _site.LoggedErrors);
                // The page carries its data as JSON in the markup, so the checks look for exact
                // name and value pairs.
                Assert.Contains("\"EventName\":\"Planning Day\"", page);
                Assert.Contains("\"RoomDescription\":\"Garden Room\"", page);
                // Start and end must be adjacent, in that order and in ISO form: 09:00 to 10:00
                // for the first booking, 14:00 to 15:30 for the second.
                Assert.Contains("\"EventStart\":\"2031-03-04T09:00:00\",\"EventEnd\":\"2031-03-04T10:00:00\"", page);
                Assert.Contains("\"RoomDescription\":\"Tower Room\"", page);
                Assert.Contains("\"EventStart\":\"2031-03-04T14:00:00\",\"EventEnd\":\"2031-03-04T15:30:00\"", page);
                // The owner is recognised and may change the reservation.
                Assert.Contains("\"WebUserIsOwner\":true", page);
                Assert.Contains("\"ViewOnly\":false", page);

                // A separate container gives the other user a separate session, so nothing of the
                // owner's sign-in carries over.
                var other = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Other, other));
                page = _site.Get(link, out final, other);
                // The same link, opened by a user who doesn't own it, answers with owner false and
                // view-only true.
                Assert.Contains("\"WebUserIsOwner\":false", page);
                Assert.Contains("\"ViewOnly\":true", page);
            }
            finally
            {
                Cleanup();
            }
        }

        private static void Cleanup()
        {
            // Children go before the rows they refer to; both users are removed by address.
            Execute("DELETE FROM tblBooking WHERE ID IN (@Id, @Id + 1); DELETE FROM tblReservation WHERE ID = @Id; DELETE FROM tblRoom WHERE ID IN (@Id, @Id + 1);"
                + "DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM sWebUser WHERE EmailAddress IN (@Owner, @Other)");
        }

        /// <summary>
        /// Binds the same four names to every statement, so the seed and Cleanup share one
        /// parameter set.
        /// </summary>
        private static void Execute(string sql)
        {
            TestData.Execute(sql, "Id", Id, "Owner", Owner, "Other", Other, "Password", TestData.Password);
        }
    }
}
