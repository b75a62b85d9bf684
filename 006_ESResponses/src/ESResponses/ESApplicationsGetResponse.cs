/*
 * Returns a List of ESApplicationDefn in Results; a null list is omitted, but an empty list is
 * still written.
 */
using ESObjects;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESResponses
{
    [DataContract]
    public class ESApplicationsGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESApplicationDefn> Results { get; set; }
    }
}
