using System;
using System.Collections;

namespace Obbevo.Configuration
{
	/// <summary>
	/// The interface for a parameter store.
	/// This can be retreived from any source (database, file etc)
	/// </summary>
	public interface IParameters
	{
		/// <summary>
		/// Keys are the names read from the database; values keep their database type until a
		/// getter converts them.
		/// </summary>
		Hashtable ParametersTable{ get;}

		/// <summary>
		///Forced refresh of repository
		/// </summary>
		void Refresh(IConfigurationDb databaseObject);

		/// <summary>
		/// Returns a System.TimeSpan
		/// </summary>
		TimeSpan GetTimeSpan(string key, TimeSpan defaultValue);
			
		/// <summary>
		/// return an Int32
		/// </summary>
		int GetNumber(string key, int defaultValue);

		/// <summary>
		/// Returns a Double
		/// </summary>
		double GetNumber(string key, double defaultValue);
			
		/// <summary>
		/// Return a string
		/// </summary>
		string GetString(string key, string defaultValue);
		/// <summary>
		/// True only when the stored value's text is exactly "1"; a missing key returns
		/// defaultValue.
		/// </summary>
		bool GetBool(string key, bool defaultValue);
	}
}
