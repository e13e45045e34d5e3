/*
 * The four recurrence kinds, with explicit integer values so that member order doesn't set them.
 */
using System;

namespace Obbevo.Providers.PlanAMeeting.Types
{
    [Serializable]
    public enum RecurrencePatternType
    {
        DailyRecurrence = 3,

        WeeklyRecurrence = 2,

        AbsoluteMonthlyReurrence = 1,

        RelativeMonthlyRecurrence = 0
    }
}
