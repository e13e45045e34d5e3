namespace Obbevo.Security.Ldap
{
	using System.Collections.ObjectModel;

	/// <summary>
	/// Collection to contain users
	/// </summary>
    public class UserCollection : Collection<User>
    {
		/// <summary>
		/// Constructor
		/// </summary>
        public UserCollection() : base() { }
    }
}
