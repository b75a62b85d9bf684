/*
 * Describes a result column by name, data type and column type; its display name and value are
 * left out of JavaScriptSerializer and data-contract output.
 */
using System.Runtime.Serialization;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace ESObjects
{
    public class ESDataColumnInfo
    {
        public string Name { get; set; }
        [ScriptIgnore]
        [IgnoreDataMember]
        public string DisplayName { get; set; }
        public string DataType { get; set; }
        public string ColumnType { get; set; }
        [ScriptIgnore]
        [IgnoreDataMember]
        public object Value { get; set; }
    }
}
