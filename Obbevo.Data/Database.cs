// Obbevo.Data: the data layer every *Database class is built on. It talks to MariaDB (database
// `dbo`) through MySqlConnector.
//
// Procedures: the name loses [ ] and a leading dbo.; parameters bind by name (given without @);
// a declared parameter that a call leaves out is passed as NULL, since MariaDB has no parameter
// defaults (declared names are read from information_schema.PARAMETERS, cached per procedure).
// DbType.Xml values pass as text.
//
// Inline SQL (GetSqlStringCommand) is SQL Server's dialect and stays as the C# writes it; Adapt
// stands in for what MariaDB lacks there: a line that starts a new statement ends the one before
// (T-SQL needs no `;`), two-argument ISNULL becomes IFNULL, and `IF cond BEGIN … END ELSE BEGIN …
// END` becomes an anonymous `BEGIN NOT ATOMIC IF … THEN … ELSE … END IF; END` block. `@name`
// parameters and `dbo.` prefixes work as they are. ExecuteScalar gives a count that fits in an
// int as Int32, as SQL Server does (MariaDB's COUNT gives Int64).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Obbevo.Data
{
    public class Database
    {
        private static readonly ConcurrentDictionary<string, KeyValuePair<string, ParameterDirection>[]> declaredParameters = new ConcurrentDictionary<string, KeyValuePair<string, ParameterDirection>[]>(StringComparer.OrdinalIgnoreCase);
        private static readonly Regex ifElse = new Regex(@"^\s*IF\s+(.+?)\s+BEGIN\s(.*)\sEND\s+ELSE\s+BEGIN\s(.*)\sEND\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex newStatement = new Regex(@"(?<=\S)(?<!\(|;|\bTHEN|\bELSE)(\s*\n\s*)(?=(SELECT|UPDATE|INSERT|DELETE|ELSE|END IF)\b)", RegexOptions.IgnoreCase);
        private static readonly Regex isNull = new Regex(@"\bISNULL\s*\(", RegexOptions.IgnoreCase);
        private readonly string connectionString;

        public Database(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public string ConnectionStringWithoutCredentials
        {
            get
            {
                var builder = new MySqlConnectionStringBuilder(connectionString);
                builder.Remove("User ID");
                builder.Remove("Password");
                return builder.ConnectionString;
            }
        }

        public DbConnection CreateConnection()
        {
            return new MySqlConnection(connectionString);
        }

        public DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            string name = storedProcedureName.Replace("[", "").Replace("]", "");
            if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase))
                name = name.Substring(4);
            return new MySqlCommand(name) { CommandType = CommandType.StoredProcedure };
        }

        public DbCommand GetSqlStringCommand(string query)
        {
            return new MySqlCommand(Adapt(query));
        }

        private static string Adapt(string sql)
        {
            sql = isNull.Replace(sql, "IFNULL(");
            sql = ifElse.Replace(sql, "BEGIN NOT ATOMIC IF $1 THEN\n$2\nELSE\n$3\nEND IF;\nEND");
            return newStatement.Replace(sql, ";$1");
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            AddParameter(command, name, dbType, ParameterDirection.Input, null, DataRowVersion.Default, value);
        }

        public void AddOutParameter(DbCommand command, string name, DbType dbType, int size)
        {
            AddParameter(command, name, dbType, ParameterDirection.Output, null, DataRowVersion.Default, DBNull.Value);
            command.Parameters[name].Size = size;
        }

        public void AddParameter(DbCommand command, string name, DbType dbType, ParameterDirection direction, string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbType == DbType.Xml ? DbType.String : dbType;
            parameter.Direction = direction;
            parameter.SourceColumn = sourceColumn ?? string.Empty;
            parameter.SourceVersion = sourceVersion;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public object GetParameterValue(DbCommand command, string name)
        {
            return command.Parameters[name].Value;
        }

        public DataSet ExecuteDataSet(DbCommand command)
        {
            var dataSet = new DataSet();
            LoadDataSet(command, dataSet, new string[0]);
            return dataSet;
        }

        public void LoadDataSet(DbCommand command, DataSet dataSet, string tableName)
        {
            LoadDataSet(command, dataSet, new[] { tableName });
        }

        public void LoadDataSet(DbCommand command, DataSet dataSet, string[] tableNames)
        {
            using (var connection = Open(command))
            using (var adapter = new MySqlDataAdapter((MySqlCommand)command))
            {
                for (int i = 0; i < tableNames.Length; i++)
                    adapter.TableMappings.Add(i == 0 ? "Table" : "Table" + i, tableNames[i]);
                adapter.Fill(dataSet);
            }
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            using (Open(command))
                return command.ExecuteNonQuery();
        }

        public object ExecuteScalar(DbCommand command)
        {
            using (Open(command))
            {
                object value = command.ExecuteScalar();
                return value is long count && count >= int.MinValue && count <= int.MaxValue ? (int)count : value;
            }
        }

        public IDataReader ExecuteReader(DbCommand command)
        {
            DbConnection connection = Open(command);
            try
            {
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        public IDataReader ExecuteReader(CommandType commandType, string commandText)
        {
            return ExecuteReader(commandType == CommandType.StoredProcedure ? GetStoredProcCommand(commandText) : GetSqlStringCommand(commandText));
        }

        /// <summary>
        /// Opens a connection for the command and, for a procedure, adds each declared parameter
        /// the call left out as NULL.
        /// </summary>
        private DbConnection Open(DbCommand command)
        {
            var connection = (MySqlConnection)CreateConnection();
            connection.Open();
            command.Connection = connection;
            if (command.CommandType == CommandType.StoredProcedure)
            {
                foreach (var declared in Declared(connection, command.CommandText))
                {
                    if (!command.Parameters.Contains(declared.Key))
                        AddParameter(command, declared.Key, DbType.String, declared.Value, null, DataRowVersion.Default, DBNull.Value);
                }
            }
            return connection;
        }

        private static KeyValuePair<string, ParameterDirection>[] Declared(MySqlConnection connection, string procedure)
        {
            return declaredParameters.GetOrAdd(connection.Database + "." + procedure, key =>
            {
                var names = new List<KeyValuePair<string, ParameterDirection>>();
                var query = new MySqlCommand("SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @name AND PARAMETER_NAME IS NOT NULL ORDER BY ORDINAL_POSITION", connection);
                query.Parameters.AddWithValue("name", procedure);
                using (var reader = query.ExecuteReader())
                {
                    while (reader.Read())
                        names.Add(new KeyValuePair<string, ParameterDirection>(reader.GetString(0), reader.GetString(1) == "IN" ? ParameterDirection.Input : reader.GetString(1) == "OUT" ? ParameterDirection.Output : ParameterDirection.InputOutput));
                }
                return names.ToArray();
            });
        }
    }
}
