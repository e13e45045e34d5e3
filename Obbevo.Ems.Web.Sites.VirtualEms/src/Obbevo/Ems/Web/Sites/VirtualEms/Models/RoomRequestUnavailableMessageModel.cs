/*
 * Describes one room that is unavailable for a GMT start and end: the room id and description, a
 * numeric reason with its message text, related rooms, and setup and teardown minutes.
 */
using System;
using System.Collections.Generic;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class RoomRequestUnavailableMessageModel
    {
        public DateTime GmtStart { get; set; }
        public DateTime GmtEnd { get; set; }
        public int RoomId { get; set; }
        public string RoomDescription { get; set; }
        public int UnavailableReason { get; set; }
        public string UnavailableMessage { get; set; }
        public List<RoomModel> RelatedRooms { get; set; }
        public int SetupMinutes { get; set; }
        public int TeardownMinutes { get; set; }
    }
}
