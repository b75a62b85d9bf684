using System;
using System.Collections.Generic;
using System.Linq;
using ESObjects;
using RenneNia;
using System.Collections;

namespace TM1APINet
{
	// the following module contains various TM1API Manager methods for querying TM1 internal objects
	public partial class TM1APINetManager
	{
		/// <summary>
		/// Walks parent links upward from the member on top of rootStack until the root's instance
		/// index is reached, then writes the lineage into member.Hierarchy. The caller must push at
		/// least one member first, since Peek on an empty stack throws. Returns true once the root
		/// is reached, which stops every enclosing loop.
		/// </summary>
		private bool TM1SubsetResolveToRootRecurse(Stack<ESMember> rootStack, ESMember member, ESMember root, SubsetProcOptions options)
		{
			int n;
			bool isFound = false;
			ESMember parentMbr, curMbr;
			PoolMember usSubsetMbr;

			// first attempt to retrieve the parent of the selected root member
			parentMbr = rootStack.Peek();
			// PoolMembers is indexed by instance index, so parentMbr.Index must be a valid pool
			// position.
			usSubsetMbr = options.PoolMembers[parentMbr.Index];

			// next iterate the parent instance indexes of the member we are resolving
			for (n = 0; n < usSubsetMbr.aryParentHandles.Length; n++)
			{
				// Only aryParentHandles.Length bounds the loop, so aryParentIndexes must be at
				// least that long.
				int cIndex = usSubsetMbr.aryParentIndexes[n];

				// parent index of 0 indicates a virtual parent cycle (or other anomaly) which shouldn't be traversed further
				if (cIndex != 0)
				{
					// retrieve the parent member based on the instance index
					curMbr = options.ReferenceMembers[options.PoolMembers[cIndex].referenceIndex];

					// compare the instance index of the member to the instance index of the root
					// if both indexes are the same then we have 'resolved' the hierarchical lineage
					// of the given (leaf) member 
					if (root.Index == usSubsetMbr.aryParentIndexes[n])
					{
						// only initialize member's hierarchy if it's not yet initialized
						// and only lazy initialize when adding the first parent
						if (member.Hierarchy == null) { member.Hierarchy = new List<ESMember>(options.MaxLineageDepth); }

						// make sure we don't exceed the maximum depth of the lineage
						if (member.Hierarchy.Count() < options.MaxLineageDepth)
						{
							// first add the leaf member that we are inspecting for lineage
							member.Hierarchy.Add(curMbr);

							// next iterate remaining member in 'root' stack
							foreach (ESMember parent in rootStack)
							{
								// make sure we don't exceed the maximum depth of the lineage
								if (member.Hierarchy.Count() < options.MaxLineageDepth)
								{
									// compare instance index of ancestor to the leaf
									if (parent.Index != member.Index)
									{
										// if both leaf and parent member are not equal, add the parent to the hierarchy
										// an parent of equal value indicates we reached a virtual parent cycle
										member.Hierarchy.Add(parent);
									}
									else
									{
										// add 'placeholder' members that represent the virtual parent cycle
										if (options.IncludeMemberInLineage)
										{
											// The Hierarchy.Count() checks in the enclosing loop
											// are not applied to the padding added here. Adding
											// the padding and the trailing member can therefore
											// push the hierarchy past MaxLineageDepth.
											ESMember p = null;

											// populate the virtual parent cycle with the specific number of entries
											// equal to total lineage depth minus the number of members (Count) that
											// precede this step   
											for (int i = (options.MaxLineageDepth - member.Hierarchy.Count()), m = 1; m < i; m++)
											{
												// This adds i - 1 placeholders, where i is the depth
												// still free. For example, with MaxLineageDepth 6
												// and 2 entries already present, i is 4 and m runs
												// 1..3, giving 3 placeholders. The member itself is
												// added after the loop, bringing the count to 6.
												p = new ESMember();

												// fill any gaps in the lineage with the lineage for the 'member'
												// this prevents the lineage selection from being localized
												// based on its index (relative position in output)
												if (options.FillGapsInLineage)
												{
													// when lineage is populated vertically we use the member item as is
													if (options.FillLineageRightToLeft)
													{
														// Right-to-left filling repeats the leaf member, so
														// every gap shows the same member.
														p.ID = member.ID;
														p.Name = member.Name;
														if (options.IncludeAttributesInLineage) { p.Attributes = member.Attributes; }
													}
													else
													{
														// The other direction repeats the last ancestor
														// added. The guard avoids indexing an empty list.
														if (member.Hierarchy.Count() > 0)
														{
															// roItem is re-read on each pass, but because
															// placeholders copy its ID and Name, each repeat
															// shows the same values.
															ESMember roItem = member.Hierarchy[member.Hierarchy.Count() - 1];
															p.ID = roItem.ID;
															p.Name = roItem.Name;
															if (options.IncludeAttributesInLineage) { p.Attributes = roItem.Attributes; }
														}
													}
												}

												// when using attributes and the placeholder has no attributes yet
												// an empty member will be added which has actual attribute values in it
												// this can be used for aligning output vertically based on attributes
												if (options.IncludeAttributesInLineage)
												{
													// Placeholders without attributes still get a full
													// attribute set, so columns line up. Numeric
													// attributes are zeroed and the rest are blanked.
													// member.Attributes must not be null here.
													if ((p.Attributes == null) || (p.Attributes.Count == 0))
													{
														// The attributes are cloned, so blanking these
														// values does not change the member's own
														// attributes.
														p.Attributes = member.Attributes.Clone();
														foreach (ESAttribute a in p.Attributes)
														{
															if (a.DataType == ESAttributeType.Numeric)
															{
																a.Value = 0;
															}
															else
															{
																a.Value = "";
															}
														}
													}
												}

												member.Hierarchy.Add(p);
											}
											// The member itself closes the lineage after the
											// padding. This entry carries its Type and Index as
											// well as ID and Name.
											p = new ESMember
											{
												ID = member.ID,
												Name = member.Name,
												Type = member.Type,
												Index = member.Index
											};
											if (options.IncludeAttributesInLineage) { p.Attributes = member.Attributes; }
											member.Hierarchy.Add(p);
										}
									}
								}
							}
						}

						// exit recursion loop
						isFound = true;
						// The root has been reached, so the remaining parents of this node are not
						// tried.
						break;
					}

					// push current parent to stack
					rootStack.Push(curMbr);

					// recurse through remaining parents until all parents are added to lineage
					isFound = TM1SubsetResolveToRootRecurse(rootStack, member, root, options);

					// when returning from recursion, pop parent from the lineage stack
					rootStack.Pop();

					// if we are finished, we exit the loop
					if (isFound) { break; }
				}
			}
			// A false result means no parent path from this node reaches the root.
			return isFound;
		}

