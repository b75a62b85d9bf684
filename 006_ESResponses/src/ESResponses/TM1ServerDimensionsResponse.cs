/*
 * Data contract that returns an ESDimensionList in Results; a null value is not written when
 * serialized.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class TM1ServerDimensionsResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESDimensionList Results { get; set; }
    }
}
