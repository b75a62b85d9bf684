/*
 * Reads subsets and member selections of a dimension hierarchy over the server's OData API.
 * GetSubset builds an MDX set from a dimension or subset definition with SelectionMdx and
 * evaluates it with EvaluateSet. It then reads every element of the hierarchy, so that parents,
 * lineage, depth and aliases can be resolved even for members outside the selection. It turns each
 * selected element into an ESMember with MemberAttribute filling the requested attributes, and
 * nests members under selected parents unless BreakHierarchy is set. It sorts the result by ID
 * when a subset definition asks for it. The smaller methods answer existence, alias and expression
 * questions about one stored subset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ESObjects;
using Newtonsoft.Json.Linq;

namespace EvviTix.ES
{
    public partial class TM1ODataNet
    {
        /// <summary>
        /// Asks for each tuple's members with the fields that GetSubset reads (name, type, level,
        /// index, attributes and parent names), so a selected token can stand in for an element
        /// that is missing from the hierarchy read.
        /// </summary>
        private const string MemberExpand = "$expand=Tuples($expand=Members($select=Name,Type,Level,Index,Attributes;$expand=Parents($select=Name)))";

        /// <summary>
        /// isPrivate picks the private subsets collection instead of the public one; callers that
        /// never pass true only see public subsets.
        /// </summary>
        private static string SubsetsPath(string dimName, bool isPrivate)
        {
            return HierarchyPath(dimName) + (isPrivate ? "/PrivateSubsets" : "/Subsets");
        }

        public bool TM1SubsetExists(string dimName, string subsetName)
        {
            return Exists(SubsetsPath(dimName, false) + Key(subsetName) + "?$select=Name");
        }

        public bool TM1SubsetExistsPrivate(string dimName, string subsetName)
        {
            return Exists(SubsetsPath(dimName, true) + Key(subsetName) + "?$select=Name");
        }

        public string TM1SubsetAliasGet(string dimName, string subsetName, bool isPrivate)
        {
            // A missing or null Alias property casts to null, so the method returns "" rather than
            // null when the subset has no alias.
            return (string)Get(SubsetsPath(dimName, isPrivate) + Key(subsetName) + "?$select=Alias")["Alias"] ?? "";
        }

        public string TM1SubsetExpressionGet(string dimName, string subsetName, bool isPrivate)
        {
            return (string)Get(SubsetsPath(dimName, isPrivate) + Key(subsetName) + "?$select=Expression")["Expression"] ?? "";
        }

        /// <summary>The members that an MDX set expression selects, in its order.</summary>
        protected List<JToken> EvaluateSet(string mdx)
        {
            // A null answer or one without a Tuples array yields an empty list rather than an
            // exception.
            JToken answer = Post("ExecuteMDXSetExpression?" + MemberExpand, new JObject { ["MDX"] = mdx });
            // Only the first member of each tuple is kept, and tuples without members are dropped,
            // so a set of 3 one-member tuples gives 3 tokens in set order.
            return (answer?["Tuples"] as JArray ?? new JArray()).Select(t => t["Members"]?.First).Where(m => m != null).ToList();
        }

        /// <summary>
        /// A closing bracket inside a name is doubled so it can't end the bracketed identifier:
        /// dimension "Ac]c" and element "A" give "[Ac]]c].[A]".
        /// </summary>
        private static string MemberRef(string dimName, string element)
        {
            return "[" + dimName.Replace("]", "]]") + "].[" + element.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// The MDX of a dimension definition's member selection: its MDX, its subset, its
        /// members, or the whole dimension.
        /// </summary>
        protected static string SelectionMdx(string dimName, ESDimensionDefn defn)
        {
            // The sources take precedence in this order: the definition's MDX, then its subset
            // name, then its non-blank members, then every member of the dimension. A subset
            // name's double quotes are doubled to stay inside the string literal.
            string mdx;
            if (!String.IsNullOrEmpty(defn.MDX))
                mdx = defn.MDX;
            else if (!String.IsNullOrEmpty(defn.Subset))
                mdx = "{TM1SubsetToSet([" + dimName.Replace("]", "]]") + "], \"" + defn.Subset.Replace("\"", "\"\"") + "\")}";
            else if (defn.Members != null && defn.Members.Count(m => !String.IsNullOrEmpty(m)) > 0)
                mdx = "{" + String.Join(",", defn.Members.Where(m => !String.IsNullOrEmpty(m)).Select(m => MemberRef(dimName, m))) + "}";
            else
                mdx = "{TM1SubsetAll([" + dimName.Replace("]", "]]") + "])}";
            // A positive MemberLimit wraps whatever set was chosen: a limit of 10 gives
            // "{TopCount(<set>, 10)}"; 0 or less leaves the set unlimited.
            if (defn.MemberLimit > 0)
                mdx = "{TopCount(" + mdx + ", " + defn.MemberLimit + ")}";
            return mdx;
        }

        /// <summary>
        /// Matching ignores case; null, "Numeric" and any unrecognised type string all map to
        /// Numeric.
        /// </summary>
        private static ESMemberType MemberType(string type)
        {
            switch ((type ?? "").ToLowerInvariant())
            {
                case "consolidated": return ESMemberType.Consolidated;
                case "string": return ESMemberType.String;
                default: return ESMemberType.Numeric;
            }
        }

        /// <summary>
        /// The members that a dimension or subset definition selects, with the attributes it
        /// asks for. Unless BreakHierarchy is set, a member whose parent is also selected is
        /// its parent's child; IncludeHierarchy adds each member's lineage from the root.
        /// </summary>
        public ESSubset GetSubset(ESDimensionDefn defn)
        {
            var subsetDefn = defn as ESSubsetDefn;
            // A subset definition's own DimName wins; otherwise the definition's Name is taken as
            // the dimension.
            string dimName = subsetDefn != null && !String.IsNullOrEmpty(subsetDefn.DimName) ? subsetDefn.DimName : defn.Name;
            // A definition by its MDX alone names its dimension there, in its first [name].
            if (String.IsNullOrEmpty(dimName) && !String.IsNullOrEmpty(defn.MDX))
                dimName = Regex.Match(defn.MDX, @"\[((?:[^\]]|\]\])*)\]").Groups[1].Value.Replace("]]", "]");
            List<JToken> selected = EvaluateSet(SelectionMdx(dimName, defn));

            // Blank attribute names are dropped, while order and duplicates are kept, so each
            // requested name yields one attribute per member.
            List<ESAttribute> attributeDefns = TM1DimensionAttributes(dimName);
            var requested = (defn.Attributes ?? new List<ESAttributeDefn>()).Where(a => !String.IsNullOrEmpty(a.Name)).Select(a => a.Name).ToList();

            // The whole dimension is read when lineage or depths need members outside the selection.
            var all = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
            // Elements are keyed case-insensitively; an element name seen twice keeps its later
            // token.
            foreach (JToken e in Values(Get(HierarchyPath(dimName) + "/Elements?$select=Name,Type,Level,Index,Attributes&$expand=Parents($select=Name)")))
                all[(string)e["Name"]] = e;

            // Only parents that exist among the hierarchy's elements count; an element with none,
            // or with no Parents array, gets null and is treated as a root.
            Func<JToken, string> firstParent = e => (e["Parents"] as JArray)?.Select(p => (string)p["Name"]).FirstOrDefault(p => all.ContainsKey(p));
            // Walks first parents upward and inserts each at the front, so the root comes first:
            // Q1 under 2024 under All gives [All, 2024]. The seen set ends the walk if a name
            // repeats, so a cycle in parents can't loop forever.
            Func<JToken, List<JToken>> lineage = e =>
            {
                var chain = new List<JToken>();
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (string p = firstParent(e); p != null && seen.Add(p); p = firstParent(all[p]))
                    chain.Insert(0, all[p]);
                return chain;
            };

            Func<JToken, bool, ESMember> toMember = null;
            toMember = (e, withAttributes) =>
            {
                string id = (string)e["Name"];
                // ID always stays the element name; Name starts as the element name and is
                // replaced only by a non-empty alias value.
                var member = new ESMember
                {
                    ID = id,
                    Name = id,
                    DimName = dimName,
                    Type = MemberType((string)e["Type"]),
                    Level = (int?)e["Level"] ?? 0,
                    Index = (int?)e["Index"] ?? 0,
                    ParentId = firstParent(e),
                    IsRoot = firstParent(e) == null
                };
                // Depth is the number of ancestors on the first-parent chain, so a root has depth
                // 0.
                member.Depth = lineage(e).Count;
                JObject values = e["Attributes"] as JObject ?? new JObject();
                if (!String.IsNullOrEmpty(defn.Alias))
                {
                    JToken alias = values.Properties().FirstOrDefault(p => CompareStrings(p.Name, defn.Alias) == 0)?.Value;
                    if (alias != null && (string)alias != "")
                        member.Name = (string)alias;
                }
                // Members inside a Hierarchy list get attributes only when
                // IncludeAttributesInHierarchy is passed as withAttributes.
                if (withAttributes && requested.Count > 0)
                {
                    member.Attributes = new List<ESAttribute>();
                    foreach (string name in requested)
                        member.Attributes.Add(MemberAttribute(member, name, values, attributeDefns));
                }
                return member;
            };

            // The full element from the hierarchy read is preferred; a selected name that isn't
            // among the elements falls back to the token the set evaluation returned.
            var members = selected.Select(e => toMember(all.ContainsKey((string)e["Name"]) ? all[(string)e["Name"]] : e, true)).ToList();
            if (defn.IncludeHierarchy)
                for (int i = 0; i < members.Count; i++)
                {
                    // members[i] and selected[i] line up because Select keeps the selection's
                    // order and count.
                    JToken element = all.ContainsKey(members[i].ID) ? all[members[i].ID] : selected[i];
                    members[i].Hierarchy = lineage(element).Select(a => toMember(a, defn.IncludeAttributesInHierarchy)).ToList();
                    if (defn.IncludeMemberInHierarchy)
                        members[i].Hierarchy.Add(toMember(element, defn.IncludeAttributesInHierarchy));
                }

            var subset = new ESSubset
            {
                DimName = dimName,
                SubsetName = subsetDefn != null ? subsetDefn.Name : defn.Subset,
                Attributes = requested.Select(n => new ESAttribute { Name = n, DataType = attributeDefns.FirstOrDefault(a => CompareStrings(a.Name, n) == 0)?.DataType }).ToList(),
                DimensionMemberDepth = all.Values.Select(e => (int?)e["Level"] ?? 0).DefaultIfEmpty(-1).Max() + 1,
                DimensionAttributeCount = attributeDefns.Count
            };
            if (defn.BreakHierarchy)
                subset.Members = members;
            else
            {
                // Members are walked in selection order, and each goes under the first of its
                // parents already placed. A parent must therefore come before its child to receive
                // it. A child that precedes its parent stays at the top level. The placement
                // parent can differ from ParentId, which looks at the whole hierarchy. For a
                // duplicate ID, the first occurrence keeps the byId slot.
                var byId = new Dictionary<string, ESMember>(StringComparer.OrdinalIgnoreCase);
                foreach (ESMember member in members)
                {
                    ESMember parent;
                    JToken element = all.ContainsKey(member.ID) ? all[member.ID] : null;
                    string parentId = element == null ? null : (element["Parents"] as JArray)?.Select(p => (string)p["Name"]).FirstOrDefault(byId.ContainsKey);
                    if (parentId != null && byId.TryGetValue(parentId, out parent))
                    {
                        parent.Children = parent.Children ?? new List<ESMember>();
                        parent.Children.Add(member);
                    }
                    else
                        subset.Members.Add(member);
                    if (!byId.ContainsKey(member.ID))
                        byId[member.ID] = member;
                }
            }
            // Sorting applies only to a subset definition; a plain dimension definition keeps its
            // selection order.
            ESSubsetSortDirection sort = subsetDefn?.SortDirection ?? ESSubsetSortDirection.None;
            if (sort != ESSubsetSortDirection.None)
                SortMembers(subset.Members, sort);
            return subset;
        }

        /// <summary>
        /// Sorts by ID with CompareStrings, descending when DESC, then recurses into each member's
        /// children; a null list ends the recursion at leaves.
        /// </summary>
        private static void SortMembers(List<ESMember> members, ESSubsetSortDirection sort)
        {
            if (members == null)
                return;
            members.Sort((a, b) => sort == ESSubsetSortDirection.DESC ? CompareStrings(b.ID, a.ID) : CompareStrings(a.ID, b.ID));
            foreach (ESMember member in members)
                SortMembers(member.Children, sort);
        }

        /// <summary>
        /// A requested attribute of a member: one of the member's own properties (MemberLevel,
        /// MemberIndex, MemberDepth, MemberType, ParentID) or an attribute of the dimension.
        /// </summary>
        private static ESAttribute MemberAttribute(ESMember member, string name, JObject values, List<ESAttribute> attributeDefns)
        {
            // The five built-in names match case-sensitively in the switch. Any other name is
            // looked up with CompareStrings among the dimension's attribute definitions and the
            // element's attribute values. MemberType gives "C", "S" or "N".
            var attribute = new ESAttribute { Name = name, IsCustom = false };
            switch (name)
            {
                case "MemberLevel": attribute.Value = member.Level; attribute.DataType = ESAttributeType.Integer; return attribute;
                case "MemberIndex": attribute.Value = member.Index; attribute.DataType = ESAttributeType.Integer; return attribute;
                case "MemberDepth": attribute.Value = member.Depth; attribute.DataType = ESAttributeType.Integer; return attribute;
                case "MemberType":
                    attribute.Value = member.Type == ESMemberType.Consolidated ? "C" : member.Type == ESMemberType.String ? "S" : "N";
                    attribute.DataType = ESAttributeType.String;
                    return attribute;
                case "ParentID": attribute.Value = member.ParentId; attribute.DataType = ESAttributeType.String; return attribute;
            }
            ESAttribute defn = attributeDefns.FirstOrDefault(a => CompareStrings(a.Name, name) == 0);
            JToken value = values.Properties().FirstOrDefault(p => CompareStrings(p.Name, name) == 0)?.Value;
            // An attribute not defined on the dimension is typed String; a missing or JSON-null
            // value becomes null.
            attribute.DataType = defn?.DataType ?? ESAttributeType.String;
            attribute.Value = value == null || value.Type == JTokenType.Null ? null : ((JValue)value).Value;
            return attribute;
        }
    }
}
