/*
 * Loads the members of a dimension subset through the TM1 API into the shared SubsetProcOptions
 * object, which later steps use to build the subset. Processing options come from the dimension
 * definition first. Attribute names, types and positions are then resolved against the server.
 * TM1SubsetLoadMembers queues element handles in value pools, keeps the readable ones and records
 * them in PoolMembers, an array indexed by 1-based element index that every later step reads; when
 * parents are wanted, it pulls in ancestors wave by wave until none are unseen. Most work pairs a
 * loop that queues requests into a pool with a later loop that reads results back by position, so
 * the conditions of each paired loop must match exactly.
 */
using EvviTix.ES;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using ESObjects;
using System.Reflection;
using System.Runtime.InteropServices;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {

        #region private api functions






        /// <summary>
        /// Builds the options from the definition and may change the definition itself: Attributes
        /// is replaced by a name-sorted list, and a caption that names no existing attribute is
        /// appended to it. Caption matching ignores case, and the loop does not stop, so the last
        /// matching index wins. Example: attributes [Zeta, alias] with caption "Alias" sort to
        /// [alias, Zeta] and give CaptionAttributeIndex 0; caption "Desc" instead appends "Desc" at
        /// index 2 and sets RemoveCaptionAttribute.
        /// </summary>
        private SubsetProcOptions TM1SubsetGetProcessingOptions(ESDimensionDefn subsetDefn)
        {
            SubsetProcOptions options = new SubsetProcOptions();

            IntPtr hPool = TM1ValPoolCreate();
            try
            {

                // The check looks at the runtime type, so SortDirection is read only when the
                // object exposes a member of that name, and it is read through a cast to
                // ESSubsetDefn.
                if (subsetDefn.GetType().GetField("SortDirection") != null || subsetDefn.GetType().GetProperty("SortDirection") != null)
                {
                    options.SortDir = ((ESSubsetDefn)subsetDefn).SortDirection;
                }

                // A null caption is treated as empty so the comparisons below need no null checks.
                string caption = subsetDefn.Caption;
                if (caption == null)
                {
                    caption = "";
                }

                bool blCaptionAttributeIDFound = false;
                if (subsetDefn.Attributes != null && subsetDefn.Attributes.Count() > 0)
                {
                    // Sorting comes before the caption search, so CaptionAttributeIndex is a
                    // position in the sorted list that is written back to the definition.
                    subsetDefn.Attributes = subsetDefn.Attributes.OrderBy(x => x.Name).ToList();
                    // A "parentid" attribute, in any case, turns on both parent IDs and parent
                    // loading, which makes TM1SubsetLoadMembers gather and resolve parent handles.
                    options.IncludeParentID = subsetDefn.Attributes.Exists(p => p.Name.ToLower() == ("parentid"));
                    options.IncludeParents = options.IncludeParentID;
                    if (caption != string.Empty)
                    {
                        for (int t = 0; t < subsetDefn.Attributes.Count(); t++)
                        {
                            if (subsetDefn.Attributes[t].Name.ToLower() == caption.ToLower())
                            {
                                blCaptionAttributeIDFound = true;
                                options.CaptionAttributeIndex = t;
                            }
                        }
                    }
                }

                // Also runs when the definition has no attributes at all; the caption attribute is
                // added after sorting, so it is always last and its index is Count - 1.
                if (!blCaptionAttributeIDFound && caption != string.Empty)
                {
                    if (subsetDefn.Attributes == null)
                    {
                        subsetDefn.Attributes = new List<ESAttributeDefn>();
                    }
                    subsetDefn.Attributes.Add(new ESAttributeDefn { Name = caption });
                    options.RemoveCaptionAttribute = true;
                    options.CaptionAttributeIndex = subsetDefn.Attributes.Count() - 1;
                }

                // An empty caption falls back to the label "Caption" here, but no attribute is
                // added for it, because the block above needs a non-empty caption.
                options.Caption = string.IsNullOrEmpty(caption) ? "Caption" : caption;
                // The lineage root is set only when the flag is on and a root name is given;
                // otherwise LineageRoot keeps its default.
                if (subsetDefn.UseHierarchyRoot && !string.IsNullOrEmpty(subsetDefn.HierarchyRoot))
                {
                    options.LineageRoot = subsetDefn.HierarchyRoot;
                }
                options.IncludeLineage = subsetDefn.IncludeHierarchy;
                options.IncludeAttributesInLineage = subsetDefn.IncludeAttributesInHierarchy;
                if (subsetDefn.Attributes != null)
                {
                    // These four flags come from pseudo-attribute names matched without regard to
                    // case; entries with null or empty names are skipped.
                    options.IncludeMemberDepth = subsetDefn.Attributes.Exists(p => !string.IsNullOrEmpty(p.Name) && p.Name.ToLower() == ("memberdepth"));
                    options.IncludeMemberIndex = subsetDefn.Attributes.Exists(p => !string.IsNullOrEmpty(p.Name) && p.Name.ToLower() == ("memberindex"));
                    options.IncludeMemberLevel = subsetDefn.Attributes.Exists(p => !string.IsNullOrEmpty(p.Name) && p.Name.ToLower() == ("memberlevel"));
                    options.IncludeMemberType = subsetDefn.Attributes.Exists(p => !string.IsNullOrEmpty(p.Name) && p.Name.ToLower() == ("membertype"));
                }

                // An explicit "membertype" attribute wins; without one, DisplayType decides
                // whether member types are included.
                if (options.IncludeMemberType == false)
                {
                    options.IncludeMemberType = subsetDefn.DisplayType;
                }

                options.IncludeMemberWeight = subsetDefn.DisplayWeight;
                options.IncludeMemberInLineage = subsetDefn.IncludeMemberInHierarchy;
                options.FillGapsInLineage = subsetDefn.FillGapsInHierarchy;
                options.FillLineageRightToLeft = subsetDefn.FillGapsRToL;
                options.BreakHierarchy = subsetDefn.BreakHierarchy;


            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
            return options;
        }

        /// <summary>
        /// Fills AttributeNameList, AttributeTypeList and AttributeIndexList, which line up entry
        /// by entry. Index values are 1-based positions in the server's attribute list, and 0 marks
        /// a requested attribute with no exact name match. Nothing is set when IncludeAttributes is
        /// false or when neither the server nor the definition has attributes.
        /// </summary>
        private void GetAttributeInclusionList(IntPtr hDim, ESDimensionDefn subsetDefn, SubsetProcOptions options)
        {
            if (options.IncludeAttributes == false)
            {
                return;
            }
            IntPtr hObjList = IntPtr.Zero;

            IntPtr hInclusionPool = IntPtr.Zero;
            IntPtr hDimPool = IntPtr.Zero;
            IntPtr hTempElemPool = IntPtr.Zero;
            IntPtr hAttrPool = IntPtr.Zero;
            IntPtr hAttrNamePool = IntPtr.Zero;

            hInclusionPool = TM1ValPoolCreate();
            hDimPool = TM1ValPoolCreate();
            hAttrPool = TM1ValPoolCreate();
            hTempElemPool = TM1ValPoolCreate();
            hAttrNamePool = TM1ValPoolCreate();
            try
            {
                // The attribute list is reached through the element at position 1 of the
                // dimension's element list, and iAttrCount is the number of attributes on it.
                hObjList = TM1ObjectListHandleByIndexGetFast(hInclusionPool, hDim, TM1DimensionElements(), 1);
                int iAttrCount = TM1ObjectListCountGet(hInclusionPool, hObjList, TM1ObjectAttributes());
                if (iAttrCount > 0)
                {
                    if (subsetDefn.Attributes == null || subsetDefn.Attributes.Count() == 0)
                    {
                        // With no requested attributes, every server attribute is queued by its
                        // 1-based position, so the pool holds them in server order.
                        for (int t = 0; t < iAttrCount; t++)
                        {
                            TM1ObjectListHandleByIndexGetFast(hDimPool, hObjList, TM1ObjectAttributes(), t + 1);
                        }
                    }
                    else
                    {
                        for (int t = 0; t < subsetDefn.Attributes.Count(); t++)
                        {
                            // Requested attributes are queued by name in the definition's order;
                            // the pool count read next, not the requested count, sizes the arrays
                            // that follow.
                            TM1ObjectListHandleByNameGetFast(hDimPool, hObjList, TM1ObjectAttributes(), subsetDefn.Attributes[t].Name);
                        }
                    }
                    int iPoolCount = TM1ValPoolCount(hDimPool);
                    // Assign the attributes to the correct indexes
                    var attributeHandles = new IntPtr[iPoolCount];
                    // AttributeIndexList is sized here and then filled, or replaced, in one of the
                    // two branches below.
                    options.AttributeIndexList = new int[iPoolCount];
                    for (int t = 0; t < iPoolCount; t++)
                    {
                        attributeHandles[t] = TM1ValPoolGet(hDimPool, t);
                    }
                    options.AttributeNameList = TM1GetStringProperty(attributeHandles, TM1ObjectName());
                    // The type pool is read by the same position t as attributeHandles, so type t
                    // belongs to name t.
                    hAttrNamePool = TM1GetPropertyPool(attributeHandles, TM1AttributeType());
                    options.AttributeTypeList = new ESAttributeType[iPoolCount];
                    for (int t = 0; t < iPoolCount; t++)
                    {
                        IntPtr hAttrTypeValue = TM1ValPoolGet(hAttrNamePool, t);
                        int iType = TM1ValIndexGet(hAttrTypeValue);
                        // A type code matching none of the three kinds leaves the entry at the
                        // enum's default value.
                        if (iType == TM1TypeAttributeAlias())
                        {
                            options.AttributeTypeList[t] = ESAttributeType.Alias;
                        }
                        else if (iType == TM1TypeAttributeNumeric())
                        {
                            options.AttributeTypeList[t] = ESAttributeType.Numeric;
                        }
                        else if (iType == TM1TypeAttributeString())
                        {
                            options.AttributeTypeList[t] = ESAttributeType.String;
                        }
                    }
                    if (subsetDefn.Attributes == null || subsetDefn.Attributes.Count() == 0)
                    {
                        // Without requested attributes, position t maps to server index t + 1; for
                        // example, three server attributes give [1, 2, 3].
                        for (int t = 0; t < iPoolCount; t++)
                        {
                            options.AttributeIndexList[t] = t + 1;
                        }
                    }
                    else
                    {
                        // For requested attributes, the full server list is reread so each
                        // requested name can be mapped to its 1-based position by exact,
                        // case-sensitive comparison. The lists are rebuilt with one entry per
                        // requested attribute, taking names and types from the pool by name.
                        attributeHandles = TM1GetObjectListHandles(hDimPool, hObjList, TM1ObjectAttributes());
                        var attrNames = TM1GetStringProperty(attributeHandles, TM1ObjectName());
                        var poolNames = options.AttributeNameList;
                        var poolTypes = options.AttributeTypeList;
                        options.AttributeNameList = new string[subsetDefn.Attributes.Count()];
                        options.AttributeTypeList = new ESAttributeType[subsetDefn.Attributes.Count()];
                        options.AttributeIndexList = new int[subsetDefn.Attributes.Count()];
                        for (int t = 0; t < subsetDefn.Attributes.Count(); t++)
                        {
                            for (int j = 0; j < poolNames.Length; j++)
                            {
                                // Names and types are matched without regard to case, and the
                                // first match wins. The index match below is exact and has no
                                // break, so a later equal name overwrites the index. Example: if
                                // the pool holds "Code" and the request is "code", the name
                                // becomes "Code", but the index stays 0 because "code" is not
                                // exactly "Code".
                                if (string.Equals(poolNames[j], subsetDefn.Attributes[t].Name, StringComparison.OrdinalIgnoreCase))
                                {
                                    options.AttributeNameList[t] = poolNames[j];
                                    options.AttributeTypeList[t] = poolTypes[j];
                                    break;
                                }
                            }
                            for (int i = 0; i < attrNames.Length; i++)
                            {
                                if (subsetDefn.Attributes[t].Name == attrNames[i])
                                {
                                    options.AttributeIndexList[t] = i + 1;
                                }
                            }
                            // With no match that ignores case, the requested name is kept as given
                            // and its type stays at the enum default.
                            if(options.AttributeNameList[t] == null)
                            {
                                options.AttributeNameList[t] = subsetDefn.Attributes[t].Name;
                            }

                        }

                    }
                }
                else if (subsetDefn.Attributes != null && subsetDefn.Attributes.Count() > 0)
                {
                    // When the server reports no attributes, requested names pass through with
                    // index 0 and default types; entries with null or empty names stay null.
                    options.AttributeNameList = new string[subsetDefn.Attributes.Count()];
                    options.AttributeTypeList = new ESAttributeType[subsetDefn.Attributes.Count()];
                    options.AttributeIndexList = new int[subsetDefn.Attributes.Count()];
                    for (int t = 0; t < subsetDefn.Attributes.Count(); t++)
                    {
                        var attribute = subsetDefn.Attributes[t];
                        if (!string.IsNullOrEmpty(attribute.Name))
                        {
                            options.AttributeNameList[t] = attribute.Name;
                            options.AttributeIndexList[t] = 0;
                        }

                    }
                }
            }
            finally
            {
                TM1ValPoolDestroy(hAttrPool);
                TM1ValPoolDestroy(hTempElemPool);
                TM1ValPoolDestroy(hDimPool);
                TM1ValPoolDestroy(hInclusionPool);
            }
        }
        /// <summary>
        /// Only writes a detail log entry; none of the other arguments are used.
        /// </summary>
        private void TM1SubsetLoadCachedMembers(CachedDimension cache, IntPtr hSubset, ESSubset subset, ESDimensionDefn defn, SubsetProcOptions options)
        {
            WriteLog(LogLevel.Detail, AppSection.BusinessRule, "Loading [" + options.DimName + "] subset members from cache", "TM1SubsetLoadCachedMembers");
        }
        /// <summary>
        /// Runs the member steps in a fixed order: handles and readability, then parents, then
        /// member properties, then building the subset. When AddingToCache is set, the creation,
        /// lineage and hierarchy-breaking steps are skipped, so only PoolMembers and the related
        /// options are filled.
        /// </summary>
        private void TM1SubsetLoadMembers(IntPtr hSubset, ESSubset subset, SubsetProcOptions options)
        {
            IntPtr hSubsetMemberPool = TM1ValPoolCreate();
            IntPtr hParentPool = TM1ValPoolCreate();
            IntPtr hPool = TM1ValPoolCreate();

            try
            {
                WriteLog(LogLevel.Detail, AppSection.BusinessRule, "Loading [" + options.DimName + "] subset members", "TM1SubsetLoadMembers");
                // Get member handles
                for (int t = 0; t < options.SubsetMemberCount; t++)
                {
                    // Every subset position from 1 to SubsetMemberCount is queued, including those
                    // below SubsetIndex, because TM1SubsetGetMemberHandles reads pool slots
                    // starting at SubsetIndex; each position goes in as a pool value made by
                    // TM1ValIndex.
                    TM1ObjectListHandleByIndexGetFast(hSubsetMemberPool, hSubset, TM1SubsetElements(), TM1ValIndex(hPool, t + 1));
                }
                TM1SubsetGetMemberHandles(hSubset, hSubsetMemberPool, options);
                // Parent handles must be gathered before resolving, since the resolve step reads
                // aryParentHandles and aryParentIndexes. Both steps share hParentPool, so
                // resolving starts reading right after the entries the first step appended.
                if (options.IncludeParents || options.IncludeLineage)
                {
                    TM1SubsetGetParentHandles(hParentPool, options);
                    TM1SubsetResolveParents(hParentPool, options);
                }
                TM1SubsetGetMemberProperties(options, 0, 0);
                if (options.AddingToCache == false)
                {
                    // Components with hierarchy are built when parents or lineage are loaded or
                    // the hierarchy is kept; the flat member list is built only when
                    // BreakHierarchy is on and neither parents nor lineage are requested.
                    if (options.IncludeParents || options.IncludeLineage || !options.BreakHierarchy)
                    {
                        TM1SubsetCreateComponents(hSubset, subset, options);
                    }
                    else
                    {
                        TM1SubsetCreateMembers(hSubset, subset, options);
                    }
                }
                // Lineage is resolved and filled on the subset just built, so it must follow the
                // creation step.
                if (options.IncludeLineage && options.AddingToCache == false)
                {
                    TM1SubsetResolveLineage(subset, options);
                    TM1SubsetFillLineage(subset, options);
                }
                // Breaking the hierarchy comes last, after components and lineage exist.
                if (options.AddingToCache == false && options.BreakHierarchy)
                {
                    TM1SubsetBreakHierarchy(subset, options);
                }
                // The count logged is SubsetMemberCount, not the number of readable members.
                WriteLog(LogLevel.Detail, AppSection.BusinessRule, "Loaded " + options.SubsetMemberCount + " subset members for [" + options.DimName + "]", "TM1SubsetLoadMembers");

            }
            finally
            {
                TM1ValPoolDestroy(hPool);
                TM1ValPoolDestroy(hParentPool);
                TM1ValPoolDestroy(hSubsetMemberPool);
            }
        }
        /// <summary>
        /// Reads pool slots SubsetIndex to SubsetMemberCount - 1. Element-index requests for all of
        /// them are queued first, so slot t - SubsetIndex of hPool holds the index for member slot
        /// t. PoolMembers is sized DimensionMemberCount + 1 so that 1-based element indexes fit and
        /// slot 0 stays unused. Example: element indexes [5, 9, 2] with readability [true, false,
        /// true] give AccessibleMemberCount 2, MemberIndexes [5, 2] and new PoolMembers at 5 and 2.
        /// </summary>
        private void TM1SubsetGetMemberHandles(IntPtr hSubset, IntPtr hSubsetMemberPool, SubsetProcOptions options)
        {
            IntPtr hTempElemPool = TM1ValPoolCreate();
            IntPtr hPool = TM1ValPoolCreate();
            try
            {
                WriteLog(LogLevel.SuperDetail, AppSection.BusinessRule, "Loading [" + options.DimName + "] member handles", "TM1SubsetGetMemberHandles");
                for (int t = options.SubsetIndex; t < options.SubsetMemberCount; t++)
                {
                    TM1ObjectPropertyGet(hPool, TM1ValPoolGet(hSubsetMemberPool, t), TM1ElementIndex());
                }
                int iAccessibleCount = 0;
                int indexAry = 0;
                // aryAccessList is relative to SubsetIndex, so entry 0 stands for pool slot
                // SubsetIndex.
                options.aryAccessList = new bool[options.SubsetMemberCount - options.SubsetIndex];
                for (int t = options.SubsetIndex; t < options.SubsetMemberCount; t++)
                {
                    options.aryAccessList[indexAry] = TM1ValObjectCanRead(TM1ValPoolGet(hSubsetMemberPool, t));
                    if (options.aryAccessList[indexAry] == true)
                    {
                        iAccessibleCount++;
                    }
                    indexAry++;
                }
                options.AccessibleMemberCount = iAccessibleCount;
                int iPoolCount = 0;
                indexAry = 0;
                int iPoolMemberCount = TM1ValPoolCount(hPool);
                // The array is created only when absent, so entries from earlier calls survive.
                if (options.UsingCache == false && options.PoolMembers == null)
                {
                    options.PoolMembers = new PoolMember[options.DimensionMemberCount + 1];
                }
                options.MemberIndexes = new int[iAccessibleCount];
                for (int t = options.SubsetIndex; t < options.SubsetMemberCount; t++)
                {
                    // Unreadable members are skipped entirely: they get no MemberIndexes entry and
                    // no PoolMember.
                    if (options.aryAccessList[indexAry++] == true)
                    {
                        IntPtr hTempMemberHandle = TM1ValPoolGet(hSubsetMemberPool, t);
                        int iMemberIndex = TM1ValIndexGet(TM1ValPoolGet(hPool, t - options.SubsetIndex));
                        options.MemberIndexes[iPoolCount++] = iMemberIndex;
                        // Only the first occurrence of an element index creates a PoolMember; a
                        // repeated element adds a second MemberIndexes entry that points at the
                        // same slot. With UsingCache set, PoolMembers is neither created nor read
                        // here.
                        if (options.UsingCache == false && options.PoolMembers[iMemberIndex] == null){
                            PoolMember poolMember = new PoolMember();
                            poolMember.hMemberHandle = hTempMemberHandle;
                            poolMember.isSubsetMember = true;
                            options.PoolMembers[iMemberIndex] = poolMember;
                        }
                    }
                }
            }
            finally
            {
                TM1ValPoolDestroy(hTempElemPool);
                TM1ValPoolDestroy(hPool);
            }
        }
        /// <summary>
        /// Fills parent handles and parent element indexes for each PoolMember not yet marked
        /// parentsResolved. The passes queue parent counts, size the arrays, queue parent handles,
        /// keep the readable ones, queue their element indexes and read them back. Every pass walks
        /// the same members in ascending order under the same test, because results are matched to
        /// members only by pool position. Example: member 2 with parents [A, B], where B is
        /// unreadable, and member 5 with parent [C] give counts [2, 1], member 2 handles [A, 0] and
        /// member 5 handles [C].
        /// </summary>
        private void TM1SubsetGetParentHandles(IntPtr hParentPool, SubsetProcOptions options)
        {
            if (options.UsingCache == true)
                return;
            int iMemberIndex;
            // hParentPool may already hold entries, so the parent handles read later start at this
            // count rather than at 0.
            int iPoolCount = TM1ValPoolCount(hParentPool);
            IntPtr hPool = TM1ValPoolCreate();
            try
            {
                WriteLog(LogLevel.SuperDetail, AppSection.BusinessRule, "Loading [" + options.DimName + "] member parent handles", "TM1SubsetGetParentHandles");
                for (int t = 1; t < options.PoolMembers.Count(); t++)
                {
                    if (options.PoolMembers[t] != null)
                    {
                        if (options.PoolMembers[t].parentsResolved == false)
                        {
                            TM1ObjectListCountGetFast(hPool, options.PoolMembers[t].hMemberHandle, TM1ElementParents());
                        }
                    }
                }
                int iPoolCountIndex = 0;
                for (int t = 1; t < options.PoolMembers.Count(); t++)
                {
                    if (options.PoolMembers[t] != null)
                    {
                        if (options.PoolMembers[t].parentsResolved == false)
                        {
                            iMemberIndex = TM1ValIndexGet(TM1ValPoolGet(hPool, iPoolCountIndex++));
                            // Each member's arrays are sized by its parent count, which is read
                            // back in the order the counts were queued.
                            options.PoolMembers[t].aryParentHandles = new IntPtr[iMemberIndex];
                            options.PoolMembers[t].aryParentIndexes = new int[iMemberIndex];
                        }
                    }
                }
                for (int t = 1; t < options.PoolMembers.Count(); t++)
                {
                    if (options.PoolMembers[t] != null)
                    {
                        if (options.PoolMembers[t].parentsResolved == false)
                        {
                            for (int i = 0; i < options.PoolMembers[t].aryParentHandles.Length; i++)
                            {
                                TM1ObjectListHandleByIndexGetFast(hParentPool, options.PoolMembers[t].hMemberHandle, TM1ElementParents(), i + 1);
                            }
                        }
                    }
                }
                int indexParentPool = iPoolCount;
                for (int t = 1; t < options.PoolMembers.Count(); t++)
                {
                    if (options.PoolMembers[t] != null)
                    {
                        if (options.PoolMembers[t].parentsResolved == false)
                        {
                            for (int i = 0; i < options.PoolMembers[t].aryParentHandles.Length; i++)
                            {
                                // An unreadable parent leaves IntPtr.Zero in its slot, which later
                                // passes use to skip it; the pool position still advances.
                                if (TM1ValObjectCanRead(TM1ValPoolGet(hParentPool, indexParentPool)))
                                {
                                    options.PoolMembers[t].aryParentHandles[i] = TM1ValPoolGet(hParentPool, indexParentPool);
                                }
                                indexParentPool++;
                            }
                        }
                    }
                }
                IntPtr hParentPoolIndexes = TM1ValPoolCreate();
                for (int t = 1; t < options.PoolMembers.Count(); t++)
                {
                    if (options.PoolMembers[t] != null)
                    {
                        if (options.PoolMembers[t].parentsResolved == false)
                        {
                            for (int i = 0; i < options.PoolMembers[t].aryParentHandles.Length; i++)
                            {
                                // Only non-zero handles are queued for indexes, so the read-back
                                // loop below must use the same test to stay aligned.
                                if (options.PoolMembers[t].aryParentHandles[i] != IntPtr.Zero)
                                {
                                    TM1ObjectPropertyGet(hParentPoolIndexes, options.PoolMembers[t].aryParentHandles[i], TM1ElementIndex());
                                }
                            }
                        }
                    }
                }
                indexParentPool = 0;
                for (int t = 1; t < options.PoolMembers.Count(); t++)
                {
                    if (options.PoolMembers[t] != null)
                    {
                        if (options.PoolMembers[t].parentsResolved == false)
                        {
                            for (int i = 0; i < options.PoolMembers[t].aryParentHandles.Length; i++)
                            {
                                if (options.PoolMembers[t].aryParentHandles[i] != IntPtr.Zero)
                                {
                                    // A skipped parent keeps index 0, which the resolve steps
                                    // treat as no parent.
                                    options.PoolMembers[t].aryParentIndexes[i] = TM1ValIndexGet(TM1ValPoolGet(hParentPoolIndexes, indexParentPool++));
                                }
                            }
                            // Marking the member resolved keeps later calls from queuing its
                            // parents again.
                            options.PoolMembers[t].parentsResolved = true;
                        }
                    }
                }
                TM1ValPoolDestroy(hParentPoolIndexes);
                return;
            }
            catch (Exception e)
            {
                // A failure is logged as a warning and not rethrown, so loading continues with
                // whatever was filled so far.
                WriteLog(LogLevel.Warning, AppSection.BusinessRule, "Error in loading subset parents.  " + e.Message, "TM1SubsetGetParentHandles");
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
        }
        /// <summary>
        /// Gives every readable ancestor of the loaded members a PoolMember. Parents missing from
        /// PoolMembers first get a placeholder flagged toBeResolved and raise
        /// AccessibleMemberCount. Their handles are then fetched from the dimension and appended to
        /// hParentPool, and the recursion processes exactly that appended range. Example: subset
        /// element 7 with parent 4, whose parent is 1, adds 4 and then 1 over two rounds and raises
        /// AccessibleMemberCount by 2.
        /// </summary>
        private void TM1SubsetResolveParents(IntPtr hParentPool, SubsetProcOptions options)
        {
            if (options.UsingCache == true)
                return;
            int iMemberIndex;
            IntPtr hDimPool = TM1ValPoolCreate();
            IntPtr hDim;
            int iPoolCountStart;
            try
            {
                WriteLog(LogLevel.SuperDetail, AppSection.BusinessRule, "Resolving [" + options.DimName + "] parent chain", "TM1SubsetResolveParents");
                hDim = TM1DimensionHandleGet(hDimPool, options.DimName);
                // The start is taken after the parent-handle step appended its entries, so the
                // recursion sees only the handles fetched below.
                iPoolCountStart = TM1ValPoolCount(hParentPool);
                for (int t = 1; t < options.PoolMembers.Count(); t++)
                {
                    if (options.PoolMembers[t] != null)
                    {
                        // Placeholders made earlier in this same loop are flagged toBeResolved and
                        // have no parent arrays, so this test skips them.
                        if (options.PoolMembers[t].toBeResolved == false)
                        {
                            for (int i = 0; i < options.PoolMembers[t].aryParentHandles.Length; i++)
                            {
                                if (options.PoolMembers[t].aryParentHandles[i] != IntPtr.Zero)
                                {
                                    iMemberIndex = options.PoolMembers[t].aryParentIndexes[i];
                                    if (iMemberIndex != 0)
                                    {
                                        if (options.PoolMembers[iMemberIndex] == null)
                                        {
                                            // A filled slot blocks a second placeholder, so each
                                            // element is fetched once even when it is the parent
                                            // of many members.
                                            options.PoolMembers[iMemberIndex] = new PoolMember { toBeResolved = true };
                                            options.AccessibleMemberCount++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                for (int t = 1; t < options.PoolMembers.Count(); t++)
                {
                    if (options.PoolMembers[t] != null)
                    {
                        if (options.PoolMembers[t].toBeResolved == true)
                        {
                            // The PoolMembers slot doubles as the 1-based position in the
                            // dimension's element list; handles are appended in ascending slot
                            // order.
                            TM1ObjectListHandleByIndexGetFast(hParentPool, hDim, TM1DimensionElements(), t);
                            options.PoolMembers[t].toBeResolved = false;
                        }
                    }
                }
                TM1SubsetResolveParentsRecurse(hDim, hParentPool, iPoolCountStart, options);
            }
            finally
            {
                TM1ValPoolDestroy(hDimPool);
            }
        }
        /// <summary>
        /// Processes the hMemberPool range from iPoolCountStart to the current end, which holds
        /// newly fetched ancestors. Each gets a new PoolMember at its element index, replacing its
        /// placeholder, and its readable parents and their indexes are loaded with queue-then-read
        /// passes. Parents not yet in PoolMembers become placeholders whose handles are appended.
        /// The method then calls itself on that appended range; because a slot gets a placeholder
        /// only while empty, the rounds end once no new ancestor appears.
        /// </summary>
        private void TM1SubsetResolveParentsRecurse(IntPtr hDim, IntPtr hMemberPool, int iPoolCountStart, SubsetProcOptions options)
        {
            int iPoolCountEnd = TM1ValPoolCount(hMemberPool);
            int iPoolCountRange = iPoolCountEnd - iPoolCountStart;
            // An empty range is the base case that ends the recursion.
            if (iPoolCountRange == 0)
            {
                return;
            }
            int iMemberIndex;
            IntPtr hPool = TM1ValPoolCreate();
            IntPtr hPool2 = TM1ValPoolCreate();
            int iAccCount;
            int index;
            int[] aryIndexes = new int[iPoolCountRange];
            var memberHandles = new IntPtr[iPoolCountRange];
            try
            {
                // Grab all the handles for the new members
                int tmpind = 0;
                for (int t = iPoolCountStart; t < iPoolCountEnd; t++)
                {
                    memberHandles[tmpind++] = TM1ValPoolGet(hMemberPool, t);
                }
                tmpind = 0;
                // Grab all the indexes
                for (int t = iPoolCountStart; t < iPoolCountEnd; t++)
                {
                    TM1ObjectPropertyGet(hPool, memberHandles[tmpind++], TM1ElementIndex());
                }

                tmpind = 0;
                for (int t = iPoolCountStart; t < iPoolCountEnd; t++)
                {
                    // hPool is new in this call, so its position tmpind lines up with
                    // memberHandles.
                    iMemberIndex = TM1ValIndexGet(TM1ValPoolGet(hPool, tmpind));
                    aryIndexes[tmpind] = iMemberIndex;
                    options.PoolMembers[iMemberIndex] = new PoolMember();
                    options.PoolMembers[iMemberIndex].hMemberHandle = memberHandles[tmpind];
                    tmpind++;
                }

                for (int t = 0; t < memberHandles.Length; t++)
                {
                    TM1ObjectListCountGetFast(hPool2, memberHandles[t], TM1ElementParents());
                }
                iMemberIndex = 0;
                for (int t = 0; t < memberHandles.Length; t++)
                {
                    iMemberIndex = aryIndexes[t];
                    if (options.PoolMembers[iMemberIndex] != null)
                    {
                        iAccCount = TM1ValIndexGet(TM1ValPoolGet(hPool2, t));
                        options.PoolMembers[iMemberIndex].aryParentHandles = new IntPtr[iAccCount];
                        options.PoolMembers[iMemberIndex].aryParentIndexes = new int[iAccCount];
                    }
                }
                // Parent handles are appended after the current end of hMemberPool, so reading
                // them starts at this count.
                int iPoolCount = TM1ValPoolCount(hMemberPool);
                for (int t = 0; t < memberHandles.Length; t++)
                {
                    iMemberIndex = aryIndexes[t];
                    for (int i = 0; i < options.PoolMembers[iMemberIndex].aryParentHandles.Length; i++)
                    {
                        if (options.PoolMembers[iMemberIndex] != null)
                        {
                            TM1ObjectListHandleByIndexGetFast(hMemberPool, options.PoolMembers[iMemberIndex].hMemberHandle, TM1ElementParents(), i + 1);

                        }
                    }
                }
                index = iPoolCount;
                for (int t = 0; t < memberHandles.Length; t++)
                {
                    iMemberIndex = aryIndexes[t];
                    for (int i = 0; i < options.PoolMembers[iMemberIndex].aryParentHandles.Length; i++)
                    {
                        if (options.PoolMembers[iMemberIndex] != null)
                        {
                            // Unreadable parents stay IntPtr.Zero, but the pool position still
                            // advances.
                            if (TM1ValObjectCanRead(TM1ValPoolGet(hMemberPool, index)))
                            {
                                options.PoolMembers[iMemberIndex].aryParentHandles[i] = TM1ValPoolGet(hMemberPool, index);
                            }
                            index++;
                        }

                    }
                }
                // A separate pool keeps the parent indexes at positions from 0, matched by the
                // same non-zero test in the next loop.
                IntPtr hPool4 = TM1ValPoolCreate();
                for (int t = 0; t < memberHandles.Length; t++)
                {
                    iMemberIndex = aryIndexes[t];
                    for (int i = 0; i < options.PoolMembers[iMemberIndex].aryParentHandles.Length; i++)
                    {
                        if (options.PoolMembers[iMemberIndex] != null && options.PoolMembers[iMemberIndex].aryParentHandles[i] != IntPtr.Zero)
                        {
                            TM1ObjectPropertyGet(hPool4, options.PoolMembers[iMemberIndex].aryParentHandles[i], TM1ElementIndex());
                        }
                    }
                }
                index = 0;
                for (int t = 0; t < memberHandles.Length; t++)
                {
                    iMemberIndex = aryIndexes[t];
                    if (options.PoolMembers[iMemberIndex] != null)
                    {
                        for (int i = 0; i < options.PoolMembers[iMemberIndex].aryParentHandles.Length; i++)
                        {
                            if (options.PoolMembers[iMemberIndex].aryParentHandles[i] != IntPtr.Zero)
                            {
                                options.PoolMembers[iMemberIndex].aryParentIndexes[i] = TM1ValIndexGet(TM1ValPoolGet(hPool4, index++));
                            }
                        }
                        options.PoolMembers[iMemberIndex].parentsResolved = true;
                    }
                }
                TM1ValPoolDestroy(hPool4);
                // The next round's range starts here, so only the placeholders fetched below feed
                // the recursive call.
                iPoolCountStart = TM1ValPoolCount(hMemberPool);
                for (int t = 0; t < memberHandles.Length; t++)
                {
                    iMemberIndex = aryIndexes[t];
                    if (options.PoolMembers[iMemberIndex] != null && options.PoolMembers[iMemberIndex].toBeResolved == false)
                    {
                        for (int i = 0; i < options.PoolMembers[iMemberIndex].aryParentHandles.Length; i++)
                        {
                            if (options.PoolMembers[iMemberIndex].aryParentHandles[i] != IntPtr.Zero)
                            {
                                int memberIndex = options.PoolMembers[iMemberIndex].aryParentIndexes[i];
                                // Index 0 marks an unreadable parent and is never added.
                                if (memberIndex != 0)
                                {
                                    if (options.PoolMembers[memberIndex] == null)
                                    {
                                        options.PoolMembers[memberIndex] = new PoolMember { toBeResolved = true };
                                        options.AccessibleMemberCount++;
                                    }
                                }
                            }
                        }
                    }
                }
                // Scans the whole array, but only slots flagged in the loop above are still
                // toBeResolved, because every earlier fetch cleared its flag.
                for (int t = 1; t < options.PoolMembers.Count(); t++)
                {
                    if (options.PoolMembers[t] != null)
                    {
                        if (options.PoolMembers[t].toBeResolved == true)
                        {
                            TM1ObjectListHandleByIndexGetFast(hMemberPool, hDim, TM1DimensionElements(), t);
                            options.PoolMembers[t].toBeResolved = false;
                        }
                    }
                }
                // Recursion continues only when this round appended new handles.
                if (TM1ValPoolCount(hMemberPool) - iPoolCountStart > 0)
                {
                    TM1SubsetResolveParentsRecurse(hDim, hMemberPool, iPoolCountStart, options);
                }
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
                TM1ValPoolDestroy(hPool2);
            }

        }


        #endregion private api functions
    }
}
