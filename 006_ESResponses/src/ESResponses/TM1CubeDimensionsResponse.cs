/*
 * Returns a List of ESDimension in Results; a null list is omitted, while an empty list is still
 * written.
 */
using ESObjects;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class TM1CubeDimensionsResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESDimension> Results { get; set; }
    }
}
