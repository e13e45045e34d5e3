/*
 * Carries the result of saving a managed booking: success, error code, the resulting GMT window
 * and the new room description. A default instance has DateTime.MinValue times and a null
 * description.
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
	public struct SavePamManageBookingsResult
	{
		public bool Success;
		public DateTime GmtStart;
		public DateTime GmtEnd;
		public EditBookingErrors ErrorCode;
        public string NewRoomDescription;
	}
}
