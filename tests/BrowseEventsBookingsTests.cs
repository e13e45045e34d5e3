// Browse events' bookings, filters and saved filters (BrowseEvents.aspx behind the licence check, a licensed copy on port
// 8153): through the page's callback router a user with the event browser role gets the bookings of a day and of a month
// as the list and the calendar (GetBrowseEventsPostBackData), each event linked to its booking's details, which open;
// the filter lists (GetBrowseEventsData); with the dynamic filters set only the bookings they match
// (GetBrowseEventsWithFilters). Her saved filters go through the script service (ServerApi.asmx: AddDynamicFilter,
// GetSavedFilters, GetSavedFilter, UpdateFilter, DeleteSavedFilter) and no other user reaches them.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class BrowseEventsBookingsSite : TestSite
    {
        public BrowseEventsBookingsSite() : base(8153, true) { }
    }

    public class BrowseEventsBookingsTests : IClassFixture<BrowseEventsBookingsSite>
    {
        private const int Id = 815300;
        private const string Email = "browse.events@browse.example", Other = "browse.other@browse.example";
        private readonly BrowseEventsBookingsSite _site;

        public BrowseEventsBookingsTests(BrowseEventsBookingsSite site)
        {
            _site = site;
        }

        [Fact]
        public void AUserBrowsesTheBookingsOfADayAndOfAMonthAndOpensOneFromTheGrid()
        {
            WithData(() =>
            {
                CookieContainer cookies = SignIn(Email);
                string page = Page(cookies);
                string day = LoadTab(page, cookies, 0, "");
                Assert.Contains("Maple Rehearsal", day);
                Assert.DoesNotContain("Maple Concert", day);
                Assert.Contains("dateForDisplay\":\"Tuesday, 06 May 2031\"", day);

                string month = LoadTab(page, cookies, 2, "");
                Assert.Contains("Maple Rehearsal", month);
                Assert.Contains("Maple Concert", month);
                string calendar = LoadTab(page, cookies, 4, "");
                Assert.Contains("Maple Rehearsal", calendar);
                Assert.Contains("Maple Concert", calendar);

                string link = Regex.Match(day, "class=\\\\\"event\\\\\" href='(/BookingDetails.aspx\\?data=[^']*)'\\\\u003eMaple Rehearsal<").Groups[1].Value;
                Assert.NotEqual("", link);
                Uri final;
                string details = _site.Get(link, out final, cookies);
                Assert.Equal("/BookingDetails.aspx", final.AbsolutePath);
                Assert.Contains("Maple Rehearsal", details);
            });
        }

        [Fact]
        public void TheListsComeFromTheBrowseDataAndTheDynamicFiltersNarrowTheBookings()
        {
            WithData(() =>
            {
                CookieContainer cookies = SignIn(Email);
                string page = Page(cookies);
                string lists = _site.Callback("BrowseEvents.aspx", page, cookies, "\"router\":\"loadFilters\"");
                Assert.Contains("{\"BuildingId\":815300,\"BuildingCode\":\"MH\",\"BuildingDescription\":\"Maple Hall\"}", lists);
                Assert.Contains("{\"EventTypeId\":815301,\"Description\":\"Maple Concerts\"}", lists);

                string concerts = LoadTab(page, cookies, 2, "{\\\"filterName\\\":\\\"EventTypes\\\",\\\"value\\\":\\\"815301\\\"}");
                Assert.Contains("Maple Concert", concerts);
                Assert.DoesNotContain("Maple Rehearsal", concerts);
                string named = LoadTab(page, cookies, 2, "{\\\"filterName\\\":\\\"EventName\\\",\\\"value\\\":\\\"Rehears\\\"},{\\\"filterName\\\":\\\"Locations\\\",\\\"value\\\":\\\"815300\\\"}");
                Assert.Contains("Maple Rehearsal", named);
                Assert.DoesNotContain("Maple Concert", named);
                Assert.DoesNotContain("Maple Rehearsal", LoadTab(page, cookies, 2, "{\\\"filterName\\\":\\\"Locations\\\",\\\"value\\\":\\\"815399\\\"}"));
            });
        }

        [Fact]
        public void AUserSavesLoadsUpdatesAndDeletesHerFiltersAndNoOtherUserReachesThem()
        {
            WithData(() =>
            {
                CookieContainer cookies = SignIn(Email), other = SignIn(Other);
                string values = "[{\"filterName\":\"EventTypes\",\"filterType\":6,\"value\":\"815301\"}]";
                Assert.True((bool)Api("AddDynamicFilter", new { filterName = "Maple Concerts Only", parentId = 1, filterValues = values }, cookies));
                var saved = JArray.Parse((string)Api("GetSavedFilters", new { parentId = 1 }, cookies));
                Assert.Equal("Maple Concerts Only", (string)saved[0]["Name"]);
                int id = (int)saved[0]["Id"];
                var filter = JObject.Parse((string)Api("GetSavedFilter", new { id }, cookies));
                Assert.Equal("815301", (string)filter["Filters"][0]["value"]);
                Assert.Equal("[]", (string)Api("GetSavedFilters", new { parentId = 1 }, other));
                Assert.Equal("null", (string)Api("GetSavedFilter", new { id }, other));
                Assert.False((bool)Api("DeleteSavedFilter", new { id }, other));
                Assert.False((bool)Api("UpdateFilter", new { id, filterName = "Taken", filterValues = "[]" }, other));

                Assert.True((bool)Api("UpdateFilter", new { id, filterName = "Maple Music", filterValues = "[{\"filterName\":\"EventTypes\",\"filterType\":6,\"value\":\"815300,815301\"}]" }, cookies));
                filter = JObject.Parse((string)Api("GetSavedFilter", new { id }, cookies));
                Assert.Equal("Maple Music", (string)filter["Name"]);
                Assert.Equal("815300,815301", (string)filter["Filters"][0]["value"]);
                Assert.True((bool)Api("DeleteSavedFilter", new { id }, cookies));
                Assert.Equal("[]", (string)Api("GetSavedFilters", new { parentId = 1 }, cookies));
            });
        }

        private CookieContainer SignIn(string email)
        {
            var cookies = new CookieContainer();
            Assert.Contains("vems.isAuthd = true;", _site.SignIn(email, cookies));
            return cookies;
        }

        private string Page(CookieContainer cookies)
        {
            Uri final;
            string page = _site.Get("BrowseEvents.aspx", out final, cookies);
            Assert.Equal("/BrowseEvents.aspx", final.AbsolutePath);
            return page;
        }

        /// <summary>
        /// The tab's bookings from 2031-05-06, grouped by date and sorted by start, with the filter items given (JSON
        /// objects, escaped twice: in a string of the callback's JSON).
        /// </summary>
        private string LoadTab(string page, CookieContainer cookies, int tab, string filters)
        {
            return _site.Callback("BrowseEvents.aspx", page, cookies, "\"router\":\"loadTab\",\"BrowseEventsSelectedTab\":" + tab + ",\"date\":\"2031-05-06\",\"move\":0,"
                + "\"ems_ListViewGrid_groupBy\":\"Date\",\"ems_ListViewGrid_sortColumn\":\"TimeEventStart\",\"ems_ListViewGrid_sortDirection\":\"ASC\",\"filters\":\"[" + filters + "]\"");
        }

        /// <summary>
        /// Posts the arguments as JSON to a web method of ServerApi.asmx, as the page's script does; gives its answer.
        /// </summary>
        private JToken Api(string method, object arguments, CookieContainer cookies)
        {
            return _site.Api(method, arguments, cookies);
        }

        /// <summary>
        /// Two users with the event browser role (the booking details show them the event name); in Maple Hall the Maple
        /// Players' rehearsal on 2031-05-06 18:00-20:00 and a concert (another
        /// event type) on 2031-05-20 19:00-21:00.
        /// </summary>
        private static void WithData(Action test)
        {
            Cleanup();
            Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (@Id, 'Event Browser'); INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, 'login'), (@Id, 'eventbrowser');"
                + "INSERT INTO sSecurityTemplateToolTipField (TemplateID, FieldName) VALUES (@Id, 'EventName');"
                + "INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES"
                + " (@Id, 'Events Test', @Email, @Password, 0, 1, @Id, 1), (@Id + 1, 'Other Test', @Other, @Password, 0, 1, @Id, 1);"
                + "INSERT INTO tblEventType (ID, Description) VALUES (@Id, 'Maple Rehearsals'), (@Id + 1, 'Maple Concerts');"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'MH', 'Maple Hall', 1);"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'M1', 'Maple Room');"
                + "INSERT INTO tblGroup (ID, GroupName) VALUES (@Id, 'Maple Players');"
                + "INSERT INTO tblReservation (ID, EventName, EventTypeID, GroupID) VALUES (@Id, 'Maple Rehearsal', @Id, @Id), (@Id + 1, 'Maple Concert', @Id + 1, @Id);"
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, EventTypeID, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) VALUES"
                + " (@Id, @Id, @Id, 'Maple Rehearsal', @Id, 1, '2031-05-06 18:00', '2031-05-06 20:00', '2031-05-06 18:00', '2031-05-06 20:00', '2031-05-06 18:00', '2031-05-06 20:00'),"
                + " (@Id + 1, @Id + 1, @Id, 'Maple Concert', @Id + 1, 1, '2031-05-20 19:00', '2031-05-20 21:00', '2031-05-20 19:00', '2031-05-20 21:00', '2031-05-20 19:00', '2031-05-20 21:00')");
            try
            {
                test();
            }
            finally
            {
                Cleanup();
            }
        }

        private static void Cleanup()
        {
            Execute("DELETE FROM tblBooking WHERE ID IN (@Id, @Id + 1); DELETE FROM tblReservation WHERE ID IN (@Id, @Id + 1); DELETE FROM tblRoom WHERE ID = @Id;"
                + "DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM tblGroup WHERE ID = @Id; DELETE FROM tblEventType WHERE ID IN (@Id, @Id + 1); DELETE FROM sWebUserFilter WHERE WebUserID IN (@Id, @Id + 1);"
                + "DELETE FROM sWebUser WHERE WebUserID IN (@Id, @Id + 1) OR EmailAddress IN (@Email, @Other); DELETE FROM sSecurityTemplateRole WHERE TemplateID = @Id; DELETE FROM sSecurityTemplateToolTipField WHERE TemplateID = @Id; DELETE FROM sSecurityTemplate WHERE TemplateID = @Id");
        }

        private static void Execute(string sql)
        {
            TestData.Execute(sql, "Id", Id, "Email", Email, "Other", Other, "Password", TestData.Password);
        }
    }
}
