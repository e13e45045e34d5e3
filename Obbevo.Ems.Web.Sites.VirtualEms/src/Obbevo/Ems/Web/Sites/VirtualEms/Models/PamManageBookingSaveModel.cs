/*
 * Carries the saved fields of a booking edit: booking id, event name, type, start and end, the PAM
 * subject and message, and a send-to-all flag, without an attendee list.
 */
using System;
using System.Web;

using Obbevo.Ems.Configuration;

using Obbevo.Ems.Facilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class PamManageBookingSaveModel 
    {
        public int bookingId { get; set; }
        public string eventName { get; set; }
        public int eventTypeId { get; set; }
        public DateTime eventStart { get; set; }
        public DateTime eventEnd { get; set; }
        public string PamSubject { get; set; }
        public string PamMessage { get; set; }
        public bool SendToAll { get; set; }
    }
}
