/*
 * Data contract that carries one ESView in Results; a null value is omitted when serialized.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class TM1SandboxViewResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESView Results { get; set; }
    }
}
