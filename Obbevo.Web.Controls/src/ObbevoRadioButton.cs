/*
 * Radio button whose Text is formatted with values looked up from ParameterKeys. When EmsDataId is
 * set, it also writes an emsDataId attribute onto the input element.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Obbevo.Web.Controls
{
    public sealed class ObbevoRadioButton : RadioButton
    {
        private string _parameterKeys;

        #region Localization support

        public override string Text
        {
            get
            {
                return DesignMode ? base.Text : Obbevo.Core.Utilities.SafeStringFormat(base.Text, Utilities.buildParametersFromKeys(ParameterKeys, this));
            }
            set { base.Text = value; }
        }

        /// <summary>
        /// Held in a plain field, not view state, so it must be set on every request; null reads as
        /// empty.
        /// </summary>
        [Localizable(false)]
        public string ParameterKeys
        {
            get
            {
                return _parameterKeys ?? string.Empty;
            }
            set { _parameterKeys = value; }
        }

        /// <summary>
        /// The attribute goes into InputAttributes, so it lands on the input element and not the
        /// outer wrapper rendered by the base call.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (!string.IsNullOrEmpty(EmsDataId))
            { InputAttributes.Add("emsDataId", EmsDataId); }
        }

        #endregion //Localization support

        #region Multi Select support

        private string _emsDataId;

        public string EmsDataId
        {
            get
            {
                return _emsDataId;
            }
            set { _emsDataId = value; }
        }

        #endregion //Multi Select support
    }
}
