using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web;
using System.Globalization;
using System;
using Obbevo.Core;

namespace Obbevo.Web.Controls
{
    public class LabelOrLinkField : DataControlField
    {
        private bool _htmlEncodeText = false;
        private bool _htmlDecodeText = false;

      
        private string _linkCssClass = null;
        private string _textField = null;
        private string _linkField = null;
        private string _target = null;
        private string _headerTextParameterKeys;

        /// <summary>
        /// Supplies the empty instance the base class needs when it makes copies of this column.
        /// </summary>
        protected override DataControlField CreateField()
        {
            return new LabelOrLinkField();
        }

        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            base.InitializeCell(cell, cellType, rowState, rowIndex);
           
            // Only data cells get the link and text controls; header and footer cells keep what
            // the base class produced.
            if (cellType == DataControlCellType.DataCell)
            {
                InitializeDataCell(cell, rowState);
            }
        }

        public void InitializeDataCell(DataControlFieldCell cell, DataControlRowState rowState)
        {
            // The test is exact equality, so edit rows, and rows whose state combines flags such
            // as alternate and selected, get no controls and no binding handler.
            if (rowState == DataControlRowState.Normal || rowState == DataControlRowState.Alternate) //sometimes you have edit and select buttons and we do not want to mess with those
            {
                // Order matters, because cell_DataBinding finds the hyperlink at index 0 and the
                // literal at index 1.
                HyperLink hRef = new HyperLink();
                cell.Controls.Add(hRef);
                Literal lbl = new Literal();
                cell.Controls.Add(lbl);
                cell.DataBinding += new EventHandler(cell_DataBinding);
            }
            
        }

        private void cell_DataBinding(object sender, EventArgs e)
        {
            TableCell cellObj = sender as TableCell;
            HyperLink hRef=cellObj.Controls[0] as HyperLink;
            Literal lbl = cellObj.Controls[1] as Literal;
            // The cell's naming container is the row whose data item supplies both values. A
            // missing field name gives an empty string.
            string link = this.getDataboundValue(cellObj.NamingContainer, this.LinkField).ToString();
            string text = this.getDataboundValue(cellObj.NamingContainer, this.TextField).ToString();
            // Decoding runs before encoding, so with both flags set "&amp;" decodes to "&" and is
            // then encoded back to "&amp;".
            if (this.HtmlDecodeText)
            {
                text = HttpUtility.HtmlDecode(text);
            }
            if (this.HtmlEncodeText)
            {
                text = HttpUtility.HtmlEncode(text);
            }
            

            // An empty link, including an unset LinkField, shows the text in the literal and hides
            // the hyperlink.
            if (string.IsNullOrEmpty(link))
            {
                hRef.Visible = false;
                lbl.Text = text;
            }
            else
            {
                lbl.Visible = false;
                hRef.Text = text;

                // The decoded link is what the scheme test and NavigateUrl use, while the "://"
                // and mailto checks look at the raw value.
                string url = HttpUtility.HtmlDecode(link);
                if ((link.IndexOf("://") > 0 ||
                        link.StartsWith("mailto:",true,CultureInfo.InvariantCulture)) &&
                        hasLinkScheme(url))
                {
                    hRef.NavigateUrl = url;
                }
                else
                {
                    hRef.NavigateUrl = "http://" + url;
                }

                if (!string.IsNullOrEmpty(this.Target))
                {
                    hRef.Target = this.Target;
                }
                if (!string.IsNullOrEmpty(LinkCssClass))
                {
                    hRef.CssClass = this.LinkCssClass;
                }
            }
        }

        private static bool hasLinkScheme(string url)
        {
            int colon = url.IndexOf(':');
            if (colon <= 0)
                return false;
            string scheme = url.Substring(0, colon);
            return scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
                scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ||
                scheme.Equals(Uri.UriSchemeFtp, StringComparison.OrdinalIgnoreCase) ||
                scheme.Equals(Uri.UriSchemeMailto, StringComparison.OrdinalIgnoreCase);
        }

        #region Properties(8) 

        public bool HtmlEncodeText
        {
            get { return _htmlEncodeText; }
            set { _htmlEncodeText = value; }
        }
        public bool HtmlDecodeText
        {
            get { return _htmlDecodeText; }
            set { _htmlDecodeText = value; }
        }


        private string getDataboundValue(Control container, string fieldName)
        {
            // Returns an empty string for an unset field name, a null value, or a lookup that
            // raises HttpException, so callers never receive null.
            if (string.IsNullOrEmpty(fieldName))
                return String.Empty;
            try
            {
                object value = DataBinder.GetPropertyValue(DataBinder.GetDataItem(container), fieldName);
                return value == null ? String.Empty : value.ToString();
            }
            catch (HttpException)
            {
                return String.Empty;
            }
        }

        /// <summary> 
        /// The css class for the display if it is a link.
        /// </summary>
        public string LinkCssClass
        {
            get { return _linkCssClass; }
            set { _linkCssClass = value; }
        }
        
        /// <summary> 
        /// The database field that you want to use for the displayed text.
        /// </summary>
        public string TextField
        {
            get { return _textField; }
            set { _textField = value; }
        }
        /// <summary> 
        /// The database field that you want to use for the link.  If you leave this a null the rendered result is just the text
        /// </summary>
        public string LinkField
        {
            get { return _linkField; }
            set { _linkField = value; }
        }
        /// <summary> 
        /// This would be the target of the link
        /// </summary>
        public string Target
        {
            get { return _target; }
            set { _target = value; }
        }

        #region Properties(2) 


        public string HeaderTextParameterKeys
        {
            get { return _headerTextParameterKeys; }
            set { _headerTextParameterKeys = value; }
        }


        public override string HeaderText
        {
            get
            {
                // Formats the stored header text each time it is read, resolving the parameter
                // keys against the control that owns this column. In design mode, or when no keys
                // are set, the text comes back unchanged.
                if (string.IsNullOrEmpty(HeaderTextParameterKeys) || this.DesignMode)
                    return base.HeaderText;
                else
                    return Obbevo.Core.Utilities.SafeStringFormat(base.HeaderText, Utilities.buildParametersFromKeys(HeaderTextParameterKeys, this.Control));
            }
            set
            {
                base.HeaderText = value;
            }
        }

        #endregion Properties 

        #endregion Properties 

    }
}
