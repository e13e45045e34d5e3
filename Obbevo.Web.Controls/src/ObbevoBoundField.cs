/*
 * Extends BoundField with three custom format strings, a header text filled from parameter values,
 * and a column visibility taken from a parameter. In design mode, each of these falls back to base
 * behaviour.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Obbevo.Web.Controls
{
    public class ObbevoBoundField : System.Web.UI.WebControls.BoundField
    {
        private bool _enableGroupBy;
        protected override string FormatDataValue(object dataValue, bool encode)
        {
            if (this.DesignMode)
                return base.FormatDataValue(dataValue, encode);
            else
            {
                // {0:dm} delegates to GetLocalizedDateWithDay; any format string not listed uses
                // base formatting.
                switch (base.DataFormatString)
                {
                    default:
                        return base.FormatDataValue(dataValue, encode);
                    case "{0:dm}":
                        return Obbevo.Core.Utilities.GetLocalizedDateWithDay(dataValue);
                    case "{0:t}": //Need to overwrite the default os localized version (whereby it appears as "12h" or some such w/ AU settings when running under a 'en-US' session culture
                        DateTime dt;
                        // Only DateTime values are reformatted, by round-tripping through their
                        // string form under the current culture and writing ToShortTimeString.
                        // Anything else, or a failed parse, breaks out to the plain ToString at
                        // the end, which is encoded when encode is true.
                        if ((dataValue is DateTime) && DateTime.TryParse(dataValue.ToString(), System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out dt))
                        {
                            return dt.ToShortTimeString();
                        }
                        break;
                    case "{0:html}":
                        if (dataValue == null || dataValue is DBNull)
                            return base.FormatDataValue(dataValue, encode);
                        // Encoding comes first so the inserted <br /> tags stay as markup. The
                        // \r\n and \n\r pairs are replaced before single \r or \n, so each pair
                        // yields one <br /> instead of two.
                        return HttpUtility.HtmlEncode(dataValue.ToString()).Replace("\r\n", "<br />").Replace("\n\r", "<br />").Replace("\n", "<br />").Replace("\r", "<br />");
                }
            }
            return encode ? HttpUtility.HtmlEncode(dataValue.ToString()) : dataValue.ToString();
        }

        public bool EnableGroupBy
        {
            get { return this._enableGroupBy; }
            set { this._enableGroupBy = value; }
        }

        private string _headerTextParameterKeys;
        public string HeaderTextParameterKeys
        {
            get
            {
                return this._headerTextParameterKeys;
            }
            set
            {
                _headerTextParameterKeys = value;
            }
        }

        /// <summary>
        /// With HeaderTextParameterKeys set, the stored header acts as a format string.
        /// SafeStringFormat fills it with values built from those keys and the owning Control.
        /// </summary>
        public override string HeaderText
        {
            get
            {
                if (string.IsNullOrEmpty(HeaderTextParameterKeys) || this.DesignMode)
                    return base.HeaderText;
                return Obbevo.Core.Utilities.SafeStringFormat(
                    base.HeaderText,
                    Utilities.buildParametersFromKeys(this.HeaderTextParameterKeys, this.Control));
            }
            set
            {
                base.HeaderText = value;
            }
        }

        private string _visibiltyParameterKey;
        public string VisibilityParameterKey
        {
            get { return this._visibiltyParameterKey; }
            set { this._visibiltyParameterKey = value; }
        }

        /// <summary>
        /// A non-null key resets the whole column's Visible each time a cell is initialized, before
        /// the base builds that cell.
        /// </summary>
        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            if (!(this.DesignMode) && (this.VisibilityParameterKey != null))
            {
                this.Visible = Utilities.GetVisibilityFromParameter(this.VisibilityParameterKey, this.Control);
            }
            base.InitializeCell(cell, cellType, rowState, rowIndex);
        }
    }

}
