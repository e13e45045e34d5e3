/*
 * A serializable value holding one set of recurrence choices: time window, time zone, daily,
 * weekly or monthly pattern settings, end condition and summary text. Copying it copies every
 * field, but WeeklySelectedDays stays one shared ArrayList across copies.
 */
using System;
using System.Collections;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
	[Serializable]
	public struct ActiveRecurrenceOptions
	{
		public DateTime StartDate;
		public TimeSpan StartTime;
		public TimeSpan EndTime;
		public int TimeZoneId;
		public string RecurrenceOption;
		public string DailyPatternOption;
		public int DailyEveryXOption;
		public int WeeklyEveryXOption;
		public ArrayList WeeklySelectedDays;
		public string MonthlyPatternOption;
		public int MonthlyXDayOfMonth;
		public int MonthlyEveryXMonths;
		public int MonthlyXth;
		public string MonthlyXthDay;
		public int MonthlyXthMonth;
		public string EndAfterOption;
		public int EndAfterXOccurrences;
		public DateTime EndByDate;
		public string SelectedIds;
		public int LastCalendarIndex;
		public string RecurrenceText;
	}
}
