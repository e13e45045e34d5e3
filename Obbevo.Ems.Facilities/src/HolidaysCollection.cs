/*
 * Holds holidays loaded from a table and answers day-based questions about them: which holidays
 * fall on a day, whether any do, the tool-tip HTML listing them, and an array of the distinct
 * dates. Every lookup matches on the calendar date, ignores time of day on both sides, and scans
 * the whole list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Obbevo.Core;

namespace Obbevo.Ems.Facilities
{
        /// <summary>
    /// Represents a collection of <see cref="Holiday" /> objects.
    /// </summary>
    [Serializable]
    public class HolidaysCollection : List<Holiday>
    {
        
        /// <summary>
        /// Constructs a holidays collection.
        /// </summary>
        public HolidaysCollection()
        { }

        /// <summary>
        /// Populates the <see cref="HolidaysCollection" /> from a <see cref="DataTable" />.
        /// </summary>
        /// <param name="holidays">The <see cref="DataTable" />.</param>
        public void LoadCollectionFromTable(DataTable holidays)
        {
            if (holidays == null)
            {
                throw new ArgumentNullException("holidays", Resources.DataTableCantBeNull);
            }

            // Rows are appended to whatever the collection already holds, so loading the same
            // table twice doubles every holiday.
            foreach (DataRow holiday in holidays.Rows)
            {
                Add(new Holiday(holiday));
            }
        }

        /// <summary>
        /// Gets all holidays from the <see cref="HolidaysCollection" /> for the provided date.
        /// </summary>
        /// <param name="holidayDate">The date to get.</param>
        public HolidaysCollection GetByDate(DateTime holidayDate)
        {
            // A new collection is returned; it is empty when no holiday falls on that day, and
            // never null.
            HolidaysCollection holidayCollection = new HolidaysCollection();
            foreach (Holiday h in this)
            {
                if (h.DateOnly == holidayDate.Date)
                {
                    holidayCollection.Add(h);
                }
            }
            return holidayCollection;
        }

        public String MultipleHolidayTipId
        {
            get { return "ems-hc-clickToView"; }
        }

        public bool ContainsDate(DateTime holidayDate)
        {
            foreach (Holiday h in this)
            {
                if (h.DateOnly == holidayDate.Date)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With no holiday on the date, the result is just an empty outer list element; each match
        /// adds an item with its description and, only when its notes are non-empty, a nested list
        /// holding the notes.
        /// </summary>
        public string GetTipHtml(DateTime holidayDate)
        {
            //Builds the html for a multiple holiday tip.
            StringBuilder sb = new StringBuilder();
            sb.Append("<ul class=\"holidayTip\">");
            foreach (Holiday h in this)
            {
                if (h.DateOnly == holidayDate.Date)
                {
                    sb.AppendFormat("<li class=\"holidayTipDesc\">{0}", h.Description);
                    if (!String.IsNullOrEmpty(h.Notes))
                    {
                        sb.AppendFormat("<ul class=\"holidayTipNotes\"><li>{0}</li></ul>", h.Notes);
                    }
                    sb.Append("</li>");
                }
            }
            sb.Append("</ul>");
            return sb.ToString();
        }

        public String ToDateJsonString()
        {
            StringBuilder jsonString = new StringBuilder();
            jsonString.Append("[");
            List<DateTime> processedDates = new List<DateTime>();
            int idx = 0;
            foreach (Holiday holiday in this)
            {
                // Each calendar date is written once, in the order it is first met; two holidays
                // sharing a day plus one on another day yield two objects.
                if (!processedDates.Contains(holiday.DateOnly))
                {
                    processedDates.Add(holiday.DateOnly);
                    // idx counts every holiday, duplicates included, but the first holiday is
                    // always written at idx 0, so every later object gets a leading comma and the
                    // first never does.
                    if (idx > 0)
                    {
                        // {3:d} renders the short date pattern of the current culture, so the
                        // 'date' text varies with culture while year, month and day stay numeric.
                        jsonString.AppendFormat(",{{'year':{0},'month':{1},'day':{2},'date':'{3:d}' }}",
                            holiday.DateOnly.Year, holiday.DateOnly.Month, holiday.DateOnly.Day,
                            holiday.DateOnly);
                    }
                    else
                    {
                        jsonString.AppendFormat("{{'year':{0},'month':{1},'day':{2},'date':'{3:d}' }}",
                            holiday.DateOnly.Year, holiday.DateOnly.Month, holiday.DateOnly.Day,
                            holiday.DateOnly);
                    }

                }
                idx += 1;
            }
            jsonString.Append("]");
            return jsonString.ToString();
        }
    }

}
