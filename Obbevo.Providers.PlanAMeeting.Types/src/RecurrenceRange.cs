/*
 * Range kind stored by each range subclass; RecurrenceRule selects ranges by class name instead.
 */
using System;

namespace Obbevo.Providers.PlanAMeeting.Types
{
    [Serializable]
    public enum RecurrenceRange
    {
        EndDate,

        Numbered
    }
}
