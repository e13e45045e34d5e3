/*
 * A drop-down with a label that carries an integer UdfId and reports a default box width of 405.
 * The UdfId is a plain field, not view state, so it does not survive a postback on its own.
 */
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Obbevo.Web.Controls;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Controls
{
    public class UdfDropDownBox : DropDownWithLabel
    {
        private int _udfId;

        public int UdfId
        {
            get { return _udfId; }
            set { _udfId = value; }
        }

        /// <summary>
        /// The getter reads the "BoxWidth" view-state entry, parsed with the invariant culture, and
        /// falls back to 405 when it is absent. The setter goes through the base property, so a set
        /// value is seen here only if the base stores it under that same key.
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
                    return 405;
                }
            }
            set
            {
                base.BoxWidth = value;
            }
        }
    }
}
