/*
 * Data contract types for listings of server objects. ESList holds generic items, while
 * ESDimensionList and ESSubsetList each hold items of one derived type. ESListItem carries the
 * name, ID, object type and whether the item has children. ESDimensionItem adds a member count and
 * derives HasChildren from it, and the view, subset and cube items add nothing but their type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
    /// <summary>
    /// A list of server objects (cubes, views, processes, chores...) by name.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(ESDimensionItem))]
    [KnownType(typeof(ESViewItem))]
    [KnownType(typeof(ESSubsetItem))]
    [KnownType(typeof(ESCubeItem))]
    public class ESList : ESBase
    {
        /// <summary>
        /// Items starts empty, so a new list can be filled without a null check.
        /// </summary>
        public ESList()
        {
            Items = new List<ESListItem>();
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESListType Type { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESListItem> Items { get; set; }
    }

    /// <summary>
    /// The KnownType attributes let an item typed as ESListItem be sent and read back as one of the
    /// four derived kinds.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(ESDimensionItem))]
    [KnownType(typeof(ESViewItem))]
    [KnownType(typeof(ESSubsetItem))]
    [KnownType(typeof(ESCubeItem))]
    public class ESListItem : ESBase
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 0)]
        public string Name { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public string ID { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public ESObjectType Type { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 3)]
        public bool HasChildren { get; set; }

        /// <summary>
        /// Shows the item by its name, so a null name gives null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A dimension of a list, with the number of its members.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ESDimensionItem : ESListItem
    {
        public ESDimensionItem() { }

        /// <summary>
        /// Uses the name as the ID too. For example, ("Region", 12) gives Name and ID "Region",
        /// MemberCount 12 and HasChildren true, while a count of 0 or less gives false.
        /// </summary>
        public ESDimensionItem(string name, int memberCount)
        {
            Name = name;
            ID = name;
            MemberCount = memberCount;
            HasChildren = memberCount > 0;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int MemberCount { get; set; }
    }

    /// <summary>
    /// Differs from ESListItem only by its type, which tells a reader of the list what kind of
    /// object the item is.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ESViewItem : ESListItem
    {
    }

    [Serializable]
    [DataContract]
    public class ESSubsetItem : ESListItem
    {
    }

    [Serializable]
    [DataContract]
    public class ESCubeItem : ESListItem
    {
    }

    /// <summary>
    /// The dimensions of a server.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ESDimensionList : ESBase
    {
        public ESDimensionList()
        {
            Items = new List<ESDimensionItem>();
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESListType Type { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESDimensionItem> Items { get; set; }
    }

    /// <summary>
    /// The subsets of a dimension.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ESSubsetList : ESBase
    {
        public ESSubsetList()
        {
            Items = new List<ESSubsetItem>();
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESListType Type { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESSubsetItem> Items { get; set; }
    }
}
