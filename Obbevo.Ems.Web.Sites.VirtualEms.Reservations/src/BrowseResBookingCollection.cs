using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Obbevo.Ems.Reservations;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
    /// <summary>
    /// This is a generic class because we have the potential to have 2 different types of
    /// screens (res and event milestones for instance
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BrowseResBookingCollection<T> : List<T> where T : BrowseReservationBooking, new()
    {
        /// <summary>
        /// Loads the collection from a datatable.
        /// </summary>
        /// <param name="bookings">The bookings.</param>
        public virtual void LoadCollectionFromTable(System.Data.DataTable bookings)
        {
            // A null table is rejected up front; an empty table adds nothing and leaves existing
            // items in place, since the list is never cleared first.
            if (bookings == null)
            {
                throw new ArgumentNullException("bookings", "Can't be null");
            }

           
            foreach (DataRow row in bookings.Rows)
            {
                // The new() constraint lets each row become whichever booking subtype T is, and
                // Load fills it from that row.
                T resBooking = new T();
                resBooking.Load(row);
                this.Add(resBooking);
            }

            
        }

        /// <summary>
        /// Every booking whose status matches, ignoring case, gets the index; bookings that match
        /// no call keep their previous value, zero by default.
        /// </summary>
        public void SetStatusIndexes(int index, string status)
        {
            // loop through all to find the status and set the index based upon match
            foreach (T resBooking in this)
            {
                if (StringComparer.OrdinalIgnoreCase.Compare(resBooking.Status, status) == 0)
                {
                    resBooking.StatusIdIndex = index;
                }
            }
        }

        /// <summary>
        /// Same rule as the status indexes: every case-insensitive event-type match gets the index,
        /// and others are left unchanged.
        /// </summary>
        public void SetEventTypeIndexes(int index, string eventType)
        {
            // loop through all to find the event type and set the index based upon match
            foreach (T resBooking in this)
            {
                if (StringComparer.OrdinalIgnoreCase.Compare(resBooking.EventType, eventType) == 0)
                {
                    resBooking.EventTypeIdIndex = index;
                }
            }
        }
    }
}
