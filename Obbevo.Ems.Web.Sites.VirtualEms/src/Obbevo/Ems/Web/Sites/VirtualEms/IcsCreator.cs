namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using System;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Obbevo.Core;

    /// <summary>
    /// Writes the iCalendar (RFC 5545) text of a reservation's calendar data
    /// (vems_Common_GetIcsData): Tables[0] the reservation {ReservationId, EventName, Notes};
    /// Tables[1] its bookings {BookingId, EventName, Location, EventGmtStart, EventGmtEnd};
    /// Tables[2] an optional recurrence pattern row {Frequency (DAILY, WEEKLY, MONTHLY), Interval,
    /// Until, ByDay}; Tables[3] an optional organizer row and Tables[4] the attendees, both
    /// {Name, EmailAddress}. Times are GMT and written as UTC.
    /// </summary>
    public static class IcsCreator
    {
        private const string Format = "yyyyMMdd'T'HHmmss'Z'";

        /// <summary>
        /// Returns an empty string when the data holds no booking. With a pattern the first booking
        /// is written once with its RRULE, else every booking is its own event.
        /// </summary>
        public static string CreateIcsString(DataSet ds, bool generateTentative)
        {
            if (ds.Tables.Count < 2 || ds.Tables[0].Rows.Count == 0 || ds.Tables[1].Rows.Count == 0)
                return string.Empty;

            DataRow reservation = ds.Tables[0].Rows[0];
            DataRow pattern = ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0 ? ds.Tables[2].Rows[0] : null;
            var sb = new StringBuilder();
            line(sb, "BEGIN:VCALENDAR");
            line(sb, "VERSION:2.0");
            line(sb, "PRODID:-//Obbevo//Portal//EN");
            line(sb, "METHOD:PUBLISH");
            foreach (DataRow booking in pattern == null ? ds.Tables[1].Rows.Cast<DataRow>() : ds.Tables[1].Rows.Cast<DataRow>().Take(1))
            {
                line(sb, "BEGIN:VEVENT");
                line(sb, "UID:booking" + booking["BookingId"] + "-reservation" + reservation["ReservationId"]);
                line(sb, "DTSTAMP:" + DateTime.UtcNow.ToString(Format, CultureInfo.InvariantCulture));
                line(sb, "DTSTART:" + booking["EventGmtStart"].GetDate().ToString(Format, CultureInfo.InvariantCulture));
                line(sb, "DTEND:" + booking["EventGmtEnd"].GetDate().ToString(Format, CultureInfo.InvariantCulture));
                if (pattern != null)
                    line(sb, "RRULE:" + rule(pattern));
                line(sb, "SUMMARY:" + escape(booking["EventName"].ToString()));
                line(sb, "LOCATION:" + escape(booking["Location"].ToString()));
                if (reservation.Table.Columns.Contains("Notes") && !string.IsNullOrEmpty(reservation["Notes"].ToString()))
                    line(sb, "DESCRIPTION:" + escape(reservation["Notes"].ToString()));
                if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
                    line(sb, "ORGANIZER" + person(ds.Tables[3].Rows[0]));
                if (ds.Tables.Count > 4)
                    foreach (DataRow attendee in ds.Tables[4].Rows)
                        line(sb, "ATTENDEE" + person(attendee));
                line(sb, "STATUS:" + (generateTentative ? "TENTATIVE" : "CONFIRMED"));
                if (generateTentative)
                    line(sb, "X-MICROSOFT-CDO-BUSYSTATUS:TENTATIVE");
                line(sb, "END:VEVENT");
            }
            line(sb, "END:VCALENDAR");
            return sb.ToString();
        }

        /// <summary>
        /// Escapes a text value: backslash, semicolon, comma and line breaks.
        /// </summary>
        private static string escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }

        private static string rule(DataRow pattern)
        {
            string rrule = "FREQ=" + pattern["Frequency"] + ";INTERVAL=" + Math.Max(1, Utilities.GetInt(pattern["Interval"], 1));
            if (pattern["Until"] != DBNull.Value)
                rrule += ";UNTIL=" + pattern["Until"].GetDate().ToString(Format, CultureInfo.InvariantCulture);
            if (pattern.Table.Columns.Contains("ByDay") && !string.IsNullOrEmpty(pattern["ByDay"].ToString()))
                rrule += ";BYDAY=" + pattern["ByDay"];
            return rrule;
        }

        private static string person(DataRow row)
        {
            return ";CN=\"" + row["Name"].ToString().Replace("\"", "'") + "\":mailto:" + row["EmailAddress"];
        }

        /// <summary>
        /// Writes a content line ended by CRLF, folding it after 75 octets (a CRLF and a space
        /// start each continuation).
        /// </summary>
        private static void line(StringBuilder sb, string content)
        {
            int octets = 0;
            foreach (char c in content)
            {
                int size = Encoding.UTF8.GetByteCount(c.ToString());
                if (octets + size > 75)
                {
                    sb.Append("\r\n ");
                    octets = 1;
                }
                sb.Append(c);
                octets += size;
            }
            sb.Append("\r\n");
        }
    }
}
