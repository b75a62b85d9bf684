/*
 * Holds tabular data: a row count and a list of rows, each row a list of SerializableTuple cells.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace ESObjects
{
    [DataContract]
    public class SQLRowSet : ESBase
    {
        public SQLRowSet()
        {
            Rows = new List<List<SerializableTuple>>();
        }
        /// <summary>
        /// Not computed from Rows; a count of 0 is the int default and is left out of serialized
        /// output.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int RowCount { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<List<SerializableTuple>> Rows { get; set; }
    }
}
