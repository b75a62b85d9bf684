/*
 * Returns a List of ESApplication in Results; a null list is omitted, while an empty list is still
 * written.
 */
using ESObjects;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESResponses
{
	[DataContract]
    public class TM1ServerApplicationsResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESApplication> Results { get; set; }
    }
}
