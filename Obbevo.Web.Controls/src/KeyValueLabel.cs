using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using System.ComponentModel;

namespace Obbevo.Web.Controls
{
    public class KeyValueLabel : CompositeControl
    {
        /// <summary>
        /// Any parameters that you're going to pass in to the class
        /// </summary>
        [Localizable(false)]
        public string ParameterKeys
        {
            get
            {
                if (_keyLabel.ParameterKeys != null)
                    return _keyLabel.ParameterKeys;
                else
                    return string.Empty;
            }
            set
            {
                _keyLabel.ParameterKeys = value;
                _valueLabel.ParameterKeys = value;
            }
        }

        #region Fields(2) 

        private LocalizableLabel _keyLabel = new LocalizableLabel();
        private LocalizableLabel _valueLabel = new LocalizableLabel();

        #endregion Fields 

        #region Properties(5) 

        /// <summary> 
        /// The left value
        /// </summary>
        [Localizable (true)]
        public string KeyValue
        {
            get
            {
                return _keyLabel.Text;
            }
            set
            {
                _keyLabel.Text = value + ":";
            }
        }

        /// <summary> 
        /// The right value, it goes in the text property so that you can localize it.
        /// </summary>
        [Localizable(false)]
        public string Text
        {
            get
            {
                return _valueLabel.Text;
            }
            set
            {
                _valueLabel.Text = value;
            }
        }

        /// <summary> 
        /// The css class for the left value.  Be default it is keyLabelPos keyLabel.
        /// </summary>
        [Localizable(false)]
        public string KeyClass
        {
            get
            {
                return _keyLabel.CssClass;
            }
            set
            {
                _keyLabel.CssClass = value;
            }
        }

        /// <summary> 
        /// The css class for the right value.  Be default it is alignTop.
        /// </summary>
        [Localizable(false)]
        public string TextClass
        {
            get
            {
                return _valueLabel.CssClass;
            }
            set
            {
                _valueLabel.CssClass = value;
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        #endregion Properties 

        #region Overrides(2) 

        protected override void CreateChildControls()
        {
            this.CssClass = "row";

            if (string.IsNullOrEmpty(KeyClass))
            {
                KeyClass = "keyLabelPos keyLabel";
            }
            if (string.IsNullOrEmpty(TextClass))
            {
                TextClass = "alignTop";
            }

            this.Controls.Add(_keyLabel);
            this.Controls.Add(_valueLabel);

            base.CreateChildControls();
        }

        #endregion Overrides 
    }
}
