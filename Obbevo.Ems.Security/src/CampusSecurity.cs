/*
 * Authenticates campus portal users against data from SecurityDatabase and fills a CampusIdentity
 * for the session. The IWebSecurity members forward to the static five-argument Logon. That method
 * loads the user, domain-term, role and personalization tables in one call and accepts the
 * password if the stored value matches it in one of three forms, rewriting the stored value in
 * some cases. It then copies the user columns, term options, role string and personalization
 * options onto the identity. The two-argument Logon runs only the password check, and
 * SetDomainTermOptions refreshes the term-dependent fields when the domain term changes.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;

using Obbevo.Core;
using Obbevo.Security;
using Obbevo.Ems;
using Obbevo.Ems.Configuration;

namespace Obbevo.Ems.Security
{
    /// <summary>
    /// This class is really a wrapper class for the actual securitydatabase class.  This is done because the main logon function calls a variety of functions 
    /// in securitydatabase.  This class does most or all of the business logic for campus and then calls securitydatabase when it needs to connect to the database.
    /// </summary>
    public class CampusSecurity : IWebSecurity
    {
        /// <summary>
        /// Both properties return a new anonymous CampusIdentity: not authenticated, UnitId 0, and
        /// empty Name and Roles.
        /// </summary>
        public BaseWebIdentity EmptyIdentity { get { return new CampusIdentity(); } }
        public BaseWebIdentity UnauthenticatedIdentity { get { return new CampusIdentity(); } }

        public void Logon(string logonName, int originalUserId, string password, BaseWebIdentity id)
        {
            // If id is not a CampusIdentity, the as cast gives null, and the static Logon then
            // throws ArgumentNullException.
            Logon(logonName, originalUserId, password, id as CampusIdentity);
        }
        public void Logon(string logonName, int originalUserId, string password, BaseWebIdentity id, int numberOfAllowedWebUsers)
        {
            // It forwards with a fixed 999999 as the allowed-user count, not the
            // numberOfAllowedWebUsers argument.
            Logon(logonName, originalUserId, password, id as CampusIdentity, 999999);
        }
        public ObbevoPrincipal LoadIdentity(System.Security.Principal.IIdentity id)
        {
            // It wraps the given identity in an ObbevoPrincipal without reading any data.
            return new ObbevoPrincipal(id);
        }
        public string AuthCookieName { get { return "DEACAMPUS_authCookie"; } }

        /// <summary>
        /// Logon function.
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="originalUserId"></param>
        /// <param name="password"></param>
        /// <param name="campusIdentity"></param>
        static public void Logon(string loginName, int originalUserId, string password, CampusIdentity campusIdentity)
        {
            // This overload supplies 999999 as the allowed-user count.
            Logon(loginName, originalUserId, password, campusIdentity, 999999);
        }

        /// <summary>
        /// Logon function.
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="originalUserId"></param>
        /// <param name="password"></param>
        /// <param name="campusIdentity"></param>
        static public void Logon(string loginName, int originalUserId, string password, CampusIdentity campusIdentity, int allowedNumberOfWebUsers)
        {
            if (campusIdentity == null)
            {
                throw new ArgumentNullException("campusIdentity", Resources.IdentityCantBeNull);
            }
            if (password == null)
            {
                throw new ArgumentNullException("password", Resources.PasswordCantBeNull);
            }

            // One database round trip loads all four tables that the code below reads.
            DataSet ds = SecurityDatabase.GetCampusIdentityData(loginName);
            DataTable dtValidUser = ds.Tables[TableHelper.User];
            int matchCount = dtValidUser.Rows.Count;
            // The row count decides the outcome: 0 rows gives UserNotFound, 1 row goes on to the
            // password check, and 2 or more give AmbiguousUserFound. On a failing outcome only
            // LoginResult is set, and the identity's other fields keep their earlier values.
            switch (matchCount)
            {
                case 0:
                    campusIdentity.LoginResult = LoginResult.UserNotFound;
                    return;
                case 1:
                    DataRow drValidUser = dtValidUser.Rows[0];
                    string newlyEncryptedPassword;
                    if (password.Length == 0)
                    {
                        // coming from the cookie, the string has already been encrypted with tripledes
                        newlyEncryptedPassword = drValidUser["Password"].ToString();
                    }
                    else
                    {
                        newlyEncryptedPassword = PasswordHelper.TripleDESEncrypt(password);
                    }
                    // Three stored forms are accepted, in this order. A raw password matches as is
                    // and is replaced by its TripleDES form. A TripleDES form is left unchanged.
                    // An Encrypt form is written back in that form. For example, if the stored
                    // value is "abc" and the user types "abc", the first branch runs and the row
                    // then holds TripleDESEncrypt("abc"). For an empty password the candidate is
                    // the stored value itself, so the else-if is skipped and the logon goes on
                    // with no rewrite.
                    if (password == drValidUser["Password"].ToString())
                    {
                        SecurityDatabase.UpdateUserPassword(Utilities.GetInt(drValidUser["UserID"]), newlyEncryptedPassword);
                    }
                    else if (newlyEncryptedPassword != drValidUser["Password"].ToString())
                    {
                        newlyEncryptedPassword = PasswordHelper.Encrypt(password);
                        // The Encrypt form is the last form tried; if it also differs, the method
                        // stops with InvalidPassword before any identity field is set.
                        if (newlyEncryptedPassword != drValidUser["Password"].ToString() && password != drValidUser["Password"].ToString())
                        {
                            campusIdentity.LoginResult = LoginResult.InvalidPassword;
                            return;
                        }
                        // This stores the Encrypt form, which is the value that just matched.
                        SecurityDatabase.UpdateUserPassword(Utilities.GetInt(drValidUser["UserID"]), newlyEncryptedPassword);
                    }

                    // The identity is marked authenticated only after the password check has
                    // passed.
                    campusIdentity.IsAuthenticated = true;
                    campusIdentity.LoginResult = LoginResult.LoginSuccess;
                    campusIdentity.Name = drValidUser["UserName"].ToString();
                    // AuditName and UserNameInternal both come from the UserNameInternal column,
                    // and the UserNameInternal setter also copies the value into
                    // DataForCookie.LogonName.
                    campusIdentity.AuditName = drValidUser["UserNameInternal"].ToString();
                    campusIdentity.UserNameInternal = drValidUser["UserNameInternal"].ToString();
                    campusIdentity.EmailAddress = drValidUser["EmailAddress"].ToString();
                    campusIdentity.UserId = Utilities.GetInt(drValidUser["UserID"]);
                    campusIdentity.TemplateId = Utilities.GetInt(drValidUser["TemplateID"]);
                    campusIdentity.Phone = drValidUser["Phone"].ToString();
                    campusIdentity.Fax = drValidUser["Fax"].ToString();
                    campusIdentity.Notes = drValidUser["Notes"].ToString();
                    campusIdentity.TimezoneId = Utilities.GetInt(drValidUser["TimeZoneId"]);
                    campusIdentity.DomainId = Utilities.GetInt(drValidUser["DomainID"]);
                    campusIdentity.UnitId = Utilities.GetInt(drValidUser["AcademicUnitID"]);
                    // The integer columns are cast straight to the enums, so a value with no
                    // matching member still casts without an error.
                    campusIdentity.UserType = (EmsUserTypes)Utilities.GetInt(drValidUser["UserType"]);
                    campusIdentity.AcademicUserType = (AcademicUserTypes)Utilities.GetInt(drValidUser["AcademicType"]);

                    // check the domain term options to set the defaultdomaintermid
                    DataTable dt = ds.Tables[TableHelper.DomainTermOptions];
                    // Only the first DomainTermOptions row is used.
                    if (dt.Rows.Count > 0)
                    {
                        DataRow dr = dt.Rows[0];
                        campusIdentity.IsDomainTermPublished = Utilities.GetBool(dr["Published"]);
                        campusIdentity.DefaultDomainTermId = Utilities.GetInt(dr["DefaultDomainTermId"]);
						campusIdentity.TermDescription = dr["TermDescription"].ToString();
						campusIdentity.TermAvailableToUnits = Utilities.GetBool(dr["AvailableToUnits"]);
                        campusIdentity.IsTermActive = Utilities.GetBool(dr["TermActive"]);
                        // A published domain term makes the session read-only with no preference
                        // changes, whatever the row's AllowEdit and SetPreferences say.
                        if (campusIdentity.IsDomainTermPublished)
                        {
                            campusIdentity.AllowEdit = false;
                            campusIdentity.CanSetPreferences = false;
                        }
                        else
                        {
                            campusIdentity.AllowEdit = Utilities.GetBool(dr["AllowEdit"]);
                            campusIdentity.CanSetPreferences = Utilities.GetBool(dr["SetPreferences"]);
                        }
                        campusIdentity.TermId = Utilities.GetInt(dr["TermID"]);

                        // if not assigned to a domain, take the one from the domain term options
                        if (campusIdentity.DomainId <= 0)
                        {
                            // The DomainID from the user row takes priority. The options row fills
                            // in only when that value is 0 or negative; for example, a user row
                            // with 0 and an options row with 7 leave DomainId at 7.
                            campusIdentity.DomainId = Utilities.GetInt(dr["DomainId"]);
                        }
                    }
                    else
                    {
                        campusIdentity.DefaultDomainTermId = -1;    // -1 on no domaintermid
                        // Without an options row the session gets no edit or preference rights,
                        // and IsDomainTermPublished, TermId, TermDescription and IsTermActive keep
                        // whatever values the identity already held.
                        campusIdentity.AllowEdit = false;
                        campusIdentity.CanSetPreferences = false;
                        campusIdentity.TermAvailableToUnits = false;
                    }

                    // IsAdministrator compares UserType, which is set from the user row above, so
                    // that assignment must come before this test.
                    if (campusIdentity.IsAdministrator)
                    {
                        // Administrators skip the Roles table and get a fixed '|'-joined string:
                        // the enum names of CampusRoles.WebUser and CampusRoles.Admin, followed by
                        // the literal "admin".
                        campusIdentity.Roles = string.Format(
                            CultureInfo.InvariantCulture,
                            "{0}|{1}|{2}",
                            CampusRoles.WebUser,
                            CampusRoles.Admin,
                            "admin");
                    }
                    else
                    {
                        campusIdentity.Roles = buildRoleString(ds.Tables[TableHelper.Roles]);
                    }

                    // The options are cleared first so that options from an earlier logon on the
                    // same identity do not carry over.
                    campusIdentity.PersonalizationOptions.Clear();

                    DataTable dtPo = ds.Tables[TableHelper.PersonalizationOptions];
                    if (dtPo.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtPo.Rows.Count; i++)
                        {
                            // Column 0 of each row is the key, and column 1 is the value, stored
                            // as the raw object.
                            campusIdentity.PersonalizationOptions.Add(dtPo.Rows[i][0].ToString(), dtPo.Rows[i][1]);
                        }
                    }
                    break;
                default:
                    campusIdentity.LoginResult = LoginResult.AmbiguousUserFound;
                    break;
            }
        }

        /// <summary>
        /// Used by Security.LogOn to make sure we clear the cookie if there's a login failure, because the pk will be in there from the login.aspx page load.
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        static public bool Logon(string loginName, string password)
        {
            if (password == null)
            {
                throw new ArgumentNullException("password", Resources.PasswordCantBeNull);
            }

            // This uses the same lookup and the same three-form password check as the
            // five-argument Logon but leaves every identity alone. A successful check still
            // rewrites a stored raw or Encrypt-form password.
            DataSet ds = SecurityDatabase.GetCampusIdentityData(loginName);
            DataTable dtValidUser = ds.Tables[TableHelper.User];

            int matchCount = dtValidUser.Rows.Count;
            switch (matchCount)
            {
                case 0:
                    return false;
                case 1:
                    DataRow drValidUser = dtValidUser.Rows[0];
                    string newlyEncryptedPassword;
                    // A password taken from the cookie is passed through with length 0.
                    if (password.Length == 0)
                    {
                        newlyEncryptedPassword = drValidUser["Password"].ToString();
                    }
                    else
                    {
                        newlyEncryptedPassword = PasswordHelper.TripleDESEncrypt(password);
                    }


                    if (password == drValidUser["Password"].ToString())
                    {
                        // the case of it being clear text will only happen the first time someone logs in.
                        SecurityDatabase.UpdateUserPassword(Utilities.GetInt(drValidUser["UserID"]), newlyEncryptedPassword);
                    }
                    else if (newlyEncryptedPassword != drValidUser["Password"].ToString())
                    {
                        // this is the case where a single encryption got into table.
                        newlyEncryptedPassword = PasswordHelper.Encrypt(password);
                        if (newlyEncryptedPassword != drValidUser["Password"].ToString() && password != drValidUser["Password"].ToString())
                        {
                            // Every failing case returns false, so the caller cannot tell a wrong
                            // password from an unknown or ambiguous user.
                            return false;
                        }
                        SecurityDatabase.UpdateUserPassword(Utilities.GetInt(drValidUser["UserID"]), newlyEncryptedPassword);
                    }

                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Updates the default domain term.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="domainTermId"></param>
        static public void UpdateDefaultDomainTerm(int userId, int domainTermId)
        {
            // The ids are passed straight through without any check.
            SecurityDatabase.UpdateDefaultDomainTerm(userId, domainTermId);
        }

        /// <summary>
        /// Call when the domainterm is changed.
        /// </summary>
        /// <param name="domainTermId"></param>
        /// <param name="campusIdentity"></param>
        static public void SetDomainTermOptions(int domainTermId, CampusIdentity campusIdentity)
        {
            if (campusIdentity == null)
            {
                throw new ArgumentNullException("campusIdentity", Resources.IdentityCantBeNull);
            }

            // Only the first table and its first row are read; if there are no rows, the identity
            // is left unchanged.
            DataTable dt = SecurityDatabase.GetDomainTermOptions(domainTermId).Tables[0];

            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                campusIdentity.IsDomainTermPublished = Utilities.GetBool(dr["Published"]);
                // The same published-term rule applies here as in Logon.
                if (campusIdentity.IsDomainTermPublished)
                {
                    campusIdentity.AllowEdit = false;
                    campusIdentity.CanSetPreferences = false;
                }
                else
                {
                    campusIdentity.AllowEdit = Utilities.GetBool(dr["AllowEdit"]);
                    campusIdentity.CanSetPreferences = Utilities.GetBool(dr["SetPreferences"]);
                }
                campusIdentity.DefaultDomainTermId = Utilities.GetInt(dr["DefaultDomainTermId"]);
                campusIdentity.TermId = Utilities.GetInt(dr["TermID"]);
                // Unlike Logon, this always overwrites DomainId from the row, whatever its current
                // value.
                campusIdentity.DomainId = Utilities.GetInt(dr["DomainID"]);
            }
        }

        static private string buildRoleString(DataTable roles)
        {
            StringBuilder sb = new StringBuilder();

            foreach (DataRow dr in roles.Rows)
            {
                // Each row's first column is cast to CampusRoles and formatted as the member name,
                // or as the plain number if no member has that value. For example, two rows give
                // "First|Second|" before the trim.
                sb.AppendFormat("{0}|", (CampusRoles)Utilities.GetInt(dr[0]));
            }

            // trim the trailing |
            if (sb.Length > 0)
            {
                // This drops the final separator; an empty table leaves an empty string.
                sb.Remove(sb.Length - 1, 1);
            }

            return sb.ToString();
        }

        public void LogonLdap(string logonName, string password, string securityGroups, BaseWebIdentity id, BaseWebLdap ldap) { throw new Exception("The method or operation is not implemented."); }
        public string GetUserRoles(int webTemplateId) { throw new Exception("The method or operation is not implemented."); }
    }
}
