/*
 * Describes one column of an exported view: its name, a numeric hash, its kind, and optionally a
 * dimension subset whose members it can resolve. Assigning Subset rebuilds a lookup from member
 * index to member, and GetMemberByIndex uses that lookup to turn an index held as text into a
 * member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESObjects;
using ESManager;
using System.Diagnostics;

namespace ESExportService
{
    public class ViewColumn
    {
        public enum ColumnType
        {
            None = 0,
            Data,
            Dimension,
            Lineage,
            LineageAttribute,
            DimensionAttribute,
            ColumnAttribute
        }

        /// <summary>
        /// Rebuilt on every Subset assignment, including the null assignments made by two of the
        /// constructors.
        /// </summary>
        private Dictionary<int, ESMember> MemberHashTable = new Dictionary<int, ESMember>();

        public string Name { get; set; }
        public ColumnType Type { get; set; }
        public ESDimensionDefn DimDefn { get; set; }

        private ESSubset _subset;
        public ESMemberType MemberType = ESMemberType.Unknown;

        #region --- Hash Properties For Members ---

        /// <summary>
        /// When two members share an index, the first one wins; a null subset or member list leaves
        /// the table empty.
        /// </summary>
        private void _CreateMemberHashTable(ESSubset subset)
        {
            MemberHashTable.Clear();
            if (subset != null && subset.Members != null)
            {
                try
                {
                    foreach (var m in subset.Members)
                    {
                        if (!MemberHashTable.ContainsKey(m.Index))
                        {
                            MemberHashTable.Add(m.Index, m);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure partway through keeps the members added so far and is only logged.
                    ESTraceLog.AddItem(ex);
                }
            }
        }

        public ESSubset Subset
        {
            get
            {
                return _subset;
            }
            set
            {
                _subset = value;
                // The setter keeps the lookup in step with the subset assigned here, but members
                // added to that subset later are not picked up.
                _CreateMemberHashTable(value);
            }
        }

        #endregion --- Hash Properties For Members ---

        public ulong Hash { get; set; }
        public int Index { get; set; }
        public bool IsDimension { get { return Type == ColumnType.Dimension; } }
        public bool IsLineage { get { return Type == ColumnType.Lineage; } }
        public bool IsData { get { return Type == ColumnType.Data; } }
        public bool IsLineageAttribute { get { return Type == ColumnType.LineageAttribute; } }
        public bool IsColumnAttribute { get { return Type == ColumnType.ColumnAttribute; } }
        public bool IsDimensionAttribute { get { return Type == ColumnType.DimensionAttribute; } }
        /// <summary>
        /// True for all three attribute kinds.
        /// </summary>
        public bool IsAttribute { get { return (IsDimensionAttribute || IsColumnAttribute || IsLineageAttribute); } }

        public string Value { get; set; }

        /// <summary>
        /// Parses the text as an int and looks it up, e.g. "12" returns the member whose Index is
        /// 12; non-numeric text or an unknown index is logged as an error and returns null.
        /// </summary>
        public ESMember GetMemberByIndex(string sIndex)
        {
            try
            {
                return MemberHashTable[Convert.ToInt32(sIndex)];
            }
            catch (Exception ex)
            { 
                ESTraceLog.AddItem(ex, "Unable to get member index", EventLogEntryType.Error);
            }
            return null;
        }

        /// <summary>
        /// The three constructors differ only in what they fill: no subset or value, a member
        /// subset, or a fixed text value. None of them sets Index, so it stays 0.
        /// </summary>
        public ViewColumn(string sName, ulong hash, ColumnType type, ESDimensionDefn defn = null)
        {
            this.Name = sName;
            this.Type = type;
            this.Subset = null;
            this.Hash = hash;
            this.Value = null;
            this.DimDefn = defn;
        }

        public ViewColumn(string sName, ulong hash, ColumnType type, ESSubset subsetMembers, ESDimensionDefn defn = null)
        {
            this.Name = sName;
            this.Type = type;
            this.Subset = subsetMembers;
            this.Hash = hash;
            this.Value = null;
            this.DimDefn = defn;
        }

        public ViewColumn(string sName, ulong hash, ColumnType type, string sValue, ESDimensionDefn defn = null)
        {
            this.Name = sName;
            this.Type = type;
            this.Subset = null;
            this.Hash = hash;
            this.Value = sValue;
            this.DimDefn = defn;
        }

    }
}
