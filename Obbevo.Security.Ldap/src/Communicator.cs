using System;
using System.Collections.Generic;
using System.Text;
using System.DirectoryServices;
using System.Data;
using Obbevo.Security;
using Obbevo.ExceptionHandling;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Obbevo.Security.Ldap
{
    /// <summary>
    /// Ldap Communication Service
    /// </summary>
    public class Communicator : BaseLdap, ILdapAuthAndGroupMembership
    {
        private bool _ldapConnected;

        /// <summary>
        /// Initializes a new instance of the <see cref="Communicator"/> class.
        /// </summary>
        /// <param name="ldapRootPath">The LDAP root path.</param>
        /// <param name="ldapDomainAndUser">The LDAP domain and user.</param>
        /// <param name="ldapPassword">The LDAP password.</param>
        /// <param name="ldapNameProperty">The LDAP name property.</param>
        /// <param name="ldapPhoneProperty">The LDAP phone property.</param>
        /// <param name="ldapUserQueryWithSpace">The LDAP user query with space.</param>
        /// <param name="ldapUserQuery">The LDAP user query.</param>
        /// <param name="ldapFilterforSecurityGroups">The LDAP filterfor security groups.</param>
        /// <param name="authenticationtype">The authenticationtype.</param>
        /// <param name="useAD">if set to <c>true</c> [use AD].</param>
        /// <param name="ldapUserId">The LDAP user id.</param>
        /// <param name="ldapFullUserId">The LDAP full user id.</param>
        /// <param name="ldapGroupCategoryName">Name of the LDAP group category.</param>
        /// <param name="ldapGroupName">Name of the LDAP group.</param>
        /// <param name="ldapGroupMemberName">Name of the LDAP group member.</param>
        /// <param name="ldapGroupMemberUserName">Name of the LDAP group member user.</param>
        public Communicator(string ldapRootPath, string ldapDomainAndUser, string ldapPassword, string ldapNameProperty, string ldapPhoneProperty, string ldapUserQueryWithSpace, string ldapUserQuery, string ldapFilterforSecurityGroups, int authenticationtype, bool useAD, string ldapUserId, string ldapFullUserId, string ldapGroupCategoryName, string ldapGroupName, string ldapGroupMemberName, string ldapGroupMemberUserName)
            : base(ldapRootPath, ldapDomainAndUser, ldapPassword, ldapNameProperty, ldapPhoneProperty, ldapUserQueryWithSpace, ldapUserQuery, ldapFilterforSecurityGroups, authenticationtype, useAD, ldapUserId, ldapFullUserId, ldapGroupCategoryName, ldapGroupName, ldapGroupMemberName, ldapGroupMemberUserName)
        {
        }

        #region Private Methods

        /// <summary>
        /// Returns the root directory entry.
        /// </summary>
        /// <returns>Root Directory Entry</returns>
        /// <exception cref="LdapException">Thrown if there was an issue getting the directory.</exception>
        private DirectoryEntry getDomainRoot()
        {
            try
            {

                if (LdapRootPath.Length == 0)
                {
                    // With no root path configured, the RootDSE entry is bound first to read the
                    // default naming context, which then becomes the root.
                    var root = new DirectoryEntry("LDAP://RootDSE", LdapDomainAndUser, LdapPassword, (AuthenticationTypes)AuthenticationType);

                    return getEntryFromDN(root.Properties[DEFAULT_NAMING_CONTEXT].Value.ToString());
                }
                else
                {
                    return new DirectoryEntry(LdapRootPath, LdapDomainAndUser, LdapPassword, (AuthenticationTypes)AuthenticationType);
                }
            }
            catch (Exception ex)
            {
                throw new LdapException(Resources.ErrorGettingRoot, ex);
            }
        }

        /// <summary>
        /// Returns the entry root of the directory specified by the distinguished name.
        /// </summary>
        /// <param name="dn">Distinguished name.</param>
        /// <returns>DirectoryEntry object</returns>
        private DirectoryEntry getEntryFromDN(string dn)
        {
            // Binds with the current process credentials, not with the configured user and
            // password.
            return new DirectoryEntry(LDAP_ROOT + dn);
        }

        /// <summary>
        /// Attempts to access the native LDAP directory object.
        /// </summary>
        internal void CheckLdap()
        {
            // Refreshing the property cache forces the bind to happen now, so bad credentials or an
            // unreachable server throw here rather than on the first search.
            using (var root = getDomainRoot())
            {
                root.RefreshCache();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets a value indicating whether this instance is authenticated.
        /// </summary>
        /// <value><c>true</c> if this instance is authenticated; otherwise, <c>false</c>.</value>
        /// <remarks>
        /// Used to retrieve an authentication just to make sure that the authentication is valid.
        /// </remarks>
        public bool IsAuthenticated
        {
            get 
            { 
                try
                {
                    // Any failure to bind is logged and reported as false instead of being thrown.
                    CheckLdap(); 
                    return true;
                }
                catch (Exception e)
                {
                    ExceptionPrep.LogError(e, "LdapCommunicator.IsAuthenticated");
                    return false;
                }
            }
        }

        public string[] ConfigurationCheck()
        {
            string[] test = new string[1];
            test[0] = ValidateConfiguration();
           
            // Only a successful check sets LdapConnected. A failed check leaves the earlier value
            // as it was.
            if (test[0] == Resources.LdapConnectionSuccussful)
            {
                this.LdapConnected = true;
                return test;
            }

            return test;              
        }

        public bool LdapConnected
        {
            get
            {
                return _ldapConnected;
            }
            set
            {
                _ldapConnected = value;
            }
        }

        /// <summary>
        /// Attempts to access the native LDAP directory object.
        /// </summary>
        /// <returns><b>Successful connection message</b> if the LDAP connection is successful; otherwise an error message indicating the issue.</returns>
        private string ValidateConfiguration()
        {
            try
            {
                CheckLdap();
                return Resources.LdapConnectionSuccussful;
            }
            catch (COMException e)
            {
                // The error text is wrapped in HTML for display, so this result is meant to be
                // shown in a page and not compared as plain text.
                return "<span class='ErrorMessage'>" + String.Format(CultureInfo.CurrentCulture, Resources.CheckLdapComError, e.Message) + "</span>";
            }
            catch (Exception e)
            {
                return "<span class='ErrorMessage'>" + String.Format(CultureInfo.CurrentCulture, Resources.CheckLdapError, e.Message) + "</span>";
            }
        }

        /// <summary>
        /// Gets the bindable path to the user having the given account name.
        /// </summary>
        /// <param name="userName">Name of the account to look up.</param>
        /// <param name="adsPathProperty">The ADS path property.</param>
        /// <exception cref="LdapException">Thrown when there is an issue locating the account.</exception>
        /// <returns>The bindable path to the user.</returns>
        public string GetUserBindablePath(string userName, string adsPathProperty)
        {
            var root = getDomainRoot();
            var globalCatalog = new DirectorySearcher(root);

            try
            {
                string[] pathProperty = { adsPathProperty };
                globalCatalog.PropertiesToLoad.AddRange(pathProperty);

                globalCatalog.Filter = LdapUserId + "=" + EscapeLdapSearchFilter(userName);

                var result = globalCatalog.FindOne();
                if (result != null)
                {
                    string path = result.Properties[adsPathProperty][0].ToString();
                    string ldapConnection = path.Substring(path.IndexOf("//") + 2);

                    // The part after the first slash is the distinguished name that the caller can
                    // bind to.
                    return ldapConnection.Substring(ldapConnection.IndexOf("/") + 1);
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception e)
            {
                throw new LdapException(Resources.LookupError, e);
            }
            finally
            {
                globalCatalog.Dispose();
                root.Dispose();
            }
        }

        /// <summary>
        /// Searches the global catalog for the specified user based upon the AccountName.
        /// </summary>
        /// <param name="userName">Name of the user to look up.</param>
        /// <param name="securityGroups">The security groups.</param>
        /// <param name="lookupGroupMembership">if set to <c>true</c> the user's group membership is looked up.</param>
        /// <returns>
        /// <see cref="User"/> object containing the user information
        /// </returns>
        /// <exception cref="LdapException">Thrown when an Ldap related exception occurs.</exception>
        public User SearchGlobalCatalogForUser(string userName, string[] securityGroups, bool lookupGroupMembership)
        {
            var root = getDomainRoot();
            var globalCatalog = new DirectorySearcher(root);
            try
            {
                string[] sProps = { EMAIL_ADDRESS, LdapNameProperty, OBJECT_GUID, LdapPhoneProperty, MEMBER_OF, DESCRIPTION };
                globalCatalog.PropertiesToLoad.AddRange(sProps);

                if(UseAD)
                {
                    globalCatalog.PropertiesToLoad.Add(SAM_ACCOUNT_NAME);
                    if (userName.IndexOf("\\") > 0)
                    {
                        userName = userName.Substring(userName.IndexOf("\\") + 1);
                    }
                    globalCatalog.Filter = "sAMAccountName=" + EscapeLdapSearchFilter(userName);
                }
                else
                {
                    globalCatalog.Filter = LdapUserId + "=" + EscapeLdapSearchFilter(userName);
                    globalCatalog.PropertiesToLoad.Add(LdapGroupMemberUserName);
                }
                var user = new User();
                var sr = globalCatalog.FindOne();
                if (sr != null)
                {
                    if(UseAD)
                    {
                        user.SamAccountName = getPropertyFromResult(sr, SAM_ACCOUNT_NAME);
                        if (lookupGroupMembership)
                        {
                            user.Members = GetUserSecurityGroups(sr);
                        }
                    }
                    else
                    {
                        user.SamAccountName = getPropertyFromResult(sr, LdapUserId);
                        if (lookupGroupMembership)
                        {
                            // Assumes the member-user attribute is present on the result. If it is
                            // missing, an exception is raised and rethrown as LdapException.
                            user.Members = GetUserSecurityGroupsNotInAD(sr, sr.Properties[LdapGroupMemberUserName][0].ToString(), securityGroups);
                        }

                    }
                    
                    user.UserName = getPropertyFromResult(sr, LdapNameProperty);
                    user.Email = getPropertyFromResult(sr, EMAIL_ADDRESS);
                    user.Description = getPropertyFromResult(sr, DESCRIPTION);
                    user.Phone = getPropertyFromResult(sr, LdapPhoneProperty);
                    if (sr.Properties.Contains(OBJECT_GUID))
                    {
                        // objectGUID comes back as raw bytes and is turned into a Guid string.
                        user.ObjectGUID = BytesToGuid((byte[])sr.Properties[OBJECT_GUID][0]).ToString();
                    }
                }
                else
                {
                    // An unknown user gives null and not an exception. Callers must check for
                    // null.
                    return null;
                }
                return user;
            }
            catch (Exception e)
            {
                throw new LdapException(Resources.LookupError, e);
            }
            finally
            {
                globalCatalog.Dispose();
                root.Dispose();
            }
        }

        /// <summary>
        /// Gets the property from the result.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The value of the given property if it exists on the result otherwise null.</returns>
        private string getPropertyFromResult(SearchResult result, string propertyName)
        {
            try
            {
                if (result.Properties.Contains(propertyName))
                {
                    // Only the first value of a multi-valued attribute is returned.
                    return Convert.ToString(result.Properties[propertyName][0], CultureInfo.InvariantCulture);
                }
                return null;
            }
            catch(Exception exception)
            {
                throw new LdapException("Error finding " + propertyName + " on result", exception);
            }
        }

        /// <summary>
        /// Searches the global catalog for a user and returns a <see cref="UserCollection"/> object containing the users.
        /// </summary>
        /// <param name="searchFor">The Username to search for.</param>
        /// <param name="resultCount">The number of results to return.</param>
        /// <returns>
        /// <code>UserCollection</code> object containing the user information
        /// </returns>
        /// <exception cref="LdapException">Thrown when an error occurs while accessing LDAP.</exception>
        /// <remarks>You may use an asterisk (*) as a wildcard in the searchFor parameter.</remarks>
        public UserCollection SearchGlobalCatalogForUsers(string searchFor, int resultCount)
        {
            bool showAllUsers = false;
            var Users = new UserCollection();
            string searchForFirstName = searchFor;
            string searchForLastName = "";
            bool ignoreFirstAndLastName = false;

            // A search text with an inner space is split into a first and last name. For example
            // "John Smith" gives first "John" and last "Smith", and the query with space is used.
            if (searchFor.Trim().IndexOf(" ") > 0)
            {
                searchForFirstName = searchFor.Substring(0, searchFor.IndexOf(" "));
                searchForLastName = searchFor.Substring(searchFor.IndexOf(" "), searchFor.Length - searchForFirstName.Length).TrimStart();
                ignoreFirstAndLastName = true;
            }
            DirectoryEntry root = null;
            DirectorySearcher globalCatalog = null;
            SearchResultCollection collResults = null;
            try
            {
                root = getDomainRoot();
                globalCatalog = new DirectorySearcher(root);
                
                if (ignoreFirstAndLastName)
                {
                    // The configured query receives three arguments in this order: the whole text,
                    // the first name and the last name. The format string must use {0} to {2} in
                    // that order.
                    globalCatalog.Filter = String.Format(CultureInfo.InvariantCulture, LdapUserQueryWithSpace, EscapeLdapSearchFilter(searchFor), EscapeLdapSearchFilter(searchForFirstName), EscapeLdapSearchFilter(searchForLastName));
                                       
                }
                else
                {
                    // Wildcards typed by the user pass through EscapeLdapSearchFilter. Whether "*"
                    // still acts as a wildcard therefore depends on that method.
                    globalCatalog.Filter = String.Format(CultureInfo.InvariantCulture, LdapUserQuery, EscapeLdapSearchFilter(searchFor));
                }

                // Caps the number of entries returned. A value of 0 leaves the limit to the
                // server.
                globalCatalog.SizeLimit = resultCount;
                string[] sProps = { SAM_ACCOUNT_NAME, EMAIL_ADDRESS, LdapNameProperty, OBJECT_GUID, LdapPhoneProperty, DESCRIPTION , USER_ACCOUNT_CONTROL };
                globalCatalog.PropertiesToLoad.AddRange(sProps);
 
                if (!UseAD)
                {
                    globalCatalog.PropertiesToLoad.Add(LdapGroupMemberUserName);
                }

                collResults = globalCatalog.FindAll();

                foreach (SearchResult result in collResults)
                {
                    ResultPropertyCollection rpc = result.Properties;
                    var user = new User();
                    // AD_ACCOUNTDISABLED is the account-disabled flag of userAccountControl.
                    if (rpc[USER_ACCOUNT_CONTROL] == null || rpc[USER_ACCOUNT_CONTROL].Count == 0 || showAllUsers || (Convert.ToInt32(rpc[USER_ACCOUNT_CONTROL][0], CultureInfo.InvariantCulture) & AD_ACCOUNTDISABLED) == 0)
                    {
                        foreach (string propName in rpc.PropertyNames)
                        {
                            foreach (var property in rpc[propName])
                            {
                                if (String.Compare(propName, LdapNameProperty, true) == 0)
                                {
                                    user.UserName = property.ToString();

                                    if (!UseAD && (propName.ToLower(CultureInfo.InvariantCulture) == LdapUserId.ToLower()))
                                    {
                                        user.SamAccountName = property.ToString();
                                    }
                                    // The break ends the loop over values, so for multi-valued
                                    // attributes only the first value is used.
                                    break;
                                }
                                else if (String.Compare(propName, EMAIL_ADDRESS, true) == 0)
                                {
                                    user.Email = property.ToString();
                                    break;
                                }
                                else if (String.Compare(propName, SAM_ACCOUNT_NAME, true) == 0)
                                {
                                    user.SamAccountName = property.ToString();
                                    break;
                                }
                                else if (String.Compare(propName, LdapUserId, true) == 0)
                                {
                                    // The configured user-id attribute only fills SamAccountName
                                    // outside AD, because in AD sAMAccountName is used. There is
                                    // no break here, so the phone, GUID and description checks
                                    // below still run for this attribute.
                                    if (!UseAD)
                                    {
                                        user.SamAccountName = property.ToString();
                                    }
                                }
                                if (String.Compare(propName, LdapPhoneProperty, true) == 0)
                                {
                                    user.Phone = property.ToString();
                                    break;
                                }
                                else if (String.Compare(propName, OBJECT_GUID, true) == 0)
                                {
                                    user.ObjectGUID = BytesToGuid((byte[])property).ToString();
                                    break;
                                }
                                else if (String.Compare(propName, DESCRIPTION, true) == 0)
                                {
                                    user.Description = property.ToString();
                                    break;
                                }
                            }
                        }
                        Users.Add(user);
                    }
                }

                return Users;
               }
            catch (Exception e)
            {
                throw new LdapException(Resources.LookupError, e);
            }
            finally
            {
                if (collResults != null) collResults.Dispose();
                if (globalCatalog != null) globalCatalog.Dispose();
                if (root != null) root.Dispose();
            }
        }

        /// <summary>
        /// Gets all user groups.
        /// </summary>
        /// <param name="grouptype">The grouptype.</param>
        /// <param name="groupName">Name of the group to look up.</param>
        /// <returns>
        /// <code>DataTable</code>
        /// </returns>
        public DataTable GetAllUserGroups(int grouptype, string groupName)
        {
            string localGroupName;
            if (groupName.IndexOf("*") > -1)
            {
                localGroupName = groupName.TrimStart("*".ToCharArray());
                // Any run of leading asterisks becomes a single one. For example "***adm" becomes
                // "*adm", and "***" becomes an empty string.
                groupName = localGroupName.Length > 0 ? "*" + localGroupName : "";
            }
            SearchResultCollection searchResultCollection = GetSecurityGroups(groupName);

            var table = new DataTable("LdapGroups");
            table.Columns.Add("Value");
            table.Columns.Add("Text");

            // Group type values other than All, Global and Universal match no case and give an
            // empty table.
            try
            {
            // Outside AD GetSecurityGroups loads no group type, only the group name, so every
            // group found is listed with its name as both value and text.
            if (!UseAD)
            {
                foreach (SearchResult searchResult in searchResultCollection)
                {
                    string name = Convert.ToString(searchResult.Properties[LdapGroupName][0], CultureInfo.InvariantCulture);
                    table.Rows.Add(name, name);
                }
                return table;
            }
            switch ((SecurityGroupType)grouptype)
            {
                case SecurityGroupType.All:
                    foreach (SearchResult searchResult in searchResultCollection)
                    {
                        DataRow row = table.NewRow();
                        // All keeps only global and universal security groups. The Global and
                        // Universal cases below each keep just one of these types.
                        if (Convert.ToInt32(searchResult.Properties[GROUPTYPE_FIELD_FILTER][0], CultureInfo.InvariantCulture) == GLOBAL_SECURITY || Convert.ToInt32(searchResult.Properties[GROUPTYPE_FIELD_FILTER][0], CultureInfo.InvariantCulture) == UNIVERSAL_SECURITY)
                        {
                            if (searchResult.Properties.Contains(OBJECT_GUID))
                            {
                                // When a GUID is present, the row value is the GUID string.
                                // Otherwise the group name is used as the value, so the Value
                                // column may hold either form.
                                row[0] = BytesToGuid((byte[])searchResult.Properties[OBJECT_GUID][0]).ToString();
                            }
                            else
                            {
                                row[0] = Convert.ToString(searchResult.Properties[GROUPNAME_FIELD_FILTER][0], CultureInfo.InvariantCulture);
                            }
                            row[1] = Convert.ToString(searchResult.Properties[GROUPNAME_FIELD_FILTER][0], CultureInfo.InvariantCulture);

                            table.Rows.Add(row);
                        }
                    }
                    break;

                case SecurityGroupType.Global:
                    foreach (SearchResult searchResult in searchResultCollection)
                    {
                        DataRow row = table.NewRow();
                        if (Convert.ToInt32(searchResult.Properties[GROUPTYPE_FIELD_FILTER][0], CultureInfo.InvariantCulture) == GLOBAL_SECURITY)
                        {
                            if (searchResult.Properties.Contains(OBJECT_GUID))
                            {
                                row[0] = BytesToGuid((byte[])searchResult.Properties[OBJECT_GUID][0]).ToString();
                            }
                            else
                            {
                                row[0] = Convert.ToString(searchResult.Properties[GROUPNAME_FIELD_FILTER][0], CultureInfo.InvariantCulture);
                            }
                            row[1] = Convert.ToString(searchResult.Properties[GROUPNAME_FIELD_FILTER][0], CultureInfo.InvariantCulture);                            table.Rows.Add(row);
                        }
                    }
                    break;

                case SecurityGroupType.Universal:
                    foreach (SearchResult searchResult in searchResultCollection)
                    {
                        DataRow row = table.NewRow();
                        if (Convert.ToInt32(searchResult.Properties[GROUPTYPE_FIELD_FILTER][0], CultureInfo.InvariantCulture) == UNIVERSAL_SECURITY)
                        {
                            if (searchResult.Properties.Contains(OBJECT_GUID))
                            {
                                row[0] = BytesToGuid((byte[])searchResult.Properties[OBJECT_GUID][0]).ToString();
                            }
                            else
                            {
                                row[0] = Convert.ToString(searchResult.Properties[GROUPNAME_FIELD_FILTER][0], CultureInfo.InvariantCulture);
                            }
                            row[1] = Convert.ToString(searchResult.Properties[GROUPNAME_FIELD_FILTER][0], CultureInfo.InvariantCulture);                            table.Rows.Add(row);
                        }
                    }
                    break;
            }
            }
            finally
            {
                searchResultCollection.Dispose();
            }
            return table;
        }

        #endregion

        #region Group Lookup Methods

        /// <summary>
        /// Gets the Active Directory security groups.
        /// </summary>
        /// <param name="groupName">Name of the group to look up.</param>
        /// <returns>
        /// <code>SearchResultCollection</code> object containing the security group information
        /// </returns>
        /// <exception cref="LdapException">Thrown when the directory root cannot be retrieved.</exception>
        internal SearchResultCollection GetSecurityGroups(string groupName)
        {
            var root = getDomainRoot();
            var globalCatalog = new DirectorySearcher(root);

            try
            {
                string groupPattern = groupName;
                if (!String.IsNullOrEmpty(groupName))
                {
                    string namePart = groupName.TrimStart('*');
                    // A single leading "*" is kept as a wildcard, and the rest of the name is
                    // escaped. For example "*ab(c" keeps its "*" and has "(" escaped.
                    groupPattern = (namePart.Length < groupName.Length ? "*" : "") + EscapeLdapSearchFilter(namePart);
                }
                // The configured group filter takes the pattern as {0}. When groupName is empty or
                // null, that value goes in unchanged.
                globalCatalog.Filter = String.Format(CultureInfo.InvariantCulture, LdapFilterforSecurityGroups, groupPattern);
                // Group type, GUID and name are loaded only for AD. GetAllUserGroups reads these
                // fields from each result.
                if (UseAD)
                {
                    globalCatalog.PropertiesToLoad.Add(GROUPTYPE_FIELD_FILTER);
                    globalCatalog.PropertiesToLoad.Add(OBJECT_GUID);
                    globalCatalog.PropertiesToLoad.Add(GROUPNAME_FIELD_FILTER);
                }
                else
                {
                    globalCatalog.PropertiesToLoad.Add(LdapGroupName);
                }

                return globalCatalog.FindAll();
            }
            finally
            {
                globalCatalog.Dispose();
                root.Dispose();
            }

        }

        /// <summary>
        /// Gets the user security groups assumes Active Diretory is Ldap.
        /// </summary>
        /// <param name="SearchResult">The search result.</param>
        /// <returns>The security groups the user belongs to.</returns>
        /// <remarks>Searches the global catalog for the user's security group information.</remarks>
        /// <exception cref="LdapException">Thrown when the groups cannot be looked up.</exception>
        private BaseWebLdap.GroupMembers[] GetUserSecurityGroups(SearchResult SearchResult)
        {
            DirectoryEntry root = null;
            StringBuilder TokenGroupList = new StringBuilder();

            //Connect to the LDAP Service.
            try
            {
                // Unlike getDomainRoot, this uses LdapRootPath as it stands, with no RootDSE
                // fallback when the path is empty.
                root = new DirectoryEntry(LdapRootPath, LdapDomainAndUser, LdapPassword, (AuthenticationTypes)AuthenticationType);
            }
            catch (Exception e)
            {
                throw new LdapException(Resources.ErrorGettingRoot, e);
            }

            // The entry comes from the search result, so it is bound with that search's connection
            // and not with root.
            var user = SearchResult.GetDirectoryEntry();
            DirectorySearcher GroupSearch = null;
            SearchResultCollection adGroups = null;
            try
            {
                //search the global catalog for the user's security groups
                try
                {
                    // tokenGroups is computed by the directory and is only filled in when asked
                    // for by name. A failure is logged rather than thrown, so the loop below then
                    // finds no groups.
                    user.RefreshCache(new string[] { TOKEN_GROUPS });
                }
                catch (Exception ex)
                {
                    ExceptionPrep.LogError(ex, "Refreshing user TokenGroups");
                }

                //start the search filter string
                TokenGroupList.Append("(|");

                //add all the user security groups to the search filter
                foreach (byte[] resultBytes in user.Properties[TOKEN_GROUPS])
                {
                    // Each group SID is put into the filter in escaped hex form. For example the
                    // bytes 0x01 0x05 become "\01\05".
                    TokenGroupList.AppendFormat("(objectSid={0})", BuildOctetString(resultBytes));
                }

                //end the search filter string
                TokenGroupList.Append(")");

                //if there are no groups returned here return en empty array
                if (TokenGroupList.ToString() == "(|)")
                {
                    return new BaseWebLdap.GroupMembers[0];
                }

                //search the Active Directory for the user security group information.
                GroupSearch = new DirectorySearcher(root, TokenGroupList.ToString(), new string[] { DISTINGUISHED_NAME, CN, OBJECT_GUID });
                adGroups = GroupSearch.FindAll();

                //return the user security group information in an array
                var groups = new BaseWebLdap.GroupMembers[adGroups.Count];
                for (int x = 0; x < adGroups.Count; x++)
                {
                    groups[x].GroupName = adGroups[x].Properties[CN][0].ToString();
                    groups[x].GroupObjectGuid = BytesToGuid((byte[])adGroups[x].Properties[OBJECT_GUID][0]).ToString();
                }

                return groups;
            }
            catch (Exception se)
            {
                throw new LdapException("Error looking up groups", se);
            }
            finally
            {
                if (adGroups != null) adGroups.Dispose();
                if (GroupSearch != null) GroupSearch.Dispose();
                user.Dispose();
                root.Dispose();
                user = null;
                root = null;
            }
        }

        /// <summary>
        /// Gets the user security groups assumes Ldap is not Active Direcotry.
        /// </summary>
        /// <param name="SearchResult">The search result.</param>
        /// <param name="cn">The cn.</param>
        /// <param name="securityGroups">The security groups.</param>
        /// <returns>The security groups the user belongs to.</returns>
        /// <remarks>Searches the global catalog for the user's security group information.</remarks>
        private BaseWebLdap.GroupMembers[] GetUserSecurityGroupsNotInAD(SearchResult SearchResult, string cn, string[] securityGroups)
        {
            // With no groups named, no directory query is made and an empty array is returned.
            if (securityGroups.Length > 0)
            {
                var root = getDomainRoot();
                var LdapGroupList = new DirectorySearcher(root);
                SearchResultCollection results = null;
                try
                {
               
                StringBuilder SecurityGroupsList = new StringBuilder("");
                // Builds "(&(|(objectClass=X))(|(name=g1)(name=g2)))". This matches groups of the
                // configured class whose name is any of the requested ones.
                SecurityGroupsList.AppendFormat("(&(|(objectClass={0}))(|", LdapGroupCategoryName);

                foreach (string securityGroup in securityGroups)
                {
                    // Each group name is escaped so that characters such as "*" or "(" in a name
                    // cannot change the filter.
                    SecurityGroupsList.AppendFormat("({0}={1})", LdapGroupName, EscapeLdapSearchFilter(securityGroup));
                }
                SecurityGroupsList.Append("))");

                LdapGroupList.Filter = SecurityGroupsList.ToString();

                LdapGroupList.PropertiesToLoad.Add(LdapGroupMemberName);
                LdapGroupList.PropertiesToLoad.Add(LdapGroupName);
                results = LdapGroupList.FindAll();

                var groupMems = new System.Collections.Generic.List<BaseWebLdap.GroupMembers>();
                int groupCounter = 0;
                foreach (SearchResult result in results)
                {
                    if (IsUserInGroup(result, cn))
                    {
                        var member = new BaseWebLdap.GroupMembers();
                        member.GroupName = result.Properties[LdapGroupName][0].ToString();
                        // Outside AD the group GUID is derived from the group name and is not read
                        // from the directory.
                        member.GroupObjectGuid = GetUniqueGuidFromGroupName(result.Properties[LdapGroupName][0].ToString());
                        groupMems.Add(member);
                        groupCounter++;
                    }
                }
                // The array is sized from the number of matches, so it holds exactly the groups
                // that were added to the list.
                var members = new BaseWebLdap.GroupMembers[groupCounter];
                groupMems.CopyTo(members);

                return members;
                }
                finally
                {
                    if (results != null) results.Dispose();
                    LdapGroupList.Dispose();
                    root.Dispose();
                }
            }
            else
            {
                return new BaseWebLdap.GroupMembers[0];
            }
        }

        /// <summary>
        /// Determines whether [is user in group] [the specified result].
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="cn">The cn.</param>
        /// <returns>
        /// 	<c>true</c> if [is user in group] [the specified result]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsUserInGroup(SearchResult result, string cn)
        {
            var properties = result.Properties;
            string testvar;
            foreach (object PropertyInCollection in properties.PropertyNames)
            {
                if (String.CompareOrdinal(PropertyInCollection.ToString(), LdapGroupMemberName) == 0)
                {
                    for (int i = 0; i < properties[PropertyInCollection.ToString()].Count; i++)
                    {
                        // Member values can come back as raw bytes, and these are turned into text
                        // before the comparison.
                        if (properties[PropertyInCollection.ToString()][i] is byte[])
                        {
                            testvar = BaseLdap.ConvertByteToString((byte[])properties[PropertyInCollection.ToString()][i]);
                        }
                        else
                        {
                            testvar = properties[PropertyInCollection.ToString()][i].ToString();
                        }

                        // A group counts as a match when a member value equals cn, or is a DN
                        // whose first RDN value equals cn.
                        if (IsMemberValueMatch(testvar, cn))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Converts Bytes to an Hex Octet String Format used to query for objectSID's from Active Directory
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns>The octet string.</returns>
        private string BuildOctetString(byte[] bytes)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                // X2 gives two uppercase hex digits per byte, preceded by a backslash. This
                // matches LDAP filter escaping of binary values.
                sb.AppendFormat("\\{0}", bytes[i].ToString("X2"));
            }
            return sb.ToString();
        }

        #endregion
    }
}
