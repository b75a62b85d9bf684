/*
 * A dimension subset with its member tree and optional attributes, plus a Hashtable index from
 * member ID to member that is built on demand. Call LoadLookupTable after Members is filled, and
 * again after it changes, because nothing keeps the index in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace ESObjects
{
    [DataContract]
    [Serializable]
    public class ESSubset : ESBase
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string DimName;

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string SubsetName;

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [ScriptIgnore]
        [XmlIgnore]
        public List<ESAttribute> Attributes;

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESMember> Members;

        [XmlIgnore]
        [ScriptIgnore]
        public int DimensionMemberDepth = 0;

        [XmlIgnore]
        [ScriptIgnore]
        public int DimensionAttributeCount = 0;

        public ESSubset()
        {
            Members = new List<ESMember>();
        }

        /// <summary>
        /// No serializer writes it, and it stays null until LoadLookupTable runs.
        /// </summary>
        [ScriptIgnore]
        [XmlIgnore]
        [IgnoreDataMember]
        public Hashtable MemberLookup { get; set; }        

        private void LoadLookupTableRecurse(List<ESMember> members)
        {
            foreach (ESMember m in members)
            {
                // Indexes every level of the tree. When an ID repeats, the index keeps the member
                // met last in depth-first order.
                MemberLookup[m.ID] = m;
                if (m.Children != null)
                    LoadLookupTableRecurse(m.Children);
            }
        }

        public void LoadLookupTable()
        {
            MemberLookup = new Hashtable();
            LoadLookupTableRecurse(Members);
        }
    }
}
