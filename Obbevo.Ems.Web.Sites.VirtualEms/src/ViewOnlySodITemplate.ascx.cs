/*
 * Template control for view-only service details. rg_ItemDataBound binds each ResourceGroup's
 * ResourceItems to its nested "ri" repeater, and GetNSI picks the text to show.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

using Obbevo.Core;

using Obbevo.Ems.Categories;
using Obbevo.Ems.Web.Sites.VirtualEms.Controls;

public partial class ViewOnlySodITemplate : UserControl
{
    protected void Page_Load(object sender, EventArgs e) {}

    protected ExistingServicesGrid sodsGrid;

    protected HyperLink AdditionalInfo;
    protected Literal CategoryLabel;
    protected Literal TimeStart;
    protected Literal Dash;
    protected Literal TimeEnd;
    protected Literal ServiceType;
    protected Literal ForLabel;
    protected Literal EstimatedCount;

    protected void rg_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        // Header, footer and separator items have no data item, so they are skipped.
        if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
        {
            ResourceGroup rg = (ResourceGroup)e.Item.DataItem;
            Repeater rpt = e.Item.FindControl("ri") as Repeater;
            rpt.DataSource = rg.ResourceItems;
            rpt.DataBind();
        }
    }

    /// <summary>
    /// A quantity above zero returns the text as given. Zero or less treats the text as a key into
    /// the Messages resources, so quantity 3 shows the text itself and 0 shows the resource looked
    /// up by it.
    /// </summary>
    protected string GetNSI(object quantity, object text)
    {
        return (Utilities.GetInt(quantity) > 0)
            ? text.ToString()
            : Resources.Messages.ResourceManager.GetString(text.ToString());
    }
}
