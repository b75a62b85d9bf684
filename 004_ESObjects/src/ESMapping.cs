using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace ESObjects
{
    /// <summary>
    /// One column of a view's mapped output: the value it takes (Formula, with ${Column}
    /// references to other columns), its type and formats, and where written values go back
    /// in the view (DestPath, DestFormula).
    /// </summary>
    [Serializable]
    [DataContract]
    public class ESMapping
    {
        private static readonly Regex ColumnReference = new Regex(@"\$\{(.*?)\}");

        public ESMapping()
        {
            IsEditable = true;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string ColumnName { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Formula { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string DataType { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string OutputFormat { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string OutputFormatType { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string WritebackFormat { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string WritebackFormatType { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string DestPath { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string DestFormula { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool IsEditable { get; set; }

        /// <summary>
        /// Adds mapping to ordered after the mappings its formula refers to, so that each
        /// column comes after the columns it is computed from; a mapping is added once.
        /// referenced tells that mapping was reached through another's formula.
        /// </summary>
        /// <summary>
        /// The type of the mapped column: its output format type, else its data type.
        /// </summary>
        public FormattedType FormattedTypeGet()
        {
            switch ((String.IsNullOrEmpty(OutputFormatType) ? DataType : OutputFormatType)?.ToLower())
            {
                case "numeric":
                    return FormattedType.Numeric;
                case "date":
                case "datecustom":
                    return FormattedType.Date;
                case "datetime":
                    return FormattedType.DateTime;
                case "bool":
                case "boolean":
                case "boolcustom":
                    return FormattedType.Boolean;
                default:
                    return FormattedType.String;
            }
        }

        public static void OrderMappingsRecurse(List<ESMapping> mappings, List<ESMapping> ordered, ESMapping mapping, bool referenced)
        {
            if (mapping == null || ordered.Contains(mapping))
                return;
            if (!String.IsNullOrEmpty(mapping.Formula))
            {
                foreach (Match match in ColumnReference.Matches(mapping.Formula))
                {
                    ESMapping source = mappings.FirstOrDefault(x => x != mapping && x.ColumnName == match.Groups[1].Value);
                    if (source != null && !ordered.Contains(source))
                    {
                        // A cycle is broken by adding the source once it is reached again.
                        ordered.Add(mapping);
                        OrderMappingsRecurse(mappings, ordered, source, true);
                        ordered.Remove(mapping);
                    }
                }
            }
            ordered.Add(mapping);
        }
    }
}
