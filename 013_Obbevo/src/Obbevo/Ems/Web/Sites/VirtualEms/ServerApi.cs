namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Obbevo.Ems.Facilities;
    using Obbevo.Ems.Web.Sites.VirtualEms.Models;
    using Obbevo.Ems.Web.Sites.VirtualEms.Security;
    using Obbevo.Web.Core;

    /// <summary>
    /// The data the portal pages and their scripts ask for, built from the data classes into the
    /// view models (mostly as JSON).
    /// </summary>
    public static class ServerApi
    {
        public static LocationDetailsModel BuildLocationDetailsModel(int buildingId, int roomId, Building building, Room room, BuildingsCollection buildings) { throw new NotImplementedException(); }
        public static BookingModel CreateBookingFromDataRow(VirtualIdentity webUser, DataRow row, bool isReservation) { throw new NotImplementedException(); }
        public static string GetCancelReasons() { throw new NotImplementedException(); }
        public static string GetEventCountsBydate(DateTime date) { throw new NotImplementedException(); }
        public static string GetFilterItems(string filterName, string parentIds, int templateId) { throw new NotImplementedException(); }
        public static string GetFilterOptions(int parent, int templateId) { throw new NotImplementedException(); }
        public static string GetHelpTextRecordFromKey(string lookupKey, string parentType, int parentId, string defaultText) { throw new NotImplementedException(); }
        public static List<BookGridBookings> GetPamBookGridBookings(DataSet ds, DateTime date, IList<Obbevo.Ems.Reservations.Booking> newBookings) { throw new NotImplementedException(); }
        public static List<ResourceGroupModel> GetResourceGroupsForResource(DataTable resourceGroups, DataTable resourceItems, DataRow resource) { throw new NotImplementedException(); }
        public static IEnumerable<TimeZoneModel> GetTimeZonesData(int defaultTimeZoneId) { throw new NotImplementedException(); }
        public static string GetUserBookedDatesForMonth(DateTime date) { throw new NotImplementedException(); }
        public static IEnumerable<EventGridBuildingModel> LoadEventGridModelBuildings(DataTable buildings, DataTable rooms, DataTable buildingHours, string locationLink, bool promptForBillingReference) { throw new NotImplementedException(); }
        public static ReservationSummaryParentModel LoadReservationSummaryData(int reservationId, VirtualIdentity webUser) { throw new NotImplementedException(); }
        public static string PopulateBookingList(MyEventsModel model) { throw new NotImplementedException(); }
        public static string PopulateBookingToolsList(BookingToolsModel model) { throw new NotImplementedException(); }
        public static string PopulateCancelBookingsList(CancelBookingsModel model) { throw new NotImplementedException(); }
        public static void PopulateCategoryServicesModel(CategoryServicesModel model, DataSet categoryData, bool isEdit) { throw new NotImplementedException(); }
        public static string PopulateReservationList(MyEventsModel model) { throw new NotImplementedException(); }
        public static string ReservationLink(SecureQueryString qs) { throw new NotImplementedException(); }
        public static List<BookingModel> RollupBookings(List<BookingModel> bookings) { throw new NotImplementedException(); }
        public static void SendEmail(string emailHash) { throw new NotImplementedException(); }
        public static string SerializeBookings(IEnumerable<BookGridBookings> bookings, DataTable buildingHours) { throw new NotImplementedException(); }
        public static string SetMyRequestDataVar(DateTime date) { throw new NotImplementedException(); }
    }
}
