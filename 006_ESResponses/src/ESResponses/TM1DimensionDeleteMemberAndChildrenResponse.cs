/*
 * Serializable reply type that adds no members beyond ESBaseResponse.
 */
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
    [DataContract]
    public class TM1DimensionDeleteMemberAndChildrenResponse : ESBaseResponse
    {
    }
}
