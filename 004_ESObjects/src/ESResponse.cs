/*
 * Response envelopes: ESResponse pairs untyped ESBase results with an error, ESBaseResponse
 * carries only the error for typed subclasses, and ESResponseInfo wraps one response.
 */
using System.Runtime.Serialization;

namespace ESObjects
{
    public class ESResponseInfo
    {
        public ESResponse Response { get; set; }
    }

    [DataContract]
    [System.Serializable]
    public class ESResponse : ESBase
    {
        /// <summary>
        /// Sets ErrorInfo only for objects built with new. DataContractSerializer runs no
        /// constructors, so a deserialized response without ErrorInfo has it null.
        /// </summary>
        public ESResponse()
        {
            ErrorInfo = new ESError();
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESBase Results { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESError ErrorInfo { get; set; }
    }

    [DataContract]
    public class ESBaseResponse : ESBase
    {
        public ESBaseResponse()
        {
            ErrorInfo = new ESError();
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESError ErrorInfo { get; set; }
    }
}
