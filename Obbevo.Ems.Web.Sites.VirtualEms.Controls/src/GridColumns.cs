using System.Reflection;
using System.Resources;
using System.Web;
using System.Web.UI.WebControls;
using Obbevo.Web.Controls;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Controls
{
    /// <summary>
    /// Helpers for the grids that build their own columns when the markup declares none. Header
    /// texts come from the site's screen texts (Resources.ScreenText in App_GlobalResources).
    /// </summary>
    internal static class GridColumns
    {
        private static ResourceManager _screenText;

        internal static string ScreenText(string key)
        {
            if (_screenText == null)
            {
                _screenText = new ResourceManager("Resources.ScreenText", Assembly.Load("App_GlobalResources"));
            }
            return _screenText.GetString(key);
        }

        internal static ObbevoBoundField Add(GridView grid, string dataField, string headerText, string sortExpression, string format)
        {
            var field = new ObbevoBoundField { DataField = dataField, HeaderText = headerText, SortExpression = sortExpression, DataFormatString = format };
            grid.Columns.Add(field);
            return field;
        }

        /// <summary>
        /// A link that runs a client script; the script must end by returning false.
        /// </summary>
        internal static string ScriptLink(string text, string script)
        {
            return "<a href=\"#\" onclick=\"return " + script + ";\">" + HttpUtility.HtmlEncode(text) + "</a>";
        }
    }
}
