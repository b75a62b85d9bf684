using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RenneNia;
using ESObjects;

namespace TM1APINet
{
	public partial class TM1APINetManager
	{
		#region Methods


		#region TM1APIManager Wrapper

		/// <summary>
		/// Inserts MemberID into the duplicate dimension hDupDim, or, when it already exists, only
		/// links it under sParent. Pools passed as IntPtr.Zero are created here and destroyed
		/// before returning; pools supplied by the caller are left for the caller to destroy.
		/// </summary>
		protected IntPtr TM1DimensionElementInsert(IntPtr hWorkPool,
			IntPtr hMemberHandlePool,
			IntPtr hDim,
			IntPtr hDupDim,
			string sParent,
			string sInsertAfterElement,
			string MemberID,
			string MemberName,
			string MemberType,
			double Weight,
			ref Error errorInfo)
		{
			// Both handles must be valid; a missing or error handle returns IntPtr.Zero without
			// touching errorInfo.
			if (hDim == IntPtr.Zero || TM1IsError(hDim)) return IntPtr.Zero;
			if (hDupDim == IntPtr.Zero || TM1IsError(hDupDim)) return IntPtr.Zero;

			IntPtr hInserted = IntPtr.Zero;
			bool bDestroyPool = false;
			bool bDestroyMemberHndlPool = false;
			if (hWorkPool == IntPtr.Zero)
			{
				hWorkPool = TM1ValPoolCreate();
				bDestroyPool = true;
			}

			if (hMemberHandlePool == IntPtr.Zero)
			{
				hMemberHandlePool = TM1ValPoolCreate();
				bDestroyMemberHndlPool = true;
			}
			try
			{
				IntPtr hParent = IntPtr.Zero;
				// Changes go to the duplicate so they stay unseen until the caller commits it over
				// hDim.
				hInserted = TM1ObjectListHandleByNameGet(hWorkPool, hDupDim, TM1DimensionElements(), MemberID);
				if (hInserted == IntPtr.Zero || TM1IsError(hInserted))
				{
					if (!String.IsNullOrEmpty(sParent))
						hParent = TM1ObjectListHandleByNameGet(hWorkPool, hDupDim, TM1DimensionElements(), sParent);

					// An unknown or empty parent falls back to the null object, which inserts the
					// member with no parent.
					if (hParent == IntPtr.Zero || TM1IsError(hParent))
						hParent = TM1ObjectNull();

					int elementtype = TM1TypeElementSimple();
					// Any type other than "string" or "consolidated", in any casing, gives a
					// simple element.
					if (MemberType.ToLower() == "string")
						elementtype = TM1TypeElementString();
					else if (MemberType.ToLower() == "consolidated")
						elementtype = TM1TypeElementConsolidated();

					IntPtr hInserted_After = TM1ObjectNull();
					if (!String.IsNullOrEmpty(sInsertAfterElement))
					{
						hInserted_After = TM1ObjectListHandleByNameGet(hWorkPool, hDupDim, TM1DimensionElements(),
							sInsertAfterElement);
					}

					// With no usable insert-after element, the parent is used as the position;
					// with no parent either, the null object is passed.
					if (hInserted_After == TM1ObjectNull())
					{
						hInserted_After = hParent;
					}

					// insert the element
					hInserted = TM1DimensionElementInsert(hMemberHandlePool, hDupDim, hInserted_After,
						TM1ValString(hWorkPool, MemberID, 0),
						TM1ValIndex(hWorkPool, elementtype));

					// if a valid parent is specified, add the element to the parent as a child element
					if (hParent != TM1ObjectNull())
					{
						// A parent that will hold a component must be consolidated, so a simple
						// parent is converted first; string members skip this promotion.
						if (TM1ElementType(hWorkPool, hParent) != TM1TypeElementConsolidated()
							&& elementtype != TM1TypeElementString())
							TM1ObjectPropertySet(hWorkPool, hParent, TM1ElementType(),
								TM1ValIndex(hWorkPool, TM1TypeElementConsolidated()));
						// Weight is the component's consolidation factor, e.g. 1 adds the child
						// into the parent and -1 subtracts it.
						TM1DimensionElementComponentAdd(hWorkPool, hParent, hInserted, TM1ValReal(hWorkPool, Weight));
					}
				}
				else
				{
					// if the inserted element is not a string and a valid parent exists, add an element
					// (this will already exist if we are trying to attribute a string e.g. name)
					if (TM1ElementType(hWorkPool, hInserted) != TM1TypeElementString()
						&& !String.IsNullOrEmpty(sParent))
					{
						// Unlike a new member, an existing member with an unresolvable parent
						// returns IntPtr.Zero rather than being left in place.
						if (!String.IsNullOrEmpty(sParent))
							hParent = TM1ObjectListHandleByNameGet(hWorkPool, hDupDim, TM1DimensionElements(), sParent);
						if (hParent == IntPtr.Zero || TM1IsError(hParent)) return IntPtr.Zero;

						if (TM1ElementType(hWorkPool, hParent) != TM1TypeElementConsolidated())
							TM1ObjectPropertySet(hWorkPool, hParent, TM1ElementType(), TM1ValIndex(hWorkPool, TM1TypeElementConsolidated()));
						TM1DimensionElementComponentAdd(hWorkPool, hParent, hInserted, TM1ValReal(hWorkPool, Weight));
					}
				}
			}
			catch (Exception oException)
			{
				// A non-null errorInfo turns exceptions into an error record; a null one makes the
				// exception propagate.
				if(errorInfo != null)
					errorInfo = new Error("", oException.Message);
				else
					throw oException;
			}
			finally
			{
				// The pools are destroyed only when created here, even on failure.
				if (bDestroyPool) TM1ValPoolDestroy(hWorkPool);
				if (bDestroyMemberHndlPool) TM1ValPoolDestroy(hMemberHandlePool);
			}
			return hInserted;
		}

