/*
 * Base for composite input controls that show a prompt label beside their input. It holds the
 * label, required-field, layout and inline-help settings that derived controls such as DateBox and
 * DateBoxDropDown read while building their child controls. Unset string settings get their
 * defaults in the getters rather than in the fields, so a null field and its default behave the
 * same.
 */
using System.Web;
using System.ComponentModel;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;
using System.Globalization;
using Obbevo.Web.Core;

namespace Obbevo.Web.Controls
{
    public abstract class CompositeControlWithLabel : CompositeControl
    {
        /// <summary>
        /// Starts at TopLeft, which the derived controls treat as the layout that wraps the input
        /// row in a panel with the clear class.
        /// </summary>
        private DisplayLabelOptions _displayLabelAs = DisplayLabelOptions.TopLeft;
        private bool _isRequired = false;
        private bool _includeColon = true;
        private string _prompt;
        private string _parameterKeys;
        private string _labelColorClass;
        private string _labelSizeClass;
        private string _errorMessage;

        private InlineHelpDisplayOptions _displayHelpAs;
        private string _inlineHelpText;
        private string _inlineHelpCssClass = "inlineHelp";

        [
            Category("Appearance"),
            DefaultValue(DisplayLabelOptions.AsRow),
            Localizable(false)
        ]
        public virtual DisplayLabelOptions DisplayLabelAs
        {
            get { return _displayLabelAs; }
            set { _displayLabelAs = value; }
        }

        [Category("Appearence"),
        Description("Is the textbox required"),
        DefaultValue(false),
        Localizable(false)]
        public virtual bool IsRequired
        {
            get { return _isRequired; }
            set { _isRequired = value; }
        }

      
        [Category("Appearence"),
        Description("Should we include a colon with the prompt"),
        DefaultValue(true),
        Localizable(false)]
        public virtual bool IncludeColon
        {
            get { return _includeColon; }
            set { _includeColon = value; }
        }

        [Category("Appearence"),
        Description("This will display as the label for the control"),
       Localizable(true)]
        public virtual string Prompt
        {
            get { return _prompt; }
            set { _prompt = value; }
        }

         [Localizable(false)]
        public string ParameterKeys
        {
            // Never returns null: an unset value reads as an empty string.
            get { return _parameterKeys == null ? string.Empty : _parameterKeys; }
            set { _parameterKeys = value; }
        }

        [Category("Appearence"),
        Description("This will be the class applied to the label control"),
         Localizable(false)]
        public virtual string LabelColorClass
        {
            // Reads as forTextbox until a value is set. An assigned empty string is kept, and then
            // no color class is applied.
            get { return _labelColorClass == null ? "forTextbox" : _labelColorClass; }
            set { _labelColorClass = value; }
        }

        [Category("Appearence"),
        Description("This will be the class applied to the label control"),
        Localizable(false)]
        public virtual string LabelSizeClass
        {
            get { return _labelSizeClass == null ? string.Empty : _labelSizeClass; }
            set { _labelSizeClass = value; }
        }

        [Category("Appearance"),
        DefaultValue(""),
        Localizable(false)]
        public string ErrorMessage
        {
            // Only a null field falls back to the generated text; an explicitly assigned empty
            // string is returned as it is.
            get { return _errorMessage == null ? isRequiredText : _errorMessage; }
            set { _errorMessage = value; }
        }
        /// <summary>
        /// Builds the default required message. On a BasePage, the page's format string is filled
        /// with Prompt as argument 0. On any other page it is Prompt plus a fixed suffix, so Prompt
        /// "Start Date" gives "Start Date is required".
        /// </summary>
        private string isRequiredText
        {
            get
            {
                if (Page != null && Page is Web.Core.BasePage)
                {
                    return string.Format(CultureInfo.CurrentCulture, ((Web.Core.BasePage)Page).IsRequiredErroMessageFormat, Prompt);
                }
                return Prompt + " is required";
            }           
        }


        public InlineHelpDisplayOptions DisplayHelpAs
        {
            get { return _displayHelpAs; }
            set { _displayHelpAs = value; }
        }
        /// <summary>
        /// Creates a new control on every read, so each caller gets its own instance to add to its
        /// tree. Any DisplayHelpAs value other than AsImage produces a label.
        /// </summary>
        protected Control InlineHelpControl
        {
            get
            {
                if (DisplayHelpAs == InlineHelpDisplayOptions.AsImage)
                {
                    System.Web.UI.WebControls.Image imageControl = new System.Web.UI.WebControls.Image();
                    // A null or empty InlineHelpCssClass leaves the control's class unset.
                    if (!string.IsNullOrEmpty(InlineHelpCssClass))
                    {
                        imageControl.CssClass = InlineHelpCssClass;
                    }
                    imageControl.ImageUrl = "~/images/help_16.gif";
                    // The help text is HTML-encoded and placed inside a double-quoted argument of
                    // the client loadTipHtml call, which runs on hover. Mouse-out calls hideTip.
                    imageControl.Attributes.Add("onmouseover", string.Format("loadTipHtml(\"{0}\",  null, \"\", \"2px solid black\")", HttpUtility.HtmlEncode(InlineHelpText)));
                    imageControl.Attributes.Add("onmouseout", "hideTip();");

                    return imageControl;
                }
                else
                {
                    Label labelControl = new Label();
                    if (!string.IsNullOrEmpty(InlineHelpCssClass))
                    {
                        labelControl.CssClass = InlineHelpCssClass;
                    }
                    // In label mode the help text is assigned as it is, without the encoding used
                    // for the image tooltip.
                    labelControl.Text = InlineHelpText;
                    return labelControl;

                }
            }
        }
        public string InlineHelpText
        {
            get { return _inlineHelpText; }
            set { _inlineHelpText = value; }
        }
        /// <summary>
        /// Defaults to inlineHelp; setting it to null or empty leaves the generated help control
        /// with no class.
        /// </summary>
        public string InlineHelpCssClass
        {
            get { return _inlineHelpCssClass; }
            set { _inlineHelpCssClass = value; }
        }


    }
}
