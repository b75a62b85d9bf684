/*
 * Builds a server-side view from a view definition, reads the tuples of an existing view into
 * pools, and assembles the options used to turn a view handle into an ESView. View building
 * resolves the cube and creates one subset per title, row and column dimension on parallel tasks.
 * It then, for large previews, cuts the row subsets down toward RowLimit, creates the view, sets
 * zero suppression and optionally registers it. Subset handles are stored both in positional
 * arrays and on each dimension definition's _hSubset, and TM1ViewGetSubset and
 * TM1ViewGetProcessingOptions later read _hSubset, so they depend on the view having been built
 * first. Scratch lookups use a work pool destroyed in a finally block, while handles that must
 * outlive a call go into hViewHandlePool.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESObjects;
using System.Threading.Tasks;
using System.Dynamic;
using System.Diagnostics;
using static TM1APINet.TM1APINetManager;
using System.Threading;
using EvviTix.ES;
using System.CodeDom.Compiler;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        #region DLL_EXTERNS_FUNCTIONS

        #region TM1OBJPROP_FUNCTIONS









        #endregion

        #region TM1PROP_FUNCTIONS

        //	handle = integer, uses TM1...Set() methods


        #endregion

        #endregion

        #region TM1ViewFunctions

        private IntPtr TM1ViewHandleByDefn(IntPtr hViewHandlePool, ESViewDefn viewDefn, bool registerView,
            int largeViewThreshold, ref bool isAboveThreshold, ref bool subsetErrorOccurred, bool privateView)
        {
            // With OData in use and registration requested, the OData client creates the view and
            // no native handle exists, so the caller receives IntPtr.Zero and the ref flags keep
            // whatever values they came in with.
            if (registerView && _use_OData)
            {
                _oDataNet.CreateView(viewDefn, privateView); return IntPtr.Zero;
            }

            // Cleared up front because only the preview branch below can set it true, and a ref
            // value left over from an earlier call would otherwise trigger trimming.
            isAboveThreshold = false;
            Task t;
            var hView = IntPtr.Zero;
            // Short-lived pool for lookups in this call only; it is destroyed in the finally
            // block, so anything needed after return is allocated in hViewHandlePool instead.
            var hWorkPool = TM1ValPoolCreate();
            var tasklist = new List<Task>();
            var nNumElements = 0;
            // Incremented by title and row subset tasks whose subset call set hasError; column
            // subsets are not counted here.
            var nNumErrors = 0;
            // Zero suppression starts from the definition's settings; the large-view branch clears
            // both.
            var rs = ((TM1ViewDefn)viewDefn).SuppressZerosOnRows;
            var cs = ((TM1ViewDefn)viewDefn).SuppressZerosOnColumns;
            try
            {
                if (viewDefn == null)
                    TM1ErrorException("Invalid View Definition", true);

                if (string.IsNullOrEmpty(((TM1ViewDefn)viewDefn).CubeName))
                    throw new Exception("Required property [CubeName] was not found");

                // Looks the cube up by name in the server's cube list; a zero handle and an error
                // handle get separate messages below.
                var hCube =
                    TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerCubes(),
                        ((TM1ViewDefn)viewDefn).CubeName);

                if (hCube == IntPtr.Zero)
                    throw new Exception("Cube [" + ((TM1ViewDefn)viewDefn).CubeName +
                                        "] was not found or could not be accessed.");
                if (TM1IsError(hCube))
                    throw new Exception("Error occured while trying to access cube [" + ((TM1ViewDefn)viewDefn).CubeName +
                                        "]. Error received: " + TM1ValErrorString(hCube));

                // Log label is the cube name plus MethodName, or ViewName when MethodName is
                // empty, for example "Sales.Forecast".
                var traceViewName = ((TM1ViewDefn)viewDefn).CubeName + "." + (string.IsNullOrEmpty(viewDefn.MethodName) ? ((TM1ViewDefn)viewDefn).ViewName : viewDefn.MethodName);
                WriteLog(LogLevel.Verbose, AppSection.tm1views_mgr, "View [" + traceViewName + "] - Initialization complete");
                // The three arrays are positional: slot i holds the subset of the i-th dimension
                // on that axis, in the order TM1ViewCreate receives them.
                IntPtr[] aRowSubs = new IntPtr[viewDefn.RowDims.Count()];
                IntPtr[] aColSubs = new IntPtr[viewDefn.ColumnDims.Count()];
                IntPtr[] aTitleSubs = new IntPtr[viewDefn.TitleDims.Count()];

                // One task per title dimension; foreach gives each iteration its own titleDefn, so
                // each closure works on its own dimension.
                foreach (ESTitleDefn titleDefn in viewDefn.TitleDims)
                {
                    t = new Task(() =>
                    {
                        var dimName = titleDefn.Name;
                        WriteLog(LogLevel.Debug, AppSection.tm1views_mgr, "View [" +
                            traceViewName + "] - Title dimension [" + dimName + "] processing started");

                        var hSubset = IntPtr.Zero;
                        var hasError = false;
                        // The subset is allocated in hViewHandlePool so it stays valid after the
                        // work pool is destroyed and can back the view.
                        hSubset = TM1SubsetHandleByDefn(hViewHandlePool, "", titleDefn, true, ref hasError);
                        if (hasError)  
                            nNumErrors++;
                        if (hSubset == IntPtr.Zero)
                            throw new Exception(
                                "Unable to create subset for dynamic view. Dimension name: "
                                + dimName);
                        if (TM1IsError(hSubset))
                            throw new Exception(
                                "Unable to create subset for dynamic view. Dimension name: "
                                + dimName);

                        nNumElements = TM1ObjectListCountGet(hWorkPool, hSubset, TM1SubsetElements());
                        // The slot is found by case-insensitive name match rather than a counter,
                        // because tasks finish in any order; with two dimensions of the same name,
                        // both tasks would write the first matching slot.
                        var dimIndex = viewDefn.TitleDims.FindIndex(x => ((TM1DimensionDefn)x).Name.ToLower() == dimName.ToLower());
                        titleDefn._hSubset = aTitleSubs[dimIndex] = hSubset;
                        WriteLog(LogLevel.Verbose, AppSection.tm1views_mgr, "View [" +
                            traceViewName + "] - Title dimension [" + dimName + "] processing complete");
                    });

                    // Each task is started as soon as it is built and kept in tasklist so the
                    // method can wait for all of them before using the arrays.
                    t.Start();
                    tasklist.Add(t);

                    // Pauses 200 ms before the next task is created, so with N dimensions in total
                    // the three loops spend at least N × 200 ms sleeping.
                    System.Threading.Thread.Sleep(200);
                }


                // Element count of each row subset by row position; it feeds the size estimate and
                // the trimming logic below.
                int[] subsetLengths = new int[viewDefn.RowDims.Count];
                foreach (ESRowDefn rowDefn in viewDefn.RowDims)
                {
                    t = new Task(() =>
                    {
                        var dimName = rowDefn.Name;
                        WriteLog(LogLevel.Verbose, AppSection.tm1views_mgr, "View [" +
                            traceViewName + "] - Row dimension [" + dimName + "] processing started");

                        var hSubset = IntPtr.Zero;
                        var hasError = false;
                        // Row subsets use the same overload as titles, so their errors also raise
                        // nNumErrors.
                        hSubset = TM1SubsetHandleByDefn(hViewHandlePool, "", rowDefn, true, ref hasError); 
                        if (hasError)  
                            nNumErrors++; 
                        if (hSubset == IntPtr.Zero)
                            throw new Exception(
                                "Unable to create subset for dynamic view. Dimension name: "
                                + dimName);

                        if (TM1IsError(hSubset))
                            throw new Exception("Unable to create subset for dynamic view. Dimension name: " + dimName);


                        var rowSubsetLength = TM1ObjectListCountGet(hWorkPool, hSubset, TM1SubsetElements());
                        int dimIndex = viewDefn.RowDims.FindIndex(x => ((TM1DimensionDefn)x).Name.ToLower() == dimName.ToLower());
                        // Written by index so the length lines up with aRowSubs[dimIndex]
                        // regardless of which task finishes first.
                        subsetLengths[dimIndex] = rowSubsetLength;
                        
                        // Both the array slot and the definition's _hSubset point to the same
                        // handle, which later readers of the definition rely on.
                        rowDefn._hSubset = aRowSubs[dimIndex] = hSubset;

                        WriteLog(LogLevel.Verbose, AppSection.tm1views_mgr, "View [" +
                            traceViewName + "] - Row dimension [" + dimName + "] processing complete");
                    });

                    t.Start();
                    tasklist.Add(t);
                    System.Threading.Thread.Sleep(200);
                }

                foreach (ESColumnDefn colDefn in viewDefn.ColumnDims)
                {
                    t = new Task(() =>
                    {
                        var dimName = colDefn.Name;
                        WriteLog(LogLevel.Verbose, AppSection.tm1views_mgr, "View [" +
                            traceViewName + "] - Column dimension [" + dimName + "] processing started");

                        var hSubset = IntPtr.Zero;
                        // Column subsets use the overload without an error flag, so a partial
                        // error there is not reflected in subsetErrorOccurred.
                        hSubset = TM1SubsetHandleByDefn(hViewHandlePool, colDefn);
                        if (hSubset == IntPtr.Zero)
                            throw new Exception("Unable to create subset for dynamic view. Dimension name: " + dimName);
                        if (TM1IsError(hSubset))
                            throw new Exception("Unable to create subset for dynamic view. Dimension name: " + dimName);

                        nNumElements = TM1ObjectListCountGet(hWorkPool, hSubset, TM1SubsetElements());
                        int dimIndex = viewDefn.ColumnDims.FindIndex(x => ((TM1DimensionDefn)x).Name.ToLower() == dimName.ToLower());
                        colDefn._hSubset = aColSubs[dimIndex] = hSubset;

                        WriteLog(LogLevel.Verbose, AppSection.tm1views_mgr, "View [" +
                            traceViewName + "] - Column dimension [" + dimName + "] processing complete");
                    });

                    t.Start();
                    tasklist.Add(t);
                    System.Threading.Thread.Sleep(200);
                }
                // Nothing below may read the subset arrays until every task has finished; an
                // exception thrown inside a task surfaces here wrapped in an AggregateException,
                // and the finally block still destroys the work pool.
                Task.WaitAll(tasklist.ToArray());

                // The product of row subset lengths is the number of row tuples the view would
                // produce, e.g. lengths 3, 4 and 50 give 600; it is only computed for previews and
                // only compared when the threshold is positive.
                var productOfSubsetLengths = 1;
                if (viewDefn.IsPreview)
                {
                    for (var i = 0; i < subsetLengths.Length; i++)
                    {
                        productOfSubsetLengths *= subsetLengths[i];
                    }
                    if (largeViewThreshold > 0)
                        isAboveThreshold = productOfSubsetLengths > largeViewThreshold;
                }

                // in cases where > __min_view_size__ rows are being returned, change the row subsets to the first element(s) of the parent subset(s)
                // track total elements; if less than max view size, populate lowest order subset to fill out total elements
                if (viewDefn.RowLimit > 0 & isAboveThreshold)
                {
                    // Large-view branch: trimming starts from the innermost (last) row dimension,
                    // since each outer element repeats the whole inner list. Zero suppression is
                    // switched off here so the trimmed rows are not removed again.
                    nNumElements = subsetLengths.Last();
                    var subsetIndex = 0;
                    WriteLog(LogLevel.Verbose, AppSection.tm1views_mgr, "View [" +
                            traceViewName + "] - Large view processing started");

                    cs = false;
                    rs = false;
                    TM1ObjectListCountGet(hWorkPool, aRowSubs[subsetLengths.Length - 1], TM1SubsetElements());

                    // Innermost dimension alone exceeds the limit: keep its first RowLimit
                    // elements and reduce every outer dimension that has more than one element to
                    // its first element. For lengths 5, 8 and 1000 with RowLimit 100, this gives 1
                    // × 1 × 100 = 100 rows.
                    if (nNumElements > viewDefn.RowLimit)
                    {
                        var hDim = TM1ObjectListHandleByNameGet(hViewHandlePool, hServer, TM1ServerDimensions(), ((TM1DimensionDefn)viewDefn.RowDims[subsetLengths.Length - 1]).Name);

                        var hSub = TM1SubsetCreate(hViewHandlePool, hDim);
                        var hElem = IntPtr.Zero;
                        // Reads parent positions 1 to RowLimit and inserts each at j - 1; a zero
                        // handle for a position is skipped rather than inserted.
                        for (var j = 1; j <= viewDefn.RowLimit; j++)
                        {
                            hElem = TM1ObjectListHandleByIndexGet(hViewHandlePool, aRowSubs[subsetLengths.Length - 1], TM1SubsetElements(), j);

                            if (hElem != IntPtr.Zero)
                                TM1SubsetElementInsert(hViewHandlePool, hSub, hElem, j - 1);
                        }

                        // The trimmed subset replaces the original both in aRowSubs, which builds
                        // the view, and in _hSubset, which later processing reads.
                        viewDefn.RowDims[subsetLengths.Length - 1]._hSubset = aRowSubs[subsetLengths.Length - 1] = hSub;

                        for (var i = viewDefn.RowDims.Count - 2; i >= 0; i--)
                        {
                            nNumElements = subsetLengths[i];
                            // Outer dimensions with zero or one element already add no repetition
                            // and are left as they are.
                            if (nNumElements <= 1)
                                continue;

                            var hSubParent = aRowSubs[i];
                            hDim = TM1ObjectListHandleByNameGet(hViewHandlePool, hServer, TM1ServerDimensions(),
                                    ((TM1DimensionDefn)viewDefn.RowDims[i]).Name);

                            hSub = TM1SubsetCreate(hViewHandlePool, hDim);
                            hElem = TM1ObjectListHandleByIndexGet(hViewHandlePool, hSubParent, TM1SubsetElements(), 1);

                            if (hElem != IntPtr.Zero)
                                TM1SubsetElementInsert(hViewHandlePool, hSub, hElem, 0);

                            viewDefn.RowDims[i]._hSubset = aRowSubs[i] = hSub;



                        }
                    }
                    else
                    {
                        // Innermost dimension fits within the limit: walk outward, keeping only as
                        // many elements of each outer dimension as are needed to reach RowLimit,
                        // given the rows already covered by the inner ones.
                        var numElements = 0;
                        // Rows produced by one element of the next outer dimension; it starts as
                        // the innermost length and is multiplied by each processed length.
                        var elementsCompleted = nNumElements; //Element length of lowest order subset fully included
                        var lastPopulatedSubsetIndex = 0;

                        for (var i = viewDefn.RowDims.Count - 2; i >= 0; i--) //Loop over all subsets in reverse hierarchy order
                        {
                            subsetIndex = i;
                            nNumElements = subsetLengths[i];

                            // Elements needed from this dimension, rounded up. For lengths 10, 20
                            // and 30 with RowLimit 100: ceil(100 / 30) = 4, so dimension 1 is cut
                            // from 20 to 4 elements.
                            int totalElementsToInclude =
                                Convert.ToInt32(Math.Ceiling(
                                    Convert.ToDouble(viewDefn.RowLimit) / Convert.ToDouble(elementsCompleted)));

                            if (nNumElements > totalElementsToInclude)
                                numElements = totalElementsToInclude;

                            // Only trims when the dimension is longer than needed; numElements can
                            // also carry over from the previous iteration's assignment further
                            // down.
                            if (numElements > 0 && nNumElements > numElements)
                            {
                                var hSubParent = aRowSubs[i];
                                var hDim = TM1ObjectListHandleByNameGet(hViewHandlePool, hServer, TM1ServerDimensions(),
                                    ((TM1DimensionDefn)viewDefn.RowDims[i]).Name);

                                var hSub = TM1SubsetCreate(hViewHandlePool, hDim);
                                for (var j = 1; j <= numElements; j++)
                                {
                                    var hElem = TM1ObjectListHandleByIndexGet(hViewHandlePool, hSubParent, TM1SubsetElements(), j);
                                    if (hElem != IntPtr.Zero)
                                        TM1SubsetElementInsert(hViewHandlePool, hSub, hElem, j - 1);
                                }

                                viewDefn.RowDims[i]._hSubset = aRowSubs[i] = hSub;
                                nNumElements = numElements;
                                // Records the new length so the subset lengths match the trimmed
                                // subsets.
                                subsetLengths[i] = nNumElements;
                                numElements = 0;
                            }

                            // Continuing the example: 30 × 4 = 120 covered rows, already above
                            // 100, so the walk stops after the outer dimensions are reduced.
                            // Rounding up means the final count can exceed RowLimit, as the 120
                            // here shows.
                            elementsCompleted *= nNumElements;

                            // Still short of the limit with nothing pending: precompute how many
                            // elements the next outer dimension must contribute. For lengths 10, 2
                            // and 30: 30 × 2 = 60, so ceil(100 / 60) = 2, and dimension 0 is cut
                            // to 2, giving 120 rows.
                            if (elementsCompleted < viewDefn.RowLimit && numElements == 0)
                                numElements = Convert.ToInt32(Math.Ceiling(
                                    Convert.ToDouble(viewDefn.RowLimit) / Convert.ToDouble(elementsCompleted)));

                            if (elementsCompleted >= viewDefn.RowLimit)
                            {
                                // Once the limit is met, every remaining outer dimension with more
                                // than one element is reduced to its first element, so they add no
                                // further repetition.
                                for (var j = subsetIndex - 1; j >= 0; j--) //Complete the remaining unpopulated subsets
                                {
                                    nNumElements = subsetLengths[j];
                                    if (nNumElements <= 1)
                                        continue;
                                    var hSubParent = aRowSubs[j];
                                    var hDim = TM1ObjectListHandleByNameGet(hViewHandlePool, hServer, TM1ServerDimensions(),
                                        ((TM1DimensionDefn)viewDefn.RowDims[j]).Name);

                                    var hSub = TM1SubsetCreate(hViewHandlePool, hDim);
                                    var hElem = TM1ObjectListHandleByIndexGet(hViewHandlePool, hSubParent, TM1SubsetElements(), 1);
                                    if (hElem != IntPtr.Zero)
                                        TM1SubsetElementInsert(hViewHandlePool, hSub, hElem, 0);

                                    viewDefn.RowDims[j]._hSubset = aRowSubs[j] = hSub;


                                }
                                // Ends the outward walk; dimensions outside the limit were all
                                // handled by the inner loop.
                                break;
                            }
                        }
                    }
                    WriteLog(LogLevel.Verbose, AppSection.tm1views_mgr, "View [" +
                            traceViewName + "] - Large view processing complete");
                }
             

                WriteLog(LogLevel.Verbose, AppSection.tm1views_mgr, "View [" +
                            traceViewName + "] - View creation started");
                // Creates the view in hViewHandlePool from the three positional arrays, which at
                // this point hold any trimmed row subsets.
                hView = TM1ViewCreate(hViewHandlePool, hCube, aTitleSubs, aColSubs, aRowSubs);
                WriteLog(LogLevel.Verbose, AppSection.tm1views_mgr, "View [" +
                            traceViewName + "] - View creation complete");

                if (hView == IntPtr.Zero)
                    throw new Exception("Unable to create dynamic view from definition. Cube name: [" +
                                        ((TM1ViewDefn)viewDefn).CubeName + "]. View name: [" +
                                        ((TM1ViewDefn)viewDefn).ViewName + "].");
                if (TM1IsError(hView))
                    throw new Exception("Unable to create dynamic view from definition. Error: " +
                                        TM1ValErrorString(hView));

                // Row suppression uses rs, which is the definition's setting unless the large-view
                // branch cleared it.
                TM1ObjectPropertySet(hViewHandlePool, hView, TM1ViewRowSuppressZeroes(),
                    TM1ValBool(hWorkPool, rs));
                // cs is set to false right before use, so the column suppression property is false
                // on every path that reaches here.
                cs = false;
                TM1ObjectPropertySet(hViewHandlePool, hView, TM1ViewColumnSuppressZeroes(),
                    TM1ValBool(hWorkPool, cs));

                // Both flags set means private registration; registerView alone means public
                // registration; without registerView the view is only returned as a handle. The
                // non-short-circuit & gives the same result as && for these bools.
                if (privateView & registerView)
                    TM1ObjectPrivateRegister(hWorkPool, hCube, hView, ((TM1ViewDefn)viewDefn).ViewName);
                else if (registerView) TM1ObjectRegister(hWorkPool, hCube, hView, ((TM1ViewDefn)viewDefn).ViewName);

                // The view is returned even when some subsets reported errors; the caller learns
                // of it only through subsetErrorOccurred.
                if (nNumErrors > 0) { subsetErrorOccurred = true; return hView; }
                subsetErrorOccurred = false;
                return hView;
            }
            finally
            {
                // Runs on success and on exception; handles held in the work pool, such as the
                // cube handle, are no longer valid after return.
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        #region Published Methods 

        #region TM1 Native Methods 

        /// <summary>
        /// Reads the subset built for this dimension through its _hSubset handle, so the view must
        /// already have been built from the definition. BreakHierarchy and DisplayType are forced
        /// true for the read and then set back to the caller's values.
        /// </summary>
        public ESSubset TM1ViewGetSubset(ESDimensionDefn dimDefn)
        {
            var includeParents = dimDefn.BreakHierarchy;
            var includeDimension = dimDefn.DisplayType;

            dimDefn.BreakHierarchy = true;
            dimDefn.DisplayType = true;
            var subset = TM1SubsetFromHandle(dimDefn._hSubset, dimDefn);

            dimDefn.BreakHierarchy = includeParents;
            dimDefn.DisplayType = includeDimension;
            return subset;
        }

        #endregion

        #region TM1 Delegates Replacements 

        /// <summary>
        ///     Used by application logic to load a dynamic view structure from the supplied tuples
        /// </summary>
        /// <param name="hWorkPool"></param>
        /// <param name="hView"></param>
        /// <param name="Rows"></param>
        ///     Updated with row dimension and element info from the supplied tuple
        /// <param name="Cols"></param>
        ///     Updated with column dimension and element info from the supplied tuple
        /// <param name="rowLimit"></param>
        ///     Row limit for the dynamic view
        /// <param name="colDims"></param>
        ///     List of all column dimensions, delimited by the "|" character
        private void LoadFromTuples
            (IntPtr hWorkPool, IntPtr hView, ref TupleInfo Rows, ref TupleInfo Cols, ref int rowLimit,
                ref string colDims)
        {
            // Columns are loaded before rows; colDims gains "|"-separated column dimension names,
            // and rowLimit may be lowered to the row tuple count.
            LoadColsFromTuples(hWorkPool, hView, ref Cols, ref colDims);
            LoadRowsFromTuples(hWorkPool, hView, ref Rows, ref rowLimit);
        }

        /// <summary>
        /// Reads every axis except axis 2, the row axis. For each tuple member it adds the element
        /// name to hElemIDPool and its "Name" attribute value, or its name, to hElemNamePool.
        /// Dimension names come only from each axis's first tuple, e.g. dimensions Year and Measure
        /// give "Year|Measure".
        /// </summary>
        private void LoadColsFromTuples(IntPtr hWorkPool, IntPtr hView, ref TupleInfo Cols, ref string colDims)
        {
            var hParentPool = IntPtr.Zero;
            var hMemberPool = IntPtr.Zero;
            var hParentDim = IntPtr.Zero;
            var tmpElemValue = IntPtr.Zero;
            var hElemAlias = IntPtr.Zero;

            var nAxisCount = TM1ViewArrayAxesCount(hWorkPool, hView);
            var colDelim = "";

            for (var cAxis = 1; cAxis <= nAxisCount; ++cAxis)
            {
                if (cAxis == 2)
                    continue; // Previously set row dimension info

                // nElemCount and nDimCount are overwritten for each axis, so after the loop they
                // describe the last non-row axis processed.
                Cols.nElemCount = TM1ViewArrayAxisTupleCount(hWorkPool, hView, cAxis);

                for (var currCol = 1; currCol <= Cols.nElemCount; ++currCol)
                {
                    hParentPool = TM1ViewArrayAxisTupleGet(hWorkPool, hView, cAxis, currCol);
                    Cols.nDimCount = TM1ValArrayMaxSize(hParentPool);

                    for (var currDim = 1; currDim <= Cols.nDimCount; ++currDim)
                    {
                        hMemberPool = TM1ValArrayGet(hParentPool, currDim);
                        hParentDim = TM1ObjectPropertyGet(hWorkPool, hMemberPool, TM1ObjectParent());

                        if (currCol == 1)
                        {
                            // Appended only while reading the first tuple; the delimiter is empty
                            // for the first name this call adds and "|" afterwards.
                            tmpElemValue = TM1ObjectPropertyGet(Cols.hDimNamePool, hParentDim, TM1ObjectName());
                            colDims += colDelim + TM1ValStringGet(tmpElemValue);
                            colDelim = "|";
                        }

                        tmpElemValue = TM1ObjectPropertyGet(Cols.hElemIDPool, hMemberPool, TM1ObjectName());

                        var tryAlias = false;
                        // Fetch the member's "Name" attribute
                        hElemAlias = TM1ObjectListHandleByNameGetFast(hWorkPool, hMemberPool, TM1ObjectAttributes(), "Name");
                        if (hElemAlias != IntPtr.Zero && !TM1IsError(hElemAlias))
                            tryAlias = true;


                        if (tryAlias)
                            TM1ObjectAttributeValueGetFast(Cols.hElemNamePool, hMemberPool, hElemAlias);
                        else
                            TM1ObjectPropertyGet(Cols.hElemNamePool, hMemberPool, TM1ObjectName()); //backup initialization
                    }
                }
            }
        }

        /// <summary>
        /// Needs a second axis; with fewer than two axes it returns without touching Rows or
        /// rowLimit.
        /// </summary>
        private void LoadRowsFromTuples(IntPtr hWorkPool, IntPtr hView, ref TupleInfo Rows, ref int rowLimit)
        {
            if (TM1ViewArrayAxesCount(hWorkPool, hView) < 2)
            {
                return;
            }

            var hParentPool = IntPtr.Zero;
            var hMemberPool = IntPtr.Zero;
            var hParentDim = IntPtr.Zero;
            var hAlias = IntPtr.Zero;
            
            Rows.nElemCount = TM1ViewArrayAxisTupleCount(hWorkPool, hView, 2);

            // rowLimit is normalised and written back to the caller: with 500 row tuples, 0 or a
            // negative value becomes 500, 1000 is clamped to 500, and 100 stays 100. Only the
            // first rowLimit tuples are read.
            if (rowLimit <= 0)
                rowLimit = Rows.nElemCount;
            else
                if (rowLimit > Rows.nElemCount)
                    rowLimit = Rows.nElemCount;
            for (var currRow = 1; currRow <= rowLimit; ++currRow)
            {
                hParentPool = TM1ViewArrayAxisTupleGet(hWorkPool, hView, 2, currRow);
                
                Rows.nDimCount = TM1ValArrayMaxSize(hParentPool);

                for (var currDim = 1; currDim <= Rows.nDimCount; ++currDim)
                {
                    hMemberPool = TM1ValArrayGet(hParentPool, currDim);
                    // Dimension names are taken from the first row tuple only, one per nested row
                    // dimension.
                    if (currRow == 1)
                    {
                        hParentDim = TM1ObjectPropertyGet(hWorkPool, hMemberPool, TM1ObjectParent());
                        TM1ObjectPropertyGet(Rows.hDimNamePool, hParentDim, TM1ObjectName()); 
                    }                  
                    TM1ObjectPropertyGet(Rows.hElemIDPool, hMemberPool, TM1ObjectName());

                    var tryAlias = false;

                    // Same alias rule as for columns: the "Name" attribute value when present,
                    // otherwise the element name.
                    hAlias = TM1ObjectListHandleByNameGetFast(hWorkPool, hMemberPool, TM1ObjectAttributes(), "Name");
                    if (hAlias != IntPtr.Zero && !TM1IsError(hAlias))
                        tryAlias = true;


                    if (tryAlias)
                        TM1ObjectAttributeValueGetFast(Rows.hElemNamePool, hMemberPool, hAlias);
                    else
                        TM1ObjectPropertyGet(Rows.hElemNamePool, hMemberPool, TM1ObjectName()); //backup initialization
                }
            }           
        }

        /// <summary>
        /// Shortest overload: no parent setting and no row range.
        /// </summary>
        private ESView TM1ViewFromHandle(IntPtr hView, ESViewDefn viewDefn)
        {
            return TM1ViewFromHandle(hView, viewDefn, false);
        }


        private ESView TM1ViewFromHandle(IntPtr hView, ESViewDefn viewDefn, bool setParent)
        {
            // Row range 0 to 0 is passed on, with chunk size 5000 by default.
            return TM1ViewFromHandle(hView, viewDefn, setParent, 0, 0);
        }

        private ESView TM1ViewFromHandle(IntPtr hView, ESViewDefn viewDefn, bool setParent, int startRow, int endRow, Action<ESBase> onObjectCreated = null, int chunkSize = 5000)
        {
            // Options are collected first, reading names, counts and levels through the view
            // handle, and then drive the conversion overload.
            var viewProcessingOptions = TM1ViewGetProcessingOptions(hView, viewDefn, setParent, startRow, endRow, onObjectCreated, chunkSize);
            return TM1ViewFromHandle(hView, viewDefn, viewProcessingOptions);          
        }

        /// <summary>
        /// Copies request settings into a ViewProcessingOptions and adds, per axis, one
        /// DimProcessingOptions per dimension in axis order. Row dimensions also get subset
        /// processing options with dimension size, nesting depth, attribute selection and any
        /// globally cached member lists.
        /// </summary>
        private ViewProcessingOptions TM1ViewGetProcessingOptions(IntPtr hView, ESViewDefn viewDefn, bool setParent, int startRow, int endRow, Action<ESBase> onObjectCreated = null, int chunkSize = 5000)
        {
            var hWorkPool = TM1ValPoolCreate();
            var viewProcessingOptions = new ViewProcessingOptions();

            try
            {

                viewProcessingOptions.RowLimit = viewDefn.RowLimit;
                viewProcessingOptions.SetParent = setParent;
                viewProcessingOptions.StartRow = startRow;
                viewProcessingOptions.EndRow = endRow;
                viewProcessingOptions.OnObjectCreated = onObjectCreated;
                viewProcessingOptions.ChunkSize = chunkSize;


                // The cube name is the name of the view's parent object.
                viewProcessingOptions.CubeName = TM1ObjectNameGet(hWorkPool, TM1ObjectPropertyGet(hWorkPool, hView, TM1ObjectParent()));

                if (viewDefn == null)
                {
                    // Without a definition, the view name falls back to the cube name.
                    viewProcessingOptions.ViewName = viewProcessingOptions.CubeName;
                }
                else
                {
                    viewProcessingOptions.ViewName = viewDefn.GetMethodName();
                    // Sandbox settings are copied only when enabled; otherwise the options keep
                    // their defaults.
                    if (viewDefn.EnableSandboxes)
                    {
                        viewProcessingOptions.EnableSandboxes = viewDefn.EnableSandboxes;
                        viewProcessingOptions.SandboxName = viewDefn.SandboxName;
                    }
                    viewProcessingOptions.SpreadConsolidations = viewDefn.SpreadConsolidations;
                }


                // Still no name from the definition: use the view object's own name.
                if (string.IsNullOrEmpty(viewProcessingOptions.ViewName))
                    viewProcessingOptions.ViewName = TM1ObjectNameGet(hWorkPool, hView);

                // Set options for views method 
                viewProcessingOptions.TitleOptions = new DimProcessingOptions[viewDefn.TitleDims.Count()];

                // Title and column entries carry the dimension name, the previously loaded ES
                // subset and the definition itself, indexed like the definition's lists.
                for (int i = 0; i < viewDefn.TitleDims.Count(); i++)
                {
                    var titleOptions = new DimProcessingOptions();
                    titleOptions.DimName = ((TM1DimensionDefn)viewDefn.TitleDims[i]).Name;
                    titleOptions.Subset = ((ESDimensionDefn)viewDefn.TitleDims[i])._subset;
                    titleOptions.SubsetDefn = viewDefn.TitleDims[i];
                    viewProcessingOptions.TitleOptions[i] = titleOptions;
                }

                viewProcessingOptions.ColumnOptions = new DimProcessingOptions[viewDefn.ColumnDims.Count()];
                for (int i = 0; i < viewDefn.ColumnDims.Count(); i++)
                {
                    var columnOptions = new DimProcessingOptions();
                    columnOptions.DimName = ((TM1DimensionDefn)viewDefn.ColumnDims[i]).Name;
                    columnOptions.Subset = ((ESDimensionDefn)viewDefn.ColumnDims[i])._subset;
                    columnOptions.SubsetDefn = viewDefn.ColumnDims[i];
                    viewProcessingOptions.ColumnOptions[i] = columnOptions;
                }
                viewProcessingOptions.RowOptions = new DimProcessingOptions[viewDefn.RowDims.Count()];
                // Row entries get the same fields plus subset processing options.
                for (int i = 0; i < viewDefn.RowDims.Count(); i++)
                {
                    var rowOptions = new DimProcessingOptions();
                    rowOptions.DimName = ((TM1DimensionDefn)viewDefn.RowDims[i]).Name;
                    rowOptions.Subset = ((ESDimensionDefn)viewDefn.RowDims[i])._subset;
                    rowOptions.SubsetDefn = viewDefn.RowDims[i];

                    viewProcessingOptions.RowOptions[i] = rowOptions;

                    //Add subset options for Rows

                    rowOptions.SubsetProcessingOptions = TM1SubsetGetProcessingOptions(rowOptions.SubsetDefn);
                    rowOptions.SubsetProcessingOptions.DimName = rowOptions.DimName;

                    //Get Dimension from subset
                    var hDim = TM1ObjectPropertyGet(hWorkPool, viewDefn.RowDims[i]._hSubset, TM1ObjectParent());
                    // Nesting depth is the dimension's level count; it reads the dimension through
                    // the row subset's _hSubset, which must already be set.
                    var dim_nestingDepth = TM1ValIndexGet(TM1ObjectPropertyGet(hWorkPool, hDim, TM1DimensionNofLevels()));

                    // When the hierarchy is included without the member itself, one level less is
                    // expected, e.g. 4 levels give a maximum lineage depth of 3.
                    if (viewDefn.RowDims[i].IncludeHierarchy && !viewDefn.RowDims[i].IncludeMemberInHierarchy)
                        dim_nestingDepth--;

                    // Counts all elements of the dimension, not only those in the subset.
                    rowOptions.SubsetProcessingOptions.DimensionMemberCount = TM1ObjectListCountGet(hWorkPool, hDim, TM1DimensionElements());
                    rowOptions.SubsetProcessingOptions.MaxLineageDepth = dim_nestingDepth;

                    // Attribute inclusion is worked out only when the definition lists at least
                    // one attribute.
                    if (((TM1DimensionDefn)rowOptions.SubsetDefn).Attributes != null && ((TM1DimensionDefn)rowOptions.SubsetDefn).Attributes.Count > 0)
                    {
                        rowOptions.SubsetProcessingOptions.IncludeAttributes = true;
                        GetAttributeInclusionList(hDim, rowOptions.SubsetDefn, rowOptions.SubsetProcessingOptions);
                    }

                    // A globally cached dimension of the same name lends its pool, reference and
                    // root lists, and UsingCache marks that they came from the cache.
                    var gCacheSubset = ESCache.CachedDimensionGlobalGet(rowOptions.DimName);

                    if (gCacheSubset != null)
                    {                       
                        rowOptions.SubsetProcessingOptions.PoolMembers = gCacheSubset.SubsetProcessingOptions.PoolMembers;
                        rowOptions.SubsetProcessingOptions.ReferenceMembers = gCacheSubset.SubsetProcessingOptions.ReferenceMembers;
                        rowOptions.SubsetProcessingOptions.RootList = gCacheSubset.SubsetProcessingOptions.RootList;
                        rowOptions.SubsetProcessingOptions.UsingCache = true;
                    }
                }

            }//try
            finally
            {
                // The work pool is destroyed on every exit; the values read from it were already
                // converted to strings and numbers stored in the options.
                TM1ValPoolDestroy(hWorkPool); 
            }
            return viewProcessingOptions;
        }
        #endregion
        #endregion

        #endregion

    }


}
