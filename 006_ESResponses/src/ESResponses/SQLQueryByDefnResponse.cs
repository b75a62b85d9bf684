/*
 * Holds a SQLResponse in Results, which the constructor sets to a new instance; a null value is
 * not serialized.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class SQLQueryByDefnResponse : ESBaseResponse
    {
        public SQLQueryByDefnResponse()
        {
            Results = new SQLResponse();
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SQLResponse Results { get; set; }
    }
}
