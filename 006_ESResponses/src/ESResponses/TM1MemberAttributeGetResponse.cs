/*
 * Data contract that carries one ESMember in Results; a null value is not written when serialized.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class TM1MemberAttributeGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESMember Results { get; set; }
    }
}
