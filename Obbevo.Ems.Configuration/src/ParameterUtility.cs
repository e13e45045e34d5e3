using System.Collections;
using System.Globalization;

using Obbevo.Core;
using Obbevo.Configuration;
using Obbevo.Data;

namespace Obbevo.Ems.Configuration {
    /// <summary>
    /// Configuration parameter utility methods
    /// </summary>
    public class ParameterUtility : BaseParameters {

        #region Private Variables

        /// <summary>
        /// One parameter table per database connection name, shared by every instance in the
        /// process; a Hashtable, as it may be read unlocked beside the one thread adding to it.
        /// </summary>
        static Hashtable _parameterTables = new Hashtable(17);
        /// <summary>
        /// Guards creation of the per-connection tables only; reads of the table are not
        /// locked.
        /// </summary>
        static object _lock = new object();

        #endregion

        #region BaseParameters Fields and Properties

        /// <summary>
        /// Gets the configuration database object
        /// </summary>
        public override IConfigurationDb DatabaseObject {
            // A new configuration database object is returned on every access.
            get { return new EmsConfigurationDb(); }
        }

        /// <summary>
        /// Gets the current configuration parameter containers
        /// </summary>
        public override System.Collections.Hashtable ParametersTable {
            // The table is chosen by the current connection name, so the same instance yields
            // different tables when the connection changes.
            get {
                string connectionName = DatabaseFactory.DatabaseConnectionName;

                if (!_parameterTables.ContainsKey(connectionName)) {
                    lock (_lock) {
                        // Checked again inside the lock so two threads that both missed the first
                        // check cannot both add the same key, which would throw.
                        if (!_parameterTables.ContainsKey(connectionName)) {
                            // Lookups use the current culture's comparer, and the table is wrapped
                            // so its own reads and writes are synchronized.
                            _parameterTables.Add(connectionName, Hashtable.Synchronized(new Hashtable(211, new HashTableComparer(CultureInfo.CurrentCulture))));
                        }
                    }
                }
                return (Hashtable)_parameterTables[connectionName];
            }
        }

        #endregion
    }
}
