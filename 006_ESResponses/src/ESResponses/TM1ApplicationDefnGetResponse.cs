/*
 * Data contract that carries one ESApplicationDefn in Results; a null value is omitted when
 * serialized.
 */
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
	[DataContract]
    public class TM1ApplicationDefnGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESApplicationDefn Results { get; set; }
    }
}
