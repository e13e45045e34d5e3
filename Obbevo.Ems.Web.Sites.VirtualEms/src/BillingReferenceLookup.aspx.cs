/*
 * Popup page that looks up billing references for the group given by "gId". On first load it
 * requires a signed-in user (UserId above 0), picks the help source and binds the group's current
 * references. Searches arrive as callbacks with router "lookupBillingReference". These bind the
 * matches into a second grid and return that grid's rendered HTML as JSON.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using System.Globalization;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Groups;
using Obbevo.Ems.Web.Sites.VirtualEms.Controls;
using Obbevo.Web.Controls;
using Obbevo.Web.Text;
using Newtonsoft.Json;
using Resources;

public partial class BillingReferenceLookup : BasePage, System.Web.UI.ICallbackEventHandler, IPopupWindow
{
    protected ObbevoGridView GroupsBillingReferences;
    protected TextBoxWithLabel searchText;
    protected ImageButton searchForGroup;
    protected ObbevoGridView AvailableBillingRefs;

    /// <summary>
    /// Read on every request, including callbacks, because the search needs it as well as the first
    /// load.
    /// </summary>
    private int _groupId;

    protected void Page_Load(object sender, EventArgs e)
    {
        GetItemFromQueryString<int>(ref _groupId, "gId", Request.QueryString, true);

        if (!Page.IsPostBack)
        {
            Page.Title = String.Format(CultureInfo.CurrentCulture, ScreenText.LookupTitle, EmsParameters.BillingReferenceTitleSingular);
            if (WebUser.UserId <= 0)
            {
                Obbevo.Web.Core.Utilities.RedirectToExpectedError("NoAccessToItem");
                return;
            }

            // With a template in session, help is tied to that template's id; otherwise the page's
            // default help key is used.
            if (Session["RulesTemplate"] != null)
            {
                // get the process template, and set the help information accordingly.
                MakeReservationProcessTemplate mrt = (MakeReservationProcessTemplate)Session["RulesTemplate"];
                Master.SetDefaultHelpParentValues("VemsBillingReferenceLookupHelp", ParentTypes.WebTemplate, mrt.Id);
            }
            else
            {
                SetDefaultHelpLookupKey("VemsBillingReferenceLookupHelp");
            }


            // With no group id, null is bound and the grid shows no rows.
            DataTable data = null;
            if (_groupId > 0)
            {
                data = Obbevo.Ems.Web.Sites.VirtualEms.Groups.GroupsDatabase.BillingReferenceLookupLoad(_groupId);
            }
            this.GroupsBillingReferences.DataSource = data;
            this.GroupsBillingReferences.DataBind();
        }
    }

    public Obbevo.Web.Core.BaseMasterPage Master
    {
        get { return (Obbevo.Web.Core.BaseMasterPage)Page.Master; }
    }

    public override void RaiseCallbackEvent(string eventArgument)
    {
        base.RaiseCallbackEvent(eventArgument);
        if (base.ProcessCallback)
        {
            try
            {
                string router = _callbackParameters["router"].ToString();
                switch (router)
                {
                    case "lookupBillingReference":
                        // The search text arrives in the callback parameters under the text box's
                        // EmsDataId.
                        DataTable availableBillingReferences = GroupsDatabase.BillingReferenceLookup(_callbackParameters[searchText.EmsDataId].ToString(), _groupId);
                        AvailableBillingRefs.DataSource = availableBillingReferences;
                        AvailableBillingRefs.DataBind();

                        // Produces {"availableHtml": "<rendered grid>"}, with both parts escaped
                        // by JsonString.
                        this._callbackResult = "{" + Obbevo.Web.Core.Utilities.JsonString("availableHtml") + ":" + Obbevo.Web.Core.Utilities.JsonString(RenderContentsOfControl(AvailableBillingRefs)) + "}";
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure becomes the callback result returned by HandleCallbackError.
                this._callbackResult = HandleCallbackError(ex, _callbackParameters);
            }
        }
    }
}
