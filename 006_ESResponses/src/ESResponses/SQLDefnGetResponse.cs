/*
 * Two get replies: one holds a SQLDefn, the other a SQLStoredProcedureDefn, each in a Results
 * member that is omitted from output when null.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
	[DataContract]
    public class SQLDefnGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SQLDefn Results { get; set; }
    }

    [DataContract]
    public class SQLStoredProcedureDefnGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SQLStoredProcedureDefn Results { get; set; }
    }
}
