/*
 * Hides the master page's help text on each load of this thank-you page; Master is cast to
 * BaseMasterPage for that call.
 */
using System;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class WebRequestThankYou : BasePage
    {
        protected Obbevo.Web.Controls.WebText ThankYouHelp;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.Master.SuppressHelpText();
        }

        public new BaseMasterPage Master => (BaseMasterPage)base.Master;
    }
}
