/*
 * Names each kind of parent a web text item can belong to, as a fixed integer that a stored parent
 * type id is cast to and that lookups compare by value.
 */
namespace Obbevo.Web.Text {
    public enum ParentTypes : int {
        /// <summary>
        /// Zero is the default; a lookup falls back to None with parent id 0 when nothing matches
        /// the requested parent.
        /// </summary>
        None = 0, 
        ServiceOrderDetail = -48,
        ServiceOrder = -46,
        Booking = -44,
        Room = -43,
        Reservation = -42,
        Group = -40,
        Comment = -34,
        Reminder = -32,
        UDF = -38,
        Building = -45,
        Resource = -47,
        WebRequest = -49,
        CampusCourse = -60,
        CampusCourseDates = -61,
        All = -1,
        WebUser = -62,
        GroupReservation = -63,
        WebTemplate = -64,
        KioskProfile = -65,
        Category = -66,
        GroupNotificationRule = -67,
        WebMenu = -68
    }
}
