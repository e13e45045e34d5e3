using System;
using System.Collections.Generic;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    /// A service category open to the template (a Categories row read by Mapper.DynamicMap, so the
    /// property names are the column names), with its cut-off text and buildings filled after the
    /// read.
    /// </summary>
    public class AvailableCategoryModel
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public bool UseCutOff { get; set; }
        public DateTime CutOffTime { get; set; }
        public int CutOffDays { get; set; }
        public int CutOffHours { get; set; }
        public string TimeRestriction { get; set; }
        public List<CategoryBuildingModel> CategoryBuildings { get; set; }
    }

    /// <summary>
    /// A building in which a category is available (an AvailableToBuildings row).
    /// </summary>
    public class CategoryBuildingModel
    {
        public int CategoryId { get; set; }
        public string BuildingDescription { get; set; }
    }
}
