/*
 * Serializable reply type that adds no members beyond ESBaseResponse.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class TM1ProcessDefnDeleteResponse : ESBaseResponse
    { }
}
