namespace Obbevo.Security.Ldap
{
	/// <summary>
	/// Interface for an LDAP connection used for
	/// authentication and group membership lookups
	/// </summary>
public interface ILdapAuthAndGroupMembership
{
  /// <summary>
  /// Method to get the user's properties given a user logged on name
  /// to search on.
  /// </summary>
  /// <param name="userName">the user's logged name</param>
  /// <param name="securityGroups">Security groups to search for</param>
  /// <param name="lookupGroupMembership">Whether to return group membership</param>
  /// <returns>Returns a User objec with various attributes populated from LDAP</returns>
  User SearchGlobalCatalogForUser(string userName, string[] securityGroups, bool lookupGroupMembership);

    /// <summary>
  /// Method to get the User's Distinguished Name
  /// </summary>
  /// <param name="userName"></param>
  /// <param name="adsPathProperty"></param>
  /// <returns></returns>
  string GetUserBindablePath(string userName, string adsPathProperty);

  /// <summary>
  /// Checks the current configuration settings.
  /// </summary>
  /// <returns>String array containing the error messages</returns>
  string[] ConfigurationCheck();

  /// <summary>
  /// Method to check whether the user has authenticated
  /// </summary>
  bool IsAuthenticated { get; }
}

}
