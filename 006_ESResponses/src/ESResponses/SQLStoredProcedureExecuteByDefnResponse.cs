/*
 * Holds a SQLResponse in Results, set to a new instance by the constructor for replies built in
 * code; null is not serialized.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class SQLStoredProcedureExecuteByDefnResponse : ESBaseResponse
    {
        public SQLStoredProcedureExecuteByDefnResponse()
        {
            Results = new SQLResponse();
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SQLResponse Results { get; set; }
    }
}
