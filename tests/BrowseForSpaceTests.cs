// Browse for space (BrowseForSpace.aspx) behind the licence check (a licensed copy on port 8152), through the page's
// callback router: a web user whose security template holds the space browser role gets the rooms her templates book as
// the day's grid (ReservationsDatabase.GetBookRooms), the filter lists (ChangeAreaCallback) and the grid of another day
// narrowed by the filters sent (a feature, a building); a room's tip (BrowseFacilitiesRoomTipCallback); a pick of room
// and time gives the RoomRequest link of each of her templates that books the room (GetRoomTemplates) with start, end,
// roomid and timezoneid as Reservations_RoomRequest reads them, none for a room no template of hers books. A guest, who
// holds no such role, is refused the page.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Obbevo.Tests.SiteHost;
using Obbevo.Web.Core;
using Xunit;

namespace Obbevo.Tests
{
    /// <summary>
    /// One instance is shared by every test of BrowseForSpaceTests through IClassFixture.
    /// </summary>
    public class BrowseForSpaceSite : TestSite
    {
        public BrowseForSpaceSite() : base(8152, true) { }
    }

    public class BrowseForSpaceTests : IClassFixture<BrowseForSpaceSite>
    {
        /// <summary>
        /// Id is the template, user, web template, building, feature and piano room. Id+1 is the
        /// plain room and Id+2 (815202) the room that no template books.
        /// </summary>
        private const int Id = 815200;
        private const string Email = "space.browser@browse.example";
        private readonly BrowseForSpaceSite _site;

        public BrowseForSpaceTests(BrowseForSpaceSite site)
        {
            _site = site;
        }

        [Fact]
        public void AUserSeesTheRoomsOfADayAndTheFilterListsAndFiltersAnotherDay()
        {
            WithData(() =>
            {
                CookieContainer cookies = SignIn();
                Uri final;
                string page = _site.Get("BrowseForSpace.aspx", out final, cookies);
                Assert.Equal("/BrowseForSpace.aspx", final.AbsolutePath);
                // Only the opening of the grid model is matched, and CanBook must be true for this
                // user.
                Assert.Contains("vems.eventGridModel = {\"CanBook\":true,", page);
                Assert.Contains("\"Description\":\"Tarn Piano Room\"", page);
                Assert.Contains("\"Description\":\"Tarn Plain Room\"", page);
                // Without filters sent, the page starts from the local date of today at 00:00:00.
                Assert.Contains("\"filterName\":\"StartDate\",\"value\":\"" + DateTime.Today.ToString("yyyy-MM-dd") + " 00:00:00\"", page);

                // areaId -1 asks for the filter lists, and the seeded feature must be among them.
                Assert.Contains("{\"FeatureId\":815200,\"FeatureName\":\"Tarn Piano\"}", _site.Callback("BrowseForSpace.aspx", page, cookies, "\"router\":\"changeArea\",\"areaId\":-1"));

                // Tomorrow, time zone 1, the piano feature and Tarn Hall. The items are escaped
                // twice because they travel as a string inside the callback's JSON.
                string filters = "[{\\\"filterName\\\":\\\"StartDate\\\",\\\"value\\\":\\\"" + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") + "\\\"},"
                    + "{\\\"filterName\\\":\\\"TimeZone\\\",\\\"value\\\":\\\"1\\\"},{\\\"filterName\\\":\\\"Features\\\",\\\"value\\\":\\\"815200\\\"},"
                    + "{\\\"filterName\\\":\\\"Locations\\\",\\\"value\\\":\\\"815200\\\"}]";
                string grid = _site.Callback("BrowseForSpace.aspx", page, cookies, "\"router\":\"loadGrid\",\"filters\":\"" + filters + "\"");
                Assert.Contains("\"Description\":\"Tarn Piano Room\"", grid);
                // The plain room is in Tarn Hall but lacks the piano feature, so the feature
                // filter removes it.
                Assert.DoesNotContain("Tarn Plain Room", grid);
                // The grid also carries Tarn Hall's opening hours, and only the start of their
                // first entry is checked.
                Assert.Contains("\"BuildingHours\":[{\"OpenTimeLength\":480,", grid);
            });
        }

