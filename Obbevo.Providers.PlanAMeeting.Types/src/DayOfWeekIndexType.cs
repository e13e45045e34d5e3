/*
 * Position of a day within the month; RecurrenceRule writes 1–4 or -1.
 */
namespace Obbevo.Providers.PlanAMeeting.Types
{
    public enum DayOfWeekIndexType
    {
        First,

        Second,

        Third,

        Fourth,

        Last
    }
}
