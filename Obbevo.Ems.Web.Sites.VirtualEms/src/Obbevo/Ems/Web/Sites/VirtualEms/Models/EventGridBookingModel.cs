/*
 * Pairs event-grid bookings with building hours so both travel together to one grid view.
 */
using System.Collections.Generic;
using System.Web;
using Obbevo.Ems.Facilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class EventGridBookingModel
    {
        public IEnumerable<BookGridBookings> Bookings { get; set; }
        public IEnumerable<BuildingHoursEventGridModel> BuildingHours { get; set; }
    }
}
