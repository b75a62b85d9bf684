/*
 * Data contract that carries one ESRuleDefn in Results; a null value is left out when serialized.
 */
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
    [DataContract]
    public class TM1CubeRuleDefnGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESRuleDefn Results { get; set; }
    }
}
