// Stand-in for the commercial DevExpress HTML editor control (DevExpress.Web.ASPxHtmlEditor.ASPxHtmlEditor):
// a plain text area whose Html is rendered into it and read back on postback.
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxHtmlEditor
{
    public class ASPxHtmlEditor : WebControl, IPostBackDataHandler
    {
        public string Html
        {
            get { return (string)ViewState["Html"] ?? string.Empty; }
            set { ViewState["Html"] = value; }
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Textarea; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Rows, "20");
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.WriteEncodedText(Html);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            Html = postCollection[postDataKey];
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }
    }
}
