/*
 * Holds one web request row as read-only fields that only Load can set. Load copies named columns
 * from a DataRow, converting numbers and dates through Utilities and strings through ToString.
 * EventTime combines the start and end into one time range for display. Until Load runs, strings
 * are null and numbers zero.
 */
using System;
using System.Data;
using System.Linq;
using Obbevo.Core;
using System.Globalization;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
    public class WebRequest
    {
        public WebRequest()
        {
        }

        /// <summary>
        /// Populates the WebRequest with data from the specified
        /// DataRow.
        /// </summary>
        /// <param name="details">A DataRow containing the web request</param>
        public void Load(DataRow details)
        {
            // A null row is rejected with a plain Exception rather than ArgumentNullException,
            // which matters to callers catching by type.
            if (details == null)
                throw new Exception("Something bad happened....You can't load the webrequest object with a null DataRow");

            // Every column below is required: the DataRow indexer throws ArgumentException for any
            // missing name, partway through the load, leaving earlier fields already overwritten.
            this._id = Utilities.GetInt(details["WebRequestId"]);
            this._dateRequested = Utilities.GetDate(details["DateRequested"]);
            this._startTime = Utilities.GetDate(details["StartTime"]);
            this._endTime = Utilities.GetDate(details["EndTime"]);
            // ToString turns a DBNull value into an empty string, so these text fields are never
            // null after a load.
            this._eventName = details["EventName"].ToString();
            this._eventType = details["EventType"].ToString();
            this._groupName = details["GroupName"].ToString();
            this._contactName = details["ContactName"].ToString();
            this._contactPhone = details["ContactPhone"].ToString();
            this._contactFax = details["ContactFax"].ToString();
            this._contactEmail = details["ContactEmail"].ToString();
            // Several column names differ from the property names: Room feeds RoomDisplay,
            // Building feeds BuildingDisplay, StatusDescription feeds Status and ResNotes feeds
            // Notes.
            this._roomDisplay = details["Room"].ToString();
            this._roomId = Utilities.GetInt(details["RoomId"]);
            this._buildingDisplay = details["Building"].ToString();
            this._buildingId = Utilities.GetInt(details["BuildingId"]);
            this._setupCount = Utilities.GetInt(details["SetupCount"]);
            this._status = details["StatusDescription"].ToString();
            this._notes = details["ResNotes"].ToString();
            this._changeCounter = Utilities.GetInt(details["ChangeCounter"]);
            this._statusId = Utilities.GetInt(details["StatusId"]);
        }

        #region Data Members

        private int _statusId;

        public int StatusId
        {
            get { return _statusId; }
        }

        private int _changeCounter;

        public int ChangeCounter
        {
            get { return _changeCounter; }
        }

        private int _id;

        public int Id
        {
            get { return _id; }
        }

        private DateTime _dateRequested;

        public DateTime DateRequested
        {
            get { return _dateRequested; }
        }

        private DateTime _startTime;

        public DateTime StartTime
        {
            get { return _startTime; }
        }

        private DateTime _endTime;

        public DateTime EndTime
        {
            get { return _endTime; }
        }

        private string _eventName;

        public string EventName
        {
            get { return _eventName; }
        }

        private string _eventType;

        public string EventType
        {
            get { return _eventType; }
        }

        private string _groupName;

        public string GroupName
        {
            get { return _groupName; }
        }

        private string _contactName;

        public string ContactName
        {
            get { return _contactName; }
        }

        private string _contactFax;

        public string ContactFax
        {
            get { return _contactFax; }
        }

        private string _contactPhone;

        public string ContactPhone
        {
            get { return _contactPhone; }
        }

        private string _contactEmail;

        public string ContactEmail
        {
            get { return _contactEmail; }
        }

        private string _roomDisplay;

        public string RoomDisplay
        {
            get { return _roomDisplay; }
        }

        private string _buildingDisplay;

        public string BuildingDisplay
        {
            get { return _buildingDisplay; }
        }

        private int _roomId;

        public int RoomId
        {
            get { return _roomId; }
        }

        private int _buildingId;

        public int BuildingId
        {
            get { return _buildingId; }
        }

        private int _setupCount;

        public int SetupCount
        {
            get { return _setupCount; }
        }

        private string _status;

        public string Status
        {
            get { return _status; }
        }

        private string _notes;

        public string Notes
        {
            get { return _notes; }
        }

        public string EventTime
        {
            // Both ends use the "t" short time pattern of the current culture, so under en-US a
            // nine to half past ten request shows "9:00 AM - 10:30 AM"; the dates are dropped, so
            // a request spanning days shows only the two times.
            get { return string.Format(CultureInfo.CurrentCulture, "{0:t} - {1:t}", this.StartTime, this.EndTime); }
        }
        #endregion
    }
}
