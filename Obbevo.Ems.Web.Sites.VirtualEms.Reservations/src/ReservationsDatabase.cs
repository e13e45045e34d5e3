/*
 * Reads and writes portal reservation data through stored procedures. Nearly every public static
 * method gets a fresh database object from getDb, builds one command, binds its inputs as named
 * parameters, runs it, and returns a DataSet, DataTable, DataView or values read from output
 * parameters. Most queries that return text then pass their results to EncodeText, together with
 * the site setting and an optional list of table/column pairs to skip. Nothing is kept between
 * calls: the only shared inputs are the thread principal read through currentWebUser, the thread
 * culture and EmsParameters. Output values are read only after execution.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using Obbevo.Core;
using Obbevo.Core.Configuration;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Security;
using Obbevo.Web.Core;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
    /// <summary>
    /// Static data access for the portal, with one stored procedure call per method. Most results
    /// are HTML-encoded through EncodeText before they are returned. Columns listed in a
    /// TableFieldExclusion collection skip that encoding. Where a method takes an optional userId
    /// or auditName, the -1 or empty value falls back to the current thread user.
    /// </summary>
    public class ReservationsDatabase
    {
        /// <summary>
        /// A new Database object is created on every access, so each method works on its own
        /// instance and holds no connection state between calls.
        /// </summary>
        private static Data.Database getDb => Data.DatabaseFactory.CreateDatabase(Defaults.ConnectionName);

        /// <summary>
        /// This is null when the thread's principal is not a VirtualIdentity. Every method that
        /// reads UserId, AuditName, Templates or TodayForUser through it then throws a
        /// NullReferenceException, so those methods need an authenticated portal user on the
        /// calling thread.
        /// </summary>
        private static VirtualIdentity currentWebUser => System.Threading.Thread.CurrentPrincipal.Identity as VirtualIdentity;

        /// <summary>
        /// Loads the browse-events lookups as six result sets, named by position from Facilities to
        /// Areas. Filter ids, dates, paging values and flags are bound exactly as the caller gives
        /// them. Only the two free-text names are cleaned first. The web user id comes from the
        /// thread principal, so without a VirtualIdentity the method throws NullReferenceException
        /// while binding, before any query runs.
        /// </summary>
        public static DataSet GetBrowseEventsData(DateTime startDate, DateTime endDate, int groupTypeId,
        int eventTypeId, int buildingId, int roomId, int roomTypeId, string groupName, string eventName,
        int pageSize, int pageIndex, bool dropEventsInPast, bool rollupToReservation)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_BrowseEvents_LoadData");
            db.AddInParameter(cmd, "StartDate", DbType.DateTime, startDate);
            db.AddInParameter(cmd, "EndDate", DbType.DateTime, endDate);
            db.AddInParameter(cmd, "GroupTypeId", DbType.Int32, groupTypeId);
            db.AddInParameter(cmd, "EventTypeId", DbType.Int32, eventTypeId);
            db.AddInParameter(cmd, "buildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "RoomId", DbType.Int32, roomId);
            db.AddInParameter(cmd, "RoomTypeId", DbType.Int32, roomTypeId);
            // Only the group and event names pass through CleanStringParameter, and whatever it
            // returns is the value bound. A change to that helper changes what every search using
            // it sends, while ids and dates are unaffected.
            db.AddInParameter(cmd, "GroupName", DbType.String, Core.Utilities.CleanStringParameter(groupName));
            db.AddInParameter(cmd, "EventName", DbType.String, Core.Utilities.CleanStringParameter(eventName));
            db.AddInParameter(cmd, "PageSize", DbType.Int32, pageSize);
            db.AddInParameter(cmd, "PageIndex", DbType.Int32, pageIndex);
            // The culture name, for example "fr-FR", is read from the calling thread when the
            // command is built. Two requests with the same arguments but different thread cultures
            // therefore send different Culture values.
            db.AddInParameter(cmd, "Culture", DbType.String, System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            db.AddInParameter(cmd, "DropEventsInPast", DbType.Boolean, dropEventsInPast);
            db.AddInParameter(cmd, "RollupToReservation", DbType.Boolean, rollupToReservation);
            // The explicit int cast makes the parameter value an Int32 whatever numeric type
            // UserId has.
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            // LoadDataSet fills this caller-created set and applies the given table names.
            // ExecuteDataSet would name the tables Table, Table1 and so on instead. The exclusion
            // list below matches by name, so switching to ExecuteDataSet would leave none of those
            // exclusions matching a table.
            var ds = new DataSet();

            // LoadDataSet names the result sets in the order the procedure returns them.
            // Reordering this array renames the tables, and the exclusion list below matches by
            // these names.
            db.LoadDataSet(cmd, ds, new string[] { "Facilities", "EventTypes", "GroupTypes", "RoomTypes", "Rooms", "Areas" });

            // These columns are left out of encoding. Every other text column in the set is
            // encoded when EncodeText is on.
            var fieldsToExclude =
                new Collection<TableFieldExclusion>
                {
                    new TableFieldExclusion("Facilities", "BuildingCode"),
                    new TableFieldExclusion("Facilities", "BuildingDescription"),
                    new TableFieldExclusion("EventTypes", "Description"),
                    new TableFieldExclusion("GroupTypes", "Description"),
                    new TableFieldExclusion("Rooms", "RoomCode"),
                    new TableFieldExclusion("Rooms", "RoomDescription"),
                    new TableFieldExclusion("RoomTypes", "RoomType"),
                    new TableFieldExclusion("Areas", "Description")
                };
            // With EmsParameters.EncodeText false, the call is still made, and the setting decides
            // whether any encoding happens.
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            // The value returned by EncodeText is not used, so any encoding it applies is made to
            // ds itself. The caller receives that same set instance.
            return ds;
        }

        /// <summary>
        /// Builds a paged and grouped events list. After the query, the first result table loses
        /// its first row and gains the distinct GroupByPart/NumberOfEvents pairs from the second
        /// result. The caller therefore reads a first table that mixes procedure rows with merged
        /// group counts. GetBrowseEventsPostBackData repeats the same post-processing and depends
        /// on the same two column names and table positions.
        /// </summary>
        public static DataSet CustomEventsData(DateTime startDate, DateTime endDate, int groupTypeId,
        int groupId, int eventTypeId, int buildingId, int roomId, int statusId, int zeroDisplayOnWeb,
        int pageSize, int pageIndex, bool dropEventsInPast, bool rollupToReservation, string groupByColumn)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_CustomEvents_Data");
            db.AddInParameter(cmd, "StartDate", DbType.DateTime, startDate);
            db.AddInParameter(cmd, "EndDate", DbType.DateTime, endDate);
            db.AddInParameter(cmd, "GroupTypeId", DbType.Int32, groupTypeId);
            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            db.AddInParameter(cmd, "EventTypeId", DbType.Int32, eventTypeId);
            db.AddInParameter(cmd, "buildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "RoomId", DbType.Int32, roomId);
            db.AddInParameter(cmd, "StatusId", DbType.Int32, statusId);
            // ZeroDisplayOnWeb is bound as an Int32, not a Boolean, so the caller's integer
            // reaches the procedure unchanged. Any value, not only 0 or 1, can be sent.
            db.AddInParameter(cmd, "ZeroDisplayOnWeb", DbType.Int32, zeroDisplayOnWeb);
            db.AddInParameter(cmd, "PageSize", DbType.Int32, pageSize);
            db.AddInParameter(cmd, "PageIndex", DbType.Int32, pageIndex);
            db.AddInParameter(cmd, "Culture", DbType.String, System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            db.AddInParameter(cmd, "DropEventsInPast", DbType.Boolean, dropEventsInPast);
            db.AddInParameter(cmd, "RollupToReservation", DbType.Boolean, rollupToReservation);
            // PartBy mapping: "LocationDisplay" gives 3 and "GroupName" gives 2, ignoring case.
            // Any other value, null included, gives 1.
            var partBy = 1;
            // An ordinal comparer accepts a null groupByColumn without throwing, so null simply
            // falls through to the default of 1.
            if (StringComparer.OrdinalIgnoreCase.Compare(groupByColumn, "LocationDisplay") == 0)
            {
                // Worked example: "locationDISPLAY" passes the first OrdinalIgnoreCase test and
                // sets partBy to 3. "groupname" fails the first test, passes the second and gives
                // 2. "Location" passes neither and keeps 1.
                partBy = 3;
            }
            else if (StringComparer.OrdinalIgnoreCase.Compare(groupByColumn, "GroupName") == 0)
            {
                partBy = 2;
            }
            // partBy can only be 1, 2 or 3 at this point, so binding it as Int16 cannot overflow.
            db.AddInParameter(cmd, "PartBy", DbType.Int16, partBy);
            // ExecuteDataSet gives default table names, so the steps below reach the tables by
            // position as Tables[0] and Tables[1]. At least two result sets are needed. With only
            // one, Tables[1] throws IndexOutOfRangeException.
            var ds = db.ExecuteDataSet(cmd);
            // Encoding runs before the view is captured and merged. The GroupByPart and
            // NumberOfEvents values copied into the first table are therefore the values already
            // processed in the second table.
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            // The default view of the second result set is captured first, because the rows of the
            // first table are about to change.
            var dv = ds.Tables[1].DefaultView;
            // This removes the first row of the first table before the distinct group counts are
            // merged in. It throws if that table comes back empty.
            ds.Tables[0].Rows[0].Delete();
            // AcceptChanges must run before Merge. It turns the deleted row into a physical
            // removal, so the merged table holds only the rows taken from the view.
            ds.AcceptChanges();
            // ToTable(true, ...) keeps only distinct GroupByPart/NumberOfEvents pairs. With
            // preserveChanges false, incoming values overwrite matching rows in the first table.
            ds.Tables[0].Merge(dv.ToTable(true, new string[] {"GroupByPart", "NumberOfEvents"}), preserveChanges: false);
            // The second result table is returned unchanged alongside the rewritten first table,
            // so callers can still read every original row of the second result.
            return ds;
        }

        /// <summary>
        /// Runs the filtered browse search. Group types, event types, room types and facilities
        /// each arrive as an XML list rather than a single id. Unlike the id-based browse queries,
        /// this one binds no culture, no web user id and no RollupToReservation flag. Because
        /// PartBy is fixed, callers cannot ask for the LocationDisplay or GroupName grouping that
        /// CustomEventsData offers.
        /// </summary>
        public static DataSet GetBrowseEventsWithFilters(
            DateTime startDate,
            DateTime endDate,
            string groupTypesXml,
            string eventTypesXml,
            string roomName,
            string roomTypeIdsXml,
            string facilityIdsXml,
            string groupName,
            string eventName,
            int pageSize,
            int pageIndex,
            bool dropEventsInPast,
            bool rollupToReservation)
        {
            // PartBy is fixed at 1 for this search. No grouping column is taken from the caller.
            int groupByColumn = 1;
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_BrowseEvents_SimpleGetBookings");
            // CommandTimeout is in seconds. A search that has not returned within 45 seconds ends
            // with a timeout exception from the provider instead of a result set.
            cmd.CommandTimeout = 45; // Extended time out from 30; to give Browse search allot more time to return 
            db.AddInParameter(cmd, "GroupName", DbType.String, Core.Utilities.CleanStringParameter(groupName));
            db.AddInParameter(cmd, "EventName", DbType.String, Core.Utilities.CleanStringParameter(eventName));
            db.AddInParameter(cmd, "RoomName", DbType.String, Core.Utilities.CleanStringParameter(roomName));
            db.AddInParameter(cmd, "DropEventsInPast", DbType.Boolean, dropEventsInPast);
            db.AddInParameter(cmd, "StartDate", DbType.DateTime, startDate);
            db.AddInParameter(cmd, "EndDate", DbType.DateTime, endDate);
            // The XML lists are bound as DbType.Xml without CleanStringParameter, so they are
            // expected to be XML the procedure accepts as given. The three free-text names above
            // are the only cleaned inputs.
            db.AddInParameter(cmd, "GroupTypeXml", DbType.Xml, groupTypesXml);
            db.AddInParameter(cmd, "EventTypeXml", DbType.Xml, eventTypesXml);
            db.AddInParameter(cmd, "RoomTypesXml", DbType.Xml, roomTypeIdsXml);
            db.AddInParameter(cmd, "PageSize", DbType.Int32, pageSize);
            db.AddInParameter(cmd, "PageIndex", DbType.Int32, pageIndex);
            // PartBy is bound as Int32 here, while CustomEventsData and
            // GetBrowseEventsPostBackData bind it as Int16.
            db.AddInParameter(cmd, "PartBy", DbType.Int32, groupByColumn);
            db.AddInParameter(cmd, "FacilityIdsXml", DbType.Xml, facilityIdsXml); 

            var ds = db.ExecuteDataSet(cmd);
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);

            // AcceptChanges marks every row Unchanged. Any edits made during encoding then no
            // longer show up as pending changes to code that checks row state or calls GetChanges
            // on the returned set.
            ds.AcceptChanges();
            return ds;
        }

        /// <summary>
        /// Reloads browse results on post-back using a single id for each filter.
        /// rollupToReservation decides which procedure runs. The result then goes through the same
        /// first-row removal and group-count merge as CustomEventsData, with the same need for at
        /// least two result sets and a non-empty first table.
        /// </summary>
        public static DataSet GetBrowseEventsPostBackData(DateTime startDate, DateTime endDate, int groupTypeId,
        int eventTypeId, int buildingId, int roomId, int roomTypeId, string groupName, string eventName,
        int pageSize, int pageIndex, bool dropEventsInPast, bool rollupToReservation, string groupByColumn)
        {
            var db = getDb;
            System.Data.Common.DbCommand cmd;
            // Only the rollup procedure receives RollupToReservation. The simple procedure is
            // called without that parameter.
            if (!rollupToReservation)
            {
                // With rollupToReservation false, the simple procedure gets every parameter added
                // below but not RollupToReservation.
                cmd = db.GetStoredProcCommand("vems_BrowseEvents_SimpleGetBookings");
            }
            else
            {
                cmd = db.GetStoredProcCommand("vems_BrowseEvents_GetBookings");
                // The flag is bound only on this branch, where its value is always true.
                db.AddInParameter(cmd, "RollupToReservation", DbType.Boolean, rollupToReservation);
            }
            // PartBy uses the same mapping as CustomEventsData: "LocationDisplay" gives 3,
            // "GroupName" gives 2, and anything else gives 1.
            var partBy = 1;
            // Worked example: "GroupName" in any letter case gives partBy 2, while a value such as
            // "Building", or null, matches neither comparison and keeps 1.
            if (StringComparer.OrdinalIgnoreCase.Compare(groupByColumn, "LocationDisplay") == 0)
            {
                partBy = 3;
            }
            else if (StringComparer.OrdinalIgnoreCase.Compare(groupByColumn, "GroupName") == 0)
            {
                partBy = 2;
            }
            db.AddInParameter(cmd, "PartBy", DbType.Int16, partBy);
            db.AddInParameter(cmd, "GroupName", DbType.String, Core.Utilities.CleanStringParameter(groupName));
            db.AddInParameter(cmd, "EventName", DbType.String, Core.Utilities.CleanStringParameter(eventName));
            db.AddInParameter(cmd, "DropEventsInPast", DbType.Boolean, dropEventsInPast);
            db.AddInParameter(cmd, "StartDate", DbType.DateTime, startDate);
            db.AddInParameter(cmd, "EndDate", DbType.DateTime, endDate);
            db.AddInParameter(cmd, "GroupTypeId", DbType.Int32, groupTypeId);
            db.AddInParameter(cmd, "EventTypeId", DbType.Int32, eventTypeId);
            db.AddInParameter(cmd, "buildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "RoomId", DbType.Int32, roomId);
            db.AddInParameter(cmd, "RoomTypeId", DbType.Int32, roomTypeId);
            db.AddInParameter(cmd, "PageSize", DbType.Int32, pageSize);
            db.AddInParameter(cmd, "PageIndex", DbType.Int32, pageIndex);

            // The result tables keep the default names Table and Table1. The post-processing below
            // reaches them only by position.
            var ds = db.ExecuteDataSet(cmd);
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            // This uses the same post-processing as CustomEventsData. The first row of the first
            // table is dropped, the deletion is accepted, and then the distinct
            // GroupByPart/NumberOfEvents rows from the second result are merged in. An empty first
            // table throws here.
            var dv = ds.Tables[1].DefaultView;
            ds.Tables[0].Rows[0].Delete();
            ds.AcceptChanges();
            // Example: if the view holds (Rooms, 4), (Rooms, 4) and (Halls, 2), ToTable(true, ...)
            // yields (Rooms, 4) and (Halls, 2). Merge matches incoming rows on the primary key. If
            // the first table has none, both rows are appended after the rows that remain.
            ds.Tables[0].Merge(dv.ToTable(true, new string[] { "GroupByPart", "NumberOfEvents" }), preserveChanges: false);
            return ds;
        }

        /// <summary>
        /// Loads one page of reservations. product, getHistorical and the paging values pass
        /// through unchanged. The optional userId lets a caller query for a given web user instead
        /// of the thread principal, and -1 resolves to the principal when the parameter is bound.
        /// </summary>
        public static DataSet GetBrowseReservationsLoadData(int pageIndex, int pageSize, bool getHistorical, int product, bool showCancelled, int userId = -1)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_BrowseReservations_GetLoadData");
            db.AddInParameter(cmd, "PageIndex", DbType.Int32, pageIndex);
            db.AddInParameter(cmd, "PageSize", DbType.Int32, pageSize);
            db.AddInParameter(cmd, "getHistorical", DbType.Boolean, getHistorical);
            db.AddInParameter(cmd, "Product", DbType.Int32, product);
            // When cancelled items are shown, StatusType.Undefined is sent. Otherwise the
            // Cancelled status is sent, so the procedure receives the cancelled status only when
            // those rows are to be left out.
            db.AddInParameter(cmd, "CancelledStatusTypeId", DbType.Int32, showCancelled ? StatusType.Undefined : StatusType.Cancel);
            // A userId of -1 means "use the current thread user". Any other value is passed
            // through unchanged.
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, userId == -1 ? currentWebUser.UserId : userId);

            // The tables keep the default names from ExecuteDataSet, and encoding runs with no
            // exclusions across all of them.
            var ds = db.ExecuteDataSet(cmd);
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Reads reservations for a date range for the weekly calendar. The web user id and the
        /// time zone id both come from the same thread principal, so they always belong to the same
        /// user. Cancelled rows are handled by the same status rule as the paged reservations list.
        /// </summary>
        public static DataSet BrowseReservationsCalendarData(DateTime startDate, DateTime endDate, bool showCancelled)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_BrowseReservations_GetWeeklyCalendarData");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            db.AddInParameter(cmd, "StartDate", DbType.DateTime, startDate);
            db.AddInParameter(cmd, "EndDate", DbType.DateTime, endDate);
            db.AddInParameter(cmd, "TimeZoneId", DbType.Int32, currentWebUser.TimeZoneId);
            db.AddInParameter(cmd, "CancelledStatusTypeId", DbType.Int32, showCancelled ? StatusType.Undefined : StatusType.Cancel);

            var ds = db.ExecuteDataSet(cmd);
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Returns reservations for the given or current user. The whole set is encoded, but only
        /// its first table reaches the caller, and any further result sets are dropped.
        /// </summary>
        public static DataTable MyEventsGetReservations(int userId = -1)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_MyEvents_GetReservations");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, userId == -1 ? currentWebUser.UserId : userId);
            var ds = db.ExecuteDataSet(cmd);
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds.Tables[0];
        }

        public static DataSet MyEventsGetBookings(int userId = -1)
        {
            // DateTime.MinValue is the "no date" marker. MyEventsGetBookingsByDate turns it into a
            // database NULL.
            return MyEventsGetBookingsByDate(DateTime.MinValue, userId);
        }

        /// <summary>
        /// Shared path for MyEventsGetBookings and date-filtered callers. The optional userId of -1
        /// is resolved against the thread principal when the parameter is bound.
        /// </summary>
        public static DataSet MyEventsGetBookingsByDate(DateTime date, int userId = -1)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_MyEvents_GetBookings");
            // DateTime.MinValue is sent as DBNull rather than as a date. The MinValue is outside
            // the SQL Server datetime range, and NULL tells the procedure no date filter was
            // given.
            db.AddInParameter(cmd, "Date", DbType.DateTime, date == DateTime.MinValue ? DBNull.Value : (object)date);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, userId == -1 ? currentWebUser.UserId : userId);
            var ds = db.ExecuteDataSet(cmd);
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Quick search by reservation id and cleaned event name, scoped to the thread user and
        /// product. Only the first result table is kept, and that table alone is encoded.
        /// </summary>
        public static DataTable GetBrowseReservationsQuickSearch(int reservationId, string eventName, int product)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_BrowseReservations_QuickSearch");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "EventName", DbType.String, Core.Utilities.CleanStringParameter(eventName));
            db.AddInParameter(cmd, "Product", DbType.Int32, product);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            // Taking Tables[0] straight from ExecuteDataSet needs at least one result set. With
            // none, the indexer throws before encoding runs.
            var table = db.ExecuteDataSet(cmd).Tables[0];
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table);
            return table;
        }

        /// <summary>
        /// Loads the details of one web request for the thread user. The eight result sets are
        /// named in procedure order, from WebRequestDetails to ResourceItems, and every column is
        /// subject to encoding because no exclusions are given.
        /// </summary>
        public static DataSet WebRequestDetailsLoadData(int webRequestId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_WebRequestDetails_LoadData");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            db.AddInParameter(cmd, "WebRequestId", DbType.Int32, webRequestId);
            db.AddInParameter(cmd, "Culture", DbType.String, System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            var ds = new DataSet();
            db.LoadDataSet(cmd, ds, new string[] { "WebRequestDetails", "DatesRequested", "UdfQuestions", "UdfAnswers", "ServiceOrders", "ServiceOrderDetails", "ResourceGroups", "ResourceItems" });
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Loads everything the room-request form needs for one process template. The user arrives
        /// as a parameter, so its id and templates do not depend on the thread principal. The
        /// culture is still read from the calling thread.
        /// </summary>
        public static DataSet GetRoomRequestLoadData(int processTemplateId, int reservationId, int bookingId, int pageMode, VirtualIdentity user)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_RoomRequest_LoadData");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, user.UserId);
            db.AddInParameter(cmd, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(cmd, "Culture", DbType.String, System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            // The template XML covers only the requested process template, and it is taken from
            // the user passed in, not from the thread principal.
            db.AddInParameter(cmd, "TemplateXml", DbType.String, user.Templates.ToXml(processTemplateId));
            // PageMode goes through as a plain int with no check in this method.
            db.AddInParameter(cmd, "PageMode", DbType.Int32, pageMode);

            var ds = new DataSet();
            // The template's terms and conditions are HTML shown as such; every other field is subject to encoding.
            var fieldsToExclude = new Collection<TableFieldExclusion>();
            // The exclusion refers to TemplateDetails, the first name in the LoadDataSet list
            // below. Building the list before loading works because it only records names.
            fieldsToExclude.Add(new TableFieldExclusion("TemplateDetails", "TermsAndConditions"));
            // The 27 names apply to result sets in order, from TemplateDetails to BuildingHours.
            // Inserting or removing a name moves every later name onto a different result, which
            // also changes which table the TermsAndConditions exclusion matches.
            db.LoadDataSet(cmd, ds, new string[] { "TemplateDetails", "Parameters", "UserOptions", "Facilities", "Timezones",
            "Floors", "RoomTypes", "Features", "SetupTypes",
                                "Areas", "EventTypes", "Groups", "Contacts", "BillingInfo",
                                "CommentLabel", "ReservationUdfs", "ReservationUdfItems",
                                "SoCategoryAvailability", "SoCategoryBuildings",
                                "CountOfBookings", "ReservationDetails", "BookingDetails", "GmtTimes", "BookBuildings", "BookRooms", "Bookings", "BuildingHours"
            });
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }

        /// <summary>
        /// Loads the classic request form for one template and the thread user. isLite changes only
        /// the BuildingId that is sent.
        /// </summary>
        public static DataSet ClassicRequestLoadData(int processTemplateId, bool isLite)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_ClassicRequestForm_LoadData");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            db.AddInParameter(cmd, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(cmd, "Culture", DbType.String, System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            // Lite mode sends BuildingId 1. Otherwise -1 is sent.
            db.AddInParameter(cmd, "BuildingId", DbType.Int32, isLite ? 1 : -1);

            var ds = new DataSet();
            // Nineteen result sets are named here in procedure order. The exclusion list below
            // refers to seven of these tables by name, so renaming or reordering these strings
            // changes which columns are excluded.
            db.LoadDataSet(cmd, ds, new string[] { "TemplateDetails", "Parameters", "UserOptions","Facilities",
                                "Rooms", "Timezones", "SetupTypes", "EventTypes",
                                "ReservationUdfs", "ReservationUdfItems", "Categories", "CategoryGroups",
                                "Resources", "CategoryServices", "ResourceGroups", "ResourceItems", "ResourcePackages",
                                "RoomResourceExclusions", "Areas"});
            // Eight table/column pairs skip encoding: building code and description, the room,
            // event type and area descriptions, both TermsAndConditions columns, and the service
            // type description.
            var fieldsToExclude = new Collection<TableFieldExclusion>();
            fieldsToExclude.Add(new TableFieldExclusion("Facilities", "BuildingCode"));
            fieldsToExclude.Add(new TableFieldExclusion("Facilities", "BuildingDescription"));
            fieldsToExclude.Add(new TableFieldExclusion("Rooms", "Description"));
            fieldsToExclude.Add(new TableFieldExclusion("EventTypes", "Description"));
            fieldsToExclude.Add(new TableFieldExclusion("Areas", "Description"));
            fieldsToExclude.Add(new TableFieldExclusion("TemplateDetails", "TermsAndConditions"));
            fieldsToExclude.Add(new TableFieldExclusion("CategoryServices", "ServiceTypeDescription"));
            fieldsToExclude.Add(new TableFieldExclusion("Categories", "TermsAndConditions"));

            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }

        /// <summary>
        /// Queries room availability for a request. Room types, floors, setup types, features,
        /// dates and facilities are sent as XML lists, and the rest as scalar values. The user id
        /// comes from the passed VirtualIdentity, not the thread. The two result sets are named
        /// Availability and Conflicts.
        /// </summary>
        public static DataSet GetRoomRequestListData(int buildingId, int roomId, string roomTypeIdsXml, string floorIdsXml, string setupTypeIdsXml,
        int templateId, DateTime eventStartTime, DateTime eventEndTime, int timezoneId, int filterType,
        int attendance, string featureXml, string dateXml, int rowCount, bool isPam, string facilityIdsXml, int bookingId, bool isVCEdit, bool getFloorMapImages, VirtualIdentity user)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_RoomRequest_GetListData");
            db.AddInParameter(cmd, "buildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "roomId", DbType.Int32, roomId);
            db.AddInParameter(cmd, "roomTypesXml", DbType.Xml, roomTypeIdsXml);
            db.AddInParameter(cmd, "floorsXml", DbType.Xml, floorIdsXml);
            db.AddInParameter(cmd, "setupTypesXml", DbType.Xml, setupTypeIdsXml);
            db.AddInParameter(cmd, "templateId", DbType.Int32, templateId);
            db.AddInParameter(cmd, "EventStartTime", DbType.DateTime, eventStartTime);
            db.AddInParameter(cmd, "EventEndTime", DbType.DateTime, eventEndTime);
            db.AddInParameter(cmd, "timeZoneId", DbType.Int32, timezoneId);
            db.AddInParameter(cmd, "FilterType", DbType.Int32, filterType);
            db.AddInParameter(cmd, "attendance", DbType.Int32, attendance);
            db.AddInParameter(cmd, "featureXml", DbType.Xml, featureXml);
            // The dates list is bound as DbType.Xml under the name DateList, without cleaning.
            // ClassicRequestCheckAvailability binds its date list as cleaned text instead.
            db.AddInParameter(cmd, "DateList", DbType.Xml, dateXml);
            db.AddInParameter(cmd, "RowCount", DbType.Int32, rowCount);
            db.AddInParameter(cmd, "IsPam", DbType.Boolean, isPam);
            db.AddInParameter(cmd, "facilityIdsXml", DbType.Xml, facilityIdsXml);
            db.AddInParameter(cmd, "bookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "IsVCEdit", DbType.Boolean, isVCEdit);
            // The procedure parameter is named GetDiagrams while the argument is
            // getFloorMapImages. The Boolean passes through unchanged.
            db.AddInParameter(cmd, "GetDiagrams", DbType.Boolean, getFloorMapImages);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, user.UserId);

            var ds = new DataSet();
            db.LoadDataSet(cmd, ds, new string[] { "Availability", "Conflicts" });
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }


        /// <summary>
        /// Checks availability for the classic request form. It reads nothing from currentWebUser,
        /// so it needs no VirtualIdentity on the thread and sends no web user id. Results are named
        /// Availability and Conflicts.
        /// </summary>
        public static DataSet ClassicRequestCheckAvailability(int buildingId, string facilityIdsXml, int templateId,
        DateTime eventStartTime, DateTime eventEndTime,
        int timezoneId, string dateXml, int setupTypeID, int rowCount)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_ClassicRequestForm_CheckAvailability");
            db.AddInParameter(cmd, "buildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "facilityIdsXml", DbType.Xml, facilityIdsXml);
            db.AddInParameter(cmd, "templateId", DbType.Int32, templateId);
            db.AddInParameter(cmd, "EventStartTime", DbType.DateTime, eventStartTime);
            db.AddInParameter(cmd, "EventEndTime", DbType.DateTime, eventEndTime);
            db.AddInParameter(cmd, "timeZoneId", DbType.Int32, timezoneId);
            db.AddInParameter(cmd, "SetupTypeId", DbType.Int32, setupTypeID);
            // The date list goes through as cleaned string text, not as an Xml-typed parameter as
            // in the room list query.
            db.AddInParameter(cmd, "DateList", DbType.String, Core.Utilities.CleanStringParameter(dateXml));
            db.AddInParameter(cmd, "RowCount", DbType.Int32, rowCount);

            var ds = new DataSet();

            db.LoadDataSet(cmd, ds, new string[] { "Availability", "Conflicts" });
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Lists the rooms of one building in the thread culture, with no user id. Room and
        /// building codes and descriptions stay unencoded.
        /// </summary>
        public static DataTable GetRoomsForFacility(int buildingId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_BrowseEvents_GetRoomsForFacility");
            db.AddInParameter(cmd, "BuildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "Culture", DbType.String, System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            var table = db.ExecuteDataSet(cmd).Tables[0];
            // The first table from ExecuteDataSet carries its default name, so the exclusions use
            // table.TableName rather than a literal. They therefore match whatever name that table
            // was given.
            var fieldsToExclude = new Collection<TableFieldExclusion>
            {
                new TableFieldExclusion(table.TableName, "RoomCode"),
                new TableFieldExclusion(table.TableName, "RoomDescription"),
                new TableFieldExclusion(table.TableName, "BuildingCode"),
                new TableFieldExclusion(table.TableName, "BuildingDescription")
            };
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table, fieldsToExclude);
            return table;
        }

        /// <summary>
        /// Lists the buildings in one area for the thread user and culture. Only the building code
        /// and description are left unencoded.
        /// </summary>
        public static DataTable BrowseEventsGetFacilitiesForArea(int areaId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_BrowseEvents_GetFacilitiesForArea");
            db.AddInParameter(cmd, "AreaId", DbType.Int32, areaId);
            db.AddInParameter(cmd, "Culture", DbType.String, System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            var table = db.ExecuteDataSet(cmd).Tables[0];
            var fieldsToExclude = new Collection<TableFieldExclusion>
            {
                new TableFieldExclusion(table.TableName, "BuildingCode"),
                new TableFieldExclusion(table.TableName, "BuildingDescription")
            };
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table, fieldsToExclude);
            return table;
        }

        /// <summary>
        /// Asks the database whether the thread user owns a reservation. The answer comes back in
        /// the IsWebUsers output parameter, not in a result set.
        /// </summary>
        public static bool DoesWebUserOwnReservation(int reservationId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_Login_DoesWebUserOwnReservation");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            // The output parameter is Boolean, read back through GetBool. The size value only
            // reserves space for it.
            db.AddOutParameter(cmd, "IsWebUsers", DbType.Boolean, 2);
            db.ExecuteNonQuery(cmd);
            // Output values are filled only once ExecuteNonQuery has run, which is why they are
            // read here and not before. The Boolean is then converted with GetBool.
            return Core.Utilities.GetBool(db.GetParameterValue(cmd, "IsWebUsers"));
        }

        /// <summary>
        /// Convenience overload that passes true for both enforcement flags.
        /// </summary>
        public static DataTable GetBookingById(int bookingId)
        {
            return GetBookingById(bookingId, true, true);
        }

        /// <summary>
        /// Gets a booking by id.
        /// </summary>
        /// <param name="bookingId">Id of the booking</param>
        /// <param name="enforceDisplayOnWeb">Whether to return results based on the maxiumum level of displayOnWeb permitted (i.e. do not return booking info you are not permitted)</param>
        /// <param name="enforceRoomDisplayOnWeb">Whether to return results regarding the room based on the maxiumum level of displayOnWeb permitted (i.e. do not return room info you are not permitted)</param>
        public static DataTable GetBookingById(int bookingId, bool enforceDisplayOnWeb, bool enforceRoomDisplayOnWeb)
        {
            // No web user id is sent. What comes back depends only on the booking id and the two
            // enforcement flags.
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_Common_GetBookingDetails");
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "EnforceDisplayOnWeb", DbType.Boolean, enforceDisplayOnWeb);
            db.AddInParameter(cmd, "EnforceRoomDisplayOnWeb", DbType.Boolean, enforceRoomDisplayOnWeb);
            var table = db.ExecuteDataSet(cmd).Tables[0];
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table);
            return table;
        }

        /// <summary>
        /// Reads tooltip data for one reservation with no user id. Only the first result table is
        /// encoded and returned.
        /// </summary>
        public static DataTable GetReservationForTip(int reservationId, bool enforceDisplayOnWeb)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_Common_GetReservationTip");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "EnforceDisplayOnWeb", DbType.Boolean, enforceDisplayOnWeb);
            var table = db.ExecuteDataSet(cmd).Tables[0];
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table);
            return table;
        }

        /// <summary>
        /// Combined booking and reservation lookup for the passed user. The whole set keeps its
        /// default table names and is encoded with no exclusions.
        /// </summary>
        public static DataSet GetBookingAndReservationDetails(int bookingId, int reservationId, bool enforceDisplayOnWeb,
        bool enforceRoomDisplayOnWeb, VirtualIdentity webUser)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_Common_GetBookingAndReservationDetails");
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "EnforceDisplayOnWeb", DbType.Boolean, enforceDisplayOnWeb);
            db.AddInParameter(cmd, "EnforceRoomDisplayOnWeb", DbType.Boolean, enforceRoomDisplayOnWeb);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUser.UserId);
            var dataSet = db.ExecuteDataSet(cmd);
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, dataSet);
            return dataSet;
        }

        /// <summary>
        /// Loads a reservation's bookings filtered by the usual ids. enforceDisplayOnWeb is an int
        /// here, unlike the Boolean used in the booking lookups, so the caller's integer reaches
        /// the procedure as given.
        /// </summary>
        public static DataSet GetReservationDetailsData(int reservationId, DateTime _showBookingFromToday,
            int enforceDisplayOnWeb, int buildingId, int groupTypeId, int groupId, int eventTypeId, int roomId, int statusId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_ReservationDetails_LoadData");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            // When the caller passes DateTime.MinValue, the start date becomes the current user's
            // "today", so bookings from that day onward are loaded.
            db.AddInParameter(cmd, "StartDate", DbType.DateTime, _showBookingFromToday == DateTime.MinValue ? currentWebUser.TodayForUser : _showBookingFromToday);
            db.AddInParameter(cmd, "EnforceDisplayOnWeb", DbType.Int32, enforceDisplayOnWeb);
            db.AddInParameter(cmd, "BuildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "GroupTypeId", DbType.Int32, groupTypeId);
            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            db.AddInParameter(cmd, "EventTypeId", DbType.Int32, eventTypeId);
            db.AddInParameter(cmd, "RoomId", DbType.Int32, roomId);
            db.AddInParameter(cmd, "StatusId", DbType.Int32, statusId);
            var ds = db.ExecuteDataSet(cmd);
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Loads one booking's details with the same filter ids as GetReservationDetailsData, but
        /// with no start date and no user id, so it does not use the thread principal.
        /// </summary>
        public static DataSet GetBookingDetailsData(int bookingId, int enforceDisplayOnWeb, int buildingId,
            int groupTypeId, int groupId, int eventTypeId, int roomId, int statusId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_BookingDetails_LoadData");
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "EnforceDisplayOnWeb", DbType.Int32, enforceDisplayOnWeb);
            db.AddInParameter(cmd, "BuildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "GroupTypeId", DbType.Int32, groupTypeId);
            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            db.AddInParameter(cmd, "EventTypeId", DbType.Int32, eventTypeId);
            db.AddInParameter(cmd, "RoomId", DbType.Int32, roomId);
            db.AddInParameter(cmd, "StatusId", DbType.Int32, statusId);
            var ds = db.ExecuteDataSet(cmd);
            // Do not encode comments if not specified;
            var fieldsToExclude = new Collection<TableFieldExclusion>();
            // With EncodeComments true, the list stays empty and Notes is encoded like every other
            // column. With it false, only Notes in the third result set is skipped.
            if (!EmsParameters.EncodeComments)
            {
                // "Table2" relies on ExecuteDataSet's default table naming of Table, Table1,
                // Table2, so it tracks the third result set. If the procedure's result order
                // changes, this exclusion must change too.
                fieldsToExclude.Add(new TableFieldExclusion("Table2", "Notes"));
            }
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }


        /// <summary>
        /// Loads the reservation summary for the passed user as eight named result sets, with only
        /// CancelReason left unencoded.
        /// </summary>
        public static DataSet GetReservationSummaryLoadData(int reservationId, VirtualIdentity webUser)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_ReservationSummary_LoadData");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUser.UserId);
            var ds = new DataSet();
            db.LoadDataSet(cmd, ds, new string[] { "ReservationDetails", "Bookings", "Holidays", "Comments", "CancelReasons", "Attachments", "UdfQuestions", "RoomSetupTypes" });
            var fieldsToExclude = new Collection<TableFieldExclusion>();
            fieldsToExclude.Add(new TableFieldExclusion("CancelReasons", "CancelReason"));
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }

        /// <summary>
        /// Reloads the bookings of a reservation summary without encoding.
        /// GetBookingsForReservationSummary names the same procedure in brackets and also binds
        /// LookupRules and SelectionType before encoding.
        /// </summary>
        public static DataTable GetReservationSummaryBookings(int reservationId, int webUserId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_ReservationSummary_GetBookings");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            var ds = new DataSet();
            db.LoadDataSet(cmd, ds, new string[] { "Bookings" });
            // LoadDataSet named the single table Bookings, but it is returned by position.
            return ds.Tables[0];
        }

        /// <summary>
        /// Reads the attachments of one parent record, identified by parent id and parent type. The
        /// set is returned without encoding.
        /// </summary>
        public static DataSet GetAttachments(int parentId, int parentTypeId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_Attachments_Get");
            db.AddInParameter(cmd, "ParentId", DbType.Int32, parentId);
            db.AddInParameter(cmd, "ParentTypeId", DbType.Int32, parentTypeId);
            var ds = new DataSet();
            db.LoadDataSet(cmd, ds, new string[] { "Attachments" });
            return ds;
        }

        /// <summary>
        /// Loads UDF questions and answers for one reservation for the thread user, encoded with no
        /// exclusions.
        /// </summary>
        public static DataSet RefreshUdfsData(int reservationId)
        {
            var db = getDb;
            // The square brackets quote the name as a SQL Server identifier. The same procedure is
            // called as without them.
            var cmd = db.GetStoredProcCommand("[vems_UserDefinedFields_GetForViewing]");
            var ds = new DataSet();
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            // ServiceOrderId -1 is sent with every call from this method.
            db.AddInParameter(cmd, "ServiceOrderId", DbType.Int32, -1);
            db.LoadDataSet(cmd, ds, new string[] { "Questions", "Answers" });
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Returns a data view containing the Description, Id columns. (It also contains a sequence column, but its the sort order.)
        /// </summary>
        /// <param name="udfDefinition">The UDF definition id.</param>
        /// <param name="showNone">Whether to show (none) at the start of the list or not.</param>
        public static DataView UDFDefinitionItems(int udfDefinition, bool showNone)
        {

            // Builds a sorted lookup list of UDF items for one definition, with an optional
            // leading "(none)" entry. The returned view is the DefaultView of the table loaded in
            // this call, so it reads that table's rows, including the added entry. Nothing here is
            // encoded.
            var db = getDb;
            var cmd = db.GetStoredProcCommand("ems_CFG_UDFDefinition_Edit_Items");
            // EditType is always 0 here.
            db.AddInParameter(cmd, "EditType", DbType.Int32, 0);
            db.AddInParameter(cmd, "UDFTypeID", DbType.Int32, udfDefinition);

            using (var ds = new DataSet())
            {
                // The single result set is named UDFs but reached by position below.
                db.LoadDataSet(cmd, ds, new string[] { "UDFs" });
                if (showNone)
                {
                    // The "(none)" entry gets ID 0 and no Sequence value. The view sorts a null
                    // Sequence before any sequenced row, so the entry appears first.
                    DataRow dr = ds.Tables[0].NewRow();
                    // The result must have ID and Description columns. Assigning to a column name
                    // the table lacks throws ArgumentException.
                    dr["ID"] = 0;
                    dr["Description"] = "(none)";
                    ds.Tables[0].Rows.Add(dr);
                }
                // Sorting is applied to the view, not the table. The added row stays last in the
                // table itself and appears first only through this view.
                ds.Tables[0].DefaultView.Sort = "Sequence, Description";
                return ds.Tables[0].DefaultView;
            }
        }

        /// <summary>
        /// Deletes one attachment, then loads whatever result set the procedure returns as
        /// Attachments. It is returned without encoding.
        /// </summary>
        public static DataSet DeleteAttachment(int attachmentId, int parentId, int parentTypeId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_Attachment_Delete");
            db.AddInParameter(cmd, "Id", DbType.Int32, attachmentId);
            db.AddInParameter(cmd, "ParentId", DbType.Int32, parentId);
            db.AddInParameter(cmd, "ParentTypeId", DbType.Int32, parentTypeId);
            var ds = new DataSet();
            db.LoadDataSet(cmd, ds, new string[] { "Attachments" });
            return ds;
        }

        public static DataSet GetBookData(int buildingId, int roomTypeId, int setupTypeId, DateTime bookStart,
        DateTime bookEnd, int timeZoneId, string featureXml, int floorId, int attendance,
        int roomId, SetupTypeValidationRules setupTypeRule, int rowCount, string orderBy, bool isVideoConference)
        {
            // This overload passes processTemplateId 0 and a null facility list, so the full
            // template set is used.
            return GetBookData(buildingId, roomTypeId, setupTypeId, bookStart, bookEnd,
                timeZoneId, featureXml, floorId, attendance, roomId, setupTypeRule, rowCount, orderBy, 0, null, isVideoConference);
        }

        /// <summary>
        /// Reads booking grid data for a room search. The templates always come from the thread
        /// principal, so a VirtualIdentity must be on the thread even though every other input is
        /// passed in.
        /// </summary>
        public static DataSet GetBookData(int buildingId, int roomTypeId, int setupTypeId, DateTime bookStart,
        DateTime bookEnd, int timeZoneId, string featureXml, int floorId, int attendance,
        int roomId, SetupTypeValidationRules setupTypeRule, int rowCount, string orderBy,
        int processTemplateId, string facilityIdsXml, bool isVideoConference)
        {
            // A processTemplateId of 0 sends the XML for all of the user's templates. Any other
            // value sends only that template.
            var templatesXml = processTemplateId == 0 ? currentWebUser.Templates.ToXml(true) : currentWebUser.Templates.ToXml(processTemplateId);
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_Common_GetBookData");
            db.AddInParameter(cmd, "buildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "roomTypeId", DbType.Int32, roomTypeId);
            db.AddInParameter(cmd, "setupTypeId", DbType.Int32, setupTypeId);
            db.AddInParameter(cmd, "bookStart", DbType.DateTime, bookStart);
            db.AddInParameter(cmd, "bookEnd", DbType.DateTime, bookEnd);
            db.AddInParameter(cmd, "timeZoneId", DbType.Int32, timeZoneId);
            // The feature and facility lists are cleaned and bound as plain strings here, while
            // GetBookRooms binds its feature list as DbType.Xml.
            db.AddInParameter(cmd, "featureXml", DbType.String, Core.Utilities.CleanStringParameter(featureXml));
            db.AddInParameter(cmd, "floorId", DbType.Int32, floorId);
            db.AddInParameter(cmd, "attendance", DbType.Int32, attendance);
            db.AddInParameter(cmd, "roomId", DbType.Int32, roomId);
            db.AddInParameter(cmd, "templateXml", DbType.String, templatesXml);
            // The enum is cast to its integer, so renumbering SetupTypeValidationRules changes the
            // FilterType value that the procedure receives.
            db.AddInParameter(cmd, "FilterType", DbType.Int32, (int)setupTypeRule);
            db.AddInParameter(cmd, "RowCount", DbType.Int32, rowCount);
            // orderBy is bound as a parameter value and is not part of any SQL text, so the string
            // reaches the procedure unchanged.
            db.AddInParameter(cmd, "SortBy", DbType.String, orderBy);
            db.AddInParameter(cmd, "FacilityIdsXml", DbType.String, Core.Utilities.CleanStringParameter(facilityIdsXml));
            db.AddInParameter(cmd, "IsVideoConference", DbType.Boolean, isVideoConference);
            var ds = new DataSet();
            // Seven result sets, from GmtTimes to ResourceBookings, are named in order and encoded
            // with no exclusions.
            db.LoadDataSet(cmd, ds, new string[] { "GmtTimes", "BookBuildings", "BookRooms", "Bookings", "BuildingHours", "RoomResource", "ResourceBookings" });
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Searches for bookable rooms for the passed user. Room types, setup types, floors and
        /// facilities are sent as XML lists. Unlike GetBookData, the user id and templates both
        /// come from webUser, and isVideoConference defaults to false.
        /// </summary>
        public static DataSet GetBookRooms(string roomTypeXml, string setupTypeXml, DateTime bookStart,
        DateTime bookEnd, int timeZoneId, string featureXml, string floorXml, int attendance,
        int roomId, SetupTypeValidationRules setupTypeRule, int rowCount, string orderBy,
        int processTemplateId, string facilityIdsXml, VirtualIdentity webUser, bool isVideoConference = false)
        {
            // Same template choice as GetBookData, but taken from the passed-in user rather than
            // the thread principal.
            var templatesXml = processTemplateId == 0 ? webUser.Templates.ToXml(true) : webUser.Templates.ToXml(processTemplateId);
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_Common_GetBookRooms");
            var ds = new DataSet();
            db.AddInParameter(cmd, "RoomTypesXml", DbType.Xml, roomTypeXml);
            db.AddInParameter(cmd, "SetupTypesXml", DbType.Xml, setupTypeXml);
            db.AddInParameter(cmd, "bookStart", DbType.DateTime, bookStart);
            db.AddInParameter(cmd, "bookEnd", DbType.DateTime, bookEnd);
            db.AddInParameter(cmd, "timeZoneId", DbType.Int32, timeZoneId);
            // The feature list is cleaned first and then bound as DbType.Xml.
            db.AddInParameter(cmd, "featureXml", DbType.Xml, Core.Utilities.CleanStringParameter(featureXml));
            db.AddInParameter(cmd, "FloorsXML", DbType.Xml, floorXml);
            db.AddInParameter(cmd, "attendance", DbType.Int32, attendance);
            db.AddInParameter(cmd, "roomId", DbType.Int32, roomId);
            // If the chosen template XML is null, this falls back to the full template list, so
            // the parameter is never null when the chosen XML is null.
            db.AddInParameter(cmd, "templateXml", DbType.Xml, templatesXml ?? webUser.Templates.ToXml(true));
            db.AddInParameter(cmd, "FilterType", DbType.Int32, (int)setupTypeRule);
            db.AddInParameter(cmd, "RowCount", DbType.Int32, rowCount);
            db.AddInParameter(cmd, "SortBy", DbType.String, orderBy);
            db.AddInParameter(cmd, "FacilityIdsXml", DbType.Xml, facilityIdsXml);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUser.UserId);


            if (isVideoConference)
            {
                // add potential parameter this way, so classic still works until we can update all the procs that use this proc;
                db.AddInParameter(cmd, "IsVideoConference", DbType.Int32, isVideoConference);
            }
            // Four result sets are named BookBuildings, BookRooms, BuildingHours and
            // AvailableBuildings.
            db.LoadDataSet(cmd, ds, new string[] { "BookBuildings", "BookRooms", "BuildingHours", "AvailableBuildings" });
            // This exclusion list is empty, so every column is subject to encoding.
            var fieldsToExclude = new Collection<TableFieldExclusion>();
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }

        /// <summary>
        /// Gets events (bookings) based on filters passed in.
        /// </summary>
        /// <param name="roomTypeXml">CSV of room types as xml</param>
        /// <param name="setupTypeXml">CSV of setup types as xml</param>
        /// <param name="bookStart">Booking start date</param>
        /// <param name="bookEnd">Booking end date</param>
        /// <param name="timeZoneId">Time zone id</param>
        /// <param name="featureXml">CSV of features as xml</param>
        /// <param name="floorXml">CSV of floors as xml</param>
        /// <param name="attendance">Number of attendees</param>
        /// <param name="roomId">Id of room to book</param>
        /// <param name="setupTypeRule">Setup Type Rule</param>
        /// <param name="rowCount">Number of rows to return</param>
        /// <param name="orderBy">Order by column name</param>
        /// <param name="processTemplateId">Template Id of the facilities to search</param>
        /// <param name="facilityIdsXml">CSV of facilities Ids to search on</param>
        /// <param name="isVideoConference">Whether the search is for veido conferencing bookings only</param>
        public static DataSet GetBookEvents(string roomTypeXml, string setupTypeXml, DateTime bookStart,
        DateTime bookEnd, int timeZoneId, string featureXml, string floorXml, int attendance,
        int roomId, SetupTypeValidationRules setupTypeRule, int rowCount, string orderBy,
        int processTemplateId, string facilityIdsXml, bool isVideoConference, VirtualIdentity webUser)
        {
            // A processTemplateId of 0 selects all of the user's templates. Any other value
            // selects only that template.
            var templatesXml = processTemplateId == 0 ? webUser.Templates.ToXml(true) : webUser.Templates.ToXml(processTemplateId);
            // Works like GetBookRooms but returns bookings. No WebUserId is bound, and the
            // video-conference flag is always sent as a Boolean. templatesXml is bound as chosen,
            // without the full-list fallback that GetBookRooms applies.
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_Common_GetBookEvents");
            db.AddInParameter(cmd, "RoomTypesXml", DbType.Xml, roomTypeXml);
            db.AddInParameter(cmd, "SetupTypesXml", DbType.Xml, setupTypeXml);
            db.AddInParameter(cmd, "bookStart", DbType.DateTime, bookStart);
            db.AddInParameter(cmd, "bookEnd", DbType.DateTime, bookEnd);
            db.AddInParameter(cmd, "timeZoneId", DbType.Int32, timeZoneId);
            db.AddInParameter(cmd, "featureXml", DbType.Xml, Core.Utilities.CleanStringParameter(featureXml));
            db.AddInParameter(cmd, "FloorsXML", DbType.Xml, floorXml);
            db.AddInParameter(cmd, "attendance", DbType.Int32, attendance);
            db.AddInParameter(cmd, "roomId", DbType.Int32, roomId);
            db.AddInParameter(cmd, "templateXml", DbType.Xml, templatesXml);
            db.AddInParameter(cmd, "FilterType", DbType.Int32, (int)setupTypeRule);
            db.AddInParameter(cmd, "RowCount", DbType.Int32, rowCount);
            db.AddInParameter(cmd, "SortBy", DbType.String, orderBy);
            db.AddInParameter(cmd, "FacilityIdsXml", DbType.String, Core.Utilities.CleanStringParameter(facilityIdsXml));
            db.AddInParameter(cmd, "IsVideoConference", DbType.Boolean, isVideoConference);
            var ds = new DataSet();
            // Only two result sets are named, Bookings and BuildingHours. Both are encoded with no
            // exclusions.
            db.LoadDataSet(cmd, ds, new string[] { "Bookings", "BuildingHours" });
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }


        /// <summary>
        /// Gets a list of bookings for a reservation summary
        /// </summary>
        /// <param name="reservationId">Reservation Id</param>
        /// <param name="selectionType">Selection Type flag</param>
        /// <param name="webUserId">WebUser Id</param>
        public static DataTable GetBookingsForReservationSummary(int reservationId, int selectionType, int webUserId)
        {
            // selectionType and webUserId go through unchanged, and the user is not read from the
            // thread. Only the first result table is kept and encoded.
            var db = getDb;
            var cmd = db.GetStoredProcCommand("[webapp_ReservationSummary_GetBookings]");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            // LookupRules is always true from this method.
            db.AddInParameter(cmd, "LookupRules", DbType.Boolean, true);
            db.AddInParameter(cmd, "SelectionType", DbType.Int32, selectionType);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            var ds = db.ExecuteDataSet(cmd);
            var table = ds.Tables[0];
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table);
            return table;
        }

        /// <summary>
        /// Finds the rooms related to one room, and their availability on the given dates and
        /// times, for the passed user. The five result sets are named in order, starting with
        /// ReleatedRooms.
        /// </summary>
        public static DataSet GetRelatedRoomsAndAvailability(int roomId, int processTemplateId, string datesXml,
        TimeSpan eventStart, TimeSpan eventEnd, int timeZoneId, int setupTypeId, VirtualIdentity webUser)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_RoomRequest_GetRelatedRoomsAndAvailability");
            var ds = new DataSet();
            db.AddInParameter(cmd, "RoomId", DbType.Int32, roomId);
            db.AddInParameter(cmd, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(cmd, "DateXml", DbType.Xml, datesXml);
            // The TimeSpan is turned into its string form before being parsed as a time. For
            // example, 9 h 30 min becomes "09:30:00", and only the time of day reaches the
            // procedure.
            db.AddInParameter(cmd, "EventStart", DbType.DateTime, Core.Utilities.GetTime(eventStart.ToString()));
            db.AddInParameter(cmd, "EventEnd", DbType.DateTime, Core.Utilities.GetTime(eventEnd.ToString()));
            db.AddInParameter(cmd, "TimeZoneId", DbType.Int32, timeZoneId);
            // Negative setup type ids, such as -1 for none chosen, are sent as 0.
            db.AddInParameter(cmd, "SetupTypeId", DbType.Int32, setupTypeId < 0 ? 0 : setupTypeId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUser.UserId);

            // These table names are assigned by position. Other code that looks tables up by name
            // depends on this spelling and order.
            db.LoadDataSet(cmd, ds, new string[] { "ReleatedRooms", "AvailableDates", "ServiceDetails", "CountOfBookingsByDate", "Holidays" });
            // The Alert column of AvailableDates keeps its raw text. Every other column in the
            // five tables is subject to encoding.
            var fieldsToExclude = new Collection<TableFieldExclusion>
            {
                new TableFieldExclusion("AvailableDates", "Alert")
            };
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }

        /// <summary>
        /// Loads the service categories, resources and UDFs available for a request. The lookup
        /// uses the template, the last booking time and building, the service-only flag, and XML
        /// lists of buildings and rooms. No user id is sent.
        /// </summary>
        public static DataSet GetServicesForEasyPass(int processTemplateId, DateTime lastBookingStart,
        string buildingsXml, bool isServiceOnly, int timezoneId, int lastBookingBuildingId, string roomsXml)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("[vems_RoomRequest_GetServices]");
            var ds = new DataSet();
            db.AddInParameter(cmd, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(cmd, "LastBookingDateTime", DbType.DateTime, lastBookingStart);
            db.AddInParameter(cmd, "BuildingsXml", DbType.Xml, buildingsXml);
            db.AddInParameter(cmd, "IsServiceOnly", DbType.Boolean, isServiceOnly);
            db.AddInParameter(cmd, "TimeZoneId", DbType.Int32, timezoneId);
            db.AddInParameter(cmd, "LastBookingBuildingId", DbType.Int32, lastBookingBuildingId);
            db.AddInParameter(cmd, "RoomsXml", DbType.Xml, roomsXml);

            // Nine result sets are named in order, and the exclusions below refer to three of
            // them.
            db.LoadDataSet(cmd, ds, new string[] { "Categories", "CategoryGroups",
            "Resources", "CategoryServices", "UdfQuestions", "UdfItems", "ResourceGroups", "ResourceItems", "ResourcePackages"});
            var fieldsToExclude = new Collection<TableFieldExclusion>
            {
                new TableFieldExclusion("CategoryServices", "ServiceTypeDescription"),
                new TableFieldExclusion("Categories", "TermsAndConditions"),
                new TableFieldExclusion("Resources", "Alert")
            };
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }

        /// <summary>
        /// Same inputs, table names and exclusions as GetServicesForEasyPass; only the procedure
        /// called differs.
        /// </summary>
        public static DataSet GetServicesAvailableForRoom(int processTemplateId, DateTime lastBookingStart,
        string buildingsXml, bool isServiceOnly, int timezoneId, int lastBookingBuildingId, string roomsXml)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("[webapp_RoomRequest_GetAvailableServices]");
            var ds = new DataSet();
            db.AddInParameter(cmd, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(cmd, "LastBookingDateTime", DbType.DateTime, lastBookingStart);
            db.AddInParameter(cmd, "BuildingsXml", DbType.Xml, buildingsXml);
            db.AddInParameter(cmd, "IsServiceOnly", DbType.Boolean, isServiceOnly);
            db.AddInParameter(cmd, "TimeZoneId", DbType.Int32, timezoneId);
            db.AddInParameter(cmd, "LastBookingBuildingId", DbType.Int32, lastBookingBuildingId);
            db.AddInParameter(cmd, "RoomsXml", DbType.Xml, roomsXml);

            db.LoadDataSet(cmd, ds, new string[] { "Categories", "CategoryGroups",
            "Resources", "CategoryServices", "UdfQuestions", "UdfItems", "ResourceGroups", "ResourceItems", "ResourcePackages"});
            var fieldsToExclude = new Collection<TableFieldExclusion>
            {
                new TableFieldExclusion("CategoryServices", "ServiceTypeDescription"),
                new TableFieldExclusion("Categories", "TermsAndConditions"),
                new TableFieldExclusion("Resources", "Alert")
            };
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }

        /// <summary>
        /// Adds bookings and service orders to an existing reservation under the passed user's
        /// audit name. Nothing is returned, so a failure shows up only as an exception from
        /// ExecuteNonQuery.
        /// </summary>
        public static void AddBookings(Reservation reservation, VirtualIdentity webUser)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_RoomRequest_AddBookings");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservation.Id);
            db.AddInParameter(cmd, "AuditName", DbType.String, webUser.AuditName);
            db.AddInParameter(cmd, "WebTemplateId", DbType.Int32, reservation.RulesTemplate.Id);
            // The booking XML is built with the template's reserve, request and conflict status
            // ids, so the template must be set on the reservation before this call.
            db.AddInParameter(cmd, "BookingsXml", DbType.String, reservation.Bookings.ToXml(reservation.RulesTemplate.ReserveStatusId, reservation.RulesTemplate.RequestStatusId, reservation.RulesTemplate.ConflictStatusId));
            // Service orders are serialized by their own ToXml, with no status ids.
            db.AddInParameter(cmd, "ServiceOrdersXml", DbType.String, reservation.ServiceOrders.ToXml());
            db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Creates a reservation with one procedure call from the Reservation object and the passed
        /// user. It returns the new reservation id, the report setup id and the service-order
        /// violation flag, read from output parameters. RulesTemplate must be set, because its id,
        /// status ids and parameters are read while binding.
        /// </summary>
        public static SaveReservationResult SaveReservation(Reservation reservation, VirtualIdentity webUser)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("[vems_RoomRequest_SaveReservation]");
            // EventName is bound as given, while the Comment below is cleaned first.
            db.AddInParameter(cmd, "EventName", DbType.String, reservation.EventName);
            db.AddInParameter(cmd, "EventTypeId", DbType.Int32, reservation.EventTypeId);
            db.AddInParameter(cmd, "Comment", DbType.String, Core.Utilities.CleanStringParameter(reservation.Comment));
            db.AddInParameter(cmd, "CommentTypeId", DbType.Int32, reservation.CommentTypeId);
            db.AddInParameter(cmd, "TimeZoneId", DbType.Int32, reservation.TimezoneId);
            db.AddInParameter(cmd, "GroupId", DbType.Int32, reservation.GroupId);
            db.AddInParameter(cmd, "BillingReference", DbType.String, reservation.BillingReference);
            db.AddInParameter(cmd, "PONumber", DbType.String, reservation.PONumber);
            db.AddInParameter(cmd, "ContactId", DbType.Int32, reservation.ContactId);
            // The free-text contact is sent only when no contact id is chosen (ContactId 0).
            // Otherwise an empty string is sent.
            db.AddInParameter(cmd, "TempContact", DbType.String, (reservation.ContactId == 0 ? reservation.TempContact : string.Empty));
            db.AddInParameter(cmd, "Phone", DbType.String, reservation.Phone);
            db.AddInParameter(cmd, "Fax", DbType.String, reservation.Fax);
            db.AddInParameter(cmd, "EmailAddress", DbType.String, reservation.EmailAddress);
            db.AddInParameter(cmd, "AltContactId", DbType.Int32, reservation.AltContactId);
            // The alternate contact follows the same rule: free text is sent only when
            // AltContactId is 0.
            db.AddInParameter(cmd, "AltTempContact", DbType.String, (reservation.AltContactId == 0 ? reservation.AltTempContact : string.Empty));
            db.AddInParameter(cmd, "AltPhone", DbType.String, reservation.AltPhone);
            db.AddInParameter(cmd, "AltFax", DbType.String, reservation.AltFax);
            db.AddInParameter(cmd, "AltEmailAddress", DbType.String, reservation.AltEmailAddress);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUser.UserId);
            db.AddInParameter(cmd, "AuditName", DbType.String, webUser.AuditName);
            // The rules template id is sent as ProcessTemplateId.
            db.AddInParameter(cmd, "ProcessTemplateId", DbType.Int32, reservation.RulesTemplate.Id);
            db.AddInParameter(cmd, "UdfsXml", DbType.String, reservation.Udfs.ToXml());
            db.AddInParameter(cmd, "BookingsXml", DbType.String, reservation.Bookings.ToXml(reservation.RulesTemplate.ReserveStatusId, reservation.RulesTemplate.RequestStatusId, reservation.RulesTemplate.ConflictStatusId));
            db.AddInParameter(cmd, "ServiceOrdersXml", DbType.String, reservation.ServiceOrders.ToXml());
            db.AddInParameter(cmd, "SodAttendeesXml", DbType.String, reservation.ServiceOrders.AttendeesToXml());
            // The three status ids are sent both inside BookingsXml and as separate parameters.
            db.AddInParameter(cmd, "ConflictStatusId", DbType.Int32, reservation.RulesTemplate.ConflictStatusId);
            db.AddInParameter(cmd, "RequestStatusId", DbType.Int32, reservation.RulesTemplate.RequestStatusId);
            db.AddInParameter(cmd, "ReserveStatusId", DbType.Int32, reservation.RulesTemplate.ReserveStatusId);
            // Phone and fax labels fall back to "Phone" and "Fax" when the template does not
            // define them.
            db.AddInParameter(cmd, "DefaultPhoneLabel", DbType.String, reservation.RulesTemplate.GetParameter("DefaultPhone1Label", "Phone"));
            db.AddInParameter(cmd, "DefaultFaxLabel", DbType.String, reservation.RulesTemplate.GetParameter("DefaultPhone2Label", "Fax"));
            // The reservation source comes from the template, with the site-wide EmsParameters
            // value as the fallback.
            db.AddInParameter(cmd, "ReservationSourceId", DbType.Int32, reservation.RulesTemplate.GetParameter("VEMS_ReservationSource", EmsParameters.ReservationSource));
            db.AddInParameter(cmd, "AllBookingsAtSameTime", DbType.Boolean, reservation.AllBookingsAtSameTime);
            // The output sizes are 1 byte for the Boolean and 4 for each Int32. The values are
            // read only after ExecuteNonQuery returns.
            db.AddOutParameter(cmd, "ServiceOrderViolation", DbType.Boolean, 1);
            // ReservationId is an output only. Any Id already on the Reservation object is not
            // sent by this method.
            db.AddOutParameter(cmd, "ReservationId", DbType.Int32, 4);
            db.AddOutParameter(cmd, "ReportSetupId", DbType.Int32, 4);
            // CleanStringParameter's result is turned into a string. ToString is called on
            // whatever it returns, so a null return here would throw.
            db.AddInParameter(cmd, "TempRoomDescription", DbType.String, Core.Utilities.CleanStringParameter(reservation.TempRoomDescription).ToString());
            // After this call, the three output parameters hold the values the procedure set.
            db.ExecuteNonQuery(cmd);


            // The three outputs are converted through GetBool and GetInt rather than direct casts.
            return new SaveReservationResult
            {
                ServiceOrderViolation = Core.Utilities.GetBool(db.GetParameterValue(cmd, "ServiceOrderViolation")),
                ReservationId = Core.Utilities.GetInt(db.GetParameterValue(cmd, "ReservationId")),
                ReportSetupId = Core.Utilities.GetInt(db.GetParameterValue(cmd, "ReportSetupId"))
            };
        }

        public static void AddAttachment(int parentId, int parentTypeId, string fileName, byte[] file, string description, VirtualIdentity currentWebUser)
        {
            // The audit name comes from the explicitly passed user, not from the thread principal.
            AddAttachment(parentId, parentTypeId, fileName, file, description, currentWebUser.AuditName);
        }

        public static void AddAttachment(int parentId, int parentTypeId, string fileName, byte[] file, string description)
        {
            // This overload needs the thread principal to be a VirtualIdentity.
            AddAttachment(parentId, parentTypeId, fileName, file, description, currentWebUser.AuditName);
        }

        /// <summary>
        /// All attachment overloads end here. Parent id and type identify the record, and the file
        /// bytes go as one Binary value. Only the description is cleaned; fileName is bound as
        /// given.
        /// </summary>
        public static void AddAttachment(int parentId, int parentTypeId, string fileName, byte[] file, string description, string auditName)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_Attachment_Save");
            db.AddInParameter(cmd, "ParentTypeId", DbType.Int32, parentTypeId);
            db.AddInParameter(cmd, "parentId", DbType.Int32, parentId);
            db.AddInParameter(cmd, "FileName", DbType.String, fileName);
            // The file content is sent whole as one binary parameter.
            db.AddInParameter(cmd, "File", DbType.Binary, file);
            db.AddInParameter(cmd, "AuditName", DbType.String, auditName);
            db.AddInParameter(cmd, "Description", DbType.String, Core.Utilities.CleanStringParameter(description));
            db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Saves a classic-form web request and returns its new id. Unlike SaveReservation, it
        /// takes free-text group and contact names, a single room, building and setup, and the
        /// dates as an XML string.
        /// </summary>
        public static int SaveWebRequest(Reservation reservation, DateTime eventStart, DateTime eventEnd,
        string datesXml, VirtualIdentity webUser)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_ClassicRequestForm_SaveRequest");

            db.AddInParameter(cmd, "EventName", DbType.String, reservation.EventName);
            db.AddInParameter(cmd, "EventTypeId", DbType.Int32, reservation.EventTypeId);
            db.AddInParameter(cmd, "GroupName", DbType.String, reservation.GroupName);
            db.AddInParameter(cmd, "Contact", DbType.String, reservation.ContactName);
            db.AddInParameter(cmd, "Phone", DbType.String, reservation.Phone);
            db.AddInParameter(cmd, "Fax", DbType.String, reservation.Fax);
            db.AddInParameter(cmd, "EmailAddress", DbType.String, reservation.EmailAddress);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUser.UserId);
            db.AddInParameter(cmd, "AuditName", DbType.String, webUser.AuditName);
            db.AddInParameter(cmd, "StartTime", DbType.DateTime, eventStart);
            db.AddInParameter(cmd, "EndTime", DbType.DateTime, eventEnd);
            db.AddInParameter(cmd, "RoomId", DbType.Int32, reservation.RoomId);
            db.AddInParameter(cmd, "BuildingId", DbType.Int32, reservation.BuildingId);
            db.AddInParameter(cmd, "SetupTypeId", DbType.Int32, reservation.SetupTypeId);
            db.AddInParameter(cmd, "SetupCount", DbType.Int32, reservation.SetupCount);
            db.AddInParameter(cmd, "UdfsXml", DbType.String, reservation.Udfs.ToXml());
            // datesXml is bound as a plain string without cleaning.
            db.AddInParameter(cmd, "DatesXml", DbType.String, datesXml);
            db.AddInParameter(cmd, "ServiceOrderXml", DbType.String, reservation.ServiceOrders.ToXml());
            // Returns the new web request id through the output parameter, converted with GetInt.
            db.AddOutParameter(cmd, "WebRequestId", DbType.Int32, 4);
            db.ExecuteNonQuery(cmd);

            return Core.Utilities.GetInt(db.GetParameterValue(cmd, "WebRequestId"));
        }

        /// <summary>
        /// Returns the number of bookings a web user has made for a given date.
        /// (used for processemplates where the maximum number of bookings per day is > -1)
        /// </summary>
        /// <param name="bookingId">add -1 if sending a new booking, add bookingid you are currently editing if it is an edit (Will exclude the booking id you are editing from the count)</param>
        public static int NumberOfBookingsOnDate(int processTemplateId, DateTime startDate, int bookingId, int webUserId)
        {
            // Counts one user's bookings on one day for a template. The count comes back through
            // the NumberOfBookingsOnDate output parameter.
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_RoomRequest_GetNumberOfBookingsOnDate");
            db.AddInParameter(cmd, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            // Only the calendar date is sent, since .Date drops the time. For example, 14:30 on a
            // day counts as that whole day.
            db.AddInParameter(cmd, "ForDate", DbType.DateTime, startDate.Date);
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddOutParameter(cmd, "NumberOfBookingsOnDate", DbType.Int32, 4);
            db.ExecuteNonQuery(cmd);
            // The output is converted with GetInt once ExecuteNonQuery has filled it.
            return Core.Utilities.GetInt(db.GetParameterValue(cmd, "NumberOfBookingsOnDate"));
        }

        /// <summary>
        /// Validates a service-only request for a building and template on the given dates and
        /// times. The two result sets are named ReservationDetails and Bookings.
        /// </summary>
        public static DataSet ValidateServiceOnlyRequest(int buildingId, int webTemplateId, string datesXml,
        TimeSpan eventStart, TimeSpan eventEnd)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_RoomRequest_ValidateServiceOnly");
            db.AddInParameter(cmd, "BuildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "WebTemplateId", DbType.Int32, webTemplateId);
            db.AddInParameter(cmd, "DatesXml", DbType.String, datesXml);
            // TimeSpan.ToString gives "hh:mm:ss", so 8 h 15 min becomes "08:15:00". A span of a
            // day or more gets a day prefix, for example "1.02:00:00".
            db.AddInParameter(cmd, "EventStartTime", DbType.DateTime, Core.Utilities.GetTime(eventStart.ToString()));
            db.AddInParameter(cmd, "EventEndTime", DbType.DateTime, Core.Utilities.GetTime(eventEnd.ToString()));
            var ds = new DataSet();
            db.LoadDataSet(cmd, ds, new string[] { "ReservationDetails", "Bookings" });
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Loads the edit-reservation data for a given user. Ten result sets are named, and fifteen
        /// table/column pairs skip encoding.
        /// </summary>
        public static DataSet EditReservationLoadData(int reservationId, int webUserId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_EditReservation_LoadData");
            var ds = new DataSet();
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.LoadDataSet(cmd, ds, new string[] { "ReservationDetails", "EventTypes", "Groups",
            "Contacts", "BillingInfo", "RequireBillingRef", "TemplateParameters", "SecurityTemplateSettings",
                                "CommentLabel", "Comment" });
            var fieldsToExclude = new Collection<TableFieldExclusion>();
            // Eleven of the exclusions are ReservationDetails columns: the event name, contact,
            // billing and PO fields, which are the same kinds of values UpdateReservation sends
            // back.
            fieldsToExclude.Add(new TableFieldExclusion("ReservationDetails", "EventName"));
            fieldsToExclude.Add(new TableFieldExclusion("ReservationDetails", "TempContact"));
            fieldsToExclude.Add(new TableFieldExclusion("ReservationDetails", "Phone"));
            fieldsToExclude.Add(new TableFieldExclusion("ReservationDetails", "EmailAddress"));
            fieldsToExclude.Add(new TableFieldExclusion("ReservationDetails", "Fax"));
            fieldsToExclude.Add(new TableFieldExclusion("ReservationDetails", "AltTempContact"));
            fieldsToExclude.Add(new TableFieldExclusion("ReservationDetails", "AltPhone"));
            fieldsToExclude.Add(new TableFieldExclusion("ReservationDetails", "AltFax"));
            fieldsToExclude.Add(new TableFieldExclusion("ReservationDetails", "AltEmailAddress"));
            fieldsToExclude.Add(new TableFieldExclusion("ReservationDetails", "BillingReference"));
            fieldsToExclude.Add(new TableFieldExclusion("ReservationDetails", "PoNumber"));
            fieldsToExclude.Add(new TableFieldExclusion("EventTypes", "Description"));
            fieldsToExclude.Add(new TableFieldExclusion("Groups", "GroupName"));
            fieldsToExclude.Add(new TableFieldExclusion("Contacts", "Contact"));
            fieldsToExclude.Add(new TableFieldExclusion("Comment", "Notes"));
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }

        /// <summary>
        /// Loads reservation details and bookings for reconfirming one booking, for the passed
        /// user.
        /// </summary>
        public static DataSet ReconfirmBookingsLoadData(int bookingId, VirtualIdentity webUser)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_ReconfirmBookings_LoadData");
            var ds = new DataSet();
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUser.UserId);
            db.LoadDataSet(cmd, ds, new string[] { "ReservationDetails", "Bookings" });
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Loads reservation details, bookings and cancel reasons for cancelling. CancelReason is
        /// left unencoded.
        /// </summary>
        public static DataSet CancelBookingsLoadData(int reservationId, int bookingId, int userId = -1)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_CancelBookings_LoadData");
            var ds = new DataSet();
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            // A userId of -1 falls back to the current thread user's id.
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, userId != -1 ? userId : currentWebUser.UserId);
            db.LoadDataSet(cmd, ds, new string[] { "ReservationDetails", "Bookings", "CancelReasons" });
            var fieldsToExclude = new Collection<TableFieldExclusion>();
            fieldsToExclude.Add(new TableFieldExclusion("CancelReasons", "CancelReason"));
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }

        /// <summary>
        /// Loads the cancel reasons with no parameters and encodes every column, including
        /// CancelReason, which the cancel loaders leave unencoded.
        /// </summary>
        public static DataSet GetCancelReasons()
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_CancelReasons");
            var ds = new DataSet();
            // This overload takes a single table name, so the one result set is named
            // "CancelReasons".
            db.LoadDataSet(cmd, ds, "CancelReasons");
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Loads reservation details, bookings and time zones for a user. Only the TimeZone column
        /// stays unencoded.
        /// </summary>
        public static DataSet EditBookingsLoadData(int reservationId, int userId = -1)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_EditBookings_LoadData");
            var ds = new DataSet();
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, userId != -1 ? userId : currentWebUser.UserId);
            db.LoadDataSet(cmd, ds, new string[] { "ReservationDetails", "Bookings", "TimeZones" });
            var fieldsToExclude = new Collection<TableFieldExclusion>();
            fieldsToExclude.Add(new TableFieldExclusion("TimeZones", "TimeZone"));
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }

        /// <summary>
        /// Saves changes to a set of bookings. Every date and time argument is bound on each call,
        /// whatever the mode values are, and the procedure's result comes back as the Bookings
        /// table, encoded.
        /// </summary>
        public static DataSet UpdateBookings(int reservationId, string bookingsXml, int changeDateMode,
        int changeTimeMode, int numberOfDays, DateTime specificDate, int numberOfMinutes,
        DateTime timeEventStart, DateTime timeEventEnd, int timezoneId, string auditName = "")
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_EditBookings_Save");
            var ds = new DataSet();
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            // The XML is bound under the singular name BookingXml.
            db.AddInParameter(cmd, "BookingXml", DbType.String, bookingsXml);
            db.AddInParameter(cmd, "ChangeDateMode", DbType.Int32, changeDateMode);
            db.AddInParameter(cmd, "ChangeTimeMode", DbType.Int32, changeTimeMode);
            db.AddInParameter(cmd, "NumberOfDays", DbType.Int32, numberOfDays);
            // Each date is passed through CleanDateParameter before it is sent. The number of days
            // and minutes are used according to the change mode values.
            db.AddInParameter(cmd, "SpecificDate", DbType.DateTime, Core.Utilities.CleanDateParameter(specificDate));
            db.AddInParameter(cmd, "NumberOfMinutes", DbType.Int32, numberOfMinutes);
            db.AddInParameter(cmd, "TimeEventStart", DbType.DateTime, Core.Utilities.CleanDateParameter(timeEventStart));
            db.AddInParameter(cmd, "TimeEventEnd", DbType.DateTime, Core.Utilities.CleanDateParameter(timeEventEnd));
            db.AddInParameter(cmd, "TimeZoneID", DbType.Int32, timezoneId);
            // An empty or null auditName falls back to the current user's audit name.
            db.AddInParameter(cmd, "User", DbType.String, !string.IsNullOrEmpty(auditName) ? auditName : currentWebUser.AuditName);
            db.LoadDataSet(cmd, ds, new string[] { "Bookings" });
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Cancels the bookings listed in the XML with a reason id and notes. Nothing is returned.
        /// </summary>
        public static void CancelBookings(int reservationId, string bookingsXml, int cancelReason, string cancelNotes, string auditName = null)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_Common_CancelBookings");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            // Only a null auditName falls back to the current user. An empty string is sent as it
            // is, unlike the methods that test IsNullOrEmpty.
            db.AddInParameter(cmd, "AuditName", DbType.String, auditName ?? currentWebUser.AuditName);
            db.AddInParameter(cmd, "BookingsXml", DbType.String, bookingsXml);
            db.AddInParameter(cmd, "CancelReason", DbType.Int32, cancelReason);
            // cancelNotes is sent without cleaning.
            db.AddInParameter(cmd, "CancelNotes", DbType.String, cancelNotes);
            db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Sends one status id together with the bookings XML, under the passed user's audit name.
        /// Nothing is returned.
        /// </summary>
        public static void ReconfirmBookings(int statusId, string bookingsXml, VirtualIdentity webUser)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_ReconfirmBookings_Save");
            db.AddInParameter(cmd, "statusId", DbType.Int32, statusId);
            db.AddInParameter(cmd, "AuditName", DbType.String, webUser.AuditName);
            db.AddInParameter(cmd, "BookingsXml", DbType.String, bookingsXml);
            db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Cancels bookings from the reservation summary for the passed user, with LookupRules sent
        /// true. It returns the first result table, encoded.
        /// </summary>
        public static DataTable ReservationSummaryCancelBooking(int reservationId, string bookingsXml, int selectionType, int cancelReason, string cancelNotes, VirtualIdentity webUser)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_ReservationSummary_CancelBooking");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "AuditName", DbType.String, webUser.AuditName);
            db.AddInParameter(cmd, "BookingsXml", DbType.String, bookingsXml);
            db.AddInParameter(cmd, "LookupRules", DbType.Boolean, true);
            db.AddInParameter(cmd, "SelectionType", DbType.Int32, selectionType);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUser.UserId);
            db.AddInParameter(cmd, "CancelReason", DbType.Int32, cancelReason);
            db.AddInParameter(cmd, "CancelNotes", DbType.String, cancelNotes);
            var table = db.ExecuteDataSet(cmd).Tables[0];
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table);
            return table;
        }

        /// <summary>
        /// Checks in a booking from the reservation summary. Only the first result table is
        /// returned.
        /// </summary>
        public static DataTable ReservationSummaryBookingCheckin(int reservationId, int bookingId, int selectionType, int userId = -1, string auditName = "")
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_ReservationSummary_BookingCheckin");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "SelectionType", DbType.Int32, selectionType);
            // Both defaults fall back to the current user: an empty auditName and a userId of -1.
            db.AddInParameter(cmd, "AuditName", DbType.String, !string.IsNullOrEmpty(auditName) ? auditName : currentWebUser.AuditName);
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, userId != -1 ? userId : currentWebUser.UserId);
            var table = db.ExecuteDataSet(cmd).Tables[0];
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table);
            return table;
        }

        /// <summary>
        /// Cancels one occurrence, with LookupRules sent true. The results are named Success and
        /// Bookings.
        /// </summary>
        public static DataSet ReservationSummaryCancelOccurrence(int reservationId, int bookingId, int selectionType, int cancelReason, string cancelNotes, int userId = -1, string auditName = "")
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_ReservationSummary_CancelOccurence");
            var ds = new DataSet();
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            // An empty auditName and a userId of -1 fall back to the current thread user.
            db.AddInParameter(cmd, "AuditName", DbType.String, !string.IsNullOrEmpty(auditName) ? auditName : currentWebUser.AuditName);
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "LookupRules", DbType.Boolean, true);
            db.AddInParameter(cmd, "SelectionType", DbType.Int32, selectionType);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, userId != -1 ? userId : currentWebUser.UserId);
            db.AddInParameter(cmd, "CancelReason", DbType.Int32, cancelReason);
            db.AddInParameter(cmd, "CancelNotes", DbType.String, cancelNotes);
            db.LoadDataSet(cmd, ds, new string[] { "Success", "Bookings" });
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Reads the confirmation template details for a reservation and booking. No user id is
        /// involved.
        /// </summary>
        public static DataTable GetTemplateConfirmationDetails(int reservationId, int bookingId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_Common_GetConfirmationDetailsForTemplate");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            var table = db.ExecuteDataSet(cmd).Tables[0];
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table);
            return table;
        }

        /// <summary>
        /// Ends a booking now from the summary. auditName comes before userId in the parameter
        /// list, the reverse of the check-in method.
        /// </summary>
        public static DataTable ReservationSummaryEndNow(int reservationId, int bookingId, int selectionType,
            string auditName = null, int userId = -1)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_ReservationSummary_EndNow");
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "SelectionType", DbType.Int32, selectionType);
            // Only a null auditName falls back to the current user's name. A userId of -1 falls
            // back to that user's id.
            db.AddInParameter(cmd, "AuditName", DbType.String, auditName ?? currentWebUser.AuditName);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, userId != -1 ? userId : currentWebUser.UserId);
            var table = db.ExecuteDataSet(cmd).Tables[0];
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table);
            return table;
        }

        /// <summary>
        /// Updates a booking's location text. Both the audit name and the user id come from the
        /// thread principal.
        /// </summary>
        public static DataTable ReservationSummaryUpdateODLocation(int reservationId, int bookingId, int selectionType, string odLocation)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_ReservationSummary_UpdateODLocation");
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "SelectionType", DbType.Int32, selectionType);
            db.AddInParameter(cmd, "AuditName", DbType.String, currentWebUser.AuditName);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            // The off-site location text goes into the TempRoomDescription parameter.
            db.AddInParameter(cmd, "TempRoomDescription", DbType.String, odLocation);
            var table = db.ExecuteDataSet(cmd).Tables[0];
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table);
            return table;
        }

        /// <summary>
        /// Changes which booking hosts the reservation, for the passed user, and returns the first
        /// result table.
        /// </summary>
        public static DataTable ReservationSummaryChangeHost(int reservationId, int bookingId, int selectionType, VirtualIdentity webUser)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_ReservationSummary_ChangeHost");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            // The value passed as bookingId is sent as NewHostId, so callers supply the booking
            // that becomes the new host.
            db.AddInParameter(cmd, "NewHostId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "SelectionType", DbType.Int32, selectionType);
            db.AddInParameter(cmd, "AuditName", DbType.String, webUser.AuditName);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUser.UserId);
            var table = db.ExecuteDataSet(cmd).Tables[0];
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table);
            return table;
        }

        /// <summary>
        /// Updates a booking's setup type and count for the passed user and returns the whole
        /// encoded result set.
        /// </summary>
        public static DataSet UpdateSetupTypeAndCount(int bookingId, int setupTypeId, int setupCount, int reservationId, int selectionType, VirtualIdentity webUser)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_ReservationSummary_UpdateSetup");
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "SetupTypeId", DbType.Int32, setupTypeId);
            db.AddInParameter(cmd, "SetupCount", DbType.Int32, setupCount);
            db.AddInParameter(cmd, "AuditName", DbType.String, webUser.AuditName);
            db.AddInParameter(cmd, "SelectionType", DbType.Int32, selectionType);
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUser.UserId);
            var ds = db.ExecuteDataSet(cmd);
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Lists locations for a host change, with the current host in a second table, for the
        /// thread user.
        /// </summary>
        public static DataSet ReservationSummaryGetLocationsForHostChange(int reservationId, int bookingId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_ReservationSummary_GetLocationsForHostChange");
            var ds = new DataSet();

            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            db.LoadDataSet(cmd, ds, new string[] { "Bookings", "CurrentHost" });
            var fieldsToExclude = new Collection<TableFieldExclusion>();
            // The Location column of Bookings is returned without encoding.
            fieldsToExclude.Add(new TableFieldExclusion("Bookings", "Location"));
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }

        /// <summary>
        /// Reads the setup options and booking details for one booking, with no user id.
        /// </summary>
        public static DataSet ReservationSummaryGetSetupsForBooking(int bookingId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_ReservationSummary_GetSetupsForBooking");
            var ds = new DataSet();

            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            // No EncodeText call is made here, so this data is returned as the procedure gives it.
            db.LoadDataSet(cmd, ds, new string[] { "Setups", "BookingDetails"});

            return ds;
        }

        /// <summary>
        /// Gathers reservation, booking and service order data for an email for the thread user.
        /// The five named tables are all encoded.
        /// </summary>
        public static DataSet GetReservationDetailsForEmail(int reservationId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_Common_GetReservationDetailsForEmail");
            var ds = new DataSet();
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            db.LoadDataSet(cmd, ds, new string[] { "ReservationDetails", "Bookings", "ServiceOrders", "ServiceOrderDetails", "HeaderMessage" });
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Loads calendar-file data for a reservation or booking with the usual filter ids. No user
        /// id is sent.
        /// </summary>
        public static DataSet GetIcsData(int reservationId, int bookingId, int enforceDisplayOnWeb, int buildingId, int groupTypeId, int groupId, int eventTypeId, int roomId, int statusId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_Common_GetIcsData");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "EnforceDisplayOnWeb", DbType.Int32, enforceDisplayOnWeb);
            db.AddInParameter(cmd, "BuildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "GroupTypeId", DbType.Int32, groupTypeId);
            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            db.AddInParameter(cmd, "EventTypeId", DbType.Int32, eventTypeId);
            db.AddInParameter(cmd, "RoomId", DbType.Int32, roomId);
            db.AddInParameter(cmd, "StatusId", DbType.Int32, statusId);
            var ds = db.ExecuteDataSet(cmd);
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        public static DataSet GetConfirmationData(int reservationId, int? webTemplateFormat, int webTemplateId)
        {
            // A reportSetupId of -1 is used when none is given.
            return GetConfirmationData(reservationId, webTemplateFormat, webTemplateId, -1);
        }

        /// <summary>
        /// Loads confirmation content. The seven named tables end with SuppressPricing, and
        /// reportSetupId is always bound.
        /// </summary>
        public static DataSet GetConfirmationData(int reservationId, int? webTemplateFormat, int webTemplateId, int reportSetupId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_Common_GetConfirmation");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "WebTemplateId", DbType.Int32, webTemplateId);
            // The parameter is omitted when no format is given, so the procedure uses its own
            // default instead of receiving NULL.
            if (webTemplateFormat.HasValue)
            {
                db.AddInParameter(cmd, "WebTemplateFormat", DbType.Int32, webTemplateFormat);
            }
            db.AddInParameter(cmd, "ReportSetupId", DbType.Int32, reportSetupId);
            var ds = new DataSet();
            db.LoadDataSet(cmd, ds, new string[] { "Items", "ResDetails", "Department", "Transactions", "Fields", "MaxRoomLength", "SuppressPricing" });
            var fieldsToExclude = new Collection<TableFieldExclusion>();
            // MessageHTML and Symbol are kept raw so that stored HTML and currency symbols are not
            // encoded.
            fieldsToExclude.Add(new TableFieldExclusion("Items", "MessageHTML"));
            fieldsToExclude.Add(new TableFieldExclusion("Items", "Symbol"));
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }

        /// <summary>
        /// Same shape as GetConfirmationData, but the thread user's id is added and no
        /// ReportSetupId is sent. The eight named tables end with ConfirmationTitle and
        /// ReservationEmails.
        /// </summary>
        public static DataSet ViewReservationSummaryLoadData(int reservationId, int? webTemplateFormat, int webTemplateId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_ViewReservationSummary_LoadData");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "WebTemplateId", DbType.Int32, webTemplateId);
            // As with GetConfirmationData, a null format leaves the parameter off entirely.
            if (webTemplateFormat.HasValue)
            {
                db.AddInParameter(cmd, "WebTemplateFormat", DbType.Int32, webTemplateFormat);
            }
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            var ds = new DataSet();
            db.LoadDataSet(cmd, ds, new string[] { "Items", "ResDetails", "Department", "Transactions", "Fields", "MaxRoomLength", "ConfirmationTitle", "ReservationEmails" });
            var fieldsToExclude = new Collection<TableFieldExclusion>();
            fieldsToExclude.Add(new TableFieldExclusion("Items", "MessageHTML"));
            fieldsToExclude.Add(new TableFieldExclusion("Items", "Symbol"));
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }

        /// <summary>
        /// Saves edits to an existing reservation and reports the result from the UpdateSuccessful
        /// output. The user id and audit name are passed explicitly, and RulesTemplate must be set
        /// because its parameters are read while binding.
        /// </summary>
        public static bool UpdateReservation(Reservation reservation, bool updateBillingRef, bool updatePo,
            int webUserId, string webUserAuditName)
        {
            // A non-positive webUserId stops the update before any database work. This is reported
            // as ArgumentNullException.
            if (webUserId <= 0)
            {
                throw new ArgumentNullException("webUser can not be null.");
            }
            var db = getDb;
            var cmd = db.GetStoredProcCommand("[vems_EditReservation_Save]");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservation.Id);
            db.AddInParameter(cmd, "EventName", DbType.String, reservation.EventName);
            db.AddInParameter(cmd, "EventTypeId", DbType.Int32, reservation.EventTypeId);
            db.AddInParameter(cmd, "GroupId", DbType.Int32, reservation.GroupId);
            db.AddInParameter(cmd, "BillingReference", DbType.String, reservation.BillingReference);
            db.AddInParameter(cmd, "PONumber", DbType.String, reservation.PONumber);
            db.AddInParameter(cmd, "ContactId", DbType.Int32, reservation.ContactId);
            // As in SaveReservation, the free-text name is sent only when ContactId is 0;
            // otherwise an empty string goes.
            db.AddInParameter(cmd, "ContactName", DbType.String, (reservation.ContactId == 0 ? reservation.TempContact : string.Empty));
            db.AddInParameter(cmd, "Phone", DbType.String, reservation.Phone);
            db.AddInParameter(cmd, "Fax", DbType.String, reservation.Fax);
            db.AddInParameter(cmd, "Email", DbType.String, reservation.EmailAddress);
            // The alternate contact is written only when the template, or the site default, shows
            // alternate contact fields.
            db.AddInParameter(cmd, "UpdateAltContact", DbType.Boolean, reservation.RulesTemplate.GetParameter("VEMS_Reservations_ShowAltContact", EmsParameters.ReservationsShowAltContact));
            db.AddInParameter(cmd, "AltContactId", DbType.Int32, reservation.AltContactId);
            db.AddInParameter(cmd, "AltName", DbType.String, (reservation.AltContactId == 0 ? reservation.AltTempContact : string.Empty));
            db.AddInParameter(cmd, "AltPhone", DbType.String, reservation.AltPhone);
            db.AddInParameter(cmd, "AltFax", DbType.String, reservation.AltFax);
            db.AddInParameter(cmd, "AltEmail", DbType.String, reservation.AltEmailAddress);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.AddInParameter(cmd, "AuditName", DbType.String, webUserAuditName);
            // ChangeCounter is sent so that the procedure can compare it with the stored value.
            // UpdateSuccessful reports whether the save went through.
            db.AddInParameter(cmd, "ChangeCounter", DbType.Int32, reservation.ChangeCounter);
            db.AddInParameter(cmd, "DefaultPhoneLabel", DbType.String, reservation.RulesTemplate.GetParameter("DefaultPhone1Label", "Phone"));
            db.AddInParameter(cmd, "DefaultFaxLabel", DbType.String, reservation.RulesTemplate.GetParameter("DefaultPhone2Label", "Fax"));
            db.AddInParameter(cmd, "CommentId", DbType.Int32, reservation.CommentId);
            db.AddInParameter(cmd, "CommentTypeId", DbType.Int32, reservation.CommentTypeId);
            db.AddInParameter(cmd, "Comment", DbType.String, Core.Utilities.CleanStringParameter(reservation.Comment));
            // BillingReference and PONumber are always bound above. These two flags travel with
            // them as separate parameters.
            db.AddInParameter(cmd, "UpdateBillingRef", DbType.Boolean, updateBillingRef);
            db.AddInParameter(cmd, "UpdatePONum", DbType.Boolean, updatePo);
            db.AddOutParameter(cmd, "UpdateSuccessful", DbType.Int32, 4);
            db.ExecuteNonQuery(cmd);
            // The Int32 output is read as a bool through GetBool.
            return Core.Utilities.GetBool(db.GetParameterValue(cmd, "UpdateSuccessful"));
        }

        public static EditBookingResult EditBookingSave(int bookingId, string eventName, int attendance, int roomId, DateTime eventStart,
        DateTime eventEnd, int eventTypeId, int setupTypeId, int changeCounter,
        VirtualIdentity webUser)
        {
            // This overload sends an empty temporary room description.
            return EditBookingSave(bookingId, eventName, attendance, roomId, eventStart, eventEnd, eventTypeId, setupTypeId, changeCounter, string.Empty, webUser);
        }

        /// <summary>
        /// Saves edits to one booking under the passed user's audit name. It returns the Success
        /// flag and an EditViolation code taken from output parameters.
        /// </summary>
        public static EditBookingResult EditBookingSave(int bookingId, string eventName, int attendance, int roomId, DateTime eventStart,
        DateTime eventEnd, int eventTypeId, int setupTypeId, int changeCounter, string tempRoomDescription,
        VirtualIdentity webUser)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_EditBooking_Save");
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "EventName", DbType.String, eventName);
            db.AddInParameter(cmd, "EventTypeId", DbType.Int32, eventTypeId);
            db.AddInParameter(cmd, "Attendance", DbType.Int32, attendance);
            db.AddInParameter(cmd, "RoomId", DbType.Int32, roomId);
            db.AddInParameter(cmd, "EventStart", DbType.DateTime, eventStart);
            db.AddInParameter(cmd, "EventEnd", DbType.DateTime, eventEnd);
            db.AddInParameter(cmd, "SetupTypeId", DbType.Int32, setupTypeId);
            db.AddInParameter(cmd, "ChangeCounter", DbType.Int32, changeCounter);
            db.AddInParameter(cmd, "TempRoomDescription", DbType.String, Core.Utilities.CleanStringParameter(tempRoomDescription));
            db.AddInParameter(cmd, "AuditName", DbType.String, webUser.AuditName);
            db.AddOutParameter(cmd, "Success", DbType.Boolean, 1);
            db.AddOutParameter(cmd, "EditViolation", DbType.Int32, 4);
            db.ExecuteNonQuery(cmd);

            // EditViolation is cast directly to EditBookingErrors, so an integer with no matching
            // member still becomes an enum value.
            return new EditBookingResult
            {
                Success = Core.Utilities.GetBool(db.GetParameterValue(cmd, "Success")),
                ErrorCode = (EditBookingErrors)Core.Utilities.GetInt(db.GetParameterValue(cmd, "EditViolation"))
            };
        }

        /// <summary>
        /// Cancels a web request, sending changeCounter with the request id and the thread user's
        /// audit name.
        /// </summary>
        public static int CancelWebRequst(int webRequestId, int changeCounter)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_WebRequestDetails_CancelRequest");
            db.AddInParameter(cmd, "webRequestId", DbType.Int32, webRequestId);
            db.AddInParameter(cmd, "ChangeCounter", DbType.Int32, changeCounter);
            db.AddInParameter(cmd, "AuditName", DbType.String, currentWebUser.AuditName);
            db.AddOutParameter(cmd, "Success", DbType.Boolean, 1);
            db.ExecuteNonQuery(cmd);
            // The Boolean Success output is returned as an int through GetInt.
            return Core.Utilities.GetInt(db.GetParameterValue(cmd, "Success"));
        }

        /// <summary>
        /// Reads time zone information for an event start. isLotus goes through as a Boolean, and
        /// only the first table is returned.
        /// </summary>
        public static DataTable PamGetTimezone(int timezoneId, DateTime eventStart, bool isLotus)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_Pam_TimezoneInfo");
            db.AddInParameter(cmd, "TimezoneId", DbType.Int32, timezoneId);
            db.AddInParameter(cmd, "EventStart", DbType.DateTime, eventStart);
            db.AddInParameter(cmd, "IsLotus", DbType.Boolean, isLotus);
            var table = db.ExecuteDataSet(cmd).Tables[0];
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table);
            return table;
        }

        /// <summary>
        /// Stores the item id and change key strings on a reservation. Nothing is returned.
        /// </summary>
        public static void AddPamIdsToReservation(int reservationId, string itemId, string changeKey)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_RoomRequest_AddPamIds");
            db.AddInParameter(cmd, "reservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "ItemId", DbType.String, itemId);
            db.AddInParameter(cmd, "changeKey", DbType.String, changeKey);
            db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Loads data for managing a reservation's bookings for the passed user as fifteen named
        /// tables, from ReservationDetails to EventTypes.
        /// </summary>
        public static DataSet PamManageBookingsLoadData(int reservationId, int bookingId, int webTemplateId,
        string bookingsXml, VirtualIdentity webUser)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_PamManageBookings_LoadData");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUser.UserId);
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "WebTemplateId", DbType.Int32, webTemplateId);
            // Cleaned XML text is sent as an Xml-typed parameter.
            db.AddInParameter(cmd, "BookingsXml", DbType.Xml, Core.Utilities.CleanStringParameter(bookingsXml));
            var ds = new DataSet();
            db.LoadDataSet(cmd, ds, new string[] { "ReservationDetails", "CoreBookingDetails", "RelatedBookings",
            "MinMaxDates", "BookRelatedBookings","GmtTimes", "BookBuildings", "BookRooms", "Bookings", "BuildingHours",
                                "AvailableBuildings","CancelReasons", "RulesTemplate", "TemplateParameters", "EventTypes" });
            var fieldsToExclude = new Collection<TableFieldExclusion>();
            fieldsToExclude.Add(new TableFieldExclusion("CoreBookingDetails", "EventName"));
            fieldsToExclude.Add(new TableFieldExclusion("EventTypes", "Description"));
            fieldsToExclude.Add(new TableFieldExclusion("CancelReasons", "CancelReason"));
            fieldsToExclude.Add(new TableFieldExclusion("EventTypes", "Description"));
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }

        /// <summary>
        /// Refreshes booking data around bookStart. The seven named tables are all encoded.
        /// </summary>
        public static DataSet PamManageBookingsBookCallback(int reservationId, int bookingId, int webTemplateId, DateTime bookStart, string bookingsXml)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("[webapp_PamManageBookings_BookData]");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "WebTemplateId", DbType.Int32, webTemplateId);
            db.AddInParameter(cmd, "BookStart", DbType.DateTime, bookStart);
            db.AddInParameter(cmd, "BookingsXml", DbType.String, bookingsXml);
            var ds = new DataSet();
            db.LoadDataSet(cmd, ds, new string[] { "RelatedBookings", "GmtTimes", "BookBuildings", "BookRooms", "Bookings", "BuildingHours", "AvailableBuildings" });
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Saves managed bookings, including an XML list of cancelled bookings. The outcome comes
        /// back through four output parameters.
        /// </summary>
        public static SavePamManageBookingsResult PamManageBookingsSave(int reservationId, string eventName, int eventTypeId, DateTime newEventStart, DateTime newEventEnd, int bookingId, string bookingsXml, int webTemplateId, string cancelledBookingsXml, VirtualIdentity webUser)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("[vems_PamManageBookings_Save]");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "EventName", DbType.String, eventName);
            db.AddInParameter(cmd, "EventTypeId", DbType.Int32, eventTypeId);
            db.AddInParameter(cmd, "RequestedStart", DbType.DateTime, newEventStart);
            db.AddInParameter(cmd, "RequestedEnd", DbType.DateTime, newEventEnd);
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "BookingsXml", DbType.Xml, bookingsXml);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUser.UserId);
            db.AddInParameter(cmd, "AuditName", DbType.String, webUser.AuditName);
            db.AddInParameter(cmd, "WebTemplateId", DbType.Int32, webTemplateId);
            db.AddInParameter(cmd, "CancelBookingXml", DbType.Xml, cancelledBookingsXml);
            db.AddOutParameter(cmd, "OverallSuccess", DbType.Int32, 4);
            // The DateTime outputs are sized at 8 bytes. GetDate converts them after the call.
            db.AddOutParameter(cmd, "GmtStart", DbType.DateTime, 8);
            db.AddOutParameter(cmd, "GmtEnd", DbType.DateTime, 8);
            db.AddOutParameter(cmd, "FailureReason", DbType.Int32, 4);
            db.ExecuteNonQuery(cmd);

            // Success is true only when OverallSuccess converts to exactly 1, so 0 or 2 gives
            // false.
            return new SavePamManageBookingsResult
            {
                Success = Core.Utilities.GetInt(db.GetParameterValue(cmd, "OverallSuccess")) == 1,
                GmtStart = Core.Utilities.GetDate(db.GetParameterValue(cmd, "GmtStart")),
                GmtEnd = Core.Utilities.GetDate(db.GetParameterValue(cmd, "GmtEnd")),
                ErrorCode = (EditBookingErrors)Core.Utilities.GetInt(db.GetParameterValue(cmd, "FailureReason"))
            };
        }

        /// <summary>
        /// Loads a service-only booking for editing, for the thread user. Event name and event type
        /// description stay unencoded.
        /// </summary>
        public static DataSet EditServiceOnlyBookingLoadData(int reservationId, int bookingId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_EditServiceOnlyBooking_LoadData");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            var ds = new DataSet();
            db.LoadDataSet(cmd, ds, new string[] { "EventDetails", "EventTypes", "ServiceOrders", "ServiceOrderDetails", "ResourceGroups", "ResourceItems" });
            var fieldsToExclude = new Collection<TableFieldExclusion>();
            fieldsToExclude.Add(new TableFieldExclusion("EventDetails", "EventName"));
            fieldsToExclude.Add(new TableFieldExclusion("EventTypes", "Description"));
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }

        /// <summary>
        /// Loads the attendees of a reservation for the thread user. Only the first table is
        /// returned.
        /// </summary>
        public static DataTable PamManageResAttendeesLoadData(int reservationId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_PamManageResAttendees_LoadData");
            db.AddInParameter(cmd, "ReservationId", DbType.Int32, reservationId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            var table = db.ExecuteDataSet(cmd).Tables[0];
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table);
            return table;
        }

        /// <summary>
        /// Loads UDF questions, items and answers for any parent record, given by id and type.
        /// </summary>
        public static DataSet UdfEditorLoadData(int parentId, int parentTypeId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_UdfEditor_LoadData");
            var ds = new DataSet();
            db.AddInParameter(cmd, "ParentId", DbType.Int32, parentId);
            db.AddInParameter(cmd, "ParentTypeId", DbType.Int32, parentTypeId);
            db.LoadDataSet(cmd, ds, new string[] { "Questions", "Items", "Answers" });
            // Item descriptions and answer values are returned unencoded.
            var fieldsToExclude = new Collection<TableFieldExclusion>
            {
                new TableFieldExclusion("Items", "ItemDescription"),
                new TableFieldExclusion("Answers", "FieldValue")
            };
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds, fieldsToExclude);
            return ds;
        }

        /// <summary>
        /// Saves UDF answers for a parent record as XML under the passed user's audit name.
        /// </summary>
        public static void UpdateUdfs(int parentId, int parentTypeId, string udfXml, VirtualIdentity webUser)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("vems_UdfEditor_Save");
            db.AddInParameter(cmd, "ParentId", DbType.Int32, parentId);
            db.AddInParameter(cmd, "ParentTypeId", DbType.Int32, parentTypeId);
            db.AddInParameter(cmd, "udfXml", DbType.Xml, udfXml);
            db.AddInParameter(cmd, "AuditName", DbType.String, webUser.AuditName);
            db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Loads dependent UDF items and returns a new DataView over the first result table, with
        /// no encoding.
        /// </summary>
        public static DataView GetUdfDependencies(int parentId, int ParentTypeId, string udfItemsListXml)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("ems_CFG_Edit_DependentUDFs");
            db.AddInParameter(cmd, "ParentID", DbType.Int32, parentId);
            db.AddInParameter(cmd, "ParentTypeID", DbType.Int32, ParentTypeId);
            db.AddInParameter(cmd, "UDFItemsList", DbType.String, udfItemsListXml);
            // The view keeps only rows with DisplayOnWeb = 1. It is sorted by sequence, then
            // parent item, then description.
            return new DataView(db.ExecuteDataSet(cmd).Tables[0])
            {
                Sort = "Sequence, ParentUDFItemID, Description",
                RowFilter = "DisplayOnWeb = 1"
            };
        }

        /// <summary>
        /// Reads one user's bookings for one date, encoded with no exclusions.
        /// </summary>
        public static DataSet GetUserBookingsForDate(int webUserId, DateTime date)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_Common_GetUserBookingsByDate");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            // DbType.Date sends only the date part of the value.
            db.AddInParameter(cmd, "Date", DbType.Date, date);
            var ds = db.ExecuteDataSet(cmd);
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Reads the booked dates in a month for a user. Only the first table is returned.
        /// </summary>
        public static DataTable GetUserBookedDatesForMonth(int webUserId, DateTime date)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_Common_GetUserBookedDatesForMonth");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.AddInParameter(cmd, "Date", DbType.Date, date);
            var table = db.ExecuteDataSet(cmd).Tables[0];
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table);
            return table;
        }

        /// <summary>
        /// Reads process template information for a user in the thread culture.
        /// </summary>
        public static DataSet GetProcessTemplateData(int webUserId, int processTemplateId)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_Common_ProcessTemplateInformation");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.AddInParameter(cmd, "Culture", DbType.String, System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            db.AddInParameter(cmd, "ProcessTemplateId", DbType.Int32, processTemplateId);
            var ds = db.ExecuteDataSet(cmd);
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Reads event counts per date for a user.
        /// </summary>
        public static DataTable GetEventCountsByDate(int webUserId, DateTime date)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_Common_GetEventCountsByDate");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.AddInParameter(cmd, "Date", DbType.Date, date);
            // This result is returned without any EncodeText call.
            return db.ExecuteDataSet(cmd).Tables[0];
        }

        /// <summary>
        /// Searches bookings by free text for a user. searchText is bound without cleaning.
        /// </summary>
        public static DataTable SearchBookings(int webUserId, string searchText)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_Common_BookingSearch");
            db.AddInParameter(cmd, "searchText", DbType.String, searchText);
            // Product is always 0 for this search.
            db.AddInParameter(cmd, "Product", DbType.Int32, 0);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            var table = db.ExecuteDataSet(cmd).Tables[0];
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table);
            return table;
        }

        /// <summary>
        /// Returns MinCapacity and Capacity for one room and setup type.
        /// </summary>
        public static DataTable GetSetupTypeCapacityForRoom(int roomId, int setupTypeId)
        {
            var db = getDb;
            // Inline parameterized SQL reads the room's capacity range for one setup type. No row
            // comes back when the room lacks that setup.
            var cmd = db.GetSqlStringCommand("SELECT MinCapacity, Capacity FROM dbo.tblRoomSetup WHERE RoomID = @RoomId AND SetupTypeID = @SetupTypeId");
            db.AddInParameter(cmd, "RoomId", DbType.Int32, roomId);
            db.AddInParameter(cmd, "SetupTypeId", DbType.Int32, setupTypeId);
            var table = db.ExecuteDataSet(cmd).Tables[0];
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, table);
            return table;
        }

        /// <summary>
        /// Checks one room for conflicts on recurring dates, for the passed user.
        /// </summary>
        public static DataSet GetRoomConflictsForDates(int roomId, int processTemplateId, string dateXml,
        TimeSpan eventStart, TimeSpan eventEnd, int timeZoneId, VirtualIdentity webUser)
        {
            var db = getDb;
            var cmd = db.GetStoredProcCommand("webapp_RoomRequest_GetRoomRecurrenceConflicts");
            db.AddInParameter(cmd, "RoomId", DbType.Int32, roomId);
            db.AddInParameter(cmd, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(cmd, "DateXml", DbType.Xml, dateXml);
            // Only the time-of-day string form of each TimeSpan is sent. For example, 13:00:00
            // becomes a time value.
            db.AddInParameter(cmd, "EventStart", DbType.DateTime, Core.Utilities.GetTime(eventStart.ToString()));
            db.AddInParameter(cmd, "EventEnd", DbType.DateTime, Core.Utilities.GetTime(eventEnd.ToString()));
            db.AddInParameter(cmd, "TimeZoneId", DbType.Int32, timeZoneId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUser.UserId);
            var ds = db.ExecuteDataSet(cmd);
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }
    }
}
