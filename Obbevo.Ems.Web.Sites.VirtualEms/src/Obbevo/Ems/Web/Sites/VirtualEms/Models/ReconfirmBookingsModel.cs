/*
 * Builds the reconfirm-bookings view model, either empty or from a dataset's Bookings table. The
 * data constructor maps each row to a BookingModel, takes the event name from the row whose id
 * matches the given booking, and preselects that booking. The template and status ids are copied
 * as given. The booking list serializes under the JSON name "bookings".
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Models {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Obbevo.Data;
    using Obbevo.Ems.Reservations;
    using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;
    using Obbevo.Ems.Web.Sites.VirtualEms.Security;
    using Obbevo.Security;
    using Newtonsoft.Json;

    public class ReconfirmBookingsModel {
        public ReconfirmBookingsModel() {
            this.BookingList = new List<BookingModel>();
            this.SelectedBookingIds = new List<int>();
        }

        public ReconfirmBookingsModel(DataSet ds, int templateId, int statusId, int bookingId, VirtualIdentity webUser) {
            // Requires a Bookings table whose int and DateTime columns are non-null, since
            // Field<int> and Field<DateTime> throw on DBNull. Location links are built only for
            // users in the locationdetails role; everyone else gets "#".
            var bookings = ds.Tables["Bookings"].AsEnumerable().Select(row => new BookingModel {
                Id = row.Field<int>("BookingId"),
                EventName = row.Field<string>("EventName"),
                EventStart = row.Field<DateTime>("TimeEventStart"),
                EventEnd = row.Field<DateTime>("TimeEventEnd"),
                Status = row.Field<string>("Status"),
                Location = row.Field<string>("Location"),
                LocationLink = webUser.IsInRole(VemsRoles.locationdetails, webUser.Roles) ? UrlHelpers.GetNavigateUrlForLocationLink(row.Field<int>("RoomId"), row.Field<int>("BuildingId")) : "#",
                TimezoneAbbreviation = row.Field<string>("TimeZone")
            }).ToList();

            this.BookingId = bookingId;
            this.ProcessTemplateId = templateId;
            // Empty string when no row matches bookingId, for example a booking id of 0.
            this.EventName = bookings.Where(b => b.Id == bookingId).Select(b => b.EventName).FirstOrDefault() ?? string.Empty;
            this.BookingList = bookings;
            this.SelectedBookingIds = new List<int>
            {
                bookingId
            };

            this.StatusId = statusId;
        }

        [JsonProperty("processTemplateId")]
        public int ProcessTemplateId { get; set; }

        [JsonProperty("eventName")]
        public string EventName { get; set; }

        [JsonProperty("breadcrumbLink")]
        public string BreadcrumbLink { get; set; }

        [JsonProperty("bookings")]
        public List<BookingModel> BookingList { get; set; }

        [JsonProperty("selectedBookingIds")]
        public List<int> SelectedBookingIds { get; set; }

        [JsonProperty("bookingId")]
        public int BookingId { get; set; }

        [JsonProperty("statusId")]
        public int StatusId { get; set; }
    }

}
