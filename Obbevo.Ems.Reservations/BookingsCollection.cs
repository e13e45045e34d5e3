using System;
using System.Collections.Generic;
using System.Data;

namespace Obbevo.Ems.Reservations
{
    /// <summary>
    /// A list of bookings; the web's typed collections derive from it.
    /// </summary>
    [Serializable]
    public class BookingsCollection : List<Booking>
    {
        /// <summary>
        /// Why a booking breaks its building's hours (Booking.BuildingHoursViolation; 0 = none).
        /// </summary>
        public enum BookingValidationType
        {
            OpeningHours = 1,
            ClosingHours = 2,
            BuildingClosureDate = 3,
            FirstDateEmpty = 4
        }

        public virtual void LoadCollectionFromTable(DataTable bookings)
        {
            foreach (DataRow row in bookings.Rows)
            {
                Booking booking = new Booking();
                booking.Load(row);
                Add(booking);
            }
        }

        /// <summary>
        /// The bookings whose event starts on the given day, in a collection of this one's type.
        /// </summary>
        public BookingsCollection GetBookingsForDate(DateTime date)
        {
            BookingsCollection bookings = (BookingsCollection)Activator.CreateInstance(GetType());
            bookings.AddRange(FindAll(b => b.TimeEventStart.Date == date.Date));
            return bookings;
        }
    }
}
