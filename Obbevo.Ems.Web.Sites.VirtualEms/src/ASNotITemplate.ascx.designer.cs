public partial class ASNotITemplate
{
    protected global::Obbevo.Web.Controls.HelpButton CategoryHelp;
    protected global::System.Web.UI.WebControls.Literal CatLegend;
    protected global::Obbevo.Web.Controls.ObbevoTextBox NoteBox;
}
