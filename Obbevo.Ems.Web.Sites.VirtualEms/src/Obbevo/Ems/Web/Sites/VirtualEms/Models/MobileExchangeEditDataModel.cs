/*
 * Carries the editable fields of one booking (event name, type, start and end) together with the
 * PAM subject and message, a send-to-all flag and the attendee list.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Configuration;

using Obbevo.Ems.Facilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class MobileExchangeEditDataModel
    {
        public int BookingId { get; set; }
        public string EventName { get; set; }
        public int EventTypeId { get; set; }
        public DateTime EventStart { get; set; }
        public DateTime EventEnd { get; set; }
        public string PamSubject { get; set; }
        public string PamMessage { get; set; }
        public bool SendToAll { get; set; }
        public List<PamAttendee> Attendees { get; set; }

    }
}
