// Tests of the site core (013): the calendar text, the licence check (against MariaDB, which holds no
// licence key), the JSON pairs of the base page and the session cookie signature.
using System;
using System.Data;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.License;
using Obbevo.License;
using Obbevo.Web.HttpHandlers;
using Xunit;

namespace Obbevo.Tests
{
    public class SiteTests
    {
        /// <summary>
        /// Builds the DataSet given to CreateIcsString. Table 0 is one reservation row with id 7.
        /// Table 1 holds one row per booking, in the order BookingId, EventName, Location, GMT
        /// start and GMT end. The recurring test adds a third table as the pattern.
        /// </summary>
        private static DataSet icsData(params object[][] bookings)
        {
            var ds = new DataSet();
            DataTable reservation = ds.Tables.Add();
            reservation.Columns.Add("ReservationId", typeof(int));
            reservation.Columns.Add("EventName");
            reservation.Columns.Add("Notes");
            // The notes hold a newline, a semicolon, a comma and a backslash, the characters
            // iCalendar text escaping covers, so the DESCRIPTION assertion checks all four
            // escapes.
            reservation.Rows.Add(7, "Board", "Agenda:\nbudget; plans, staff \\ rooms");
            DataTable table = ds.Tables.Add();
            table.Columns.Add("BookingId", typeof(int));
            table.Columns.Add("EventName");
            table.Columns.Add("Location");
            table.Columns.Add("EventGmtStart", typeof(DateTime));
            table.Columns.Add("EventGmtEnd", typeof(DateTime));
            // With no bookings passed, table 1 stays empty; the recurring test relies on this to
            // expect an empty string.
            foreach (object[] booking in bookings)
                table.Rows.Add(booking);
            return ds;
        }

        [Fact]
        public void OneBookingIsOneUtcEventWithEscapedText()
        {
            string ics = IcsCreator.CreateIcsString(icsData(new object[] { 42, "Board, Q1; review", "HQ - Room 1", new DateTime(2026, 3, 2, 14, 0, 0), new DateTime(2026, 3, 2, 15, 30, 0) }), false);

            Assert.StartsWith("BEGIN:VCALENDAR\r\nVERSION:2.0\r\n", ics);
            Assert.EndsWith("END:VEVENT\r\nEND:VCALENDAR\r\n", ics);
            // After every CRLF pair is removed, no bare LF may remain: each line break is CRLF,
            // and the newline from the notes appears only escaped as \n.
            Assert.DoesNotContain("\n", ics.Replace("\r\n", string.Empty));
            // The UID pairs the booking id 42 with the reservation id 7 from table 0.
            Assert.Contains("\r\nUID:booking42-reservation7\r\n", ics);
            // Times come out as given with a Z suffix: 14:00 on 2 March 2026 becomes
            // 20260302T140000Z, so the GMT columns are written as UTC without shifting.
            Assert.Contains("\r\nDTSTART:20260302T140000Z\r\nDTEND:20260302T153000Z\r\n", ics);
            Assert.Contains("\r\nSUMMARY:Board\\, Q1\\; review\r\n", ics);
            Assert.Contains("\r\nDESCRIPTION:Agenda:\\nbudget\\; plans\\, staff \\\\ rooms\r\n", ics);
            Assert.Contains("\r\nSTATUS:CONFIRMED\r\n", ics);
            Assert.DoesNotContain("RRULE", ics);
            // DTSTAMP depends on when the text is built, so only its shape is checked.
            Assert.Matches(@"\r\nDTSTAMP:\d{8}T\d{6}Z\r\n", ics);
        }

        [Fact]
        public void RecurringBookingIsOneEventWithItsRule()
        {
            DataSet ds = icsData(
                new object[] { 1, "Weekly", "HQ", new DateTime(2026, 3, 2, 9, 0, 0), new DateTime(2026, 3, 2, 10, 0, 0) },
                new object[] { 2, "Weekly", "HQ", new DateTime(2026, 3, 16, 9, 0, 0), new DateTime(2026, 3, 16, 10, 0, 0) });
            DataTable pattern = ds.Tables.Add();
            pattern.Columns.Add("Frequency");
            pattern.Columns.Add("Interval", typeof(int));
            pattern.Columns.Add("Until", typeof(DateTime));
            pattern.Columns.Add("ByDay");
            pattern.Rows.Add("WEEKLY", 2, new DateTime(2026, 6, 1), "MO");

            // The second argument is true here, and the output gains an RRULE and TENTATIVE
            // status; with false, the single booking above was CONFIRMED and had no RRULE.
            string ics = IcsCreator.CreateIcsString(ds, true);

            // Of the pieces split at BEGIN:VEVENT, only event pieces contain END:VEVENT. Exactly
            // one such piece means the two booking rows collapse into one event, which starts at
            // the first booking's time.
            Assert.Single(ics.Split(new[] { "BEGIN:VEVENT" }, StringSplitOptions.None), s => s.Contains("END:VEVENT"));
            Assert.Contains("\r\nDTSTART:20260302T090000Z\r\n", ics);
            // The pattern row WEEKLY, 2, 1 June 2026 and MO maps to FREQ, INTERVAL, UNTIL
            // (midnight, in UTC form) and BYDAY, in that order.
            Assert.Contains("\r\nRRULE:FREQ=WEEKLY;INTERVAL=2;UNTIL=20260601T000000Z;BYDAY=MO\r\n", ics);
            Assert.Contains("\r\nSTATUS:TENTATIVE\r\n", ics);
            // No booking rows give an empty string, not a calendar without events.
            Assert.Equal(string.Empty, IcsCreator.CreateIcsString(icsData(), false));
        }

