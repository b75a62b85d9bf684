/*
 * Reads, builds, saves, deletes and writes back cube views over the server's OData API.
 * GetViewDefn reads a stored native view into an ESViewDefn, FillAxisDefn fills each of its
 * dimensions, and CreateView saves one back using AxisEntry. GetView turns a definition into an
 * MDX query with ViewQuery, runs it, and maps the axes' tuples and the cells' ordinals onto rows
 * and columns. In GetView, membersOf fills a per-definition cache of flat GetSubset results, and
 * ViewQuery, the column templates, RowTemplate and the row loop all read members from that cache.
 * Because of this, the query must be built before any member is looked up. WriteView goes the
 * other way, posting one update per cell with a tuple naming a member of every cube dimension.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ESObjects;
using Newtonsoft.Json.Linq;
using RenneNia;

namespace EvviTix.ES
{
    public partial class TM1ODataNet
    {
        /// <summary>
        /// Asks only for each axis tuple's member names and types and for each cell's ordinal,
        /// value, formatted value and consolidated flag, which is what GetView reads.
        /// </summary>
        private const string CellsetExpand = "$expand=Axes($expand=Tuples($expand=Members($select=Name,Type))),Cells($select=Ordinal,Value,FormattedValue,Consolidated)";

        private static string ViewsPath(string cubeName, bool isPrivate)
        {
            return "Cubes" + Key(cubeName) + (isPrivate ? "/PrivateViews" : "/Views");
        }

        /// <summary>
        /// The definition of a view on the server: each axis's dimensions with their subset,
        /// expression or elements; titles with their selected element. With a
        /// largeSubsetThreshold above 0 a longer member list is cut there and the dimension
        /// keeps the view's subset.
        /// </summary>
        public ESViewDefn GetViewDefn(string cubeName, string viewName, int largeSubsetThreshold, bool isPrivate)
        {
            // One request brings the titles with their selected element, and every axis entry with
            // its subset, hierarchy and elements.
            JToken view = Get(ViewsPath(cubeName, isPrivate) + Key(viewName) + "?$expand=Titles($expand=Subset($expand=Hierarchy,Elements),Selected),Rows($expand=Subset($expand=Hierarchy,Elements)),Columns($expand=Subset($expand=Hierarchy,Elements))");
            var defn = new ESViewDefn { CubeName = cubeName, ViewName = (string)view["Name"] };
            // A view holding MDX returns with only its name and MDX; none of its axes or
            // suppression flags are read.
            if (view["MDX"] != null)
            {
                defn.MDX = (string)view["MDX"];
                return defn;
            }
            defn.SuppressZerosOnRows = (bool?)view["SuppressEmptyRows"] ?? false;
            defn.SuppressZerosOnColumns = (bool?)view["SuppressEmptyColumns"] ?? false;
            foreach (JToken title in view["Titles"] as JArray ?? new JArray())
            {
                var dim = new ESTitleDefn();
                // A threshold of 0 means a title's member list is never cut.
                FillAxisDefn(dim, title, 0);
                string selected = (string)title["Selected"]?["Name"];
                if (!String.IsNullOrEmpty(selected))
                    dim.Members = new ESDimensionMemberList(new[] { selected }.Concat(dim.Members.Where(m => CompareStrings(m, selected) != 0)));
                defn.TitleDims.Add(dim);
            }
            foreach (JToken row in view["Rows"] as JArray ?? new JArray())
            {
                var dim = new ESRowDefn();
                FillAxisDefn(dim, row, largeSubsetThreshold);
                defn.RowDims.Add(dim);
            }
            foreach (JToken column in view["Columns"] as JArray ?? new JArray())
            {
                var dim = new ESColumnDefn();
                FillAxisDefn(dim, column, largeSubsetThreshold);
                defn.ColumnDims.Add(dim);
            }
            // CubeDimensions lists titles first, then rows, then columns.
            foreach (ESDimensionDefn dim in defn.TitleDims.Cast<ESDimensionDefn>().Concat(defn.RowDims).Concat(defn.ColumnDims))
                defn.CubeDimensions.Add(dim);
            return defn;
        }

        private static void FillAxisDefn(ESDimensionDefn dim, JToken axisEntry, int largeSubsetThreshold)
        {
            JToken subset = axisEntry["Subset"];
            // The dimension's name is preferred; the hierarchy's name is used when no dimension is
            // expanded.
            dim.Name = (string)subset?["Hierarchy"]?["Dimension"]?["Name"] ?? (string)subset?["Hierarchy"]?["Name"];
            var elements = (subset?["Elements"] as JArray ?? new JArray()).Select(e => (string)e["Name"]).ToList();
            // A named subset wins over an expression; an unnamed subset without an expression sets
            // neither and leaves the dimension defined by its element list alone.
            if (!String.IsNullOrEmpty((string)subset?["Name"]))
                dim.Subset = (string)subset["Name"];
            else if (!String.IsNullOrEmpty((string)subset?["Expression"]))
                dim.MDX = (string)subset["Expression"];
            // With a threshold of 100 and 250 elements, 100 names are kept, MemberCount records
            // 250, and both flags mark the dimension as cut.
            if (largeSubsetThreshold > 0 && elements.Count > largeSubsetThreshold)
            {
                dim.IsAboveThreshold = true;
                dim.UseOriginalViewSubset = true;
                dim.MemberCount = elements.Count;
                elements = elements.Take(largeSubsetThreshold).ToList();
            }
            dim.Members = new ESDimensionMemberList(elements);
        }

        /// <summary>
        /// The MDX query of a view definition: rows and columns crossjoined from each
        /// dimension's selection, titles in the WHERE clause, NON EMPTY where zeros are
        /// suppressed.
        /// </summary>
        protected string ViewQuery(ESViewDefn defn, Func<ESDimensionDefn, List<string>> membersOf)
        {
            // Each dimension's members become one set, and sets on the same axis are crossjoined,
            // e.g. "{[A].[x],[A].[y]} * {[B].[z]}"; an axis without dimensions gives "{}".
            Func<IEnumerable<ESDimensionDefn>, string> axis = dims =>
            {
                var sets = dims.Select(d => "{" + String.Join(",", membersOf(d).Select(m => MemberRef(d.Name, m))) + "}").ToList();
                return sets.Count == 0 ? "{}" : String.Join(" * ", sets);
            };
            // The columns axis is always written, while the rows axis appears only when there are
            // row dimensions.
            string query = "SELECT " + (defn.SuppressZerosOnColumns ? "NON EMPTY " : "") + axis(defn.ColumnDims) + " ON COLUMNS";
            if (defn.RowDims.Count > 0)
                query += ", " + (defn.SuppressZerosOnRows ? "NON EMPTY " : "") + axis(defn.RowDims) + " ON ROWS";
            query += " FROM [" + defn.CubeName.Replace("]", "]]") + "]";
            // Title dimensions whose selection is empty are left out of the WHERE tuple; each of
            // the others slices on its first member.
            var titles = defn.TitleDims.Select(t => new { t.Name, Members = membersOf(t) }).Where(t => t.Members.Count > 0).ToList();
            if (titles.Count > 0)
                query += " WHERE (" + String.Join(",", titles.Select(t => MemberRef(t.Name, t.Members[0]))) + ")";
            return query;
        }

        /// <summary>
        /// Reads a view definition's cells into an ESView: a row per row tuple with its
        /// dimensions' members (named by alias, with the attributes and lineage asked for) and
        /// a column per column tuple. A definition with only its MDX runs that query.
        /// onObjectCreated, when given, receives the view (its titles and row template) first,
        /// then the rows instead of the view's row set, as the native route hands them on.
        /// </summary>
        public ESView GetView(ESViewDefn viewDefn, Action<ESBase> onObjectCreated)
        {
            // The stored MDX is run only when the definition has no row or column dimensions to
            // build a query from.
            bool mdxOnly = !String.IsNullOrEmpty(viewDefn.MDX) && viewDefn.RowDims.Count == 0 && viewDefn.ColumnDims.Count == 0;
            var subsets = new Dictionary<ESDimensionDefn, Dictionary<string, ESMember>>();
            // Evaluates each dimension once and caches the members by ID, first occurrence
            // winning. The clone keeps the caller's definition unchanged. BreakHierarchy keeps
            // every selected member at the top level of Members, so nested children aren't lost.
            // Later lookups by tuple name depend on finding every member there.
            Func<ESDimensionDefn, List<string>> membersOf = d =>
            {
                Dictionary<string, ESMember> members;
                if (!subsets.TryGetValue(d, out members))
                {
                    ESDimensionDefn flat = d.Clone();
                    flat.BreakHierarchy = true;
                    members = new Dictionary<string, ESMember>(StringComparer.OrdinalIgnoreCase);
                    foreach (ESMember m in GetSubset(flat).Members)
                        if (!members.ContainsKey(m.ID))
                            members[m.ID] = m;
                    subsets[d] = members;
                }
                return members.Keys.ToList();
            };

            // Building the query through ViewQuery fills the subsets cache as a side effect;
            // without it the lookups further down would find no entry for row and column
            // dimensions.
            JToken cellset = Post("ExecuteMDX?" + CellsetExpand, new JObject { ["MDX"] = mdxOnly ? viewDefn.MDX : ViewQuery(viewDefn, membersOf) });
            var axes = (cellset["Axes"] as JArray ?? new JArray()).ToList();
            if (mdxOnly)
            {
                // A view defined by its MDX alone takes its dimensions and members from the axes.
                viewDefn = viewDefn.Clone();
                // Only axis 0 (columns) and axis 1 (rows) are mapped. Each hierarchy on an axis
                // becomes a dimension whose members are the distinct names at that hierarchy's
                // position in the tuples, without attributes or lineage.
                for (int a = 0; a < Math.Min(axes.Count, 2); a++)
                    foreach (var hierarchy in (axes[a]["Hierarchies"] as JArray ?? new JArray()).Select((h, i) => new { Name = (string)h["Name"], Index = i }))
                    {
                        ESDimensionDefn dim = a == 0 ? (ESDimensionDefn)new ESColumnDefn { Name = hierarchy.Name } : new ESRowDefn { Name = hierarchy.Name };
                        if (a == 0) viewDefn.ColumnDims.Add((ESColumnDefn)dim); else viewDefn.RowDims.Add((ESRowDefn)dim);
                        subsets[dim] = TupleNames(axes[a]).Select(t => t[hierarchy.Index]).Distinct(StringComparer.OrdinalIgnoreCase)
                            .ToDictionary(n => n, n => new ESMember { ID = n, Name = n, DimName = hierarchy.Name }, StringComparer.OrdinalIgnoreCase);
                    }
            }
            var columns = TupleNames(axes.Count > 0 ? axes[0] : null);
            // Without a row axis there is one empty row tuple, so the cells still come out as a
            // single row of columns.
            var rows = axes.Count > 1 ? TupleNames(axes[1]) : new List<string[]> { new string[0] };
            // Cells are keyed by ordinal; an ordinal with no cell gives a column with a null value
            // and formatted value.
            var cells = (cellset["Cells"] as JArray ?? new JArray()).ToDictionary(c => (int)c["Ordinal"]);

            var view = new ESView
            {
                CubeName = viewDefn.CubeName,
                ViewName = String.IsNullOrEmpty(viewDefn.MethodName) ? viewDefn.ViewName : viewDefn.MethodName,
                SandboxName = viewDefn.EnableSandboxes ? viewDefn.SandboxName : null,
                SpreadConsolidations = viewDefn.SpreadConsolidations,
                RowSet = new ESRowSet { Rows = new List<ESRow>(), ColDims = String.Join("|", viewDefn.ColumnDims.Select(d => d.Name)) }
            };
            foreach (ESTitleDefn title in viewDefn.TitleDims)
            {
                List<string> ids = membersOf(title);
                // A title's member is the first of its selection, or null when the selection is
                // empty.
                ESMember member = ids.Count > 0 ? subsets[title][ids[0]] : null;
                view.TitleDimensions.Add(new ESDimension(member) { DimName = title.Name });
            }

            // A column tuple's first member makes the column, and each further member's ID and
            // name is appended after "_": tuple [Jan, Actual] gives ID "Jan_Actual". SplitColumnId
            // takes this apart again in WriteView. A tuple without members gives an empty
            // ESColumn.
            var columnTemplates = columns.Select(tuple =>
            {
                ESColumn column = null;
                for (int d = 0; d < tuple.Length; d++)
                {
                    ESMember member = subsets[viewDefn.ColumnDims[d]][tuple[d]];
                    if (column == null)
                        column = new ESColumn(member);
                    else
                    {
                        column.ID += "_" + member.ID;
                        column.Name += "_" + member.Name;
                    }
                }
                return column ?? new ESColumn();
            }).ToList();

            // The row template is set before the view goes to onObjectCreated, so the receiver
            // gets it with the view.
            view.RowTemplate = RowTemplate(viewDefn, subsets, membersOf, columnTemplates);
            if (onObjectCreated != null)
                onObjectCreated(view);
            // RowLimit of 0 or less means no limit; the limit is checked against the rows held in
            // the row set.
            int limit = viewDefn.RowLimit > 0 ? viewDefn.RowLimit : int.MaxValue;
            for (int r = 0; r < rows.Count && view.RowSet.Rows.Count < limit; r++)
            {
                var row = new ESRow { RefParent = view };
                for (int d = 0; d < rows[r].Length; d++)
                {
                    ESRowDefn rowDefn = viewDefn.RowDims[d];
                    ESMember member = subsets[rowDefn][rows[r][d]];
                    row.RowDimensions.Add(new ESRowDimension
                    {
                        DimName = rowDefn.Name,
                        ID = member.ID,
                        Name = member.Name,
                        ParentID = member.ParentId,
                        Attributes = member.Attributes,
                        Hierarchy = member.Hierarchy,
                        MemberHandlingMethod = rowDefn.MemberHandlingMethod,
                        AutoInsertMethod = rowDefn.AutoInsertMethod,
                        AutoNumberFormat = rowDefn.AutoNumberFormat
                    });
                }
                for (int c = 0; c < columnTemplates.Count; c++)
                {
                    JToken cell;
                    // Ordinals run row by row: with 3 columns, row 1 and column 2 read ordinal 1 *
                    // 3 + 2 = 5.
                    cells.TryGetValue(r * columnTemplates.Count + c, out cell);
                    JToken value = cell?["Value"];
                    bool isString = value != null && value.Type == JTokenType.String;
                    row.Columns.Add(new ESColumn
                    {
                        ID = columnTemplates[c].ID,
                        Name = columnTemplates[c].Name,
                        Value = value == null || value.Type == JTokenType.Null ? null : isString ? (object)(string)value : (decimal)(double)value,
                        FormattedValue = (string)cell?["FormattedValue"],
                        DataType = isString ? FormattedType.String : columnTemplates[c].DataType,
                        SourceDataType = isString ? ESDataType.String : columnTemplates[c].SourceDataType
                    });
                }
                // Rows handed to onObjectCreated aren't kept in the view's row set.
                if (onObjectCreated != null)
                    onObjectCreated(row);
                else
                    view.RowSet.Rows.Add(row);
            }
            view.RowSet.RowCount = view.RowSet.Rows.Count;
            // TotalRowCount counts every row tuple, including those past the limit or handed to
            // the callback.
            view.RowSet.TotalRowCount = rows.Count;
            return view;
        }

        private static List<string[]> TupleNames(JToken axis)
        {
            // Gives each tuple's member names in hierarchy order; a null axis or one without
            // tuples gives an empty list.
            return (axis?["Tuples"] as JArray ?? new JArray())
                .Select(t => (t["Members"] as JArray ?? new JArray()).Select(m => (string)m["Name"]).ToArray()).ToList();
        }

        /// <summary>
        /// An empty row of the view's shape: the first members with blank attribute values,
        /// and "" or 0 in each column.
        /// </summary>
        private static ESRow RowTemplate(ESViewDefn viewDefn, Dictionary<ESDimensionDefn, Dictionary<string, ESMember>> subsets,
            Func<ESDimensionDefn, List<string>> membersOf, List<ESColumn> columns)
        {
            // Each row dimension takes its first selected member (an empty ESMember when none),
            // and attribute values are blanked to 0 for Numeric and "" otherwise. Each column gets
            // "" when its source type is String, or 0.0 otherwise.
            var row = new ESRow();
            foreach (ESRowDefn rowDefn in viewDefn.RowDims)
            {
                List<string> ids = membersOf(rowDefn);
                ESMember first = ids.Count > 0 ? subsets[rowDefn][ids[0]] : new ESMember();
                var dim = new ESRowDimension { DimName = rowDefn.Name, ID = first.ID, Name = first.Name, ParentID = first.ParentId };
                if (first.Attributes != null)
                    dim.Attributes = first.Attributes.Select(a => new ESAttribute { Name = a.Name, DataType = a.DataType, Value = a.DataType == ESAttributeType.Numeric ? (object)0 : "" }).ToList();
                row.RowDimensions.Add(dim);
            }
            foreach (ESColumn column in columns)
                row.Columns.Add(new ESColumn { ID = column.ID, Name = column.Name, DataType = column.DataType, SourceDataType = column.SourceDataType, Value = column.SourceDataType == ESDataType.String ? (object)"" : 0.0 });
            return row;
        }

        private static JObject AxisEntry(ESDimensionDefn dim, bool title)
        {
            // A named subset is bound by reference to the public subsets of the hierarchy.
            // Otherwise an inline subset carries the expression, bindings to the listed elements,
            // or an expression selecting every member.
            var subset = new JObject { ["Hierarchy@odata.bind"] = HierarchyPath(dim.Name) };
            var entry = new JObject();
            if (!String.IsNullOrEmpty(dim.Subset))
                entry["Subset@odata.bind"] = HierarchyPath(dim.Name) + "/Subsets" + Key(dim.Subset);
            else
            {
                if (!String.IsNullOrEmpty(dim.MDX))
                    subset["Expression"] = dim.MDX;
                else if (dim.Members != null && dim.Members.Count > 0)
                    subset["Elements@odata.bind"] = new JArray(dim.Members.Where(m => !String.IsNullOrEmpty(m)).Select(m => HierarchyPath(dim.Name) + "/Elements" + Key(m)));
                else
                    subset["Expression"] = "{TM1SubsetAll([" + dim.Name.Replace("]", "]]") + "])}";
                entry["Subset"] = subset;
            }
            // A title selects its first member, also when it uses a named subset.
            if (title && dim.Members != null && dim.Members.Count > 0)
                entry["Selected@odata.bind"] = HierarchyPath(dim.Name) + "/Elements" + Key(dim.Members[0]);
            return entry;
        }

        /// <summary>
        /// Saves a view definition on the server under its view name (replacing one there).
        /// </summary>
        public void CreateView(ESViewDefn viewDefn, bool isPrivate)
        {
            var view = new JObject
            {
                ["@odata.type"] = "ibm.tm1.api.v1.NativeView",
                ["Name"] = viewDefn.ViewName,
                ["Titles"] = new JArray(viewDefn.TitleDims.Select(d => AxisEntry(d, true))),
                ["Rows"] = new JArray(viewDefn.RowDims.Select(d => AxisEntry(d, false))),
                ["Columns"] = new JArray(viewDefn.ColumnDims.Select(d => AxisEntry(d, false))),
                ["SuppressEmptyRows"] = viewDefn.SuppressZerosOnRows,
                ["SuppressEmptyColumns"] = viewDefn.SuppressZerosOnColumns
            };
            // A stored view of the same name is deleted first, so the post creates the view anew
            // with this definition.
            if (Exists(ViewsPath(viewDefn.CubeName, isPrivate) + Key(viewDefn.ViewName) + "?$select=Name"))
                Delete(ViewsPath(viewDefn.CubeName, isPrivate) + Key(viewDefn.ViewName));
            Post(ViewsPath(viewDefn.CubeName, isPrivate), view);
        }

        public void DeleteView(string cubeName, string viewName)
        {
            // The private view is deleted when one exists; otherwise the public one is deleted
            // without first checking that it exists.
            if (Exists(ViewsPath(cubeName, true) + Key(viewName) + "?$select=Name"))
                Delete(ViewsPath(cubeName, true) + Key(viewName));
            else
                Delete(ViewsPath(cubeName, false) + Key(viewName));
        }

        /// <summary>
        /// Writes a view's rows back to its cube: each column's value into the cell of the
        /// titles, the row's members and the column's members. A definition marked Clear clears
        /// the view's cells instead; ClearBeforeWriteback clears them first.
        /// </summary>
        public void WriteView(ESView view, ESViewDefn viewDefn, int versionMajor, int versionMinor)
        {
            string cubeName = viewDefn?.CubeName ?? view.CubeName;
            if (viewDefn != null && (viewDefn.Clear || viewDefn.ClearBeforeWriteback))
            {
                // The cleared cells are those of a query built from SelectionMembers, evaluated
                // afresh. Clear stops after clearing, while ClearBeforeWriteback goes on to write.
                Post("Cubes" + Key(cubeName) + "/tm1.Clear", new JObject { ["MDX"] = ViewQuery(viewDefn, d => SelectionMembers(d)) });
                if (viewDefn.Clear)
                    return;
            }
            // Every update tuple names one element per cube dimension, in the cube's dimension
            // order.
            List<string> cubeDims = TM1CubeDimensions(cubeName).Select(d => d.Name).ToList();
            var fixedMembers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The view's titles come first; the definition's titles fill in only dimensions still
            // missing, with their first member.
            foreach (ESDimension title in view.TitleDimensions ?? new List<ESDimension>())
                if (!String.IsNullOrEmpty(title.ID))
                    fixedMembers[title.DimName] = title.ID;
            if (viewDefn != null)
                foreach (ESTitleDefn title in viewDefn.TitleDims)
                    if (!fixedMembers.ContainsKey(title.Name) && title.Members != null && title.Members.Count > 0)
                        fixedMembers[title.Name] = title.Members[0];
            // Without a definition the column dimensions come from ColDims, joined with "|" in
            // GetView; an empty ColDims gives one dimension named "".
            List<string> columnDims = viewDefn != null ? viewDefn.ColumnDims.Select(d => d.Name).ToList() : (view.RowSet.ColDims ?? "").Split('|').ToList();

            foreach (ESRow row in view.RowSet?.Rows ?? new List<ESRow>())
            {
                if (!row.IsValidForWriteback(viewDefn))
                    continue;
                // Each row starts from a fresh copy of the title members, so one row's members
                // can't carry into the next row.
                var members = new Dictionary<string, string>(fixedMembers, StringComparer.OrdinalIgnoreCase);
                foreach (ESRowDimension dim in row.RowDimensions)
                    members[dim.DimName] = dim.ID;
                foreach (ESColumn column in row.Columns)
                {
                    // A cell is skipped only when WriteUpdatesOnly is set, IgnoreIsUpdated isn't,
                    // and neither the cell nor its row is marked updated; an updated row writes
                    // all of its columns.
                    if (viewDefn != null && viewDefn.WriteUpdatesOnly && !viewDefn.IgnoreIsUpdated && !column.IsUpdated && !row.IsUpdated)
                        continue;
                    string[] ids = SplitColumnId(column.ID, columnDims.Count);
                    for (int d = 0; d < columnDims.Count; d++)
                        members[columnDims[d]] = ids[d];
                    var tuple = new JArray();
                    foreach (string dim in cubeDims)
                    {
                        string member;
                        if (!members.TryGetValue(dim, out member))
                            throw new InvalidOperationException("No member of dimension [" + dim + "] to write cube [" + cubeName + "] with.");
                        tuple.Add(HierarchyPath(dim) + "/Elements" + Key(member));
                    }
                    object value = column.Value;
                    // Each cell is posted on its own; the value is written as an invariant-culture
                    // string, and null as "".
                    Post("Cubes" + Key(cubeName) + "/tm1.Update", new JObject
                    {
                        ["Cells"] = new JArray(new JObject { ["Tuple@odata.bind"] = tuple }),
                        ["Value"] = value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture)
                    });
                }
            }
        }

        private static string[] SplitColumnId(string id, int count)
        {
            // One or no column dimension keeps the whole ID, underscores included. When the parts
            // match the count they are returned as they are. Extra underscores are kept in the
            // first member: "A_B_C_D" with 3 dimensions gives extra 1 and so ["A_B", "C", "D"].
            string[] parts = (id ?? "").Split('_');
            if (count <= 1 || parts.Length == count)
                return count <= 1 ? new[] { id } : parts;
            var result = new string[count];
            int extra = parts.Length - count;
            result[0] = String.Join("_", parts.Take(extra + 1));
            for (int i = 1; i < count; i++)
                result[i] = parts[extra + i];
            return result;
        }

        /// <summary>The members of a dimension definition's selection.</summary>
        protected List<string> SelectionMembers(ESDimensionDefn defn)
        {
            // Evaluates the selection directly each time and returns names in set order, with
            // duplicates kept and nothing cached.
            return EvaluateSet(SelectionMdx(defn.Name, defn)).Select(m => (string)m["Name"]).ToList();
        }
    }
}
