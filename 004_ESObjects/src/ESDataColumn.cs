/*
 * Describes a column's name and its positions in the select, group-by and order-by lists, plus
 * whether a query includes it, and a holder for a single cell value.
 */
using System;
using System.Runtime.Serialization;

namespace ESObjects
{
    [Serializable]
    [DataContract]
    public class ESDataColumnDefn
    {
        public ESDataColumnDefn()
        {
            // A false IncludeInQuery is left out when written; DataContractSerializer skips this
            // constructor on read, so an omitted value reads back false.
            this.IncludeInQuery = true;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int SelectOrder { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int GroupByOrder { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int OrderByOrder { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeInQuery { get; set; }
    }

    [DataContract]
    public class ESDataColumn
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public object Value { get; set; }
    }
}
