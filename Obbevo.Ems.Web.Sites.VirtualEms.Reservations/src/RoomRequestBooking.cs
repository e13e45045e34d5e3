/*
 * A serializable Booking used as a room request candidate. It can be filled with only a GMT start
 * and end, plus flags for the unavailable reason, billing-reference prompt and conflict override.
 */
using System;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Security;
using Obbevo.Security;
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

namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
    [Serializable]
    public class RoomRequestBooking : Booking
    {
        public RoomRequestBooking() : base() { }

        /// <summary>
        /// This is an overload, not the DataRow override, so only the GMT window changes and all
        /// other booking state is left as it was.
        /// </summary>
        public void Load(DateTime gmtStart, DateTime gmtEnd)
        {
            GmtStart = gmtStart;
            GmtEnd = gmtEnd;
        }
        public string OverrideDescriptionLocation
        {
            get
            {
                // Passes Room's OverrideDescription straight through, so Room must be set before
                // this is read.
                return Room.OverrideDescription;
            }
        }

        public int UnavailableReason { get; set; }

        public bool PromptForBillingReference { get; set; }

        public bool IgnoreConflict { get; set; }
    }
}
