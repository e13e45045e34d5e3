// Meeting invitations on a licensed copy (port 8222, the reserve feature with counts and the calendar feature) with the
// calendar-invitation service's stand-in (stubs/PlanAMeeting, where the setting PAM_WebServiceURL points): on
// RoomRequest.aspx under a template with invitations the attendees are found on the service (an unknown name gets the
// page's message), a distribution list found is opened into its members in the attendee book, a file is attached on
// PamUploadAttachment.aspx (one over PamMaxAttachmentSize gets its message) and the save makes the meeting, the
// reservation keeping its ids; PamManageBookings.aspx (from the summary's booking link) adds a location through
// RoomRequest (IsPamAdd) and its save changes the meeting's location, or cancels the meeting when its last location is
// taken off; PamManageResAttendees.aspx lists the attendees with their responses, takes one off and sends the others to
// the meeting, or gives its message when the service refuses the change.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    /// <summary>
    /// Fixture that xUnit shares across every test of InvitationTests: one running site and, when
    /// needed, a calendar service process. Dispose stops both after the last test.
    /// </summary>
    public class InvitationsSite : IDisposable
    {
        public readonly TestSite Site;
        /// <summary>
        /// Holds the last process StandIn returned. A call that gets null leaves it as it was, so a
        /// process started earlier is still known to Dispose.
        /// </summary>
        private Process _calendar;

        /// <summary>
        /// The site is built before Calendar runs, so the process the site's start began can
        /// already be answering on the port when Calendar checks it.
        /// </summary>
        public InvitationsSite()
        {
            // Upload sends this same user agent on its own HttpWebRequest, so the multipart post
            // presents the same browser as the site's other calls.
            Site = new TestSite(8222, true, "VirtualEMS,PAMExchange", 9999) { UserAgent = "Mozilla/5.0 (X11; Linux x86_64) Chrome/120.0" };
            Calendar();
        }

        /// <summary>
        /// Read from tblRegistry on every access and never cached. A missing or null setting gives
        /// an empty string, on which the Uri in Calendar throws.
        /// </summary>
        public string CalendarUrl
        {
            get { return Convert.ToString(TestData.Scalar("SELECT Text FROM tblRegistry WHERE KeyValue = 'PAM_WebServiceURL'")); }
        }

        /// <summary>
        /// The calendar service's stand-in on the setting's port: the site's start starts it; if nothing answers there (another
        /// copy stopped the one it started), this fixture starts its own.
        /// </summary>
        public void Calendar()
        {
            // The port comes from the registry URL, so the process listens where the site and
            // Meeting will call it.
            _calendar = TestSite.StandIn("stubs/PlanAMeeting/bin/Debug/net48/PlanAMeeting.exe", new Uri(CalendarUrl).Port,
                "--directory stubs/PlanAMeeting/directory.xml") ?? _calendar;
        }

        /// <summary>
        /// The site is disposed first. Only a process this fixture holds is killed, and only while
        /// it has not exited.
        /// </summary>
        public void Dispose()
        {
            Site.Dispose();
            if (_calendar != null && !_calendar.HasExited)
                _calendar.Kill();
        }
    }

    // Apart from the other classes: a copy of the site that stops while these run stops the calendar stand-in its start started.
    [CollectionDefinition("Invitations", DisableParallelization = true)]
    public class InvitationsCollection
    {
    }

    /// <summary>
    /// Runs in the collection declared above, so no other collection's tests run at the same time
    /// as these.
    /// </summary>
    [Collection("Invitations")]
    public class InvitationTests : IClassFixture<InvitationsSite>
    {
        /// <summary>
        /// Key of every seeded row: building, setup type, first room (the second is Id + 1), event
        /// type, cancel reason, web template, security template. It is also the ProcessTemplateId
        /// and the upload popup's tid.
        /// </summary>
        internal const int Id = 822200;
        /// <summary>
        /// The organizer signs in with this address. It is the mailbox GetCalendarItem reads and
        /// the first entry of every attendee list the service returns.
        /// </summary>
        internal const string Email = "organizer@invitations.example.org";
        private readonly InvitationsSite _fixture;
        private readonly TestSite _site;

        /// <summary>
        /// xUnit makes a new instance for each test, so Calendar runs before every test and
        /// restarts the calendar process when nothing answers on its port.
        /// </summary>
        public InvitationTests(InvitationsSite fixture)
        {
            _fixture = fixture;
            _site = fixture.Site;
            _fixture.Calendar();
        }

        [Fact]
        public void TheRoomRequestInvitesTheAttendeesFoundWithAnAttachmentAndMakesTheMeeting()
        {
            // Seed begins with Cleanup, so rows left by an interrupted run do not collide with the
            // inserts.
            Seed();
            try
            {
                var cookies = new CookieContainer();
                // The fetched page is passed to every callback because Raw reads the CSRF token
                // from it. The same cookies keep the signed-in session.
                string link = SignInAndOpen(cookies), page = _site.Get(link, out _, cookies);
                // A room must be on the request before the save. Room Id with setup type Id is the
                // Oak Room row that Seed made bookable through the template.
                _site.Callback(link, page, cookies, When() + ",\"RoomId\":" + Id + ",\"SetupTypeId\":" + Id + ",\"Attendance\":4,\"router\":\"addRoom\"");

                // Raw is used because the answer for an unknown name is a refusal, and Raw returns
                // it as it comes.
                Assert.Contains("\"msg\":\"No Matching Attendees\"", Raw(link, page, cookies, When() + ",\"SearchText\":\"Nobody Here\",\"router\":\"findAttendee\""));
                Assert.Contains("\"Email\":\"ada.lovelace@calendar.example.org\"", _site.Callback(link, page, cookies, When() + ",\"SearchText\":\"ada\",\"router\":\"findAttendee\""));
                _site.Callback(link, page, cookies, When() + ",\"Email\":\"ada.lovelace@calendar.example.org\",\"router\":\"addAttendee\"");
                // This search finds a distribution list; the lines after it check that it gets
                // opened into its members.
                Assert.Contains("\"IsDistributionList\":true", _site.Callback(link, page, cookies, When() + ",\"SearchText\":\"design\",\"router\":\"findAttendee\""));
                _site.Callback(link, page, cookies, When() + ",\"Email\":\"design.team@calendar.example.org\",\"router\":\"addAttendee\"");
                // With Hours 0 the callback returns the attendee book built from the attendees
                // added so far, including the list's explode link.
                string book = _site.Callback(link, page, cookies, When() + ",\"Hours\":0,\"router\":\"getPamBook\"");
                Assert.Contains("Ada Lovelace", book);
                // Skips the quote and paren characters after "explodeGroup(" and captures the
                // 36-character hex-and-dash id. If nothing matches, list is an empty string.
                string list = Regex.Match(book, "explodeGroup\\([^0-9a-f]*([0-9a-f-]{36})").Groups[1].Value;
                // This callback sends only the group id, with no When() slot.
                _site.Callback(link, page, cookies, "\"groupToExplode\":\"" + list + "\",\"router\":\"explodeGroup\"");
                // The book is fetched again after opening the list. The members appear, and no
                // explode link remains because the list itself was replaced.
                book = _site.Callback(link, page, cookies, When() + ",\"Hours\":0,\"router\":\"getPamBook\"");
                Assert.Contains("Grace Hopper", book);
                Assert.DoesNotContain("explodeGroup", book);

                // The popup form is fetched once and reused, so both uploads post the same hidden
                // fields.
                string popup = "PamUploadAttachment.aspx?tid=" + Id, form = _site.Get(popup, out _, cookies);
                // 60000 zero bytes is larger than the configured PamMaxAttachmentSize, so the page
                // answers with its length message instead of accepting the file.
                Assert.Contains("Attachment Violates Max Length", Upload(popup, form, cookies, "plans.bin", new byte[60000]));
                // An accepted file comes back as a script call that passes the file name to the
                // opener.
                Assert.Contains("setAttachment(\"agenda.txt\")", Upload(popup, form, cookies, "agenda.txt", Encoding.UTF8.GetBytes("Agenda: the plans.")));

                // The -1 ids leave group and contacts unset. PamReminder 15 and PamShowTimeAs BUSY
                // go to the calendar service with the meeting.
                string saved = _site.Callback(link, page, cookies, When() + ",\"EventName\":\"Quarterly Planning\",\"EventTypeId\":" + Id + ",\"GroupId\":-1,\"ContactId\":-1,\"AltContactId\":-1,"
                    + "\"Udfs\":\"{}\",\"TermsAccepted\":\"true\",\"PamMessage\":\"Let us plan.\",\"PamShowTimeAs\":\"BUSY\",\"PamReminder\":\"15\",\"router\":\"save\"");
                // The leading slash is kept in the capture here, unlike in Invite, because only
                // the path's start is compared.
                Assert.StartsWith("/ReservationSummary.aspx?", Regex.Match(saved, "\"url\":\"([^\"]*)\"").Groups[1].Value);

                // ItemID is the calendar service's id for the meeting, kept on the reservation.
                // The @Id parameter comes from Scalar.
                string item = Convert.ToString(Scalar("SELECT ItemID FROM tblReservation WHERE WebTemplateID = @Id"));
                // The change key stored on the reservation must equal the one the service now
                // holds. The manage pages' later saves depend on that match.
                Assert.Equal(Convert.ToString(Scalar("SELECT ChangeKey FROM tblReservation WHERE WebTemplateID = @Id")), Meeting(item, "CalendarDetails", "ChangeKey"));
                // Location is the building description and the room description joined by " - ",
                // as Seed stored them.
                Assert.Equal(new[] { "Quarterly Planning", "Let us plan.", "Invitation Hall - Oak Room", "agenda.txt" },
                    new[] { "Subject", "Body", "Location", "AttachmentName" }.Select(c => Meeting(item, "CalendarDetails", c)));
                // Only the prefix is compared, so whatever the service writes after the seconds is
                // not checked. 10:00 matches When().
                Assert.StartsWith(Day.ToString("yyyy-MM-dd") + "T10:00:00", Meeting(item, "CalendarDetails", "StartTime"));
                // The organizer comes first. The list's own address is absent, and its two members
                // follow the one attendee added by address.
                Assert.Equal(Email + ",ada.lovelace@calendar.example.org,alan.turing@calendar.example.org,grace.hopper@calendar.example.org", Meeting(item, "Attendees", "Email"));
            }
            finally
            {
                // Cleanup runs in finally, so the seeded rows are removed even when an assertion
                // fails.
                Cleanup();
            }
        }

        [Fact]
        public void ManageBookingsAddsALocationThroughTheRoomRequestAndMovesTheMeetingThere()
        {
            Seed();
            try
            {
                var cookies = new CookieContainer();
                // Invite returns the summary path without its leading slash, the form Get takes.
                string summary = Invite(cookies, "grace.hopper@calendar.example.org");
                string item = Convert.ToString(Scalar("SELECT ItemID FROM tblReservation WHERE WebTemplateID = @Id"));
                // The summary page carries the manage link as JSON. The capture drops the leading
                // slash.
                string manage = Regex.Match(_site.Get(summary, out _, cookies), "\"EditUrl\":\"/(PamManageBookings\\.aspx\\?data=[^\"]*)\"").Groups[1].Value;
                string page = _site.Get(manage, out _, cookies);
                Assert.Contains("Quarterly Planning", page);
                Assert.Contains("\"Email\":\"grace.hopper@calendar.example.org\"", page);
                // The room book on PamManageBookings is asked for the day after Day and lists the
                // template's Oak Room.
                Assert.Contains("Oak Room", _site.Callback(manage, page, cookies, "\"Date\":\"" + Day.AddDays(1).ToString("yyyy-MM-dd") + "\",\"router\":\"getBook\""));

                // The add link from the manage page gets the date and times of the meeting's slot
                // appended before it is opened.
                string add = Regex.Match(page, "\"RoomRequestAddUrl\":\"/([^\"]*)\"").Groups[1].Value + "&bd=" + Day.ToString("yyyy-MM-dd") + "&st=600&et=660&tzId=1";
                string request = _site.Get(add, out _, cookies);
                // The request page echoes the st value back as its StartTime.
                Assert.Contains("\"StartTime\":\"600\"", request);
                // Adds the second seeded room, Id + 1, with the same setup type.
                Assert.Contains("Elm Room", _site.Callback(add, request, cookies, When() + ",\"RoomId\":" + (Id + 1) + ",\"SetupTypeId\":" + Id + ",\"Attendance\":4,\"router\":\"addRoom\""));
                // The href is HTML-encoded in the markup, so it is decoded before being used as a
                // path.
                string done = WebUtility.HtmlDecode(Regex.Match(request, "id=\"rrPamDone\"[^>]*href=\"/([^\"]*)\"").Groups[1].Value);
                page = _site.Get(done, out _, cookies);
                // Coming back to the manage page, the added room is listed with the meeting's
                // rooms.
                Assert.Contains("\"RoomId\":" + (Id + 1), page);

                // An empty Cancelled array removes no room. SendToAll sends the changed meeting to
                // every attendee.
                string saved = _site.Callback(done, page, cookies, "\"EventName\":\"Quarterly Planning\",\"EventTypeId\":" + Id + ",\"Date\":\"" + Day.ToString("yyyy-MM-dd")
                    + "\",\"StartTime\":\"10:00\",\"EndTime\":\"11:00\",\"TimeZoneId\":1,\"PamSubject\":\"Quarterly Planning\",\"PamMessage\":\"Now in two rooms.\",\"SendToAll\":\"true\",\"Cancelled\":\"[]\",\"router\":\"save\"");
                Assert.Contains("ReservationSummary.aspx", saved);
                // Two active bookings at Day 10:00 means the added room was booked next to the Oak
                // Room. The extra "Start" pair is bound by Scalar after @Id.
                Assert.Equal(2, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID WHERE r.WebTemplateID = @Id AND b.StatusID = 1 AND b.TimeEventStart = @Start",
                    "Start", Day.AddHours(10))));
                // The service's location now names both rooms, in the order shown.
                Assert.Equal("Invitation Hall - Elm Room, Invitation Hall - Oak Room", Meeting(item, "CalendarDetails", "Location"));
                Assert.Equal("Now in two rooms.", Meeting(item, "CalendarDetails", "Body"));
                // After the change the stored change key is again the service's current one.
                Assert.Equal(Convert.ToString(Scalar("SELECT ChangeKey FROM tblReservation WHERE WebTemplateID = @Id")), Meeting(item, "CalendarDetails", "ChangeKey"));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TakingOffTheMeetingsLastLocationCancelsItsBookingAndTheMeeting()
        {
            Seed();
            try
            {
                var cookies = new CookieContainer();
                // Only one room is booked here, so cancelling it removes the meeting's last
                // location.
                string summary = Invite(cookies, "grace.hopper@calendar.example.org");
                string item = Convert.ToString(Scalar("SELECT ItemID FROM tblReservation WHERE WebTemplateID = @Id"));
                string manage = Regex.Match(_site.Get(summary, out _, cookies), "\"EditUrl\":\"/(PamManageBookings\\.aspx\\?data=[^\"]*)\"").Groups[1].Value;
                string page = _site.Get(manage, out _, cookies);
                // Cancelled is JSON written inside a JSON string, so its inner quotes appear as \"
                // in the payload. It cancels room Id with cancel reason Id.
                _site.Callback(manage, page, cookies, "\"EventName\":\"Quarterly Planning\",\"EventTypeId\":" + Id + ",\"Date\":\"" + Day.ToString("yyyy-MM-dd")
                    + "\",\"StartTime\":\"10:00\",\"EndTime\":\"11:00\",\"TimeZoneId\":1,\"PamSubject\":\"\",\"PamMessage\":\"\",\"SendToAll\":\"true\",\"Cancelled\":\"[{\\\"RoomId\\\":" + Id
                    + ",\\\"ReasonId\\\":" + Id + ",\\\"Notes\\\":\\\"\\\"}]\",\"router\":\"save\"");
                // StatusID 4 is the CancelStatusID Seed gave the template. The booking carries the
                // reason sent in the save.
                Assert.Equal(Id, Convert.ToInt32(Scalar("SELECT b.CancelReasonID FROM tblBooking b JOIN tblReservation r ON r.ID = b.ReservationID WHERE r.WebTemplateID = @Id AND b.StatusID = 4")));
                // With no location left, the service marks the meeting cancelled.
                Assert.Equal("true", Meeting(item, "CalendarDetails", "IsCancelled"));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void ManageAttendeesListsTheResponsesAndSendsTheMeetingTheAttendeesKept()
        {
            Seed();
            try
            {
                var cookies = new CookieContainer();
                // Two attendees, so one can be removed and one kept.
                string summary = Invite(cookies, "ada.lovelace@calendar.example.org", "grace.hopper@calendar.example.org");
                string item = Convert.ToString(Scalar("SELECT ItemID FROM tblReservation WHERE WebTemplateID = @Id"));
                // Grace accepts, as her mail client would answer the invitation.
                new WebClient().DownloadString(_fixture.CalendarUrl + "/Respond?itemId=" + Uri.EscapeDataString(item) + "&email=grace.hopper@calendar.example.org&response=Accept");

                // The summary's attendee link is taken from its JSON "Link" field, without the
                // leading slash.
                string manage = Regex.Match(_site.Get(summary, out _, cookies), "\"Link\":\"/(PamManageResAttendees\\.aspx\\?data=[^\"]*)\"").Groups[1].Value;
                string page = _site.Get(manage, out _, cookies);
                Assert.Contains("\"ResponseStatus\":\"Accept\",\"Email\":\"grace.hopper@calendar.example.org\",\"DisplayName\":\"Grace Hopper\"", page);
                Assert.Contains("\"ResponseStatus\":\"Organizer\",\"Email\":\"" + Email, page);
                // The two alternatives accept AttendeeGuid either before or after Email in the
                // JSON object. The first group that matched supplies the guid, and First throws
                // when neither did.
                string ada = Regex.Match(page, "\"AttendeeGuid\":\"([^\"]*)\",[^}]*\"Email\":\"ada.lovelace|\"Email\":\"ada.lovelace[^}]*\"AttendeeGuid\":\"([^\"]*)\"").Groups.Cast<Group>().Skip(1).First(g => g.Success).Value;

                // The answer is the attendee list after the removal, which is kept for the save
                // below on the same page and cookies.
                string kept = _site.Callback(manage, page, cookies, "\"toRemove\":\"" + ada + "\",\"router\":\"removeAttendee\"");
                Assert.DoesNotContain("ada.lovelace", kept);
                // The save sends no attendee data; it uses the list as the earlier removal left
                // it.
                Assert.Contains("Pam Manage Res Attendees Success", _site.Callback(manage, page, cookies, "\"router\":\"save\""));
                Assert.Equal(Email + ",grace.hopper@calendar.example.org", Meeting(item, "Attendees", "Email"));
                // Responses come in the same order as the emails: the organizer, then the kept
                // attendee's acceptance.
                Assert.Equal("Organizer,Accept", Meeting(item, "Attendees", "ResponseType"));
                Assert.Equal(Convert.ToString(Scalar("SELECT ChangeKey FROM tblReservation WHERE WebTemplateID = @Id")), Meeting(item, "CalendarDetails", "ChangeKey"));

                // A change key the meeting has moved past: the service refuses the change and the page says so.
                Execute("UPDATE tblReservation SET ChangeKey = 'outdated' WHERE WebTemplateID = @Id");
                // The page is fetched again so it works with the reservation as it now stands.
                page = _site.Get(manage, out _, cookies);
                // Raw is used because the answer is a refusal.
                Assert.Contains("\"msg\":\"Pam Manage Res Attendees Error\"", Raw(manage, page, cookies, "\"router\":\"save\""));
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Recomputed from DateTime.Today on every read. Six days ahead lies within the template's
        /// 60-day MaxDays.
        /// </summary>
        private static DateTime Day
        {
            get { return DateTime.Today.AddDays(6); }
        }

        /// <summary>
        /// A JSON fragment without braces, placed first in a payload; callers append their own
        /// fields after a comma.
        /// </summary>
        private static string When()
        {
            return "\"Date\":\"" + Day.ToString("yyyy-MM-dd") + "\",\"StartTime\":\"10:00\",\"EndTime\":\"11:00\",\"TimeZoneId\":1";
        }

        /// <summary>
        /// Books the Oak Room on RoomRequest with the attendees invited (by their addresses) and gives the summary's path.
        /// </summary>
        private string Invite(CookieContainer cookies, params string[] attendees)
        {
            // Same sign-in, page fetch and room as the first test, without the searches.
            string link = SignInAndOpen(cookies), page = _site.Get(link, out _, cookies);
            _site.Callback(link, page, cookies, When() + ",\"RoomId\":" + Id + ",\"SetupTypeId\":" + Id + ",\"Attendance\":4,\"router\":\"addRoom\"");
            // Attendees are added directly by address, skipping the search.
            foreach (string attendee in attendees)
                _site.Callback(link, page, cookies, When() + ",\"Email\":\"" + attendee + "\",\"router\":\"addAttendee\"");
            // PamReminder -1 is sent here, where the first test sends 15.
            string saved = _site.Callback(link, page, cookies, When() + ",\"EventName\":\"Quarterly Planning\",\"EventTypeId\":" + Id + ",\"GroupId\":-1,\"ContactId\":-1,\"AltContactId\":-1,"
                + "\"Udfs\":\"{}\",\"TermsAccepted\":\"true\",\"PamMessage\":\"Let us plan.\",\"PamShowTimeAs\":\"BUSY\",\"PamReminder\":\"-1\",\"router\":\"save\"");
            // The capture drops the leading slash, so the result can be passed straight to Get.
            return Regex.Match(saved, "\"url\":\"/([^\"]*)\"").Groups[1].Value;
        }

        /// <summary>
        /// A value of the meeting as the calendar service keeps it (GetCalendarItem's answer read as XML: the portal's client
        /// would put the web configuration in place of this process's under Mono), the values of a column joined by commas.
        /// </summary>
        private string Meeting(string itemId, string table, string column)
        {
            var client = new WebClient();
            // The SOAP headers name the GetCalendarItem operation on the service URL.
            client.Headers["Content-Type"] = "text/xml; charset=utf-8";
            client.Headers["SOAPAction"] = "\"http://tempuri.org/GetCalendarItem\"";
            var meeting = new XmlDocument();
            meeting.LoadXml(client.UploadString(_fixture.CalendarUrl, "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<GetCalendarItem xmlns=\"http://tempuri.org/\"><emailAddress>" + Email + "</emailAddress><itemId>" + itemId + "</itemId></GetCalendarItem></soap:Body></soap:Envelope>"));
            // The XPath matches table/column pairs at any depth, one value per node in document
            // order. No match gives an empty string.
            return string.Join(",", meeting.SelectNodes("//" + table + "/" + column).Cast<XmlNode>().Select(n => n.InnerText));
        }

        private string SignInAndOpen(CookieContainer cookies)
        {
            // The sign-in page must report the user as authenticated before any page is opened.
            Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
            // The query string is encrypted, as the site expects; ProcessTemplateId selects the
            // seeded template.
            var query = new SiteQueryString(_site);
            query["ProcessTemplateId"] = Id.ToString();
            return "RoomRequest.aspx?" + query.EncryptedString;
        }

        /// <summary>
        /// A callback posted as WebForm_DoCallback does, its answer taken as it comes (a refusal included).
        /// </summary>
        private string Raw(string path, string page, CookieContainer cookies, string values)
        {
            // Empty when the page has no token field; the callback is still posted.
            string token = Regex.Match(page, "name=\"obbevoCSRFToken\" id=\"obbevoCSRFToken\" value=\"([^\"]*)\"").Groups[1].Value;
            // __CALLBACKPARAM is the JSON object: the given fields plus the token, wrapped in
            // braces.
            return _site.PostBack(path, page, cookies, new Dictionary<string, string>
            {
                { "__CALLBACKID", "__Page" },
                { "__CALLBACKPARAM", "{" + values + ",\"obbevoCSRFToken\":\"" + token + "\"}" }
            });
        }

        /// <summary>
        /// The attachment popup's form posted with a file, as a browser posts it (multipart) when its button is pressed.
        /// </summary>
        private string Upload(string path, string page, CookieContainer cookies, string fileName, byte[] content)
        {
            // The fields the form would post when its AddAttach button is pressed.
            var fields = TestSite.Fields(page, "AddAttach");
            // Single throws unless exactly one field name ends with fileToAttach. A new boundary
            // each call keeps it out of the file bytes.
            string file = fields.Keys.Single(k => k.EndsWith("fileToAttach")), boundary = "----invitations" + Guid.NewGuid().ToString("N");
            // The file field is removed here because it is written separately below, with a
            // filename and raw content.
            fields.Remove(file);
            var body = new MemoryStream();
            Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); };
            // Each ordinary field becomes a form-data part delimited by the boundary.
            foreach (var field in fields)
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
            write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + file + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            body.Write(content, 0, content.Length);
            // The final delimiter adds "--" after the boundary to close the body.
            write("\r\n--" + boundary + "--\r\n");
            // _site.Url is prefixed to the relative path; the cookies carry the signed-in session.
            var request = (HttpWebRequest)WebRequest.Create(_site.Url + path);
            request.Method = "POST";
            request.CookieContainer = cookies;
            request.UserAgent = _site.UserAgent;
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            using (Stream stream = request.GetRequestStream())
                body.WriteTo(stream);
            // The answer is read as UTF-8 text, so callers can search it for the page's message or
            // script.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// A building of two rooms with a setup, a template with invitations reserving them (60 days ahead at most), its
        /// event type, a cancel reason and a user allowed the template.
        /// </summary>
        private static void Seed()
        {
            // Cleanup first, so the fixed ids are free even after a run that stopped before its
            // own Cleanup.
            Cleanup();
            // @Id + 1 is the second room. AllowInvitations 1 enables invitations, and
            // CancelStatusID 4 is the status the cancellation test looks for.
            Execute("INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'INV', 'Invitation Hall', 1);"
                + "INSERT INTO tblSetupType (ID, Description) VALUES (@Id, 'INV Boardroom');"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description, SeqNo) VALUES (@Id, @Id, 'IV1', 'Oak Room', 1), (@Id + 1, @Id, 'IV2', 'Elm Room', 2);"
                + "INSERT INTO tblRoomSetup (RoomID, SetupTypeID, MinCapacity, Capacity) VALUES (@Id, @Id, 1, 20), (@Id + 1, @Id, 1, 20);"
                + "INSERT INTO tblEventType (ID, Description) VALUES (@Id, 'INV Meeting');"
                + "INSERT INTO tblCancelReason (ID, CancelReason) VALUES (@Id, 'INV plans changed');"
                + "INSERT INTO tblWebTemplate (TemplateID, MenuText, Mode, RequestStatusID, ReserveStatusID, ConflictStatusID, CancelStatusID, MaxBookings, UseMaxDays, MaxDays, "
                + "UseMinDays, EventTypeID, TimeZoneID, AllowInvitations) VALUES (@Id, 'INV Meetings', 2, 3, 1, 2, 4, 10, 1, 60, 1, @Id, 1, 1);"
                + "INSERT INTO tblRoomWebTemplate (RoomID, TemplateID, CanReserve) VALUES (@Id, @Id, 1), (@Id + 1, @Id, 1);"
                + "INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (@Id, 'INV Users');"
                + "INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, 'login');"
                + "INSERT INTO sSecurityTemplateProcessTemplate (SecurityTemplateID, ProcessTemplateID) VALUES (@Id, @Id);"
                + "INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Ivy Organizer', @Email, @Password, 0, 1, @Id, 1)");
        }

        /// <summary>
        /// Child rows go first: bookings before reservations, setups before rooms, rooms before the
        /// building, template links before templates.
        /// </summary>
        private static void Cleanup()
        {
            Execute("DELETE FROM tblBooking WHERE ReservationID IN (SELECT ID FROM tblReservation WHERE WebTemplateID = @Id);"
                + "DELETE FROM tblReservation WHERE WebTemplateID = @Id;"
                + "DELETE FROM tblRoomWebTemplate WHERE TemplateID = @Id; DELETE FROM tblRoomSetup WHERE RoomID BETWEEN @Id AND @Id + 1; DELETE FROM tblRoom WHERE ID BETWEEN @Id AND @Id + 1;"
                + "DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM tblSetupType WHERE ID = @Id; DELETE FROM tblEventType WHERE ID = @Id; DELETE FROM tblCancelReason WHERE ID = @Id;"
                + "DELETE FROM tblWebTemplate WHERE TemplateID = @Id;"
                + "DELETE FROM sSecurityTemplateProcessTemplate WHERE SecurityTemplateID = @Id; DELETE FROM sSecurityTemplateRole WHERE TemplateID = @Id; DELETE FROM sSecurityTemplate WHERE TemplateID = @Id;"
                + "DELETE FROM sWebUser WHERE EmailAddress = @Email");
        }

        /// <summary>
        /// Id, Email and Password are always bound, so every statement may use them. Extra
        /// name/value pairs are appended after them.
        /// </summary>
        private static void Execute(string sql, params object[] more)
        {
            TestData.Execute(sql, new object[] { "Id", Id, "Email", Email, "Password", TestData.Password }.Concat(more).ToArray());
        }

        private static object Scalar(string sql, params object[] more)
        {
            return TestData.Scalar(sql, new object[] { "Id", Id }.Concat(more).ToArray());
        }
    }
}
