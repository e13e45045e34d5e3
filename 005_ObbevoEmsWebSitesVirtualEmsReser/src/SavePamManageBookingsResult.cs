using System;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Security;
using Obbevo.Security;
using Obbevo.Ems.Facilities.Buildings;
using Obbevo.Ems.Facilities.GroupTypes;
using Obbevo.Ems.Facilities.LayoutTypes;
using Obbevo.Ems.Facilities.ProfileActionTypes;
using Obbevo.Ems.Facilities.ReportTypes;
using Obbevo.Ems.Facilities.Rooms;
using Obbevo.Ems.Facilities.SetupTypes;
using Obbevo.Ems.Facilities.TimeZones;
using Obbevo.Ems.Groups;
using Obbevo.Ems.License;
using Obbevo.Ems.Profiles;
using Obbevo.Ems.Providers;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.UserDefinedFields;
using Obbevo.Ems.Web.Sites.VirtualEms.Booking;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
using Obbevo.Core;
using Obbevo.Data;
using Obbevo.Data.Providers;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Facilities.Categories;
using Obbevo.Ems.Facilities.Locations;
using Obbevo.Security;
using Obbevo.Web;
using Obbevo.Web.Core;
using Obbevo.Web.Core.Configuration.System.Web.RewriteUrlParameter;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
	/// <summary>
	/// Unassigned fields default to false, DateTime.MinValue, None and a null NewRoomDescription,
	/// so check Success before reading the times.
	/// </summary>
	public struct SavePamManageBookingsResult
	{
		public bool Success;
		public DateTime GmtStart;
		public DateTime GmtEnd;
		public EditBookingErrors ErrorCode;
        public string NewRoomDescription;
	}
}
