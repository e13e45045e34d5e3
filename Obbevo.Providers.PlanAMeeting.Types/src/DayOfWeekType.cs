/*
 * Seven single days, then three groups that RecurrenceRule expands into day lists.
 */
namespace Obbevo.Providers.PlanAMeeting.Types
{
    public enum DayOfWeekType
    {
        Sunday,

        Monday,

        Tuesday,

        Wednesday,

        Thursday,

        Friday,

        Saturday,

        Day,

        Weekday,

        WeekendDay
    }
}
