// Tests of the booking base classes (Obbevo.Ems.Reservations) and the facilities rules the booking
// pages rest on: holidays and building hours closing a date.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using Obbevo.Core;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Reservations;
using Xunit;

namespace Obbevo.Tests
{
    /// <summary>
    /// Unit tests without a site: rows are built in memory and handed to the classes' Load methods
    /// and constructors.
    /// </summary>
    public class ReservationsTests
    {
        /// <summary>
        /// Builds a one-row table from name and value pairs: even positions are column names, odd
        /// ones values, and each column is typed by its value's runtime type. For example,
        /// Row("Id", 7, "EventName", "x") gives an Int32 column Id and a String column EventName.
        /// Values must be non-null, since GetType is called on each, and the array must hold whole
        /// pairs.
        /// </summary>
        private static DataRow Row(params object[] columnsAndValues)
        {
            var table = new DataTable();
            for (int i = 0; i < columnsAndValues.Length; i += 2)
            {
                table.Columns.Add((string)columnsAndValues[i], columnsAndValues[i + 1].GetType());
            }
            DataRow row = table.NewRow();
            for (int i = 0; i < columnsAndValues.Length; i += 2)
            {
                // The pair starting at i fills column i / 2: positions 0 and 1 fill column 0,
                // positions 2 and 3 fill column 1.
                row[i / 2] = columnsAndValues[i + 1];
            }
            // Adding the row puts it in the table; BuildingHoursAreFoundByTheirDate reads the
            // whole table through row.Table.
            table.Rows.Add(row);
            return row;
        }

        /// <summary>
        /// A minimal booking: only Id, an event start and an end one hour later. The reservation,
        /// booking-time and GMT columns are absent.
        /// </summary>
        private static Booking Load(int id, DateTime eventStart)
        {
            var booking = new Booking();
            booking.Load(Row("Id", id, "TimeEventStart", eventStart, "TimeEventEnd", eventStart.AddHours(1)));
            return booking;
        }

        [Fact]
        public void LoadReadsTheRowAndDerivesTheTimes()
        {
            var booking = new Booking();
            booking.Load(Row("Id", 7, "ReservationId", 3, "EventName", "Board meeting", "StatusTypeId", -14,
                             "RoomId", 12, "RoomCode", "R1", "RoomDescription", "Room One", "BuildingId", 4, "Timezone", "EST",
                             "SetupCount", 20,
                             "TimeEventStart", new DateTime(2030, 5, 6, 10, 0, 0), "TimeEventEnd", new DateTime(2030, 5, 6, 11, 0, 0),
                             "TimeBookingStart", new DateTime(2030, 5, 6, 9, 30, 0), "TimeBookingEnd", new DateTime(2030, 5, 6, 11, 15, 0),
                             "GmtStart", new DateTime(2030, 5, 6, 14, 30, 0), "GmtEnd", new DateTime(2030, 5, 6, 16, 15, 0)));

            Assert.Equal(3, booking.ReservationId);
            Assert.Equal(StatusType.BookedSpace, booking.StatusType);
            Assert.Equal(12, booking.RoomId);
            Assert.Equal(4, booking.BuildingId);
            Assert.Equal("Room One", booking.Room.Description);
            Assert.Equal("EST", booking.TimezoneAbbreviation);
            // The expected values fit the five hours between TimeBookingStart 9:30 and GmtStart
            // 14:30: event 10:00 to 11:00 gives GMT 15:00 to 16:00, and -300 is those five hours
            // in minutes, negated.
            Assert.Equal(new DateTime(2030, 5, 6, 15, 0, 0), booking.EventGmtStart);
            Assert.Equal(new DateTime(2030, 5, 6, 16, 0, 0), booking.EventGmtEnd);
            Assert.Equal(-300, booking.TimeZoneOffset);
            Assert.Equal(booking.TimeEventStart, booking.UserEventStart);
            // The event start's day with the time dropped: 2030-05-06 10:00 gives 2030-05-06.
            Assert.Equal(new DateTime(2030, 5, 6), booking.Date);
        }

