/*
 * Carries a string in Results; a null string is not written when the reply is serialized.
 */
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
    [DataContract]
    public class TM1SandboxGetActiveResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Results { get; set; }
    }
}
