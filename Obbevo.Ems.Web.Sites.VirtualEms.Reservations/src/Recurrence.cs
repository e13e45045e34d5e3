/*
 * Turns a reservation's recurrence settings into three outputs: the concrete dates it covers, an
 * RFC 2445-style rule string, and a provider recurrence object from the PlanAMeeting types.
 * Callers set the frequency, interval, start and end, end option and the day choices, then read
 * DatesFromRecurrence, DatesAsXml or ToString. The first two run populateDatesFromRecurrence, and
 * so does ToString through DatesFromRecurrence; DatesAsXml does so only when its list looks empty.
 * That method appends to the shared _datesFromRecurrence list and stores the matching provider
 * object in _pamRecurrenceType. For weekly and monthly rules it also rewrites ByDay. Private
 * static helpers find the nth weekday, weekend day or named day of a month, and ToString reads
 * ByDay only after population has run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Xml;


using Obbevo.Providers.PlanAMeeting.Types;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
    /// <summary>
    /// Based on IETF RFC 2445 (http://www.ietf.org/rfc/rfc2445.txt)
    /// </summary>
    [Serializable]
    public sealed class Recurrence
    {
        /// <summary>
        /// Chooses how Daily rules pick their days: EveryDay steps by Interval, WeekDays keeps only
        /// Monday to Friday. Setting it through DailyEventDayOption also rewrites ByDay.
        /// </summary>
        public enum DailyOption
        {
            EveryDay = 0,
            WeekDays = 1
        }

        //type of recurrence Daily,Weekly,Monthly,Yearly
        public enum Frequency
        {
            /// <summary>
            /// ToString upper-cases the member name and writes it as the FREQ value, so renaming a
            /// member changes the rule text. Random takes its dates from SelectedIds and gets an
            /// empty rule string. Yearly has no branch in populateDatesFromRecurrence, so it
            /// produces no dates.
            /// </summary>
            SingleInstance = 0,
			Random = 1,
            Daily = 2,
            Weekly = 3,
            Monthly = 4,
            Yearly = 5
        }

        /// <summary>
        /// Two-letter weekday codes in the form RFC 2445 uses for BYDAY and WKST, numbered Sunday 0
        /// to Saturday 6 like System.DayOfWeek. The default value 0 makes a new instance's
        /// WeekStart SU.
        /// </summary>
        public enum DaysOfWeek
        {
            SU = 0,
            MO = 1,
            TU = 2,
            WE = 3,
            TH = 4,
            FR = 5,
            SA = 6
        }

        ///<summary>
        ///types of Recurrences available
        ///</summary>
        public enum EndOption
        {
            /// <summary>
            /// Because AfterXOccurrences is 0, a new instance counts occurrences until
            /// EventEndOption is set. ByDate stops generation at EndDateTime instead.
            /// </summary>
            AfterXOccurrences = 0,
            ByDate = 1
        }

        /// <summary>
        /// EveryDay stores EVERY_DAY in ByDay. WEEK_DAYS is the comma-separated code list stored by
        /// the WeekDays daily option and by monthly 'weekday' rules. WEEKEND_DAYS is stored by
        /// monthly 'weekend day' rules.
        /// </summary>
        private const string EVERY_DAY = "";
        private const string WEEK_DAYS = "MO,TU,WE,TH,FR";
        private const string WEEKEND_DAYS = "SU,SA";

        /// <summary>
        /// Backing fields for the public rule settings. populateDatesFromRecurrence reads them
        /// through the properties and also writes ByDay back.
        /// </summary>
        private Frequency _frequency;
        private int _interval;
        private DaysOfWeek _weekStart;
        private DateTime _endDateTime;
        private int _occurrences;
        /// <summary>
        /// A value above zero selects the fixed day-of-month form for Monthly rules.
        /// getDateFromMonthDay accepts 1 to 31 and returns DateTime.MinValue for anything else.
        /// </summary>
        private int _byMonthDay;
        private int _byMonth;
        /// <summary>
        /// 1 to 4 pick the first to fourth matching day of a month and -1 the last. For plain 'day'
        /// monthly rules only 1 and -1 produce dates.
        /// </summary>
        private int _bySetPos;
        private string _byDay;

        private DateTime _startDate;
        private DailyOption _dailyOptions;
        private EndOption _endOptions;
        private TimeSpan _startTime;
        private TimeSpan _endTime;

        /// <summary>
        /// Working list that populateDatesFromRecurrence only appends to. DatesFromRecurrence
        /// clears it first, but DatesAsXml does not. Callers receive this same list instance.
        /// </summary>
        private List<DateTime> _datesFromRecurrence = new List<DateTime>();
		/// <summary>
		/// Pipe-separated date strings, read only when EventFrequency is Random.
		/// </summary>
		private string _selectedIds;

        //Recurrence Options
        private List<string> _selectedDaysOfWeek = new List<string>(7);
		/// <summary>
		/// Holds 'day', 'weekday', 'weekend day' (compared case-insensitively) or a weekday name.
		/// Any other text takes the named-day path in monthly generation.
		/// </summary>
		private string _monthlyDayOptions = "day";
        /// <summary>
        /// Set by every Daily population, and by Weekly and Monthly populations that get past their
        /// early returns. SingleInstance and Random leave it as it was.
        /// </summary>
        private BaseRecurrenceType _pamRecurrenceType;

        public Recurrence()
        {
        }

		/// <summary>
		/// Only read for Random rules. It is split on '|' and each piece is passed to
		/// Core.Utilities.GetDate.
		/// </summary>
		public string SelectedIds
		{
			get { return _selectedIds; }
			set { _selectedIds = value; }
		}

        /// <summary>
        /// Picks the branch taken in populateDatesFromRecurrence and the FREQ text written by
        /// ToString.
        /// </summary>
        public Frequency EventFrequency
        {
            get { return _frequency; }
            set { 
                _frequency = value;
            }
        }

        /// <summary>
        /// Number of Every days/weeks/months/years that the reservation will recur
        /// </summary>
        public int Interval
        {
            // Must be above zero for Daily every-day, Weekly and Monthly rules to produce any
            // dates. Weekday-only Daily generation steps one day at a time and does not apply it
            // to the dates. ToString writes INTERVAL only when it is positive.
            get { return _interval; }
            set { 
                _interval = value;
            }
        }

        /// <summary>
        /// day that the week will start on. (usually sunday , but may be another day of the week)
        /// </summary>
        public DaysOfWeek WeekStart
        {
            // Only written out as WKST. The weekly date walk uses the current culture's
            // FirstDayOfWeek instead of this value.
            get { return _weekStart; }
            set { _weekStart = value; }
        }

        /// <summary>
        /// the number of occurrences for this recurrence
        /// </summary>
        public int Occurrences
        {
            // Number of dates wanted under AfterXOccurrences. It is copied into the provider
            // range's NumberOfOccurrences even when generation stops early and yields fewer dates.
            get { return _occurrences; }
            set { _occurrences = value; }
        }

        /// <summary>
        /// A value above zero makes Monthly rules use the fixed day-of-month form and is written as
        /// BYMONTHDAY. ToString also drops a multi-code BYDAY list for monthly rules while it is
        /// set.
        /// </summary>
        public int ByMonthDay
        {
            get { return _byMonthDay; }
            set
            {
                _byMonthDay = value;
            }
        }

        /// <summary>
        /// Only written as BYMONTH when positive; the date generation here does not read it.
        /// </summary>
        public int ByMonth
        {
            get { return _byMonth; }
            set
            {
                _byMonth = value;
            }
        }

        /// <summary>
        /// Translated to the provider's DayOfWeekIndex for relative monthly rules. ToString either
        /// prefixes it to a single BYDAY code or writes it as BYSETPOS.
        /// </summary>
        public int BySetPos
        {
            get { return _bySetPos; }
            set { _bySetPos = value; }
        }

        /// <summary>
        /// BYDAY text. It is overwritten by DailyEventDayOption, rebuilt from the selected days by
        /// weekly population, set by monthly population for weekday, weekend-day and named-day
        /// options, and set by ToString for monthly 'day' rules.
        /// </summary>
        public string ByDay
        {
            get { return _byDay; }
            set { _byDay = value; } 
        }

        /// <summary>
        /// First candidate date. AddDays and AddMonths steps keep its time of day in the generated
        /// dates. Monthly positions rebuilt with new DateTime(year, month, 1) and the getX helpers
        /// return midnight.
        /// </summary>
        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        /// <summary>
        /// Inclusive limit for ByDate rules. Comparisons include the time of day, so an end at
        /// midnight excludes a start-time occurrence later on that same day.
        /// </summary>
        public DateTime EndDateTime
        {
            get { return _endDateTime; }
            set
            {
                _endDateTime = value;
            }
        }

        /// <summary>
        /// Time-of-day values kept with the rule; the date generation and rule text here do not
        /// read them.
        /// </summary>
        public TimeSpan StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        public TimeSpan EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        #region Recurrence Options

        /// <summary>
        /// Setting this also writes ByDay, so assigning ByDay directly and then this property loses
        /// the direct value.
        /// </summary>
        public DailyOption DailyEventDayOption
        {
            get { return _dailyOptions; }
            set
            {
                // The stored option is what the Daily branch of populateDatesFromRecurrence
                // switches on. ToString writes ByDay as BYDAY only when it is non-empty.
                _dailyOptions = value;
                if (value == DailyOption.EveryDay)
                    this.ByDay = EVERY_DAY;
                else
                    this.ByDay = WEEK_DAYS;
            }
        }

		/// <summary>
		/// Valid types are "day" or day of week
		/// </summary>
		public string MonthlyDayOptions
		{
			// The value is lower-cased with the invariant culture before the monthly switches
			// compare it. It must not be null when a relative monthly rule is populated, since
			// ToLower is called on it.
			get { return _monthlyDayOptions; }
			set { _monthlyDayOptions = value; }
		}

		/// <summary>
		/// Daily generation tests for AfterXOccurrences; Weekly and Monthly generation test for
		/// ByDate.
		/// </summary>
		public EndOption EventEndOption
		{
			get { return _endOptions; }
			set { _endOptions = value; }
		}

        /// <summary>
        /// Adds a weekday name for Weekly rules. Names are matched against
        /// DateTimeFormatInfo.CurrentInfo.GetDayName, so they must be the current culture's full
        /// day names, such as 'Monday' under an English culture. Nothing removes entries, so
        /// repeated calls accumulate them.
        /// </summary>
        public void AddSelectedDayToCollection( string dayToAdd )
        {
            _selectedDaysOfWeek.Add(dayToAdd);
        }

        /// <summary>
        /// These are the dates calculated from the recurrences
        /// </summary>
        public List<DateTime> DatesFromRecurrence
        {
            get
            {
                // populateDatesFromRecurrence only appends, so clearing first keeps repeated reads
                // from duplicating dates. Each read recomputes everything, which also replaces
                // _pamRecurrenceType and may rewrite ByDay.
                _datesFromRecurrence.Clear();
                populateDatesFromRecurrence();

                return _datesFromRecurrence;
            }
        }

        /// <summary>
        /// Output is a Dates element with one Date child per entry, each carrying its day in
        /// requestedDate.
        /// </summary>
        public string DatesAsXml
        {
            get
            {
                // Recomputes only when the list is empty or begins with DateTime.MinValue.
                // Otherwise it serialises whatever the last population left, without clearing it.
                if (_datesFromRecurrence.Count == 0 || _datesFromRecurrence[0] == DateTime.MinValue)
                {
                    populateDatesFromRecurrence();
                }
                StringBuilder sb = new StringBuilder();
                // The StringWriter writes into sb, so sb holds the finished XML once the writer
                // has been flushed and closed.
                System.IO.StringWriter sw = new System.IO.StringWriter(sb, CultureInfo.InvariantCulture);
                XmlTextWriter writer = new XmlTextWriter(sw);
                writer.WriteStartElement("Dates");
                for (int i = 0; i < _datesFromRecurrence.Count; i++)
                {
                    writer.WriteStartElement("Date");
                    // Formats with the invariant culture as yyyy-MM-dd, so the time of day is not
                    // written. Convert.ToDateTime on a DateTime returns that same value.
                    writer.WriteAttributeString("requestedDate", Convert.ToDateTime(_datesFromRecurrence[i], CultureInfo.CurrentCulture).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
                return sb.ToString();
            }
        }

        /// <summary>
        /// Builds a semicolon-separated rule of NAME=value parts in a fixed order: FREQ, COUNT,
        /// INTERVAL, BYMONTHDAY, BYDAY, BYMONTH, BYSETPOS, WKST. Reading DatesFromRecurrence inside
        /// it runs a full population, with all that step's side effects.
        /// </summary>
        public override string ToString()
        {
            // Random rules have no rule text, so their dates are carried only by the date list.
            if (EventFrequency == Frequency.Random)
            {
                return "";
            }

            if (EventFrequency == Frequency.Monthly &&
                MonthlyDayOptions != null &&
                MonthlyDayOptions.Length > 0 &&
                MonthlyDayOptions.ToLower() == "day"
                )
            {
                // For monthly 'day' rules ByDay becomes all seven codes before population. The
                // 'day' path of population leaves ByDay alone, so this list is what BYDAY shows;
                // BySetPos -1 then gives BYDAY=SU,MO,TU,WE,TH,FR,SA;BYSETPOS=-1.
                ByDay = "SU,MO,TU,WE,TH,FR,SA";
            }
             
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("FREQ={0};", EventFrequency.ToString().ToUpper(CultureInfo.InvariantCulture));
            
            // Population runs here, before ByDay is read below, so weekly and monthly generation
            // can rewrite ByDay first. COUNT is the number of generated dates, ByDate rules
            // included.
            sb.AppendFormat("COUNT={0};", DatesFromRecurrence.Count);

            if (this.Interval > 0)
            {
                sb.AppendFormat("INTERVAL={0};", this.Interval);
            }
            if (ByMonthDay > 0)
            {
                sb.AppendFormat("BYMONTHDAY={0};", ByMonthDay);
            }

            // Cleared when the position has already been folded into BYDAY, so BYSETPOS is not
            // written twice.
            bool showSetPos = true;
            if (this.ByDay != null && ByDay.Length > 0)
            {
                if (EventFrequency == Frequency.Monthly)
                {
                    // A single two-letter code comes from a named-weekday monthly rule, and the
                    // position is prefixed to it. For example, BySetPos 2 with ByDay 'TU' gives
                    // BYDAY=2TU, and with -1 and 'FR' it gives BYDAY=-1FR.
                    if (ByDay.Length == 2)
                    {
                        sb.AppendFormat("BYDAY={1}{0};", ByDay, BySetPos);
                        showSetPos = false; //this is already included with the post below in the BYSETPOS
                    }
                    else if (ByMonthDay == 0)
                    {
                        // A multi-code list, such as the weekday, weekend-day or all-days list, is
                        // written as is, and BYSETPOS below carries the position. WEEK_DAYS with
                        // -1 gives BYDAY=MO,TU,WE,TH,FR;BYSETPOS=-1. The list is skipped when
                        // ByMonthDay is set.
                        sb.AppendFormat("BYDAY={0};", ByDay);
                    }
                }
                else
                {
                    sb.AppendFormat("BYDAY={0};", ByDay);
                }
            }
            if (ByMonth > 0)
            {
                sb.AppendFormat("BYMONTH={0};", ByMonth);
            }
            // Positive positions and -1 are written; zero and other negative values are not.
            if ((BySetPos > 0 || BySetPos == -1 ) && showSetPos)
            {
                sb.AppendFormat("BYSETPOS={0};", BySetPos);
            }
            // The last part has no trailing semicolon. For example, a Weekly rule with interval 2,
            // Monday and Wednesday selected and four dates gives
            // FREQ=WEEKLY;COUNT=4;INTERVAL=2;BYDAY=MO,WE;WKST=SU.
            sb.AppendFormat("WKST={0}", WeekStart.ToString().ToUpper(CultureInfo.InvariantCulture));

            return sb.ToString();
        }

        /// <summary>
        /// Appends the dates for the current settings to _datesFromRecurrence. For Daily, Weekly
        /// and Monthly rules it also builds the provider recurrence, with a count or end-date range
        /// whose StartDate is the first generated date. Callers must clear the list themselves for
        /// a fresh result. Early returns leave the list and _pamRecurrenceType as they stand.
        /// </summary>
        private void populateDatesFromRecurrence()
        {
            DateTime startDatePopulate = this.StartDate;
            DateTime endDatePopulate = this.EndDateTime;
            // Inclusive span in days, used only by the Weekly branch. A start on the 3rd and an
            // end on the 6th give 3 + 1 = 4. Only whole days of the difference count, so an end
            // time earlier than the start time shortens it by one.
            int daydif = endDatePopulate.Subtract(startDatePopulate).Days + 1;

            switch (EventFrequency)
            {
                case Frequency.SingleInstance:
                    // No provider object is built for a single instance.
                    _datesFromRecurrence.Add(this.StartDate);
                    break;
                case Frequency.Daily:
                    // Both a daily recurrence and a seven-day weekly one are prepared and share
                    // one range object. isWeekdaysOnly decides after generation which one becomes
                    // _pamRecurrenceType.
                    bool isWeekdaysOnly = false;
                    DailyRecurrence dr = new DailyRecurrence();
                    WeeklyRecurrence qdr = new WeeklyRecurrence();
                    qdr.DaysOfWeek = "Sunday Monday Tuesday Wednesday Thursday Friday Saturday";
                    dr.Interval = this.Interval;
                    qdr.Interval = this.Interval;
                    if (EventEndOption == EndOption.AfterXOccurrences)
                    {
                        // With Occurrences zero or below no dates are added, but the count range
                        // below is still built.
                        if (Occurrences > 0)
                        {
                            switch (this.DailyEventDayOption)
                            {
                                case DailyOption.EveryDay:
                                    // Each pass adds the current date and then steps Interval
                                    // days. Interval 2 and Occurrences 3 from the 1st give the
                                    // 1st, 3rd and 5th. Stepping past DateTime.MaxValue ends the
                                    // loop early.
                                    if (this.Interval > 0)
                                    {
                                        for (int i = 0; i < this.Occurrences; i++)
                                        {
                                            _datesFromRecurrence.Add(startDatePopulate);
                                            try
                                            {
                                                startDatePopulate = startDatePopulate.AddDays(this.Interval);
                                            }
                                            catch (ArgumentOutOfRangeException)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                case DailyOption.WeekDays:
                                    isWeekdaysOnly = true;
                                    // Interval is not applied here. Each pass moves off a weekend
                                    // onto Monday, adds that date and steps one day. Starting on a
                                    // Friday with Occurrences 3 gives that Friday, the next Monday
                                    // and the Tuesday after it.
                                    for (int i = 0; i < Occurrences; i++)
                                    {
                                        //if the start date is sunday add 1 to get us into monday
                                        if (startDatePopulate.DayOfWeek == DayOfWeek.Sunday)
                                        {
                                            try
                                            {
                                                startDatePopulate = startDatePopulate.AddDays(1);
                                            }
                                            catch (ArgumentOutOfRangeException)
                                            {
                                                break;
                                            }
                                        }
                                        //if the date is saturday now add 2 to get to monday
                                        if (startDatePopulate.DayOfWeek == DayOfWeek.Saturday)
                                        {
                                            try
                                            {
                                                startDatePopulate = startDatePopulate.AddDays(2);
                                            }
                                            catch (ArgumentOutOfRangeException)
                                            {
                                                break;
                                            }
                                        }
                                        if (startDatePopulate.DayOfWeek != DayOfWeek.Saturday && startDatePopulate.DayOfWeek != DayOfWeek.Sunday)//its not sat or sun
                                        {
                                            _datesFromRecurrence.Add(startDatePopulate);
                                            try
                                            {
                                                startDatePopulate = startDatePopulate.AddDays(1);
                                            }
                                            catch (ArgumentOutOfRangeException)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                        // The range records the first generated date and the requested count. When
                        // no date was generated, StartDate is not assigned.
                        NumberedRecurrenceRange nrr = new NumberedRecurrenceRange();
                        if (_datesFromRecurrence.Count > 0)
                        {
                            nrr.StartDate = _datesFromRecurrence[0];
                        }
                        nrr.NumberOfOccurrences = this.Occurrences;
                        dr.RecurrenceRange = nrr;
                        qdr.RecurrenceRange = nrr;
                    }
                    else//by date
                    {
                        // An end before the start adds no dates, but the end-date range is still
                        // built.
                        if (endDatePopulate >= startDatePopulate)
                        {
                            switch (this.DailyEventDayOption)
                            {
                                case DailyOption.EveryDay:
                                    if (this.Interval > 0)
                                    {
                                        // Adds each stepped date up to and including EndDateTime.
                                        // From the 1st to the 10th with Interval 4 this gives the
                                        // 1st, 5th and 9th.
                                        while (startDatePopulate <= endDatePopulate)
                                        {
                                            _datesFromRecurrence.Add(startDatePopulate);
                                            try
                                            {
                                                startDatePopulate = startDatePopulate.AddDays(this.Interval);
                                            }
                                            catch (ArgumentOutOfRangeException)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                case DailyOption.WeekDays:
                                    isWeekdaysOnly = true;
                                    // Visits every day of the span one at a time and keeps Monday
                                    // to Friday; Interval is not applied to the dates.
                                    while (startDatePopulate <= endDatePopulate)
                                    {
                                        if (startDatePopulate.DayOfWeek != DayOfWeek.Saturday && startDatePopulate.DayOfWeek != DayOfWeek.Sunday)
                                        { _datesFromRecurrence.Add(startDatePopulate); }
                                        try
                                        {
                                            startDatePopulate = startDatePopulate.AddDays(1);
                                        }
                                        catch (ArgumentOutOfRangeException)
                                        {
                                            break;
                                        }
                                    }
                                    break;
                            }
                        }

                        
                        EndDateRecurrenceRange edr = new EndDateRecurrenceRange();
                        if (_datesFromRecurrence.Count > 0)
                        {
                            edr.StartDate = _datesFromRecurrence[0];
                        }
                        edr.EndDate = endDatePopulate;
                        dr.RecurrenceRange = edr;
                        qdr.RecurrenceRange = edr;
                     }

                    // Weekday-only rules are passed on as a weekly provider recurrence on Monday
                    // to Friday rather than as a daily one.
                    if (isWeekdaysOnly)
                    {
                        qdr.DaysOfWeek = "Monday Tuesday Wednesday Thursday Friday";
                        _pamRecurrenceType = qdr; 
                    }
                    else
                    {
                        _pamRecurrenceType = dr;
                    }
                    break;
                case Frequency.Weekly:
                    // With Interval zero or below nothing is generated and _pamRecurrenceType
                    // stays as it was.
                    if (Interval > 0)
                    {
                        if( _selectedDaysOfWeek.Count <= 0)
                        {
                            //no select days and no daily recurrence then user forgot to check days of week
                            return;
                        }

                        WeeklyRecurrence wr = new WeeklyRecurrence();
                        wr.Interval = this.Interval;
                       
                        
                        int firstDayOfWeekIndex = 0;
                        
                        // Joins the selected names with single spaces in the order they were
                        // added, for example 'Monday Thursday'.
                        foreach (string selectedDayOfWeek in _selectedDaysOfWeek)
                        {
                            if (firstDayOfWeekIndex == 0)
                            {
                                wr.DaysOfWeek = selectedDayOfWeek;
                                firstDayOfWeekIndex = 1;
                            }
                            else
                            {
                                wr.DaysOfWeek += " " + selectedDayOfWeek;
                            }
                        }

                        // At most one slot per weekday.
                        int daysToGenerate = 7; //for interval -- days of week will not change.

                        // For a ByDate span shorter than a week only that many slots are kept; a
                        // 3-day span with five selected days keeps three. An end a whole day or
                        // more before the start leads to one of the returns below, without dates.
                        if (EventEndOption == EndOption.ByDate)
                        {
                            if (daydif < 7)
                            {
                                daysToGenerate = daydif;
                            }
                            if (daysToGenerate < 0) //error check
                            {
                                return;
                            }
                        
                        }
                        int rows = _selectedDaysOfWeek.Count;
                        if (rows > daysToGenerate)
                        {
                            rows = daysToGenerate;
                        }
                        if (rows <= 0)
                        {
                            return;//something wrong i can not do this
                        }
                        

                        // Each slot holds the next pending date for one selected day.
                        // DateTime.MinValue marks a slot that is not filled yet.
                        DateTime[] srdata = new DateTime[rows];
                        // The first stretch of the walk below ends at the current culture's first
                        // day of the week, not at WeekStart.
                        DayOfWeek sweek = System.Globalization.DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek;
                        int currentIndex = 0;
                        // Cleared so the Sunday-to-Saturday rebuild below starts from nothing
                        // instead of appending to an earlier value.
                        this.ByDay = ""; 
                        string comma = "";

                        //first row is start date
                        //loop from startdate start of week for week days selected
                        DateTime dt2 = startDatePopulate;
                        // This walks forward from the start date and collects the first date of
                        // each selected day, stopping once the walk reaches the culture's first
                        // day of the following week or every slot is filled.
                        for (;
                            (dt2 == startDatePopulate || dt2.DayOfWeek != sweek) && currentIndex < rows;
                            dt2 = dt2.AddDays(1))
                        {
                            // Matches the current culture's full day name for this date against
                            // the selected names, which fills slots in calendar order.
                            if (_selectedDaysOfWeek.Contains(System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(dt2.DayOfWeek)))
                            {
                                srdata[currentIndex] = dt2;
                                currentIndex = currentIndex + 1;
                            }
                        }
                        // If the first stretch, which ends at the culture's week boundary, did not
                        // fill every slot, the walk skips Interval - 1 whole weeks and continues
                        // day by day. With Interval 2, a Sunday-first culture, a Wednesday-the-3rd
                        // start and Monday and Thursday selected: Thursday the 4th fills a slot,
                        // the walk stops on Sunday the 7th, jumps to Sunday the 14th, and Monday
                        // the 15th fills the last slot.
                        if (srdata[rows - 1] == DateTime.MinValue)
                        {
                            dt2 = dt2.AddDays(7 * (this.Interval - 1));
                        }
                        while(srdata[rows - 1] == DateTime.MinValue)
                        {
                            if (_selectedDaysOfWeek.Contains(System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(dt2.DayOfWeek)))
                            {
                                srdata[currentIndex] = dt2;
                                currentIndex = currentIndex + 1;
                            }
                            dt2 = dt2.AddDays(1);
                        }
                        // ByDay is rebuilt in fixed Sunday-to-Saturday order whatever order the
                        // days were selected in. Friday then Monday selected gives 'MO,FR'.
                        if (_selectedDaysOfWeek.Contains(System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Sunday)))
                        {
                            ByDay += "SU";
                            comma = ",";
                        }
                        if (_selectedDaysOfWeek.Contains(System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Monday)))
                        {
                            ByDay += String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}MO", comma);
                            comma = ",";
                        }
                        if (_selectedDaysOfWeek.Contains(System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Tuesday)))
                        {
                            ByDay += String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}TU", comma);
                            comma = ",";
                        }
                        if (_selectedDaysOfWeek.Contains(System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Wednesday)))
                        {
                            ByDay += String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}WE", comma);
                            comma = ",";
                        }
                        if (_selectedDaysOfWeek.Contains(System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Thursday)))
                        {
                            ByDay += String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}TH", comma);
                            comma = ",";
                        }
                        if (_selectedDaysOfWeek.Contains(System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Friday)))
                        {
                            ByDay += String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}FR", comma);
                            comma = ",";
                        }
                        if (_selectedDaysOfWeek.Contains(System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Saturday)))
                        {
                            ByDay += String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}SA", comma);
                            comma = ",";
                        }

                        // Sorting puts the earliest pending date in the first slot, which the
                        // ByDate loop below tests.
                        Array.Sort(srdata);
                        currentIndex = 0;
                        //num by end option
                        if (EventEndOption == EndOption.ByDate)
                        {
                            // Each round adds every pending date up to the end and moves it
                            // forward 7 * Interval days; a date past the end stops the round. The
                            // loop ends once the first slot is past the end. With slots Tuesday
                            // 2nd and Thursday 4th, Interval 1 and an end on the 10th: round one
                            // adds the 2nd and 4th, round two adds the 9th and stops at the 11th,
                            // and the 16th in the first slot ends the loop.
                            while (srdata[0] <= endDatePopulate)
                            {
                                for (int i = 0; i < srdata.Length; i++)
                                {
                                    if (srdata[i] > endDatePopulate)
                                    {
                                        break;
                                    }
                                    _datesFromRecurrence.Add(srdata[i]);
                                    try
                                    {
                                        srdata[i] = srdata[i].AddDays(7 * Interval);
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        break;
                                    }
                                }
                            }

                            EndDateRecurrenceRange edr = new EndDateRecurrenceRange();
                            edr.EndDate = endDatePopulate;
                            if (_datesFromRecurrence.Count > 0)
                            {
                                edr.StartDate = _datesFromRecurrence[0];
                            }
                            wr.RecurrenceRange = edr;
                        }
                        else//by occurrences
                        {
                            // Takes slots round-robin and moves each used slot forward 7 *
                            // Interval days. Slots Tuesday 2nd and Thursday 4th with Interval 1
                            // and Occurrences 3 give the 2nd, 4th and 9th.
                            int counter = 0;
                            while (counter < Occurrences)
                            {
                                _datesFromRecurrence.Add(srdata[currentIndex]);
                                try
                                {
                                    srdata[currentIndex] = srdata[currentIndex].AddDays(7 * Interval);
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    break;
                                }
                               
                                ++counter;
                                currentIndex = counter % srdata.Length; //circular
                            }

                            NumberedRecurrenceRange nrr = new NumberedRecurrenceRange();
                            if (_datesFromRecurrence.Count > 0)
                            {
                                nrr.StartDate = _datesFromRecurrence[0];
                            }
                            nrr.NumberOfOccurrences = this.Occurrences;
                            wr.RecurrenceRange = nrr;
                        }

                        _pamRecurrenceType = wr;


                    }
                    break;
                case Frequency.Monthly:
                    // With Interval zero or below nothing is generated and _pamRecurrenceType
                    // stays as it was.
                    if (Interval > 0)
                    {
                        //if set ByMonthDay then use this option, else use bydate option
                        if (ByMonthDay > 0)
                        {
                            AbsoluteMonthlyRecurrence por = new AbsoluteMonthlyRecurrence();
                            por.Interval = this.Interval;
                            //might start at a month without that day, so shift to next month if necessary
                            //so 31 would not start dateformonth at the 30th (intended not to in this case)
                            if (startDatePopulate.Day > ByMonthDay)
                            {
                                // AddMonths keeps the day or clamps it to the month's last day.
                                // Only the year and month matter afterwards, because
                                // getDateFromMonthDay rebuilds the day.
                                startDatePopulate = startDatePopulate.AddMonths(1);
                            }

                            por.DayOfMonth = ByMonthDay; //assumes 1-31
                            if (EventEndOption == EndOption.ByDate)
                            {
                                // Aligns the start to the chosen day within its month, and the
                                // loop tests that aligned date against EndDateTime.
                                startDatePopulate = getDateFromMonthDay(startDatePopulate);
                                while (startDatePopulate <= this.EndDateTime)
                                {
                                    
                                    DateTime onDate = getDateFromMonthDay(startDatePopulate);
                                    // MinValue only comes back for a ByMonthDay above 31, and it
                                    // ends generation.
                                    if (onDate == DateTime.MinValue)
                                    {
                                        break;
                                    }
                                    
                                    if (onDate <= EndDateTime)
                                    {
                                        _datesFromRecurrence.Add(onDate);
                                    }
                                    try
                                    {
                                        // A step can carry a clamped day forward, so the 31st
                                        // becomes the 28th after a 28-day February.
                                        // getDateFromMonthDay uses only the year and month, so
                                        // ByMonthDay 31 still yields the 31st, then the 28th (or
                                        // 29th), then the 31st again.
                                        startDatePopulate = startDatePopulate.AddMonths(this.Interval);
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        break;
                                    }
                                }
                                EndDateRecurrenceRange edr = new EndDateRecurrenceRange();
                                edr.EndDate = endDatePopulate;
                                if (_datesFromRecurrence.Count > 0)
                                {
                                    edr.StartDate = _datesFromRecurrence[0];
                                }
                                por.RecurrenceRange = edr;
                            }
                            else
                            {
                                // One date per pass. Months are stepped from the adjusted start,
                                // and each is mapped to its ByMonthDay.
                                for (int i = 0; i < Occurrences; i++)
                                {
                                    DateTime onDate = getDateFromMonthDay(startDatePopulate);
                                    if (onDate == DateTime.MinValue)
                                    {
                                        break;
                                    }
                                    _datesFromRecurrence.Add(onDate);
                                    try
                                    {
                                        startDatePopulate = startDatePopulate.AddMonths(this.Interval);
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        break;
                                    }
                                }
                                NumberedRecurrenceRange nrr = new NumberedRecurrenceRange();
                                if (_datesFromRecurrence.Count > 0)
                                {
                                    nrr.StartDate = _datesFromRecurrence[0];
                                }
                                nrr.NumberOfOccurrences = this.Occurrences;
                                por.RecurrenceRange = nrr;
                            }

                            _pamRecurrenceType = por;
                            break; //break case Frequency.Monthly
                        }
                        //first (-1 if last) Weekday, Day of Week, First (last) Day, Weekend Day
                        RelativeMonthlyRecurrence prr = new RelativeMonthlyRecurrence();
                        // Relative form: a position taken from BySetPos plus a kind of day taken
                        // from MonthlyDayOptions, in every Interval-th month.
                        prr.Interval = this.Interval;
                        // Positions other than 1 to 4 and -1 leave DayOfWeekIndex unassigned.
                        switch (BySetPos)
                        {
                            case 1:
                                prr.DayOfWeekIndex = DayOfWeekIndexType.First;
                                break;
                            case 2:
                                prr.DayOfWeekIndex = DayOfWeekIndexType.Second;
                                break;
                            case 3:
                                prr.DayOfWeekIndex = DayOfWeekIndexType.Third;
                                break;
                            case 4:
                                prr.DayOfWeekIndex = DayOfWeekIndexType.Fourth;
                                break;
                            case -1:
                                prr.DayOfWeekIndex = DayOfWeekIndexType.Last;
                                break;
                        }
                        
                        switch (this.MonthlyDayOptions.ToLower(CultureInfo.InvariantCulture))
                        {
                            case "day":
                                prr.DayOfWeek = DayOfWeekType.Day;
                                break;
                            case "weekday":
                                prr.DayOfWeek = DayOfWeekType.Weekday;
                                break;
                            case "weekend day":
                                prr.DayOfWeek = DayOfWeekType.WeekendDay;
                                break;
                            default:
                                // The name is matched case-insensitively against the English
                                // DayOfWeek member names, and no match falls back to Sunday. The
                                // DayOfWeek number, Sunday 0 to Saturday 6, is then cast to
                                // DayOfWeekType.
                                DayOfWeek specificWeekday = DayOfWeek.Sunday;
                                if (String.Compare(this.MonthlyDayOptions, DayOfWeek.Sunday.ToString(), true, CultureInfo.CurrentCulture) == 0)
                                {
                                    specificWeekday = DayOfWeek.Sunday;
                                }
                                else if (String.Compare(this.MonthlyDayOptions, DayOfWeek.Monday.ToString(), true, CultureInfo.CurrentCulture) == 0)
                                {
                                    specificWeekday = DayOfWeek.Monday;
                                }
                                else if (String.Compare(this.MonthlyDayOptions, DayOfWeek.Tuesday.ToString(), true, CultureInfo.CurrentCulture) == 0)
                                {
                                    specificWeekday = DayOfWeek.Tuesday;
                                }
                                else if (String.Compare(this.MonthlyDayOptions, DayOfWeek.Wednesday.ToString(), true, CultureInfo.CurrentCulture) == 0)
                                {
                                    specificWeekday = DayOfWeek.Wednesday;
                                }
                                else if (String.Compare(this.MonthlyDayOptions, DayOfWeek.Thursday.ToString(), true, CultureInfo.CurrentCulture) == 0)
                                {
                                    specificWeekday = DayOfWeek.Thursday;
                                }
                                else if (String.Compare(this.MonthlyDayOptions, DayOfWeek.Friday.ToString(), true, CultureInfo.CurrentCulture) == 0)
                                {
                                    specificWeekday = DayOfWeek.Friday;
                                }
                                else if (String.Compare(this.MonthlyDayOptions, DayOfWeek.Saturday.ToString(), true, CultureInfo.CurrentCulture) == 0)
                                {
                                    specificWeekday = DayOfWeek.Saturday;
                                }

                                prr.DayOfWeek = (DayOfWeekType)specificWeekday;
                                break;
                        }
                        if (EventEndOption == EndOption.ByDate)
                        {
                            // ByDate generation for each kind of day. Each path steps Interval
                            // months and stops once the date passes EndDateTime.
                            switch (this.MonthlyDayOptions.ToLower(CultureInfo.InvariantCulture))
                            {
                                case "day":
                                    // For plain days only BySetPos -1, the last day, and 1, the
                                    // first day, generate dates; other positions add none.
                                    switch (this.BySetPos)
                                    {
                                        case -1:
                                            // The month's last day is the first of the month plus
                                            // one month minus one day. From the 10th of a 31-day
                                            // month this gives the 31st.
                                            startDatePopulate = new DateTime(startDatePopulate.Year, startDatePopulate.Month, 1).AddMonths(1).AddDays(-1);
                                            while (startDatePopulate <= this.EndDateTime)
                                            {
                                                _datesFromRecurrence.Add(startDatePopulate);
                                                try
                                                {
                                                    startDatePopulate = startDatePopulate.AddMonths(this.Interval);
                                                    // Recomputing the month end after AddMonths undoes
                                                    // clamping. Without it, the 28th of a February would
                                                    // step to the 28th of March instead of the 31st.
                                                    startDatePopulate = new DateTime(startDatePopulate.Year, startDatePopulate.Month, 1).AddMonths(1).AddDays(-1);
                                                }
                                                catch (ArgumentOutOfRangeException)
                                                {
                                                    break;
                                                }
                                                
                                            }
                                            break;
                                        case 1:
	                                        // A start after the 1st moves to the 1st of the next
	                                        // month. AddDays(BySetPos - 1) adds nothing, since
	                                        // BySetPos is 1 in this branch.
	                                        if (startDatePopulate.Day > this.BySetPos)
	                                        {
		                                        startDatePopulate = new DateTime(startDatePopulate.Year, startDatePopulate.Month, 1).AddMonths(1).AddDays(this.BySetPos - 1);
	                                        }
	                                        else
	                                        {
                                                startDatePopulate = new DateTime(startDatePopulate.Year, startDatePopulate.Month, 1).AddDays(this.BySetPos - 1);
                                            }

                                            while (startDatePopulate <= this.EndDateTime)
                                            {
                                                _datesFromRecurrence.Add(startDatePopulate);
                                                try
                                                {
                                                    startDatePopulate = startDatePopulate.AddMonths(this.Interval);
                                                }
                                                catch (ArgumentOutOfRangeException)
                                                {
                                                    break;
                                                }
                                            }
                                            break;

                                    }
                                    break;
                                case "weekday":
                                    this.ByDay = WEEK_DAYS;
                                    // If this month's match falls before the start, the search
                                    // moves to the next month. getXWeekdayOfMonth reads only the
                                    // year and month of its argument, so a clamped day from
                                    // AddMonths does no harm.
                                    if (getXWeekdayOfMonth(startDatePopulate, this.BySetPos) < startDatePopulate)
                                        startDatePopulate = startDatePopulate.AddMonths(1);

                                    startDatePopulate = getXWeekdayOfMonth(startDatePopulate, this.BySetPos);
                                    while (startDatePopulate <= this.EndDateTime)
                                    {
                                        DateTime onDate = getXWeekdayOfMonth(startDatePopulate, this.BySetPos);
                                        if(onDate > this.EndDateTime)
                                        {
                                            break;
                                        }
                                        _datesFromRecurrence.Add(onDate);
                                        try
                                        {
                                            // Jumps Interval months and finds the position again
                                            // in that month. For BySetPos 1 in a month that begins
                                            // on a Saturday, this gives Monday the 3rd.
                                            startDatePopulate = getXWeekdayOfMonth(startDatePopulate.AddMonths(this.Interval), this.BySetPos);
                                        }
                                        catch (ArgumentOutOfRangeException)
                                        {
                                            break;
                                        }
                                    }
                                    break;
                                case "weekend day":
                                    this.ByDay = WEEKEND_DAYS;

                                    // Same start adjustment as the weekday path, counting
                                    // Saturdays and Sundays instead.
                                    if (getXWeekendDayOfMonth(startDatePopulate, this.BySetPos) < startDatePopulate)
                                        startDatePopulate = startDatePopulate.AddMonths(1);

                                    startDatePopulate = getXWeekendDayOfMonth(startDatePopulate, this.BySetPos);
                                    while (startDatePopulate <= this.EndDateTime)
                                    {
                                        _datesFromRecurrence.Add(getXWeekendDayOfMonth(startDatePopulate, this.BySetPos));
                                        try
                                        {
                                            // startDatePopulate always holds the current month's
                                            // match, so the loop condition checks each added date
                                            // against EndDateTime.
                                            startDatePopulate = getXWeekendDayOfMonth(startDatePopulate.AddMonths(this.Interval), this.BySetPos);
                                        }
                                        catch (ArgumentOutOfRangeException)
                                        {
                                            break;
                                        }
                                    }
                                    break;
                                default:
                                    // ByDay becomes a single two-letter code, which ToString
                                    // prefixes with the position. The code lookup uses English day
                                    // names, while the month search compares MonthlyDayOptions
                                    // with current-culture day names.
                                    this.ByDay = getDayOfWeekFromString(this.MonthlyDayOptions);
                                    if (getXDayNameOfMonth(startDatePopulate, this.BySetPos, this.MonthlyDayOptions) < startDatePopulate)
                                        startDatePopulate = startDatePopulate.AddMonths(1);

                                    startDatePopulate = getXDayNameOfMonth(startDatePopulate, this.BySetPos, this.MonthlyDayOptions);
                                    while (startDatePopulate <= this.EndDateTime)
                                    {
                                        DateTime onDate = getXDayNameOfMonth(startDatePopulate, this.BySetPos, this.MonthlyDayOptions);
                                        if (onDate > this.EndDateTime)
                                        {
                                            break;
                                        }
                                        _datesFromRecurrence.Add(onDate);
                                        try
                                        {
                                            // Each step finds the named day again in the month
                                            // Interval months on, so a date that falls late in one
                                            // month does not shift the next.
                                            startDatePopulate = getXDayNameOfMonth(startDatePopulate.AddMonths(this.Interval), this.BySetPos, this.MonthlyDayOptions);
                                        }
                                        catch (ArgumentOutOfRangeException)
                                        {
                                            break;
                                        }
                                    }
                                    break;
                            }
                            EndDateRecurrenceRange edr = new EndDateRecurrenceRange();
                            edr.EndDate = endDatePopulate;
                            if (_datesFromRecurrence.Count > 0)
                            {
                                edr.StartDate = _datesFromRecurrence[0];
                            }
                            prr.RecurrenceRange = edr;
                        }
                        else//by occurences
                        {       
                            // Occurrence-count generation for each kind of day. Each path adds one
                            // date per pass and then steps Interval months.
                            int occurredSoFar = 0;
                            //now iterate through occurrences
                            switch (this.MonthlyDayOptions.ToLower(CultureInfo.InvariantCulture))
                            {
                                case "day":
                                    switch (this.BySetPos)
                                    {
                                        case -1:
                                            // Same month-end calculation as the ByDate path, so
                                            // every date is the last day of its month.
                                            startDatePopulate = new DateTime(startDatePopulate.Year, startDatePopulate.Month, 1).AddMonths(1).AddDays(-1);
                                            for (; occurredSoFar < Occurrences; occurredSoFar += 1)
                                            {
                                                _datesFromRecurrence.Add(startDatePopulate);
                                                startDatePopulate = startDatePopulate.AddMonths(this.Interval);
                                                try
                                                {
                                                    startDatePopulate = new DateTime(startDatePopulate.Year, startDatePopulate.Month, 1).AddMonths(1).AddDays(-1);
                                                }
                                                catch (ArgumentOutOfRangeException)
                                                {
                                                    break;
                                                }
                                            }
                                            break;
                                        case 1:
                                            // Moves to the next month's 1st when the start is past
                                            // the 1st; the loop then adds the 1st of each
                                            // Interval-th month.
                                            if (startDatePopulate.Day > BySetPos)
                                            {
                                                startDatePopulate = new DateTime(startDatePopulate.Year, startDatePopulate.Month, 1).AddMonths(1).AddDays(BySetPos - 1);
                                            }
                                            else
                                            {
                                                startDatePopulate = new DateTime(startDatePopulate.Year, startDatePopulate.Month, 1).AddDays(BySetPos - 1);
                                            }

                                            for (; occurredSoFar < Occurrences; occurredSoFar += 1)
                                            {
                                                _datesFromRecurrence.Add(startDatePopulate);
                                                startDatePopulate = startDatePopulate.AddMonths(this.Interval);
                                            }
                                            break;
                                    }
                                    break;
                                case "weekday":
                                    this.ByDay = WEEK_DAYS;
                                    // Moves past the start month if its match lies before the
                                    // start. The loop then steps the raw date and maps each month
                                    // to its match, so the added dates are always the matches, not
                                    // the raw dates.
                                    if (getXWeekdayOfMonth(startDatePopulate, this.BySetPos) < startDatePopulate)
                                        startDatePopulate = startDatePopulate.AddMonths(1);

                                    while (occurredSoFar < Occurrences)
                                    {
                                        _datesFromRecurrence.Add(getXWeekdayOfMonth(startDatePopulate, this.BySetPos));
                                        try
                                        {
                                            startDatePopulate = startDatePopulate.AddMonths(this.Interval);
                                        }
                                        catch (ArgumentOutOfRangeException)
                                        {
                                            break;
                                        }
                                        occurredSoFar += 1;
                                    }
                                    break;
                                case "weekend day":
                                    this.ByDay = WEEKEND_DAYS;

                                    // Same pattern as the weekday path, using the weekend-day
                                    // helper.
                                    if (getXWeekendDayOfMonth(startDatePopulate, this.BySetPos) < startDatePopulate)
                                        startDatePopulate = startDatePopulate.AddMonths(1);

                                    while (occurredSoFar < Occurrences)
                                    {
                                        _datesFromRecurrence.Add(getXWeekendDayOfMonth(startDatePopulate, this.BySetPos));
                                        try
                                        {
                                            startDatePopulate = startDatePopulate.AddMonths(this.Interval);
                                        }
                                        catch (ArgumentOutOfRangeException)
                                        {
                                            break;
                                        }
                                        occurredSoFar += 1;
                                    }
                                    break;
                                default:
                                    this.ByDay = getDayOfWeekFromString(this.MonthlyDayOptions);
                                    // Same pattern again, locating the named day through
                                    // current-culture day names.
                                    if (getXDayNameOfMonth(startDatePopulate, this.BySetPos, this.MonthlyDayOptions) < startDatePopulate)
                                        startDatePopulate = startDatePopulate.AddMonths(1);

                                    while (occurredSoFar < Occurrences)
                                    {
                                        _datesFromRecurrence.Add(getXDayNameOfMonth(startDatePopulate, this.BySetPos, this.MonthlyDayOptions));
                                        try
                                        {
                                            startDatePopulate = startDatePopulate.AddMonths(this.Interval);
                                        }
                                        catch (ArgumentOutOfRangeException)
                                        {
                                            break;
                                        }
                                        occurredSoFar += 1;
                                    }
                                    break;
                            }
                            
                            // Count range with the first generated date and the requested count,
                            // used by every relative monthly path.
                            NumberedRecurrenceRange nrr = new NumberedRecurrenceRange();
                            if (_datesFromRecurrence.Count > 0)
                            {
                                nrr.StartDate = _datesFromRecurrence[0];
                            }
                            nrr.NumberOfOccurrences = this.Occurrences;
                            prr.RecurrenceRange = nrr;
                        }

                        _pamRecurrenceType = prr;
                    }
                    break;

                case Frequency.Random:
                    // With no ids nothing is added and no provider object is built.
                    if (SelectedIds == null || SelectedIds.Length == 0)
                    {
                        return;
                    }
                    // Each '|'-separated piece becomes one date, in the given order and including
                    // duplicates.
                    string[] adates = SelectedIds.Split('|');
                    for (int i = 0; i < adates.Length; i++)
                    {
                        _datesFromRecurrence.Add(Core.Utilities.GetDate(adates[i]));
                    }
                    break;
            }

            return;

        }

        /// <summary>
        /// Provider recurrence built by the last population. It can be set, but the next population
        /// of a Daily rule, or of a Weekly or Monthly rule that gets past its early returns,
        /// replaces it.
        /// </summary>
        public BaseRecurrenceType PamRecurrenceType
        {
            get { return _pamRecurrenceType; }
            set { _pamRecurrenceType = value; }
        }

        #endregion
        #region helper static methods
        /// <summary>
        /// Parses 'day_year' text: the part before the underscore is a 1-based day of the year and
        /// the part after it the year. A day of 32 gives January 1 plus 31 days, which is February
        /// 1. Text without an underscore makes the index into the split array throw.
        /// </summary>
        private static DateTime getDateFromDayOfYear(string dayOfYear_Year)
        {
            string[] doy = dayOfYear_Year.Split('_');
            return new DateTime(Convert.ToInt32(doy[1], CultureInfo.InvariantCulture), 1, 1).AddDays(Convert.ToDouble(doy[0], CultureInfo.InvariantCulture) - 1);

        }

        /// <summary>
        /// Maps ByMonthDay onto the year and month of onDate and drops the time of day. Days 1 to
        /// 27 exist in every month; larger values clamp to the month's last day, so 30 in a 28-day
        /// February gives the 28th. Values outside 1 to 31 return DateTime.MinValue.
        /// </summary>
        private DateTime getDateFromMonthDay(DateTime onDate)
        {
            if (this.ByMonthDay > 0 && this.ByMonthDay < 32)
            {
                if (this.ByMonthDay < 28)
                {
                    return new DateTime(onDate.Year, onDate.Month, this.ByMonthDay);
                }

                if (DateTime.DaysInMonth(onDate.Year, onDate.Month) < ByMonthDay)
                {
                    DateTime tempDate = new DateTime(onDate.Year, onDate.Month, 1);
                    tempDate = tempDate.AddMonths(1);
                    return tempDate.AddDays(-1);
                }
                else
                {
                    return new DateTime(onDate.Year, onDate.Month, this.ByMonthDay);
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Maps an English weekday name, in any case, to its two-letter code. Anything else returns
        /// an empty string.
        /// </summary>
        private static string getDayOfWeekFromString(string specificWeekday)
        {
             if (String.Compare(specificWeekday, DayOfWeek.Sunday.ToString(), true, CultureInfo.CurrentCulture) == 0)
            {
                return "SU";
            }
            else if (String.Compare(specificWeekday, DayOfWeek.Monday.ToString(), true, CultureInfo.CurrentCulture) == 0)
            {
                return "MO";
            }
            else if (String.Compare(specificWeekday, DayOfWeek.Tuesday.ToString(), true, CultureInfo.CurrentCulture) == 0)
            {
                return "TU";
            }
            else if (String.Compare(specificWeekday, DayOfWeek.Wednesday.ToString(), true, CultureInfo.CurrentCulture) == 0)
            {
                return "WE";
            }
            else if (String.Compare(specificWeekday, DayOfWeek.Thursday.ToString(), true, CultureInfo.CurrentCulture) == 0)
            {
                return "TH";
            }
            else if (String.Compare(specificWeekday, DayOfWeek.Friday.ToString(), true, CultureInfo.CurrentCulture) == 0)
            {
                return "FR";
            }
            else if (String.Compare(specificWeekday, DayOfWeek.Saturday.ToString(), true, CultureInfo.CurrentCulture) == 0)
            {
                return "SA";
            }

            return "";
        }

        /// <summary>
        /// For x = -1 it walks back from the month's last day to the last matching day. Otherwise
        /// it starts the day before the 1st and moves to the next matching day x times, so x = 2 is
        /// the month's second match. Matching uses current-culture full day names, so the loops end
        /// only when specificWeekday is one of them. Only the year and month of onDate are used.
        /// </summary>
        private static DateTime getXDayNameOfMonth(DateTime onDate, int x, string specificWeekday)
        {
            if (x == -1)
            {
                //find last day in month specificweekday
                DateTime lastDay = new DateTime(onDate.Year, onDate.Month, 1);
                lastDay = lastDay.AddMonths(1);
                DateTime onDate2 = lastDay.AddDays(-1);
                while (!isSpecificWeekday(onDate2, specificWeekday))
                {
                    onDate2 = onDate2.AddDays(-1);
                }
                return onDate2;
            }

            DateTime firstDayOfMonth = new DateTime(onDate.Year, onDate.Month, 1);
            onDate = firstDayOfMonth.AddDays(-1);

            for (int i = 0; i < x; i++)
            {
                onDate = getNextSpecificWeekday(onDate, specificWeekday);
            }

            return onDate;
        }

        /// <summary>
        /// Compares the current culture's full day name for the date with the given name, ignoring
        /// case.
        /// </summary>
        private static bool isSpecificWeekday(DateTime onDate, string specificWeekday)
        {
            return String.Compare(DateTimeFormatInfo.CurrentInfo.GetDayName(onDate.DayOfWeek), specificWeekday, true, CultureInfo.CurrentCulture) == 0;
        }

        /// <summary>
        /// Finds the first match strictly after onDate, which lies within seven days when the name
        /// is a culture day name.
        /// </summary>
        private static DateTime getNextSpecificWeekday(DateTime onDate, string specificWeekday)
        {
            onDate = onDate.AddDays(1);
            while (!isSpecificWeekday(onDate, specificWeekday))
            {
                onDate = onDate.AddDays(1);
            }

            return onDate;
        }

        /// <summary>
        /// Same shape as getXDayNameOfMonth, counting Monday-to-Friday days. In a month starting on
        /// a Saturday, x = 1 gives Monday the 3rd. In a month ending on a Sunday, x = -1 gives the
        /// Friday two days earlier.
        /// </summary>
        private static DateTime getXWeekdayOfMonth(DateTime onDate, int x)
        {
            if (x == -1)
            {
                //find last day in month specificweekday
                DateTime lastDay = new DateTime(onDate.Year, onDate.Month, 1);
                lastDay = lastDay.AddMonths(1);
                DateTime onDate2 = lastDay.AddDays(-1);
                while (!isWeekday(onDate2))
                {
                    onDate2 = onDate2.AddDays(-1);
                }
                return onDate2;
            }

            DateTime firstDayOfMonth = new DateTime(onDate.Year, onDate.Month, 1);
            onDate = firstDayOfMonth.AddDays(-1);

            for (int i = 0; i < x; i++)
            {
                onDate = getNextWeekday(onDate);
            }

            return onDate;

        }

        /// <summary>
        /// Finds the next Monday-to-Friday day strictly after onDate, skipping at most two weekend
        /// days.
        /// </summary>
        private static DateTime getNextWeekday(DateTime onDate)
        {
            onDate = onDate.AddDays(1);
            while (!isWeekday(onDate))//adds weekday until it is true
            {
                onDate = onDate.AddDays(1);
            }

            return onDate;
        }

        /// <summary>
        /// Counts Saturdays and Sundays. In a month starting on a Wednesday, x = 1 gives Saturday
        /// the 4th and x = 2 gives Sunday the 5th. x = -1 walks back from the month's end past
        /// weekdays.
        /// </summary>
        private static DateTime getXWeekendDayOfMonth(DateTime onDate, int x)
        {
            if (x == -1)
            {
                //find last day in month specificweekday
                DateTime lastDay = new DateTime(onDate.Year, onDate.Month, 1);
                lastDay = lastDay.AddMonths(1);
                DateTime onDate2 = lastDay.AddDays(-1);
                while (isWeekday(onDate2)) //while last day is a weekday
                {
                    onDate2 = onDate2.AddDays(-1);
                }
                return onDate2;
            }
            else
            {
                DateTime firstDayOfMonth = new DateTime(onDate.Year, onDate.Month, 1);
                onDate = firstDayOfMonth.AddDays(-1);

                for (int i = 0; i < x; i++)
                {
                    onDate = getNextWeekendDay(onDate);
                }

                return onDate;
            }
        }

        /// <summary>
        /// Finds the next Saturday or Sunday strictly after onDate, which lies within six days.
        /// </summary>
        private static DateTime getNextWeekendDay(DateTime onDate)
        {
            onDate = onDate.AddDays(1);
            while (isWeekday(onDate))
            {
                onDate = onDate.AddDays(1);
            }

            return onDate;
        }

        /// <summary>
        /// Weekdays are fixed as Monday to Friday whatever the culture, and every weekday and
        /// weekend helper relies on this test.
        /// </summary>
        private static bool isWeekday(DateTime onDate)
        {
            return onDate.DayOfWeek != DayOfWeek.Sunday && onDate.DayOfWeek != DayOfWeek.Saturday;
        }
        #endregion
    }

}
