/*
 * Data contract that returns raw bytes in Results; a null array is omitted from serialized output.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
	[DataContract]
	public class ESApplicationFileGetResponse : ESBaseResponse
	{
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
        public byte[] Results { get; set; }
    }
}
