/*
 * Returns an ESList in the Results property; it starts unset and is left out of output when null.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class TM1ServerCubesResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESList Results { get; set; }
    }
}
