using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
    /// <summary>
    /// A dimension of a view's result: its name and the member it stands on, with that member's
    /// attributes.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(ESRowDimension))]
    public class ESDimension : ESBase
    {
        public ESDimension()
        {
            Attributes = new List<ESAttribute>();
        }

        public ESDimension(ESDimension esDim) : this()
        {
            if (esDim == null)
                return;
            DimName = esDim.DimName;
            Name = esDim.Name;
            ID = esDim.ID;
            if (esDim.Attributes != null)
                Attributes = new List<ESAttribute>(esDim.Attributes);
        }

        /// <summary>
        /// The dimension standing on the given member; a null member leaves it empty.
        /// </summary>
        public ESDimension(ESMember member) : this()
        {
            if (member == null)
                return;
            DimName = member.DimName;
            Name = member.Name;
            ID = member.ID;
            if (member.Attributes != null)
                Attributes = new List<ESAttribute>(member.Attributes);
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 0)]
        public string DimName { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public string Name { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public string ID { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 3)]
        public List<ESAttribute> Attributes { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 4)]
        public ESDataType DataType { get; set; }
    }
}
