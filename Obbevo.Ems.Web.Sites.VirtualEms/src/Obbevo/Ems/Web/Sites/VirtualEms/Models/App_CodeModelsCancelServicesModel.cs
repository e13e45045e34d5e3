/*
 * View models for the cancel-services screen, serialized with Newtonsoft.Json. They hold a
 * reservation's service rows, the selected service order ids and a list of category filter
 * options.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Models {
  using System;
  using System.Collections.Generic;
  using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
  using Newtonsoft.Json;

  public class CancelServicesModel {
    /// <summary>
    /// Collections start empty, and ServiceCategoryId starts at -1, outside the range of positive
    /// ids.
    /// </summary>
    public CancelServicesModel() {
      this.BookingList = new List<CancelServicesBooking>();
      this.SelectedServiceOrderIds = new List<int>();
      this.ServiceCategories = new List<KeyValuePair<int, string>>();
      this.ServiceCategoryId = -1;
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
    public List<CancelServicesBooking> BookingList { get; set; }

    /// <summary>
    /// Holds service order ids that match CancelServicesBooking.ServiceOrderId, not booking ids.
    /// </summary>
    [JsonProperty("selectedServiceOrderIds")]
    public List<int> SelectedServiceOrderIds { get; set; }

    [JsonProperty("serviceCategories")]
    public List<KeyValuePair<int, string>> ServiceCategories { get; set; }

    [JsonProperty("serviceCategoryId")]
    public int ServiceCategoryId { get; set; }
  }

  /// <summary>
  /// Each row is a booking plus one service order with its own start and end times.
  /// </summary>
  public class CancelServicesBooking : BookingModel {
    public int ServiceOrderId { get; set; }

    public string TimeZone { get; set; }

    public string EventType { get; set; }

    public DateTime ServiceStartTime { get; set; }

    public DateTime ServiceEndTime { get; set; }
  }
}
