using System.Data;

namespace Obbevo.Configuration
{
	/// <summary>
	/// Source of configuration parameters read from a database.
	/// </summary>
	public interface IConfigurationDb
	{
		/// <summary>
		/// Each row's first column is the setting name and the second its value.
		/// </summary>
		IDataReader GetParameters();
		/// <summary>
		/// Rows for one profile, used for the merging refresh.
		/// </summary>
		IDataReader GetParameters(int profileId);
	}
}
