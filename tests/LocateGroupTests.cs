// Locate group (LocateGroup.aspx) behind the licence check (a licensed copy on port 8122): a web user whose
// security template holds the locate-group role opens the page with a search text, gets it back in the page's
// model and searches through the page's callback router (GroupsDatabase.LocateGroup, then GetBookingsForGroup
// for each group found): the group comes back with its booking of today, its location and time; a name that
// matches nothing gives no group. A user without the role is refused.
using System;
using System.Net;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    /// <summary>
    /// xUnit builds one LocateGroupSite for the test class through IClassFixture and hands it to
    /// the constructor, so every test here shares one site on port 8122.
    /// </summary>
    public class LocateGroupSite : TestSite
    {
        public LocateGroupSite() : base(8122, true) { }
    }

    public class LocateGroupTests : IClassFixture<LocateGroupSite>
    {
        /// <summary>
        /// Id keys every row the test inserts and Cleanup deletes: 990122 for the group, building,
        /// room, reservation, booking and the permitted user, and 990123 (Id + 1) for the refused
        /// user.
        /// </summary>
        private const int Id = 990122;
        /// <summary>
        /// Email signs in the user on template 9122, which holds the locategroup and login roles;
        /// Refused signs in a user on template 1, which the test expects to be turned away.
        /// </summary>
        private const string Email = "locate.group@example.org", Refused = "locate.refused@example.org";
        private readonly LocateGroupSite _site;

        public LocateGroupTests(LocateGroupSite site)
        {
            _site = site;
        }

        [Fact]
        public void AUserWithTheLocateRoleFindsWhereTheGroupIsBookedTodayFromThePageAndAnOtherUserIsRefused()
        {
            // Cleanup also runs before the inserts, so rows left by a run that stopped before its
            // finally block are removed before the fixed IDs are used again.
            Cleanup();
            // The rows chain booking to room to building and booking to reservation to group,
            // which is how a search on the group name reaches "North Hall - Room 12"; the event,
            // booking and GMT columns all get the same Start and End.
            Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (9122, 'Locate Test'); INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (9122, 'locategroup'), (9122, 'login');"
                + "INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES "
                + "(@Id, 'Locate Test', @Email, @Password, 0, 1, 9122, 1), (@Id + 1, 'Refused Test', @Refused, @Password, 0, 1, 1, 1);"
                + "INSERT INTO tblGroup (ID, GroupName) VALUES (@Id, 'Wrenfield Locate Orchestra');"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'LGB', 'North Hall', 1);"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'LG1', 'Room 12');"
                + "INSERT INTO tblReservation (ID, EventName, GroupID) VALUES (@Id, 'Rehearsal', @Id);"
                // today (the user's time zone is UTC) from 23:00 to 23:59
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) "
                + "VALUES (@Id, @Id, @Id, 'Rehearsal', 1, @Start, @End, @Start, @End, @Start, @End)");
            try
            {
                var cookies = new CookieContainer();
                Uri final;
                // The test takes the vems.isAuthd flag in the returned page as proof of a
                // signed-in session; the cookies then carry that session into each later Get and
                // Callback.
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
                string page = _site.Get("LocateGroup.aspx?srchstring=Wrenfield", out final, cookies);
                // Checking the final path proves the request was not redirected, for example to
                // ExpectedError.aspx as happens for the refused user below.
                Assert.Equal("/LocateGroup.aspx", final.AbsolutePath);
                Assert.Contains("vems.locateGroupModel = {\"SearchString\":\"Wrenfield\",", page);

                // The JSON fragment names the router and the search text; the answer starts with
                // "0|", the event validation length, before the JSON list of groups.
                string found = _site.Callback("LocateGroup.aspx?srchstring=Wrenfield", page, cookies, "\"router\":\"locateGroup\",\"srchstring\":\"Wrenfield\"");
                // StartsWith also requires the test's group to be the first one in the list, with
                // IsCheckedIn -1 and its bookings following.
                Assert.StartsWith("0|[{\"GroupName\":\"Wrenfield Locate Orchestra\",\"IsCheckedIn\":-1,\"Bookings\":[{", found);
                Assert.Contains("\"EventName\":\"Rehearsal\"", found);
                Assert.Contains("\"Location\":\"North Hall - Room 12\"", found);
                // Only the start of EventTime is checked, so anything after "23:59" may follow in
                // that value.
                Assert.Contains("\"EventTime\":\"23:00 - 23:59", found);
                // A name that matches nothing still answers with the "0|" prefix, followed by an
                // empty JSON list.
                Assert.Equal("0|[]", _site.Callback("LocateGroup.aspx?srchstring=Wrenfield", page, cookies, "\"router\":\"locateGroup\",\"srchstring\":\"Nobody Of That Name\""));

                // A fresh CookieContainer gives the second user a separate session, so nothing
                // from the first sign-in is sent with it.
                var other = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Refused, other));
                string refused = _site.Get("LocateGroup.aspx", out final, other);
                Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);
                Assert.Contains("do not permit you to access", refused);
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Rows are removed booking first and template last; users are matched by ID or by email,
        /// so a leftover user with either key is deleted.
        /// </summary>
        private static void Cleanup()
        {
            Execute("DELETE FROM tblBooking WHERE ID = @Id; DELETE FROM tblReservation WHERE ID = @Id; DELETE FROM tblRoom WHERE ID = @Id;"
                + "DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM tblGroup WHERE ID = @Id; DELETE FROM sWebUser WHERE WebUserID IN (@Id, @Id + 1) OR EmailAddress IN (@Email, @Refused);"
                + "DELETE FROM sSecurityTemplateRole WHERE TemplateID = 9122; DELETE FROM sSecurityTemplate WHERE TemplateID = 9122");
        }

        /// <summary>
        /// Today is read on every call, so for a UTC date D, Start is D 23:00 and End is D plus
        /// 1439 minutes, D 23:59; the remaining values are passed as name/value pairs.
        /// </summary>
        private static void Execute(string sql)
        {
            DateTime today = DateTime.UtcNow.Date;
            TestData.Execute(sql, "Id", Id, "Email", Email, "Refused", Refused, "Password", TestData.Password, "Start", today.AddHours(23), "End", today.AddMinutes(1439));
        }
    }
}
