public partial class ASExistingNotITemplate
{
    protected global::System.Web.UI.WebControls.ImageButton AddNewItem;
    protected global::System.Web.UI.WebControls.ImageButton CancelSoImage;
    protected global::System.Web.UI.WebControls.Literal CategoryLabel;
    protected global::System.Web.UI.WebControls.Repeater serviceOrderDetails;
}
