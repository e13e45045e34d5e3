/*
 * Code-behind for a user control that binds nested repeaters. Each service order detail row binds
 * its resource groups into rprItems, and each resource group row binds its resource items into the
 * ri repeater. A row shows an edit link that calls the client editSod function only when editing
 * is allowed and there is at least one resource group; otherwise a plain label is shown.
 */
using System;
using Obbevo.Core;
using Obbevo.ExceptionHandling.Loggers;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Categories;
using Obbevo.Ems.Web.Sites.VirtualEms.Controls;
using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
using System.Globalization;
using Obbevo.Providers.ServiceOrders;

public partial class ASExistingSodITemplate : System.Web.UI.UserControl
{
    /// <summary>
    /// Stays -1 until a caller sets RatePlanId; the setter stores any value with no range check.
    /// </summary>
    private int _ratePlanId = -1;

    protected void Page_Load(object sender, EventArgs e)
    {
    }

    public int RatePlanId
    {
        set { _ratePlanId = value; }
        get { return _ratePlanId; }
    }

    /// <summary>
    /// Header, footer and separator rows have no data item, so only item and alternating rows are
    /// bound; each of those rows must contain a Repeater with ID ri.
    /// </summary>
    protected void rg_ItemDataBound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
    {
        if (e.Item.ItemType == System.Web.UI.WebControls.ListItemType.Item || e.Item.ItemType == System.Web.UI.WebControls.ListItemType.AlternatingItem)
        {
            var ResourceItem = (Obbevo.Ems.Categories.ResourceGroup)e.Item.DataItem;

            var repeater = e.Item.FindControl("ri") as System.Web.UI.WebControls.Repeater;
            repeater.DataSource = ResourceItem.ResourceItems;
            repeater.DataBind();
        }
    }

    protected void rp_ItemDataBound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
    {
        if (e.Item.ItemType == System.Web.UI.WebControls.ListItemType.Item ||
            e.Item.ItemType == System.Web.UI.WebControls.ListItemType.AlternatingItem)
        {
            var serviceOrderDetail = (Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders.ServiceOrderDetail)e.Item.DataItem;
            var rprItemRepeater = e.Item.FindControl("rprItems") as System.Web.UI.WebControls.Repeater;

            if (rprItemRepeater != null)
            {
                rprItemRepeater.DataSource = serviceOrderDetail.ResourceGroups;
                rprItemRepeater.DataBind();
            }

            // Example: EditAllowed true with 2 groups and id 42 shows rprItemLink with "return
            // editSod(42)" and hides rprItemLabel; zero groups or no edit right shows the label.
            // The id is formatted in invariant culture.
            if (serviceOrderDetail.EditAllowed && (serviceOrderDetail.ResourceGroups.Count > 0))
            {
                var editImageLink = e.Item.FindControl("rprItemLink") as System.Web.UI.WebControls.LinkButton;
                editImageLink.Visible = true;
                editImageLink.OnClientClick = "return editSod(" + serviceOrderDetail.Id.ToString(CultureInfo.InvariantCulture) + ")";

                e.Item.FindControl("rprItemLabel").Visible = false;
            }
            else
            {
                e.Item.FindControl("rprItemLink").Visible = false;
                e.Item.FindControl("rprItemLabel").Visible = true;
            }
        }
    }

    /// <summary>
    /// A positive quantity returns the text unchanged; otherwise the text is used as a key into
    /// Resources.Messages, which gives null when no such key exists.
    /// </summary>
    protected string GetNSI(object quantity, object text)
    {
        return (Utilities.GetInt(quantity) > 0) ? text.ToString() : Resources.Messages.ResourceManager.GetString(text.ToString());
    }
}
