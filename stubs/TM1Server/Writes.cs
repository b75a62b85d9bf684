// Stand-in for a TM1 server: the requests that change the model.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TM1Server
{
    public partial class Server
    {
        /// <summary>The key of the last segment of a bound path, "Dimensions('Region')".</summary>
        private static string BoundName(JToken binding)
        {
            List<Segment> segments = ParsePath((string)binding);
            return segments.Last().Key;
        }

        private static List<string> NameList(JObject json, string property)
        {
            if (json[property + "@odata.bind"] is JArray bound)
                return bound.Select(BoundName).ToList();
            if (json[property] is JArray inline)
                return inline.Select(t => t.Type == JTokenType.Object ? (string)t["Name"] : (string)t).ToList();
            return null;
        }

        private object CubeCreate(JToken body)
        {
            string name = (string)body["Name"];
            if (_model.Cube(name) != null)
                throw new HttpError(400, "Cube '" + name + "' already exists.");
            List<string> dims = NameList((JObject)body, "Dimensions") ?? new List<string>();
            foreach (string d in dims)
                if (_model.Dimension(d) == null) throw NotFound("Dimension", d);
            var cube = new Cube { Name = name, Dimensions = dims, Rules = (string)body["Rules"] ?? "" };
            _model.Cubes.Add(cube);
            return CubeJson(cube);
        }

        private Dimension DimensionOf(string name)
        {
            return _model.Dimension(name) ?? throw NotFound("Dimension", name);
        }

        /// <summary>
        /// Writes one leaf cell: a number, or text where the cube's last element is a string.
        /// </summary>
        private object CellUpdate(Cube cube, JToken body)
        {
            foreach (JToken cell in body["Cells"] as JArray ?? new JArray())
            {
                string[] elements = ((JArray)cell["Tuple@odata.bind"]).Select(BoundName).ToArray();
                if (elements.Length != cube.Dimensions.Count)
                    throw new HttpError(400, "A cell of cube '" + cube.Name + "' needs " + cube.Dimensions.Count + " elements.");
                for (int i = 0; i < elements.Length; i++)
                {
                    Element e = DimensionOf(cube.Dimensions[i]).Element(elements[i]) ?? throw NotFound("Element", elements[i]);
                    if (e.Children.Count > 0)
                        throw new HttpError(400, "Cell is consolidated and can not be updated: " + e.Name);
                    elements[i] = e.Name;
                }
                JToken value = body["Value"];
                if (!cube.IsStringCell(_model, elements))
                {
                    double number;
                    if (value.Type == JTokenType.String && !double.TryParse((string)value, NumberStyles.Any, CultureInfo.InvariantCulture, out number))
                        throw new HttpError(400, "'" + value + "' is not a number.");
                    value = value.Type == JTokenType.String ? double.Parse((string)value, NumberStyles.Any, CultureInfo.InvariantCulture) : (double)value;
                }
                cube.Values[Cube.CellKey(elements)] = value;
            }
            cube.LastDataUpdate = DateTime.UtcNow.ToString("o");
            return null;
        }

        /// <summary>Clears every leaf cell below the cells of an MDX query.</summary>
        private object ViewClear(Cube cube, JToken body)
        {
            MdxQuery query = new Mdx(_model).EvaluateQuery((string)body["MDX"]);
            foreach (string[] cell in CellTuples(cube, query).Select(c => c.Elements))
                foreach (string[] leaf in Leaves(cube, cell))
                    cube.Values.Remove(Cube.CellKey(leaf));
            cube.LastDataUpdate = DateTime.UtcNow.ToString("o");
            return null;
        }

        private IEnumerable<string[]> Leaves(Cube cube, string[] elements)
        {
            for (int i = 0; i < elements.Length; i++)
            {
                Element e = _model.Dimension(cube.Dimensions[i]).Element(elements[i]);
                if (e.Children.Count > 0)
                    return e.Children.SelectMany(child =>
                    {
                        var copy = (string[])elements.Clone();
                        copy[i] = child;
                        return Leaves(cube, copy);
                    });
            }
            return new[] { elements };
        }

        private object DimensionCreate(JToken body)
        {
            string name = (string)body["Name"];
            if (_model.Dimension(name) != null)
                throw new HttpError(400, "Dimension '" + name + "' already exists.");
            var dim = new Dimension { Name = name };
            // Only the first entry of Hierarchies is read and any others are ignored, whereas a
            // TM1 server creates every hierarchy it is sent.
            JObject hierarchy = (body["Hierarchies"] as JArray)?.FirstOrDefault() as JObject;
            foreach (JObject e in hierarchy?["Elements"] as JArray ?? new JArray())
                dim.Elements.Add(new Element { Name = (string)e["Name"], Type = (string)e["Type"] ?? "Numeric" });
            foreach (JObject edge in hierarchy?["Edges"] as JArray ?? new JArray())
                AddEdge(dim, (string)edge["ParentName"], (string)edge["ComponentName"], (double?)edge["Weight"] ?? 1);
            dim.Build();
            _model.Dimensions.Add(dim);
            return null;
        }

        private void AddEdge(Dimension dim, string parentName, string childName, double weight)
        {
            Element parent = dim.Element(parentName) ?? throw NotFound("Element", parentName);
            Element child = dim.Element(childName) ?? throw NotFound("Element", childName);
            if (!parent.Children.Any(c => Model.Same(c, child.Name)))
                parent.Children.Add(child.Name);
            parent.Weights[child.Name] = weight;
            parent.Type = "Consolidated";
        }

        /// <summary>
        /// Adds an element, under the parent that the body's Parents name, if any.
        /// </summary>
        private object ElementCreate(Dimension dim, JToken body)
        {
            string name = (string)body["Name"];
            if (dim.Element(name) != null)
                throw new HttpError(400, "Element '" + name + "' already exists in dimension '" + dim.Name + "'.");
            string type = (string)body["Type"] ?? "Numeric";
            dim.Elements.Add(new Element { Name = name, Type = type == "Consolidated" ? "Numeric" : type });
            dim.Build();
            foreach (string parent in NameList((JObject)body, "Parents") ?? new List<string>())
                AddEdge(dim, parent, name, (double?)body["Weight"] ?? 1);
            foreach (JObject component in body["Components"] as JArray ?? new JArray())
                AddEdge(dim, name, (string)component["Name"], (double?)component["Weight"] ?? 1);
            dim.Build();
            return ElementJson(dim, dim.Element(name));
        }

        private object ElementDelete(Dimension dim, Element element)
        {
            dim.Elements.Remove(element);
            foreach (Element e in dim.Elements)
                e.Children.RemoveAll(c => Model.Same(c, element.Name));
            foreach (Cube cube in _model.Cubes.Where(c => c.Dimensions.Any(d => Model.Same(d, dim.Name))))
            {
                int position = cube.Dimensions.FindIndex(d => Model.Same(d, dim.Name));
                foreach (string key in cube.Values.Keys.Where(k => k.Split('|')[position] == Model.Key(element.Name)).ToList())
                    cube.Values.Remove(key);
            }
            dim.Build();
            return null;
        }

        /// <summary>Sets the attribute values that the body's Attributes name.</summary>
        private object ElementPatch(Dimension dim, Element element, JToken body)
        {
            if (body["Attributes"] is JObject attributes)
                foreach (JProperty p in attributes.Properties())
                {
                    AttributeDef def = dim.Attribute(p.Name) ?? throw NotFound("Attribute", p.Name);
                    JToken value = p.Value;
                    if (def.Type == "Numeric" && value.Type == JTokenType.String)
                    {
                        double number;
                        if (!double.TryParse((string)value, NumberStyles.Any, CultureInfo.InvariantCulture, out number))
                            throw new HttpError(400, "'" + value + "' is not a number.");
                        value = number;
                    }
                    element.Attributes[def.Name] = value;
                }
            return null;
        }

        private object AttributeCreate(Dimension dim, JToken body)
        {
            string name = (string)body["Name"];
            if (dim.Attribute(name) != null)
                throw new HttpError(400, "Attribute '" + name + "' already exists.");
            dim.Attributes.Add(new AttributeDef { Name = name, Type = (string)body["Type"] ?? "String" });
            return null;
        }

        private object AttributeDelete(Dimension dim, string name)
        {
            AttributeDef def = dim.Attribute(name) ?? throw NotFound("Attribute", name);
            dim.Attributes.Remove(def);
            foreach (Element e in dim.Elements)
                e.Attributes.Remove(def.Name);
            return null;
        }

        private void FillSubset(Dimension dim, Subset subset, JObject body)
        {
            if (body["Expression"] != null && (string)body["Expression"] != null)
            {
                new Mdx(_model, dim).EvaluateSet((string)body["Expression"]);
                subset.Expression = (string)body["Expression"];
                subset.Elements = new List<string>();
            }
            List<string> elements = NameList(body, "Elements");
            if (elements != null)
            {
                foreach (string e in elements)
                    if (dim.Element(e) == null) throw NotFound("Element", e);
                subset.Expression = null;
                subset.Elements = elements;
            }
            if (body["Alias"] != null)
                subset.Alias = (string)body["Alias"];
        }

        private object SubsetCreate(Dimension dim, List<Subset> list, JToken body)
        {
            string name = (string)body["Name"];
            if (list.Any(s => Model.Same(s.Name, name)))
                throw new HttpError(400, "Subset '" + name + "' already exists.");
            var subset = new Subset { Name = name };
            FillSubset(dim, subset, (JObject)body);
            list.Add(subset);
            return SubsetJson(dim, subset);
        }

        private object SubsetPatch(Dimension dim, Subset subset, JToken body)
        {
            FillSubset(dim, subset, (JObject)body);
            return null;
        }

        private object ProcessCreate(JToken body)
        {
            string name = (string)body["Name"];
            if (_model.Process(name) != null)
                throw new HttpError(400, "Process '" + name + "' already exists.");
            var process = new Process { Name = name };
            ProcessUpdate(process, body);
            _model.Processes.Add(process);
            return ProcessJson(process);
        }

        private void ProcessUpdate(Process process, JToken body)
        {
            if (body["Parameters"] is JArray parameters)
                process.Parameters = parameters.Select(p => new ProcessParameter { Name = (string)p["Name"], Prompt = (string)p["Prompt"] ?? "", Value = p["Value"], Type = (string)p["Type"] ?? "String" }).ToList();
            foreach (string tab in new[] { "PrologProcedure", "MetadataProcedure", "DataProcedure", "EpilogProcedure" })
                if (body[tab] != null)
                    typeof(Process).GetField(tab).SetValue(process, (string)body[tab]);
            if (body["DataSource"] is JObject source)
                process.DataSource = source;
            if (body["Variables"] is JArray variables)
                process.Variables = variables.Cast<JObject>().ToList();
        }

        private object ChoreCreate(JToken body)
        {
            string name = (string)body["Name"];
            if (_model.Chore(name) != null)
                throw new HttpError(400, "Chore '" + name + "' already exists.");
            var chore = new Chore
            {
                Name = name,
                StartTime = (string)body["StartTime"],
                Frequency = (string)body["Frequency"] ?? "P01DT00H00M00S",
                Active = (bool?)body["Active"] ?? false
            };
            foreach (JObject task in body["Tasks"] as JArray ?? new JArray())
            {
                string process = task["Process@odata.bind"] != null ? BoundName(task["Process@odata.bind"]) : (string)task["Process"]?["Name"];
                if (_model.Process(process) == null) throw NotFound("Process", process);
                chore.Tasks.Add(new ChoreTask
                {
                    Process = process,
                    Parameters = (task["Parameters"] as JArray ?? new JArray()).Select(p => new ProcessParameter { Name = (string)p["Name"], Value = p["Value"] }).ToList()
                });
            }
            _model.Chores.Add(chore);
            return ChoreJson(chore);
        }
    }
}
