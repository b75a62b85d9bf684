/*
 * A view's content: cube, view and sandbox names, title dimensions, column attributes, rows and a
 * row template. The Order values fix the element order 0 to 7 in data contract output.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
    [DataContract]
    [KnownType(typeof(System.IntPtr))]
    [System.Serializable]
    public class ESView : ESBase
    {
        /// <summary>
        /// Creates only the two lists, and DataContractSerializer does not run it. RowSet and
        /// RowTemplate stay null and, like an unset SpreadConsolidations, are left out when
        /// serialized.
        /// </summary>
        public ESView()
        {
            TitleDimensions = new List<ESDimension>();
            ColumnAttributes = new List<ESColumnAttribute>();
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 0)]
        public string CubeName { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public string ViewName { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public string SandboxName { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 3)]
        public bool? SpreadConsolidations { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 4)]
        public List<ESDimension> TitleDimensions { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 5)]
        public List<ESColumnAttribute> ColumnAttributes { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 6)]
        public ESRowSet RowSet { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 7)]
        public ESRow RowTemplate { get; set; }
    }
}
