/*
 * Holds the start date shared by both range kinds, plus a RangeType fixed by each subclass
 * constructor that can be read but never changed.
 */
using System;

namespace Obbevo.Providers.PlanAMeeting.Types
{
    [Serializable]
    public abstract class BaseRecurrenceRange
    {
        private RecurrenceRange _rangeType;
        private DateTime _startDate;

        protected BaseRecurrenceRange(RecurrenceRange rangeType)
        {
            _rangeType = rangeType;
        }

        public RecurrenceRange RangeType
        {
            get { return _rangeType; }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }
    }
}
