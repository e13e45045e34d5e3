/*
 * Text box that builds client keypress and keyup handlers for numeric or float masking, regex
 * checks on each key, a custom call and suppression of submit on Enter. It also adds an emsDataId
 * attribute and turns off autocomplete for password mode. All of this happens while attributes are
 * rendered, before the base class writes them.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Obbevo.Web.Controls
{
    public class ObbevoTextBox : TextBox
    {
        #region Multi Select support

        private string _emsDataId;

        public virtual string EmsDataId
        {
            get
            {
                return _emsDataId;
            }
            set { _emsDataId = value; }
        }
        #endregion //Multi Select support

        private bool _supressSubmitOnReturn;

        [Category("Appearence")]
        [Description("Should the textbox submit (or supress) submitting on return")]
        [DefaultValue(true)]
        public bool SuppressSubmitOnReturn
        {
            get { return _supressSubmitOnReturn; }
            set {  _supressSubmitOnReturn = value; }
        }

        string _callOnKeypress;

        public string CallOnKeypress
        {
            get { return _callOnKeypress; }
            set { _callOnKeypress = value; }
        }

        private bool _numericOnly;

        public bool NumericOnly
        {
            get
            {
                return _numericOnly;
            }
            set { _numericOnly = value; }
        }

        private bool _floatOnly;

        public bool FloatOnly
        {
            get
            {
                return _floatOnly;
            }
            set { _floatOnly = value; }
        }

        public string ValueRegEx { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            string kp;
            // FloatOnly wins over NumericOnly; the mask script ends the handler with false when
            // the key is rejected.
            if (FloatOnly)
            { kp = "if(!Obbevo.floatMask(event)) return false;"; }
            else
            {
                if (NumericOnly)
	            { kp = "if(!Obbevo.numberMask(event)) return false;"; }
                else 
	            { kp=string.Empty; }
            }

            // NumericOnly with no pattern stores a default on the property, so later renders reuse
            // it. The verbatim text ^\\d*$ becomes ^\d*$ once it is read inside the single-quoted
            // script string.
            if (string.IsNullOrEmpty(ValueRegEx))
            {
                if (NumericOnly)
                { ValueRegEx = @"^\\d*$"; }
            }

            if (!string.IsNullOrEmpty(ValueRegEx))
            {Attributes.Add("onkeyup", "if(typeof(Obbevo.keyUpTypeVal) == 'function') { Obbevo.keyUpTypeVal(event, '" + ValueRegEx + "')};");}

            // Order inside onkeypress: mask check, then the custom call, then the Enter
            // suppression, whose return ends the handler.
            if (!string.IsNullOrEmpty(CallOnKeypress))
            { kp += CallOnKeypress; }

            if (SuppressSubmitOnReturn)
            { kp += "return Obbevo.suppressSubmitOnReturn(event);"; }

            if (!string.IsNullOrEmpty(kp))
            { Attributes.Add("onkeypress", kp); }

            if (!string.IsNullOrEmpty(EmsDataId))
            {
                // On postbacks the attribute is written directly; on the first request it is
                // registered as an expando for ClientID instead.
                if (Page.IsPostBack)
                { Attributes.Add("emsDataId", EmsDataId); }
                else
                { Page.ClientScript.RegisterExpandoAttribute(ClientID, "emsDataId", EmsDataId); }
            }

            if (TextMode == TextBoxMode.Password) 
	        { Attributes.Add("autocomplete", "off");}

            // Called last so the attributes added above are in the collection when the base class
            // writes it.
            base.AddAttributesToRender(writer);
        }
    }
}
