/*
 * Turns a group's contact rows from GroupsDatabase into the shapes the booking pages use: a JSON
 * object for one contact, bound main and alternate contact dropdowns plus JSON, or a ContactsModel
 * that Json.NET serializes. Each path reads a DataSet whose first table holds contacts. Its second
 * table supplies the billing reference and PO number only when it has exactly one row. Rows are
 * patched in memory before use. A row with ContactId -1234 (the "False" row) stands in when there
 * is no default contact, and it is stripped from alternate lists. A ScreenText.None row with
 * ContactId -1 goes first wherever a choice of no contact is offered.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using Obbevo.Core;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Groups;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Newtonsoft.Json;
using Resources;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public class GroupContactHelper
    {
        #region Private Methods
        /// <summary>
        /// Read from EmsParameters on every access rather than stored in this class.
        /// </summary>
        private static string phoneLabel { get { return EmsParameters.DefaultPhoneLabel; } }
        private static string faxLabel { get { return EmsParameters.DefaultFaxLabel; } }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the configured default phone label whenever it is non-empty and the stored label
        /// only when the default is null or empty; called with EmsParameters.DefaultPhoneLabel
        /// itself, both branches give that same value.
        /// </summary>
        public static string GetPhoneLabel(string dbLabel)
        {
            if (!String.IsNullOrEmpty(phoneLabel))
            {
                return phoneLabel;
            }
            else
            {
                return dbLabel;
            }
        }
        /// <summary>
        /// Same rule as GetPhoneLabel, for the fax label: a non-empty configured default wins, and
        /// the stored label is used only otherwise.
        /// </summary>
        public static string GetFaxLabel(string dbLabel)
        {
            if (!String.IsNullOrEmpty(faxLabel))
            {
                return faxLabel;
            }
            else
            {
                return dbLabel;
            }
        }
        /// <summary>
        /// Appends the contact's fields as JSON pairs without braces, so the caller must open and
        /// close the object. Only the last pair passes false as the final argument where every
        /// other passes true, which lets this run as the tail of a longer object. altContactId is
        /// always "-1". Contact is filled only in lite mode, and only if the row's table has a
        /// Contact column; otherwise it is empty.
        /// </summary>
        public static void BuildContactDetails(DataRowView drv, StringBuilder sb, bool isLite)
        {
            sb.Append(WebUtilities.BuildJsonPair("contactId", drv["ContactId"].ToString(), true));
            sb.Append(WebUtilities.BuildJsonPair("altContactId", "-1", true));
            sb.Append(WebUtilities.BuildJsonPair("Phone", drv["Phone"].ToString(), true));
            sb.Append(WebUtilities.BuildJsonPair("PhoneLabel", GetPhoneLabel(drv["PhoneLabel"].ToString()), true));
            sb.Append(WebUtilities.BuildJsonPair("Fax", drv["Fax"].ToString(), true));
            sb.Append(WebUtilities.BuildJsonPair("FaxLabel", GetFaxLabel(drv["FaxLabel"].ToString()), true));
            sb.Append(WebUtilities.BuildJsonPair("Email", drv["EmailAddress"].ToString(), true));
            if (isLite)
                sb.Append(WebUtilities.BuildJsonPair("Contact", drv.DataView.Table.Columns.Contains("Contact") ? drv["Contact"].ToString() : "", false));
            else
                sb.Append(WebUtilities.BuildJsonPair("Contact", "", false));
        }
        /// <summary>
        /// Returns a JSON object for the first row GroupsDatabase gives for this contact and group.
        /// With no rows it builds a "False" row with ContactId -1234 and the default labels, so the
        /// client still gets the same set of keys.
        /// </summary>
        public static string GetContactDetails(int contactId, int groupId)
        {
            var dv = GroupsDatabase.GetContactsDetails(contactId, groupId).DefaultView;

            DataRowView defaultRow;
            //Add "False" row
            if (dv.Count == 0)
            {
                // Only these columns are set on the new view row; Contact is never read here
                // because BuildContactDetails runs with isLite false.
                defaultRow = dv.AddNew();
                defaultRow["ContactId"] = -1234;
                defaultRow["Phone"] = "";
                defaultRow["PhoneLabel"] = GetPhoneLabel(EmsParameters.DefaultPhoneLabel);
                defaultRow["Fax"] = "";
                defaultRow["FaxLabel"] = GetFaxLabel(EmsParameters.DefaultFaxLabel);
                defaultRow["EmailAddress"] = "";
            }
            else
            {
                defaultRow = dv[0];
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("{");

            BuildContactDetails(defaultRow, sb, false);

            sb.Append("}");

            return sb.ToString();
        }
        /// <summary>
        /// Binds the main and alternate contact dropdowns for a group and returns JSON with the
        /// billing data, both dropdowns, the default labels and the details of the contact to
        /// preselect. When an active reservation is passed, it also receives the group id, billing
        /// reference and PO number. Contact is bound before the default row is chosen and patched,
        /// so the edits to contactTable further down come after Contact.DataBind.
        /// </summary>
        public static string LoadContactsForGroup(int groupId, int processTemplateId, Obbevo.Web.Controls.DropDownWithLabel Contact, Obbevo.Web.Controls.DropDownWithLabel AltContact, Reservation activeReservation, bool isLite)
        {
            var ds = GroupsDatabase.GetContactsForGroup(groupId, processTemplateId);

            var contactTable = ds.Tables[0];

            //Main contact
            Contact.DataSource = contactTable;
            Contact.DataBind();

            // The alternate list works on a copy, so the removals and the insert below leave
            // contactTable, already bound to Contact, unchanged.
            DataTable dtAlt = contactTable.Copy();

            DataRow[] rowsToRemove = dtAlt.Select("ContactId = -1");

            // A ContactId -1 row is removed only when exactly one matches; with zero or several
            // matches the table is left as is before the None row, which also uses -1, is added.
            if (rowsToRemove.Length == 1)
            {
                dtAlt.Rows.Remove(rowsToRemove[0]);
            }

            DataRow dr = dtAlt.NewRow();
            dr["Contact"] = ScreenText.None;
            dr["ContactId"] = -1;
            dr["Phone"] = "";
            dr["PhoneLabel"] = GetPhoneLabel(EmsParameters.DefaultPhoneLabel);
            dr["Fax"] = "";
            dr["FaxLabel"] = GetFaxLabel(EmsParameters.DefaultFaxLabel);
            dr["EmailAddress"] = "";
            // Inserting at index 0 puts None first in the alternate dropdown.
            dtAlt.Rows.InsertAt(dr, 0);

            //find the temp contact and remove it from the alt contact list
            DataRow drFalse = null;
            // The loop stops at the first -1234 row, so at most one such row is removed.
            for (int i = 0; i < dtAlt.Rows.Count; i++)
            {
                if (Utilities.GetInt(dtAlt.Rows[i]["ContactId"]) == -1234)
                {
                    drFalse = dtAlt.Rows[i];
                    break;
                }
            }
            if (drFalse != null)
            {
                dtAlt.Rows.Remove(drFalse);
            }

            //Alt Contact
            AltContact.DataSource = dtAlt;
            AltContact.DataBind();

            //Default row of contact is default contact in list of contacts
            var dvContact = new DataView(contactTable, "IsDefault = 1", "", DataViewRowState.CurrentRows);
            DataRowView defaultRow;
            //Add "False" row
            if (dvContact.Count == 0)
            {
                // With no default contact, a -1234 "False" row is added through the view, so
                // SelectedValue becomes "-1234" and the detail keys still come out with empty
                // values.
                defaultRow = dvContact.AddNew();
                defaultRow["ContactId"] = -1234;
                defaultRow["Phone"] = "";
                defaultRow["PhoneLabel"] = GetPhoneLabel(EmsParameters.DefaultPhoneLabel);
                defaultRow["Fax"] = "";
                defaultRow["FaxLabel"] = GetFaxLabel(EmsParameters.DefaultFaxLabel);
                defaultRow["EmailAddress"] = "";
            }
            else
            {
                defaultRow = dvContact[0];
            }

            // In lite mode, exactly one ContactId -1 row in the contact table overrides whichever
            // default was chosen. Its phone, fax and email are copied onto defaultRow, along with
            // its LiteTempContact value (empty if that column is missing), and the id becomes 0,
            // so the dropdown selects "0". These writes change that row inside contactTable
            // itself.
            if (isLite)
            {
                var viewTemp = new DataView(contactTable, "ContactId = -1", "", DataViewRowState.CurrentRows);
                if (viewTemp != null && viewTemp.Count == 1)
                {
                    defaultRow["ContactId"] = 0;
                    defaultRow["Contact"] = viewTemp.Table.Columns.Contains("LiteTempContact") ? viewTemp[0]["LiteTempContact"] : "";
                    defaultRow["Phone"] = viewTemp[0]["Phone"].ToString();
                    defaultRow["PhoneLabel"] = GetPhoneLabel(viewTemp[0]["PhoneLabel"].ToString());
                    defaultRow["Fax"] = viewTemp[0]["Fax"].ToString();
                    defaultRow["FaxLabel"] = GetFaxLabel(viewTemp[0]["FaxLabel"].ToString());
                    defaultRow["EmailAddress"] = viewTemp[0]["EmailAddress"].ToString();
                }
            }

            //Default row of billing contacts
            string billingReference = ds.Tables[1].Rows.Count == 1 ? ds.Tables[1].Rows[0]["BillingReference"].ToString() : "";
            string poNumber = ds.Tables[1].Rows.Count == 1 ? ds.Tables[1].Rows[0]["PONumber"].ToString() : "";

            // Billing reference and PO number are empty strings unless the second table holds
            // exactly one row; they are copied onto the reservation here and also returned in the
            // JSON.
            if (activeReservation != null)
            {
                activeReservation.GroupId = groupId;
                activeReservation.BillingReference = billingReference;
                activeReservation.PONumber = poNumber;
            }

            Contact.SelectedValue = defaultRow["ContactId"].ToString();

            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            // Every pair appended here passes true, and BuildContactDetails ends the object, so
            // the contact details must be the last thing before the closing brace.
            sb.Append(WebUtilities.BuildJsonPair("success", "1", true));
            sb.Append(WebUtilities.BuildJsonPair("billingRef", billingReference, true));
            sb.Append(WebUtilities.BuildJsonPair("poNum", poNumber, true));
            // The dropdown controls themselves are passed, after both were bound above.
            sb.Append(WebUtilities.BuildJsonPair("contactHtml", Contact, true));
            sb.Append(WebUtilities.BuildJsonPair("altContactHtml", AltContact, true));
            sb.Append(WebUtilities.BuildJsonPair("defaultPhoneLabel", GetPhoneLabel(EmsParameters.DefaultPhoneLabel), true));
            sb.Append(WebUtilities.BuildJsonPair("defaultFaxLabel", GetFaxLabel(EmsParameters.DefaultFaxLabel), true));

            BuildContactDetails(defaultRow, sb, isLite);

            sb.Append("}");

            return sb.ToString();
        }
        /// <summary>
        /// Builds the view model for a group's contacts. Contacts is the group's list without the
        /// "False" row, with every phone and fax label set to the configured defaults.
        /// AlternateContacts is a copy whose rows are all non-default and which has a None entry
        /// first, marked as the default. The copy is taken before the labels are rewritten, so
        /// alternate entries keep their stored labels.
        /// </summary>
        public static ContactsModel GetContactsModelForGroup(int groupId, int processTemplateId, bool somethingInContactRequired = false)
        {
            var ds = GroupsDatabase.GetContactsForGroup(groupId, processTemplateId);

            var contactTable = ds.Tables[0];

            DataRow drFalse = null;
            for (int i = 0; i < contactTable.Rows.Count; i++)
            {
                if (Utilities.GetInt(contactTable.Rows[i]["ContactId"]) == -1234)
                {
                    drFalse = contactTable.Rows[i];
                    break;
                }
            }
            if (drFalse != null)
            {
                contactTable.Rows.Remove(drFalse);
            }

            DataTable dt2 = contactTable.Copy();

            // With no contacts left, no labels are rewritten and no None row is added, so Contacts
            // comes back empty while AlternateContacts still holds its None entry.
            if (contactTable.Rows.Count != 0)
            {
                foreach (DataRow dr in contactTable.Rows)
                {
                    dr["PhoneLabel"] = GetPhoneLabel(EmsParameters.DefaultPhoneLabel);
                    dr["FaxLabel"] = GetFaxLabel(EmsParameters.DefaultFaxLabel);
                }

                // Unless a contact is required, a None entry with ContactId -1 goes first; its
                // IsDefault stays DBNull, which the projection below maps to false.
                if (!somethingInContactRequired)
                {
                    DataRow dr = contactTable.NewRow();
                    dr["Contact"] = ScreenText.None;
                    dr["ContactId"] = -1;
                    dr["Phone"] = "";
                    dr["PhoneLabel"] = GetPhoneLabel(EmsParameters.DefaultPhoneLabel);
                    dr["Fax"] = "";
                    dr["FaxLabel"] = GetFaxLabel(EmsParameters.DefaultFaxLabel);
                    dr["EmailAddress"] = "";
                    contactTable.Rows.InsertAt(dr, 0);
                }
            }

            // Clearing IsDefault on every copied row leaves the None row inserted next as the only
            // default; e.g. a stored default contact 8 appears among the alternates with IsDefault
            // false.
            foreach (DataRow drx in dt2.Rows)
            {
                drx["IsDefault"] = 0;
            }

            DataRow dr2 = dt2.NewRow();
            dr2["Contact"] = ScreenText.None;
            dr2["ContactId"] = -1;
            dr2["Phone"] = "";
            dr2["PhoneLabel"] = GetPhoneLabel(EmsParameters.DefaultPhoneLabel);
            dr2["Fax"] = "";
            dr2["IsDefault"] = 1;
            dr2["FaxLabel"] = GetFaxLabel(EmsParameters.DefaultFaxLabel);
            dr2["EmailAddress"] = "";
            dt2.Rows.InsertAt(dr2, 0);

            string billingReference = ds.Tables[1].Rows.Count == 1 ? ds.Tables[1].Rows[0]["BillingReference"].ToString() : "";
            string poNumber = ds.Tables[1].Rows.Count == 1 ? ds.Tables[1].Rows[0]["PONumber"].ToString() : "";

            // IsDefault and Active fall back to false when DBNull; the other fields use Field<T>,
            // so ContactId must be non-null in every row or the projection throws.
            return new ContactsModel()
            {
                BillingRef = billingReference,
                PONum = poNumber,
                Contacts = contactTable.AsEnumerable().Select(g => new ContactDisplayModel()
                {
                    Id = g.Field<int>("ContactId"),
                    Name = g.Field<string>("Contact"),
                    PhoneOne = g.Field<string>("Phone"),
                    PhoneTwo = g.Field<string>("Fax"),
                    Email = g.Field<string>("EmailAddress"),
                    IsDefault = g["IsDefault"] != DBNull.Value ? Utilities.GetBool(g["IsDefault"]) : false,
                    PhoneOneLabel = g.Field<string>("PhoneLabel"),
                    PhoneTwoLabel = g.Field<string>("FaxLabel"),
                    IsActive = g["Active"] != DBNull.Value ? Utilities.GetBool(g["Active"]) : false,
                }).ToList(),
                AlternateContacts = dt2.AsEnumerable().Select(g => new ContactDisplayModel()
                {
                    Id = g.Field<int>("ContactId"),
                    Name = g.Field<string>("Contact"),
                    PhoneOne = g.Field<string>("Phone"),
                    PhoneTwo = g.Field<string>("Fax"),
                    Email = g.Field<string>("EmailAddress"),
                    IsDefault = g["IsDefault"] != DBNull.Value ? Utilities.GetBool(g["IsDefault"]) : false,
                    PhoneOneLabel = g.Field<string>("PhoneLabel"),
                    PhoneTwoLabel = g.Field<string>("FaxLabel"),
                    IsActive = g["Active"] != DBNull.Value ? Utilities.GetBool(g["Active"]) : false,
                }).ToList(),
            };
        }
        /// <summary>
        /// Same data as GetContactsModelForGroup, serialized with Json.NET's SerializeObject
        /// without extra settings.
        /// </summary>
        public static string GetContactsForGroup(int groupId, int processTemplateId, bool somethingInContactRequired = false)
        {
            var model = GetContactsModelForGroup(groupId, processTemplateId, somethingInContactRequired);
            return JsonConvert.SerializeObject(model);
        }
        #endregion
    }
}
