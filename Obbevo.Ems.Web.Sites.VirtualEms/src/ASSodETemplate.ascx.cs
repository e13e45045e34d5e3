/*
 * Renders a category's resources as nested repeaters and collects text for client script as it
 * binds. The host sets the data tables and CategoryId, hands over three lists through SetLists,
 * and then calls DataBind. Each level's ItemDataBound handler filters the next table by the
 * current row's id and binds the next repeater, in the order category group, then resources, then
 * resource groups, then resource items. Along the way it appends pipe-delimited strings for each
 * resource, group and item to the caller's lists. SetLists must therefore come before DataBind,
 * and CategoryId before SetUdfSource.
 */
using Obbevo.Core;
using Obbevo.Ems.UserDefinedFields;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Web.UI.WebControls;
using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
using Resources;

public partial class ASSodITemplate : System.Web.UI.UserControl
{
    /// <summary>
    /// Udfs has only a getter, so callers fill this same collection; SetUdfSource passes SodUdfs
    /// just the entries for this control's category.
    /// </summary>
    private UserDefinedFieldsCollection _udfs = new UserDefinedFieldsCollection();
    /// <summary>
    /// Stays -1 unless the host sets it; the value goes into every resource details link as
    /// RatePlanId.
    /// </summary>
    private int _ratePlanId = -1;

    protected Obbevo.Web.Controls.HelpButton CategoryHelp;
    protected Literal CatLegend;
    protected Literal tc;
    protected Obbevo.Web.Controls.TextBoxWithLabel ServiceStartTime;
    protected Obbevo.Web.Controls.TextBoxWithLabel ServiceEndTime;
    protected Obbevo.Web.Controls.DropDownWithLabel CategoryServices;
    protected Obbevo.Web.Controls.TextBoxWithLabel EstimatedCount;
    protected Panel terms;
    protected Literal l2;
    protected Repeater cg;
    protected Controls_UserDefinedQuestions SodUdfs;

