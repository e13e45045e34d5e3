/*
 * Authenticates web users for the site and fills a VirtualIdentity with their profile, roles, menu
 * and process templates. Logon optionally runs LDAP authentication first through handleLdap, which
 * records the user's directory groups as XML. It then asks SecurityDatabase for the account
 * matching the login and branches on how many accounts were found. A single match goes through the
 * password, validation and template checks before setWebUserProperties copies the database row,
 * roles, menu and templates onto the identity. SetForUnauthenticated builds anonymous identities
 * from a per-database dataset held in the ASP.NET cache, and TestLdapAuthentication runs the same
 * LDAP path only to return its HTML trace.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Security
{
    using System;
    using System.Data;
    using System.Web;
    using System.Xml;
    using System.Text;
    using System.Web.Caching;
    using System.Collections.Specialized;
    using Obbevo.Data;
    using Obbevo.Security;
    using Obbevo.Core;
    using Obbevo.ExceptionHandling;
    using Obbevo.Ems.Configuration;
    using Obbevo.Security.Ldap;

    /// <summary>
    /// IWebSecurity implementation whose interface members delegate to the static Logon and
    /// SetForUnauthenticated methods. It holds no instance state, so every call works only on the
    /// identity passed in, the shared HttpContext cache and the application settings.
    /// </summary>
    public class VirtualSecurity : IWebSecurity
    {
        /// <summary>
        /// Used to cache the DataSet retrieved from unauthenticated users, stored
        /// off of the active unique database cache key.
        /// </summary>
        public const string UnauthenticatedDataSetCacheKey = "emsUnauthenticatedUserDataSet";

        #region IWebSecurity Members

        /// <summary>
        /// Returns an empty virtual identity
        /// </summary>
        public BaseWebIdentity EmptyIdentity
        {
            // Each read returns a new identity object, so callers never share one empty identity.
            get { return new VirtualIdentity(); }
        }

        /// <summary>
        /// Returns an identity for unauthenticated access
        /// </summary>
        public BaseWebIdentity UnauthenticatedIdentity
        {
            get
            {
                // The identity gets the cached anonymous roles, menu and templates before it is
                // returned, and SetForUnauthenticated leaves its WebTemplateId at -1.
                VirtualIdentity identity = new VirtualIdentity();
                SetForUnauthenticated(identity);
                return identity;
            }
        }

        /// <summary>
        /// Logs a user on by assigning the passed in security identity as the current identity
        /// and validating the user ids and passwords
        /// </summary>
        /// <param name="logonName">The username for the identity</param>
        /// <param name="originalUserId">The originating user Id of the identity</param>
        /// <param name="password">The password for the identity</param>
        /// <param name="id">The identity to create database logs for</param>
        public void Logon(string logonName, int originalUserId,
            string password, BaseWebIdentity id)
        {
            // The `as` cast turns any identity that is not a VirtualIdentity into null, and the
            // static Logon then throws ArgumentNullException. The value 999999 is passed on as
            // allowedNumberOfWebUsers.
            Logon(logonName, originalUserId, password, id as VirtualIdentity, 999999);
        }

        /// <summary>
        /// Logs a user on by assigning the passed in security identity as the current identity
        /// and validating the user ids and passwords
        /// </summary>
        /// <param name="logonName">The username for the identity</param>
        /// <param name="originalUserId">The originating user Id of the identity</param>
        /// <param name="password">The password for the identity</param>
        /// <param name="id">The identity to create database logs for</param>
        /// <param name="allowedNumberOfWebUsers">Allowed number of web users for this authentication</param>
        public void Logon(string logonName, int originalUserId, string password,
            BaseWebIdentity id, int allowedNumberOfWebUsers)
        {
            // Overload resolution picks the static Logon taking a VirtualIdentity because it is
            // more specific, so this call does not recurse into itself. A non-VirtualIdentity
            // argument becomes null and is rejected there.
            Logon(logonName, originalUserId, password, id as VirtualIdentity, allowedNumberOfWebUsers);
        }

        /// <summary>
        /// Loads a user on based upon the passed in window IIdentity information
        /// </summary>
        /// <param name="id">The window identity</param>
        /// <returns>A principal for the identity</returns>
        public ObbevoPrincipal LoadIdentity(System.Security.Principal.IIdentity id)
        {
            // Wraps the given identity in a principal directly, without any database or directory
            // lookup.
            return new ObbevoPrincipal(id);
        }

        /// <summary>
        /// Logs a user on based upon IdSID
        /// </summary>
        /// <param name="logonName">The username</param>
        /// <param name="password">The password</param>
        /// <param name="securityGroups">The comma delimited list of Security groups</param>
        /// <param name="id">The identity to control</param>
        /// <param name="ldap">Security ldap information</param>
        public void LogonLdap(string logonName, string password, string securityGroups, BaseWebIdentity id, BaseWebLdap ldap)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Used to get the user roles for the passed in website Id
        /// </summary>
        /// <param name="webTemplateId">The site to get roles for</param>
        /// <returns>The string representation of the identity roles</returns>
        public string GetUserRoles(int webTemplateId)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Gets the authentication cookie name
        /// </summary>
        public string AuthCookieName
        {
            get { return "DEAEMS_authCookie"; }
        }

        #endregion

        /// <summary>
        /// Used to test ldap authentication for the passed in login name and password
        /// </summary>
        /// <param name="loginName">The login name to test</param>
        /// <param name="password">The password to test</param>
        /// <returns>The test results</returns>
        public static string TestLdapAuthentication(string loginName, string password)
        {
            // sb collects the HTML trace that handleLdap and lookupUserAndGroups append, and that
            // trace is the only thing returned. The group XML written to userDSGroupsWriter goes
            // into a throwaway builder and is never read.
            StringBuilder sb = new StringBuilder();
            var virtualIdentity = new VirtualIdentity();
            XmlWriter userDSGroupsWriter = XmlHelper.GetWriter(new StringBuilder(), "userDSGroups");

            // Both the starting value and the check below compare against the same failure result
            // that handleLdap assigns on each of its failure paths.
            virtualIdentity.LoginResult = LoginResult.DirectoryServiceAuthenticationFailure;
            handleLdap(loginName, password, virtualIdentity, userDSGroupsWriter, sb);
            if (virtualIdentity.LoginResult != LoginResult.DirectoryServiceAuthenticationFailure)
            {
                XmlHelper.CleanUpWriter(userDSGroupsWriter);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the LDAP communicator based upon the provided information
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="decryptPassword"></param>
        /// <returns></returns>
        static ILdapAuthAndGroupMembership getCommunicator(
            string userName, string password, bool decryptPassword)
        {
            // The service-account password is held encrypted in configuration, so callers pass
            // true for it. Passwords typed by the user are passed through as given with false.
            if (decryptPassword)
            {
                password = PasswordHelper.TripleDESDecrypt(password);
            }
            // The basic Communicator takes the first sixteen settings. ProtocolsCommunicator takes
            // the same ones plus the SSL, certificate, protocol search and protocol version
            // settings, and those extra settings only take effect when advanced options are on.
            if (!EmsParameters.LdapUseAdvancedCommOptions)
            {
                return new Communicator(
                    EmsParameters.LdapRootPath,
                    userName,
                    password,
                    EmsParameters.LdapNameProperty,
                    EmsParameters.LdapPhoneProperty,
                    EmsParameters.LdapUserQueryWithSpace,
                    EmsParameters.LdapUserQuery,
                    EmsParameters.LdapSecurityGroupQuery,
                    EmsParameters.LdapAuthenticationType,
                    EmsParameters.LdapUseActiveDirectory,
                    EmsParameters.LdapUserId,
                    EmsParameters.LdapFullUserId,
                    EmsParameters.LdapGroupCategoryName,
                    EmsParameters.LdapGroupName,
                    EmsParameters.LdapGroupMemberName,
                    EmsParameters.LdapGroupMemberUserName
                    );
            }
            else
            {
                return new ProtocolsCommunicator(
                    EmsParameters.LdapRootPath,
                    userName,
                    password,
                    EmsParameters.LdapNameProperty,
                    EmsParameters.LdapPhoneProperty,
                    EmsParameters.LdapUserQueryWithSpace,
                    EmsParameters.LdapUserQuery,
                    EmsParameters.LdapSecurityGroupQuery,
                    EmsParameters.LdapAuthenticationType,
                    EmsParameters.LdapUseActiveDirectory,
                    EmsParameters.LdapUserId,
                    EmsParameters.LdapFullUserId,
                    EmsParameters.LdapGroupCategoryName,
                    EmsParameters.LdapGroupName,
                    EmsParameters.LdapGroupMemberName,
                    EmsParameters.LdapGroupMemberUserName,
                    EmsParameters.LdapUseSSL,
                    EmsParameters.LdapCertificatePath,
                    EmsParameters.LdapProtocolAuthenticationType,
                    EmsParameters.LdapProtocolSearchRoot,
                    EmsParameters.LdapProtocolUserSearchFilter,
                    EmsParameters.LdapProtocolGroupSearchFilter,
                    EmsParameters.LdapProtocolVersion
                    );
            }
        }

        /// <summary>
        /// Used to lookup the groups for the passed in user name and LDAP communicator
        /// </summary>
        /// <param name="ldapCommunicator">The LDAP communicator</param>
        /// <param name="loginName">The windows login</param>
        /// <param name="vemsIdentity">The virtual identity</param>
        /// <param name="userDSGroupsWriter">The user DS group writer</param>
        /// <param name="sb">The string builder</param>
        /// <param name="updateIdentity">True if the identity should be updated with values</param>
        static void lookupUserAndGroups(ILdapAuthAndGroupMembership ldapCommunicator,
            string loginName, VirtualIdentity vemsIdentity, XmlWriter userDSGroupsWriter,
            StringBuilder sb, bool updateIdentity)
        {
            // The template-group lookup delegate is supplied only when the directory is not Active
            // Directory. In Active Directory mode null is passed and the communicator resolves
            // membership itself.
            User user = ldapCommunicator.SearchGlobalCatalogForUser(
            loginName,
            (EmsParameters.LdapUseActiveDirectory ?
                                        null :
                SecurityDatabase.GetLdapGroupsAssignedToTemplate),
            EmsParameters.LdapUseForTemplateAssignment
            );

            // A null user only adds a line to the trace. Identity fields and the group XML stay as
            // they were, and no failure result is set here.
            if (user == null)
            {
                if (EmsParameters.LdapUseAdvancedCommOptions)
                {
                    // The configured protocol filter is used as a format string, so a {0} in it is
                    // replaced by the login name. For example, a filter of "(uid={0})" and a login
                    // of "abc" log "(uid=abc) - Evaluated to Null".
                    sb.AppendFormat(EmsParameters.LdapProtocolUserSearchFilter + " - Evaluated to Null<br/>", loginName);
                }
                else if (EmsParameters.LdapUseActiveDirectory)
                {
                    sb.AppendFormat("samaccountname = {0} - Evaluated to Null<br/>", loginName);
                }
                else
                {
                    sb.AppendFormat("{0} = {1} - Evaluated to Null<br/>", EmsParameters.LdapUserId, loginName);
                }
            }
            else
            {
                // These profile lines go into the trace even when updateIdentity is false, so the
                // group-only lookup from getLdapGroupMembershipXml still logs them.
                sb.AppendFormat("LDAP UserName = {0}{1}", user.UserName, "<br />");
                sb.AppendFormat("LDAP Phone = {0}{1}", user.Phone, "<br />");
                sb.AppendFormat("LDAP Fax = {0}{1}", user.Fax, "<br />");
                sb.AppendFormat("LDAP EmailAddress = {0}{1}", user.Email, "<br />");
                sb.AppendFormat("LDAP NetworkId = {0}{1}", user.SamAccountName, "<br />");
                if (updateIdentity)
                {
                    // The directory values overwrite the identity's name, phone, fax, email and
                    // network id. Logon can later push them to the database when
                    // LdapUpdateUserFromDirectoryServices is set.
                    vemsIdentity.Name = user.UserName;
                    vemsIdentity.Phone = user.Phone;
                    vemsIdentity.Fax = user.Fax;
                    vemsIdentity.EmailAddress = user.Email;
                    vemsIdentity.NetworkId = user.SamAccountName;
                }
                // A null Members list means no groups were returned. The message only says which
                // mode is configured, and nothing is written to the XML.
                if (user.Members == null)
                {
                    if (EmsParameters.LdapUseForTemplateAssignment)
                    {
                        sb.Append("Could not find group membership<br/>");
                    }
                    else
                    {
                        sb.Append("LDAP used for authentication only<br/>");
                    }
                }
                else
                {
                    // Group names are appended with a trailing comma, so two groups A and B show
                    // as "A,B,".
                    sb.AppendFormat("User belongs to the following groups: {0}", "<br />");
                    foreach (BaseWebLdap.GroupMembers gp in user.Members)
                    {
                        sb.AppendFormat("{0},", gp.GroupName);

                        // Each group becomes one userDSgroup element carrying its guid and name.
                        // This XML is what the database later matches against template and menu
                        // assignments.
                        userDSGroupsWriter.WriteStartElement("userDSgroup");
                        userDSGroupsWriter.WriteAttributeString("guid", gp.GroupObjectGuid);
                        userDSGroupsWriter.WriteAttributeString("groupName", gp.GroupName);
                        userDSGroupsWriter.WriteEndElement(); //end userDSgroup
                    }
                }
            }
        }

        /// <summary>
        /// Handles the LDAP authentication
        /// </summary>
        /// <param name="loginName">The login name</param>
        /// <param name="password">The password</param>
        /// <param name="vemsIdentity">The Ems identity</param>
        /// <param name="userDSGroupsWriter">The user DS groups writer</param>
        /// <param name="sb">The string builder</param>
        private static void handleLdap(string loginName, string password, VirtualIdentity vemsIdentity, XmlWriter userDSGroupsWriter, StringBuilder sb)
        {
            // Nothing happens unless the application-level "hasAuthentication" flag is true. In
            // that case the identity's Authentication and LoginResult are left untouched, and
            // Logon carries on with its database lookup.
            if (Utilities.GetBool(HttpContext.Current.Application["hasAuthentication"]))
            {
                string rtn = "<br />";
                // LDAP is tried only when it is enabled, the login contains no '@', and a password
                // was supplied. Logins containing '@' or sent with an empty password skip the
                // directory entirely.
                if (EmsParameters.LdapAuthenticate
                    && loginName.IndexOf("@") == -1
                    && !string.IsNullOrEmpty(password))
                {
                    // Marking the identity as DirectoryService here changes later branches in
                    // Logon. A zero-count lookup can then auto-create the user, and the database
                    // password comparison is skipped.
                    vemsIdentity.Authentication = AuthenticationMethod.DirectoryService;
                    // This service-account communicator performs the searches. The user's own
                    // credentials are checked with the separate userCommunicator below.
                    ILdapAuthAndGroupMembership ldapCommunicator =
                        getCommunicator(EmsParameters.LdapDomainAndUser,
                        EmsParameters.LdapPassword, true);

                    try
                    {
                        ILdapAuthAndGroupMembership userCommunicator;

                        // A full bindable path is resolved first for non-AD directories without a
                        // full user id property, and for all advanced-option setups. Otherwise the
                        // raw login name is used to bind.
                        if ((!EmsParameters.LdapUseActiveDirectory && string.IsNullOrEmpty(EmsParameters.LdapFullUserId))
                            || EmsParameters.LdapUseAdvancedCommOptions)
                        {
                            string ldapUserSearchPath = ldapCommunicator.GetUserBindablePath(
                                loginName, EmsParameters.LdapAdsPath);
                            // An empty path ends the attempt as a failure. The writer is closed at
                            // this point, so Logon must not write to it again.
                            if (string.IsNullOrEmpty(ldapUserSearchPath))
                            {
                                sb.AppendFormat("Authentication FAILED - User Bindable Path returned empty{0}", rtn);
                                vemsIdentity.LoginResult = LoginResult.DirectoryServiceAuthenticationFailure;
                                XmlHelper.CleanUpWriter(userDSGroupsWriter);
                                return;
                            }
                            else
                            {
                                sb.AppendFormat("Auth attempted with: {0}{1}", ldapUserSearchPath, rtn);
                                userCommunicator = getCommunicator(ldapUserSearchPath, password, false);
                            }
                        }
                        else
                        {
                            sb.AppendFormat("Auth attempted with: {0}{1}", loginName, rtn);
                            userCommunicator = getCommunicator(loginName, password, false);
                        }

                        // Group lookup runs only after the user's own bind succeeds, and it uses
                        // the service account, not the user's credentials.
                        if (userCommunicator.IsAuthenticated)
                        {
                            sb.AppendFormat("Authentication successful{0}", rtn);
                            lookupUserAndGroups(ldapCommunicator, loginName,
                                vemsIdentity, userDSGroupsWriter, sb, true);
                        }
                        else
                        {
                            // A failed bind sets DirectoryServiceAuthenticationFailure, which
                            // makes Logon return immediately without touching the database.
                            sb.AppendFormat("Authentication FAILED{0}", rtn);
                            vemsIdentity.LoginResult = LoginResult.DirectoryServiceAuthenticationFailure;
                            XmlHelper.CleanUpWriter(userDSGroupsWriter);
                        }
                    }
                    catch (Obbevo.Security.Ldap.LdapException ldapException)
                    {
                        NameValueCollection col = new NameValueCollection();

                        col.Add("Login Name: ", loginName);
                        col.Add("LdapRootPath: ", EmsParameters.LdapRootPath);
                        col.Add("Ldap Domain and User: ", EmsParameters.LdapDomainAndUser);
                        col.Add("Ldap name property: ", EmsParameters.LdapNameProperty);
                        col.Add("Ldap phone property: ", EmsParameters.LdapPhoneProperty);
                        col.Add("Ldap query used: ", EmsParameters.LdapUserQueryWithSpace);
                        col.Add("Ldap user query: ", EmsParameters.LdapUserQuery);
                        col.Add("Ldap security group query: ", EmsParameters.LdapSecurityGroupQuery);
                        col.Add("Ldap Auth type: ", EmsParameters.LdapAuthenticationType.ToString());
                        col.Add("Ldap Use AD: ", EmsParameters.LdapUseActiveDirectory.ToString());
                        col.Add("Ldap user Id lookup property (non AD): ", EmsParameters.LdapUserId);
                        col.Add("Ldap Full user Id lookup property (non AD): ", EmsParameters.LdapFullUserId);
                        col.Add("Ldap Group Category Name: ", EmsParameters.LdapGroupCategoryName);
                        col.Add("Ldap Group Name: ", EmsParameters.LdapGroupName);
                        col.Add("Ldap Group Member Name: ", EmsParameters.LdapGroupMemberName);
                        col.Add("Ldap Group Member user Name: ", EmsParameters.LdapGroupMemberUserName);
                        ExceptionPrep.LogError(ldapException, "Error in HandleLdap", "", col);

                        // A directory error is treated the same as a failed bind, so the logon
                        // stops at the check in Logon.
                        vemsIdentity.LoginResult = LoginResult.DirectoryServiceAuthenticationFailure;
                        XmlHelper.CleanUpWriter(userDSGroupsWriter);
                    }
                }
            }
        }

        /// <summary>
        /// Used to get the user groups from Xml
        /// </summary>
        /// <param name="loginName">The username</param>
        /// <param name="vemsIdentity">The ems Identity</param>
        /// <param name="userDSGroupsWriter">The XmlWriter</param>
        /// <param name="sb">The string builder</param>
        private static void getLdapGroupMembershipXml(string loginName, VirtualIdentity vemsIdentity, XmlWriter userDSGroupsWriter, StringBuilder sb)
        {
            // Group XML is produced only when LDAP drives template assignment. Otherwise the
            // writer stays empty, and the database receives an empty userDSGroups element.
            if (Utilities.GetBool(HttpContext.Current.Application["hasAuthentication"])
                && EmsParameters.LdapUseForTemplateAssignment)
            {
                try
                {
                    ILdapAuthAndGroupMembership ldapCommunicator =
                        getCommunicator(
                        EmsParameters.LdapDomainAndUser,
                        EmsParameters.LdapPassword, true);

                    // If the service account cannot bind, nothing is written and no trace line is
                    // added.
                    if (ldapCommunicator.IsAuthenticated)
                    {
                        string ldapLoginName = loginName.IndexOf('\\') > 0 ? loginName.Substring(loginName.IndexOf('\\') + 1) : loginName;
                        // updateIdentity is false here, so the profile of an already-loaded user
                        // is not overwritten by directory values.
                        lookupUserAndGroups(ldapCommunicator,
                            ldapLoginName, vemsIdentity, userDSGroupsWriter, sb, false);
                    }
                }
                catch (Exception ex)
                {
                    NameValueCollection col = new NameValueCollection();

                    col.Add("Login Name: ", loginName);
                    col.Add("LdapRootPath: ", EmsParameters.LdapRootPath);
                    col.Add("Ldap Domain and User: ", EmsParameters.LdapDomainAndUser);
                    col.Add("Ldap name property: ", EmsParameters.LdapNameProperty);
                    col.Add("Ldap phone property: ", EmsParameters.LdapPhoneProperty);
                    col.Add("Ldap query used: ", EmsParameters.LdapUserQueryWithSpace);
                    col.Add("Ldap user query: ", EmsParameters.LdapUserQuery);
                    col.Add("Ldap security group query: ", EmsParameters.LdapSecurityGroupQuery);
                    col.Add("Ldap Auth type: ", EmsParameters.LdapAuthenticationType.ToString());
                    col.Add("Ldap Use AD: ", EmsParameters.LdapUseActiveDirectory.ToString());
                    col.Add("Ldap user Id lookup property (non AD): ", EmsParameters.LdapUserId);
                    col.Add("Ldap Full user Id lookup property (non AD): ", EmsParameters.LdapFullUserId);
                    col.Add("Ldap Group Category Name: ", EmsParameters.LdapGroupCategoryName);
                    col.Add("Ldap Group Name: ", EmsParameters.LdapGroupName);
                    col.Add("Ldap Group Member Name: ", EmsParameters.LdapGroupMemberName);
                    col.Add("Ldap Group Member user Name: ", EmsParameters.LdapGroupMemberUserName);
                    ExceptionPrep.LogError(ex, "Looking up LDAP Groups VirtualSecurity",
                        "Error looking up groups", col);
                }
            }
        }

        /// <summary>
        /// Logs a user on by assigning the passed in security identity as the current identity
        /// and validating the user ids and passwords
        /// </summary>
        /// <param name="loginName">The username for the identity</param>
        /// <param name="originalUserId">The originating user Id of the identity</param>
        /// <param name="password">The password for the identity</param>
        /// <param name="vemsIdentity">The identity to create database logs for</param>
        public static void Logon(string loginName, int originalUserId,
            string password, VirtualIdentity vemsIdentity)
        {
            // 999999 is passed on unchanged as allowedNumberOfWebUsers.
            Logon(loginName, originalUserId, password, vemsIdentity, 999999);
        }

        /// <summary>
        /// Logs a user on by assigning the passed in security identity as the current identity
        /// and validating the user ids and passwords
        /// </summary>
        /// <param name="loginName">The username for the identity</param>
        /// <param name="originalUserId">The originating user Id of the identity</param>
        /// <param name="password">The password for the identity</param>
        /// <param name="vemsIdentity">The identity to create database logs for</param>
        /// <param name="allowedNumberOfWebUsers">Allowed number of web users for this authentication</param>
        public static void Logon(string loginName, int originalUserId, string password,
            VirtualIdentity vemsIdentity, int allowedNumberOfWebUsers)
        {
            // The parameter name reported is "virtualIdentity", not the actual parameter name.
            if (vemsIdentity == null)
            {
                throw new ArgumentNullException("virtualIdentity", Properties.Resources.IdentityCantBeNull);
            }
            // A null password is rejected, but an empty string is allowed through. handleLdap then
            // skips LDAP for an empty password.
            if (password == null)
            {
                throw new ArgumentNullException("password", Properties.Resources.PasswordCantBeNull);
            }

            // The builder receives the group XML through the writer. It is only read after
            // CleanUpWriter below, so the root element has been closed by then.
            StringBuilder userDSGroupsStringBuilder = new StringBuilder();
            XmlWriter userDSGroupsWriter = XmlHelper.GetWriter(userDSGroupsStringBuilder, "userDSGroups");
            StringBuilder logXml = new StringBuilder();

            //Logon Ldap
            handleLdap(loginName, password, vemsIdentity, userDSGroupsWriter, logXml);

            // On an LDAP failure the writer has already been cleaned up by handleLdap, so
            // returning here avoids cleaning it up a second time.
            if (vemsIdentity.LoginResult == LoginResult.DirectoryServiceAuthenticationFailure)
            {
                return;
            }
            XmlHelper.CleanUpWriter(userDSGroupsWriter);
            // The login name, original user id and directory-group XML go to the database in a
            // single call. The dataset it returns is expected to hold tables such as CountOfUsers,
            // User, Roles, Delegates, ProcessTemplates and Menu.
            var loginDataSet = SecurityDatabase.GetVirtualIdentityData(loginName,
                originalUserId, userDSGroupsStringBuilder.ToString());
            // If the CountOfUsers table is missing, the count stays 0 and the code follows the
            // not-found branch.
            DataTable countOfUsersTable = loginDataSet.Tables["CountOfUsers"];
            int countOfUsers = 0;

            if (countOfUsersTable != null)
            {
                countOfUsers = Utilities.GetInt(countOfUsersTable.Rows[0][0]);
            }

            DataTable userTable = loginDataSet.Tables["User"];
            // The count decides the outcome: 0 means not found or auto-create, 1 means continue
            // with checks, and any other value, including a negative one, is treated as ambiguous.
            switch (countOfUsers)
            {
                case 0: // 0 used for no user found on basic case
                    // Only a Standard logon ends as UserNotFound straight away. A
                    // directory-authenticated user may still be created from the LDAP profile.
                    if (vemsIdentity.Authentication == AuthenticationMethod.Standard)
                    {
                        // not even a user login exists, have to go no further
                        vemsIdentity.LoginResult = LoginResult.UserNotFound;
                        return;
                    }
                    else
                    {
                        if (EmsParameters.AutoCreateUsers)
                        {
                            // When the directory gave no network id, the login name is used
                            // instead so the new record has one.
                            if (string.IsNullOrEmpty(vemsIdentity.NetworkId))
                            {
                                vemsIdentity.NetworkId = loginName;
                            }
                            // The basic web user row is always added before the email test. That
                            // means a user without an email address still gets a row, even though
                            // the result is InvalidDefaultTemplate.
                            SecurityDatabase.AddVirtualEmsWebUserOnly(vemsIdentity);
                            // add email notifier, and users_process (not delegate) rows
                            if (!string.IsNullOrEmpty(vemsIdentity.EmailAddress))
                            {
                                // With an email present, the database tries to finish activation.
                                // Only when that fails does the result become
                                // InvalidDefaultTemplate, and on success setWebUserProperties has
                                // already marked the login as successful.
                                if (!createWebUserDatabaseRecord(loginName, vemsIdentity,
                                    userDSGroupsStringBuilder.ToString(), allowedNumberOfWebUsers))
                                {
                                    vemsIdentity.LoginResult = LoginResult.InvalidDefaultTemplate;
                                }
                            }
                            else
                            {
                                // Without an email address the identity carries only the
                                // "authenticated" role and an InvalidDefaultTemplate result.
                                vemsIdentity.Roles = "authenticated";
                                vemsIdentity.LoginResult = LoginResult.InvalidDefaultTemplate;
                            }
                        }
                        else
                        {
                            vemsIdentity.LoginResult = LoginResult.UserNotFound;
                        }
                        return;
                    }
                case 1:
                    #region Success login
                    // The User table is assumed to have a row whenever the count is 1.
                    var foundUserRow = userTable.Rows[0];
                    int vuserId = Utilities.GetInt(foundUserRow["UserId"]);
                    vemsIdentity.UserId = vuserId;

                    string encryptedPassword;
                    string passwordFromDatabase;

                    // For directory logons with profile sync enabled, the database row is updated
                    // from the LDAP values and the password is not compared. In this path the
                    // identity keeps its LDAP profile instead of the stored one.
                    if ((vemsIdentity.Authentication == AuthenticationMethod.DirectoryService)
                        && EmsParameters.LdapUpdateUserFromDirectoryServices)
                    {
                        SecurityDatabase.UpdateWebUserInformation(vuserId,
                            vemsIdentity.Name,
                            vemsIdentity.EmailAddress,
                            vemsIdentity.Phone,
                            vemsIdentity.Fax,
                            vemsIdentity.NetworkId);
                    }
                    else
                    {
                        // A directory logon with sync disabled skips the password check but still
                        // takes its profile from the database row below.
                        if (vemsIdentity.Authentication == AuthenticationMethod.Standard)
                        {
                            passwordFromDatabase = foundUserRow["Password"].ToString();

                            //Added for password reset project
                            if (password.Length == 0)
                            {
                                encryptedPassword = passwordFromDatabase; // must not know the password, just test login
                            }
                            else
                            {
                                // A UserPasswordEncryptionMethod of 0 selects
                                // PasswordHelper.Encrypt. Any other value selects TripleDES.
                                if (EmsParameters.UserPasswordEncryptionMethod == 0)
                                {
                                    encryptedPassword = PasswordHelper.Encrypt(password);
                                }
                                else
                                {
                                    encryptedPassword = PasswordHelper.TripleDESEncrypt(password);
                                }
                            }
                            // On a mismatch the other scheme is tried. If that one matches, the
                            // stored password is rewritten in its TripleDES form, so a row stored
                            // under the other scheme is converted on this logon.
                            if (encryptedPassword != passwordFromDatabase)
                            {
                                if (EmsParameters.UserPasswordEncryptionMethod == 0)
                                {
                                    encryptedPassword = PasswordHelper.TripleDESEncrypt(password);
                                    if ((encryptedPassword != passwordFromDatabase) && (password != passwordFromDatabase))
                                    {
                                        vemsIdentity.LoginResult = LoginResult.InvalidPassword;
                                        return;
                                    }
                                    else
                                    {
                                        SecurityDatabase.UpdateWebUserPassword(vuserId, encryptedPassword);
                                    }
                                }
                                else
                                {
                                    encryptedPassword = PasswordHelper.Encrypt(password);
                                    if ((encryptedPassword != passwordFromDatabase) && (password != passwordFromDatabase))
                                    {
                                        vemsIdentity.LoginResult = LoginResult.InvalidPassword;
                                        return;
                                    }
                                    else
                                    {
                                        SecurityDatabase.UpdateWebUserPassword(vuserId, PasswordHelper.TripleDESEncrypt(password));
                                    }
                                }
                            }
                        }

                        // The profile is read from the database row even for a directory logon
                        // with sync off, which replaces any directory values already on the
                        // identity.
                        vemsIdentity.Name = foundUserRow["UserName"].ToString();
                        vemsIdentity.EmailAddress = foundUserRow["EmailAddress"].ToString();
                        vemsIdentity.Phone = foundUserRow["Phone"].ToString();
                        vemsIdentity.Fax = foundUserRow["Fax"].ToString();
                    }
                    // Validation is checked before the missing-SecurityState test. Only Active
                    // users who are not validated are stopped here, so other states continue.
                    var securityState = (UserSecurityState)Utilities.GetInt(foundUserRow["SecurityState"]);
                    if (!Utilities.GetBool(foundUserRow["Validated"]) && securityState == UserSecurityState.Active)
                    {
                        // user security state not validated - email validation
                        vemsIdentity.LoginResult = LoginResult.UserNotValidated;
                        return;
                    }

                    // A user without a SecurityState has no web-app record yet, so one is created
                    // from the default settings. If that fails, the user is left with no roles.
                    if (foundUserRow.IsNull("SecurityState"))
                    {
                        // the user isn't record to the data web app table
                        // create a user security record using default settings
                        if (!createWebUserDatabaseRecord(loginName, vemsIdentity, userDSGroupsStringBuilder.ToString(),
                            allowedNumberOfWebUsers))
                        {
                            vemsIdentity.LoginResult = LoginResult.InvalidDefaultTemplate;
                            vemsIdentity.Roles = VemsRoles.None.ToString();
                        }
                        return;
                    }

                    bool hasSecurityQuestions = false;
                    // check for user defined questions someone is behind on
                    DataSet dsUDQWrapper = SecurityDatabase.GetUnansweredUserUDQs(vemsIdentity.UserId);
                    if (dsUDQWrapper != null && dsUDQWrapper.Tables.Count > 0)
                    {
                        hasSecurityQuestions = (dsUDQWrapper.Tables["UnansweredQuestions"] != null
                            && dsUDQWrapper.Tables["UnansweredQuestions"].Rows.Count > 0);
                    }

                    // Both cases call createWebUserDatabaseRecord, and the method returns
                    // afterwards regardless of the outcome. Any successful setup has therefore
                    // been done inside that call.
                    if (foundUserRow.IsNull("TemplateId") || hasSecurityQuestions)
                    {
                        // user is in good standing with our system, but isn't assigned a web template
                        // their Db record is broken, 
                        // try to locate a template and fix the record
                        if (!createWebUserDatabaseRecord(loginName, vemsIdentity, userDSGroupsStringBuilder.ToString(), allowedNumberOfWebUsers))
                        {
                            // Users who are pending activation keep their ActivateOnLogin state
                            // and get no roles, so the caller can tell them apart from other
                            // failures.
                            if (securityState == UserSecurityState.ActivateOnLogin)
                            {
                                vemsIdentity.SecurityState = securityState;
                                vemsIdentity.Roles = VemsRoles.None.ToString();
                            }
                            vemsIdentity.LoginResult = LoginResult.InvalidDefaultTemplate;
                        }
                        // Even after a successful record rebuild, an ActivateOnLogin user with
                        // unanswered questions is downgraded to no roles and an
                        // InvalidDefaultTemplate result. This replaces the success that
                        // setWebUserProperties set.
                        if (hasSecurityQuestions && securityState == UserSecurityState.ActivateOnLogin)
                        {
                            vemsIdentity.SecurityState = securityState;
                            vemsIdentity.Roles = VemsRoles.None.ToString();
                            vemsIdentity.LoginResult = LoginResult.InvalidDefaultTemplate;
                        }
                        return;
                    }

                    // This point is reached only by a user with a template, a security state and
                    // no pending questions. The dataset used is the original login dataset.
                    setWebUserProperties(loginDataSet, vemsIdentity, allowedNumberOfWebUsers, loginName);
                    #endregion
                    break;
                default:
                    // anything more than one user found, or for LDAP, finding a user that already exists 
                    vemsIdentity.LoginResult = LoginResult.AmbiguousUserFound;
                    break;
            }
        }

        /// <summary>
        /// Logs a user on with just an user validation email address
        /// </summary>
        /// <param name="userEmail">The validation email address</param>
        public static bool ValidateUser(string userEmail)
        {
            // Returns the database's answer for the email address as it stands, with no identity
            // changes.
            return SecurityDatabase.ValidateWebUser(userEmail);
        }

        private static void setWebUserProperties(DataSet ds, VirtualIdentity vemsIdentity,
            int allowedNumberOfWebUsers, string loginName)
        {
            // The first User row is used. Callers pass either the login dataset or the one from
            // TryToActivateWebUser.
            DataRow row = ds.Tables["User"].Rows[0];
            // Success is set before the security state and menus are loaded, so later code in
            // Logon can still change LoginResult afterwards.
            vemsIdentity.IsAuthenticated = true;
            vemsIdentity.LoginResult = LoginResult.LoginSuccess;
            vemsIdentity.WebTemplateId = Utilities.GetInt(row["TemplateID"]);
            vemsIdentity.CalendarPathText = row["CustomPAMPath"].ToString();
            vemsIdentity.Delegates = ds.Tables["Delegates"];
            vemsIdentity.TimeZoneId = Utilities.GetInt(row["TimeZoneId"]);
            vemsIdentity.TimeZoneDescription = row["TimeZone"].ToString();
            vemsIdentity.TodaysGmtBias = Utilities.GetDouble(row["BiasToGmt"]);
            vemsIdentity.ExternalReference = row["ExternalReference"].ToString();
            vemsIdentity.NetworkId = row["NetworkId"].ToString();
            // WebTemplateId is set first so buildRoleString can add "authenticated" when it is
            // positive.
            vemsIdentity.Roles = buildRoleString(ds.Tables["Roles"], vemsIdentity.WebTemplateId);
            vemsIdentity.EmailOptOut = Utilities.GetBool(row["EmailOptOut"]);
            vemsIdentity.Validated = Utilities.GetBool(row["Validated"]);
            // DBNull becomes null here, which keeps "not set" separate from a stored 0.
            vemsIdentity.TwoFactorState = System.Convert.IsDBNull(row["TwoFactorState"]) ? null : (int?)Utilities.GetInt(row["TwoFactorState"]);
            if (!row.IsNull("SecurityState"))
            {
                vemsIdentity.SecurityState = (UserSecurityState)Utilities.GetInt(row["SecurityState"]);
            }
            // The state read from the row is passed to updateUsersSecurityState. It may be
            // replaced by the result of activating the user on this login.
            vemsIdentity.SecurityState = updateUsersSecurityState(vemsIdentity, allowedNumberOfWebUsers);
            // reset roles and menus for the current user - incase the don't get refreshed
            vemsIdentity.Menu.Clear();
            vemsIdentity.Templates.Clear();

            // When the user is logging on as their original account, the saved original templates
            // and menu are restored. Menus from the dataset or the directory are only used when
            // acting as another user.
            if (vemsIdentity.UserId > 0 && (vemsIdentity.UserId == vemsIdentity.OriginalUserId))
            {
                foreach (WebTemplate wt in vemsIdentity.OriginalTemplates)
                {
                    vemsIdentity.Templates.Add(wt);
                }
                foreach (MenuItem mi in vemsIdentity.OriginalMenu)
                {
                    vemsIdentity.Menu.Add(mi);
                }
            }
            else
            {
                var processTemplates = ds.Tables["ProcessTemplates"];
                var menu = ds.Tables["Menu"];

                // With LDAP template assignment, the dataset's templates and menu are replaced by
                // database results computed from the user's current directory groups.
                if (EmsParameters.LdapUseForTemplateAssignment)
                {
                    string userename;
                    // The setting selects which identity value is searched in the directory: 1
                    // means ExternalReference, 2 means NetworkId, and any other value means the
                    // login name.
                    switch (EmsParameters.LdapWebUserFieldToUseForGroupLookup)
                    {
                        case 1: //externalReference
                            userename = vemsIdentity.ExternalReference;
                            break;
                        case 2: //networkId
                            userename = vemsIdentity.NetworkId;
                            break;
                        default: //loginName
                            userename = loginName;
                            break;
                    }

                    StringBuilder userDSGroupsStringBuilder = new StringBuilder();
                    XmlWriter userDSGroupsWriter = XmlHelper.GetWriter(userDSGroupsStringBuilder, "userDSGroups");
                    StringBuilder logXml = new StringBuilder();
                    // This lookup does not bind with the user's password. It uses the service
                    // account, so it also works for Standard logons.
                    getLdapGroupMembershipXml(userename, vemsIdentity, userDSGroupsWriter, logXml);
                    // The writer must be closed before the builder is read, or the root element is
                    // left unterminated.
                    XmlHelper.CleanUpWriter(userDSGroupsWriter);
                    processTemplates = SecurityDatabase.GetProcessTemplatesForUserFromGroupXml(vemsIdentity.UserId, userDSGroupsStringBuilder.ToString());
                    menu = SecurityDatabase.GetMenuForUser(vemsIdentity.UserId, vemsIdentity.WebTemplateId, userDSGroupsStringBuilder.ToString());
                }
                // Null tables reach LoadCollectionFromTable unchanged if the dataset lacks
                // ProcessTemplates or Menu.
                vemsIdentity.Templates.LoadCollectionFromTable(processTemplates);
                vemsIdentity.Menu.LoadCollectionFromTable(menu);
            }
        }

        private static UserSecurityState updateUsersSecurityState(VirtualIdentity vemsIdentity,int allowedNumberOfWebUsers)
        {
            UserSecurityState securityState = vemsIdentity.SecurityState;

            // Only ActivateOnLogin triggers a database call, which passes the allowed user count
            // and returns the new state. Every other state comes back unchanged.
            if (securityState == UserSecurityState.ActivateOnLogin)
            {
                return SecurityDatabase.ActivateOnLogin(vemsIdentity.UserId, allowedNumberOfWebUsers);
            }
            return vemsIdentity.SecurityState;
        }

        private static bool createWebUserDatabaseRecord(string loginName, VirtualIdentity vemsIdentity,
            string usersDSGroupsXml, int allowedNumberOfWebUsers)
        {
            // vemsIdentity.UserId is 0 or whatever it held before when this is reached from the
            // zero-count branch, and the looked-up id when reached from the single-match branch.
            DataSet ds = SecurityDatabase.TryToActivateWebUser(loginName, usersDSGroupsXml, vemsIdentity.UserId);
            // Success requires a dataset with exactly six tables whose first cell equals 1. Any
            // other shape, including a null dataset, counts as failure.
            if (ds != null && ds.Tables.Count == 6 && Utilities.GetInt(ds.Tables[0].Rows[0][0]) == 1)
            {
                // the security db returned a fresh one
                setWebUserProperties(ds, vemsIdentity, allowedNumberOfWebUsers, loginName);
                return true;
            }
            else // something still didn't go right, give them a mediocre identity
            {
                return false;
            }
        }

        /// <summary>
        /// Used to set a security identity as unauthenticated
        /// </summary>
        /// <param name="webUser">The virtual identity to make unauthenticated</param>
        public static void SetForUnauthenticated(VirtualIdentity webUser)
        {
            DataSet dataSetForUnAuth;
            // The active database info is prefixed to the key, so each database keeps its own
            // cached anonymous dataset.
            string cacheDataKey = DatabaseFactory.ActiveDbInfo() + UnauthenticatedDataSetCacheKey;

            // On a miss the dataset is loaded and cached with a 20-minute sliding expiration, and
            // this happens whether or not webUser is null.
            if (HttpContext.Current.Cache[cacheDataKey] == null)
            {
                dataSetForUnAuth = SecurityDatabase.GetUnauthenticatedForVirtual();
                HttpContext.Current.Cache.Add(cacheDataKey, dataSetForUnAuth, null, Cache.NoAbsoluteExpiration,
                    TimeSpan.FromMinutes(20), System.Web.Caching.CacheItemPriority.Normal, null);
            }
            else if (webUser == null)
            {
                HttpContext.Current.Cache.Remove(cacheDataKey);
                dataSetForUnAuth = SecurityDatabase.GetUnauthenticatedForVirtual();
            }
            else
            {
                // On a hit the cached DataSet instance itself is used, and the tables below are
                // read from it without copying.
                dataSetForUnAuth = (DataSet)HttpContext.Current.Cache[cacheDataKey];
            }

            if (webUser != null)
            {
                // Roles are built from the identity's current WebTemplateId before it is
                // overwritten with -1 at the end of this block.
                webUser.Roles = buildRoleString(dataSetForUnAuth.Tables["Roles"], webUser.WebTemplateId);
                webUser.Menu.LoadCollectionFromTable(dataSetForUnAuth.Tables["Menu"]);
                webUser.Templates.LoadCollectionFromTable(dataSetForUnAuth.Tables["ProcessTemplates"]);
                // TemplateDefaults must exist. An empty table, or a stored id of -1, falls back to
                // the configured server time zone.
                var timezoneFromDatabase = dataSetForUnAuth.Tables["TemplateDefaults"].Rows.Count > 0 ? System.Convert.ToInt32(dataSetForUnAuth.Tables["TemplateDefaults"].Rows[0]["TimeZoneID"]) : -1;
                //only when database time is kept at a gmt
                webUser.TimeZoneId = timezoneFromDatabase == -1 ? EmsParameters.ServerTimezone : timezoneFromDatabase;
                // The bias is the web server's current UTC offset in minutes, for example -300 for
                // a server five hours behind UTC.
                webUser.TodaysGmtBias = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes;
                // -1 marks the identity as having no web template, which keeps "authenticated" out
                // of roles built from it later.
                webUser.WebTemplateId = -1;
            }
        }

        /// <summary>
        /// Builds a string given the data table roles information, and the website Id
        /// </summary>
        /// <param name="roles">The data table roles information</param>
        /// <param name="webTemplateId">The website Id</param>
        /// <returns>A string of roles</returns>
        private static string buildRoleString(DataTable roles, int webTemplateId)
        {
            StringBuilder roleString = new StringBuilder();
            // Only the first column of each row is used, and each value is followed by a pipe.
            foreach (DataRow row in roles.Rows)
            {
                roleString.AppendFormat("{0}|", row[0]);
            }
            // With a positive template id, "authenticated" follows the last pipe. Rows A and B
            // with template 5 give "A|B|authenticated".
            if (webTemplateId > 0)
            {
                roleString.Append("authenticated");
            }
            else if (roleString.Length > 0)
            {
                roleString.Remove(roleString.Length - 1, 1);
            }
            return roleString.ToString();
        }
    }
}
