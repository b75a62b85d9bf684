// Stand-in for a TM1 server: what each REST resource answers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace TM1Server
{
    public partial class Server
    {
        private object Route(string method, List<Segment> s, JToken body, User user, HttpListenerRequest request, byte[] raw)
        {
            if (s.Count == 0)
                throw new HttpError(404, "Resource not found");
            switch (s[0].Name)
            {
                case "ActiveSession":
                    if (s.Count > 1 && s[1].Name == "tm1.Close")
                    {
                        Cookie cookie = request.Cookies["TM1SessionId"];
                        User ignored;
                        if (cookie != null) _sessions.TryRemove(cookie.Value, out ignored);
                        return null;
                    }
                    return new JObject { ["ID"] = 1, ["Context"] = "", ["User"] = new JObject { ["Name"] = user.Name, ["Groups"] = new JArray(user.Groups.Select(g => Named(g))) } };
                case "Configuration":
                    return Configuration(s);
                case "Cubes":
                    return Cubes(method, s, body, user);
                case "Dimensions":
                    return Dimensions(method, s, body);
                case "Processes":
                    return Processes(method, s, body);
                case "Chores":
                    return Chores(method, s, body);
                case "Contents":
                    return Contents(method, s, body, raw);
                case "ExecuteMDXSetExpression":
                    return SetExpression((string)body?["MDX"]);
                case "ExecuteMDX":
                    return CellsetResult((string)body?["MDX"]);
                case "ProcessRuns":
                    return List(_model.ProcessRuns.Select(r => JObject.FromObject(r)));
            }
            throw new HttpError(404, "Resource not found: " + s[0].Name);
        }

        private object Configuration(List<Segment> s)
        {
            var configuration = new JObject
            {
                ["ServerName"] = _model.ServerName,
                ["AdminHost"] = _model.AdminHost,
                ["ProductVersion"] = _model.ProductVersion,
                ["PortNumber"] = 0,
                ["ClientMessagePortNumber"] = 0,
                ["HTTPPortNumber"] = 0,
                ["IntegratedSecurityMode"] = false,
                ["SecurityMode"] = "BasicOnly",
                ["PrincipalName"] = "",
                ["SecurityPackageName"] = "",
                ["ClientCAMURIs"] = String.IsNullOrEmpty(_model.ClientCAMURI) ? new JArray() : new JArray(_model.ClientCAMURI),
                ["WebCAMURI"] = "",
                ["ClientPingCAMPassport"] = 0,
                ["ServerCAMURI"] = "",
                ["AllowSeparateNandCRules"] = false,
                ["DistributedOutputDir"] = "",
                ["DisableSandboxing"] = false,
                ["JobQueuing"] = false,
                ["ForceReevaluationOfFeedersForFedCellsOnDataChange"] = false,
                ["DataBaseDirectory"] = _files,
                ["UnicodeUpperLowerCase"] = true
            };
            if (s.Count > 1)
            {
                JToken value = configuration[s[1].Name] ?? throw NotFound("Property", s[1].Name);
                return s.Count > 2 && s[2].Name == "$value" ? (object)value.ToString() : new JObject { ["value"] = value };
            }
            return configuration;
        }

        // ------------------------------------------------------------------ cubes

        private object Cubes(string method, List<Segment> s, JToken body, User user)
        {
            if (s[0].Key == null)
            {
                if (method == "POST")
                    return CubeCreate(body);
                return List(_model.Cubes.Select(CubeJson));
            }
            Cube cube = _model.Cube(s[0].Key) ?? throw NotFound("Cube", s[0].Key);
            if (s.Count == 1)
            {
                if (method == "DELETE") { _model.Cubes.Remove(cube); return null; }
                if (method == "PATCH") { if (body["Rules"] != null) cube.Rules = (string)body["Rules"]; return null; }
                return CubeJson(cube);
            }
            switch (s[1].Name)
            {
                case "Dimensions":
                    return List(cube.Dimensions.Select(d => Named(_model.Dimension(d).Name)));
                case "Views":
                case "PrivateViews":
                    return CubeViews(method, cube, s.Skip(1).ToList(), body, s[1].Name == "PrivateViews");
                case "tm1.Update":
                    return CellUpdate(cube, body);
                case "tm1.Clear":
                    return ViewClear(cube, body);
            }
            throw new HttpError(404, "Resource not found: " + s[1].Name);
        }

        private JObject CubeJson(Cube cube)
        {
            return new JObject
            {
                ["Name"] = cube.Name,
                ["Rules"] = cube.Rules ?? "",
                ["LastSchemaUpdate"] = cube.LastDataUpdate,
                ["LastDataUpdate"] = cube.LastDataUpdate,
                ["Dimensions"] = new JArray(cube.Dimensions.Select(d => Named(d))),
                ["Views"] = new JArray(cube.Views.Select(v => Named(v.Name)))
            };
        }

        // ------------------------------------------------------------------ dimensions

        private object Dimensions(string method, List<Segment> s, JToken body)
        {
            if (s[0].Key == null)
            {
                if (method == "POST")
                    return DimensionCreate(body);
                return List(_model.Dimensions.Select(d => new JObject { ["Name"] = d.Name, ["Hierarchies"] = new JArray(new JObject { ["Name"] = d.Name, ["Cardinality"] = d.Elements.Count }) }));
            }
            Dimension dim = _model.Dimension(s[0].Key) ?? throw NotFound("Dimension", s[0].Key);
            if (s.Count == 1)
            {
                if (method == "DELETE") { _model.Dimensions.Remove(dim); return null; }
                return new JObject { ["Name"] = dim.Name, ["Hierarchies"] = new JArray(new JObject { ["Name"] = dim.Name, ["Cardinality"] = dim.Elements.Count }) };
            }
            int i = 1;
            if (s[i].Name == "Hierarchies")
            {
                if (s.Count == 2 && s[1].Key == null)
                    return List(new[] { Named(dim.Name) });
                i++;
            }
            if (s.Count == i)
                return new JObject { ["Name"] = dim.Name, ["Cardinality"] = dim.Elements.Count };
            switch (s[i].Name)
            {
                case "Elements":
                    return Elements(method, dim, s.Skip(i + 1).ToList(), body, s[i].Key);
                case "ElementAttributes":
                    return ElementAttributes(method, dim, s.Count > i + 1 ? null : s[i].Key, body);
                case "Subsets":
                case "PrivateSubsets":
                    return Subsets(method, dim, s.Skip(i).ToList(), body, s[i].Name == "PrivateSubsets");
                case "Levels":
                    if (s.Count > i + 1 && s[i + 1].Name == "$count")
                        return dim.Depth().ToString();
                    return List(Enumerable.Range(0, dim.Depth()).Select(l => new JObject { ["Number"] = l, ["Name"] = "Level" + l.ToString("000") }));
                case "Edges":
                    if (method == "POST")
                    {
                        AddEdge(dim, (string)body["ParentName"], (string)body["ComponentName"], (double?)body["Weight"] ?? 1);
                        dim.Build();
                        return null;
                    }
                    return List(dim.Elements.SelectMany(p => p.Children.Select(c => new JObject { ["ParentName"] = p.Name, ["ComponentName"] = c, ["Weight"] = p.Weight(c) })));
            }
            throw new HttpError(404, "Resource not found: " + s[i].Name);
        }

        private JObject ElementJson(Dimension dim, Element e)
        {
            var attributes = new JObject();
            foreach (AttributeDef a in dim.Attributes)
                attributes[a.Name] = dim.AttributeValue(e, a.Name);
            return new JObject
            {
                ["Name"] = e.Name,
                ["UniqueName"] = "[" + dim.Name + "].[" + dim.Name + "].[" + e.Name + "]",
                ["Type"] = e.Type,
                ["Level"] = e.Level,
                ["Index"] = e.Index,
                ["Attributes"] = attributes,
                ["Parents"] = new JArray(e.Parents.Select(p => Named(p))),
                ["Components"] = new JArray(e.Children.Select(c => new JObject { ["Name"] = c, ["Weight"] = e.Weight(c) }))
            };
        }

        private object Elements(string method, Dimension dim, List<Segment> rest, JToken body, string key)
        {
            if (key == null)
            {
                if (rest.Count > 0 && rest[0].Name == "$count")
                    return dim.Elements.Count.ToString();
                if (method == "POST")
                    return ElementCreate(dim, body);
                return List(dim.Elements.Select(e => ElementJson(dim, e)));
            }
            Element element = dim.Element(key) ?? throw NotFound("Element", key);
            if (rest.Count == 0)
            {
                if (method == "DELETE") return ElementDelete(dim, element);
                if (method == "PATCH") return ElementPatch(dim, element, body);
                return ElementJson(dim, element);
            }
            if (rest[0].Name == "Attributes")
            {
                if (rest.Count > 1 || rest[0].Key != null)
                {
                    string attribute = rest[0].Key ?? rest[1].Name;
                    return new JObject { ["value"] = dim.AttributeValue(element, attribute) };
                }
                return ElementJson(dim, element)["Attributes"];
            }
            if (rest[0].Name == "Parents")
                return List(element.Parents.Select(p => Named(p)));
            if (rest[0].Name == "Components")
                return List(element.Children.Select(c => Named(c)));
            throw new HttpError(404, "Resource not found: " + rest[0].Name);
        }

        private object ElementAttributes(string method, Dimension dim, string key, JToken body)
        {
            if (method == "POST")
                return AttributeCreate(dim, body);
            if (method == "DELETE")
                return AttributeDelete(dim, key);
            return List(dim.Attributes.Select(a => new JObject { ["Name"] = a.Name, ["Type"] = a.Type }));
        }

        private JObject SubsetJson(Dimension dim, Subset subset)
        {
            var members = new Mdx(_model, dim).SubsetSet(dim, subset);
            return new JObject
            {
                ["Name"] = subset.Name,
                ["Expression"] = subset.Expression,
                ["Alias"] = subset.Alias ?? "",
                ["Hierarchy"] = new JObject { ["Name"] = dim.Name, ["Dimension"] = Named(dim.Name) },
                ["Elements"] = new JArray(members.Select(t => Named(t[0].Element.Name)))
            };
        }

        private object Subsets(string method, Dimension dim, List<Segment> s, JToken body, bool isPrivate)
        {
            List<Subset> list = isPrivate ? dim.PrivateSubsets : dim.Subsets;
            if (s[0].Key == null)
            {
                if (method == "POST")
                    return SubsetCreate(dim, list, body);
                return List(list.Select(x => SubsetJson(dim, x)));
            }
            Subset subset = dim.Subset(s[0].Key, isPrivate) ?? throw NotFound("Subset", s[0].Key);
            if (s.Count == 1)
            {
                if (method == "DELETE") { list.Remove(subset); return null; }
                if (method == "PATCH") return SubsetPatch(dim, subset, body);
                return SubsetJson(dim, subset);
            }
            if (s[1].Name == "Elements")
            {
                JObject json = SubsetJson(dim, subset);
                if (s.Count > 2 && s[2].Name == "$count")
                    return ((JArray)json["Elements"]).Count.ToString();
                if (method == "DELETE" && s.Count > 2 && s[2].Name == "$ref")
                {
                    subset.Expression = null;
                    subset.Elements = new List<string>();
                    return null;
                }
                return List(((JArray)json["Elements"]).Select(e => ElementJson(dim, dim.Element((string)e["Name"]))));
            }
            throw new HttpError(404, "Resource not found: " + s[1].Name);
        }

        private JObject SetExpression(string mdx)
        {
            List<Member[]> set = new Mdx(_model).EvaluateSet(mdx ?? "");
            return new JObject
            {
                ["Tuples"] = new JArray(set.Select((t, i) => new JObject
                {
                    ["Ordinal"] = i,
                    ["Members"] = new JArray(t.Select(m => ElementJson(m.Dimension, m.Element)))
                }))
            };
        }

        // ------------------------------------------------------------------ processes and chores

        private JObject ProcessJson(Process p)
        {
            return new JObject
            {
                ["Name"] = p.Name,
                ["HasSecurityAccess"] = p.HasSecurityAccess,
                ["PrologProcedure"] = p.PrologProcedure ?? "",
                ["MetadataProcedure"] = p.MetadataProcedure ?? "",
                ["DataProcedure"] = p.DataProcedure ?? "",
                ["EpilogProcedure"] = p.EpilogProcedure ?? "",
                ["DataSource"] = p.DataSource ?? new JObject { ["Type"] = "None" },
                ["Parameters"] = new JArray(p.Parameters.Select(x => new JObject { ["Name"] = x.Name, ["Prompt"] = x.Prompt ?? "", ["Value"] = x.Value, ["Type"] = x.Type })),
                ["Variables"] = new JArray(p.Variables ?? new List<JObject>())
            };
        }

        private object Processes(string method, List<Segment> s, JToken body)
        {
            if (s[0].Key == null)
            {
                if (method == "POST")
                    return ProcessCreate(body);
                return List(_model.Processes.Select(ProcessJson));
            }
            Process process = _model.Process(s[0].Key) ?? throw NotFound("Process", s[0].Key);
            if (s.Count == 1)
            {
                if (method == "DELETE") { _model.Processes.Remove(process); return null; }
                if (method == "PATCH") { ProcessUpdate(process, body); return null; }
                return ProcessJson(process);
            }
            if (s[1].Name == "tm1.Execute" || s[1].Name == "tm1.ExecuteWithReturn")
            {
                try
                {
                    RunProcess(process, body?["Parameters"] as JArray, null);
                }
                catch (ProcessAborted e) when (s[1].Name == "tm1.ExecuteWithReturn")
                {
                    return new JObject { ["ProcessExecuteStatusCode"] = "Aborted", ["ErrorLogFile"] = new JObject { ["Filename"] = e.Message } };
                }
                return s[1].Name == "tm1.Execute" ? null : new JObject { ["ProcessExecuteStatusCode"] = "CompletedSuccessfully", ["ErrorLogFile"] = null };
            }
            throw new HttpError(404, "Resource not found: " + s[1].Name);
        }

        /// <summary>
        /// A run checks its parameters against the process and is recorded with them; a process
        /// that uses only what Processes.cs runs is then run.
        /// </summary>
        private void RunProcess(Process process, JArray parameters, string chore)
        {
            var run = new ProcessRun { Process = process.Name, Chore = chore };
            foreach (ProcessParameter p in process.Parameters)
                run.Parameters[p.Name] = p.Value?.ToString() ?? "";
            if (parameters != null)
                foreach (JObject p in parameters)
                {
                    ProcessParameter defined = process.Parameters.FirstOrDefault(x => Model.Same(x.Name, (string)p["Name"]));
                    if (defined == null)
                        throw new HttpError(400, "Parameter '" + (string)p["Name"] + "' is not a parameter of process '" + process.Name + "'.");
                    run.Parameters[defined.Name] = p["Value"]?.ToString() ?? "";
                }
            _model.ProcessRuns.Add(run);
            Execute(process, run.Parameters);
        }

        private JObject ChoreJson(Chore c)
        {
            return new JObject
            {
                ["Name"] = c.Name,
                ["Active"] = c.Active,
                ["StartTime"] = c.StartTime,
                ["Frequency"] = c.Frequency,
                ["ExecutionMode"] = c.ExecutionMode,
                ["Tasks"] = new JArray(c.Tasks.Select((t, i) => new JObject
                {
                    ["Step"] = i,
                    ["Process"] = Named(t.Process),
                    ["Parameters"] = new JArray(t.Parameters.Select(p => new JObject { ["Name"] = p.Name, ["Value"] = p.Value }))
                }))
            };
        }

        private object Chores(string method, List<Segment> s, JToken body)
        {
            if (s[0].Key == null)
            {
                if (method == "POST")
                    return ChoreCreate(body);
                return List(_model.Chores.Select(ChoreJson));
            }
            Chore chore = _model.Chore(s[0].Key) ?? throw NotFound("Chore", s[0].Key);
            if (s.Count == 1)
            {
                if (method == "DELETE") { _model.Chores.Remove(chore); return null; }
                return ChoreJson(chore);
            }
            switch (s[1].Name)
            {
                case "tm1.Activate": chore.Active = true; return null;
                case "tm1.Deactivate": chore.Active = false; return null;
                case "tm1.Execute":
                    foreach (ChoreTask task in chore.Tasks)
                    {
                        Process process = _model.Process(task.Process) ?? throw NotFound("Process", task.Process);
                        RunProcess(process, new JArray(task.Parameters.Select(p => new JObject { ["Name"] = p.Name, ["Value"] = p.Value })), chore.Name);
                    }
                    return null;
                case "Tasks":
                    return ChoreJson(chore)["Tasks"];
            }
            throw new HttpError(404, "Resource not found: " + s[1].Name);
        }
    }
}
