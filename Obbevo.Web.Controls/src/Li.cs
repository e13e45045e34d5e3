/*
 * Renders a LocalizableLabel's parameter-formatted text as an li list item element instead of a
 * span.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Permissions;
namespace Obbevo.Web.Controls
{
    public class Li : LocalizableLabel
    {
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Li;
            }
        }

    }
}
