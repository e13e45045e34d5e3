/*
 * Extends the site Building with a GMT offset and a booking-page display string. Load fills the
 * base fields, then stores the row's OffsetMinutes as the bias that GmtBias returns. Display
 * formats the building through the BookBuildingDisplay parameter and, when ShowTimezones is set,
 * appends the base timezone.
 */
using System;

using Obbevo.Ems.Configuration;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Facilities {
	/// <summary>
	/// Inherited Building class, has display options for long display
	/// </summary>
	public class BookBuilding : Building {
        #region Friendly Members
		private int _gmtBias;
        #endregion

        #region Public Constructors
        public BookBuilding() { }
        #endregion

        #region Public Methods
        public override void Load(System.Data.DataRow buildingDetails) {
            base.Load(buildingDetails);
            if (buildingDetails == null) {
                throw new ArgumentNullException("Data row cannot be null");
            }
            // The column holds minutes, so a row value of -300 makes GmtBias return -300.
            this._gmtBias = Core.Utilities.GetInt(buildingDetails["OffsetMinutes"]);
        }
        #endregion

        #region Overridden Properties
        public override string Display {
            get {
                // A display of "Main Hall" with timezone "Eastern" becomes "Main Hall (Eastern)".
                if (EmsParameters.ShowTimezones) {
					return String.Format("{0} ({1})", base.BuildDisplay(EmsParameters.BookBuildingDisplay), base.Timezone);
                } else {
					return base.BuildDisplay(EmsParameters.BookBuildingDisplay);
                }
            }
        }
        #endregion
		
		#region Read Only properties
        /// <summary>
        /// Gets the GMT bias.
        /// </summary>
        /// <value>The GMT bias.</value>
        public int GmtBias {
            get { return _gmtBias; }
        }
        #endregion
}
}
