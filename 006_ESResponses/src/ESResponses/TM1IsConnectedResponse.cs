/*
 * Returns a required bool in Results that is written even when false and must be present when
 * read.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
	[DataContract]
	public class TM1IsConnectedResponse : ESBaseResponse
    {
        [DataMember(IsRequired = true, EmitDefaultValue = true)]
        public bool Results { get; set; }
    }
}
