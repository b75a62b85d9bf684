using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Xml;

namespace ESWebService.Utils
{
    /// <summary>
    /// Turns XML into the JSON shape that the flattened view readers take: an element becomes an
    /// object named after it, its attributes and child elements become members, elements that
    /// repeat become an array and an element with only text becomes that text.
    /// </summary>
    public static class XmlToJson
    {
        public static string XmlToJSON(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            var root = new Dictionary<string, object>();
            root[document.DocumentElement.LocalName] = ElementValue(document.DocumentElement);
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(root);
        }

        private static object ElementValue(XmlElement element)
        {
            var children = element.ChildNodes.OfType<XmlElement>().ToList();
            var attributes = element.Attributes.OfType<XmlAttribute>().Where(a => a.Prefix != "xmlns" && a.LocalName != "xmlns" && a.NamespaceURI != "http://www.w3.org/2001/XMLSchema-instance").ToList();
            if (children.Count == 0 && attributes.Count == 0)
            {
                return element.InnerText;
            }

            var value = new Dictionary<string, object>();
            foreach (XmlAttribute attribute in attributes)
            {
                value[attribute.LocalName] = attribute.Value;
            }
            foreach (var group in children.GroupBy(x => x.LocalName))
            {
                var items = group.Select(ElementValue).ToArray();
                value[group.Key] = items.Length == 1 ? items[0] : items;
            }
            return value;
        }
    }
}
