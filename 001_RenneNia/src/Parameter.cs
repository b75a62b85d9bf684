using System;
using System.Xml.Serialization;

namespace RenneNia
{
    /// <summary>
    /// Serializable allows copies through Clone; the attributes map the properties to XML
    /// attributes and elements.
    /// </summary>
    [Serializable]
    public class Parameter
    {
        [XmlAttribute]
        public string ParamName { get; set; }

        [XmlElement]
        public object ParamValue { get; set; }

        [XmlAttribute]
        public string ParamType { get; set; }

        [XmlAttribute]
        public string WebMethod { get; set; }

        public Parameter() { }


    }
}
