/*
 * Fixed string keys for the roombook tooltip fields. The string value, not the member name, is the
 * key, and for several members the two differ.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Constants
{
    /// <summary>
    /// New Field names for the tooltips on roombook. Subset of TipFieldsOriginalName
    /// </summary>
    public struct TipFieldNames
    {
        public const string Date = "Date";

        public const string Room = "Room";

        public const string Group = "Group";

        public const string EventName = "EventName";

        public const string ReservedTime = "ReservedTime";

        public const string EventTime = "EventTime";

        public const string SetupInformation = "SetupInformation";

        public const string Status = "Status";

        public const string ReservationID = "ReservationID";

        public const string BookingID = "BookingID";

        public const string FirstContactName = "FirstContactName";

        public const string FirstContactPhone = "FirstContactPhone";

        public const string FirstContactFax = "FirstContactFax";

        public const string EventCoordinator = "EventCoordinator";

        public const string Salesperson = "Salesperson";

        public const string FirstBooking = "FirstBooking";

        public const string LastBooking = "LastBooking";

        /// <summary>
        /// The key here is "TotalNoBooking", without the trailing s of the member name.
        /// </summary>
        public const string TotalNoBookings = "TotalNoBooking";

        public const string EventType = "EventType";

        /// <summary>
        /// This member maps to the longer key "FirstContactEmailAddress", and the two URL members
        /// below use "URL" in upper case in their keys.
        /// </summary>
        public const string FirstContactEmail = "FirstContactEmailAddress";

        public const string RegistrationUrl = "RegistrationURL";

        public const string ReservationUrl = "ReservationURL";

        public const string WebUser = "WebUser";
    }
}
