using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ServerConfiguration
{
    /// <summary>
    /// Serializes a tree item without its links into the tree (ParentItem, Children), so that the
    /// remembered application is stored as its own values only.
    /// </summary>
    public class CustomResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, memberSerialization)
                .Where(p => p.PropertyName != "ParentItem" && p.PropertyName != "Children")
                .ToList();
        }
    }
}
