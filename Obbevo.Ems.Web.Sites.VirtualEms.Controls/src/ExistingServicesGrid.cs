using System;
using Obbevo.Web.Controls;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Controls
{
    /// <summary>
    /// Grid of the items ordered on a booking's service order (its service order details): item,
    /// quantity, notes and special instructions. Notes and instructions arrive with their line
    /// breaks already turned into markup.
    /// </summary>
    public class ExistingServicesGrid : ObbevoGridView
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Columns declared in the markup are kept; without any the grid makes its own.
            if (Columns.Count == 0)
            {
                AutoGenerateColumns = false;
                GridColumns.Add(this, "ResourceDescription", GridColumns.ScreenText("Item"), null, null);
                GridColumns.Add(this, "Quantity", GridColumns.ScreenText("Quantity"), null, null);
                GridColumns.Add(this, "Notes", GridColumns.ScreenText("Notes"), null, null).HtmlEncode = false;
                GridColumns.Add(this, "SpecialInstructions", GridColumns.ScreenText("SpecialInstructions"), null, null).HtmlEncode = false;
            }
        }
    }
}
