/*
 * Static data-access helpers for the facilities pages: each public method runs one stored
 * procedure and returns its rows, either as a DataSet or as a single DataTable. Every method
 * follows the same path. It gets a Database through getDb, builds a stored-procedure command, and
 * adds parameters. Many of those come from the current thread's principal (currentWebUser) and the
 * current culture. It then loads the result sets under fixed table names and passes the data to
 * Utilities.EncodeText with the EmsParameters.EncodeText setting, often naming columns to exclude.
 * GetLocationDetails goes one step further and maps its tables into Building and Room objects. The
 * class holds no fields, so the methods share only thread-level state and can be called in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Collections.ObjectModel;
using System.Data.Common;

// application
using Obbevo.Security;
using Obbevo.Ems;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Core;
using Obbevo.Web.Core;
using Obbevo.Ems.Configuration;
using Obbevo.Data;
using Utilities = Obbevo.Web.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Facilities
{
    /// <summary>
    /// Sealed with a private constructor and only static members, so it acts as a namespace for the
    /// query methods and is never instantiated.
    /// </summary>
    public sealed class FacilitiesDatabase
    {
        /// <summary>
        /// Private so no instance can be created; every member is static.
        /// </summary>
        private FacilitiesDatabase()
        { }

        #region BrowseFacilities

        /// <summary>
        /// The database method which populates all the lists in the page.
        /// </summary>
        public static DataSet GetBrowseFacilitiesData(
            int buildingId,
            int roomTypeId,
            bool isCallback,
            int setupTypeId
            )
        {
            // Both the command factory and the executor below must come from this one Database
            // instance so that the command and the parameters belong to the same provider.
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("vems_BrowseFacilities_LoadData");

            // The web user's templates travel as XML; ToXml(true) is the overload used here and by
            // the filter methods whenever no process template is given.
            db.AddInParameter(dbCommand, "WebTemplateXml", DbType.Xml, (currentWebUser).Templates.ToXml(true));
            db.AddInParameter(dbCommand, "buildingId", DbType.Int32, buildingId);
            db.AddInParameter(dbCommand, "roomTypeId", DbType.Int32, roomTypeId);
            db.AddInParameter(dbCommand, "IsCallback", DbType.Boolean, isCallback);
            db.AddInParameter(dbCommand, "setupTypeId", DbType.Int32, setupTypeId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, currentWebUser.UserId);
            
            DataSet ds = new DataSet();
            // LoadDataSet names result sets in the order the procedure returns them. When
            // MakeAreaItsOwnFilter is on, a fifth set, Areas, is expected between RoomTypes and
            // SetupTypes. Otherwise four names are mapped and SetupTypes is the fourth set.
            if(Obbevo.Ems.Configuration.EmsParameters.MakeAreaItsOwnFilter)
                db.LoadDataSet(dbCommand, ds, new string[] { "BrowseResults", "Buildings", "RoomTypes", "Areas", "SetupTypes" });
            else
                db.LoadDataSet(dbCommand, ds, new string[] { "BrowseResults", "Buildings", "RoomTypes", "SetupTypes" });

            // The listed table/column pairs are handed to EncodeText as exclusions, so those
            // columns are left out of the pass applied to the rest of the DataSet.
            Collection<TableFieldExclusion > exclusions = new Collection<TableFieldExclusion>();
            exclusions.Add(new TableFieldExclusion("Buildings", "BuildingCode"));
            exclusions.Add(new TableFieldExclusion("Buildings", "BuildingDescription"));
            exclusions.Add(new TableFieldExclusion("RoomTypes", "RoomType"));
            exclusions.Add(new TableFieldExclusion("Areas", "Description"));
            exclusions.Add(new TableFieldExclusion("SetupTypes", "Description"));
            // EncodeText runs on the whole DataSet after loading, so every named table is covered
            // except the excluded columns.
            Utilities.EncodeText(EmsParameters.EncodeText, ds, exclusions);

            return ds;
        }

        #endregion

        #region Request
        /// <summary>
        /// Loads the buildings and rooms for one area under a given web template, returning two
        /// tables named Buildings and Rooms in result-set order.
        /// </summary>
        public static DataSet ClassicRequestAreaChange(int areaId, int webTemplateId)
        {
            Database db = FacilitiesDatabase.getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("vems_ClassicRequest_ChangeAreaCallback");
            db.AddInParameter(dbCommand, "areaId", DbType.Int32, areaId);
            db.AddInParameter(dbCommand, "webTemplateId", DbType.Int32, webTemplateId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, currentWebUser.UserId);

            DataSet ds = new DataSet();
            // Two result sets are expected; the first becomes Buildings and the second Rooms.
            db.LoadDataSet(dbCommand, ds, new string[] { "Buildings", "Rooms" });

            Collection<TableFieldExclusion > exclusions = new Collection<TableFieldExclusion>();
            exclusions.Add(new TableFieldExclusion("Buildings", "BuildingCode"));
            exclusions.Add(new TableFieldExclusion("Buildings", "BuildingDescription"));
            exclusions.Add(new TableFieldExclusion("Rooms", "RoomCode"));
            exclusions.Add(new TableFieldExclusion("Rooms", "RoomDescription"));

            db.AddInParameter(dbCommand, "Culture", DbType.String, CultureInfo.CurrentCulture.Name);
            // The exclusions keep the building and room code and description columns out of the
            // EncodeText pass.
            Utilities.EncodeText(EmsParameters.EncodeText, ds, exclusions);


            return ds;
        }
        #endregion

        /// <summary>
        /// Reloads the filter lists (buildings, floors, room types, features, setup types) for a
        /// newly chosen area within a process template. The current user's templates are sent as
        /// XML alongside the area.
        /// </summary>
        public static DataSet ChangeAreaCallback(int areaId, int processTemplateId)
        {
            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("vems_Common_ChangeAreaCallback");

            db.AddInParameter(dbCommand, "areaId", DbType.Int32, areaId);
            // This procedure takes the template XML as a string parameter built with the
            // parameterless ToXml overload.
            db.AddInParameter(dbCommand, "WebTemplateXml", DbType.String, currentWebUser.Templates.ToXml());
            // CultureInfo.CurrentCulture is the current thread's culture, the same value the
            // filter methods read through Thread.CurrentThread.CurrentCulture.
            db.AddInParameter(dbCommand, "Culture", DbType.String, CultureInfo.CurrentCulture.Name);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, currentWebUser.UserId);
            db.AddInParameter(dbCommand, "ProcessTemplateId", DbType.Int32, processTemplateId);

            DataSet ds = new DataSet();
            // Five result sets are mapped by position, so Features must be the fourth set the
            // procedure returns.
            db.LoadDataSet(dbCommand, ds, new string[] { "Buildings", "Floors", "RoomTypes", "Features", "SetupTypes" });

            Collection<TableFieldExclusion> exclusions = new Collection<TableFieldExclusion>();
            exclusions.Add(new TableFieldExclusion("Buildings", "BuildingCode"));
            exclusions.Add(new TableFieldExclusion("Buildings", "BuildingDescription"));
            exclusions.Add(new TableFieldExclusion("Floors", "FloorName"));
            exclusions.Add(new TableFieldExclusion("RoomTypes", "RoomType"));
            exclusions.Add(new TableFieldExclusion("SetupTypes", "SetupName"));

            Utilities.EncodeText(EmsParameters.EncodeText, ds, exclusions);

            return ds;

        }

        /// <summary>
        /// Returns the floor, room type, feature and setup type filter lists for the facilities
        /// listed in facilityIdsXml. A processTemplateId of -1 means no process template.
        /// </summary>
        public static DataSet GetFiltersForFacility(string facilityIdsXml, int processTemplateId)
        {
            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("vems_Common_GetFiltersForFacility");

            db.AddInParameter(dbCommand,"FacilityIdsXml",DbType.String,facilityIdsXml);
            db.AddInParameter(dbCommand, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(dbCommand, "Culture", DbType.String, Thread.CurrentThread.CurrentCulture.Name);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, currentWebUser.UserId);
            // -1 acts as a sentinel. For example, processTemplateId 7 sends four parameters. A
            // value of -1 sends a fifth, TemplateXml, holding the user's own templates, so the
            // procedure can filter by those instead.
            if(processTemplateId == -1)
                db.AddInParameter(dbCommand, "TemplateXml", DbType.String, currentWebUser.Templates.ToXml(true));

            DataSet ds = new DataSet();
            db.LoadDataSet(dbCommand, ds, new string[] { "Floors", "RoomTypes", "Features", "SetupTypes" });

            Collection<TableFieldExclusion> exclusions = new Collection<TableFieldExclusion>();
            exclusions.Add(new TableFieldExclusion("Floors", "FloorName"));
            exclusions.Add(new TableFieldExclusion("RoomTypes", "RoomType"));
            exclusions.Add(new TableFieldExclusion("Features", "FeatureName"));
            exclusions.Add(new TableFieldExclusion("SetupTypes", "SetupName"));

            Utilities.EncodeText(EmsParameters.EncodeText, ds, exclusions);

            return ds;

        }

        /// <summary>
        /// Re-evaluated on every access. Each method reads it once and keeps the result for the
        /// whole call. The connection name comes from
        /// Obbevo.Core.Configuration.Defaults.ConnectionName.
        /// </summary>
        private static Database getDb
        {
            get { return Obbevo.Data.DatabaseFactory.CreateDatabase(Obbevo.Core.Configuration.Defaults.ConnectionName); }
        }

        /// <summary>
        /// The as cast yields null when the thread principal's identity is not a VirtualIdentity.
        /// Methods that dereference this property therefore need a VirtualIdentity set on the
        /// thread before they are called.
        /// </summary>
        private static VirtualIdentity currentWebUser
        {
            get { return Thread.CurrentPrincipal.Identity as VirtualIdentity; }
        }

        /// <summary>
        /// Fetches the data for one room's tooltip, filtered by the current user's templates sent
        /// as XML.
        /// </summary>
        public static DataSet BrowseFacilitiesRoomTipCallback(int roomId)
        {
            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("vems_BrowseFacilities_RoomTipCallback");

            db.AddInParameter(dbCommand, "WebTemplateXml", DbType.Xml, currentWebUser.Templates.ToXml());
            db.AddInParameter(dbCommand, "roomId", DbType.Int32, roomId);

            // ExecuteDataSet keeps the default table names, and EncodeText runs with no
            // exclusions, so every text column goes through it.
            DataSet ds = db.ExecuteDataSet(dbCommand);
            Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        
        }

        /// <summary>
        /// Lists the rooms of one building under a web template. Despite its name, facilityId is
        /// sent as BuildingId and processTemplateId as WebTemplateId.
        /// </summary>
        public static DataTable RoomsByFacilityAndTemplate(int facilityId, int processTemplateId)
        {
            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("vems_ClassicRequest_RoomsForFacility");

            db.AddInParameter(dbCommand, "WebTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(dbCommand, "BuildingId", DbType.Int32, facilityId);
            db.AddInParameter(dbCommand, "Culture", DbType.String, CultureInfo.CurrentCulture.Name);

            // Only the first result set is used; any further sets the procedure returns are
            // dropped.
            DataTable dt = db.ExecuteDataSet(dbCommand).Tables[0];
            // The table was not given an explicit name, so the exclusions use dt.TableName to
            // address whatever default name ExecuteDataSet assigned.
            Collection<TableFieldExclusion> exclude = new Collection<TableFieldExclusion>();
            exclude.Add(new TableFieldExclusion(dt.TableName, "BuildingCode"));
            exclude.Add(new TableFieldExclusion(dt.TableName, "BuildingDescription"));
            exclude.Add(new TableFieldExclusion(dt.TableName, "RoomCode"));
            exclude.Add(new TableFieldExclusion(dt.TableName, "RoomDescription"));
            Utilities.EncodeText(EmsParameters.EncodeText, dt, exclude);
            return dt;
        }

        /// <summary>
        /// Returns the buildings for the custom link generator. The zeroDisplayOnWeb flag is passed
        /// straight through as an integer.
        /// </summary>
        public static DataTable CustomLinkGeneratorGetBuildings(int zeroDisplayOnWeb)
        {
            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("vems_CustomLinkGenerator_Buildings");

            db.AddInParameter(dbCommand, "ZeroDisplayOnWeb", DbType.Int32, zeroDisplayOnWeb);

            // The first table is returned directly; unlike the rooms list below, it is not passed
            // to EncodeText.
            return db.ExecuteDataSet(dbCommand).Tables[0];
        }

        /// <summary>
        /// Returns one building's rooms for the custom link generator and runs EncodeText over the
        /// table with no exclusions.
        /// </summary>
        public static DataTable CustomLinkGeneratorGetRooms(int buildingId, int zeroDisplayOnWeb)
        {
            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("vems_CustomLinkGenerator_GetRooms");

            db.AddInParameter(dbCommand, "buildingId", DbType.Int32, buildingId);
            db.AddInParameter(dbCommand, "ZeroDisplayOnWeb", DbType.Int32, zeroDisplayOnWeb);

            DataTable ret = db.ExecuteDataSet(dbCommand).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, ret);
            return ret;
        }

        /// <summary>
        /// Returns the other selectable items for the custom link generator; filterType picks the
        /// item kind, and it is passed through unchanged.
        /// </summary>
        public static DataTable CustomLinkGeneratorGetOther(int zeroDisplayOnWeb, int filterType)
        {
            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("vems_CustomLinkGenerator_GetItems");

            db.AddInParameter(dbCommand, "ZeroDisplayOnWeb", DbType.Int32, zeroDisplayOnWeb);
            db.AddInParameter(dbCommand, "filterType", DbType.Int32, filterType);

            return db.ExecuteDataSet(dbCommand).Tables[0];
        }



        /// <summary>
        /// Loads one room's details into a table named RoomDetails. The Alert column is kept out of
        /// the EncodeText pass.
        /// </summary>
        public static DataSet GetRoomDetails(int roomId)
        {
            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("vems_Room_GetDetails");

            db.AddInParameter(dbCommand, "roomId", DbType.Int32, roomId);
            DataSet ds = new DataSet();
            db.LoadDataSet(dbCommand, ds, new string[] { "RoomDetails" });

            Collection<TableFieldExclusion> exclusions = new Collection<TableFieldExclusion>();
            exclusions.Add(new TableFieldExclusion("RoomDetails", "Alert"));
            Utilities.EncodeText(EmsParameters.EncodeText, ds, exclusions);

            return ds;
        }





        /// <summary>
        /// Builds a Building object that holds exactly one Room. Unlike most methods here, it takes
        /// the user explicitly and reads both UserId and WebTemplateId from webUser rather than
        /// from the thread principal.
        /// </summary>
        public static Ems.Facilities.Building GetLocationDetails(int buildingId, int roomId, VirtualIdentity webUser)
        {
            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("webapp_LocationDetails_LoadData");
            db.AddInParameter(dbCommand, "BuildingId", DbType.Int32, buildingId);
            db.AddInParameter(dbCommand, "RoomId", DbType.Int32, roomId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);
            db.AddInParameter(dbCommand, "WebTemplateId", DbType.Int32, webUser.WebTemplateId);
            DataSet ds = new DataSet();
            // Twelve result sets are mapped by position. The procedure must return them in exactly
            // this order, because the lookups below read them by these names.
            db.LoadDataSet
                (
                dbCommand,
                ds,
                new string[] { "BuildingDetails", "BuildingImages", "RoomDetails", "RoomSetupTypes", "RoomFeatures", "RoomImages", "RoomTemplates", "FloorMap", "Udfs", "UdfAnswers", "BuildingUdfs", "BuildingUdfAnswers" }
                );

            Collection<TableFieldExclusion> exclusions = new Collection<TableFieldExclusion>();
            // Both Url columns are excluded from EncodeText.
            exclusions.Add(new TableFieldExclusion("BuildingDetails", "Url"));
            exclusions.Add(new TableFieldExclusion("RoomDetails", "Url"));
            Utilities.EncodeText(EmsParameters.EncodeText, ds, exclusions);

            // The check runs after loading. An empty first set, BuildingDetails, is reported as
            // UnauthorizedAccessException rather than as a missing building, so callers treat no
            // rows as no access.
            if (ds.Tables.Count == 0 || ds.Tables[0] == null || ds.Tables[0].Rows.Count == 0)
                throw new System.UnauthorizedAccessException();

            // The check above guarantees that Rows[0] of BuildingDetails exists. The image and UDF
            // tables are passed whole.
            Ems.Facilities.Building building = new Ems.Facilities.Building(ds.Tables["BuildingDetails"].Rows[0], ds.Tables["BuildingImages"], ds.Tables["BuildingUdfs"],  ds.Tables["BuildingUdfAnswers"]);

            // A floor map id is taken only when FloorMap has exactly one row, read from its first
            // column through GetInt. With zero rows, two rows or no table, floorMap is -1; for
            // example, a two-row result gives -1.
            int floorMap = (ds.Tables["FloorMap"] != null && ds.Tables["FloorMap"].Rows.Count == 1)
                                ? Obbevo.Core.Utilities.GetInt(ds.Tables["FloorMap"].Rows[0][0])
                                : -1;

            // The room is built from the first RoomDetails row plus its setup types, features,
            // images, templates, floor map id and UDF tables.
            Ems.Facilities.Room room =
                new Ems.Facilities.Room(ds.Tables["RoomDetails"].Rows[0],
                        ds.Tables["RoomSetupTypes"],
                        ds.Tables["RoomFeatures"],
                        ds.Tables["RoomImages"],
                        ds.Tables["RoomTemplates"],
                        floorMap,
                        ds.Tables["Udfs"],
                        ds.Tables["UdfAnswers"]
                        );
            // Attaching the room to building.Rooms is how the single room reaches the caller; the
            // method returns only the building.
            building.Rooms.Add(room);
            return building;

        }



        /// <summary>
        /// Returns the week-view booking data for one room between start and end. Both dates are
        /// sent as DbType.DateTime, and EncodeText runs over every table.
        /// </summary>
        public static DataSet GetLocationDetailsWeeklyCalendarData(int roomId, DateTime start, DateTime end)
        {

            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("vems_LocationDetails_WeeklyCalData");

            db.AddInParameter(dbCommand, "roomId", DbType.Int32, roomId);
            db.AddInParameter(dbCommand, "StartDate", DbType.DateTime, start);
            db.AddInParameter(dbCommand, "EndDate", DbType.DateTime, end);

            DataSet ds = db.ExecuteDataSet(dbCommand);

            Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;

        }

        /// <summary>
        /// Returns the templates available for a room to the given web user id, taken from the
        /// first result set and passed through EncodeText.
        /// </summary>
        public static DataTable GetRoomTemplates(int roomId, int webUserId)
        {

            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("webapp_common_getRoomTemplates");

            db.AddInParameter(dbCommand, "roomId", DbType.Int32, roomId);
            db.AddInParameter(dbCommand, "webUserId", DbType.Int32, webUserId);

            DataTable dt = db.ExecuteDataSet(dbCommand).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, dt);
            return dt;
        }



        /// <summary>
        /// Returns the location filter list as a DataSet with one table named Values.
        /// GetSetupTypesForFilter and the other filter methods return just the DataTable.
        /// </summary>
        public static DataSet GetLocationsForFilter(VirtualIdentity webUser, int processTemplateId = -1, string templateXml = null)
        {

            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("webapp_Common_GetLocationsForFilter");

            db.AddInParameter(dbCommand, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(dbCommand, "Culture", DbType.String, Thread.CurrentThread.CurrentCulture.Name);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);
            // Same sentinel rule as GetFiltersForFacility: only -1 adds TemplateXml, built from
            // webUser rather than from the thread principal.
            if (processTemplateId == -1)
                db.AddInParameter(dbCommand, "TemplateXml", DbType.String, webUser.Templates.ToXml(true));

            DataSet ds = new DataSet();
            db.LoadDataSet(dbCommand, ds, new string[] { "Values" });

            Utilities.EncodeText(EmsParameters.EncodeText, ds);

            return ds;


        }


        /// <summary>
        /// Returns the setup type filter values for the given facilities in one table, loaded under
        /// the name Values and returned as Tables[0].
        /// </summary>
        public static DataTable GetSetupTypesForFilter(string facilityIdsXml, VirtualIdentity webUser, int processTemplateId = -1, string templateXml = null)
        {

            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("webapp_Common_GetSetupTypesForFilter");

            db.AddInParameter(dbCommand, "FacilityIdsXml", DbType.String, facilityIdsXml);
            db.AddInParameter(dbCommand, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(dbCommand, "Culture", DbType.String, Thread.CurrentThread.CurrentCulture.Name);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);
            if (processTemplateId == -1)
                db.AddInParameter(dbCommand, "TemplateXml", DbType.String, webUser.Templates.ToXml(true));

            DataSet ds = new DataSet();
            db.LoadDataSet(dbCommand, ds, new string[] { "Values" });

            Utilities.EncodeText(EmsParameters.EncodeText, ds);

            // Values is the only mapped name, so Tables[0] is that table.
            return ds.Tables[0];


        }



        /// <summary>
        /// Returns the feature filter values for the given facilities. It has the same parameters
        /// and -1 sentinel as the setup type variant.
        /// </summary>
        public static DataTable GetFeaturesForFilter(string facilityIdsXml, VirtualIdentity webUser, int processTemplateId = -1, string templateXml = null)
        {

            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("webapp_Common_GetFeaturesForFilter");

            db.AddInParameter(dbCommand, "FacilityIdsXml", DbType.String, facilityIdsXml);
            db.AddInParameter(dbCommand, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(dbCommand, "Culture", DbType.String, Thread.CurrentThread.CurrentCulture.Name);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);
            if (processTemplateId == -1)
                db.AddInParameter(dbCommand, "TemplateXml", DbType.String, webUser.Templates.ToXml(true));

            DataSet ds = new DataSet();
            db.LoadDataSet(dbCommand, ds, new string[] { "Values" });

            Utilities.EncodeText(EmsParameters.EncodeText, ds);

            return ds.Tables[0];


        }



        /// <summary>
        /// Returns the room type filter values for the given facilities. It has the same parameters
        /// and -1 sentinel as the other filter methods.
        /// </summary>
        public static DataTable GetRoomTypesForFilter(string facilityIdsXml, VirtualIdentity webUser, int processTemplateId = -1, string templateXml = null)
        {

            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("webapp_Common_GetRoomTypesForFilter");

            db.AddInParameter(dbCommand, "FacilityIdsXml", DbType.String, facilityIdsXml);
            db.AddInParameter(dbCommand, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(dbCommand, "Culture", DbType.String, Thread.CurrentThread.CurrentCulture.Name);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);
            if (processTemplateId == -1)
                db.AddInParameter(dbCommand, "TemplateXml", DbType.String, webUser.Templates.ToXml(true));


            DataSet ds = new DataSet();
            db.LoadDataSet(dbCommand, ds, new string[] { "Values" });

            Utilities.EncodeText(EmsParameters.EncodeText, ds);

            return ds.Tables[0];
        }


        /// <summary>
        /// Returns the floor filter values for the given facilities, built the same way as the room
        /// type variant.
        /// </summary>
        public static DataTable GetFloorsForFilter(string facilityIdsXml, VirtualIdentity webUser, int processTemplateId = -1, string templateXml = null)
        {

            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("webapp_Common_GetFloorsForFilter");

            db.AddInParameter(dbCommand, "FacilityIdsXml", DbType.String, facilityIdsXml);
            db.AddInParameter(dbCommand, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(dbCommand, "Culture", DbType.String, Thread.CurrentThread.CurrentCulture.Name);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);
            if (processTemplateId == -1)
                db.AddInParameter(dbCommand, "TemplateXml", DbType.String, webUser.Templates.ToXml(true));

            DataSet ds = new DataSet();
            db.LoadDataSet(dbCommand, ds, new string[] { "Values" });

            Utilities.EncodeText(EmsParameters.EncodeText, ds);

            return ds.Tables[0];
        }


        /// <summary>
        /// Returns the event type filter values. It sends no facility list or culture, only the
        /// process template and user id, and TemplateXml when the template is -1.
        /// </summary>
        public static DataTable GetEventTypesForFilter(VirtualIdentity webUser, int processTemplateId = -1, string templateXml = null)
        {

            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("webapp_Common_GetEventTypesForFilter");

            db.AddInParameter(dbCommand, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(dbCommand, "WebUserId", DbType.Int32, webUser.UserId);
            if (processTemplateId == -1)
                db.AddInParameter(dbCommand, "TemplateXml", DbType.String, webUser.Templates.ToXml(true));

            DataSet ds = new DataSet();
            db.LoadDataSet(dbCommand, ds, new string[] { "Values" });

            Utilities.EncodeText(EmsParameters.EncodeText, ds);

            return ds.Tables[0];


        }

        /// <summary>
        /// Returns the group type filter values. The procedure receives no parameters, so the list
        /// is the same for every caller.
        /// </summary>
        public static DataTable GetGroupTypesForFilter(VirtualIdentity webUser)
        {

            Database db = getDb;

            DbCommand dbCommand = db.GetStoredProcCommand("webapp_Common_GetGroupTypesForFilter");

            DataSet ds = new DataSet();
            db.LoadDataSet(dbCommand, ds, new string[] { "Values" });

            Utilities.EncodeText(EmsParameters.EncodeText, ds);

            return ds.Tables[0];


        }



        /// <summary>
        /// Looks up the diagrams and their rooms for a set of buildings under a process template.
        /// </summary>
        public static DataSet GetDiagramsForBuildings(int processTemplateId, List<int> buildingIds)
        {

            // The building ids are converted to XML by
            // BuildingsCollection<Building>.GetBuildingListXML before they are sent as
            // BuildingsXml.
            string buildingXML = BuildingsCollection<Building>.GetBuildingListXML(buildingIds);

            Database db = getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("webapp_RoomRequest_GetDiagramsForBuildings");
            db.AddInParameter(dbCommand, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(dbCommand, "BuildingsXml", DbType.String, buildingXML);

            DataSet ds = db.ExecuteDataSet(dbCommand);
            db.LoadDataSet(dbCommand, ds, new string[] { "Diagrams", "Rooms" });

            Utilities.EncodeText(EmsParameters.EncodeText, ds);

            return ds;
        }


        /// <summary>
        /// Collects the room availability data for one floor map image. The room, setup type,
        /// feature and date list XML strings go through CleanStringParameter before binding.
        /// </summary>
        public static DataSet GetFloormapRoomAvailability(
            int imageId,
           string featureXml,
           string dateXml,
           int timezoneId,
           string setupTypeXml,
           string floorsXml,
           string roomTypeXml,
           int buildingId,
           int templateId,
           DateTime eventStart,
           DateTime eventEnd,
           int filterType,
           int attendance,
           int rowCount)
        {
            Database db = FacilitiesDatabase.getDb;
            DbCommand dbCommand = db.GetStoredProcCommand("webapp_RoomRequest_GetVirtualDiagramData");

            db.AddInParameter(dbCommand, "BuildingID", DbType.Int32, buildingId);
            db.AddInParameter(dbCommand, "roomTypesXml", DbType.String, Obbevo.Core.Utilities.CleanStringParameter(roomTypeXml));
            db.AddInParameter(dbCommand, "floorsXml", DbType.String, floorsXml);
            db.AddInParameter(dbCommand, "setupTypesXml", DbType.String, Obbevo.Core.Utilities.CleanStringParameter(setupTypeXml));
            db.AddInParameter(dbCommand, "TemplateID", DbType.Int32, templateId);
            db.AddInParameter(dbCommand, "EventStartTime", DbType.DateTime, eventStart);
            db.AddInParameter(dbCommand, "EventEndTime", DbType.DateTime, eventEnd);
            db.AddInParameter(dbCommand, "TimeZoneID", DbType.Int32, timezoneId);
            db.AddInParameter(dbCommand, "FilterType", DbType.Int32, filterType);
            db.AddInParameter(dbCommand, "Attendance", DbType.Int32, attendance);
            db.AddInParameter(dbCommand, "FeatureXml", DbType.String, Obbevo.Core.Utilities.CleanStringParameter(featureXml));
            db.AddInParameter(dbCommand, "DateList", DbType.String, Obbevo.Core.Utilities.CleanStringParameter(dateXml));
            db.AddInParameter(dbCommand, "RowCount", DbType.Int32, rowCount);
            db.AddInParameter(dbCommand, "ImageId", DbType.Int32, imageId);
            
            // The DataSet is returned exactly as ExecuteDataSet produced it, with default table
            // names and no EncodeText pass.
            return db.ExecuteDataSet(dbCommand);
        }
    }
}
