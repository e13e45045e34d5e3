public partial class ASAttITemplate
{
    protected global::System.Web.UI.WebControls.Literal CatLegend;
    protected global::System.Web.UI.WebControls.Button ApplyToOtherBookings;
    protected global::Obbevo.Ems.Web.Sites.VirtualEms.Controls.AttCatGrid ExistingAttendees;
    protected global::Obbevo.Web.Controls.TextBoxWithLabel AttendeeName;
    protected global::Obbevo.Web.Controls.TextBoxWithLabel CompanyName;
    protected global::Obbevo.Web.Controls.TextBoxWithLabel Email;
    protected global::Obbevo.Web.Controls.TextBoxWithLabel Phone;
    protected global::Obbevo.Web.Controls.TextBoxWithLabel Notes;
    protected global::Obbevo.Web.Controls.ObbevoCheckBox IsVisitor;
}
