namespace Obbevo.Security.Ldap
{
	/// <summary>
	/// User object with the properties populated from LDAP.
	/// </summary>
	public class User : BaseWebLdap
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public User() : base() { }
	}
}
