public partial class Controls_MiniCalendar
{
    protected global::System.Web.UI.WebControls.HiddenField randomDates;

    protected global::System.Web.UI.WebControls.Literal monthName;

    protected global::System.Web.UI.WebControls.Repeater DayNamesRepeater;

    protected global::System.Web.UI.WebControls.Repeater CalendarRows;
}
