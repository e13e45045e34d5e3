/*
 * Turns a table of building-hours rows into a list of BuildingHours, one per row in table order,
 * and finds a date's entry by scanning that list.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Obbevo.Ems.Facilities
{
    public class BuildingHoursCollection : List<BuildingHours>
    {
        public BuildingHoursCollection(DataTable hours)
        {
            if (hours == null)
            {
                throw new ArgumentNullException("hours", Resources.DataTableCantBeNull);

            }
            foreach (DataRow building in hours.Rows)
            {
                            
                this.Add(new BuildingHours(building));
            }
        }


        /// <summary>
        /// Gets the <see cref="BuildingHours"/> for the given date.
        /// </summary>
        /// <param name="forDate"></param>
        /// <returns></returns>
        public BuildingHours GetHoursForDate(DateTime forDate)
        {
            foreach (BuildingHours hours in this)
            {
                // Equality compares the full DateTime, so a forDate with a time of day matches
                // only a row with that same time; the first match wins, and null means no row
                // matched.
                if (hours.BuildingHoursDate == forDate)
                {
                    return hours;
                }
            }
            return null;
        }
       
    }
}
