/*
 * Turns the inherited labelled text box into a jQuery UI datepicker by generating JavaScript on
 * the server. During pre-render, the first picker on a page registers one culture block and an
 * include of the embedded DatePicker.js. The culture block holds the month and day names, the date
 * format and the captions, and makes them the datepicker defaults. On the first request, each
 * picker then adds its own ready-handler, built from WireUpScript and jQueryOptions. SelectedDate
 * reads and writes the box text as a short date followed by a day name, which matches the client
 * format.
 */
using System;
using System.Web;

using Obbevo.Web.Core;

[assembly: System.Web.UI.WebResource("Obbevo.Web.Controls.EmbeddedResources.DatePicker.js", "text/javascript")]
[assembly: System.Web.UI.WebResource("Obbevo.Web.Controls.EmbeddedResources.btn-Calendar.png", "image/png")]

namespace Obbevo.Web.Controls
{


    public class DatePicker : TextBoxWithLabel
    {

        /// <summary>
        /// Captions go into the shared localization block, so on a page with several pickers only
        /// the first one's caption values take effect.
        /// </summary>
        public DatePicker()
        {
            CloseTheCalendar = "Close the Calendar";
            Previous = "Previous";
            Next = "Next";
            Current = "Current";
            NumberOfCalendars = 1;
            ButtonText = "Calendar";
            BoxWidth = 95;
        }

        public string CloseTheCalendar { get; set; }
        public string Previous { get; set; }
        public string Next { get; set; }
        public string Current { get; set; }
        public string ButtonText { get; set; }
        public int NumberOfCalendars { get; set; }
        public bool ShowButtonPanel { get; set; }
        public bool ChangeMonth { get; set; }
        public bool ChangeYear { get; set; }
        /// <summary>
        /// DateTime.MinValue means unset. minDateText then falls back to MinDateOffset, and then to
        /// MinDatePeriod, so an explicit date wins over both.
        /// </summary>
        public DateTime MinDate { get; set; }
        /// <summary>
        /// Emitted as a bare number, which jQuery UI reads as days from today; for example, -7
        /// allows dates from a week back.
        /// </summary>
        public int? MinDateOffset { get; set; }
        /// <summary>
        /// Emitted inside single quotes as a jQuery UI relative-date string, and used only when
        /// neither MinDate nor MinDateOffset is set.
        /// </summary>
        public string MinDatePeriod { get; set; }
        public DateTime MaxDate { get; set; }
        public int? MaxDateOffset { get; set; }
        public string MaxDatePeriod { get; set; }
        /// <summary>
        /// When non-empty, adds altField and altFormat. Without AltFieldFormat, the format is the
        /// current culture's short date pattern passed through buildjQueryDatePattern.
        /// </summary>
        public string AltFieldId { get; set; }
        public string AltFieldFormat { get; set; }
        /// <summary>
        /// When true, the popup opens from an image button whose URL comes from iconUrl, rather
        /// than on focus.
        /// </summary>
        public virtual bool UseIconTrigger { get; set; }
        /// <summary>
        /// One ready-handler per box. Blur runs Obbevo.dp.validateDate, focus saves the current
        /// text in Obbevo.dp.lastDateValue, then the datepicker is created and its buttonImage
        /// option is handed to Obbevo.calRollover.
        /// </summary>
        public string WireUpScript
        {
            get
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.Append("$(document).ready(function() {");
                builder.AppendFormat("$(\"#{0}\").blur(Obbevo.dp.validateDate);", BoxClientId);
                builder.AppendFormat("$(\"#{0}\").focus(function() {{ Obbevo.dp.lastDateValue = $(this).val(); }});", BoxClientId);
                builder.AppendFormat("$(\"#{0}\").datepicker(", BoxClientId);
                builder.Append(jQueryOptions);
                builder.Append(");");
                builder.AppendFormat("Obbevo.calRollover($(\"#{0}\").datepicker('option', 'buttonImage' ));", BoxClientId);
                builder.Append("});");
                return builder.ToString();
            }
        }

