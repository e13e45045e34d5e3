namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class Reservations_Recurrence
    {
        protected global::System.Web.UI.WebControls.Literal Legend2;
        protected global::Obbevo.Web.Controls.TextBoxWithLabel StartTime;
        protected global::Obbevo.Web.Controls.TextBoxWithLabel EndTime;
        protected global::System.Web.UI.WebControls.Literal RecurrencePatter;
        protected global::System.Web.UI.WebControls.RadioButton DailyOption;
        protected global::System.Web.UI.WebControls.RadioButton WeeklyOption;
        protected global::System.Web.UI.WebControls.RadioButton MonthlyOption;
        protected global::System.Web.UI.WebControls.RadioButton RandomOption;
        protected global::System.Web.UI.WebControls.RadioButton DailyByDay;
        protected global::Obbevo.Web.Controls.ObbevoTextBox DailyByDayDate;
        protected global::System.Web.UI.WebControls.Label DaysLabel;
        protected global::System.Web.UI.WebControls.RadioButton DailyByWeekday;
        protected global::System.Web.UI.WebControls.Label WeeklyLabel1;
        protected global::Obbevo.Web.Controls.ObbevoTextBox WeeklyNumber;
        protected global::System.Web.UI.WebControls.Label WeeklyLabel2;
        protected global::System.Web.UI.WebControls.CheckBoxList DaysOfWeek;
        protected global::System.Web.UI.WebControls.RadioButton MonthlyByDayOfMonth;
        protected global::Obbevo.Web.Controls.ObbevoTextBox MonthlyDayX;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::Obbevo.Web.Controls.ObbevoTextBox MonthlyDayOfMonthX;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.RadioButton MonthlyByTypeOfDayOption;
        protected global::System.Web.UI.WebControls.DropDownList MonthlyByTypeFrequency;
        protected global::System.Web.UI.WebControls.DropDownList MonthlyByTypeOfDay;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::Obbevo.Web.Controls.ObbevoTextBox MonthlyByTypeOfMonth;
        protected global::System.Web.UI.WebControls.Label Label4;
        protected global::Controls_MiniCalendar randomDates;
        protected global::System.Web.UI.WebControls.Literal Literal1;
        protected global::Obbevo.Web.Controls.DatePicker StartDate;
        protected global::System.Web.UI.WebControls.RadioButton EndAfterXOption;
        protected global::Obbevo.Web.Controls.ObbevoTextBox EndAfterX;
        protected global::System.Web.UI.WebControls.Label Label5;
        protected global::System.Web.UI.WebControls.RadioButton EndAfterDateOption;
        protected global::Obbevo.Web.Controls.DatePicker EndBy;
        protected global::System.Web.UI.WebControls.Button ApplyRecurrence;
        protected global::System.Web.UI.WebControls.Button RemoveRecurrence;
    }
}
