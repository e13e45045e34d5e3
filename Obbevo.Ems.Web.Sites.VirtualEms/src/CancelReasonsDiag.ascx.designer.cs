public partial class Controls_CancelReasonsDiag
{
    protected global::Obbevo.Web.Controls.DropDownWithLabel CancelReason;

    protected global::Obbevo.Web.Controls.TextBoxWithLabel CancelNotes;
}
