namespace Obbevo.Security.Ldap
{
	using System.Data;

	/// <summary>
	/// Interface for reading the LDAP parameters from the database
	/// </summary>
	public interface ILdapDatabase
	{
		/// <summary>
		/// Returns a reader over the stored LDAP parameters
		/// </summary>
		IDataReader GetParameters();
	}
}