    protected void Page_Load(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Filtered by CategoryId and CategoryGroupId for each category group row, so it must be set
    /// before DataBind.
    /// </summary>
    private DataTable _resourcesData;
    public DataTable ResourcesData
    {
        get { return _resourcesData; }
        set { _resourcesData = value; }
    }

    /// <summary>
    /// Filtered by ResourceId when a resource row binds; Resources_ItemDataBound also hands the
    /// whole table to the shared helper.
    /// </summary>
    private DataTable _resourceGroups;
    public DataTable ResourceGroups
    {
        get { return _resourceGroups; }
        set { _resourceGroups = value; }
    }

    /// <summary>
    /// Filtered by ResourceGroupId for each group row, ordered by SeqNo and then Description.
    /// </summary>
    private DataTable _resourceItems;
    public DataTable ResourceItems
    {
        get { return _resourceItems; }
        set { _resourceItems = value; }
    }

    private DataTable _packageResources;
    public DataTable PackageResources
    {
        get { return _packageResources; }
        set { _packageResources = value; }
    }

    public int RatePlanId
    {
        get { return _ratePlanId; }
        set { _ratePlanId = value; }
    }

    private bool _showPricing;
    public bool ShowPricing
    {
        get { return _showPricing; }
        set { _showPricing = value; }
    }

    /// <summary>
    /// The string value is pasted as-is into the DataView row filter "CategoryId = " + CategoryId,
    /// so it must be a plain number.
    /// </summary>
    private string _categoryId;
    public string CategoryId
    {
        get { return _categoryId; }
        set
        {
            _categoryId = value;
            // The setter touches CategoryHelp, so it can run only once the child control exists.
            // The parsed id is what DataBind's CategoryHelp.Bind uses.
            CategoryHelp.ParentId = Utilities.GetInt(_categoryId);
        }
    }

    private string _categoryTypeCode;
    public string CategoryTypeCode
    {
        get { return _categoryTypeCode; }
        set { _categoryTypeCode = value; }
    }

    ///<summary>
    /// Hides the service start and end time text boxes.
    /// </summary>
    public void HideTimes()
    {
        ServiceStartTime.Visible = false;
        ServiceEndTime.Visible = false;
    }

    ///<summary>
    /// Sets the service start and end times.
    /// </summary>
    public void SetServiceTimes(DateTime eventStart, DateTime eventEnd)
    {
        // ToShortTimeString follows the current culture, so 14:30 shows as "2:30 PM" under en-US.
        ServiceStartTime.Text = eventStart.ToShortTimeString();
        ServiceEndTime.Text = eventEnd.ToShortTimeString();
    }

    ///<summary>
    /// Sets the estimated count (setup count).
    /// </summary>
    public void SetEstimatedCount(int setupCount)
    {
        EstimatedCount.Text = setupCount.ToString();
    }

    /// <summary>
    /// The property is the inverse of the button's visibility: setting HideHelp to true hides
    /// CategoryHelp.
    /// </summary>
    public bool HideHelp
    {
        get { return !CategoryHelp.Visible; }
        set { CategoryHelp.Visible = !value; }
    }

    public bool ServicesVisibility
    {
        get { return CategoryServices.Visible; }
        set { CategoryServices.Visible = value; }
    }

    public bool EstimatedCountVisibility
    {
        get { return EstimatedCount.Visible; }
        set { EstimatedCount.Visible = value; }
    }

    public UserDefinedFieldsCollection Udfs
    {
        get { return _udfs; }
    }

    /// <summary>
    /// Reads CategoryId, so that must be set first. A value GetInt cannot parse yields whatever
    /// GetInt returns, and only UDFs for that id are bound.
    /// </summary>
    public void SetUdfSource(List<string> jsUdfs)
    {
        int intCategoryId = Utilities.GetInt(this.CategoryId);
        this.SodUdfs.CategoryId = intCategoryId;
        this.SodUdfs.SetList(jsUdfs);
        this.SodUdfs.SetDataSource(this._udfs.GetByCategory(intCategoryId));
    }
    /// <summary>
    /// Read as each category group binds: false renders the group collapsed, true renders it open
    /// with the collapse image.
    /// </summary>
    private bool _expandGroupings;
    public bool ExpandGroupings
    {
        get { return _expandGroupings; }
        set { _expandGroupings = value; }
    }
    /// <summary>
    /// Header, footer and separator items fail the type check and are skipped. For a data row this
    /// wires the toggle and binds the nested "r" repeater. For example, CategoryId "12" and group 3
    /// give the filter "CategoryId = 12 AND CategoryGroupId = 3".
    /// </summary>
    protected void CategoryGroups_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
        {
            Repeater rptrResources = e.Item.FindControl("r") as Repeater;
            DataRowView rowView = e.Item.DataItem as DataRowView;
            ImageButton btnExpandCollapse = e.Item.FindControl("expandCollapseGroup") as ImageButton;
            System.Web.UI.HtmlControls.HtmlGenericControl categoryUL = e.Item.FindControl("catGroupUL") as System.Web.UI.HtmlControls.HtmlGenericControl;
            // The list's ClientID is used because the naming container changes the rendered id,
            // and the script needs the real element id.
            btnExpandCollapse.OnClientClick = "return expandCollapseCatGroup(this, '" + categoryUL.ClientID + "')";
            if (ExpandGroupings)
            {
                btnExpandCollapse.ImageUrl = "Images/btn-Collapse.png";
            }
            else
            {
                btnExpandCollapse.ImageUrl = "Images/btn-Expand.png";
                // The collapsed state is set on the server by hiding the list, so the page first
                // renders with the group closed.
                categoryUL.Style["display"] = "none";
            }
            rptrResources.DataSource = new DataView(ResourcesData, "CategoryId = " + CategoryId + " AND CategoryGroupId = " + rowView["CategoryGroupId"].ToString(), "", DataViewRowState.CurrentRows);
            rptrResources.DataBind();
        }
    }
    /// <summary>
    /// base.DataBind runs first and fires the whole chain of ItemDataBound handlers; the help
    /// button is bound after that.
    /// </summary>
    public override void DataBind()
    {
        base.DataBind();
        CategoryHelp.Bind();
    }

