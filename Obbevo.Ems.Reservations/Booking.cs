using System;
using System.Data;
using Obbevo.Core;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Facilities;

namespace Obbevo.Ems.Reservations
{
    /// <summary>
    /// A booking of one room for one event. The web bookings derive from it.
    /// </summary>
    [Serializable]
    public class Booking
    {
        private readonly Guid _bookingGuid = Guid.NewGuid();

        public Booking()
        {
        }

        /// <summary>
        /// Identifies the booking while it is still unsaved (Id 0), e.g. in the booking cart.
        /// </summary>
        public Guid BookingGuid
        {
            get { return _bookingGuid; }
        }

        public int Id { get; set; }
        public int ReservationId { get; set; }
        public string EventName { get; set; }
        public string GroupName { get; set; }
        public bool IsHost { get; set; }
        public Room Room { get; set; }

        public int RoomId
        {
            get { return Room.Id; }
        }

        public int BuildingId
        {
            get { return Room.Building.Id; }
        }

        /// <summary>
        /// The status description; StatusType is the kind of status it is.
        /// </summary>
        public string Status { get; set; }
        public StatusType StatusType { get; set; }
        public string Setup { get; set; }
        public int SetupCount { get; set; }
        public string TimezoneAbbreviation { get; set; }
        public string RegistrationUrl { get; set; }

        /// <summary>
        /// Event times, in the building's time zone.
        /// </summary>
        public DateTime TimeEventStart { get; set; }
        public DateTime TimeEventEnd { get; set; }

        /// <summary>
        /// Reserved times (the event plus setup and teardown), in the building's time zone.
        /// </summary>
        public DateTime TimeBookingStart { get; set; }
        public DateTime TimeBookingEnd { get; set; }

        /// <summary>
        /// Reserved times in GMT.
        /// </summary>
        public DateTime GmtStart { get; set; }
        public DateTime GmtEnd { get; set; }

        /// <summary>
        /// Event times in GMT.
        /// </summary>
        public DateTime EventGmtStart { get; set; }
        public DateTime EventGmtEnd { get; set; }

        /// <summary>
        /// Event times in the web user's time zone.
        /// </summary>
        public DateTime UserEventStart { get; set; }
        public DateTime UserEventEnd { get; set; }

        public DateTime Date
        {
            get { return TimeEventStart.Date; }
        }

        /// <summary>
        /// Minutes the building's time is ahead of GMT, e.g. -300 for a building five hours behind.
        /// </summary>
        public int TimeZoneOffset
        {
            get { return (int)TimeBookingStart.Subtract(GmtStart).TotalMinutes; }
        }

        public virtual string LocationDisplay
        {
            get
            {
                return Builder.BuildLocationFromParameter(EmsParameters.DefaultLocationFormat, Room.Code, Room.Description,
                                                          Room.Building.Code, Room.Building.Description);
            }
        }

        /// <summary>
        /// Reads the booking from a row; a column the row lacks leaves its default. Reserved times
        /// default to the event times, and the user's times to the event times. The event's GMT
        /// times follow from the reserved GMT times shifted by the setup and teardown.
        /// </summary>
        public virtual void Load(DataRow details)
        {
            Id = Utilities.GetInt(Value(details, "Id"));
            ReservationId = Utilities.GetInt(Value(details, "ReservationId"));
            EventName = Convert.ToString(Value(details, "EventName"));
            GroupName = Convert.ToString(Value(details, "GroupName"));
            Status = Convert.ToString(Value(details, "Status"));
            StatusType = (StatusType)Utilities.GetInt(Value(details, "StatusTypeId"));
            Setup = Convert.ToString(Value(details, "SetupType"));
            SetupCount = Utilities.GetInt(Value(details, "SetupCount"));
            TimezoneAbbreviation = Convert.ToString(Value(details, "Timezone"));
            RegistrationUrl = Convert.ToString(Value(details, "RegistrationUrl"));
            Room = new Room(Utilities.GetInt(Value(details, "RoomId")), Convert.ToString(Value(details, "RoomCode")),
                            Convert.ToString(Value(details, "RoomDescription")), Utilities.GetInt(Value(details, "BuildingId")),
                            Convert.ToString(Value(details, "BuildingCode")), Convert.ToString(Value(details, "BuildingDescription")),
                            TimezoneAbbreviation);

            TimeEventStart = Utilities.GetDate(Value(details, "TimeEventStart"));
            TimeEventEnd = Utilities.GetDate(Value(details, "TimeEventEnd"));
            TimeBookingStart = Utilities.GetDate(Value(details, "TimeBookingStart") ?? TimeEventStart);
            TimeBookingEnd = Utilities.GetDate(Value(details, "TimeBookingEnd") ?? TimeEventEnd);
            if (details.Table.Columns.Contains("GmtStart"))
            {
                GmtStart = Utilities.GetDate(details["GmtStart"]);
                GmtEnd = Utilities.GetDate(details["GmtEnd"]);
                EventGmtStart = GmtStart.Add(TimeEventStart.Subtract(TimeBookingStart));
                EventGmtEnd = GmtEnd.Add(TimeEventEnd.Subtract(TimeBookingEnd));
            }
            UserEventStart = TimeEventStart;
            UserEventEnd = TimeEventEnd;
        }

        private static object Value(DataRow details, string column)
        {
            return details.Table.Columns.Contains(column) ? details[column] : null;
        }
    }
}
