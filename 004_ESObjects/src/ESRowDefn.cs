/*
 * Row-axis dimension definition that adds member handling, auto-number format and auto-insert
 * settings to ESDimensionDefn. The parameterless constructor and the ESDimensionDefn-based one set
 * Ignore handling and ByDimension insertion as defaults. The row-to-row constructor carries over
 * the source's values instead.
 */
using System;
using System.Runtime.Serialization;

namespace ESObjects
{
    [Serializable]
    [DataContract]
    public class ESRowDefn : ESDimensionDefn
    {
        public ESRowDefn()
        {
            MemberHandlingMethod = ESMemberHandlingMethod.Ignore;
            AutoInsertMethod = ESAutoInsertMethod.ByDimension;
        }

        /// <summary>
        /// Copies only the listed settings and starts from the base parameterless constructor, not
        /// the base copy constructor. Alias is taken only when the source has a non-empty one;
        /// otherwise it keeps whatever the base constructor gave it.
        /// </summary>
        public ESRowDefn(ESRowDefn esRowDefn)
        {
            MemberHandlingMethod = esRowDefn.MemberHandlingMethod;
            AutoNumberFormat = esRowDefn.AutoNumberFormat;
            AutoInsertMethod = esRowDefn.AutoInsertMethod;
            IncludeHierarchy = esRowDefn.IncludeHierarchy;
            IncludeAttributesInHierarchy = esRowDefn.IncludeAttributesInHierarchy;
            IncludeMemberInHierarchy = esRowDefn.IncludeMemberInHierarchy;
            FillGapsInHierarchy = esRowDefn.FillGapsInHierarchy;
            FillGapsRToL = esRowDefn.FillGapsRToL;
            HierarchyRoot = esRowDefn.HierarchyRoot;

            if (!String.IsNullOrEmpty(esRowDefn.Alias))
                Alias = esRowDefn.Alias;
        }

        public ESRowDefn(ESDimensionDefn esDimDefn) : base(esDimDefn)
        {
            MemberHandlingMethod = ESMemberHandlingMethod.Ignore;
            AutoInsertMethod = ESAutoInsertMethod.ByDimension;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESMemberHandlingMethod MemberHandlingMethod { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string AutoNumberFormat { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESAutoInsertMethod AutoInsertMethod { get; set; }
    }
}
