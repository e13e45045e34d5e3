/*
 * Shows an expected-error message whose text comes from GetError for the query string's errorCode.
 * A missing query string, an empty one or an empty code falls back to the "UnknownError" key.
 */
using System;
using Obbevo.Web.Core;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class ExpectedError : BasePage
	{
        public string ErrorMessage = string.Empty;

        protected Obbevo.Web.Controls.WebText ErrorText;
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
			var queryString = Utilities.DecryptedQueryString;
            SetDefaultHelpLookupKey("VEMSExpectedErrorHelp");

            // Without this check a null query string would fail on the indexer.
            if ( queryString == null || queryString.Count == 0)
                ErrorMessage = getError(null);
            else
                ErrorMessage = getError(queryString["errorCode"]);
		}
		
		private string getError(string key)
		{
		    // The fallback key covers both a null and an empty code.
		    if (String.IsNullOrEmpty(key)) key = "UnknownError";
            return GetError(key);
		}
	
        public Obbevo.Web.Core.BaseMasterPage Master
        {
            get { return (BaseMasterPage)base.Master; }
        }
	}
}
