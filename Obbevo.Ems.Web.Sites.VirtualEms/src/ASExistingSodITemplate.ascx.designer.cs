public partial class ASExistingSodITemplate
{
    protected global::System.Web.UI.WebControls.HyperLink AdditionalInfo;
    protected global::System.Web.UI.WebControls.ImageButton AddNewItem;
    protected global::System.Web.UI.WebControls.ImageButton EditSoImage;
    protected global::System.Web.UI.WebControls.ImageButton CancelSoImage;
    protected global::System.Web.UI.WebControls.Literal CategoryLabel;
    protected global::System.Web.UI.WebControls.Literal TimeStart;
    protected global::System.Web.UI.WebControls.Literal Dash;
    protected global::System.Web.UI.WebControls.Literal TimeEnd;
    protected global::System.Web.UI.WebControls.Literal ServiceType;
    protected global::System.Web.UI.WebControls.Literal ForLabel;
    protected global::System.Web.UI.WebControls.Literal EstimatedCount;
    protected global::Obbevo.Ems.Web.Sites.VirtualEms.Controls.ExistingServicesGrid sodsGrid;
}
