/*
 * Groups the fields of one room request to be saved: a list of dates sharing a single Start and
 * End time, the event name and type, building and room, setup type and count, and the group and
 * contact details with phone, fax and email.
 */
using System;
using System.Collections.Generic;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class ClassicRequestSaveModel
    {
        public List<DateTime> Dates { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string EventName { get; set; }
        public int EventTypeId { get; set; }
        public int BuildingId { get; set; }
        public int RoomId { get; set; }
        public int SetupTypeId { get; set; }
        public int SetupCount { get; set; }
        public string GroupName { get; set; }
        public string ContactName { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string EmailAddress { get; set; }
    }
}
