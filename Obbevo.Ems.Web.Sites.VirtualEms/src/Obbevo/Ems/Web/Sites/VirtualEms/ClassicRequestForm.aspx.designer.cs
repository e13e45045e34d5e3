namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class ClassicRequestForm
    {
        protected global::Obbevo.Web.Controls.WebText CoreHelpText;
    }
}
