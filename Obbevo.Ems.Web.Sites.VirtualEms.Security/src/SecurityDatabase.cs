/*
 * Wraps every database call the security and account pages make: static methods each take a fresh
 * Database from getDb, build a stored-procedure or inline SQL command, bind named parameters, run
 * it, and hand back a scalar, an output-parameter value, a DataTable or a DataSet. Multi-result
 * calls use LoadDataSet with a list of table names, so each returned result set gets its name by
 * position. Many read paths then pass the data through WebUtilities.EncodeText, gated by
 * EmsParameters.EncodeText, with a list of table/column pairs left unencoded. Methods without a
 * user id or audit name parameter read them from currentWebUser, the identity on
 * Thread.CurrentPrincipal, so they only work on a thread whose principal carries a
 * VirtualIdentity. The overloads and -1/empty defaults that take explicit values exist for callers
 * without such a principal. Nothing is cached between calls.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Security;
using System.Data.SqlClient;
using System.Threading;
using Obbevo.Core;
using Obbevo.Data;
using Obbevo.Ems.Configuration;
using Obbevo.Security;
using Obbevo.Web.Core;
using Utilities = Obbevo.Core.Utilities;
using WebUtilities = Obbevo.Web.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Security
{
    /// <summary>
    /// Under code access security, callers must hold unrestricted SqlClientPermission before any
    /// member of this class can run; the demand covers every static method below.
    /// </summary>
    [SqlClientPermission(System.Security.Permissions.SecurityAction.Demand, Unrestricted = true)]
    public class SecurityDatabase
    {
        /// <summary>
        /// The private constructor prevents instances; every member is static and reached through
        /// the type name.
        /// </summary>
        private SecurityDatabase() { }

        /// <summary>
        /// Each read of this property asks DatabaseFactory for a new Database on the default
        /// connection name. Every method stores it once in a local, because parameters and output
        /// values must be added and read through the same instance that built and ran the command.
        /// </summary>
        private static Database getDb
        {
            get { return DatabaseFactory.CreateDatabase(Obbevo.Core.Configuration.Defaults.ConnectionName); }
        }

        /// <summary>
        /// Sends the booking id to the procedure and returns the first column of the first row of
        /// its result, converted with ToString.
        /// </summary>
        static public string GetLoginKeyForBooking(int bookingId)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Security_GetLoginValueForKey");
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            return db.ExecuteScalar(cmd).ToString();
        }

        /// <summary>
        /// The password goes to the procedure exactly as given, with no encryption or cleaning
        /// here. SaveAccountManagementPage, by contrast, runs it through
        /// PasswordHelper.TripleDESEncrypt first, so the caller must supply whatever form the
        /// procedure stores.
        /// </summary>
        internal static void UpdateWebUserPassword(int userId, string password)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Security_UpdateWebUserPassword");
            db.AddInParameter(cmd, "WebUserID", DbType.Int32, userId);
            db.AddInParameter(cmd, "Password", DbType.String, password);
            db.ExecuteNonQuery(cmd);
        }

        //Used to change the password when the user is not logged in. Returns true when a user was found with
        //the email address and the password changed to the new password provided.
        static public bool ChangeWebUserPassword(string emailAddress, string password)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Security_ChangeWebUserPassword");
            db.AddInParameter(cmd, "EmailAddress", DbType.String, emailAddress);
            db.AddInParameter(cmd, "Password", DbType.String, password);
            // The result is true only when the affected-row count reported for the call is exactly
            // 1. No match gives 0 and several matches give more, and both yield false.
            return db.ExecuteNonQuery(cmd) == 1;
        }
        //BEGIN Security Methods

        #region Authentication and Activation Methods

        internal static DataSet GetUnauthenticatedForVirtual()
        {
            // This takes no parameters and loads the data used for a visitor who has not signed
            // in.
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("webapp_Security_SetForUnauthenticated");
            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            // The procedure must return its result sets in this order, because the names are
            // assigned by position: the first becomes Roles, the fourth TemplateDefaults.
            db.LoadDataSet(cmd, ds, new[] { "Roles", "Menu", "ProcessTemplates", "TemplateDefaults" });
            var tableFieldExclusionList = new Collection<TableFieldExclusion>();
            // Menu.Link is the only column excluded, so it reaches the caller unencoded while the
            // other text columns follow the EncodeText setting.
            tableFieldExclusionList.Add(new TableFieldExclusion("Menu", "Link"));
            WebUtilities.EncodeText(EmsParameters.EncodeText, ds, tableFieldExclusionList);
            return ds;
        }

        /// <summary>
        /// Loads the identity data for a signing-in user. It returns six named tables that callers
        /// look up by name.
        /// </summary>
        internal static DataSet GetVirtualIdentityData(string logonName, int originalUserId, string userDSGroupXml)
        {
            var db = getDb;
            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            DbCommand cmd = db.GetStoredProcCommand("webapp_Security_ValidateUser");
            // The textual logon name is bound to the parameter called UserId, while the numeric id
            // travels as OriginalUserId and the directory-group XML as UsersDSGroupsXml.
            db.AddInParameter(cmd, "UserId", DbType.String, logonName);
            db.AddInParameter(cmd, "OriginalUserId", DbType.Int32, originalUserId);
            db.AddInParameter(cmd, "UsersDSGroupsXml", DbType.String, userDSGroupXml);
            //ORDER IS IMPORTANT
            db.LoadDataSet(cmd, ds, new[] { "CountOfUsers", "User", "Roles", "Delegates", "Menu", "ProcessTemplates" });
            // The user and delegate display names and the menu links are kept out of encoding.
            // TryToActivateWebUser, which loads the same six tables, excludes only Menu.Link.
            var tableFieldExclusionList = new Collection<TableFieldExclusion>();
            tableFieldExclusionList.Add(new TableFieldExclusion("User", "UserName"));
            tableFieldExclusionList.Add(new TableFieldExclusion("Delegates", "UserName"));
            tableFieldExclusionList.Add(new TableFieldExclusion("Menu", "Link"));
            WebUtilities.EncodeText(EmsParameters.EncodeText, ds, tableFieldExclusionList);
            return ds;
        }

        /// <summary>
        /// Returns only the ProcessTemplates table out of the loaded DataSet. The group XML is
        /// passed through to the procedure unchanged.
        /// </summary>
        internal static DataTable GetProcessTemplatesForUserFromGroupXml(int webUserId, string ldapGroupsXml)
        {
            var db = getDb;
            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            DbCommand cmd = db.GetStoredProcCommand("vems_Common_GetProcessTemplatesForUser");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.AddInParameter(cmd, "UsersDSGroupsXml", DbType.String, ldapGroupsXml);
            db.LoadDataSet(cmd, ds, new[] { "ProcessTemplates" });
            // No exclusion list is passed here, so no ProcessTemplates column is exempted from
            // encoding.
            WebUtilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds.Tables["ProcessTemplates"];
        }

        /// <summary>
        /// Loads the menu for a user and returns just the Menu table. Note that securityTemplateId
        /// is bound to the parameter named WebTemplateId.
        /// </summary>
        internal static DataTable GetMenuForUser(int webUserId, int securityTemplateId, string ldapGroupsXml)
        {
            var db = getDb;
            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            DbCommand cmd = db.GetStoredProcCommand("webapp_Configuration_GetMenuItems");
            db.AddInParameter(cmd, "WebTemplateId", DbType.Int32, securityTemplateId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.AddInParameter(cmd, "UsersDSGroupsXml", DbType.String, ldapGroupsXml);
            db.LoadDataSet(cmd, ds, new[] { "Menu" });
            var tableFieldExclusionList = new Collection<TableFieldExclusion>();
            tableFieldExclusionList.Add(new TableFieldExclusion("Menu", "Link"));
            WebUtilities.EncodeText(EmsParameters.EncodeText, ds, tableFieldExclusionList);
            return ds.Tables["Menu"];
        }

        /// <summary>
        /// Inserts a web user built from the identity and writes the new id back into
        /// vemsIdentity.UserId. This mutates the caller's object rather than returning a value.
        /// </summary>
        internal static void AddVirtualEmsWebUserOnly(VirtualIdentity vemsIdentity)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("webapp_Security_AddWebUserOnly");
            // Each string field passes through CleanStringParameter before binding.
            // UpdateWebUserInformation binds its strings without it.
            db.AddInParameter(cmd, "NetworkId", DbType.String, Utilities.CleanStringParameter(vemsIdentity.NetworkId));
            db.AddInParameter(cmd, "Name", DbType.String, Utilities.CleanStringParameter(vemsIdentity.Name));
            db.AddInParameter(cmd, "phone", DbType.String, Utilities.CleanStringParameter(vemsIdentity.Phone));
            db.AddInParameter(cmd, "fax", DbType.String, Utilities.CleanStringParameter(vemsIdentity.Fax));
            db.AddInParameter(cmd, "email", DbType.String, Utilities.CleanStringParameter(vemsIdentity.EmailAddress));
            db.AddInParameter(cmd, "ExternalReference", DbType.String, Utilities.CleanStringParameter(vemsIdentity.ExternalReference));
            // Declares WebUserId as a 4-byte integer output parameter that the procedure fills in.
            db.AddOutParameter(cmd, "WebUserId", DbType.Int32, 4);
            db.ExecuteNonQuery(cmd);
            // The output value can only be read after ExecuteNonQuery has run the command. GetInt
            // turns it into the int stored on the identity.
            vemsIdentity.UserId = Utilities.GetInt(db.GetParameterValue(cmd, "WebUserId"));
        }

        /// <summary>
        /// Pushes directory-sourced name, email, phone, fax and network id onto an existing web
        /// user. Parameters bind by name, so the order of the signature does not have to match the
        /// order of binding.
        /// </summary>
        internal static void UpdateWebUserInformation(int webUserId, string name, string email, string phone, string fax, string networkId)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Security_UpdateWebUserFromDirectoryServices");
            db.AddInParameter(cmd, "NetworkId", DbType.String, networkId);
            db.AddInParameter(cmd, "Name", DbType.String, name);
            db.AddInParameter(cmd, "phone", DbType.String, phone);
            db.AddInParameter(cmd, "fax", DbType.String, fax);
            db.AddInParameter(cmd, "email", DbType.String, email);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Runs the activation attempt and loads the same six result sets, in the same positional
        /// order, as GetVirtualIdentityData.
        /// </summary>
        internal static DataSet TryToActivateWebUser(string logonName, string userDSGroupXml, int webUserId)
        {
            var db = getDb;
            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            DbCommand cmd = db.GetStoredProcCommand("webapp_Security_TryToActivateWebUser");
            db.AddInParameter(cmd, "UserId", DbType.String, logonName);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.AddInParameter(cmd, "UsersDSGroupsXml", DbType.String, userDSGroupXml);
            //ORDER IS IMPORTANT
            db.LoadDataSet(cmd, ds, new[] { "CountOfUsers", "User", "Roles", "Delegates", "Menu", "ProcessTemplates" });
            var tableFieldExclusionList = new Collection<TableFieldExclusion>();
            // Only Menu.Link is exempted here, so the User and Delegates UserName columns are
            // encoded when EncodeText is on, unlike in GetVirtualIdentityData.
            tableFieldExclusionList.Add(new TableFieldExclusion("Menu", "Link"));
            WebUtilities.EncodeText(EmsParameters.EncodeText, ds, tableFieldExclusionList);
            return ds;
        }

        /// <summary>
        /// Loads the user's unanswered user-defined questions into a table named
        /// UnansweredQuestions, with no encoding step.
        /// </summary>
        internal static DataSet GetUnansweredUserUDQs(int webUserId)
        {
            var db = getDb;
            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            DbCommand cmd = db.GetStoredProcCommand("webapp_UDFs_UnansweredWebUserUDFs");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.LoadDataSet(cmd, ds, new[] { "UnansweredQuestions" });
            return ds;
        }

        /// <summary>
        /// Sets the user's SecurityStatus and rereads it in the same batch, returning the stored
        /// value cast to UserSecurityState.
        /// </summary>
        internal static UserSecurityState ActivateOnLogin(int userId, int allowedNumberOfWebUsers)
        {
            var db = getDb;
            DbCommand cmd;
            // Only the exact values 999999 and 0 take the first batch, which sets the configured
            // default status unconditionally. Any other value takes the second batch. There, a
            // user who already has a row in tblReservation gets SecurityStatus 1 and Validated 1,
            // and everyone else gets the default. For example, with 50 allowed users and an
            // existing reservation, the result is status 1.
            if (allowedNumberOfWebUsers == 999999 || allowedNumberOfWebUsers == 0)
                cmd = db.GetSqlStringCommand(@"
                UPDATE sWebUser SET SecurityStatus = @DefaultSecurityState WHERE WebUserId = @WebUserId
                SELECT SecurityStatus FROM sWebUser WHERE WebUserId = @WebUserId
                ");
            else
                cmd = db.GetSqlStringCommand(@"
                IF Exists(SELECT ID FROM dbo.tblReservation WHERE WebUserId = @WebUserId)
                BEGIN
                    UPDATE sWebUser SET SecurityStatus = 1, Validated = 1 WHERE WebUserId = @WebUserId
                    SELECT SecurityStatus FROM sWebUser WHERE WebUserId = @WebUserId
                END
                ELSE
                BEGIN
                    UPDATE sWebUser SET SecurityStatus = @DefaultSecurityState WHERE WebUserId = @WebUserId
                    SELECT SecurityStatus FROM sWebUser WHERE WebUserId = @WebUserId
                END
                ");
            // Both SQL batches reference @WebUserId and @DefaultSecurityState, so both parameters
            // are bound whichever branch was chosen.
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, userId);
            // The configured default is a SecurityState enum bound as an Int32 parameter value.
            Obbevo.Core.SecurityState defaultSecurityState = EmsParameters.DefaultWebUserSecurityState;
            db.AddInParameter(cmd, "DefaultSecurityState", DbType.Int32, defaultSecurityState);
            // Reads SecurityStatus from the first row of the first result table. If no sWebUser
            // row has this id, that table is empty and Rows[0] throws.
            return (UserSecurityState)Utilities.GetInt(db.ExecuteDataSet(cmd).Tables[0].Rows[0]["SecurityStatus"]);
        }

        /// <summary>
        /// Marks every sWebUser row with this email as validated, then reports the Validated value
        /// of the first matching row.
        /// </summary>
        internal static bool ValidateWebUser(string userEmail)
        {
            var db = getDb;
            try
            {
                DbCommand cmd = db.GetSqlStringCommand(@"
                UPDATE sWebUser SET Validated = 1 WHERE EmailAddress = @EmailAddress
                SELECT Validated FROM sWebUser WHERE EmailAddress = @EmailAddress
                ");
                db.AddInParameter(cmd, "EmailAddress", DbType.String, userEmail);
                // GetBool converts the first row's Validated column. An empty result makes Rows[0]
                // throw, and that lands in the catch below.
                return Utilities.GetBool(db.ExecuteDataSet(cmd).Tables[0].Rows[0]["Validated"]);
            }
            catch (Exception)
            {
                // Any exception, whether a database error or no row for the email, is swallowed
                // and reported as false, so a false here does not tell the caller which case
                // occurred.
                return false;
            }
        }

        /// <summary>
        /// Each read of this property runs the procedure again; nothing is cached.
        /// </summary>
        internal static string[] GetLdapGroupsAssignedToTemplate
        {
            get
            {
                var db = getDb;
                DbCommand cmd = db.GetStoredProcCommand("vems_Security_GetLdapGroupsAssignedToTemplate");
                DataTable dt = db.ExecuteDataSet(cmd).Tables[0];
                // A null or empty first table yields an empty array rather than null, so callers
                // can iterate without a null check.
                if (dt != null && dt.Rows.Count > 0)
                {
                    string[] names = new string[dt.Rows.Count];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Takes the first column of each row as a string. A DBNull value becomes
                        // an empty string through ToString.
                        names[i] = dt.Rows[i][0].ToString();
                    }
                    return names;
                }
                return new string[] { };
            }
        }
        #endregion

        #region Account Management Five Methods

        /// <summary>
        /// Loads account-management data for the user on the current principal. It is the same call
        /// as GetAccountManagementForUser with currentWebUser.UserId, and it throws if no
        /// VirtualIdentity is present.
        /// </summary>
        public static DataSet GetAccountManagementLoadData
        {
            get
            {
                var db = getDb;
                DbCommand cmd = db.GetStoredProcCommand("vems_AccountManagement_LoadData");
                db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
                DataSet ds = new DataSet();
                ds.Locale = CultureInfo.InvariantCulture;
                db.LoadDataSet(cmd, ds, new[] { "WebUserData", "Delegates", "TimeZones", "UserDefinedFields", "UserDefinedFieldItems", "GroupsBillingReferences" });
                var tableFieldExclusionList = new Collection<TableFieldExclusion>();
                // The item descriptions, the user's personal fields and the delegate names are
                // left unencoded; the other text columns of the six tables follow the EncodeText
                // setting.
                tableFieldExclusionList.Add(new TableFieldExclusion("UserDefinedFieldItems", "ItemDescription"));
                tableFieldExclusionList.Add(new TableFieldExclusion("WebUserData", "UserName"));
                tableFieldExclusionList.Add(new TableFieldExclusion("WebUserData", "Note"));
                tableFieldExclusionList.Add(new TableFieldExclusion("WebUserData", "EmailAddress"));
                tableFieldExclusionList.Add(new TableFieldExclusion("WebUserData", "Phone"));
                tableFieldExclusionList.Add(new TableFieldExclusion("WebUserData", "Fax"));
                tableFieldExclusionList.Add(new TableFieldExclusion("Delegates", "UserName"));
                WebUtilities.EncodeText(EmsParameters.EncodeText, ds, tableFieldExclusionList);
                return ds;
            }
        }

        /// <summary>
        /// Loads everything a process-template page needs for one template and one user, returned
        /// as eleven named tables.
        /// </summary>
        public static DataSet GetProcessTemplateData(int templateId, VirtualIdentity currentUser)
        {
            var db = getDb;
            // The procedure name is written in square brackets here, unlike every other call in
            // this class.
            DbCommand cmd = db.GetStoredProcCommand("[vems_Common_ProcessTemplateLoadData]");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentUser.UserId);
            db.AddInParameter(cmd, "ProcessTemplateId", DbType.Int32, templateId);
            // Sends the thread's current culture name, such as "en-US", so the procedure can
            // return culture-specific text.
            db.AddInParameter(cmd, "Culture", DbType.String, Thread.CurrentThread.CurrentCulture.Name);
            // The user's templates are serialised to XML for just this template id and passed to
            // the procedure.
            db.AddInParameter(cmd, "TemplateXml", DbType.String, currentUser.Templates.ToXml(templateId));
            // This DataSet does not get the invariant locale that the other loaders here set.
            DataSet ds = new DataSet();
            // The exclusion list stays empty, so every table is left to the EncodeText setting.
            var tableFieldExclusionList = new Collection<TableFieldExclusion>();
            db.LoadDataSet(cmd, ds, new[] { "TemplateDetails", "Parameters", "UserOptions", "Facilities", "Timezones", "Floors", "RoomTypes", "Features", "SetupTypes", "Areas", "EventTypes" });
            WebUtilities.EncodeText(EmsParameters.EncodeText, ds, tableFieldExclusionList);
            return ds;
        }

        /// <summary>
        /// Lists every time zone with a positive id, sorted by name. The requested default id is
        /// repeated as a DefaultTimeZoneId column on every row.
        /// </summary>
        public static DataTable GetTimeZones(int defaultTimezoneId)
        {
            var db = getDb;
            //This is a 'dictionary'-like call
            DbCommand cmd = db.GetSqlStringCommand(@"
            SELECT DISTINCT tz.TimeZoneID, tz.TimeZone, ISNULL(tz.Abbreviation, '') AS TimeZoneAbbreviation, tz.MinuteBias, @DefaultTimeZoneId AS DefaultTimeZoneId
	        FROM dbo.zstblTimeZone tz
            WHERE tz.TimeZoneID > 0
	        ORDER BY tz.TimeZone
            ");
            db.AddInParameter(cmd, "DefaultTimeZoneId", DbType.Int32, defaultTimezoneId);
            DataSet ds = db.ExecuteDataSet(cmd);
            // ExecuteDataSet gives the table its default name, and no encoding is applied to it.
            return ds.Tables[0];
        }

        /// <summary>
        /// Behaves like GetAccountManagementLoadData but takes the user id explicitly, so it does
        /// not depend on the thread principal.
        /// </summary>
        public static DataSet GetAccountManagementForUser(int webUserId)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_AccountManagement_LoadData");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            db.LoadDataSet(cmd, ds, new[] { "WebUserData", "Delegates", "TimeZones", "UserDefinedFields", "UserDefinedFieldItems", "GroupsBillingReferences" });
            // Uses the same exclusions as the property version, keeping the two results encoded
            // alike.
            var tableFieldExclusionList = new Collection<TableFieldExclusion>();
            tableFieldExclusionList.Add(new TableFieldExclusion("UserDefinedFieldItems", "ItemDescription"));
            tableFieldExclusionList.Add(new TableFieldExclusion("WebUserData", "UserName"));
            tableFieldExclusionList.Add(new TableFieldExclusion("WebUserData", "Note"));
            tableFieldExclusionList.Add(new TableFieldExclusion("WebUserData", "EmailAddress"));
            tableFieldExclusionList.Add(new TableFieldExclusion("WebUserData", "Phone"));
            tableFieldExclusionList.Add(new TableFieldExclusion("WebUserData", "Fax"));
            tableFieldExclusionList.Add(new TableFieldExclusion("Delegates", "UserName"));
            WebUtilities.EncodeText(EmsParameters.EncodeText, ds, tableFieldExclusionList);
            return ds;
        }

        /// <summary>
        /// Searches for candidate delegates for the principal's user; the overload below takes the
        /// user id instead.
        /// </summary>
        public static DataTable SearchForDelegates(string searchFor)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("webapp_AccountManagement_SearchForDelegates");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            db.AddInParameter(cmd, "SearchFor", DbType.String, searchFor);
            DataTable dt = db.ExecuteDataSet(cmd).Tables[0];
            var tableFieldExclusionList = new Collection<TableFieldExclusion>();
            // ExecuteDataSet without table names leaves the result under the adapter's default
            // name "Table", which is why the exclusion names that table.
            tableFieldExclusionList.Add(new TableFieldExclusion("Table", "UserName"));
            WebUtilities.EncodeText(EmsParameters.EncodeText, dt, tableFieldExclusionList);
            return dt;
        }
        /// <summary>
        /// Identical to the overload above except that the searching user's id is supplied by the
        /// caller.
        /// </summary>
        public static DataTable SearchForDelegates(string searchFor, int currentWebUserId)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("webapp_AccountManagement_SearchForDelegates");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUserId);
            db.AddInParameter(cmd, "SearchFor", DbType.String, searchFor);
            DataTable dt = db.ExecuteDataSet(cmd).Tables[0];
            var tableFieldExclusionList = new Collection<TableFieldExclusion>();
            tableFieldExclusionList.Add(new TableFieldExclusion("Table", "UserName"));
            WebUtilities.EncodeText(EmsParameters.EncodeText, dt, tableFieldExclusionList);
            return dt;
        }

        /// <summary>
        /// Lists the users who act as delegates for the given user by joining sWebDelegate to
        /// sWebUser on DelegateWebUserID.
        /// </summary>
        public static DataTable GetUserDelegates(int currentWebUserId)
        {
            var db = getDb;
            const string sql = @"
                SELECT wu.WebUserID, wu.UserName, wu.EmailAddress, wu.Phone
                FROM sWebDelegate wd
	                INNER JOIN sWebUser wu ON wd.DelegateWebUserID = wu.WebUserID
                WHERE wd.WebUserID = @WebUserId
            ";
            DbCommand cmd = db.GetSqlStringCommand(sql);
            // -1 means the current principal's user. GetUserDelegates(-1) queries
            // currentWebUser.UserId, while GetUserDelegates(42) queries user 42.
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, (currentWebUserId == -1 ? currentWebUser.UserId : currentWebUserId));
            return db.ExecuteDataSet(cmd).Tables[0];
        }
        /// <summary>
        /// Adds or removes a delegate for the principal's user. How the actionToTake string is
        /// interpreted is decided inside the procedure.
        /// </summary>
        public static void AddRemoveWebUserDelegate(string actionToTake, int delegateId)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_AccountManagement_AddRemoveDelegate");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            db.AddInParameter(cmd, "DelegateId", DbType.Int32, delegateId);
            db.AddInParameter(cmd, "actionToTake", DbType.String, actionToTake);
            db.ExecuteNonQuery(cmd);
        }
        /// <summary>
        /// Same as the overload above with the owning user's id supplied by the caller.
        /// </summary>
        public static void AddRemoveWebUserDelegate(string actionToTake, int delegateId, int currentWebUserId)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_AccountManagement_AddRemoveDelegate");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUserId);
            db.AddInParameter(cmd, "DelegateId", DbType.Int32, delegateId);
            db.AddInParameter(cmd, "actionToTake", DbType.String, actionToTake);
            db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Carries what SaveAccountManagementPage returns: the value the procedure writes back into
        /// WebUserId, and the first result table if there was one.
        /// </summary>
        public struct AccountManagementSaveResult
        {
            public int ResultCode;
            public DataTable Delegates;
        }
        /// <summary>
        /// Saves the account-management form for the principal's user and returns the procedure's
        /// result code together with any delegate table.
        /// </summary>
        public static AccountManagementSaveResult SaveAccountManagementPage(string emailAddress, string displayName, string phone, string fax, int timezoneId, string password, string notes, string udfXml, int changeCounter, bool emailOptOut)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("webapp_AccountManagement_SavePage");
            // WebUserId is an input/output parameter. It goes in as the current user's id, and
            // whatever the procedure leaves in it becomes ResultCode.
            db.AddParameter(cmd, "WebUserId", DbType.Int32, ParameterDirection.InputOutput, null, DataRowVersion.Current, currentWebUser.UserId);
            db.AddInParameter(cmd, "emailAddress", DbType.String, emailAddress);
            db.AddInParameter(cmd, "displayName", DbType.String, displayName);
            db.AddInParameter(cmd, "phone", DbType.String, phone);
            db.AddInParameter(cmd, "fax", DbType.String, fax);
            db.AddInParameter(cmd, "TimezoneId", DbType.Int32, timezoneId);
            // The plain password is encrypted with PasswordHelper.TripleDESEncrypt and then
            // cleaned before binding.
            db.AddInParameter(cmd, "password", DbType.String, Utilities.CleanStringParameter(PasswordHelper.TripleDESEncrypt(password)));
            db.AddInParameter(cmd, "notes", DbType.String, notes);
            db.AddInParameter(cmd, "udfXml", DbType.String, udfXml);
            // The audit name falls back to the display name being saved when the user has no audit
            // name, whether it is null or empty.
            db.AddInParameter(cmd, "auditName", DbType.String, string.IsNullOrEmpty(currentWebUser.AuditName) ? displayName : currentWebUser.AuditName);
            // The change counter is passed through for the procedure to compare with its stored
            // value.
            db.AddInParameter(cmd, "ChangeCounter", DbType.Int32, changeCounter);
            db.AddInParameter(cmd, "EmailOptOut", DbType.Boolean, emailOptOut);
            AccountManagementSaveResult result = new AccountManagementSaveResult();
            DataSet ds = db.ExecuteDataSet(cmd);
            // Output values are only available after execution, so this read has to follow
            // ExecuteDataSet.
            result.ResultCode = Utilities.GetInt(db.GetParameterValue(cmd, "WebUserId"));
            //Delegtes are updated individually. Hence, 
            //this table will always have either 1 or 0 rows in it.
            if (ds.Tables.Count > 0)
                result.Delegates = ds.Tables[0];
            // Delegates stays null when the procedure returned no result set.
            return result;
        }
        /// <summary>
        /// Same save as above, but the user id and audit name come from the caller instead of the
        /// thread principal.
        /// </summary>
        public static AccountManagementSaveResult SaveAccountManagementPage(string emailAddress, string displayName, string phone, string fax, int timezoneId, string password, string notes, string udfXml, int changeCounter, bool emailOptOut, int currentWebUserId, string currentWebUserAuditName)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("webapp_AccountManagement_SavePage");
            db.AddParameter(cmd, "WebUserId", DbType.Int32, ParameterDirection.InputOutput, null, DataRowVersion.Current, currentWebUserId);
            db.AddInParameter(cmd, "emailAddress", DbType.String, emailAddress);
            db.AddInParameter(cmd, "displayName", DbType.String, displayName);
            db.AddInParameter(cmd, "phone", DbType.String, phone);
            db.AddInParameter(cmd, "fax", DbType.String, fax);
            db.AddInParameter(cmd, "TimezoneId", DbType.Int32, timezoneId);
            db.AddInParameter(cmd, "password", DbType.String, Utilities.CleanStringParameter(PasswordHelper.TripleDESEncrypt(password)));
            db.AddInParameter(cmd, "notes", DbType.String, notes);
            db.AddInParameter(cmd, "udfXml", DbType.String, udfXml);
            // As above, an empty or null audit name is replaced by the display name.
            db.AddInParameter(cmd, "auditName", DbType.String, string.IsNullOrEmpty(currentWebUserAuditName) ? displayName : currentWebUserAuditName);
            db.AddInParameter(cmd, "ChangeCounter", DbType.Int32, changeCounter);
            db.AddInParameter(cmd, "EmailOptOut", DbType.Boolean, emailOptOut);
            AccountManagementSaveResult result = new AccountManagementSaveResult();
            DataSet ds = db.ExecuteDataSet(cmd);
            result.ResultCode = Utilities.GetInt(db.GetParameterValue(cmd, "WebUserId"));
            //Delegtes are updated individually. Hence, 
            //this table will always have either 1 or 0 rows in it.
            if (ds.Tables.Count > 0)
                result.Delegates = ds.Tables[0];
            return result;
        }
        #endregion

        #region Tokenizer Methods
        /// <summary>
        /// Records a tokenizer request key with the principal's user id and audit name so that
        /// later tokenizer calls can find it by UniqueKey.
        /// </summary>
        public static void SaveTokenHolder(string key, string notes)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Tokenizer_InsertHolder");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            db.AddInParameter(cmd, "UniqueKey", DbType.String, key);
            db.AddInParameter(cmd, "Notes", DbType.String, notes);
            db.AddInParameter(cmd, "AuditName", DbType.String, currentWebUser.AuditName);
            db.ExecuteNonQuery(cmd);
        }
        /// <summary>
        /// Same insert with the user id and audit name supplied by the caller.
        /// </summary>
        public static void SaveTokenHolder(string key, string notes, int currentWebUserId, string currentWebUserAuditName)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Tokenizer_InsertHolder");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUserId);
            db.AddInParameter(cmd, "UniqueKey", DbType.String, key);
            db.AddInParameter(cmd, "Notes", DbType.String, notes);
            db.AddInParameter(cmd, "AuditName", DbType.String, currentWebUserAuditName);
            db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Loads the card data and the tokenizer settings for one billing reference and group into
        /// tables Data and Settings, with no encoding step.
        /// </summary>
        public static DataSet GetTokenForEdit(string billingRef, int groupId)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Tokenizer_GetUpdateInfo");
            db.AddInParameter(cmd, "BillingReference", DbType.String, billingRef);
            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            db.LoadDataSet(cmd, ds, new[] { "Data", "Settings" });
            return ds;
        }
        /// <summary>
        /// Updates a stored card's expiry, active flag and description, auditing under the
        /// principal's audit name.
        /// </summary>
        public static void UpdateCard(string billingRef, int groupId, DateTime expirationDate, bool active, string updatedDesc)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Tokenizer_UpdateCard");
            db.AddInParameter(cmd, "BillingReference", DbType.String, billingRef);
            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            db.AddInParameter(cmd, "AuditName", DbType.String, currentWebUser.AuditName);
            // The expiry date and description go through the Clean helpers; the billing reference
            // is bound as given.
            db.AddInParameter(cmd, "ExpirationDate", DbType.DateTime, Utilities.CleanDateParameter(expirationDate));
            db.AddInParameter(cmd, "Active", DbType.Boolean, active);
            db.AddInParameter(cmd, "UpdatedDesc", DbType.String, Utilities.CleanStringParameter(updatedDesc));
            db.ExecuteNonQuery(cmd);
        }
        /// <summary>
        /// Same update with the audit name supplied by the caller instead of the principal.
        /// </summary>
        public static void UpdateCard(string billingRef, int groupId, DateTime expirationDate, bool active, string updatedDesc, string currentWebUserAuditName)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Tokenizer_UpdateCard");
            db.AddInParameter(cmd, "BillingReference", DbType.String, billingRef);
            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            db.AddInParameter(cmd, "AuditName", DbType.String, currentWebUserAuditName);
            db.AddInParameter(cmd, "ExpirationDate", DbType.DateTime, Utilities.CleanDateParameter(expirationDate));
            db.AddInParameter(cmd, "Active", DbType.Boolean, active);
            db.AddInParameter(cmd, "UpdatedDesc", DbType.String, Utilities.CleanStringParameter(updatedDesc));
            db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Asks the procedure whether the request key is approved and returns its Boolean output,
        /// converted with GetBool.
        /// </summary>
        public static bool IsTokenRequestValid(string key)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Tokenizer_ApprovalCheck");
            db.AddInParameter(cmd, "UniqueKey", DbType.String, key);
            db.AddOutParameter(cmd, "Result", DbType.Boolean, 1);
            db.ExecuteNonQuery(cmd);
            return Utilities.GetBool(db.GetParameterValue(cmd, "Result"));
        }

        /// <summary>
        /// Returns the tokenizer settings table, passed through EncodeText with no column
        /// exemptions.
        /// </summary>
        public static DataTable GetTokenSettings()
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Tokenizer_GetSettings");
            DataTable dt = db.ExecuteDataSet(cmd).Tables[0];
            WebUtilities.EncodeText(EmsParameters.EncodeText, dt);
            return dt;
        }

        /// <summary>
        /// Completes a tokenizer request by storing the token, card type, expiry, last four digits
        /// and notes against the key and billing reference.
        /// </summary>
        public static Boolean CompleteTokenRequest(string key, string billingReference, string token, DateTime expirationDate, string cardType, string lastFour, string notes)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Tokenizer_CompleteRequest");
            db.AddInParameter(cmd, "UniqueKey", DbType.String, key);
            db.AddInParameter(cmd, "BillingReference", DbType.String, billingReference);
            db.AddInParameter(cmd, "Token", DbType.String, Utilities.CleanStringParameter(token));
            db.AddInParameter(cmd, "CardType", DbType.String, Utilities.CleanStringParameter(cardType));
            db.AddInParameter(cmd, "CardExpDate", DbType.DateTime, Utilities.CleanDateParameter(expirationDate));
            db.AddInParameter(cmd, "LastFour", DbType.String, Utilities.CleanStringParameter(lastFour));
            db.AddInParameter(cmd, "Notes", DbType.String, Utilities.CleanStringParameter(notes));
            db.AddOutParameter(cmd, "Result", DbType.Int32, 1);
            db.ExecuteNonQuery(cmd);
            // Any positive Result counts as success. A Result of 3 gives true, while 0 or a
            // negative value gives false.
            return Utilities.GetInt(db.GetParameterValue(cmd, "Result")) > 0;
        }
        #endregion

        #region User Personalization Methods

        /// <summary>
        /// Loads personalization data for one process template. The optional arguments fall back to
        /// the principal: userId -1 means currentWebUser.UserId.
        /// </summary>
        public static DataSet GetUserPersonalizationLoadData(int processTemplateId, int userId = -1, string templateXml = "")
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("webapp_Security_UserPersonalizationLoadData");
            // An empty or null templateXml is replaced by all of the principal's templates
            // serialised with ToXml(). Passing only an explicit userId therefore still reads the
            // principal.
            db.AddInParameter(cmd, "TemplateXml", DbType.String, string.IsNullOrEmpty(templateXml) ? currentWebUser.Templates.ToXml() : templateXml);
            db.AddInParameter(cmd, "TemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, userId == -1 ? currentWebUser.UserId : userId);
            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            db.LoadDataSet(cmd, ds, new[] { "ProcessTemplates", "Favorites", "FavoriteLocations", "Buildings", "Floors", "RoomTypes" });
            var tableFieldExclusionList = new Collection<TableFieldExclusion>();
            // The Description columns of Buildings, Floors and RoomTypes are left unencoded.
            tableFieldExclusionList.Add(new TableFieldExclusion("Buildings", "Description"));
            tableFieldExclusionList.Add(new TableFieldExclusion("Floors", "Description"));
            tableFieldExclusionList.Add(new TableFieldExclusion("RoomTypes", "Description"));
            WebUtilities.EncodeText(EmsParameters.EncodeText, ds, tableFieldExclusionList);
            return ds;
        }

        /// <summary>
        /// Loads the personalization data for one template in the current thread culture as ten
        /// named tables, with -1 again meaning the principal's user.
        /// </summary>
        public static DataSet GetUserPersonalizationTemplate(int processTemplateId, int userId = -1)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_UserPersonalization_GetDataForTemplate");
            db.AddInParameter(cmd, "ProcessTemplateId", DbType.Int32, processTemplateId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, userId == -1 ? currentWebUser.UserId : userId);
            db.AddInParameter(cmd, "Culture", DbType.String, Thread.CurrentThread.CurrentCulture.Name);
            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            db.LoadDataSet(cmd, ds, new[] { "Template", "Parameters", "UserOptions", "Facilities", "Timezones", "Floors", "RoomTypes", "SetupTypes", "EventTypes", "Areas" });
            var tableFieldExclusionList = new Collection<TableFieldExclusion>();
            // One display column per lookup table is exempted from encoding; the other columns
            // follow EncodeText.
            tableFieldExclusionList.Add(new TableFieldExclusion("Facilities", "BuildingDescription"));
            tableFieldExclusionList.Add(new TableFieldExclusion("Timezones", "TimeZone"));
            tableFieldExclusionList.Add(new TableFieldExclusion("Floors", "FloorName"));
            tableFieldExclusionList.Add(new TableFieldExclusion("RoomTypes", "RoomType"));
            tableFieldExclusionList.Add(new TableFieldExclusion("SetupTypes", "SetupName"));
            tableFieldExclusionList.Add(new TableFieldExclusion("EventTypes", "Description"));
            tableFieldExclusionList.Add(new TableFieldExclusion("Areas", "Description"));
            WebUtilities.EncodeText(EmsParameters.EncodeText, ds, tableFieldExclusionList);
            return ds;
        }

        /// <summary>
        /// Calls the same procedure as UserPersonalizationGetRoomsForFilter, but binds ForViewId
        /// and Culture instead of ViewId and always uses the principal's user.
        /// </summary>
        public static DataSet GetUserPersonalizationRoomsForView(int forViewId, int buildingId, int floorId, int roomTypeId)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("webapp_UserPersonalization_GetRoomsForFilter");
            db.AddInParameter(cmd, "ForViewId", DbType.Int32, forViewId);
            db.AddInParameter(cmd, "buildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "floorId", DbType.Int32, floorId);
            db.AddInParameter(cmd, "roomTypeId", DbType.Int32, roomTypeId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            db.AddInParameter(cmd, "Culture", DbType.String, Thread.CurrentThread.CurrentCulture.Name);
            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            db.LoadDataSet(cmd, ds, new[] { "Rooms" });
            WebUtilities.EncodeText(EmsParameters.EncodeText, ds);
            return ds;
        }

        /// <summary>
        /// Saves a view description and returns a DataSet with a single table named ViewId. A
        /// userId of -1 or an empty auditName falls back to the principal.
        /// </summary>
        public static DataSet UserPersonalizationSaveView(int viewId, string description, int userId = -1, string auditName = "")
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_UserPersonalization_SaveViewDescription");
            db.AddInParameter(cmd, "ViewId", DbType.Int32, viewId);
            db.AddInParameter(cmd, "Description", DbType.String, description);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, userId == -1 ? currentWebUser.UserId : userId);
            db.AddInParameter(cmd, "auditName", DbType.String, string.IsNullOrEmpty(auditName) ? currentWebUser.AuditName : auditName);
            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            db.LoadDataSet(cmd, ds, new[] { "ViewId" });
            return ds;
        }

        /// <summary>
        /// Loads the rooms that match the building, floor and room-type filter for a view into a
        /// table named Rooms.
        /// </summary>
        public static DataSet UserPersonalizationGetRoomsForFilter(int viewId, int buildingId, int roomTypeId, int floorId, int userId = -1)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("webapp_UserPersonalization_GetRoomsForFilter");
            db.AddInParameter(cmd, "ViewId", DbType.Int32, viewId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, userId == -1 ? currentWebUser.UserId : userId);
            db.AddInParameter(cmd, "BuildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "roomTypeId", DbType.Int32, roomTypeId);
            db.AddInParameter(cmd, "floorId", DbType.Int32, floorId);
            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            db.LoadDataSet(cmd, ds, new[] { "Rooms" });
            var tableFieldExclusionList = new Collection<TableFieldExclusion>();
            WebUtilities.EncodeText(EmsParameters.EncodeText, ds, tableFieldExclusionList);
            return ds;
        }
        /// <summary>
        /// Adds a room to a view and returns the updated room list in a table named RoomsInView.
        /// </summary>
        public static DataSet UserPersonalizationAddRoomToView(int viewId, int roomId, int userId = -1)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_UserPersonalization_AddRoomToView");
            db.AddInParameter(cmd, "ViewId", DbType.Int32, viewId);
            db.AddInParameter(cmd, "roomId", DbType.Int32, roomId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, userId == -1 ? currentWebUser.UserId : userId);
            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            db.LoadDataSet(cmd, ds, new[] { "RoomsInView" });
            var tableFieldExclusionList = new Collection<TableFieldExclusion>();
            WebUtilities.EncodeText(EmsParameters.EncodeText, ds, tableFieldExclusionList);
            return ds;
        }
        /// <summary>
        /// Removes a room from a view and returns the remaining rooms as RoomsInView.
        /// </summary>
        public static DataSet UserPersonalizationRemoveRoomFromView(int viewId, int roomId, int userId = -1)
        {
            var db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_UserPersonalization_RemoveRoomFromView");
            db.AddInParameter(cmd, "ViewId", DbType.Int32, viewId);
            db.AddInParameter(cmd, "roomId", DbType.Int32, roomId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, userId == -1 ? currentWebUser.UserId : userId);
            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            db.LoadDataSet(cmd, ds, new[] { "RoomsInView" });
            var tableFieldExclusionList = new Collection<TableFieldExclusion>();
            WebUtilities.EncodeText(EmsParameters.EncodeText, ds, tableFieldExclusionList);
            return ds;
        }

        /// <summary>
        /// Forwards with updateAll false. Overload resolution decides which method runs:
        /// SaveUserPreferences(xml, 5, 7) lands here, while SaveUserPreferences(xml, 5, true) goes
        /// to the overload below.
        /// </summary>
        public static void SaveUserPreferences(string userOptionsXml, int processTemplateId, int userId)
        {
            SaveUserPreferences(userOptionsXml, processTemplateId, false, userId);
        }

        /// <summary>
        /// Saves the user-option XML for one template. When updateAll is true, that flag is passed
        /// to the procedure so it can apply the options more widely.
        /// </summary>
        public static void SaveUserPreferences(string userOptionsXml, int processTemplateId, bool updateAll, int userId = -1)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("webapp_UserPersonalization_SavePreferences");
            // -1, which is also the default, selects the principal's user.
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, userId == -1 ? currentWebUser.UserId : userId);
            db.AddInParameter(cmd, "ProcessTemplateID", DbType.Int32, processTemplateId);
            db.AddInParameter(cmd, "UserOptionXml", DbType.String, userOptionsXml);
            db.AddInParameter(cmd, "UpdateAll", DbType.Boolean, updateAll);
            db.ExecuteNonQuery(cmd);
        }
        #endregion

        #region Common Procedures

        /// <summary>
        /// Runs a query on every read, using the principal's WebTemplateId.
        /// </summary>
        public static DataTable ToolTipFields
        {
            get
            {
                return GetToolTipFields(currentWebUser.WebTemplateId);
            }
        }
        /// <summary>
        /// Loads the tooltip field list for a security template and passes it through EncodeText
        /// with no exemptions.
        /// </summary>
        public static DataTable GetToolTipFields(int webTemplateId)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Common_ToolTipFields");
            db.AddInParameter(cmd, "SecurityTemplateId", DbType.Int32, webTemplateId);
            DataTable dt = db.ExecuteDataSet(cmd).Tables[0];
            WebUtilities.EncodeText(EmsParameters.EncodeText, dt);
            return dt;
        }
        /// <summary>
        /// Returns the procedure's Password output for the email, converted to a string. The output
        /// parameter is declared with a size of 255.
        /// </summary>
        public static string GetPasswordFromEmail(string email)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Login_GetPasswordFromEmail");
            db.AddInParameter(cmd, "Email", DbType.String, email);
            db.AddOutParameter(cmd, "Password", DbType.String, 255);
            db.ExecuteNonQuery(cmd);
            return db.GetParameterValue(cmd, "Password").ToString();
        }

        /// <summary>
        /// Returns the email template table exactly as loaded, with no encoding step.
        /// </summary>
        public static DataTable GetEmailTemplates()
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("webapp_Common_GetEmailTemplates");
            return db.ExecuteDataSet(cmd).Tables[0];
        }
        #endregion

        #region Two Factor Methods

        /// <summary>
        /// Returns the first result table for the user, with no encoding step.
        /// </summary>
        public static DataTable GetTwoFactorKey(int webUserId)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("API_Mobile_Security_GetTwoFactorKey");
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            return db.ExecuteDataSet(cmd).Tables[0];
        }
        #endregion
        //END Security Methods

        private static VirtualIdentity currentWebUser
        {
            get
            {
                // The "as" cast yields null when the principal's identity is not a
                // VirtualIdentity, and any member that dereferences the result then throws a
                // NullReferenceException.
                return Thread.CurrentPrincipal.Identity as VirtualIdentity;
            }
        }
    }
}
