/*
 * Carries the inputs of an availability search: a template id, a Start and End time window, two
 * date lists (Dates and DatesGmt), a time zone id, filter and mode options, a booking id and room
 * name, and the rooms already placed in the cart. Every member is a settable auto-property with no
 * logic.
 */
using System;
using System.Collections.Generic;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class AvailabilityFilterData
    {
        public int TemplateId { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public IEnumerable<DateTime> Dates { get; set; }

        public IEnumerable<DateTime> DatesGmt { get; set; }

        public int TimeZoneId { get; set; }

        public int FilterType { get; set; }

        public bool IsPam { get; set; }

        public int BookingId { get; set; }

        public bool IsVCEdit { get; set; }

        public string RoomName { get; set; }

        public bool FavoritesOnly { get; set; }

        public string PageMode { get; set; }

        public IEnumerable<RoomRequestCartModel> Cart { get; set; }
    }
}
