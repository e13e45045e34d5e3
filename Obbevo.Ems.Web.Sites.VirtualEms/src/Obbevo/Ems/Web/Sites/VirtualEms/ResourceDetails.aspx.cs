/*
 * Reads the resource, rate plan and pricing values from the decrypted query string and passes them
 * to the embedded resource details control before binding it.
 */
using System;
using Obbevo.Ems.UserDefinedFields;
using Obbevo.Web.Core;
using Obbevo.Web.Text;
using Obbevo.Ems.Web.Sites.VirtualEms.Controls;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class ResourceDetails : BasePage, IPopupWindow
    {
        private int _resourceId = -1;

        private int _ratePlanId = -1;

        private int _showPricing = -1;

        protected Controls_ResourceDetails ResourceDetail;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            SetDefaultHelpLookupKey("VemsResourceDetailsHelp");
            var queryString = Utilities.DecryptedQueryString;
            GetItemFromQueryString(ref _resourceId, "ResourceId", queryString, false);
            GetItemFromQueryString(ref _ratePlanId, "RatePlanId", queryString, false);
            GetItemFromQueryString(ref _showPricing, "ShowPricing", queryString, false);
            ResourceDetail.ResourceId = this._resourceId;
            ResourceDetail.RatePlanId = this._ratePlanId;
            // A negative ShowPricing, such as the initial -1 if the query string read leaves it
            // unchanged, keeps the control's own ShowPrice; 0 hides prices and any positive value
            // shows them.
            if (_showPricing >= 0)
            {
                if (_showPricing == 0)
                {
                    ResourceDetail.ShowPrice = false;
                }
                else
                {
                    ResourceDetail.ShowPrice = true;
                }
            }
            // Binding runs only after every property is set, so the control binds with these
            // values.
            ResourceDetail.DataBind();
        }

        public new BaseMasterPage Master
        {
            get
            {
                // The cast throws if the page's master is not a BaseMasterPage.
                return (BaseMasterPage)base.Master;
            }
        }
    }
}
