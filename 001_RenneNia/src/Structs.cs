/*
 * Two small value types with no behavior. Method has a name and a display flag, both serialized as
 * XML attributes. ColumnReferenceInfo groups the settings for resolving a column reference.
 */
using System.Xml.Serialization;

namespace RenneNia
{
    public struct Method
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public bool Display { get; set; }
    }

    public struct ColumnReferenceInfo
    {
        public bool GetFromOriginalSource { get; set; }
        public string OriginalReferenceString { get; set; }
        public string FixedPath { get; set; }
        public string DataType { get; set; }
        public bool ResolveFromRow { get; set; }
    }
}
