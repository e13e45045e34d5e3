/*
 * Weekly pattern whose days are one space-separated string; RecurrenceRule turns the first two
 * characters of each word into a BYDAY entry.
 */
using System;

namespace Obbevo.Providers.PlanAMeeting.Types
{
    [Serializable]
    public class WeeklyRecurrence : BaseRecurrenceType
    {
        private string _daysOfWeek;

        public WeeklyRecurrence() : base(RecurrencePatternType.WeeklyRecurrence) { }

        public string DaysOfWeek
        {
            get { return _daysOfWeek; }
            set { _daysOfWeek = value; }
        }
    }
}
