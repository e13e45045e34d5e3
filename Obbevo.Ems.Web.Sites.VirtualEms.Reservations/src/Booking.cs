/*
 * Extends the shared reservation booking with web-site data that Load copies from a database row,
 * reading most columns only when the row has them and otherwise keeping field defaults. Permission
 * flags read from that row feed AllowCancel, AllowEndNow and DisplayCheckInCheckOutButton, which
 * add checks on the booking's status, time window and kind against the current UTC time. Further
 * read-only properties format event and reserved times, setup text and a tooltip location for
 * display. ToggleCheckInStatus sends a check-in toggle to the groups database and returns a new
 * Booking loaded from the result, leaving this instance unchanged.
 */
using System;
using System.Data;
using System.Globalization;
using Obbevo.Core;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Groups;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Ems.License;
using Obbevo.Security;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
    [Serializable()]
    public class Booking : Obbevo.Ems.Reservations.Booking
    {
        /// <summary>
        /// Starts at -1 and Load never sets it, so it stays -1 until a caller assigns
        /// OriginalRoomId.
        /// </summary>
        private int _originalRoomId = -1;
        /// <summary>
        /// Raw permission flags from Load; AllowCancel and AllowEndNow combine them with time and
        /// event-kind checks before an action is offered.
        /// </summary>
        private bool _canEdit;
        private bool _canCancel;
        private bool _canEndNow;
        private bool _isPam;
        private bool _isVideoConference;
        private int _timezoneId;
        private int _changeCounter;
        private string _reservationUrl;
        private string _groupUrl;
        /// <summary>
        /// Keep these defaults ("" and -1) when the loaded row has no ItemId or ImageId column.
        /// </summary>
        private string _itemId = "";
        private int _imageId = -1;
        private bool _hideGroup;
        private string _webUser;
        private int _webUserId;
        private string _faxLabel;
        private int _statusTypeId;
        private int _groupTypeId;
        private int _roomTypeId;
        private int _groupId;
        private int _statusId;
        private int _setupTypeId;
        private int _reserveType;
        private string _phoneLabel;
        private string _eventType;
        private DateTime _firstBooking;
        private DateTime _lastBooking;

        #region Constructors
        public Booking()
        {
        }
        /// <summary>
        /// Only Id is set here; every other value stays at its default until Load is called.
        /// </summary>
        public Booking(int id)
        {
            Id = id;
        }

        #endregion
        #region Properties

        public int OriginalRoomId
        {
            get { return _originalRoomId; }
            set { _originalRoomId = value; }
        }
        /// <summary>
        /// Whether the user can edit this reservation.
        /// </summary>
        public bool CanEdit
        {
            get
            {
                return _canEdit;
            }
            set
            {
                _canEdit = value;
            }
        }

        /// <summary>
        /// Determines whether this reservation can be cancelled.
        /// </summary>
        /// <returns>True if the reervation can be cancelled, false if the reservation cannot be cancelled.</returns>
        /// <remarks>
        /// A reservation can be cancelled only if the reservation allows cancellation
        /// and the event hasn't yet ended.
        /// </remarks>
        public bool AllowCancel
        {
            get
            {
                // Cancelling is refused outright when the permission flag is off or the event end
                // differs from the booking end.
                if (!CanCancel || !TimeEventEnd.Equals(TimeBookingEnd))
                    return false;
                DateTime gmtCurrent = DateTime.Now.ToUniversalTime();
                // Example: GmtEnd 15:00 UTC allows cancelling up to and including 14:59:00, and a
                // GmtEnd of DateTime.MinValue counts as no end at all. An event of exactly one
                // minute or less is never cancellable.
                TimeSpan eventLength = TimeEventEnd.Subtract(TimeEventStart);
                // the current time must be less than or equal to the booking end time
                return gmtCurrent <=
                       (GmtEnd == DateTime.MinValue ? DateTime.MaxValue : GmtEnd.AddMinutes(-1))
                       // the event length must be greater than 1 minute
                       && eventLength.TotalMinutes > 1;
            }
        }
        public bool CanCancel
        {
            get { return _canCancel; }
            set { _canCancel = value; }
        }

        public bool AllowEndNow
        {
            get
            {
                // Besides the permission flag, PAM and video-conference bookings and bookings
                // whose event end differs from the booking end never offer End Now.
                if (!CanEndNow || IsPam || IsVideoConference || !TimeEventEnd.Equals(TimeBookingEnd))
                    return false;

                var gmtCurrent = DateTime.Now.ToUniversalTime();
                var eventLength = TimeEventEnd.Subtract(TimeEventStart);

                // Unlike AllowCancel, the booking must already have started: the window runs from
                // GmtStart through GmtEnd minus one minute, e.g. 09:00 to 09:59 UTC for a booking
                // ending at 10:00.
                return gmtCurrent >= GmtStart &&
                       gmtCurrent <= (GmtEnd == DateTime.MinValue
                                          ? DateTime.MaxValue
                                          : GmtEnd.AddMinutes(-1)) &&
                       eventLength.TotalMinutes > 1;
            }
        }

        public bool CanEndNow
        {
            // Read-only; Load fills it from the AllowEndNow column, which feeds this flag and not
            // the AllowEndNow property.
            get { return _canEndNow; }
        }

        public bool IsPam
        {
            get { return _isPam; }
        }

        public bool IsVideoConference
        {
            get { return _isVideoConference; }
        }

        public int TimeZoneId
        {
            get { return _timezoneId; }
            set { _timezoneId = value; }
        }

        /// <summary>
        /// The base class loads first, then this override adds web-site fields. Apart from
        /// StatusTypeId and the check-in columns below, each column is read only if present, so a
        /// missing column leaves the earlier value or the field default.
        /// </summary>
        public override void Load(DataRow details)
        {
            base.Load(details);
            DataColumnCollection columns = details.Table.Columns;
            // Read without a presence check, so the row must contain StatusTypeId or the DataRow
            // indexer throws.
            _statusTypeId = Utilities.GetInt(details["StatusTypeId"]);
            if (columns.Contains("EventTypeId"))
            {
                EventTypeId = Utilities.GetInt(details["EventTypeId"]);
            }
            if (columns.Contains("GroupTypeId"))
            {
                _groupTypeId = Utilities.GetInt(details["GroupTypeId"]);
            }
            if (columns.Contains("GroupId"))
            {
                _groupId = Utilities.GetInt(details["GroupId"]);
            }
            if (columns.Contains("RoomTypeId"))
            {
                _roomTypeId = Utilities.GetInt(details["RoomTypeId"]);
            }
            if (columns.Contains("StatusId"))
            {
                _statusId = Utilities.GetInt(details["StatusId"]);
            }
            if (columns.Contains("FirstBooking"))
            {
                _firstBooking = Utilities.GetDate(details["FirstBooking"]);
            }
            if (columns.Contains("LastBooking"))
            {
                _lastBooking = Utilities.GetDate(details["LastBooking"]);
            }
            if (columns.Contains("EventType"))
            {
                _eventType = details["EventType"].ToString();
            }
            if (columns.Contains("PhoneLabel"))
            {
                _phoneLabel = details["PhoneLabel"].ToString();
            }
            if (columns.Contains("FaxLabel"))
            {
                _faxLabel = details["FaxLabel"].ToString();
            }
            if (columns.Contains("HideGroup"))
            {
                _hideGroup = Utilities.GetBool(details["HideGroup"]);
            }
            if (columns.Contains("TimeZoneId"))
            {
                _timezoneId = Utilities.GetInt(details["TimezoneId"]);
            }
            if (columns.Contains("SetupTypeId"))
            {
                _setupTypeId = Utilities.GetInt(details["SetupTypeId"]);
            }
            if (columns.Contains("ReserveType"))
            {
                _reserveType = Utilities.GetInt(details["ReserveType"]);
            }
            if (columns.Contains("ReservationUrl"))
            {
                _reservationUrl = details["ReservationUrl"].ToString();
            }
            if (columns.Contains("GroupUrl"))
            {
                _groupUrl = details["GroupUrl"].ToString();
            }
            if (columns.Contains("WebUser"))
            {
                _webUser = details["WebUser"].ToString();
            }
            if (columns.Contains("WebUserId"))
            {
                _webUserId = Utilities.GetInt(details["WebUserId"]);
            }
            if (columns.Contains("ImageId"))
            {
                _imageId = Utilities.GetInt(details["ImageId"]);
            }
            if (columns.Contains("ChangeCounter"))
            {
                _changeCounter = Utilities.GetInt(details["ChangeCounter"]);
            }
            if (columns.Contains("CanEditBooking"))
            {
                _canEdit = Utilities.GetBool(details["CanEditBooking"]);
            }
            if (columns.Contains("CanCancelBooking"))
            {
                // CanCancelBooking takes precedence; CanCancel is consulted only when
                // CanCancelBooking is absent.
                _canCancel = Utilities.GetBool(details["CanCancelBooking"]);
            } else if (columns.Contains("CanCancel")){
                _canCancel = Utilities.GetBool(details["CanCancel"]);
            }
            if (columns.Contains("PamId"))
            {
                // Any non-empty text marks a PAM booking; a DBNull PamId converts to an empty
                // string and so yields false.
                _isPam = !details["PamId"].ToString().Equals(string.Empty);
            }
            if (columns.Contains("VideoConference"))
            {
                _isVideoConference = Utilities.GetBool(details["VideoConference"]);
            }
            if (columns.Contains("AllowEndNow"))
            {
                _canEndNow = Utilities.GetBool(details["AllowEndNow"]);
            }
            if(columns.Contains("RequireCancelReason"))
            {
                RequiresCancelReason = Utilities.GetBool(details["RequireCancelReason"]);
            }
            if (columns.Contains("DefaultCancelReason"))
            {
                DefaultCancelReason = Utilities.GetInt(details["DefaultCancelReason"]);
            }
            if (columns.Contains("ItemId"))
            {
                _itemId = details["ItemId"].ToString();
            }
            if (columns.Contains("TempRoomDescription"))
            {
                // Room is dereferenced here, so it must already be set by the base Load when this
                // column is present.
                Room.OverrideDescription = details["TempRoomDescription"].ToString();
            }
            if (columns.Contains("EventGmtStartTime")) {
                EventGmtStart = Utilities.GetDate(details["EventGmtStartTime"]);
            }
            if (columns.Contains("EventGmtEndTime")) {
                EventGmtEnd = Utilities.GetDate(details["EventGmtEndTime"]);
            }
            if (columns.Contains("CourseId")) {
                CourseId = Utilities.GetInt(details["CourseId"]);
            }
            if (columns.Contains("IsHost")) {
                IsHost = Utilities.GetBool(details["IsHost"]);
            }
            if (columns.Contains("RatePlanId")) {
                RatePlanId = Utilities.GetInt(details["RatePlanId"]);
            }
            if (columns.Contains("WebTemplateId")) {
                WebTemplateId = Utilities.GetInt(details["WebTemplateId"]);
            }
            if (columns.Contains("EventColor")) {
                EventColor = Utilities.GetInt(details["EventColor"]);
            }
            if (columns.Contains("RoomType")) {
                RoomType = details["RoomType"].ToString();
            }
            if (columns.Contains("FloorID")) {
                FloorID = Utilities.GetInt(details["FloorID"]);
            }
            if (columns.Contains("Floor")) {
                Floor = details["Floor"].ToString();
            }
            // RequiresCheckIn acts as a marker for the group: when it is present, CheckInMinutes
            // and CanCheckIn are read unchecked and must exist too.
            if (columns.Contains("RequiresCheckIn")) {
                RoomRequiresCheckin = Utilities.GetBool(details["RequiresCheckIn"]);
                CheckinAllowedXMinutesBeforeStart = Utilities.GetInt(details["CheckInMinutes"]);
                CanCheckIn = Utilities.GetBool(details["CanCheckIn"]);
            }
            if (columns.Contains("DRS_CheckedIn")) {
                IsCheckedIn = Utilities.GetBool(details["DRS_CheckedIn"]);
            }
            // Runs after EventGmtStartTime, so if a row carries both columns this value overwrites
            // the earlier one.
            if (columns.Contains("EventGMTStart")) {
                EventGmtStart = Utilities.GetDate(details["EventGMTStart"]);
            }
            if (columns.Contains("UserEventStart")) {
                UserEventStart = Utilities.GetDate(details["UserEventStart"]);
            }
            if (columns.Contains("UserEventEnd")) {
                UserEventEnd = Utilities.GetDate(details["UserEventEnd"]);
            }
        }

        public bool DisplayCheckInCheckOutButton(VirtualIdentity user, EmsLicense emsLicense) {
            // The user and its role check are dereferenced directly, so user must not be null.
            // Null Roles counts as not being in the allowcheckin role.
            if (IsCheckedIn || 
                (user.Roles != null && user.IsInRole(VemsRoles.allowcheckin, user.Roles)) == false || 
                CanCheckIn == false ||
                RoomRequiresCheckin == false) {
                return false;
            }
            // Only booked bookings whose end has not passed get the button.
            if (StatusType != StatusType.BookedSpace || GmtEnd < System.DateTime.UtcNow) {
                return false;
            }
            // Example: a 09:00 UTC start with 15 minutes allowed before start opens check-in at
            // 08:45, and the button stays until one minute before GmtEnd, exclusive.
            var checkinAllowAfterDateTime = GmtStart.AddMinutes(-1*CheckinAllowedXMinutesBeforeStart);
            if (IsCheckedIn == false && System.DateTime.UtcNow >= checkinAllowAfterDateTime &&
                System.DateTime.UtcNow < (GmtEnd == DateTime.MinValue ? DateTime.MaxValue : GmtEnd.AddMinutes(-1))) {
                return true;
            }
            return false;
        }
        public bool CanCheckIn { get; set; }
        public bool IsCheckedIn { get; set; }
        public bool RoomRequiresCheckin { get; set; }
        public int CheckinAllowedXMinutesBeforeStart { get; set; }
        /// <summary>
        /// These private setters are assigned only by Load in this class, so outside code sees 0
        /// until a row with the column is loaded.
        /// </summary>
        public int RatePlanId { get; private set; }
        public int WebTemplateId { get; private set; }
        public int EventColor { get; set; }
        public int CourseId { get; private set; }

        public string ItemId
        {
            get { return _itemId; }
        }

        public int ChangeCounter
        {
            get { return _changeCounter; }
            set { _changeCounter = value; }
        }

        public int ImageId
        {
            get { return _imageId; }
        }

        public string ReservationUrl
        {
            get { return _reservationUrl; }
        }

        public string GroupUrl
        {
            get { return _groupUrl; }
        }

        public bool HideGroup
        {
            get { return _hideGroup; }
            set { _hideGroup = value; }
        }

        public string WebUser
        {
            get { return _webUser; }
        }

        public int WebUserId
        {
            get { return _webUserId; }
        }

        public string FaxLabel
        {
            get { return _faxLabel; }
        }

        protected int StatusTypeId
        {
            get { return _statusTypeId; }
        }

        public int EventTypeId { get; set; }

        public int GroupTypeId
        {
            get { return _groupTypeId; }
        }

        public int RoomTypeId
        {
            get { return _roomTypeId; }
        }

        public string RoomType { get; set; }
        public int FloorID { get; set; }
        public string Floor { get; set; }
        public int GroupId
        {
            get { return _groupId; }
        }

        public int StatusId
        {
            get { return _statusId; }
        }

        public int SetupTypeId
        {
            get { return _setupTypeId; }
            set { _setupTypeId = value; }
        }

        public int ReserveType
        {
            get { return _reserveType; }
        }

        public string PhoneLabel
        {
            get { return _phoneLabel; }
        }

        
        public string EventType
        {
            get { return _eventType; }
        }

        public DateTime FirstBooking {
            get { return _firstBooking; }
        }

        public DateTime LastBooking {
            get { return _lastBooking; }
        }

        public string EventTime
        {
            get
            {
                // Uses the current culture's short time pattern for the event times, appending the
                // timezone abbreviation only when ShowTimezones is on.
                if (EmsParameters.ShowTimezones)
                    return string.Format(CultureInfo.CurrentCulture, "{0:t} - {1:t} {2}", TimeEventStart, TimeEventEnd,
                                         TimezoneAbbreviation);
                return string.Format(CultureInfo.CurrentCulture, "{0:t} - {1:t}", TimeEventStart, TimeEventEnd);
            }
        }

        public string ReservedTime
        {
            get
            {
                // Same formatting as EventTime, but over the booking start and end rather than the
                // event start and end.
                if (EmsParameters.ShowTimezones)
                    return string.Format(CultureInfo.CurrentCulture, "{0:t} - {1:t} {2}", TimeBookingStart, TimeBookingEnd, TimezoneAbbreviation);
                return string.Format(CultureInfo.CurrentCulture, "{0:t} - {1:t}", TimeBookingStart, TimeBookingEnd);
            }
        }

        public string SetupDisplay
        {
            // Produces text like "Theater (50)" from the setup name and count.
            get { return string.Format("{0} ({1})", Setup, SetupCount); }
        }

        public string ToolTipLocationDisplay
        {
            get
            {
                // The configured tooltip format decides which of the room and building codes and
                // descriptions appear; Room and Room.Building must be non-null.
                return Obbevo.Ems.Configuration.Builder.BuildLocationFromParameter(
                   EmsParameters.ToolTipLocationFormat
                   , Room.Code
                   , Room.Description
                   , Room.Building.Code
                   , Room.Building.Description);

            }
        }

        public string ConflictMessage { get; set; }

        public int BuildingHoursViolation { get; set; }
        public int CancelReasonId { get; set; }
        public String CancelReasonNotes { get; set; }
        public bool RequiresCancelReason { get; set; }
        public int DefaultCancelReason { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// Returns null when the user lacks the allowcheckin role. Otherwise it returns a fresh Booking
        /// loaded from the first result row. If no rows come back, it is an empty Booking with
        /// default values rather than null. The current instance is never updated.
        /// </summary>
        public Booking ToggleCheckInStatus(VirtualIdentity user) {
            // Unlike DisplayCheckInCheckOutButton, this passes user.Roles straight to IsInRole
            // without its own null check.
            if (user.IsInRole(VemsRoles.allowcheckin, user.Roles)) {
                // The toggle is keyed by this booking's GroupId (set by Load), BuildingId and Id,
                // with the user's id, audit name and current day passed along.
                DataTable results = GroupsDatabase.ToggleCheckinForGroup(user.UserId, user.AuditName, user.TodayForUser, GroupId, BuildingId, Id);
                // The result goes into a new instance, so callers must use the returned Booking to
                // see the updated check-in state.
                var booking = new Booking();
                if(results != null && results.Rows.Count > 0) {
                    booking.Load(results.Rows[0]);
                }
                return booking;

            }
            return null;
        }

        #endregion
    }
}
