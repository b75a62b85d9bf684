/*
 * Pairs an attribute name with its type as a data contract; a null AttributeType is omitted, while
 * String, value 0, is still written.
 */
using System;
using System.Web;
using System.Web.Script.Serialization;
using System.Runtime.Serialization;

namespace ESObjects
{
    [DataContract]
    [Serializable]
    public class TM1AttributeDefn : ESObjects.ESBase
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public String Name;
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public ESAttributeType? AttributeType { get; set; }
    }
}
