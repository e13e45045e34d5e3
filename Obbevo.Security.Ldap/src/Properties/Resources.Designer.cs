// String resources of Obbevo.Security.Ldap: loads Obbevo.Security.Ldap.Properties.Resources (Resources.resx beside this file).
namespace Obbevo.Security.Ldap {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Obbevo.Security.Ldap.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check Ldap Com Error: {0}.
        /// </summary>
        internal static string CheckLdapComError {
            get {
                return ResourceManager.GetString("CheckLdapComError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check Ldap Error: {0}.
        /// </summary>
        internal static string CheckLdapError {
            get {
                return ResourceManager.GetString("CheckLdapError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Getting Root.
        /// </summary>
        internal static string ErrorGettingRoot {
            get {
                return ResourceManager.GetString("ErrorGettingRoot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ldap Connection Succussful.
        /// </summary>
        internal static string LdapConnectionSuccussful {
            get {
                return ResourceManager.GetString("LdapConnectionSuccussful", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lookup Error.
        /// </summary>
        internal static string LookupError {
            get {
                return ResourceManager.GetString("LookupError", resourceCulture);
            }
        }
    }
}
