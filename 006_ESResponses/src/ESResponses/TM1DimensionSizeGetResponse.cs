/*
 * Returns an int in Results; because EmitDefaultValue is false, a value of 0 is not written, so
 * readers see the member missing.
 */
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
    [DataContract]
    public class TM1DimensionSizeGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int Results { get; set; }
    }
}
