/*
 * A List of Attendee objects that adds no members of its own.
 */
using System.Collections.Generic;

namespace Obbevo.Providers.PlanAMeeting.Types
{
    public class AttendeesCollection : List<Attendee>
    {
        public AttendeesCollection()
        {
        }
    }
}
