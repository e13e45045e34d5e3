public partial class ASExistingAttITemplate
{
    protected global::System.Web.UI.WebControls.ImageButton AddNewItem;
    protected global::System.Web.UI.WebControls.ImageButton CancelSoImage;
    protected global::System.Web.UI.WebControls.Literal CategoryLabel;
    protected global::Obbevo.Ems.Web.Sites.VirtualEms.Controls.AttCatGrid sodsGrid;
}