		/// <summary>
		/// Pads the lineage of every top-level subset member, and through recursion every
		/// descendant, up to MaxLineageDepth.
		/// </summary>
		private void TM1SubsetFillLineage(ESSubset subset, SubsetProcOptions options)
		{
			for (int i = 0; i < subset.Members.Count(); i++)
			{
				TM1SubsetFillLineageRecurse(subset.Members[i], options);
			}
		}

		/// <summary>
		/// Adds entries until member.Hierarchy holds MaxLineageDepth items. member.Hierarchy must
		/// not be null. If it already holds more, dif is negative and nothing is added.
		/// </summary>
		private void TM1SubsetFillLineageRecurse(ESMember member, SubsetProcOptions options)
		{
			// For example, with MaxLineageDepth 5 and 2 existing entries, dif is 3, so 3 entries
			// are added.
			int dif = options.MaxLineageDepth - member.Hierarchy.Count();
			ESMember p = null;

			for (int i = 0; i < dif; i++)
			{
				// we have either prepend or append to hierarchy based on whether we are filling 'vertically' or 'horizontally'
				if (options.FillLineageRightToLeft)
				{
					if (options.FillGapsInLineage)
					{
						if (member.Hierarchy.Count() > 0)
						{
							// Gap filling repeats the last entry. The same object is added again,
							// not a copy.
							member.Hierarchy.Add(member.Hierarchy[member.Hierarchy.Count() - 1]);
						}
						else
						{
							// When the hierarchy is empty, the first filler is a copy of the
							// member itself. Later passes then repeat that copy.
							p = new ESMember
							{
								ID = member.ID,
								Name = member.Name,
								Type = member.Type,
								Index = member.Index
							};
							if (options.IncludeAttributesInLineage) { p.Attributes = member.Attributes; }
							member.Hierarchy.Add(p);
						}
					}
					else
					{
						// Without gap filling, the filler is blank. It keeps only the attribute
						// names, so columns stay aligned.
						p = new ESMember();
						if ((member.Attributes != null) && (options.IncludeAttributesInLineage))
						{
							p.Attributes = new List<ESAttribute>();
							foreach (ESAttribute a in member.Attributes)
							{
								p.Attributes.Add(new ESAttribute { Name = a.Name });
							}
						}
						member.Hierarchy.Add(p);
					}
				}
				else
				{
					if (options.FillGapsInLineage)
					{
						if (member.Hierarchy.Count() > 0)
						{
							// Left-side filling repeats the first entry at the front, keeping the
							// existing lineage right-aligned.
							member.Hierarchy.Insert(0, member.Hierarchy[0]);
						}
						else
						{
							p = new ESMember
							{
								ID = member.ID,
								Name = member.Name,
								Type = member.Type,
								Index = member.Index
							};
							if (options.IncludeAttributesInLineage) { p.Attributes = member.Attributes; }
							// This first filler goes through Add rather than Insert. Since the
							// list is empty at this point, both give the same result.
							member.Hierarchy.Add(p);
						}
					}
					else
					{
						p = new ESMember();
						if ((member.Attributes != null) && (options.IncludeAttributesInLineage))
						{
							p.Attributes = new List<ESAttribute>();
							foreach (ESAttribute a in member.Attributes)
							{
								p.Attributes.Add(new ESAttribute { Name = a.Name });
							}
						}
						// Blank fillers go in front only when a root member that is not the real
						// root has been set. Otherwise they are appended.
						if ((options.LineageRootMember != null) && (!options.LineageRootMember.IsRoot))
						{
							member.Hierarchy.Insert(0, p);
						}
						else
						{
							member.Hierarchy.Add(p);
						}
					}
				}
			}

			// Children are padded on their own, each against the same MaxLineageDepth.
			if ((member.Children != null))
			{
				for (int i = 0; i < member.Children.Count(); i++)
				{
					TM1SubsetFillLineageRecurse(member.Children[i], options);
				}
			}
		}

