/*
 * Returns an ESList in the public Results field; the constructor assigns a new ESList, and null is
 * omitted on output.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class SQLLibrariesResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESList Results;

        public SQLLibrariesResponse()
        {
            Results = new ESList();
        }
    }
}
