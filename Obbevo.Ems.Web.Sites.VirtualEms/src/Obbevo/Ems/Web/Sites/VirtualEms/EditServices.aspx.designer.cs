namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class EditServices
    {
        protected global::Obbevo.Web.Controls.HelpButton VEMSCategoryGroupsHelp;
        protected global::System.Web.UI.WebControls.Repeater ServiceOrdersRepeater;
    }
}
