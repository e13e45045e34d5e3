/*
 * Base of the four recurrence patterns: it holds the pattern kind set by each subclass
 * constructor, the interval and a range object, and renders them as an iCalendar RRULE string.
 * RecurrenceRule reads RecurrenceType to choose which subclass to cast this to and appends that
 * pattern's parts, then checks the range's runtime class name to add COUNT or UNTIL. Every part
 * ends in a semicolon, so the result does too; a DailyRecurrence with Interval 3 and a
 * NumberedRecurrenceRange of 10 gives "RRULE:FREQ=DAILY;INTERVAL=3;COUNT=10;". The range's
 * StartDate is not written.
 */
using System;
using System.Text;

namespace Obbevo.Providers.PlanAMeeting.Types
{
    [Serializable]
    public abstract class BaseRecurrenceType
    {
        private RecurrencePatternType _recurrenceType;

        // Shared
        private int _interval;

        // Recurrence Range
        private BaseRecurrenceRange _recurrenceRange;

        /// <summary>
        /// Each concrete subclass passes its own kind here, and RecurrenceRule relies on that
        /// match: the cast it picks from the kind would throw if the object were another class.
        /// </summary>
        protected BaseRecurrenceType(RecurrencePatternType type)
        {
            _recurrenceType = type;
        }

        public RecurrencePatternType RecurrenceType
        {
            get { return _recurrenceType; }
        }

        /// <summary>
        /// Interval between Recurrences.
        /// </summary>
        public int Interval
        {
            // RecurrenceRule writes this value unchecked into INTERVAL=, so 0 or a negative number
            // passes straight through.
            get { return _interval; }
            set { _interval = value; }
        }

        /// <summary>
        /// Recurrence Start and Stop Parameters.
        /// </summary>
        public BaseRecurrenceRange RecurrenceRange
        {
            get { return _recurrenceRange; }
            set { _recurrenceRange = value; }
        }

        /// <summary>
        /// iCal Recurrence Rule Format
        /// </summary>
        public string RecurrenceRule
        {
            get
            {
                StringBuilder str = new StringBuilder();


                // Recurrence Pattern
                switch (RecurrenceType)
                {

                    case RecurrencePatternType.WeeklyRecurrence:

                        WeeklyRecurrence weekly = (WeeklyRecurrence)this;

                        // INTERVAL is written before the weekly day list.
                        str.AppendFormat("RRULE:FREQ=WEEKLY;INTERVAL={0};BYDAY=", weekly.Interval);

                        // DaysOfWeek is split on single spaces and each part is cut to its first
                        // two characters, case kept; the flag keeps the comma off the first entry,
                        // so "MO WE FR" gives "BYDAY=MO,WE,FR;". A null string, a doubled space or
                        // a one-letter part makes Split or Substring throw.
                        int count = 0;

                        foreach (string s in weekly.DaysOfWeek.Split(' '))
                        {
                            if (count == 0)
                            {
                                str.Append(s.Substring(0, 2));
                                count = 1;
                            }
                            else
                            {
                                str.AppendFormat(",{0}", s.Substring(0, 2));
                            }
                        }

                        str.Append(";");

                        break;

                    case RecurrencePatternType.DailyRecurrence:

                        DailyRecurrence daily = (DailyRecurrence)this;

                        str.AppendFormat("RRULE:FREQ=DAILY;INTERVAL={0};", daily.Interval);
                        break;

                    case RecurrencePatternType.AbsoluteMonthlyReurrence:

                        AbsoluteMonthlyRecurrence absoluteMonthly = (AbsoluteMonthlyRecurrence)this;

                        str.AppendFormat("RRULE:FREQ=MONTHLY;INTERVAL={0};", absoluteMonthly.Interval);
                        str.AppendFormat("BYMONTHDAY={0};", absoluteMonthly.DayOfMonth);

                        break;

                    case RecurrencePatternType.RelativeMonthlyRecurrence:

                        RelativeMonthlyRecurrence relativeMonthly = (RelativeMonthlyRecurrence)this;

                        str.AppendFormat("RRULE:FREQ=MONTHLY;INTERVAL={0};", relativeMonthly.Interval);
                        str.Append("BYDAY=");

                        // Takes the first two letters of the enum name, e.g. Tuesday gives "TU"
                        // and Last then gives "-1TU". Day, Weekday and WeekendDay are written as a
                        // list of days with the index given in BYSETPOS.
                        string dayAbbrev = relativeMonthly.DayOfWeek.ToString();
                        dayAbbrev = dayAbbrev == "Weekday" ? "MO,TU,WE,TH,FR" : dayAbbrev == "WeekendDay" ? "SA,SU" : dayAbbrev == "Day" ? "SU,MO,TU,WE,TH,FR,SA" : dayAbbrev.Substring(0, 2);
                        // A comma means a group was expanded, so the position goes into BYSETPOS
                        // instead of prefixing a day: Second with Weekday gives
                        // "BYDAY=MO,TU,WE,TH,FR;BYSETPOS=2;".
                        if (dayAbbrev.Contains(","))
                        {
                            str.AppendFormat("{0};BYSETPOS=", dayAbbrev);
                            // Cleared so the index switch below writes only the position number
                            // after BYSETPOS=.
                            dayAbbrev = "";
                        }
                        // Each of the five index members has a case, so a position of 1 to 4 or -1
                        // is always written.
                        switch (relativeMonthly.DayOfWeekIndex)
                        {
                            case DayOfWeekIndexType.First:
                                str.AppendFormat("1{0}", dayAbbrev);
                                break;
                            case DayOfWeekIndexType.Second:
                                str.AppendFormat("2{0}", dayAbbrev);
                                break;
                            case DayOfWeekIndexType.Third:
                                str.AppendFormat("3{0}", dayAbbrev);
                                break;
                            case DayOfWeekIndexType.Fourth:
                                str.AppendFormat("4{0}", dayAbbrev);
                                break;
                            case DayOfWeekIndexType.Last:
                                str.AppendFormat("-1{0}", dayAbbrev);
                                break;
                        }

                        str.Append(";");

                        break;
                }


                // Recurrence Range
                string className = RecurrenceRange.GetType().Name;

                switch (className)
                {
                    case "NumberedRecurrenceRange":

                        NumberedRecurrenceRange numbered = (NumberedRecurrenceRange)RecurrenceRange;

                        str.AppendFormat("COUNT={0};", numbered.NumberOfOccurrences);

                        break;

                    case "EndDateRecurrenceRange":

                        // An EndDate whose Kind is Unspecified is treated as local time by
                        // ToUniversalTime.
                        EndDateRecurrenceRange endDate = (EndDateRecurrenceRange)RecurrenceRange;

                        // The date is converted to UTC and formatted with a literal Z appended.
                        str.AppendFormat("UNTIL={0};", endDate.EndDate.ToUniversalTime().ToString("yyyyMMddTHHmmssZ"));

                        break;

                }

                return str.ToString();

            }
        }
    }
}
