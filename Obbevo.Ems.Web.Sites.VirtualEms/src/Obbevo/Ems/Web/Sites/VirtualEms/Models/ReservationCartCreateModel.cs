/*
 * Describes one room booking to add to a reservation cart: its date, room, start and end with a
 * time zone, GMT start and end, setup count and type, room and record type codes, a temporary room
 * description and a host flag.
 */
using System;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class ReservationCartCreateModel
    {
        public DateTime Date { get; set; }

        public int RoomId { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public int TimeZoneId { get; set; }

        public int SetupCount { get; set; }

        public int SetupTypeId { get; set; }

        public int RoomType { get; set; }

        public int RecordType { get; set; }

        public string TempRoomDescription { get; set; }

        public bool IsHost { get; set; }

        public DateTime GmtStart { get; set; }

        public DateTime GmtEnd { get; set; }
    }
}
