using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace RenneNia
{
    /// <summary>
    /// XML serialization without the xsi/xsd namespace declarations and without a default
    /// namespace, for the plain XML that web clients send and read.
    /// </summary>
    public static class NamespacelessXmlSerializer
    {
        public static Stream Serialize(object obj, Type type)
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");
            var stream = new MemoryStream();
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), OmitXmlDeclaration = true };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
                new XmlSerializer(type).Serialize(writer, obj, namespaces);
            stream.Position = 0;
            return stream;
        }

        public static object Deserialize(XmlReader reader, Type type, string rootElementName)
        {
            return XmlSerializerCache.Get(type, rootElementName, "").Deserialize(reader);
        }
    }
}
