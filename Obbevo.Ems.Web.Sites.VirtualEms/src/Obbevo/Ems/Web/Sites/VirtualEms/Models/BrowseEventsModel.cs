/*
 * Holds what a browse-events page needs: booking lists for the monthly and daily views, the next
 * booking date, holidays, the list date, a filter set, per-day counts and display flags. Several
 * members are not stored but read from EmsParameters on each access, so a change to those
 * parameters changes what an existing instance reports. The constructor leaves the lists and the
 * filter set empty but non-null.
 */
using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;
using Resources;
using System.Collections.Generic;
using System;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Facilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class BrowseEventsModel
    {
        public BrowseEventsModel()
        {
            // Lists start empty rather than null, so callers can add to them or iterate them
            // before any search has run.
            MonthlyBookingResults = new List<BookingModel>();
            DailyBookingResults = new List<BookingModel>();
            Filters = new DynamicFilterModel(DynamicFilterParents.Events, -1);
            // Gives the new filter set an empty Filters list, so it starts with no filter items.
            Filters.Filters = new List<DynamicFilterItem>();
            Holidays = new List<HolidayModel>();
        }
        
        public List<BookingModel> MonthlyBookingResults { get; set; }
        public List<BookingModel> DailyBookingResults { get; set; }
        public DateTime? NextBookingDate { get; set; }
        public List<HolidayModel> Holidays { get; set; }
        public DateTime ListDate { get; set; }
        public DynamicFilterModel Filters { get; set; }
                
        public bool ShowLocation { get; set; }
        public bool ShowEndTime { get; set; }
        public bool ShowGroupName { get; set; }
        public bool UserCanViewLocations { get; set; }
        private bool _rollupBookingsToReservation;
        public bool RollupBookingsToReservation
        {
            get
            {
                return EmsParameters.BrowseEventsCollapseToReservation;
            }
            set
            {
                _rollupBookingsToReservation = value;
            }            
        }
        public int BrowseEventsDefaultDisplayFormat { get; set; }

        /// <summary>
        /// Capped at 250: a configured value of 400 yields 250, while 120 is returned as is. The
        /// weekly and monthly counts below pass through with no cap.
        /// </summary>
        public int BrowseNumberOfEventsToDisplayOnDailyView
        {
            get
            {
                if (EmsParameters.BrowseNumberOfEventsToDisplayOnDailyView <= 250)
                {
                    return EmsParameters.BrowseNumberOfEventsToDisplayOnDailyView;
                }
                return 250;
            }
        }

        public int BrowseNumberOfEventsToDisplayOnWeeklyView
        {
            get
            {
                return EmsParameters.BrowseNumberOfEventsToDisplayOnWeeklyView;
            }
        }

        public int BrowseNumberOfEventsToDisplayOnMonthlyView
        {
            get
            {
                return EmsParameters.BrowseNumberOfEventsToDisplayOnMonthlyView;
            }
        }

        public bool BrowseEventsShowGroupTypeDropDown
        {
            get
            {
                return EmsParameters.BrowseEventsShowGroupTypeDropDown;
            }
        }

        public bool BrowseEventsShowRoomTypeDropDown
        {
            get
            {
                return EmsParameters.BrowseEventsShowRoomTypeDropDown;
            }
        }

        /// <summary>
        /// The constructor does not create this dictionary, so it is null until a caller assigns
        /// it.
        /// </summary>
        public Dictionary<string, int> DailyCounts { get; set; }
    }
}
