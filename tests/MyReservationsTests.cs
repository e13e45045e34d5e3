// The signed-in home page (Default.aspx), the database-driven menu and My Reservations (BrowseReservations.aspx)
// behind the licence check (a licensed copy on port 8142): a web user whose security template has a process template
// and the role eventbrowser has a reservation today, one next month, a past one and a cancelled one. The home page
// shows today's booking, the month's booked dates and the template link, and its ServerApi methods give next month's;
// the menu gives guest, user and administrator the items their roles allow; My Reservations lists current and past
// reservations and today's bookings, and its callback pages, moves the day and the calendar and quick-searches.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    /// <summary>
    /// One MyReservationsSite on port 8142 is shared through IClassFixture by all three tests, each
    /// of which rebuilds its own rows with Setup.
    /// </summary>
    public class MyReservationsSite : TestSite
    {
        public MyReservationsSite() : base(8142, true, "VirtualEMS,VirtualRequestOnly") { }
    }

    // Its guest menu reads a setting (guests' requests) that other classes of this collection set while their sites start.
    [Collection("Settings at site start")]
    public class MyReservationsTests : IClassFixture<MyReservationsSite>
    {
        /// <summary>
        /// Id keys the rows: templates 814200 (user) and 814201 (admin), reservations and bookings
        /// 814200 to 814203, and 814200 for group, event type, building, room, web template and
        /// holiday.
        /// </summary>
        private const int Id = 814200;
        private const string User = "home.myreservations@example.org";
        private const string Admin = "admin.myreservations@example.org";
        private static readonly DateTime Today = DateTime.UtcNow.Date;
        /// <summary>
        /// NextMonth is the 10th of the month after Today's: for 2024-01-31 it is 2024-01-10 plus
        /// one month, 2024-02-10; the 10th exists in every month and leaves room for the holiday
        /// five days later.
        /// </summary>
        private static readonly DateTime NextMonth = new DateTime(Today.Year, Today.Month, 10).AddMonths(1);
        private readonly MyReservationsSite _site;

        public MyReservationsTests(MyReservationsSite site)
        {
            _site = site;
        }

        [Fact]
        public void TheHomePageShowsTodaysBookingTheBookedDatesAndTemplatesAndReadsAnotherMonth()
        {
            Setup();
            try
            {
                var cookies = new CookieContainer();
                string home = _site.SignIn(User, cookies);
                // A failure shows the returned page and the site's logged errors.
                Assert.True(home.Contains("vems.isAuthd = true;"), home + _site.LoggedErrors);
                // The lazy match takes the text after "vems.todaysEventsForUser = " up to the
                // first semicolon.
                string today = Regex.Match(home, "vems.todaysEventsForUser = (.*?);").Groups[1].Value;
                Assert.Contains("\"EventName\":\"Quarterly Review\"", today);
                Assert.DoesNotContain("Team Offsite", today);
                // The month's list for the home page holds exactly one date, today's.
                Assert.Contains("Obbevo.eventsForMonth = [{\"BookedDate\":\"" + Today.ToString("yyyy-MM-dd") + "T00:00:00\"}];", home);
                Assert.Matches("vems.webTemplates = \\[\\{\"Text\":\"Book a Meeting Room\",\"NavigateUrl\":\"RoomRequest.aspx\\?data=", home);

                // The month is posted as its first day, for example 2024-02-01.
                string month = NextMonth.ToString("yyyy-MM-01");
                // Next month has Team Offsite and Cancelled Party on the 10th; the dates list
                // names the 10th once and the entry for ReserveType 0 counts one booking.
                Assert.Equal("[{\"BookedDate\":\"" + NextMonth.ToString("yyyy-MM-dd") + "T00:00:00\"}]", ServerApi("BookedDatesForMonth", month, cookies));
                Assert.Contains("{\"Date\":\"" + NextMonth.ToString("yyyy-MM-dd") + "T00:00:00\",\"ReserveType\":0,\"BookingCount\":1}", ServerApi("EventCountsForMonth", month, cookies));
                string day = ServerApi("MyRequestData", NextMonth.ToString("yyyy-MM-dd"), cookies);
                Assert.Contains("\"EventName\":\"Team Offsite\"", day);
                Assert.Contains("\"ReservationSummaryUrl\":\"/ReservationSummary.aspx?data=", day);

                // A guest's session has no bookings to read.
                Assert.Contains("\"EventData\":[]", ServerApi("MyRequestData", NextMonth.ToString("yyyy-MM-dd"), new CookieContainer()));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheMenuGivesGuestUserAndAdministratorThePagesTheirRolesAllow()
        {
            Setup();
            try
            {
                Uri final;
                // The guest's page is fetched without cookies.
                string guest = Menu(_site.Get("Default.aspx", out final));
                Assert.Contains("\"Text\":\"Login\",\"NavigateUrl\":\"Default.aspx\"", guest);
                Assert.DoesNotContain("My Reservations", guest);
                // Vems_AllowUnauthenticatedRequest is off: no request form for guests.
                Assert.DoesNotContain("Create A Request", guest);
                Assert.DoesNotContain("Admin", guest);

                string user = Menu(_site.SignIn(User, new CookieContainer()));
                Assert.Contains("\"Text\":\"My Reservations\",\"NavigateUrl\":\"BrowseReservations.aspx\"", user);
                Assert.Contains("\"Text\":\"My Account\",\"NavigateUrl\":\"AccountManagement.aspx\"", user);
                Assert.Contains("\"Text\":\"Browse Events\",\"NavigateUrl\":\"BrowseEvents.aspx\"", user);
                Assert.Contains("\"Text\":\"Create a Reservation\"", user);
                Assert.Contains("\"Text\":\"Log Out\"", user);
                Assert.DoesNotContain("Browse for Space", user);
                Assert.DoesNotContain("Admin", user);
                Assert.DoesNotContain("\"Text\":\"Login\"", user);

                string admin = Menu(_site.SignIn(Admin, new CookieContainer()));
                Assert.Contains("\"Text\":\"Admin Functions\",\"NavigateUrl\":\"AdminFunctions.aspx\"", admin);
                Assert.Contains("\"Text\":\"LDAP Configuration\",\"NavigateUrl\":\"Admin_LdapConfiguration.aspx\"", admin);
                Assert.Contains("\"Text\":\"Generate Custom Link\",\"NavigateUrl\":\"GenerateCustomLink.aspx\"", admin);
                // No process template: no Create a Reservation; no eventbrowser role: no Browse Events.
                Assert.DoesNotContain("Create a Reservation", admin);
                Assert.DoesNotContain("Browse Events", admin);
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void MyReservationsListsPagesMovesTheDayAndCalendarQuickSearchesAndOpensOne()
        {
            Setup();
            try
            {
                var cookies = new CookieContainer();
                _site.SignIn(User, cookies);
                Uri final;
                string page = _site.Get("BrowseReservations.aspx", out final, cookies);
                // The model is the object literal between "var myEvents = " and ", calendarMonth"
                // in the page's script.
                JObject model = JObject.Parse(Regex.Match(page, "var myEvents = (\\{.*\\}), calendarMonth").Groups[1].Value);
                Assert.True(model.HasValues, page + _site.LoggedErrors);
                // The cancelled reservation appears in none of the lists; the past list holds only
                // the booking from 20 days back, and dailyBookings only today's.
                Assert.Equal(new[] { "Quarterly Review", "Team Offsite" }, Names(model["currentReservations"]["eventList"]));
                Assert.Equal(new[] { "Kickoff Lunch" }, Names(model["pastReservations"]["eventList"]));
                Assert.Equal(new[] { "Quarterly Review" }, Names(model["dailyBookings"]["eventList"]));

                // With pageSize 1, pageIndex 1 asks for the second item; two current reservations
                // give a pageCount of 2 and Team Offsite on that page.
                model["currentReservations"]["pageSize"] = 1;
                model["currentReservations"]["pageIndex"] = 1;
                JObject paged = JObject.Parse(Callback(page, cookies, "reservations", "model", model.ToString(Formatting.None)));
                Assert.Equal(2, (int)paged["currentReservations"]["pageCount"]);
                Assert.Equal(new[] { "Team Offsite" }, Names(paged["currentReservations"]["eventList"]));

                // Moving the day to 08:00 on NextMonth lists that day's bookings, Team Offsite
                // only, though Cancelled Party is booked for 10:00 that day.
                model["bookingListDate"] = NextMonth.ToString("yyyy-MM-ddT08:00:00");
                JObject day = JObject.Parse(Callback(page, cookies, "bookings", "model", model.ToString(Formatting.None)));
                Assert.Equal(new[] { "Team Offsite" }, Names(day["dailyBookings"]["eventList"]));

                // The calendar is asked for the range from the first of next month to the first of
                // the month after, with cancelled bookings hidden.
                string calendar = Callback(page, cookies, "calendar", "start", NextMonth.ToString("yyyy-MM-01"), "end", NextMonth.AddMonths(1).ToString("yyyy-MM-01"), "showCancelled", "false");
                // The calendar answer carries its events as JSON escaped inside a string, hence
                // the backslashes in the expected text.
                Assert.Contains("\\\"title\\\":\\\"Team Offsite\\\"", calendar);
                Assert.DoesNotContain("Cancelled Party", calendar);
                // The 15th is the holiday's date (NextMonth plus 5 days); no booking falls on it.
                Assert.Contains("'day':15", calendar);

                Assert.Equal("[]", Callback(page, cookies, "quickSearch", "searchText", "no such event"));
                // The search text "814202" is the past reservation's ID, so quick search also
                // matches reservation numbers.
                Assert.Equal(new[] { "Kickoff Lunch" }, Names(JArray.Parse(Callback(page, cookies, "quickSearch", "searchText", (Id + 2).ToString()))));
                // The lowercase "offsite" still finds "Team Offsite".
                JArray found = JArray.Parse(Callback(page, cookies, "quickSearch", "searchText", "offsite"));
                Assert.Equal(new[] { "Team Offsite" }, Names(found));

                // The editLink of the item found opens that reservation's summary with the
                // session's cookies.
                string summary = _site.Get((string)found[0]["editLink"], out final, cookies);
                Assert.Equal("/ReservationSummary.aspx", final.AbsolutePath);
                Assert.Contains("\"EventName\":\"Team Offsite\"", summary);
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Posts the page's callback as its script does (the router, then names and values); gives what the page answers.
        /// </summary>
        private string Callback(string page, CookieContainer cookies, string router, params string[] namesAndValues)
        {
            // JsonConvert.ToString quotes and escapes each string: router "calendar" with the pair
            // ("start", "2024-02-01") gives "router":"calendar","start":"2024-02-01"; names and
            // values must come in pairs or namesAndValues[i + 1] goes out of range.
            string values = "\"router\":" + JsonConvert.ToString(router);
            for (int i = 0; i < namesAndValues.Length; i += 2)
                values += "," + JsonConvert.ToString(namesAndValues[i]) + ":" + JsonConvert.ToString(namesAndValues[i + 1]);
            string answer = _site.Callback("BrowseReservations.aspx", page, cookies, values);
            // When the answer has no '|', IndexOf gives -1 and Substring(0) returns the whole
            // answer.
            return answer.Substring(answer.IndexOf('|') + 1); // after the event validation's length (0)
        }

        private static string[] Names(JToken list)
        {
            // Takes each item's "name"; an item without one gives null in the array.
            return list.Select(item => (string)item["name"]).ToArray();
        }

        private static string Menu(string page)
        {
            // Since '.' does not match a line break, the greedy group stops at the last semicolon
            // on the same line.
            return Regex.Match(page, "vems.menu = (.*);").Groups[1].Value;
        }

        /// <summary>
        /// Posts the date to a web method of ServerApi.asmx as the home page's script does; gives the JSON it answers.
        /// </summary>
        private string ServerApi(string method, string date, CookieContainer cookies)
        {
            // The anonymous object gives the web method one argument named date.
            return (string)_site.Api(method, new { date }, cookies);
        }

        private static void Setup()
        {
            // Cleanup runs first so leftovers from an interrupted run do not clash with the fixed
            // IDs.
            Cleanup();
            // Users get no WebUserID, so the reservations read the user's ID by email; ELT(n + 1,
            // ...) names reservations 814200 to 814203, and the booking for Id + 3 gets status 4,
            // the others 1. Times: today to 25 hours later; next month 09:00-17:00; 20 days back
            // to 479 hours back (one hour); next month 10:00-11:00.
            Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (@Id, 'My Reservations User'), (@Id + 1, 'My Reservations Admin');"
                + "INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, 'login'), (@Id, 'eventbrowser'), (@Id + 1, 'login'), (@Id + 1, 'admin');"
                + "INSERT INTO tblWebTemplate (TemplateID, MenuText, Mode, TimeZoneID) VALUES (@Id, 'Book a Meeting Room', 2, 1);"
                + "INSERT INTO sSecurityTemplateProcessTemplate (SecurityTemplateID, ProcessTemplateID) VALUES (@Id, @Id);"
                + "INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES "
                + "('My Reservations User', @User, @Password, 0, 1, @Id, 1), ('My Reservations Admin', @Admin, @Password, 0, 1, @Id + 1, 1);"
                + "INSERT INTO tblGroup (ID, GroupName) VALUES (@Id, 'Finance Team'); INSERT INTO tblEventType (ID, Description) VALUES (@Id, 'Meeting');"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'MRB', 'Riverside Hall', 1);"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'MR1', 'Lake Room');"
                + "INSERT INTO tblReservation (ID, EventName, GroupID, EventTypeID, WebUserID) SELECT @Id + n, ELT(n + 1, 'Quarterly Review', 'Team Offsite', 'Kickoff Lunch', 'Cancelled Party'), @Id, @Id, WebUserID"
                + " FROM sWebUser, (SELECT 0 AS n UNION SELECT 1 UNION SELECT 2 UNION SELECT 3) x WHERE EmailAddress = @User;"
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, EventTypeID, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime)"
                + " SELECT r.ID, r.ID, @Id, r.EventName, @Id, IF(r.ID = @Id + 3, 4, 1), s, e, s, e, s, e FROM tblReservation r JOIN (SELECT @Id AS ID, @Today AS s, @Today + INTERVAL 25 HOUR AS e"
                + " UNION SELECT @Id + 1, @Next + INTERVAL 9 HOUR, @Next + INTERVAL 17 HOUR UNION SELECT @Id + 2, @Today - INTERVAL 20 DAY, @Today - INTERVAL 479 HOUR"
                + " UNION SELECT @Id + 3, @Next + INTERVAL 10 HOUR, @Next + INTERVAL 11 HOUR) t ON t.ID = r.ID;"
                + "INSERT INTO tblHoliday (ID, Date, Description, BuildingID) VALUES (@Id, @Next + INTERVAL 5 DAY, 'Founders Day', -1)");
        }

        private static void Cleanup()
        {
            // Bookings and reservations go by the range Id to Id + 3, users by email because their
            // IDs were not set by the test.
            Execute("DELETE FROM tblBooking WHERE ID BETWEEN @Id AND @Id + 3; DELETE FROM tblReservation WHERE ID BETWEEN @Id AND @Id + 3; DELETE FROM tblRoom WHERE ID = @Id;"
                + "DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM tblGroup WHERE ID = @Id; DELETE FROM tblEventType WHERE ID = @Id; DELETE FROM tblHoliday WHERE ID = @Id;"
                + "DELETE FROM sWebUser WHERE EmailAddress IN (@User, @Admin); DELETE FROM sSecurityTemplateProcessTemplate WHERE SecurityTemplateID = @Id;"
                + "DELETE FROM tblWebTemplate WHERE TemplateID = @Id; DELETE FROM sSecurityTemplateRole WHERE TemplateID IN (@Id, @Id + 1);"
                + "DELETE FROM sSecurityTemplate WHERE TemplateID IN (@Id, @Id + 1)");
        }

        private static void Execute(string sql)
        {
            // Today and NextMonth are passed as @Today and @Next, so the SQL computes its times
            // from the same dates the assertions use.
            TestData.Execute(sql, "Id", Id, "User", User, "Admin", Admin, "Password", TestData.Password, "Today", Today, "Next", NextMonth);
        }
    }
}
