using Obbevo.Ems.Configuration;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Facilities {
    /// <summary>
    /// Room class to be used in the available rooms list on the browse facility page.
    /// Provides display options, post load additions, and default setup types.
    /// </summary>
    public class BrowseFacilitiesRoom : Obbevo.Ems.Facilities.Room {
        public BrowseFacilitiesRoom() { }

        /// <summary>
        /// The row must include DefaultSetupTypeId, SetupTypeId and MinCapacity columns; a missing
        /// column makes the row indexer throw.
        /// </summary>
        public override void Load(System.Data.DataRow room) {
            base.Load(room);
            this._defaultSetupTypeId = Core.Utilities.GetInt(room["DefaultSetupTypeId"]);
            this._setupTypeId = Core.Utilities.GetInt(room["SetupTypeId"]);
            this._minCapacity = Core.Utilities.GetInt(room["MinCapacity"]);
        }

        private int _defaultSetupTypeId;
        private int _setupTypeId;
        private int _minCapacity;

        /// <summary>
        /// Gets the default setup type id.
        /// </summary>
        /// <value>The default setup type id.</value>
        public int DefaultSetupTypeId
        {
            get { return _defaultSetupTypeId; }
        }

        /// <summary>
        /// Gets the setup type id not linked to the rooms
        /// </summary>
        /// <value>The setup type id.</value>
        public int SetupTypeId
        {
            get { return _setupTypeId; }
        }

        /// <summary>
        /// Gets the minimum capacity of the room.
        /// </summary>
        /// <value>The minimum capacity.</value>
        public int MinimumCapacity {
            get { return _minCapacity; }
        }

        /// <summary>
        /// Returns the built up display using the browse facilities parameter display format.
        /// </summary>
        public override string Display {
            // Uses the browse page format parameter, so room and building code and description may
            // appear in any order or be left out.
            get { return Configuration.Builder.BuildLocationFromParameter(
                Configuration.EmsParameters.BrowseFacilitiesLocationFormat, 
                base.Code, 
                base.Description,
                base.Building.Code,
                base.Building.Description); }
        }
    }
}
