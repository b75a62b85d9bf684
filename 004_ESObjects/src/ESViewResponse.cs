/*
 * Typed response whose Results is an ESView, with ErrorInfo inherited from ESBaseResponse.
 */
using System.Runtime.Serialization;

namespace ESObjects
{
    [DataContract]
    public class ESViewResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESView Results { get; set; }
    }
}
