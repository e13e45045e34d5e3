/*
 * Wraps each stored procedure the campus security code calls: every method asks getDb for a
 * Database built from the configured connection name, builds a stored-procedure command, adds its
 * named parameters, and then either executes it or loads its result sets into a DataSet. The read
 * methods return DataSets whose tables carry TableHelper names, and CampusSecurity looks tables up
 * by those same names. The write methods return nothing, except AddVirtualEmsWebUserOnly, which
 * returns an output id. The class keeps no state between calls, so the methods can be called in
 * any order.
 */
using System;
using System.Globalization;
using System.Data;
using System.Data.Common;
using System.Security.Permissions;

using Obbevo.Core;
using Obbevo.Data;
using System.Data.SqlClient;
using Obbevo.Core.Configuration;

namespace Obbevo.Ems.Security
{
    /// <summary>
    /// Because the attribute sits on the class, every member call demands unrestricted
    /// SqlClientPermission from its callers.
    /// </summary>
    [SqlClientPermission(SecurityAction.Demand, Unrestricted = true)]
    internal class SecurityDatabase
    {
        /// <summary>
        /// All members are static, and the private constructor keeps the class from being
        /// instantiated.
        /// </summary>
        private SecurityDatabase() { }

        internal static DataSet GetCampusIdentityData(string emailAddress)
        {
            Database db = getDb;
            DataSet ds = new DataSet();
            // The invariant locale makes the DataSet's string comparison and sorting independent
            // of the server culture.
            ds.Locale = CultureInfo.InvariantCulture;

            DbCommand cmd = db.GetStoredProcCommand("vcamp_Security_ValidateUser");

            db.AddInParameter(cmd, "Username", DbType.String, emailAddress);
            // Logon reads the User, DomainTermOptions, Roles and PersonalizationOptions tables by
            // these names, so if an entry is renamed, ds.Tables returns null for it on the Logon
            // side.
            db.LoadDataSet(cmd, ds, new string[] 
            { 
                TableHelper.User,
                TableHelper.DomainTermOptions,
                TableHelper.Roles, 
                TableHelper.PersonalizationOptions
            });

            return ds;
        }

        /// <summary>
        /// CampusSecurity.Logon calls this to store a password in its re-encrypted form.
        /// </summary>
        internal static void UpdateUserPassword(int userId, string password)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vcamp_Security_UpdatePassword");

            db.AddInParameter(cmd, "UserID", DbType.Int32, userId);
            db.AddInParameter(cmd, "Password", DbType.String, password);
            db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// It takes the same two parameters as UpdateUserPassword but sends them to a different
        /// stored procedure.
        /// </summary>
        internal static void UpdateWebUserPassword(int userId, string password)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems30_Security_UpdatePassword");

            db.AddInParameter(cmd, "UserID", DbType.Int32, userId);
            db.AddInParameter(cmd, "Password", DbType.String, password);
            db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Updates the default domain term.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="domainTermId"></param>
        internal static void UpdateDefaultDomainTerm(int userId, int domainTermId)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("[vcamp_Security_UpdateDefaultDomainTerm]");

            db.AddInParameter(cmd, "UserID", DbType.Int32, userId);
            db.AddInParameter(cmd, "DomainTermID", DbType.Int32, domainTermId);
            db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// This method gets the base data for the specified domainTermId.
        /// Retrieves:
        ///  1. Published
        ///  2. DefaultDomainTermId
        ///  3. AllowEdit
        ///  4. SetPreferences
        ///  5. TermID
        /// </summary>
        /// <returns></returns>
        internal static DataSet GetDomainTermOptions(int domainTermId)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("[vcamp_Security_DomainTermOptions]");

            db.AddInParameter(cmd, "DomainTermId", DbType.Int32, domainTermId);

            // The tables come back without names, so SetDomainTermOptions reads the first one by
            // index.
            return db.ExecuteDataSet(cmd);   
        }

        private static Database getDb
        {
            get
            {
                // Each read of this property creates a new Database, so every method reads it once
                // into a local and builds and runs its command on that one instance.
                return DatabaseFactory.CreateDatabase(Defaults.ConnectionName);
            }
        }

        /// <summary>
        /// It takes no parameters and loads roles and menu data for a session that has not logged
        /// on.
        /// </summary>
        internal static DataSet GetUnauthenticatedForVirtual()
        {
            Database db = getDb;

            DbCommand cmd = db.GetStoredProcCommand("webapp_Security_SetForUnauthenticated");

            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;

            db.LoadDataSet(cmd, ds, new string[] 
            { 
                TableHelper.Roles, 
                TableHelper.MenuBar, 
                TableHelper.Menu
            });

            return ds;
        }

        internal static DataSet GetVirtualIdentityData(string logonName, int originalUserId)
        {
            Database db = getDb;

            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;

            DbCommand cmd = db.GetStoredProcCommand("vems30_Security_ValidateUser");
            db.AddInParameter(cmd, "EmailAddress", DbType.String, logonName);
            // This sends the name of the configured connection's database, read from a connection
            // object created just for that purpose.
            db.AddInParameter(cmd, "DatabaseName", DbType.String, db.CreateConnection().Database);
            db.AddInParameter(cmd, "OriginalUserId", DbType.Int32, originalUserId);

            // In this list CountOfUsers comes before User, unlike GetCampusIdentityData.
            db.LoadDataSet(cmd, ds, new string[] 
            { 
                TableHelper.CountOfUsers,
                TableHelper.User, 
                TableHelper.Roles,
                TableHelper.Delegates,
                TableHelper.MenuBar,
                TableHelper.Menu
            });

            return ds;
        }

        internal static int AddVirtualEmsWebUserOnly(string logonName)
        {
            Database db = getDb;

            DbCommand cmd = db.GetStoredProcCommand("vems30_Security_AddWebUserOnly");  // No more guest prefix
            db.AddInParameter(cmd, "ExternalRef", DbType.String, logonName);
            // The size 4 is the byte width of an Int32.
            db.AddOutParameter(cmd, "WebUserId", DbType.Int32, 4);
            db.ExecuteNonQuery(cmd);

            // The new id is read from the output parameter once execution has finished, and GetInt
            // converts the returned object.
            return Utilities.GetInt(db.GetParameterValue(cmd, "WebUserId"));
        }
    }
}
