/*
 * View models for the add-services screen, serialized with Newtonsoft.Json under camelCase names.
 * AddServicesModel gathers one reservation's bookings, both full and filtered, along with the
 * chosen booking ids, the service catalogue and orders, billing fields with their visibility
 * flags, and a page mode. AddServicesBooking rows extend BookingModel with time zone, event type,
 * available resources and per-row results. BookingResourceRelation links one booking id to one
 * resource id.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
  using System;
  using System.Collections.Generic;
  using System.Web;
  using Newtonsoft.Json;
  using ServiceOrders;

  public class AddServicesModel
  {
    /// <summary>
    /// Every collection starts empty rather than null, so serialized output carries empty arrays
    /// and callers can add items without null checks. The page starts in ServiceSelection mode.
    /// </summary>
    public AddServicesModel()
    {
      this.BookingList = new List<AddServicesBooking>();
      this.FilteredBookingList = new List<AddServicesBooking>();
      this.SelectedBookingIds = new List<int>();
      this.Services = new CategoryServicesModel();
      this.ServiceOrders = new ServiceOrdersCollection();
      this.PageMode = AddServicesPageModes.ServiceSelection;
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
    public List<AddServicesBooking> BookingList { get; set; }

    [JsonProperty("filteredBookingList")]
    public List<AddServicesBooking> FilteredBookingList { get; set; }

    [JsonProperty("selectedBookingIds")]
    public List<int> SelectedBookingIds { get; set; }

    [JsonProperty("services")]
    public CategoryServicesModel Services { get; set; }

    [JsonProperty("serviceOrders")]
    public ServiceOrdersCollection ServiceOrders { get; set; }

    [JsonProperty("billingReference")]
    public string BillingReference { get; set; }

    [JsonProperty("poNumber")]
    public string PoNumber { get; set; }

    [JsonProperty("showBillingReference")]
    public bool ShowBillingReference { get; set; }

    [JsonProperty("showPoNumber")]
    public bool ShowPoNumber { get; set; }

    [JsonProperty("showBillingReferenceLookup")]
    public bool ShowBillingReferenceLookup { get; set; }

    [JsonProperty("showPoNumberLookup")]
    public bool ShowPoNumberLookup { get; set; }

    [JsonProperty("pageMode")]
    public AddServicesPageModes PageMode { get; set; }

    [JsonProperty("defaultStartTime")]
    public DateTime DefaultStartTime { get; set; }

    [JsonProperty("defaultEndTime")]
    public DateTime DefaultEndTime { get; set; }
  }

  /// <summary>
  /// Its own properties carry no JsonProperty names, so by default Newtonsoft writes them under
  /// their C# names rather than camelCase.
  /// </summary>
  public class AddServicesBooking : BookingModel
  {
    public string TimeZone { get; set; }
    public string EventType { get; set; }
    public List<int> AvailableResources { get; set; }
    public string Results { get; set; }
    public bool Changed { get; set; }
  }


  /// <summary>
  /// One booking-to-resource link, serialized as bookingId and resourceId.
  /// </summary>
  public class BookingResourceRelation
  {
    [Newtonsoft.Json.JsonProperty("bookingId")]
    public int BookingId { get; set; }

    [Newtonsoft.Json.JsonProperty("resourceId")]
    public int ResourceId { get; set; }
  }
}
