/*
 * Keeps a table of columns keyed by their hash and rows keyed by a Murmur2 signature of their row
 * index string. The main constructor adds the columns once and then caches the arrays that AddRow
 * relies on: the dimension columns, the column hash keys, the attribute columns and their values.
 * AddRow splits an "indices;value" line into row indices and column indices. It then gets or
 * builds the row through _AddRow and writes the value into the cell found by the column signature.
 * A new row's values come from each dimension member, followed by blank fillers and the column
 * attribute values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

using ESObjects;

namespace ESExportService
{
    /// <summary>
    /// Defines a collection of columns (defnitions and data) used to derive a collection of rows.
    /// 
    /// A row is defined using a set of indices provided by each column's dimension
    /// </summary>
    public class ViewTable 
    {
        private IEnumerable<ulong> ColumnHashIndexes { get { return ColumnMap.Select(kv => kv.Key); } }

        public IEnumerable<ViewRow> Rows { get { return RowMap.Select(kv => kv.Value); } }
        public IEnumerable<ViewColumn> Columns { get { return ColumnMap.Select(kv => kv.Value); } }
        public IEnumerable<string> ColumnNames() { return Columns.Select(c => c.Name); }

        private int ColumnAttributeCount() { return Columns.Count(c => c.IsColumnAttribute); }
        private int DimensionCount() { return Columns.Count(c => c.IsDimension); }

        private IEnumerable<ViewColumn> DimensionColumns()
        {
            return Columns.Where(c => c.IsDimension);
        }

        private IEnumerable<ViewColumn> RowColumns()
        {
            // Keeps only columns that have all four flags set at once, not any one of them.
            return Columns.Where(c => c.IsDimension && c.IsLineage && c.IsLineageAttribute && c.IsDimensionAttribute);
        }

        public ulong[] ColumnHashKeys { get; private set; }

        public int RowCount()
        {
            return RowMap.Count;
        }
        public int ColumnCount()
        {
            return ColumnMap.Count;
        }

        private Dictionary<ulong, ViewColumn> ColumnMap = new Dictionary<ulong, ViewColumn>();
        private Dictionary<ulong, ViewRow> RowMap = new Dictionary<ulong, ViewRow>();

        public int RowDimensionCount { get; set; }
        public int ColumnDimensionCount { get; set; }
        public int AttributeColumnCount { get; set; }

        public ViewColumn[] RowDimensionColumns { get; set; }
        public ViewColumn[] ColumnAttributes { get; set; }
        public string[] ColumnAttributeValues { get; set; }
        public string[] ColumnFillValues { get; set; }

        /// <summary>
        /// Columns whose hash is already present are skipped by AddColumn, so the counts and arrays
        /// cached below cover each distinct hash once. RowDimensionCount is the number of dimension
        /// columns, and _AddRow requires exactly that many pipe-separated indices per row.
        /// </summary>
        public ViewTable(IEnumerable<ViewColumn> columns, int nColumnDimensions)
        {
            ColumnDimensionCount = nColumnDimensions;
            foreach (ViewColumn viewColumn in columns)
            {
                AddColumn(viewColumn);
            }

            AttributeColumnCount = ColumnAttributeCount();
            RowDimensionCount = DimensionCount();
            RowDimensionColumns = DimensionColumns().ToArray();
            ColumnHashKeys = ColumnHashIndexes.ToArray();
            ColumnAttributes =
                Columns.Where(c => c.IsColumnAttribute).ToArray();
            ColumnAttributeValues = ColumnAttributes.Select(a => a.Value).ToArray();
            // Null marks the filler values as not yet sized; the first new row in _AddRow sizes
            // them.
            ColumnFillValues = null;
        }

        /// <summary>
        /// Leaves RowDimensionCount at zero and the cached arrays null. Splitting a non-empty index
        /// string always yields at least one part, so _AddRow rejects every row as a mismatch until
        /// these public properties are set.
        /// </summary>
        public ViewTable(int nColumnDimensions)
        {
            ColumnDimensionCount = nColumnDimensions;
        }

        public bool RemoveRow(ulong nHash)
        {
            if (RowMap.ContainsKey(nHash))
            {
                return RowMap.Remove(nHash);
            }

            return false;
        }

        /// <summary>
        /// Matches by reference identity with a linear scan. It returns straight after the removal,
        /// so the enumeration of RowMap is never resumed after the dictionary changes.
        /// </summary>
        public bool RemoveRow(ViewRow row)
        {
            foreach (KeyValuePair<ulong, ViewRow> kv in RowMap)
            {
                if ((object)kv.Value == (object)row)
                {
                    return RemoveRow(kv.Key);
                }
            }

            return false;
        }        

        /// <summary>
        /// Index is the position in insertion order, for example the third distinct hash added gets
        /// 2. A duplicate hash keeps its first column and returns that column's index, leaving the
        /// new object's Index untouched.
        /// </summary>
        public int AddColumn(ViewColumn column)
        {
            if (ColumnMap.ContainsKey(column.Hash))
            {
                return ColumnMap[column.Hash].Index;
            }

            ColumnMap.Add(column.Hash, column);
            column.Index = ColumnCount() - 1;
            return column.Index;
        }

        public static ulong MakeColSignature<T>(IEnumerable<T> valIndexes)
        {
            return MakeRowSignature(valIndexes);
        }

        /// <summary>
        /// Each element contributes the four bytes of its GetHashCode, so three elements hash a
        /// 12-byte buffer. Two sequences with equal element hash codes in the same order give the
        /// same signature.
        /// </summary>
        public static ulong MakeRowSignature<T>(IEnumerable<T> valIndexes)
        {
            var log = new List<byte>();
            foreach (T valIndex in valIndexes)
            {
                int nHash = valIndex.GetHashCode();
                log.AddRange(BitConverter.GetBytes(nHash));
            }
            return Algorithms.Murmur2(log.ToArray(), log.Count);
        }

        public static ulong MakeColSignature(string valIndexes)
        {
            return MakeRowSignature(valIndexes);
        }

        /// <summary>
        /// Hashes the ASCII bytes of the string itself. The column overload delegates here, so the
        /// same string always gives the same value whether it is used as a row key or a column key.
        /// </summary>
        public static ulong MakeRowSignature(string valIndexes)
        {
            return Algorithms.Murmur2(Encoding.ASCII.GetBytes(valIndexes), Encoding.ASCII.GetBytes(valIndexes).Length);
        }

        /// <summary>
        /// Adds a row to the model
        /// </summary>
        /// <param name="sFileLine"></param>
        /// <param name="bNewRow"></param>
        /// <returns></returns>
        public ViewRow AddRow(string sFileLine, ref bool bNewRow)
        {
            bNewRow = false;
            string valueIndices = null;
            string columnIndices = null;
            string value = null;

            // Everything after the first ';' is the cell value, so the value may itself contain
            // semicolons. A line without ';' leaves the row indices null, and _AddRow then logs
            // "Empty indices".
            int nSep = sFileLine.IndexOf(";", StringComparison.Ordinal);
            
            if (nSep > -1)
            {
                value = sFileLine.Substring(nSep + 1);
                string indices = sFileLine.Substring(0, nSep);
                string[] indicesArray = indices.Split(new char[] {','});
                if (indicesArray != null)
                {
                    switch (indicesArray.Length)
                    {
                        // Comma form: "3|7,2;42.5" gives row indices "3|7" and column indices "2".
                        case 2:
                            valueIndices = indicesArray[0];
                            columnIndices = indicesArray[1];
                            break;
                        case 1: // assume syntax is proper and sufficient
                            // Pipe form: "3|7|2;42.5" splits at the last pipe into row indices
                            // "3|7" and column indices "2". Without any pipe, both stay null and
                            // the row is rejected.
                            int nIndexOfRowColPipe = indicesArray[0].LastIndexOf("|", StringComparison.Ordinal);
                            if (nIndexOfRowColPipe > -1)
                            {
                                columnIndices = indicesArray[0].Substring(nIndexOfRowColPipe + 1);
                                valueIndices = indicesArray[0].Remove(nIndexOfRowColPipe);
                            }
                            break;
                        default:
                            return null;
                    }
                }
                else
                {
                    ESManager.ESTraceLog.AddItem("Unable to add row. Invalid indice: " + indices, System.Diagnostics.EventLogEntryType.Error, null);
                }
            }
            
            // bNewRow is true only when the row signature was not in RowMap before this call.
            ViewRow newRow = _AddRow(valueIndices, ref bNewRow);
            if (newRow != null)
            {
                try
                {
                    // The column is looked up by the signature of its index string, so the
                    // column's Hash must be computed the same way for the cell to be found. A
                    // missing cell returns null without logging.
                    ViewRow.ColumnValue columnValue = newRow.Column(MakeColSignature(columnIndices));
                    if (columnValue != null)
                    {
                        columnValue.Value = value;
                        return newRow;
                    }
                }
                catch (Exception ex)
                {
                    ESManager.ESTraceLog.AddItem(ex, "Error while adding a row", System.Diagnostics.EventLogEntryType.Error, null);
                }
            }

            return null;
        }


        private ViewRow _AddRow(string sRowIndices, ref bool bNewRow)
        {
            if (!String.IsNullOrEmpty(sRowIndices))
            {
                // Rows are keyed by the signature of the whole index string, so "3|7" and "3|07"
                // become distinct rows.
                ulong nHash = MakeRowSignature(sRowIndices);
                bNewRow = !RowMap.ContainsKey(nHash);

                if (!bNewRow)
                {
                    return RowMap[nHash];
                }

                ViewRow row = null;                
                string[] indicesArray = sRowIndices.Split(new char[] { '|' });
                if (indicesArray != null && indicesArray.Length == RowDimensionCount)
                {
                    try
                    {
                        var vals = new List<string>();

                        for (int nIndex = 0; nIndex < indicesArray.Length; nIndex++)
                        {
                            // Indices pair up by position with RowDimensionColumns, so the order
                            // of the row dimension columns must match the order of the indices in
                            // the file line.
                            ESMember member = RowDimensionColumns[nIndex].GetMemberByIndex(indicesArray[nIndex]);
                            if (member != null)
                            {
                                // A dimension definition that is not an ESRowDefn makes oRowDefn
                                // null. The IncludeHierarchy check then throws, and the catch
                                // below logs it and returns null.
                                ESRowDefn oRowDefn = RowDimensionColumns[nIndex].DimDefn as ESRowDefn;

                                if (member.Attributes != null)
                                {
                                    // Null attribute values become empty strings so that every
                                    // attribute still takes up a position.
                                    vals.AddRange(member.Attributes.Select(h => (h.Value == null) ? "" : h.Value.ToString()).ToArray());
                                }

                                if (oRowDefn.IncludeHierarchy)
                                {
                                    foreach (ESMember oAncestor in member.Hierarchy)
                                    {
                                        vals.Add(oAncestor.Name);
                                        if (oRowDefn.IncludeAttributesInHierarchy && oAncestor.Attributes != null)
                                        {
                                            vals.AddRange(oAncestor.Attributes.Select(h => (h.Value == null) ? "" : h.Value.ToString()).ToArray());
                                        }
                                    }
                                }

                                // For each dimension, the values run in this order: the member's
                                // attributes, then each ancestor's name (and its attributes, if
                                // enabled), then the member's own name.
                                vals.Add(member.Name);
                            }
                            else
                            {
                                ESManager.ESTraceLog.AddItem("Unable to add row. Subset member not found.", System.Diagnostics.EventLogEntryType.Error, null);
                                return null;                                
                            }
                        }

                        // make sure there's at least 1 column value
                        if (ColumnFillValues == null)
                        {
                            // The fill count is the columns left after the attribute columns and
                            // this row's values. For example, with 10 columns, 2 attribute columns
                            // and 5 values, it gives 3 empty fillers. The count is fixed by the
                            // first row that yields a positive number, and every later row appends
                            // the same fillers whatever its own value count.
                            int nFillCount = (ColumnCount() - this.AttributeColumnCount - vals.Count());
                            if (nFillCount > 0)
                            {
                                this.ColumnFillValues = new string[nFillCount];
                                do
                                {
                                    --nFillCount;
                                    this.ColumnFillValues[nFillCount] = ""; // fake
                                } while(nFillCount>0);

                                vals.AddRange(this.ColumnFillValues);
                            }
                        }
                        else  // make sure there's at least 1 column value
                        {
                            vals.AddRange(this.ColumnFillValues);
                        }

                        // Column attribute values always come last, in the order their columns
                        // were added.
                        vals.AddRange(ColumnAttributeValues);

                        row = CreateRow(vals);
                        // The row is stored only after it has been built in full, so a row that
                        // fails while its values are gathered is never cached.
                        RowMap.Add(nHash, row);
                    }
                    catch (Exception exception)
                    {
                        ESManager.ESTraceLog.AddItem(exception, null, System.Diagnostics.EventLogEntryType.Error, null);
                    }
                    return row;
                }
                ESManager.ESTraceLog.AddItem("Unable to add row. Mismatch of row dimension indices. Row dimension indices expected: " + RowDimensionCount 
                    + Environment.NewLine + "Row dimension indices found: " + indicesArray.Length,
                    System.Diagnostics.EventLogEntryType.Error, null);
                return null;
            }

            ESManager.ESTraceLog.AddItem("Unable to add row. Empty indices.", System.Diagnostics.EventLogEntryType.Error, null);
            return null;
        }

        /// <summary>
        /// The row is built from the column hash keys and the values list together, so the values
        /// are expected in column order.
        /// </summary>
        public ViewRow CreateRow(List<string> sVals)
        {
            return new ViewRow(ColumnHashKeys, sVals);
        }

        private static ulong _hashseed = (ulong) DateTime.UtcNow.Ticks;
    }
}
