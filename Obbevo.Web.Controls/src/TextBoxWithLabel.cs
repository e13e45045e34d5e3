/*
 * Combines a label and an ObbevoTextBox in one div, with its validators. Most appearance
 * properties forward straight to the inner box. The plain fields NumericOnly,
 * SuppressSubmitOnReturn and CallOnKeypress are copied to the box only in CreateChildControls.
 * CreateChildControls also builds the label, places the box according to DisplayLabelAs, and adds
 * required, length and range validators. AddAttributesToRender passes the required flag and error
 * message to the client.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using System.Web.UI.HtmlControls;
using System.ComponentModel;

namespace Obbevo.Web.Controls
{
	[DefaultProperty("Text"), 
	ToolboxData("<{0}:TextBoxWithLabel runat=server></{0}:TextBoxWithLabel>"), 
	ValidationProperty("Text")]
	public class TextBoxWithLabel : CompositeControlWithLabel
	{
		/// <summary>
		/// Created with the control, so properties forwarding to it work before child controls
		/// exist; it joins the control tree only in CreateChildControls.
		/// </summary>
		private	ObbevoTextBox	_box	= new ObbevoTextBox();
		/// <summary>
		/// These fields are not kept in ViewState, so values set in code must be set again on each
		/// request.
		/// </summary>
		private bool _supressSubmitOnReturn = false;
		private string _callOnKeypress;
		private bool _numericOnly = false;
		private ValidationDataType _validationType;
		private string _minRangeValue;
		private string _maxRangeValue;
		private string _rangeValidatorMessage;

		[
		Category("Appearence"),
		Description("Is the textbox read only"),
		DefaultValue(false),
		Localizable(false)
		]
		public virtual bool ReadOnly
		{
			get{ return this._box.ReadOnly; }
			set{ this._box.ReadOnly = value; }

		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);

			// On the first request the flags go out as client-script expando attributes on the
			// box's client id; on postbacks they are written as ordinary attributes of the box.
			if(!Page.IsPostBack)
			{
				if(this.IsRequired)
				{
					Page.ClientScript.RegisterExpandoAttribute(_box.ClientID,"isRequired","true");
					_box.Attributes.Add("aria-required","true");
				}

				// errorMsg is sent whether or not the box is required.
				Page.ClientScript.RegisterExpandoAttribute(_box.ClientID,"errorMsg",this.ErrorMessage);
			}
			else
			{
				if(this.IsRequired)
				{
					_box.Attributes.Add("isRequired","true");
					_box.Attributes.Add("aria-required", "true");
				}

				_box.Attributes.Add("errorMsg",this.ErrorMessage);
			}

		}

		[Category("Appearance"), DefaultValue(""), Localizable(true)]
		public string Text
		{
			get
			{
				return this._box.Text;
			}
			set
			{
				this._box.Text = value;
			}
		}

		[Category("Appearance"), DefaultValue(""), Localizable(true)]
		public TextBoxMode TextMode
		{
			get
			{ return this._box.TextMode; }
			set { 
				this._box.TextMode = value;
			}
		}
		
		public string EmsDataId
		{			
			get{ return this._box.EmsDataId; }
			set{ this._box.EmsDataId = value; }
		}

		[
		Category("Appearence"),
		Description("This will be the width of the text box"),
		Localizable(false)		
		]
		public virtual int BoxWidth
		{
			get
			{
				// When nothing is stored the width is 200, converted to a pixel Unit when
				// CreateChildControls assigns it.
				object x = this.ViewState["BoxWidth"];

				if(x != null)
					return int.Parse(x.ToString(),System.Globalization.CultureInfo.InvariantCulture);
				else
					return 200;
			}
			set
			{
				this.ViewState["BoxWidth"] = value;
			}
				
		}

		[
		Category("Appearence"),
		Description("This will be the height of the text box"),
		Localizable(false)		
		]
		public virtual int BoxHeight
		{
			get
			{
				object x = this.ViewState["BoxHeight"];

				// -1 means no height: CreateChildControls sets the box height only when this is
				// above zero.
				if(x != null)
					return int.Parse(x.ToString(),System.Globalization.CultureInfo.InvariantCulture);
				else
					return -1;
			}
			set
			{
				this.ViewState["BoxHeight"] = value;
			}
				
		}


		[
		Category("Appearance"), 
		DefaultValue(75),
		Localizable(false)
		]
		public virtual int MaxLength
		{
			get
			{
				object x = this.ViewState["MaxLength"];

				// When nothing is stored this reads -1, which turns off both the box's MaxLength
				// and the multi-line length checks.
				if(x != null)
					return int.Parse(x.ToString(),System.Globalization.CultureInfo.InvariantCulture);
				else
					return -1;
			}
			set
			{
				this.ViewState["MaxLength"] = value;
			}
		}
		
		/// <summary>
		/// gets the embedded textbox
		/// </summary>
		public TextBox Box
		{
			get
			{
				// Building the children first gives the box its ID and parent before callers such
				// as BoxClientId read ClientID.
				EnsureChildControls();
				return this._box;
			}
		}
		
		public string BoxClientId
		{
			get
			{
				return this.Box.ClientID;
			}
		}

		
		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.Div;
			}
		}
		[
		Category("Appearence"),
		Description("Should the textbox submit (or supress) submitting on return"),
		DefaultValue(true)
		]
		public bool SuppressSubmitOnReturn
		{
			get
			{
				return _supressSubmitOnReturn;
			}
			set
			{	
				_supressSubmitOnReturn = value;
			}
		}

		public string CallOnKeypress
		{
			get
			{
				return _callOnKeypress;
			}
			set
			{	
				_callOnKeypress = value;
			}
		}

		public bool AutoPostBack
		{
			get	{ return _box.AutoPostBack; }
			set	{ _box.AutoPostBack = value; }
		}

		public bool NumericOnly
		{
			get	{ return _numericOnly; }
			set	{ _numericOnly = value; }
		}

		public ValidationDataType ValidationType
		{
			get { return _validationType; }
			set { _validationType = value; }
		}

		public string MinRangeValue
		{
			get { return _minRangeValue; }
			set { _minRangeValue = value; }
		}

		public string MaxRangeValue
		{
			get { return _maxRangeValue; }
			set { _maxRangeValue = value; }
		}
		
		public string RangeValidatorMessage
		{
			get { return _rangeValidatorMessage; }
			set { _rangeValidatorMessage = value; }
		}

		/// <summary>
		/// Public entry point to the protected EnsureChildControls.
		/// </summary>
		public void EnsureControls()
		{
			EnsureChildControls();
		}

		protected override void CreateChildControls()
		{			
			this._box.ID = "box";
			// Width, height and the copied field values are read only here, so changing them after
			// the children exist has no effect on the box.
			this._box.Width = BoxWidth;
			if(BoxHeight > 0)
				this._box.Height = BoxHeight;
			this._box.AccessKey = this.AccessKey;
			this._box.NumericOnly	= this.NumericOnly;
			this._box.SuppressSubmitOnReturn = this.SuppressSubmitOnReturn;
			this._box.CallOnKeypress = CallOnKeypress;

			if(this.MaxLength != -1)
			{
				this._box.MaxLength = this.MaxLength;

				if(this.TextMode == TextBoxMode.MultiLine)
					_box.Attributes.Add("onkeydown",string.Format("return Obbevo.checkLength(event,'{0}',{1});",this._box.EmsDataId,this.MaxLength));				
			}

			HtmlGenericControl l = new HtmlGenericControl("label");
			string css = Utilities.buildCss(this.LabelColorClass,this.LabelSizeClass);
			if(!string.IsNullOrEmpty(css))
				l.Attributes.Add("class",css);
			// The box's ID, not its ClientID: read before the box is added, ClientID would stay "box"
			// on Mono, and every box of the page would share that id.
			l.Attributes.Add("for",this.ClientID + "_" + this._box.ID);

			// Prompt is overwritten with its formatted form, using the values of the
			// comma-separated parameter keys; this is skipped in the designer.
			if(ParameterKeys != null && ParameterKeys != "" && !DesignMode)
				this.Prompt = Obbevo.Core.Utilities.SafeStringFormat(this.Prompt,Utilities.buildParametersFromKeys(this.ParameterKeys,this));
			
			if(this.AccessKey.Length > 0)
			{
				// AccessKey is used as a regex pattern, and only the first case-insensitive match
				// is wrapped; AccessKey "n" with Prompt "Name" gives "<span
				// class=\"ak\">n</span>ame", because the replacement uses the key's own case.
				Regex promptMatch = new Regex(this.AccessKey,RegexOptions.IgnoreCase);
				string replacedPrompt = promptMatch.Replace(this.Prompt,"<span class=\"ak\">" + this.AccessKey + "</span>",1);
				
				// Prompt is set as InnerHtml, so any markup in it is rendered as HTML.
				l.InnerHtml = (this.IncludeColon) ? replacedPrompt + ":" : replacedPrompt;
			}
			else
				l.InnerHtml = (this.IncludeColon) ? this.Prompt + ":" : this.Prompt;

			// The asterisk is added inside the label element, after the prompt text.
			Utilities.AddRequiredLabel(l.Controls,this.IsRequired);

			this.Controls.Add(l);

			DisplayLabelOptions d = this.DisplayLabelAs;

			switch(d)
			{
					
				// TopLeft puts the box and any inline help in a panel with classes "clear tbwl";
				// every other option adds them straight after the label.
				case DisplayLabelOptions.TopLeft:

					// wrap the textbox in a panel and throw up a class for 
					// styling
					Panel p = new Panel();
					p.CssClass = "clear tbwl";
					p.Controls.Add(this._box);
					this.Controls.Add(p);

					if(!string.IsNullOrEmpty(this.InlineHelpText))
						p.Controls.Add(this.InlineHelpControl);
					break;


				default:
					
					this.Controls.Add(this._box);

					if(!string.IsNullOrEmpty(this.InlineHelpText))
						this.Controls.Add(this.InlineHelpControl);
					break;

			}

			
			// The validators use Display None, so their messages show only in a validation
			// summary, with the asterisk label as the inline marker.
			if(IsRequired)
				Utilities.AddRequiredValidator(this.Controls,this.ErrorMessage,this._box.ID);

			if(MaxLength != -1 && this.TextMode == TextBoxMode.MultiLine)
			{
				RegularExpressionValidator r = new RegularExpressionValidator();
				// MaxLength 500 gives ^[\s\S]{0,500}$; [\s\S] also matches line breaks, which '.'
				// would not.
				r.ValidationExpression = "^[\\s\\S]{0,"+ this.MaxLength + "}$";
				r.ControlToValidate = _box.ID;
				r.ErrorMessage = this.Prompt + " must be less than or equal to " + this.MaxLength.ToString() + " characters";
				r.Text = Resources.Asterisk;
				r.Display = ValidatorDisplay.None;

				this.Controls.Add(r);
			}

			// Added only when both bounds are non-empty; with ValidationType unset the enum's
			// default, String, makes the comparison textual.
			if (!string.IsNullOrEmpty(MinRangeValue) && !string.IsNullOrEmpty(MaxRangeValue))
			{
				RangeValidator rv = new RangeValidator();
				rv.Type = this.ValidationType;
				rv.MinimumValue = MinRangeValue;
				rv.MaximumValue = MaxRangeValue;
				rv.ErrorMessage = RangeValidatorMessage;
				rv.ControlToValidate = _box.ID;
				rv.Display = ValidatorDisplay.None;
				this.Controls.Add(rv);
			}
			base.CreateChildControls ();
		}
	}
}
