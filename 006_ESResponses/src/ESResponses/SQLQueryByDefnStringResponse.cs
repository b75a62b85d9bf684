/*
 * Carries a string in Results, which is left out of serialized output when null.
 */
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
    [DataContract]
    public class SQLQueryByDefnStringResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Results { get; set; }
    }
}
