/*
 * A text box with a label that carries an integer UdfId and reports a default box width of 400.
 * The UdfId is a plain field, not view state, so it must be assigned again on each request.
 */
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Obbevo.Web.Controls;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Controls
{
    public class UdfTextBox : TextBoxWithLabel
    {
        private int _udfId;

        public int UdfId
        {
            get { return _udfId; }
            set { _udfId = value; }
        }

        /// <summary>
        /// The getter reads the "BoxWidth" view-state entry, parsed with the invariant culture, and
        /// falls back to 400 when it is absent. The setter delegates to the base property, so the
        /// stored value is seen here only if the base writes that same key.
        /// </summary>
        public override int BoxWidth
        {
            get
            {
                object boxWidth = ViewState["BoxWidth"];
                if (boxWidth != null)
                {
                    return int.Parse(boxWidth.ToString(), CultureInfo.InvariantCulture);
                }
                else
                {
                    return 400;
                }
            }
            set
            {
                base.BoxWidth = value;
            }
        }
    }
}
