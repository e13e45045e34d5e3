/*
 * Renders a LocalizableLabel inside a div element instead of its default tag by overriding the tag
 * key.
 */
using System.Web.UI;

namespace Obbevo.Web.Controls
{
    public class Div : LocalizableLabel
    {
        #region Header Text & Long Text Support

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }
        #endregion //Header Text & Long Text Support

    }
}
