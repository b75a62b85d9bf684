/*
 * Data contract that carries one ESProcessDefn in Results; a null value is omitted when
 * serialized.
 */
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
    [DataContract]
    public class TM1ProcessDefnGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESProcessDefn Results { get; set; }
    }
}