		/// <summary>
		/// Create and add the first element in this dimension to a new subset
		/// </summary>
		/// <param name="hWorkPool">Valpool to put the information into</param>
		/// <param name="sDimName">Dimension Name</param>
		/// <returns>Created Subset</returns>
		protected IntPtr TM1GetSubsetWithFirstElement(IntPtr hWorkPool, string sDimName)
		{
			IntPtr hSubset = IntPtr.Zero;

			IntPtr hDim = TM1DimensionHandleGet(hWorkPool, sDimName);
			// Element indexes in the object list are 1-based, so 1 is the first element.
			IntPtr hFirstEle = TM1ObjectListHandleByIndexGet(hWorkPool, hDim, TM1DimensionElements(), 1);
			if (hFirstEle == IntPtr.Zero) throw new Exception("Unable to access the first element of dimension [" + sDimName + "]");
			if(TM1IsError(hFirstEle)) throw new Exception("Unable to access the first element of dimension [" + sDimName + "]."+TM1ValErrorString(hFirstEle));
			hSubset = TM1SubsetCreate(hWorkPool, hDim);
			if (hSubset == IntPtr.Zero) throw new Exception("Unable to create subset");
			if(TM1IsError(hSubset)) throw new Exception(TM1ValErrorString(hSubset));
			// The caller owns the returned subset and the pool it lives in.
			TM1SubsetElementInsert(hWorkPool, hSubset, hFirstEle, 0);

			return hSubset;
		}

		/// <summary>
		/// Passes a non-null Error so failures are recorded there and never thrown.
		/// </summary>
		protected IntPtr TM1DimensionHandleGet(IntPtr hWorkPool, string sDimName)
		{
			Error err = new Error();
			return TM1DimensionHandleGet(hWorkPool, sDimName, ref err);
		}

		protected IntPtr TM1DimensionHandleGet(IntPtr hWorkPool, string sDimName, ref Error errorInfo)
		{
			// A pool created here is never destroyed in this method.
			if (hWorkPool == IntPtr.Zero)
				hWorkPool = TM1ValPoolCreate();
			IntPtr hDim = IntPtr.Zero;
			try
			{
				// A lookup returns IntPtr.Zero when nothing is found and an error handle when the
				// server reports one; both are handled below.
				hDim = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), sDimName);
				if (hDim == IntPtr.Zero)
				{
					var msg = "Dimension [" + sDimName + "] was not found or could not be accessed.";
					if(errorInfo != null)
					{
						errorInfo = new Error("", msg);
						return IntPtr.Zero;
					}
					throw new Exception(msg);
				}

