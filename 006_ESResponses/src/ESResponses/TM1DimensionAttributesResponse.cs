/*
 * Returns a List of ESAttribute in Results; a null list is omitted, but an empty list is still
 * written.
 */
using ESObjects;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class TM1DimensionAttributesResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESAttribute> Results { get; set; }
    }
}
