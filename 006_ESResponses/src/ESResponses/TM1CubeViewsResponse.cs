/*
 * Returns an ESList in the Results property, which has no initial value and is omitted when null.
 */
using ESObjects;
using System.Runtime.Serialization;


namespace ESResponses
{
    [DataContract]
    public class TM1CubeViewsResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESList Results { get; set; }

    }
}
