/*
 * Holds one room already in the cart, as AvailabilityFilterData.Cart lists them: a room id with
 * event start and end and booking start and end.
 */
using System;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class RoomRequestCartModel
    {
        public DateTime TimeEventStart { get; set; }
        public DateTime TimeEventEnd { get; set; }
        public DateTime TimeBookingStart { get; set; }
        public DateTime TimeBookingEnd { get; set; }
        public int RoomId { get; set; }
    }
}
