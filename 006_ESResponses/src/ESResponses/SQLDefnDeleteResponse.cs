/*
 * Serializable reply type that adds no members to ESBaseResponse.
 */
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
    [DataContract]
    public class SQLDefnDeleteResponse : ESBaseResponse
    { }
}
