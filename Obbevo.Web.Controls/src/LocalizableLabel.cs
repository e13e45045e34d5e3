/*
 * Extends Label so that its text is a format string, filled in on every read from parameters
 * resolved through ParameterKeys. Setting Text stores the raw string unchanged.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using System.Security;
using System.Web;
using Obbevo.Configuration;

using Obbevo.Core;
using System.ComponentModel;
namespace Obbevo.Web.Controls
{
    public class LocalizableLabel : Label
    {
        #region Properties(3)

        private string _parameterKeys;
        /// <summary> 
        /// Any parameters that you're going to pass in to the class
        /// </summary>
        [Localizable(false)]
        public string ParameterKeys
        {
            get
            {
                // Unset keys read as an empty string, and that is what is passed to the parameter
                // lookup.
                if(_parameterKeys!=null)
                return _parameterKeys;
                else
                return string.Empty;
            }
            set
            {
                _parameterKeys = value;
            }
        }
        #endregion Properties 

        #region Overrides(1) 
        public override string Text
        {
            get
            {
                // Design mode returns the stored text. Otherwise formatting runs on each read, so
                // the output follows the current parameter values while the stored template stays
                // intact.
                if (this.DesignMode)
                {
                    return base.Text;
                }
                else
                {
                    return Obbevo.Core.Utilities.SafeStringFormat( base.Text, Utilities.buildParametersFromKeys(this.ParameterKeys,this));
                }
            }
            set
            {
                base.Text = value;
            }
        }

        #endregion Overrides 

    }
}
