/*
 * Holds one row of view output as text values keyed by column hash, each value remembering the
 * position at which it was added.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ESExportService
{
    public class ViewRow
    {
        public IEnumerable<string> Values { get { return this.HashColumns.Select(s => s.Value.Value); } }
        public IEnumerable<ColumnValue> Columns { get { return this.HashColumns.Select(s => s.Value); } }

        private Dictionary<ulong, ColumnValue> HashColumns = new Dictionary<ulong, ColumnValue>();

        public ViewRow(ulong[] hashIndices, List<string> vals)
        {
            if (hashIndices != null)
            {
                int nMinCount = Math.Min(vals.Count, hashIndices.Length);
                for (int i = 0; i < hashIndices.Length; i++)
			    {
                    // Hashes and values are paired by position; e.g. three hashes and two values
                    // leave the third column as "", and values beyond the hash count are dropped.
                    AddColumn(hashIndices[i], (i < nMinCount) ? vals[i] : "");
			    }
            }
        }

        public ColumnValue Column(ulong hash)
        {
            // Throws KeyNotFoundException for an unknown hash.
            return this.HashColumns[hash];
        }

        public void AddColumn(ulong hash, string sVal = "")
        {
            // The position is the count before adding, so columns are numbered 0, 1, 2 and so on;
            // a repeated hash makes Add throw.
            this.HashColumns.Add(hash, new ColumnValue(this.HashColumns.Count, sVal));
        }

        #region --- ColumnValue ---

        public class ColumnValue
        {
            public int Index { get; private set; }
            public string Value = "";

            public ColumnValue(int nIdx, string sValue = null)
            {
                this.Index = nIdx;
                // A null value is stored as "".
                Value = sValue ?? "";
            }
       }

        #endregion --- ColumnValue ---

    }
}
