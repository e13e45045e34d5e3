using System;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    /// An existing booking that overlaps a requested recurrence date. It is reported by its event,
    /// its group and a contact email.
    /// </summary>
    public class RoomRecurrenceConflict
    {
        public string EventName { get; set; }
        public DateTime TimeBookingStart { get; set; }
        public DateTime TimeBookingEnd { get; set; }
        public string GroupName { get; set; }
        public string EmailAddress { get; set; }
    }
}
