/*
 * Shows an error page. When the encrypted query string has an errorCode, its text is looked up by
 * name in the Errors resources and a "Details:" label is shown. Otherwise the generic error text
 * is used.
 */
using System;
using System.Collections.Specialized;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Obbevo.Web.Core;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class Error : System.Web.UI.Page
	{
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm VirtualEmsForm;
        protected System.Web.UI.WebControls.Image HeaderImage;
        protected System.Web.UI.WebControls.Label ErrorMessage;
        protected System.Web.UI.WebControls.Label DetailsLabel;
        protected System.Web.UI.WebControls.Label ErrorDetails;
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
            NameValueCollection queryString = Utilities.DecryptedQueryString;
            string errorCode = BasePage.GetItemFromQueryString("errorCode", queryString, false);

            
			if ( !string.IsNullOrEmpty(errorCode) ) 
			{
                System.Resources.ResourceManager errors = Resources.Errors.ResourceManager;
				// ResourceManager.GetString returns null for a name it lacks, which leaves the
				// details empty.
				ErrorDetails.Text = errors.GetString(errorCode);
				DetailsLabel.Text = "Details:";
			}
            else
            {
                ErrorDetails.Text = Resources.Errors.GenericError;
            }
		}
	}
}
