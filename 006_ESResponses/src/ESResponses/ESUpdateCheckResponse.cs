/*
 * Reports NewerVersionAvailable as a required flag that is written even when false and must be
 * present when read.
 */
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
    [DataContract]
    public class ESUpdateCheckResponse : ESBaseResponse
    {
        [DataMember(IsRequired = true, EmitDefaultValue = true)]
        public bool NewerVersionAvailable { get; set; }
    }
}
