/*
 * Carries a SQL result as a data contract: four name strings (method, view, table, procedure) and
 * a row set of the returned rows.
 */
using System.Runtime.Serialization;

namespace ESObjects
{
    [DataContract]
    public class SQLResponse : ESBase
    {
        /// <summary>
        /// Starts every property non-null, so readers need no null checks; an empty string is not
        /// the default null for a string, so these names are still written out even with
        /// EmitDefaultValue false.
        /// </summary>
        public SQLResponse()
        {
            RowSet = new SQLRowSet();
            TableName = "";
            MethodName = "";
            ViewName = "";
            ProcedureName = "";
        }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string MethodName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string ViewName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string TableName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string ProcedureName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SQLRowSet RowSet { get; set; }
    }
}