		/// <summary>
		/// find the parent of an element handle - provided the element contains a valid 'up' handle to any member hierarchy
		/// </summary>
		private nint TM1FindParent(nint hWorkPool, nint hHierarchyPool, nint hRefDim, nint hElement, ref bool isError)
		{
			// isError is set only when no usable parent exists at all. A parent that exists but
			// lies outside the reference dimension returns zero with isError still false.
			isError = false;

			nint hSearchElem = IntPtr.Zero;
			// Parent lists are 1-based, so index 1 is the first parent.
			nint hParentElem = TM1ObjectListHandleByIndexGet(hWorkPool, hElement, TM1ElementParents(), 1);
			if ((hParentElem == IntPtr.Zero) || TM1IsError(hParentElem))
			{
				isError = true;
				return IntPtr.Zero;
			}

			// find parent of our member relevant to current 'standard' hierarchy
			// the first parent should always match
			nint hMbrName;
			// With a reference dimension, only parents whose names exist in it count. This keeps
			// the walk inside the row hierarchy.
			if (hRefDim != IntPtr.Zero)
			{
				// retrieve member name from pool; we're not interested which 'specific' element was returned
				hMbrName = TM1ObjectPropertyGet(hWorkPool, hParentElem, TM1ObjectName());

				// match the parent name with the member in the reference dimension
				hSearchElem = TM1ObjectListHandleByNameGet(hWorkPool, hRefDim, TM1DimensionElements(), hMbrName);

				// we didn't find a match on the first try, try try again 
				if (hSearchElem == IntPtr.Zero)
				{
					// The remaining parents, 2 through the count, are tried in order. The first
					// name found in the reference dimension wins.
					int k = 2;
					int elementCnt = TM1ObjectListCountGet(hWorkPool, hElement, TM1ElementParents());
					while (k <= elementCnt)
					{
						hParentElem = TM1ObjectListHandleByIndexGet(hWorkPool, hElement, TM1ElementParents(), k++);
						if ((!(hParentElem == IntPtr.Zero)) && (!TM1IsError(hParentElem)))
						{
							// retrieve member name from pool; we're not interested which 'specific' element was returned
							hMbrName = TM1ObjectPropertyGet(hWorkPool, hParentElem, TM1ObjectName());
							hSearchElem = TM1ObjectListHandleByNameGet(hWorkPool, hRefDim, TM1DimensionElements(), hMbrName);
							if (hSearchElem != IntPtr.Zero) { break; }
						}
					}
				}

				// higher-level parent found
				if (hSearchElem != IntPtr.Zero)
				{
					// hParentElem now holds the parent that matched, or the last one tried if none
					// matched.
					if ((hParentElem == IntPtr.Zero) || TM1IsError(hParentElem))
					{
						isError = true;
						return IntPtr.Zero;
					}
					else
					{
						// switch to external hierarchy based on our updated parent
						hSearchElem = TM1ObjectListHandleByNameGet(hHierarchyPool, hRefDim, TM1DimensionElements(), hMbrName);
						// The handle returned comes from the work pool. The hierarchy-pool lookup
						// above is registered only for its effect on that pool.
						return hParentElem;
					}
				}
				else
				{
					// No parent in the reference dimension, so the walk ends with zero and no
					// error.
					return IntPtr.Zero;
				}
			}
			else
			{
				// find the desired hierarchy parent ... no filter is needed
				TM1ObjectListHandleByIndexGet(hHierarchyPool, hElement, TM1ElementParents(), 1);
				// Without a reference dimension, the first parent is always taken.
				return hParentElem;
			}
		}

