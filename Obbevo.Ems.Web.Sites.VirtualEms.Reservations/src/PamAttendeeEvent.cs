/*
 * One timed availability block for an attendee, giving its start and its length in minutes.
 */
using Obbevo.Data;
using Obbevo.Ems.Reservations;
using Obbevo.Security;
using System;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
    [Serializable]
    public class PamAttendeeEvent
    {
        public DateTime EventStart;
        public DateTime EventEnd;
        public PamAvailabilityType AvailableType;
        /// <summary>
        /// Minutes since midnight of EventStart, so 9:30 gives 570; EventWidth for 9:30 to 10:15 is
        /// 45, truncated to whole minutes.
        /// </summary>
        public int StartPosition
        {
            get
            {
                return EventStart.Hour * 60 + EventStart.Minute;
            }
        }
        public int EventWidth
        {
            get
            {
                return (int)(this.EventEnd - this.EventStart).TotalMinutes;
            }
        }
    }
}
