/*
 * Reads a TM1 view's title, column and row axes through the TM1 API. For each element it appends
 * values into pools owned by the TupleInfo argument: its name, its display name (a chosen
 * attribute, or else the plain name), its parent dimension's name and its Format attribute. Batch
 * helpers read one property or one list across many object handles, and process execution turns
 * caller parameters into process parameters. The loaders keep scratch values in temporary pools
 * destroyed in finally blocks, while the TupleInfo pools keep growing, so callers read results
 * back by position in the order the loops append them. The row and column loaders first turn view
 * array cells into element handles and test readability. They then probe one member per dimension
 * for its display attribute and Format, and only then fill the pools; unreadable members add
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using EvviTix.ES;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
       










        //---------------------------------------------------------------------------
        // LoadTitleNamesIntoPools := load the names of the title elements into the pools
        //---------------------------------------------------------------------------
        private void LoadTitleNamesIntoPools(IntPtr hView, TupleInfo Titles)
        {
            int nCount, nSubsetSize;
            IntPtr hSubsets = IntPtr.Zero, hTitleElems = IntPtr.Zero, hObjectArray = IntPtr.Zero, hElem;
            IntPtr hObjectList = IntPtr.Zero, hAttribute = IntPtr.Zero;
            // Scratch pools: hTempPool holds lookups and hTempElemPool holds trial element
            // handles. Both are destroyed in the finally block, so no handle taken from them may
            // outlive this method.
            IntPtr hTempPool = TM1ValPoolCreate();
            IntPtr hTempElemPool = TM1ValPoolCreate();
            int nIndex;
            bool bHasNames = false;
            string[] titleAttrNames = null;

            try
            {
                hSubsets = TM1ObjectPropertyGet(hTempPool, hView, TM1ViewTitleSubsets());
                hTitleElems = TM1ObjectPropertyGet(hTempPool, hView, TM1ViewTitleElements());
                // nCount is the number of title dimensions, read from the size of the view's title
                // element array.
                nCount = TM1ValArrayMaxSize(hTitleElems);
                titleAttrNames = new string[nCount];

                // Chooses, per title dimension, the attribute used as display name: the Caption on
                // the definition entry at the same position, else "Caption". Example: with two
                // TitleDims entries and three title dimensions, the third falls back to "Caption";
                // with no definition all three do.
                for (int i = 0; i < nCount; i++)
                {
                    string titleAttrName = "";
                    if (Titles.esViewDefn != null && Titles.esViewDefn.TitleDims != null && i < Titles.esViewDefn.TitleDims.Count)
                    {
                        titleAttrName = ((ESObjects.ESDimensionDefn)Titles.esViewDefn.TitleDims[i]).Caption;
                    }
                    if (string.IsNullOrEmpty(titleAttrName))
                    {
                        titleAttrName = "Caption";
                    }
                    titleAttrNames[i] = titleAttrName;
                }

                // TM1 value arrays are 1-based, so i runs 1..nCount and titleAttrNames[i - 1] is
                // the matching attribute name.
                for (int i = 1; i <= nCount; i++)
                {
                    // A title slot holds either a whole dimension or a subset; nIndex is the
                    // position of the chosen title element within that object.
                    hObjectArray = TM1ValArrayGet(hSubsets, i);
                    nIndex = TM1ValIndexGet(TM1ValArrayGet(hTitleElems, i));

                    // The element list depends on the object type: a dimension is read through its
                    // elements list, a subset through its subset elements list.
                    if (TM1ObjectType(hTempPool, hObjectArray) == TM1TypeDimension())
                    {
                        hElem = TM1ObjectListHandleByIndexGet(hTempElemPool, hObjectArray,
                            TM1DimensionElements(), nIndex);
                    }
                    else
                    {
                        hElem = TM1ObjectListHandleByIndexGet(hTempElemPool, hObjectArray,
                            TM1SubsetElements(), nIndex);
                    }
                    
                    // The first lookup went into the scratch pool only to test readability; a
                    // readable element is fetched again into Titles.hElemPool so its handle lives
                    // as long as the caller's pool. An unreadable title adds nothing to any pool,
                    // so later titles move up one position in every pool.
                    if (TM1ValObjectCanRead(hElem))
                    {
                        if (TM1ObjectType(hTempPool, hObjectArray) == TM1TypeDimension())
                        {
                            hElem = TM1ObjectListHandleByIndexGet(Titles.hElemPool, hObjectArray,
                                TM1DimensionElements(), nIndex);
                        }
                        else
                        {
                            hElem = TM1ObjectListHandleByIndexGet(Titles.hElemPool, hObjectArray,
                                TM1SubsetElements(), nIndex);
                        }

                        // Element name goes to hElemIDPool, then the name of the element's parent
                        // dimension goes to hDimNamePool, one entry each per readable title.
                        TM1ObjectPropertyGet(Titles.hElemIDPool, hElem, TM1ObjectName());
                        TM1ObjectPropertyGet(Titles.hDimNamePool, TM1ObjectPropertyGet(hTempPool, hElem, TM1ObjectParent()), TM1ObjectName());

                        // bHasNames is decided afresh for each title dimension from its own
                        // attribute lookup.
                        hAttribute = TM1ObjectListHandleByNameGet(hTempPool, hElem, TM1ObjectAttributes(), titleAttrNames[i - 1]);
                        bHasNames = hAttribute != IntPtr.Zero && !TM1IsError(hAttribute);

                        if (bHasNames)
                        {
                            // Display name is the attribute value when the lookup succeeded,
                            // otherwise the element name, so hElemNamePool gets exactly one entry
                            // per readable title.
                            hAttribute = TM1ObjectListHandleByNameGet(hTempPool, hElem, TM1ObjectAttributes(), titleAttrNames[i - 1]);
                            TM1ObjectAttributeValueGet(Titles.hElemNamePool, hElem, hAttribute);
                        }
                        else
                        {
                            TM1ObjectPropertyGet(Titles.hElemNamePool, hElem, TM1ObjectName());
                        }

                        // Format is appended only when the element has that attribute, so
                        // hFormatAttrPool can hold fewer entries than hElemNamePool.
                        hAttribute = TM1ObjectListHandleByNameGet(hTempPool, hElem, TM1ObjectAttributes(), "Format");
                        if (!TM1IsError(hAttribute)){
                            TM1ObjectAttributeValueGet(Titles.hFormatAttrPool, hElem, hAttribute);
                        }
                    }
                }
            }
            finally
            {
                TM1ValPoolDestroy(hTempPool);
                TM1ValPoolDestroy(hTempElemPool);
            }
        }

        //---------------------------------------------------------------------------
        // LoadColumnNamesIntoPools
        // Includes attribute availability checking to skip attributes that don't exist.
        //---------------------------------------------------------------------------
        private IntPtr[] LoadColumnNamesIntoPools(IntPtr hView, TupleInfo Cols)
        {
            IntPtr hTempPool = IntPtr.Zero;

            try
            {
                // Creates the member pool for the overload below and destroys it once that
                // overload has returned.
                hTempPool = TM1ValPoolCreate();

                return LoadColumnNamesIntoPools(hTempPool, hView, Cols);
            }
            finally
            {
                TM1ValPoolDestroy(hTempPool);
            }
        }

        /// <summary>
        /// Reads column headers from the view array as the code addresses it (column, row). The
        /// first nSubsetSize columns belong to row headers, and rows 1..nSub of each later column
        /// hold one subset index per column dimension.
        /// </summary>
        private IntPtr[] LoadColumnNamesIntoPools(IntPtr hTempMemberPool, IntPtr hView, TupleInfo Cols)
        {
            int nCount = 0, nSub = 0, nSubsetSize = 0;
            IntPtr hTempPool = IntPtr.Zero, hSubsets, hRowSubsets, hAttribute;
            IntPtr hMemberList;
            IntPtr hElem, hFormatAttr, hProp;

            // Room for 255 column subset handles. Unused slots stay IntPtr.Zero, which
            // LoadObjectParentNamesIntoPool takes as the end of the list.
            IntPtr[] curElemID = new IntPtr[255];
            IntPtr[] hMemberListPool;
            string[] columnAttrNames = null;

            hTempPool = TM1ValPoolCreate();

            try
            {
                // nCount is the view array's column count; nSub is the number of column
                // dimensions, taken from the column subsets array.
                nCount = TM1ViewArrayColumnCount(hTempPool, hView);
                hSubsets = TM1ObjectPropertyGet(hTempPool, hView, TM1ViewColumnSubsets());
                nSub = TM1ValArrayMaxSize(hSubsets);

                columnAttrNames = new string[nSub];
                for (int i = 0; i < nSub; i++)
                {
                    string colAttrName = "";
                    if (Cols.esViewDefn != null && Cols.esViewDefn.ColumnDims != null && i < Cols.esViewDefn.ColumnDims.Count)
                    {
                        colAttrName = ((ESObjects.ESDimensionDefn)Cols.esViewDefn.ColumnDims[i]).Caption;
                    }
                    if (string.IsNullOrEmpty(colAttrName))
                    {
                        colAttrName = "Caption";
                    }
                    columnAttrNames[i] = colAttrName;
                }

                hRowSubsets = TM1ObjectPropertyGet(hTempPool, hView, TM1ViewRowSubsets());
                // nSubsetSize is the number of row dimensions, i.e. the leading view array columns
                // that are skipped because they carry row headers.
                nSubsetSize = TM1ValArrayMaxSize(hRowSubsets);

                for (int n = 1; n <= nSub; n++)
                {
                    curElemID[n - 1] = TM1ValArrayGet(hSubsets, n);
                }

                // Appends one parent dimension name per column dimension to Cols.hDimNamePool
                // before any element values are appended.
                LoadObjectParentNamesIntoPool(curElemID, Cols.hDimNamePool);

                int nIndex = 0;
                // Flat layout: the entry for a data column and dimension i sits at nIndex, which
                // advances by one per dimension inside a column. Example: 2 row dims, 3 column
                // dims and nCount 10 give columns 3..10, 8 × 3 = 24 handles in a 30-slot array,
                // whose last 6 slots stay IntPtr.Zero.
                hMemberListPool = new IntPtr[nCount * nSub];

                for (int n_loop = nSubsetSize + 1; n_loop <= nCount; n_loop++)
                {
                    for (int i = 1; i <= nSub; i++)
                    {
                        // The view array cell holds the element's position in the subset, which
                        // picks the element handle from the subset elements list into
                        // hTempMemberPool.
                        hMemberListPool[nIndex] = TM1ObjectListHandleByIndexGetFast(hTempMemberPool,
                            curElemID[i - 1], TM1SubsetElements(), TM1ViewArrayValueGet(hTempMemberPool, hView, n_loop, i));
                        nIndex++;
                    }
                }

                // Unreadable handles become IntPtr.Zero; every later pass tests for zero instead
                // of calling the API again.
                for (int i = 0; i < nIndex; i++)
                {
                    if (!TM1ValObjectCanRead(hMemberListPool[i]))
                        hMemberListPool[i] = IntPtr.Zero;
                }

                nIndex = 0;
                // Track whether any attributes or format attributes actually exist in this view.
                bool titleHasAttr = false;
                bool hasFormat = false;
                bool[] attrAvail = new bool[nSub];
                bool[] fmtAvail = new bool[nSub];

                IntPtr sharedTempPool = TM1ValPoolCreate();
                for (int i = 1; i <= nSub; i++)
                {
                    nIndex = i - 1;
                    // Walks dimension i down the data columns with stride nSub (for nSub 3 and i
                    // 2: indices 1, 4, 7, ...) and probes only the first readable member. Both
                    // outcomes break, so that one member decides attrAvail and fmtAvail for the
                    // whole dimension. A dimension without any readable member keeps both false.
                    for (int n_loop = nSubsetSize + 1; n_loop <= nCount; n_loop++, nIndex += nSub)
                    {
                        hMemberList = hMemberListPool[nIndex];
                        if (hMemberList != IntPtr.Zero)
                        {
                            hAttribute = TM1ObjectListHandleByNameGetFast(hTempPool, hMemberList,
                                TM1ObjectAttributes(), columnAttrNames[i - 1]);
                            if (hAttribute == IntPtr.Zero || TM1IsError(hAttribute))
                                attrAvail[i - 1] = false;
                            else { attrAvail[i - 1] = true; titleHasAttr = true; }

                            hAttribute = TM1ObjectListHandleByNameGetFast(hTempPool, hMemberList,
                                TM1ObjectAttributes(), "Format");
                            if (hAttribute == IntPtr.Zero || TM1IsError(hAttribute))
                            {
                                fmtAvail[i - 1] = false;
                                break;
                            }
                            fmtAvail[i - 1] = true;
                            hasFormat = true;
                            break;
                        }
                    }
                }
                TM1ValPoolDestroy(sharedTempPool);

                // Attribute handles run parallel to hMemberListPool with the same indexing. Slots
                // stay zero where the member is unreadable or its dimension was found without the
                // attribute.
                IntPtr[] hAttrValAry = new IntPtr[nCount * nSub];
                IntPtr[] hFormatValAry = new IntPtr[nCount * nSub];

                nIndex = 0;
                for (int n_loop = nSubsetSize + 1; n_loop <= nCount; n_loop++)
                {
                    for (int i = 1; i <= nSub; i++)
                    {
                        hMemberList = hMemberListPool[nIndex];

                        if (hMemberList != IntPtr.Zero)
                        {
                            // Element name into Cols.hElemIDPool, one entry per readable member,
                            // in column-then-dimension order.
                            hProp = TM1ObjectPropertyGet(Cols.hElemIDPool, hMemberList, TM1ObjectName());

                            if (attrAvail[i - 1])
                            {
                                hAttrValAry[nIndex] = TM1ObjectListHandleByNameGetFast(hTempPool, hMemberList,
                                    TM1ObjectAttributes(), columnAttrNames[i - 1]);
                            }

                            if (fmtAvail[i - 1])
                            {
                                hFormatValAry[nIndex] = TM1ObjectListHandleByNameGetFast(hTempPool, hMemberList,
                                    TM1ObjectAttributes(), "Format");
                            }
                        }

                        nIndex++;
                    }
                }

                // Turns error handles into IntPtr.Zero so the last pass needs only a zero test.
                // This is skipped when no dimension has either attribute, since both arrays then
                // hold only zeros.
                if (hasFormat || titleHasAttr)
                {
                    nIndex = 0;
                    for (int n_loop = nSubsetSize + 1; n_loop <= nCount; n_loop++)
                    {
                        for (int i = 1; i <= nSub; i++)
                        {
                            hMemberList = hMemberListPool[nIndex];

                            if (hMemberList != IntPtr.Zero)
                            {
                                if (fmtAvail[i - 1])
                                {
                                    hFormatAttr = hFormatValAry[nIndex];
                                    if (hFormatAttr == IntPtr.Zero || TM1IsError(hFormatAttr))
                                    {
                                        hFormatValAry[nIndex] = IntPtr.Zero;
                                    }
                                }

                                if (attrAvail[i - 1])
                                {
                                    hAttribute = hAttrValAry[nIndex];
                                    if (hAttribute == IntPtr.Zero || TM1IsError(hAttribute))
                                    {
                                        hAttrValAry[nIndex] = IntPtr.Zero;
                                    }
                                }
                            }

                            nIndex++;
                        }
                    }
                }

                // Fills the name and format pools in the same order as hElemIDPool. hElemNamePool
                // gets one entry per readable member, either the attribute value or the element
                // name, so it stays aligned with hElemIDPool. hFormatAttrPool only gets entries
                // where a Format value exists.
                nIndex = 0;
                for (int n_loop = nSubsetSize + 1; n_loop <= nCount; n_loop++)
                {
                    for (int i = 1; i <= nSub; i++)
                    {
                        hMemberList = hMemberListPool[nIndex];

                        if (hMemberList == IntPtr.Zero)
                        {
                            nIndex++;
                            continue;
                        }

                        if (attrAvail[i - 1])
                        {
                            hProp = hAttrValAry[nIndex];

                            if (hProp == IntPtr.Zero)
                            {
                                hProp = TM1ObjectPropertyGet(Cols.hElemNamePool, hMemberList, TM1ObjectName());
                            }
                            else
                            {
                                // Reads the value through the attribute handle found earlier for
                                // this member, rather than looking the attribute up again.
                                TM1ObjectAttributeValueGetFast(Cols.hElemNamePool, hMemberList, hProp);
                            }
                        }
                        else
                        {
                            hProp = TM1ObjectPropertyGet(Cols.hElemNamePool, hMemberList, TM1ObjectName());
                        }

                        if (fmtAvail[i - 1])
                        {
                            hFormatAttr = hFormatValAry[nIndex];

                            if (hFormatAttr != IntPtr.Zero)
                            {
                                TM1ObjectAttributeValueGetFast(Cols.hFormatAttrPool, hMemberList, hFormatAttr);
                            }
                        }

                        nIndex++;
                    }
                }
            }
            finally
            {
                TM1ValPoolDestroy(hTempPool);
            }

            // The returned array has IntPtr.Zero for unreadable members and for the unused tail
            // slots.
            return hMemberListPool;
        }

        //---------------------------------------------------------------------------
        // -- LoadRowNamesIntoPools := load the names of the row elements into the pool
        //---------------------------------------------------------------------------
        private void LoadRowNamesIntoPools(IntPtr hView, TupleInfo Rows)
        {
            // Zero start and end rows mean the whole row range that the definition and element
            // count allow.
            LoadRowNamesIntoPools(hView, Rows, "", 0, 0);
        }

        private void LoadRowNamesIntoPools(IntPtr hView, TupleInfo Rows, string traceName, int startRow, int endRow)
        {
            int rowLimit = 0, totalRowCount = 0; 
            // The row limit and total row count outputs are computed but discarded here.
            LoadRowNamesIntoPools(hView, Rows, traceName, startRow, endRow, ref rowLimit, ref totalRowCount);
        }

        //---------------------------------------------------------------------------
        // LoadRowNamesIntoPools
        // 1. Batch prefetches all handles
        // 2. Checks attribute availability once per column, then skips for all rows
        //---------------------------------------------------------------------------
        private void LoadRowNamesIntoPools(IntPtr hView, TupleInfo Rows, string traceName, int startRow, int endRow, ref int rowLimit, ref int totalRowCount)
        {
            int nCount = 0, nSub = 0, nIndex = 0, nSubCount = 0, nSubsetSize = 0;
            IntPtr hElem, hTempPool = TM1ValPoolCreate(), hRowSubsets;
            IntPtr hMemberList, hAttribute;

            IntPtr[] curElemID = new IntPtr[255];
            IntPtr hValPool = TM1ValPoolCreate();
            string[] rowAttrNames = null;

            // Log label: the given trace name, else CubeName.MethodName, or CubeName.ViewName when
            // the method name is empty.
            string traceText = traceName;
            if (string.IsNullOrEmpty(traceText) && Rows.esViewDefn != null)
                traceText = ((ESObjects.TM1ViewDefn)Rows.esViewDefn).CubeName + "." + (string.IsNullOrEmpty(Rows.esViewDefn.MethodName) ? ((ESObjects.TM1ViewDefn)Rows.esViewDefn).ViewName : Rows.esViewDefn.MethodName);

            try
            {
                // nSubsetSize is the number of column dimensions, i.e. the header rows above the
                // first data row in the view array.
                nSubsetSize = TM1ValArrayMaxSize(TM1ObjectPropertyGet(hValPool, hView, TM1ViewColumnSubsets()));
                // Row count is the definition's RowLimit capped at nElemCount, with 0 meaning no
                // limit. It is then shifted past the header rows and replaced by endRow when one
                // is given. Example: 2 column dims, 100 elements and RowLimit 50 give nCount 52,
                // so rows 3..52 are read.
                nCount = (Rows.esViewDefn != null) ? Rows.esViewDefn.RowLimit : Rows.nElemCount;

                if ((Rows.nElemCount < nCount) || (nCount == 0))
                    nCount = Rows.nElemCount;

                nCount = nCount + nSubsetSize;
                if (endRow > 0)
                    nCount = nSubsetSize + endRow;

                // nSubCount is the first view array row read; startRow counts from 1 after the
                // header rows. Example: startRow 11 and endRow 20 with 2 header rows read rows
                // 13..22.
                nSubCount = nSubsetSize + 1;
                if (startRow > 0)
                    nSubCount = nSubsetSize + startRow;

                // Worked value without a range: rows 3..52 give totalRowCount 49, which becomes 51
                // below because RowLimit 50 is under 100 elements.
                rowLimit = nCount;
                totalRowCount = nCount - nSubCount;
                // esViewDefn may be null, as the lines above allow.
                if (Rows.esViewDefn != null && Rows.esViewDefn.RowLimit > 0 && Rows.esViewDefn.RowLimit < Rows.nElemCount)
                    totalRowCount = totalRowCount + nSubsetSize;

                hRowSubsets = TM1ObjectPropertyGet(hValPool, hView, TM1ViewRowSubsets());
                nSub = TM1ValArrayMaxSize(hRowSubsets);

                // Resized to exactly nSub, so LoadObjectParentNamesIntoPool sees one entry per row
                // dimension.
                curElemID = new IntPtr[nSub];
                rowAttrNames = new string[nSub];

                for (int i = 0; i < nSub; i++)
                {
                    string rowAttrName = "";
                    if (Rows.esViewDefn != null && Rows.esViewDefn.RowDims != null && i < Rows.esViewDefn.RowDims.Count)
                    {
                        rowAttrName = ((ESObjects.ESDimensionDefn)Rows.esViewDefn.RowDims[i]).Caption;
                    }
                    if (string.IsNullOrEmpty(rowAttrName))
                    {
                        rowAttrName = "Caption";
                    }
                    rowAttrNames[i] = rowAttrName;
                }

                WriteLog(LogLevel.Debug, AppSection.Import, "View [" + traceText + "] - Loading array handles", 557);

                // Batch prefetch: each call appends one value to hTempPool, which is still empty
                // at this point. Pool value k is therefore the cell for row nSubCount + k / nSub
                // and row dimension k % nSub + 1. The next loop reads them back by that sequential
                // index, so both loops must keep the same order.
                for (int n = nSubCount; n <= nCount; n++)
                {
                    for (int i = 1; i <= nSub; i++)
                    {
                        TM1ViewArrayValueGet(hTempPool, hView, i, n);
                    }
                }

                WriteLog(LogLevel.Debug, AppSection.Import, "View [" + traceText + "] - Array handles loaded", 568);

                nIndex = 0;
                // Indexed by row minus one, so slots for the rows before nSubCount stay unused.
                int[,] arrayIndexCache = new int[nCount, nSub];
                for (int n = nSubCount; n <= nCount; n++)
                {
                    for (int i = 1; i <= nSub; i++)
                    {
                        arrayIndexCache[n - 1, i - 1] = TM1ValIndexGet(TM1ValPoolGet(hTempPool, nIndex++));

                        // Row subset handles are read once, on the first data row.
                        if (n == nSubCount)
                        {
                            curElemID[i - 1] = TM1ValArrayGet(hRowSubsets, i);
                        }
                    }
                }

                WriteLog(LogLevel.Debug, AppSection.Import, "View [" + traceText + "] - Array indexes loaded", 588);

                // Appends one parent dimension name per row dimension to Rows.hDimNamePool.
                LoadObjectParentNamesIntoPool(curElemID, Rows.hDimNamePool);

                WriteLog(LogLevel.Debug, AppSection.Import, "View [" + traceText + "] - Parent names loaded", 593);

                IntPtr[,] memberListPoolCache = new IntPtr[nCount, nSub];
                for (int n = nSubCount; n <= nCount; n++)
                {
                    for (int i = 1; i <= nSub; i++)
                    {
                        // Element handles go into Rows.hElemPool, which the caller owns, so they
                        // stay valid after this method destroys its scratch pools; unreadable ones
                        // are zeroed.
                        memberListPoolCache[n - 1, i - 1] = TM1ObjectListHandleByIndexGetFast(Rows.hElemPool,
                            curElemID[i - 1], TM1SubsetElements(), arrayIndexCache[n - 1, i - 1]);
                        if (!TM1ValObjectCanRead(memberListPoolCache[n - 1, i - 1]))
                            memberListPoolCache[n - 1, i - 1] = IntPtr.Zero;
                    }
                }

                WriteLog(LogLevel.Debug, AppSection.Import, "View [" + traceText + "] - Element IDs loaded", 612);

                bool hasAttr = false, hasFormat = false;
                bool[] attrAvail = new bool[nSub];
                bool[] fmtAvail = new bool[nSub];

                IntPtr sharedTempPool = TM1ValPoolCreate();
                // Same single-member probe as the column loader: the first readable member of each
                // row dimension decides attrAvail and fmtAvail for all rows.
                for (int i = 1; i <= nSub; i++)
                {
                    for (int n = nSubCount; n <= nCount; n++)
                    {
                        hMemberList = memberListPoolCache[n - 1, i - 1];
                        if (hMemberList != IntPtr.Zero)
                        {
                            hAttribute = TM1ObjectListHandleByNameGetFast(hValPool, hMemberList,
                                TM1ObjectAttributes(), rowAttrNames[i - 1]);
                            if (hAttribute == IntPtr.Zero || TM1IsError(hAttribute))
                                attrAvail[i - 1] = false;
                            else { attrAvail[i - 1] = true; hasAttr = true; }

                            hAttribute = TM1ObjectListHandleByNameGetFast(hValPool, hMemberList,
                                TM1ObjectAttributes(), "Format");
                            if (hAttribute == IntPtr.Zero || TM1IsError(hAttribute))
                            {
                                fmtAvail[i - 1] = false;
                                break;
                            }
                            fmtAvail[i - 1] = true;
                            hasFormat = true;
                            break;
                        }
                    }
                }

                TM1ValPoolDestroy(sharedTempPool);

                WriteLog(LogLevel.Debug, AppSection.Import, "View [" + traceText + "] - Attribute checks performed", 652);

                // Attribute and format handle caches run parallel to memberListPoolCache and stay
                // zero where nothing was fetched.
                IntPtr[,] hAttrValCache = new IntPtr[nCount, nSub];
                IntPtr[,] hFormatValCache = new IntPtr[nCount, nSub];
                for (int n = nSubCount; n <= nCount; n++)
                {
                    for (int i = 1; i <= nSub; i++)
                    {
                        hMemberList = memberListPoolCache[n - 1, i - 1];

                        if (hMemberList != IntPtr.Zero)
                        {
                            // Element name to Rows.hElemIDPool, one per readable member in
                            // row-then-dimension order, before any extra attributes of that
                            // member.
                            hElem = TM1ObjectPropertyGet(Rows.hElemIDPool, hMemberList, TM1ObjectName());

                            if (attrAvail[i - 1])
                            {
                                hAttrValCache[n - 1, i - 1] = TM1ObjectListHandleByNameGetFast(hValPool, hMemberList,
                                    TM1ObjectAttributes(), rowAttrNames[i - 1]);
                            }

                            if (fmtAvail[i - 1])
                            {
                                hFormatValCache[n - 1, i - 1] = TM1ObjectListHandleByNameGetFast(hValPool, hMemberList,
                                    TM1ObjectAttributes(), "Format");
                            }

                            // Extra attributes come from the row dimension definition, in its
                            // order. A "parentid" attribute, matched in any letter case, goes to
                            // hParentIDPool only when auto numbering is off; every other attribute
                            // goes to hAttrValPool.
                            if (Rows.esViewDefn != null && Rows.esViewDefn.RowDims.Count > 0)
                            {
                                try
                                {
                                    // An IndexOutOfRangeException raised inside this block is
                                    // swallowed. The member then keeps only the attributes fetched
                                    // before it, and its names are still loaded in the final pass.
                                    ESObjects.ESRowDefn rowDim = (ESObjects.ESRowDefn)Rows.esViewDefn.RowDims[i - 1];

                                    if (((ESObjects.TM1DimensionDefn)rowDim).Attributes != null)
                                    {
                                        foreach (ESObjects.ESAttributeDefn attribute in ((ESObjects.TM1DimensionDefn)rowDim).Attributes)
                                        {
                                            string attributeName = ((ESObjects.TM1AttributeDefn)attribute).Name;
                                            if (attributeName.ToLower() == "parentid")
                                            {
                                                if (!Rows.esViewDefn.EnableAutoNumbering)
                                                    GetAttribute(hValPool, Rows.hParentIDPool, hMemberList, attributeName, false);
                                            }
                                            else
                                            {
                                                GetAttribute(hValPool, Rows.hAttrValPool, hMemberList, attributeName, false);
                                            }
                                        }
                                    }

                                    // With auto numbering on, "parentid" is fetched once per
                                    // member into hParentIDPool, whether or not the definition
                                    // lists it.
                                    if (Rows.esViewDefn.EnableAutoNumbering)
                                        GetAttribute(hValPool, Rows.hParentIDPool, hMemberList, "parentid", false);
                                }
                                catch (IndexOutOfRangeException) { }
                            }
                        }
                    }
                }

                WriteLog(LogLevel.Debug, AppSection.Import, "View [" + traceText + "] - Attributes loaded", 707);

                // Turns error handles into IntPtr.Zero so the final pass needs only a zero test.
                if (hasFormat || hasAttr)
                {
                    for (int n = nSubCount; n <= nCount; n++)
                    {
                        for (int i = 1; i <= nSub; i++)
                        {
                            if (fmtAvail[i - 1])
                            {
                                hAttribute = hFormatValCache[n - 1, i - 1];

                                if (hAttribute == IntPtr.Zero || TM1IsError(hAttribute))
                                {
                                    hFormatValCache[n - 1, i - 1] = IntPtr.Zero;
                                }
                            }

                            if (attrAvail[i - 1])
                            {
                                hAttribute = hAttrValCache[n - 1, i - 1];

                                if (hAttribute == IntPtr.Zero || TM1IsError(hAttribute))
                                {
                                    hAttrValCache[n - 1, i - 1] = IntPtr.Zero;
                                }
                            }
                        }
                    }
                }

                WriteLog(LogLevel.Debug, AppSection.Import, "View [" + traceText + "] - Element name check performed", 734);

                // Fills hElemNamePool with one entry per readable member, the attribute value or
                // else the element name, keeping it aligned with hElemIDPool. hFormatAttrPool gets
                // values only where a Format handle exists.
                for (int n = nSubCount; n <= nCount; n++)
                {
                    for (int i = 1; i <= nSub; i++)
                    {
                        hMemberList = memberListPoolCache[n - 1, i - 1];

                        if (hMemberList == IntPtr.Zero)
                            continue;

                        if (attrAvail[i - 1])
                        {
                            hElem = hAttrValCache[n - 1, i - 1];

                            if (hElem == IntPtr.Zero)
                            {
                                hElem = TM1ObjectPropertyGet(Rows.hElemNamePool, hMemberList, TM1ObjectName());
                            }
                            else
                            {
                                TM1ObjectAttributeValueGetFast(Rows.hElemNamePool,
                                    hMemberList, hElem);
                            }
                        }
                        else
                        {
                            hElem = TM1ObjectPropertyGet(Rows.hElemNamePool, hMemberList, TM1ObjectName());
                        }

                        if (fmtAvail[i - 1])
                        {
                            hAttribute = hFormatValCache[n - 1, i - 1];

                            if (hAttribute != IntPtr.Zero)
                            {
                                TM1ObjectAttributeValueGetFast(Rows.hFormatAttrPool,
                                    hMemberList, hAttribute);
                            }
                        }
                    }
                }



                WriteLog(LogLevel.Debug, AppSection.Import, "View [" + traceText + "] - Element names loaded", 764);

                Array.Clear(arrayIndexCache, 0, arrayIndexCache.Length);
            }
            finally
            {
                TM1ValPoolDestroy(hTempPool);
                TM1ValPoolDestroy(hValPool);
            }
        }

        //---------------------------------------------------------------------------
        // LoadObjectParentNamesIntoPool
        //---------------------------------------------------------------------------
        private void LoadObjectParentNamesIntoPool(IntPtr[] aryObjectArray, IntPtr hParentNamePool)
        {
            // Appends to hParentNamePool, in array order, one name per object for that object's
            // parent: its Name attribute value or its plain name.
            IntPtr hTempPool = TM1ValPoolCreate();
            IntPtr hProperty;
            IntPtr hElem;
            IntPtr hList;
            bool  bHasNames = false;

            try
            {
                for (int i = 1; i <= aryObjectArray.Length; i++)
                {
                    // A zero entry ends the walk, so callers may pass a larger array padded with
                    // IntPtr.Zero; the finally block still destroys the scratch pool.
                    if (aryObjectArray[i - 1] == IntPtr.Zero)
                        return;
                       
                    hProperty = TM1ObjectPropertyGet(hTempPool, aryObjectArray[i - 1], TM1ObjectParent());

                    TM1ObjectPropertyGet(hTempPool, hProperty, TM1ObjectName());

                    hList = TM1ObjectListHandleByNameGet(hTempPool, hProperty, TM1ObjectAttributes(), "Name");

                    // bHasNames is never reset, so once one parent has a Name attribute every
                    // later parent takes the attribute branch. There, a zero lookup result falls
                    // back to the object name.
                    if (!TM1IsError(hList))
                        bHasNames = true;

                    if (bHasNames)
                    {
                        hList = TM1ObjectListHandleByNameGet(hTempPool, hProperty, TM1ObjectAttributes(), "Name");

                        if (hList == IntPtr.Zero) 
                        {
                            TM1ObjectPropertyGet(hParentNamePool, hProperty, TM1ObjectName());
                        }
                        else
                        {
                            TM1ObjectAttributeValueGet(hParentNamePool, hProperty, hList);
                        }
                    }
                    else
                    {
                        TM1ObjectPropertyGet(hParentNamePool, hProperty, TM1ObjectName());
                    }
                }
            }
            finally
            {
                TM1ValPoolDestroy(hTempPool);
            }
        }

        //---------------------------------------------------------------------------
        // Utility:
        //---------------------------------------------------------------------------
        private IntPtr TM1GetPropertyPool(IntPtr[] aryObjectHandles, IntPtr hProperty)
        {
            // Returns a new pool holding one property value per handle, in handle order; the
            // caller owns the pool and must destroy it.
            IntPtr hTempPool = TM1ValPoolCreate();

            for (int n = 0; n < aryObjectHandles.Length; n++)
                TM1ObjectPropertyGet(hTempPool, aryObjectHandles[n], hProperty);

            return hTempPool; // user needs to check null        
        }

        /// <summary>
        /// Returns value handles from the caller's pool, so the handles live as long as that pool.
        /// The values are added after any already in it.
        /// </summary>
        private IntPtr[] TM1GetPropertyHandles(IntPtr hPropPool, IntPtr[] aryObjectHandles, IntPtr hProperty)
        {
            IntPtr[] aryPropertyHandles;
            // nStart marks where the new values begin, so values already in the pool are left
            // alone. Example: a pool with 5 values and 3 handles yields the values at positions 5,
            // 6 and 7, provided each read appends one value.
            int nStart = TM1ValPoolCount(hPropPool);

            for (int n = 0; n < aryObjectHandles.Length; n++)
                TM1ObjectPropertyGet(hPropPool, aryObjectHandles[n], hProperty);

            aryPropertyHandles = new IntPtr[aryObjectHandles.Length];

            for (int n = 0; n < aryObjectHandles.Length; n++)
                aryPropertyHandles[n] = TM1ValPoolGet(hPropPool, nStart + n);

            return aryPropertyHandles; // user needs to check null             
        }

        /// <summary>
        /// Returns the list's handles from the caller's pool, so they live as long as that pool.
        /// </summary>
        private IntPtr[] TM1GetObjectListHandles(IntPtr hPool, IntPtr hObject, IntPtr hListProperty)
        {
            int nCount;
            // This pool only receives the count value, so the caller's pool gets just the list
            // handles.
            IntPtr hEmptyPool = TM1ValPoolCreate(); // empty
            int nStart = TM1ValPoolCount(hPool);
            IntPtr[] aryHandles;

            try
            {
                nCount = TM1ObjectListCountGet(hEmptyPool, hObject, hListProperty);

                // List positions are 1-based, hence n + 1; the handles are read back from nStart
                // onward, as in TM1GetPropertyHandles.
                for (int n = 0; n < nCount; n++)
                    TM1ObjectListHandleByIndexGetFast(hPool, hObject, hListProperty, n + 1);

                aryHandles = new IntPtr[nCount];

                for (int n = 0; n < nCount; n++)
                    aryHandles[n] = TM1ValPoolGet(hPool, nStart + n);
            }
            finally
            {
                TM1ValPoolDestroy(hEmptyPool);
            }

            return aryHandles; // user needs to check if null             
        }

        /// <summary>
        /// Reads one string property per handle, in handle order, into a managed array.
        /// </summary>
        private string[] TM1GetStringProperty(IntPtr[] aryObjectHandles, IntPtr hProperty)
        {
            string[] arySubStr = null;
            IntPtr hPool;
            IntPtr hValue;

            // An empty handle array gives null rather than an empty array.
            if (aryObjectHandles.Length == 0)
                return arySubStr;

            arySubStr = new string[aryObjectHandles.Length];

            hPool = TM1ValPoolCreate();

            try
            {
                for (int n = 0; n < aryObjectHandles.Length; n++)
                {
                    TM1ObjectPropertyGet(hPool, aryObjectHandles[n], hProperty);
                }

                for (int n = 0; n < aryObjectHandles.Length; n++)
                {
                    // The pool was created empty here, so value n belongs to handle n; a value
                    // that is not a string becomes null.
                    hValue = TM1ValPoolGet(hPool, n);

                    if (TM1ValType(hValue) == TM1ValTypeString())
                    {
                        arySubStr[n] = TM1ValStringGet(hValue);
                    }
                    else
                    {
                        arySubStr[n] = null;
                    }
                }
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }

            return arySubStr; // user needs to check if null             
        }

        /// <summary>
        /// Reads the list length of each handle, in handle order; an empty handle array gives null.
        /// </summary>
        private int[] TM1GetObjectListCounts(IntPtr[] aryObjectHandles, IntPtr hList)
        {
            int[] aryInts = null;
            IntPtr hPool;

            if (aryObjectHandles.Length == 0)
                return aryInts;

            aryInts = new int[aryObjectHandles.Length];
            hPool = TM1ValPoolCreate();

            try
            {
                for (int n = 0; n < aryObjectHandles.Length; n++)
                {
                    TM1ObjectListCountGetFast(hPool, aryObjectHandles[n], hList);
                }
                for (int n = 0; n < aryObjectHandles.Length; n++)
                {
                    // Each count comes back as an index value, in the same order the counts were
                    // requested.
                    aryInts[n] = TM1ValIndexGet(TM1ValPoolGet(hPool, n));
                }
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }

            return aryInts; // user needs to check if null             
        }

        /// <summary>
        /// Returns, per object, the string property of every item in its list, as a jagged array
        /// with one inner array per object.
        /// </summary>
        private string[][] TM1GetObjectListStringProperty(IntPtr[] aryObjectHandles, IntPtr hList, IntPtr hProperty)
        {
            int[] aryListCounts  = null;
            string[][] arySubStr = null;
            IntPtr     hInnerPool;
            IntPtr     hOuterPool;
            IntPtr     hValue;
            int nLinearIdx;

            if (aryObjectHandles.Length == 0)
                return arySubStr;

            // The counts are read first; they size each inner array and bound the loops of all
            // three phases.
            aryListCounts = TM1GetObjectListCounts(aryObjectHandles, hList);
            arySubStr = new string[aryObjectHandles.Length][];
            
            hInnerPool = TM1ValPoolCreate();
            hOuterPool = TM1ValPoolCreate();

            try
            {
                // phase 1: get all object lists
                for (int n = 0; n < aryObjectHandles.Length; n++)
                {
                    // The three phases share one flat index: the items of object n follow those of
                    // all earlier objects. Example: counts [2, 0, 3] put object 0 at 0..1 and
                    // object 2 at 2..4, and object 1 gets an empty array. Phases 2 and 3 must walk
                    // objects and items in exactly this order.
                    for (int m = 0; m < aryListCounts[n]; m++)
                    {
                        TM1ObjectListHandleByIndexGetFast(hInnerPool, aryObjectHandles[n], hList, m + 1);
                    }
                }

                // phase 2: get all properties of all object lists
                nLinearIdx = 0;
                for (int n = 0; n < aryObjectHandles.Length; n++)
                {
                    for (int m = 0; m < aryListCounts[n]; m++)
                    {
                        TM1ObjectPropertyGet(hOuterPool, TM1ValPoolGet(hInnerPool, nLinearIdx++), hProperty);
                    }
                }

                // phase 3: extract string values into 2D output array
                nLinearIdx = 0;
                for (int n = 0; n < aryObjectHandles.Length; n++)
                {
                    arySubStr[n] = new string[aryListCounts[n]];
                    for (int m = 0; m < aryListCounts[n]; m++)
                    {
                        // Values are copied to managed strings before the finally block destroys
                        // both pools.
                        arySubStr[n][m] = TM1ValStringGet(TM1ValPoolGet(hOuterPool, nLinearIdx++));
                    }
                }
            }
            finally
            {
                TM1ValPoolDestroy(hInnerPool);
                TM1ValPoolDestroy(hOuterPool);
            }

            return arySubStr; // user needs to check if null             
        }


        /// <summary>
        /// Returns the pool's readable object handles in pool order: the full copy when all are
        /// readable, else a shorter array. Example: 5 handles with 2 unreadable give a 3-element
        /// array, and an empty pool gives an empty array.
        /// </summary>
        private IntPtr[] TM1GetAccessibleObjectList(IntPtr hObjectPool)
        {
            int nCount = 0;
            bool[] aryAccessible;
            IntPtr[] aryObjectHandles = null;
            IntPtr[] aryReturnObjHandles = null;
            int nPoolCount = TM1ValPoolCount(hObjectPool);

            aryObjectHandles = new IntPtr[nPoolCount];
            for (int m = 0; m < nPoolCount; m++){
                aryObjectHandles[m] = TM1ValPoolGet(hObjectPool, m);
            }

            aryAccessible = new bool[nPoolCount];
            for (int n = 0; n < nPoolCount; n++) 
            {
                aryAccessible[n] = TM1ValObjectCanRead(aryObjectHandles[n]);
                if (aryAccessible[n])
                    nCount++;
            }

            if (nCount != nPoolCount)
            {
                int i = 0;
                aryReturnObjHandles = new IntPtr[nCount];
                for (int n = 0; n < nPoolCount; n++) 
                {
                    if (aryAccessible[n])
                    {
                        aryReturnObjHandles[i++] = aryObjectHandles[n];
                    }
                }
            }    
        
            if (aryReturnObjHandles != null)
                return aryReturnObjHandles;
            return aryObjectHandles;
        }

        /************************
         * TM1ProcessExecute
        *************************/

        public void TM1ProcessExecute(string ProcessName, List<RenneNia.Parameter> ParamList)
        {       
            // The Error returned by ProcessExecute is discarded, so callers of this overload do
            // not see it.
            ProcessExecute(ProcessName, ParamList);
        }

        /************************/
        // Execute Process with Email Admin Notification
        /************************/
        public void TM1ProcessExecute(string ProcessName, List<RenneNia.Parameter> ParamList, RenneNia.EmailInfo emailInfo)
        {
            // Same as above, with email notification details passed through; the returned Error is
            // also discarded.
            ProcessExecute(ProcessName, ParamList, emailInfo);

        }

        protected RenneNia.Error ProcessExecute(string sProcessName, List<RenneNia.Parameter> ParamList)
        {
            // Runs without email notification by passing null email info.
            return ProcessExecute(sProcessName, ParamList, null);
        }

        /// <summary>
        /// Converts each caller parameter into a process parameter, keeping list order, and hands
        /// the list to the TM1ProcessExecute overload that takes process parameters.
        /// </summary>
        protected RenneNia.Error ProcessExecute(string sProcessName, List<RenneNia.Parameter> ParamList, RenneNia.EmailInfo emailInfo)
        {
            List<ESObjects.ESProcessParameter> lParamList;
            ESObjects.ESProcessParameter lParam;

            lParamList = new List<ESObjects.ESProcessParameter>();
            foreach (RenneNia.Parameter parameter in ParamList)
            {
                lParam                    = new ESObjects.ESProcessParameter();
                // The parameter value is turned into text; a null value stays null.
                lParam.Default            = parameter.ParamValue?.ToString();
                lParam.Name               = parameter.ParamName;

                // Type is Numeric only for "numeric" in any letter case; a null, empty or other
                // type becomes String.
                if (string.IsNullOrEmpty(parameter.ParamType))
                {
                    lParam.Type = ESObjects.ESProcessParameterType.String;
                }
                else
                {
                    lParam.Type               = (parameter.ParamType.ToLower() == "numeric") ? ESObjects.ESProcessParameterType.Numeric : ESObjects.ESProcessParameterType.String;
                }

                lParamList.Add(lParam);
            }
            return TM1ProcessExecute(sProcessName, lParamList, emailInfo);
        }

    }
}
