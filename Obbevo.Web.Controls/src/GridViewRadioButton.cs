/*
 * Renders a radio button whose name attribute is the plain GroupName, so buttons in different grid
 * rows can share one browser group. It also handles its own post data. The value attribute carries
 * the control's UniqueID, which keeps each posted value distinct. LoadPostData compares the
 * group's posted value with it to set Checked, and RaisePostDataChangedEvent then raises
 * CheckedChanged.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace Obbevo.Web.Controls
{
    public class GridViewRadioButton : System.Web.UI.WebControls.RadioButton, IPostBackDataHandler
    {
        public GridViewRadioButton()
        {
        }

        /// <summary>
        /// Gets the value associated with the RadioButton.
        /// </summary>
        /// <value>The value associated with the RadioButton.</value>
        private string Value
        {
            // Example: UniqueID grid$ctl03$Pick with value attribute 7 gives grid$ctl03$Pick_7;
            // without the attribute, the value is just the UniqueID.
            get
            {
                string tmp = Attributes["value"];
                if (tmp == null)
                {
                    tmp = this.UniqueID;
                }
                else
                {
                    tmp = this.UniqueID + "_" + tmp;
                }
                return tmp;
            }
        }
        private string _emsDataId;
        public string EmsDataId
        {
            get { return _emsDataId; }
            set { _emsDataId = value; }
        }
        /// <summary>
        /// Renders the RadioButton.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            // Writes only an input tag, so the inherited Text is not rendered here. emsDataId is
            // added only when EmsDataId is non-empty.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "radio");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, GroupName);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, this.Value);

            if (!string.IsNullOrEmpty(this.EmsDataId))
            {
                writer.AddAttribute("emsDataId", this.EmsDataId);
            }
            if (Checked)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
            }
            if (!Enabled)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            }
            string str = this.Attributes["onclick"];
            if (this.AutoPostBack)
            {
                if (str == null)
                {
                    str = string.Empty;
                }
                // With AutoPostBack, the postback call is appended after any onclick already
                // present in Attributes.
                str = str + this.Page.ClientScript.GetPostBackEventReference(this, string.Empty);
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, str);
                writer.AddAttribute("language", "javascript");
            }
            else if (str != null)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, str);
            }

            if (AccessKey.Length > 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Accesskey, this.AccessKey);
            }

            if (TabIndex != 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Tabindex, TabIndex.ToString(NumberFormatInfo.InvariantInfo));
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }

        #region IPostBackDataHandler Members

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            OnCheckedChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Only a change from unchecked to checked returns true, so CheckedChanged fires for the
        /// newly selected button alone. A button that loses the selection, or whose group key is
        /// missing from the post, is cleared silently.
        /// </summary>
        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            bool saveLocal = false;
            string tmp = postCollection[GroupName];

            if ((tmp != null) && (tmp == this.Value))
            {
                if (!this.Checked)
                {
                    this.Checked = true;
                    saveLocal = true;
                }
            }
            else
            {
                if (this.Checked)
                {
                    this.Checked = false;
                }
            }

            return saveLocal;
        }

        #endregion

    }
}
