/*
 * Data contract that returns one ESSubset in Results; a null value is not written when serialized.
 */
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
    [DataContract]
    public class TM1DimensionMembersByMDXResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESSubset Results { get; set; }
    }
}
