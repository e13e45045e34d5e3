/*
 * Exposes typed facility display settings as static properties resolved from the current user's
 * personalization options. One shared PersonalizationUtility reads from whichever principal is on
 * the calling thread. Each getter asks for a named option and passes a fallback that comes from
 * system parameters or from another of these properties.
 */
using Obbevo.Core;
using Obbevo.Ems.Configuration;
namespace Obbevo.Ems.Web.Sites.VirtualEms.Personalization
{
    public class Personalizer
    {
        /// <summary>
        /// Created once and shared by all callers; this works because its lookups go through the
        /// thread's current principal rather than through stored user state.
        /// </summary>
        private static PersonalizationUtility _getter = new PersonalizationUtility();

        public static void Refresh()
        {
            // Reloads the current user's options through a new EmsPersonalizationDb.
            _getter.Refresh(_getter.DatabaseObject);
        }

        #region Facilities

        public static BuildingDisplay DefaultBuildingDisplay
        {
            get
            {
                return (BuildingDisplay)_getter.GetNumber("VemsDefaultBuildingDisplay", Utilities.GetInt(EmsParameters.DefaultBuildingDisplay));
            }
        }

        public static RoomDisplay DefaultRoomDisplay
        {
            get
            {
                return (RoomDisplay)_getter.GetNumber("VemsDefaultRoomDisplay", Utilities.GetInt(EmsParameters.DefaultRoomDisplay));
            }
        }

        public static BuildingDisplay BrowseFacilitiesBuildingDisplay
        {
            get
            {
                // The fallback passed here is DefaultBuildingDisplay, which is itself resolved
                // from "VemsDefaultBuildingDisplay" with EmsParameters.DefaultBuildingDisplay as
                // its own fallback, so a user without a browse-specific value gets their general
                // default.
                return (BuildingDisplay)_getter.GetNumber("BrowseFacilitiesBuildingDisplay", Utilities.GetInt(DefaultBuildingDisplay));
            }
        }

        public static RoomDisplay BrowseFacilitiesRoomDisplay
        {
            get
            {
                // Resolves through the same two-level chain as the building value, through
                // DefaultRoomDisplay and then EmsParameters.DefaultRoomDisplay.
                return (RoomDisplay)_getter.GetNumber("BrowseFacilitiesRoomDisplay", Utilities.GetInt(DefaultRoomDisplay));
            }
        }

        #endregion Facilities

    }

}