        [Fact]
        public void LicenceWithoutPortalKeyOrPastItsDateIsRefused()
        {
            var license = new EmsLicense();
            // A freshly built EmsLicense holds no licensed keys, so Refusal names NoLicense.
            Assert.Equal("NoLicense", BasePageUtilities.Refusal(license));

            // Test-only licensed state, as the README allows: the portal key added to what was read.
            license.LicensedKeys.Add(BaseLicense.LicenseKey.VirtualEMS);
            // With the key present, Refusal returns null, meaning no refusal.
            Assert.Null(BasePageUtilities.Refusal(license));
            // The expiry field is private, so reflection sets it to yesterday, and Refusal then
            // names LicenseExpired even though the key is still present.
            typeof(BaseLicense).GetField("_expirationDate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(license, DateTime.Today.AddDays(-1));
            Assert.Equal("LicenseExpired", BasePageUtilities.Refusal(license));
        }

        [Fact]
        public void JsonPairsAreEscapedAndCloseIntoAnObject()
        {
            // The trailing true appends a comma, and quote, newline and backslash come out as \",
            // \n and \\.
            Assert.Equal("\"msg\":\"say \\\"hi\\\"\\n\\\\ok\",", WebUtilities.BuildJsonPair("msg", "say \"hi\"\n\\ok", true));
            // A null value is written as an empty string, and false leaves off the comma.
            Assert.Equal("\"a\":\"\"", WebUtilities.BuildJsonPair("a", (string)null, false));

            // A page made outside a hosted site cannot run its constructor (it reads the web
            // configuration); the JSON members use no page state.
            var page = (Obbevo.Ems.Web.Sites.VirtualEms.BasePage)FormatterServices.GetUninitializedObject(typeof(Obbevo.Ems.Web.Sites.VirtualEms.BasePage));
            // JsonSB and CloseJsonSB together supply the leading success member and the braces.
            // The pair added through the StringBuilder overload is joined to it with a comma.
            StringBuilder sb = page.JsonSB;
            WebUtilities.BuildJsonPair("name", "O'Brien \"Jr\"", sb);
            string json = page.CloseJsonSB(sb);

            Assert.Equal("{\"success\":\"1\",\"name\":\"O'Brien \\\"Jr\\\"\"}", json);
            // Json.NET parses the result and returns the original value, so the escaping
            // round-trips; the apostrophe needs no escape.
            var parsed = Newtonsoft.Json.Linq.JObject.Parse(json);
            Assert.Equal("O'Brien \"Jr\"", (string)parsed["name"]);
        }

        [Fact]
        public void TamperedSessionCookieFailsTheSignatureCheck()
        {
            // onEndRequest appends getSessionIdMac(id) to the session id; onBeginRequest refuses a
            // cookie whose tail differs from getSessionIdMac(its first 24 characters).
            MethodInfo mac = typeof(SecureSessionModule).GetMethod("getSessionIdMac", BindingFlags.NonPublic | BindingFlags.Static);
            // Wraps the private static method through reflection, with a fixed user agent; the
            // arguments are the session id, the client address and the key.
            Func<string, string, string, string> sign = (sessionId, ip, key) => (string)mac.Invoke(null, new object[] { sessionId, ip, "Mozilla/5.0", key });
            const string id = "abcdefghijklmnopqrstuvwx";
            // The cookie is the 24-character id followed by its MAC, so Substring(24) is the MAC
            // and Substring(0, 24) is the id.
            string cookie = id + sign(id, "10.1.2.3", "session-key");

            Assert.Equal(cookie.Substring(24), sign(cookie.Substring(0, 24), "10.1.2.3", "session-key"));
            // Changing the first character of the id, the key, or the second part of the address
            // each gives a different MAC.
            string tampered = "X" + cookie.Substring(1);
            Assert.NotEqual(tampered.Substring(24), sign(tampered.Substring(0, 24), "10.1.2.3", "session-key"));
            Assert.NotEqual(cookie.Substring(24), sign(id, "10.1.2.3", "other-key"));
            Assert.NotEqual(cookie.Substring(24), sign(id, "10.2.2.3", "session-key"));
            // Only the first two parts of the address count, so a client moving within 10.1.x.x keeps its session.
            Assert.Equal(cookie.Substring(24), sign(id, "10.1.9.9", "session-key"));
        }
    }
}
