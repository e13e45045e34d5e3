using System;
using System.Collections.ObjectModel;
using Obbevo.Core;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Security;

namespace Obbevo.Ems.Facilities
{
    /// <summary>
    /// This class defines tool-tip rows for buildings. Each static method returns a collection of ToolTipRowItem
    /// for a single tool-tip.
    /// </summary>
    public sealed class BuildingToolTipRow
    {
        private BuildingToolTipRow()
        { }


        /// <summary>
        /// Creates a tool-tip row for a building that shows the building code. 
        /// For use with AcadmicBookWF where the building code is the only additional information needed.
        /// </summary>
        /// <param name="code">Building Code</param>
        /// <returns>Collection of ToolTipRow</returns>
        public static Collection<ToolTipRowItem> CampusDefault(String code)
        {      
            Collection<ToolTipRowItem> toolTipRows = new Collection<ToolTipRowItem>();
            // A single row that labels the value "Code"; a null code is passed through unchanged.
            toolTipRows.Add(new ToolTipRowItem(code, "Code"));
            return toolTipRows;
        }



    }
}
