/*
 * Carries a string in Results; a null string is not written when the reply is serialized.
 */
using ESObjects;
using System.Runtime.Serialization;


namespace ESResponses
{
    [DataContract]
    public class TM1DimensionAppendMemberResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Results { get; set; }
    }


}
