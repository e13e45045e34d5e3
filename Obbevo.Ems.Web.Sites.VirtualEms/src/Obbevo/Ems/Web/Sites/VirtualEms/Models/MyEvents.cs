/*
 * Shapes the data behind a user's events page for JSON transfer: reservation and booking lists
 * with paging and sorting state, monthly booking groups, special dates and time zone text.
 * JsonProperty gives the serialized properties explicit camel-case names. ReservationList and
 * BookingList share paging fields from EventList and both emit their items under the same key.
 * Reservation and booking summaries share event fields from EventSummary.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Obbevo.Ems.Configuration;
using Newtonsoft.Json;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class MyEventsModel
    {
        

        /// <summary>
        /// Creates every list and dictionary up front, so a fresh model serializes with empty
        /// collections rather than nulls. Search texts, cancel reasons and time zone strings stay
        /// null until set.
        /// </summary>
        public MyEventsModel()
        {
            // Past reservations default to descending sort, so the newest come first. Current
            // reservations keep SortDescending false.
            PastReservations = new ReservationList { SortDescending = true };
            CurrentReservations = new ReservationList();
            DailyBookings = new BookingList();
            MonthlyBookings = new Dictionary<string, BookingList>();
            SpecialDateList = new Dictionary<string, List<HolidayModel>>();
            UserBuildingIdList = new List<int>();
            // The group column setting is copied from EmsParameters once, at construction.
            ShowGroupColumn = EmsParameters.BrowseReservationShowGroup;
            // DateTime.Today is the server's local date at midnight.
            BookingListDate = DateTime.Today;
        }
        [JsonProperty("showCancelledEvents")]
        public bool ShowCancelledEvents { get; set; }
        [JsonProperty("showGroupColumn")]
        public bool ShowGroupColumn { get; set; }
        [JsonProperty("pastReservations")]
        public ReservationList PastReservations { get; set; }
        [JsonProperty("currentReservations")]
        public ReservationList CurrentReservations { get; set; }
        [JsonProperty("dailyBookings")]
        public BookingList DailyBookings { get; set; }
        [JsonProperty("monthlyBookings")]
        public Dictionary<string, BookingList> MonthlyBookings { get; set; }
        [JsonProperty("specialDateList")]
        public Dictionary<string, List<HolidayModel>> SpecialDateList { get; set; }
        [JsonProperty("userBuildingIdList")]
        public List<int> UserBuildingIdList { get; set; }
        [JsonProperty("reservationSearchText")]
        public string ReservationSearchText { get; set; }
        [JsonProperty("bookingSearchText")]
        public string BookingSearchText { get; set; }
        [JsonProperty("bookingListDate")]
        public DateTime BookingListDate { get; set; }
        [JsonProperty("cancelReasons")]
        public List<CancelReason> CancelReasons { get; set; }
        [JsonProperty("userTimeZone")]
        public string UserTimeZone { get; set; }
        [JsonProperty("userTimeZoneAbbr")]
        public string UserTimeZoneAbbr { get; set; }
        
    }

    public class ReservationList : EventList
    {
        [JsonProperty("eventList")]
        public List<ReservationSummary> EventList { get; set; }
    }

    public class BookingList : EventList
    {
        /// <summary>
        /// Uses the same JSON key as ReservationList.EventList, so client code reads the items of
        /// either list from eventList.
        /// </summary>
        [JsonProperty("eventList")]
        public List<BookingSummary> EventList { get; set; }
    }

    public abstract class EventList
    {
        /// <summary>
        /// PageSize starts at 15 and PageIndex at 0, so an untouched list describes the first page
        /// of 15 items.
        /// </summary>
        public EventList()
        {
            PageSize = 15;
        }
        [JsonProperty("pageIndex")]
        public int PageIndex { get; set; }
        [JsonProperty("pageSize")]
        public int PageSize { get; set; }
        [JsonProperty("pageCount")]
        public int PageCount { get; set; }
        /// <summary>
        /// PageCount and EventCount are not derived from each other or from PageSize here. Whoever
        /// fills the list sets both.
        /// </summary>
        [JsonProperty("eventCount")]
        public int EventCount { get; set; }
        [JsonProperty("sortProperty")]
        public string SortProperty { get; set; }
        [JsonProperty("sortDescending")]
        public bool SortDescending { get; set; }
    }

    public class ReservationSummary : EventSummary
    {
        [JsonProperty("bookingCount")]
        public int BookingCount { get; set; }
        [JsonProperty("roomCount")]
        public int RoomCount { get; set; }
    }

    public class BookingSummary : EventSummary
    {
        [JsonProperty("reservationId")]
        public int ReservationId { get; set; }
        [JsonProperty("canCheckIn")]
        public bool CanCheckIn { get; set; }
        [JsonProperty("canCancel")]
        public bool CanCancel { get; set; }
        [JsonProperty("requireCancelReason")]
        public bool RequireCancelReason { get; set; }
        [JsonProperty("defaultCancelReason")]
        public int DefaultCancelReason { get; set; }
        [JsonProperty("canEndNow")]
        public bool CanEndNow { get; set; }
        [JsonProperty("timeZoneAbbr")]
        public string TimeZoneAbbr { get; set; }
        [JsonProperty("videoConferenceHost")]
        public bool VideoConferenceHost { get; set; }
        [JsonProperty("occurrenceCount")]
        public int OccurrenceCount { get; set; }
        /// <summary>
        /// Has no JsonProperty attribute, so unlike its neighbors its serialized name follows the
        /// serializer's default naming.
        /// </summary>
        public bool CheckedIn { get; set; }
    }

    public abstract class EventSummary
    {
        /// <summary>
        /// Start defaults to DateTime.MinValue and End to DateTime.MaxValue, so a summary whose
        /// times were never set spans the full DateTime range.
        /// </summary>
        public EventSummary() {
            Start = System.DateTime.MinValue;
            End = System.DateTime.MaxValue;
        }
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("groupId")]
        public int GroupId { get; set; }
        [JsonProperty("groupName")]
        public string GroupName { get; set; }
        [JsonProperty("attendees")]
        public int Attendees { get; set; }
        [JsonProperty("statusId")]
        public int StatusId { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
        [JsonProperty("roomId")]
        public int RoomId { get; set; }
        [JsonProperty("buildingId")]
        public int BuildingId { get; set; }
        [JsonProperty("locationLink")]
        public string LocationLink { get; set; }
        [JsonProperty("editLink")]
        public string EditLink { get; set; }
        [JsonProperty("hasServices")]
        public bool HasServices { get; set; }
        [JsonProperty("webUserIsOwner")]
        public bool WebUserIsOwner { get; set; }
        [JsonProperty("start")]
        public System.DateTime Start { get; set; }
        [JsonProperty("end")]
        public System.DateTime End { get; set; }
        [JsonProperty("userStart")]
        public System.DateTime UserStart { get; set; }
        [JsonProperty("userEnd")]
        public System.DateTime UserEnd { get; set; }
        [JsonProperty("inPast")]
        public bool InPast { get; set; }
    }
}
