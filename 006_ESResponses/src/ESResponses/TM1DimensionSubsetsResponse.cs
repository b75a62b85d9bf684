/*
 * Data contract that returns an ESSubsetList in Results; a null value is omitted when serialized.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class TM1DimensionSubsetsResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESSubsetList Results { get; set; }
    }
}
