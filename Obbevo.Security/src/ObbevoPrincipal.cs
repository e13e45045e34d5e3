using System;
using System.Security.Principal;
using Obbevo.Security.Interfaces;

namespace Obbevo.Security
{
    /// <summary>
    /// Summary description for ObbevoPrincipal.
    /// </summary>

    // Serializable so that Principal objects can be marshalled by the embedded engine

    [Serializable]
    public class ObbevoPrincipal : MarshalByRefObject, IPrincipal, IObbevoPrincipal
    {
  
        //to declare a localIdentity member
        // we are marking this member as nonserializable
        // because we will get an error during remote/embedded engine marshalling
        // from PortalLibrary, it is suspected that it is due to not being able to marshal WindowsIdentity
        //
        [NonSerialized]
        private IIdentity _identity;
        //to declare roles
        private string[] _roles;

        /// <summary>
        /// to create a constructor that takes ANY identity including BaseIdentity, WindowsIdentity etc.
        /// </summary>
        /// <param name="localIdentity"></param>
        public ObbevoPrincipal(IIdentity localIdentity)
        {
            this._identity = localIdentity;

            // if it is a BaseIdentity
            BaseIdentity beid = localIdentity as BaseIdentity;

            if(beid != null)
            {
                // initialize it with the role
                //
                if (beid.Roles != null && beid.Roles.Length > 0)
                           this._roles = beid.Roles.Split('|');

                // sort the roles as binarysearch uses sorted array
                if(_roles != null) Array.Sort(_roles);
            }

        }

        /// <summary>
        /// to return Identity
        /// </summary>
        public IIdentity Identity
        {
            get 
            {
                return _identity;
            }
        }


        public bool IsInRole(CampusRoles role)
        {
        	return IsInRole(role.ToString());
        }
        
        public bool IsInAnyRole(System.Collections.Generic.ICollection<CampusRoles> roles)
        {
            foreach(CampusRoles role in roles)
            {
                if (this.IsInRole(role))
                    return true;
            }
            return false;
        }
        
        public bool IsInRole(VemsRoles role)
        {
        	return IsInRole(role.ToString());
        }
       
        public bool IsInAnyRole(System.Collections.Generic.ICollection<VemsRoles> roles)
        {
            foreach(VemsRoles role in roles)
            {
                if (this.IsInRole(role))
                    return true;
            }
            return false;
        }
        
        public bool IsInAnyRole(System.Collections.Generic.ICollection<MCRoles> roles)
        {
            foreach(MCRoles role in roles)
            {
                if (this.IsInRole(role))
                    return true;
            }
            return false;
        }
        
        public bool IsInRole(MCRoles role)
        {
        	return IsInRole(role.ToString());
        }
        
        /// <summary>
        /// to declare if role is role
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public bool IsInRole(string role)
        {
            if(role == null || _roles == null) return false;

            if(Array.BinarySearch(_roles, role) < 0) 
                return false;
            else
                return true;

        }


        /// <summary>
        /// Check if only all the roles are in the roles
        /// </summary>
        /// <param name="roles"></param>
        /// <returns></returns>
        public bool IsInAllRoles(params string[] roles)
        {

            // null does not mean we would return true though,
            // because if roles are not there that means they are not in any roles
            // so there is no "IN ALL" roles in this case
            if(roles == null || _roles == null) return false;

            foreach(string role in roles)
            {
                if(Array.BinarySearch(_roles, role) < 0)
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Check if any role in roles 
        /// </summary>
        /// <param name="roles"></param>
        /// <returns></returns>
        public bool IsInAnyRole(params string[] roles)
        {
            // null does not mean we would return true though,
            // because if roles are not there that means they are not in any roles
            // so there is no "IS ANY" roles in this case

            if(roles == null || _roles == null) return false;

            foreach(string role in roles)
            {
                if(Array.BinarySearch(_roles, role) >= 0)
                    return true;
            }

            return false;
        }
    }
}
