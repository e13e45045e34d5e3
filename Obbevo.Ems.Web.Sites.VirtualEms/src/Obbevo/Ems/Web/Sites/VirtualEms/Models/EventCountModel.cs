/*
 * Pairs four status labels with per-date booking counts. Each count is tied to one
 * EventReserveType, so a date can appear once for each reserve type.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Obbevo.Ems.Reservations;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class EventCountModel
    {
        public string ReservedLabel { get; set; }
        public string CancelledLabel { get; set; }
        public string RequestedLabel { get; set; }
        public string ConflictingLabel { get; set; }
        public IEnumerable<EventCount> EventCounts { get; set; }
    }

    public class EventCount
    {
        public DateTime Date { get; set; }
        public EventReserveType ReserveType { get; set; }
        public int BookingCount { get; set; }
    }
}
