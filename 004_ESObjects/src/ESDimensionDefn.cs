using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using RenneNia;

namespace ESObjects
{
    /// <summary>
    /// A dimension of a view or subset definition: its member selection (from TM1DimensionDefn)
    /// and how its members are shown (hierarchy, attributes, limits).
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(ESTitleDefn))]
    [KnownType(typeof(ESRowDefn))]
    [KnownType(typeof(ESColumnDefn))]
    [KnownType(typeof(ESSubsetDefn))]
    [XmlInclude(typeof(ESTitleDefn))]
    [XmlInclude(typeof(ESRowDefn))]
    [XmlInclude(typeof(ESColumnDefn))]
    [XmlInclude(typeof(ESSubsetDefn))]
    public class ESDimensionDefn : TM1DimensionDefn
    {
        public ESDimensionDefn() : base()
        {
            IncludeInWebMethod = true;
        }

        /// <summary>
        /// Copies the name, the member selection, the attributes and the display settings.
        /// </summary>
        public ESDimensionDefn(ESDimensionDefn esDimDefn) : this()
        {
            if (esDimDefn == null)
                return;
            Name = esDimDefn.Name;
            Alias = esDimDefn.Alias;
            AssignMemberSelections(esDimDefn);
            Attributes = esDimDefn.Attributes == null ? new List<ESAttributeDefn>() : new List<ESAttributeDefn>(esDimDefn.Attributes);
            IncludeInWebMethod = esDimDefn.IncludeInWebMethod;
            IncludeHierarchy = esDimDefn.IncludeHierarchy;
            IncludeMemberInHierarchy = esDimDefn.IncludeMemberInHierarchy;
            IncludeAttributesInHierarchy = esDimDefn.IncludeAttributesInHierarchy;
            FillGapsInHierarchy = esDimDefn.FillGapsInHierarchy;
            FillGapsRToL = esDimDefn.FillGapsRToL;
            HierarchyRoot = esDimDefn.HierarchyRoot;
            UseHierarchyRoot = esDimDefn.UseHierarchyRoot;
            BreakHierarchy = esDimDefn.BreakHierarchy;
            MemberLimit = esDimDefn.MemberLimit;
            DisplayType = esDimDefn.DisplayType;
            DisplayWeight = esDimDefn.DisplayWeight;
            Caption = esDimDefn.Caption;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool IncludeInWebMethod { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeHierarchy { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeMemberInHierarchy { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeAttributesInHierarchy { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool FillGapsInHierarchy { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool FillGapsRToL { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string HierarchyRoot { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool UseHierarchyRoot { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool BreakHierarchy { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int MemberLimit { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool DisplayType { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool DisplayWeight { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Caption { get; set; }

        /// <summary>
        /// Set when the dimension's members were cut at the large-subset threshold: MemberCount
        /// is then the full count, and the view keeps using the original view's subset.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IsAboveThreshold { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool UseOriginalViewSubset { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int MemberCount { get; set; }

        /// <summary>
        /// The native subset handle, and the subset read, while a view is being built.
        /// </summary>
        [NonSerialized, XmlIgnore, IgnoreDataMember, System.Web.Script.Serialization.ScriptIgnore]
        public IntPtr _hSubset;

        [NonSerialized, XmlIgnore, IgnoreDataMember, System.Web.Script.Serialization.ScriptIgnore]
        public ESSubset _subset;

        /// <summary>
        /// The library's MDX with each %Parameter% replaced by its value ("" without a library).
        /// </summary>
        public string LibraryToMDX()
        {
            if (Library == null || String.IsNullOrEmpty(Library.MDX))
                return "";
            string mdx = Library.MDX;
            if (Library.Parameters != null)
                foreach (LibraryParameter parameter in Library.Parameters.Where(p => !String.IsNullOrEmpty(p.Name)))
                    mdx = Regex.Replace(mdx, "%" + Regex.Escape(parameter.Name) + "%", (parameter.Value ?? "").Replace("$", "$$"), RegexOptions.IgnoreCase);
            return mdx;
        }

        /// <summary>
        /// Two definitions are equal when they name the same dimension (cleaned, without regard
        /// to case) and select the same members the same way.
        /// </summary>
        public override bool Equals(object obj)
        {
            ESDimensionDefn other = obj as ESDimensionDefn;
            if (other == null)
                return false;
            if (!String.Equals(TextUtils.CleanName(Name ?? ""), TextUtils.CleanName(other.Name ?? ""), StringComparison.OrdinalIgnoreCase))
                return false;
            MemberSelectionMethod method, otherMethod;
            string selection = GetMemberSelectionMethod(out method, 0);
            string otherSelection = other.GetMemberSelectionMethod(out otherMethod, 0);
            if (method != otherMethod)
                return false;
            if (method == MemberSelectionMethod.Library)
                return String.Equals(LibraryToMDX(), other.LibraryToMDX(), StringComparison.OrdinalIgnoreCase);
            return String.Equals(selection, otherSelection, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (TextUtils.CleanName(Name ?? "") ?? "").ToLower().GetHashCode();
        }
    }
}
