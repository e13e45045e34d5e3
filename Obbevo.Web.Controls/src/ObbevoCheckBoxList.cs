/*
 * CheckBoxList that renders its own input and label for each item. It treats an
 * ArgumentOutOfRangeException from the base post-data handling as no change. Re-implementing
 * IRepeatInfoUser.RenderItem makes the repeat layout call this version for every item.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Obbevo.Web.Controls
{
    public class ObbevoCheckBoxList : CheckBoxList, IRepeatInfoUser
    {
        protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            try
            {
                return base.LoadPostData(postDataKey, postCollection);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Returning false means no change event is raised for this post.
                return false;
            }

        }

        private string _onClientClick;
        public string OnClientClick
        {
            get
            {
                return _onClientClick;
            }
            set
            {
                _onClientClick = value;
            }
        }

        private bool _htmlEncode;
        public bool HtmlEncode
        {
            get
            {
                return _htmlEncode;
            }
            set
            {
                _htmlEncode = value;
            }
        }
        void IRepeatInfoUser.RenderItem(ListItemType itemType, int repeatIndex, RepeatInfo repeatInfo, HtmlTextWriter writer)
        {
            writer.WriteBeginTag("input");
            writer.WriteAttribute("type", "checkbox");
            // The name is UniqueID, the separator and the item index, for example List1$0 for the
            // first item. The id uses ClientID plus an underscore, and the label's for attribute
            // repeats it, so clicking the text toggles the box.
            writer.WriteAttribute("name", UniqueID + IdSeparator + repeatIndex.ToString(NumberFormatInfo.InvariantInfo));
            writer.WriteAttribute("id", ClientID + "_" + repeatIndex.ToString(NumberFormatInfo.InvariantInfo));
            writer.WriteAttribute("value", Items[repeatIndex].Value);

            if (Items[repeatIndex].Selected)
            {
                writer.WriteAttribute("checked", "checked");
            }

            if (!string.IsNullOrEmpty(OnClientClick))
            {
                writer.WriteAttribute("onclick", OnClientClick);
            }

            AttributeCollection itemAttributes = Items[repeatIndex].Attributes;
            foreach (String key in itemAttributes.Keys)
            {
                writer.WriteAttribute(key, itemAttributes[key]);
            }
            writer.Write("/>");
            writer.Write("<label for=\"" + ClientID + "_" + repeatIndex.ToString(NumberFormatInfo.InvariantInfo) + "\">");
            // Label text is HTML-encoded only when HtmlEncode is true; otherwise it is written as
            // markup.
            writer.Write(HtmlEncode ? HttpUtility.HtmlEncode(Items[repeatIndex].Text) : Items[repeatIndex].Text);
            writer.Write("</label>");
        }
    }
}