        [Fact]
        public void LoadWithoutReservedTimesUsesTheEventTimes()
        {
            // Load supplies no booking or GMT times and no reservation, so this shows what those
            // fields hold when their columns are missing.
            Booking booking = Load(1, new DateTime(2030, 5, 6, 10, 0, 0));

            Assert.Equal(booking.TimeEventStart, booking.TimeBookingStart);
            Assert.Equal(booking.TimeEventEnd, booking.TimeBookingEnd);
            Assert.Equal(DateTime.MinValue, booking.GmtStart);
            Assert.Equal(0, booking.ReservationId);
        }

        [Fact]
        public void CollectionSortsAndPicksTheBookingsOfADate()
        {
            // The collection initializer calls Add for each booking, out of time order: 7 May
            // 9:00, 6 May 15:00, 6 May 8:00.
            var bookings = new BookingsCollection
            {
                Load(1, new DateTime(2030, 5, 7, 9, 0, 0)),
                Load(2, new DateTime(2030, 5, 6, 15, 0, 0)),
                Load(3, new DateTime(2030, 5, 6, 8, 0, 0))
            };

            // Sorts by TimeBookingStart ascending. Load set no booking times, so they equal the
            // event starts, giving 3 (6 May 8:00), 2 (6 May 15:00), 1 (7 May).
            bookings.Sort(new GenericComparer<Booking>(new Collection<PropertySorter>
                {
                    new PropertySorter("TimeBookingStart", ListSortDirection.Ascending)
                }));
            Assert.Equal(new[] { 3, 2, 1 }, bookings.ConvertAll(b => b.Id).ToArray());

            // A time of 23:00 still selects that whole day's bookings, and they keep the sorted
            // order.
            BookingsCollection onDate = bookings.GetBookingsForDate(new DateTime(2030, 5, 6, 23, 0, 0));
            Assert.Equal(new[] { 3, 2 }, onDate.ConvertAll(b => b.Id).ToArray());
            // A day with no bookings must give an empty collection; Assert.Empty fails on null.
            Assert.Empty(bookings.GetBookingsForDate(new DateTime(2030, 5, 8)));
        }

        [Fact]
        public void HolidayClosesItsWholeDayOnly()
        {
            var holidays = new HolidaysCollection();
            // The holiday's date is at midnight; its row also names a building.
            holidays.Add(new Holiday(Row("Id", 1, "Date", new DateTime(2030, 12, 25), "Description", "Christmas", "Notes", "", "BuildingId", 4)));

            // A time late on that day still falls on the holiday, and GetByDate at 8:00 finds
            // exactly that one.
            Assert.True(holidays.ContainsDate(new DateTime(2030, 12, 25, 17, 30, 0)));
            Assert.Single(holidays.GetByDate(new DateTime(2030, 12, 25, 8, 0, 0)));
            Assert.False(holidays.ContainsDate(new DateTime(2030, 12, 26)));
        }

        [Fact]
        public void BuildingHoursAreFoundByTheirDate()
        {
            // One row closes 24 December all day; its open and close times are present but not
            // checked.
            DataRow row = Row("BuildingHoursDate", new DateTime(2030, 12, 24), "ClosedAllDay", true,
                              "OpenTime", new DateTime(1900, 1, 1, 8, 0, 0), "CloseTime", new DateTime(1900, 1, 1, 17, 0, 0));
            // Built from the whole table, here of one row.
            var hours = new BuildingHoursCollection(row.Table);

            Assert.True(hours.GetHoursForDate(new DateTime(2030, 12, 24)).ClosedAllDay);
            // A date with no row gives null, not an empty hours object.
            Assert.Null(hours.GetHoursForDate(new DateTime(2030, 12, 23)));
        }
    }
}
