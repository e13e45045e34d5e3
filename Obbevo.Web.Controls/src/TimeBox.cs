/*
 * Builds a time entry field: a label, a text box and an image button that opens a client-side time
 * picker. OnPreRender sends the current culture's time format to the page as script variables and
 * includes the embedded TimeBox.js. It also writes a hidden drop-down div and an array of
 * selectable times from StartTime to EndTime in steps of Increment. CreateChildControls wires the
 * box's focus, blur and keypress handlers, builds the label and button, and adds a required
 * validator when needed. TextAsTime turns the entered text back into a time.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Obbevo.Web.Core;
using System.Web.UI.HtmlControls;

namespace Obbevo.Web.Controls
{
	public sealed class TimeBox : CompositeControlWithLabel
	{
		private	ObbevoTextBox	_box	= new ObbevoTextBox();
		private string _customOnChange;
		/// <summary>
		/// MinValue marks a range value as unset; the getters swap in 00:00, 23:55 and 30 minutes
		/// on first read and keep them.
		/// </summary>
		private TimeSpan _startTime = TimeSpan.MinValue;
		private TimeSpan _endTime = TimeSpan.MinValue;
		private TimeSpan _increment = TimeSpan.MinValue;
		private string _imageAltText = "Time Picker";
		
		public TimeSpan StartTime
		{
			get { 
				if(_startTime == TimeSpan.MinValue)
					_startTime = new TimeSpan(0,0,0);

				return  _startTime; 
			}
			set	{ _startTime = value; }
		}

		public string BoxClientId
		{
			get
			{
				EnsureChildControls();

				return _box.ClientID;
			}
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender (writer);

			if(this.IsRequired)
			{
				// Unlike the required flag on a postback in other controls, these are always sent
				// as expando attributes, and only for a required box.
				this.Page.ClientScript.RegisterExpandoAttribute(this._box.ClientID,"isRequired","true");
				this.Page.ClientScript.RegisterExpandoAttribute(this._box.ClientID,"errorMsg",this.ErrorMessage);
			}
		}

		public bool SuppressSubmitOnReturn
		{
			get{ return _box.SuppressSubmitOnReturn; }
			set{ _box.SuppressSubmitOnReturn = value; }
		}

		public TimeSpan EndTime
		{
			get { 
				if(_endTime == TimeSpan.MinValue)
					_endTime = new TimeSpan(23,55,0);	
				return  _endTime;
			}
			set	{ _endTime = value; }
		}

		public TimeSpan Increment
		{
			get {
				if(_increment == TimeSpan.MinValue)
					_increment = TimeSpan.FromMinutes(30);
				return  _increment; 
			}
			set	{ _increment = value; }
		}

		/// <summary>
		/// Returns comma-separated quoted short times; 09:00 to 10:00 by 30 minutes gives "9:00
		/// AM","9:30 AM","10:00 AM" in en-US. EndTime is listed only when a step lands on it
		/// exactly, StartTime is always listed, and Increment must be positive or the loop never
		/// ends.
		/// </summary>
		private string buildTimeArray
		{
			get
			{
				StringBuilder timeArray = new StringBuilder();

				DateTime start = Obbevo.Core.Utilities.GetLocalizedTime(this.StartTime);
				DateTime end = Obbevo.Core.Utilities.GetLocalizedTime(this.EndTime);

				timeArray.AppendFormat("\"{0:t}\"",start);
				while (start <= end)
				{
					start = start.Add(this.Increment);

					if(start <= end)
						timeArray.AppendFormat(",\"{0:t}\"",start);
				}

				return timeArray.ToString();
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			StringBuilder sb = new StringBuilder();

			string shortTimePattern = DateTimeFormatInfo.CurrentInfo.ShortTimePattern;
			sb.AppendFormat("var timeFormat = '{0}';",shortTimePattern);
			sb.Append(Environment.NewLine);
			
			// Designators are lowercased in the current culture, and the one-letter forms take the
			// first character, so "am" gives "a"; a designator of length one or less gives an
			// empty single form.
			string am = DateTimeFormatInfo.CurrentInfo.AMDesignator.ToLower(CultureInfo.CurrentCulture);
			sb.AppendFormat("var amFull = '{0}';",am);

			sb.Append(Environment.NewLine);

			if(am.Length > 1)
			{
				sb.AppendFormat("var amSingle = '{0}';",am.Substring(0,1));
				sb.Append(Environment.NewLine);
			}
			else
			{
				sb.Append("var amSingle = '';");
				sb.Append(Environment.NewLine);
			}
			
			string pm = DateTimeFormatInfo.CurrentInfo.PMDesignator.ToLower(CultureInfo.CurrentCulture);
			sb.AppendFormat("var pmFull = '{0}';",pm);
			sb.Append(Environment.NewLine);
			if(am.Length > 1)
			{
				sb.AppendFormat("var pmSingle = '{0}';",pm.Substring(0,1));
				sb.Append(Environment.NewLine);
			}
			else
			{
				sb.Append("var pmSingle = '';");
				sb.Append(Environment.NewLine);
			}

			sb.Append(Environment.NewLine);
			string ts = DateTimeFormatInfo.CurrentInfo.TimeSeparator;
			sb.AppendFormat("var timeSeparator = '{0}';",ts);

			// Registration is keyed by type, so with several TimeBoxes on one page the first
			// registration wins, and every box shares one arrTimes built from that control's
			// range.
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),"TimeFormatInfo",sb.ToString(),true);

			this.Page.ClientScript.RegisterClientScriptInclude("TimePickerScript",
				this.Page.ClientScript.GetWebResourceUrl(this.GetType(),"Obbevo.Web.Controls.EmbeddedResources.TimeBox.js"));

			// document.write runs while the page is parsed and adds a single hidden div with id
			// timeDrop.
			this.Page.ClientScript.RegisterStartupScript(this.GetType(),"TimeDiv","document.write (\"<div id='timeDrop' class='timeDrop' onclick='bLeaveTime=true' style='display:none'></div>\"); var arrTimes = new Array(" + buildTimeArray + ");",true);
		}

		#region Box
		[Localizable(false)]
		public string Text
		{
			get{ return this._box.Text; }
			set{ this._box.Text = value; }
		}

		public string EmsDataId
		{
			get{ return this._box.EmsDataId; }
			set{ this._box.EmsDataId = value; }
		}

		/// <summary>
		/// The Text value as a time. It is Localized automatically and is
		/// DateTime.MinValue if the Text is not set. 
		/// Test for this by comparing e.g. foo.TextAsTime == DateTime.MinValue . 
		/// </summary>
		[Localizable(false)]
		public DateTime TextAsTime
		{
			get
			{
				if(string.IsNullOrEmpty(this.Text))
					return DateTime.MinValue;
				else
					return Obbevo.Core.Utilities.GetLocalizedTime(this.Text);
			}
		}
		#endregion
		#region Stuff Copied from CompositeControlWithLabel

		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.Div;
			}
		}

		public string CustomOnChange
		{
			get
			{
				return _customOnChange;
			}
			set
			{	
				_customOnChange = value;
			}
		}
		#endregion

		public string ImageAltText
		{
			get { return _imageAltText; }
			set { _imageAltText = value; }
		}
		
		protected override void CreateChildControls()
		{
			this._box.ID = "timeBox";
			// One character more than the pattern: "h:mm tt" (7) gives 8, which fits "12:30 PM".
			this._box.MaxLength = DateTimeFormatInfo.CurrentInfo.ShortTimePattern.Length +1;

			this._box.Attributes.Add("onfocus" , "selectTimeText(this);");
			this._box.Attributes.Add("onblur" , "validateTime(this);");
			this._box.Attributes.Add("onkeypress" , "return timeBoxKeyPressed(event, this);");

			this._box.CssClass = "timebox";

			// This id is used both for the label's for attribute and for buildTime, so the two
			// always match.
			string timeBoxId = this.ClientID + "_" + this._box.ClientID;

			HtmlGenericControl l = new HtmlGenericControl("label");
			string css = Utilities.buildCss(this.LabelColorClass,this.LabelSizeClass);
			if(!string.IsNullOrEmpty(css))
				l.Attributes.Add("class",css);
			l.Attributes.Add("for",timeBoxId);

			// With no Prompt the label stays empty and gets no asterisk.
			if(!string.IsNullOrEmpty(Prompt))
			{
				if(this.AccessKey.Length > 0)
				{
					Regex promptMatch = new Regex(this.AccessKey,RegexOptions.IgnoreCase);
					string replacedPrompt = promptMatch.Replace(this.Prompt,"<span class=\"ak\">" + this.AccessKey + "</span>",1);
				
					l.InnerHtml = (this.IncludeColon) ? replacedPrompt + ":" : replacedPrompt;
				}
				else
					l.InnerHtml = (this.IncludeColon) ? this.Prompt + ":" : this.Prompt;
				

				Utilities.AddRequiredLabel(l.Controls,this.IsRequired);
			}

			this.Controls.Add(l);

			ImageButton imgButton = new ImageButton();
			imgButton.ID = "TimeButtonImage";
			imgButton.AlternateText = ImageAltText;
			imgButton.ToolTip = ImageAltText;
			imgButton.CssClass = "timePickerTrigger";
			// A disabled box still renders the button, hidden with an inline style.
			if(!this.Enabled)
				imgButton.Attributes.Add("style","display:none");

			// An image in the site's images folder takes precedence over the embedded
			// TimePicker.gif.
			if(File.Exists(HttpContext.Current.Server.MapPath(Obbevo.Web.Core.Utilities.PathToImages + "TimePicker.gif")))
				imgButton.ImageUrl = Obbevo.Web.Core.Utilities.PathToImages + "TimePicker.gif";
			else
				imgButton.ImageUrl = this.Page.ClientScript.GetWebResourceUrl(this.GetType(),"Obbevo.Web.Controls.EmbeddedResources.TimePicker.gif");

			// The value buildTime returns decides whether the button's postback goes ahead; false
			// cancels it.
			imgButton.OnClientClick = "return buildTime('" + timeBoxId + "');";
			
			DisplayLabelOptions d = this.DisplayLabelAs;

			switch(d)
			{
					
				case DisplayLabelOptions.TopLeft:

					// wrap the textbox and the picker button in a panel
					Panel p = new Panel();
					p.CssClass = "clear";
					p.Controls.Add(this._box);
					p.Controls.Add(imgButton);
					this.Controls.Add(p);
					break;

				default:
					
					this.Controls.Add(this._box);
					this.Controls.Add(imgButton);
					break;
			}

			if(IsRequired)
				Utilities.AddRequiredValidator(this.Controls,this.ErrorMessage,_box.ID);
		}
	}
}
