// The room request page's other modes and a reservation's attachments (a licensed copy on port 8172 with the reserve
// feature and counts), on a reservation of the test's user: the summary's add-booking link opens RoomRequest.aspx for the
// reservation, where a room added is saved to it (ReservationsDatabase.AddBookings; the bookings it holds count toward the
// template's maximum); the summary's edit link opens it for one booking, moved to another time and room through
// EditBookingSave, refused where another booking holds the room, where the setup doesn't fit or where the booking changed
// since (the EditBookingResult messages), not counting the booking itself as in the way; a service-only template's page
// books the building chosen through ValidateServiceOnlyRequest with the location described (another's services there then
// not in the way); the summary's callback adds
// and removes attachments, each downloaded through AttachmentHandler.axd, as is a resource's file from its details.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class RoomRequestModesSite : TestSite
    {
        /// <summary>
        /// The base gets port 8172, true, the feature list and 9999; UserAgent is set in the
        /// constructor, before any test receives the fixture.
        /// </summary>
        public RoomRequestModesSite() : base(8172, true, "VirtualEMS", 9999) { UserAgent = "Mozilla/5.0 (X11; Linux x86_64) Chrome/120.0"; }
    }

    public class RoomRequestModesTests : IClassFixture<RoomRequestModesSite>
    {
        /// <summary>
        /// Base of every seeded ID: Id, Id + 1 and Id + 2 name buildings, rooms, templates,
        /// reservations and bookings, and the seeded setup type, event type, group and contact use
        /// Id.
        /// </summary>
        internal const int Id = 817200;
        /// <summary>
        /// Seed creates the user with this address, and Cleanup and the reservation inserts find
        /// the user by it.
        /// </summary>
        internal const string Email = "modes.tests@roomrequestmodes.example.org";
        private readonly TestSite _site;
        /// <summary>
        /// xUnit builds a new instance per test, so each test has its own _day: midnight a week
        /// ahead. Seed's times and the tests' requests count from it, and _day plus 90 days lies
        /// past the rooms template's MaxDays of 60.
        /// </summary>
        private readonly DateTime _day = DateTime.Today.AddDays(7);

        public RoomRequestModesTests(RoomRequestModesSite site)
        {
            _site = site;
        }

        [Fact]
        public void TheSummarysAddBookingLinkAddsASecondBookingWithinTheTemplatesMaximum()
        {
            // Seed starts with Cleanup, so the fixed IDs are free.
            Seed();
            try
            {
                var cookies = new CookieContainer();
                string summary = SignInAndOpenSummary(cookies, out string model);
                // The add-booking link is read from the summary's view model and used exactly as
                // given.
                string link = Regex.Match(model, "\"AddBookingLink\":\"([^\"]+)\"").Groups[1].Value;
                string page = _site.Get(link, out Uri final, cookies);
                Assert.True(final.AbsolutePath == "/RoomRequest.aspx", page + _site.LoggedErrors);
                // The rrAddBookings element marks the page's add-bookings mode.
                Assert.Contains("id=\"rrAddBookings\"", page);

                // Adds Willow Room (Id + 1) the day after _day, 10:00 to 11:00, for 8 people in
                // the seeded setup. The answer isn't checked here; the counts below show it was
                // kept.
                _site.Callback(link, page, cookies, When(_day.AddDays(1), "10:00", "11:00") + ",\"RoomId\":" + (Id + 1) + ",\"SetupTypeId\":" + Id + ",\"Attendance\":8,\"router\":\"addRoom\"");
                // The template allows two bookings a reservation, and it holds one already.
                Assert.Contains("\"msg\":\"Max Number Of Booking Violation\"", Raw(link, page, cookies, When(_day.AddDays(2), "10:00", "11:00") + ",\"RoomId\":" + Id
                    + ",\"SetupTypeId\":" + Id + ",\"Attendance\":8,\"router\":\"addRoom\""));
                // addBookings saves the rooms added; the url in its answer is opened at the end.
                string url = Regex.Match(_site.Callback(link, page, cookies, "\"router\":\"addBookings\""), "\"url\":\"([^\"]*)\"").Groups[1].Value;

                // Two bookings: the seeded one and the one added; the refused third wasn't saved.
                Assert.Equal(2, Count("SELECT COUNT(*) FROM tblBooking WHERE ReservationID = @Id"));
                // The new booking takes the reservation's event name and type, the attendance as
                // SetupCount, and starts at _day plus one day and ten hours.
                Assert.Equal(1, Count("SELECT COUNT(*) FROM tblBooking WHERE ReservationID = @Id AND RoomID = @Id + 1 AND EventName = 'Modes Review' AND EventTypeID = @Id "
                    + "AND SetupCount = 8 AND StatusID = 1 AND TimeEventStart = @Start", "Start", _day.AddDays(1).AddHours(10)));
                // The url from addBookings leads to a page reporting success.
                Assert.Contains("Add Booking Success", _site.Get(url, out final, cookies));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheSummarysEditLinkMovesTheBookingToAnotherTimeAndRoom()
        {
            Seed();
            try
            {
                var cookies = new CookieContainer();
                // EditLink signs in and reads the booking's EditUrl from the summary; the page is
                // then opened in edit mode.
                string link = EditLink(cookies), page = _site.Get(link, out Uri final, cookies);
                Assert.True(final.AbsolutePath == "/RoomRequest.aspx", page + _site.LoggedErrors);
                // Edit mode embeds the booking as roomRequestEditData, still in Maple Room.
                Assert.Contains("var roomRequestEditData = {", page);
                Assert.Contains("\"RoomDescription\":\"Maple Room\"", page);

                // Moves the booking to Willow Room, 12:00 to 13:30 on the same day, for 12 people:
                // within that room's setup of 2 to 30, and clear of the other booking there from
                // 14:00 to 16:00.
                string url = Regex.Match(_site.Callback(link, page, cookies, When(_day, "12:00", "13:30") + ",\"RoomId\":" + (Id + 1) + ",\"SetupTypeId\":" + Id
                    + ",\"Attendance\":12,\"router\":\"editBooking\""), "\"url\":\"([^\"]*)\"").Groups[1].Value;
                // The expected row: the new room and count, the new start and end, a GMT start
                // equal to the local start, and ChangeCounter 1 after this one edit.
                Assert.Equal(1, Count("SELECT COUNT(*) FROM tblBooking WHERE ID = @Id AND RoomID = @Id + 1 AND SetupCount = 12 AND TimeEventStart = @Start AND TimeEventEnd = @End "
                    + "AND GMTStartTime = @Start AND ChangeCounter = 1", "Start", _day.AddHours(12), "End", _day.AddHours(13.5)));
                Assert.Contains("Edit Booking Success", _site.Get(url, out final, cookies));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void AnEditIsRefusedWhereTheRoomIsHeldTheSetupDoesNotFitOrTheBookingChangedButNotForItsOwnTime()
        {
            Seed();
            try
            {
                var cookies = new CookieContainer();
                string link = EditLink(cookies), page = _site.Get(link, out _, cookies);
                // Shared tail of each edit: the seeded setup and the editBooking route.
                string edit = ",\"SetupTypeId\":" + Id + ",\"router\":\"editBooking\"";

                // 14:30 to 15:30 in Willow Room overlaps the other reservation's booking there,
                // 14:00 to 16:00.
                string held = Raw(link, page, cookies, When(_day, "14:30", "15:30") + ",\"RoomId\":" + (Id + 1) + ",\"Attendance\":5" + edit);
                Assert.Contains("\"msg\":\"Room Unavailable Conflict\"", held);
                // The refusal names the booking that holds the room.
                Assert.Contains("\"EventName\":\"Held Elsewhere\"", held);
                // The time is free, but 40 people exceed the room's setup capacity of 30.
                Assert.Contains("\"msg\":\"Edit Booking Max Capacity Violation\"", Raw(link, page, cookies, When(_day, "12:00", "13:00") + ",\"RoomId\":" + (Id + 1) + ",\"Attendance\":40" + edit));
                // _day plus 90 days is 97 days ahead, past the template's 60.
                Assert.Contains("\"msg\":\"Last Booking Date Violation\"", Raw(link, page, cookies, When(_day.AddDays(90), "12:00", "13:00") + ",\"RoomId\":" + (Id + 1) + ",\"Attendance\":5" + edit));

                // The page was read before this update, so its copy of the booking is now older
                // than the row.
                Execute("UPDATE tblBooking SET ChangeCounter = ChangeCounter + 1 WHERE ID = @Id");
                // This time overlaps only the booking's own 10:00 to 11:00 in its own room, so the
                // refusal comes from the change alone.
                Assert.Contains("\"msg\":\"Edit Booking Update Unsuccessful\"", Raw(link, page, cookies, When(_day, "10:30", "11:30") + ",\"RoomId\":" + Id + ",\"Attendance\":5" + edit));

                // Read again, the booking moves within its own time in its own room.
                page = _site.Get(link, out _, cookies);
                // After the page is read again, the same request succeeds; a url in the answer
                // marks success.
                Assert.Contains("\"url\":", _site.Callback(link, page, cookies, When(_day, "10:30", "11:30") + ",\"RoomId\":" + Id + ",\"Attendance\":5" + edit));
                // 10.5 hours past midnight is the new 10:30 start.
                Assert.Equal(1, Count("SELECT COUNT(*) FROM tblBooking WHERE ID = @Id AND RoomID = @Id AND TimeEventStart = @Start", "Start", _day.AddHours(10.5)));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void AServiceOnlyTemplateBooksTheBuildingChosenWithTheLocationDescribed()
        {
            Seed();
            try
            {
                var cookies = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
                var query = new SiteQueryString(_site);
                query["ProcessTemplateId"] = (Id + 1).ToString();
                // Opens the request page directly for the service-only template (Id + 1), through
                // an encrypted ProcessTemplateId.
                string link = "RoomRequest.aspx?" + query.EncryptedString, page = _site.Get(link, out Uri final, cookies);
                Assert.True(final.AbsolutePath == "/RoomRequest.aspx", page + _site.LoggedErrors);
                // Within the Facilities array, before its first closing bracket, an entry with
                // OptType 2 must carry the annex building's ID.
                Assert.Matches("\"Facilities\":\\[\\{[^\\]]*\"OptType\":2,\"Id\":" + (Id + 1) + ",", page);
                // The catering category offered by the service-only template for the annex.
                Assert.Contains("\"Description\":\"MD Catering\"", page);

                // Another's services in the annex then: services don't hold its room.
                Execute("INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) "
                    + "VALUES (@Id + 2, @Id + 1, @Id + 2, 'Held Elsewhere', 1, @Start, @End, @Start, @End, @Start, @End)", "Start", _day.AddDays(2).AddHours(12), "End", _day.AddDays(2).AddHours(13));
                // Two days ahead, 12:00 to 13:00, the same hour as the booking just inserted in
                // the annex room, with a typed location and 15 people; no building is chosen yet.
                string when = When(_day.AddDays(2), "12:00", "13:00") + ",\"TempRoomDescription\":\"Main lobby\",\"Attendance\":15,\"router\":\"validateServiceOnly\"";
                Assert.Contains("\"msg\":\"You Must Select A Location\"", Raw(link, page, cookies, when));
                // With the annex chosen as FacilityId, the answer names its services-only room.
                Assert.Contains("Annex (services only)", _site.Callback(link, page, cookies, when + ",\"FacilityId\":" + (Id + 1)));
                // Saves with the seeded event type, group and contact; the answer carries a
                // ReservationSummary link.
                string saved = _site.Callback(link, page, cookies, When(_day.AddDays(2), "12:00", "13:00") + ",\"EventName\":\"Lobby Lunch\",\"EventTypeId\":" + Id + ",\"GroupId\":" + Id
                    + ",\"ContactId\":" + Id + ",\"AltContactId\":-1,\"router\":\"save\"");
                Assert.Contains("ReservationSummary.aspx?", saved);
                // The new reservation's ID is assigned by the site, so it is found through its
                // template and event name; the booking lands on the annex room with the typed
                // location and 15 as SetupCount.
                Assert.Equal(1, Count("SELECT COUNT(*) FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID WHERE r.WebTemplateID = @Id + 1 AND r.EventName = 'Lobby Lunch' "
                    + "AND b.RoomID = @Id + 2 AND b.TempRoomDescription = 'Main lobby' AND b.SetupCount = 15 AND b.StatusID = 1 AND b.TimeEventStart = @Start", "Start", _day.AddDays(2).AddHours(12)));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void AttachmentsAreAddedDownloadedAndRemovedOnTheSummaryAndAResourcesFileDownloads()
        {
            Seed();
            try
            {
                var cookies = new CookieContainer();
                // The summary page is fetched again here because Callback and Raw need its markup.
                string summary = SignInAndOpenSummary(cookies, out string model), page = _site.Get(summary, out _, cookies);
                // The template's AllowAttachments parameter reaches the view model.
                Assert.Contains("\"AllowAttachments\":true", model);
                // Shared file fields: a name, the text's UTF-8 bytes in Base64, and selectionType
                // 1.
                string file = ",\"fileName\":\"agenda.txt\",\"file\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes("Budget, rooms, catering")) + "\",\"selectionType\":1";

                string added = _site.Callback(summary, page, cookies, "\"router\":\"addAttachment\",\"description\":\"Meeting agenda\"" + file);
                Assert.Contains("\"name\":\"agenda.txt\"", added);
                Assert.Contains("\"Description\":\"Meeting agenda\"", added);
                // The Link in the answer downloads exactly the uploaded text.
                Assert.Equal("Budget, rooms, catering", _site.Get(Regex.Match(added, "\"Link\":\"([^\"]+)\"").Groups[1].Value, out _, cookies));

                // An extension list added after the first upload: agenda.txt isn't on it, so the
                // same file is then refused.
                Execute("INSERT INTO tblWebTemplateParameter (TemplateID, ParameterName, ParameterValue) VALUES (@Id, 'VEMS_Reservations_AttachmentExtensions', 'pdf, .docx')");
                Assert.Contains("\"msg\":\"File Type Not Allowed\"", Raw(summary, page, cookies, "\"router\":\"addAttachment\",\"description\":\"\"" + file));

                // Count returns any scalar as an int, here the single attachment's ID.
                int attachment = Count("SELECT ID FROM tblAttachment WHERE ParentID = @Id AND ParentTypeID = -42");
                // The delete answer lists no attachments left, and the table confirms it.
                Assert.Contains("\"attachments\":[]", _site.Callback(summary, page, cookies, "\"router\":\"deleteAttachment\",\"attachmentId\":" + attachment + ",\"selectionType\":1"));
                Assert.Equal(0, Count("SELECT COUNT(*) FROM tblAttachment WHERE ParentID = @Id AND ParentTypeID = -42"));

                // A resource's file other than an image: its details link it to the handler.
                var query = new SiteQueryString(_site);
                // The seeded resource, whose image row holds a text file.
                query["ResourceId"] = Id.ToString();
                query["ShowPricing"] = "1";
                string details = _site.Get("ResourceDetails.aspx?" + query.EncryptedString, out _, cookies);
                // The handler link is taken from the details' href without its leading slash; the
                // download returns the image row's BinaryData, "Floor plan".
                Assert.Equal("Floor plan", _site.Get(Regex.Match(details, "href='/(AttachmentHandler\\.axd\\?[^']+)'").Groups[1].Value, out _, cookies));
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Signs in, opens the reservation through an encrypted ReservationId link and returns that
        /// link. The view model is the JSON assigned in the page's script; the greedy match runs to
        /// the last semicolon on that line, since the dot doesn't cross line breaks here.
        /// </summary>
        private string SignInAndOpenSummary(CookieContainer cookies, out string model)
        {
            Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
            var query = new SiteQueryString(_site);
            query["ReservationId"] = Id.ToString();
            string link = "ReservationSummary.aspx?" + query.EncryptedString, page = _site.Get(link, out Uri final, cookies);
            Assert.True(final.AbsolutePath == "/ReservationSummary.aspx", page + _site.LoggedErrors);
            model = Regex.Match(page, "vems.reservationSummaryViewModel = (.*);").Groups[1].Value;
            return link;
        }

        /// <summary>
        /// The summary's edit link of the reservation's booking.
        /// </summary>
        private string EditLink(CookieContainer cookies)
        {
            // The leading slash is left out of the captured group, so the link is relative like
            // the others passed to Get.
            SignInAndOpenSummary(cookies, out string model);
            return Regex.Match(model, "\"EditUrl\":\"/([^\"]+)\"").Groups[1].Value;
        }

        private static string When(DateTime day, string start, string end)
        {
            // A JSON fragment without braces that callers extend and Raw wraps. For example,
            // 2030-05-06 with 10:00 and 11:00 gives
            // "Date":"2030-05-06","StartTime":"10:00","EndTime":"11:00","TimeZoneId":1.
            return "\"Date\":\"" + day.ToString("yyyy-MM-dd") + "\",\"StartTime\":\"" + start + "\",\"EndTime\":\"" + end + "\",\"TimeZoneId\":1";
        }

        /// <summary>
        /// A callback posted as WebForm_DoCallback does, its answer taken as it comes (a refusal included).
        /// </summary>
        private string Raw(string path, string page, CookieContainer cookies, string values)
        {
            // The page's hidden CSRF token, or an empty string if the field is absent; it is added
            // as the last member of the JSON.
            string token = Regex.Match(page, "name=\"obbevoCSRFToken\" id=\"obbevoCSRFToken\" value=\"([^\"]*)\"").Groups[1].Value;
            // __CALLBACKID of __Page sends the callback to the page itself. PostBack returns the
            // answer unchanged, which is why the tests use Raw where they expect a refusal
            // message.
            return _site.PostBack(path, page, cookies, new Dictionary<string, string>
            {
                { "__CALLBACKID", "__Page" },
                { "__CALLBACKPARAM", "{" + values + ",\"obbevoCSRFToken\":\"" + token + "\"}" }
            });
        }

        /// <summary>
        /// A hall of two rooms with a setup (2 to 20, 2 to 30 people) and an annex with a room for services only; a template
        /// reserving the hall's rooms (two bookings a reservation, 60 days ahead, the setup validated, attachments allowed)
        /// and a service-only one for the annex offering a category there; the user allowed both, with a group and its
        /// contact; the user's reservation of one booking in the first room, another's booking of the second room that
        /// afternoon, and a resource whose file (not an image) is in the image table.
        /// </summary>
        private void Seed()
        {
            // Clears any earlier rows with these IDs first.
            Cleanup();
            // Rows go in reference order: buildings, setup type, rooms, room setups, event type,
            // templates and their parameters, rooms' templates, category, image, resource,
            // security template, user, group, contact, user groups, reservations, then bookings.
            // The rooms template allows two bookings and 60 days ahead; the service-only one
            // allows 10. The own booking is in Maple Room from 10:00 to 11:00 for 5 people; the
            // other reservation's booking is in Willow Room from 14:00 to 16:00, with no event
            // type or setup.
            Execute("INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'MDH', 'Modes Hall', 1), (@Id + 1, 'MDA', 'Service Annex', 1);"
                + "INSERT INTO tblSetupType (ID, Description) VALUES (@Id, 'MD Theatre');"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description, SeqNo) VALUES (@Id, @Id, 'MD1', 'Maple Room', 1), (@Id + 1, @Id, 'MD2', 'Willow Room', 2), "
                + "(@Id + 2, @Id + 1, 'MD0', 'Annex (services only)', 1);"
                + "INSERT INTO tblRoomSetup (RoomID, SetupTypeID, MinCapacity, Capacity) VALUES (@Id, @Id, 2, 20), (@Id + 1, @Id, 2, 30);"
                + "INSERT INTO tblEventType (ID, Description) VALUES (@Id, 'MD Meeting');"
                + "INSERT INTO tblWebTemplate (TemplateID, MenuText, Mode, RequestStatusID, ReserveStatusID, ConflictStatusID, CancelStatusID, MaxBookings, UseMaxDays, MaxDays, "
                + "UseMinDays, EventTypeID, TimeZoneID) VALUES (@Id, 'MD Rooms', 2, 3, 1, 2, 4, 2, 1, 60, 1, @Id, 1), (@Id + 1, 'MD Services Only', 3, 3, 1, 2, 4, 10, 1, 60, 1, @Id, 1);"
                + "INSERT INTO tblWebTemplateParameter (TemplateID, ParameterName, ParameterValue) VALUES (@Id, 'VEMS_Reservations_SetupValidationRule', '2'), "
                + "(@Id, 'VEMS_Reservations_AllowAttachments', '1');"
                + "INSERT INTO tblRoomWebTemplate (RoomID, TemplateID, CanReserve) VALUES (@Id, @Id, 1), (@Id + 1, @Id, 1), (@Id + 2, @Id + 1, 1);"
                + "INSERT INTO tblCategory (ID, Description, ResourceCategoryTypeCode, WebSequence, CutoffHours) VALUES (@Id, 'MD Catering', 'CAT', 1, 24);"
                + "INSERT INTO tblWebTemplateCategory (TemplateID, CategoryID) VALUES (@Id + 1, @Id); INSERT INTO tblCategoryBuilding (CategoryID, BuildingID) VALUES (@Id, @Id + 1);"
                + "INSERT INTO tblImage (ID, Description, BinaryData, IsImage, FileExtension) VALUES (@Id, 'Floor plan', 'Floor plan', 0, 'txt');"
                + "INSERT INTO tblResource (ID, CategoryID, Description, Price, ImageID) VALUES (@Id, @Id, 'MD Platter', 20.00, @Id);"
                + "INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (@Id, 'MD Users'); INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, 'login');"
                + "INSERT INTO sSecurityTemplateProcessTemplate (SecurityTemplateID, ProcessTemplateID) VALUES (@Id, @Id), (@Id, @Id + 1);"
                + "INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Modes Tests', @Email, @Password, 0, 1, @Id, 1);"
                + "INSERT INTO tblGroup (ID, GroupName) VALUES (@Id, 'MD Group');"
                + "INSERT INTO tblContact (ID, GroupID, Contact, EmailAddress, IsDefault) VALUES (@Id, @Id, 'Mona Contact', 'mona@roomrequestmodes.example.org', 1);"
                + "INSERT INTO sWebUserGroup (WebUserID, GroupID, ProcessTemplateID) SELECT WebUserID, @Id, @Id FROM sWebUser WHERE EmailAddress = @Email;"
                + "INSERT INTO sWebUserGroup (WebUserID, GroupID, ProcessTemplateID) SELECT WebUserID, @Id, @Id + 1 FROM sWebUser WHERE EmailAddress = @Email;"
                + "INSERT INTO tblReservation (ID, EventName, EventTypeID, GroupID, ContactID, WebUserID, WebTemplateID, TimeZoneID) "
                + "SELECT @Id, 'Modes Review', @Id, @Id, @Id, WebUserID, @Id, 1 FROM sWebUser WHERE EmailAddress = @Email;"
                + "INSERT INTO tblReservation (ID, EventName) VALUES (@Id + 1, 'Held Elsewhere');"
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, EventTypeID, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, "
                + "GMTStartTime, GMTEndTime, SetupTypeID, SetupCount) VALUES (@Id, @Id, @Id, 'Modes Review', @Id, 1, @Start, @End, @Start, @End, @Start, @End, @Id, 5), "
                + "(@Id + 1, @Id + 1, @Id + 1, 'Held Elsewhere', NULL, 1, @HeldStart, @HeldEnd, @HeldStart, @HeldEnd, @HeldStart, @HeldEnd, NULL, 0)",
                "Start", _day.AddHours(10), "End", _day.AddHours(11), "HeldStart", _day.AddHours(14), "HeldEnd", _day.AddHours(16));
        }

        private static void Cleanup()
        {
            // Deletes children before parents, roughly in the reverse of Seed. Reservations and
            // their bookings and attachments are also found by template, which catches the
            // reservation the service-only save creates under an ID the test doesn't know, and the
            // booking Id + 2 inserted there.
            Execute("DELETE FROM tblAttachment WHERE ParentTypeID = -42 AND ParentID IN (SELECT ID FROM tblReservation WHERE WebTemplateID IN (@Id, @Id + 1));"
                + "DELETE FROM tblBooking WHERE ID IN (@Id + 1, @Id + 2) OR ReservationID IN (SELECT ID FROM tblReservation WHERE WebTemplateID IN (@Id, @Id + 1));"
                + "DELETE FROM tblReservation WHERE ID IN (@Id, @Id + 1) OR WebTemplateID IN (@Id, @Id + 1);"
                + "DELETE FROM tblRoomWebTemplate WHERE TemplateID IN (@Id, @Id + 1); DELETE FROM tblRoomSetup WHERE RoomID BETWEEN @Id AND @Id + 2;"
                + "DELETE FROM tblRoom WHERE ID BETWEEN @Id AND @Id + 2; DELETE FROM tblBuilding WHERE ID IN (@Id, @Id + 1); DELETE FROM tblSetupType WHERE ID = @Id;"
                + "DELETE FROM tblEventType WHERE ID = @Id; DELETE FROM tblWebTemplateParameter WHERE TemplateID = @Id; DELETE FROM tblWebTemplateCategory WHERE TemplateID = @Id + 1;"
                + "DELETE FROM tblCategoryBuilding WHERE CategoryID = @Id; DELETE FROM tblResource WHERE ID = @Id; DELETE FROM tblImage WHERE ID = @Id; DELETE FROM tblCategory WHERE ID = @Id;"
                + "DELETE FROM tblWebTemplate WHERE TemplateID IN (@Id, @Id + 1);"
                + "DELETE FROM sSecurityTemplateProcessTemplate WHERE SecurityTemplateID = @Id; DELETE FROM sSecurityTemplateRole WHERE TemplateID = @Id; DELETE FROM sSecurityTemplate WHERE TemplateID = @Id;"
                + "DELETE FROM sWebUserGroup WHERE GroupID = @Id; DELETE FROM tblContact WHERE GroupID = @Id; DELETE FROM tblGroup WHERE ID = @Id; DELETE FROM sWebUser WHERE EmailAddress = @Email");
        }

        private static void Execute(string sql, params object[] more)
        {
            // Every statement gets Id, Email and Password, followed by the caller's own pairs such
            // as Start and End.
            TestData.Execute(sql, new object[] { "Id", Id, "Email", Email, "Password", TestData.Password }.Concat(more).ToArray());
        }

        private static int Count(string sql, params object[] more)
        {
            // Binds Id plus the caller's pairs and converts the scalar result to an int.
            return Convert.ToInt32(TestData.Scalar(sql, new object[] { "Id", Id }.Concat(more).ToArray()));
        }
    }
}
