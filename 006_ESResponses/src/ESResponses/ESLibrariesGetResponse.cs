/*
 * Four library data contracts: one returns a list of ESLibrary, one returns a single ESLibrary,
 * and two add nothing to ESBaseResponse.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
    [DataContract]
    public class ESLibrariesGetResponse : ESBaseResponse
    {
        public ESLibrariesGetResponse()
        {
            // Replies built in code start with an empty list, but DataContractSerializer skips
            // constructors, so a deserialized reply without this member holds null.
            Libraries = new List<ESLibrary>();
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESLibrary> Libraries { get; set; }
    }

    [DataContract]
    public class ESLibraryGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESLibrary Library { get; set; }
    }

    [DataContract]
    public class ESLibrarySaveResponse : ESBaseResponse
    { }

    [DataContract]
    public class ESLibraryDeleteResponse : ESBaseResponse
    { }
}
