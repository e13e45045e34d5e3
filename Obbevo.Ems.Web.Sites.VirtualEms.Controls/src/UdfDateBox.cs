/*
 * A date picker that always shows its icon trigger and carries an integer UdfId. The UdfId is kept
 * in a plain field rather than view state, so it must be assigned again on every request.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Obbevo.Web.Controls;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Controls
{
    public class UdfDateBox : DatePicker
    {
        private int _udfId;

        public override bool UseIconTrigger
        {
            get
            {
                return true;
            }
        }

        public int UdfId
        {
            get { return _udfId; }
            set { _udfId = value; }
        }
    }
}
