/*
 * End condition given as a last date, written by RecurrenceRule as UTC UNTIL; it defaults to
 * DateTime.MinValue.
 */
using System;

namespace Obbevo.Providers.PlanAMeeting.Types
{
    [Serializable]
    public class EndDateRecurrenceRange : BaseRecurrenceRange
    {
        private DateTime _endDate;

        public EndDateRecurrenceRange() : base(RecurrenceRange.EndDate) { }

        public DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }
    }
}
