/*
 * A sandbox as sent in data contracts: its ID, its name and whether it was updated, each omitted
 * when it holds its default value.
 */
using System.Runtime.Serialization;

namespace ESObjects
{
    [DataContract]
    public class ESSandbox : ESBase
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string ID { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IsSandboxUpdated { get; set; }
    }
}
