/*
 * Returns a List of ESProcessParameter in the public Results field; a null list is omitted when
 * serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
	[DataContract]
    public class TM1ProcessParametersResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESProcessParameter> Results;
    }
}
