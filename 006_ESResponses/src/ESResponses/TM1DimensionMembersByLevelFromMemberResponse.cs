/*
 * Data contract that returns one ESSubset in Results; a null value is left out of the serialized
 * reply.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class TM1DimensionMembersByLevelFromMemberResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESSubset Results { get; set; }
    }
}
