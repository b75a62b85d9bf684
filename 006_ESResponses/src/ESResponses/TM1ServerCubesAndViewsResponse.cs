/*
 * Serializable reply type with no members of its own beyond ESBaseResponse.
 */
using ESObjects;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class TM1ServerCubesAndViewsResponse : ESBaseResponse
    { }
}
