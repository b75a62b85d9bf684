/*
 * Request naming a cube and view, with a record count and a row template held as text. A zero
 * count is omitted when serialized.
 */
using System.Runtime.Serialization;

namespace ESObjects
{
    [DataContract]
    public class ESViewAddRequest
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string CubeName { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string ViewName { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int NumRecords { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string RowTemplate { get; set; }

    }
}
