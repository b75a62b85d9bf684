/*
 * Loads element properties for a dimension subset through TM1 value pools and builds the subset's
 * member tree from them. TM1SubsetGetMemberProperties creates an ESMember for each pool member
 * that has no reference yet and stores it in options.ReferenceMembers. It then runs the ID, type,
 * level and attribute passes over just the newly added reference range. Each pass queues one
 * request per member into a value pool and reads the results back with a running pointer, so its
 * two loops must skip exactly the same entries. TM1SubsetResolveChildren turns display levels into
 * a parent/child tree; weight and component walks then add weights, parent links, ParentId and
 * lineage lists, and TM1SubsetBreakHierarchy can flatten the tree again. All state is shared
 * through the SubsetProcOptions object that every method receives.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using ESObjects;

using EvviTix.ES;

using RenneNia;

namespace TM1APINet
{
    /// <summary>
    /// TM1API manager class
    /// </summary>
    public partial class TM1APINetManager
    {
        #region Subsets

        /// <summary>
        /// Creates and populates dimension subset
        /// </summary>
        /// <param name="options"></param>
        /// <param name="startRow"></param>
        /// <param name="endRow"></param>
        private void TM1SubsetGetMemberProperties(SubsetProcOptions options, int startRow = 0, int endRow = 0)
        {
            // With cached members, ReferenceMembers and PoolMembers are already filled, so nothing
            // is loaded and none of the property passes run.
            if (options.UsingCache) return;

            this.WriteLog(LogLevel.Debug, AppSection.Subsets, $"Loading [{options.DimName}] member properties");

            // RootList is only needed for lineage; it is created once and later calls append to
            // it.
            if (options.IncludeLineage && options.RootList == null)
            {
                options.RootList = new List<ESMember>();
            }
            if (options.ReferenceMembers == null)
            {
                // Sized DimensionMemberCount + 1 so that, when AddingToCache uses refIdx = i, a
                // slot number can equal any pool position from 1 up to DimensionMemberCount; for
                // example, 10 members give 11 slots, 0 to 10.
                options.ReferenceMembers = new ESMember[options.DimensionMemberCount + 1];
            }

            ESMember esMember;
            int loadCount = 0;
            // startIdx marks the first reference slot filled by this call, so the property passes
            // below touch only members added now and not those loaded by earlier calls.
            int startIdx = options.ReferenceIndex;
            // The loop starts at 1, so PoolMembers[0] is never read and pool positions are treated
            // as starting at 1.
            for (int i = 1; i < options.PoolMembers.Count(); i++)
            {
                // Members with a zero handle are skipped, and hasMemberReference (set below) stops
                // a member from being referenced twice when this method runs again on the same
                // pool.
                if (options.PoolMembers[i] != null && 
                    options.PoolMembers[i].hMemberHandle != IntPtr.Zero &&
                    !options.PoolMembers[i].hasMemberReference)
                {
                    // When adding to the cache, the slot equals the pool position; otherwise slots
                    // are packed one after another from ReferenceIndex.
                    int refIdx = options.AddingToCache ? i : options.ReferenceIndex;
                    // Storing the slot on the pool member lets TM1SubsetCreateMembers,
                    // TM1SubsetResolveChildren and the ParentID attribute map a pool position back
                    // to its ESMember.
                    options.PoolMembers[i].referenceIndex = refIdx;
                    esMember = new ESMember
                    {
                        Index = i
                    };
                    // A member is a root only if every entry in aryParentIndexes is zero: {0,0} or
                    // an empty array gives a root, while {0,5} does not.
                    if (options.IncludeLineage)
                    {
                        esMember.IsRoot = true;
                        for (int z = 0; z < options.PoolMembers[i].aryParentIndexes.Length; z++)
                        {
                            if (options.PoolMembers[i].aryParentIndexes[z] != 0)
                            {
                                esMember.IsRoot = false;
                            }
                        }
                        // When a LineageRoot name is set, roots are not collected here;
                        // TM1SubsetGetMemberID instead adds the single member whose ID matches
                        // that name.
                        if (esMember.IsRoot && string.IsNullOrEmpty(options.LineageRoot))
                        {
                            options.RootList.Add(esMember);
                        }
                    }
                    options.ReferenceMembers[refIdx] = esMember;
                    // ReferenceIndex advances once per loaded member in both modes and marks the
                    // end of the range that the property passes read.
                    options.ReferenceIndex++;
                    options.PoolMembers[i].hasMemberReference = true;
                    loadCount++;
                }
            }

            this.WriteLog(LogLevel.Information, AppSection.Subsets, $"Loaded {loadCount} subset members for [{options.DimName}]");

            // Order matters: the attribute pass reads ID, Name, Type and Level (the MemberType and
            // MemberLevel attributes and the caption fallback), so the ID, type and level passes
            // must run before it.
            this.TM1SubsetGetMemberID(options, startIdx);
            this.TM1SubsetGetMemberType(options, startIdx);
            this.TM1SubsetGetMemberLevel(options, startIdx);
            this.TM1SubsetGetAttributes(options, startIdx);
        }
        /// <summary>
        /// Returns members ID for subset
        /// </summary>
        /// <param name="options"></param>
        private void TM1SubsetGetMemberID(SubsetProcOptions options, int startIdx = 0)
        {
            // create a dimension element pool for member handles
            IntPtr hMemberNamePool = TM1ValPoolCreate();
            IntPtr hMemberNameIndexPool = TM1ValPoolCreate();
            // The finally block destroys both pools even when a server call throws.
            try
            {
                // The first loop queues one name request per non-null slot in the range, and the
                // server appends the results to the pool in that order.
                PoolMember pool;
                // add members to pool
                for (int i = startIdx; i < options.ReferenceIndex; i++)
                {
                    if (options.ReferenceMembers[i] != null)
                    {
                        pool = options.PoolMembers[options.ReferenceMembers[i].Index];
                        this.TM1ObjectPropertyGet(hMemberNamePool, pool.hMemberHandle, TM1ObjectName());
                    }
                }
                // return member names from pool
                int ptr = 0;
                // ptr counts only non-null slots, the same ones queued above, so the nth pool
                // entry belongs to the nth queued member; if the two loops skipped different
                // slots, names would shift onto the wrong members.
                for (int i = startIdx; i < options.ReferenceIndex; i++)
                {
                    if (options.ReferenceMembers[i] != null)
                    {
                        ESMember member = options.ReferenceMembers[i];
                        member.ID = TM1ValStringGet(TM1ValPoolGet(hMemberNamePool, ptr++));
                        // Name starts equal to ID and is later replaced by the caption attribute
                        // in TM1SubsetGetAttributes when one is configured.
                        member.Name = member.ID;
                        // The comparison ignores case through ToLower; the matching member is both
                        // added to RootList and stored as LineageRootMember.
                        if (!string.IsNullOrEmpty(options.LineageRoot) && options.LineageRoot.ToLower() == member.ID.ToLower())
                        {
                            options.RootList.Add(member);
                            options.LineageRootMember = member;
                        }
                    }
                }
            }
            finally
            {
                // destroy member handle pool
                TM1ValPoolDestroy(hMemberNamePool);
                TM1ValPoolDestroy(hMemberNameIndexPool);
            }
        }
        /// <summary>
        /// Returns members type for subset
        /// </summary>
        /// <param name="options"></param>
        private void TM1SubsetGetMemberType(SubsetProcOptions options, int startIdx = 0)
        {
            // When member types are not requested, Type is left as it is, and the MemberType
            // lineage attribute then gets no letter unless Type already holds one of the three
            // mapped values.
            if (!options.IncludeMemberType) return;

            this.WriteLog(LogLevel.Debug, AppSection.Subsets, $"Loading [{options.DimName}] member Type");

            ESMember esMember;
            PoolMember pool;
            // create a dimension element pool for member levels
            IntPtr hMemberTypePool = TM1ValPoolCreate();
            // The type pass uses the same pattern as the ID pass: it queues a request for each
            // non-null slot and reads the results back in the same order.
            try
            {
                // add members to pool
                for (int i = startIdx; i < options.ReferenceIndex; i++)
                {
                    if (options.ReferenceMembers[i] != null)
                    {
                        pool = options.PoolMembers[options.ReferenceMembers[i].Index];
                        this.TM1ObjectPropertyGet(hMemberTypePool, pool.hMemberHandle, TM1ElementType());
                    }
                }
                // return member levels from pool
                int ptr = 0;
                for (int i = startIdx; i < options.ReferenceIndex; i++)
                {
                    if (options.ReferenceMembers[i] != null)
                    {
                        esMember = options.ReferenceMembers[i];
                        // The element type comes back as an index value and is compared against
                        // the server's type constants.
                        int memberType = TM1ValIndexGet(TM1ValPoolGet(hMemberTypePool, ptr++));
                        // Any code other than consolidated, simple or string maps to
                        // ESMemberType.Other.
                        if (memberType == TM1TypeElementConsolidated())
                        {
                            esMember.Type = ESMemberType.Consolidated;
                        }
                        else if (memberType == TM1TypeElementSimple())
                        {
                            esMember.Type = ESMemberType.Simple;
                        }
                        else if (memberType == TM1TypeElementString()) 
                        {
                            esMember.Type = ESMemberType.String;
                        }
                        else
                        {
                            esMember.Type = ESMemberType.Other;
                        }
                    }
                }
            }
            finally
            {
                // destroy member handle pool
                TM1ValPoolDestroy(hMemberTypePool);
            }
        }
        /// <summary>
        /// Returns member levels for subset
        /// </summary>
        /// <param name="options"></param>
        private void TM1SubsetGetMemberLevel(SubsetProcOptions options, int startIdx = 0)
        {
            // When levels are not requested, Level keeps its previous value, which the MemberLevel
            // lineage attribute then reports.
            if (!options.IncludeMemberLevel) return;

            this.WriteLog(LogLevel.Debug, AppSection.Subsets, $"Loading [{options.DimName}] member Level");

            PoolMember pool;
            // create a dimension element pool for member levels
            IntPtr hMemberLevelPool = TM1ValPoolCreate();
            IntPtr hMemberNameIndexPool = TM1ValPoolCreate();
            try
            {
                // add members to pool
                for (int i = startIdx; i < options.ReferenceIndex; i++)
                {
                    if (options.ReferenceMembers[i] != null)
                    {
                        pool = options.PoolMembers[options.ReferenceMembers[i].Index];
                        this.TM1ObjectPropertyGet(hMemberLevelPool, pool.hMemberHandle, TM1ElementLevel());
                    }
                }
                // return member levels from pool
                int ptr = 0;
                for (int i = startIdx; i < options.ReferenceIndex; i++)
                {
                    if (options.ReferenceMembers[i] != null)
                    {
                        // Each non-null slot takes the next pool entry as an integer level, in the
                        // order the requests were queued.
                        options.ReferenceMembers[i].Level = TM1ValIndexGet(TM1ValPoolGet(hMemberLevelPool, ptr++));
                    }
                }
            }
            finally
            {
                // destroy member handle pool
                TM1ValPoolDestroy(hMemberLevelPool);
                TM1ValPoolDestroy(hMemberNameIndexPool);
            }
        }
        /// <summary>
        /// Returns member attributes for subset
        /// </summary>
        /// <param name="options"></param>
        private void TM1SubsetGetAttributes(SubsetProcOptions options, int startIdx = 0)
        {

            // AttributeIndexList, AttributeNameList and AttributeTypeList are read in parallel by
            // position j, so all three describe the same attribute at the same position.
            if (options.AttributeIndexList == null) return;

            this.WriteLog(LogLevel.Debug, AppSection.Subsets, $"Loading [{options.DimName}] member attributes");

            IntPtr[] attributeValuesList;
            PoolMember pool;
            ESMember member;
            // memCount is the full ReferenceMembers length so that attributeValuesList can be
            // indexed directly by reference slot i.
            int memCount = options.ReferenceMembers.Count();
            int attrCount = options.AttributeIndexList.Length;
            // Each attribute runs its own passes over the member range, so a member's Attributes
            // list follows the order of AttributeIndexList.
            for (int j = 0; j < attrCount; j++)
            {
                IntPtr attrNamePool;
                IntPtr attrValPool;
                int attrNameIdx = options.AttributeIndexList[j];

                // return lineage members
                if (attrNameIdx == 0)
                {
                    // An index of 0 marks a computed attribute: its value is taken from member
                    // fields chosen by AttributeNameList[j] rather than read from the server.
                    for (int i = startIdx; i < options.ReferenceIndex; i++)
                    {
                        if (options.ReferenceMembers[i] != null)
                        {
                            pool = options.PoolMembers[options.ReferenceMembers[i].Index];
                            // Members that are not themselves in the subset (lineage-only pool
                            // members) get attributes only when IncludeAttributesInLineage is set.
                            if (options.IncludeAttributesInLineage || pool.isSubsetMember)
                            {
                                member = options.ReferenceMembers[i];
                                ESAttribute esAttr = new ESAttribute
                                {
                                    Name = options.AttributeNameList[j],
                                    DataType = ESAttributeType.None
                                };
                                // A name that matches none of the cases still produces an
                                // attribute, with Value unset and DataType None.
                                switch (esAttr.Name)
                                {
                                    case "MemberLevel":
                                        esAttr.Value = member.Level;
                                        esAttr.DataType = ESAttributeType.Integer;
                                        break;
                                    case "MemberIndex":
                                        esAttr.Value = member.Index;
                                        esAttr.DataType = ESAttributeType.Integer;
                                        break;
                                    case "MemberDepth":
                                        esAttr.Value = member.Depth;
                                        esAttr.DataType = ESAttributeType.Integer;
                                        break;
                                    case "MemberType":
                                        // Consolidated maps to "C", Simple to "N" and String to
                                        // "S"; Other leaves Value unset.
                                        if (member.Type == ESMemberType.Consolidated) esAttr.Value = "C"; else
                                            if (member.Type == ESMemberType.Simple) esAttr.Value = "N"; else
                                                if (member.Type == ESMemberType.String) esAttr.Value = "S";
                                        break;
                                    case "ParentID":
                                        // The last entry of aryParentIndexes is taken as the
                                        // parent's pool position and mapped through referenceIndex
                                        // to its ESMember; for example, {3,7} gives pool position
                                        // 7 and then
                                        // ReferenceMembers[PoolMembers[7].referenceIndex].ID.
                                        if (pool.aryParentIndexes != null && pool.aryParentIndexes.Length > 0)
                                        {
                                            int parentIdx = pool.aryParentIndexes.Last();
                                            var parentPool = options.PoolMembers[parentIdx];
                                            if (parentPool != null)
                                            {
                                                ESMember parentMember = options.ReferenceMembers[parentPool.referenceIndex];
                                                if (parentMember != null)
                                                {
                                                    esAttr.Value = parentMember.ID;
                                                    // Besides the attribute value, the parent ID is
                                                    // written to the member's ParentId; if the parent
                                                    // pool member or its slot is null, both are left
                                                    // unset.
                                                    options.ReferenceMembers[i].ParentId = parentMember.ID;
                                                }
                                            }
                                        }
                                        break;
                                }
                                member.Attributes.Add(esAttr);
                            }
                        }
                    }
                }
                // return attributes
                else
                {

                    // create two dimension element pool for attribute object properties, attribute value names and values
                    attrNamePool = TM1ValPoolCreate();
                    // One pool collects the attribute handle for each member and the other
                    // collects the attribute values requested with those handles.
                    attrValPool = TM1ValPoolCreate();

                    try
                    {
                        // attrObject is the attribute's position in the member's attribute list
                        // and is passed to TM1ObjectListHandleByIndexGetFast.
                        int attrObject = options.AttributeIndexList[j];
                        // add member attribute names to pool
                        for (int i = startIdx; i < options.ReferenceIndex; i++)
                        {
                            if (options.ReferenceMembers[i] != null)
                            {
                                pool = options.PoolMembers[options.ReferenceMembers[i].Index];
                                // This filter is repeated in all three loops below, so the handle
                                // queue, the handle readback and the value queue cover the same
                                // members in the same order.
                                if (options.IncludeAttributesInLineage || pool.isSubsetMember)
                                {
                                    this.TM1ObjectListHandleByIndexGetFast(attrNamePool, pool.hMemberHandle, TM1ObjectAttributes(), attrObject);
                                }
                            }
                        }
                        // return member handle
                        int ptr = 0;
                        // Handles are stored by reference slot so that the value request for slot
                        // i pairs that member's handle with its own attribute handle.
                        attributeValuesList = new IntPtr[memCount];
                        for (int i = startIdx; i < options.ReferenceIndex; i++)
                        {
                            if (options.ReferenceMembers[i] != null)
                            {
                                pool = options.PoolMembers[options.ReferenceMembers[i].Index];
                                if (options.IncludeAttributesInLineage || pool.isSubsetMember)
                                {
                                    // ptr advances only for eligible members, matching the queue
                                    // loop above.
                                    attributeValuesList[i] = TM1ValPoolGet(attrNamePool, ptr++);
                                }
                            }
                        }
                        // return attribute values from pool
                        for (int i = startIdx; i < options.ReferenceIndex; i++)
                        {
                            if (options.ReferenceMembers[i] != null)
                            {
                                pool = options.PoolMembers[options.ReferenceMembers[i].Index];
                                if (options.IncludeAttributesInLineage || pool.isSubsetMember)
                                {
                                    // Each value request appends one entry to attrValPool, again
                                    // in slot order.
                                    this.TM1ObjectAttributeValueGetFast(attrValPool, pool.hMemberHandle, attributeValuesList[i]);
                                }
                            }
                        }
                        // return attribute values from pool
                        ptr = 0;
                        // ptr restarts at 0 because the value pool is read from its first entry.
                        for (int i = startIdx; i < options.ReferenceIndex; i++)
                        {
                            if (options.ReferenceMembers[i] != null)
                            {
                                pool = options.PoolMembers[options.ReferenceMembers[i].Index];
                                if (options.IncludeAttributesInLineage || pool.isSubsetMember)
                                {
                                    member = options.ReferenceMembers[i];
                                    ESAttribute esAttr = new ESAttribute();
                                    esAttr.IsCustom = true;
                                    esAttr.Name = options.AttributeNameList[j];
                                    esAttr.DataType = options.AttributeTypeList[j];
                                    IntPtr valuePool = TM1ValPoolGet(attrValPool, ptr++);
                                    // On a server error, Value stays null, but the attribute is
                                    // still added and the caption logic below still runs.
                                    if (!TM1IsError(valuePool))
                                    {
                                        // get value by type returned from server / epilog
                                        if (TM1ValType(valuePool) == TM1ValTypeReal())
                                        {
                                            // Real values are converted to decimal; any other
                                            // value type is read as a string.
                                            esAttr.Value = (decimal)TM1ValRealGet(valuePool);
                                        }
                                        else
                                        {
                                            esAttr.Value = TM1ValStringGet(valuePool);
                                        }
                                    }
                                    // An empty or missing Caption value falls back to the member's
                                    // current Name.
                                    if (esAttr.Name == "Caption")
                                    {
                                        if (esAttr.Value == null || esAttr.Value.ToString() == string.Empty)
                                            esAttr.Value = member.Name;
                                    }
                                    // The attribute at CaptionAttributeIndex sets the member's
                                    // display Name: an empty or null value gives the ID, and a
                                    // value such as "North Region" becomes the Name.
                                    if (j == options.CaptionAttributeIndex)
                                    {
                                        // Value may be null here when the server reported an
                                        // error, and the ID is then used as the name.
                                        if (string.IsNullOrEmpty(esAttr.Value?.ToString()))
                                        {
                                            member.Name = member.ID;
                                        }
                                        else
                                        {
                                            member.Name = esAttr.Value.ToString();
                                        }
                                        // continue skips adding the caption attribute to the
                                        // member, but the Name set above is kept.
                                        if (options.RemoveCaptionAttribute)
                                        {
                                            continue;
                                        }
                                    }
                                    // The list is replaced only when it is null or empty, so
                                    // replacing it loses no attributes; its capacity is attrCount.
                                    if (member.Attributes == null || member.Attributes.Count() == 0)
                                    {
                                        member.Attributes = new List<ESAttribute>(attrCount);
                                    }
                                    member.Attributes.Add(esAttr);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // destroy pools
                        TM1ValPoolDestroy(attrNamePool);
                        TM1ValPoolDestroy(attrValPool);
                    }
                }
            }
        }
        /// <summary>
        /// Breaks subset hierarchy - used for: application/layout data from files, data copy
        /// </summary>
        /// <param name="subset"></param>
        /// <param name="options"></param>
        private void TM1SubsetBreakHierarchy(ESSubset subset, SubsetProcOptions options)
        {
            // Flattens the tree into one list in depth-first pre-order, with each top-level member
            // followed by all of its descendants.
            this.WriteLog(LogLevel.Debug, AppSection.Subsets, $"Breaking hierarchy for [{options.DimName}] subset");

            // The old top-level list is kept aside and subset.Members is refilled. For a tree A
            // with children B (which has child C) and D, the result is A, B, C, D.
            // MemberIndexes.Length only sets the initial capacity, and members keep their Children
            // lists.
            List<ESMember> members = subset.Members;
            subset.Members = new List<ESMember>(options.MemberIndexes.Length);
            for (int i = 0; i < members.Count(); i++)
            {
                subset.Members.Add(members[i]);
                this.TM1SubsetBreakHierarchyRecurse(subset, members[i]);
            }
        }
        /// <summary>
        /// Adds child members to the flat subset member list recursively
        /// </summary>
        /// <param name="subset"></param>
        /// <param name="parent"></param>
        private void TM1SubsetBreakHierarchyRecurse(ESSubset subset, ESMember parent)
        {
            // A null Children list ends the recursion; an empty list runs the loop zero times.
            if (parent.Children == null) return;

            for (int i = 0; i < parent.Children.Count(); i++)
            {
                subset.Members.Add(parent.Children[i]);
                this.TM1SubsetBreakHierarchyRecurse(subset, parent.Children[i]);
            }
        }
        /// <summary>
        /// Returns dimension subset members
        /// </summary>
        /// <param name="subset"></param>
        /// <param name="options"></param>
        private void TM1SubsetCreateMembers(IntPtr hSubset, ESSubset subset, SubsetProcOptions options)
        {
            // Builds a flat member list from the accessible subset positions, with no hierarchy.
            this.WriteLog(LogLevel.Information, AppSection.Subsets, $"Creating [{options.DimName}] members");

            int subsetIdx = 0;
            int refIdx = 0;
            int memberIdx = 0;
            int accessIdx = 0;
            // extract all members from return set regardless it's hierarchical position
            if (subset.Members.Count() == 0)
            {
                // A non-empty Members list is kept, and new members are appended after the
                // existing ones.
                subset.Members = new List<ESMember>();
            }
            // accessIdx counts every position from SubsetIndex, while memberIdx advances only on
            // accessible ones, so MemberIndexes holds one entry per accessible position; for
            // example, access {true,false,true} uses MemberIndexes[0] and [1] for the first and
            // third positions.
            for (int i = options.SubsetIndex; i < options.SubsetMemberCount; i++)
            {
                if (options.aryAccessList[accessIdx++])
                {
                    subsetIdx = options.MemberIndexes[memberIdx++];
                    // The pool position is mapped to its reference slot through the referenceIndex
                    // set in TM1SubsetGetMemberProperties.
                    refIdx = options.PoolMembers[subsetIdx].referenceIndex;
                    if (options.ReferenceMembers[refIdx] != null)
                    {
                        // A clone is added rather than the shared reference member.
                        subset.Members.Add(options.ReferenceMembers[refIdx].Clone());
                    }
                }
            }
        }
        /// <summary>
        /// Creates hierarchies and weights for subset
        /// </summary>
        /// <param name="hSubset"></param>
        /// <param name="subset"></param>
        /// <param name="options"></param>
        private void TM1SubsetCreateComponents(IntPtr hSubset, ESSubset subset, SubsetProcOptions options)
        {
            // Order matters: weights and components both walk the Children lists that
            // TM1SubsetResolveChildren builds.
            this.WriteLog(LogLevel.Debug, AppSection.Subsets, $"Creating [{options.DimName}] member component chain");

            this.TM1SubsetResolveChildren(hSubset, subset, options);
            this.TM1SubsetResolveWeights(subset, options);
            this.TM1SubsetResolveComponents(subset, options);
        }
        /// <summary>
        /// Resolves element children and returns hierarchical position of members in subset
        /// </summary>
        /// <param name="hSubset"></param>
        /// <param name="subset"></param>
        /// <param name="options"></param>
        private void TM1SubsetResolveChildren(IntPtr hSubset, ESSubset subset, SubsetProcOptions options)
        {
            this.WriteLog(LogLevel.Debug, AppSection.Subsets, $"Resolving [{options.DimName}] member children");

            ESMemberComparer comparer = null;
            // A comparer exists only when a sort direction is set; it orders by ID through
            // TM1ODataNet.CompareStrings and is used with BinarySearch to insert each member at
            // its sorted position.
            if (options.SortDir != ESSubsetSortDirection.NONE)
            {
                comparer = new ESMemberComparer();
                comparer.SortDirection = options.SortDir;
                comparer.ActionCompare = (x, y) => TM1ODataNet.CompareStrings(x.ID, y.ID);
            }

            // create a dimension element pool for subset elements
            IntPtr hSubsetElementPool = TM1ValPoolCreate();

            // create a dimension element pool for subset element levels
            IntPtr hSubsetElemLevelPool = TM1ValPoolCreate();

            ESMember member;
            ESMember subsetHead = null;

            Stack<ESMember> members = new Stack<ESMember>();
            int memberIdx = 0;
            int refIdx = 0;
            int subsetLevel = 0;
            int prevLevel = 0;
            int accessIdx = 0;
            try
            {
                // create members
                if (subset.Members.Count() == 0)
                {
                    subset.Members = new List<ESMember>();
                }
                // The first pass queues one display request per accessible position; the element
                // index comes from SubsetIndexes when it is given, otherwise it is the 1-based
                // position i + 1 (SubsetIndex 0 with i = 0 gives 1).
                for (int i = options.SubsetIndex; i < options.SubsetMemberCount; i++)
                {
                    // get members user has access to
                    if (options.aryAccessList[accessIdx])
                    {
                        int handleIdx = options.SubsetIndexes != null ?
                            options.SubsetIndexes[accessIdx] : i + 1;
                        // TM1ValIndex wraps handleIdx as a value in hSubsetElementPool, and the
                        // display result is appended to hSubsetElemLevelPool.
                        this.TM1SubsetElementDisplay(hSubsetElemLevelPool, hSubset, TM1ValIndex(hSubsetElementPool, handleIdx));
                    }
                    // accessIdx advances for every position, accessible or not, so it stays
                    // aligned with aryAccessList and SubsetIndexes.
                    accessIdx++;
                }

                // get elements & element levels
                int ptr = 0;
                // MemberIndexes must hold one entry per accessible position, in the order the
                // display requests were queued, for the pool read below to line up.
                for (int i = 0; i < options.MemberIndexes.Length; i++)
                {
                    memberIdx = options.MemberIndexes[i];
                    // With the cache, MemberIndexes entries are already reference slots; otherwise
                    // a pool position is mapped through referenceIndex.
                    if (options.UsingCache)
                    {
                        refIdx = memberIdx;
                    }
                    else
                    {
                        refIdx = options.PoolMembers[memberIdx].referenceIndex;
                    }
                    // ptr advances for every accessible position, matching the pool, which holds
                    // one entry for each, even when the reference slot is null.
                    IntPtr hLevel = TM1ValPoolGet(hSubsetElemLevelPool, ptr++);
                    if (options.ReferenceMembers[refIdx] != null)
                    {
                        member = options.ReferenceMembers[refIdx].Clone();
                        // The display level is the element's indentation depth in the subset and
                        // is stored as Depth.
                        subsetLevel = this.TM1SubsetElementDisplayLevel(hLevel);
                        member.Depth = subsetLevel;
                        // A member exactly one level deeper than the previous member becomes that
                        // member's child, and the previous member is pushed as an ancestor.
                        // Otherwise, prevLevel − subsetLevel ancestors are popped; for levels A0,
                        // B1, C2, D1, E0, the result is A with children B (which has C) and D, and
                        // E as a new root.
                        if (prevLevel == subsetLevel - 1 && subsetHead != null)
                        {
                            // add child member
                            if (subsetHead.Children == null)
                            {
                                subsetHead.Children = new List<ESMember>();
                            }
                            if (comparer != null)
                            {
                                // When the ID is not found, BinarySearch returns the bitwise
                                // complement of the insertion point, and ~ recovers it so the list
                                // stays sorted.
                                int subListIndex = subsetHead.Children.BinarySearch(member, comparer);
                                if (subListIndex < 0)
                                {
                                    subListIndex = ~subListIndex;
                                }
                                subsetHead.Children.Insert(subListIndex, member);
                            }
                            else
                            {
                                subsetHead.Children.Add(member);
                            }
                            // The stack holds the chain of open ancestors, so a later member at a
                            // shallower level can pop back to its proper parent.
                            members.Push(subsetHead);
                        }
                        else
                        {
                            // move up hierarchy as many times as difference
                            for (int y = prevLevel - subsetLevel; y > 0 && members.Count() > 0; y--)
                            {
                                // When the level jumps by more than one or stays the same, nothing
                                // is popped, and the member is attached where a sibling of the
                                // previous member would go.
                                members.Pop();
                            }
                            // add to root
                            if (members.Count() == 0)
                            {
                                if (comparer != null)
                                {
                                    int subListIndex = subset.Members.BinarySearch(member, comparer);
                                    if (subListIndex < 0)
                                    {
                                        subListIndex = ~subListIndex;
                                    }
                                    subset.Members.Insert(subListIndex, member);
                                }
                                else
                                {
                                    subset.Members.Add(member);
                                }
                            }
                            // add to last member
                            else
                            {
                                // The stack top is the ancestor one level above the member after
                                // popping.
                                subsetHead = members.Peek();
                                if (subsetHead.Children == null)
                                {
                                    subsetHead.Children = new List<ESMember>();
                                }
                                if (comparer != null)
                                {
                                    int subListIndex = subsetHead.Children.BinarySearch(member, comparer);
                                    if (subListIndex < 0)
                                    {
                                        subListIndex = ~subListIndex;
                                    }
                                    subsetHead.Children.Insert(subListIndex, member);
                                }
                                else
                                {
                                    subsetHead.Children.Add(member);
                                }
                            }
                        }
                        // Only non-null slots update subsetHead and prevLevel, so a null slot does
                        // not break the chain.
                        subsetHead = member;
                        prevLevel = subsetLevel;
                    }
                }
            }
            finally
            {
                // destroy member handle pool
                TM1ValPoolDestroy(hSubsetElementPool);
                // destroy member level pool
                TM1ValPoolDestroy(hSubsetElemLevelPool);
            }
        }
        /// <summary>
        /// Gets formula weights, if defined
        /// </summary>
        /// <param name="subset"></param>
        /// <param name="options"></param>
        private void TM1SubsetResolveWeights(ESSubset subset, SubsetProcOptions options)
        {
            this.WriteLog(LogLevel.Debug, AppSection.Subsets, $"Resolving [{options.DimName}] member weights");

            // poolIndex is shared by reference through the readback recursion so that reads follow
            // the queue order.
            int poolIndex = 0;
            IntPtr hWeightPool = TM1ValPoolCreate();
            try
            {
                // The first traversal queues one weight request per parent-child edge in
                // depth-first order, and the second traversal reads the results in the same order;
                // both must visit children identically.
                for (int i = 0; i < subset.Members.Count(); i++)
                {
                    this.TM1SubsetGetWeightHandlesRecurse(hWeightPool, subset, subset.Members[i], options);
                }
                for (int i = 0; i < subset.Members.Count(); i++)
                {
                    this.TM1SubsetResolveWeightHandlesRecurse(ref poolIndex, hWeightPool, subset, subset.Members[i], options);
                }
            }
            finally
            {
                // destroy member handle pool
                TM1ValPoolDestroy(hWeightPool);
            }
        }
        /// <summary>
        /// Gets weight handles for member weights, if defined
        /// </summary>
        /// <param name="subset"></param>
        /// <param name="parent"></param>
        /// <param name="options"></param>
        private void TM1SubsetGetWeightHandlesRecurse(IntPtr hWeightPool, ESSubset subset, ESMember parent, SubsetProcOptions options)
        {
            if (parent.Children == null || parent.Children.Count() == 0) return;
            // Weights are requested with pool handles looked up by each ESMember's Index.
            IntPtr hParent = options.PoolMembers[parent.Index].hMemberHandle;
            for (int i = 0; i < parent.Children.Count(); i++)
            {
                IntPtr hChild = options.PoolMembers[parent.Children[i].Index].hMemberHandle;
                // add child elements to pool
                this.TM1DimensionElementComponentWeightGetFast(hWeightPool, hParent, hChild);
                // Recursing after each queued child gives pre-order edge order, which
                // TM1SubsetResolveWeightHandlesRecurse repeats exactly.
                this.TM1SubsetGetWeightHandlesRecurse(hWeightPool, subset, parent.Children[i], options);
            }
        }
        /// <summary>
        /// Resolves weight and stores them on member
        /// </summary>
        /// <param name="poolIndex"></param>
        /// <param name="hWeightPool"></param>
        /// <param name="subset"></param>
        /// <param name="parent"></param>
        /// <param name="options"></param>
        private void TM1SubsetResolveWeightHandlesRecurse(ref int poolIndex, IntPtr hWeightPool, ESSubset subset, ESMember parent, SubsetProcOptions options)
        {
            if (parent.Children == null || parent.Children.Count() == 0) return;
            for (int i = 0; i < parent.Children.Count(); i++)
            {
                // return child weight from pool
                IntPtr hWeight = TM1ValPoolGet(hWeightPool, poolIndex++);
                // A server error leaves the child's Weight unchanged.
                if (!TM1IsError(hWeight))
                {
                    parent.Children[i].Weight = TM1ValRealGet(hWeight);
                }
                // poolIndex is passed by ref so each deeper call continues from the next unread
                // entry.
                this.TM1SubsetResolveWeightHandlesRecurse(ref poolIndex, hWeightPool, subset, parent.Children[i], options);
            }
        }
        /// <summary>
        /// Resolves parent/child relationships and lineage for subset members
        /// </summary>
        /// <param name="subset"></param>
        /// <param name="options"></param>
        private void TM1SubsetResolveComponents(ESSubset subset, SubsetProcOptions options)
        {
            this.WriteLog(LogLevel.Debug, AppSection.Subsets, $"Resolving [{options.DimName}] member components");

            // The stack holds the path from a top-level member down to the current member, with
            // the current member on top; each top-level member starts as the only entry and is
            // popped afterwards.
            Stack<ESMember> stack = new Stack<ESMember>();
            for (int i = 0; i < subset.Members.Count(); i++)
            {
                stack.Push(subset.Members[i]);
                this.TM1SubsetResolveComponentsRecurse(stack, options);
                stack.Pop();
            }
        }
        /// <summary>
        /// Resolves subset components by recursing through elements and resolving lineage and parent/child
        /// relationships to each element in a stack
        /// </summary>
        /// <param name="parentStack"></param>
        /// <param name="options"></param>
        private void TM1SubsetResolveComponentsRecurse(Stack<ESMember> parentStack, SubsetProcOptions options)
        {
            // The member being resolved is always the stack top.
            ESMember member = parentStack.Peek();
            if (member.Children == null || member.Children.Count() == 0)
            {
                if (parentStack.Count() == 0) return;
                // The stack enumerates from the top (the member itself) down to the root, and each
                // other entry is inserted at the front, so Hierarchy ends up root-first; for the
                // path A>B>C, C is skipped, B is inserted and then A, giving [A, B].
                if (options.IncludeLineage)
                {
                    if (member.Hierarchy == null)
                    {
                        member.Hierarchy = new List<ESMember>(options.MaxLineageDepth);
                    }
                    foreach (ESMember parent in parentStack)
                    {
                        // Ancestors are matched by Index, and the count limit keeps the nearest
                        // ancestors: with MaxLineageDepth 1 and the path A>B>C, only B is kept.
                        if (member.Index != parent.Index && member.Hierarchy.Count() < options.MaxLineageDepth)
                        {
                            var esMember = new ESMember
                            {
                                ID = parent.ID,
                                Name = parent.Name,
                                Type = parent.Type,
                                Index = parent.Index
                            };
                            if (options.IncludeAttributesInLineage && parent.Attributes != null)
                            {
                                // Lineage entries carry cloned attributes only when
                                // IncludeAttributesInLineage is set and the ancestor has an
                                // Attributes list.
                                esMember.Attributes = parent.Attributes.Clone();
                            }
                            member.Hierarchy.Insert(0, esMember);
                        }
                    }
                }
            }
            else
            {
                // Each child is pushed, linked and resolved before it is popped; ParentId is
                // always set, while the Parent object link is set only when parents or lineage are
                // requested.
                for (int i = 0; i < member.Children.Count(); i++)
                {
                    parentStack.Push(member.Children[i]);
                    if (options.IncludeParents || options.IncludeLineage)
                    {
                        member.Children[i].Parent = member;
                    }
                    member.Children[i].ParentId = member.ID;
                    this.TM1SubsetResolveComponentsRecurse(parentStack, options);
                    parentStack.Pop();
                }
                // Consolidated members get the same root-first, depth-limited Hierarchy as leaves,
                // built after their children are resolved.
                if (options.IncludeLineage)
                {
                    if (member.Hierarchy == null)
                    {
                        member.Hierarchy = new List<ESMember>(options.MaxLineageDepth);
                    }
                    foreach (ESMember parent in parentStack)
                    {
                        if (member.Index != parent.Index && member.Hierarchy.Count() < options.MaxLineageDepth)
                        {
                            var esMember = new ESMember
                            {
                                ID = parent.ID,
                                Name = parent.Name,
                                Type = parent.Type,
                                Index = parent.Index
                            };
                            member.Hierarchy.Insert(0, esMember);
                            if (options.IncludeAttributesInLineage && parent.Attributes != null)
                            {
                                esMember.Attributes = parent.Attributes.Clone();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Resolves top lineage parents based on lineage options
        /// </summary>
        /// <param name="subset"></param>
        /// <param name="options"></param>
        private void TM1SubsetResolveLineage(ESSubset subset, SubsetProcOptions options)
        {
            // Each top-level member that is neither a root nor headed by a root in its Hierarchy
            // is checked against each RootList entry until TM1SubsetResolveToRootRecurse returns
            // true.
            this.WriteLog(LogLevel.Debug, AppSection.Subsets, $"Resolving [{options.DimName}] member lineage");

            ESMember member;

            Stack<ESMember> members = new Stack<ESMember>();
            for (int i = 0; i < subset.Members.Count(); i++)
            {
                member = subset.Members[i];
                // IsRoot is set only in TM1SubsetGetMemberProperties when lineage is included.
                if (member.IsRoot) continue;
                // Hierarchy[0] is the topmost ancestor because TM1SubsetResolveComponentsRecurse
                // inserts ancestors at the front.
                if (member.Hierarchy != null && member.Hierarchy.Count() > 0 && member.Hierarchy[0].IsRoot) continue;
                // The stack is seeded with the shared reference member for this pool position
                // rather than the tree clone, and it is popped after the search so that each
                // member starts with an empty stack.
                members.Push(options.ReferenceMembers[options.PoolMembers[member.Index].referenceIndex]);
                for (int x = 0; x < options.RootList.Count(); x++)
                {
                    if (this.TM1SubsetResolveToRootRecurse(members, member, options.RootList[x], options)) break;
                }
                members.Pop();
            }
        }
        #endregion
    }
}
