// Stand-in for the commercial DevExpress captcha control (DevExpress.Web.ASPxCaptcha): renders a random
// sum to solve and an answer box; the expected answer stays in Session, and IsValid checks the posted one.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web
{
    public class ASPxCaptcha : WebControl, IPostBackDataHandler
    {
        private static readonly Random _random = new Random();
        private readonly CaptchaValidationSettings _validationSettings = new CaptchaValidationSettings();
        private string _answer;

        public CaptchaValidationSettings ValidationSettings { get { return _validationSettings; } }

        private string SessionKey { get { return "ASPxCaptcha:" + UniqueID; } }

        public bool IsValid
        {
            get
            {
                string expected = Context.Session[SessionKey] as string;
                return expected != null && _answer != null && expected == _answer.Trim();
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            bool failed = _answer != null && !IsValid;
            int a, b;
            lock (_random)
            {
                a = _random.Next(1, 10);
                b = _random.Next(1, 10);
            }
            Context.Session[SessionKey] = (a + b).ToString(CultureInfo.InvariantCulture);

            writer.WriteEncodedText(string.Format(CultureInfo.InvariantCulture, "{0} + {1} = ", a, b));
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.AutoComplete, "off");
            writer.AddAttribute(HtmlTextWriterAttribute.Size, "4");
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
            if (failed)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "red");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.WriteEncodedText(" " + ValidationSettings.ErrorText);
                writer.RenderEndTag();
            }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            _answer = postCollection[postDataKey];
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }
    }

    public class CaptchaValidationSettings
    {
        public string ErrorText { get; set; }
    }
}
