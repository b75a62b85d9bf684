/*
 * Data contract that carries one ESMember in Results, omitted from output when null.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class TM1MemberResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESMember Results { get; set; }
    }
}
