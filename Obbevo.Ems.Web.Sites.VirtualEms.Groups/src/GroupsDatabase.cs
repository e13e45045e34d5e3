/*
 * Wraps the stored procedures behind group lookup, group-to-user links, contacts, billing
 * references, PO numbers and group check-in as static methods. Each method builds a fresh Database
 * from the configured connection name, adds named input parameters to a stored-procedure command,
 * executes it, and returns a DataSet, a DataTable or a bool. Most tabular results pass through
 * Utilities.EncodeText, switched by EmsParameters.EncodeText, some with table/column exclusions.
 * Many methods come in pairs: a short overload reads the user id, audit name or today's date from
 * the thread's VirtualIdentity and forwards to a longer overload that takes them explicitly. No
 * state is kept between calls apart from that identity and the configuration.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Groups
{
    using System;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Data.Common;
    using System.Threading;
    using Core.Configuration;
    using Data;
    using Ems.Configuration;
    using Security;
    using Obbevo.Web.Core;

    /// <summary>
    /// Contains the database methods for Locate Group
    /// </summary>
    public class GroupsDatabase
    {

        /// <summary>
        /// Gets the database.
        /// </summary>
        /// <value>The database.</value>
        static Database getDb { get { return DatabaseFactory.CreateDatabase(Defaults.ConnectionName); } }

        /// <summary>
        /// Gets the current web user.
        /// </summary>
        /// <value>The current web user.</value>
        private static Ems.Web.Sites.VirtualEms.Security.VirtualIdentity currentWebUser
        {
            // The as cast yields null when the thread principal's identity is not a
            // VirtualIdentity. Every overload that reads UserId, AuditName or TodayForUser from
            // this property then throws NullReferenceException, so those overloads must run on a
            // thread whose principal carries that identity type.
            get { return Thread.CurrentPrincipal.Identity as Ems.Web.Sites.VirtualEms.Security.VirtualIdentity; }
        }

        /// <summary>
        /// The caller supplies the user id and the user's today, so this method does not depend on
        /// a VirtualIdentity being set on the thread.
        /// </summary>
        public static DataSet LocateGroup(string groupName, int webUserId, DateTime webUserTodayForUser)
        {
            // getDb calls DatabaseFactory.CreateDatabase with Defaults.ConnectionName on each
            // access. Every method here reads it once into a local and uses that one instance both
            // to build and to run its command.
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_LocateGroup_GetGroups");

            db.AddInParameter(cmd, "GroupName", DbType.String, groupName);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.AddInParameter(cmd, "Today", DbType.DateTime, webUserTodayForUser);

            // Every result set the procedure yields is kept in the returned DataSet, not just the
            // first.
            var dataSet = db.ExecuteDataSet(cmd);
            // No table/column pair is excluded here; the empty collection is passed only to
            // satisfy the DataSet overload of EncodeText.
            var fieldsToNotEncode = new Collection<TableFieldExclusion>();
            Utilities.EncodeText(EmsParameters.EncodeText, dataSet, fieldsToNotEncode);

            return dataSet;
        }

        /// <summary>
        /// Returns a DataTable containing a list of groups with the CheckedStatus field set according to if that item was checked or not
        /// </summary>
        /// <returns></returns>
        public static DataTable GetGroupsAvailableToAddForWebUser(string searchText)
        {
            // Forwards with the current identity's UserId; see currentWebUser for the precondition
            // on the thread principal.
            return GetGroupsAvailableToAddForWebUser(searchText, currentWebUser.UserId);
        }

        public static DataTable GetGroupsAvailableToAddForWebUser(string searchText, int webUserId)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_GroupLookup_GetAvailableGroups");

            db.AddInParameter(cmd, "searchText", DbType.String, searchText);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);

            // Only the first result set is returned. Tables[0] throws IndexOutOfRangeException if
            // the procedure produced no result set.
            var results = db.ExecuteDataSet(cmd).Tables[0];
            // This EncodeText overload takes a single DataTable and no exclusion list, so no
            // column is singled out.
            Utilities.EncodeText(EmsParameters.EncodeText, results);

            return results;            
        }

        /// <summary>
        /// Returns a datatable of groups that the web user can book for and has the codes etc for that group
        /// </summary>
        /// <returns></returns>
        public static DataTable GetGroupsWebUserCanBookFor(int processTemplateId)
        {
            // Forwards with the current identity's UserId.
            return GetGroupsWebUserCanBookFor(processTemplateId, currentWebUser.UserId);
        }

        public static DataTable GetGroupsWebUserCanBookFor(int processTemplateId, int webUserId)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("webapp_Common_GetGroupsWebUserCanBookFor");

            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            // IncludeEmpty is fixed at false, and callers cannot change it through either
            // overload.
            db.AddInParameter(cmd, "IncludeEmpty", DbType.Boolean, false);
            db.AddInParameter(cmd, "ProcessTemplateId", DbType.Int32, processTemplateId);

            var results = db.ExecuteDataSet(cmd).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, results);

            return results;
        }

        public static DataTable AddGroupToUser(int groupId, int processTemplateId)
        {
            // Forwards with the current identity's UserId.
            return AddGroupToUser(groupId, processTemplateId, currentWebUser.UserId);
        }

        public static DataTable AddGroupToUser(int groupId, int processTemplateId, int webUserId)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_GroupLookup_AddGroupToUser");

            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.AddInParameter(cmd, "ProcessTemplateId", DbType.Int32, processTemplateId);

            // Returns the first result set the procedure yields after the add, encoded the same
            // way as the lookup methods.
            var results = db.ExecuteDataSet(cmd).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, results);
            return results;
        }

        /// <summary>
        /// Unlike its neighbours, this method takes no user id. It returns the table exactly as
        /// read, without passing it through EncodeText.
        /// </summary>
        public static DataTable GenerateCustomLinkGetGroups(string searchFor)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_CustomLinkGenerator_GetGroups");

            db.AddInParameter(cmd, "SearchFor", DbType.String, searchFor);

            return db.ExecuteDataSet(cmd).Tables[0];
        }

        public static DataTable RemoveGroupToUser(int groupId, int processTemplateId)
        {
            // Forwards with the current identity's UserId to the overload that calls
            // vems_GroupLookup_RemoveGroupFromUser.
            return RemoveGroupToUser(groupId, processTemplateId, currentWebUser.UserId);
        }

        public static DataTable RemoveGroupToUser(int groupId, int processTemplateId, int webUserId)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_GroupLookup_RemoveGroupFromUser");

            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.AddInParameter(cmd, "ProcessTemplateId", DbType.Int32, processTemplateId);

            var results = db.ExecuteDataSet(cmd).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, results);
            return results;            
        }

        public static DataSet GetContactsForGroup(int groupId, int processTemplateId)
        {

            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Common_GetContactsForGroup");
            
            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            db.AddInParameter(cmd, "ProcessTemplateId", DbType.Int32, processTemplateId);

            DataSet results = new DataSet();
            // LoadDataSet maps result sets to table names by position: the first goes into
            // ContactDetails and the second into BillingInfo. The exclusions below refer to these
            // names, so a change to either list must be matched in the other.
            db.LoadDataSet(cmd, results,new string[] { "ContactDetails", "BillingInfo" });

            // Contact, Phone, Fax and EmailAddress in ContactDetails, and BillingReference and
            // PONumber in BillingInfo, are passed as exclusions to EncodeText. Every other column
            // gets the default handling.
            var fieldsToNotEncode = new Collection<TableFieldExclusion>();
            fieldsToNotEncode.Add(new TableFieldExclusion("ContactDetails", "Contact"));
            fieldsToNotEncode.Add(new TableFieldExclusion("ContactDetails", "Phone"));
            fieldsToNotEncode.Add(new TableFieldExclusion("ContactDetails", "Fax"));
            fieldsToNotEncode.Add(new TableFieldExclusion("ContactDetails", "EmailAddress"));
            fieldsToNotEncode.Add(new TableFieldExclusion("BillingInfo", "BillingReference"));
            fieldsToNotEncode.Add(new TableFieldExclusion("BillingInfo", "PONumber"));
            Utilities.EncodeText(EmsParameters.EncodeText, results, fieldsToNotEncode);
            
            return results;
        }

        /// <summary>
        /// Gets the contact details.
        /// </summary>
        /// <param name="contactId">The contact id.</param>
        /// <returns></returns>
        public static DataTable GetContactsDetails(int contactId, int groupId)
        {
            
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Common_GetContactDetails");
            
            db.AddInParameter(cmd, "ContactId",DbType.Int32, contactId);
            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            
            // ExecuteDataSet leaves the adapter's default name "Table" on the first table. That is
            // why the exclusions below use "Table" rather than a descriptive name; renaming the
            // table would detach them.
            DataTable results = db.ExecuteDataSet(cmd).Tables[0];
            var fieldsToNotEncode = new Collection<TableFieldExclusion>();
            fieldsToNotEncode.Add(new TableFieldExclusion("Table", "Contact"));
            fieldsToNotEncode.Add(new TableFieldExclusion("Table", "Phone"));
            fieldsToNotEncode.Add(new TableFieldExclusion("Table", "Fax"));
            fieldsToNotEncode.Add(new TableFieldExclusion("Table", "EmailAddress"));
            
            // The same four contact columns excluded in GetContactsForGroup are excluded here.
            Utilities.EncodeText(EmsParameters.EncodeText, results, fieldsToNotEncode);

            return results;
        }

        /// <summary>
        /// Contacts the lookup_ load data.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        /// <returns></returns>
        public static DataTable ContactsLookupLoadData(int groupId)
        {
            // Loads the contact lookup rows for one group through a webapp_ procedure; only the
            // first result set is returned.
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("webapp_ContactLookup_LoadData");
            
            db.AddInParameter(cmd, "GroupId",DbType.Int32, groupId);
            
            var results = db.ExecuteDataSet(cmd).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, results);
            return results;
        }

        /// <summary>
        /// Gets the groups available to become contact.
        /// </summary>
        /// <param name="searchText">The search text.</param>
        /// <param name="groupId">The group id.</param>
        /// <returns></returns>
        public static DataTable GetGroupsAvailableToBecomeContact(string searchText, int groupId)
        {
            
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_ContactLookup_GetGroupsContainingText");

            // searchText is sent as GroupName, alongside the id of the group the contact is being
            // chosen for.
            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            db.AddInParameter(cmd, "GroupName", DbType.String, searchText);

            var results = db.ExecuteDataSet(cmd).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, results);
            
            return results;
            
        }

        /// <summary>
        /// Makes the contact for group.
        /// </summary>
        /// <param name="groupToMakeContactId">The group to make contact id.</param>
        /// <param name="makeForGroupId">The make for group id.</param>
        /// <returns></returns>
        public static DataSet MakeContactForGroup(int groupToMakeContactId, int makeForGroupId)
        {
            // Passes the identity's AuditName, not its UserId; the procedure receives it as
            // WebUserName.
            return MakeContactForGroup(groupToMakeContactId, makeForGroupId, currentWebUser.AuditName);
        }

        public static DataSet MakeContactForGroup(int groupToMakeContactId, int makeForGroupId, string webUserAuditName)
        {
            
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_ContactLookup_AddContactToGroup");

            db.AddInParameter(cmd, "GroupToMakeContactId", DbType.Int32, groupToMakeContactId);
            db.AddInParameter(cmd, "MakeForGroupId", DbType.Int32, makeForGroupId);
            db.AddInParameter(cmd, "WebUserName", DbType.String, webUserAuditName);
            
            // As with LocateGroup, the whole DataSet is encoded and returned, with no exclusions.
            var results = db.ExecuteDataSet(cmd);
            Utilities.EncodeText(EmsParameters.EncodeText, results);
            
            return results;
        }

        /// <summary>
        /// Makes the contact default for group.
        /// </summary>
        /// <param name="contactId">The contact id.</param>
        /// <param name="groupId">The group id.</param>
        /// <returns></returns>
        public static DataTable MakeContactDefaultForGroup(int contactId, int groupId)
        {
            // Forwards with the current identity's AuditName.
            return MakeContactDefaultForGroup(contactId, groupId, currentWebUser.AuditName);
        }

        public static DataTable MakeContactDefaultForGroup(int contactId, int groupId, string webUserAuditName)
        {
            
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_ContactLookup_MakeContactDefault");
            
            db.AddInParameter(cmd, "ContactId", DbType.Int32, contactId);
            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            // The audit name is sent as AuditName here, while MakeContactForGroup sends it as
            // WebUserName.
            db.AddInParameter(cmd, "AuditName", DbType.String, webUserAuditName);

            var results = db.ExecuteDataSet(cmd).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, results);
            return results;
        }

        /// <summary>
        /// Toggles the contact active.
        /// </summary>
        /// <param name="contactId">The contact id.</param>
        /// <param name="isActive">if set to <c>true</c> [is active].</param>
        /// <param name="groupId">The group id.</param>
        /// <returns></returns>
        public static DataTable ToggleContactActive(int contactId, bool isActive, int groupId)
        {
            // Forwards with the current identity's AuditName.
            return ToggleContactActive(contactId, isActive, groupId, currentWebUser.AuditName);
        }

        public static DataTable ToggleContactActive(int contactId, bool isActive, int groupId, string webUserAuditName)
        {
            
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_ContactLookup_ToggleActive");

            db.AddInParameter(cmd, "ContactId", DbType.Int32, contactId);
            // isActive is passed through as given. The new state is chosen by the caller and is
            // not flipped in this method.
            db.AddInParameter(cmd, "IsActive", DbType.Boolean, isActive);
            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            db.AddInParameter(cmd, "AuditName", DbType.String, webUserAuditName);

            var results = db.ExecuteDataSet(cmd).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, results);
            
            return results;
            
        }

        /// <summary>
        /// Billings the reference lookup.
        /// </summary>
        /// <param name="billingReference">The billing reference.</param>
        /// <param name="groupId">The group id.</param>
        /// <returns></returns>
        public static DataTable BillingReferenceLookup(string billingReference, int groupId)
        {
            // This search variant takes a reference string, while BillingReferenceLookupLoad below
            // takes only the group. Both send the id as groupID.
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Common_BillingReferenceLookup");
            
            db.AddInParameter(cmd, "BillingReference", DbType.String, billingReference);
            db.AddInParameter(cmd, "groupID", DbType.Int32, groupId);

            var results = db.ExecuteDataSet(cmd).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, results);
            return results;
        }

        /// <summary>
        /// Billings the reference lookup load.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        /// <returns></returns>
        public static DataTable BillingReferenceLookupLoad(int groupId)
        {
            
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_BillingReferenceLookup_Load");
            
            // Same parameter name, groupID, as the search variant; no search text is sent.
            db.AddInParameter(cmd, "groupID", DbType.Int32, groupId);

            var results = db.ExecuteDataSet(cmd).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, results);
            return results;
        }

        /// <summary>
        /// Pos the number lookup.
        /// </summary>
        /// <param name="poNumber">The po number.</param>
        /// <param name="groupId">The group id.</param>
        /// <returns></returns>
        public static DataTable PONumberLookup(string poNumber, int groupId)
        {
            // Mirrors BillingReferenceLookup for PO numbers, with the id sent as groupID.
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_Common_PONumberLookup");

            db.AddInParameter(cmd, "PONumber", DbType.String, poNumber);
            db.AddInParameter(cmd, "groupID", DbType.Int32, groupId);

            var results = db.ExecuteDataSet(cmd).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, results);
            return results;
        }

        /// <summary>
        /// Pos the number lookup load.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        /// <returns></returns>
        public static DataTable PONumberLookupLoad(int groupId)
        {
            
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_PONumberLookup_Load");
            
            // Mirrors BillingReferenceLookupLoad for PO numbers; only the group id is sent.
            db.AddInParameter(cmd, "groupID", DbType.Int32, groupId);
            var results = db.ExecuteDataSet(cmd).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, results);
            return results;

        }

        public static bool IsBillingReferenceValidForBooking(string billingReference, int bookingId)
        {

            Database db = getDb;
            // The procedure name is written as a bracketed identifier, while the two group-level
            // checks further down use unbracketed names.
            DbCommand cmd = db.GetStoredProcCommand("[vems_AddServices_BillingReferenceValid]");
            
            db.AddInParameter(cmd, "BillingReference", DbType.String, billingReference);
            db.AddInParameter(cmd, "BookingID", DbType.Int32, bookingId);

            // Reads RecordExists from the first row of the first result set and converts it with
            // Core.Utilities.GetBool. An empty result throws on Rows[0], so the procedure must
            // return at least one row.
            return Core.Utilities.GetBool(db.ExecuteDataSet(cmd).Tables[0].Rows[0]["RecordExists"]);
        }

        /// <summary>
        /// Determines if the pO number is valid for booking.
        /// </summary>
        /// <param name="poNumber">PO number</param>
        /// <param name="bookingId">The booking id.</param>
        /// <returns></returns>
        public static bool IsPONumberValidForBooking(string poNumber, int bookingId)
        {

            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("[vems_AddServices_PONumberValid]");      
            
            db.AddInParameter(cmd, "PONumber", DbType.String, poNumber);
            db.AddInParameter(cmd, "BookingID", DbType.Int32, bookingId);

            // Same single-row RecordExists contract as IsBillingReferenceValidForBooking, checked
            // against a booking rather than a group.
            return Core.Utilities.GetBool(db.ExecuteDataSet(cmd).Tables[0].Rows[0]["RecordExists"]);
        }

        /// <summary>
        /// Determines if the billing reference is valid for the group id.
        /// </summary>
        /// <param name="billingReference">The billing reference.</param>
        /// <param name="groupId">The group id.</param>
        /// <returns></returns>
        public static bool IsBillingRefernceValid(string billingReference, int groupId)
        {
            
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("ems_RES_BillingReference_Exists");
            
            db.AddInParameter(cmd, "BillingReference", DbType.String, billingReference);
            db.AddInParameter(cmd, "GroupID", DbType.Int32, groupId);

            // Checks against a group through an ems_RES_ procedure rather than a booking. The same
            // single-row RecordExists contract applies, and an empty result throws.
            return Core.Utilities.GetBool(db.ExecuteDataSet(cmd).Tables[0].Rows[0]["RecordExists"]);
        }

        /// <summary>
        /// Determines if the PO number valid for the group id.
        /// </summary>
        /// <param name="poNumber">The po number.</param>
        /// <param name="groupId">The group id.</param>
        /// <returns></returns>
        public static bool IsPONumberValid(string poNumber, int groupId)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("ems_RES_PONumber_Exists");

            db.AddInParameter(cmd, "PONumber", DbType.String, poNumber);
            db.AddInParameter(cmd, "GroupID", DbType.Int32, groupId);

            // Same RecordExists read as IsBillingRefernceValid, for a PO number within a group.
            return Core.Utilities.GetBool(db.ExecuteDataSet(cmd).Tables[0].Rows[0]["RecordExists"]);
        }

        /// <summary>
        /// Gets the bookings for group.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        /// <param name="webUserId">The web user id.</param>
        /// <param name="localizedTodayForUserDate">The localized today for user date.</param>
        /// <returns></returns>
        public static DataSet GetBookingsForGroup(int groupId, int webUserId, DateTime localizedTodayForUserDate)
        {
            // The caller supplies the user and the localized date, so no VirtualIdentity is needed
            // on the thread.
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_LocateGroup_GetBookingsForGroup");
            
            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webUserId);
            db.AddInParameter(cmd, "Today", DbType.DateTime, localizedTodayForUserDate);

            
            // All result sets are returned and encoded together, with no exclusions.
            var dataSet = db.ExecuteDataSet(cmd);
            Utilities.EncodeText(EmsParameters.EncodeText, dataSet);
            return dataSet;
        }

        /// <summary>
        /// Groups the checkin_ load data.
        /// </summary>
        /// <returns></returns>
        public static DataSet GroupCheckinLoadData()
        {
            
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_GroupCheckin_LoadData");

            // No overload takes these values explicitly, so this method always needs a
            // VirtualIdentity on the thread. currentWebUser is evaluated twice, once for each
            // parameter.
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            db.AddInParameter(cmd, "Today", DbType.DateTime, currentWebUser.TodayForUser);

            
            var data = db.ExecuteDataSet(cmd);
            Utilities.EncodeText(EmsParameters.EncodeText, data);
            return data;
        }

        /// <summary>
        /// Toggles the checkin for group.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        /// <param name="buildingId">The building id.</param>
        /// <param name="bookingId">The booking id.</param>
        /// <returns></returns>
        public static DataTable ToggleCheckinForGroup(int groupId, int buildingId, int bookingId)
        {
            // Reads TodayForUser, UserId and AuditName from the current identity. The six-argument
            // overload below runs the same procedure with those values passed in.
            Database db = getDb;

            DbCommand cmd = db.GetStoredProcCommand("vems_LocateGroup_ToggleCheckin");

            
            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            db.AddInParameter(cmd, "BuildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);
            
            db.AddInParameter(cmd, "TodayForUser", DbType.DateTime, currentWebUser.TodayForUser);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, currentWebUser.UserId);
            db.AddInParameter(cmd, "AuditName", DbType.String, currentWebUser.AuditName);
            
            var dataSet = db.ExecuteDataSet(cmd).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, dataSet);
            return dataSet;

        }

        /// <summary>
        /// Runs the same procedure with the same six parameters as the three-argument overload.
        /// Here the user's id, audit name and date come from the caller, so it can run without a
        /// VirtualIdentity on the thread.
        /// </summary>
        public static DataTable ToggleCheckinForGroup(int webuserId, string webuserAuditName, DateTime webuserTodayForUser, int groupId, int buildingId, int bookingId)
        {
            Database db = getDb;
            DbCommand cmd = db.GetStoredProcCommand("vems_LocateGroup_ToggleCheckin");
            
            db.AddInParameter(cmd, "GroupId", DbType.Int32, groupId);
            db.AddInParameter(cmd, "BuildingId", DbType.Int32, buildingId);
            db.AddInParameter(cmd, "BookingId", DbType.Int32, bookingId);

            db.AddInParameter(cmd, "TodayForUser", DbType.DateTime, webuserTodayForUser);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, webuserId);
            db.AddInParameter(cmd, "AuditName", DbType.String, webuserAuditName);

            // As in the other overload, only the first result set is returned and encoded.
            var dataSet = db.ExecuteDataSet(cmd).Tables[0];
            Utilities.EncodeText(EmsParameters.EncodeText, dataSet);
            return dataSet;
        }
    }
}
