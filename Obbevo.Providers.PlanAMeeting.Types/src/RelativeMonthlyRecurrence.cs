/*
 * Monthly pattern chosen by a position within the month and a day or day group, such as Last with
 * WeekendDay; RecurrenceRule turns the pair into BYDAY, plus BYSETPOS for groups. Unset, both take
 * their first enum member: First and Sunday.
 */
using System;

namespace Obbevo.Providers.PlanAMeeting.Types
{
    [Serializable]
    public class RelativeMonthlyRecurrence : BaseRecurrenceType
    {
        private DayOfWeekIndexType _dayOfWeekIndex;
        private DayOfWeekType _dayOfWeek;

        public RelativeMonthlyRecurrence() : base(RecurrencePatternType.RelativeMonthlyRecurrence) { }

        public DayOfWeekIndexType DayOfWeekIndex
        {
            get { return _dayOfWeekIndex; }
            set { _dayOfWeekIndex = value; }
        }
        public DayOfWeekType DayOfWeek
        {
            get { return _dayOfWeek; }
            set { _dayOfWeek = value; }
        }
    }
}
