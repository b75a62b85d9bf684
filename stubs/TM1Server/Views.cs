// Stand-in for a TM1 server: views, cellsets, and the application and blob files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace TM1Server
{
    public partial class Server
    {
        public class CellTuple
        {
            public string[] Elements;
            public int Ordinal;
        }

        // ------------------------------------------------------------------ views

        private JObject AxisEntryJson(ViewAxisEntry entry, bool title)
        {
            Dimension dim = DimensionOf(entry.Dimension);
            var subset = new JObject
            {
                ["Name"] = entry.Subset ?? "",
                ["Expression"] = entry.Expression,
                ["Hierarchy"] = new JObject { ["Name"] = dim.Name, ["Dimension"] = Named(dim.Name) }
            };
            List<string> elements = entry.Elements != null && entry.Elements.Count > 0 ? entry.Elements
                : entry.Subset != null || entry.Expression != null ? AxisEntrySet(entry).Select(t => t[0].Element.Name).ToList()
                : title ? new List<string>() : dim.Hierarchized().Select(e => e.Name).ToList();
            subset["Elements"] = new JArray(elements.Select(e => Named(e)));
            var json = new JObject { ["Subset"] = subset };
            if (title)
                json["Selected"] = Named(entry.Element ?? elements.FirstOrDefault() ?? dim.Hierarchized().First().Name);
            return json;
        }

        private JObject ViewJson(Cube cube, View view)
        {
            if (!String.IsNullOrEmpty(view.MDX))
                return new JObject { ["@odata.type"] = "#ibm.tm1.api.v1.MDXView", ["Name"] = view.Name, ["MDX"] = view.MDX };
            return new JObject
            {
                ["@odata.type"] = "#ibm.tm1.api.v1.NativeView",
                ["Name"] = view.Name,
                ["Titles"] = new JArray(view.Titles.Select(t => AxisEntryJson(t, true))),
                ["Rows"] = new JArray(view.Rows.Select(t => AxisEntryJson(t, false))),
                ["Columns"] = new JArray(view.Columns.Select(t => AxisEntryJson(t, false))),
                ["SuppressEmptyRows"] = view.SuppressEmptyRows,
                ["SuppressEmptyColumns"] = view.SuppressEmptyColumns
            };
        }

        private List<Member[]> AxisEntrySet(ViewAxisEntry entry)
        {
            Dimension dim = DimensionOf(entry.Dimension);
            var mdx = new Mdx(_model, dim);
            if (!String.IsNullOrEmpty(entry.Expression))
                return mdx.EvaluateSet(entry.Expression);
            if (!String.IsNullOrEmpty(entry.Subset))
                return mdx.SubsetSet(dim, dim.Subset(entry.Subset, false) ?? dim.Subset(entry.Subset, true) ?? throw NotFound("Subset", entry.Subset));
            if (entry.Elements != null && entry.Elements.Count > 0)
                return entry.Elements.Select(e => new[] { new Member(dim, dim.Element(e) ?? throw NotFound("Element", e)) }).ToList();
            return mdx.Members(dim);
        }

        private ViewAxisEntry ParseAxisEntry(JObject json)
        {
            var entry = new ViewAxisEntry();
            if (json["Subset@odata.bind"] != null)
            {
                List<Segment> path = ParsePath((string)json["Subset@odata.bind"]);
                entry.Dimension = path[0].Key;
                entry.Subset = path.Last().Key;
            }
            else
            {
                var subset = (JObject)json["Subset"];
                entry.Dimension = subset["Hierarchy@odata.bind"] != null ? ParsePath((string)subset["Hierarchy@odata.bind"])[0].Key
                    : (string)subset["Hierarchy"]?["Dimension"]?["Name"] ?? (string)subset["Hierarchy"]?["Name"];
                if (!String.IsNullOrEmpty((string)subset["Name"]))
                    entry.Subset = (string)subset["Name"];
                else if (!String.IsNullOrEmpty((string)subset["Expression"]))
                    entry.Expression = (string)subset["Expression"];
                else
                    entry.Elements = NameList(subset, "Elements") ?? new List<string>();
            }
            if (json["Selected@odata.bind"] != null)
                entry.Element = BoundName(json["Selected@odata.bind"]);
            else if (json["Selected"] != null)
                entry.Element = (string)json["Selected"]["Name"];
            DimensionOf(entry.Dimension);
            return entry;
        }

        private object CubeViews(string method, Cube cube, List<Segment> s, JToken body, bool isPrivate)
        {
            List<View> list = isPrivate ? cube.PrivateViews : cube.Views;
            if (s[0].Key == null)
            {
                if (method == "POST")
                {
                    string name = (string)body["Name"];
                    list.RemoveAll(v => Model.Same(v.Name, name));
                    var view = new View { Name = name, MDX = (string)body["MDX"] };
                    if (view.MDX == null)
                    {
                        view.Titles = (body["Titles"] as JArray ?? new JArray()).Cast<JObject>().Select(ParseAxisEntry).ToList();
                        view.Rows = (body["Rows"] as JArray ?? new JArray()).Cast<JObject>().Select(ParseAxisEntry).ToList();
                        view.Columns = (body["Columns"] as JArray ?? new JArray()).Cast<JObject>().Select(ParseAxisEntry).ToList();
                        view.SuppressEmptyRows = (bool?)body["SuppressEmptyRows"] ?? false;
                        view.SuppressEmptyColumns = (bool?)body["SuppressEmptyColumns"] ?? false;
                    }
                    else
                        new Mdx(_model).EvaluateQuery(view.MDX);
                    list.Add(view);
                    return ViewJson(cube, view);
                }
                return List(list.Select(v => ViewJson(cube, v)));
            }
            View found = cube.View(s[0].Key, isPrivate) ?? throw NotFound("View", s[0].Key);
            if (s.Count == 1)
            {
                if (method == "DELETE") { list.Remove(found); return null; }
                return ViewJson(cube, found);
            }
            if (s[1].Name == "tm1.Execute" || s[1].Name == "tm1.ExecuteMDX")
                return CellsetResult(ViewToMdx(cube, found));
            throw new HttpError(404, "Resource not found: " + s[1].Name);
        }

        private string ViewToMdx(Cube cube, View view)
        {
            if (!String.IsNullOrEmpty(view.MDX))
                return view.MDX;
            Func<List<ViewAxisEntry>, string> axis = entries => entries.Count == 0 ? "{}" : String.Join(" * ",
                entries.Select(e => "{" + String.Join(",", AxisEntrySet(e).Select(t => t[0].ToString())) + "}"));
            var sb = new StringBuilder("SELECT ");
            sb.Append(view.SuppressEmptyColumns ? "NON EMPTY " : "").Append(axis(view.Columns)).Append(" ON COLUMNS");
            if (view.Rows.Count > 0)
                sb.Append(", ").Append(view.SuppressEmptyRows ? "NON EMPTY " : "").Append(axis(view.Rows)).Append(" ON ROWS");
            sb.Append(" FROM [").Append(cube.Name).Append("]");
            if (view.Titles.Count > 0)
                sb.Append(" WHERE (").Append(String.Join(",", view.Titles.Select(t =>
                    "[" + t.Dimension + "].[" + (t.Element ?? AxisEntrySet(t).First()[0].Element.Name) + "]"))).Append(")");
            return sb.ToString();
        }

        // ------------------------------------------------------------------ cellsets

        private List<CellTuple> CellTuples(Cube cube, MdxQuery query)
        {
            List<Member[]> columns = query.Axes.Count > 0 ? query.Axes[0] : new List<Member[]> { new Member[0] };
            List<Member[]> rows = query.Axes.Count > 1 ? query.Axes[1] : new List<Member[]> { new Member[0] };
            var result = new List<CellTuple>();
            int ordinal = 0;
            foreach (Member[] row in rows)
                foreach (Member[] column in columns)
                {
                    var elements = new string[cube.Dimensions.Count];
                    foreach (Member m in query.Slicer.Concat(row).Concat(column))
                    {
                        int i = cube.Dimensions.FindIndex(d => Model.Same(d, m.Dimension.Name));
                        if (i < 0)
                            throw new HttpError(400, "Dimension '" + m.Dimension.Name + "' is not in cube '" + cube.Name + "'.");
                        elements[i] = m.Element.Name;
                    }
                    for (int i = 0; i < elements.Length; i++)
                        elements[i] = elements[i] ?? _model.Dimension(cube.Dimensions[i]).Hierarchized().First().Name;
                    result.Add(new CellTuple { Elements = elements, Ordinal = ordinal++ });
                }
            return result;
        }

        private static bool IsEmpty(JToken value)
        {
            return value == null || value.Type == JTokenType.String && (string)value == "" || (value.Type == JTokenType.Float || value.Type == JTokenType.Integer) && (double)value == 0;
        }

        /// <summary>
        /// Evaluates a SELECT on the model: the axes with their members and the cells, the first
        /// axis running fastest. NON EMPTY drops the rows or columns whose cells are all empty.
        /// </summary>
        private JObject CellsetResult(string mdx)
        {
            var parser = new Mdx(_model);
            MdxQuery query = parser.EvaluateQuery(mdx ?? "");
            Cube cube = _model.Cube(query.Cube) ?? throw NotFound("Cube", query.Cube);
            // In this stub, NON EMPTY is applied only when the query has at least two axes, so a
            // NON EMPTY on a lone column axis keeps its empty columns here. In MDX as a TM1 server
            // runs it, NON EMPTY filters whichever axis it is written on.
            if (query.Axes.Count > 1 && parser.NonEmptyAxes.Count > 0)
            {
                List<CellTuple> all = CellTuples(cube, query);
                int columnCount = query.Axes[0].Count;
                JToken[] values = all.Select(c => cube.Value(_model, c.Elements)).ToArray();
                if (parser.NonEmptyAxes.Contains(1))
                    query.Axes[1] = query.Axes[1].Where((r, i) => Enumerable.Range(0, columnCount).Any(c => !IsEmpty(values[i * columnCount + c]))).ToList();
                if (parser.NonEmptyAxes.Contains(0))
                {
                    int rowCount = values.Length / Math.Max(columnCount, 1);
                    query.Axes[0] = query.Axes[0].Where((col, c) => Enumerable.Range(0, rowCount).Any(r => !IsEmpty(values[r * columnCount + c]))).ToList();
                }
            }
            var cells = new JArray();
            foreach (CellTuple cell in CellTuples(cube, query))
            {
                JToken value = cube.Value(_model, cell.Elements);
                bool consolidated = cell.Elements.Select((e, i) => _model.Dimension(cube.Dimensions[i]).Element(e)).Any(e => e.Children.Count > 0);
                // In this stub, RuleDerived is always false and FormattedValue always uses one
                // fixed number pattern. A TM1 server flags cells whose values come from cube
                // rules, and it formats values by the format set for the elements.
                cells.Add(new JObject
                {
                    ["Ordinal"] = cell.Ordinal,
                    ["Value"] = value,
                    ["FormattedValue"] = value.Type == JTokenType.String ? (string)value : ((double)value).ToString("#,##0.##", CultureInfo.InvariantCulture),
                    ["Updateable"] = consolidated ? 0 : 1,
                    ["Consolidated"] = consolidated,
                    ["RuleDerived"] = false
                });
            }
            return new JObject
            {
                ["ID"] = Guid.NewGuid().ToString("N"),
                ["Cube"] = new JObject { ["Name"] = cube.Name, ["Dimensions"] = new JArray(cube.Dimensions.Select(d => Named(d))) },
                ["Axes"] = new JArray(query.Axes.Select((axis, a) => new JObject
                {
                    ["Ordinal"] = a,
                    ["Cardinality"] = axis.Count,
                    ["Hierarchies"] = new JArray((axis.FirstOrDefault() ?? new Member[0]).Select(m => Named(m.Dimension.Name))),
                    ["Tuples"] = new JArray(axis.Select((t, i) => new JObject { ["Ordinal"] = i, ["Members"] = new JArray(t.Select(m => ElementJson(m.Dimension, m.Element))) }))
                })),
                ["Slicer"] = new JObject { ["Members"] = new JArray(query.Slicer.Select(m => ElementJson(m.Dimension, m.Element))) },
                ["Cells"] = cells
            };
        }

        // ------------------------------------------------------------------ application and blob files

        private string ContentPath(List<Segment> s, out int used)
        {
            string path = _files;
            used = 0;
            for (int i = 0; i < s.Count; i++)
            {
                if (s[i].Name != "Contents" || s[i].Key == null) break;
                string part = s[i].Key;
                if (part.Contains("..") || part.Contains("/") || part.Contains("\\"))
                    throw new HttpError(400, "Invalid name '" + part + "'.");
                path = Path.Combine(path, part);
                used = i + 1;
            }
            return path;
        }

        private JObject ContentJson(string path)
        {
            string name = Path.GetFileName(path);
            if (Directory.Exists(path))
                return new JObject
                {
                    ["@odata.type"] = "#ibm.tm1.api.v1.Folder",
                    ["ID"] = name,
                    ["Name"] = name,
                    ["Contents"] = new JArray(Directory.GetFileSystemEntries(path).OrderBy(p => p).Select(ContentJson))
                };
            if (name.EndsWith(".link", StringComparison.OrdinalIgnoreCase))
                return new JObject { ["@odata.type"] = "#ibm.tm1.api.v1.Link", ["ID"] = name.Substring(0, name.Length - 5), ["Name"] = name.Substring(0, name.Length - 5), ["URL"] = File.ReadAllText(path) };
            return new JObject { ["@odata.type"] = "#ibm.tm1.api.v1.Document", ["ID"] = name, ["Name"] = name, ["LastUpdated"] = File.GetLastWriteTimeUtc(path).ToString("o"), ["Size"] = new FileInfo(path).Length };
        }

        private object Contents(string method, List<Segment> s, JToken body, byte[] raw)
        {
            int used;
            string path = ContentPath(s, out used);
            if (s[0].Key == "Applications" || s[0].Key == "Blobs")
                Directory.CreateDirectory(Path.Combine(_files, s[0].Key));
            List<Segment> rest = s.Skip(used).ToList();
            bool isLink = File.Exists(path + ".link");
            if (isLink) path += ".link";
            if (rest.Count == 0)
            {
                if (!Directory.Exists(path) && !File.Exists(path)) throw NotFound("Content", s[used - 1].Key);
                if (method == "DELETE")
                {
                    if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path);
                    return null;
                }
                return ContentJson(path);
            }
            if (rest[0].Name == "Contents")
            {
                if (!Directory.Exists(path)) throw NotFound("Folder", s[used - 1].Key);
                if (method == "POST")
                {
                    string type = (string)body["@odata.type"] ?? "";
                    string target = Path.Combine(path, (string)body["Name"]);
                    if (type.EndsWith("Folder")) Directory.CreateDirectory(target);
                    else if (type.EndsWith("Link")) File.WriteAllText(target + ".link", (string)body["URL"] ?? "");
                    else if (!File.Exists(target)) File.WriteAllBytes(target, new byte[0]);
                    return ContentJson(type.EndsWith("Link") ? target + ".link" : target);
                }
                return List(Directory.GetFileSystemEntries(path).OrderBy(p => p).Select(ContentJson));
            }
            if (rest[0].Name == "Document" || rest[0].Name == "Content")
            {
                if (method == "PUT")
                {
                    File.WriteAllBytes(path, raw);
                    return null;
                }
                if (!File.Exists(path)) throw NotFound("Document", s[used - 1].Key);
                return File.ReadAllBytes(path);
            }
            throw new HttpError(404, "Resource not found: " + rest[0].Name);
        }
    }
}
