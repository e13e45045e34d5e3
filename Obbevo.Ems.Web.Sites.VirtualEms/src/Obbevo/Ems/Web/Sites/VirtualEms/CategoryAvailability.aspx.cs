/*
 * Lists the service categories available to a process template, with each category's ordering
 * cutoff and the buildings it is offered in. Page_Load sends users without an id to login and
 * unlicensed sites to an error page. It loads categories and category-building rows in one data
 * set, keeps the building table in _categoryBuildings and binds the categories to the repeater.
 * CategoriesRepeater_ItemDataBound then runs for each category row and filters _categoryBuildings
 * to that category for its nested repeater. For that reason the field must be set before DataBind.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Data;
using System.Web.UI.WebControls;
using AutoMapper;
using Obbevo.Security;
using Obbevo.Web.Core;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Ems.Web.Sites.VirtualEms.Personalization;
using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.WebText;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.License;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Resources;
using Obbevo.ExceptionHandling;
using Newtonsoft.Json;
using System.Web.Security;
using Obbevo.Ems.Categories;
using Obbevo.Web.Text;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
  public class CategoryAvailability : BasePage, IPopupWindow
  {
    private int _processTemplateId = -1;
    private int _reservationId = -1;
    /// <summary>
    /// Rows linking categories to buildings, filtered per category during item binding; still null
    /// when the load stops early.
    /// </summary>
    private DataTable _categoryBuildings;
    protected Label NoResultsLabel;
    protected Repeater CategoriesRepeater;
    #region Control Events and Overrides

    #region Page Level Events

    protected void Page_Load(object sender, EventArgs e)
    {
      // A user id of 0 or below is sent to the login page before anything is loaded.
      if (WebUser.UserId <= 0)
      {
        Utilities.RedirectUser(LoginUrl);
        return;
      }
      if (!License.HasResourcesLicense)
      {
        Utilities.RedirectToExpectedError("NoLicense");
        return;
      }
      NameValueCollection queryString = Utilities.DecryptedQueryString;
      GetItemFromQueryString(ref _processTemplateId, "ProcessTemplateId", queryString, true);
      GetItemFromQueryString(ref _reservationId, "ReservationId", queryString, false);

      Master.SetDefaultHelpParentValues("VemsCategoryAvailabilityHelp", ParentTypes.Building |
        ParentTypes.Room, _processTemplateId);
      DataSet data = ServiceOrdersDatabase.CategoryAvailabilityLoadData(_processTemplateId, _reservationId);
      
      // The no-results message appears only when both tables are empty; with buildings but no
      // categories, the repeater binds an empty table instead.
      if (data.Tables["AvailableToBuildings"].Rows.Count == 0
        && data.Tables["Categories"].Rows.Count == 0)
      {
        NoResultsLabel.Text = Messages.NoCategoriesAvailableForThisLocation;
        return;
      }
      // This must be assigned before DataBind, because item binding reads it for every category.
      _categoryBuildings = data.Tables["AvailableToBuildings"];
      CategoriesRepeater.DataSource = data.Tables["Categories"];
      CategoriesRepeater.DataBind();
    }

    #endregion Page Level Events

    #endregion Control Events and Overrides

    #region Private Methods

    protected string GetAvailableToBuildingsText()
    {
      // Fills the screen text's placeholder with the configured plural building title.
      return Obbevo.Core.Utilities.SafeStringFormat(ScreenText.AvailableToBuildings, EmsParameters.BuildingTitlePlural);
    }

    protected void CategoriesRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
      // Header, footer and separator items carry no data row and are skipped.
      if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
      {
        DataRowView dataItem = e.Item.DataItem as DataRowView;
        string categoryId = dataItem["Id"].ToString();
        bool useCutoff = Obbevo.Core.Utilities.GetBool(dataItem["UseCutoff"]);
        string cutoff = "";
        // Categories with UseCutoff show a clock time and a day count; others show only an hours
        // count taken from CutoffHours.
        if (useCutoff)
        {
          DateTime cutoffTime = Obbevo.Core.Utilities.GetDate(dataItem["CutoffTime"]);
          cutoff = Obbevo.Core.Utilities.SafeStringFormat(ScreenText.CutoffTime, cutoffTime, dataItem["CutoffDays"]);
        }
        else
        {
          cutoff = Obbevo.Core.Utilities.SafeStringFormat(ScreenText.CutoffHours, dataItem["CutoffHours"]);
        }

        // bind the sub list
        DataView availableRooms = new DataView(_categoryBuildings, "CategoryId = " + categoryId, "", DataViewRowState.CurrentRows);

        Literal timeRestriction = e.Item.FindControl("TimeRestriction") as Literal;
        // Each control is looked up as optional in the item template, and a missing one is simply
        // skipped.
        if (timeRestriction != null)
        {
          timeRestriction.Text = cutoff;
        }

        Repeater buildingsRepeater = e.Item.FindControl("BuildingsRepeater") as Repeater;
        if (buildingsRepeater != null)
        {
          buildingsRepeater.DataSource = availableRooms;
          buildingsRepeater.DataBind();
        }

        LinkButton availableLink = e.Item.FindControl("AvailableToBuildings") as LinkButton;
        if (availableLink != null)
        {
          // The client function receives the category id. Returning its result lets a false value
          // cancel the link's postback.
          availableLink.OnClientClick = "return showBuildings(" + categoryId + ");";
        }
      }
    }
    #endregion Private Methods
    #region Public Properties

    /// <summary>
    /// Typed access to the master page; the cast throws under a master of another type.
    /// </summary>
    public new BaseMasterPage Master
    {
      get { return (BaseMasterPage)base.Master; }
    }
    #endregion Public Properties
  }
}
