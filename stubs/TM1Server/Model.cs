// Stand-in for a TM1 server, which can't be had here: the in-memory planning model it serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TM1Server
{
    public class Model
    {
        public string ServerName = "Planning";
        public string ProductVersion = "11.8";
        public string AdminHost = "127.0.0.1";
        /// <summary>The CAM server that signs the model's users on (stubs/CAM), and its namespace.</summary>
        public string ClientCAMURI;
        public string CAMNamespace;
        public List<User> Users = new List<User>();
        public List<Dimension> Dimensions = new List<Dimension>();
        public List<Cube> Cubes = new List<Cube>();
        public List<Process> Processes = new List<Process>();
        public List<Chore> Chores = new List<Chore>();

        /// <summary>Every process run, with its parameters, in order.</summary>
        [JsonIgnore] public List<ProcessRun> ProcessRuns = new List<ProcessRun>();

        public static Model Load(string path)
        {
            Model model = JsonConvert.DeserializeObject<Model>(File.ReadAllText(path));
            foreach (Dimension dimension in model.Dimensions)
                dimension.Build();
            foreach (Cube cube in model.Cubes)
                cube.Build(model);
            return model;
        }

        public Dimension Dimension(string name)
        {
            return Dimensions.FirstOrDefault(d => Same(d.Name, name));
        }

        public Cube Cube(string name)
        {
            return Cubes.FirstOrDefault(c => Same(c.Name, name));
        }

        public Process Process(string name)
        {
            return Processes.FirstOrDefault(p => Same(p.Name, name));
        }

        public Chore Chore(string name)
        {
            return Chores.FirstOrDefault(c => Same(c.Name, name));
        }

        /// <summary>TM1 names match without regard to case or spaces.</summary>
        public static bool Same(string a, string b)
        {
            return String.Equals(Key(a), Key(b), StringComparison.Ordinal);
        }

        public static string Key(string name)
        {
            return (name ?? "").Replace(" ", "").ToLowerInvariant();
        }
    }

    public class User
    {
        public string Name;
        public string Password;
        public List<string> Groups = new List<string>();
    }

    public class AttributeDef
    {
        public string Name;
        public string Type = "String";
    }

    public class Element
    {
        public string Name;
        public string Type = "Numeric";
        public List<string> Children = new List<string>();
        public Dictionary<string, double> Weights = new Dictionary<string, double>();
        public Dictionary<string, JToken> Attributes = new Dictionary<string, JToken>();

        [JsonIgnore] public int Index;
        [JsonIgnore] public int Level;
        [JsonIgnore] public List<string> Parents = new List<string>();

        public double Weight(string child)
        {
            double weight;
            return Weights != null && Weights.TryGetValue(child, out weight) ? weight : 1.0;
        }
    }

    public class Subset
    {
        public string Name;
        public string Expression;
        public List<string> Elements = new List<string>();
        public string Alias;
    }

    public class Dimension
    {
        public string Name;
        public List<AttributeDef> Attributes = new List<AttributeDef>();
        public List<Element> Elements = new List<Element>();
        public List<Subset> Subsets = new List<Subset>();
        public List<Subset> PrivateSubsets = new List<Subset>();

        private Dictionary<string, Element> _byName = new Dictionary<string, Element>();

        /// <summary>Indexes, parents and levels, after any change to the elements.</summary>
        public void Build()
        {
            _byName = new Dictionary<string, Element>();
            for (int i = 0; i < Elements.Count; i++)
            {
                Elements[i].Index = i + 1;
                Elements[i].Parents = new List<string>();
                Elements[i].Children = Elements[i].Children ?? new List<string>();
                Elements[i].Attributes = Elements[i].Attributes ?? new Dictionary<string, JToken>();
                _byName[Model.Key(Elements[i].Name)] = Elements[i];
            }
            foreach (Element parent in Elements)
                foreach (string child in parent.Children)
                {
                    Element c = Element(child);
                    if (c != null)
                        c.Parents.Add(parent.Name);
                }
            var levels = new Dictionary<string, int>();
            foreach (Element element in Elements)
                element.Level = LevelOf(element, new HashSet<string>());
        }

        private int LevelOf(Element element, HashSet<string> seen)
        {
            if (element.Children.Count == 0 || !seen.Add(element.Name))
                return 0;
            return 1 + element.Children.Select(Element).Where(c => c != null).Select(c => LevelOf(c, seen)).DefaultIfEmpty(-1).Max();
        }

        public Element Element(string name)
        {
            Element element;
            return name != null && _byName.TryGetValue(Model.Key(name), out element) ? element : null;
        }

        public IEnumerable<Element> Roots()
        {
            return Elements.Where(e => e.Parents.Count == 0);
        }

        /// <summary>All elements, each parent followed by its descendants.</summary>
        public List<Element> Hierarchized()
        {
            var result = new List<Element>();
            foreach (Element root in Roots())
                AddTree(root, result, new HashSet<string>());
            return result;
        }

        public void AddTree(Element element, List<Element> result, HashSet<string> seen)
        {
            if (!seen.Add(element.Name))
                return;
            result.Add(element);
            foreach (Element child in element.Children.Select(Element).Where(c => c != null))
                AddTree(child, result, seen);
        }

        /// <summary>The number of levels below the roots, plus one.</summary>
        public int Depth()
        {
            return Elements.Count == 0 ? 0 : Elements.Max(e => e.Level) + 1;
        }

        public Subset Subset(string name, bool isPrivate)
        {
            return (isPrivate ? PrivateSubsets : Subsets).FirstOrDefault(s => Model.Same(s.Name, name));
        }

        public AttributeDef Attribute(string name)
        {
            return Attributes.FirstOrDefault(a => Model.Same(a.Name, name));
        }

        public JToken AttributeValue(Element element, string attribute)
        {
            JToken value;
            if (element.Attributes.TryGetValue(attribute, out value))
                return value;
            var key = element.Attributes.Keys.FirstOrDefault(k => Model.Same(k, attribute));
            if (key != null)
                return element.Attributes[key];
            AttributeDef def = Attribute(attribute);
            if (def == null)
                return null;
            return def.Type == "Numeric" ? (JToken)0 : def.Type == "Alias" ? (JToken)element.Name : (JToken)"";
        }
    }

    public class ViewAxisEntry
    {
        public string Dimension;
        public string Subset;
        public string Expression;
        public List<string> Elements = new List<string>();
        public string Element;
    }

    public class View
    {
        public string Name;
        public string MDX;
        public List<ViewAxisEntry> Titles = new List<ViewAxisEntry>();
        public List<ViewAxisEntry> Rows = new List<ViewAxisEntry>();
        public List<ViewAxisEntry> Columns = new List<ViewAxisEntry>();
        public bool SuppressEmptyRows;
        public bool SuppressEmptyColumns;
    }

    public class Cube
    {
        public string Name;
        public List<string> Dimensions = new List<string>();
        /// <summary>
        /// The rules text is kept but Value never applies it, so every consolidated cell is only
        /// the weighted sum of its children, unlike TM1, where rules compute the cells they cover.
        /// </summary>
        public string Rules = "";
        public List<JArray> Cells = new List<JArray>();
        public List<View> Views = new List<View>();
        public List<View> PrivateViews = new List<View>();
        [JsonIgnore] public string LastDataUpdate = DateTime.UtcNow.ToString("o");

        /// <summary>Leaf cells by their elements' keys joined with "|".</summary>
        [JsonIgnore] public Dictionary<string, JToken> Values = new Dictionary<string, JToken>();

        public void Build(Model model)
        {
            foreach (JArray cell in Cells)
            {
                string[] elements = cell.Take(Dimensions.Count).Select(t => (string)t).ToArray();
                Values[CellKey(elements)] = cell[Dimensions.Count];
            }
        }

        public static string CellKey(IEnumerable<string> elements)
        {
            return String.Join("|", elements.Select(Model.Key));
        }

        public View View(string name, bool isPrivate)
        {
            return (isPrivate ? PrivateViews : Views).FirstOrDefault(v => Model.Same(v.Name, name));
        }

        /// <summary>
        /// The value at these elements: stored for leaves and strings, the weighted sum of the
        /// children for consolidations.
        /// </summary>
        public JToken Value(Model model, string[] elements)
        {
            Dimension[] dims = Dimensions.Select(model.Dimension).ToArray();
            Element[] path = elements.Select((e, i) => dims[i].Element(e)).ToArray();
            if (path.Any(e => e == null))
                throw new ArgumentException("Unknown element in [" + String.Join(",", elements) + "] of cube [" + Name + "]");
            for (int i = 0; i < path.Length; i++)
            {
                if (path[i].Children.Count > 0)
                {
                    double sum = 0;
                    foreach (string child in path[i].Children)
                    {
                        var copy = (string[])elements.Clone();
                        copy[i] = child;
                        JToken v = Value(model, copy);
                        if (v != null && (v.Type == JTokenType.Float || v.Type == JTokenType.Integer))
                            sum += path[i].Weight(child) * (double)v;
                    }
                    return sum;
                }
            }
            JToken value;
            bool isString = path[path.Length - 1].Type == "String";
            if (Values.TryGetValue(CellKey(elements), out value))
                return value;
            return isString ? (JToken)"" : (JToken)0;
        }

        public bool IsStringCell(Model model, string[] elements)
        {
            Element last = model.Dimension(Dimensions.Last()).Element(elements.Last());
            return last != null && last.Type == "String";
        }
    }

    public class ProcessParameter
    {
        public string Name;
        public string Prompt = "";
        public JToken Value;
        public string Type = "String";
    }

    public class Process
    {
        public string Name;
        public List<ProcessParameter> Parameters = new List<ProcessParameter>();
        public string PrologProcedure = "";
        public string MetadataProcedure = "";
        public string DataProcedure = "";
        public string EpilogProcedure = "";
        public JObject DataSource = new JObject { ["Type"] = "None" };
        public List<JObject> Variables = new List<JObject>();
        public bool HasSecurityAccess;
    }

    public class ProcessRun
    {
        public string Process;
        public string Chore;
        public Dictionary<string, string> Parameters = new Dictionary<string, string>();
        public DateTime Time = DateTime.UtcNow;
    }

    public class ChoreTask
    {
        public string Process;
        public List<ProcessParameter> Parameters = new List<ProcessParameter>();
    }

    public class Chore
    {
        public string Name;
        public bool Active;
        public string StartTime;
        public string Frequency = "P01DT00H00M00S";
        public string ExecutionMode = "SingleCommit";
        public List<ChoreTask> Tasks = new List<ChoreTask>();
    }
}
