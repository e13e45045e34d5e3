using System.Web;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    /// Class provides access to the terms of use text.
    /// Property of TermsOfUseHtml contains the correct HTML coding to display this beautifully.
    /// </summary>
    public class TermsOfUseViewModel
    {
        /// <summary>
        /// Holds markup, not plain text, so the view has to output it without encoding it again.
        /// </summary>
        public string TermsOfUseHtml { get; set; }
    }
}
