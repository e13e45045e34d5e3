namespace Obbevo.Security.Ldap
{
	/// <summary>
	/// Scope of a security group
	/// </summary>
	public enum SecurityGroupType : int
	{
		/// <summary>
		/// All is -1, outside the scope values 0 to 2.
		/// </summary>
		All = -1,
		Local = 0,
		Global = 1,
		Universal = 2,
	}
}
