/*
 * Options and working state for processing a subset of one dimension, held mostly in public fields
 * with the Include flags false by default. The class is Serializable, but the reference members,
 * root list, lineage root member, member pools and the two pool handles are NonSerialized. A
 * serialized copy therefore keeps the options, counts and index arrays without them. PoolMember
 * holds one member handle with its parent indexes and handles, its child indexes and its
 * resolution flags.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace ESObjects
{
    [Serializable]
    public class SubsetProcOptions
    {
        public string DimName;

        public string LineageRoot;

        public bool IncludeAttributes;

        public bool[] aryAccessList;

        [NonSerialized]
        public ESMember[] ReferenceMembers;

        public List<ESAttribute> DimensionAttrs;

        [NonSerialized]
        public List<ESMember> RootList;

        [NonSerialized]
        public ESMember LineageRootMember;

        public ESSubsetSortDirection SortDir = ESSubsetSortDirection.None;

        public bool IncludeParentID = false;
        public bool IncludeParents = false;
        public bool IncludeChildren = false;
        public bool IncludeMemberLevel = false;
        public bool IncludeMemberDepth = false;
        public bool IncludeLineage = false;
        public bool IncludeMemberType = false;
        public bool IncludeMemberWeight = false;
        public bool IncludeMemberIndex = false;
        public bool IncludeMemberInLineage = false;
        public bool IncludeAttributesInLineage = false;
        public bool FillGapsInLineage = false;
        public bool FillLineageRightToLeft = false;
        public bool BreakHierarchy = false;
        public bool UsingCache = false;
        public bool AddingToCache = false;

        public int[] AttributeIndexList = null;
        public string[] AttributeNameList = null;
        public ESAttributeType[] AttributeTypeList = null;

        public bool RemoveCaptionAttribute = false;
        public int? CaptionAttributeIndex = null;

        /// <summary>
        /// SetParent is the only flag here that starts true, and Caption starts as "Caption".
        /// </summary>
        public bool SetParent = true;

        public string Caption = "Caption";

        public int SubsetMemberCount = 0;
        public int DimensionDepth = 0;
        public int DimensionMemberCount = 0;
        public int AccessibleMemberCount = 0;
        public int MaxLineageDepth = 0;

        public int SubsetIndex = 0;
        /// <summary>
        /// SubsetIndex starts at 0 but ReferenceIndex starts at 1.
        /// </summary>
        public int ReferenceIndex = 1;

        public int[] MemberIndexes = null;
        public int[] SubsetIndexes = null;

        [NonSerialized]
        public PoolMember[] PoolMembers = null;

        [NonSerialized]
        public IntPtr hSubsetMemberPool = IntPtr.Zero;

        [NonSerialized]
        public IntPtr hParentMemberPool = IntPtr.Zero;
    }

    /// <summary>
    /// Not marked Serializable, so binary serialization of SubsetProcOptions relies on PoolMembers
    /// being NonSerialized.
    /// </summary>
    public class PoolMember
    {
        public IntPtr hMemberHandle;

        /// <summary>
        /// Parent indexes and handles are fixed arrays, while child indexes are a list that can
        /// grow.
        /// </summary>
        public int[] aryParentIndexes;
        public IntPtr[] aryParentHandles;
        public List<int> aryChildIndexes;

        public bool isSubsetMember = false;
        public bool toBeResolved = false;
        public bool hasMemberReference = false;
        public bool parentsResolved = false;

        public int referenceIndex = 0;
    }
}
