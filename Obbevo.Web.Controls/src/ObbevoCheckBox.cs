using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

using Obbevo.Core;
using Obbevo.Web.Core;

namespace Obbevo.Web.Controls
{
    /// <summary>
    /// Extends the <see cref="System.Web.UI.WebControls.CheckBox" /> to attach a specific client ID to the input tag, giving JavaScript a better handle on elements. <br />
    /// Example: <br />
    /// &lt;fwef:CheckBox ID="CheckBoxTransgender" runat="server" Text="Yes"... /&gt;<br />
    /// &lt;span EMSDATAID="CheckBoxTransgender"&gt;Text for CheckBox&lt;/span&gt;<br />
    /// </summary>
    public sealed class ObbevoCheckBox : System.Web.UI.WebControls.CheckBox
    {

        private string _emsDataId;
        private string _parameterKeys;
        public override string Text
        {
            get
            {
                return Obbevo.Core.Utilities.SafeStringFormat(
                    base.Text,
                    Utilities.buildParametersFromKeys(ParameterKeys, ((BasePage)(this.Page)).ParameterObject));
            }
            set
            {
                base.Text = value;
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (!string.IsNullOrEmpty(this.EmsDataId))
            {
                this.InputAttributes.Add("emsDataId", this.EmsDataId);
            }
        }

        /// <summary>
        /// Gets or sets the EmsDataId.<br />
        /// Defaults to <see cref="string.Empty" />.
        /// </summary>
        /// <value>The EmsDataId.</value>
        public string EmsDataId
        {
            get { return this._emsDataId; }
            set { this._emsDataId = value; }
        }

        private string _labelCssClass;
        private string _labelOnClick;
        /// <summary>
        /// Gets or sets the ParameterKeys.<br />
        /// Defaults to null.
        /// </summary>
        /// <value>The ParameterKeys.</value>
        [Localizable(false)]
        public string ParameterKeys
        {
            get
            {
                if (_parameterKeys != null)
                    return _parameterKeys;
                return string.Empty;
            }
            set { _parameterKeys = value; }
        }

        public string LabelCssClass
        {
            get
            {
                return this._labelCssClass;
            }
            set
            {
                this._labelCssClass = value;
            }
        }
        public string LabelOnClick
        {
            get
            {
                return this._labelOnClick;
            }
            set
            {
                this._labelOnClick = value;
            }
        }
        protected override void Render(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(LabelCssClass))
            {
                this.LabelAttributes.Add("class", LabelCssClass);
            }
            if (!string.IsNullOrEmpty(LabelOnClick))
            {
                this.LabelAttributes.Add("onclick", LabelOnClick);
            }
            base.Render(writer);
        }

    }
}
