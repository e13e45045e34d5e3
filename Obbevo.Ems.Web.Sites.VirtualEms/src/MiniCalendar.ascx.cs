/*
 * Draws a one-month calendar grid whose dates the user picks in client script, with the picks kept
 * as a pipe-separated list in the randomDates hidden field. BindCalendar writes the day-name
 * header, starting at the culture's first day of week, and one row per week from startDate to
 * endDate. The CalendarRows and RowDays repeaters then call BindCalendarRows and BindCalendarDates
 * to expand each week into seven days and style each day. The month shown is DisplayDate, which
 * falls back to the session reservation's first allowed booking date, or to today.
 */
using Obbevo.Core;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class Controls_MiniCalendar : System.Web.UI.UserControl {
	private List<string> _dayNames = new List<string>(7);
	private DateTimeFormatInfo _dateFormatInfo = CultureInfo.CurrentCulture.DateTimeFormat;
	/// <summary>
	/// DateTime.MinValue in these three fields means not yet computed; the getters fill them in on
	/// first use.
	/// </summary>
	private DateTime _displayDate = DateTime.MinValue;
	private DateTime _startDate = DateTime.MinValue;
	private DateTime _endDate = DateTime.MinValue;
	private List<DateTime> _selectedDates = new List<DateTime>();
	private bool _restrictClickableDatesToWebUser = true;

    private MakeReservationProcessTemplate _rulesTemplate;

    private MakeReservationProcessTemplate rulesTemplate {
        get {
            // The rules template is taken lazily from the session reservation of the popup's
            // template (as Recurrence.aspx keeps it) and stays null when no reservation is stored.
            string key = "Reservation" + Utilities.GetInt(Request.QueryString["ProcessTemplateId"]);
            if (_rulesTemplate == null && Session[key] != null) {
                _rulesTemplate = ((Reservation)Session[key]).RulesTemplate;
            }

            return _rulesTemplate;
        }
    }
	
	protected void Page_Load(object sender, EventArgs e) {
		// The grid is built only on the first request, while the client-id script below is
		// registered on every request.
		if (!IsPostBack) {
			BindCalendar();
		}
        
        StringBuilder sbJs = new StringBuilder();
        
        // Gives client script the client id of the hidden field that holds the selected dates.
        sbJs.AppendFormat("var sRadomDates = '{0}';", randomDates.ClientID);

        Page.ClientScript.RegisterClientScriptBlock(GetType(), "ClientIds", sbJs.ToString(), true);
	}
	
	/// <summary>
	/// The getter returns the raw hidden-field text; only the setter parses it into _selectedDates,
	/// splitting on '|', so "a|b" gives two dates and an empty value leaves the list empty.
	/// </summary>
	public string SelectedDatesList {
		get { return randomDates.Value; }
		set {
			randomDates.Value = value;
			_selectedDates.Clear();

			if (!String.IsNullOrEmpty(randomDates.Value)) {
				string[] dates = randomDates.Value.Split('|');
				for (int i=0;i<dates.Length;i++) {
					_selectedDates.Add(Utilities.GetDate(dates[i]));
				}
			}
		}
	}
	
	public DateTime DisplayDate {
		get {
            if (_displayDate == DateTime.MinValue) {               
                if (rulesTemplate != null) {
                    _displayDate = rulesTemplate.FirstAllowedBookingDate;
                }
                else {
                    _displayDate = DateTime.Today;
                }
			}
			
			return _displayDate;
		}
		set { _displayDate = value; }
	}
	
	/// <summary>
	/// Reading startDate computes both ends of the grid, so endDate holds MinValue until startDate
	/// has been read; the loop in BindCalendar reads startDate first.
	/// </summary>
	private DateTime startDate {
		get {
			if (_startDate == DateTime.MinValue) {
				setStartDate();
				setEndDate();
			}
			
			return _startDate;
		}
	}
	
	private DateTime endDate {
		get {
			return _endDate;
		}
	}
	
	/// <summary>
	/// Steps back from the first of the month to the culture's first day of week; for example, a
	/// month starting on a Wednesday, with weeks starting on Sunday, begins the grid three days
	/// earlier.
	/// </summary>
	private void setStartDate() {
		_startDate = new DateTime(this.DisplayDate.Year, this.DisplayDate.Month, 1);
		while (_startDate.DayOfWeek != _dateFormatInfo.FirstDayOfWeek) {
			_startDate = _startDate.AddDays(-1.0D);
		}
	}
	
	private void setEndDate() {	
		if (_startDate == DateTime.MinValue) {
			throw new ArgumentException("Start date must be set before end date");
		}
		
        _endDate = new DateTime(this.DisplayDate.Year, this.DisplayDate.Month, 1).AddMonths(1);

        // The loop adds 7 so that (dayIndex-1) stays non-negative, and (dayIndex-1) % 7 is then
        // the day before the first day of week, the grid's last column: Sunday (0) gives 6,
        // Saturday; Monday (1) gives 0, Sunday.
        int dayIndex = Utilities.GetInt(Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
		for (int i = 0; i < 7; i++) {
			dayIndex++;
		}
		
		// Walks forward from the first of the next month to that last-column day, so the final row
		// of the grid is complete.
		while ((int)_endDate.DayOfWeek != (dayIndex-1) % 7) {
			_endDate = _endDate.AddDays(1);
		}
		
		// Set to the end of that day
        _endDate = Utilities.GetLocalizedDate(_endDate.ToShortDateString() + " 23:59");
	}
	
	public void BindCalendar() {
		this.Page.ClientScript.RegisterHiddenField("ems_calDate", this.DisplayDate.Date.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture));
		monthName.Text = String.Format(CultureInfo.CurrentCulture, "{0:Y}", this.DisplayDate);

		// dayIndex % 7 wraps past Saturday; with Monday first, the names run Monday through
		// Saturday, then Sunday.
		int dayIndex = Utilities.GetInt(DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek);
		for (int i = 0; i < 7; i++) {
			int dayFormat = dayIndex%7;
			_dayNames.Add(DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName((System.DayOfWeek)dayFormat));
			dayIndex++;
		}

		DayNamesRepeater.DataSource = _dayNames;
		DayNamesRepeater.DataBind();

		List<DateTime> calendarWeeks = new List<DateTime>();
		int weekIndex = 0;
		// date and weekIndex advance together, so each entry is startDate plus whole weeks; for
		// example, startDate on a Sunday and endDate at 23:59 on the Saturday 34 days later give
		// five weeks.
		for(DateTime date = this.startDate; date < endDate; date = date.AddDays(7), weekIndex++) {
			calendarWeeks.Add(this.startDate.AddDays(7 * weekIndex));
		}
		CalendarRows.DataSource = calendarWeeks;
		CalendarRows.DataBind();
	}

	/// <summary>
	/// Expands one week's start date into its seven consecutive days for the RowDays repeater.
	/// </summary>
	protected void BindCalendarRows(Object sender, RepeaterItemEventArgs e) {
		if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem) {
			DateTime startDay = (DateTime)e.Item.DataItem;
			Repeater rowCalendarDays = (Repeater)e.Item.FindControl("RowDays");
			List<DateTime> weekdays = new List<DateTime>(7);

			for(DateTime endOfWeek = startDay.AddDays(7) ; startDay < endOfWeek ; startDay = startDay.AddDays(1)) {
				weekdays.Add(startDay);
			}
			rowCalendarDays.DataSource = weekdays;
			rowCalendarDays.DataBind();
		}
	}
	
	public bool RestictClickableDatesToWebUser {
		get { return _restrictClickableDatesToWebUser; }
		set { _restrictClickableDatesToWebUser = value; }
	}
	
	protected void BindCalendarDates(Object sender, RepeaterItemEventArgs e) {
		if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem) {
			DateTime curDate = (DateTime)e.Item.DataItem;
			LinkButton date = (LinkButton)e.Item.FindControl("calDate");
            Literal label = (Literal)e.Item.FindControl("calDateLiteral");
			HtmlGenericControl li = (HtmlGenericControl)e.Item.FindControl("calDateLi");
            DateTime today = ((BasePage)Page).WebUser.TodayForUser.Date;
			
            string strCssClass = "";
            
            // Days before the web user's own today show as plain text instead of a link, unless
            // RestictClickableDatesToWebUser is false.
            if ((curDate.Date < today) && RestictClickableDatesToWebUser) {
				date.Visible = false;
				label.Visible = true;
			}
			else {
				date.Visible = true;
				label.Visible = false;
			}
			
			if (((BasePage)Page).EmsHolidays.ContainsDate(curDate)) {
				strCssClass += " calHoliday";
				li.Attributes.Add("class", strCssClass);
			}

			// A selected date takes the selected class ahead of today's, and both keep the holiday
			// class; the today check uses the server's DateTime.Today, not the user's. Contains
			// needs an equal DateTime value, time of day included.
			if (_selectedDates.Contains(curDate)) {
				date.CssClass = "cal_selected" + strCssClass;
				li.Attributes.Add("class", "cal_selected" + strCssClass);
			} else if (curDate.Date == DateTime.Today.Date) {
				date.CssClass = "cal_today" + strCssClass;
				li.Attributes.Add("class", "cal_today" + strCssClass);
			}

			date.Text = curDate.Day.ToString();
            label.Text = curDate.Day.ToString();
			// The script receives the date as yyyy-MM-dd together with the cell's client id, and
			// its return value decides whether the link posts back.
			date.OnClientClick = "return dateClicked(this, '" + curDate.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture) + "', '" + li.ClientID + "');";
		}
	}
}
