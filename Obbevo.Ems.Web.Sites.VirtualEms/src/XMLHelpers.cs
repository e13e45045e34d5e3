/*
 * Builds small XML filter strings: a root named nodeName holding one elementName child per value,
 * with the value in an id attribute. An empty id list becomes a single -1 entry, while an empty
 * date list gives a root with no children.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Globalization;

using Obbevo.Core;

public class XMLHelpers
{
    public static string BuildXMLIdFilterString(string nodeName, string elementName, IList<int> values)
    {
        StringBuilder xmlBuilder = new StringBuilder();
        XmlWriter writer = XmlHelper.GetWriter(xmlBuilder, nodeName);

        if (values == null || values.Count == 0)
        {
            // A null or empty list becomes one -1, so the output always holds at least one id
            // element.
            values = new List<int> { -1 };
        }

        foreach (int value in values)
        {
            writer.WriteStartElement(elementName);
            writer.WriteAttributeString("id", value.ToString());
            writer.WriteEndElement();
        }

        // The builder is read only after CleanUpWriter has been called on the writer.
        XmlHelper.CleanUpWriter(writer);

        return xmlBuilder.ToString();
    }

    public static string BuildXMLDateFilterString(string nodeName, string elementName, IList<DateTime> values)
    {
        StringBuilder xmlBuilder = new StringBuilder();
        XmlWriter writer = XmlHelper.GetWriter(xmlBuilder, nodeName);

        if (values == null || values.Count == 0)
        {
            // A null list is swapped for an empty one, so no child elements are written.
            values = new List<DateTime>();
        }

        foreach (DateTime value in values)
        {
            writer.WriteStartElement(elementName);
            // Dates are written as invariant yyyy-MM-dd, and any time of day is dropped.
            writer.WriteAttributeString("id", value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        XmlHelper.CleanUpWriter(writer);

        return xmlBuilder.ToString();
    }
}
