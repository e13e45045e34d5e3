using System;
using System.Data;
using Obbevo.Core;

namespace Obbevo.Ems.Facilities
{
    /// <summary>
    /// Contains information about the building open/close hours for a given date.
    /// </summary>
    public class BuildingHours
    {
        private DateTime _buildingHoursDate;
        private Boolean _closedAllDay;
        private DateTime _openTime;
        private DateTime _closeTime;

        /// <summary>
        /// Gets the date for the building hours.
        /// </summary>
        public DateTime BuildingHoursDate
        {
            get { return _buildingHoursDate; }
        }

        /// <summary>
        /// Gets a value indicating whether the building is closed all day.
        /// </summary>
        public Boolean ClosedAllDay
        {
            get { return _closedAllDay; }
        }

        /// <summary>
        /// Gets the hour the building opens.
        /// </summary>
        public DateTime OpenTime
        {
            get { return _openTime; }
        }

        /// <summary>
        /// Gets the hour the building closes.
        /// </summary>
        public DateTime CloseTime
        {
            get { return _closeTime; }
        }

        /// <summary>
        /// Gets the time/date the building opens.
        /// </summary>
        public DateTime OpenDateTime
        {
            // Combines the date part of BuildingHoursDate with the time part of OpenTime as a
            // culture-formatted string and re-parses it, so both formats must round-trip in the
            // current culture.
            get { return Utilities.GetLocalizedDate(BuildingHoursDate.ToShortDateString() + " " + OpenTime.ToShortTimeString()); }
        }

        /// <summary>
        /// Gets the time/date the building closes.
        /// </summary>
        public DateTime CloseDateTime
        {
            // Same combination for the close time; a close time earlier than the open time still
            // lands on the same date, not the next day.
            get { return Utilities.GetLocalizedDate(BuildingHoursDate.ToShortDateString() + " " + CloseTime.ToShortTimeString()); }
        }

        /// <summary>
        /// All four columns are required. ClosedAllDay is stored as-is, and the open and close
        /// times are read even when the building is closed.
        /// </summary>
        public BuildingHours(DataRow details)
        {
            if (details == null)
            {
                throw new ArgumentException(Resources.BuildingHoursRowNotNull,"details");
            }

            _buildingHoursDate = Utilities.GetDate(details["BuildingHoursDate"]);
            _closedAllDay = Utilities.GetBool(details["ClosedAllDay"]);
            _openTime = Utilities.GetDate(details["OpenTime"]);
            _closeTime = Utilities.GetDate(details["CloseTime"]);
        }
    }
}
