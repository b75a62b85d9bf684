/*
 * Returns an ESList in the public Results field; the constructor assigns a new instance, and a
 * null value is omitted.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class SQLViewsResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESList Results;

        public SQLViewsResponse()
        {
            Results = new ESList();
        }
    }
}