				if (TM1IsError(hDim))
				{
					var msg = "Error occured while trying to access dimension [" + sDimName + "]. Error received: " +
					          TM1ValErrorString(hDim);
					if (errorInfo != null)
					{
						errorInfo = new Error("", msg);
						return IntPtr.Zero;
					}
					throw new Exception(msg);
				}
			}
			catch (Exception ex)
			{
				if (errorInfo != null)
					errorInfo = new Error("", ex.Message);
				else
					throw ex;
			}
			return hDim;

		}

		/// <summary>
		/// Append a new member at the bottom of the specific Member level.
		/// </summary>
		/// <param name="DimName">The dimension name.</param>
		/// <param name="ParentMemberID">Specify the parent member of the newly added member without brackets around [Member]. If no parent is specified member will be added at the top level of the dimension.</param>
		/// <param name="MemberIDFormat">
		/// Specify a supplied member name or indicate whether the member name should be
		/// populated by the [Product].[NextAvailableMemberID] function. New member name
		/// will be inserted as a child of the supplied parent.
		/// </param>
		/// <param name="AutoNumberByHierarchy">
		/// A boolean value that indicates whether the added member will be
		/// auto numbered by the Administration Server.
		/// </param>
		/// <param name="MemberName">The new member name.</param>
		/// <returns>The newly added member.</returns>
		public string TM1DimensionAppendMember(string DimName, string ParentMemberID, string MemberIDFormat, bool AutoNumberByHierarchy, string MemberName)
		{
			IntPtr hWorkPool = IntPtr.Zero;
			try
			{
				hWorkPool = TM1ValPoolCreate();
				string newElement = "";
				// The new member name comes back through newElement; the pool is destroyed even if
				// the insert throws.
				InsertRowElement(hWorkPool, "", "", ParentMemberID, DimName, ESMemberHandlingMethod.ModifyExisting,
					AutoNumberByHierarchy ? ESAutoInsertMethod.CreateAfterLastElementInHierarchy : ESAutoInsertMethod.CreateAfterLastElementInDimension,
					MemberIDFormat, ref newElement);
				return newElement;
			}
			finally
			{
				TM1ValPoolDestroy(hWorkPool);
			}
		}
		/// <summary>
		/// Deletes a member from a dimension
		/// </summary>
		/// <param name="DimName"></param>
		/// <param name="MemberID"></param>
		public void TM1DimensionDeleteMember(string DimName, string MemberID)
		{
			TM1DimensionElementDelete(DimName, MemberID, false);
		}
		/// <summary>
		/// Deletes a member and the children of the member if they have no branches in any cube
		/// </summary>
		/// <param name="DimName"></param>
		/// <param name="MemberID"></param>
		public void TM1DimensionDeleteMemberAndChildren(string DimName, string MemberID)
		{
			TM1DimensionElementDelete(DimName, MemberID, true);
		}

		protected void TM1DimensionElementDelete(string sDimName, string sElemName, bool deleteChildren)
		{
			// Passing null for the error makes failures throw to the caller.
			Error error = null;
			TM1DimensionElementDelete(sDimName, sElemName, deleteChildren, ref error);
		}

		protected void TM1DimensionElementDelete(IntPtr hWorkPool, IntPtr hDim, IntPtr hDupDim, string sElemName, ref Error errorInfo)
		{
			TM1DimensionElementDelete(hWorkPool, hDim, hDupDim, sElemName, false, ref errorInfo);
		}

		/// <summary>
		/// Deletes the member, and when deleteChildren is set first its direct components, from
		/// hDupDim. The caller must commit the duplicate for the change to take effect.
		/// </summary>
		protected void TM1DimensionElementDelete(IntPtr hWorkPool, IntPtr hDim, IntPtr hDupDim, string sElemName, bool deleteChildren, ref Error errorInfo)
		{
			bool bDestroyPool = false;
			IntPtr hChildrenToDelete = IntPtr.Zero;
			try
			{
				if (hDim == IntPtr.Zero || TM1IsError(hDim)) return;
				// An error handle for hDupDim is not rejected here.
				if (hDupDim == IntPtr.Zero) return;

				if (hWorkPool == IntPtr.Zero)
				{
					hWorkPool = TM1ValPoolCreate();
					bDestroyPool = true;
				}

				// create and populate a new ValPool which will contain the handles all consolidated children of this element
				IntPtr hToDelete = TM1ObjectListHandleByNameGet(hWorkPool, hDupDim, TM1DimensionElements(), sElemName);
				if (hToDelete != IntPtr.Zero && !TM1IsError(hToDelete))
				{
					if (deleteChildren)
					{
						int nComponentCount = TM1ObjectListCountGet(hWorkPool, hToDelete, TM1ElementComponents());
						// Child handles are gathered into their own pool before any deletion, so
						// removing a child cannot shift the component indexes still being read.
						hChildrenToDelete = TM1ValPoolCreate();
						// Component indexes are 1-based; the value pool below is read from 0.
						for (int i = 1; i <= nComponentCount; i++)
						{
							TM1ObjectListHandleByIndexGet(hChildrenToDelete, hToDelete, TM1ElementComponents(), i);
						}
						for (int j = 0; j < TM1ValPoolCount(hChildrenToDelete); j++)
						{
							_dllTM1DimensionElementDelete(hWorkPool, TM1ValPoolGet(hChildrenToDelete, j));
						}
					}

					_dllTM1DimensionElementDelete(hWorkPool, hToDelete);
				}
			}
			catch (Exception ex)
			{
				if (errorInfo != null)
					errorInfo = new Error("",ex.Message);
				else
					throw ex;
			}
			finally
			{
				if (bDestroyPool)
				{
					TM1ValPoolDestroy(hWorkPool);
				}
				// The child pool is destroyed even when it was never created.
				TM1ValPoolDestroy(hChildrenToDelete);
			}
		}


		protected void TM1DimensionElementDelete(string sDimName, string sElemName, ref Error errorInfo)
		{
			TM1DimensionElementDelete(sDimName, sElemName, false, ref errorInfo);
		}

		protected void TM1DimensionElementDelete(string sDimName, string sElemName, bool deleteChildren, ref Error errorInfo)
		{
			IntPtr hWorkPool = IntPtr.Zero;
			try
			{
				if (_use_OData)
				{
					_oDataNet.TM1DimensionElementDelete(sDimName, sElemName, deleteChildren);
					return;
				}
				hWorkPool = TM1ValPoolCreate();
				IntPtr hDim = TM1DimensionHandleGet(hWorkPool, sDimName, ref errorInfo);
				// The delete is applied to a copy, then TM1DimensionUpdate swaps it in as a single
				// change.
				IntPtr hDupDim = TM1ObjectDuplicate(hWorkPool, hDim);
				TM1DimensionElementDelete(hWorkPool, hDim, hDupDim, sElemName, deleteChildren, ref errorInfo);
				TM1DimensionUpdate(hWorkPool, hDim, hDupDim);

			}
			catch (Exception ex)
			{
				if (errorInfo != null)
					errorInfo = new Error("", ex.Message);
				else
					throw ex;
			}
			finally
			{
				TM1ValPoolDestroy(hWorkPool);
			}
		}

		protected void TM1DimensionElementComponentAdd(IntPtr hPool, IntPtr hElement, IntPtr hComponent, IntPtr hWeight)
		{
			IntPtr elementComponent = IntPtr.Zero;
			try
			{
				elementComponent = _dllTM1DimensionElementComponentAdd(hPool, hElement, hComponent, hWeight);
			}
			catch (Exception e)
			{
				throw new Exception("Unable to add the component.  [" + e.Message + "]", e.InnerException);
			}
		}

		#endregion

		#region TM1Member Wrapper
		/// <summary>
		/// Write all atributes for each member and all its children recursively
		/// </summary>
		/// <param name="dimName"></param>
		/// <param name="members"></param>
		public void TM1MemberAttributesWriteRecurse(string dimName, List<ESMember> members)
		{
			//this function will recursively write the properties of all members
			IntPtr hWorkPool = IntPtr.Zero;
			IntPtr hDim = IntPtr.Zero;
			try
			{
				// Over OData no native pool or dimension handle exists, and the recursive writer
				// detects this by the zero pool.
				if (!_use_OData)
				{
					hWorkPool = TM1ValPoolCreate();
					hDim = TM1DimensionHandleGet(hWorkPool, dimName);
				}
				TM1MemberAttributesWriteRecurse(hWorkPool, hDim, dimName, members);
			}
			finally
			{
				if (hWorkPool != IntPtr.Zero)
				{
					TM1ValPoolDestroy(hWorkPool);
				}
			}
		}

		private void TM1MemberAttributesWriteRecurse(IntPtr hWorkPool, IntPtr hDim, string dimName, List<ESMember> members)
		{
			if (members != null)
			{
				foreach (ESMember member in members)
				{
					if (member.Attributes != null)
					{
						foreach (ESAttribute attr in member.Attributes)
						{
							string AttrName = attr.Name.ToLower();
							// These names are derived from the hierarchy rather than stored
							// attributes, so they are never written back.
							if ((AttrName.ToLower() != "membertype")
								&& (AttrName.ToLower() != "memberlevel")
								&& (AttrName.ToLower() != "parentid")
								&& (AttrName.ToLower() != "memberdepth")
								&& (AttrName.ToLower() != "memberweight"))
							{
								// Each write gets its own Error, so a failing attribute is
								// recorded and the loop continues.
								Error errInfo = new Error();
								if (hWorkPool != IntPtr.Zero)
									TM1AttributeWrite(attr.Value.ToString(), hWorkPool, hDim, member.ID, attr.Name, attr.DataType.ToString(), ref errInfo);
								else
									TM1AttributeWrite(attr.Value.ToString(), dimName, member.ID, attr.Name, ref errInfo);
							}
						}
					}
					// Children are written after their parent, depth first.
					if (member.Children != null)
					{
						TM1MemberAttributesWriteRecurse(hWorkPool, hDim, dimName, member.Children);
					}
				}
			}
		}

		/// <summary>
		/// Writes the value of an element attribute
		/// </summary>
		/// <param name="DimName">The Dimension</param>
		/// <param name="MemberID">The Element</param>
		/// <param name="AttrName">The Attribute</param>
		/// <param name="Value">The value to set to the Element Attribute</param>
		public void TM1MemberAttributeSet(string DimName, string MemberID, string AttrName, string Value)
		{
			TM1AttributeWrite(Value, DimName, MemberID, AttrName);
		}
		/// <summary>
		/// Reads the value of an element attribute
		/// </summary>
		/// <param name="DimName">The Dimension</param>
		/// <param name="MemberID">The Element</param>
		/// <param name="AttrName">The Attribute to read</param>
		/// <returns>The value of the Element Attribute</returns>
		public ESMember TM1MemberAttributeGet(string DimName, string MemberID, string AttrName)
		{
			ESMember member = new ESMember();
			member.Attributes = new List<ESAttribute>();
			ESAttribute attribute = new ESAttribute();
			attribute.Name = AttrName;
			attribute.Value = TM1AttributeRead(DimName, MemberID, AttrName);
			member.Attributes.Add(attribute);
			return member;
		}

		private static string EscapeMdxName(string name)
		{
			// A closing bracket is doubled so the name stays within its bracketed MDX identifier,
			// e.g. "A]B" becomes "A]]B".
			return name == null ? null : name.Replace("]", "]]");
		}

		/// <summary>
		/// Returns the leaf decendents of the member
		/// </summary>
		/// <param name="DimName"></param>
		/// <param name="MemberID"></param>
		/// <param name="Sort">Optional sorting to be applied to the members returned</param>
		/// <param name="AttrName1">Optional additional attribute to retrieve</param>
		/// <param name="AttrName2">Optional additional attribute to retrieve</param>
		/// <param name="AttrName3">Optional additional attribute to retrieve</param>
		/// <param name="AttrName4">Optional additional attribute to retrieve</param>
		/// <param name="AttrName5">Optional additional attribute to retrieve</param>
		/// <returns>The desired Subset</returns>
		public ESSubset TM1MemberLeaves(string DimName, string MemberID,
			string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
		{
			string MDXExpression1;
			// Level 0 filtering keeps just the leaves of the recursive drill.
			MDXExpression1 = "{Hierarchize( TM1FilterByLevel( {TM1DrillDownMember( { [" + EscapeMdxName(DimName) + "].[" + EscapeMdxName(MemberID) + "] }, All, Recursive )}, 0))}";
			MDXExpression1 = MDXAddSort(DimName, MDXExpression1, Sort, true);

			ESSubsetDefn defn = new ESSubsetDefn();
			defn.MDX = MDXExpression1;
			defn.SortDirectionString = Sort;
			defn.Attributes = new List<ESAttributeDefn>();
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName1 });
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName2 });
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName3 });
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName4 });
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName5 });
			return TM1SubsetByDefn(defn, false, false);
		}

		/// <summary>
		/// Sort begins with "asc" or "desc" and may name an attribute in brackets, e.g. "desc
		/// [Code]". Null or strings under three characters leave the expression unsorted, and an
		/// unknown prefix returns it unchanged.
		/// </summary>
		private string MDXAddSort(string DimName, string MDXExpression, string Sort, bool BreakHierarchy)
		{
			string MDXSortExpression = null;
			string AttributeName = null;
			string MDXExpressionNew = MDXExpression;
			if (Sort == null)
			{
				return MDXExpressionNew;
			}
			if (Sort == "")
			{
				return MDXExpressionNew;
			}

			if (Sort.Length < 3)
			{
				return MDXExpressionNew;
			}

			if (Sort.Contains("[") && Sort.Contains("]"))
			{
				// Takes the span from the first '[' through the first ']', brackets included, e.g.
				// "[Code]".
				AttributeName = Sort.Substring(Sort.IndexOf('['), Sort.IndexOf(']') - Sort.IndexOf('[') + 1);
				MDXSortExpression = "[}ElementAttributes_" + DimName + "].(" + "[" + DimName + "].CurrentMember, " + "[}ElementAttributes_" + DimName + "]." + AttributeName + ")";
				if (BreakHierarchy)
				{
					// BASC and BDESC sort across the whole set, ignoring the hierarchy; ASC and
					// DESC sort within each parent.
					if (Sort.Substring(0, 3).ToLower() == "asc")
					{
						MDXExpressionNew = "{ORDER( " + MDXExpression + ", " + MDXSortExpression + ", BASC)}";
					}
					else if (Sort.Substring(0, 4).ToLower() == "desc")
					{
						MDXExpressionNew = "{ORDER( " + MDXExpression + ", " + MDXSortExpression + ", BDESC)}";
					}
				}
				else
				{
					if (Sort.Substring(0, 3).ToLower() == "asc")
					{
						MDXExpressionNew = "{ORDER( " + MDXExpression + ", " + MDXSortExpression + ", ASC)}";
					}
					else if (Sort.Substring(0, 4).ToLower() == "desc")
					{
						MDXExpressionNew = "{ORDER( " + MDXExpression + ", " + MDXSortExpression + ", DESC)}";
					}
				}
			}
			else
			{
				// With no attribute named, TM1SORT orders by element name.
				if (Sort.Substring(0, 3).ToLower() == "asc")
				{
					MDXExpressionNew = "{TM1SORT( " + MDXExpression + ", ASC)}";
				}
				else if (Sort.Substring(0, 4).ToLower() == "desc")
				{
					MDXExpressionNew = "{TM1SORT( " + MDXExpression + ", DESC)}";
				}
			}
			return MDXExpressionNew;
		}

		/// <summary>
		/// Returns the decendents of the member
		/// </summary>
		/// <param name="DimName"></param>
		/// <param name="MemberID"></param>
		/// <param name="BreakHierarchy"></param>
		/// <param name="Sort">Optional sorting to be applied to the members returned</param>
		/// <param name="AttrName1">Optional additional attribute to retrieve</param>
		/// <param name="AttrName2">Optional additional attribute to retrieve</param>
		/// <param name="AttrName3">Optional additional attribute to retrieve</param>
		/// <param name="AttrName4">Optional additional attribute to retrieve</param>
		/// <param name="AttrName5">Optional additional attribute to retrieve</param>
		/// <returns>The desired Subset</returns>
		public ESSubset TM1MemberDrill(string DimName, string MemberID, bool BreakHierarchy,
			string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
		{
			string MDXExpression1;
			MDXExpression1 = "{Hierarchize( {TM1DrillDownMember( { [" + EscapeMdxName(DimName) + "].[" + EscapeMdxName(MemberID) + "] }, All, Recursive )})}";

			// set up the subset definition
			ESSubsetDefn defn = new ESSubsetDefn();
			defn.MDX = MDXExpression1;
			defn.SortDirectionString = Sort;
			defn.BreakHierarchy = BreakHierarchy;
			defn.Attributes = new List<ESAttributeDefn>();
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName1 });
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName2 });
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName3 });
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName4 });
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName5 });

			return TM1SubsetByDefn(defn, false, false);
		}
		/// <summary>
		/// Returns the children of the specified member
		/// </summary>
		/// <param name="DimName">Name of dimension</param>
		/// <param name="MemberID">Name of the parent member</param>
		/// <param name="Sort">Optional sorting to be applied to the members returned</param>
		/// <param name="AttrName1">Optional additional attribute to retrieve</param>
		/// <param name="AttrName2">Optional additional attribute to retrieve</param>
		/// <param name="AttrName3">Optional additional attribute to retrieve</param>
		/// <param name="AttrName4">Optional additional attribute to retrieve</param>
		/// <param name="AttrName5">Optional additional attribute to retrieve</param>
		/// <returns>The desired Subset</returns>
		public ESSubset TM1MemberChildren(string DimName, string MemberID,
			string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
		{

			ESSubsetDefn defn = new ESSubsetDefn();
			defn.MDX = "{ [" + EscapeMdxName(DimName) + "].[" + EscapeMdxName(MemberID) + "].children }";
			defn.SortDirectionString = Sort;
			defn.Attributes = new List<ESAttributeDefn>();
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName1 });
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName2 });
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName3 });
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName4 });
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName5 });
			return TM1SubsetByDefn(defn, false, false);
		}
		/// <summary>
		/// Reads a member from a dimension
		/// </summary>
		/// <param name="DimName">Name of dimension</param>
		/// <param name="MemberID">Name of the member</param>
		/// <param name="AttrName1">Optional additional attribute to retrieve</param>
		/// <param name="AttrName2">Optional additional attribute to retrieve</param>
		/// <param name="AttrName3">Optional additional attribute to retrieve</param>
		/// <param name="AttrName4">Optional additional attribute to retrieve</param>
		/// <param name="AttrName5">Optional additional attribute to retrieve</param>
		/// <returns>The desired Member</returns>
		public ESMember TM1Member(string DimName, string MemberID,
			string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
		{
			string MDXExpression1 = "{ [" + EscapeMdxName(DimName) + "].[" + EscapeMdxName(MemberID) + "] }";

			// create a subset defintion with the map and the attributes to collect
			ESSubsetDefn defn = new ESSubsetDefn();
			defn.MDX = MDXExpression1;
			defn.Name = DimName;
			defn.Attributes = new List<ESAttributeDefn>();
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName1 });
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName2 });
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName3 });
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName4 });
			defn.Attributes.Add(new ESAttributeDefn() { Name = AttrName5 });
			// MemberLevel and MemberType are always requested on top of the caller's five
			// attributes.
			defn.Attributes.Add(new ESAttributeDefn() { Name = "MemberLevel" });
			defn.Attributes.Add(new ESAttributeDefn() { Name = "MemberType" });

			// Get Top level where member is the member itself
			ESSubset oSubset = TM1SubsetByDefn(defn, false, false);
			// An empty result with null Members returns null; a non-null but empty list would fail
			// at index 0.
			if (oSubset.Members != null)
			{
				return oSubset.Members[0];
			}

			return null;
		}

		/// <summary>
		/// Checks for the existance of an member in a dimension
		/// </summary>
		/// <param name="DimName">Name of dimension</param>
		/// <param name="MemberID">Name of the member</param>
		/// <returns>Match found</returns>
		public bool TM1MemberExists(string DimName, string MemberID)
		{
			bool MemberExists = false;
			IntPtr hValPool = TM1ValPoolCreate();

			try
			{
				IntPtr hDim = TM1ObjectListHandleByNameGet(hValPool, hServer, TM1ServerDimensions(), DimName);
				// A missing dimension or member gives false rather than an exception; the pool is
				// still destroyed.
				if (hDim == IntPtr.Zero || TM1IsError(hDim)) return false;

				IntPtr MyTM1Member =
					TM1ObjectListHandleByNameGet(hValPool, hDim, TM1DimensionElements(), MemberID);
				if (MyTM1Member == IntPtr.Zero || TM1IsError(MyTM1Member)) return false;

				MemberExists = true;
			}
			finally
			{
				TM1ValPoolDestroy(hValPool);
			}

			return MemberExists;
		}
		/// <summary>
		/// Gets the element type - Element, Consolidation or String.

		/// </summary>

		/// <param name="dimName">Dimension name where the element resides</param>

		/// <param name="elemName">Element name for which to get the element type</param>

		/// <return>Element type</return>

		protected string TM1ElementType(string dimName, string elemName)
		{
			IntPtr hWorkPool = IntPtr.Zero;
			string strReturn = null;
			try
			{
				hWorkPool = TM1ValPoolCreate();
				strReturn = TM1ElementType(hWorkPool, dimName, elemName);
			}
			catch (Exception)
			{
				//Swallow
            }
			finally
			{
				TM1ValPoolDestroy(hWorkPool);
			}
			return strReturn;
		}

		/// <summary>
		/// Returns "C", "N" or "S"; any failure or unknown type gives the empty string.
		/// </summary>
		protected string TM1ElementType(IntPtr hWorkPool, string dimName, string elemName)
		{
			try
			{
				int ElementType = -1;
				IntPtr hDim = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), dimName);
				if (hDim != IntPtr.Zero)
				{
					IntPtr hElement = TM1ObjectListHandleByNameGet(hWorkPool, hDim, TM1DimensionElements(), elemName);
					ElementType = TM1ElementType(hWorkPool, hElement);
				}

				if (ElementType == TM1TypeElementConsolidated())
					return "C";

				if (ElementType == TM1TypeElementSimple())
					return "N";

				if (ElementType == TM1TypeElementString())
					return "S";
			}
			catch (Exception)
			{
				//Swallow
			}
			return "";
		}

		/// <summary>
		/// Returns 0 when the dimension, either element or the weight lookup fails, so a real zero
		/// weight looks the same as a failure.
		/// </summary>
		protected double TM1DimensionElementComponentWeightGet(string sDimName, string sConsolidatedElement, string sMemberName)
		{
			IntPtr hWorkPool = IntPtr.Zero;
			IntPtr hDim = IntPtr.Zero;
			IntPtr hConsolidatedElement = IntPtr.Zero;
			IntPtr hMember = IntPtr.Zero;
			Error err = null;
			double dWeight = 0;
			try
			{
				hWorkPool = TM1ValPoolCreate();
				hDim = TM1DimensionHandleGet(hWorkPool, sDimName, ref err);
				hConsolidatedElement = TM1ObjectListHandleByNameGet(hWorkPool, hDim, TM1DimensionElements(), sConsolidatedElement);
				hMember = TM1ObjectListHandleByNameGet(hWorkPool, hDim, TM1DimensionElements(), sMemberName);
				dWeight = TM1DimensionElementComponentWeightGet(hWorkPool, hConsolidatedElement, hMember);
			}
			catch (Exception)
			{
				//Swallow
            }
			finally
			{
				TM1ValPoolDestroy(hWorkPool);
			}
			return dWeight;
		}
		protected double TM1DimensionElementComponentWeightGet(IntPtr hWorkPool, IntPtr hConsolidatedElement, IntPtr hMember)
		{
			double nWeight = 0;
			try
			{
				// A zero pool or consolidated handle gives weight 0 with no native call.
				if (hWorkPool != IntPtr.Zero && hConsolidatedElement!= IntPtr.Zero )
				{
					var p = _dllTM1DimensionElementComponentWeightGet(hWorkPool, hConsolidatedElement, hMember);
					if (p != IntPtr.Zero)
						return TM1ValRealGet(p);
				}
			}
			catch (Exception)
			{
				nWeight = 0;
			}
			return nWeight;

		}

		/// <summary>
		/// Returns the raw weight value handle without reading it, or IntPtr.Zero on failure.
		/// </summary>
		protected IntPtr TM1DimensionElementComponentWeightGetFast(IntPtr hWorkPool, IntPtr hConsolidatedElement, IntPtr hMember)
		{
			IntPtr hWeight = IntPtr.Zero;
			try
			{
				if (hWorkPool != IntPtr.Zero && hConsolidatedElement != IntPtr.Zero)
				{
					hWeight = _dllTM1DimensionElementComponentWeightGet(hWorkPool, hConsolidatedElement, hMember);					
				}
			}
			catch (Exception)
			{
				
			}

			return hWeight;
		}


		#endregion

		/// <summary>
		/// Retrieves all hierarchy related attributes.
		/// </summary>
		protected void TM1HierarchyAttributesPopulate(ESMember esMember, ESDimensionDefn esDimDefn, IntPtr hWorkPool,
			IntPtr hAttrPool, IntPtr hHierParentPool, int parentCount, ref int nAttrPoolIdx, ref int nHierParentPoolIdx)
		{
			// The two pool indexes are shared cursors across members, so they must advance exactly
			// as the pools were filled.
			if (esDimDefn.IncludeAttributesInHierarchy)
			{
				if (esDimDefn.Attributes != null)
				{
					esMember.Attributes = new List<ESAttribute>();
					foreach (ESAttributeDefn esAttrDefn in esDimDefn.Attributes)
					{
						ESAttribute esAttr = new ESAttribute();
						if (esAttrDefn.Name.ToLower() == "parentid")
						{
							esAttr.Name = esAttrDefn.Name;
							if (hHierParentPool != IntPtr.Zero)
							{
								IntPtr str = IntPtr.Zero;
								// Reads parentCount entries, and each overwrites Value, so only
								// the last parent is kept.
								for (int i = 0; i < parentCount; i++)
								{
									string parent = "";
									str = TM1ValPoolGet(hHierParentPool, nHierParentPoolIdx++);
									if (str != IntPtr.Zero)
									{
										parent += TM1ValStringGet(str);
									}
									esAttr.Value = parent;
								}
							}
						}
						else
						{
							int nvpIdx = nAttrPoolIdx;
							TM1AttributeValueGet(esAttr, esAttrDefn.Name, hAttrPool, nvpIdx);
							// The attribute cursor advances only for members with an ID and never
							// for "memberdepth", which has no entry in the attribute pool.
							if (!String.IsNullOrEmpty(esMember.ID) && esAttrDefn.Name.ToLower() != "memberdepth")
							{
								nAttrPoolIdx++;
							}
						}
						// Missing values become the empty string, never null.
						if (esAttr.Value == null)
							esAttr.Value = "";
						esMember.Attributes.Add(esAttr);
					}
				}
			}
		}
		#endregion
		
	}
}
