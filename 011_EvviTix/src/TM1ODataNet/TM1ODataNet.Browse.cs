/*
 * Reads the TM1 server's metadata over its OData REST API and maps the JSON replies into ES lists
 * and definition objects. Each method builds a resource path, often with $select and $expand so
 * only the needed fields come back in one request. It hands the path to Get, then walks the
 * returned items through Values. Object names go into paths through Key and HierarchyPath. Listing
 * methods skip names that IsControlObject flags unless told to include them. Where private and
 * public sets both exist, the private ones are added first, so a public object with the same name
 * is left out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ESObjects;
using Newtonsoft.Json.Linq;

namespace EvviTix.ES
{
    public partial class TM1ODataNet
    {
        /// <summary>
        /// Makes one request for the Configuration resource. A missing number becomes 0 and a
        /// missing flag becomes false, through the nullable casts; missing text fields stay null.
        /// </summary>
        public TM1ServerInformation GetServerInformation()
        {
            JToken c = Get("Configuration");
            string version = (string)c["ProductVersion"] ?? "";
            // The version is split on dots, so "11.8.01000.3" gives major 11 and minor 8. A
            // missing or non-numeric part gives 0, and an absent ProductVersion is read as "".
            string[] parts = version.Split('.');
            int major, minor;
            // ClientCAMURI takes the first entry of the ClientCAMURIs array when that array
            // exists, and only otherwise reads a single ClientCAMURI field.
            return new TM1ServerInformation
            {
                ServerName = (string)c["ServerName"],
                AdminHost = (string)c["AdminHost"],
                ProductVersion = version,
                VersionMajor = parts.Length > 0 && int.TryParse(parts[0], out major) ? major : 0,
                VersionMinor = parts.Length > 1 && int.TryParse(parts[1], out minor) ? minor : 0,
                PortNumber = (int?)c["PortNumber"] ?? 0,
                ClientMessagePortNumber = (int?)c["ClientMessagePortNumber"] ?? 0,
                HTTPPortNumber = (int?)c["HTTPPortNumber"] ?? 0,
                IntegratedSecurityMode = (bool?)c["IntegratedSecurityMode"] ?? false,
                SecurityMode = (string)c["SecurityMode"],
                PrincipalName = (string)c["PrincipalName"],
                SecurityPackageName = (string)c["SecurityPackageName"],
                ClientCAMURIs = (c["ClientCAMURIs"] as JArray)?.Select(x => (string)x).ToList() ?? new List<string>(),
                ClientCAMURI = (c["ClientCAMURIs"] as JArray)?.Select(x => (string)x).FirstOrDefault() ?? (string)c["ClientCAMURI"],
                WebCAMURI = (string)c["WebCAMURI"],
                ClientPingCAMPassport = (int?)c["ClientPingCAMPassport"] ?? 0,
                ServerCAMURI = (string)c["ServerCAMURI"],
                AllowSeparateNandCRules = (bool?)c["AllowSeparateNandCRules"] ?? false,
                DistributedOutputDir = (string)c["DistributedOutputDir"],
                DisableSandboxing = (bool?)c["DisableSandboxing"] ?? false,
                JobQueuing = (bool?)c["JobQueuing"] ?? false,
                ForceReevaluationOfFeedersForFedCellsOnDataChange = (bool?)c["ForceReevaluationOfFeedersForFedCellsOnDataChange"] ?? false,
                DataBaseDirectory = (string)c["DataBaseDirectory"],
                UnicodeUpperLowerCase = (bool?)c["UnicodeUpperLowerCase"] ?? false
            };
        }

        public string TM1ServerName()
        {
            // The OData $value segment asks for the bare property value rather than a JSON object
            // around it.
            return (string)Get("Configuration/ServerName/$value");
        }

        public ESList TM1ServerCubes(bool includeControlObjects)
        {
            var list = new ESList { Type = ESListType.Cubes };
            // Only the view names are expanded, so HasChildren can be set without a further
            // request per cube.
            foreach (JToken cube in Values(Get("Cubes?$select=Name&$expand=Views($select=Name)")))
            {
                string name = (string)cube["Name"];
                if (!includeControlObjects && IsControlObject(name))
                    continue;
                // The lifted comparison is false when Views is missing or not an array, so such a
                // cube shows no children.
                list.Items.Add(new ESCubeItem { Name = name, ID = name, Type = ESObjectType.TM1, HasChildren = (cube["Views"] as JArray)?.Count > 0 });
            }
            return list;
        }

        public ESDimensionList TM1ServerDimensions(bool includeControlObjects)
        {
            var list = new ESDimensionList { Type = ESListType.Dimensions };
            // Every hierarchy's name and Cardinality come back in the same request as the
            // dimension.
            foreach (JToken dim in Values(Get("Dimensions?$select=Name&$expand=Hierarchies($select=Name,Cardinality)")))
            {
                string name = (string)dim["Name"];
                if (!includeControlObjects && IsControlObject(name))
                    continue;
                // Only the hierarchy whose name equals the dimension's (by CompareStrings) gives
                // the item its size; when none matches, the size is 0.
                JToken hierarchy = (dim["Hierarchies"] as JArray)?.FirstOrDefault(h => CompareStrings((string)h["Name"], name) == 0);
                list.Items.Add(new ESDimensionItem(name, (int?)hierarchy?["Cardinality"] ?? 0) { Type = ESObjectType.TM1 });
            }
            return list;
        }

        /// <summary>
        /// The processes the user may see; "}" names are the server's own.
        /// </summary>
        public ESList TM1ServerProcesses(bool includeControlObjects, bool includePrivate)
        {
            var list = new ESList { Type = ESListType.Processes };
            // The includePrivate argument takes no part in this query; the list holds the names
            // the Processes collection returns.
            foreach (JToken process in Values(Get("Processes?$select=Name")))
            {
                string name = (string)process["Name"];
                if (!includeControlObjects && IsControlObject(name))
                    continue;
                list.Items.Add(new ESListItem { Name = name, ID = name, Type = ESObjectType.TM1 });
            }
            return list;
        }

        public ESList TM1ServerChores(bool includeControlObjects)
        {
            var list = new ESList { Type = ESListType.Chores };
            foreach (JToken chore in Values(Get("Chores?$select=Name,Active")))
            {
                string name = (string)chore["Name"];
                if (!includeControlObjects && IsControlObject(name))
                    continue;
                list.Items.Add(new ESListItem { Name = name, ID = name, Type = ESObjectType.TM1 });
            }
            return list;
        }

        /// <summary>
        /// The chores that run the process.
        /// </summary>
        public ESList TM1ProcessChores(string processName)
        {
            var list = new ESList { Type = ESListType.Chores };
            // Every chore is read with its tasks' process names, and a chore is kept when any task
            // names this process. A chore without a Tasks array counts as having none, and a task
            // without a Process yields a null name that is compared like any other.
            foreach (JToken chore in Values(Get("Chores?$select=Name&$expand=Tasks($expand=Process($select=Name))")))
                if ((chore["Tasks"] as JArray ?? new JArray()).Any(t => CompareStrings((string)t["Process"]?["Name"], processName) == 0))
                    list.Items.Add(new ESListItem { Name = (string)chore["Name"], ID = (string)chore["Name"], Type = ESObjectType.TM1 });
            return list;
        }

        /// <summary>
        /// The tree of the server's Applications folder.
        /// </summary>
        public List<ESApplication> TM1ServerApplications()
        {
            // $levels=max expands nested folder contents in a single reply, so ToApplication can
            // recurse over the JSON without more requests.
            return Values(Get("Contents('Applications')/Contents?$expand=tm1.Folder/Contents($levels=max)"))
                .Select(c => ToApplication(c, "Applications")).ToList();
        }

        private static ESApplication ToApplication(JToken content, string parentPath)
        {
            // The last dot segment of @odata.type decides the kind: "#ibm.tm1.api.v1.Folder" gives
            // "Folder". Folder, Link and Document map to Folder, URL and Blob; anything else is
            // Unknown.
            string type = ((string)content["@odata.type"] ?? "").Split('.').Last();
            string name = (string)content["Name"];
            var app = new ESApplication
            {
                ID = (string)content["ID"] ?? name,
                Name = name,
                URL = (string)content["URL"],
                TM1Path = parentPath,
                ApplicationTypeEnum = type == "Folder" ? ESApplicationType.Folder : type == "Link" ? ESApplicationType.URL : type == "Document" ? ESApplicationType.Blob : ESApplicationType.Unknown
            };
            // ApplicationType carries the enum's name as text, e.g. "Folder".
            app.ApplicationType = app.ApplicationTypeEnum.ToString();
            // Children get the path below this entry, so a Reports folder's items have TM1Path
            // "Applications/Reports".
            if (content["Contents"] is JArray children)
                app.Children = children.Select(c => ToApplication(c, parentPath + "/" + name)).ToList();
            return app;
        }

        public List<ESDimension> TM1CubeDimensions(string cubeName)
        {
            // The server's dimension name serves as Name, ID and DimName alike.
            return Values(Get("Cubes" + Key(cubeName) + "/Dimensions?$select=Name"))
                .Select(d => new ESDimension { Name = (string)d["Name"], ID = (string)d["Name"], DimName = (string)d["Name"] }).ToList();
        }

        public ESList TM1CubeViews(string cubeName, bool includePrivate)
        {
            var list = new ESList { Type = ESListType.Views };
            // Private views are listed first. A public view whose name matches one of them by
            // CompareStrings is then skipped, so the private view stands in for it.
            if (includePrivate)
                foreach (JToken view in Values(Get("Cubes" + Key(cubeName) + "/PrivateViews?$select=Name")))
                    list.Items.Add(new ESViewItem { Name = (string)view["Name"], ID = (string)view["Name"], Type = ESObjectType.PrivateLocalView });
            foreach (JToken view in Values(Get("Cubes" + Key(cubeName) + "/Views?$select=Name")))
                if (!list.Items.Any(x => CompareStrings(x.Name, (string)view["Name"]) == 0))
                    list.Items.Add(new ESViewItem { Name = (string)view["Name"], ID = (string)view["Name"], Type = ESObjectType.PublicLocalView });
            return list;
        }

        public ESSubsetList TM1DimensionSubsets(string dimName, bool includePrivate)
        {
            var list = new ESSubsetList { Type = ESListType.Subsets };
            // As with views, private subsets come first, and a public subset with the same name is
            // not added.
            if (includePrivate)
                foreach (JToken subset in Values(Get(HierarchyPath(dimName) + "/PrivateSubsets?$select=Name")))
                    list.Items.Add(new ESSubsetItem { Name = (string)subset["Name"], ID = (string)subset["Name"], Type = ESObjectType.Private });
            foreach (JToken subset in Values(Get(HierarchyPath(dimName) + "/Subsets?$select=Name")))
                if (!list.Items.Any(x => CompareStrings(x.Name, (string)subset["Name"]) == 0))
                    list.Items.Add(new ESSubsetItem { Name = (string)subset["Name"], ID = (string)subset["Name"], Type = ESObjectType.Public });
            return list;
        }

        private static ESAttributeType AttributeType(string type)
        {
            // The comparison is case-insensitive. Any type other than numeric or alias, null
            // included, is treated as String.
            switch ((type ?? "").ToLowerInvariant())
            {
                case "numeric": return ESAttributeType.Numeric;
                case "alias": return ESAttributeType.Alias;
                default: return ESAttributeType.String;
            }
        }

        public List<ESAttribute> TM1DimensionAttributes(string dimName)
        {
            // Every attribute read from the server is marked as not custom.
            return Values(Get(HierarchyPath(dimName) + "/ElementAttributes?$select=Name,Type"))
                .Select(a => new ESAttribute { Name = (string)a["Name"], DataType = AttributeType((string)a["Type"]), IsCustom = false }).ToList();
        }

        public bool TM1DimensionExists(string dimName)
        {
            // Selecting only Name keeps the reply small, since only whether the dimension exists
            // matters.
            return Exists("Dimensions" + Key(dimName) + "?$select=Name");
        }

        public int TM1DimensionDepthGet(string dimName)
        {
            // The $count reply is read as text and parsed with the invariant culture; int.Parse
            // throws if the reply isn't a whole number.
            return int.Parse((string)Get(HierarchyPath(dimName) + "/Levels/$count"), CultureInfo.InvariantCulture);
        }

        public int TM1DimensionSizeGet(string dimName)
        {
            return int.Parse((string)Get(HierarchyPath(dimName) + "/Elements/$count"), CultureInfo.InvariantCulture);
        }

        public int TM1SubsetSizeGet(string dimName, string subsetName)
        {
            return int.Parse((string)Get(HierarchyPath(dimName) + "/Subsets" + Key(subsetName) + "/Elements/$count"), CultureInfo.InvariantCulture);
        }

        public string TM1AttributeValueGet(string dimName, string elemName, string attrName)
        {
            // The attribute name is URI-escaped into the $select, and the reply's Attributes
            // object is then searched with CompareStrings for the matching property.
            JToken element = Get(HierarchyPath(dimName) + "/Elements" + Key(elemName) + "?$select=Attributes/" + Uri.EscapeDataString(attrName));
            JToken value = (element["Attributes"] as JObject)?.Properties().FirstOrDefault(p => CompareStrings(p.Name, attrName) == 0)?.Value;
            // A missing or null value gives "". Other values are converted with the invariant
            // culture, so the number 1.5 becomes "1.5" whatever the local settings.
            return value == null || value.Type == JTokenType.Null ? "" : Convert.ToString(((JValue)value).Value, CultureInfo.InvariantCulture);
        }
    }
}
