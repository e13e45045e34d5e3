/*
 * Describes a reservation for display: ReservationBaseModel holds its id, event name and group,
 * and ReservationModel adds the group's details, contact information, its bookings and flags that
 * decide which columns and check-in actions the view offers.
 */
#region

using System;
using System.Collections.Generic;
using System.Web;

#endregion

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class ReservationBaseModel
    {
        public int ReservationId { get; set; }
        public string EventName { get; set; }
        public int GroupId { get; set; }
    }

    public class ReservationModel : ReservationBaseModel
    {
        public ReservationModel()
        {
            // Bookings starts empty, so the view can loop over it at once; FirstBooking and
            // LastBooking stay DateTime.MinValue until set.
            Bookings = new List<BookingModel>();
        }

        public string GroupName { get; set; }
        public string GroupUrl { get; set; }
        public string GroupCheckinStatus { get; set; }
        public string Caption { get; set; }
        public string EmptyDataText { get; set; }
        public bool HasFloorMapLicense { get; set; }
        /// <summary>
        /// indicates whether to show map link in the "to-do" column
        /// </summary>
        public bool HasHotelingLicense { get; set; }
        /// <summary>
        /// ShowViewMapCol, ShowCheckinCol, CanCheckIn and IsCheckedInToBuilding all start false, so
        /// those columns and actions stay off unless set.
        /// </summary>
        public bool ShowViewMapCol { get; set; }
        
        public bool ShowCheckinCol { get; set; }
        /// <summary>
        /// be the id of the building the user is checked into. 0 means it didn't check in
        /// or isn't authenticated.
        /// </summary>
        public int CheckedIntoBuildingId { get; set; }
        public bool CanCheckIn { get; set; }
        
        public bool IsCheckedInToBuilding { get; set; }

        public int ProcessTemplateId { get; set; }
        public bool IsPAM { get; set; }
        public bool IsVideoConference { get; set; }

        public List<BookingModel> Bookings { get; set; }

        public DateTime FirstBooking { get; set; }
        public DateTime LastBooking { get; set; }
        /// <summary>
        /// Set separately from Bookings; nothing here keeps it equal to Bookings.Count.
        /// </summary>
        public int TotalNumberOfBookings { get; set; }

        public string ContactName { get; set; }
        public string PhoneLabel { get; set; }
        public string ContactPhone { get; set; }
        public string ContactFax { get; set; }
        public string FaxLabel { get; set; }
        public string ReservationUrl { get; set; }
    }
}
