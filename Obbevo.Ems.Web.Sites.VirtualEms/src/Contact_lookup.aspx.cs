/*
 * Shows the contacts of one group in a popup and lets the user change them through client
 * callbacks. The group comes from the "gId" query value, which is read on every request so that
 * callback handlers can use `_groupId`. On first load the contact grid is bound from
 * GroupsDatabase. It also reads the rules object that ClassicRequestForm keeps in session under
 * "RulesTemplate" plus the template id, if that object is present. Later callbacks are dispatched
 * on their "router" value. Each handler rebinds a grid, renders it to HTML and returns it inside a
 * JSON string in `_callbackResult`.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Groups;
using C = Obbevo.Core.Utilities;
using H = Obbevo.Web.Core.Utilities;
using Resources;
using System.Globalization;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Web.Core;

public partial class ContactLookup : Obbevo.Ems.Web.Sites.VirtualEms.BasePage, Obbevo.Ems.Web.Sites.VirtualEms.IPopupWindow
{
    /// <summary>
    /// Both ids start at -1. Page_Load fills them from the query string before any postback or
    /// callback handler runs.
    /// </summary>
    private int _groupId = -1;
    private int _processTemplateId = -1;

    public new Obbevo.Web.Core.BaseMasterPage Master
    {
        get { return (Obbevo.Web.Core.BaseMasterPage)base.Master; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // A user id of zero or less is sent to the login page before the query string is read.
        if (WebUser.UserId <= 0)
        {
            Obbevo.Web.Core.Utilities.RedirectUser(LoginUrl);
            return;
        }
        GetItemFromQueryString(ref _groupId, "gId", Request.QueryString, true);
        GetItemFromQueryString(ref _processTemplateId, "ProcessTemplateId", Request.QueryString, true);
        if (!Page.IsPostBack)
        {
            bool canSetDefaults = false;
            Page.Title = string.Format(CultureInfo.CurrentCulture, ScreenText.LookupTitle, EmsParameters.FirstContactTitle);
            // The key is built the same way ClassicRequestForm stores its rules. When the entry is
            // found, help is tied to that template and its CanSetDefaultContact decides the first
            // column; otherwise that column stays hidden.
            if (Session["RulesTemplate" + _processTemplateId] != null)
            {
                MakeReservationProcessTemplate rules = (MakeReservationProcessTemplate)Session["RulesTemplate" + _processTemplateId];
                Master.SetDefaultHelpParentValues("VemsFindContacts", Obbevo.Web.Text.ParentTypes.WebTemplate, rules.Id);
                canSetDefaults = rules.CanSetDefaultContact;
            }
            else
            {
                SetDefaultHelpLookupKey("VemsFindContacts");
            }

            CurrentContacts.DataSource = GroupsDatabase.ContactsLookupLoadData(_groupId);
            CurrentContacts.DataBind();

            // This is set after DataBind, so column 0 is visible only when the session rules allow
            // choosing a default contact.
            CurrentContacts.Columns[0].Visible = canSetDefaults;
        }
    }

    protected string GetYesNo(object isDefault)
    {
        // With writeNo false a non-default row yields a non-breaking space, so the cell stays
        // empty rather than showing "No".
        return GetYesNo(isDefault, false);
    }

    protected string GetYesNo(object isDefault, bool writeNo)
    {
        if (C.GetBool(isDefault))
            return ScreenText.Yes;

        if (!writeNo)
            return "&nbsp;";

        return ScreenText.No;
    }

    /// <summary>
    /// This gives the same 1/0 form that toggleActive compares against 1 when it reads its isActive
    /// parameter.
    /// </summary>
    protected string GetOneOrZero(object isActive)
    {
        if (C.GetBool(isActive))
            return "1";

        return "0";
    }

    public override void RaiseCallbackEvent(string eventArgument)
    {
        base.RaiseCallbackEvent(eventArgument);

        // The router is read only when the base handling sets ProcessCallback; an unknown router
        // value runs no handler.
        if (ProcessCallback)
        {
            try
            {
                String router = _callbackParameters["router"].ToString();

                switch (router)
                {
                    case "addContact":
                        addContact();
                        break;
                    case "setDefaultContact":
                        // The database call returns the group's refreshed contact table, which
                        // setContacts renders back to the client.
                        DataTable dt = GroupsDatabase.MakeContactDefaultForGroup(C.GetInt(_callbackParameters["contactId"]), _groupId);
                        setContacts(dt);
                        break;
                    case "getGroupsContaining":
                        // The search text is looked up under the search box's EmsDataId key,
                        // together with the group being edited.
                        DataTable availableGroups = GroupsDatabase.GetGroupsAvailableToBecomeContact(_callbackParameters[searchText.EmsDataId].ToString(), _groupId);
                        AvailableGroups.DataSource = availableGroups;
                        AvailableGroups.DataBind();
                        _callbackResult = "{" + H.JsonString("availableGroupsHtml") + ":" + H.JsonString(RenderContentsOfControl(AvailableGroups)) + "}";
                        break;
                    case "toggleActive":
                        toggleActive();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from a handler becomes the callback result, so the client gets an
                // error payload instead of a failed request.
                _callbackResult = HandleCallbackError(ex, _callbackParameters);
            }
        }
    }

    private void setContacts(DataTable dt)
    {
        CurrentContacts.DataSource = dt;
        CurrentContacts.DataBind();
        _callbackResult = "{" + H.JsonString("contactsOnGroupsHtml") + ":" + H.JsonString(RenderContentsOfControl(CurrentContacts)) + "}";
    }

    private void toggleActive()
    {
        string contactId = _callbackParameters["contactId"].ToString();

        // An isActive value of 1 becomes true and any other value becomes false. The returned
        // table is the group's whole contact list after the change.
        DataTable current = GroupsDatabase.ToggleContactActive(C.GetInt(contactId), C.GetInt(_callbackParameters["isActive"]) == 1, _groupId);
        // This filters the refreshed list down to the changed contact; for example, contactId "42"
        // gives the filter "ContactId = 42". Its first row supplies the id, decoded name and new
        // Active state for the reply.
        DataView dv = new DataView(current, "ContactId = " + C.GetInt(contactId), "", DataViewRowState.CurrentRows);
        buildReturnForContactAction(current, dv[0]["ContactId"].ToString(),
            System.Web.HttpUtility.HtmlDecode(dv[0]["ContactName"].ToString()),
            C.GetBool(dv[0]["Active"]));
    }

    /// <summary>
    /// The reply has four keys: the re-rendered contact grid, the active flag as "1" or "0", the
    /// contact id and the contact name. Only the last pair is passed false.
    /// </summary>
    private void buildReturnForContactAction(DataTable current, string contactId, string contactName, bool contactActive)
    {
        CurrentContacts.DataSource = current;
        CurrentContacts.DataBind();
        StringBuilder objJson = new StringBuilder();
        objJson.Append("{");
        objJson.Append(BuildJsonPair("contactsOnGroupsHtml", CurrentContacts, true));
        objJson.Append(BuildJsonPair("contactActive", contactActive ? "1" : "0", true));
        objJson.Append(BuildJsonPair("contactId", contactId, true));
        objJson.Append(BuildJsonPair("contactName", contactName, false));
        objJson.Append("}");
        _callbackResult = objJson.ToString();

    }

    private void addContact()
    {
        // The callback's "groupId" names the group to turn into a contact, while `_groupId` is the
        // group being edited. Table 1 holds the new contact's row and table 2 the refreshed
        // contact list, and the new contact is reported as active.
        DataSet ds = GroupsDatabase.MakeContactForGroup(C.GetInt(_callbackParameters["groupId"]), _groupId);
        buildReturnForContactAction(ds.Tables[2], ds.Tables[1].Rows[0]["ContactId"].ToString(),
            System.Web.HttpUtility.HtmlDecode(ds.Tables[1].Rows[0]["ContactName"].ToString()), true);
    }

    protected void CurrentContacts_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        switch (e.Row.RowType)
        {
            case DataControlRowType.DataRow:
                DataRowView rowView = e.Row.DataItem as DataRowView;
                ImageButton btn = e.Row.FindControl("setDefault") as ImageButton;
                if (btn != null)
                {
                    // The set-default button is shown only on rows whose contact is active.
                    btn.Visible = C.GetBool(rowView["Active"]);
                }
                break;
        }
    }
}
