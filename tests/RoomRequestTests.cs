// Booking a room on RoomRequest.aspx from its template link (a licensed copy on port 8161 with the reserve feature and
// counts; the mail settings are set while the copy runs): the Recurrence popup keeps a weekly recurrence on the session
// reservation; the page's callbacks give a facility's filters, the rooms that fit (with their conflicts) and the book
// grid, add a room for the requested dates (or say who holds it), give a group's contacts and the questions depending
// on a list answer, and save: the reservation is booked, its confirmation lands in the pickup folder and the answer
// leads to its ReservationSummary. The template's date and capacity rules and the required details refuse with the
// page's messages. The popup's date pickers find jQuery and their script; the template's terms come as their HTML, and
// its contact lookup, opened from the page, makes a contact the default. Without the licence counts (port 8162) the page
// answers NoLicense.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class RoomRequestSite : IDisposable
    {
        private static readonly string[] Settings = { "VEMS_EmailServer", "VEMS_EmailSenderAddress" };
        private readonly Dictionary<string, string> _saved;
        public readonly TestSite Site;

        public RoomRequestSite()
        {
            _saved = Settings.ToDictionary(s => s, s => Convert.ToString(TestData.Scalar("SELECT Text FROM tblRegistry WHERE KeyValue = @Key", "Key", s)));
            TestData.Execute("UPDATE tblRegistry SET Text = 'localhost' WHERE KeyValue = 'VEMS_EmailServer';"
                + "UPDATE tblRegistry SET Text = 'rooms@roomrequest.example.org' WHERE KeyValue = 'VEMS_EmailSenderAddress'");
            Site = new TestSite(8161, true, "VirtualEMS", 9999) { UserAgent = "Mozilla/5.0 (X11; Linux x86_64) Chrome/120.0" };
        }

        public void Dispose()
        {
            Site.Dispose();
            foreach (var s in _saved)
                TestData.Execute("UPDATE tblRegistry SET Text = @Value WHERE KeyValue = @Key", "Key", s.Key, "Value", s.Value);
        }
    }

    // Its site starts with settings set for it (the mail server), which the other classes of this collection set or read too.
    [Collection("Settings at site start")]
    public class RoomRequestTests : IClassFixture<RoomRequestSite>
    {
        internal const int Id = 816100;
        internal const string Email = "room.request@roomrequest.example.org";
        private readonly TestSite _site;

        public RoomRequestTests(RoomRequestSite site)
        {
            _site = site.Site;
        }

        [Fact]
        public void TheRecurrencePopupKeepsAWeeklyRecurrenceForTheRoomsAdded()
        {
            Seed();
            try
            {
                var cookies = new CookieContainer();
                string link = SignInAndOpen(_site, cookies), page = _site.Get(link, out _, cookies);
                DateTime day = DateTime.Today.AddDays(9);
                string popup = "Recurrence.aspx?ProcessTemplateId=" + Id + "&sd=" + day.ToString("yyyy-MM-dd") + "&st=14:00&et=15:00";
                string recurrence = _site.Get(popup, out _, cookies);
                Assert.Contains("value=\"14:00\"", recurrence);

                string moved = _site.Callback(popup, recurrence, cookies, "\"router\":\"moveCal\",\"calDates\":\"\",\"ems_calDate\":\"" + day.ToString("yyyy-MM-dd") + "\",\"calMoving\":1");
                Assert.Contains("dateClicked(this, &#39;" + day.AddMonths(1).ToString("yyyy-MM-dd"), moved);

                // Weekly on the start day (the only day box the popup checks), ending after three occurrences.
                var fields = TestSite.Fields(recurrence, "ApplyRecurrence");
                string checkedDay = Regex.Match(recurrence, "<input[^>]*checked=\"checked\"[^>]*name=\"([^\"]*DaysOfWeek\\$\\d)\"|<input[^>]*name=\"([^\"]*DaysOfWeek\\$\\d)\"[^>]*checked=\"checked\"").Groups.Cast<Group>().Skip(1).First(g => g.Success).Value;
                foreach (string box in fields.Keys.Where(k => k.Contains("DaysOfWeek$") && k != checkedDay).ToList())
                    fields.Remove(box);
                fields[fields.Keys.Single(k => k.EndsWith("RecurrencePattern"))] = "WeeklyOption";
                fields[fields.Keys.Single(k => k.EndsWith("EndOption"))] = "EndAfterXOption";
                fields[fields.Keys.Single(k => k.EndsWith("EndAfterX"))] = "3";
                string applied = _site.Post(popup, fields, cookies, out _);
                Assert.Contains("Obbevo.Recurrence.apply(", applied);

                string cart = _site.Callback(link, page, cookies, When(day, "14:00", "15:00") + ",\"RoomId\":" + (Id + 1) + ",\"SetupTypeId\":" + Id + ",\"Attendance\":5,\"router\":\"addRoom\"");
                foreach (int week in new[] { 0, 7, 14 })
                    Assert.Contains("\"Start\":\"" + day.AddDays(week).ToString("yyyy-MM-dd") + "T14:00:00\",\"End\":\"" + day.AddDays(week).ToString("yyyy-MM-dd") + "T15:00:00\"", cart);
                Assert.Equal(3, Regex.Matches(cart, "\"RoomId\":" + (Id + 1)).Count);
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheRecurrencePopupsDatePickersFindJQueryAndTheirScript()
        {
            Seed();
            try
            {
                // The copy's jQuery UI, where start-site.sh has not copied the front-end libraries in.
                string jQueryUi = Path.Combine(_site.SiteFolder, "Scripts", "jqueryui.1.11.4", "jquery-ui.js");
                Directory.CreateDirectory(Path.GetDirectoryName(jQueryUi));
                if (!File.Exists(jQueryUi))
                    File.WriteAllText(jQueryUi, "");
                var cookies = new CookieContainer();
                _site.Get(SignInAndOpen(_site, cookies), out _, cookies);
                string recurrence = _site.Get("Recurrence.aspx?ProcessTemplateId=" + Id + "&sd=" + DateTime.Today.AddDays(9).ToString("yyyy-MM-dd") + "&st=14:00&et=15:00", out _, cookies);
                Assert.InRange(recurrence.IndexOf("jquery-ui.js"), 0, recurrence.IndexOf("$.datepicker.regional"));
                string code = string.Concat(Regex.Matches(recurrence, "<script src=\"/?([^\"]*WebResource.axd[^\"]*)\"").Cast<Match>()
                    .Select(m => _site.Get(WebUtility.HtmlDecode(m.Groups[1].Value), out _)));
                Assert.Contains("Obbevo.dp = {", code);
                Assert.Contains("Obbevo.calRollover = function", code);
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheTemplatesTermsComeAsTheirHtml()
        {
            Seed();
            try
            {
                var cookies = new CookieContainer();
                Assert.Contains("\"TermsAndConditions\":\"<p>Leave the room tidy.</p>\"", _site.Get(SignInAndOpen(_site, cookies), out _, cookies));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheContactLookupOpenedFromTheRequestMakesAContactTheDefault()
        {
            Seed();
            Execute("UPDATE tblWebTemplate SET CanSetDefaultContact = 1 WHERE TemplateID = @Id;"
                + "INSERT INTO tblContact (ID, GroupID, Contact, IsDefault) VALUES (@Id + 1, @Id, 'Theo Contact', 0)");
            try
            {
                var cookies = new CookieContainer();
                _site.Get(SignInAndOpen(_site, cookies), out _, cookies);
                string lookup = "Contact_lookup.aspx?gId=" + Id + "&ProcessTemplateId=" + Id, contacts = _site.Get(lookup, out _, cookies);
                Assert.Contains("setDefaultContact", contacts);
                Assert.Contains("Theo Contact</td\\u003e<td\\u003eYes</td\\u003e", _site.Callback(lookup, contacts, cookies, "\"router\":\"setDefaultContact\",\"contactId\":" + (Id + 1)));
                Assert.Equal("1|0", Convert.ToString(Scalar("SELECT CONCAT((SELECT IsDefault FROM tblContact WHERE ID = @Id + 1), '|', (SELECT IsDefault FROM tblContact WHERE ID = @Id))")));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheSearchGivesTheFiltersTheRoomsThatFitWithTheirConflictsAndTheBookGrid()
        {
            Seed();
            DateTime day = DateTime.Today.AddDays(5);
            Execute("INSERT INTO tblReservation (ID, EventName, WebUserID) VALUES (@Id, 'Held Elsewhere', NULL);"
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) "
                + "VALUES (@Id, @Id, @Id, 'Held Elsewhere', 1, @Start, @End, @Start, @End, @Start, @End)", "Start", day.AddHours(9), "End", day.AddHours(11));
            try
            {
                var cookies = new CookieContainer();
                string link = SignInAndOpen(_site, cookies), page = _site.Get(link, out _, cookies);

                string filters = _site.Callback(link, page, cookies, "\"router\":\"getFiltersForFacility\",\"FacilityId\":" + Id);
                Assert.Contains("setupTypesHtml", filters);
                Assert.Contains("RQ Boardroom", filters);

                string rooms = _site.Callback(link, page, cookies, When(day, "10:00", "11:00") + ",\"FacilityId\":" + Id + ",\"SetupTypeId\":" + Id + ",\"Attendance\":5,\"router\":\"getRooms\"");
                Assert.Contains("Birch Room", rooms);
                Assert.Contains("Cedar Room", rooms);
                Assert.DoesNotContain("Rowan Booth", rooms);
                Assert.Matches("\"Display\":\"[^\"]*Birch Room\",[^\\]]*\"Conflicts\":\\[\\{\"Date\":\"" + day.ToString("yyyy-MM-dd") + "\",\"Message\":\"Room Unavailable Conflict\"\\}\\]", rooms);

                string book = _site.Callback(link, page, cookies, When(day, "10:00", "11:00") + ",\"FacilityId\":" + Id + ",\"Attendance\":5,\"router\":\"getBook\"");
                Assert.Contains("bookHtml", book);
                // The book shows the building by its description, as the setting asks.
                Assert.Contains("Request Hall", book);
                Assert.Contains("addRoomFromBook(event, " + (Id + 1), book);

                string held = Raw(_site, link, page, cookies, When(day, "10:00", "11:00") + ",\"RoomId\":" + Id + ",\"SetupTypeId\":" + Id + ",\"Attendance\":5,\"router\":\"addRoom\"");
                Assert.Contains("\"msg\":\"Room Unavailable Conflict\"", held);
                Assert.Contains("\"EventName\":\"Held Elsewhere\"", held);
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheEventDetailsGiveTheGroupsContactsAndTheQuestionsDependingOnAnAnswer()
        {
            Seed();
            try
            {
                var cookies = new CookieContainer();
                string link = SignInAndOpen(_site, cookies), page = _site.Get(link, out _, cookies);
                Assert.Contains("\"GroupName\":\"RQ Group\"", page);
                Assert.Contains("Catering needed?", page);

                string contacts = _site.Callback(link, page, cookies, "\"router\":\"getContacts\",\"GroupId\":" + Id);
                Assert.Contains("\"Name\":\"Rhea Contact\"", contacts);

                string dependants = _site.Callback(link, page, cookies, "\"router\":\"getUdfDependencies\",\"UdfId\":" + Id + ",\"ItemIds\":\"" + Id + "\"");
                Assert.Contains("\"Prompt\":\"Number of meals\"", dependants);
                Assert.DoesNotContain("Number of meals", _site.Callback(link, page, cookies, "\"router\":\"getUdfDependencies\",\"UdfId\":" + Id + ",\"ItemIds\":\"" + (Id + 1) + "\""));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void SavingBooksTheRoomMailsTheConfirmationAndLeadsToTheSummary()
        {
            Seed();
            string mail = Path.Combine(Path.GetDirectoryName(_site.SiteFolder), "mail");
            try
            {
                var cookies = new CookieContainer();
                string link = SignInAndOpen(_site, cookies), page = _site.Get(link, out _, cookies);
                DateTime day = DateTime.Today.AddDays(6);
                _site.Callback(link, page, cookies, When(day, "10:00", "11:30") + ",\"RoomId\":" + Id + ",\"SetupTypeId\":" + Id + ",\"Attendance\":6,\"router\":\"addRoom\"");
                string saved = _site.Callback(link, page, cookies, When(day, "10:00", "11:30") + ",\"EventName\":\"Harvest Planning\",\"EventTypeId\":" + Id + ",\"GroupId\":" + Id
                    + ",\"ContactId\":" + Id + ",\"AltContactId\":-1,\"Udfs\":\"{\\\"" + Id + "\\\":\\\"" + (Id + 1) + "\\\"}\",\"TermsAccepted\":\"true\",\"router\":\"save\"");
                string url = Regex.Match(saved, "\"url\":\"([^\"]*)\"").Groups[1].Value;
                Assert.StartsWith("/ReservationSummary.aspx?", url);

                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID WHERE r.WebTemplateID = @Id AND r.EventName = 'Harvest Planning' "
                    + "AND r.GroupID = @Id AND r.ContactID = @Id AND b.RoomID = @Id AND b.StatusID = 1 AND b.SetupCount = 6 AND b.TimeEventStart = @Start AND b.TimeEventEnd = @End",
                    "Start", day.AddHours(10), "End", day.AddHours(11.5))));
                Assert.Equal((Id + 1).ToString(), Convert.ToString(Scalar("SELECT a.FieldValue FROM tblUDFAnswer a JOIN tblReservation r ON r.ID = a.ParentID WHERE a.ParentTypeID = -42 AND r.WebTemplateID = @Id")));

                string confirmation = Directory.GetFiles(mail, "*.eml").Select(File.ReadAllText).Single(m => m.Contains("Harvest Planning"));
                Assert.Contains("To: " + Email, confirmation);
                Assert.Contains("Birch Room", confirmation);

                Uri final;
                string summary = _site.Get(url.TrimStart('/'), out final, cookies);
                Assert.Equal("/ReservationSummary.aspx", final.AbsolutePath);
                Assert.Contains("\"EventName\":\"Harvest Planning\"", summary);
            }
            finally
            {
                Cleanup();
                foreach (string file in Directory.GetFiles(mail, "*.eml").Where(f => File.ReadAllText(f).Contains("Harvest Planning")))
                    File.Delete(file);
            }
        }

        [Fact]
        public void TheTemplatesRulesAndTheRequiredDetailsRefuseWithThePagesMessage()
        {
            Seed();
            try
            {
                var cookies = new CookieContainer();
                string link = SignInAndOpen(_site, cookies), page = _site.Get(link, out _, cookies);
                DateTime day = DateTime.Today.AddDays(4);

                // The template books at most 60 days ahead; the setup holds 2 to 20 people.
                Assert.Contains("\"msg\":\"Last Booking Date Violation\"", Raw(_site, link, page, cookies, When(DateTime.Today.AddDays(90), "10:00", "11:00") + ",\"Attendance\":5,\"router\":\"getRooms\""));
                Assert.Contains("\"msg\":\"Room Request Max Capacity Violation\"", Raw(_site, link, page, cookies, When(day, "10:00", "11:00") + ",\"RoomId\":" + Id + ",\"SetupTypeId\":" + Id + ",\"Attendance\":30,\"router\":\"addRoom\""));
                // The answers given stay on the session reservation, so the question goes unanswered first.
                Assert.Contains("\"msg\":\"At Least One Room Is Required\"", Save(link, page, cookies, day, "Harvest Planning", "true", "{}"));
                _site.Callback(link, page, cookies, When(day, "10:00", "11:00") + ",\"RoomId\":" + Id + ",\"SetupTypeId\":" + Id + ",\"Attendance\":5,\"router\":\"addRoom\"");
                Assert.Contains("\"msg\":\"Catering needed? Is Required\"", Save(link, page, cookies, day, "Harvest Planning", "true", "{}"));
                Assert.Contains("\"msg\":\"Missing Event Name\"", Save(link, page, cookies, day, "", "true"));
                Assert.Contains("\"msg\":\"Agree To Terms\"", Save(link, page, cookies, day, "Harvest Planning", "false"));
                Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM tblReservation WHERE WebTemplateID = @Id")));
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// The save callback with the event details; the catering question answered No unless other answers are given.
        /// </summary>
        private string Save(string link, string page, CookieContainer cookies, DateTime day, string eventName, string terms, string udfs = null)
        {
            udfs = udfs ?? "{\"" + Id + "\":\"" + (Id + 1) + "\"}";
            return Raw(_site, link, page, cookies, When(day, "10:00", "11:00") + ",\"EventName\":\"" + eventName + "\",\"EventTypeId\":" + Id + ",\"GroupId\":" + Id + ",\"ContactId\":" + Id
                + ",\"AltContactId\":-1,\"Udfs\":\"" + udfs.Replace("\"", "\\\"") + "\",\"TermsAccepted\":\"" + terms + "\",\"router\":\"save\"");
        }

        private static string When(DateTime day, string start, string end)
        {
            return "\"Date\":\"" + day.ToString("yyyy-MM-dd") + "\",\"StartTime\":\"" + start + "\",\"EndTime\":\"" + end + "\",\"TimeZoneId\":1";
        }

        /// <summary>
        /// Signs the test's user in and gives the template's link (RoomRequest.aspx?ProcessTemplateId=.., encrypted as the
        /// home page's template items build it).
        /// </summary>
        private static string SignInAndOpen(TestSite site, CookieContainer cookies)
        {
            Assert.Contains("vems.isAuthd = true;", site.SignIn(Email, cookies));
            return Link(site);
        }

        internal static string Link(TestSite site)
        {
            var query = new SiteQueryString(site);
            query["ProcessTemplateId"] = Id.ToString();
            return "RoomRequest.aspx?" + query.EncryptedString;
        }

        /// <summary>
        /// A callback posted as WebForm_DoCallback does, its answer taken as it comes (a refusal included).
        /// </summary>
        private static string Raw(TestSite site, string path, string page, CookieContainer cookies, string values)
        {
            string token = Regex.Match(page, "name=\"obbevoCSRFToken\" id=\"obbevoCSRFToken\" value=\"([^\"]*)\"").Groups[1].Value;
            return site.PostBack(path, page, cookies, new Dictionary<string, string>
            {
                { "__CALLBACKID", "__Page" },
                { "__CALLBACKPARAM", "{" + values + ",\"obbevoCSRFToken\":\"" + token + "\"}" }
            });
        }

        /// <summary>
        /// A building of three rooms (Birch, Cedar and the small Rowan Booth) with a setup, a template reserving them
        /// (60 days ahead at most, its terms, the confirmation sent on submit, the setup shown and validated), its
        /// event type and questions (a required list, and a number depending on its first item), a user allowed the
        /// template, and the user's group with its default contact.
        /// </summary>
        private static void Seed()
        {
            Cleanup();
            Execute("INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'RQH', 'Request Hall', 1);"
                + "INSERT INTO tblSetupType (ID, Description) VALUES (@Id, 'RQ Boardroom');"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description, SeqNo) VALUES (@Id, @Id, 'RQ1', 'Birch Room', 1), (@Id + 1, @Id, 'RQ2', 'Cedar Room', 2), (@Id + 2, @Id, 'RQ3', 'Rowan Booth', 3);"
                + "INSERT INTO tblRoomSetup (RoomID, SetupTypeID, MinCapacity, Capacity) VALUES (@Id, @Id, 2, 20), (@Id + 1, @Id, 2, 50), (@Id + 2, @Id, 1, 4);"
                + "INSERT INTO tblEventType (ID, Description) VALUES (@Id, 'RQ Meeting');"
                + "INSERT INTO tblWebTemplate (TemplateID, MenuText, Mode, RequestStatusID, ReserveStatusID, ConflictStatusID, CancelStatusID, MaxBookings, UseMaxDays, MaxDays, UseMinDays, "
                + "EventTypeID, TimeZoneID, TermsAndConditions) VALUES (@Id, 'RQ Rooms', 2, 3, 1, 2, 4, 10, 1, 60, 1, @Id, 1, '<p>Leave the room tidy.</p>');"
                + "INSERT INTO tblWebTemplateParameter (TemplateID, ParameterName, ParameterValue) VALUES (@Id, 'VEMS_Reservations_AutoSendSummary', '1'), (@Id, 'VEMS_Reservations_SetupValidationRule', '2');"
                + "INSERT INTO tblRoomWebTemplate (RoomID, TemplateID, CanReserve) VALUES (@Id, @Id, 1), (@Id + 1, @Id, 1), (@Id + 2, @Id, 1);"
                + "INSERT INTO tblUDFDefinition (ID, Description, Prompt, FieldType, Required, Sequence, ParentTypeID, ParentUDFTypeID, ParentUDFItemID) VALUES "
                + "(@Id, 'RQ Catering', 'Catering needed?', 4, 1, 1, -42, NULL, NULL), (@Id + 1, 'RQ Meals', 'Number of meals', 3, 1, 2, -42, @Id, @Id);"
                + "INSERT INTO tblUDFItem (ID, UDFTypeID, ItemDescription, Sequence) VALUES (@Id, @Id, 'Yes', 1), (@Id + 1, @Id, 'No', 2);"
                + "INSERT INTO tblWebTemplateUDF (TemplateID, UDFTypeID) VALUES (@Id, @Id), (@Id, @Id + 1);"
                + "INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (@Id, 'RQ Users');"
                + "INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, 'login');"
                + "INSERT INTO sSecurityTemplateProcessTemplate (SecurityTemplateID, ProcessTemplateID) VALUES (@Id, @Id);"
                + "INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Room Request', @Email, @Password, 0, 1, @Id, 1);"
                + "INSERT INTO tblGroup (ID, GroupName) VALUES (@Id, 'RQ Group');"
                + "INSERT INTO tblContact (ID, GroupID, Contact, EmailAddress, IsDefault) VALUES (@Id, @Id, 'Rhea Contact', 'rhea@roomrequest.example.org', 1);"
                + "INSERT INTO sWebUserGroup (WebUserID, GroupID, ProcessTemplateID) SELECT WebUserID, @Id, @Id FROM sWebUser WHERE EmailAddress = @Email");
        }

        private static void Cleanup()
        {
            Execute("DELETE FROM tblUDFAnswer WHERE ParentTypeID = -42 AND ParentID IN (SELECT ID FROM tblReservation WHERE WebTemplateID = @Id);"
                + "DELETE FROM tblBooking WHERE ID = @Id OR ReservationID IN (SELECT ID FROM tblReservation WHERE WebTemplateID = @Id);"
                + "DELETE FROM tblReservation WHERE ID = @Id OR WebTemplateID = @Id;"
                + "DELETE FROM tblRoomWebTemplate WHERE TemplateID = @Id; DELETE FROM tblRoomSetup WHERE RoomID BETWEEN @Id AND @Id + 2; DELETE FROM tblRoom WHERE ID BETWEEN @Id AND @Id + 2;"
                + "DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM tblSetupType WHERE ID = @Id; DELETE FROM tblEventType WHERE ID = @Id;"
                + "DELETE FROM tblWebTemplateParameter WHERE TemplateID = @Id; DELETE FROM tblWebTemplateUDF WHERE TemplateID = @Id; DELETE FROM tblUDFItem WHERE UDFTypeID = @Id;"
                + "DELETE FROM tblUDFDefinition WHERE ID IN (@Id, @Id + 1); DELETE FROM tblWebTemplate WHERE TemplateID = @Id;"
                + "DELETE FROM sSecurityTemplateProcessTemplate WHERE SecurityTemplateID = @Id; DELETE FROM sSecurityTemplateRole WHERE TemplateID = @Id; DELETE FROM sSecurityTemplate WHERE TemplateID = @Id;"
                + "DELETE FROM sWebUserGroup WHERE GroupID = @Id; DELETE FROM tblContact WHERE GroupID = @Id; DELETE FROM tblGroup WHERE ID = @Id; DELETE FROM sWebUser WHERE EmailAddress = @Email");
        }

        private static void Execute(string sql, params object[] more)
        {
            TestData.Execute(sql, new object[] { "Id", Id, "Email", Email, "Password", TestData.Password }.Concat(more).ToArray());
        }

        private static object Scalar(string sql, params object[] more)
        {
            return TestData.Scalar(sql, new object[] { "Id", Id }.Concat(more).ToArray());
        }
    }

    public class RoomRequestUnlicensedSite : TestSite
    {
        // The reserve feature without the licence's web user and template counts.
        public RoomRequestUnlicensedSite() : base(8162, true, "VirtualEMS") { }
    }

    public class RoomRequestLicenseTests : IClassFixture<RoomRequestUnlicensedSite>
    {
        private readonly RoomRequestUnlicensedSite _site;

        public RoomRequestLicenseTests(RoomRequestUnlicensedSite site)
        {
            _site = site;
        }

        [Fact]
        public void WithoutTheReserveLicenseTheTemplatesLinkAnswersNoLicense()
        {
            Uri final;
            string page = _site.Get(RoomRequestTests.Link(_site), out final, new CookieContainer());
            Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);
            Assert.Contains("your organization did not supply license", page);
        }
    }
}
