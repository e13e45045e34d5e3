namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class GroupLookup
    {
        protected global::Obbevo.Web.Controls.WebText GroupLookupTopHelp;

        protected global::Obbevo.Web.Controls.ObbevoGridView GroupsAlreadyHaveAccessTo;

        protected global::Obbevo.Web.Controls.TextBoxWithLabel searchText;

        protected global::System.Web.UI.WebControls.ImageButton searchForGroup;

        protected global::Obbevo.Web.Controls.ObbevoGridView AvailableGroups;

        protected global::System.Web.UI.WebControls.Button closeBtn;
    }
}
