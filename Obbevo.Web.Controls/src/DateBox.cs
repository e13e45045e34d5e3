/*
 * Renders a date entry field: a label, a text box and a calendar image link that opens a
 * client-side calendar picker, plus the page-level script, stylesheet and holiday data the picker
 * needs. CreateChildControls builds the label, box, link and optional required validator, and
 * SelectedDate converts between the box text and a DateTime. setLocals captures the culture's date
 * format and first weekday into _dtfi and _startAt. It runs from both CreateChildControls and
 * OnLoad, and must run before buildClientScriptDeclarations, which reads both fields and advances
 * _startAt. OnPreRender emits the declarations block once per page and links the embedded calendar
 * stylesheet and script.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Globalization;
using Obbevo.Web.Core;

namespace Obbevo.Web.Controls
{
    public class DateBox : CompositeControlWithLabel
    {
        private string _customOnClickCall = "";
        private string _customOnChangeCall = "";
        private bool _isEmptyToStart = true;

        /// <summary>
        /// Created with the control rather than in CreateChildControls, so Box, EmsDataId and the
        /// attribute setup can reach it at any time. CreateChildControls only configures it and
        /// places it in the tree.
        /// </summary>
        private ObbevoTextBox _dateBox = new ObbevoTextBox();
        private DataTable _holidays = null;
        private int _buildingId = 0;
        private string _calendarPickerAltText = "Calendar Picker";

        private DateTimeFormatInfo _dtfi;
        /// <summary>
        /// Index of the culture's first weekday, where Sunday is 0. buildClientScriptDeclarations
        /// increments it while rotating day names, and setLocals resets it.
        /// </summary>
        private int _startAt = 0;

        private bool _hideBox;

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // On the first request, the required flag and error message are registered as expando
            // attributes through the client script manager. On a postback they are written
            // directly onto the text box as HTML attributes. aria-required is set as a plain
            // attribute in both cases.
            base.AddAttributesToRender(writer);
            if (!Page.IsPostBack)
            {
                if (IsRequired)
                {
                    Page.ClientScript.RegisterExpandoAttribute(_dateBox.ClientID, "isRequired", "true");
                    _dateBox.Attributes.Add("aria-required", "true");
                }

                Page.ClientScript.RegisterExpandoAttribute(_dateBox.ClientID, "errorMsg", ErrorMessage);
            }
            else
            {
                if (IsRequired)
                {
                    _dateBox.Attributes.Add("isRequired", "true");
                    _dateBox.Attributes.Add("aria-required", "true");
                }
                _dateBox.Attributes.Add("errorMsg", ErrorMessage);
            }
        }
        /// <summary>
        /// We're adding this method so people can use the ControlName.DateBox.XXX property easily
        /// 
        /// </summary>
        public void EnsureControls()
        {
            EnsureChildControls();
        }

        public ObbevoTextBox Box
        {
            get { return _dateBox; }
        }

        /// <summary>
        /// Builds the page-wide script block for the calendar: locale month and day names, the
        /// closeCalendar callback, holiday records, the date format and the picker images.
        /// OnPreRender registers it once per page, so the settings baked into it come from the
        /// first DateBox that reaches that point.
        /// </summary>
        private string buildClientScriptDeclarations()
        {
            EnsureChildControls();
            StringBuilder sb = new StringBuilder();

            sb.Append("<script language='javascript' type='text/javascript'>");

            // Written before the day-name loop below advances _startAt, so the script receives the
            // culture's first weekday index.
            sb.AppendFormat("var startAt = {0};", _startAt);

            //This allows us to choose which date to show in the green pointing down arrow
            //0 - Today
            //1 - Date in the text box
            //2 - Date in the calendar
            sb.AppendFormat("var showToday = {0};", (int)TodaysDateOption.DateInTextBox);

            sb.Append("var monthName =\tnew Array(");
            // Month names 1 through 13 are emitted because DateTimeFormatInfo allows a thirteenth
            // month. For twelve-month calendars that entry is an empty string, giving a 13-item
            // array that ends in an empty name.
            for (int X = 1; X <= 13; X++)
            {
                sb.AppendFormat("'{0}'", _dtfi.GetMonthName(X));
                if (X < 13)
                {
                    sb.Append(",");
                }
            }
            sb.Append(");");

            sb.Append("var monthAbbr =\tnew Array(");
            for (int X = 1; X <= 13; X++)
            {
                sb.AppendFormat("'{0}'", _dtfi.GetAbbreviatedMonthName(X));
                if (X < 13)
                {
                    sb.Append(",");
                }
            }
            sb.Append(");");

            sb.Append("dayName = new Array (");

            int day;
            // Rotates the abbreviated day names so they start at the culture's first weekday. With
            // FirstDayOfWeek Monday (_startAt 1), days 1 to 6 and then 7 % 7 = 0 give Mon through
            // Sun. _startAt then stays at 8 until setLocals resets it.
            for (int X = 0; X < 7; X++)
            {
                day = _startAt % 7;

                sb.AppendFormat("'{0}'", _dtfi.GetAbbreviatedDayName((DayOfWeek)day));
                if (X < 6)
                {
                    sb.Append(",");
                }
                _startAt++;
            }

            sb.Append("); ");

            // closeCalendar passes monthSelected + 1, dateSelected and yearSelected to
            // populateBoxWithDate for the target box and hides the calendar. The lines below then
            // append the optional custom script and the form submit.
            sb.Append(@"
				function closeCalendar() 
				{
					populateBoxWithDate(ctlToPlaceValue, monthSelected + 1, dateSelected, yearSelected);
					hideCalendar();
			");
            // The custom script is spliced into the function body as raw text, so it must consist
            // of complete JavaScript statements.
            if (CustomOnChangeCall.Length > 0)
            {
                sb.Append(CustomOnChangeCall);
            }
            if (_dateBox.AutoPostBack)
            {
                // When the box posts back, picking a date submits the first form on the page.
                sb.Append("document.forms[0].submit();");
            }
            sb.Append("}");

            sb.Append(@"
				//This is for the holidays
				function HolidayRec (d, m, y, desc, b)
				{
					this.d = d;
					this.m = m;
					this.y = y;
					this.desc = desc;
                    this.b = b;
				}

				var HolidaysCounter = 0;
				var Holidays = new Array();

				function addHoliday (d, m, y, desc, b)
				{
					Holidays[HolidaysCounter++] = new HolidayRec ( d, m, y, desc, b );
				}
				
				var localDateFormat = '" + _dtfi.ShortDatePattern.ToLower(CultureInfo.InvariantCulture) + @"';
				var localDateSeparator = '" + _dtfi.DateSeparator + @"';
	
			");

            // The table needs Date, Description and BuildingId columns. Dates are parsed with the
            // current culture, and descriptions are HTML-encoded into a double-quoted JavaScript
            // string.
            if (HolidaysTable != null)
            {
                DateTime date;
                // A positive id keeps only rows whose BuildingId is -1 or that id, and tags each
                // record with the id. Zero or any negative id takes the else branch, which emits
                // every row with its own BuildingId.
                if (HolidayBuildingId > 0)
                {

                    DataView dv = new DataView(
                        HolidaysTable,
                        "BuildingId = -1 OR BuildingId = " + HolidayBuildingId,
                        "",
                        DataViewRowState.CurrentRows
                        );
                    foreach (DataRowView row in dv)
                    {
                        date = Convert.ToDateTime(row["Date"], CultureInfo.CurrentCulture);
                        sb.AppendFormat("addHoliday({0}, {1}, {2}, \"{3}\", {4} );",
                            date.Day, date.Month, date.Year, HttpUtility.HtmlEncode(row["Description"].ToString()), HolidayBuildingId);
                    }
                }
                else
                {
                    foreach (DataRow row in HolidaysTable.Rows)
                    {
                        date = Convert.ToDateTime(row["Date"], CultureInfo.CurrentCulture);

                        sb.AppendFormat("addHoliday({0}, {1}, {2}, \"{3}\", {4} );",
                            date.Day, date.Month, date.Year, HttpUtility.HtmlEncode(row["Description"].ToString()), row["BuildingId"]);
                    }
                }
            }

            sb.AppendFormat("var imgDir = '{0}';", Obbevo.Web.Core.Utilities.PathToImages);
            sb.Append("var img\t= new Array();");

            // The index order is fixed: img[0] is drop1.gif and img[6] is close.gif.
            string[] imageNames = { "drop1.gif", "drop2.gif", "left1.gif", "left2.gif", "right1.gif", "right2.gif", "close.gif" };

            string path = Obbevo.Web.Core.Utilities.PathToImages;
            for (int loop = 0; loop < imageNames.Length; loop++)
            {
                sb.AppendFormat("img[{0}] = new Image;", loop);
                // Each image is served from the site's image folder when the file exists there on
                // disk. Otherwise the copy embedded in this assembly is used.
                if (System.IO.File.Exists(HttpContext.Current.Server.MapPath(path + imageNames[loop])))
                    sb.AppendFormat("img[{0}].src= imgDir + '{1}';", loop, imageNames[loop]);
                else
                    // this line of code gets the absolute path of the resource embedded
                    sb.AppendFormat("img[{0}].src = '{1}';", loop,
                        Page.ClientScript.GetWebResourceUrl(typeof(DateBox),
                        "Obbevo.Web.Controls.EmbeddedResources." + imageNames[loop])
                        );
            }

            sb.Append("</script>");

            return sb.ToString();
        }

        protected override System.Web.UI.HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }
        /// <summary>
        /// A datatable with holidays to be highlighted.
        /// </summary>
		///
        [Localizable(false)]
        public System.Data.DataTable HolidaysTable
        {
            get
            {
                // When nothing was assigned during this request, falls back to a table stored in
                // ViewState under HolidaysTable. The setter stores only the field.
                if (_holidays == null)
                {
                    _holidays = ViewState["HolidaysTable"] as System.Data.DataTable;
                }

                return _holidays;
            }

            set { _holidays = value; }
        }

        /// <summary>
        /// An onclick function to be called when using the date picker. Include the 
        /// javascript. The show list function is declared as can be seen in the 
        /// default behavior:
        /// 
        /// popUpCalendar(document.getElementById('ID of the button image'), document.getElementById('DateBox clientID'));
        /// </summary>
        [Localizable(false)]
        public string CustomOnClickCall
        {
            get { return _customOnClickCall; }
            set { _customOnClickCall = value; }
        }

        /// <summary>
        /// Allows you to specify a custom javascript function that will be executed after a 
        /// date is selected.
        /// </summary>
        [Localizable(false)]
        public string CustomOnChangeCall
        {
            get { return _customOnChangeCall; }
            set { _customOnChangeCall = value; }
        }

        /// <summary>
        /// Selected date from the drop down list.
        /// </summary>
        public System.DateTime SelectedDate
        {
            get
            {
                EnsureChildControls();

                // An empty box gives DateTime.MinValue when IsEmptyToStart is set, and today
                // otherwise. Only a FormatException from parsing is turned into today.
                if (_dateBox != null && _dateBox.Text.Length > 0)
                {
                    DateTime date;
                    try
                    {
                        // The box holds the short date, a space and the abbreviated day name, as
                        // the setter writes it. The text before the first space is parsed, so
                        // "3/14/2024 Thu" gives March 14. Text with no space is parsed whole;
                        // only unparseable dates fall back to today.
                        int spaceIndex = _dateBox.Text.IndexOf(" ", 0);
                        date = Convert.ToDateTime(spaceIndex < 0 ? _dateBox.Text : _dateBox.Text.Substring(0, spaceIndex), CultureInfo.CurrentCulture);
                    }
                    catch (FormatException)
                    {
                        date = DateTime.Today.Date;
                    }

                    return date;
                }
                else
                {
                    if (IsEmptyToStart)
                    {
                        return DateTime.MinValue;
                    }
                    else
                    {
                        return DateTime.Today.Date;
                    }
                }

            }
            set
            {
                EnsureChildControls();

                // Writes the culture's short date followed by its abbreviated day name, which the
                // getter splits at the first space.
                _dateBox.Text = value.ToShortDateString() + " " +
                    System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(value.DayOfWeek);
            }
        }

        /// <summary>
        /// If True the control is by default left blank, otherwise today's date is displayed.
        /// </summary>
        [Localizable(false)]
        public bool IsEmptyToStart
        {
            get { return _isEmptyToStart; }
            set { _isEmptyToStart = value; }
        }

        /// <summary>
        /// When this is true the scope of the postback is from the date button to the 
        /// page level. When false postback scope is determined by  the required field 
        /// validator.
        /// </summary>
        public bool CalendarButtonAutoPostBack
        {
            // Maps onto the inner text box's AutoPostBack. The declarations script reads the same
            // flag to decide whether closeCalendar submits the form.
            get { EnsureChildControls(); return _dateBox.AutoPostBack; }
            set { EnsureChildControls(); _dateBox.AutoPostBack = value; }
        }

        /// <summary>
        /// This will allow to customize the list of holidays shown in the 
        /// calendar.  If the value is 0 no custom list will be displayed.
        /// If the value is -1, all buildings will be shown.
        /// Otherwise, only holidays for the specified building and country holidays
        /// will be shown.
        /// </summary>
        [Localizable(false)]
        public int HolidayBuildingId
        {
            get { return _buildingId; }
            set { _buildingId = value; }
        }

        /// <summary>
        /// Clientside id for the textbox used.
        /// </summary>
        [Localizable(false)]
        public string DateBoxClientId
        {
            get { EnsureChildControls(); return _dateBox.ClientID; }
        }

        /// <summary>
        /// Hides the Text box
        /// </summary>
        [Localizable(false)]
        public bool HideBox
        {
            get { return _hideBox; }
            set { _hideBox = value; }
        }
        public string EmsDataId
        {
            get { return _dateBox.EmsDataId; }
            set { _dateBox.EmsDataId = value; }
        }
        public string CalendarPickerAltText
        {
            get { return _calendarPickerAltText; }
            set { _calendarPickerAltText = value; }
        }
        protected override void CreateChildControls()
        {
            setLocals();

            // The pattern is passed to popUpCalendar in lower case, so M/d/yyyy becomes m/d/yyyy.
            // Design mode passes an empty pattern.
            string shortPattern;
            if (DesignMode)
            {
                shortPattern = "";
            }
            else
            {
                shortPattern = _dtfi.ShortDatePattern.ToLower(CultureInfo.InvariantCulture);
            }

            _dateBox.ID = "DateBox";
            // Leaves room for the text the SelectedDate setter writes: 12/31/2024 Tue under en-US
            // is 14 characters.
            _dateBox.MaxLength = 15;
            if (this.HideBox)
            {
                _dateBox.Attributes.Add("class", "hide");
            }
            _dateBox.Attributes.Add("onfocus", "selectText(this);");
            _dateBox.Attributes.Add("onblur", "checkDate(this);");

            // onchange always runs checkDate first and then appends any custom change script.
            if (CustomOnChangeCall.Length > 0)
            {
                _dateBox.Attributes.Add("onchange", "checkDate(this);" + CustomOnChangeCall);
            }
            else
            {
                _dateBox.Attributes.Add("onchange", "checkDate(this);");
            }

            _dateBox.Attributes.Add("onkeypress", "return dateBoxKeyPressed(event, this);");
            _dateBox.Attributes.Add("style", "width:95px;");

            // Joins this control's ClientID and the box's ClientID with an underscore. The same id
            // is used in the label's for attribute and in the popUpCalendar call.
            string dateBoxId = ClientID + "_" + _dateBox.ClientID;
            HtmlGenericControl labelControl = new HtmlGenericControl("label");

            string labelCss = Utilities.buildCss(LabelColorClass, LabelSizeClass);
            if (HideBox)
            {
                // Hiding appends hide to whatever color and size classes apply, so the label is
                // hidden along with the box.
                labelCss = String.IsNullOrEmpty(labelCss) ? "hide" : labelCss + " hide";
            }
            if (!String.IsNullOrEmpty(labelCss)) labelControl.Attributes.Add("class", labelCss);
            labelControl.Attributes.Add("for", dateBoxId);

            //Where this control displays the label
            if (!String.IsNullOrEmpty(Prompt))
            {
                // AccessKey is used as a case-insensitive regular expression, and only its first
                // match in Prompt is wrapped in a span with class ak holding the AccessKey text.
                // For example, Prompt "Start Date" with AccessKey "d" wraps the D of Date, and the
                // span shows a lowercase d. A colon follows when IncludeColon is set.
                if (this.AccessKey.Length > 0)
                {
                    Regex x = new Regex(this.AccessKey, RegexOptions.IgnoreCase);
                    string highlightedPrompt = x.Replace(Prompt, "<span class=\"ak\">" + this.AccessKey + "</span>", 1);
                    labelControl.InnerHtml = IncludeColon ? highlightedPrompt + ":" : highlightedPrompt;
                }
                else
                    labelControl.InnerHtml = IncludeColon ? Prompt + ":" : Prompt;

                // The required marker is added inside the label, and only when Prompt has text.
                Utilities.AddRequiredLabel(labelControl.Controls, IsRequired);
            }

            Controls.Add(labelControl);

            //Add the textbox
            Panel rowControls = new Panel();
            Panel rowPanel1 = new Panel();

            if (this.HideBox)
            {
                rowPanel1.CssClass = "hide";
            }
            else
            {
                rowPanel1.CssClass = "float";
            }

            rowPanel1.Controls.Add(_dateBox);
            rowControls.Controls.Add(rowPanel1);

            //Add the image button
            Panel rowPanel2 = new Panel();
            rowPanel2.CssClass = "float timeImage";
            System.Web.UI.WebControls.Image dateButtonImage = new System.Web.UI.WebControls.Image();
            dateButtonImage.ID = "DateButtonImage";

            dateButtonImage.AlternateText = CalendarPickerAltText;
            dateButtonImage.ToolTip = this.CalendarPickerAltText;

            if (System.IO.File.Exists(HttpContext.Current.Server.MapPath(Obbevo.Web.Core.Utilities.PathToImages + "Calendar.gif")))
            {
                dateButtonImage.ImageUrl = Obbevo.Web.Core.Utilities.PathToImages + "Calendar.gif";
            }
            else
            {
                dateButtonImage.ImageUrl = Page.ClientScript.GetWebResourceUrl(typeof(DateBox),
                    "Obbevo.Web.Controls.EmbeddedResources.Calendar.gif");
            }

            // A disabled control keeps its calendar image in the tree but hides it with an inline
            // style.
            if (!this.Enabled)
            {
                dateButtonImage.Attributes.Add("style", "display:none");
            }
            string dateButtonId = ClientID + "_" + dateButtonImage.ClientID;

            // A custom click script is placed directly in front of the popUpCalendar call in the
            // same href. It therefore runs first and must end with a statement separator.
            if (CustomOnClickCall.Length == 0)
                rowPanel2.Controls.Add(new LiteralControl("<a href=\"javascript:popUpCalendar(document.getElementById('" + dateButtonId + "'), document.getElementById('" + dateBoxId + "'), '" + shortPattern + "');\">"));
            else
                rowPanel2.Controls.Add(new LiteralControl("<a href=\"javascript:" + CustomOnClickCall + "popUpCalendar(document.getElementById('" + dateButtonId + "'), document.getElementById('" + dateBoxId + "'), '" + shortPattern + "');\">"));

            rowPanel2.Controls.Add(dateButtonImage);
            rowPanel2.Controls.Add(new LiteralControl("</a>"));

            rowControls.Controls.Add(rowPanel2);

            //Where this control was displayed originally
            switch (DisplayLabelAs)
            {
                case DisplayLabelOptions.TopLeft:
                    Panel newControl = new Panel();
                    newControl.CssClass = "clear";
                    newControl.Controls.Add(rowControls);
                    this.Controls.Add(newControl);
                    break;
                default:
                    this.Controls.Add(rowControls);
                    break;

            }

            if (IsRequired)
            {
                // The validator targets the box by its server ID and carries ErrorMessage, the
                // same text sent to the client in AddAttributesToRender.
                Utilities.AddRequiredValidator(Controls, ErrorMessage, _dateBox.ID);
            }

            // This runs last because the SelectedDate setter calls EnsureChildControls and writes
            // into the configured box. A FormatException here leaves the box empty.
            try
            {
                if (!IsEmptyToStart)
                {
                    SelectedDate = DateTime.Today;
                }
            }
            catch (FormatException) { }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Resets _startAt and loads the format info before OnPreRender builds the
            // declarations, which consume _startAt.
            setLocals();
        }

        /// <summary>
        /// Design mode always gets a fresh DateTimeFormatInfo. At run time, the current thread
        /// culture's format is taken on the first call and then kept for this instance. _startAt is
        /// reset on every call from FirstDayOfWeek, which runs from Sunday 0 to Saturday 6.
        /// </summary>
        private void setLocals()
        {
            if (DesignMode)
            {
                _dtfi = new DateTimeFormatInfo();
            }

            if (_dtfi == null)
            {
                _dtfi = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat;
            }
            _startAt = Convert.ToInt32(_dtfi.FirstDayOfWeek, CultureInfo.InvariantCulture);
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);

            // Keyed by type and name, so only the first DateBox on a page emits the declarations.
            if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(DateBox), "Declarations"))
            {
                Page.ClientScript.RegisterClientScriptBlock(typeof(DateBox), "Declarations", this.buildClientScriptDeclarations());
            }

            string cssInclude = "<link rel='stylesheet' type='text/css' href='{0}' />";

            string sourcePath = Page.ClientScript.GetWebResourceUrl(typeof(DateBox),
                                "Obbevo.Web.Controls.EmbeddedResources.Calendar.css");

            LiteralControl css = new LiteralControl(String.Format(CultureInfo.InvariantCulture, cssInclude, sourcePath));
            // Inserted at position 1 of the page head, so the page needs a server-side head that
            // already holds at least one control. Unlike the script block, every DateBox instance
            // adds its own link.
            Page.Header.Controls.AddAt(1, css);

            // Registered under a fixed key, so the calendar script is included once however many
            // DateBoxes the page holds.
            Page.ClientScript.RegisterClientScriptInclude("CalendarScript",
                Page.ClientScript.GetWebResourceUrl(
                typeof(DateBox),
                "Obbevo.Web.Controls.EmbeddedResources.Calendar.js"));
        }
    }
}
