/*
 * Holds LDAP and Active Directory configuration settings as plain settable properties, with a
 * separate key-and-name pair type that fills the AuthTypes sequence.
 */
using System.Collections.Generic;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class LdapConfigurationModel
    {
        /// <summary>
        /// The empty constructor sets nothing, so strings and lists start as null, booleans as
        /// false and integers as zero; callers must assign the lists before enumerating or adding
        /// to them.
        /// </summary>
        public LdapConfigurationModel() { }

        /// <summary>
        /// Each entry pairs an integer Key with a display Name; this class does not check these
        /// keys against AuthenticationMethod or ProtocolAuthType.
        /// </summary>
        public IEnumerable<LdapConfigAuthType> AuthTypes { get; set; }
        public List<string> ProtocolAuthTypesDS { get; set; }
        public List<string> FieldToUse { get; set; }
        public bool AuthenticateWithLdap { get; set; }
        public bool UseLdapForAssignTemplates { get; set; }

        public string LdapPath { get; set; }
        public string LdapUser { get; set; }
        public int AuthenticationMethod { get; set; }
        public bool UsingActiveDirectory { get; set; }
        // LDAP properties
        public string txtLdapNameProperty { get; set; }
        public string txtLdapPhoneProperty { get; set; }
        public string LdapAccount { get; set; }
        public string txtLdapFullUserId { get; set; }
        public string LdapGroupCatetory { get; set; }
        public string txtLdapGroupName { get; set; }
        public string txtLdapGroupMemberName { get; set; }
        public string txtLdapGroupMemberUserName { get; set; }
        public string LdapQueryForSecurityGroups { get; set; }
        public string LdapQueryToFindUsers { get; set; }
        public string LdapQueryToFindUsersWithSpace { get; set; }
        public string txtLdapDomainToAppend { get; set; }
        public string LdapDomainList { get; set; }
        // communication settings
        public bool UseCommunicationOptions { get; set; }
        public bool UseSSL { get; set; }
        public string CertificatePath { get; set; }
        public int ProtocolAuthType { get; set; }
        // active directory settings
        public string SearchRoot { get; set; }
        public string UserSearchFilter { get; set; }
        public string TokenGroupSearchFilter { get; set; }
        public string LdapProtocolVersion { get; set; }
        public int ddlWebUserFieldToUse { get; set; }
        // Test Credentials
        public string LdapUserPassword { get; set; }
        public string TestUserId { get; set; }
        public string TestPassword { get; set; }
    }

    public class LdapConfigAuthType
    {
        /// <summary>
        /// An integer key with no range limits or uniqueness enforced here, so duplicate keys can
        /// appear in AuthTypes.
        /// </summary>
        public int Key { get; set; }
        public string Name { get; set; }
    }
}
