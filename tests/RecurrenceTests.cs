// Tests of the booking recurrence engine (005 Recurrence): the dates each pattern gives.
using System;
using System.Globalization;
using System.Threading;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Xunit;

namespace Obbevo.Tests
{
    public class RecurrenceTests
    {
        public RecurrenceTests()
        {
            // Weekly patterns match the selected days against the current culture's day names.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        }

        [Fact]
        public void DailyEveryThirdDayByCount()
        {
            var r = new Recurrence { EventFrequency = Recurrence.Frequency.Daily, Interval = 3, StartDate = new DateTime(2024, 1, 1),
                                     EventEndOption = Recurrence.EndOption.AfterXOccurrences, Occurrences = 3 };
            Assert.Equal(new[] { new DateTime(2024, 1, 1), new DateTime(2024, 1, 4), new DateTime(2024, 1, 7) }, r.DatesFromRecurrence);
        }

        [Fact]
        public void WeeklyOnMondayAndWednesdayByCount()
        {
            var r = new Recurrence { EventFrequency = Recurrence.Frequency.Weekly, Interval = 1, StartDate = new DateTime(2024, 1, 1),
                                     EventEndOption = Recurrence.EndOption.AfterXOccurrences, Occurrences = 4 };
            r.AddSelectedDayToCollection("Wednesday");
            r.AddSelectedDayToCollection("Monday");
            Assert.Equal(new[] { new DateTime(2024, 1, 1), new DateTime(2024, 1, 3), new DateTime(2024, 1, 8), new DateTime(2024, 1, 10) }, r.DatesFromRecurrence);
            Assert.Equal("MO,WE", r.ByDay);

            // Every second week from a Wednesday: the Monday comes from the week after next, not from the week skipped.
            r = new Recurrence { EventFrequency = Recurrence.Frequency.Weekly, Interval = 2, StartDate = new DateTime(2024, 1, 3),
                                 EventEndOption = Recurrence.EndOption.AfterXOccurrences, Occurrences = 4 };
            r.AddSelectedDayToCollection("Monday");
            r.AddSelectedDayToCollection("Wednesday");
            Assert.Equal(new[] { new DateTime(2024, 1, 3), new DateTime(2024, 1, 15), new DateTime(2024, 1, 17), new DateTime(2024, 1, 29) }, r.DatesFromRecurrence);
        }

        [Fact]
        public void MonthlyOn31stFallsBackToLastDayOfShortMonths()
        {
            var r = new Recurrence { EventFrequency = Recurrence.Frequency.Monthly, Interval = 1, ByMonthDay = 31, StartDate = new DateTime(2024, 1, 10),
                                     EventEndOption = Recurrence.EndOption.ByDate, EndDateTime = new DateTime(2024, 4, 30) };
            Assert.Equal(new[] { new DateTime(2024, 1, 31), new DateTime(2024, 2, 29), new DateTime(2024, 3, 31), new DateTime(2024, 4, 30) }, r.DatesFromRecurrence);
        }

        [Fact]
        public void EndDateBeforeStartGivesNoDates()
        {
            var r = new Recurrence { EventFrequency = Recurrence.Frequency.Daily, Interval = 1, StartDate = new DateTime(2024, 3, 10),
                                     EventEndOption = Recurrence.EndOption.ByDate, EndDateTime = new DateTime(2024, 3, 1) };
            Assert.Empty(r.DatesFromRecurrence);
            r.EventFrequency = Recurrence.Frequency.Weekly;
            r.AddSelectedDayToCollection("Monday");
            Assert.Empty(r.DatesFromRecurrence);
        }
    }
}
