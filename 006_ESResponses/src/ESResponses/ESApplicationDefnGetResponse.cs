/*
 * Data contract that carries one ESApplicationDefn in Results; a null value is left out when
 * serialized.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class ESApplicationDefnGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESApplicationDefn Results { get; set; }
    }
}
