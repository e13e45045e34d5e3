/*
 * Adds a time zone id and a setting-driven label to the facility base model.
 */
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class BuildingModel : FacilityBaseModel
    {
        /// <summary>
        /// Returns Code only when BookBuildingDisplay is BuildingDisplay.Code, and Description for
        /// any other value, reading the setting on each access.
        /// </summary>
        public string DisplayText
        {
            get
            {
                if (EmsParameters.BookBuildingDisplay != BuildingDisplay.Code)
                {
                    return Description;
                }
                return Code;
            }
        }
        public int TimeZoneId { get; set; }
    }
}
