public partial class PONumberLookup
{
    protected global::Obbevo.Web.Controls.ObbevoGridView GroupsPoNumbers;

    protected global::Obbevo.Web.Controls.TextBoxWithLabel searchText;

    protected global::System.Web.UI.WebControls.ImageButton searchForGroup;

    protected global::Obbevo.Web.Controls.ObbevoGridView AvailablePOs;
}
