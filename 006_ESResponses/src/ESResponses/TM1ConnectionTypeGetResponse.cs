/*
 * Returns a string in a member named Type rather than Results; a null value is omitted when
 * serialized.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class TM1ConnectionTypeGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Type { get; set; }
    }
}
