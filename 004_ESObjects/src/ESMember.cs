/*
 * A data contract type for a dimension member that can nest, since Children and Hierarchy hold
 * further members. Parent and IsRoot link members in memory and are kept out of data contract, XML
 * and script serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace ESObjects
{
    /// <summary>
    /// A dimension member with its attributes, its children and, when asked for, the lineage of
    /// its ancestors (Hierarchy).
    /// </summary>
    [Serializable]
    [DataContract]
    public class ESMember : ESBase
    {
        public ESMember()
        {
            // Starts as Unknown until the type is set.
            Type = ESMemberType.Unknown;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 0)]
        public string Name { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public string ID { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public string DimName { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 3)]
        public ESMemberType Type { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 4)]
        public int Index { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 5)]
        public int Level { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 6)]
        public int Depth { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 7)]
        public double Weight { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 8)]
        public string ParentId { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 9)]
        public List<ESAttribute> Attributes { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 10)]
        public List<ESMember> Children { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 11)]
        public List<ESMember> Hierarchy { get; set; }

        /// <summary>
        /// Not part of the contract, so a member read back from a web response has IsRoot false.
        /// </summary>
        [IgnoreDataMember, XmlIgnore, ScriptIgnore]
        public bool IsRoot { get; set; }

        /// <summary>
        /// NonSerialized applies only to fields, so Parent is backed by this one. Binary
        /// serialization of a member then leaves its parent out instead of carrying the whole
        /// upward chain.
        /// </summary>
        [NonSerialized]
        private ESMember _parent;

        /// <summary>
        /// The attributes keep data contract, XML and script serialization from following the link
        /// back to the parent.
        /// </summary>
        [IgnoreDataMember, XmlIgnore, ScriptIgnore]
        public ESMember Parent { get { return _parent; } set { _parent = value; } }
    }
}
