/*
 * Extends Booking with reservation-summary flags, ids and display text loaded from one DataRow.
 * Load fills the base first, then reads optional columns only when the row's table has them, so
 * rows from different queries can share this class. The time display and the current-user lookup
 * both read the identity on the current thread's principal each time they are used.
 */
using System;
using System.Data;
using System.Linq;

using Obbevo.Ems.Configuration;
using Obbevo.Ems.License;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.UserDefinedFields;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
using Obbevo.Core;
using Obbevo.Data;
using Obbevo.Ems.Facilities;
using Obbevo.Security;
using Obbevo.Web;
using Obbevo.Web.Core;
using Utilities = Obbevo.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
    public class ReservationSummaryBooking : Booking
    {
        private int _processTemplateId = 0;
        private int _bookingCheck = 0;
        private bool _hasServices = false;
        private bool _showAddServices = false;
        private bool _allowEdit;

        public ReservationSummaryBooking() : base() { }

        public override void Load(DataRow details)
        {
            // The base load runs first so that the IsHost and EventGmtStart values set below
            // replace whatever the base assigned.
            base.Load(details);

            var columnCollection = details.Table.Columns;

            // Each optional column is skipped when absent, leaving false for the flags and 0 for
            // the ids.
            if(columnCollection.Contains("HasServices"))
                _hasServices = Utilities.GetBool(details["HasServices"]);
            
            if (columnCollection.Contains("ShowAddServices"))
                _showAddServices = Utilities.GetBool(details["ShowAddServices"]);

            if (columnCollection.Contains("CanEditBooking"))
                _allowEdit = Utilities.GetBool(details["CanEditBooking"]);

            if (columnCollection.Contains("BookingCheck"))
                _bookingCheck = Utilities.GetInt(details["BookingCheck"]);

            if (columnCollection.Contains("WebTemplateId"))
                _processTemplateId = Utilities.GetInt(details["WebTemplateId"]);

            if (columnCollection.Contains("IsHost"))
                base.IsHost = Utilities.GetBool(details["IsHost"]);

            // EventGmtStart and WebUserTZ are read without a presence check, so the DataRow
            // indexer throws ArgumentException when either column is missing; a DBNull zone
            // becomes an empty string.
            base.EventGmtStart = Utilities.GetDate(details["EventGmtStart"]);

            WebUserTZ = details["WebUserTZ"].ToString();
        }

        public int PamOrVCEditId // this id may be a pamServiceid or a reservation Id.
        {
            get;
            set;
        }

        public bool PamOrVCCanCacel
        {
            set;
            get;
        }

        public string WebUserTZ { get; private set; }

        public string PamOrVCBookingsTimeDisplay
        {
            get
            {
                // The zone label is appended only when the user has a positive TimeZoneId; "f"
                // gives the long date with short time in the current culture.
                if (currentWebUser.TimeZoneId > 0)
                    return base.EventGmtStart.ToString("f") + " " + WebUserTZ;
                else return base.EventGmtStart.ToString("f");
            }
        }

        /// <summary>
        /// The as-cast yields null when the thread's identity is not a VirtualIdentity.
        /// </summary>
        private static VirtualIdentity currentWebUser { get { return System.Threading.Thread.CurrentPrincipal.Identity as VirtualIdentity; } }
        public int ProcessTemplateId { get { return _processTemplateId; } }
        public int BookingCheck { get { return _bookingCheck; } }
        public bool HasServices { get { return _hasServices; } }
        public bool ShowAddServices { get { return _showAddServices; } }
        public bool AllowEdit { get { return _allowEdit; } }

        public override string LocationDisplay
        {
            get
            {
                // Fills the configured summary location format with room code and description,
                // then building code and description, so Room and Room.Building must be set.
                return Builder.BuildLocationFromParameter(EmsParameters.ReservationSummaryLocationFormat, Room.Code, Room.Description, Room.Building.Code, Room.Building.Description);
            }
        }
    }
}
