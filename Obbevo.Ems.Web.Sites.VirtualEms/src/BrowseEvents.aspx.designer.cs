public partial class BrowseEvents
{
    protected global::Controls_Tabs BrowseTabs;
    protected global::System.Web.UI.WebControls.LinkButton TodayButton;
    protected global::System.Web.UI.WebControls.LinkButton ThisWeekButton;
    protected global::System.Web.UI.WebControls.LinkButton ThisMonthButton;
    protected global::System.Web.UI.WebControls.RadioButton GroupByDate;
    protected global::Obbevo.Web.Controls.ObbevoRadioButton GroupByGroup;
    protected global::Obbevo.Web.Controls.ObbevoRadioButton GroupByLocation;
    protected global::System.Web.UI.WebControls.MultiView BrowseEventsMultiView;
    protected global::Obbevo.Ems.Web.Sites.VirtualEms.Controls.BrowseEventsGrid ListViewGrid;
    protected global::System.Web.UI.WebControls.PlaceHolder CalendarHolder;
    protected global::System.Web.UI.WebControls.Repeater ber;
}
