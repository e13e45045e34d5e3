/*
 * Holds the view models that carry reservation and booking data into the site's pages. One is a
 * details-page model that gathers a list of bookings and cancel reasons, and the others are
 * booking projections built on a shared base of ids and local times. Most members are plain
 * properties. The few computed ones read site settings from EmsParameters each time they are read,
 * so a settings change alters the output of instances that already exist. BookGridBookings turns
 * booking and event times into minute offsets and widths for grid bars.
 * ReservationSummaryBookingModel builds its location text and an encrypted link from its own
 * fields.
 */
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Reservations;
using Obbevo.Web.Core;
using Resources;
using System;
using System.Collections.Generic;
using System.Web;
using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    /// Data for the booking details view. Its lists start empty so the view can enumerate them
    /// without null checks.
    /// </summary>
    public class BookingDetailsModel
    {
        public BookingDetailsModel()
        {
            BookingFieldData = new List<FieldData>();
            Bookings = new List<BookingModel>();
            CancelReasons = new List<CancelReason>();
        }

        public List<FieldData> BookingFieldData { get; set; }
        public List<BookingModel> Bookings { get; set; }
        public int ReservationId { get; set; }
        public int BookingId { get; set; }
        public int GroupId { get; set; }
        public int BuildingId { get; set; }
        public string EventName { get; set; }
        /// <summary>
        /// Only the start has a GMT counterpart on this model. The end is held only in local time.
        /// </summary>
        public DateTime EventStart { get; set; }
        public DateTime EventEnd { get; set; }
        public DateTime EventGmtStart { get; set; }
        public int TemplateId { get; set; }
        public bool ShowICS { get; set; }
        public bool ShowLocation { get; set; }
        public bool ShowGroupName { get; set; }
        public bool UserCanViewLocations { get; set; }
        public bool UserCanViewDetails { get; set; }
        public string Location { get; set; }
        public string ReservationSummaryLink { get; set; }
        public string EditBookingLink { get; set; }
        public string ShareLink { get; set; }
        public string ShareTitle { get; set; }
        public bool HasServices { get; set; }
        public bool IsExchange { get; set; }
        public bool MultiLocationPAM { get; set; }
        public bool IsVideoConference { get; set; }
        public bool IsHost { get; set; }
        public int OccurrenceCount { get; set; }
        public bool ShowHelpTextRecord { get; set; }
        public string UnableToEditMessage { get; set; }
        public bool IsCheckedIn { get; set; }
        public bool ShowCheckinButton { get; set; }
        /// <summary>
        /// These mirror the identically named flags on BookingModel, and nothing here copies them
        /// across, so whoever fills the model must set both levels.
        /// </summary>
        public bool AllowCancel { get; set; }
        public bool RequiresCancelReason { get; set; }
        /// <summary>
        /// Not given a starting value, so it is 0 when unset, unlike the -1 that
        /// CancelBookingsModel uses for no default.
        /// </summary>
        public int DefaultCancelReason { get; set; }
        public bool AllowEndNow { get; set; }

        public List<CancelReason> CancelReasons { get; set; }
    }

    /// <summary>
    /// A label/value pair. The constructor is its only constructor, so both values must be
    /// supplied.
    /// </summary>
    public class FieldData
    {
        /// <summary>
        /// Either argument may be null and is stored as given.
        /// </summary>
        public FieldData(string field, string value)
        {
            Field = field;
            Value = value;
        }
        public string Field { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Fields common to every booking projection. EventStart/EventEnd are the event times.
    /// TimeBookingStart/TimeBookingEnd also take in setup and teardown.
    /// </summary>
    public class BookingBaseModel
    {
        public int Id { get; set; }
        public int ReservationId { get; set; }
        public int RoomId { get; set; }
        public int BuildingId { get; set; }
        /// <summary>
        /// Held as text rather than a DateTime, so it carries whatever format the filler chose and
        /// is never parsed here.
        /// </summary>
        public string Date { get; set; }
        public DateTime EventStart { get; set; }
        public DateTime EventEnd { get; set; }
        public DateTime TimeBookingStart { get; set; }
        public DateTime TimeBookingEnd { get; set; }
    }

    /// <summary>
    /// Room-request projection that adds GMT times, group and billing data, the setup choice and
    /// the room's capacity range to the base fields.
    /// </summary>
    public class RoomRequestBookingModel : BookingBaseModel
    {
        public DateTime GmtStart { get; set; }
        public DateTime GmtEnd { get; set; }
        public string EventName { get; set; }                
        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public int TimeZoneId { get; set; }
        public string BillingReference { get; set; }
        public string PONumber { get; set; }
        public int SetupCount { get; set; }
        public int SetupTypeId { get; set; }
        public int EventTypeId { get; set; }
        public string RoomCode { get; set; }
        public string RoomDescription { get; set; }
        public string BuildingCode { get; set; }
        public string BuildingDescription { get; set; }
        public int MinCapacity { get; set; }
        public int Capacity { get; set; }

    }

    /// <summary>
    /// Full booking projection that combines display strings, permission flags, check-in and cancel
    /// settings, and both user-local and GMT times.
    /// </summary>
    public class BookingModel : BookingBaseModel
    {
        public int InternalId { get; set; }
        public int EventCount { get; set; }
        public DateTime GmtStart { get; set; }
        public DateTime GmtEnd { get; set; }
        public string EventName { get; set; }
        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public string Location { get; set; }
        public string Building { get; set; }
        /// <summary>
        /// This declaration hides BookingBaseModel.BuildingId. Code typed as the base class reads a
        /// different property.
        /// </summary>
        public int BuildingId { get; set; }
        public string Room { get; set; }
        public int RoomTypeId { get; set; }
        public string RoomType { get; set; }
        public string RoomCode { get; set; }
        public int FloorID { get; set; }
        public string Floor { get; set; }
        public int ImageHeight { get; set; }
        public int ImageWidth { get; set; }
        public string RoomOverrideDescription { get; set; }
        public bool ShowFloorMap { get; set; }
        public string Setup { get; set; }
        public bool VideoConferenceHost { get; set; }
        public bool ChangeHost { get; set; }
        public string EventTime { get; set; }
        public int ReserveType { get; set; }
        /// <summary>
        /// StatusType holds the enum and StatusTypeId holds an int, and nothing here keeps them in
        /// step.
        /// </summary>
        public StatusType StatusType { get; set; }
        public string Status { get; set; }
        public int StatusId { get; set; }
        public int StatusTypeId { get; set; }
        public int ImageId { get; set; }
        public bool IsCheckedIn { get; set; }
        public bool CanCheckIn { get; set; }
        public bool ShowCheckinButton { get; set; }
        public bool RequiresCheckIn { get; set; }
        public int CheckInMinutes { get; set; }
        public bool AllowCancel { get; set; }
        public bool AllowCancelPamInstance { get; set; }
        public bool RequiresCancelReason { get; set; }
        public int DefaultCancelReason { get; set; }
        public bool AllowEndNow { get; set; }
        public bool AllowEdit { get; set; }
        public string EditBtnAltText { get; set; }
        public string EditBtnFunctionType { get; set; }
        public string EditBtnFunctionValue { get; set; }
        public bool ShowAddServices { get; set; }
        public bool HasServices { get; set; }
        public string AddServicesFunctionValue { get; set; }
        public string ReservationSummaryUrl { get; set; }
        public string EventLink { get; set; }
        public string LocationLink { get; set; }
        public int TotalNumberOfBookings { get; set; }
        public bool WebUserIsOwner { get; set; }
        public bool IsHoliday { get; set; }
        public bool IsAllDayEvent { get; set; }
        public string TimezoneAbbreviation { get; set; }
        public int OccurrenceCount { get; set; }
        /// <summary>
        /// With the base EventStart/EventEnd, this gives three pairs of event times. None is
        /// derived from another here, so each pair must be set by the filler.
        /// </summary>
        public DateTime UserEventStart { get; set; }
        public DateTime UserEventEnd { get; set; }
        public DateTime EventGmtStart { get; set; }
        public DateTime EventGmtEnd { get; set; }
    }

    /// <summary>
    /// A single bar on the booking grid. Positions and widths are whole minutes, measured from
    /// midnight of the booking's date.
    /// </summary>
    public class BookGridBookings : BookingBaseModel
    {
        public int BookingInRoomId { get; set; }
        /// <summary>
        /// The GMT times are stored independently of the local times on the base, and no property
        /// here converts between them.
        /// </summary>
        public DateTime BookingGMTStart { get; set; }
        public DateTime BookingGMTEnd { get; set; }
        public DateTime EventGMTStart { get; set; }
        public DateTime EventGMTEnd { get; set; }
        public string GroupName { get; set; }
        public string EventName { get; set; }
        public bool DisplayDetails { get; set; }
        public int WebUserId { get; set; }
        public bool WebUserIsOwner { get; set; }
        public bool IsHost { get; set; }
        /// <summary>
        /// Private bookings always show the configured private label. Otherwise the text follows
        /// the bar-text setting. A setting other than Event or GroupName gives an empty string.
        /// </summary>
        public string DisplayText
        {
            get
            {
                // Checked before the bar-text setting, so a booking without details never shows
                // its event or group name, whatever that setting is.
                if (!DisplayDetails)
                {
                    return EmsParameters.PrivateLabel;
                }
                // The setting is read on every get, so bars follow a settings change without
                // rebuilding the model.
                switch (EmsParameters.BookDisplayTextForBar)
                {
                    case Configuration.ReservationBookBarText.EventName:
                        return EventName;
                    case Configuration.ReservationBookBarText.GroupName:
                        return GroupName;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Minutes since midnight. For example, 13:45 gives 13*60+45 = 825. Seconds are dropped.
        /// </summary>
        public int StartPosition
        {
            get
            {
                // Only the time of day is used and the date part of TimeBookingStart is ignored,
                // so the result always lies between 0 and 1439.
                return TimeBookingStart.Hour * 60 + TimeBookingStart.Minute;
            }
        }
        /// <summary>
        /// Setup is drawn only when setup/teardown display is on. For example, booking 9:00 and
        /// event 9:30 gives 30.
        /// </summary>
        public int SetupWidth
        {
            get
            {
                if (EmsParameters.BookShowSetupTearDown)
                {
                    // TotalMinutes is a double. For a booking at 9:00 and an event at 9:30:45 it
                    // is 30.75, and the cast truncates it to 30.
                    return (int)(EventStart - TimeBookingStart).TotalMinutes;
                }
                // With the setting off, EventWidth covers the setup span instead, so StartPosition
                // plus EventWidth still reaches the booking end.
                return 0;
            }
        }
        /// <summary>
        /// When setup is shown, the bar covers only the event. Otherwise it covers the whole
        /// booking. Partial minutes are truncated by the int cast.
        /// </summary>
        public int EventWidth
        {
            get
            {
                if (EmsParameters.BookShowSetupTearDown)
                {
                    // Setup, event and teardown widths then add up to the booking span. For
                    // example, a booking from 9:00 to 11:15 with the event from 9:30 to 11:00
                    // gives 30 + 90 + 15 = 135.
                    return (int)(EventEnd - EventStart).TotalMinutes;
                }
                // The same 9:00 to 11:15 booking gives one bar of 135 minutes, even though the
                // event itself is only 90.
                return (int)(TimeBookingEnd - TimeBookingStart).TotalMinutes;
            }
        }
        /// <summary>
        /// For example, event end 11:00 and booking end 11:15 gives 15. It is 0 when setup/teardown
        /// display is off.
        /// </summary>
        public int TeardownWidth
        {
            get
            {
                if (EmsParameters.BookShowSetupTearDown)
                {
                    // Measured from the event end, so this is the span after the event that still
                    // lies inside the booking.
                    return (int)(TimeBookingEnd - EventEnd).TotalMinutes;
                }
                return 0;
            }
        }

        /// <summary>
        /// Null means the permission has not been worked out, which is distinct from false.
        /// </summary>
        public bool? CanEdit { get; set; }
        /// <summary>
        /// Uses the same three states as CanEdit, with null meaning not yet decided.
        /// </summary>
        public bool? CanCancel { get; set; }
    }

    public class ReservationSummaryBookingModel : BookingBaseModel
    {
        /// <summary>
        /// Only Occurrences and SetupTypes are created empty. Services stays null until assigned.
        /// </summary>
        public ReservationSummaryBookingModel()
        {
            Occurrences = new List<ReservationSummaryBookingModel>();
            SetupTypes = new List<BaseItemModel>();
        }
        public string EventName { get; set; }
        public string TimeZoneAbbreviation { get; set; }
        public DateTime GmtStartTime { get; set; }
        public DateTime GmtEndTime { get; set; }
        public DateTime EventGmtStart { get; set; }
        public string RoomCode { get; set; }
        public string RoomDescription { get; set; }
        public string BuildingCode { get; set; }
        public string BuildingDescription { get; set; }
        public bool PromptForBillingReference { get; set; }
        /// <summary>
        /// Formatted as "building - room". Each part uses code or description according to its own
        /// display setting.
        /// </summary>
        public string Location { get
            {
                // Each display setting is read on every get, and any value other than Code selects
                // the description.
                var room = EmsParameters.DefaultRoomDisplay == RoomDisplay.Code ? RoomCode : RoomDescription;
                var building = EmsParameters.DefaultBuildingDisplay == BuildingDisplay.Code ? BuildingCode : BuildingDescription;
                // string.Format writes a null argument as empty text. Building "Main" and room
                // "101" give "Main - 101", and a null building with the same room gives " - 101".
                return string.Format("{0} - {1}", building, room);
            }
        }
        /// <summary>
        /// The RoomId goes into an encrypted query string, so the link holds no plain room id.
        /// </summary>
        public string LocationLink
        {
            get
            {
                // A new SecureQueryString is built on each read, so the link is produced afresh
                // every time rather than cached.
                var querystring = new SecureQueryString();
                querystring["RoomId"] = RoomId.ToString();
                // The relative URL has no leading slash, so the browser resolves it against the
                // directory of the current page.
                return "LocationDetails.aspx?" + querystring.EncryptedString;
            }
        }
        public int CanViewRoom { get; set; }
        public int SetupCount { get; set; }
        public string SetupType { get; set; }
        public int SetupTypeId { get; set; }
        /// <summary>
        /// Declared as IEnumerable but started as a List by the constructor. Any sequence can be
        /// assigned later.
        /// </summary>
        public IEnumerable<BaseItemModel> SetupTypes { get; set; }
        public int MinCapacity { get; set; }
        public int Capacity { get; set; }
        public bool IsHost { get; set; }
        public bool VideoConference { get; set; }
        public string Status { get; set; }
        public int StatusTypeId { get; set; }
        public string EditUrl { get; set; }
        public string EditServicesUrl { get; set; }
        public bool HasServices { get; set; }
        public bool ShowAddServices { get; set; }
        public bool CanEditBooking { get; set; }
        public bool CanCancelBooking { get; set; }
        public bool CanCheckIn { get; set; }
        public bool InPast { get; set; }
        public bool IsConflict { get; set; }
        public bool IsExchange { get; set; }
        public bool ExchangeChild { get; set; }
        public int VCUniqueId { get; set; }
        /// <summary>
        /// Each occurrence is itself a ReservationSummaryBookingModel whose constructor gives it an
        /// empty Occurrences list. Nesting can go deeper, but it starts empty.
        /// </summary>
        public IEnumerable<ReservationSummaryBookingModel> Occurrences { get; set; }
        /// <summary>
        /// Set separately and not computed from Occurrences, so the two can differ.
        /// </summary>
        public int OccurrenceCount { get; set; }
        public IEnumerable<string> Services { get; set; }
    }

    /// <summary>
    /// The lowercase names match the keys the client schedule control expects.
    /// </summary>
    public class BookingScheduleModel
    {
        public String text { get; set; }
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        public String bookingType { get; set; }
    }

    /// <summary>
    /// One selectable reason. Its Id is the value that DefaultCancelReasonId on CancelBookingsModel
    /// and DefaultCancelReason on the details model are compared against.
    /// </summary>
    public class CancelReason
    {
        public int Id { get; set; }
        public string Reason { get; set; }
        public bool RequireNotes { get; set; }
    }
}
