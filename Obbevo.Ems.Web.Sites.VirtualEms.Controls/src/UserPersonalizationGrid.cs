/*
 * Makes every data row clickable. A click marks the row as selected using its data key and then
 * asks the page for personalization options. The current principal is cached lazily on first
 * access.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Obbevo.Security;
using Obbevo.Web.Controls;
using System.Data;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Controls
{
    public class UserPersonalizationGrid : ObbevoGridView
    {
        private ObbevoPrincipal _currentUser;

        protected override void OnRowDataBound(GridViewRowEventArgs e)
        {
            base.OnRowDataBound(e);

            switch (e.Row.RowType)
            {
                case DataControlRowType.DataRow:
                    // DataKeyNames must be set. For a key of 7, the row's onclick becomes
                    // selectRow(this, '7'); getPersonalizationOptions();
                    e.Row.Attributes.Add("onclick", "selectRow(this, '" + DataKeys[e.Row.RowIndex].Value.ToString() + "'); getPersonalizationOptions();");
                    break;

            }
        }

        /// <summary>
        /// Cached once Thread.CurrentPrincipal is an ObbevoPrincipal, and null otherwise.
        /// </summary>
        private ObbevoPrincipal currentUser
        {
            get
            {
                if (_currentUser == null)
                {
                    _currentUser = System.Threading.Thread.CurrentPrincipal as ObbevoPrincipal;
                }
                return _currentUser;
            }
        }
    }
}
