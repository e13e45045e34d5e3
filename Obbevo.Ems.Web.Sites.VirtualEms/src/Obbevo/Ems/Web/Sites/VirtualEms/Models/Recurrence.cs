/*
 * Holds the settings of a recurrence pattern. It has separate fields for daily, weekly and monthly
 * rules, an end date or date count, an explicit list of dates, and the resulting occurrences.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Obbevo.Ems.Configuration;

using Obbevo.Ems.Facilities;
using Obbevo.Ems.Reservations;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class RecurrenceModel
    {
        public string RecurrenceType { get; set; }
        public List<Occurrence> Recurrences { get; set; }
        public DateTime EndDate { get; set; }
        public string DateType { get; set; }
        public int DateCount { get; set; }
        public int IsoStartOfWeek { get; set; }
        public string DailyType { get; set; }
        public int DailyCount { get; set; }
        public int WeeklyCount { get; set; }
        public List<int> WeeklyDays { get; set; }
        public string MonthlyType { get; set; }
        public int MonthlyDay { get; set; }
        public int MonthlyCount { get; set; }
        public int MonthlyWeek { get; set; }
        public int MonthlyWeekDay { get; set; }
        public int MonthlyWeekDayCount { get; set; }
        public List<DateTime> RandomDates { get; set; }

    }

    /// <summary>
    /// One generated occurrence, given by its start and end time. Nothing here checks that End
    /// follows Start.
    /// </summary>
    public class Occurrence
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

}
