using System;
using Obbevo.Data;
using System.Data;
using System.Data.SqlClient;
using Obbevo.Ems.Security;
using Obbevo.Web.Core;
using System.Data.Common;
using Obbevo.Ems.Configuration;
using System.Threading;

namespace Obbevo.Ems.Facilities
{
    /// <summary>
    /// Database access methods for Facilities.
    /// </summary>
    public sealed class FacilitiesDatabase
    {
        private FacilitiesDatabase()
        {
        }

        /// <summary>
        /// Gets the details for a given room - primarily used loading from a room Id passed in the query string.
        /// </summary>
        /// <param name="buildingId">The id of the building the room belongs to.</param>
        /// <param name="roomId">The <see cref="Obbevo.Ems.Facilities.Room"/> id.</param>
        /// <returns></returns>
        public static Building GetLocationDetails(int buildingId, int roomId)
        {
            // Expects at least nine tables in a fixed order: building, building images, room and
            // its related tables, plus the named UDF tables. An empty first or third table throws
            // on Rows[0].
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vcamp_Get_LocationDetails");
            db.AddInParameter(cmd, "BuildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "RoomId", DbType.Int32, roomId);
            DataSet ds = db.ExecuteDataSet(cmd);
            // Text is encoded in place before any object is built, so the Building and Room fields
            // hold the already-encoded values.
            Utilities.EncodeText(EmsParameters.EncodeText, ds);

            Building b = new Building(ds.Tables[0].Rows[0], ds.Tables[1], ds.Tables["BuildingUdfs"], ds.Tables["BuildingUdfAnswers"]);
            // Table 6 is not passed, and -1 goes in its place in the argument list.
            Room r = new Room(ds.Tables[2].Rows[0], ds.Tables[3],ds.Tables[4],ds.Tables[5], -1, ds.Tables[7],ds.Tables[8]);
            b.Rooms.Add(r);

            return b;
        }



        /// <summary>
        /// Gets the filters for a building.
        /// </summary>
        public static DataSet AcademicBookFilters
        {
            get
            {
                Database db = getDb;
                DbCommand cmd = db.GetStoredProcCommand("vcamp_Get_AcademicBookFilters");
                // CurrentCampusUser is null when the thread principal is not a CampusIdentity, and
                // dereferencing it here then throws.
                db.AddInParameter(cmd, "DomainId", DbType.Int32, CurrentCampusUser.DomainId);
                db.AddInParameter(cmd, "TermId", DbType.Int32, CurrentCampusUser.TermId);
                DataSet ds = db.ExecuteDataSet(cmd);
                Utilities.EncodeText(EmsParameters.EncodeText, ds);
                return ds;
            }
        }



        /// <summary>
        /// Gets the data that populates the Academic Book Scheduler.
        /// </summary>
        /// <param name="startDate">The first date of the displayed schedule</param>
        /// <param name="endDate">The last date of the displayed schedule</param>
        /// <param name="roomId">The room ID to find daily schedule</param>
        /// <returns>DataSet needed for displaying daily schedule</returns>
        public static DataSet GetAcademicBookData(DateTime startDate, DateTime endDate, int roomId)
        {
            // -1 is passed as the building id when only a room is given.
            return GetAcademicBookData(startDate, endDate, roomId, -1);
        }

        /// <summary>
        /// Gets the data that populates the Academic Book Scheduler.
        /// </summary>
        /// <param name="startDate">The first date of the displayed schedule</param>
        /// <param name="endDate">The last date of the displayed schedule</param>
        /// <param name="roomId">The room ID to find daily schedule</param>
        /// <param name="buildingId">The building ID to find daily schedule</param>
        /// <returns>DataSet needed for displaying daily schedule</returns>
        public static DataSet GetAcademicBookData(DateTime startDate, DateTime endDate, int roomId, int buildingId)
        {
            
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vcamp_Get_AcademicBookData");

            db.AddInParameter(cmd, "RoomId", DbType.Int32, roomId);
            db.AddInParameter(cmd, "StartDate", DbType.DateTime, startDate);
            db.AddInParameter(cmd, "EndDate", DbType.DateTime, endDate);
            db.AddInParameter(cmd, "BuildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "DomainTermId", DbType.Int32, CurrentCampusUser.DefaultDomainTermId);
            DataSet ds = db.ExecuteDataSet(cmd);
            Utilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Gets the CampusIdentity from the current thread.
        /// </summary>
        public static CampusIdentity CurrentCampusUser
        {
            // The "as" cast yields null rather than throwing for any other identity type.
            get { return Thread.CurrentPrincipal.Identity as CampusIdentity; }
        }               

        /// <summary>
        /// Gets the db access object.
        /// </summary>
        private static Database getDb
        {
            // A new Database object is created on every access; each method fetches it once and
            // reuses it for that call.
            get { return DatabaseFactory.CreateDatabase(Obbevo.Core.Configuration.Defaults.ConnectionName); }
        }

        /// <summary>
        /// Returns an open reader; the caller owns it and must dispose it to release the
        /// connection.
        /// </summary>
        public static System.Data.IDataReader GetImage(int imageId)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems30_Lookups_Image");
            db.AddInParameter(cmd, "ImageId", DbType.Int32, imageId);
            return db.ExecuteReader(cmd);
        }

        /// <summary>
        /// Gets any holidays from the data source that match the given
        /// date.
        /// </summary>
        /// <param name="forDate"></param>
        /// <returns></returns>
        public static HolidaysCollection GetHolidaysForDate(DateTime forDate)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vcamp_Common_GetHolidaysForDate");
            db.AddInParameter(cmd, "forDate", DbType.DateTime, forDate);
            // Only the first result table is used.
            DataTable resultsTable = db.ExecuteDataSet(cmd).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, resultsTable);
            HolidaysCollection holidays = new HolidaysCollection();
            holidays.LoadCollectionFromTable(resultsTable);
            return holidays;
        }


        /// <summary>
        /// Gets the rooms for a given building.
        /// </summary>
        /// <param name="buildingId">The building id to get room for</param>
        /// <returns></returns>
        public static DataTable GetRoomsForBuilding(Int32 buildingId)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vcamp_Get_DomainRoomsForBulidng");
            db.AddInParameter(cmd, "BuildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "DomainId", DbType.Int32, CurrentCampusUser.DomainId);
            DataTable dt = db.ExecuteDataSet(cmd).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, dt);
            return dt;
        }
    }
}
