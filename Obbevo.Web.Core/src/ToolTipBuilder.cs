/*
 * Accumulates hidden, absolutely positioned tooltip divs into one HTML string for a page. Each
 * BuildToolTip call appends one tooltip unless its id was already built; both overloads share one
 * list of built ids. ToolTips returns everything appended so far, and nothing is ever removed.
 * Both overloads read HttpContext.Current for HTML encoding, so they must run inside a web
 * request. The CSS properties are read at build time, so changing them affects only tooltips built
 * afterwards.
 */
using Obbevo.Core;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Obbevo.Web.Core
{
    public class ToolTipBuilder<T> where T : IToolTip
    {
        /// <summary>
        /// Ids already emitted; the markup itself lives in _tooltips.
        /// </summary>
        private List<string> _tooltipCollection = new List<string>();
        private StringBuilder _tooltips = new StringBuilder();

        private string _toolTipWrapperStyle = "position:absolute; visibility:hidden; z-index:999; top:0px;left:0px;";
        private string _toolTipWrapperCssClass = "toolTipSize toolTipColor";
        private string _titleCssClass = "row toolTipTitleText";
        private string _textWrapperCssClass = "row toolTipText";
        private string _textCssClass = "float offsetColumn toolTipLabel";

        public void BuildToolTip(T toTip, ICollection<ToolTipRowItem> rows)
        {
            var server = System.Web.HttpContext.Current.Server;

            // Duplicates are keyed on ToolTipId, while the div's id attribute comes from
            // ToolTipClientId.
            if (!_tooltipCollection.Contains(toTip.ToolTipId))
            {
                _tooltips.AppendFormat("<div id=\"{0}\" style=\"{1}\" class=\"{2}\">",
                                       server.HtmlEncode(toTip.ToolTipClientId),
                                       ToolTipWrapperStyle,
                                       ToolTipWrapperCssClass);

                _tooltips.AppendFormat("<div class=\"{0}\">{1}</div>",
                                       TitleCssClass,
                                       server.HtmlEncode(toTip.ToolTipTitle));

                foreach (var tooltip in rows)
                {
                    _tooltips.AppendFormat("<div class=\"{0}\">", TextWrapperCssClass);

                    _tooltips.AppendFormat("<div class=\"{0}\">{1}:</div>",
                                           TextCssClass,
                                           server.HtmlEncode(tooltip.Label));

                    _tooltips.Append("<div class=\"float\">");

                    // Each named property is read from T by reflection and passed to
                    // DataFormatString by position. For example, names ["Name","Age"] with "{0}
                    // ({1})" give "Ann (30)". Each name must be a public property declared on T,
                    // since lookup uses typeof(T) and not the runtime type. String values are
                    // HTML-encoded; other values are formatted as they are.
                    object[] parms = new object[tooltip.PropertyNames.Count];
                    for (int i = 0; i < tooltip.PropertyNames.Count; i++)
                    {
                        PropertyInfo p = typeof (T).GetProperty(tooltip.PropertyNames[i]);
                        parms[i] = p.PropertyType == typeof(string) ? server.HtmlEncode((string)p.GetValue(toTip, null)) : p.GetValue(toTip, null);
                    }

                    _tooltips.AppendFormat(tooltip.DataFormatString, parms);

                    _tooltips.Append("</div>");
                    _tooltips.Append("</div>");
                }

                _tooltips.Append("</div>");

                _tooltipCollection.Add(toTip.ToolTipId);
            }
        }
        /// <summary>
        /// Title-only tooltip, in which toolTipId serves as both the duplicate key and the element
        /// id.
        /// </summary>
        public void BuildToolTip(string toolTipId, string tip)
        {
            var server = System.Web.HttpContext.Current.Server;

            if (!_tooltipCollection.Contains(toolTipId))
            {
                _tooltips.AppendFormat("<div id=\"{0}\" style=\"{1}\" class=\"{2}\">",
                                       server.HtmlEncode(toolTipId),
                                       ToolTipWrapperStyle,
                                       ToolTipWrapperCssClass);

                _tooltips.AppendFormat("<div class=\"{0}\">{1}</div>",
                                       TitleCssClass,
                                       server.HtmlEncode(tip));

                _tooltips.Append("</div>");

                _tooltipCollection.Add(toolTipId);
            }
        }

        /// <summary>
        /// These style and class values are written into the markup without HTML encoding.
        /// </summary>
        public string ToolTipWrapperStyle { get { return _toolTipWrapperStyle; } set { _toolTipWrapperStyle = value; } }
        public string ToolTipWrapperCssClass { get { return _toolTipWrapperCssClass; } set { _toolTipWrapperCssClass = value; } }
        public string TitleCssClass { get { return _titleCssClass; } set { _titleCssClass = value; } }
        public string TextWrapperCssClass { get { return _textWrapperCssClass; } set { _textWrapperCssClass = value; } }
        public string TextCssClass { get { return _textCssClass; } set { _textCssClass = value; } }
        /// <summary>
        /// Markup of all tooltips built so far, rebuilt from the StringBuilder on each read.
        /// </summary>
        public string ToolTips { get { return _tooltips.ToString(); } }
    }
}
