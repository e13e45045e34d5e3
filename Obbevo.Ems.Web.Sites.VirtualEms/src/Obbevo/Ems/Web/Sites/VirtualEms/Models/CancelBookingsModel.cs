/*
 * Carries the data for cancelling bookings on one reservation: the bookings on offer, the ids the
 * user picked, the cancel reasons and whether a reason is required. JsonProperty attributes give
 * the serialised members camelCase names for the client.
 */
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Web.Routing;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Reservations;
using Resources;
using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class CancelBookingsModel
    {
        public CancelBookingsModel()
        {
            BookingList = new List<BookingModel>();
            SelectedBookingIds = new List<int>();
            CancelReasons = new List<CancelReason>();
            // The default reason id starts at -1 instead of the int default of 0, and the lists
            // start empty, so Json.NET writes [] rather than null.
            DefaultCancelReasonId = -1;
        }
        
        [JsonProperty("reservationId")]
        public int ReservationId { get; set; }

        [JsonProperty("processTemplateId")]
        public int ProcessTemplateId { get; set; }

        [JsonProperty("eventName")]
        public string EventName { get; set; }

        [JsonProperty("breadcrumbLink")]
        public String BreadcrumbLink { get; set; }

        [JsonProperty("bookingList")]
        public List<BookingModel> BookingList { get; set; }

        [JsonProperty("selectedBookingIds")]
        public List<int> SelectedBookingIds { get; set; }

        [JsonProperty("requireCancelReason")]
        public bool RequireCancelReason { get; set; }

        [JsonProperty("defaultCancelReasonId")]
        public int DefaultCancelReasonId { get; set; }

        [JsonProperty("cancelReasons")]
        public List<CancelReason> CancelReasons { get; set; }

        /// <summary>
        /// This property has no JsonProperty attribute, so Json.NET writes it under its own name,
        /// apart from defaultCancelReasonId.
        /// </summary>
        public int DefaultCancelReason { get; set; }
    }
}
