/*
 * Returns a bool in Results; because EmitDefaultValue is false, a false value is not written.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
	[DataContract]
    public class TM1MemberExistsResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool Results { get; set; }
    }
}
