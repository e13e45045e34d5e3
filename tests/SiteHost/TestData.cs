// Runs the tests' own SQL through Obbevo.Data, the given names and values as its parameters.
using System;
using System.Data;
using System.Data.Common;
using Obbevo.Data;
using Obbevo.Security;

namespace Obbevo.Tests.SiteHost
{
    public static class TestData
    {
        /// <summary>
        /// TestSite.Password as sWebUser keeps it (PasswordEncryptionMethod 1).
        /// </summary>
        public static string Password { get { return PasswordHelper.TripleDESEncrypt(TestSite.Password); } }

        public static void Execute(string sql, params object[] namesAndValues)
        {
            Database db = DatabaseFactory.CreateDatabase("obbevoConnection");
            db.ExecuteNonQuery(Command(db, sql, namesAndValues));
        }

        public static object Scalar(string sql, params object[] namesAndValues)
        {
            Database db = DatabaseFactory.CreateDatabase("obbevoConnection");
            return db.ExecuteScalar(Command(db, sql, namesAndValues));
        }

        /// <summary>
        /// The command with a parameter for each name and value: Int32 for an int, DateTime for a date, else String.
        /// </summary>
        private static DbCommand Command(Database db, string sql, object[] namesAndValues)
        {
            var cmd = db.GetSqlStringCommand(sql);
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                object value = namesAndValues[i + 1];
                db.AddInParameter(cmd, (string)namesAndValues[i], value is int ? DbType.Int32 : value is DateTime ? DbType.DateTime : DbType.String, value);
            }
            return cmd;
        }
    }
}
