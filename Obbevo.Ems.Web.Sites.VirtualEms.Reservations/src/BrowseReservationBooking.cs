/*
 * Booking row that loads entirely through the base Booking class and adds two integer indexes,
 * which BrowseResBookingCollection sets on matching rows.
 */
using System.Data;
using Obbevo.Ems.Reservations;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
    public class BrowseReservationBooking : Booking
    {
        public override void Load(System.Data.DataRow details)
        {
            base.Load(details);

        }

        public int StatusIdIndex { get; set; }

        public int EventTypeIdIndex { get; set; }
    }
}
