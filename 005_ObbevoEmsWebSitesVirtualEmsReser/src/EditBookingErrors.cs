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
	/// None is 0, so an unassigned ErrorCode means no error. The other members take 1 to 12 in
	/// declaration order, so inserting or reordering one changes the numbers of those after it.
	/// </summary>
	public enum EditBookingErrors
	{
		None = 0,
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
