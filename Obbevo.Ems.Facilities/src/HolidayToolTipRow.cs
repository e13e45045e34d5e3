/*
 * Builds the default tool-tip rows for a holiday: a Description row followed by a Notes row, with
 * both rows added even when the notes are empty.
 */
using System.Collections.ObjectModel;
using Obbevo.Core;
namespace Obbevo.Ems.Facilities
{
    public class HolidayToolTipRow
    {
        public static Collection<ToolTipRowItem> CampusDefault(string description, string notes)
        {
            Collection<ToolTipRowItem> toolTipRows = new Collection<ToolTipRowItem>();
            toolTipRows.Add(new ToolTipRowItem(description, "Description"));
            toolTipRows.Add(new ToolTipRowItem(notes, "Notes"));
            return toolTipRows;
        }

        #region Contructors...

        public HolidayToolTipRow()
        { }

        #endregion
    }
}