        /// <summary>
        /// Each optional entry ends with a comma, and the fixed last entry, beforeShowDay, has
        /// none, so the object literal stays valid whichever optional parts are left out.
        /// </summary>
        public string jQueryOptions
        {
            get
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.Append("{");
                //min date
                if (!string.IsNullOrEmpty(minDateText))
                {
                    // Appended unquoted because minDateText already gives the JavaScript form: a
                    // new Date expression, a number, or a quoted string.
                    builder.AppendFormat("minDate: {0},", minDateText);
                }
                if (!string.IsNullOrEmpty(maxDateText))
                {
                    builder.AppendFormat("maxDate: {0},", maxDateText);
                }
                //handle the alt fields
                if (!string.IsNullOrEmpty(AltFieldId))
                {
                    builder.AppendFormat("altField: '{0}',", AltFieldId);
                    builder.AppendFormat("altFormat: '{0}',", string.IsNullOrEmpty(AltFieldFormat) ? buildjQueryDatePattern(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern) : AltFieldFormat);
                }

                if (UseIconTrigger)
                {
                    builder.Append("showOn: 'button',");
                    builder.AppendFormat("buttonText: '{0}',", System.Web.HttpContext.Current.Server.HtmlEncode(ButtonText));
                    builder.AppendFormat("buttonImage: '{0}',", iconUrl);
                    builder.Append("buttonImageOnly: true,");
                }
                builder.AppendFormat("numberOfMonths: {0},", NumberOfCalendars);
                builder.AppendFormat("showButtonPanel: {0},", ShowButtonPanel ? "true" : "false");
                builder.AppendFormat("changeMonth: {0},", ChangeMonth ? "true" : "false");
                builder.AppendFormat("changeYear: {0},", ChangeYear ? "true" : "false");
                // Pairs with beforeShow. While the popup is open, the box has no blur handler, so
                // clicking into the calendar does not run validation. On close, validateDate is
                // bound again and Obbevo.dp.afterSet is called.
                builder.Append("onClose: function (dateText, inst) { $(this).bind('blur', Obbevo.dp.validateDate); Obbevo.dp.afterSet(); },");
                builder.Append("beforeShow: function(input) { $(input).unbind('blur'); },");
                // A page-defined Obbevo.dp.checkHoliday decides each day's selectability when
                // present. Otherwise every day is selectable with no extra CSS class, via [true,
                // ''].
                builder.Append("beforeShowDay: function(date) { if(typeof(Obbevo.dp.checkHoliday) == 'function') { return Obbevo.dp.checkHoliday(date);} return [true, ''];} ");
                builder.Append("}");
                return builder.ToString();
            }
        }

        /// <summary>
        /// Checks on disk, through MapPath on every call, for btn-Calendar.png in the site image
        /// folder. Without it, returns a web-resource URL for the embedded image, resolved through
        /// the DateBox type.
        /// </summary>
        private string iconUrl
        {
            get
            {
                if (System.IO.File.Exists(HttpContext.Current.Server.MapPath(Obbevo.Web.Core.Utilities.PathToImages + "btn-Calendar.png")))
                {
                    return Obbevo.Web.Core.Utilities.PathToImages + "btn-Calendar.png";
                }
                else
                {
                    return this.Page.ClientScript.GetWebResourceUrl(typeof(DateBox), "Obbevo.Web.Controls.EmbeddedResources.btn-Calendar.png");
                }
            }
        }

        /// <summary>
        /// An empty result makes jQueryOptions leave minDate out entirely.
        /// </summary>
        private string minDateText
        {
            get
            {
                if (MinDate != DateTime.MinValue)
                {
                    // JavaScript Date months are zero-based, hence Month - 1: a December bound
                    // (month 12) is emitted as month index 11.
                    return string.Format(System.Globalization.CultureInfo.InvariantCulture, "new Date({0}, {1}, {2})", MinDate.Year, MinDate.Month - 1, MinDate.Day);
                }
                if (MinDateOffset.HasValue)
                {
                    return MinDateOffset.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrEmpty(MinDatePeriod))
                {
                    return string.Format(System.Globalization.CultureInfo.InvariantCulture, "'{0}'", MinDatePeriod);
                }
                return string.Empty;
            }
        }

        private string maxDateText
        {
            get
            {
                if (MaxDate != DateTime.MinValue)
                {
                    return string.Format(System.Globalization.CultureInfo.InvariantCulture, "new Date({0}, {1}, {2})", MaxDate.Year, MaxDate.Month - 1, MaxDate.Day);
                }
                if (MaxDateOffset.HasValue)
                {
                    return MaxDateOffset.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrEmpty(MaxDatePeriod))
                {
                    return string.Format(System.Globalization.CultureInfo.InvariantCulture, "'{0}'", MaxDatePeriod);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Empty text reads as DateTime.MinValue, the same unset value the bounds use. Text the
        /// parser rejects with a FormatException reads as today's date instead of throwing.
        /// </summary>
        public DateTime SelectedDate
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Text))
                {
                    DateTime selectedDate;
                    try
                    {
                        selectedDate = Obbevo.Core.Utilities.GetDateFromDateWithDay(this.Text);
                    }
                    catch (FormatException)
                    {
                        selectedDate = DateTime.Today.Date;
                    }
                    return selectedDate;
                }
                else
                {
                    return DateTime.MinValue;
                }
            }
            set
            {
                // Under en-US, for example, a Friday ends in " Fri". This is the shape the " D"
                // suffix from buildjQueryDatePattern gives on the client.
                this.Text = value.ToShortDateString() + " " + System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(value.DayOfWeek);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The Declarations key is shared by all instances, so the localization block and the
            // script include are registered once per page.
            if (!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(DatePicker), "Declarations"))
            {
                this.Page.ClientScript.RegisterClientScriptBlock(typeof(DatePicker), "Declarations", datePickerLocalization, true);
                this.Page.ClientScript.RegisterClientScriptInclude("DatePickerScript", this.Page.ClientScript.GetWebResourceUrl(typeof(DatePicker), "Obbevo.Web.Controls.EmbeddedResources.DatePicker.js"));
            }
            // Registered only on the first request; on postbacks this method adds no wire-up
            // block. The key includes BoxClientId, so each picker gets its own block.
            if (!this.Page.IsPostBack)
            {
                this.Page.ClientScript.RegisterClientScriptBlock(typeof(DatePicker), "wireup" + BoxClientId, WireUpScript, true);
            }
        }

        /// <summary>
        /// Every name and caption is written inside single quotes, so apostrophes are escaped with
        /// a backslash first. The regional object is stored under the culture name and then set as
        /// the default for all pickers.
        /// </summary>
        private string datePickerLocalization
        {
            get
            {
                System.Globalization.DateTimeFormatInfo format = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.AppendFormat("var  localizationKey = \"{0}\";", System.Globalization.CultureInfo.CurrentCulture.Name);
                builder.AppendFormat("var  localizationDateSeparator = \"{0}\";", format.DateSeparator);
                builder.AppendFormat("var  localizationDateFormat = \"{0}\";", format.ShortDatePattern.ToLowerInvariant());
                builder.AppendFormat("var obbevoMonthNamesShort = [");
                // Runs 1 to 13 because DateTimeFormatInfo numbers months from 1 and allows a
                // thirteenth month; no comma follows the last entry.
                for (Int32 name = 1; name <= 13; name++)
                {
                    builder.AppendFormat("'{0}'", format.GetAbbreviatedMonthName(name).Replace("'", "\\'"));
                    if (name < 13)
                    {
                        builder.Append(",");
                    }
                }
                builder.AppendFormat("];");
                builder.AppendFormat("jQuery(function($)");
                builder.Append("{");
                builder.AppendFormat("$.datepicker.regional['{0}'] = ", System.Globalization.CultureInfo.CurrentCulture.Name);
                builder.Append("{");
		        builder.AppendFormat("closeText: '{0}',", CloseTheCalendar.Replace("'", "\\'"));
		        builder.AppendFormat("prevText: '{0}',", Previous.Replace("'", "\\'"));
		        builder.AppendFormat("nextText: '{0}',", Next.Replace("'", "\\'"));
                builder.AppendFormat("currentText: '{0}',", Current.Replace("'", "\\'"));
		        builder.AppendFormat("monthNames: [");
                for (Int32 name = 1; name <= 13; name++)
                {
                    builder.AppendFormat("'{0}'", format.GetMonthName(name).Replace("'", "\\'"));
                    if (name < 13)
                    {
                        builder.Append(",");
                    }
                }
                builder.AppendFormat("],");
                builder.AppendFormat("monthNamesShort: [");
                for (Int32 name = 1; name <= 13; name++)
                {
                    builder.AppendFormat("'{0}'", format.GetAbbreviatedMonthName(name).Replace("'", "\\'"));
                    if (name < 13)
                    {
                        builder.Append(",");
                    }
                }
                builder.AppendFormat("],");
                builder.AppendFormat("dayNames: [");
                // Index 0 is Sunday in System.DayOfWeek, the same start jQuery UI uses for its day
                // name arrays.
                for (Int32 day = 0; day < 7; day++)
                {
                    builder.AppendFormat("'{0}'", format.GetDayName((System.DayOfWeek)day).Replace("'", "\\'"));
                    if (day < 6)
                    {
                        builder.Append(",");
                    }
                }
                builder.AppendFormat("],");
                builder.AppendFormat("dayNamesShort: [");
                for (Int32 day = 0; day < 7; day++)
                {
                    builder.AppendFormat("'{0}'", format.GetAbbreviatedDayName((System.DayOfWeek)day).Replace("'", "\\'"));
                    if (day < 6)
                    {
                        builder.Append(",");
                    }
                }
                builder.AppendFormat("],");
                builder.AppendFormat("dayNamesMin: [");
                for (Int32 day = 0; day < 7; day++)
                {
                    builder.AppendFormat("'{0}'", format.GetShortestDayName((System.DayOfWeek)day).Replace("'", "\\'"));
                    if (day < 6)
                    {
                        builder.Append(",");
                    }
                }
                builder.AppendFormat("],");
                builder.AppendFormat("dateFormat: '{0}',", buildjQueryDatePattern(format.ShortDatePattern));
		        // FirstDayOfWeek converts to 0 for Sunday through 6 for Saturday, the numbering
		        // jQuery UI expects for firstDay.
		        builder.AppendFormat("firstDay: {0},", Convert.ToInt32(format.FirstDayOfWeek));
		        builder.AppendFormat("isRTL: {0}", System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? "true" : "false");
                builder.Append("};");
                builder.AppendFormat("$.datepicker.setDefaults($.datepicker.regional['{0}']);", System.Globalization.CultureInfo.CurrentCulture.Name);
                builder.Append("});");
                return builder.ToString();
            }
        }

        /// <summary>
        /// Lowercasing turns MM and dd into jQuery's two-digit month and day. Then mmm becomes M
        /// (short month name), and " D" appends the short day name. Example: dd.MM.yyyy becomes
        /// dd.mm.yyyy, then dd.mm.yy D.
        /// </summary>
        private string buildjQueryDatePattern(string netDatePattern)
        {
            netDatePattern = netDatePattern.ToLowerInvariant();
            netDatePattern = netDatePattern.Replace("mmm", "M");
            // The else matters: once yyyy has become yy, replacing yy again would shrink it to y.
            if (netDatePattern.IndexOf("yyyy") >= 0)
            {
                netDatePattern = netDatePattern.Replace("yyyy", "yy");
            }
            else if(netDatePattern.IndexOf("yy") >= 0)
            {
                netDatePattern = netDatePattern.Replace("yy", "y");
            }
            netDatePattern += " D";
            return netDatePattern;
        }
    }

}
