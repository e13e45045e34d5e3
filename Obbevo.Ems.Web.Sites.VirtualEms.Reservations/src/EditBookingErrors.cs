/*
 * Lists the outcomes of a booking edit, with None as zero, so an uninitialized value means no
 * error.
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
	public enum EditBookingErrors
	{
		None = 0,
		/// <summary>
		/// Later members take implicit values 1 through 12 in declaration order, so inserting or
		/// reordering a member renumbers every member after it.
		/// </summary>
		BookingWindowViolation,
		CategoryWindowViolation,
		MaxCapacityViolation,
		BuildingHoursViolation,
		LastAvailableDateViolation,
		UnsuccessUdpate,
		MinCapacityViolation,
		QuantityReset,
		TwentyFourHourViolation,
		SetupTypeNotOnRoom,
		CategoryNotAllowedOnWeekend,
		NumberOfBookingsPerDateViolation
	}
}
