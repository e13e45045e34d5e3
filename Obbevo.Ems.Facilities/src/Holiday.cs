/*
 * Wraps one holiday row as an object that sorts by calendar day and supplies tool-tip identifiers
 * built from its id. The constructor reads the row once, and after that the values are read-only.
 */
using System;
using Obbevo.Core;
using System.Data;
using System.Globalization;

namespace Obbevo.Ems.Facilities
{
    /// <summary>
    /// Represents a Holiday.
    /// </summary>
    [Serializable]
    public class Holiday : IComparable<Holiday>, IToolTip
    {
        private Int32 _id;
        private DateTime _date;
        private String _description;
        private String _notes;
        private Int32 _buildingId = -1;
        /// <summary>
        /// Holiday constructor.
        /// </summary>
        /// <param name="details"></param>
        public Holiday(DataRow details)
        {
            // A null row raises ArgumentException rather than ArgumentNullException; the row must
            // also have Id, Date, Description, Notes and BuildingId columns, or the DataRow
            // indexer throws.
            if (details == null)
            {
                throw new ArgumentException(Resources.DataRowCantBeNull, "details");
            }
            _id = Utilities.GetInt(details["Id"]);
            _date = Utilities.GetDate(details["Date"]);
            _description = details["Description"].ToString();
            _notes = details["Notes"].ToString();
            _buildingId = Utilities.GetInt(details["BuildingId"]);
        }

        /// <summary>
        /// Gets the id of the holiday.
        /// </summary>
        public Int32 Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Gets the date (TimeOfDay will be 12:00A).
        /// </summary>
        public DateTime DateOnly
        {
            // Time of day is dropped here, so every day-based comparison in this class and in
            // HolidaysCollection works on the calendar date.
            get { return _date.Date; }
        }

        /// <summary>
        /// Gets the short description.
        /// </summary>
        public String Description
        {
            get { return _description; }
        }

        /// <summary>
        /// Gets any additional notes about the holiday.
        /// </summary>
        public String Notes
        {
            get { return _notes; }
        }

        public int BuildingId
        {
            get { return _buildingId; }
        }

        #region IComparable<Holiday> Members

        public int CompareTo(Holiday other)
        {
            if (other == null)
            {
                throw new ArgumentException(Resources.ObjectCantBeNull, "other");
            }
            // Two holidays on the same day compare equal even if their stored times differ, so
            // their relative order after a sort is not fixed.
            return DateTime.Compare(this.DateOnly, other.DateOnly);
        }

        #endregion        
       
        #region IToolTip Members

        public string ToolTipId
        {
            // Id 7 gives "ems_hol-7", and ToolTipClientId reuses the same string.
            get { return string.Format(CultureInfo.InvariantCulture, "ems_hol-{0}", this.Id); }
        }

        public string ToolTipClientId
        {
            get { return ToolTipId; }
        }

        public string ToolTipTitle
        {
            get { return this.Description; }
        }

        #endregion
    }
}
