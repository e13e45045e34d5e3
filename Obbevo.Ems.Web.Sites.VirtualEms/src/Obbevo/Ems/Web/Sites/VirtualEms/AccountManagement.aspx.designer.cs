namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class AccountManagement
    {
        protected global::System.Web.UI.WebControls.HiddenField ChangeCounter;

        protected global::Obbevo.Web.Controls.HelpButton OnPageHelpAuth;

        protected global::Obbevo.Web.Controls.HelpButton OnPageHelpGuest;
    }
}
