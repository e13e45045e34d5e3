/*
 * Extends the building and room models with event-grid data: location links, time zone details,
 * building hours and each room's request type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class EventGridBuildingModel : BuildingModel
    {
        public string LocationLink { get; set; }
        public string TimeZone { get; set; }
        public int OffsetMinutes { get; set; }
        /// <summary>
        /// Scans Rooms on every read, so Rooms must be assigned first. The building counts as
        /// reservable when any room's record type is Reserve, and HasRequestableRooms below does
        /// the same for Request.
        /// </summary>
        public bool HasReservableRooms
        {
            get
            {
                return Rooms.Any(r => r.RecordType == RoomRequestType.Reserve);
            }
        }
        public bool HasRequestableRooms
        {
            get
            {
                return Rooms.Any(r => r.RecordType == RoomRequestType.Request);
            }
        }
        public IEnumerable<BuildingHoursEventGridModel> BuildingHours { get; set; }
        public IEnumerable<EventGridRoomModel> Rooms { get; set; }
    }

    public class EventGridRoomModel : RoomModel
    {
        public string LocationLink { get; set; }
        public RoomRequestType RecordType { get; set; }
        public bool PromptForBillingReference { get; set; }
    }
}
