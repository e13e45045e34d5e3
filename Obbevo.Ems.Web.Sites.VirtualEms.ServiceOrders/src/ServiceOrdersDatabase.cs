/*
 * Wraps the stored procedures that read and change service orders, their details, attendees and
 * categories for bookings and reservations, each as a static method with no instance state. Each
 * method that queries builds a stored-procedure command on a Database taken from getDb, adds named
 * parameters and executes it. Most reads load the result sets into a DataSet whose table names are
 * given in the order the procedure returns them, then pass the data through Utilities.EncodeText
 * under the EmsParameters.EncodeText setting. Update and add methods also declare integer output
 * parameters and copy them, with the reloaded data set in ForRebuild, into an UpdateSoResult.
 * Methods that take no VirtualIdentity read the user from the current thread's principal through
 * currentWebUser, so they must run on a thread whose principal carries a VirtualIdentity.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Security.Permissions;

using Obbevo.Core;
using Obbevo.Core.Configuration;
using Obbevo.Data;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.UserDefinedFields;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Web.Core;
using System.Threading;
using System.Xml;
using Obbevo.Ems.Categories;
using Obbevo.Security;
using Utilities = Obbevo.Web.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders
{
    /// <summary>
    /// DataAccess Class for ServiceOrdersDatabase
    /// </summary>
    public class ServiceOrdersDatabase
    {

        #region GetServicesForBooking

        /// <summary>
        /// Loads a booking's service orders, details, resource groups and resource items for the
        /// given web user into one DataSet.
        /// </summary>
        public static DataSet GetServicesForBooking(int bookingId, VirtualIdentity webUser)
        {
            // The Database is read once into a local, so the command is built and executed against
            // the same object.
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[vems_ReservationSummary_GetServicesForBooking]");

            db.AddInParameter(dbCommand, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);
            // EnforceAvailableOnWeb is fixed to true here, so callers of this method cannot turn
            // it off.
            db.AddInParameter(dbCommand, "EnforceAvailableOnWeb", DbType.Boolean, true);

            DataSet _dataSet = new DataSet();
            // LoadDataSet names result sets by position: the first result set becomes
            // ServiceOrders, the second ServiceOrderDetails, and so on. If the procedure adds or
            // reorders a result set, this array must change the same way, or tables get the wrong
            // names.
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "ServiceOrders", "ServiceOrderDetails", "ResourceGroups", "ResourceItems" });

            // The result of EncodeText is not assigned, so any change it makes must be to _dataSet
            // itself, which is the object returned below.
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);

            return _dataSet;
        }
        #endregion

        #region GetDataForExternalService

        /// <summary>
        /// Unlike most loaders here, this uses ExecuteDataSet. Its tables therefore keep the data
        /// layer's default names instead of named ones, and the result is returned without passing
        /// through EncodeText.
        /// </summary>
        public static DataSet GetDataForExternalService (int categoryId, int bookingId)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("vems_AddServices_ExternalCategoryData");

            db.AddInParameter(dbCommand, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(dbCommand, "CategoryId", DbType.Int32, categoryId);
            
            return db.ExecuteDataSet(dbCommand);
        }
        #endregion

        #region ComputePriceOfResource

        /// <summary>
        /// Returns the single scalar value of vems_ComputePriceOfResources as a decimal. The
        /// resource XML, process template, rate plan and three start/end pairs (booking, event and
        /// service order times) are forwarded as they are.
        /// </summary>
        public static decimal ComputePriceOfResources(
            string resourceXml, int processTemplateId, int ratePlanId, 
            DateTime timeBookingStart, DateTime timeBookingEnd, 
            DateTime timeEventStart, DateTime timeEventEnd,
            DateTime soStart, DateTime soEnd
            )
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("vems_ComputePriceOfResources");

            db.AddInParameter(dbCommand, "ResourceXml", DbType.String, resourceXml);
            db.AddInParameter(dbCommand, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(dbCommand, "RatePlanId", DbType.Int32, ratePlanId);
            db.AddInParameter(dbCommand, "TimeBookingStart", DbType.DateTime, timeBookingStart);
            db.AddInParameter(dbCommand, "TimeBookingEnd", DbType.DateTime, timeBookingEnd);
            db.AddInParameter(dbCommand, "TimeEventStart", DbType.DateTime, timeEventStart);
            db.AddInParameter(dbCommand, "TimeEventEnd", DbType.DateTime, timeEventEnd);
            db.AddInParameter(dbCommand, "SOTimeStart", DbType.DateTime, soStart);
            db.AddInParameter(dbCommand, "SOTimeEnd", DbType.DateTime, soEnd);

            // With no rows, ExecuteScalar yields null and Convert.ToDecimal turns that into 0. A
            // DBNull value throws InvalidCastException, so the procedure must return a number for
            // a usable price. The invariant culture keeps the conversion independent of the
            // thread's culture.
            return Convert.ToDecimal(db.ExecuteScalar(dbCommand), CultureInfo.InvariantCulture);
        }
        #endregion

        #region GetResourceDetails

        public static DataSet GetResourceDetails(int resourceId)
        {
            // Defaults the rate plan to -1, so GetResourceDetails(42) runs exactly the same query
            // as GetResourceDetails(42, -1). How -1 is treated is left to the procedure.
            return GetResourceDetails(resourceId, -1);
        }

        /// <summary>
        /// Loads five named tables for one resource. Unlike the booking loaders, it sends no web
        /// user id.
        /// </summary>
        public static DataSet GetResourceDetails(int resourceId, int ratePlanId)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[webapp_Common_ResourceDetails]");
            DataSet _dataSet = new DataSet();

            db.AddInParameter(dbCommand, "ResourceId", DbType.Int32, resourceId);
            db.AddInParameter(dbCommand, "RatePlanId", DbType.Int32, ratePlanId);

            db.LoadDataSet(dbCommand, _dataSet, new string[] { "ResourceDetails", "PackageResources", "ResourceGroups", "ResourceItems", "ResourceImages" });
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);

            return _dataSet;
        }
        #endregion

        #region EditServicesLoadData

        /// <summary>
        /// Builds the data for editing a booking's services: nine result sets for the given web
        /// user, mapped by position to the names below.
        /// </summary>
        public static DataSet EditServicesLoadData(int bookingId, VirtualIdentity webUser)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[webapp_EditServices_LoadData]");
            DataSet _dataSet = new DataSet();

            db.AddInParameter(dbCommand, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);

            // The nine names must stay in the procedure's result order. For example, if UdfAnswers
            // moved before ServiceOrders in the procedure, the tables named ServiceOrders and
            // UdfAnswers would hold each other's rows.
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "AvailableCategories", "BookingDetails", "ServiceOrders", "ServiceOrderDetails", 
                "ResourceGroups", "ResourceItems", "UdfAnswers", "TemplateParameters", "BookingResources"  });
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);

            return _dataSet;
        }
        #endregion

        #region MultiAddServicesLoadData

        /// <summary>
        /// Keyed by reservation rather than booking, and takes the user from the thread principal
        /// via currentWebUser instead of from an argument.
        /// </summary>
        public static DataSet MultiAddServicesLoadData(int reservationId)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[webapp_AddServices_LoadData]");
            DataSet _dataSet = new DataSet();
            db.AddInParameter(dbCommand, "ReservationId", DbType.Int32, reservationId);
            // If the thread principal's identity is not a VirtualIdentity, currentWebUser is null
            // and reading UserId throws NullReferenceException before the command runs.
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, currentWebUser.UserId);
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "AvailableCategories", "ReservationDetails", "Bookings",
                "TemplateParameters", "BookingResources"});
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);
            return _dataSet;
        }

        #endregion

        #region UdfDetailsLoadData

        /// <summary>
        /// Loads the user-defined questions and answers for one service order, plus an
        /// AllowServiceOrderEdit table, for the thread's current web user.
        /// </summary>
        public static System.Data.DataSet UdfDetailsLoadData(int serviceOrderId)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[vems_UserDefinedFields_GetForViewing]");
            DataSet _dataSet = new DataSet();
            db.AddInParameter(dbCommand, "ServiceOrderId", DbType.Int32, serviceOrderId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, currentWebUser.UserId);

            db.LoadDataSet(dbCommand, _dataSet, new string[] { "Questions", "Answers", "AllowServiceOrderEdit" });
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);

            return _dataSet;
        }

        #endregion

        #region GetExternalCategory

        #region GetCategory


        /// <summary>
        /// Loads everything needed to add services of one category to a booking into eleven named
        /// tables, then encodes them with two columns listed as exclusions.
        /// </summary>
        public static DataSet GetCategory(int categoryId, int bookingId)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[vems_AddServices_GetCategoryForAdd]");
            DataSet _dataSet = new DataSet();
            db.AddInParameter(dbCommand, "CategoryId", DbType.Int32, categoryId);
            db.AddInParameter(dbCommand, "BookingId", DbType.Int32, bookingId);
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "Categories", "CategoryGroups", "Resources", 
                "CategoryServices", "UdfQuestions", "UdfItems", "ResourceGroups", "ResourceItems", "ResourcePackages", "Attendees", "AttendeeRequiredFields" });
            // The exclusion list names table/column pairs. The table strings must match the names
            // given to LoadDataSet above, and the column strings must match the columns the
            // procedure returns.
            Collection<TableFieldExclusion> excludes = new Collection<TableFieldExclusion>();
            excludes.Add(new TableFieldExclusion("CategoryServices", "ServiceTypeDescription"));
            excludes.Add(new TableFieldExclusion("Categories", "TermsAndConditions"));

            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet, excludes);
            return _dataSet;
        }
        #endregion

        /// <summary>
        /// Reservation-level counterpart of GetCategory: it uses the same eleven table names and
        /// the same two exclusions, but calls the webapp_ procedure with a ReservationId instead of
        /// a BookingId.
        /// </summary>
        public static DataSet GetCategoryForReservation(int categoryId, int reservationId)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[webapp_AddServices_GetCategoryForAdd]");
            DataSet _dataSet = new DataSet();
            db.AddInParameter(dbCommand, "CategoryId", DbType.Int32, categoryId);
            db.AddInParameter(dbCommand, "ReservationId", DbType.Int32, reservationId);
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "Categories", "CategoryGroups", "Resources", 
                "CategoryServices", "UdfQuestions", "UdfItems", "ResourceGroups", "ResourceItems", "ResourcePackages", "Attendees", "AttendeeRequiredFields" });
            Collection<TableFieldExclusion> excludes = new Collection<TableFieldExclusion>();
            excludes.Add(new TableFieldExclusion("CategoryServices", "ServiceTypeDescription"));
            excludes.Add(new TableFieldExclusion("Categories", "TermsAndConditions"));

            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet, excludes);

            return _dataSet;
        }

        #endregion

        #region CancelServiceOrderDetail

        /// <summary>
        /// Cancels one service order detail within a booking, recording webUser.AuditName, and
        /// returns the booking's refreshed categories and orders in five named tables loaded from
        /// the same command.
        /// </summary>
        public static DataSet CancelServiceOrderDetail(int sodId, int bookingId, VirtualIdentity webUser)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[vems_AddServices_CancelServiceOrderDetail]");
            db.AddInParameter(dbCommand, "SodId", DbType.Int32, sodId);
            db.AddInParameter(dbCommand, "AuditName", DbType.String, webUser.AuditName);
            db.AddInParameter(dbCommand, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);
            DataSet _dataSet = new DataSet();
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "AvailableCategories", "ServiceOrders", "ServiceOrderDetails", "ResourceGroups", "ResourceItems" });
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);
            return _dataSet;
        }
        #endregion

        #region CancelServiceOrder

        /// <summary>
        /// Same parameter and table layout as CancelServiceOrderDetail, but it takes a service
        /// order id (SoId) instead of a detail id.
        /// </summary>
        public static DataSet CancelServiceOrder(int soId, int bookingId, VirtualIdentity webUser)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[vems_AddServices_CancelServiceOrder]");
            db.AddInParameter(dbCommand, "SoId", DbType.Int32, soId);
            db.AddInParameter(dbCommand, "AuditName", DbType.String, webUser.AuditName);
            db.AddInParameter(dbCommand, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);
            DataSet _dataSet = new DataSet();
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "AvailableCategories", "ServiceOrders", "ServiceOrderDetails", "ResourceGroups", "ResourceItems" });
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);
            return _dataSet;
        }
        #endregion

        #region EditSoData

        /// <summary>
        /// Loads one service order's details and its service types. The ServiceTypeDescription
        /// column of ServiceTypes is listed as an exclusion for EncodeText, the same column name
        /// that GetCategory excludes from CategoryServices.
        /// </summary>
        public static DataSet EditSoData(int soId)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[vems_AddServices_EditSoData]");
            db.AddInParameter(dbCommand, "SoId", DbType.Int32, soId);
            DataSet _dataSet = new DataSet();
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "SoDetails", "ServiceTypes" });

            Collection<TableFieldExclusion> excludes = new Collection<TableFieldExclusion>();
            excludes.Add(new TableFieldExclusion("ServiceTypes", "ServiceTypeDescription"));

            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet, excludes);
            return _dataSet;
        }
        #endregion

        #region EditSodData

        /// <summary>
        /// Loads one service order detail with its images, attendee required fields and resource
        /// groups and items. All five tables are encoded with no exclusions.
        /// </summary>
        public static DataSet EditSodData(int sodId)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[vems_AddServices_EditSodData]");
            db.AddInParameter(dbCommand, "SodId", DbType.Int32, sodId);
            DataSet _dataSet = new DataSet();
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "SodDetails", "ResourceImages", "AttendeeRequiredFields", "ResourceGroups", "ResourceItems" });
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);
            return _dataSet;
        }
        #endregion

        #region UpdateSo

        /// <summary>
        /// Sends an edited service order to vems_AddServices_UpdateSO. It returns the procedure's
        /// Success and InventoryViolationCount output values together with the refreshed data set
        /// in ForRebuild.
        /// </summary>
        public static UpdateSoResult UpdateSo(int serviceOrderId, int serviceId, DateTime timeStart,
            DateTime timeEnd, int estimatedCount, int bookingId, int changeCounter, VirtualIdentity webUser)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[vems_AddServices_UpdateSO]");
            db.AddInParameter(dbCommand, "ServiceOrderId", DbType.Int32, serviceOrderId);
            db.AddInParameter(dbCommand, "ServiceId", DbType.Int32, serviceId);
            // Only the short time-of-day string of each value is handed to GetLocalizedTime, so
            // the date part of timeStart and timeEnd never reaches the procedure from here. For
            // example, 3:30 PM on any two different dates gives the same string. ToShortTimeString
            // formats with the current thread culture's pattern.
            db.AddInParameter(dbCommand, "TimeStart", DbType.DateTime, Obbevo.Core.Utilities.GetLocalizedTime(timeStart.ToShortTimeString()));
            db.AddInParameter(dbCommand, "TimeEnd", DbType.DateTime, Obbevo.Core.Utilities.GetLocalizedTime(timeEnd.ToShortTimeString()));
            db.AddInParameter(dbCommand, "estimatedCount", DbType.Int32, estimatedCount);
            // The caller's changeCounter is forwarded unchanged; this method neither reads nor
            // increments it.
            db.AddInParameter(dbCommand, "ChangeCounter", DbType.Int32, changeCounter);
            db.AddInParameter(dbCommand, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(dbCommand, "AuditName", DbType.String, webUser.AuditName);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);
            // Output parameters are declared with size 4, the byte width of Int32. Their values
            // can only be read once LoadDataSet has run the command.
            db.AddOutParameter(dbCommand, "InventoryViolationCount", DbType.Int32, 4);
            db.AddOutParameter(dbCommand, "Success", DbType.Int32, 4);
            DataSet _dataSet = new DataSet();
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "AvailableCategories", "ServiceOrders", "ServiceOrderDetails", "ResourceGroups", "ResourceItems", });
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);
            // Both outputs are read only after loading, and each goes through GetInt rather than a
            // direct cast.
            return new UpdateSoResult { Success = Obbevo.Core.Utilities.GetInt(db.GetParameterValue(dbCommand, "Success")), InventoryViolationCount = Obbevo.Core.Utilities.GetInt(db.GetParameterValue(dbCommand, "InventoryViolationCount")), ForRebuild = _dataSet };
        }
        #endregion

        #region UpdateSod
        /// <summary>
        /// Updates one service order detail's quantity, special instructions and item XML. It
        /// reports three outputs: Success, InventoryViolationCount and RoomExclusionViolation, the
        /// last exposed as RoomExclusionViolationCount.
        /// </summary>
        public static UpdateSoResult UpdateSod(int serviceOrderDetailId, double quantity, string specialInstructions,
           int changeCounter, int bookingId, string categoryCode, string sodItemsXml, VirtualIdentity webUser)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[vems_AddServices_UpdateSod]");
            db.AddInParameter(dbCommand, "ServiceOrderDetailId", DbType.Int32, serviceOrderDetailId);
            // Quantity is sent as a double, so a fractional amount such as 1.5 passes through
            // unchanged.
            db.AddInParameter(dbCommand, "Quantity", DbType.Double, quantity);
            db.AddInParameter(dbCommand, "SpecialInstructions", DbType.String, specialInstructions);
            db.AddInParameter(dbCommand, "AuditName", DbType.String, webUser.AuditName);
            db.AddInParameter(dbCommand, "ChangeCounter", DbType.Int32, changeCounter);
            db.AddInParameter(dbCommand, "BookingId", DbType.Int32, bookingId); 
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);
            db.AddInParameter(dbCommand, "CategoryCode", DbType.String, categoryCode);			
            // SodItemsXml is sent as DbType.String here, whereas the add methods below send their
            // XML as DbType.Xml.
            db.AddInParameter(dbCommand, "SodItemsXml", DbType.String, sodItemsXml);
            db.AddOutParameter(dbCommand, "InventoryViolationCount", DbType.Int32, 4);
            db.AddOutParameter(dbCommand, "RoomExclusionViolation", DbType.Int32, 4);
            db.AddOutParameter(dbCommand, "Success", DbType.Int32, 4);
            DataSet _dataSet = new DataSet();
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "AvailableCategories", "ServiceOrders", "ServiceOrderDetails", "ResourceGroups", "ResourceItems", });
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);
            // The output named RoomExclusionViolation feeds the RoomExclusionViolationCount
            // property. Because the names differ, renaming either one needs the matching change
            // made by hand.
            return new UpdateSoResult { Success = Obbevo.Core.Utilities.GetInt(db.GetParameterValue(dbCommand, "Success")), InventoryViolationCount = Obbevo.Core.Utilities.GetInt(db.GetParameterValue(dbCommand, "InventoryViolationCount")),
                RoomExclusionViolationCount = Obbevo.Core.Utilities.GetInt(db.GetParameterValue(dbCommand, "RoomExclusionViolation")), ForRebuild = _dataSet };
        }
        #endregion

        #region AddServicesRebuildData
        /// <summary>
        /// Reloads, for a booking and the thread's current user, the same five tables the update
        /// methods return in ForRebuild, without changing any data.
        /// </summary>
        public static DataSet AddServicesRebuildData(int bookingId)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[vems_AddServices_GetCategoriesAndServicesForBooking]");
            db.AddInParameter(dbCommand, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, currentWebUser.UserId);
            DataSet _dataSet = new DataSet();
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "AvailableCategories", "ServiceOrders", "ServiceOrderDetails", "ResourceGroups", "ResourceItems", });
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);
            return _dataSet;
        }
        #endregion

        #region ExternalServiceListenerLoadData
        /// <summary>
        /// Returns a single CategoryInfo table for a booking and a category, scoped to the thread's
        /// current web user.
        /// </summary>
        public static DataSet ExternalServiceListenerLoadData(int bookingId, int categoryId)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[vems_ExternalServiceListener_LoadData]");
            db.AddInParameter(dbCommand, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(dbCommand, "CategoryId", DbType.Int32, categoryId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, currentWebUser.UserId);
            DataSet _dataSet = new DataSet();
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "CategoryInfo" });
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);
            return _dataSet;
        }
        #endregion

        #region AddSodToExistingSo
        /// <summary>
        /// Adds the details in sodsXml to an existing service order. The getAdditionalServiceOrders
        /// flag is both sent to the procedure and used here to choose how the command runs.
        /// </summary>
        public static UpdateSoResult AddSodToExistingSo(int soId, int bookingId, string sodsXml, bool getAdditionalServiceOrders, VirtualIdentity webUser)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[vems_AddServices_AddSodsToExistingSo]");
            db.AddInParameter(dbCommand, "SoId", DbType.Int32, soId);
            db.AddInParameter(dbCommand, "SodsXml", DbType.Xml, sodsXml);
            db.AddInParameter(dbCommand, "AuditName", DbType.String, webUser.AuditName);
            db.AddInParameter(dbCommand, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);
            db.AddInParameter(dbCommand, "GetAdditionalServicesOrders", DbType.Boolean, getAdditionalServiceOrders);
            db.AddOutParameter(dbCommand, "InventoryViolationCount", DbType.Int32, 4);
            db.AddOutParameter(dbCommand, "RoomExclusionViolation", DbType.Int32, 4);

            DataSet _dataSet = new DataSet();
            // When the flag is true, seven result sets are expected and named in order. When it is
            // false, ExecuteNonQuery discards any rows and _dataSet stays empty. That empty set is
            // still encoded and returned as ForRebuild, so callers get an empty DataSet rather
            // than null.
            if (getAdditionalServiceOrders)
            {
                db.LoadDataSet(dbCommand, _dataSet, new string[] {"nextCounter", "AdditionalServiceOrders", "AvailableCategories", "ServiceOrders", 
                    "ServiceOrderDetails", "ResourceGroups", "ResourceItems" });
            }
            else
            {
                db.ExecuteNonQuery(dbCommand);
            }

            UpdateSoResult result;
			result = new UpdateSoResult();
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);
            // Success is fixed at 1. Only the two violation counts come from output parameters,
            // read after either path has executed the command.
            result.Success = 1;
            result.InventoryViolationCount = Obbevo.Core.Utilities.GetInt(db.GetParameterValue(dbCommand, "InventoryViolationCount"));
            result.RoomExclusionViolationCount = Obbevo.Core.Utilities.GetInt(db.GetParameterValue(dbCommand, "RoomExclusionViolation"));
            result.ForRebuild = _dataSet;
            return result;
        }
        #endregion

        #region AddSoAndSodToBookings

        /// <summary>
        /// Creates new service orders and their details from serviceOrdersXml, with bookingXml
        /// listing the bookings they apply to. It returns the two violation counts plus nine
        /// reloaded tables, including next-counter tables for orders and for details.
        /// </summary>
        public static UpdateSoResult AddSoAndSodToBookings(string serviceOrdersXml, string bookingXml,
            int bookingId, DateTime serviceStartTime, DateTime serviceEndTime, string billingReference,
            string poNumber, string externalReference, VirtualIdentity webUser)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[vems_AddServices_AddSoAndSods]");
            db.AddInParameter(dbCommand, "ServiceOrdersXml", DbType.Xml, serviceOrdersXml);
            db.AddInParameter(dbCommand, "BookingXml", DbType.Xml, bookingXml);
            db.AddInParameter(dbCommand, "AuditName", DbType.String, webUser.AuditName);
            db.AddInParameter(dbCommand, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);
            db.AddOutParameter(dbCommand, "InventoryViolationCount", DbType.Int32, 4);
            db.AddOutParameter(dbCommand, "RoomExclusionViolation", DbType.Int32, 4);
            // DateTime.MinValue means "not given". In that case the parameter is not added at all,
            // so the command carries no ServiceStartTime or ServiceEndTime and the procedure's own
            // handling of a missing argument applies.
            if(serviceStartTime != DateTime.MinValue)
                db.AddInParameter(dbCommand, "ServiceStartTime", DbType.DateTime, serviceStartTime);
            if (serviceEndTime != DateTime.MinValue)
                db.AddInParameter(dbCommand, "ServiceEndTime", DbType.DateTime, serviceEndTime);
            // The three free-text references pass through CleanStringParameter before being sent.
            // The shorter overload below reaches here with externalReference set to null.
            db.AddInParameter(dbCommand, "BillingReference", DbType.String, Obbevo.Core.Utilities.CleanStringParameter(billingReference));
            db.AddInParameter(dbCommand, "PoNumber", DbType.String, Obbevo.Core.Utilities.CleanStringParameter(poNumber));
            db.AddInParameter(dbCommand, "ExternalReference", DbType.String, Obbevo.Core.Utilities.CleanStringParameter(externalReference));

            DataSet _dataSet = new DataSet();
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "nextCounterSo", "nextCounterSod", "AdditionalBookings", "AvailableCategories", 
                "ServiceOrders", "ServiceOrderDetails", "ResourceGroups", "ResourceItems", "BookingDetails" });
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);
            // Success is fixed at 1. The two violation counts are read only after LoadDataSet has
            // executed the command.
            return new UpdateSoResult { Success = 1, InventoryViolationCount = Obbevo.Core.Utilities.GetInt(db.GetParameterValue(dbCommand, "InventoryViolationCount")), 
                RoomExclusionViolationCount = Obbevo.Core.Utilities.GetInt(db.GetParameterValue(dbCommand, "RoomExclusionViolation")), ForRebuild = _dataSet };
        }

        /// <summary>
        /// Stores an external reference and notes against one service order detail, auditing under
        /// the thread's current web user. Nothing is returned or read back.
        /// </summary>
        public static void UpdateExternalServiceOrderId(int sodId, string externalReference, string notes)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("vems_ExternalServiceListener_Update");
            
            db.AddInParameter(dbCommand, "SodId", DbType.Int32, sodId);
            db.AddInParameter(dbCommand, "ExternalReference", DbType.String, externalReference);
            db.AddInParameter(dbCommand, "Notes", DbType.String, notes);
            db.AddInParameter(dbCommand, "AuditName", DbType.String, currentWebUser.AuditName);

            db.ExecuteNonQuery(dbCommand);
        }

        /// <summary>
        /// Overload without an external reference. It forwards null for externalReference, so both
        /// overloads share one code path.
        /// </summary>
        public static UpdateSoResult AddSoAndSodToBookings(string serviceOrdersXml, string bookingXml,
            int bookingId, DateTime serviceStartTime, DateTime serviceEndTime, string billingReference,
            string  poNumber, VirtualIdentity webUser)
        {
            return AddSoAndSodToBookings(serviceOrdersXml, bookingXml, bookingId, serviceStartTime, serviceEndTime, billingReference, poNumber, null, webUser);
        }

        #endregion

        #region CancelServicesLoadData

        /// <summary>
        /// Loads reservation details and service categories for cancelling services, for the
        /// thread's current web user. The exclusion collection handed to EncodeText is empty, so no
        /// column is listed.
        /// </summary>
        public static DataSet CancelServicesLoadData(int reservationId)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[webapp_CancelServices_LoadData]");

            db.AddInParameter(dbCommand, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, currentWebUser.UserId);

            DataSet ds = db.ExecuteDataSet(dbCommand);
            db.LoadDataSet(dbCommand, ds, new string[] { "ReservationDetails", "ServiceCategories" });

            Collection<TableFieldExclusion> excludes = new Collection<TableFieldExclusion>();
            Utilities.EncodeText(EmsParameters.EncodeText, ds, excludes);

            return ds;
        }
        #endregion

        #region CancelServicesGetServiceOrders

        /// <summary>
        /// userId defaults to -1, which selects currentWebUser.UserId; any other value, for example
        /// 17, is sent as it is. Only the first result set is returned, as a single encoded
        /// DataTable.
        /// </summary>
        public static DataTable CancelServicesGetServiceOrdersForCategory(int reservationId, int categoryId, int userId = -1)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[webapp_CancelServices_GetServiceOrders]");

            db.AddInParameter(dbCommand, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(dbCommand, "CategoryId", DbType.Int32, categoryId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, (userId != -1) ? userId : currentWebUser.UserId);

            // Tables[0] throws IndexOutOfRangeException if the procedure returns no result set.
            // Any later result sets are dropped.
            DataTable dt = db.ExecuteDataSet(dbCommand).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, dt); 

            return dt;
        }
        #endregion

        #region UpdateAttendee

        /// <summary>
        /// Updates an attendee on the given service order detail, passing the caller's
        /// changeCounter through. It returns the booking's five refreshed tables.
        /// </summary>
        public static DataSet UpdateAttendee(int bookingId, string name, string email, string companyName, string phone, string notes,
               bool externalAttendee, int sodId, int changeCounter, VirtualIdentity webUser)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[vems_AddServices_UpdateAttendee]");
            db.AddInParameter(dbCommand, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);
            db.AddInParameter(dbCommand, "AuditName", DbType.String, webUser.AuditName);
            db.AddInParameter(dbCommand, "AttendeeName", DbType.String, name);
            db.AddInParameter(dbCommand, "Email", DbType.String, email);
            db.AddInParameter(dbCommand, "CompanyName", DbType.String, companyName);
            db.AddInParameter(dbCommand, "Phone", DbType.String, phone);
            db.AddInParameter(dbCommand, "Notes", DbType.String, notes);
            db.AddInParameter(dbCommand, "ExternalAttendee", DbType.Boolean, externalAttendee);
            db.AddInParameter(dbCommand, "sodId", DbType.Int32, sodId);
            db.AddInParameter(dbCommand, "changeCounter", DbType.Int32, changeCounter);
            DataSet _dataSet = new DataSet();
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "AvailableCategories", "ServiceOrders", "ServiceOrderDetails", "ResourceGroups", "ResourceItems" });
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);
            return _dataSet;
        }
        #endregion

        #region SaveAttendee

        /// <summary>
        /// Adds an attendee to a booking for a category. It encodes the whole data set but returns
        /// only its last table.
        /// </summary>
        public static DataTable SaveAttendee(int bookingId, int categoryId, string name, string email, string companyName, string phone, string notes,
               bool externalAttendee, VirtualIdentity webUser)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[vems_AddServices_AddAttendee]");
            db.AddInParameter(dbCommand, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(dbCommand, "CategoryId", DbType.Int32, categoryId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);
            db.AddInParameter(dbCommand, "AuditName", DbType.String, webUser.AuditName);
            db.AddInParameter(dbCommand, "AttendeeName", DbType.String, name);
            db.AddInParameter(dbCommand, "Email", DbType.String, email);
            db.AddInParameter(dbCommand, "CompanyName", DbType.String, companyName);
            db.AddInParameter(dbCommand, "Phone", DbType.String, phone);
            db.AddInParameter(dbCommand, "Notes", DbType.String, notes);
            db.AddInParameter(dbCommand, "ExternalAttendee", DbType.Boolean, externalAttendee);
            DataSet _dataSet = db.ExecuteDataSet(dbCommand);

            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);
            // Tables.Count - 1 picks the final result set whatever comes before it. With three
            // result sets this returns Tables[2]; with none, the index is -1 and the lookup
            // throws.
            return _dataSet.Tables[_dataSet.Tables.Count - 1];
        }
        #endregion

        #region CancelServicesAddCancelReservation

        /// <summary>
        /// Cancels the service orders listed in serviceOrderXml for a reservation. A userId of -1
        /// falls back to the thread's current user id, and an empty or null auditName falls back to
        /// that user's audit name. For example, userId 5 with auditName "" sends 5 together with
        /// currentWebUser.AuditName.
        /// </summary>
        public static DataTable CancelServicesCancelSos(int reservationId, string serviceOrderXml, int userId = -1, string auditName = "")
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("webapp_CancelServices_CancelSos");

            db.AddInParameter(dbCommand, "ServiceOrderXml", DbType.String, serviceOrderXml);
            db.AddInParameter(dbCommand, "AuditName", DbType.String, (!string.IsNullOrEmpty(auditName)) ? auditName : currentWebUser.AuditName);
            db.AddInParameter(dbCommand, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, (userId != -1) ? userId : currentWebUser.UserId);

            // Returns the second result set (index 1) and drops the first. A procedure that
            // returns fewer than two result sets makes this line throw.
            DataTable dt = db.ExecuteDataSet(dbCommand).Tables[1];
            Utilities.EncodeText(EmsParameters.EncodeText, dt);

            return dt;
        }
        #endregion

        #region CategoryAvailabilityLoadData
        /// <summary>
        /// Loads categories and the buildings they are available to for a web template and a
        /// reservation. It sends no user id.
        /// </summary>
        public static DataSet CategoryAvailabilityLoadData(int webTemplateId, int reservationId)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("vems_CategoryAvailability_LoadData");

            db.AddInParameter(dbCommand, "WebTemplateId", DbType.Int32, webTemplateId);
            db.AddInParameter(dbCommand, "ReservationId", DbType.Int32, reservationId);

            DataSet _dataSet = new DataSet();
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "Categories", "AvailableToBuildings" });
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);

            return _dataSet;
        }
        #endregion

        #region GetAdditionalBookingsForAttendeeCategory

        /// <summary>
        /// Loads the booking's service tables plus an AdditionalBookings table for one category,
        /// for the thread's current web user, in six named result sets.
        /// </summary>
        public static DataSet GetAdditionalBookingsForAttendeeCategory(int categoryId, int bookingId)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("vems_AddServices_GetAdditionalBookingsForAttendees");

            db.AddInParameter(dbCommand, "CategoryId", DbType.Int32, categoryId);
            db.AddInParameter(dbCommand, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, currentWebUser.UserId);

            DataSet _dataSet = new DataSet();
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "AvailableCategories", "ServiceOrders", 
                "ServiceOrderDetails", "ResourceGroups", "ResourceItems", "AdditionalBookings" });

            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);

            return _dataSet;
        }
        #endregion

        #region AddAttendeesToAdditionalBookings
        /// <summary>
        /// Sends bookingsXml, with the category and booking, to the attendee procedure, auditing as
        /// the thread's current web user. It returns three refreshed tables.
        /// </summary>
        public static DataSet AddAttendeesToAdditionalBookings(int categoryId, int bookingId, string bookingsXml)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("[vems_AddServices_AddAttendeesToAdditionalBookings]");
            db.AddInParameter(dbCommand, "CategoryId", DbType.Int32, categoryId);
            db.AddInParameter(dbCommand, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, currentWebUser.UserId);
            db.AddInParameter(dbCommand, "AuditName", DbType.String, currentWebUser.AuditName);
            db.AddInParameter(dbCommand, "BookingsXml", DbType.Xml, bookingsXml);
            DataSet _dataSet = new DataSet();
            db.LoadDataSet(dbCommand, _dataSet, new string[] { "AvailableCategories", "ServiceOrders", "ServiceOrderDetails" });
            Utilities.EncodeText(EmsParameters.EncodeText, _dataSet);
            return _dataSet;
        }
        #endregion

        #region DataAccess Methods
        /// <summary>
        /// Each access calls DatabaseFactory.CreateDatabase with Defaults.ConnectionName. The
        /// methods above read it once into a local, so each command is built and executed on one
        /// Database object.
        /// </summary>
        private static Database getDb
        {
            get
            {
                return DatabaseFactory.CreateDatabase(Defaults.ConnectionName);
            }
        }

        /// <summary>
        /// Reads the identity from Thread.CurrentPrincipal. The as cast yields null when that
        /// identity is not a VirtualIdentity, and callers then fail when they read UserId or
        /// AuditName from it.
        /// </summary>
        private static VirtualIdentity currentWebUser
        {
            get
            {
                return Thread.CurrentPrincipal.Identity as VirtualIdentity;
            }
        }
        #endregion
    }
}
