/*
 * Base user control that draws a booking timeline as HTML: hourly column cells plus a bar for the
 * requested time, all positioned in percent. setDates fixes a window of BookNumberOfHoursToDisplay
 * hours from a start time. SetTimeValues fills _timeValues with one entry per hour from BookStart
 * to BookEnd, and those entries drive both the header cells from buildTimeCells and the column
 * divs from BuildRequestBarsAndTimeBlocks. Horizontal positions come from timeBlockWidth, in
 * percent per hour, plus the derived control's OffsetToTimeBlocks. The generated divs use classes
 * l0, l1 and so on, which TimeBlockStyles defines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web.UI;
using Obbevo.Ems.Configuration;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using Obbevo.Core;
using System.Threading;
using System.Web;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
	public abstract class BookBase : UserControl
	{
		protected bool _isSafari;
		/// <summary>
		/// Captured from the culture of the thread that builds the control. These are empty in
		/// cultures without designators, which makes buildTimeCells keep 24-hour numbers.
		/// </summary>
		protected string _am = Thread.CurrentThread.CurrentCulture.DateTimeFormat.AMDesignator;
		protected string _pm = Thread.CurrentThread.CurrentCulture.DateTimeFormat.PMDesignator;
		protected DateTime _startDate = DateTime.MinValue;
		protected DateTime _endDate	  = DateTime.MinValue;
		/// <summary>
		/// One DateTime per displayed hour; an entry's index becomes the lN class of its cell or
		/// column.
		/// </summary>
		protected List<DateTime> _timeValues = new List<DateTime>();
		protected string _timezoneDisplay;
		private DateTime _bookStart		   = DateTime.MinValue;
		private DateTime _bookEnd		   = DateTime.MinValue;
		private DateTime _requestingStart  = DateTime.MinValue;
		private DateTime _requestingEnd    = DateTime.MinValue;
		/// <summary>
		/// A value of -1 marks the lazily cached widths below as not yet computed.
		/// </summary>
		private int _hourWidth = -1;
		private double _bookWidth = -1;

		public DateTime StartDate {
			get { return _startDate; }
		}

		public DateTime EndDate {
			get { return _endDate; }
		}

		protected DateTime BookStart {
			get { return _bookStart; }
			set { _bookStart = value; }
		}

		protected DateTime BookEnd {
			get { return _bookEnd; }
			set { _bookEnd = value; }
		}

		public DateTime RequestingStart {
			get { return _requestingStart; }
			set { _requestingStart = value; }
		}

		public DateTime RequestingEnd {
			get { return _requestingEnd; }
			set { _requestingEnd = value; }
		}

		/// <summary>
		/// Splits 75 percent evenly across the shown hours using integer division, e.g. 12 hours
		/// give 6 and 10 hours give 7. The result is cached after first use, and
		/// BookNumberOfHoursToDisplay must be nonzero.
		/// </summary>
		protected int timeBlockWidth {
			get {
				if (_hourWidth == -1) {
					const int nonDescriptionColumnPercWidth = 75;
					int totalHours = EmsParameters.BookNumberOfHoursToDisplay;
					_hourWidth = nonDescriptionColumnPercWidth / totalHours;
				}
				return _hourWidth;
			}
		}

		/// <summary>
		/// Sets _isSafari from a lowercase substring match on the user agent. On first load it
		/// registers the two book stylesheets through the master page, which must be a
		/// BaseMasterPage.
		/// </summary>
		protected void Initialize() {
			_isSafari = Request.ServerVariables["HTTP_User_Agent"].ToLowerInvariant().IndexOf("safari") >= 0;
			if (!Page.IsPostBack) {
				var master = Page.Master as BaseMasterPage;
				master.RegisterPageCss("pam-book");
				master.RegisterPageCss("book-positioning");
			}				
		}

		/// <summary>
		/// Percent offset of the first hour column from the row's left edge; lb and TimeBlockStyles
		/// add it to every left position.
		/// </summary>
		protected abstract int OffsetToTimeBlocks { get; }

		protected void AddBottomBorder(StringBuilder sb) {
			if (!isIE6) {
				sb.AppendFormat(CultureInfo.InvariantCulture, @"<div class=""gb h"" style=""width:{0}%;""></div>", f2(totalBookWidth));
			}
		}

		/// <summary>
		/// Draws the request bar only when both RequestingStart and RequestingEnd are set, then one
		/// column div per hour. When isIE6 is false and hoursDrawn is false, the bar and the
		/// columns get an explicit height, e.g. rowCount 3 gives 20*3-2 = 58 px. Otherwise height
		/// is left to CSS and the width goes through bw. Under isIE6 the columns are always
		/// emitted; otherwise they are emitted only when hoursDrawn is false.
		/// </summary>
		protected void BuildRequestBarsAndTimeBlocks(StringBuilder sb, int rowCount, bool hoursDrawn) {
			if (RequestingStart != DateTime.MinValue && RequestingEnd != DateTime.MinValue) {
				double barWidth = buildBarWidth(RequestingStart, RequestingEnd);
				double barLeft = 0;
				var startOffset = RequestingStart.Subtract(BookStart);
				if (startOffset.TotalMinutes <= 0){
					barLeft = 0;
				}else{
					// Uses only the Hours and Minutes parts of the offset, e.g. width 6 and a
					// start 2h30m after BookStart give 2*6 + 0.5*6 = 15, before lb adds the
					// offset.
					barLeft = (startOffset.Hours * timeBlockWidth) + (startOffset.Minutes / 60.0 * timeBlockWidth);
				}
				if (barWidth > 0) {
					if (!isIE6 && !hoursDrawn) {
						sb.AppendFormat(CultureInfo.InvariantCulture, @"<div class=""a b"" style=""left:{0}%;width:{1}%;height:{2}px;""></div>", lb(barLeft), barWidth, (20*rowCount)-2);
					} else {
						sb.AppendFormat(CultureInfo.InvariantCulture, @"<div class=""a b"" style=""left:{0}%;width:{1}%;""></div>", lb(barLeft), bw(barWidth));
					}
				}
			}
			if (!isIE6) {
				if (!hoursDrawn) {
					int cnt = 0;
					foreach (DateTime dt in _timeValues) {
						sb.AppendFormat(@"<div class=""p l{0}"" style=""height:{1}px;""></div>", cnt, (20*rowCount)-2);
						cnt++;
					}
				}
			} else {
				int cnt = 0;
				foreach (DateTime dt in _timeValues) {
					sb.AppendFormat(@"<div class=""p ip l{0}"" ></div>", cnt);
					cnt++;
				}
			}
		}

		protected string f2(double i) {
			return i.ToString("F2", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// On the _isSafari path widths round up to whole percents, e.g. 14.2 becomes "15.00".
		/// </summary>
		protected string bw(double barWidth) {
			return f2(_isSafari ? Math.Ceiling(barWidth) : barWidth);
		}

		protected string lb(double leftOfBar) {
			return f2(OffsetToTimeBlocks + leftOfBar);
		}

		/// <summary>
		/// Appends one entry per hour while below BookEnd, so a 12-hour span gives 12 entries and
		/// unset dates give none; a second call adds the entries again.
		/// </summary>
		protected void SetTimeValues() {
			for (var d = BookStart; d < BookEnd; d = d.AddHours(1)) {
				_timeValues.Add(d);
			}
		}

		/// <summary>
		/// Emits rules for i from 0 through the hour count inclusive, one more than the number of
		/// hours, so the closing edge also has a class. Each left is OffsetToTimeBlocks +
		/// i*timeBlockWidth - 0.3, e.g. offset 25, width 6 and i 2 give 36.7.
		/// </summary>
		protected string TimeBlockStyles {
			get {
				var s = new StringBuilder();
				int numHours = EmsParameters.BookNumberOfHoursToDisplay;
				for (int i = 0; i <= numHours; i++) {
					s.AppendFormat(CultureInfo.InvariantCulture,
						@".l{0}, .p-l{0}{{left:{1}%;}}",
						i,
						OffsetToTimeBlocks + i*timeBlockWidth - 0.3);
				}
				s.AppendFormat(CultureInfo.InvariantCulture,
					@".bp, .p{{width:{0}%;}}", timeBlockWidth);
				return s.ToString();
			}
		}

		/// <summary>
		/// Same left calculation as the request bar: 0 at or before BookStart, otherwise the Hours
		/// and Minutes components scaled by timeBlockWidth.
		/// </summary>
		protected double getLeftOfBar(DateTime barStart) {
			var ts = barStart.Subtract(BookStart);
			if (ts.TotalMinutes <= 0) {
				return 0;
			} else {
				return ts.Hours * timeBlockWidth + ts.Minutes / 60.0 * timeBlockWidth; ;
			}
		}

		/// <summary>
		/// Caps the end at BookEnd; the start is raised to BookStart only when the end lies inside
		/// the book. The width is then capped at bookWidth. For example, with width 6, a book from
		/// 8:00 to 20:00 and a bar from 7:00 to 9:00, the duration is 1h, giving 6.
		/// </summary>
		protected double buildBarWidth(DateTime barStart, DateTime barEnd) {
			TimeSpan ts = (barEnd > BookEnd)
				? BookEnd.Subtract(barStart)
				: barEnd.Subtract((barStart < BookStart) ? BookStart : barStart);
			var barWidth = buildBarWidth(ts);
			return (barWidth > bookWidth) ? bookWidth : barWidth;
		}

		/// <summary>
		/// Days count as 24 hours, then hours and minutes are added, e.g. 1h30m at 6 per hour gives
		/// 9. Negative durations give negative widths, which BuildRequestBarsAndTimeBlocks skips.
		/// </summary>
		protected double buildBarWidth(TimeSpan barDuration) {
			//check for time blocks that span more than a day:
			return barDuration.Days * 24 * timeBlockWidth + (barDuration.Hours * timeBlockWidth) + (barDuration.Minutes / 60.0 * timeBlockWidth);
		}

		/// <summary>
		/// Computed once from BookEnd minus BookStart; if read before those are set, it caches 0.
		/// </summary>
		protected double bookWidth {
			get {
				if (_bookWidth == -1) {
					_bookWidth = buildBarWidth(BookEnd.Subtract(BookStart));
				}
				return _bookWidth;
			}
		}

		/// <summary>
		/// True for browser IE with major version 6 or 7; this selects markup that leaves heights
		/// to CSS.
		/// </summary>
		protected bool isIE6 {
			get {
				if (Request.Browser != null
					&& Request.Browser.Browser == "IE"
					&& (Request.Browser.MajorVersion == 6 || Request.Browser.MajorVersion == 7)) {
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Equals the book span plus OffsetToTimeBlocks, less 0.2. When bookWidth is under 1, e.g.
		/// 0 with unset dates, the configured hour count times timeBlockWidth is used instead.
		/// </summary>
		protected double totalBookWidth {
			get {
				if (bookWidth < 1) {
					return (EmsParameters.BookNumberOfHoursToDisplay*timeBlockWidth) + OffsetToTimeBlocks - 0.2;
				}
				return bookWidth + OffsetToTimeBlocks - 0.2;
			}
		}

		/// <summary>
		/// Emits one cell per _timeValues entry, shifted by bias minutes. Class c marks hours on
		/// the start date and u marks other dates; with includeText, am or pm is appended by hour
		/// of day. When the culture has a designator, labels use 12-hour numbers: 13:00 shows 1,
		/// and noon and midnight carry the designator, which comes before the number when the short
		/// time pattern starts with it.
		/// </summary>
		protected void buildTimeCells(StringBuilder sb, int bias, bool includeText) {
			int count = 0;
			foreach (DateTime d in _timeValues) {
				var dt = d.AddMinutes(bias);
				var cls = (dt.Date != _startDate.Date) ? "u" : "c";
				var text = "&nbsp;";
				if(includeText){
					if (dt.TimeOfDay.TotalHours >= 12) {
						if (cls == "u") {
							cls = "upm";
						} else {
							cls = "cpm";
						}
					} else {
						if (cls == "u") {
							cls = "uam";
						} else {
							cls = "cam";
						}
					}
					var hours = dt.TimeOfDay.Hours;
					var minutes = dt.TimeOfDay.Minutes;
					var am_pm_designator = (hours < 12) ? _am : _pm;
					if (am_pm_designator.Length > 0) {
						hours = (hours > 12) ? (hours%12) : hours;
						hours = (hours == 0) ? 12 : hours;
					}
					//set time
					if (dt.TimeOfDay.Hours == 12 || dt.TimeOfDay.Hours == 0) {
						if (System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortTimePattern.StartsWith(am_pm_designator, StringComparison.CurrentCultureIgnoreCase)) {
							text = string.Format("{0} {1}", am_pm_designator, hours);
						}  else {
							text = string.Format("{0} {1}", hours, am_pm_designator);
						}
					} else if (minutes == 0) {
						text = string.Format("{0}", hours);
					} else {
						if (System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortTimePattern.StartsWith(am_pm_designator, StringComparison.CurrentCultureIgnoreCase)) {
							text = string.Format("{0}:{1}", hours, minutes);
						} else {
							text = string.Format("{0}:{1}", hours, minutes);
						}
					}
				}
				sb.AppendFormat(@"<div class=""{0} p l{1}"">", cls, count);
				sb.Append(text);
				sb.Append(@"</div>");
				count++;
			}
		}

		/// <summary>
		/// Joins the date part of d with time of day t through GetLocalizedDate, then sets the
		/// window from the result.
		/// </summary>
		protected void setDates(DateTime d, TimeSpan t){
			d = Obbevo.Core.Utilities.GetLocalizedDate(d.ToShortDateString() + " " + t.ToString());
			setDates(d);
		}
		/// <summary>
		/// The end is the start plus the configured hours, e.g. 8:00 with 12 gives 20:00.
		/// </summary>
		protected void setDates(DateTime d){
			this._startDate = d;
			this._endDate = d.AddHours(Obbevo.Ems.Configuration.EmsParameters.BookNumberOfHoursToDisplay);
		}

		/// <summary>
		/// Shows one long date, or a start-to-end range when the window crosses midnight, followed
		/// by the timezone text. With a 12-hour window, a noon start shows one date even though it
		/// ends at midnight the next day.
		/// </summary>
		protected string displayDate{
			get{
				if(Obbevo.Ems.Configuration.EmsParameters.BookNumberOfHoursToDisplay == 12){
					if (_startDate.Hour == 12)
						return _startDate.ToLongDateString() + " " + this._timezoneDisplay;
					else if (_startDate.Date != _endDate.Date)
						return _startDate.ToLongDateString() + " - " + _endDate.ToLongDateString() + " " + this._timezoneDisplay;
					else
						return _startDate.ToLongDateString() + " " + this._timezoneDisplay;
				}else{
					if (_startDate.Date != _endDate.Date)
						return _startDate.ToLongDateString() + " - " + _endDate.ToLongDateString() + " " + this._timezoneDisplay;
					else
						return _startDate.ToLongDateString() + " " + this._timezoneDisplay;
				}
			}
		}
	}
}
