namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class ForgotPassword
    {
        protected global::System.Web.UI.HtmlControls.HtmlInputText inputEmail;

        protected global::DevExpress.Web.ASPxCaptcha CaptchaCtl;
    }
}
