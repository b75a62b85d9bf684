/*
 * A view row: its dimension members, its columns, and a flag for whether it changed, which
 * IsValidForWriteback uses to decide whether the row is written back.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
    [DataContract]
    [System.Serializable]
    public class ESRow : ESBase
    {
        public ESRow()
        {
            RowDimensions = new List<ESRowDimension>();
            Columns = new List<ESColumn>();
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 0)]
        public bool IsUpdated { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public List<ESRowDimension> RowDimensions { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public List<ESColumn> Columns { get; set; }

        /// <summary>
        /// Returns true when there is no definition, WriteUpdatesOnly is off, or IgnoreIsUpdated is
        /// on. Only otherwise does IsUpdated decide, so WriteUpdatesOnly on with an unchanged row
        /// gives false.
        /// </summary>
        public bool IsValidForWriteback(ESViewDefn viewDefn)
        {
            if (viewDefn == null || !viewDefn.WriteUpdatesOnly || viewDefn.IgnoreIsUpdated)
                return true;
            else if (IsUpdated)
                return true;
            else
                return false;
        }
    }
}
