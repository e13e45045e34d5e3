/*
 * Saves a user's options for one template. The dictionary is serialized into a userOptions XML
 * document with one userOption element per entry, holding key and value attributes, and that
 * string is passed with the template and user ids to SecurityDatabase.SaveUserPreferences.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Helpers
{
    using Obbevo.Ems.Web.Sites.VirtualEms.Security;
    using System.Collections.Generic;
    using System.Text;
    using System.Web;
    using System.Xml;
    using Obbevo.Core;

    public class UserOptionsHelper
    {
        public static void SetUserOptionsFromDictionary(Dictionary<string, string> userOptions, int templateId, int userId)
        {
            StringBuilder options = new StringBuilder();
            XmlTextWriter userOptionsWriter = XmlHelper.GetWriter(options, "userOptions");

            // An empty dictionary adds no userOption elements.
            foreach (var key in userOptions.Keys)
            {
                userOptionsWriter.WriteStartElement("userOption");
                userOptionsWriter.WriteAttributeString("key", key);
                userOptionsWriter.WriteAttributeString("value", userOptions[key]);
                userOptionsWriter.WriteEndElement();
            }

            // The builder is read only after CleanUpWriter has been called on the writer.
            XmlHelper.CleanUpWriter(userOptionsWriter);

            SecurityDatabase.SaveUserPreferences(options.ToString(), templateId, userId);
        }
    }
}
