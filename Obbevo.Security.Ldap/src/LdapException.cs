using System;

namespace Obbevo.Security.Ldap
{
    /// <summary>
    /// Raised when the directory cannot be reached or searched.
    /// </summary>
    [Serializable]
    public class LdapException : Exception
    {
        public LdapException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
