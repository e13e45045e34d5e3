/*
 * Renders a date field whose image link calls the client buildDate function to offer a list of
 * dates running from StartDate through DaysForward days later. CreateChildControls builds the
 * label, box, link and optional required validator in the same layout as DateBox, but without the
 * calendar popup. OnPreRender emits the locale arrays and the start and end dates, includes the
 * embedded DateBox.js, writes a hidden dateDrop container at startup and declares the arrDates
 * list. setLocals fills _dtfi and _startAt; it runs from CreateChildControls and OnLoad, so both
 * are set before OnPreRender reads them.
 */
using System;
using System.ComponentModel;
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
    public sealed class DateBoxDropDown : CompositeControlWithLabel
    {
        private ObbevoTextBox _box = new ObbevoTextBox();
        private DateTimeFormatInfo _dtfi;
        private int _startAt = 0;

        private DateTime _startDate = DateTime.MinValue;

        private int _daysForward = 7;
        private string _customOnChange;


        public ObbevoTextBox Box
        {
            get { return _box; }
        }

        public DateTime StartDate
        {
            get
            {
                // DateTime.MinValue marks an unset start, so the first read stores today.
                // Assigning MinValue therefore also means today.
                if (_startDate == DateTime.MinValue)
                {
                    _startDate = DateTime.Today;
                }
                return _startDate;
            }
            set { _startDate = value; }
        }
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            // The required flag and the message are sent only for required boxes, and always as
            // expando attributes, with no separate postback path.
            if (IsRequired)
            {
                Page.ClientScript.RegisterExpandoAttribute(_box.ClientID, "isRequired", "true");
                Page.ClientScript.RegisterExpandoAttribute(_box.ClientID, "errorMsg", ErrorMessage);
            }
        }

        public int DaysForward
        {
            get { return _daysForward; }
            set { _daysForward = value; }
        }

        /// <summary>
        /// Builds the comma-separated, quoted items for arrDates: the localized start date, then
        /// one item for each following day, each in the current culture's short date format. With
        /// DaysForward 7 and a start of 3/14/2024 under en-US, that is eight items, from
        /// "3/14/2024" to "3/21/2024". Zero or a negative value gives only the start date.
        /// </summary>
        private string buildDateArray
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                DateTime date = Obbevo.Core.Utilities.GetLocalizedDate(StartDate);

                sb.AppendFormat("\"{0:d}\"", date);

                for (int offset = 1; offset <= DaysForward; offset++)
                {
                    date = date.AddDays(1);

                    if (offset <= DaysForward)
                    {
                        sb.AppendFormat(",\"{0:d}\"", date);
                    }
                }

                return sb.ToString();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            setLocals();
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);

            StringBuilder sb = new StringBuilder();

            // Written before the loop below advances _startAt, so the script receives the
            // culture's first weekday index.
            sb.AppendFormat("var startAt = {0};", _startAt);

            sb.Append("var monthName =\tnew Array(");
            for (int X = 1; X <= 13; X++)
            {
                sb.AppendFormat("'{0}'", _dtfi.GetMonthName(X));
                if (X < 13) sb.Append(",");
            }
            sb.Append(");");

            sb.Append("dayName = new Array (");

            int day;
            // Uses the same rotation as DateBox: day names begin at the culture's first weekday,
            // and _startAt ends seven higher until setLocals runs again.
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

            sb.AppendFormat("var localDateFormat = '{0}';", _dtfi.ShortDatePattern.ToLower(CultureInfo.InvariantCulture));
            sb.AppendFormat("var localDateSeparator = '{0}';", _dtfi.DateSeparator);
            // Start and end dates are written in invariant MM/dd/yyyy form, independent of the
            // page culture. They come from StartDate directly, so StartDate 2024-03-14 with
            // DaysForward 7 gives endDate 03/21/2024.
            sb.AppendFormat("var endDate = new Date('{0}');", StartDate.AddDays(this.DaysForward).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
            sb.AppendFormat("var startDate = new Date('{0}');", StartDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));


            // Registered under a type and key, so when several drop-down boxes share a page, these
            // values come from the first one to reach OnPreRender.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "LocalInfo", sb.ToString(), true);

            Page.ClientScript.RegisterClientScriptInclude("DateBoxScript",
                Page.ClientScript.GetWebResourceUrl(this.GetType(),
                "Obbevo.Web.Controls.EmbeddedResources.DateBox.js"));
            // At page startup this writes a hidden div with id dateDrop and class timeDrop. It is
            // keyed by type, so it is written once per page.
            Page.ClientScript.RegisterStartupScript(this.GetType(), "DateDiv",
                "document.write (\"<div id='dateDrop' class='timeDrop' onclick='bLeaveTime=true' style='display:none'></div>\");", true);
            Page.ClientScript.RegisterArrayDeclaration("arrDates", buildDateArray);
        }

        [Localizable(false)]
        public string Text
        {
            get { return _box.Text; }
            set { _box.Text = value; }
        }
        public string EmsDataId
        {
            get { return _box.EmsDataId; }
            set { _box.EmsDataId = value; }
        }
        [Localizable(false)]
        public DateTime TextAsDate
        {
            get
            {
                // Null or empty text gives DateTime.MinValue; any other text is passed unchanged
                // to GetLocalizedDate.
                if (String.IsNullOrEmpty(this.Text))
                {
                    return System.DateTime.MinValue;
                }
                else
                {
                    return Obbevo.Core.Utilities.GetLocalizedDate(this.Text);
                }
            }
        }

        protected override System.Web.UI.HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        public string CustomOnChange
        {
            get { return _customOnChange; }
            set { _customOnChange = value; }
        }

        protected override void CreateChildControls()
        {
            setLocals();

            _box.ID = "dateBoxDropDown";
            _box.MaxLength = 15;
            _box.Attributes.Add("onfocus", "selectText(this);");
            _box.Attributes.Add("onblur", "checkDate(this);");
            _box.Attributes.Add("onkeypress", "return dateBoxKeyPressed(event, this);");

            _box.CssClass = "datebox";
            // Uses the same id scheme as DateBox: this control's ClientID, an underscore, then the
            // box's ClientID. The id is used for both the label's for attribute and the buildDate
            // call.
            string dateBoxId = ClientID + "_" + _box.ClientID;

            HtmlGenericControl labelControl = new HtmlGenericControl("label");

            string labelCss = Utilities.buildCss(LabelColorClass, LabelSizeClass);
            if (!String.IsNullOrEmpty(labelCss)) labelControl.Attributes.Add("class", labelCss);

            labelControl.Attributes.Add("for", dateBoxId);

            //Where this control displays the label
            if (!String.IsNullOrEmpty(Prompt))
            {
                if (this.AccessKey.Length > 0)
                {
                    // The first case-insensitive match of AccessKey in Prompt is wrapped in a span
                    // with class ak, as in DateBox.
                    Regex x = new Regex(this.AccessKey, RegexOptions.IgnoreCase);
                    string highlightedPrompt = x.Replace(Prompt, "<span class=\"ak\">" + this.AccessKey + "</span>", 1);
                    labelControl.InnerHtml = IncludeColon ? highlightedPrompt + ":" : highlightedPrompt;
                }
                else
                    labelControl.InnerHtml = IncludeColon ? Prompt + ":" : Prompt;

                Utilities.AddRequiredLabel(labelControl.Controls, IsRequired);
            }

            Controls.Add(labelControl);

            //Add the textbox
            Panel rowControls = new Panel();
            Panel rowPanel1 = new Panel();
            rowPanel1.CssClass = "float";
            rowPanel1.Controls.Add(_box);
            rowPanel1.Controls.Add(new LiteralControl("&nbsp;"));
            rowControls.Controls.Add(rowPanel1);

            //Add the image button
            Panel rowPanel2 = new Panel();
            rowPanel2.CssClass = "float dateImage";

            System.Web.UI.WebControls.Image dateButtonImage = new System.Web.UI.WebControls.Image();
            dateButtonImage.ID = "DateButtonImage";
            dateButtonImage.AlternateText = "Date Picker";

            // The DateBox.gif file in the site's image folder is preferred when it exists on disk;
            // otherwise the embedded copy is used.
            if (System.IO.File.Exists(HttpContext.Current.Server.MapPath(Obbevo.Web.Core.Utilities.PathToImages + "DateBox.gif")))
            {
                dateButtonImage.ImageUrl = Obbevo.Web.Core.Utilities.PathToImages + "DateBox.gif";
            }
            else
            {
                dateButtonImage.ImageUrl = Page.ClientScript.GetWebResourceUrl(this.GetType(),
                                "Obbevo.Web.Controls.EmbeddedResources.DateBox.gif");
            }

            rowPanel2.Controls.Add(new LiteralControl("<a href=\"javascript:buildDate('" + dateBoxId + "');\">"));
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
                // The validator is added after the layout panels, so it sits last among the child
                // controls and targets the box by its server ID.
                Utilities.AddRequiredValidator(Controls, ErrorMessage, _box.ID);
            }
        }

        /// <summary>
        /// Design mode always gets a fresh DateTimeFormatInfo, while run time keeps the current
        /// culture's format from the first call. _startAt is reset on every call, which undoes the
        /// increments made by the day-name loop in OnPreRender.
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
    }
}
