/*
 * Reads and writes per-user personalization data through stored procedures on the database named
 * by Defaults.ConnectionName. The instance side implements IConfigurationDb so a settings loader
 * can fetch the current user's personalization options as a data reader, keyed by the user taken
 * from the thread's current principal. The static side manages saved dynamic filters for an
 * explicit web user id and parent id, with no dependence on the principal. Every method builds its
 * own Database and command, so the methods share no state and can be called in any order.
 */
using System;
using System.Data;
using System.Data.Common;
using Obbevo.Configuration;
using Obbevo.Core;
using Obbevo.Core.Configuration;
using Obbevo.Data;
using Obbevo.Ems.Configuration;
using Obbevo.Security;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Personalization
{

    /// <summary>
    /// Supplies personalization option rows for IConfigurationDb consumers such as
    /// PersonalizationUtility.DatabaseObject, and hosts the static dynamic-filter data calls.
    /// </summary>
    public class EmsPersonalizationDb : IConfigurationDb
    {

        #region GetPersonzalizationOptions
        /// <summary>
        /// Loads the option rows for the user on the current principal; the caller owns the
        /// returned reader and must dispose it to release its resources.
        /// </summary>
        public IDataReader GetParameters()
        {
            Database db = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);
            DbCommand cmd = db.GetStoredProcCommand("vems_Common_GetPersonalizationOptions");
            db.AddInParameter(cmd, "UserId", DbType.Int32, this.user.UserId);
            return db.ExecuteReader(cmd);
        }

        public IDataReader GetParameters(int profileId)
        {
            // Profile-scoped lookup is not provided here, so callers must use the parameterless
            // overload.
            throw new NotSupportedException();
        }

        #endregion GetPersonzalizationOptions

        private BaseIdentity user
        {
            get
            {
                // Throws NullReferenceException if the current principal is not a
                // ObbevoPrincipal, since the "as" cast yields null before Identity is read.
                return (System.Threading.Thread.CurrentPrincipal as ObbevoPrincipal).Identity as BaseIdentity;
            }
        }

        #region Dynamic Filters

        /// <summary>
        /// Creates a new Database on each read, which is why every method reads it once into a
        /// local and reuses that for the command and its parameters.
        /// </summary>
        private static Database getDb
        {
            get
            {
                return DatabaseFactory.CreateDatabase(Defaults.ConnectionName);
            }
        }

        /// <summary>
        /// Saves a new named filter whose values travel as one JSON string, and returns the
        /// procedure's Success output converted by Utilities.GetBool.
        /// </summary>
        public static bool AddDynamicFilter(string filterName, int parentId, string filterValuesJSON, int webUserId, DateTime saveTime)
        {
            Database db = getDb;

            DbCommand cmd = db.GetStoredProcCommand("webapp_Dynamicfilter_Add");

            db.AddInParameter(cmd, "FilterName", DbType.String, filterName);
            db.AddInParameter(cmd, "ParentId", DbType.Int32, parentId);
            db.AddInParameter(cmd, "FilterValues", DbType.String, filterValuesJSON);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.AddInParameter(cmd, "SaveTime", DbType.DateTime, saveTime);
            // The output parameter is declared with size 0, since a Boolean needs no length.
            db.AddOutParameter(cmd, "Success", DbType.Boolean, 0);

            db.ExecuteNonQuery(cmd);

            // The output value can be read only after ExecuteNonQuery has run the command.
            return Utilities.GetBool(db.GetParameterValue(cmd, "Success"));
        }


        /// <summary>
        /// Lists the filters stored for one web user under one parent id.
        /// </summary>
        public static DataTable GetSavedFilters(int webUserId, int parentId)
        {
            Database db = getDb;

            DbCommand cmd = db.GetStoredProcCommand("webapp_Dynamicfilters_Get");

            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.AddInParameter(cmd, "ParentId", DbType.Int32, parentId);

            DataSet ds = new DataSet();
            db.LoadDataSet(cmd, ds, "Filters");

            // LoadDataSet places the rows in a table named "Filters", and it is returned as the
            // first table of the fresh DataSet.
            return ds.Tables[0];
        }

        /// <summary>
        /// Fetches a single filter by id, sending the web user id along with it.
        /// </summary>
        public static DataTable GetSavedFilter(int webUserId, int id)
        {
            Database db = getDb;

            DbCommand cmd = db.GetStoredProcCommand("webapp_Dynamicfilter_Get");

            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.AddInParameter(cmd, "Id", DbType.Int32, id);

            DataSet ds = new DataSet();
            db.LoadDataSet(cmd, ds, "Filters");

            return ds.Tables[0];
        }

        /// <summary>
        /// Deletes a filter by id for the given web user and reports the procedure's Success
        /// output.
        /// </summary>
        public static bool DeleteSavedFilter(int webUserId, int id)
        {
            Database db = getDb;

            DbCommand cmd = db.GetStoredProcCommand("webapp_Dynamicfilter_Delete");

            db.AddInParameter(cmd, "Id", DbType.Int32, id);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.AddOutParameter(cmd, "Success", DbType.Boolean, 0);

            db.ExecuteNonQuery(cmd);

            return Utilities.GetBool(db.GetParameterValue(cmd, "Success"));
        }

        /// <summary>
        /// Renames a filter and replaces its JSON values; no ParentId is sent, unlike
        /// AddDynamicFilter.
        /// </summary>
        public static bool UpdateFilter(string name, int id, string filterValuesJson, int webUserId)
        {
            Database db = getDb;

            DbCommand cmd = db.GetStoredProcCommand("webapp_Dynamicfilter_Update");

            db.AddInParameter(cmd, "Id", DbType.Int32, id);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.AddInParameter(cmd, "FilterName", DbType.String, name);
            db.AddInParameter(cmd, "FilterValues", DbType.String, filterValuesJson);
            db.AddOutParameter(cmd, "Success", DbType.Boolean, 0);

            db.ExecuteNonQuery(cmd);

            return Utilities.GetBool(db.GetParameterValue(cmd, "Success"));
        }

        #endregion



    }
}
