/*
 * Carries one building's opening hours for a date, in local and GMT form, and a subclass adds
 * minute-of-day positions for an event grid.
 */
using System;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class BuildingHoursModel
    {
        public int BuildingId { get; set; }
        public DateTime Date { get; set; }
        public DateTime OpenTime { get; set; }
        public DateTime CloseTime { get; set; }
        public bool ClosedAllDay { get; set; }
        public DateTime GMTOpen { get; set; }
        public DateTime GMTClose { get; set; }        
    }

    public class BuildingHoursEventGridModel : BuildingHoursModel
    {
        /// <summary>
        /// Minutes since midnight of OpenTime, ignoring date and seconds: 08:30 gives 8 * 60 + 30 =
        /// 510.
        /// </summary>
        public int OpenTimeLength
        {
            get
            {
                return OpenTime.Hour * 60 + OpenTime.Minute;
            }
        }
        /// <summary>
        /// The same measure for CloseTime: 17:45 gives 1065, and midnight gives 0.
        /// </summary>
        public int CloseTimePosition
        {
            get
            {
                return CloseTime.Hour * 60 + CloseTime.Minute;
            }
        }
    }
}
