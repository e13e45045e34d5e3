/*
 * Decides whether a reservation booking can be checked in now.
 */
using Obbevo.Ems.License;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using System;
using System.Web;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Infrastructure
{
    public class ReservationHelper
    {
        public static bool CanCheckIn(ReservationSummaryBooking b, EmsLicense License)
        {
            if (!b.CanCheckIn || !b.RoomRequiresCheckin || b.IsCheckedIn || b.StatusType != Obbevo.Ems.Configuration.StatusType.BookedSpace)
            {
                return false;
            }
            // Check-in opens CheckinAllowedXMinutesBeforeStart minutes before the GMT start; for
            // example, a value of 15 with a 10:00 start opens after 09:45 UTC.
            return b.EventGmtStart.AddMinutes(-1 * b.CheckinAllowedXMinutesBeforeStart) < DateTime.UtcNow;
        }
    }
}
