/*
 * Returns an ESList in the public Results field, assigned a new ESList by the constructor; null is
 * not written on serialization.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class SQLStoredProceduresResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESList Results;

        public SQLStoredProceduresResponse()
        {
            Results = new ESList();
        }
    }
}
