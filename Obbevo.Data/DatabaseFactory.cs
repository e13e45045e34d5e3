// Makes Database objects from the connection strings in the configuration file. A session may
// switch to another server/database (BasePage.ChangeDatabase keeps the name GetDatabaseConnectionName
// gives in Session["EmsDbConn"]); the default connection name then stands for that one.
using System.Configuration;
using System.Web;
using MySqlConnector;
using Obbevo.Core.Configuration;

namespace Obbevo.Data
{
    public static class DatabaseFactory
    {
        private const char Separator = '|';

        /// <summary>
        /// The connection this request uses: the session's choice, else the default one.
        /// </summary>
        public static string DatabaseConnectionName
        {
            get
            {
                string name = HttpContext.Current?.Session?["EmsDbConn"] as string;
                return string.IsNullOrEmpty(name) ? Defaults.ConnectionName : name;
            }
        }

        public static Database CreateDatabase(string name)
        {
            if (name == Defaults.ConnectionName)
                name = DatabaseConnectionName;
            string[] parts = name.Split(Separator);
            return parts.Length == 3 ? CreateDatabase(parts[0], parts[1], parts[2]) : new Database(ConnectionString(name));
        }

        /// <summary>
        /// The named connection with its server and database swapped for the given ones.
        /// </summary>
        public static Database CreateDatabase(string name, string server, string database)
        {
            var builder = new MySqlConnectionStringBuilder(ConnectionString(name)) { Server = server, Database = database };
            return new Database(builder.ConnectionString);
        }

        /// <summary>
        /// The name under which a session keeps its connection: the named one (or the default),
        /// on the given server and database when these are given.
        /// </summary>
        public static string GetDatabaseConnectionName(string connectionName, string server, string database, string applicationName)
        {
            string name = string.IsNullOrEmpty(connectionName) ? Defaults.ConnectionName : connectionName;
            if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(database))
                return name;
            return name + Separator + server + Separator + database;
        }

        /// <summary>
        /// Server and database of the connection this request uses.
        /// </summary>
        public static string[] GetActiveServerAndDBNames()
        {
            var connection = CreateDatabase(Defaults.ConnectionName).CreateConnection();
            return new[] { connection.DataSource, connection.Database };
        }

        public static string ActiveDbInfo()
        {
            return string.Join(".", GetActiveServerAndDBNames());
        }

        private static string ConnectionString(string name)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
            if (settings == null)
                throw new ConfigurationErrorsException("No connection string named " + name);
            return settings.ConnectionString;
        }
    }
}
