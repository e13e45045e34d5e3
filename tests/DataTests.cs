// Tests of Obbevo.Data against MariaDB (db/setup.sh must have run): procedure names, left-out and
// output parameters, named result sets and the adaptation of inline SQL Server SQL.
using System.Data;
using Obbevo.Data;
using Xunit;

namespace Obbevo.Tests
{
    /// <summary>
    /// Each test builds its own Database from the "obbevoConnection" setting; no fixture or shared
    /// state.
    /// </summary>
    public class DataTests
    {
        /// <summary>
        /// Runs the given DDL on a connection that is opened and disposed here, then returns the
        /// Database for the test's calls; CREATE OR REPLACE lets repeated runs succeed.
        /// </summary>
        private static Database Create(string procedure)
        {
            Database db = DatabaseFactory.CreateDatabase("obbevoConnection");
            using (var connection = db.CreateConnection())
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = procedure;
                command.ExecuteNonQuery();
            }
            return db;
        }

        [Fact]
        public void ProcedureTakesBracketedNameLeftOutParameterAndOutput()
        {
            Database db = Create("CREATE OR REPLACE PROCEDURE test_data_params(IN Given INT, IN LeftOut VARCHAR(20), OUT Answer INT) BEGIN SET Answer = Given + 1; SELECT LeftOut IS NULL AS LeftOutIsNull; END");
            // The SQL Server form with brackets and the dbo schema must still reach
            // test_data_params.
            var cmd = db.GetStoredProcCommand("[dbo].[test_data_params]");
            // LeftOut gets no parameter; the procedure's SELECT reports 1 if it arrived as NULL.
            db.AddInParameter(cmd, "Given", DbType.Int32, 41);
            // Given is 41, so the procedure sets Answer to 41 + 1 = 42.
            db.AddOutParameter(cmd, "Answer", DbType.Int32, 4);
            DataSet ds = db.ExecuteDataSet(cmd);
            Assert.Equal(1, System.Convert.ToInt32(ds.Tables["Table"].Rows[0]["LeftOutIsNull"]));
            Assert.Equal(42, System.Convert.ToInt32(db.GetParameterValue(cmd, "Answer")));
        }

        [Fact]
        public void LoadDataSetNamesResultSetsInOrder()
        {
            Database db = Create("CREATE OR REPLACE PROCEDURE test_data_sets() BEGIN SELECT 'a' AS V; SELECT 'b' AS V; END");
            var ds = new DataSet();
            // Result sets take the names in order: the first SELECT becomes "First", the second
            // "Second"; "dbo." appears here without brackets.
            db.LoadDataSet(db.GetStoredProcCommand("dbo.test_data_sets"), ds, new[] { "First", "Second" });
            Assert.Equal("a", ds.Tables["First"].Rows[0]["V"]);
            Assert.Equal("b", ds.Tables["Second"].Rows[0]["V"]);
        }

        [Fact]
        public void InlineSqlServerSqlRuns()
        {
            Database db = DatabaseFactory.CreateDatabase("obbevoConnection");
            // IF Exists, BEGIN/END and ISNULL are SQL Server syntax; the test expects them to run
            // here and to find the dbo schema.
            var cmd = db.GetSqlStringCommand(@"
                IF Exists(SELECT SCHEMA_NAME FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @Name)
                BEGIN
                    SELECT ISNULL(NULL, 'found') AS Result
                END
                ELSE
                BEGIN
                    SELECT 'missing' AS Result
                END
                ");
            db.AddInParameter(cmd, "Name", DbType.String, "dbo");
            Assert.Equal("found", db.ExecuteDataSet(cmd).Tables[0].Rows[0]["Result"]);
            // Two statements separated only by a newline; ExecuteScalar must return the count from
            // the first, not the 2 from the second.
            var count = db.GetSqlStringCommand("select count(*) from information_schema.SCHEMATA WHERE SCHEMA_NAME = @Name\nselect 2");
            db.AddInParameter(count, "Name", DbType.String, "dbo");
            Assert.Equal(1, db.ExecuteScalar(count));
        }
    }
}
