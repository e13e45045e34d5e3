/*
 * Caches configuration parameters from an IConfigurationDb in a Hashtable that the subclass
 * supplies, and serves them as typed values with caller defaults. Each getter goes through
 * ReadValue, which fills an empty table on first use, either fully or by parent id, and returns
 * the raw cell or null. The plain Refresh clears the table before loading, while the parentId
 * overload merges rows over what is present. Every method here that touches the table holds one
 * private lock.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;

namespace Obbevo.Configuration
{
	/// <summary>
	/// Base implementation of a parameter store backed by a configuration database.
	/// </summary>
	public abstract class BaseParameters : IParameters
	{
		#region Variables

		/// <summary>
		/// Monitor locks are re-entrant, so ReadValue can call Refresh while already holding this
		/// lock.
		/// </summary>
		private object _lock = new object();

		#endregion

		#region Constructors

		protected BaseParameters()
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Override a single setting with the given value
		/// </summary>
		/// <param name="key">The setting key</param>
		/// <param name="value">The new value</param>
		protected void ReplaceSingle(string key, object value)
		{
			lock(_lock)
				if (!ParametersTable.ContainsKey(key))
					ParametersTable.Add(key,value);
				else
				{
					// An existing key is replaced, but a later full Refresh clears this override
					// along with everything else.
					ParametersTable.Remove(key);
					ParametersTable.Add(key,value);
				}

		}

		private object ReadValue(string key, bool byParent, int parentId)
		{
			lock(_lock)
			{
				if (ParametersTable.Count == 0)
				{
					// The parent load does not clear first, but the table is empty here, so
					// afterwards it holds only that parent's rows.
					if (byParent)
						Refresh(DatabaseObject,parentId);
					else
						Refresh(DatabaseObject);
				}
				return ParametersTable[key];
			}
		}

		#endregion

		#region Abstract methods & props

		public abstract IConfigurationDb DatabaseObject {get;}
		public abstract Hashtable ParametersTable{ get;}

		#endregion

		#region IParameters Members

		public void Refresh(IConfigurationDb dbObject)
		{
			lock(_lock)
			{
				ParametersTable.Clear();
				using (IDataReader reader = dbObject.GetParameters())
				{
					while (reader.Read())
					{
						// If the reader yields the same key twice, the later row's value wins.
						if (!ParametersTable.ContainsKey(reader[0]))
							ParametersTable.Add(reader[0],reader[1]);
						else
							ParametersTable[reader[0]] = reader[1];
					}
					reader.Close();
				}
			}
		}

		public void Refresh(IConfigurationDb dbObject,int parentId)
		{
			lock(_lock)
			{
				// There is no Clear here: rows merge into the table, so keys from earlier loads
				// stay and matching keys take this parent's values.
				using (IDataReader reader = dbObject.GetParameters(parentId))
				{
					while (reader.Read())
					{
						if (!ParametersTable.ContainsKey(reader[0]))
							ParametersTable.Add(reader[0],reader[1]);
						else
							ParametersTable[reader[0]] = reader[1];
					}
					reader.Close();
				}
			}
		}

		public TimeSpan GetTimeSpan(string key, TimeSpan defaultValue)
		{
			// An empty table triggers a full reload first, so a store whose database returns no
			// rows queries it again on every read.
			// Hashtable returns null for a missing key, which selects the default; a stored DBNull
			// is not null and goes on to conversion.
			object val = ReadValue(key, false, 0);
			if(val == null)
				return defaultValue;
			else
				return (Convert.ToDateTime(val,CultureInfo.CurrentCulture)).TimeOfDay;
		}

		public TimeSpan GetTimeSpan(string key, TimeSpan defaultValue,int parentId)
		{
			object val = ReadValue(key, true, parentId);
			if(val == null)
				return defaultValue;
			else
				return (Convert.ToDateTime(val,CultureInfo.CurrentCulture)).TimeOfDay;
		}

		public int GetNumber(string key, int defaultValue)
		{
			object val = ReadValue(key, false, 0);
			if(val==null)
				return defaultValue; 
			// Strings are parsed with the current culture's number format, and text that is not an
			// integer throws rather than falling back to the default.
			return Convert.ToInt32(val,CultureInfo.CurrentCulture);
		}

		public int GetNumber(string key, int defaultValue,int parentId)
		{
			object val = ReadValue(key, true, parentId);
			if(val==null)
				return defaultValue; 
			return Convert.ToInt32(val,CultureInfo.CurrentCulture);
		}

		public double GetNumber(string key, double defaultValue)
		{
			object val = ReadValue(key, false, 0);
			if(val==null)
				return defaultValue; 
			return Convert.ToDouble(val,CultureInfo.CurrentCulture);
		}

		public double GetNumber(string key, double defaultValue,int parentId)
		{
			object val = ReadValue(key, true, parentId);
			if(val==null)
				return defaultValue; 
			return Convert.ToDouble(val,CultureInfo.CurrentCulture);
		}


		public string GetString(string key, string defaultValue)
		{
			object val = ReadValue(key, false, 0);
			if (val==null)
				return defaultValue;
			else
				return val.ToString();
		}

		public string GetString(string key, string defaultValue,int parentId)
		{
			object val = ReadValue(key, true, parentId);
			if (val==null)
				return defaultValue;
			else
				return val.ToString();
		}

		public bool GetBool(string key, bool defaultValue)
		{
			object val = ReadValue(key, false, 0);
			if (val==null)
				return defaultValue;
			else
				return (val.ToString() == "1");
		}

		public bool GetBool(string key, bool defaultValue,int parentId)
		{
			object val = ReadValue(key, true, parentId);
			if (val==null)
				return defaultValue;
			else
				return (val.ToString() == "1");
		}

		#endregion
	}

}
