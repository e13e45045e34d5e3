// Changing a reservation of three bookings behind the reserve licence (a licensed copy on port 8192 with the VirtualEMS
// feature and web user and template counts), through the pages' callbacks as their scripts post them: its details and
// answers on EditReservation.aspx (required values, billing reference rule, change counter), the booking tools on
// EditBookings.aspx (two bookings an hour later, a conflict kept), the summary's own actions on ReservationSummary.aspx
// (end now, cancel an occurrence and bookings with a reason, setup, on-demand location, video conference host) and the
// confirmation e-mailed from ViewReservationSummary.aspx into the copy's pickup folder; the summary's calendar download and
// invitation. The mail server setting is set while the copy starts, the summary's calendar actions and the sender's address
// while it runs (and again while the confirmation is sent), each put back after.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class ChangeReservationSite : IDisposable
    {
        public readonly TestSite Site;
        private readonly string _sender;

        public ChangeReservationSite()
        {
            string saved = ChangeReservationTests.Setting("VEMS_EmailServer", "localhost");
            _sender = ChangeReservationTests.Setting("VEMS_EmailSenderAddress", "portal@example.org");
            TestData.Execute("UPDATE tblRegistry SET Number = 1 WHERE KeyValue IN ('Vems_AllowAddToPersonalCalendar', 'Vems_ShowSendInviteOnResSum')");
            try
            {
                Site = new TestSite(8192, true, "VirtualEMS", 9999);
            }
            finally
            {
                ChangeReservationTests.Setting("VEMS_EmailServer", saved);
            }
        }

        public void Dispose()
        {
            Site.Dispose();
            ChangeReservationTests.Setting("VEMS_EmailSenderAddress", _sender);
            TestData.Execute("UPDATE tblRegistry SET Number = 0 WHERE KeyValue IN ('Vems_AllowAddToPersonalCalendar', 'Vems_ShowSendInviteOnResSum')");
        }
    }

    // Its site starts with settings set for it (the mail server), which the other classes of this collection set or read too.
    [Collection("Settings at site start")]
    public class ChangeReservationTests : IClassFixture<ChangeReservationSite>
    {
        private const int Id = 819200;
        private const string Owner = "changeres.test.owner@example.org";
        private const string Other = "changeres.test.other@example.org";
        private readonly TestSite _site;

        public ChangeReservationTests(ChangeReservationSite site)
        {
            _site = site.Site;
        }

        [Fact]
        public void TheOwnerSavesTheDetailsAndAnswersAndTheRulesRefuseABadSave()
        {
            Setup();
            try
            {
                var cookies = SignIn(Owner);
                string link = Link("EditReservation.aspx", "ProcessTemplateId", Id.ToString());
                string page = Get(link, cookies);
                Assert.Contains("\"EventName\":\"Strategy Day\"", page);
                Assert.Contains("\"Prompt\":\"Catering notes\"", page);

                Assert.Contains("All Required Form Fields Must Be Filled Out", RawCallback(link, page, cookies, Save("", Id + 1, "", false)));
                string saved = _site.Callback(link, page, cookies, Save("Strategy Day Revised", Id + 1, "", false));
                Assert.Contains("Reservation Updated Success", saved);
                Assert.Equal("Strategy Day Revised|" + (Id + 1) + "|555-0101", Scalar("SELECT CONCAT(EventName, '|', ContactID, '|', Phone) FROM tblReservation WHERE ID = @Id"));
                Assert.Equal("3", Scalar("SELECT COUNT(*) FROM tblBooking WHERE ReservationID = @Id AND EventName = 'Strategy Day Revised'"));
                Assert.Contains("Failed Change Counter", RawCallback(link, page, cookies, Save("Strategy Day Again", Id + 1, "", false)));

                string answers = _site.Callback(link, page, cookies, "\"router\":\"updateUdfs\",\"answers\":" + JsonConvert.ToString("[{\"Id\":" + Id + ",\"Answer\":\"Tea at three\"}]"));
                Assert.Contains("\"FieldValue\":\"Tea at three\"", answers);

                // A billing reference shown under RequiredAndValid must be one of the group's.
                Execute("INSERT INTO tblWebTemplateParameter (TemplateID, ParameterName, ParameterValue) VALUES (@Id, 'VEMS_BillingReferenceDisplay', '1'), (@Id, 'VEMS_BillingReferenceValidation', '2');"
                    + "INSERT INTO tblBillingReference (GroupID, BillingReference) VALUES (@Id, 'CHG-100')");
                page = Get(link, cookies);
                Assert.Contains("Billing Invalid Message", RawCallback(link, page, cookies, Save("Strategy Day Revised", Id + 1, "NOPE-1", true)));
                Assert.Contains("Reservation Updated Success", _site.Callback(link, page, cookies, Save("Strategy Day Revised", Id + 1, "CHG-100", true)));
                Assert.Equal("CHG-100", Scalar("SELECT BillingReference FROM tblReservation WHERE ID = @Id"));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheBookingToolsMoveTwoBookingsAnHourLaterAndKeepOneThatWouldMeetAnother()
        {
            Setup();
            try
            {
                string link = Link("EditBookings.aspx", "ProcessTemplateId", Id.ToString());
                Uri final;
                _site.Get(link, out final, SignIn(Other));
                Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);

                var cookies = SignIn(Owner);
                string page = Get(link, cookies);
                Assert.Contains("\"eventName\":\"Strategy Day\"", page);
                string model = "{\"reservationId\":" + Id + ",\"selectedBookingIds\":[" + (Id + 1) + "," + (Id + 2) + "],\"dateChangeMode\":0,\"timeChangeMode\":2,\"numberOfDays\":1,"
                    + "\"specificDate\":\"0001-01-01T00:00:00\",\"hoursOrMinutes\":0,\"numberOfHoursOrMinutes\":1,\"timeZoneId\":0}";
                string result = _site.Callback(link, page, cookies, "\"router\":\"updateBookings\",\"model\":" + JsonConvert.ToString(model));
                Assert.Contains("\"Results\":\"Changed\"", result);
                Assert.Equal("11:00:00|12:00:00", Scalar("SELECT CONCAT(TIME(TimeEventStart), '|', TIME(GMTEndTime)) FROM tblBooking WHERE ID = @Id + 1"));
                Assert.Equal("11:00:00", Scalar("SELECT TIME(TimeEventStart) FROM tblBooking WHERE ID = @Id + 2"));

                // An hour later again would put the third booking on the other reservation's booking of its room.
                Execute("INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) "
                    + "SELECT @Id + 5, @Id + 1, RoomID, 'Other Event', 1, TimeEventEnd, TimeEventEnd + INTERVAL 1 HOUR, TimeEventEnd, TimeEventEnd + INTERVAL 1 HOUR, GMTEndTime, GMTEndTime + INTERVAL 1 HOUR FROM tblBooking WHERE ID = @Id + 2");
                result = _site.Callback(link, page, cookies, "\"router\":\"updateBookings\",\"model\":" + JsonConvert.ToString(model));
                Assert.Contains("The room is booked at the new time", result);
                Assert.Equal("12:00:00|11:00:00", Scalar("SELECT CONCAT((SELECT TIME(TimeEventStart) FROM tblBooking WHERE ID = @Id + 1), '|', (SELECT TIME(TimeEventStart) FROM tblBooking WHERE ID = @Id + 2))"));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheSummaryEndsABookingNowAndCancelsAnOccurrenceAndBookingsWithTheReason()
        {
            Setup();
            try
            {
                var cookies = SignIn(Owner);
                string link = Link("ReservationSummary.aspx");
                string page = Get(link, cookies);
                Assert.Contains("EditReservation.aspx", page);

                _site.Callback(link, page, cookies, "\"router\":\"endNow\",\"selectionType\":1,\"bookingId\":" + (Id + 1));
                Assert.Equal("11:00:00", Scalar("SELECT TIME(TimeEventEnd) FROM tblBooking WHERE ID = @Id + 1"));
                _site.Callback(link, page, cookies, "\"router\":\"endNow\",\"selectionType\":1,\"bookingId\":" + Id);
                Assert.Equal("1", Scalar("SELECT TIMESTAMPDIFF(MINUTE, UTC_TIMESTAMP(), TimeEventEnd) BETWEEN -1 AND 0 AND GMTEndTime = TimeEventEnd FROM tblBooking WHERE ID = @Id"));

                string cancelled = _site.Callback(link, page, cookies, "\"router\":\"cancelOccurrence\",\"selectionType\":1,\"bookingId\":" + (Id + 2) + ",\"cancelReason\":" + Id + ",\"cancelNotes\":\"Moved online\"");
                Assert.Contains("\"Success\":[{\"Success\":1}]", cancelled);
                Assert.Equal("Cancelled|" + Id + "|Moved online", Scalar("SELECT CONCAT(s.Description, '|', b.CancelReasonID, '|', b.CancelNotes) FROM tblBooking b JOIN tblStatus s ON s.ID = b.StatusID WHERE b.ID = @Id + 2"));
                Assert.Contains("\"Success\":[{\"Success\":0}]", _site.Callback(link, page, cookies, "\"router\":\"cancelOccurrence\",\"selectionType\":1,\"bookingId\":" + (Id + 2) + ",\"cancelReason\":-1"));

                _site.Callback(link, page, cookies, "\"router\":\"cancelBooking\",\"selectionType\":1,\"bookingIds\":\"" + Id + "," + (Id + 1) + "\",\"cancelReason\":" + Id + ",\"cancelNotes\":\"\"");
                Assert.Equal("3", Scalar("SELECT COUNT(*) FROM tblBooking WHERE ReservationID = @Id AND StatusID = 4"));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheSummaryChangesTheSetupTheOnDemandLocationAndTheVideoConferenceHost()
        {
            Setup();
            try
            {
                var cookies = SignIn(Owner);
                string link = Link("ReservationSummary.aspx");
                string page = Get(link, cookies);

                Assert.Contains("\"Description\":\"Change Classroom\"", _site.Callback(link, page, cookies, "\"router\":\"getSetupsForBooking\",\"selectionType\":1,\"bookingId\":" + (Id + 1)));
                _site.Callback(link, page, cookies, "\"router\":\"updateSetup\",\"selectionType\":1,\"bookingId\":" + (Id + 1) + ",\"setupTypeId\":" + (Id + 1) + ",\"setupCount\":18");
                Assert.Equal((Id + 1) + "|18", Scalar("SELECT CONCAT(SetupTypeID, '|', SetupCount) FROM tblBooking WHERE ID = @Id + 1"));

                Execute("UPDATE tblBooking SET VideoConference = 1, IsHost = (ID = @Id + 1), TimeEventStart = (SELECT t.TimeEventStart FROM (SELECT * FROM tblBooking) t WHERE t.ID = @Id + 1),"
                    + " GMTStartTime = (SELECT t.GMTStartTime FROM (SELECT * FROM tblBooking) t WHERE t.ID = @Id + 1) WHERE ID IN (@Id + 1, @Id + 2)");
                _site.Callback(link, page, cookies, "\"router\":\"updateODLocation\",\"selectionType\":1,\"bookingId\":" + (Id + 2) + ",\"odLocation\":\"Home office, Lisbon\"");
                Assert.Equal("Home office, Lisbon", Scalar("SELECT TempRoomDescription FROM tblBooking WHERE ID = @Id + 2"));
                Assert.Contains("\"Location\":\"Change Hall - Home office, Lisbon\"", _site.Callback(link, page, cookies, "\"router\":\"getLocationsForHostChange\",\"selectionType\":1,\"bookingId\":" + (Id + 1)));
                _site.Callback(link, page, cookies, "\"router\":\"changeHost\",\"selectionType\":1,\"bookingId\":" + (Id + 2));
                Assert.Equal("0|1", Scalar("SELECT CONCAT((SELECT IsHost FROM tblBooking WHERE ID = @Id + 1), '|', (SELECT IsHost FROM tblBooking WHERE ID = @Id + 2))"));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheConfirmationIsEmailedToTheRecipientChosenAndOnlyItsOwnerSeesIt()
        {
            string mail = Path.Combine(Path.GetDirectoryName(_site.SiteFolder), "mail");
            Setup();
            try
            {
                Uri final;
                string link = Link("ViewReservationSummary.aspx", "ProcessTemplateId", Id.ToString());
                _site.Get(link, out final, SignIn(Other));
                Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);

                var cookies = SignIn(Owner);
                Assert.Contains("ViewReservationSummary.aspx", Get(Link("ReservationSummary.aspx"), cookies));
                string page = Get(link, cookies);
                Assert.Contains("<td>Strategy Day</td>", page);
                Assert.Contains("\"EmailAddress\":\"" + Owner + "\"", page);

                string sender = Setting("VEMS_EmailSenderAddress", "portal@example.org");
                string sent;
                try
                {
                    sent = _site.Callback(link, page, cookies, "\"router\":\"email\",\"recipients\":\"" + Owner + "\"");
                }
                finally
                {
                    Setting("VEMS_EmailSenderAddress", sender);
                }
                Assert.Contains("Email was sent to all selected recipients.", sent);
                string message = Directory.GetFiles(mail, "*.eml").Select(File.ReadAllText).Single(m => m.Contains(Owner));
                Assert.Matches("(?m)^To: <?" + Regex.Escape(Owner), message);
                Assert.Contains("Change Hall - Oak Room", message);
            }
            finally
            {
                Cleanup();
                foreach (string file in Directory.Exists(mail) ? Directory.GetFiles(mail, "*.eml") : new string[0])
                    File.Delete(file);
            }
        }

        [Fact]
        public void TheSummaryDownloadsTheReservationsCalendarAndMailsItToTheRecipientsGiven()
        {
            string mail = Path.Combine(Path.GetDirectoryName(_site.SiteFolder), "mail");
            Setup();
            try
            {
                var cookies = SignIn(Owner);
                string link = Link("ReservationSummary.aspx");
                string page = Get(link, cookies);
                Assert.Contains("\"ClickAction\":\"showIcsModal()\"", page);
                Assert.Contains("\"ClickAction\":\"vems.GetICSDownload(0, " + Id + ", null)\"", page);
                string calendar = Get(Regex.Match(page, "location.href = \"/?(ICSDownload.aspx[^\"]*)\"").Groups[1].Value, cookies);
                Assert.Equal(3, Regex.Matches(calendar, "LOCATION:(Oak|Elm|Ash) Room - Change Hall").Count);

                Assert.Contains("Email Sent", _site.Callback(link, page, cookies, "\"router\":\"sendInvitation\",\"selectionType\":1,\"recipients\":\"ann@example.org; ben@example.org\""));
                Assert.Contains("Problem Sending Invitation", RawCallback(link, page, cookies, "\"router\":\"sendInvitation\",\"selectionType\":1,\"recipients\":\"no address\""));
                string message = Directory.GetFiles(mail, "*.eml").Select(File.ReadAllText).Single(m => m.Contains("ann@example.org"));
                Assert.Matches("(?m)^To: .*ann@example.org.*ben@example.org", message);
                Match attachment = Regex.Match(message, "content-type: text/calendar; name=EmsReservationId" + Id + "\\.ics[\\s\\S]*?\r?\n\r?\n([A-Za-z0-9+/=\\r\\n]+)", RegexOptions.IgnoreCase);
                Assert.Contains("LOCATION:Oak Room - Change Hall", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(attachment.Groups[1].Value)));
            }
            finally
            {
                Cleanup();
                foreach (string file in Directory.Exists(mail) ? Directory.GetFiles(mail, "*.eml") : new string[0])
                    File.Delete(file);
            }
        }

        /// <summary>
        /// The reservation: its owner and another user (own security template and web template with two custom fields
        /// and a comment type), two groups with contacts, a building of three rooms and setups, two cancel reasons and
        /// three bookings: one under way, two at 10:00 on the next days.
        /// </summary>
        private static void Setup()
        {
            Cleanup();
            Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (@Id, 'Change Test Security'); INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, 'login');"
                + "INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Change Owner', @Owner, @Password, 0, 1, @Id, 1), ('Change Other', @Other, @Password, 0, 1, @Id, 1);"
                + "INSERT INTO tblWebTemplate (TemplateID, MenuText, Mode, ReserveStatusID, CancelStatusID, TimeZoneID) VALUES (@Id, 'Change Test Template', 0, 1, 4, 1);"
                + "INSERT INTO sSecurityTemplateProcessTemplate (SecurityTemplateID, ProcessTemplateID) VALUES (@Id, @Id);"
                + "INSERT INTO tblNoteType (ID, Description) VALUES (@Id, 'Change Comment'); INSERT INTO tblWebTemplateParameter (TemplateID, ParameterName, ParameterValue) VALUES (@Id, 'VEMS_ReservationComment', @Id);"
                + "INSERT INTO tblUDFDefinition (ID, Description, Prompt, FieldType, ParentTypeID, Sequence) VALUES (@Id, 'Catering', 'Catering notes', 1, -42, 1);"
                + "INSERT INTO tblWebTemplateUDF (TemplateID, UDFTypeID) VALUES (@Id, @Id);"
                + "INSERT INTO tblGroup (ID, GroupName) VALUES (@Id, 'Change Group A');"
                + "INSERT INTO sWebUserGroup (WebUserID, GroupID, ProcessTemplateID) SELECT WebUserID, @Id, @Id FROM sWebUser WHERE EmailAddress = @Owner;"
                + "INSERT INTO tblContact (ID, GroupID, Contact, Phone, IsDefault) VALUES (@Id, @Id, 'Alice Contact', '555-0100', 1), (@Id + 1, @Id, 'Bob Contact', '555-0101', 0);"
                + "INSERT INTO tblEventType (ID, Description) VALUES (@Id, 'Change Meeting');"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'CHB', 'Change Hall', 1);"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'CH1', 'Oak Room'), (@Id + 1, @Id, 'CH2', 'Elm Room'), (@Id + 2, @Id, 'CH3', 'Ash Room');"
                + "INSERT INTO tblSetupType (ID, Description) VALUES (@Id, 'Change Theater'), (@Id + 1, 'Change Classroom');"
                + "INSERT INTO tblRoomSetup (RoomID, SetupTypeID, MinCapacity, Capacity) VALUES (@Id + 1, @Id, 1, 40), (@Id + 1, @Id + 1, 1, 20);"
                + "INSERT INTO tblCancelReason (ID, CancelReason, RequireNotes) VALUES (@Id, 'Change of plans', 0);"
                + "INSERT INTO tblReservation (ID, EventName, EventTypeID, GroupID, ContactID, Phone, AltContactID, WebUserID, WebTemplateID, TimeZoneID) "
                + "SELECT @Id, 'Strategy Day', @Id, @Id, @Id, '555-0100', -1, WebUserID, @Id, 1 FROM sWebUser WHERE EmailAddress = @Owner;"
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, EventTypeID, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime, SetupTypeID, SetupCount) "
                + "SELECT @Id + n, @Id, @Id + n, 'Strategy Day', @Id, 1, s, s + INTERVAL IF(n = 0, 3, 1) HOUR, s, s + INTERVAL IF(n = 0, 3, 1) HOUR, s, s + INTERVAL IF(n = 0, 3, 1) HOUR, @Id, 10 FROM "
                + "(SELECT n, IF(n = 0, UTC_TIMESTAMP() - INTERVAL SECOND(UTC_TIMESTAMP()) SECOND - INTERVAL 1 HOUR, DATE(UTC_TIMESTAMP()) + INTERVAL n DAY + INTERVAL 10 HOUR) AS s "
                + "FROM (SELECT 0 AS n UNION SELECT 1 UNION SELECT 2) x) y;"
                + "INSERT INTO tblUDFAnswer (ParentID, ParentTypeID, UDFTypeID, FieldValue) VALUES (@Id, -42, @Id, 'Coffee at ten')");
        }

        private static void Cleanup()
        {
            Execute("DELETE FROM tblBooking WHERE ReservationID IN (@Id, @Id + 1); DELETE FROM tblNote WHERE ParentID = @Id AND ParentTypeID = -42; DELETE FROM tblUDFAnswer WHERE ParentID = @Id;"
                + "DELETE FROM tblReservation WHERE ID = @Id; DELETE FROM tblUDFDefinition WHERE ID = @Id; DELETE FROM tblWebTemplateUDF WHERE TemplateID = @Id;"
                + "DELETE FROM tblWebTemplateParameter WHERE TemplateID = @Id; DELETE FROM sSecurityTemplateProcessTemplate WHERE SecurityTemplateID = @Id;"
                + "DELETE FROM tblWebTemplate WHERE TemplateID = @Id; DELETE FROM tblNoteType WHERE ID = @Id; DELETE FROM tblBillingReference WHERE GroupID = @Id;"
                + "DELETE FROM sWebUserGroup WHERE GroupID = @Id; DELETE FROM tblContact WHERE GroupID = @Id; DELETE FROM tblGroup WHERE ID = @Id; DELETE FROM tblEventType WHERE ID = @Id;"
                + "DELETE FROM tblRoomSetup WHERE RoomID BETWEEN @Id AND @Id + 2; DELETE FROM tblSetupType WHERE ID IN (@Id, @Id + 1); DELETE FROM tblRoom WHERE ID BETWEEN @Id AND @Id + 2;"
                + "DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM tblCancelReason WHERE ID = @Id; DELETE FROM sWebUser WHERE EmailAddress IN (@Owner, @Other);"
                + "DELETE FROM sSecurityTemplateRole WHERE TemplateID = @Id; DELETE FROM sSecurityTemplate WHERE TemplateID = @Id");
        }

        /// <summary>
        /// The save callback's values: the details as the page script sends them (the first contact's phone and the
        /// billing reference shown or not).
        /// </summary>
        private static string Save(string eventName, int contactId, string billingReference, bool billingShown)
        {
            string details = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "EventName", eventName }, { "EventTypeId", Id }, { "GroupId", Id }, { "FirstContactId", contactId }, { "FirstContactName", "Bob Contact" },
                { "FirstPhoneOne", "555-0101" }, { "SecondContactId", -1 }, { "BillingReference", billingReference }, { "PoNumber", "" }, { "Comment", "Bring the slides" },
                { "BillingReferenceShowing", billingShown }, { "PONumberShowing", false }
            });
            return "\"router\":\"save\",\"details\":" + JsonConvert.ToString(details);
        }

        /// <summary>
        /// A callback whose answer may report a failure (TestSite.Callback refuses those).
        /// </summary>
        private string RawCallback(string link, string page, CookieContainer cookies, string values)
        {
            string token = Regex.Match(page, "name=\"obbevoCSRFToken\" id=\"obbevoCSRFToken\" value=\"([^\"]*)\"").Groups[1].Value;
            return _site.PostBack(link, page, cookies, new Dictionary<string, string>
            {
                { "__CALLBACKID", "__Page" },
                { "__CALLBACKPARAM", "{" + values + ",\"obbevoCSRFToken\":\"" + token + "\"}" }
            });
        }

        private CookieContainer SignIn(string email)
        {
            var cookies = new CookieContainer();
            Assert.Contains("vems.isAuthd = true;", _site.SignIn(email, cookies));
            return cookies;
        }

        private string Get(string link, CookieContainer cookies)
        {
            Uri final;
            string page = _site.Get(link, out final, cookies);
            Assert.True(link.StartsWith(final.AbsolutePath.TrimStart('/')), page + _site.LoggedErrors);
            return page;
        }

        private string Link(string page, params string[] more)
        {
            var query = new SiteQueryString(_site);
            query["ReservationId"] = Id.ToString();
            for (int i = 0; i < more.Length; i += 2)
                query[more[i]] = more[i + 1];
            return page + "?" + query.EncryptedString;
        }

        /// <summary>
        /// Sets a text setting and gives its value before.
        /// </summary>
        public static string Setting(string key, string value)
        {
            string saved = Convert.ToString(TestData.Scalar("SELECT Text FROM tblRegistry WHERE KeyValue = @Key", "Key", key));
            TestData.Execute("UPDATE tblRegistry SET Text = @Value WHERE KeyValue = @Key", "Key", key, "Value", value);
            return saved;
        }

        private static string Scalar(string sql)
        {
            return Convert.ToString(TestData.Scalar(sql, "Id", Id));
        }

        private static void Execute(string sql)
        {
            TestData.Execute(sql, "Id", Id, "Owner", Owner, "Other", Other, "Password", TestData.Password);
        }
    }
}
