using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

using Obbevo.Web.Controls;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;

using Obbevo.Ems.Web.Sites.VirtualEms.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms;

public partial class Controls_ResourceDetails : UserControl
{
    // ReSharper disable once InconsistentNaming
    protected DetailsView Details;
    // ReSharper disable once InconsistentNaming
    protected ThumbnailViewer RoomImages;
    /// <summary>
    /// Both IDs are used only when BindTo has not been set. A rate plan of -1 is the default passed
    /// to the lookup.
    /// </summary>
    private int _resourceId = 0;

    protected void Page_Load(object sender, EventArgs e)
    { }

    public int ResourceId
    {
        get { return _resourceId; }
        set { _resourceId = value; }
    }

    private int _ratePlanId = -1;

    public int RatePlanId
    {
        get { return _ratePlanId; }
        set { _ratePlanId = value; }
    }

    private bool _showPrice = true;
    public bool ShowPrice
    {
        get { return _showPrice; }
        set { _showPrice = value; }
    }

    /// <summary>
    /// Data Binds the specified Resource Data, Based upon ResourceId and RatePlanId
    /// </summary>
    public override void DataBind()
    {
        base.DataBind();
        Details.DataSource = BindTo.Tables[0];
        Details.DataBind();
        if (!ShowPrice)
            Details.Rows[getColumnIndex("Price")].Visible = false;
        // Quantity only means something for resources that maintain inventory.
        if (!Obbevo.Core.Utilities.GetBool(BindTo.Tables[0].Rows[0]["MaintainInventory"]))
            Details.Rows[getColumnIndex("Quantity")].Visible = false;
        if (!ShowPrice)
            Details.Rows[getColumnIndex("Price")].Visible = false;
        if (Obbevo.Core.Utilities.GetInt(BindTo.Tables[0].Rows[0]["Serves"]) == 0)
            Details.Rows[getColumnIndex("Serves")].Visible = false;
        // A minimum below 2 is never shown, because a quantity of 0 or 1 sets no real minimum.
        if (Obbevo.Core.Utilities.GetInt(BindTo.Tables[0].Rows[0]["MinQuantity"]) < 2)
            Details.Rows[getColumnIndex("MinQuantity")].Visible = false;

        // The images are the data set's ResourceImages table; its first table holds the single
        // resource row.
        RoomImages.ItemsDataSource = BindTo.Tables["ResourceImages"];
        RoomImages.DataBind();

    }

    private DataSet _ds;
    public DataSet BindTo
    {
        set { _ds = value; }
        get
        {
            if (_ds == null)
            {
                _ds = ServiceOrdersDatabase.GetResourceDetails(_resourceId, _ratePlanId);
            }
            return _ds;
        }
    }

    /// <summary>
    /// Returns the index of the first BoundField whose DataField equals the name exactly, or -1 if
    /// there is none.
    /// </summary>
    private int getColumnIndex(string dataField)
    {
        for (int i = 0; i < Details.Fields.Count; i++)
        {
            BoundField bf = Details.Fields[i] as BoundField;
            if (bf != null)
            {
                if (bf.DataField == dataField)
                    return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Gets or sets whether the resource images can be clicked
    /// </summary>
    public bool ImagesClickable
    {
        get { return RoomImages.ImagesClickable; }
        set { RoomImages.ImagesClickable = value; }
    }

    /// <summary>
    /// Gets or sets whether the resource images open in an IFrame
    /// </summary>
    public bool OpenInIFrame
    {
        get { return RoomImages.OpenInIFrame; }
        set { RoomImages.OpenInIFrame = value; }
    }

}
