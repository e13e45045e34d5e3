namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class AddServices
    {
        protected global::Obbevo.Web.Controls.HelpButton VEMSCategoryGroupsHelp;
    }
}
