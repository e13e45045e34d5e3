/*
 * Base page logic for browsing booked events across five tabs: daily, weekly and monthly lists,
 * plus weekly and monthly calendars. HandleLoad picks the page size, the active view and the date
 * range for the tab. bindPage then sorts the shared booking collection and binds it to either the
 * list grid or the calendar repeaters. The calendar repeater handlers read the same bookings,
 * holidays, _startDate, _endDate and _dateForDisplay to fill each week row and day cell. Callbacks
 * are answered by buildCallbackResult as a JSON object, with the current page number taken from
 * the onPage property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Obbevo.Core;
using Obbevo.Ems.Categories;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.UserDefinedFields;
using Obbevo.Ems.Web.Sites.VirtualEms.Controls;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Security;
using Obbevo.Web.Controls;
using Utilities = Obbevo.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms {
    /// <summary>
    /// Holds per-request browse state in fields filled by getStartDate, getEndDate and setPageSize;
    /// the rendering helpers below assume those fields are already set for the current tab.
    /// </summary>
    public class BaseBrowseEvents : BasePage, ICallbackEventHandler, IRegisterHolidays {
		#region Fields
        /// <summary>
        /// Culture format used both to find the first day of the week in getStartDate and to name
        /// the calendar day columns, so week layout follows the current culture.
        /// </summary>
        protected DateTimeFormatInfo _dateFormatInfo = CultureInfo.CurrentCulture.DateTimeFormat;
        /// <summary>
        /// Bookings for the current range; bindPage sorts them in place and the calendar cell
        /// handler queries them per day, so they must be loaded before bindPage runs.
        /// </summary>
        protected BookingsCollection<BrowseEventsBooking> _bookings = new BookingsCollection<BrowseEventsBooking>();
        protected DateTime _startDate;
        protected DateTime _endDate;
        /// <summary>
        /// Anchor date for headers and month highlighting; only getStartDate assigns it, and it may
        /// differ from _startDate, which is rolled back to a week or month boundary.
        /// </summary>
        protected DateTime _dateForDisplay;
        protected bool _rolllupToReservation;
        protected HolidaysCollection _holidays = new HolidaysCollection();
        /// <summary>
        /// Default of 10 is replaced by setPageSize on load; it is the number of events shown per
        /// grouping before "more events" text or paging controls appear.
        /// </summary>
        protected int _pageSize = 10;
        /// <summary>
        /// Compared against "Date" and "LocationDisplay" by the header helpers to decide whether a
        /// group header gets the extra events text.
        /// </summary>
        protected string _activeGrouping = "Date";
        #endregion

        #region Enums
        /// <summary>
        /// Numeric values must match the tab numbers passed from the client, such as the 0, 3 and 4
        /// used in WireUpJSEvents, and the index comparisons elsewhere rely on list tabs being 0 to
        /// 2 and calendars 3 and 4.
        /// </summary>
        protected enum TabsIndex
        {
            DailyList = 0,
            WeeklyList = 1,
            MonthlyList = 2,
            WeeklyCalendar = 3,
            MonthlyCalendar = 4
        }
        #endregion

		#region Private Methods
        #region HandleLoad
        /// <summary>
        /// The order matters: the page size and view are set first, then getStartDate fills
        /// _startDate and _dateForDisplay, which getEndDate needs for the monthly calendar.
        /// </summary>
        protected void HandleLoad(MultiView BrowseEventsMultiView, int tabIndex, BrowseEventsGrid ListViewGrid, ObbevoRadioButton GroupByLocation, ObbevoRadioButton GroupByGroup)
        {
            // Set the pagesize based on the tab that was loaded
            setPageSize(tabIndex);
            setMultiViewActiveIndex(BrowseEventsMultiView, tabIndex);

            // Get the date range to display on the event tabs
            _startDate = getStartDate((TabsIndex)tabIndex, WebUser.TodayForUser, 0);
            _endDate = getEndDate((TabsIndex)tabIndex, _startDate);

            ListViewGrid.SortFieldsRegistered = true;
            // Registers the default sort and grouping state as hidden fields, so later callbacks
            // send back TimeEventStart ascending, grouped by Date, until the user changes them.
            this.Page.ClientScript.RegisterHiddenField(ListViewGrid.SortColumnEmsDataId, "TimeEventStart");
            this.Page.ClientScript.RegisterHiddenField(ListViewGrid.SortDirectionEmsDataId, "ASC");
            this.Page.ClientScript.RegisterHiddenField(ListViewGrid.GroupByEmsDataId, "Date");

            // Paging starts on page 0; the onPage property reads this field back on later
            // callbacks.
            this.Page.ClientScript.RegisterHiddenField("ems_onPage", "0");

            // Location grouping is hidden when events roll up to reservations or when locations
            // are not shown at all.
            if (_rolllupToReservation || !EmsParameters.BrowseEventsShowLocation)
            {
                GroupByLocation.Visible = false;
            }

            GroupByGroup.Visible = EmsParameters.BrowseEventsShowGroupName;
        }
        #endregion

        #region WireUpJSEvents
        /// <summary>
        /// The same today string is sent with tab numbers 0, 3 and 4 (DailyList, WeeklyCalendar,
        /// MonthlyCalendar), so "This week" and "This month" open the calendar views.
        /// </summary>
        protected void WireUpJSEvents(LinkButton TodayButton, LinkButton ThisWeekButton, LinkButton ThisMonthButton, RadioButton GroupByDate, ObbevoRadioButton GroupByGroup, ObbevoRadioButton GroupByLocation)
        {
            string todayStr = Utilities.GetLocalizedDateWithDay(WebUser.TodayForUser);
            TodayButton.OnClientClick = "return Obbevo.BrowseCommon.loadSpecificByDate('" + todayStr + "', 0);";
            ThisWeekButton.OnClientClick = "return Obbevo.BrowseCommon.loadSpecificByDate('" + todayStr + "', 3);";
            ThisMonthButton.OnClientClick = "return Obbevo.BrowseCommon.loadSpecificByDate('" + todayStr + "', 4);";

            // Each radio button passes the booking property name that bindPage later uses as its
            // first sort key and grouping column.
            GroupByDate.Attributes.Add("onclick", "Obbevo.Grid.groupByChanged('Date', 'ListViewGrid')");
            GroupByGroup.Attributes.Add("onclick", "Obbevo.Grid.groupByChanged('GroupName', 'ListViewGrid')");
            GroupByLocation.Attributes.Add("onclick", "Obbevo.Grid.groupByChanged('LocationDisplay', 'ListViewGrid')");
        }
        #endregion

        #region PageJs
        /// <summary>
        /// Returns one chained var statement: every pair ends with a comma except the last, which
        /// closes the statement with a semicolon. Callers must emit the whole builder unchanged.
        /// </summary>
        protected StringBuilder PageJs(DatePicker BrowseDate, LocalizableLabel OnDateLabel, int tabIndex, BrowseEventsGrid ListViewGrid, ImageButton moveNext, ImageButton movePrevious)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("var sOnDateLabelId = '{0}',", OnDateLabel.ClientID);
            sb.AppendFormat("sDateId = '{0}',", BrowseDate.BoxClientId);
            // Resource texts are HTML-encoded before being placed inside double-quoted script
            // strings.
            sb.AppendFormat("ems_PauseToLoadMsg = \"{0}\",", this.Server.HtmlEncode(Resources.ScreenText.PauseToLoadTip));
            sb.AppendFormat("ems_tabToLoad = '{0}',", tabIndex);
            // Sends "1" or "0" instead of a boolean, telling the client whether any tooltip fields
            // exist.
            sb.AppendFormat("ems_haveFieldsForTip = \"{0}\",", ToolTipFields.Count > 0 ? "1" : "0");
            sb.AppendFormat("ems_lvg = '{0}',", ListViewGrid.ClientID);
            sb.AppendFormat("ems_btnNext = '{0}',", moveNext.ClientID);
            sb.AppendFormat("ems_btnPrev = '{0}',", movePrevious.ClientID);
            sb.AppendFormat("ems_LocTitle = \"{0}\",", this.Server.HtmlEncode(Resources.PageTitles.LocationDetails));
            // The details dialog title follows the same collapse-to-reservation setting that
            // decides whether bookings or reservations are shown.
            if (EmsParameters.BrowseEventsCollapseToReservation)
            {
                sb.AppendFormat("ems_DetailsTitle = \"{0}\";", this.Server.HtmlEncode(Resources.PageTitles.ReservationDetails));
            }
            else
            {
                sb.AppendFormat("ems_DetailsTitle = \"{0}\";", this.Server.HtmlEncode(Resources.PageTitles.BookingDetails));
            }

            return sb;
        }
        #endregion

        #region getDisplayDate
        /// <summary>
        /// Daily uses the full _dateForDisplay, monthly uses the year-month pattern, and weekly
        /// shows the seven-day span from _startDate. An unknown tab number yields an empty string.
        /// </summary>
        protected string getDisplayDate(int tabNumber)
        {
            switch ((TabsIndex)tabNumber)
            {
                case TabsIndex.DailyList:
                    return _dateForDisplay.ToLongDateString();
                case TabsIndex.MonthlyList:
                case TabsIndex.MonthlyCalendar:
                    return _dateForDisplay.ToString("Y", CultureInfo.CurrentCulture);
                case TabsIndex.WeeklyList:
                case TabsIndex.WeeklyCalendar:
                    return String.Format(CultureInfo.CurrentCulture, "{0} - {1}", _startDate.ToLongDateString(), _startDate.AddDays(6).ToLongDateString());
                default:
                    return String.Empty;
            }
        }
        #endregion

        #region setMultiViewActiveIndex
        /// <summary> 
        /// Determines which tab shows (table grid or calendar)
        /// </summary>
        /// <param name="BrowseEventsMultiView"></param>
        /// <param name="tabNumber"></param>
        protected void setMultiViewActiveIndex(MultiView BrowseEventsMultiView, int tabNumber)
        {
            // Tabs 0 to 2 use the grid view at index 0, and both calendar tabs use index 1;
            // bindPage applies the same split.
            if (tabNumber < (int)TabsIndex.WeeklyCalendar)
            {
                BrowseEventsMultiView.ActiveViewIndex = 0;
            }
            else
            {
                BrowseEventsMultiView.ActiveViewIndex = 1;
            }
        }
        #endregion

        #region setPageSize
        /// <summary> 
        /// Determines how many input to display for a tab
        /// </summary>
        /// <param name="tabNumber"></param>
        protected void setPageSize(int tabNumber)
        {
            // Weekly list and weekly calendar share one setting; the monthly list, the monthly
            // calendar and any other number fall through to the monthly setting.
            if (tabNumber == (int)TabsIndex.DailyList)
            {
                _pageSize = EmsParameters.BrowseNumberOfEventsToDisplayOnDailyView;
            }
            else if (tabNumber == (int)TabsIndex.WeeklyList || tabNumber == (int)TabsIndex.WeeklyCalendar)
            {
                _pageSize = EmsParameters.BrowseNumberOfEventsToDisplayOnWeeklyView;
            }
            else
            {
                _pageSize = EmsParameters.BrowseNumberOfEventsToDisplayOnMonthlyView;
            }
        }
        #endregion

        #region getStartDate
        /// <summary>
        /// Moves selectedDate by movingMultiplier days, weeks or months for the tab, and records
        /// the moved date in _dateForDisplay before it is snapped back to a boundary.
        /// </summary>
        protected DateTime getStartDate(TabsIndex viewType, DateTime selectedDate, int movingMultiplier)
        {
            switch (viewType)
            {
                case TabsIndex.DailyList:
                    _dateForDisplay = selectedDate.AddDays(movingMultiplier);
                    return _dateForDisplay;

                case TabsIndex.WeeklyList:
                case TabsIndex.WeeklyCalendar:
                    DateTime weekStart = selectedDate.AddDays(7 * movingMultiplier);
                    _dateForDisplay = weekStart;
                    // Walks back one day at a time to the culture's first day of the week. For
                    // example, a Wednesday with a Sunday start goes back three days; a date
                    // already on that day is returned unchanged.
                    while (weekStart.DayOfWeek != _dateFormatInfo.FirstDayOfWeek)
                        weekStart = weekStart.AddDays(-1);
                    return weekStart;

                case TabsIndex.MonthlyList:
                    DateTime adjustedDate = selectedDate.AddMonths(movingMultiplier);
                    _dateForDisplay = adjustedDate;
                    // Subtracting Day - 1 lands on the 1st; for example, the 15th with a
                    // multiplier of 1 moves to the 15th of the next month and returns the 1st of
                    // that month.
                    return adjustedDate.AddDays(-(adjustedDate.Day - 1));

                case TabsIndex.MonthlyCalendar:
                default:
                    DateTime monthStart = selectedDate.AddMonths(movingMultiplier);
                    _dateForDisplay = monthStart;
                    // Snaps to the 1st of the month, then walks back so the first grid row starts
                    // on a full week that may include days from the previous month.
                    monthStart = new DateTime(monthStart.Year, monthStart.Month, 1);
                    while (monthStart.DayOfWeek != _dateFormatInfo.FirstDayOfWeek)
                        monthStart = monthStart.AddDays(-1);
                    return monthStart;
            }
        }
        #endregion

        #region getEndDate
        /// <summary>
        /// Derives the inclusive end of the range from startDate: a short-date string with a time
        /// appended is passed to Utilities.GetLocalizedDate, so it depends on the current culture's
        /// short date format.
        /// </summary>
        protected DateTime getEndDate(TabsIndex viewType, DateTime startDate)
        {
            switch (viewType)
            {
                case TabsIndex.DailyList:
                    // Daily and weekly ranges end at 23:59 on the last day; weekly covers
                    // startDate plus six days.
                    return Utilities.GetLocalizedDate(startDate.ToShortDateString() + " 23:59");

                case TabsIndex.WeeklyList:
                case TabsIndex.WeeklyCalendar:
                    return Utilities.GetLocalizedDate(startDate.AddDays(6).ToShortDateString() + " 23:59");

                case TabsIndex.MonthlyList:
                    // startDate is already the 1st here, so this yields 00:00 on the 1st of the
                    // following month.
                    DateTime monthListEnd = startDate.AddMonths(1);
                    return Utilities.GetLocalizedDate(monthListEnd.AddDays(-(monthListEnd.Day - 1)).
                                                                    ToShortDateString() + " 00:00");

                case TabsIndex.MonthlyCalendar:
                default:
                    // Uses _dateForDisplay, not startDate, because startDate may fall in the
                    // previous month; the search starts on the 1st of the month after the
                    // displayed one.
                    DateTime monthEnd = new DateTime(_dateForDisplay.Year, _dateForDisplay.Month, 1).AddMonths(1);

                    int firstdayofweek = Utilities.GetInt(Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
                    // The empty loop body leaves firstdayofweek increased by 7, so subtracting 1
                    // below never goes negative.
                    for (int i = 0; i < 7; i++, firstdayofweek++) ;

                    // The target is the day before the first day of the week, which is the last
                    // column of the grid. With Sunday (0) first, (0 + 7 - 1) % 7 = 6, so monthEnd
                    // moves forward to a Saturday, or stays if it is already one.
                    while (((int)monthEnd.DayOfWeek) != ((firstdayofweek - 1) % 7))
                        monthEnd = monthEnd.AddDays(1);

                    return Utilities.GetLocalizedDate(monthEnd.ToShortDateString() + " 23:59");
            }
        }
        #endregion

        #region GetCalendarLocationVisibility
        /// <summary>
        /// Returns false whenever events roll up to reservations or locations are hidden.
        /// Otherwise, the link form shows only for users with the location-details role, and the
        /// plain form only for users without it. So at most one of the two is visible.
        /// </summary>
        public bool GetCalendarLocationVisibility(bool isLink)
        {
            if (_rolllupToReservation)
                return false;
            
            if (EmsParameters.BrowseEventsShowLocation)
            {
                bool hasLocationDetails = CurrentPrincipal.IsInRole(VemsRoles.locationdetails);

                if (isLink)
                    return hasLocationDetails && EmsParameters.BrowseEventsLocationFormat != LocationFormats.None;
                else
                    return !hasLocationDetails && EmsParameters.BrowseEventsLocationFormat != LocationFormats.None;
            }
            else
                return false;
        }
        #endregion

        #region AllowLocationDetails
        /// <summary>
        /// The link and plain-text results are always opposite, both decided only by the
        /// location-details role.
        /// </summary>
        public bool AllowLocationDetails(bool isLink)
        {
            if (isLink)
                return CurrentPrincipal.IsInRole(VemsRoles.locationdetails);
            else
            {
                if (CurrentPrincipal.IsInRole(VemsRoles.locationdetails))
                    return false;
                else
                    return true;
            }
        }
        #endregion

        #region dropEventsInPast
        protected bool dropEventsInPast(int tabNumber)
        {
            // Any tab number above DailyList returns false, so only the daily list can drop past
            // events.
            if (tabNumber > (int)TabsIndex.DailyList)
            {
                return false;
            }

            // Past events are dropped only when the daily view shows the user's own today and the
            // parameter enables it.
            return _startDate.Date == WebUser.TodayForUser.Date && EmsParameters.BrowseEventsDropEventsInPastForToday;
        }
        #endregion

        #region bindPage
        protected void bindPage(int tabNumber, string groupByColumn, string sortColumn, string sortDirection, BrowseEventsGrid ListViewGrid, PlaceHolder CalendarHolder, System.Web.UI.WebControls.Repeater ber)
        {
            // Sort keys apply in order: the grouping column always ascending, then the user's
            // chosen column, then a third key from configuration. Rows inside each group stay
            // together.
            Collection<PropertySorter> compareBookingsProperty = new Collection<PropertySorter>();
            compareBookingsProperty.Add(new PropertySorter(groupByColumn, ListSortDirection.Ascending));
            // Any direction other than exactly "ASC" sorts descending.
            compareBookingsProperty.Add(new PropertySorter(sortColumn, sortDirection == "ASC" ? ListSortDirection.Ascending : ListSortDirection.Descending));
            if (EmsParameters.BrowseEventsThirdLevelSort == BrowseEventsSorting.OrderByAlphabetical)
            {
                compareBookingsProperty.Add(new PropertySorter("EventName", ListSortDirection.Ascending));
            }
            else
            {
                compareBookingsProperty.Add(new PropertySorter("LocationDisplay", ListSortDirection.Ascending));
            }

            // Sorts the shared collection in place, so the grid and the calendar cell lookups both
            // see this order.
            _bookings.Sort(new GenericComparer<Obbevo.Ems.Reservations.Booking>(compareBookingsProperty));

            // List tabs bind the grid, with grouping and sort state passed through; calendar tabs
            // set the day headers and build week rows instead.
            if (tabNumber < (int)TabsIndex.WeeklyCalendar)
            {
                ListViewGrid.DataSource = _bookings;
                ListViewGrid.GroupByColumnName = groupByColumn;
                ListViewGrid.CurrentSortColumn = sortColumn;
                ListViewGrid.CurrentSortDirection = sortDirection;

                ListViewGrid.DataBind();
            }
            else
            {
                setDayNames(CalendarHolder);
                bindCalendarView(ber);
            }
        }
        #endregion

        #region setDayNames
        private void setDayNames(PlaceHolder CalendarHolder)
        {
            // Labels Column0 to Column6 are named from _startDate onward, so the headers follow
            // the culture's first day of the week; a missing label is skipped.
            for (int i = 0; i < 7; i++)
            {
                DateTime theDay = _startDate.AddDays(i);
                Label column = CalendarHolder.FindControl("Column" + i.ToString(CultureInfo.InvariantCulture)) as Label;
                if (column != null)
                {
                    column.Text = _dateFormatInfo.GetDayName(theDay.DayOfWeek);
                }
            }
        }
        #endregion

        #region bindCalendarView
        /// <summary>
        /// Adds one row start every seven days while the running date is before _endDate. For
        /// example, if _endDate lies 34 days and some hours after _startDate, rows start at offsets
        /// 0, 7, 14, 21 and 28, giving five rows.
        /// </summary>
        private void bindCalendarView(System.Web.UI.WebControls.Repeater ber)
        {
            List<DateTime> rowDates = new List<DateTime>();
            DateTime currentDate = _startDate;

            for (int row = 0; currentDate < _endDate; row++)
            {
                rowDates.Add(_startDate.AddDays(7 * row));
                currentDate = currentDate.AddDays(7);
            }

            // Without a repeater, the row dates are computed but not bound.
            if (ber != null)
            {
                ber.DataSource = rowDates;
                ber.DataBind();
            }
        }
        #endregion

        #region BindCalendarRows
        /// <summary>
        /// Header, footer and separator items are ignored; each data item is a week start expanded
        /// into seven consecutive dates for the nested "bec" repeater.
        /// </summary>
        protected void BindCalendarRows(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                DateTime weekStart = (DateTime)e.Item.DataItem;
                System.Web.UI.WebControls.Repeater CalendarCellRepeater = (System.Web.UI.WebControls.Repeater)e.Item.FindControl("bec");
                if (CalendarCellRepeater == null) { return; }
                List<DateTime> cellDates = new List<DateTime>(7);
                DateTime weekEnd = weekStart.AddDays(7);
                // weekStart is reused as the loop cursor, stepping a day at a time up to, but
                // excluding, weekEnd.
                for (; weekStart < weekEnd; weekStart = weekStart.AddDays(1))
                {
                    cellDates.Add(weekStart);
                }

                CalendarCellRepeater.DataSource = cellDates;
                CalendarCellRepeater.DataBind();
            }
        }
        #endregion

        #region BindCalendarCells
        /// <summary>
        /// Fills one day cell: the day link, a CSS class, that day's bookings, a "more events" link
        /// and holidays.
        /// </summary>
        protected void BindCalendarCells(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
            {
                DateTime td = (DateTime)e.Item.DataItem;

                HyperLink dayLink = e.Item.FindControl("cd") as HyperLink;
                if (dayLink != null)
                {
                    dayLink.Text = td.Day.ToString(CultureInfo.CurrentCulture);
                    // Clicking a day number opens that date on the daily list tab (0).
                    dayLink.Attributes.Add("onclick", "Obbevo.BrowseCommon.loadSpecificByDate('" + Utilities.GetLocalizedDateWithDay(td) + "', 0);");
                }

                // Falls back to the server's today when there is no web user.
                DateTime today = WebUser == null ? DateTime.Today : WebUser.TodayForUser;
                // Class precedence is today first, then days outside the displayed month, then
                // weekends; a cell that matches none keeps its existing class.
                if (today.Date == td.Date)
                {
                    ((TableCell)e.Item.FindControl("cc")).CssClass = "todayCell";
                }
                else if(td.Month != _dateForDisplay.Month)
                {
                    ((TableCell)e.Item.FindControl("cc")).CssClass = "notCurrentMonthCell";
                }
                else if (td.DayOfWeek == DayOfWeek.Saturday || td.DayOfWeek == DayOfWeek.Sunday)
                {
                    ((TableCell)e.Item.FindControl("cc")).CssClass = "weekend";
                }

                System.Web.UI.WebControls.Repeater eventRepeater = e.Item.FindControl("er") as System.Web.UI.WebControls.Repeater;
                if (eventRepeater != null)
                {
                    // GetBookingsForDate is called twice, once to test for any bookings and once
                    // to bind; an empty day hides the repeater.
                    if (_bookings.GetBookingsForDate(td).Count > 0)
                    {
                        eventRepeater.Visible = true;
                        eventRepeater.DataSource = _bookings.GetBookingsForDate(td);
                        eventRepeater.DataBind();
                    }
                    else
                    {
                        eventRepeater.Visible = false;
                    }

                    HyperLink moreEvents = e.Item.FindControl("MoreEvents") as HyperLink;
                    if (moreEvents != null)
                    {
                        // Counts events for the date key beyond the page size. For example, 13
                        // events with a page size of 10 gives 3 and plural text; a result of 0 or
                        // below hides the link.
                        int numberOfAdditionalEvents = _bookings.NumberOfEventsForGrouping(td.Date.ToShortDateString()) - _pageSize;
                        if (numberOfAdditionalEvents > 0)
                        {
                            moreEvents.Attributes.Add("onclick", "Obbevo.BrowseCommon.loadSpecificByDate('" + Utilities.GetLocalizedDateWithDay(td) + "', 0);");
                            if (numberOfAdditionalEvents == 1)
                            {
                                moreEvents.Text = String.Format(CultureInfo.CurrentCulture, Resources.ScreenText.AdditionalEventsSingularFormat, numberOfAdditionalEvents, EmsParameters.EventsTitleSingular);
                            }
                            else
                            {
                                moreEvents.Text = String.Format(CultureInfo.CurrentCulture, Resources.ScreenText.AdditionalEventsPluralFormat, numberOfAdditionalEvents, EmsParameters.EventsTitlePlural);
                            }
                        }
                        else
                        {
                            moreEvents.Visible = false;
                        }
                    }
                }

                System.Web.UI.WebControls.Repeater holidayRepeater = e.Item.FindControl("hr") as System.Web.UI.WebControls.Repeater;
                if (holidayRepeater != null)
                {
                    holidayRepeater.DataSource = _holidays.GetByDate(td);
                    holidayRepeater.DataBind();
                }
            }
        }
        #endregion

        #region tabIndex
        /// <summary>
        /// Base value 0 is the daily list, which sends GetMoreEventsForGrouping down its paging
        /// branch unless a subclass overrides it.
        /// </summary>
        protected virtual int tabIndex
        {
            get
            {
                return 0;
            }
        }
        #endregion

        #region GetMoreEventsForGrouping
        /// <summary>
        /// Builds HTML for a group header. It returns an empty string when the group fits in one
        /// page; otherwise, weekly and later tabs get summary text and the daily tab gets paging
        /// controls.
        /// </summary>
        protected string GetMoreEventsForGrouping(string groupingPart, bool asLink)
        {
            int numberOfEvents = _bookings.NumberOfEventsForGrouping(groupingPart);
            int numberOfAdditionalEvents = numberOfEvents - _pageSize;
            if (numberOfAdditionalEvents > 0 )
            {
                string additionalEventText;
                if (numberOfAdditionalEvents == 1)
                {
                    additionalEventText = String.Format(CultureInfo.CurrentCulture, Resources.ScreenText.AdditionalEventsSingularFormat, numberOfAdditionalEvents, EmsParameters.EventsTitleSingular);
                }
                else
                {
                    additionalEventText = String.Format(CultureInfo.CurrentCulture, Resources.ScreenText.AdditionalEventsPluralFormat, numberOfAdditionalEvents, EmsParameters.EventsTitlePlural);
                }
                if (tabIndex >= (int)TabsIndex.WeeklyList)
                {
                    if (asLink)
                    {
                        // groupingPart is parsed back into a date, so for links it must be a date
                        // string such as the short date passed by GetDateWithDay.
                        DateTime theDay = Utilities.GetLocalizedDate(groupingPart);
                        return string.Format(@"<span class='additionalEvents'><a href=""#"" onclick='Obbevo.BrowseCommon.loadSpecificByDate(""{0}"", 0);' class=""additionalEvents"">{1}</a></span>",
                                                                Utilities.GetLocalizedDateWithDay(theDay), additionalEventText);
                    }
                    else
                    {
                        return string.Format(@"<span class='additionalEvents'>{0}</span>", additionalEventText);
                    }
                }
                else
                {
                    int partialPageOffset;
                    // Counts a trailing partial page; numberOfEvents / _pageSize is integer
                    // division, so the ceiling call does not change it. For example, 25 events
                    // with a page size of 10 gives 2 full pages plus 1 partial, so 3 pages.
                    if (numberOfEvents % _pageSize == 0)
                        partialPageOffset = 0;
                    else
                        partialPageOffset = 1;
                    int numberOfFullPages = (int)Math.Ceiling(Utilities.GetDouble(numberOfEvents / _pageSize));
                    int numberOfPages = partialPageOffset + numberOfFullPages;
                    StringBuilder buildup = new StringBuilder();
                    buildup.Append(@"<span class='additionalEvents'>");

                    buildup.AppendFormat(@"<input type=""image"" name=""movePagePrevious"" id=""movePagePrevious"" src=""images/btn-ArrowBack.png"" alt=""{0}"" onclick=""return Obbevo.BrowseCommon.movePage(-1);"" style=""border-width:0px;"" />", Resources.ScreenText.Previous);
                    // On the last page, Next calls movePage(0), which still posts back but leaves
                    // onPage unchanged.
                    if (onPage + 1 != numberOfPages)
                    {
                        buildup.AppendFormat(@"&nbsp;<input type=""image"" name=""movePageNext"" id=""movePageNext"" src=""images/btn-ArrowForward.png"" alt=""{0}"" onclick=""return Obbevo.BrowseCommon.movePage(1);"" style=""border-width:0px;"" />", Resources.ScreenText.Next);
                    }
                    else //disable: reuse this tag and use a zero to cause postback but not change page
                    {
                        buildup.AppendFormat(@"&nbsp;<input type=""image"" name=""movePageNext"" id=""movePageNext"" src=""images/btn-ArrowForward.png"" alt=""{0}"" onclick=""return Obbevo.BrowseCommon.movePage(0);"" style=""border-width:0px;"" />", Resources.ScreenText.Next);
                    }

                    buildup.AppendFormat(Resources.ScreenText.PageXofY, onPage + 1, numberOfPages);
                    // Writes the full-page count, not numberOfPages, into the hidden field that
                    // the onPage property compares against on the next callback.
                    buildup.AppendFormat(@"<input type=""hidden"" id=""ems_numberOfPages"" name=""ems_numberOfPages"" value=""{0}"" />", numberOfFullPages);
                    buildup.Append(@"</span>");

                    return buildup.ToString();
                }
            }
            else
            {
                return String.Empty;
            }
        }
        #endregion

        #region GetHolidaysForDate
        /// <summary>
        /// Accepts any value Utilities.GetDate can convert and emits one span per holiday on that
        /// date, or an empty string when there are none.
        /// </summary>
        protected string GetHolidaysForDate(object d)
        {
            HolidaysCollection holidays = _holidays.GetByDate(Utilities.GetDate(d));
            StringBuilder holidaysHtml = new StringBuilder();

            foreach (Holiday h in holidays)
            {
                holidaysHtml.AppendFormat(@"<span class=""gridHolidays"">{0}</span>", h.Description);
            }
            return holidaysHtml.ToString();
        }
        #endregion

        #region GetDateWithDay
        protected string GetDateWithDay(object d)
        {
            // Only Date grouping adds the extra events text (as a link) and holiday spans beneath
            // the date.
            if (_activeGrouping == "Date")
            {
                return Utilities.GetLocalizedDateWithDay(d) + "&nbsp;" + GetMoreEventsForGrouping(Utilities.GetDate(d).Date.ToShortDateString(), true) + "<br />" + GetHolidaysForDate(d);
            }
            else
            {
                return Utilities.GetLocalizedDateWithDay(d);
            }
        }
        #endregion

        #region GetLocationHeader
        protected string GetLocationHeader(object l, object buildingCode, object roomDesc)
        {
            if (_activeGrouping == "LocationDisplay")
            {
                // The grouping key is the building code and room description joined by a space;
                // the extra events text is plain, not a link.
                return l + "&nbsp;" + GetMoreEventsForGrouping((buildingCode.ToString() + " " + roomDesc.ToString()), false);
            }
            else
            {
                return l.ToString();
            }
        }
        #endregion

        #region onTabCallbackKey
        protected string onTabCallbackKey
        {
            get
            {
                return "BrowseEventsSelectedTab";
            }
        }
        #endregion

        #region buildCallbackResult
        protected string buildCallbackResult(Control mainControlToRender, int tabNumber, ObbevoRadioButton GroupByGroup, ObbevoRadioButton GroupByLocation, RadioButton GroupByDate, BrowseEventsGrid ListViewGrid)
        {
            GroupByGroup.Visible = EmsParameters.BrowseEventsShowGroupName;
            GroupByLocation.Checked = false;
            GroupByGroup.Checked = false;
            GroupByDate.Checked = false;

            // The grouping comes from the callback parameters and defaults to "Date"; an
            // unrecognised value leaves all three radio buttons unchecked.
            string groupByExpression = _callbackParameters.ContainsKey(ListViewGrid.GroupByEmsDataId) ? _callbackParameters[ListViewGrid.GroupByEmsDataId].ToString() : "Date";
            switch (groupByExpression)
            {
                case "Date": GroupByDate.Checked = true; break;
                case "LocationDisplay": GroupByLocation.Checked = true; break;
                case "GroupName": GroupByGroup.Checked = true; break;
                default: break;
            }
            StringBuilder callbackResult = new StringBuilder();
            // Builds a JSON object by hand. Every pair but the last is written with a trailing
            // comma, so resultHtml must stay last.
            callbackResult.Append(@"{");
            callbackResult.Append(BuildJsonPair("dateForDisplay", getDisplayDate(tabNumber), true));
            callbackResult.Append(BuildJsonPair("dateForFilter", Utilities.GetLocalizedDateWithDay(_dateForDisplay), true));
            // onPage is recomputed from the callback parameters, so the client gets the page after
            // the requested move.
            callbackResult.Append(BuildJsonPair("onPage", onPage.ToString(), true));
            callbackResult.Append(BuildJsonPair("resultHtml", mainControlToRender, false)); //Last value for Name/Value pairs has no comma at the end
            callbackResult.Append(@"}");

            return callbackResult.ToString();
        }
        #endregion

        #region onPage
        /// <summary>
        /// Computes the page index from posted values: ems_onPage as the current index, movePage as
        /// the direction, and ems_numberOfPages as the bound. Returns 0 on a first request or when
        /// either paging key is missing.
        /// </summary>
        protected int onPage
        {
            get
            {
                if (Page.IsPostBack)
                {
                    if (_callbackParameters.ContainsKey("ems_numberOfPages"))
                    {
                        if (_callbackParameters.ContainsKey("movePage"))
                        {
                            //                                numberOfPages is a measure of 1 to n                          
                            int numberOfPages = Utilities.GetInt(_callbackParameters["ems_numberOfPages"]);
                            //                                direction is a 1 for forward or -1 for backward
                            int directionToMove = Utilities.GetInt(_callbackParameters["movePage"]);
                            //                                onPage is a measure of 0 to n-1
                            int onPage = Utilities.GetInt(_callbackParameters["ems_onPage"]);
                            // Backward moves stop at 0; for example, ems_onPage 2 with movePage -1
                            // gives 1, and 0 with -1 stays at 0.
                            if (directionToMove == -1)
                            {//Moving back
                                if (onPage > 0)
                                    return onPage - 1;
                                else
                                    return 0;
                            }
                            else if (directionToMove == 1)
                            {//Moving forward
                                // A forward move stays put only when the index equals the posted
                                // page count; any other value, including 0, returns the current
                                // index.
                                if (onPage == numberOfPages)//Since numberOfPages is a base 1 for count
                                    return onPage;
                                else
                                    return onPage + 1;
                            }
                            else
                                return onPage;
                        }
                        else
                            return 0;
                    }
                    else
                        return 0;
                }
                else
                    return 0;
            }
        }
        #endregion
		#endregion
    }
}
