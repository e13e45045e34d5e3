namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class ChangePassword
    {
        protected global::System.Web.UI.HtmlControls.HtmlInputPassword passwordInput;

        protected global::System.Web.UI.HtmlControls.HtmlInputPassword passwordVerify;
    }
}
