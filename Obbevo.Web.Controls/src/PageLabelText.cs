/*
 * Renders its web text inside an H2 element instead of the base tag.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Obbevo.Web.Controls
{
	public class PageLabelText : WebText
	{
		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.H2;
			}
		}
	}
}
