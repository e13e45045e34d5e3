namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class _Default
    {
        protected global::Obbevo.Web.Controls.ApplicationLabelText ApplicationTitle;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor loginHelpEdit;
        protected global::Obbevo.Web.Controls.HelpButton guestHelp;
        protected global::Obbevo.Web.Controls.HelpButton userHelp;
        protected global::Obbevo.Web.Controls.WebText HomeHelp;
        protected global::Obbevo.Web.Controls.WebText WebText1;
        protected global::System.Web.UI.WebControls.TextBox userID_input;
        protected global::Obbevo.Web.Controls.DropDownWithLabel DomainList;
        protected global::System.Web.UI.WebControls.Literal litValidationMsg;
        protected global::System.Web.UI.WebControls.Button btnLogin;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl forgotPasswordContainer;
    }
}
