/*
 * Serializable definition of a cube view: title, row and column dimension lists plus writeback,
 * extract, trigger, paging and export settings. Equals takes each of the other view's dimensions
 * and finds its partner here through cleaned, case-insensitive name lookups. GetInstanceId folds
 * the row limit and every dimension's selection into an XOR hash placed after the method name, and
 * ToMDX turns the three lists into a select query. OrderCubeDimensions fills CubeDimensions
 * through the same lookups and GetMethodParams reads it back, so GetMethodParams returns nothing
 * until OrderCubeDimensions has run.
 */
using RenneNia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace ESObjects
{
    /// <summary>
    /// CubeDimensions is typed as the base class, but OrderCubeDimensions puts title, row and
    /// column instances in it, so the serializer must be told about each subclass to write and read
    /// them.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(ESDimensionDefn))]
    [KnownType(typeof(ESTitleDefn))]
    [KnownType(typeof(ESRowDefn))]
    [KnownType(typeof(ESColumnDefn))]
    public class ESViewDefn : TM1ViewDefn
    {
        /// <summary>
        /// Creates every list and the schedule up front so the lookups and loops below can run on a
        /// fresh view. The DataContract serializer does not run this constructor, so a view read
        /// from data gets values only where the data supplies them; absent members come back as
        /// null, false or zero.
        /// </summary>
        public ESViewDefn() : base()
        {
            TitleDims = new List<ESTitleDefn>();
            ColumnDims = new List<ESColumnDefn>();
            RowDims = new List<ESRowDefn>();
            CubeDimensions = new List<ESDimensionDefn>();
            ExportSchedule = new Schedule();
            // Writeback starts enabled; because AllowWriteback has EmitDefaultValue false, a false
            // value is left out of serialized data and reads back as false.
            AllowWriteback = true;
            WriteUpdatesOnly = false;
            EnableSandboxes = false;
            SpreadConsolidations = false;
            Clear = false;
            EnableAutoNumbering = false;
            EnableClientAutoNumberControl = false;
            UseLabels = true;
            IgnoreIsUpdated = false;
            UseRowNames = true;
            SuppressZerosOnColumns = false;
            // By default rows are zero-suppressed and columns are not; these two flags and
            // RowLimit are the only scalar settings Equals compares.
            SuppressZerosOnRows = true;
            ConnectExtractFileSize = 0;
            SkipZeros = true;
            // PageSize defaults to 50 here and, with EmitDefaultValue false, is left out of
            // serialized data only when it is zero.
            PageSize = 50;

            TriggerAfterReadBackground = false;
            TriggerAfterWriteBackground = false;
            TriggerBeforeClearBackground = false;
            TriggerBeforeReadBackground = false;
            TriggerBeforeWriteBackground = false;
            TriggerOnElementAddBackground = false;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Version { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public OutputFormat OutputFormat { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Namespace { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string MethodName { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool IsFlattened { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool EnableMappings { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool AllowWriteback { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool ClearBeforeWriteback { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool IsPublished { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool IsPreview { get; set; }

        /// <summary>
        /// Feeds both Equals and GetInstanceId, where it is XORed into the hash as is; a zero value
        /// is not serialized.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int RowLimit { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int PageSize { get; set; }

        /// <summary>
        /// Holds references to the same objects found in TitleDims, RowDims and ColumnDims, in the
        /// order OrderCubeDimensions appended them; GetMethodParams reads it to build its parameter
        /// list.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESDimensionDefn> CubeDimensions { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string SandboxName { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool WriteUpdatesOnly { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool EnableSandboxes { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool SpreadConsolidations { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool IsExtract { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool Clear { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool EnableAutoNumbering { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool EnableClientAutoNumberControl { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool UseLabels { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool IgnoreIsUpdated { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool UseRowNames { get; set; }

        /// <summary>
        /// Title, row and column lists are each searched by cleaned, case-insensitive name; a name
        /// present in more than one list resolves to the title entry first, then row, then column.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESTitleDefn> TitleDims { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESRowDefn> RowDims { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESColumnDefn> ColumnDims { get; set; }

        /// <summary>
        /// Unlike the dimension lists, the constructor does not create this list, so it stays null
        /// until assigned or read from data.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESMapping> Mappings { get; set; }

        /// <summary>
        /// The constructor sets all six background flags to false, and with EmitDefaultValue false
        /// only true values appear in serialized data.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerBeforeReadBackground { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerAfterReadBackground { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerAfterWriteBackground { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerBeforeWriteBackground { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerBeforeClearBackground { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerOnElementAddBackground { get; set; }

        //notification on success properties
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerBeforeReadNotifyOnSuccess { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerBeforeReadNotifyOnFailure { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerAfterReadNotifyOnSuccess { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerAfterReadNotifyOnFailure { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerAfterWriteNotifyOnSuccess { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerAfterWriteNotifyOnFailure { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerBeforeWriteNotifyOnSuccess { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerBeforeWriteNotifyOnFailure { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerBeforeClearNotifyOnSuccess { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerBeforeClearNotifyOnFailure { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerOnElementAddNotifyOnSuccess { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool TriggerOnElementAddNotifyOnFailure { get; set; }

        //trigger on event properties
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string TriggerBeforeRead { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string TriggerAfterRead { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string TriggerAfterWrite { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string TriggerBeforeWrite { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string TriggerBeforeClear { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string TriggerOnElementAdd { get; set; }

        /// <summary>
        /// Expects obj to be a non-null ESViewDefn: any other type makes the cast throw, and null
        /// makes the first property read throw. The test is one-way, since only the other view's
        /// dimensions are looked up here. If this view has title dims Year and Region and the other
        /// has only Year, a matching Year gives true, while calling it on the other view gives
        /// false because Region is missing there.
        /// </summary>
        public override bool Equals(object obj)
        {
            ESViewDefn esViewDefInServer = (ESViewDefn)obj;
            // Scalar settings are checked first, so a mismatch returns before any dimension
            // lookup.
            bool areEqual = this.SuppressZerosOnColumns == esViewDefInServer.SuppressZerosOnColumns
                && this.SuppressZerosOnRows == esViewDefInServer.SuppressZerosOnRows
                && this.RowLimit == esViewDefInServer.RowLimit;

            if (!areEqual)
                return areEqual;

            // compare title dims
            foreach (ESTitleDefn titleDim in esViewDefInServer.TitleDims)
            {
                // Dimensions are paired by cleaned, case-insensitive name rather than by list
                // position, and a name missing from this view makes the views unequal.
                ESTitleDefn titleDim2 = this.GetTitleDimensionByName(titleDim.Name);
                // The pairing is judged by the dimension type's own Equals, called on the other
                // view's entry with this view's entry as argument.
                if (titleDim2 == null || !titleDim.Equals(titleDim2))
                    return false;
            }

            // compare row dims
            foreach (ESRowDefn titleDim in esViewDefInServer.RowDims)
            {
                ESRowDefn titleDim2 = this.GetRowDimensionByName(titleDim.Name);
                if (titleDim2 == null || !titleDim.Equals(titleDim2))
                    return false;
            }

            // compare column dims
            foreach (ESColumnDefn titleDim in esViewDefInServer.ColumnDims)
            {
                ESColumnDefn titleDim2 = this.GetColumnDimensionByName(titleDim.Name);
                if (titleDim2 == null || !titleDim.Equals(titleDim2))
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Builds an identifier from the method name and a hash of the row limit and of each
        /// dimension's selection method and selected text. Because XOR is used, equal contributions
        /// cancel. Two title dims that both select by Member XOR the same enum value twice and
        /// leave no trace of it, and a row member listed twice drops out entirely. Calling this
        /// also rewrites MethodName through GetMethodName.
        /// </summary>
        public string GetInstanceId()
        {
            // XOR is order-independent. Each selection text is hashed with its dimension's name,
            // so two dimensions with the same member or MDX don't cancel each other out.
            int hash = 0;
            hash ^= RowLimit;
            // The whole combined string is lowercased, so case differences give the same hash:
            // Region:east and region:EAST match.
            int SelectionHash(ESDimensionDefn dim, string text) => (dim.Name + ":" + text).ToLower().GetHashCode();

            // title dims
            if (TitleDims != null)
            {
                foreach (ESTitleDefn dim in TitleDims)
                {
                    MemberSelectionMethod memSelMethod = MemberSelectionMethod.None;
                    // For title dims the returned string is not hashed; each branch below takes
                    // its own text, and any other method contributes only its enum value.
                    string id = dim.GetMemberSelectionMethod(out memSelMethod);

                    hash ^= (int)memSelMethod;

                    if (memSelMethod == MemberSelectionMethod.Library)
                    {
                        // Library selections are expanded to MDX first, so a library pick and an
                        // MDX pick with the same text differ only through the enum value.
                        id = dim.LibraryToMDX().ToLower();
                        hash ^= SelectionHash(dim, id);
                    }
                    else if (memSelMethod == MemberSelectionMethod.MDX)
                    {
                        id = dim.MDX.ToLower();
                        hash ^= SelectionHash(dim, id);
                    }
                    else if (memSelMethod == MemberSelectionMethod.Member)
                    {
                        // Only the first member counts, matching the single member ToMDX puts into
                        // the WHERE tuple; an empty or null list adds nothing beyond the enum
                        // value.
                        if (dim.Members != null && dim.Members.Count > 0)
                            hash ^= SelectionHash(dim, dim.Members[0]);
                    }
                }
            }

            // row dims
            if (RowDims != null)
            {
                foreach (ESRowDefn dim in RowDims)
                {
                    MemberSelectionMethod memSelMethod = MemberSelectionMethod.None;
                    string id = dim.GetMemberSelectionMethod(out memSelMethod);

                    hash ^= (int)memSelMethod;

                    if (memSelMethod == MemberSelectionMethod.Library)
                    {
                        id = dim.LibraryToMDX().ToLower();
                        hash ^= SelectionHash(dim, id);
                    }
                    else if (memSelMethod == MemberSelectionMethod.MDX)
                    {
                        id = dim.MDX.ToLower();
                        hash ^= SelectionHash(dim, id);
                    }
                    else if (memSelMethod == MemberSelectionMethod.Member)
                    {
                        if (dim.Members != null)
                        {
                            // Each non-empty row member is hashed on its own. Since XOR ignores
                            // order, members A,B and B,A yield the same id, while A,A cancels to
                            // nothing.
                            foreach (string member in dim.Members)
                            {
                                if (string.IsNullOrEmpty(member))
                                    continue;
                                hash ^= SelectionHash(dim, member);
                            }
                        }
                    }
                }
            }

            // column dims
            if (ColumnDims != null)
            {
                foreach (ESColumnDefn dim in ColumnDims)
                {
                    MemberSelectionMethod memSelMethod = MemberSelectionMethod.None;
                    string id = dim.GetMemberSelectionMethod(out memSelMethod);

                    hash ^= (int)memSelMethod;

                    if (memSelMethod == MemberSelectionMethod.Library)
                        id = dim.LibraryToMDX();

                    // Unlike title and row dims, column dims hash the id whatever the method is.
                    hash ^= SelectionHash(dim, id);
                }
            }

            // A negative hash has its minus sign turned into a 1, so -42 becomes 142 and the id
            // reads MethodName_142. If GetMethodName returns null, the id starts with the
            // underscore.
            return GetMethodName() + "_" + hash.ToString().Replace("-", "1");
        }

        public ESTitleDefn GetTitleDimensionByName(string dimName)
        {
            return GetDimensionByName(TitleDims, dimName);
        }

        public ESRowDefn GetRowDimensionByName(string dimName)
        {
            return GetDimensionByName(RowDims, dimName);
        }

        public ESColumnDefn GetColumnDimensionByName(string dimName)
        {
            return GetDimensionByName(ColumnDims, dimName);
        }

        /// <summary>
        /// List.Find returns the first entry whose cleaned, lowercased name equals the cleaned,
        /// lowercased argument, or null if none does. Dims must not be null: the constructor
        /// creates all three lists, but a view read from data without them has null lists.
        /// </summary>
        public T GetDimensionByName<T>(List<T> Dims, string name) where T : ESDimensionDefn
        {
            return Dims.Find(d => TextUtils.CleanName(d.Name).ToLower() == TextUtils.CleanName(name).ToLower());
        }

        /// <summary>
        /// Given a specific dimension name from cube api request, checks all dimension types and returns matching dimension name
        /// </summary>
        /// <param name="dimName"> Dimensions to search for by name </param>
        /// <returns> dimension matching specified name </returns>
        public ESDimensionDefn GetDimensionDefnByName(string dimName)
        {
            // The search order sets precedence, so a name used in the title list shadows the same
            // name in the row or column lists.
            ESDimensionDefn dim = GetTitleDimensionByName(dimName);
            if (dim == null)
            {
                dim = GetRowDimensionByName(dimName);
                if (dim == null)
                    dim = GetColumnDimensionByName(dimName);
            }
            return dim;
        }

        /// <summary>
        /// Appends and never clears, so calling it twice lists each found dimension twice. Names
        /// resolve through title, then row, then column, and names found nowhere are skipped. For
        /// example, Account, Period, Missing adds the Account and Period definitions in that order
        /// and ignores Missing. A null argument leaves CubeDimensions as it is.
        /// </summary>
        public void OrderCubeDimensions(List<string> dimNamesInOrder)
        {
            if (dimNamesInOrder == null)
                return;

            foreach (string dimName in dimNamesInOrder)
            {
                ESDimensionDefn dim = GetTitleDimensionByName(dimName);
                if (dim == null)
                    dim = GetRowDimensionByName(dimName);
                if (dim == null)
                    dim = GetColumnDimensionByName(dimName);
                if (dim != null)
                    CubeDimensions.Add(dim);
            }
        }

        public string[] GetMethodParams()
        {
            // A null list yields an empty array rather than null.
            if (CubeDimensions == null)
                return new string[0];

            // Each cube dimension is found again by name across all three lists and kept only when
            // its IncludeInWebMethod is set. That lookup must succeed, because a null result would
            // throw. Kept names are cleaned and returned in CubeDimensions order.
            return CubeDimensions
                // filter out any cube dim that is not to be included in the webmethod
                .Where(cubeDim => GetDimensionDefnByName(cubeDim.Name).IncludeInWebMethod)
                .Select(cubeDim => TextUtils.CleanName(cubeDim.Name)).ToArray();

        }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool SkipZeros { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool DrillToDetail { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool SkipRuleValues { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool SkipConsolidatedValues { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string ExtractViewColumnDim { get; set; }

        #region connect export settings
        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool IsConnectExtract { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string ConnectExtractLastRun { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string ConnectExtractFileName { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string ConnectExtractStatus { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public double ConnectExtractFileSize { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Schedule ExportSchedule { get; set; }
        #endregion

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string ExtractType { get; set; }

        /// <summary>
        /// Stores the cleaned name back into MethodName, so after one call it holds the cleaned
        /// form and later ViewName changes no longer matter. With MethodName empty it falls back to
        /// the cleaned ViewName. With both empty it returns MethodName unchanged, which is null or
        /// empty.
        /// </summary>
        public string GetMethodName()
        {
            if (!String.IsNullOrEmpty(MethodName))
                MethodName = TextUtils.CleanName(MethodName);
            else
            {
                if (!String.IsNullOrEmpty(ViewName))
                    MethodName = TextUtils.CleanName(ViewName);
            }

            return MethodName;
        }

        /// <summary>
        /// Builds select {rows} on rows, {columns} on columns from [CubeName], plus a WHERE tuple
        /// with one member per title dim. Each axis dimension contributes, in order of priority,
        /// its own MDX text, then its subset as [Name].[Subset], then a braced set of its members.
        /// Dimensions on one axis are joined with * so the axis is their cross product. RowDims and
        /// ColumnDims must not be null; TitleDims may be.
        /// </summary>
        public override string ToMDX()
        {
            StringBuilder mdx = new StringBuilder("select {");

            // This is a 1-based position, so a separator is written after every dimension except
            // the last.
            int itemCount = 1;
            foreach (ESRowDefn item in RowDims)
            {
                if (!String.IsNullOrEmpty(item.MDX))
                    mdx.Append(item.MDX);
                else if (!String.IsNullOrEmpty(item.Subset))
                    mdx.Append("[" + item.Name + "].[" + item.Subset + "]");
                else if (item.Members != null)
                {
                    if (item.Members.Count > 0)
                    {
                        mdx.Append("{");
                        // memCount counts only non-empty members, yet the comma test compares it
                        // with the full count, so trailing empty members leave a comma that is
                        // trimmed below.
                        int memCount = 1;
                        foreach (string mem in item.Members)
                        {
                            if (String.IsNullOrEmpty(mem))
                                continue;
                            mdx.Append("[" + item.Name + "].[" + mem + "]");
                            if (memCount < item.Members.Count)
                                mdx.Append(",");
                            memCount++;
                        }
                        // Trims that comma: members A, empty, empty give {[D].[A], which becomes
                        // {[D].[A]}. If every member is empty, the set is written as {}.
                        if (mdx[mdx.Length - 1] == ',')
                            mdx.Length--;
                        mdx.Append("}");
                    }
                        
                }
                // Two row dims with one member each give {[Year].[Y1]} * {[Account].[Sales]}.
                if (itemCount < RowDims.Count)
                    mdx.Append(" * ");

                itemCount++;
            }
            mdx.Append("} on rows, ");

            mdx.Append("{");
            itemCount = 1;
            foreach (ESColumnDefn item in ColumnDims)
            {
                if (!String.IsNullOrEmpty(item.MDX))
                    mdx.Append(item.MDX);
                else if (!String.IsNullOrEmpty(item.Subset))
                    mdx.Append("[" + item.Name + "].[" + item.Subset + "]");
                else if (item.Members != null)
                {
                    if (item.Members.Count > 0)
                    {
                        mdx.Append("{");
                        int memCount = 1;
                        foreach (string mem in item.Members)
                        {
                            if (String.IsNullOrEmpty(mem))
                                continue;
                            mdx.Append("[" + item.Name + "].[" + mem + "]");
                            if (memCount < item.Members.Count)
                                mdx.Append(",");
                            memCount++;
                        }
                        if (mdx[mdx.Length - 1] == ',')
                            mdx.Length--;
                        mdx.Append("}");
                    }
                        
                }

                if (itemCount < ColumnDims.Count)
                    mdx.Append(" * ");

                itemCount++;
            }
            mdx.Append("} on columns");

            mdx.Append(" from ["+CubeName+"]");

            if (TitleDims != null)
            {
                if (TitleDims.Count > 0)
                {
                    // Each title dim adds only its first member, and the comma after it depends on
                    // list position, not on whether later dims add anything.
                    mdx.Append(" WHERE (");
                    int memCount = 1;
                    foreach (ESTitleDefn item in TitleDims)
                    {
                        if (item.Members != null)
                        {
                            if (item.Members.Count > 0)
                            {
                                mdx.Append("[" + item.Name + "].[" + item.Members[0] + "]");
                                if (memCount < TitleDims.Count)
                                    mdx.Append(",");
                            }   
                        }
                        memCount++;
                    }

                    // Removes a comma left when the last title dims had no members. For example,
                    // Version with Actual followed by Region with none gives WHERE
                    // ([Version].[Actual], which becomes WHERE ([Version].[Actual]).
                    if (mdx.ToString().EndsWith(","))
                        mdx.Remove(mdx.Length - 1, 1);

                    // If no title dim had members, the open WHERE clause is removed entirely
                    // instead of being closed, so the query ends at the cube name.
                    if (mdx.ToString().EndsWith(" WHERE ("))
                        mdx.Length -= " WHERE (".Length;
                    else
                        mdx.Append(")");
                }
            }

            return mdx.ToString();
        }
    }
}
