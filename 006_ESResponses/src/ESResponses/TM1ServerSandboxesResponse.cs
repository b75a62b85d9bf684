/*
 * Returns a List of ESSandbox in Results; a null list is omitted, but an empty list is still
 * written.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
    [DataContract]
    public class TM1ServerSandboxesResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESSandbox> Results { get; set; }
    }
}
