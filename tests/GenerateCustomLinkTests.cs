// Generate Custom Link (GenerateCustomLink.aspx) behind the licence check (a licensed copy on port 8262): a web user
// whose security template holds the admin role opens the page, picks the building filter through the page's callback
// router (filterTypeChanged answers the buildings' drop-down), then one building (generateLink answers the link); the
// link, opened without signing in, lists today's booking in that building and not the one in the other building.
using System;
using System.Net;
using System.Text.RegularExpressions;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class GenerateCustomLinkSite : TestSite
    {
        public GenerateCustomLinkSite() : base(8262, true) { }
    }

    // One after the other with CustomEventsTests: both give the guest the custom events role and take it off.
    [Collection("Guest custom events role")]
    public class GenerateCustomLinkTests : IClassFixture<GenerateCustomLinkSite>
    {
        private const int Id = 990262;
        private const string Admin = "custom.link.admin@example.org";
        private readonly GenerateCustomLinkSite _site;

        public GenerateCustomLinkTests(GenerateCustomLinkSite site)
        {
            _site = site;
        }

        [Fact]
        public void AnAdministratorsLinkForOneBuildingShowsItsEventsToAGuestAndNotAnotherBuildings()
        {
            bool guestHadRole = Convert.ToString(TestData.Scalar("SELECT COUNT(*) FROM sSecurityTemplateRole WHERE TemplateID = -1 AND RoleName = 'customevents'")) != "0";
            Cleanup(guestHadRole);
            Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (@Id, 'Custom Link Admin'); INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, 'login'), (@Id, 'admin');"
                + "INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES (@Id, 'Custom Link Admin', @Admin, @Password, 0, 1, @Id, 1);"
                + "INSERT IGNORE INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (-1, 'customevents');"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'GL1', 'Harbour Hall', 1), (@Id + 1, 'GL2', 'Quarry Hall', 1);"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'H1', 'Harbour Room'), (@Id + 1, @Id + 1, 'Q1', 'Quarry Room');"
                + "INSERT INTO tblReservation (ID, EventName) VALUES (@Id, 'Harbour Recital'), (@Id + 1, 'Quarry Lecture');"
                // today (the guest's time zone is UTC) from 23:00 to 23:30, one in each building
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) VALUES "
                + "(@Id, @Id, @Id, 'Harbour Recital', 1, @Start, @End, @Start, @End, @Start, @End), (@Id + 1, @Id + 1, @Id + 1, 'Quarry Lecture', 1, @Start, @End, @Start, @End, @Start, @End)");
            try
            {
                var cookies = new CookieContainer();
                Uri final;
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Admin, cookies));
                string page = _site.Get("GenerateCustomLink.aspx", out final, cookies);
                Assert.True(final.AbsolutePath == "/GenerateCustomLink.aspx", final + _site.LoggedErrors);

                string buildings = _site.Callback("GenerateCustomLink.aspx", page, cookies, "\"router\":\"filterTypeChanged\",\"filterType\":\"1\",\"ignoreDislayOnWeb\":0");
                Assert.Contains("<option value=\\\"" + Id + "\\\"\\u003eHarbour Hall</option\\u003e", buildings);

                string answer = _site.Callback("GenerateCustomLink.aspx", page, cookies, "\"router\":\"generateLink\",\"filterType\":\"1\",\"ignoreDislayOnWeb\":0,\"itemId\":\"" + Id
                    + "\",\"displayFormat\":\"0\",\"logo\":\"\",\"linkTitle\":\"Harbour Events\",\"rollupToReservation\":0");
                string link = Regex.Match(answer, "\"previewLink\":\"([^\"]*)\"").Groups[1].Value;
                Assert.StartsWith(_site.Url + "CustomBrowseEvents.aspx?", link);

                string events = _site.Get(link.Substring(_site.Url.Length), out final);
                Assert.Equal("/CustomBrowseEvents.aspx", final.AbsolutePath);
                Assert.Contains("Harbour Events / Default Title", events);
                Assert.Contains("\"EventName\":\"Harbour Recital\"", events);
                Assert.DoesNotContain("Quarry Lecture", events);
            }
            finally
            {
                Cleanup(guestHadRole);
            }
        }

        private static void Cleanup(bool guestHadRole)
        {
            Execute("DELETE FROM tblBooking WHERE ID IN (@Id, @Id + 1); DELETE FROM tblReservation WHERE ID IN (@Id, @Id + 1); DELETE FROM tblRoom WHERE ID IN (@Id, @Id + 1);"
                + "DELETE FROM tblBuilding WHERE ID IN (@Id, @Id + 1); DELETE FROM sWebUser WHERE WebUserID = @Id OR EmailAddress = @Admin;"
                + "DELETE FROM sSecurityTemplateRole WHERE TemplateID = @Id; DELETE FROM sSecurityTemplate WHERE TemplateID = @Id"
                + (guestHadRole ? "" : "; DELETE FROM sSecurityTemplateRole WHERE TemplateID = -1 AND RoleName = 'customevents'"));
        }

        private static void Execute(string sql)
        {
            DateTime today = DateTime.UtcNow.Date;
            TestData.Execute(sql, "Id", Id, "Admin", Admin, "Password", TestData.Password, "Start", today.AddHours(23), "End", today.AddMinutes(1410));
        }
    }
}