    /// <summary>
    /// These lists belong to the caller and are only appended to here; they are null until SetLists
    /// runs.
    /// </summary>
    private List<string> _jsResources;
    private List<string> _jsResourceItems;
    private List<string> _jsResourceSelections;

    public void SetLists(List<string> jsResources, List<string> jsResourceSelections, List<string> jsResourceItems)
    {
        _jsResources = jsResources;
        _jsResourceItems = jsResourceItems;
        _jsResourceSelections = jsResourceSelections;
    }

    /// <summary>
    /// The helper builds the resource string. It gets the client ids of the services, count and
    /// time boxes so that the string can refer to those inputs.
    /// </summary>
    protected void Resources_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
        {

            StringBuilder resource = Obbevo.Ems.Web.Sites.VirtualEms.WebUtilities.Resources_ItemDataBound(e, ResourceGroups, CategoryServices.BoxClientId, EstimatedCount.BoxClientId, ServiceStartTime.BoxClientId, ServiceEndTime.BoxClientId, PackageResources);
            DataRowView rowView = e.Item.DataItem as DataRowView;


            // viewReseourceDetails
            HyperLink viewReseourceDetails = e.Item.FindControl("viewReseourceDetails") as HyperLink;
            Obbevo.Ems.Web.Sites.VirtualEms.BasePage page = (Obbevo.Ems.Web.Sites.VirtualEms.BasePage)this.Page;

            // QSBuilder belongs to the page and is shared. These keys are overwritten on each row,
            // so every link carries its own ResourceId, and any other keys already in the builder
            // come along too.
            page.QSBuilder["ResourceId"] = rowView["ResourceId"].ToString();
            page.QSBuilder["ShowPricing"] = ShowPricing ? "1" : "0";
            page.QSBuilder["RatePlanId"] = RatePlanId.ToString();
            viewReseourceDetails.NavigateUrl = string.Format("{0}?{1}", Obbevo.Web.Core.Utilities.BuildVirtualPath("ResourceDetails.aspx"), page.QSBuilder.EncryptedString);
            _jsResources.Add(resource.ToString());

        }
    }

    /// <summary>
    /// Binds the "rprRG" repeater to this resource's groups, ordered by SeqNo and then Description.
    /// </summary>
    protected void rpr_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
        {
            DataRowView rowView = e.Item.DataItem as DataRowView;
            Repeater rpr = e.Item.FindControl("rprRG") as Repeater;
            rpr.DataSource = new DataView(ResourceGroups, "ResourceId = " + rowView["resourceId"].ToString(), "SeqNo ASC, Description", DataViewRowState.CurrentRows);
            rpr.DataBind();
        }
    }

    /// <summary>
    /// Records each group as "ResourceId|ResourceGroupId|MinPick|MaxPick|Description", for example
    /// "5|9|1|3|Sides", and then binds the "RI" repeater to the group's items.
    /// </summary>
    protected void RG_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
        {
            DataRowView rowView = e.Item.DataItem as DataRowView;

            StringBuilder rs = new StringBuilder();
            rs.AppendFormat("{0}|", rowView["ResourceId"]);
            rs.AppendFormat("{0}|", rowView["ResourceGroupId"]);
            rs.AppendFormat("{0}|", rowView["MinPick"]);
            rs.AppendFormat("{0}|", rowView["MaxPick"]);
            // HtmlDecode turns entities such as "&amp;" back into "&", so the list holds plain
            // text.
            rs.AppendFormat("{0}", Server.HtmlDecode(rowView["Description"].ToString()));

            _jsResourceSelections.Add(rs.ToString());

            Repeater rprRI = e.Item.FindControl("RI") as Repeater;
            rprRI.DataSource = new DataView(ResourceItems, "ResourceGroupId = " + rowView["ResourceGroupId"].ToString(), "SeqNo ASC, Description", DataViewRowState.CurrentRows);
            rprRI.DataBind();
        }
    }

    /// <summary>
    /// Uses the same item filter as RG_ItemDataBound, but binds the "rprRI" repeater and records
    /// nothing.
    /// </summary>
    protected void rprRG_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
        {
            DataRowView rowView = e.Item.DataItem as DataRowView;
            Repeater rpr = e.Item.FindControl("rprRI") as Repeater;
            rpr.DataSource = new DataView(ResourceItems, "ResourceGroupId = " + rowView["ResourceGroupId"].ToString(), "SeqNo ASC, Description", DataViewRowState.CurrentRows);
            rpr.DataBind();
        }
    }
    /// <summary>
    /// The checkbox gets its item id in data-riid and a click handler built from the row. For
    /// example, resource 5 in group 9 gives "cc(this, 5,9);".
    /// </summary>
    protected void rprRI_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
        {
            DataRowView rowView = e.Item.DataItem as DataRowView;
            CheckBox resourceItem = e.Item.FindControl("resourceItem") as CheckBox;
            resourceItem.InputAttributes.Add("data-riid", rowView["ResourceItemId"].ToString());
            resourceItem.InputAttributes.Add("onclick", "cc(this, " + rowView["resourceId"].ToString() + "," + rowView["ResourceGroupId"].ToString() + ");");
            resourceItem.InputAttributes.Add("onkeypress", "return Obbevo.suppressSubmitOnReturn(event);");
            // Every item checkbox is rendered disabled in the HTML.
            resourceItem.InputAttributes.Add("disabled", "disabled");
        }
    }

    /// <summary>
    /// Records "ResourceId|ResourceItemId|ResourceGroupId|ClientID", which ties each item to its
    /// rendered checkbox element.
    /// </summary>
    protected void RI_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
        {
            StringBuilder ri = new StringBuilder();
            DataRowView rowView = e.Item.DataItem as DataRowView;
            ri.AppendFormat("{0}|", rowView["ResourceId"]);
            ri.AppendFormat("{0}|", rowView["ResourceItemId"]);
            ri.AppendFormat("{0}|", rowView["ResourceGroupId"]);
            CheckBox resourceItem = e.Item.FindControl("resourceItem") as CheckBox;
            ri.AppendFormat("{0}", resourceItem.ClientID);
            resourceItem.InputAttributes.Add("onclick", "cc(this, " + rowView["resourceId"].ToString() + "," + rowView["ResourceGroupId"].ToString() + ");");
            resourceItem.InputAttributes.Add("onkeypress", "return Obbevo.suppressSubmitOnReturn(event);");
            resourceItem.InputAttributes.Add("disabled", "disabled");
            _jsResourceItems.Add(ri.ToString());
        }
    }

    /// <summary>
    /// With serves 10 and minimum 2 this uses ServesXWithMinQuantity with 10 and 2. With serves 10
    /// and minimum 1 or less it uses ServesX. Serves of 0 or less gives an empty string. The raw
    /// objects, not the parsed ints, go into the format.
    /// </summary>
    protected string GetResourcesServes(object serves, object minQuantity)
    {
        if (Utilities.GetInt(serves) > 0)
        {
            if (Utilities.GetInt(minQuantity) >= 2)
            {
                return string.Format(CultureInfo.CurrentCulture, ScreenText.ServesXWithMinQuantity, serves, minQuantity);
            }
            else
            {
                return string.Format(CultureInfo.CurrentCulture, ScreenText.ServesX, serves);
            }
        }
        else
        {
            return string.Empty;
        }
    }
}
