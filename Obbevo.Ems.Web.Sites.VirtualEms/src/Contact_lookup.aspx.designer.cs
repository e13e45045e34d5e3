public partial class ContactLookup
{
    protected global::Obbevo.Web.Controls.ObbevoGridView CurrentContacts;

    protected global::Obbevo.Web.Controls.TextBoxWithLabel searchText;

    protected global::System.Web.UI.WebControls.ImageButton searchForGroup;

    protected global::Obbevo.Web.Controls.ObbevoGridView AvailableGroups;

    protected global::System.Web.UI.WebControls.Button closeBtn;
}
