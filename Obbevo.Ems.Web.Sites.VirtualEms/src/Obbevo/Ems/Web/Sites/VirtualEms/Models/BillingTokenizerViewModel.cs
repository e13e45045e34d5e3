/*
 * Holds the site's tokenizer URL and where to redirect the user.
 */
#region


#endregion

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class BillingTokenizerViewModel
    {
        public string WebSiteTokenizerURL { get; set; }
        public string RedirectUserTo { get; set; }
    }
}
