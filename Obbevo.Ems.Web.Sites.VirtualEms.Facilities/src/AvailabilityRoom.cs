using System;
using System.Collections.Generic;

using Obbevo.Ems.Facilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Facilities {
    /// <summary>
    /// Room to be used by the page, stores info for building dataview
    /// </summary>
    [Serializable]
    public class AvailabilityRoom : Room {
        #region Friendly Members
        private Dictionary<DateTime, AvailabiltyConflictReason> _conflicts = new Dictionary<DateTime, AvailabiltyConflictReason>();
        #endregion

        #region Public Constructors
        public AvailabilityRoom() { }
        #endregion

        #region Public Methods
        /// <summary>
        /// The row must carry a RecordType column besides what the base Load reads; it is cast to
        /// RoomRequestType without a range check.
        /// </summary>
        public override void Load(System.Data.DataRow room) {
            base.Load(room);
            this.RecordType = (RoomRequestType)Core.Utilities.GetInt(room["RecordType"]);
        }

        #endregion

        #region Public Properties
        
        #region Read-Only
        /// <summary>
        /// Dates the session conflicts with
        /// </summary>
        public Dictionary<DateTime, AvailabiltyConflictReason> Conflicts {
            get { return this._conflicts; }
        }
       
        #endregion
        #endregion

        #region Public Methods
        /// <summary>
        /// Builds the room conflicts from a datatable
        /// </summary>
        public void LoadConflicts(System.Data.DataTable conflicts) {
            // Only rows whose RoomId equals this room's Id are read, so one table holding
            // conflicts for many rooms can be passed to every room in turn.
            System.Data.DataView conflictsDV = new System.Data.DataView(conflicts, "RoomId = " + this.Id, "", System.Data.DataViewRowState.CurrentRows);
            if (conflictsDV.Count > 0) {
                foreach (System.Data.DataRowView conflict in conflictsDV) {
                    // Dictionary.Add throws on a duplicate key, so two rows for the same room and
                    // date, or calling this twice on one room, raise ArgumentException.
                    this._conflicts.Add(Core.Utilities.GetDate(conflict["Date"]), (AvailabiltyConflictReason)Core.Utilities.GetInt(conflict["UnavailableReasonFlag"]));
                }
            }
        }
        #endregion
        #region Overridden Properties

        public override string Display {
            get { return Configuration.Builder.BuildLocationFromParameter(Configuration.EmsParameters.RoomRequestLocationFormat, this.Code, this.Description, this.Building.Code, this.Building.Description); }
        }
        
        /// <summary>
        /// This intentionally obscures the base class implementation.
        /// Although this should be changed to the BookBuilding -- the reason its not, is that there
        /// is no method of conversion between building and bookbuilding.  Rather than change the design
        /// of base classes -- im overridding it it meaning add a comment here.
        /// </summary>
        public new string Timezone {
            // Because this hides rather than overrides, code holding the object as Room gets the
            // base Timezone, not the building's.
            get { return base.Building.Timezone; }
        }

        #endregion        
    }
}
