/*
 * Data contract reply that adds nothing to the inherited ESBaseResponse members.
 */
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
	[DataContract]
    public class TM1ServerDimensionsAndSubsetsResponse : ESBaseResponse
    { }
}
