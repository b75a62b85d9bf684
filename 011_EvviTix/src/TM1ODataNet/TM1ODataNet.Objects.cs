/*
 * Creates, changes, runs and deletes TM1 server objects: subsets, attributes, dimensions and
 * elements, cubes and rules, processes, chores, and the folders, links and documents under
 * Applications and Blobs. Each change sends a JSON body to an OData path through Post, Patch,
 * Delete or Send. Objects are linked with "@odata.bind" properties that hold paths built by Key
 * and HierarchyPath. Several writes call Exists first, either to choose between creating and
 * updating or to create missing parent folders one by one in order. The readers of process, chore
 * and application definitions map the JSON back into ES objects, in the same shapes ProcessBody
 * and TM1ChoreCreateByDefn write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ESObjects;
using Newtonsoft.Json.Linq;

namespace EvviTix.ES
{
    public partial class TM1ODataNet
    {
        // ------------------------------------------------------------------ subsets

        private JObject SubsetBody(ESSubsetDefn defn)
        {
            // A definition without DimName uses its Name as the dimension name.
            string dimName = String.IsNullOrEmpty(defn.DimName) ? defn.Name : defn.DimName;
            var body = new JObject();
            // Content comes from the first source present: the subset's own MDX, then the
            // library's MDX through LibraryToMDX, then the static member list. Member names become
            // element paths; empty names are dropped, and a null list gives an empty array.
            if (!String.IsNullOrEmpty(defn.MDX))
                body["Expression"] = defn.MDX;
            else if (defn.Library != null && !String.IsNullOrEmpty(defn.Library.MDX))
                body["Expression"] = defn.LibraryToMDX();
            else
                body["Elements@odata.bind"] = new JArray((defn.Members ?? new ESDimensionMemberList()).Where(m => !String.IsNullOrEmpty(m)).Select(m => HierarchyPath(dimName) + "/Elements" + Key(m)));
            // Alias is always sent, as "" when the definition has none.
            body["Alias"] = defn.Alias ?? "";
            return body;
        }

        public void TM1SubsetCreateByDefn(ESSubsetDefn defn)
        {
            JObject body = SubsetBody(defn);
            // Only creation sets Name and the hierarchy binding; the Patch in TM1SubsetPatchByDefn
            // sends the content fields alone.
            body["Name"] = defn.Name;
            body["Hierarchy@odata.bind"] = HierarchyPath(defn.DimName);
            // SubsetsPath with the Private flag chooses between the private and the public subset
            // collection.
            Post(SubsetsPath(defn.DimName, defn.Private), body);
        }

        public void TM1SubsetPatchByDefn(ESSubsetDefn defn)
        {
            Patch(SubsetsPath(defn.DimName, defn.Private) + Key(defn.Name), SubsetBody(defn));
        }

        public void TM1SubsetEmpty(string dimName, string subsetName, bool isPrivate)
        {
            // Deleting the Elements/$ref references removes the subset's members, not the subset.
            Delete(SubsetsPath(dimName, isPrivate) + Key(subsetName) + "/Elements/$ref");
        }

        public void TM1SubsetDelete(string dimName, string subsetName, bool isPrivate)
        {
            Delete(SubsetsPath(dimName, isPrivate) + Key(subsetName));
        }

        // ------------------------------------------------------------------ attributes

        public void TM1AttributeValueSet(string dimName, string elemName, string attrName, string value, int versionMajor, int versionMinor)
        {
            // The nested Attributes object carries only this one attribute, so the element's other
            // attribute values are not part of the request.
            Patch(HierarchyPath(dimName) + "/Elements" + Key(elemName), new JObject { ["Attributes"] = new JObject { [attrName] = value } });
        }

        /// <summary>Adds an attribute; type is "String", "Numeric" or "Alias" (S, N or A).</summary>
        public void TM1DimensionAttributeInsert(string dimName, string attrName, string type)
        {
            // Only the first letter counts: "numeric" or "N" gives Numeric, "alias" or "a" gives
            // Alias, and anything else, null included, gives String.
            string t = (type ?? "").ToUpperInvariant();
            string name = t.StartsWith("N") ? "Numeric" : t.StartsWith("A") ? "Alias" : "String";
            Post(HierarchyPath(dimName) + "/ElementAttributes", new JObject { ["Name"] = attrName, ["Type"] = name });
        }

        public void TM1AttributeDelete(string dimName, string attrName)
        {
            Delete(HierarchyPath(dimName) + "/ElementAttributes" + Key(attrName));
        }

        // ------------------------------------------------------------------ dimensions and elements

        private static string ElementType(string memberType)
        {
            string t = (memberType ?? "").ToUpperInvariant();
            // "C…" gives Consolidated and "S…" gives String; anything else, null included, is
            // Numeric.
            return t.StartsWith("C") ? "Consolidated" : t.StartsWith("S") ? "String" : "Numeric";
        }

        /// <summary>
        /// Creates a dimension; memberLookup, when given, holds its ESMembers by ID, with their
        /// children.
        /// </summary>
        public void TM1DimensionCreate(string dimName, Hashtable memberLookup)
        {
            // Only the ESMember values of the table are used; its keys are ignored.
            var members = (memberLookup ?? new Hashtable()).Values.OfType<ESMember>().ToList();
            // A member with children is Consolidated whatever its Type. Every parent–child pair
            // becomes an edge with weight 1, named by the members' IDs.
            var hierarchy = new JObject
            {
                ["Name"] = dimName,
                ["Elements"] = new JArray(members.Select(m => new JObject { ["Name"] = m.ID, ["Type"] = m.Children != null && m.Children.Count > 0 ? "Consolidated" : m.Type == ESMemberType.String ? "String" : "Numeric" })),
                ["Edges"] = new JArray(members.Where(m => m.Children != null).SelectMany(p => p.Children.Select(c => new JObject { ["ParentName"] = p.ID, ["ComponentName"] = c.ID, ["Weight"] = 1 })))
            };
            // The whole dimension, with one hierarchy of the same name, is created in a single
            // request.
            Post("Dimensions", new JObject { ["Name"] = dimName, ["Hierarchies"] = new JArray(hierarchy) });
        }

        public void TM1DimensionDelete(string dimName)
        {
            Delete("Dimensions" + Key(dimName));
        }

        /// <summary>Adds members and their children, each under its parent.</summary>
        public void TM1DimensionElementsInsert(string dimName, string hierarchyName, List<ESMember> members)
        {
            // Each top-level member is inserted without a parent, and InsertTree then walks down
            // depth first.
            foreach (ESMember member in members ?? new List<ESMember>())
                InsertTree(dimName, member, null);
        }

        private void InsertTree(string dimName, ESMember member, string parent)
        {
            // Parents are inserted before their children, so each child's parent binding points at
            // an element that already exists.
            bool consolidated = member.Children != null && member.Children.Count > 0 || member.Type == ESMemberType.Consolidated;
            TM1DimensionElementInsert(dimName, member.ID, parent, consolidated ? "C" : member.Type == ESMemberType.String ? "S" : "N", -1, 1);
            foreach (ESMember child in member.Children ?? new List<ESMember>())
                InsertTree(dimName, child, member.ID);
        }

        /// <summary>
        /// Adds an element (or, when it exists, adds it to the parent); memberType is N, S or C.
        /// </summary>
        public void TM1DimensionElementInsert(string dimName, string memberId, string parent, string memberType, int position, double weight)
        {
            // The position argument is not used in building the request.
            string path = HierarchyPath(dimName) + "/Elements";
            var body = new JObject { ["Name"] = memberId, ["Type"] = ElementType(memberType), ["Weight"] = weight };
            if (!String.IsNullOrEmpty(parent))
                body["Parents@odata.bind"] = new JArray(path + Key(parent));
            // A new element is created and bound to its parent in one Post. An existing element
            // only gets an edge to the parent, and if no parent is given, nothing is sent.
            if (!Exists(path + Key(memberId) + "?$select=Name"))
                Post(path, body);
            else if (!String.IsNullOrEmpty(parent))
                Post(HierarchyPath(dimName) + "/Edges", new JObject { ["ParentName"] = parent, ["ComponentName"] = memberId, ["Weight"] = weight });
        }

        /// <summary>Deletes an element, and first its children when deleteChildren is set.</summary>
        public void TM1DimensionElementDelete(string dimName, string elemName, bool deleteChildren)
        {
            string path = HierarchyPath(dimName) + "/Elements";
            // Only the direct components are deleted, one request each, before the element itself.
            if (deleteChildren)
                foreach (JToken child in Values(Get(path + Key(elemName) + "/Components?$select=Name")))
                    Delete(path + Key((string)child["Name"]));
            Delete(path + Key(elemName));
        }

        // ------------------------------------------------------------------ cubes and rules

        public void TM1CubeCreate(string cubeName, List<string> dimensions)
        {
            // The dimensions are bound by path in the order the list gives them.
            Post("Cubes", new JObject { ["Name"] = cubeName, ["Dimensions@odata.bind"] = new JArray(dimensions.Select(d => "Dimensions" + Key(d))) });
        }

        public void TM1CubeDelete(string cubeName)
        {
            Delete("Cubes" + Key(cubeName));
        }

        public TM1CubeDefn TM1CubeDefnGet(string cubeName)
        {
            // Both update stamps are kept as the text the server sends.
            JToken cube = Get("Cubes" + Key(cubeName) + "?$select=Name,LastSchemaUpdate,LastDataUpdate");
            return new TM1CubeDefn { LastSchemaUpdate = (string)cube["LastSchemaUpdate"], LastDataUpdate = (string)cube["LastDataUpdate"] };
        }

        public ESRuleDefn TM1RuleDefnGet(string cubeName)
        {
            JToken cube = Get("Cubes" + Key(cubeName) + "?$select=Name,Rules");
            // A cube without rules yields an empty Rule rather than null.
            return new ESRuleDefn { CubeName = (string)cube["Name"], Rule = (string)cube["Rules"] ?? "" };
        }

        public void TM1CubeRuleCreate(string cubeName, string rule)
        {
            Patch("Cubes" + Key(cubeName), new JObject { ["Rules"] = rule ?? "" });
        }

        public void TM1CubeRuleDelete(string cubeName)
        {
            // Rules are removed by emptying the Rules property; the cube stays.
            Patch("Cubes" + Key(cubeName), new JObject { ["Rules"] = "" });
        }

        // ------------------------------------------------------------------ processes

        public ESProcessDefn TM1ProcessDefnGet(string processName)
        {
            // Missing procedure texts become "". A parameter's Value is converted with the
            // invariant culture, so 5 becomes "5" and null becomes "". Type is Numeric only for
            // "Numeric", compared case-insensitively.
            JToken p = Get("Processes" + Key(processName));
            var defn = new ESProcessDefn
            {
                Name = (string)p["Name"],
                Prolog = (string)p["PrologProcedure"] ?? "",
                MetaData = (string)p["MetadataProcedure"] ?? "",
                Data = (string)p["DataProcedure"] ?? "",
                Epilog = (string)p["EpilogProcedure"] ?? "",
                Parameters = (p["Parameters"] as JArray ?? new JArray()).Select(x => new ESProcessParameter
                {
                    Name = (string)x["Name"],
                    Prompt = (string)x["Prompt"] ?? "",
                    Default = x["Value"] == null || x["Value"].Type == JTokenType.Null ? "" : Convert.ToString(((JValue)x["Value"]).Value, CultureInfo.InvariantCulture),
                    Type = String.Equals((string)x["Type"], "Numeric", StringComparison.OrdinalIgnoreCase) ? ESProcessParameterType.Numeric : ESProcessParameterType.String
                }).ToList()
            };
            JToken source = p["DataSource"];
            // A process without DataSource reads as "None". Only ASCII, ODBC, TM1CubeView and
            // TM1DimensionSubset map to a source type; any other value gives None.
            string type = (string)source?["Type"] ?? "None";
            defn.Datasource = new ESProcessDatasource
            {
                Type = type == "ASCII" ? ESProcessDatasourceType.CHARACTERDELIMITED : type == "ODBC" ? ESProcessDatasourceType.ODBC : type == "TM1CubeView" ? ESProcessDatasourceType.VIEW : type == "TM1DimensionSubset" ? ESProcessDatasourceType.SUBSET : ESProcessDatasourceType.None,
                Filename = (string)source?["dataSourceNameForServer"],
                LocalFilename = (string)source?["dataSourceNameForClient"],
                Delimiter = (string)source?["asciiDelimiterChar"],
                Query = (string)source?["query"],
                Cube = (string)source?["dataSourceNameForServer"],
                View = (string)source?["view"],
                Subset = (string)source?["subset"]
            };
            // Variables keep the array order. Index counts from 0 and VarPosition from 1, so the
            // second variable gets Index 1 and VarPosition 2.
            defn.Datasource.Columns = (p["Variables"] as JArray ?? new JArray()).Select((v, i) => new ESProcessColumn
            {
                Name = (string)v["Name"],
                Index = i,
                VarPosition = i + 1,
                Type = String.Equals((string)v["Type"], "Numeric", StringComparison.OrdinalIgnoreCase) ? ESProcessVarType.Numeric : ESProcessVarType.String
            }).ToList();
            return defn;
        }

        private static JObject ProcessBody(ESProcessDefn defn)
        {
            // A Numeric parameter whose default parses, e.g. "12.5", is sent as the JSON number
            // 12.5. An unparsable default is sent as its text, and a null default as "".
            var body = new JObject
            {
                ["Name"] = defn.Name,
                ["PrologProcedure"] = defn.Prolog ?? "",
                ["MetadataProcedure"] = defn.MetaData ?? "",
                ["DataProcedure"] = defn.Data ?? "",
                ["EpilogProcedure"] = defn.Epilog ?? "",
                ["Parameters"] = new JArray((defn.Parameters ?? new List<ESProcessParameter>()).Select(p => new JObject
                {
                    ["Name"] = p.Name,
                    ["Prompt"] = p.Prompt ?? "",
                    ["Value"] = p.Type == ESProcessParameterType.Numeric && double.TryParse(p.Default, NumberStyles.Any, CultureInfo.InvariantCulture, out double number) ? (JToken)number : p.Default ?? "",
                    ["Type"] = p.Type == ESProcessParameterType.Numeric ? "Numeric" : "String"
                }))
            };
            ESProcessDatasource source = defn.Datasource;
            // With no datasource, or type None, neither DataSource nor Variables is sent.
            if (source != null && source.Type != ESProcessDatasourceType.None)
            {
                var json = new JObject();
                switch (source.Type)
                {
                    case ESProcessDatasourceType.ODBC:
                        json["Type"] = "ODBC"; json["dataSourceNameForServer"] = source.DSN; json["query"] = source.Query; json["userName"] = source.Username;
                        break;
                    case ESProcessDatasourceType.VIEW:
                        json["Type"] = "TM1CubeView"; json["dataSourceNameForServer"] = source.Cube; json["view"] = source.View;
                        break;
                    case ESProcessDatasourceType.SUBSET:
                        json["Type"] = "TM1DimensionSubset"; json["dataSourceNameForServer"] = source.Dimension; json["subset"] = source.Subset;
                        break;
                    // Every type other than ODBC, VIEW and SUBSET, CHARACTERDELIMITED included, is
                    // written as an ASCII source.
                    default:
                        json["Type"] = "ASCII"; json["dataSourceNameForServer"] = source.Filename; json["dataSourceNameForClient"] = source.LocalFilename;
                        // An empty delimiter becomes a comma, and the two characters \t become a
                        // real tab.
                        json["asciiDelimiterChar"] = String.IsNullOrEmpty(source.Delimiter) ? "," : source.Delimiter.Replace("\\t", "\t");
                        json["asciiHeaderRecords"] = source.HeaderRecords;
                        break;
                }
                body["DataSource"] = json;
                // Variables are sent in VarPosition order, whatever order the Columns list holds
                // them in.
                body["Variables"] = new JArray((source.Columns ?? new List<ESProcessColumn>()).OrderBy(c => c.VarPosition).Select(c => new JObject
                {
                    ["Name"] = c.Name,
                    ["Type"] = c.Type == ESProcessVarType.Numeric ? "Numeric" : "String",
                    ["Position"] = c.VarPosition
                }));
            }
            return body;
        }

        public void TM1ProcessCreateByDefn(ESProcessDefn processDefn)
        {
            // The same body updates an existing process or creates a new one, so the call works
            // either way.
            if (Exists("Processes" + Key(processDefn.Name) + "?$select=Name"))
                Patch("Processes" + Key(processDefn.Name), ProcessBody(processDefn));
            else
                Post("Processes", ProcessBody(processDefn));
        }

        public void TM1ProcessDelete(string processName)
        {
            Delete("Processes" + Key(processName));
        }

        /// <summary>
        /// Runs a process with these parameter values and throws when it doesn't complete.
        /// </summary>
        public void TM1ExecuteProcessByName(string processName, List<ESProcessParameter> parameters)
        {
            // Parameters without a name are dropped, and each value is sent as the Default text
            // ("" when null).
            var body = new JObject
            {
                ["Parameters"] = new JArray((parameters ?? new List<ESProcessParameter>()).Where(p => !String.IsNullOrEmpty(p.Name)).Select(p => new JObject { ["Name"] = p.Name, ["Value"] = p.Default ?? "" }))
            };
            JToken result = Post("Processes" + Key(processName) + "/tm1.ExecuteWithReturn", body);
            // A missing status code doesn't throw. Any status other than CompletedSuccessfully
            // throws, with the error log's file name added when the reply names one.
            string status = (string)result?["ProcessExecuteStatusCode"];
            if (status != null && status != "CompletedSuccessfully")
                throw new Exception("Process [" + processName + "] ended with status " + status + ". " + (string)result["ErrorLogFile"]?["Filename"]);
        }

        // ------------------------------------------------------------------ chores

        private static readonly Regex Duration = new Regex(@"^P(?:(\d+)D)?(?:T(?:(\d+)H)?(?:(\d+)M)?(?:(\d+)S)?)?$");

        public ESChoreDefn TM1ChoreDefnGet(string choreName)
        {
            JToken c = Get("Chores" + Key(choreName) + "?$expand=Tasks($expand=Process($select=Name))");
            var defn = new ESChoreDefn
            {
                Name = (string)c["Name"],
                Active = (bool?)c["Active"] ?? false,
                StartTime = (string)c["StartTime"],
                Frequency = (string)c["Frequency"],
                Processes = (c["Tasks"] as JArray ?? new JArray()).Select(t => new ESChoreProcess
                {
                    Name = (string)t["Process"]?["Name"],
                    Parameters = (t["Parameters"] as JArray ?? new JArray()).Select((p, i) => new ESChoreProcessParam
                    {
                        Name = (string)p["Name"],
                        Value = p["Value"] == null || p["Value"].Type == JTokenType.Null ? "" : Convert.ToString(((JValue)p["Value"]).Value, CultureInfo.InvariantCulture),
                        Order = i
                    }).ToList()
                }).ToList()
            };
            // Frequency is read as a day-time duration: "P01DT02H30M00S" gives 1 day, 2 hours, 30
            // minutes and 0 seconds. A part that is absent counts as 0. A text that doesn't match,
            // such as one with years or months, leaves the four fields unset.
            Match m = Duration.Match(defn.Frequency ?? "");
            if (m.Success)
            {
                Func<int, int> part = g => m.Groups[g].Success ? int.Parse(m.Groups[g].Value) : 0;
                defn.Days = part(1);
                defn.Hours = part(2);
                defn.Minutes = part(3);
                defn.Seconds = part(4);
            }
            return defn;
        }

        public void TM1ChoreCreateByDefn(ESChoreDefn choreDefn)
        {
            // Without a Frequency, one is built from the parts: 1 day, 2 hours, 30 minutes and 0
            // seconds give "P01DT02H30M00S", the form TM1ChoreDefnGet parses. Values of 100 or
            // more print with more digits.
            string frequency = String.IsNullOrEmpty(choreDefn.Frequency)
                ? String.Format("P{0:00}DT{1:00}H{2:00}M{3:00}S", choreDefn.Days, choreDefn.Hours, choreDefn.Minutes, choreDefn.Seconds)
                : choreDefn.Frequency;
            // An empty StartTime becomes the current UTC time. The chore is always created
            // inactive; TM1ChoreActivate switches it on. Task parameters are sent in their Order.
            Post("Chores", new JObject
            {
                ["Name"] = choreDefn.Name,
                ["StartTime"] = String.IsNullOrEmpty(choreDefn.StartTime) ? DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") : choreDefn.StartTime,
                ["Frequency"] = frequency,
                ["Active"] = false,
                ["Tasks"] = new JArray((choreDefn.Processes ?? new List<ESChoreProcess>()).Select(p => new JObject
                {
                    ["Process@odata.bind"] = "Processes" + Key(p.Name),
                    ["Parameters"] = new JArray((p.Parameters ?? new List<ESChoreProcessParam>()).OrderBy(x => x.Order).Select(x => new JObject { ["Name"] = x.Name, ["Value"] = x.Value ?? "" }))
                }))
            });
        }

        public void TM1ChoreActivate(string choreName)
        {
            // A bound action that takes no body.
            Post("Chores" + Key(choreName) + "/tm1.Activate", null);
        }

        public void TM1ChoreExecute(string choreName)
        {
            Post("Chores" + Key(choreName) + "/tm1.Execute", null);
        }

        public void TM1ChoreDelete(string choreName)
        {
            Delete("Chores" + Key(choreName));
        }

        // ------------------------------------------------------------------ applications and blobs

        /// <summary>
        /// The Contents path of a folder: "Blobs" for blobs, else under "Applications"
        /// ("Applications/Reports" and "Reports" are the same folder).
        /// </summary>
        private static string FolderPath(string folder, bool blob)
        {
            // Backslashes become slashes and empty segments are dropped. The root is Blobs when a
            // blob has no path or the first segment is "Blobs", and Applications otherwise, so
            // ("Reports", true) still lands under Applications. A leading segment equal to the
            // chosen root is removed before the rest becomes nested Contents.
            var parts = (folder ?? "").Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            string root = blob && parts.Count == 0 || parts.Count > 0 && parts[0].Equals("Blobs", StringComparison.OrdinalIgnoreCase) ? "Blobs" : "Applications";
            if (parts.Count > 0 && parts[0].Equals(root, StringComparison.OrdinalIgnoreCase))
                parts.RemoveAt(0);
            return "Contents" + Key(root) + String.Concat(parts.Select(p => "/Contents" + Key(p)));
        }

        public ESApplicationDefn TM1ApplicationDefnGet(string name, string folderPath, bool includeContent)
        {
            string path = FolderPath(folderPath, false) + "/Contents" + Key(name);
            JToken entry = Get(path);
            // Here any type other than Folder or Link is read as Blob.
            string type = ((string)entry["@odata.type"] ?? "").Split('.').Last();
            var defn = new ESApplicationDefn
            {
                Name = (string)entry["Name"],
                ID = (string)entry["ID"] ?? (string)entry["Name"],
                TM1Path = folderPath,
                URL = (string)entry["URL"],
                Modified = (string)entry["LastUpdated"],
                ApplicationTypeEnum = type == "Folder" ? ESApplicationType.Folder : type == "Link" ? ESApplicationType.URL : ESApplicationType.Blob
            };
            defn.ApplicationType = defn.ApplicationTypeEnum.ToString();
            // Content is fetched only for a Document when includeContent is set. FileSize is the
            // byte count, and Data is that content decoded with Encoding.Default, as
            // TM1AplicationCreate encodes it.
            if (includeContent && type == "Document")
            {
                byte[] content = Send("GET", path + "/Document/Content", null);
                defn.FileSize = content.Length;
                defn.Data = Encoding.Default.GetString(content);
            }
            return defn;
        }

        private void EnsureFolders(string folderPath, bool blob)
        {
            var parts = (folderPath ?? "").Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // A leading Applications or Blobs segment is removed, since the root itself isn't
            // created.
            if (parts.Count > 0 && (parts[0].Equals("Applications", StringComparison.OrdinalIgnoreCase) || parts[0].Equals("Blobs", StringComparison.OrdinalIgnoreCase)))
                parts.RemoveAt(0);
            // Starting at the root, each missing folder is created inside the previous one, so
            // "A/B" makes A and then B under it.
            string path = FolderPath(blob ? "Blobs" : "", blob);
            foreach (string part in parts)
            {
                if (!Exists(path + "/Contents" + Key(part)))
                    Post(path + "/Contents", new JObject { ["@odata.type"] = "#ibm.tm1.api.v1.Folder", ["Name"] = part });
                path += "/Contents" + Key(part);
            }
        }

        /// <summary>
        /// Creates an application entry: a folder; a link to a URL; a document with the
        /// definition's Data, or with the content of the local file its URL names; an empty blob.
        /// </summary>
        public void TM1AplicationCreate(ESApplicationDefn defn)
        {
            // The entry is a blob when it has no path and Blob type, or when its path, after any
            // leading slashes, starts with "Blobs".
            bool blob = String.IsNullOrEmpty(defn.TM1Path) && defn.ApplicationTypeEnum == ESApplicationType.Blob
                || (defn.TM1Path ?? "").TrimStart('/').StartsWith("Blobs", StringComparison.OrdinalIgnoreCase);
            EnsureFolders(defn.TM1Path, blob);
            // For a Folder entry, only the folders along TM1Path are created.
            if (defn.ApplicationTypeEnum == ESApplicationType.Folder)
                return;
            // ID is the entry's name when set, else Name.
            string name = String.IsNullOrEmpty(defn.ID) ? defn.Name : defn.ID;
            string folder = FolderPath(defn.TM1Path, blob);
            // URL types become links, and so does an entry with no Data whose URL is not a local
            // file. Any existing entry with the name is deleted first, then the link is posted.
            if (defn.ApplicationTypeEnum == ESApplicationType.URL || defn.ApplicationTypeEnum == ESApplicationType.URLExternal
                || String.IsNullOrEmpty(defn.Data) && !String.IsNullOrEmpty(defn.URL) && !File.Exists(defn.URL))
            {
                if (Exists(folder + "/Contents" + Key(name)))
                    Delete(folder + "/Contents" + Key(name));
                Post(folder + "/Contents", new JObject { ["@odata.type"] = "#ibm.tm1.api.v1.Link", ["Name"] = name, ["URL"] = defn.URL ?? "" });
                return;
            }
            // Content comes from Data, else from the local file the URL names, else it is empty.
            byte[] content = !String.IsNullOrEmpty(defn.Data) ? Encoding.Default.GetBytes(defn.Data)
                : !String.IsNullOrEmpty(defn.URL) ? File.ReadAllBytes(defn.URL) : new byte[0];
            // The document is created only when it is missing, so the PUT overwrites the content
            // of an existing one.
            if (!Exists(folder + "/Contents" + Key(name)))
                Post(folder + "/Contents", new JObject { ["@odata.type"] = "#ibm.tm1.api.v1.Document", ["Name"] = name });
            Send("PUT", folder + "/Contents" + Key(name) + "/Document/Content", content, "application/octet-stream");
        }

        /// <summary>Deletes an entry, or its folder when no entry is named. As on creation, an
        /// empty path is the applications' root, or the Blobs folder for a blob.</summary>
        public void TM1AplicationDelete(ESApplicationDefn defn)
        {
            // With no name, the path is the folder itself, so the folder is what gets deleted.
            string name = String.IsNullOrEmpty(defn.ID) ? defn.Name : defn.ID;
            bool blob = String.IsNullOrEmpty(defn.TM1Path) && defn.ApplicationTypeEnum == ESApplicationType.Blob
                || (defn.TM1Path ?? "").TrimStart('/').StartsWith("Blobs", StringComparison.OrdinalIgnoreCase);
            string folder = FolderPath(defn.TM1Path, blob);
            string path = String.IsNullOrEmpty(name) ? folder : folder + "/Contents" + Key(name);
            // The Exists check means a missing entry is no error.
            if (Exists(path))
                Delete(path);
        }
    }
}
