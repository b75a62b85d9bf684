/*
 * Returns an ESList in the public Results field, which the constructor sets to a new ESList; null
 * is not serialized.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class SQLTablesResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESList Results;

        public SQLTablesResponse()
        {
            Results = new ESList();
        }
    }
}
