/*
 * Data contract that returns one ESSubset in Results; a null value is omitted when serialized.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class TM1DimensionLeavesResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESSubset Results { get; set; }
    }
}
