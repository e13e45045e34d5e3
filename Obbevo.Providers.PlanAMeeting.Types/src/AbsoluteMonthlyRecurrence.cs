/*
 * Monthly pattern on a fixed day number, written as BYMONTHDAY; DayOfMonth is not range-checked,
 * so any int passes through.
 */
using System;

namespace Obbevo.Providers.PlanAMeeting.Types
{
    [Serializable]
    public class AbsoluteMonthlyRecurrence : BaseRecurrenceType
    {
        private int _dayOfMonth;

        public AbsoluteMonthlyRecurrence() : base(RecurrencePatternType.AbsoluteMonthlyReurrence) { }

        public int DayOfMonth
        {
            get { return _dayOfMonth; }
            set { _dayOfMonth = value; }
        }
    }
}
