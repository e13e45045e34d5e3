namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class GroupCheckin
    {
        protected global::System.Web.UI.WebControls.Literal dailylist;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl groupStatus;

        protected global::Obbevo.Ems.Web.Sites.VirtualEms.Controls.LocateGroupBookinsGrid BookingsGrid;
    }
}
