/*
 * End condition given as an occurrence count, written by RecurrenceRule as COUNT; the value is
 * unchecked, so 0 is written as COUNT=0.
 */
using System;

namespace Obbevo.Providers.PlanAMeeting.Types
{
    [Serializable]
    public class NumberedRecurrenceRange : BaseRecurrenceRange
    {
        private int _numberOfOccurrences;

        public NumberedRecurrenceRange() : base(RecurrenceRange.Numbered) { }

        public int NumberOfOccurrences
        {
            get { return _numberOfOccurrences; }
            set { _numberOfOccurrences = value; }
        }
    }
}
