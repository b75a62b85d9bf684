/*
 * Data contract that carries one ESChoreDefn in Results; a null value is not written when
 * serialized.
 */
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
    [DataContract]
    public class TM1ChoreDefnGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESChoreDefn Results { get; set; }
    }
}