		/// <summary>
		/// compose parent list based on either handleset or dimension-based parents
		/// </summary>
		/// <param name="hHierarchyPool">TM1 handle to hierarchy search pool</param>
		/// <param name="hRefDim">if non-null provides TM1 reference dimension handle did we use to initially retrieve member's ordinal index ... needed to test if a specific ancestor is part of row hierarchy</param>
		protected void TM1MemberHierarchyGet(nint hWorkPool, nint hHierarchyPool, nint hHierarchyAttrPool, nint hHierarchyParentPool, nint hRefDim, nint hElement, ESDimensionDefn dimDefn, List<IntPtr> hParentList, ref int hierarchyLength)
		{
			// Appends each ancestor handle to hParentList and counts it in hierarchyLength. A zero
			// handle is still appended and counted. The walk ends only when TM1FindParent reports
			// an error, so a top-level element adds one more step before stopping.
			bool isError = false;
			nint hParentNode = TM1FindParent(hWorkPool, hHierarchyPool, hRefDim, hElement, ref isError);
			if (isError) { return; }
			hParentList.Add(hParentNode);
			hierarchyLength++;
			if (hParentNode != IntPtr.Zero)
			{
				if (dimDefn.IncludeAttributesInHierarchy)
				{
					if (((TM1DimensionDefn)dimDefn).Attributes != null)
					{
						foreach (ESAttributeDefn attrDefn in ((TM1DimensionDefn)dimDefn).Attributes)
						{
							// Attribute values go on hHierarchyAttrPool without being extracted,
							// so they can be read later in pool order. Parent names go to
							// hHierarchyParentPool.
							GetAttribute(hWorkPool, hHierarchyAttrPool, hParentNode, ((TM1AttributeDefn)attrDefn).Name, false, "", "", hHierarchyParentPool);
						}
					}
				}
			}
			// This loop ends only through isError. That happens once TM1FindParent finds no parent
			// handle, which includes being given a zero handle.
			while (true)
			{
				hParentNode = TM1FindParent(hWorkPool, hHierarchyPool, hRefDim, hParentNode, ref isError);
				if (isError) { break; }
				hParentList.Add(hParentNode);
				hierarchyLength++;
				if (hParentNode != IntPtr.Zero)
				{
					if (dimDefn.IncludeAttributesInHierarchy)
					{
						if (((TM1DimensionDefn)dimDefn).Attributes != null)
						{
							foreach (ESAttributeDefn attrDefn in ((TM1DimensionDefn)dimDefn).Attributes)
							{
								GetAttribute(hWorkPool, hHierarchyAttrPool, hParentNode, ((TM1AttributeDefn)attrDefn).Name, false, "", "", hHierarchyParentPool);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a flat empty dimension that holds just the subset's element names as simple
		/// elements. It is used only as a name filter for parent lookups.
		/// </summary>
		protected nint TM1RefDimCreate(nint hWorkPool, nint hRefSubset)
		{
			nint hRefDim, hCurRefElem;
			nint szRefElmName;

			hRefDim = TM1DimensionCreateEmpty(hWorkPool);

			// put members in the reference hierarchy only; overwriting any existing similarly named elements
			for (int i = 1; i <= TM1ObjectListCountGet(hWorkPool, hRefSubset, TM1SubsetElements()); i++)
			{
				// Subset element lists are 1-based, so i runs from 1 up to and including the
				// count.
				hCurRefElem = TM1ObjectListHandleByIndexGet(hWorkPool, hRefSubset, TM1SubsetElements(), i);
				if ((hCurRefElem != IntPtr.Zero) && (!TM1IsError(hCurRefElem)))
				{
					// retrieve element name, insert into new dimension structure
					szRefElmName = TM1ObjectPropertyGet(hWorkPool, hCurRefElem, TM1ObjectName());
					// Duplicate names overwrite the existing element, so the result holds each
					// name once.
					TM1DimensionElementInsert(hWorkPool, hRefDim, TM1ObjectNull(), szRefElmName, TM1ValIndex(hWorkPool, TM1TypeElementSimple()));
				}
			}

			return hRefDim;
		}
		// retrieve element attribute
		protected string GetAttribute(nint hWorkPool, nint hElement, string AttrName)
		{
			// A pool is created and destroyed for this one call. The returned string must be
			// extracted before the pool is destroyed.
			nint hValPool = TM1ValPoolCreate();
			string attrValue = GetAttribute(hWorkPool, hValPool, hElement, AttrName, true);
			TM1ValPoolDestroy(hValPool);

			return attrValue;
		}
		// retrieve element attribute - with support for lazy initialization of member ID and name
		protected string GetAttribute(nint hWorkPool, nint hElement, string AttrName, string memberID, string memberName)
		{
			// No value pool is used here, so extraction must be requested.
			return GetAttribute(hWorkPool, IntPtr.Zero, hElement, AttrName, true, memberID, memberName);
		}
		// retrieve element attribute - provides support for extraction of attribute values off the pool
		// queries may use whether we're extracting a value to determine whether hValPool should be used or not
		// if its non-null we should not hit the overhead of extracting values
		// if its null we should not attempt to use local-caching of values either
		// unless ... we are requesting value extraction  
		// overload
		protected string GetAttribute(nint hWorkPool, nint hValPool, nint hElement, string AttrName, bool extractValue)
		{
			return GetAttribute(hWorkPool, hValPool, hElement, AttrName, extractValue, "", "");
		}
		// retrieve element attribute - with support for lazy initialization of member ID and name
		protected string GetAttribute(nint hWorkPool, nint hValPool, nint hElement, string AttrName, bool extractValue, string memberID, string memberName)
		{
			// No parent pool is passed, so parent names go to hValPool unless extracting.
			return GetAttribute(hWorkPool, hValPool, hElement, AttrName, extractValue, memberID, memberName, IntPtr.Zero);
		}
		// retrieve element attribute - with support for lazy initialization of member ID and name
		// and extraction of complex looped attributes into separate parentPool
		protected string GetAttribute(nint hWorkPool, nint hValPool, nint hElement, string AttrName, bool extractValue, string memberID, string memberName, nint hParentPool)
		{
			// Returns the attribute as a string when extractValue is true. Otherwise it registers
			// a deferred lookup on hValPool or hParentPool and returns null. The name is matched
			// case-insensitively. Returns null for a zero element, except for depth, id and name,
			// which need no element.
			nint hElementAttribute = IntPtr.Zero;
			string attrResult = null;

			switch (AttrName.ToLower())
			{
				case "memberlevel":
					if ((hElement == IntPtr.Zero)) { return null; }
					else
					{
						if (extractValue) { attrResult = Convert.ToString(TM1ElementLevel(hWorkPool, hElement)); }
						else { if ((hValPool != IntPtr.Zero)) { TM1ObjectPropertyGet(hValPool, hElement, TM1ElementLevel()); } }
						// when attaching onto hValPool we don't extract the actual value; value retrieval can be deferred until later stage
					}
					break;
				case "membertype":
					if ((hElement == IntPtr.Zero)) { return null; }
					else
					{
						if (extractValue)
						{
							int elementType = TM1ElementType(hWorkPool, hElement);
							if (elementType == TM1TypeElementConsolidated()) { attrResult = "C"; } else if (elementType == TM1TypeElementSimple()) { attrResult = "N"; } else if (elementType == TM1TypeElementString()) { attrResult = "S"; }
						}
						else { if ((hValPool != IntPtr.Zero)) { TM1ObjectPropertyGet(hValPool, hElement, TM1ElementType()); } }
						// when attaching onto hValPool we don't extract the actual value; value retrieval can be deferred until later stage
					}
					break;
				case "memberdepth":
					// Depth is always reported as "0" here.
					attrResult = "0";
					break;
				case "parentid":
					if ((hElement == IntPtr.Zero)) { return null; }
					else
					{
						nint hParentElement = IntPtr.Zero;
						int parentCount = 0;
						// The count comes from hValPool only when parents are not routed to their
						// own pool. This keeps the count in the same pool as the later value
						// reads.
						if ((hValPool != IntPtr.Zero) && (hParentPool == IntPtr.Zero))
						{
							// align with hValPool - it will most likely be used for attribute value enumeration
							parentCount = TM1ObjectListCountGet(hValPool, hElement, TM1ElementParents());
						}
						else
						{
							// align count with working pool 
							parentCount = TM1ObjectListCountGet(hWorkPool, hElement, TM1ElementParents());
						}

						// Parent list indexes are 1-based, hence n + 1. When extracting, names are
						// joined with ";". For example, parents A and B give "A;B". With no
						// parents, the result is null.
						for (int n = 0; n < parentCount; n++)
						{
							// retrieve shared parent 
							hParentElement = TM1ObjectListHandleByIndexGetFast(hWorkPool, hElement, TM1ElementParents(), n + 1);

							if (extractValue) { attrResult = attrResult + (attrResult == null ? "" : ";") + TM1ObjectNameGet(hWorkPool, hParentElement); }
							else
							{
								if (hParentPool != IntPtr.Zero) { TM1ObjectPropertyGet(hParentPool, hParentElement, TM1ObjectName()); }
								else if (hValPool != IntPtr.Zero) { TM1ObjectPropertyGet(hValPool, hParentElement, TM1ObjectName()); }
							}
						}
					}
					break;
				case "memberindex":
					if ((hElement == IntPtr.Zero)) { return null; }
					else
					{
						if (extractValue) { attrResult = Convert.ToString(TM1ElementIndex(hWorkPool, hElement)); }
						else { if ((hValPool != IntPtr.Zero)) { TM1ObjectPropertyGet(hValPool, hElement, TM1ElementIndex()); } }
						// when attaching onto hValPool we don't extract the actual value; value retrieval can be deferred until later stage
					}
					break;
				case "id":
					// extract values from the real memberID and memberName;
					attrResult = memberID;
					break;
				case "name":
					// extract values from the real memberID and memberName;
					attrResult = memberName;
					break;
				default:
					if ((hElement == IntPtr.Zero)) { return null; }
					else
					{
						// Any other name is treated as a user-defined element attribute.
						hElementAttribute = TM1ObjectListHandleByNameGetFast(hWorkPool, hElement, TM1ObjectAttributes(), AttrName);

						if (extractValue) { attrResult = TM1ObjectAttributeValueGet(hWorkPool, hElement, hElementAttribute); }
						else
						{
							// The trailing true queues the value on the pool instead of returning
							// it now.
							if (hValPool != IntPtr.Zero) { TM1ObjectAttributeValueGet(hValPool, hElement, hElementAttribute, true); }
						}

						break;
					}
			}

			return attrResult;
		}

		public ESSubsetList TM1DimensionSubsets(string DimName, bool throwIfDimMissing=true)
		{
			// The value pool is only needed for the native API. The OData path passes a zero
			// handle.
			IntPtr hValPool = IntPtr.Zero;
			try
			{
				if (!_use_OData)
				{
					hValPool = TM1ValPoolCreate();
				}
				return TM1DimensionSubsets(hValPool, DimName, false, false, null, throwIfDimMissing);
			}
			finally
			{
				if (!_use_OData)
				{
					// Destroying must match creation. Under OData, no pool was created.
					TM1ValPoolDestroy(hValPool);
				}
			}
		}

		public ESSubsetList TM1DimensionSubsets(string dimName, bool IncludePrivateSubsets, bool DisplayPublishedSubsetsOnly, List<ESSubsetDefn> publishedSubsets)
		{
			IntPtr hValPool = IntPtr.Zero;
			try
			{
				if (!_use_OData)
				{
					hValPool = TM1ValPoolCreate();
				}
				return TM1DimensionSubsets(hValPool, dimName, IncludePrivateSubsets, DisplayPublishedSubsetsOnly, publishedSubsets);
			}
			finally
			{
				if (!_use_OData)
				{
					TM1ValPoolDestroy(hValPool);
				}
			}
		}

		protected ESSubsetList TM1DimensionSubsets(nint hWorkPool, string dimName, bool IncludePrivateSubsets, bool DisplayPublishedSubsetsOnly, List<ESSubsetDefn> publishedSubsets, bool throwIfDimMissing = true)
		{
            string subsetName;
            nint hDimHandle, hSubsetHandle;
			int i, count;

			// Published definitions come first, then server subsets whose ID or name is not
			// already listed. An earlier entry wins over a later one with the same name.
			ESSubsetList subsets = new ESSubsetList
			{
				Type = ESListType.Unknown
			};
			if ((publishedSubsets != null))
			{
				// The dimension name is compared case-insensitively. DimName must not be null.
				foreach (ESSubsetDefn subsetDefn in publishedSubsets.Where(p => p.DimName.ToLower() == dimName.ToLower()).ToList())
				{
					ESObjectType esType = ESObjectType.Custom;
					subsetName = subsetDefn.GetMethodName();
					if (subsetDefn.IsPublished) {
						// Published definitions are tagged with ChoreProcedure, or ChoreProlog
						// when they carry an error. Everything else is tagged Custom.
						esType = ESObjectType.ChoreProcedure;
						if (!(string.IsNullOrEmpty(subsetDefn.Error))) {
							esType = ESObjectType.ChoreProlog;
						}
					}
					subsets.Items.Add(new ESSubsetItem
					{
						Name = subsetName,
						ID = subsetName,
						Type = esType
					});
				}
			}

			if (!DisplayPublishedSubsetsOnly)
			{
				if (_use_OData)
				{
					foreach (ESSubsetItem subsetItem in _oDataNet.TM1DimensionSubsets(dimName, IncludePrivateSubsets).Items)
					{
						if (!subsets.Items.Exists(p => p.ID == subsetItem.ID))
						{
							subsets.Items.Add(subsetItem);
						}
					}
				}
				else
				{
					string subsetCurrentName = "";
					hDimHandle = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), dimName);
					// A missing dimension either throws or returns whatever published entries were
					// collected, depending on throwIfDimMissing.
					if (hDimHandle == IntPtr.Zero)
					{
						if (throwIfDimMissing)
						{
							throw new Exception("Dimension [" + dimName + "] was not found or could not be accessed.");
						}
						return subsets;
					}
					else if (TM1IsError(hDimHandle))
					{
						if (throwIfDimMissing)
						{
							throw new Exception("Error occured while trying to access dimension [" + dimName + "]. Error received: " + TM1ValErrorString(hDimHandle));
						}
						return subsets;
					}

					hSubsetHandle = IntPtr.Zero;

					// Private subsets are listed before public ones, so when a name exists in
					// both, it is kept as Private.
					if (IncludePrivateSubsets)
					{
						count = TM1ObjectPrivateListCountGet(hWorkPool, hDimHandle, TM1DimensionSubsets());
						for (i = 0; i < count; i++)
						{
							hSubsetHandle = TM1ObjectPrivateListHandleByIndexGet(hWorkPool, hDimHandle, TM1DimensionSubsets(), i + 1);
							if (TM1IsError(hSubsetHandle))
							{
								// This message names the previous subset, or is blank, because the
								// failing handle has no name yet.
								throw new Exception("Subset [" + subsetCurrentName + "] for dimension [" + dimName + "] was not found or could not be accessed.");
							}
							else
							{
								subsetCurrentName = TM1ObjectNameGet(hWorkPool, hSubsetHandle);
								if (subsets.Items.FirstOrDefault(p => p.Name == subsetCurrentName) == null)
								{
									subsets.Items.Add(new ESSubsetItem
									{
										Name = subsetCurrentName,
										ID = subsetCurrentName,
										Type = ESObjectType.Private
									});
								}
							}
						}
					}

					count = TM1ObjectListCountGet(hWorkPool, hDimHandle, TM1DimensionSubsets());
					for (i = 0; i < count; i++)
					{
						hSubsetHandle = TM1ObjectListHandleByIndexGet(hWorkPool, hDimHandle, TM1DimensionSubsets(), i + 1);
						if (TM1IsError(hSubsetHandle))
						{
							throw new Exception("Subset [" + subsetCurrentName + "] for dimension [" + dimName + "] was not found or could not be accessed.");
						}
						else
						{
							subsetCurrentName = TM1ObjectNameGet(hWorkPool, hSubsetHandle);
							if (subsets.Items.FirstOrDefault(p => p.Name == subsetCurrentName) == null)
							{
								subsets.Items.Add(new ESSubsetItem
								{
									Name = subsetCurrentName,
									ID = subsetCurrentName,
									Type = ESObjectType.Public
								});
							}
						}
					}
				}
			}

			return subsets;
		}

		public ESSubsetDefn TM1ReferenceSubsetDefnCreate(ESDimensionDefn esDimDefn)
		{
			ESSubsetDefn esSubsetDefn = new ESSubsetDefn();
			string dimName = esDimDefn.Name;
			if (esDimDefn is ESSubsetDefn)
			{
				dimName = ((ESSubsetDefn)esDimDefn).DimName;
			}
			esSubsetDefn.Attributes = esDimDefn.Attributes;
			esSubsetDefn.BreakHierarchy = true;
			esSubsetDefn.DimName = dimName;
			// Without a root, the subset is every member of the dimension in hierarchy order.
			esSubsetDefn.MDX = "{Hierarchize( { [" + dimName + "].Members })}";
			if ((!string.IsNullOrEmpty(esDimDefn.HierarchyRoot)) && (esDimDefn.UseHierarchyRoot))
			{
				// With a root, the subset is that root and all its descendants, recursively.
				esSubsetDefn.MDX = "{Hierarchize( {TM1DrillDownMember( { [" + dimName + "].[" + esDimDefn.HierarchyRoot + "] }, All, Recursive )})}";
			}

			return esSubsetDefn;
		}

		public ESSubsetDefn TM1SubsetDefnGet(string dimName, string subsetName, bool privateSubset = false)
		{
			ESSubsetDefn esSubsetDefn = new ESSubsetDefn
			{
				DimName = dimName,
				Name = subsetName,
				Private = privateSubset
			};

			IntPtr hValPool = IntPtr.Zero;
			try
			{
				if (!_use_OData)
				{
					hValPool = TM1ValPoolCreate();
				}

				// try retrieving subset MDX expression
				string expr = "";
				// A missing or unreadable expression is ignored. The subset then falls back to its
				// static members.
				try
				{
					expr = TM1SubsetExpression(dimName, subsetName, privateSubset);
				}
				catch
				{
				}

				ESSubset subsetObj;

				// try retrieving static elements which might be present in a persistent subset
				if (!_use_OData)
				{
					bool wasPrivate = false;
					IntPtr hDimHandle = TM1DimensionHandleGet(hValPool, dimName);
					IntPtr hSubsetHandle = TM1ObjectListHandleByNameGet(hValPool, hDimHandle, TM1DimensionSubsets(), subsetName);
					if ((hSubsetHandle == IntPtr.Zero) || TM1IsError(hSubsetHandle))
					{
						// The public list is tried first. The private one is used only if that
						// fails, and Private is then updated to match where the subset was found.
						hSubsetHandle = TM1ObjectPrivateListHandleByNameGet(hValPool, hDimHandle, TM1DimensionSubsets(), subsetName);
						wasPrivate = true;
					}
					if ((hSubsetHandle != IntPtr.Zero) && (!TM1IsError(hSubsetHandle)))
					{
						esSubsetDefn.Private = wasPrivate;
						nint hAliasHandle = TM1ObjectPropertyGet(hValPool, hSubsetHandle, TM1SubsetAlias());
						if ((hAliasHandle != IntPtr.Zero) && (!(TM1IsError(hAliasHandle))))
						{
							string alias = TM1ValStringGet(hAliasHandle);
							if (!(string.IsNullOrEmpty(alias)))
							{
								esSubsetDefn.Alias = alias;
							}
						}
					}
				}
				else
				{
					esSubsetDefn.Alias = _oDataNet.TM1SubsetAliasGet(dimName, subsetName, privateSubset);
					if (esSubsetDefn.Alias == string.Empty)
					{
						// An empty alias is stored as null, matching the native path, which never
						// sets an empty alias.
						esSubsetDefn.Alias = null;
					}
				}
				if (!string.IsNullOrEmpty(esSubsetDefn.Alias))
				{
					esSubsetDefn.Caption = esSubsetDefn.Alias;
				}

				// An MDX expression takes priority. Member IDs are read only for subsets that have
				// no expression.
				if (!(string.IsNullOrEmpty(expr)))
				{
					esSubsetDefn.MDX = expr;
				}
				else
				{
					subsetObj = TM1SubsetMembers(dimName, subsetName, true, "", "", "", "", "", privateSubset);
					if (subsetObj != null)
					{
						esSubsetDefn.Subset = subsetName;
						if (subsetObj.Members != null)
						{
							if (subsetObj.Members.Count > 0)
							{
								esSubsetDefn.Members = new ESDimensionMemberList();
								esSubsetDefn.Members.AddRange(subsetObj.Members.Select(x => x.ID));
							}
						}
					}
				}
			}
			finally
			{
				// Under OData, hValPool stays zero, so the call here is given a zero handle.
				TM1ValPoolDestroy(hValPool);
			}

			return esSubsetDefn;
		}


		// the following calls are service wrappers around core TM1GetSubset call
		public ESSubset TM1SubsetByDefn(ESColumnDefn colDefn)
		{
			// wrapper around  generic column and row implementations
			return TM1SubsetByDefn((ESDimensionDefn)colDefn, false, false);
		}
		/// <summary>
		/// On the native path, a memberindex attribute is added if missing, so row members carry
		/// their server index. The finally block removes it again, leaving rowDefn's attribute list
		/// unchanged for the caller.
		/// </summary>
		public ESSubset TM1SubsetByDefn(ESRowDefn rowDefn)
		{
			// wrapper around  generic column and row implementations
			/* note that this overload contains additional logic which dynamically manages MemberIndex on rows
			as it has a direct and direct impact on rendering hierarchy and flattened output
			in the absence of MemberIndex it is possible for TM1 to return members in different
			order to systems like Cognos TM1 */

			bool addedMemInd = false;
			try
			{
				if (_use_OData)
				{
					return TM1SubsetByDefn((ESDimensionDefn)rowDefn, false, false);
				}
				if (rowDefn.Attributes == null)
				{
					rowDefn.Attributes = new List<ESAttributeDefn>();
				}
				if (rowDefn.Attributes.Find(delegate (ESAttributeDefn p)
				{
					return p.Name.ToLower() == "memberindex";
				}) == null)
				{
					rowDefn.Attributes.Add(new ESAttributeDefn()
					{
						Name = "memberindex"
					});
					addedMemInd = true;
				}

				// Asking for a hierarchy also turns on BreakHierarchy. This change is not undone
				// afterwards.
				rowDefn.BreakHierarchy = (rowDefn.IncludeHierarchy || rowDefn.BreakHierarchy);

				return TM1SubsetByDefn((ESDimensionDefn)rowDefn, false, false);
			}
			finally
			{
				// Only an attribute this call added is removed. One the caller supplied stays in
				// place.
				if (addedMemInd)
				{
					ESAttributeDefn e = rowDefn.Attributes.Find(delegate (ESAttributeDefn p)
					{
						return p.Name.ToLower() == "memberindex";
					});
					if (e != null)
					{
						rowDefn.Attributes.Remove(e);
					}
				}
			}
		}
	}
}
