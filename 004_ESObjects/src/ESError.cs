using System;
using System.Runtime.Serialization;

namespace ESObjects
{
    /// <summary>
    /// The outcome of a web operation: Success, or the message, details and method of the
    /// failure.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ESError
    {
        public ESError()
        {
            Success = true;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = true, Order = 0)]
        public bool Success { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public string Message { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public string Details { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 3)]
        public string Method { get; set; }
    }
}
