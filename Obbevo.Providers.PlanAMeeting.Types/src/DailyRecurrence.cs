/*
 * Daily pattern with nothing beyond the shared interval and range.
 */
using System;

namespace Obbevo.Providers.PlanAMeeting.Types
{
    [Serializable]
    public class DailyRecurrence : BaseRecurrenceType
    {
        public DailyRecurrence() : base(RecurrencePatternType.DailyRecurrence) { }
    }
}
