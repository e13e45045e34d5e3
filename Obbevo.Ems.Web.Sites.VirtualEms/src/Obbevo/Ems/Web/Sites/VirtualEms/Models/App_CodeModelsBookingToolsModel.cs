/*
 * View models for a booking tools screen, serialized with Newtonsoft.Json under camelCase names.
 * BookingToolsModel carries a reservation's bookings and the selected ids. It also holds option
 * lists for date and time changes, the mode and amount picked for each, specific dates and times,
 * and the available time zones. BookingToolsBooking adds a time zone, result text and a changed
 * flag to BookingModel.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
  using System;
  using System.Collections.Generic;
  using System.Web;
  using Newtonsoft.Json;

  public class BookingToolsModel
  {
    /// <summary>
    /// Lists start empty. SpecificDate is not nullable, so DateTime.MinValue stands for no date,
    /// and both amount fields start at 1 rather than 0.
    /// </summary>
    public BookingToolsModel()
    {
      this.BookingList = new List<BookingToolsBooking>();
      this.SelectedBookingIds = new List<int>();
      this.DateOptions = new List<KeyValuePair<int, string>>();
      this.TimeOptions = new List<KeyValuePair<int, string>>();
      this.SpecificDate = DateTime.MinValue;
      this.HourMinuteOptions = new List<KeyValuePair<int, string>>();
      this.TimeZones = new List<TimeZoneModel>();
      this.NumberOfDays = 1;
      this.NumberOfHoursOrMinutes = 1;
    }

    [JsonProperty("reservationId")]
    public int ReservationId { get; set; }

    [JsonProperty("processTemplateId")]
    public int ProcessTemplateId { get; set; }

    [JsonProperty("eventName")]
    public string EventName { get; set; }

    [JsonProperty("breadcrumbLink")]
    public string BreadcrumbLink { get; set; }

    [JsonProperty("bookingList")]
    public List<BookingToolsBooking> BookingList { get; set; }

    [JsonProperty("selectedBookingIds")]
    public List<int> SelectedBookingIds { get; set; }

    [JsonProperty("dateOptions")]
    public List<KeyValuePair<int, string>> DateOptions { get; set; }

    [JsonProperty("timeOptions")]
    public List<KeyValuePair<int, string>> TimeOptions { get; set; }

    /// <summary>
    /// Mode codes default to 0, and nothing in this model limits their range.
    /// </summary>
    [JsonProperty("dateChangeMode")]
    public int DateChangeMode { get; set; }

    [JsonProperty("timeChangeMode")]
    public int TimeChangeMode { get; set; }

    [JsonProperty("numberOfDays")]
    public int NumberOfDays { get; set; }

    [JsonProperty("specificDate")]
    public DateTime SpecificDate { get; set; }

    [JsonProperty("hourMinuteOptions")]
    public List<KeyValuePair<int, string>> HourMinuteOptions { get; set; }

    [JsonProperty("hoursOrMinutes")]
    public int HoursOrMinutes { get; set; }

    [JsonProperty("numberOfHoursOrMinutes")]
    public int NumberOfHoursOrMinutes { get; set; }

    /// <summary>
    /// Nullable, unlike SpecificDate, so an unset time serializes as null instead of a sentinel
    /// date.
    /// </summary>
    [JsonProperty("specificStartTime")]
    public DateTime? SpecificStartTime { get; set; }

    [JsonProperty("specificEndTime")]
    public DateTime? SpecificEndTime { get; set; }

    [JsonProperty("timeZones")]
    public List<TimeZoneModel> TimeZones { get; set; }

    /// <summary>
    /// Defaults to 0, and nothing here ties it to an entry in TimeZones.
    /// </summary>
    [JsonProperty("timeZoneId")]
    public int TimeZoneId { get; set; }

  }

  /// <summary>
  /// Its own properties have no JsonProperty names, so by default they serialize under their C#
  /// names.
  /// </summary>
  public class BookingToolsBooking : BookingModel
  {
    public string TimeZone { get; set; }
    public string Results { get; set; }
    public bool Changed { get; set; }
  }
}
