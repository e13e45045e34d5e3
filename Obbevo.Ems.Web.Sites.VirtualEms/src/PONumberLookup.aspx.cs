/*
 * Backs a popup page that lists the PO numbers for a group and searches for more through a client
 * callback. Page_Load sends anonymous users to the login page and reads the group id from the
 * query string. On the first request it also sets the title and help key and binds the group's PO
 * numbers. RaiseCallbackEvent uses the callback arguments that the base class parses into
 * _callbackParameters. For the lookupPONumber router it queries with the search text and _groupId,
 * binds AvailablePOs, and returns the rendered grid HTML inside a JSON object.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Resources;

using Obbevo.Core;
using Obbevo.Data;
using Obbevo.License;
using Obbevo.Web.Core;
using Obbevo.ExceptionHandling;
using Obbevo.Configuration;
using Obbevo.Security;
using Obbevo.ExceptionHandling;
using Obbevo.Web.Text;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.License;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Ems.Web.Sites.VirtualEms.Groups;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;
using Utilities = Obbevo.Web.Core.Utilities;

public partial class PONumberLookup : BasePage, ICallbackEventHandler, IPopupWindow
{
    /// <summary>
    /// Group id taken from the gId query value; while it is not positive, the first load binds the
    /// grid to null instead of querying.
    /// </summary>
    private int _groupId = 0;

    protected void Page_Load(object sender, EventArgs e)
    {
        // A user id of zero or below means nobody is logged in; the return keeps the rest of the
        // load from running after the redirect call.
        if (WebUser.UserId <= 0)
        {
            Utilities.RedirectUser(LoginUrl);
            return;
        }

        GetItemFromQueryString(ref _groupId, "gId", Request.QueryString, true);

        
        if (!Page.IsPostBack)
        {
            Page.Title = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ScreenText.LookupTitle, EmsParameters.PONumberTitle);

            // When a reservation rules template is in session, help text is tied to that
            // template's id; otherwise the plain help key is used.
            if (Session["RulesTemplate"] != null)
            {
                MakeReservationProcessTemplate template = (MakeReservationProcessTemplate)Session["RulesTemplate"];

                Master.SetDefaultHelpParentValues("VemsPONumberLookupHelp", ParentTypes.WebTemplate, template.Id);
            }
            else
            {
                SetDefaultHelpLookupKey("VemsPONumberLookupHelp");
            }

            DataTable dt = null;

            if (_groupId > 0)
            {
                dt = GroupsDatabase.PONumberLookupLoad(_groupId);
            }

            this.GroupsPoNumbers.DataSource = dt;
            this.GroupsPoNumbers.DataBind();
        }
    }

    public override void RaiseCallbackEvent(string eventArgument)
    {
        base.RaiseCallbackEvent(eventArgument);

        if (ProcessCallback)
        {
            try
            {
                string router = _callbackParameters["router"].ToString();

                if (router == "lookupPONumber")
                {
                    // The search text is read under the text box's EmsDataId, so the client must
                    // post it under that key.
                    DataTable dt = GroupsDatabase.PONumberLookup(_callbackParameters[this.searchText.EmsDataId].ToString(), _groupId);

                    this.AvailablePOs.DataSource = dt;
                    this.AvailablePOs.DataBind();

                    // Builds {"availableHtml": "<rendered grid>"} with the key and the HTML both
                    // JSON-escaped.
                    _callbackResult = "{" + Utilities.JsonString("availableHtml") + ":" + Utilities.JsonString(RenderContentsOfControl(AvailablePOs)) + "}";
                }
            }
            catch (Exception ex)
            {
                _callbackResult = HandleCallbackError(ex, _callbackParameters);
            }
        }
    }

    public BaseMasterPage Master
    {
        get { return (BaseMasterPage)this.Page.Master; }
    }
}