        [Fact]
        public void APickOfRoomAndTimeGivesTheRoomRequestOfTheUsersTemplateWithTheRoomTipAndAGuestIsRefused()
        {
            WithData(() =>
            {
                CookieContainer cookies = SignIn();
                Uri final;
                string page = _site.Get("BrowseForSpace.aspx", out final, cookies);
                string tip = _site.Callback("BrowseForSpace.aspx", page, cookies, "\"router\":\"roomTip\",\"roomId\":815200");
                Assert.Contains("\"RoomDescription\":\"Tarn Piano Room\",\"BuildingDescription\":\"Tarn Hall\"", tip);
                Assert.Contains("\"FeatureName\":\"Tarn Piano\"", tip);

                // Time zone 2 differs from the building's zone 1. The link below is expected to
                // carry the 2 as sent.
                string links = _site.Callback("BrowseForSpace.aspx", page, cookies,
                    "\"router\":\"book\",\"roomId\":815200,\"start\":\"2030-03-04T10:00:00\",\"end\":\"2030-03-04T11:00:00\",\"timezoneId\":2");
                // The pattern is anchored at both ends, so the answer must be "0|" followed by
                // exactly one template link. Group 1 is the encrypted data value.
                Match link = Regex.Match(links, "^0\\|\\[\\{\"Description\":\"Tarn Space Booking\",\"Url\":\"/RoomRequest.aspx\\?data=([^\"]*)\"\\}\\]$");
                Assert.True(link.Success, links);
                // The key is read from the running site's web.config so the data can be decoded
                // the same way as the site does it.
                string key = Regex.Match(File.ReadAllText(Path.Combine(_site.SiteFolder, "web.config")), "key=\"QueryStringKey\" value=\"([^\"]*)\"").Groups[1].Value;
                // The value is unescaped first, since it comes from a URL.
                var values = new SecureQueryString(Uri.UnescapeDataString(link.Groups[1].Value), key);
                // The process template id equals Id because the security template is linked to web
                // template Id through sSecurityTemplateProcessTemplate.
                Assert.Equal(Id.ToString(), values["ProcessTemplateId"]);
                // Comparing parsed DateTimes rather than strings makes the check independent of
                // the text format the link uses.
                Assert.Equal(new DateTime(2030, 3, 4, 10, 0, 0), DateTime.Parse(values["start"]));
                Assert.Equal(new DateTime(2030, 3, 4, 11, 0, 0), DateTime.Parse(values["end"]));
                Assert.Equal("815200", values["roomid"]);
                Assert.Equal("2", values["timezoneid"]);

                // Room 815202 has no tblRoomWebTemplate row for this template, so no link is
                // offered.
                Assert.Equal("0|[]", _site.Callback("BrowseForSpace.aspx", page, cookies,
                    "\"router\":\"book\",\"roomId\":815202,\"start\":\"2030-03-04T10:00:00\",\"end\":\"2030-03-04T11:00:00\",\"timezoneId\":2"));

                // No cookies are sent, so the request is a guest's, and a guest is refused the
                // page.
                _site.Get("BrowseForSpace.aspx", out final);
                Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);
            });
        }

        private CookieContainer SignIn()
        {
            var cookies = new CookieContainer();
            Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
            return cookies;
        }

        /// <summary>
        /// A user whose template books two rooms of Tarn Hall (open 8:00 to 20:00 every day), one with a piano; a third
        /// room no template of hers books.
        /// </summary>
        private static void WithData(Action test)
        {
            Cleanup();
            // Each of the seven DayOfWeek values gets 08:00–20:00. CanReserve 1 ties only the
            // piano and plain rooms to the template, and only the piano room gets the feature.
            Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (@Id, 'Space Browser'); INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, 'login'), (@Id, 'spacebrowser');"
                + "INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES (@Id, 'Space Test', @Email, @Password, 0, 1, @Id, 1);"
                + "INSERT INTO tblWebTemplate (TemplateID, MenuText, Mode, TimeZoneID) VALUES (@Id, 'Tarn Space Booking', 0, 1);"
                + "INSERT INTO sSecurityTemplateProcessTemplate (SecurityTemplateID, ProcessTemplateID) VALUES (@Id, @Id);"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'TH', 'Tarn Hall', 1);"
                + "INSERT INTO tblBuildingHours (BuildingID, DayOfWeek, OpenTime, CloseTime) VALUES (@Id, 1, '08:00', '20:00'), (@Id, 2, '08:00', '20:00'), (@Id, 3, '08:00', '20:00'),"
                + " (@Id, 4, '08:00', '20:00'), (@Id, 5, '08:00', '20:00'), (@Id, 6, '08:00', '20:00'), (@Id, 7, '08:00', '20:00');"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'TP', 'Tarn Piano Room'), (@Id + 1, @Id, 'TL', 'Tarn Plain Room'), (@Id + 2, @Id, 'TO', 'Tarn Other Room');"
                + "INSERT INTO tblFeature (ID, Description) VALUES (@Id, 'Tarn Piano'); INSERT INTO tblRoomFeature (RoomID, FeatureID) VALUES (@Id, @Id);"
                + "INSERT INTO tblRoomWebTemplate (RoomID, TemplateID, CanReserve) VALUES (@Id, @Id, 1), (@Id + 1, @Id, 1)");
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
            // BETWEEN @Id AND @Id + 2 covers all three rooms. Link rows are deleted before the
            // rooms, buildings, templates and users they point at.
            Execute("DELETE FROM tblRoomWebTemplate WHERE RoomID BETWEEN @Id AND @Id + 2; DELETE FROM tblRoomFeature WHERE RoomID = @Id; DELETE FROM tblFeature WHERE ID = @Id;"
                + "DELETE FROM tblRoom WHERE ID BETWEEN @Id AND @Id + 2; DELETE FROM tblBuildingHours WHERE BuildingID = @Id; DELETE FROM tblBuilding WHERE ID = @Id;"
                + "DELETE FROM sSecurityTemplateProcessTemplate WHERE SecurityTemplateID = @Id; DELETE FROM tblWebTemplate WHERE TemplateID = @Id;"
                + "DELETE FROM sWebUser WHERE WebUserID = @Id OR EmailAddress = @Email; DELETE FROM sSecurityTemplateRole WHERE TemplateID = @Id; DELETE FROM sSecurityTemplate WHERE TemplateID = @Id");
        }

        private static void Execute(string sql)
        {
            // Binds @Id, @Email and @Password for every statement of this class.
            TestData.Execute(sql, "Id", Id, "Email", Email, "Password", TestData.Password);
        }
    }
}
