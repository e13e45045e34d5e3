/*
 * Lets a user define how a reservation held in session repeats (daily, weekly, monthly or on
 * picked dates), using the ProcessTemplateId query value to pick the session entries. Page_Load
 * reads the template rules from the session reservation, hides pattern choices the template turns
 * off, and fills the form either from the query string or from the ActiveRecurrenceOptions
 * snapshot saved by an earlier apply. ApplyRecurrence_Click calls buildRecurrence, which turns the
 * form into a Recurrence and a matching snapshot, checks the dates against the template, and
 * stores both in session; the click then puts the recurrence on the reservation and hands a
 * summary to client script. RemoveRecurrence_Click clears the recurrence, and RaiseCallbackEvent
 * redraws the picked-dates calendar when the user moves a month. Every session key ends in
 * _templateId, which Page_Load sets on each request before the click handlers and the callback
 * run.
 */
using System;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Obbevo.Core;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.License;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using Obbevo.Web.Text;
using Resources;
using Obbevo.Ems.Web.Sites.VirtualEms.Controls;
using Utilities = Obbevo.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    /// <summary>
    /// Recurrence page for reservations
    /// </summary>
    public partial class Reservations_Recurrence : BasePage, System.Web.UI.ICallbackEventHandler, IPopupWindow, IRegisterHolidays
    {
        /// <summary>
        /// Suffix for every session key this page reads or writes. It is parsed from the query
        /// string on each request because fields do not survive between requests.
        /// </summary>
        private int _templateId;
        /// <summary>
        /// Per-request cache behind rulesTemplate. It starts null on each request because the page
        /// object is new every time.
        /// </summary>
        private MakeReservationProcessTemplate _rulesTemplate;

        /// <summary>
        /// Returns the rules of the session reservation and caches them for the rest of the
        /// request. While the session has no reservation the result is null and nothing is cached,
        /// so each read tries again. Every caller checks for null and treats it as a timed-out
        /// session.
        /// </summary>
        private MakeReservationProcessTemplate rulesTemplate
        {
            get
            {
                // The key uses _templateId, so this must not run before Page_Load sets it. An
                // earlier read would look up the key ending in 0 and could cache the wrong
                // reservation's rules.
                if (null == _rulesTemplate)
                    if (null != Session["Reservation" + _templateId])
                        _rulesTemplate = ((Reservation)Session["Reservation" + _templateId]).RulesTemplate;

                return _rulesTemplate;
            }
        }

        #region Page Load
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, postbacks and callbacks included, so later handlers build the
            // same session keys.
            _templateId = Utilities.GetInt(Request.QueryString["ProcessTemplateId"]);
            // Help context is set only when the reservation is still in session.
            if (null != rulesTemplate) 
                Master.SetDefaultHelpParentValues( TopicHelp.VemsReservationRecurrenceHelp, ParentTypes.WebTemplate, rulesTemplate.Id );
            Master.RegisterPageCss( "modal" );

            // Index of the pattern panel passed to Obbevo.Recurrence.toggleRadio. The switch below
            // maps 0 to Daily, 1 to Weekly, 2 to Monthly and 3 to Random. It starts at Weekly.
            string selCalFuture = "1";

            // Defines the client flag ems_anchorStartToEnd on every request, postbacks included: 1
            // when the template's anchor-times parameter is on, otherwise 0. Both branches use the
            // key "anchorTimes", so only one value is ever registered.
            if (null != rulesTemplate && rulesTemplate.GetParameter("VEMS_Reservations_AnchorTimes", EmsParameters.ReservationsAnchorTimes))
            {
                Page.ClientScript.RegisterStartupScript(GetType(), "anchorTimes", "var ems_anchorStartToEnd = 1;", true);
            }
            else
            {
                Page.ClientScript.RegisterStartupScript(GetType(), "anchorTimes", "var ems_anchorStartToEnd = 0;", true);
            }          
            
            // The form is built only on the first GET. On postback the controls keep their values
            // through view state, and rebinding would wipe the user's choices.
            if (!Page.IsPostBack)
            {
                // A missing reservation means the session expired. The early return also skips the
                // day lists and the ClientIds block at the end of Page_Load.
                if (null == rulesTemplate)
                {
                    Master.OutMessage = Messages.SessionTimedOut;
                    return;
                }

                #region Options
                // Each pattern radio the template turns off is hidden. The default-pattern logic
                // below looks at Visible to pick a fallback.
                if (rulesTemplate.GetParameter("VEMS_Reservations_HideDailyRecurrence",
                    EmsParameters.RecurrenceHideDailyOption))
                {
                    DailyOption.Visible = false;
                }
                if (rulesTemplate.GetParameter("VEMS_Reservations_HideWeeklyRecurrence",
                    EmsParameters.RecurrenceHideWeeklyOption))
                {
                    WeeklyOption.Visible = false;
                }
                if (rulesTemplate.GetParameter("VEMS_Reservations_HideMonthlyRecurrence",
                    EmsParameters.RecurrenceHideMonthlyOption))
                {
                    MonthlyOption.Visible = false;
                }
                if (rulesTemplate.GetParameter("VEMS_Reservations_HideRandom",
                    EmsParameters.RecurrenceHideRandomOption))
                {
                    RandomOption.Visible = false;
                }

                //Do not allow random if in invitation mode
                if (
                    ((null != rulesTemplate) && (rulesTemplate.AllowInvitations)))
                {
                    RandomOption.Visible = false;
                }
                #endregion

                #region Build abbreviated week day names
                // Rows hold the full day name (list value) and the abbreviated name (list text),
                // in the current culture's week order.
                System.Data.DataTable weekDaysTable = new System.Data.DataTable();
                weekDaysTable.Columns.Add("DayName", typeof(string));
                weekDaysTable.Columns.Add("AbbrDayName", typeof(string));
                // Slots 0 to 2 hold the generic day labels, and slots 3 to 9 receive the seven
                // abbreviated day names in week order.
                string[] holidayDayArray = new string[10];
                holidayDayArray[0] = ScreenText.Day;
                holidayDayArray[1] = ScreenText.Weekday;
                holidayDayArray[2] = ScreenText.WeekendDay;
                // DayOfWeek counts Sunday as 0. If FirstDayOfWeek is Monday, seed runs 1..7 and
                // seed % 7 gives 1,2,3,4,5,6,0, which is Monday through Sunday.
                int seed = Utilities.GetInt(DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek);
                int day;
                for (int i = 0; i < 7; i++)
                {
                    // The post-increment moves seed to the next day after this iteration reads it.
                    day = seed++%7;
                    weekDaysTable.Rows.Add(
                        new object[2]
                            {
                                DateTimeFormatInfo.CurrentInfo.GetDayName((DayOfWeek) day),
                                DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName((DayOfWeek) day)
                            });

                    // Offset by 3 because the first three slots already hold the generic labels.
                    holidayDayArray[i + 3] = DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName((DayOfWeek) day);
                }

                // set up the selection of days of the week
                DaysOfWeek.DataSource = weekDaysTable;
                // The user sees abbreviated names, but the value is the full name in the current
                // culture. That full name is what gets stored in WeeklySelectedDays, matched by
                // FindByValue on restore, and passed to the recurrence.
                DaysOfWeek.DataTextField = "AbbrDayName";
                DaysOfWeek.DataValueField = "DayName";
                DaysOfWeek.DataBind();

                // set up the selection of days of the week for monthly by day type
                MonthlyByTypeOfDay.DataSource = weekDaysTable;
                // Same binding for the monthly "Nth weekday" list, whose full-name value becomes
                // MonthlyXthDay and Recurrence.MonthlyDayOptions.
                MonthlyByTypeOfDay.DataValueField = "DayName";
                MonthlyByTypeOfDay.DataTextField = "AbbrDayName";
                MonthlyByTypeOfDay.DataBind();

                DateTime localDateTime;
                // With no saved snapshot for this template, the form is seeded from the query
                // string: sd is the date, st the start time, et the end time.
                if (null == Session["ActiveRecurrenceOptions" + _templateId])
                {
                    try
                    {
                        // A date that is malformed or out of range falls back to the user's today.
                        // Any other exception is not caught here.
                        localDateTime = Utilities.GetDateFromDateWithDay(Request.QueryString["sd"]);
                    }
                    catch (FormatException)
                    {
                        localDateTime = WebUser.TodayForUser;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        localDateTime = WebUser.TodayForUser;
                    }

                    // Start and end times are copied as raw text. Their parsing waits until
                    // buildRecurrence.
                    StartTime.Text = Request.QueryString["st"];
                    EndTime.Text = Request.QueryString["et"];
                    // Start date and end-by date both begin on the seed date, so a fresh form
                    // covers that one day.
                    StartDate.SelectedDate = EndBy.SelectedDate = localDateTime;

                    // set the day of the week in the weekly repeat section
                    DaysOfWeek.SelectedValue = DateTimeFormatInfo.CurrentInfo.GetDayName(localDateTime.DayOfWeek);

                    // set the day of the month for monthly day of
                    MonthlyDayX.Text = localDateTime.Day.ToString();

                    // Weekly is the default. When it is hidden, the first visible option in the
                    // order Daily, Monthly, Random is checked. If all four are hidden, nothing is
                    // checked.
                    if (!WeeklyOption.Visible)
                    {
                        if (DailyOption.Visible)
                        {
                            DailyOption.Checked = true;
                            // ClientScript ignores a later startup script with the same type and
                            // key, so this "setDisplay" registration wins over the one made after
                            // the branch.
                            Page.ClientScript.RegisterStartupScript(GetType(), "setDisplay",

                                                                    "Obbevo.Recurrence.toggleRadio(0);", true);
                        }
                        else if (MonthlyOption.Visible)
                        {
                            MonthlyOption.Checked = true;
                            Page.ClientScript.RegisterStartupScript(GetType(), "setDisplay",

                                                                    "Obbevo.Recurrence.toggleRadio(2);", true);
                        }
                        else if (RandomOption.Visible)
                        {
                            RandomOption.Checked = true;
                            Page.ClientScript.RegisterStartupScript(GetType(), "setDisplay",

                                                                    "Obbevo.Recurrence.toggleRadio(3);", true);
                        }
                    }
                    else
                    {
                        // selCalFuture keeps its initial 1, so the later registration shows the
                        // weekly panel.
                        WeeklyOption.Checked = true;
                    }
                }
                else
                {
                    string recurrenceOption;

                    // The snapshot exists only after a successful apply and stays until
                    // RemoveRecurrence_Click sets it to null. Reopening the page therefore shows
                    // the last applied pattern.
                    ActiveRecurrenceOptions recOptions = (ActiveRecurrenceOptions) Session["ActiveRecurrenceOptions" + _templateId];

                    recurrenceOption = recOptions.RecurrenceOption;
                    // The cases match the strings buildRecurrence writes. Any other value changes
                    // no pattern control and leaves selCalFuture at 1.
                    switch (recurrenceOption)
                    {
                        case "Daily":
                            selCalFuture = "0";
                            DailyOption.Checked = true;
                            DailyByDayDate.Text = recOptions.DailyEveryXOption.ToString();

                            // Any value other than "EveryDay" restores the weekday-only choice.
                            if (recOptions.DailyPatternOption == "EveryDay")
                                DailyByDay.Checked = true;
                            else
                                DailyByWeekday.Checked = true;

                            break;

                        case "Weekly":
                            selCalFuture = "1";
                            WeeklyOption.Checked = true;
                            WeeklyNumber.Text = recOptions.WeeklyEveryXOption.ToString();

                            // restore the check marks on the weekdays
                            for (int i = 0; i < recOptions.WeeklySelectedDays.Count; i++)
                            {
                                // Each saved value must equal a full day name in the current list,
                                // or FindByValue returns null.
                                DaysOfWeek.Items.FindByValue(
                                    recOptions.WeeklySelectedDays[i].ToString()).
                                    Selected = true;
                            }

                            break;

                        case "Monthly":
                            selCalFuture = "2";
                            MonthlyOption.Checked = true;

                            // Any value other than "MonthDay" restores the "Nth weekday of month"
                            // choice.
                            if (recOptions.MonthlyPatternOption == "MonthDay")
                                MonthlyByDayOfMonth.Checked = true;
                            else
                                MonthlyByTypeOfDayOption.Checked = true;

                            // Both monthly sub-patterns are restored whichever one was chosen,
                            // because the snapshot holds every field.
                            MonthlyDayX.Text = recOptions.MonthlyXDayOfMonth.ToString();
                            MonthlyDayOfMonthX.Text = recOptions.MonthlyEveryXMonths.ToString();
                            MonthlyByTypeOfMonth.Text = recOptions.MonthlyXthMonth.ToString();

                            // The saved values must exist among the dropdown item values for the
                            // selection to be set.
                            MonthlyByTypeFrequency.SelectedValue = recOptions.MonthlyXth.ToString();
                            MonthlyByTypeOfDay.SelectedValue = recOptions.MonthlyXthDay;

                            break;

                        case "Random":
                            selCalFuture = "3";
                            RandomOption.Checked = true;

                            // SelectedIds is the picked-dates string. It goes to the calendar
                            // control and also, encoded as a JavaScript string literal, to the
                            // global emsCalDates.
                            randomDates.SelectedDatesList = recOptions.SelectedIds;

                            //restore the selected dates in the random/fixed dates calendar
                            Page.ClientScript.RegisterStartupScript(GetType(), "setEmsDates",
	                          "emsCalDates = '" + HttpUtility.JavaScriptStringEncode(recOptions.SelectedIds) + "';", true);

                            break;
                    }

                    // "EndAfterOption" is the literal buildRecurrence stores when the
                    // occurrence-count option was checked.
                    if (recOptions.EndAfterOption == "EndAfterOption")
                        EndAfterXOption.Checked = true;
                    else
                        EndAfterDateOption.Checked = true;

                    EndBy.SelectedDate = recOptions.EndByDate;

                    EndAfterX.Text = recOptions.EndAfterXOccurrences.ToString();
                    // Times are saved as TimeSpan. Their ToString text is turned back into a time
                    // and shown in the culture's short time format, so 13:30:00 shows as "1:30 PM"
                    // under en-US.
                    StartTime.Text = Utilities.GetTime(recOptions.StartTime.ToString()).ToShortTimeString();
                    EndTime.Text = Utilities.GetTime(recOptions.EndTime.ToString()).ToShortTimeString();
                    StartDate.SelectedDate = recOptions.StartDate;
                }
                
                // When an earlier branch already registered "setDisplay", this call has no effect.
                Page.ClientScript.RegisterStartupScript(GetType(), "setDisplay",
	                    "Obbevo.Recurrence.toggleRadio(" + selCalFuture + ");", true);
                #endregion
            }

            #region Bind ClientIds
            // The client scripts get the rendered IDs of the inner input boxes of the four time
            // and date controls. A client script block is emitted near the start of the form, so
            // Obbevo.ClientIds exists before the startup scripts run.
            StringBuilder clientIds = new StringBuilder();
            JsonBuilder clientIDown = new JsonBuilder();
            clientIDown.Append("StartTime", StartTime.BoxClientId);
            clientIDown.Append("EndTime", EndTime.BoxClientId);
            clientIDown.Append("StartDate", StartDate.BoxClientId);
            clientIDown.Append("EndDate", EndBy.BoxClientId);
            clientIds.AppendFormat("Obbevo.ClientIds = {0};", clientIDown);
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ClientIds",
                                                        clientIds.ToString(), true);
            #endregion
        }
        #endregion

        /// <summary>
        /// Returns 1 only for empty or null text, so blank count boxes mean "every 1" or "1
        /// occurrence". Other text, including "0", goes to Utilities.GetInt, so "3" yields 3.
        /// </summary>
        private int emptyToOne(TextBox box)
        {
            return !String.IsNullOrEmpty(box.Text) ? Utilities.GetInt(box.Text) : 1;
        }

        /// <summary>
        /// Builds the recurrence from the form and stores it in the session.
        /// </summary>
        private bool buildRecurrence()
        {
            // These two literals are the ones Page_Load and the end-option choice below compare
            // against.
            string endByOption = (EndAfterXOption.Checked)
                                     ? "EndAfterOption"
                                     : "EndByOption";

            // Pattern defaults to Weekly. The four checks run in order, so if several radios came
            // back checked the last one wins, and if none did Weekly stays.
            string recurrenceOption = "Weekly";
            string selCalFuture = "1";

            if (DailyOption.Checked)
            {
                recurrenceOption = "Daily";
                selCalFuture = "0";
            }
            if (WeeklyOption.Checked)
            {
                recurrenceOption = "Weekly";
                selCalFuture = "1";
            }
            if (MonthlyOption.Checked)
            {
                recurrenceOption = "Monthly";
                selCalFuture = "2";
            }
            if (RandomOption.Checked)
            {
                recurrenceOption = "Random";
                selCalFuture = "3";
            }

            // The chosen panel is registered again so that, when validation fails and the form
            // shows again, it opens on the same pattern.
            Page.ClientScript.RegisterStartupScript(GetType(), "setDisplay",
                	                     "Obbevo.Recurrence.toggleRadio(" + selCalFuture + ");",
                                         true);

            // Both times are required. This exit sets no message. Every failing exit rebinds the
            // picked-dates calendar so it renders again on the returned page.
            if (String.IsNullOrEmpty(StartTime.Text) ||
                String.IsNullOrEmpty(EndTime.Text))
            {
                randomDates.BindCalendar();
                return false;
            }

            // start building the recurrence object
            Recurrence recur = new Recurrence();
            // Times are parsed in the user's culture, and only the time of day is kept.
            recur.StartTime = Utilities.GetLocalizedTime(StartTime.Text).TimeOfDay;
            recur.EndTime = Utilities.GetLocalizedTime(EndTime.Text).TimeOfDay;
            recur.StartDate = StartDate.SelectedDate;
            // The end-by date is always taken, even when "end after X occurrences" is chosen.
            // EventEndOption below decides which limit applies.
            recur.EndDateTime = EndBy.SelectedDate;

            // The raw text is what appears in the summary sentences, not the parsed times.
            string recStart = StartTime.Text;
            string recEnd = EndTime.Text;

            // store the recurrence information (and re-populate some things) so we can
            // use it later and in the modification popup
            ActiveRecurrenceOptions activeRecOptions = new ActiveRecurrenceOptions();

            // The snapshot records every field, including those of patterns not chosen, so
            // Page_Load can restore the whole form later.
            activeRecOptions.StartTime = recur.StartTime;
            activeRecOptions.EndTime = recur.EndTime;
            activeRecOptions.StartDate = StartDate.SelectedDate;
            activeRecOptions.RecurrenceOption = recurrenceOption;
            activeRecOptions.DailyPatternOption = (DailyByDay.Checked)
                                                      ? "EveryDay"
                                                      : "EveryWeekday";
            // Each "every X" box falls back to 1 when blank.
            activeRecOptions.DailyEveryXOption = emptyToOne(DailyByDayDate);

            activeRecOptions.WeeklyEveryXOption = emptyToOne(WeeklyNumber);

            activeRecOptions.EndByDate = EndBy.SelectedDate;
            activeRecOptions.EndAfterOption = endByOption;
            activeRecOptions.EndAfterXOccurrences = emptyToOne(EndAfterX);

            activeRecOptions.MonthlyPatternOption = (MonthlyByDayOfMonth.Checked)
                                                        ? "MonthDay"
                                                        : "MonthDateOption";
            activeRecOptions.MonthlyXDayOfMonth = emptyToOne(MonthlyDayX);
            activeRecOptions.MonthlyEveryXMonths = emptyToOne(MonthlyDayOfMonthX);
            activeRecOptions.MonthlyXthMonth = emptyToOne(MonthlyByTypeOfMonth);
            // The value of the frequency dropdown item becomes the ordinal for "Nth weekday"
            // patterns.
            activeRecOptions.MonthlyXth = Utilities.GetInt(MonthlyByTypeFrequency.SelectedValue);
            activeRecOptions.MonthlyXthDay = MonthlyByTypeOfDay.SelectedValue;

            // Convert.ToInt32 returns 0 when the hidden field is absent and throws FormatException
            // on non-numeric text.
            activeRecOptions.LastCalendarIndex = Convert.ToInt32(Request.Form["hdLastCalIndex"], CultureInfo.InvariantCulture);
            // Collected for every pattern so the weekly boxes can be restored even when another
            // pattern is applied. The weekly branch rebuilds this list.
            activeRecOptions.WeeklySelectedDays = new System.Collections.ArrayList(7);
            for (int i = 0; i < DaysOfWeek.Items.Count; i++)
                if (DaysOfWeek.Items[i].Selected)
                    activeRecOptions.WeeklySelectedDays.Add(DaysOfWeek.Items[i].Value);

            if (StringComparer.InvariantCultureIgnoreCase.Compare(recurrenceOption, "random") == 0 || ((endByOption != null) && (recurrenceOption.Length > 0)))
            {
                // The occurrence count (1 when blank) and the end option are set before the
                // branch. Each branch below sets its pattern properties before it reads
                // DatesFromRecurrence.
                recur.Occurrences = emptyToOne(EndAfterX);
                recur.EventEndOption = endByOption == "EndByOption"
                                           ? Recurrence.EndOption.ByDate
                                           : Recurrence.EndOption.AfterXOccurrences;

                // Matched in lower case. An unmatched pattern sets no frequency and writes no
                // summary.
                switch (recurrenceOption.ToLowerInvariant())
                {
                    case "daily":
                        if (activeRecOptions.DailyPatternOption == "EveryDay")
                        {
                            // repeat each day from beginning to end
                            // increment by the number of days specified in the textbox
                            recur.EventFrequency = Recurrence.Frequency.Daily;
                            // Every-day mode uses the "every X days" box as the step between
                            // dates.
                            recur.DailyEventDayOption = Recurrence.DailyOption.EveryDay;
                            recur.Interval = emptyToOne(DailyByDayDate);

                            // Each summary uses the last entry of DatesFromRecurrence as the end
                            // date. No summary is written when there are no dates, and that case
                            // is rejected further down.
                            if (recur.DatesFromRecurrence.Count > 0)
                            {
                                // An interval of 1 uses the format without an interval argument.
                                // For example, every 3 days passes start date, last date, start
                                // text, end text and 3.
                                if (recur.Interval == 1)
                                    activeRecOptions.RecurrenceText =
                                        String.Format(ScreenText.DailyRecurrenceEveryDay, activeRecOptions.StartDate,
                                                      Utilities.GetDate((object) recur.DatesFromRecurrence[
                                                          recur.DatesFromRecurrence.Count - 1]), recStart, recEnd);
                                else
                                    activeRecOptions.RecurrenceText =
                                        String.Format(ScreenText.DailyRecurrenceEveryXDays, activeRecOptions.StartDate,
                                                      Utilities.GetDate((object) recur.DatesFromRecurrence[
                                                          recur.DatesFromRecurrence.Count - 1]), recStart, recEnd,
                                                      recur.Interval);
                            }
                        }
                        else
                        {
                            // repeat each weekday from beginning to end
                            recur.EventFrequency = Recurrence.Frequency.Daily;
                            // Weekday-only mode still reads the interval box, but its summary
                            // format takes no interval.
                            recur.DailyEventDayOption = Recurrence.DailyOption.WeekDays;
                            recur.Interval = emptyToOne(DailyByDayDate);
                            string recurrenceText = ScreenText.DailyRecurrenceWeekDays;
                            if (recur.DatesFromRecurrence.Count > 0)
                            {
                                activeRecOptions.RecurrenceText =
                                    String.Format(recurrenceText, activeRecOptions.StartDate,
                                                  Utilities.GetDate((object) recur.DatesFromRecurrence[
                                                      recur.DatesFromRecurrence.Count - 1]), recStart, recEnd);
                            }
                        }

                        break;

                    case "weekly":
                        recur.EventFrequency = Recurrence.Frequency.Weekly;
                        recur.Interval = emptyToOne(WeeklyNumber);
                        // Rebuilt so the days gathered earlier are not added twice.
                        activeRecOptions.WeeklySelectedDays = new System.Collections.ArrayList(7);

                        for (int i = 0; i < DaysOfWeek.Items.Count; i++)
                        {
                            if (DaysOfWeek.Items[i].Selected)
                            {
                                // Each checked full day name goes both to the recurrence and to
                                // the snapshot.
                                recur.AddSelectedDayToCollection(DaysOfWeek.Items[i].Value);
                                activeRecOptions.WeeklySelectedDays.Add(DaysOfWeek.Items[i].Value);
                            }
                        }

                        string daysSelected = "";

                        // Builds a readable list. Monday, Wednesday, Friday gives "Monday,
                        // Wednesday" plus ScreenText.And plus "Friday". Two days are joined only
                        // by the And word, and one day stands alone.
                        for (int i = 0; i < activeRecOptions.WeeklySelectedDays.Count; i++)
                        {
                            if (i == 0)
                                daysSelected = activeRecOptions.WeeklySelectedDays[i].ToString();
                            else if (i == activeRecOptions.WeeklySelectedDays.Count - 1)
                                daysSelected += " " + ScreenText.And + " " +
                                                activeRecOptions.WeeklySelectedDays[i];
                            else
                                daysSelected += ", " + activeRecOptions.WeeklySelectedDays[i];
                        }

                        // With an interval above 1, the format takes the interval as its first
                        // argument. Otherwise the days list comes first.
                        if (recur.Interval > 1)
                        {
                            if (recur.DatesFromRecurrence.Count > 0)
                            {
                                activeRecOptions.RecurrenceText =
                                    String.Format(ScreenText.WeeklyInterval, recur.Interval, daysSelected,
                                                  activeRecOptions.StartDate,
                                                  Utilities.GetDate((object) recur.DatesFromRecurrence[
                                                      recur.DatesFromRecurrence.Count - 1]), recStart, recEnd);
                            }
                        }
                        else
                        {
                            if (recur.DatesFromRecurrence.Count > 0)
                            {
                                activeRecOptions.RecurrenceText =
                                    String.Format(ScreenText.WeeklyNonInterval, daysSelected,
                                                  activeRecOptions.StartDate,
                                                  Utilities.GetDate((object)
                                                      recur.DatesFromRecurrence[
                                                          recur.DatesFromRecurrence.Count - 1]), recStart,
                                                  recEnd);
                            }
                        }

                        break;

                    case "monthly":
                        recur.EventFrequency = Recurrence.Frequency.Monthly;

                        if (activeRecOptions.MonthlyPatternOption == "MonthDay")
                        {
                            // Day-of-month mode steps by MonthlyDayOfMonthX months on day
                            // MonthlyDayX, each defaulting to 1.
                            recur.Interval = emptyToOne(MonthlyDayOfMonthX);
                            recur.ByMonthDay = emptyToOne(MonthlyDayX);
                            // With an interval of 1 the summary format omits the interval.
                            // Otherwise the interval follows the day number.
                            if (recur.Interval == 1)
                            {
                                if (recur.DatesFromRecurrence.Count > 0)
                                {
                                    activeRecOptions.RecurrenceText =
                                        String.Format(ScreenText.MonthlyDayInterval, recur.ByMonthDay,
                                                      activeRecOptions.StartDate,
                                                      Utilities.GetDate((object) recur.DatesFromRecurrence[
                                                          recur.DatesFromRecurrence.Count - 1]), recStart, recEnd);
                                }
                            }
                            else
                            {
                                if (recur.DatesFromRecurrence.Count > 0)
                                {
                                    activeRecOptions.RecurrenceText =
                                        String.Format(ScreenText.MonthlyDayNonInterval,
                                                      recur.ByMonthDay, recur.Interval,
                                                      activeRecOptions.StartDate,
                                                      Utilities.GetDate((object) recur.DatesFromRecurrence[
                                                          recur.DatesFromRecurrence.Count - 1]), recStart, recEnd);
                                }
                            }
                        }
                        else
                        {
                            // Weekday-of-month mode takes its interval from MonthlyByTypeOfMonth,
                            // its ordinal from the frequency dropdown value, and the full day name
                            // from MonthlyByTypeOfDay.
                            recur.Interval = emptyToOne(MonthlyByTypeOfMonth);
                            recur.BySetPos = Utilities.GetInt(MonthlyByTypeFrequency.SelectedValue);
                            recur.MonthlyDayOptions = MonthlyByTypeOfDay.SelectedValue;

                            if (recur.Interval == 1)
                            {
                                if (recur.DatesFromRecurrence.Count > 0)
                                {
                                    // The summary shows the dropdown item's display text for the
                                    // ordinal, not its numeric value.
                                    activeRecOptions.RecurrenceText =
                                        String.Format(ScreenText.MonthlyNonDayInterval,
                                                      MonthlyByTypeFrequency.SelectedItem.Text, recur.MonthlyDayOptions,
                                                      activeRecOptions.StartDate,
                                                      Utilities.GetDate((object) recur.DatesFromRecurrence[
                                                          recur.DatesFromRecurrence.Count - 1]), recStart, recEnd);
                                }
                            }
                            else
                            {
                                if (recur.DatesFromRecurrence.Count > 0)
                                {
                                    activeRecOptions.RecurrenceText =
                                        String.Format(ScreenText.MonthlyNonDayNonInterval,
                                                      MonthlyByTypeFrequency.SelectedItem.Text,
                                                      recur.MonthlyDayOptions,
                                                      recur.Interval,
                                                      activeRecOptions.StartDate,
                                                      Utilities.GetDate((object)
                                                          recur.DatesFromRecurrence[
                                                              recur.DatesFromRecurrence.Count - 1]),
                                                      recStart,
                                                      recEnd);
                                }
                            }
                        }

                        break;

                    case "random":
                        // Picked-dates mode takes its dates from the calendar's selection string.
                        // The same string goes into the snapshot so Page_Load can restore it.
                        recur.EventFrequency = Recurrence.Frequency.Random;
                        recur.SelectedIds = randomDates.SelectedDatesList;
                        activeRecOptions.SelectedIds = recur.SelectedIds;
                        StringBuilder builder = new StringBuilder();
                        builder.Append(ScreenText.RandomRecur);

                        // Sorted so the summary lists dates in order, as ScreenText.RandomRecur
                        // followed by "d1, d2, d3" in short date format.
                        recur.DatesFromRecurrence.Sort();

                        for (int i = 0; i < recur.DatesFromRecurrence.Count; i++)
                        {
                            if (i == 0)
                            {
                                builder.AppendFormat("{0:d}", recur.DatesFromRecurrence[i]);
                            }
                            else
                            {
                                builder.AppendFormat(", {0:d}", recur.DatesFromRecurrence[i]);
                            }
                        }

                        activeRecOptions.RecurrenceText = builder.ToString();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                recur.EventFrequency = Recurrence.Frequency.SingleInstance;
            }

            // A pattern that produces no dates is rejected with a message.
            if (recur.DatesFromRecurrence.Count == 0)
            {
                Master.OutMessage = Messages.NoDatesInRecurrence;
                randomDates.BindCalendar();
                return false;
            }

            // The rules are needed for the checks below. A missing reservation is reported as a
            // timed-out session.
            if (null == rulesTemplate)
            {
                Master.OutMessage = Messages.SessionTimedOut;
                randomDates.BindCalendar();
                return false;
            }

            // The booking-count limit is enforced except in Invitation and Submission modes. With
            // a limit of 10, a pattern yielding 12 dates fails.
            if ((rulesTemplate.TemplateMode != ProcessTemplateModes.Invitation) &&
                (rulesTemplate.TemplateMode != ProcessTemplateModes.Submission))
            {
                if (recur.DatesFromRecurrence.Count > rulesTemplate.MaxNumberOfBookingsAllowedOnReservation)
                {
                    Master.OutMessage = Messages.MaxNumberOfBookingViolation;
                    randomDates.BindCalendar();
                    return false;
                }
            }

            // Sorting makes index 0 the earliest date and the last index the latest for the two
            // window checks.
            recur.DatesFromRecurrence.Sort();


            // The last date is joined with the end time and parsed. Because of .Date only the
            // calendar day is compared with LastAllowedBookingDate.
            if (
                Utilities.GetLocalizedDate(recur.DatesFromRecurrence[recur.DatesFromRecurrence.Count - 1].ToShortDateString() +
                                  " " + recur.EndTime.ToString()).Date > rulesTemplate.LastAllowedBookingDate)
            {
                Master.OutMessage = Messages.LastBookingDateViolation;
                randomDates.BindCalendar();
                return false;
            }

            // When UseMinDays is off, the first date plus start time is compared, time included,
            // with AllowBookingsAfterThisDate.
            if (!rulesTemplate.UseMinDays)
            {
                if ((Utilities.GetLocalizedDate(recur.DatesFromRecurrence[0].ToShortDateString() +
                                  " " + recur.StartTime.ToString()) < rulesTemplate.AllowBookingsAfterThisDate))
                {
                    Master.OutMessage = Messages.FirstBookingDateViolation;
                    randomDates.BindCalendar();
                    return false;
                }
            }

            // Both objects are stored only after every check passes. A failed apply leaves any
            // earlier snapshot and recurrence in place.
            Session["ActiveRecurrenceOptions" + _templateId] = activeRecOptions;
            Session["ActiveRecurrence" + _templateId] = recur;
            return true;
        }

        /// <summary>
        /// Applies the recurrence.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void ApplyRecurrence_Click(object sender, EventArgs e)
        {

                // On success, the objects buildRecurrence just stored in session are read back.
                if (buildRecurrence())
                {
                    ActiveRecurrenceOptions options = (ActiveRecurrenceOptions)Session["ActiveRecurrenceOptions" + _templateId];
                    Recurrence recur = (Recurrence)Session["ActiveRecurrence" + _templateId];

                    // get the current information so we can avoid overwriting it
                    Reservation res = (Reservation)Session["Reservation" + _templateId];
                    // The reservation must be present, since buildRecurrence returned true only
                    // after reading its rules from the same session key in this request.
                    res.PamRecurrenceType = recur.PamRecurrenceType;
                    res.ActiveRecurrence = recur;

                    Session["Reservation" + _templateId] = res;

                    // Joins the dates with commas. Each DateTime is appended through its default
                    // ToString, which uses the current culture's general date and time format.
                    StringBuilder dates = new StringBuilder();

                    bool first = true;
                    foreach (DateTime date in recur.DatesFromRecurrence)
                    {
                        object oDate = date;
                        if (first)
                        {
                            dates.Append(oDate);
                        }
                        else
                        {
                            dates.AppendFormat(",{0}", oDate);
                        }
                        first = false;
                    }

                    // Passes the summary, the date list, true for "recurrence on", and the raw
                    // start and end text to the client. The text values are JavaScript-encoded so
                    // quotes cannot break the literals.
                    Page.ClientScript.RegisterStartupScript(
                        this.GetType(), "applyRecurrence", "Obbevo.Recurrence.apply('" +
                                                                                   HttpUtility.JavaScriptStringEncode(options.RecurrenceText) + "', '" +
                                                                                   dates +
                                                                                   "', true, '" +
                                                                                   HttpUtility.JavaScriptStringEncode(StartTime.Text) +
                                                                                   "', '" + HttpUtility.JavaScriptStringEncode(EndTime.Text) +
                                                                                   "');", true);
                }
                else
                {
                    // When the apply fails, the client setup for both date pickers is registered
                    // again so they work on the page that comes back.
                    Page.ClientScript.RegisterStartupScript(GetType(), "startDate",

                                                            StartDate.WireUpScript, true);
                    Page.ClientScript.RegisterStartupScript(GetType(), "endDate",
                                                            EndBy.WireUpScript, true);
                }
        }

        /// <summary>
        /// Clears the recurrence from the reservation and drops the snapshot, so the next first
        /// load seeds the form from the query string again.
        /// </summary>
        protected void RemoveRecurrence_Click(object sender, EventArgs e)
        {
            Reservation res = (Reservation)Session["Reservation" + _templateId];
            // Without a reservation there is nothing to clear, and the session is reported as
            // timed out.
            if (null == res)
            {
                Master.OutMessage = Messages.SessionTimedOut;
                return;
            }
            res.ActiveRecurrence = null;
            Session["Reservation" + _templateId] = res;
            Session["ActiveRecurrenceOptions" + _templateId] = null;
            // Calls the client with empty text and dates and false to show that no recurrence is
            // active, passing the current time text back.
            Page.ClientScript.RegisterStartupScript(
                this.GetType(), "applyRecurrence", "Obbevo.Recurrence.apply('', '', false, '" +
                                                        HttpUtility.JavaScriptStringEncode(StartTime.Text) +
                                                        "', '" + HttpUtility.JavaScriptStringEncode(EndTime.Text) +
                                                        "');", true);
        }

        /// <summary>
        /// Handles client callbacks. The base call runs first, and work happens only when
        /// ProcessCallback is set. Any exception is turned into the result by HandleCallbackError.
        /// </summary>
        public override void RaiseCallbackEvent(string eventArgument)
        {            
            base.RaiseCallbackEvent(eventArgument);

            if (ProcessCallback)
            {
                try
                {
                    string route = _callbackParameters["router"].ToString();

                    // "moveCal" is the only route handled. Other routes leave _callbackResult as
                    // the base left it.
                    if (route == "moveCal")
                    {
                        // The client's current selection is restored before rebinding so picked
                        // dates stay marked across the month change.
                        randomDates.SelectedDatesList = _callbackParameters["calDates"].ToString();
                        DateTime calendarDate = Utilities.GetLocalizedDate(_callbackParameters["ems_calDate"].ToString());
                        // calMoving is a month offset, such as 1 for next or -1 for previous.
                        // AddMonths clamps the day, so the 31st moved into a 30-day month becomes
                        // the 30th.
                        calendarDate =
                            calendarDate.AddMonths(Utilities.GetInt(_callbackParameters["calMoving"].ToString()));
                        randomDates.DisplayDate = calendarDate;
                        randomDates.BindCalendar();

                        // Returns a JSON object with the new calendar date and the rendered
                        // calendar markup, which the client uses to replace the calendar.
                        StringBuilder sb = new StringBuilder();
                        sb.Append("{");
                        sb.Append(BuildJsonPair("calDate", calendarDate.ToShortDateString(), true));
                        sb.Append(BuildJsonPair("calHtml", randomDates, false));
                        sb.Append("}");

                        _callbackResult = sb.ToString();
                    }

                }
                catch (Exception ex)
                {
                    _callbackResult = HandleCallbackError(ex, _callbackParameters);
                }
            }
        }


        #region IPopupWindow Members

        /// <summary>
        /// Hides Page.Master with a version cast to BaseMasterPage, which gives the handlers
        /// OutMessage, help and CSS registration. The cast throws InvalidCastException if the
        /// master page is of another type.
        /// </summary>
        public BaseMasterPage Master
        {
            get { return (BaseMasterPage) base.Master; }
        }

        #endregion
    }
}
