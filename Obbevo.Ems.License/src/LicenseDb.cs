/*
 * Reads license data and usage counts from the database for the license classes. GetLicense calls
 * a stored procedure for one license's data, while three properties run SQL counts for web users,
 * kiosk profiles and process templates. Every query gets a new Database from getDb. Which
 * connection it uses depends on static fields that the server-and-database constructor sets for
 * all instances.
 */
using System;
using System.Data;
using System.Data.Common;
using Obbevo.Core.Configuration;
using Obbevo.Data;
using Obbevo.License;

namespace Obbevo.Ems.License
{
    internal class LicenseDb : ILicenseDb
    {
        internal LicenseDb()
        {
        }

        /// <summary>
        /// These are static fields, so after any instance is built this way, every LicenseDb in the
        /// process uses this server and database. That includes instances from the parameterless
        /// constructor, since nothing resets the flag.
        /// </summary>
        internal LicenseDb(string server, string database)
        {
            LicenseDb.ServerName = server;
            LicenseDb.DatabaseName = database;
            LicenseDb.useServerAndDatabase = true;
        }

        #region ILicenseDb implementation

        public string GetLicense(int licenseId)
        {
            Database database = getDb;
            DbCommand sqlStringCommand = database.GetStoredProcCommand("vems_License_GetData");
            database.AddInParameter(sqlStringCommand, "VersionId", DbType.Int32, licenseId);
            // A null scalar returns null, while any other value, DBNull included, is returned
            // through ToString.
            object license = database.ExecuteScalar(sqlStringCommand);
            if (license != null)
            {
                return license.ToString();
            }

            return null;
        }

        public int WebUserCount
        {
            get
            {
                try
                {
                    Database database = getDb;
                    // Counts each distinct user not marked ToBeDeleted whose SecurityStatus is 0,
                    // or whose SecurityStatus is 3 and who has at least one reservation with a
                    // positive WebUserID.
                    string cmdString = @"SELECT COUNT(Distinct WebUserId) AS 'WebUserCount'
                    FROM 	dbo.sWebUser wu
                    WHERE (wu.SecurityStatus = 0 AND wu.ToBeDeleted = 0)
	                    OR EXISTS (
		                    SELECT *
		                    FROM dbo.tblReservation r
		                    WHERE r.WebUserID = wu.WebUserID
			                AND r.WebUserID > 0
			                AND wu.SecurityStatus = 3
                            AND wu.ToBeDeleted = 0
		            )
                ";
                    DbCommand sqlStringCommand = database.GetSqlStringCommand(cmdString);
                    object count = database.ExecuteScalar(sqlStringCommand);
                    // A null or non-int result counts as 0, and the catch below turns any query
                    // failure into 0 as well.
                    return (count != null && count is int) ? (int)count : 0;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public int KioskProfileCount
        {
            get
            {
                try
                {
                    Database database = getDb;
                    DbCommand dbCommand = database.GetSqlStringCommand("select count(*) from dbo.sKioskProfileLimit");
                    object count = database.ExecuteScalar(dbCommand);
                    // Same handling as WebUserCount: a null, non-int or failed result gives 0.
                    return (count != null && count is int) ? (int)count : 0;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public int WebProcessTemplateCount
        {
            get
            {
                Database database = getDb;
                // Excludes the template with TemplateId -1. This property has no catch, so a query
                // failure propagates out to the EmsLicense constructor that reads it.
                DbCommand sqlStringCommand = database.GetSqlStringCommand("SELECT Count(*) from dbo.tblWebTemplate WHERE TemplateId <> -1");
                object count = database.ExecuteScalar(sqlStringCommand);
                return (count != null && count is int) ? (int)count : 0;
            }
        }

        #endregion

        private static bool useServerAndDatabase = false;
        private static string ServerName = "";
        private static string DatabaseName = "";
        /// <summary>
        /// Retrieve the database with optional server name and database name
        /// </summary>
        private static Database getDb
        {
            get
            {
                // Each access creates a new Database under the default connection name. The server
                // and database overrides are passed only after the two-argument constructor has
                // run.
                if (!useServerAndDatabase)
                {
                    return DatabaseFactory.CreateDatabase(Defaults.ConnectionName);
                }

                return DatabaseFactory.CreateDatabase(Defaults.ConnectionName, LicenseDb.ServerName, LicenseDb.DatabaseName);
            }
        }
    }
}
