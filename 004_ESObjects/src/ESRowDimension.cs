/*
 * A dimension as it appears on a row, adding member handling, auto-insert and auto-number
 * settings, a member hierarchy and two working values kept out of serialized output.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace ESObjects
{
    [DataContract]
    [System.Serializable]
    public class ESRowDimension : ESDimension
    {
        /// <summary>
        /// Both constructors set the same defaults, Ignore and ByDimension. Here they are applied
        /// after the base constructor copies from esDim, so they replace anything it set.
        /// </summary>
        public ESRowDimension(ESDimension esDim) : base(esDim)
        {
            this.MemberHandlingMethod = ESMemberHandlingMethod.Ignore;
            this.AutoInsertMethod = ESAutoInsertMethod.ByDimension;
        }

        public ESRowDimension()
        {
            this.MemberHandlingMethod = ESMemberHandlingMethod.Ignore;
            this.AutoInsertMethod = ESAutoInsertMethod.ByDimension;
            HierarchyLength = 0;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESMemberHandlingMethod MemberHandlingMethod { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string AutoNumberFormat { get; set; }

        /// <summary>
        /// ParentID and HierarchyLength have no DataMember, and XmlSerializer and
        /// JavaScriptSerializer skip them, so they exist only in memory.
        /// </summary>
        [XmlIgnore]
        [ScriptIgnore]
        public string ParentID { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESAutoInsertMethod AutoInsertMethod { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESMember> Hierarchy { get; set; }

        [XmlIgnore]
        [ScriptIgnore]
        public int HierarchyLength { get; set; }
    }
}
