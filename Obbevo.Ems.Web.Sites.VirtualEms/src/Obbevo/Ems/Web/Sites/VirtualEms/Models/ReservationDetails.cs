/*
 * Models the reservation summary page, its action links and the email confirmation form.
 * ReservationSummaryParentModel mixes raw DataTables for reservation data, comments, holidays and
 * cancel reasons with typed lists for bookings, attachments and actions, so views read the table
 * data by column name. ReservationSummaryEmailViewModel collects Recipient entries built from a
 * name and an address.
 */
using AutoMapper;
using Obbevo.Ems.Categories;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.UserDefinedFields;
using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.WebText;
using Obbevo.Web;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    /// View all information about a reservation and it's bookings
    /// </summary>
    public class ReservationSummaryParentModel
    {
        public DataTable ReservationData { get; set; }
        public IList<ReservationSummaryBookingModel> BookingData { get; set; }
        public DataTable Comments { get; set; }
        public List<AttachmentFile> Attachments { get; set; }
        public bool AllowAttachments { get; set; }
        public string AllowedAttachmentFileExtensions { get; set; }
        public int TemplateId { get; set; }
        public DataTable Holidays { get; set; }
        public DataTable CancelReasons { get; set; }
        public bool AllowReservationEdit { get; set; }
        public string EditReservationLink { get; set; }
        public string CancelBookingsLink { get; set; }
        public int DefaultCancelReason { get; set; }
        public string AddBookingLink { get; set; }
        public string MultiEditBookingLink { get; set; }
        /// <summary>
        /// ReservationActions and ReservationViewActions are separate lists of the same action type
        /// and are filled independently.
        /// </summary>
        public IList<ReservationSummaryActionModel> ReservationActions { get; set; }
        public IList<ReservationSummaryActionModel> ReservationViewActions { get; set; }
        /// <summary>
        /// Held as one string rather than as a list of field models.
        /// </summary>
        public string UserDefinedFields { get; set; }
        public RoomRequestProcessTemplateModel templateRules { get; set; }
        public string GetAvailableToBuildingsText { get; set; }
        public int TemplateHasCategories { get; set; }
        public bool ShowResourcePricing { get; set; }
        public bool WebUserIsOwner { get; set; }
        public bool CanView { get; set; }
        public bool ServiceOnly { get; set; }
        public bool ViewOnly { get; set; }
    }

    /// <summary>
    /// One action entry, carrying its text, link, icon and click action as plain strings.
    /// </summary>
    public class ReservationSummaryActionModel
    {
        public string Description { get; set; }
        public string Link { get; set; }
        public string Icon { get; set; }
        public string ClickAction { get; set; }
    }

    public class ReservationSummaryEmailViewModel
    {
        /// <summary>
        /// Starts Emails as an empty list, so callers can add recipients without a null check.
        /// </summary>
        public ReservationSummaryEmailViewModel()
        {
            Emails = new List<Recipient>();
        }
        public int ReservationId { get; set; }
        public int TemplateId { get; set; }
        public IList<Recipient> Emails { get; set; }
        public bool SendToGroupVisible { get; set; }
        public bool SendToContactVisible { get; set; }
        public bool SendToAltContactVisible { get; set; }
        public string ConfirmationHtml { get; set; }
        public string NameOfSender { get; set; }
        public string EmailOfSender { get; set; }
        public string BreadcrumbText { get; set; }
        public string ReservationSummaryLink { get; set; }
        public string NoToAddressMessage { get; set; }
        public bool AllowEmail { get; set; }
    }

    public class Recipient
    {
        /// <summary>
        /// The only constructor takes both a name and an address, so each Recipient is created from
        /// both values, though the setters allow later changes.
        /// </summary>
        public Recipient(string name, string emailAddress)
        {
            this.Name = name;
            this.EmailAddress = emailAddress;
        }
        public string Name { get; set; }
        public string EmailAddress { get; set; }
    }
}
