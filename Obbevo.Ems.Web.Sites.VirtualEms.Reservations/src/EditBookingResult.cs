/*
 * Pairs a success flag with an EditBookingErrors code, so a default instance reads as not
 * successful with ErrorCode None until both fields are set.
 */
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
	public struct EditBookingResult
	{
		public bool Success;
		public EditBookingErrors ErrorCode;
	}
}
