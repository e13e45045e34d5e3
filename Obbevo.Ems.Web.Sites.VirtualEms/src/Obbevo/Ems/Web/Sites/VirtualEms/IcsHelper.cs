/*
 * Sends an iCalendar file for a reservation or booking straight to the current HTTP response as a
 * download. The data comes from ReservationsDatabase.GetIcsData and is turned into text by
 * IcsCreator. Only when that yields nothing is a calendar assembled here from the reservation's
 * bookings. Both paths clear the response, set text/calendar and an attachment file name, write
 * the text and end the response, so callers must be running inside an ASP.NET request.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using Obbevo.Web.Core;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public class IcsHelper
    {
        /// <summary>
        /// Looks up one booking and exports it, using its own date as the start date and 0 for
        /// enforceDisplayOnWeb; when no row is found nothing is written to the response.
        /// </summary>
        public static void GenerateIcsForBooking(int bookingId)
        {
            var tableBooking = ReservationsDatabase.GetBookingById(bookingId, false, false);

            if (tableBooking != null && tableBooking.Rows.Count > 0)
            {
                var booking = new Obbevo.Ems.Web.Sites.VirtualEms.Reservations.Booking();
                booking.Load(tableBooking.Rows[0]);
                GenerateIcs(booking.ReservationId, booking.Id, booking.Date, 0, booking.BuildingId, booking.GroupTypeId, booking.GroupId, booking.EventTypeId, booking.RoomId, booking.StatusId);
            }
        }
        /// <summary>
        /// Overload that passes false for tentative status; the status table may still switch it
        /// on.
        /// </summary>
        public static void GenerateIcs(int reservationId, int bookingId, DateTime showBookingsFromDate, int enforceDisplayOnWeb, int buildingId, int groupTypeId, int groupId, int eventTypeId, int roomId, int statusId)
        {
            GenerateIcs(reservationId, bookingId, showBookingsFromDate, enforceDisplayOnWeb, false, buildingId, groupTypeId, groupId, eventTypeId, roomId, statusId);
        }
        public static void GenerateIcs(int reservationId, int bookingId, DateTime showBookingsFromDate, int enforceDisplayOnWeb, bool generateTentative, int buildingId, int groupTypeId, int groupId, int eventTypeId, int roomId, int statusId)
        {
            
            var ds = ReservationsDatabase.GetIcsData(reservationId, bookingId, enforceDisplayOnWeb, buildingId, groupTypeId, groupId, eventTypeId, roomId, statusId);
            
            // A caller's true is kept. Otherwise, when the result has six tables and the sixth has
            // rows, an IcsStatus of 1 in its first row marks the events tentative.
            if (!generateTentative && ds.Tables.Count == 6 && ds.Tables[5].Rows.Count > 0)
            {
                generateTentative = (int)ds.Tables[5].Rows[0]["IcsStatus"] == 1;
            }

            var icsString = IcsCreator.CreateIcsString(ds, generateTentative);
            // A non-empty IcsCreator result is sent as it is, named after the reservation, e.g.
            // EmsReservationId17.ics, and the method returns here.
            if (!string.IsNullOrEmpty(icsString))
            {
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Response.AddHeader("Content-Type", "text/calendar");
                HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment; filename=EmsReservationId" + reservationId.ToString() + ".ics");
                HttpContext.Current.Response.Write(icsString);
                HttpContext.Current.Response.End();
                return;
            }

            // iCalendar content lines end in CRLF.
            String crlf = "\r\n";

            
            // The fallback reads bookings from the second table of the reservation details,
            // limited by showBookingsFromDate and the same filters. The collection writes the
            // event entries, and the booking id and tentative flag are passed along.
            var dsData = ReservationsDatabase.GetReservationDetailsData(reservationId, showBookingsFromDate, enforceDisplayOnWeb, buildingId, groupTypeId, groupId, eventTypeId, roomId, statusId);

            var bcReservation = new BookingsCollection<BrowseEventsBooking>();
            bcReservation.LoadCollectionFromTable(dsData.Tables[1]);

            StringBuilder outString = new StringBuilder();
            outString.AppendFormat("BEGIN:VCALENDAR{0}", crlf);
            outString.AppendFormat("PRODID:-//Microsoft Corporation//Outlook 11.0 MIMEDIR//EN{0}", crlf);
            outString.AppendFormat("VERSION:2.0{0}", crlf);
            outString.AppendFormat("METHOD:PUBLISH{0}", crlf);
            outString.Append(bcReservation.ToIcsEvents(true, generateTentative, bookingId));
            outString.AppendFormat("END:VCALENDAR{0}", crlf);

            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.AddHeader("Content-Type", "text/calendar");
            string fileName = "EmsBookings";
            // The file name names the booking when one is given, else the reservation, e.g.
            // booking 42 gives EmsBookings-BId42.ics.
            if (bookingId > 0)
            {
                fileName += "-BId" + bookingId.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (reservationId > 0)
            {
                fileName += "-RId" + reservationId.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            fileName += ".ics";
            HttpContext.Current.Response.AddHeader("Content-Disposition",
                "attachment; filename=" + fileName);
            HttpContext.Current.Response.Write(outString.ToString());
            HttpContext.Current.Response.End();
        }
    }
}
