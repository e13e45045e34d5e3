/*
 * Role-check contract implemented by ObbevoPrincipal. The enum overloads there compare each enum
 * value's name as a string against a sorted role array, and all the methods return false when the
 * role array is null.
 */
using System.Collections.Generic;
using System.Security.Principal;

namespace Obbevo.Security.Interfaces
{
    public interface IObbevoPrincipal
    {
        IIdentity Identity { get; }

        bool IsInAllRoles(params string[] roles);

        bool IsInAnyRole(params string[] roles);

        bool IsInAnyRole(ICollection<CampusRoles> roles);

        bool IsInAnyRole(ICollection<MCRoles> roles);

        bool IsInAnyRole(ICollection<VemsRoles> roles);

        bool IsInRole(CampusRoles role);

        bool IsInRole(MCRoles role);

        bool IsInRole(VemsRoles role);

        bool IsInRole(string role);
    }
}
