// The public custom events page (CustomBrowseEvents.aspx) behind the licence check (a licensed copy on port 8112):
// opened without signing in by a link built as GenerateCustomLink builds it (DES-encrypted, filtered by a building,
// with the encrypted server and database names), it lists today's booking there and not the one whose status is
// not shown on the web; while the guest lacks the custom events role the page is refused.
using System;
using System.Net;
using Obbevo.Data;
using Obbevo.Security;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class CustomEventsSite : TestSite
    {
        public CustomEventsSite() : base(8112, true) { }
    }

    // One after the other with GenerateCustomLinkTests: both give the guest the custom events role and take it off.
    [Collection("Guest custom events role")]
    public class CustomEventsTests : IClassFixture<CustomEventsSite>
    {
        private const int Id = 990112;
        private readonly CustomEventsSite _site;

        public CustomEventsTests(CustomEventsSite site)
        {
            _site = site;
        }

        [Fact]
        public void AGuestOpeningTheLinkSeesTheBookingShownOnTheWebOnly()
        {
            bool guestHadRole = Query("SELECT COUNT(*) FROM sSecurityTemplateRole WHERE TemplateID = -1 AND RoleName = 'customevents'") != "0";
            Cleanup(guestHadRole);
            Execute("INSERT INTO tblStatus (ID, Description, StatusTypeID, DisplayOnWeb) VALUES (@Id, 'Private', -14, 0);"
                + "INSERT INTO tblGroup (ID, GroupName) VALUES (@Id, 'Science Society');"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'CEB', 'North Hall', 1);"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'CE1', 'Lecture Room');"
                + "INSERT INTO tblReservation (ID, EventName, GroupID) VALUES (@Id, 'Open Lecture', @Id);"
                // today (the guest's time zone is UTC) from 23:00 to 23:30, and a private meeting after it
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) VALUES "
                + "(@Id, @Id, @Id, 'Open Lecture', 1, @Start, @Half, @Start, @Half, @Start, @Half), (@Id + 1, @Id, @Id, 'Board Meeting', @Id, @Half, @End, @Half, @End, @Half, @End)");
            try
            {
                var query = new SiteQueryString(_site, true);
                query["b"] = Id.ToString();
                query["l"] = "";
                query["ti"] = "Campus Events";
                query["f"] = "0";
                query["o"] = "1"; // the "ignore display on web" box unticked
                query["ru"] = "0";
                string[] dbnames = DatabaseFactory.GetActiveServerAndDBNames();
                // WebUtility in place of HttpUtility, which under Mono hides this process's configuration (see above)
                query["dbs"] = WebUtility.UrlEncode(PasswordHelper.TripleDESEncrypt(dbnames[0]));
                query["dbn"] = WebUtility.UrlEncode(PasswordHelper.TripleDESEncrypt(dbnames[1]));
                string link = "CustomBrowseEvents.aspx?" + query.EncryptedString;

                Uri final;
                string refused = _site.Get(link, out final);
                Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);
                Assert.Contains("do not permit you to access", refused);

                Execute("INSERT IGNORE INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (-1, 'customevents')");
                string page = _site.Get(link, out final);
                Assert.Equal("/CustomBrowseEvents.aspx", final.AbsolutePath);
                Assert.Contains("Campus Events / Default Title", page);
                Assert.Contains("\"EventName\":\"Open Lecture\"", page);
                Assert.Contains("\"Location\":\"North Hall - Lecture Room\"", page);
                Assert.Contains("\"EventTime\":\"23:00 - 23:30", page); // a time zone name follows when buildings of other tests use other zones
                Assert.DoesNotContain("Board Meeting", page);
            }
            finally
            {
                Cleanup(guestHadRole);
            }
        }

        private static void Cleanup(bool guestHadRole)
        {
            Execute("DELETE FROM tblBooking WHERE ID IN (@Id, @Id + 1); DELETE FROM tblReservation WHERE ID = @Id; DELETE FROM tblRoom WHERE ID = @Id;"
                + "DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM tblGroup WHERE ID = @Id; DELETE FROM tblStatus WHERE ID = @Id"
                + (guestHadRole ? "" : "; DELETE FROM sSecurityTemplateRole WHERE TemplateID = -1 AND RoleName = 'customevents'"));
        }

        private static void Execute(string sql)
        {
            TestData.Execute(sql, Values());
        }

        private static string Query(string sql)
        {
            return Convert.ToString(TestData.Scalar(sql, Values()));
        }

        private static object[] Values()
        {
            DateTime today = DateTime.UtcNow.Date;
            return new object[] { "Id", Id, "Start", today.AddHours(23), "Half", today.AddMinutes(1410), "End", today.AddMinutes(1439) };
        }
    }
}
