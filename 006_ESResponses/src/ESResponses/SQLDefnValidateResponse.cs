/*
 * Two validate replies: one returns a SQLDefn, the other a SQLStoredProcedureDefn, each in a
 * Results member that is not written when null.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class SQLDefnValidateResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SQLDefn Results { get; set; }
    }

    [DataContract]
    public class SQLStoredProcedureDefnValidateResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SQLStoredProcedureDefn Results { get; set; }
    }
}
