/*
 * Pushes cell values into a cube, creates and deletes views, sizes a dynamic view, and clears a
 * view's data, with option classes that carry view and dimension processing settings. Most native
 * calls need a value pool: each public method either creates one for the call and destroys it in a
 * finally block, or uses one passed in by the caller. When _use_OData is set, the pool is skipped
 * and the work goes through the OData path or a process. WriteValues fills one reused element
 * tuple per row and sends cells either as one batch or one cell at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RenneNia;
using ESObjects;
using EvviTix.ES;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        #region Tupple functions

        /// <summary>
        /// Holds the counters and the eight value-pool handles that tuple-building code works with,
        /// plus the view options and definition that go with them.
        /// </summary>
        public struct TupleInfo
        {
            public int nDimCount;
            public int nElemCount;
            public int nAttrValPoolIdx;
            public int nParentIDPoolIdx;
            public IntPtr hDimNamePool;
            public IntPtr hElemPool;
            public IntPtr hElemIDPool;
            public IntPtr hElemNamePool;
            public IntPtr hFormatAttrPool;
            public IntPtr hAttrValPool;
            public IntPtr hParentIDPool;
            public IntPtr hCaptionPool;
            public XMLViewOptions viewOpts;
            public ESViewDefn esViewDefn;

            /// <summary>
            /// Calls TM1ValPoolCreate once for each of the eight pool handles, so every pool is
            /// separate; the counters start at zero and viewOpts and esViewDefn keep their default
            /// values.
            /// </summary>
            public static TupleInfo CreateInstance(TM1APINetManager apiNetMgr)
            {
                return new TupleInfo
                {
                    nDimCount = 0,
                    nElemCount = 0,
                    nAttrValPoolIdx = 0,
                    nParentIDPoolIdx = 0,
                    hDimNamePool = apiNetMgr.TM1ValPoolCreate(),
                    hElemPool = apiNetMgr.TM1ValPoolCreate(),
                    hElemIDPool = apiNetMgr.TM1ValPoolCreate(),
                    hElemNamePool = apiNetMgr.TM1ValPoolCreate(),
                    hFormatAttrPool = apiNetMgr.TM1ValPoolCreate(),
                    hAttrValPool = apiNetMgr.TM1ValPoolCreate(),
                    hParentIDPool = apiNetMgr.TM1ValPoolCreate(),
                    hCaptionPool = apiNetMgr.TM1ValPoolCreate()
                };
            }
        }

        #endregion

        #region Dynamic view processing

        /// <summary>
        /// For each row, fills aElemTuple's title slots from titleElems through titleElemMap and,
        /// for each column, its column slots from colElems through colDimMap, then writes the cell.
        /// The same tuple array is reused for every column of a row, so the column slots must be
        /// rewritten before each cell is queued or written. values gets one string per written
        /// cell; a row whose tuple is null is skipped and keeps a null entry. The rows of aTuples,
        /// elementTypes, colElems and tupleConsolidationFlags must line up with esView.RowSet.Rows.
        /// </summary>
        private void WriteValues(IntPtr hWorkPool, IntPtr hWriteStatusPool, ESPublishedView esPublishedView, ESView esView, IntPtr hCube,
                IntPtr[][] aTuples, int[][] elementTypes, ErrorList errorList, out string[][] values, IntPtr[] titleElems, List<int> titleElemMap,
                IntPtr[][][] colElems, List<int> colDimMap, bool[] tupleConsolidationFlags, bool haveConsolidatedTitles, bool batchWrite)
        {
            ESViewDefn viewDefn = esPublishedView.ViewDefn;
            int consolidatedElemType = TM1TypeElementConsolidated();

            values = new string[esView.RowSet.Rows.Count][];
            // With no view definition the view is never treated as a clear view.
            bool isClearView = viewDefn == null ? false : viewDefn.Clear;
            bool spreadConsolidations = false;
            // The view's own SpreadConsolidations setting wins when it is set; otherwise the
            // definition's value is used, and without either the default is false.
            if (esView.SpreadConsolidations != null)
            {
                spreadConsolidations = (bool)esView.SpreadConsolidations;
            }
            else if (viewDefn != null)
            {
                spreadConsolidations = viewDefn.SpreadConsolidations;
            }
            List<IntPtr> tuples = null;
            List<IntPtr> tupleValues = null;
            // The lists exist only in batch mode, so nothing else may touch tuples or tupleValues
            // once batchWrite is false.
            if (batchWrite)
            {
                tuples = new List<IntPtr>();
                tupleValues = new List<IntPtr>();
            }

            for (int i = 0; i < esView.RowSet.Rows.Count; i++)
            {
                IntPtr[] aElemTuple = aTuples[i];
                if (aElemTuple == null)
                {
                    continue;
                }

                // wroteValue true sends the row's cells down the cell-by-cell path. For example,
                // with haveConsolidatedTitles false and tupleConsolidationFlags[i] false, the row
                // can still be queued in the batch.
                bool wroteValue = haveConsolidatedTitles ? true : tupleConsolidationFlags[i];
                ESRow esRow = esView.RowSet.Rows[i];

                // Title elements are the same for every row, but they are written into each row's
                // own tuple array here.
                for (int j = 0; j < titleElems.Length; j++)
                {
                    IntPtr hElem = titleElems[j];
                    int titleDimIndex = titleElemMap[j];
                    aElemTuple[titleDimIndex] = hElem;
                }

                // colElems[i] is indexed first by column dimension k and then by column j, so
                // columnElems[k][j] is the element of dimension k for column j.
                IntPtr[][] columnElems = colElems[i];
                values[i] = new string[esRow.Columns.Count];

                for (int j = 0; j < esRow.Columns.Count; j++)
                {
                    ESColumn esColumn = esRow.Columns[j];
                    for (int k = 0; k < columnElems.Length; k++)
                    {
                        IntPtr hElem = columnElems[k][j];
                        int colDimIndex = colDimMap[k];
                        aElemTuple[colDimIndex] = hElem;
                    }

                    // Batch mode stays on only while no cell of the row is known to be
                    // consolidated. The first row that needs a cell-by-cell write switches
                    // batchWrite off for every later row, after the cells queued so far are sent.
                    if (batchWrite && !wroteValue)
                    {
                        // The tuple is checked before it is queued, and the row index is passed so
                        // a failure can name the row.
                        ValidateTupleOrThrow(hWorkPool, aElemTuple, i);
                        IntPtr hVariantValue = IntPtr.Zero;
                        // WritebackValueGet returns the string recorded in values and, through the
                        // out parameter, the variant handle that goes into the batch next to its
                        // tuple.
                        values[i][j] = WritebackValueGet(hWorkPool, esColumn, isClearView, out hVariantValue);
                        IntPtr hTuple = TM1ValArray(hWorkPool, aElemTuple, (ulong)aElemTuple.Length);

                        tuples.Add(hTuple);
                        tupleValues.Add(hVariantValue);
                    }
                    else
                    {
                        // Once cleared, batchWrite stays false for the rest of the call, so the
                        // tuples already gathered are sent here and the final TM1CubeCellsValueSet
                        // is skipped.
                        if (batchWrite && tuples.Count > 0)
                        {
                            IntPtr hBatchStatus = TM1CubeCellsValueSet(hWorkPool, hCube,
                                tuples.ToArray(), tupleValues.ToArray());
                            if (TM1IsError(hBatchStatus))
                            {
                                throw new Exception(TM1ValErrorString(hBatchStatus));
                            }
                        }
                        batchWrite = false; // force to write with one strike writes
                        // A consolidated element sets wroteValue, and it stays set for the rest of
                        // this row's columns; CubeWrite gets the flag and the spread setting to
                        // handle the write.
                        if (elementTypes[i][j] == consolidatedElemType && !wroteValue)
                        {
                            wroteValue = true;
                        }

                        // errorList is passed by reference with the row index, so per-cell write
                        // problems are recorded against row i.
                        values[i][j] =
                            CubeWrite(hWorkPool, hWriteStatusPool, hCube, aElemTuple, esColumn, wroteValue, isClearView,
                                    spreadConsolidations, ref errorList, i);
                    }
                }
            }

            // True here only if every written cell was queued, so all of them go out in one
            // TM1CubeCellsValueSet call; a failed status becomes an exception carrying the
            // server's error text.
            if (batchWrite)
            {
                IntPtr hStatus = TM1CubeCellsValueSet(hWorkPool, hCube, 
                    tuples.ToArray(), tupleValues.ToArray());
                if (TM1IsError(hStatus))
                {
                    throw new Exception(TM1ValErrorString(hStatus));
                }
            }
        }

        #endregion

        #region View management

        /// <summary>
        /// Creates a pool only on the native path; on OData, TM1ViewHandleByDefn gets IntPtr.Zero
        /// as its pool. The finally block destroys the pool only on the native path.
        /// </summary>
        public void TM1ViewCreateByDefn(ESViewDefn viewDefn, ref Error errorInfo, bool isPrivate=false)
        {
            IntPtr hWorkPool = IntPtr.Zero;

            try
            {
                if (!_use_OData)
                {
                    hWorkPool = TM1ValPoolCreate();
                }
                TM1ViewHandleByDefn(hWorkPool, viewDefn, true, isPrivate);
            }
            finally
            {
                if (!_use_OData)
                {
                    TM1ValPoolDestroy(hWorkPool);
                }
            }
        }

        /// <summary>
        /// Passes a null Error, so the catch in the other overload rethrows exceptions instead of
        /// turning them into an error object.
        /// </summary>
        public void TM1ViewDelete(string sCubeName, string sViewName, bool privateView = false)
        {
            Error error = null;
            TM1ViewDelete(sCubeName, sViewName, ref error, privateView);
        }

        /// <summary>
        /// If errorInfo is not null on entry, an exception is replaced by a new Error holding its
        /// message, and the method returns normally; otherwise the exception is rethrown. A missing
        /// cube or view is not an error, and nothing is deleted.
        /// </summary>
        public void TM1ViewDelete(string sCubeName, string sViewName, ref Error errorInfo, bool privateView = false)
        {
            IntPtr hWorkPool = IntPtr.Zero;

            try
            {
                if (_use_OData)
                {
                    _oDataNet.DeleteView(sCubeName, sViewName);
                    return;
                }

                // On OData the delete goes through the OData service and no pool is created.
                // privateView selects the private view list when the view is looked up.
                hWorkPool = TM1ValPoolCreate();

                // A zero handle means the cube was not found, and the method ends without touching
                // any view.
                IntPtr hCube = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerCubes(), sCubeName);
                if (hCube != IntPtr.Zero)
                {
                    IntPtr hView = IntPtr.Zero; ;
                    if (privateView)
                    {
                        // Private and public views are looked up in separate lists, so a view with
                        // the same name in the other list is never deleted.
                        hView = TM1ObjectPrivateListHandleByNameGet(hWorkPool, hCube, TM1CubeViews(), sViewName);
                    }
                    else
                    {
                        hView = TM1ObjectListHandleByNameGet(hWorkPool, hCube, TM1CubeViews(), sViewName);
                    }
                    if (hView != IntPtr.Zero)
                    {
                        TM1ObjectDelete(hWorkPool, hView);
                    }
                }
            }
            catch (Exception ex)
            {
                if (errorInfo != null)
                {
                    errorInfo = new Error("", ex.Message, ex);
                    return;
                }

                throw ex;
            }
            finally
            {
                if (!_use_OData)
                {
                    TM1ValPoolDestroy(hWorkPool);
                }
            }
        }

        /// <summary>
        /// Returns the number of rows the view would have: the product of the element counts of its
        /// row-dimension subsets. Title subsets are resolved and must not be empty, but they do not
        /// change the result. On OData the method returns 0 without checking anything. A pool is
        /// created, and later destroyed, only when the caller passes IntPtr.Zero.
        /// </summary>
        public int TM1ViewSize(IntPtr hWorkPool, ESViewDefn viewDefn)
        {
            if (_use_OData)
            {
                return 0;
            }

            bool workPoolCreated = false;
            if (hWorkPool == IntPtr.Zero)
            {
                hWorkPool = TM1ValPoolCreate();
                workPoolCreated = true;
            }

            IntPtr hSubset = IntPtr.Zero;
            // Capacity is fixed at 255, so a definition with more than 254 title dimensions, which
            // also need room for the end marker, or more than 255 row dimensions ends in
            // IndexOutOfRangeException.
            IntPtr[] aHSubsets = new IntPtr[255];
            IntPtr[] aHTitleSubsets = new IntPtr[255];
            int nSubsetIdx = 0;
            int nTitleIdx = 0;
            int count = 0;

            try
            {
                // viewDefn must actually be a TM1ViewDefn, or the cast throws
                // InvalidCastException.
                IntPtr hCube = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerCubes(),
                    ((TM1ViewDefn)viewDefn).CubeName);

                if (hCube == IntPtr.Zero)
                {
                    throw new Exception("Cube [" + ((TM1ViewDefn)viewDefn).CubeName + "] was not found or could not be accessed.");
                }

                string sViewOrMethod = ((TM1ViewDefn)viewDefn).CubeName + "."
                    + (string.IsNullOrEmpty(viewDefn.MethodName) ? ((TM1ViewDefn)viewDefn).ViewName : viewDefn.MethodName);

                foreach (ESTitleDefn esTitle in viewDefn.TitleDims)
                {
                    bool boolSubsetCreated = false;
                    // A subset that cannot be resolved, or that resolves to no elements, throws
                    // instead of adding a zero factor to the size.
                    hSubset = TM1SubsetHandleByDefn(hWorkPool, "", esTitle, true, ref boolSubsetCreated, false);
                    if (hSubset == IntPtr.Zero)
                    {
                        throw new Exception("Unable to create subset for dynamic view. Dimension name: " + esTitle.Name);
                    }

                    count = TM1ObjectListCountGet(hWorkPool, hSubset, TM1SubsetElements());
                    if (count == 0)
                    {
                        throw new Exception(
                            "Subset returned no results.  Unable to create view with empty subsets.  Dimension name: " + esTitle.Name);
                    }

                    aHTitleSubsets[nTitleIdx++] = hSubset;
                }

                // A zero handle marks the end of the title subsets in the array.
                aHTitleSubsets[nTitleIdx] = IntPtr.Zero;
                int[] aSubsetCounts = new int[viewDefn.RowDims.Count];

                foreach (ESRowDefn esRow in viewDefn.RowDims)
                {
                    bool boolSubsetCreated = false;
                    hSubset = TM1SubsetHandleByDefn(hWorkPool, "", esRow, true, ref boolSubsetCreated, false);
                    if (hSubset == IntPtr.Zero)
                    {
                        throw new Exception("Unable to create subset for dynamic view. Dimension name: " + esRow.Name);
                    }

                    count = TM1ObjectListCountGet(hWorkPool, hSubset, TM1SubsetElements());
                    if (count == 0)
                    {
                        throw new Exception(
                            "Subset returned no results.  Unable to create view with empty subsets. Dimension name: " + esRow.Name);
                    }

                    aSubsetCounts[nSubsetIdx] = count;
                    aHSubsets[nSubsetIdx++] = hSubset;
                }

                // For example, row subsets of 3 and 4 elements give 12 rows; a definition with no
                // row dimensions gives 1.
                int maxRows = 1; // becomes product
                for (int i = 0; i < aSubsetCounts.Length; i++)
                {
                    maxRows *= aSubsetCounts[i];
                }

                return maxRows;
            }
            finally
            {
                if (workPoolCreated)
                {
                    TM1ValPoolDestroy(hWorkPool);
                }
            }
        }        

        #endregion

        #region View processing

        /// <summary>
        /// Clears a view's data by creating a server process whose prolog runs ViewZeroOut on the
        /// view, running it, and then deleting it. On the native path a missing cube or view ends
        /// the call with no error. On OData the lookup is skipped, so the process is always built.
        /// Exceptions follow the same errorInfo rule as TM1ViewDelete.
        /// </summary>
        public void TM1ViewZeroOut(string sCubeName, string sViewName, ref Error errorInfo, bool privateView = false)
        {
            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hCube = IntPtr.Zero;
            IntPtr hView = IntPtr.Zero;
            try
            {
                if (!_use_OData)
                {
                    hWorkPool = TM1ValPoolCreate();
                    hCube = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerCubes(), sCubeName);
                    if (hCube != IntPtr.Zero)
                    {
                        if (privateView)
                        {
                            hView = TM1ObjectPrivateListHandleByNameGet(hWorkPool, hCube, TM1CubeViews(), sViewName);
                        }
                        else
                        {
                            hView = TM1ObjectListHandleByNameGet(hWorkPool, hCube, TM1CubeViews(), sViewName);
                        }
                    }
                }

                // A zero hView here means the cube or the view was not found.
                if (!_use_OData && hView == IntPtr.Zero)
                {
                    return; // no-op
                }

                // create a workerProcess that will only contain a prolog of ViewZeroOut
                // execute the process
                // delete the process

                string processName = "ViewZeroOut - " + sViewName + " - " + DateTime.Now.ToString("yyyyMMddHHmmss");
                // The process has no data source and no parameters; all of its work is in the
                // prolog.
                ESProcessDefn procDefn = new ESProcessDefn();
                procDefn.WizardData = new ESProcessWizardData();
                procDefn.Parameters = new List<ESProcessParameter>();
                procDefn.Datasource = new ESProcessDatasource();
                procDefn.Datasource.Type = ESProcessDatasourceType.None;

                procDefn.Name = processName;
                procDefn.RunAsAdmin = true;

                // Single quotes are doubled so the names can sit inside quoted string literals in
                // the prolog, and null becomes empty. For example, a view named Q1's becomes
                // 'Q1''s'.
                string cubeNameLiteral = (sCubeName ?? string.Empty).Replace("'", "''");
                string viewNameLiteral = (sViewName ?? string.Empty).Replace("'", "''");
                procDefn.Prolog = "ViewZeroOut('" + cubeNameLiteral + "', '" + viewNameLiteral + "');";

                // Creation reports problems through errorInfo, so errorInfo must not be null here,
                // because its Message is read right after.
                TM1ProcessCreateByDefn(processName, procDefn, true, ref errorInfo);

                // The process runs only when creation left no message and no list entries;
                // otherwise errorInfo keeps the creation error and no delete is attempted.
                if (string.IsNullOrEmpty(errorInfo.Message))
                {
                    if (errorInfo.ErrorList == null || errorInfo.ErrorList.Count == 0)
                    {
                        // The result of running the process replaces errorInfo, and the process is
                        // deleted after it runs whatever that result is, but not if the run
                        // throws.
                        errorInfo = ProcessExecute(processName, new List<Parameter>());
                        ///Deletes the TM1 Process.
                        TM1ProcessDelete(processName);
                    }
                }
            }
            catch (Exception ex)
            {
                if (errorInfo != null)
                {
                    errorInfo = new Error("", ex.Message, ex);
                    return;
                }

                throw ex;
            }
            finally
            {
                if (!_use_OData)
                {
                    TM1ValPoolDestroy(hWorkPool);
                }
            }
        }

        #endregion

        #region Groups Methods
        /// <summary>
        /// Pairs a dimension name with a group string; both start as empty strings rather than
        /// null.
        /// </summary>
        private class GroupInfo
        {
            #region Private members
            private string dimName = "";
            private string group = "";
            #endregion members

            #region Public properties
            public string DimName
            {
                get { return dimName; }
                set { dimName = value; }
            }
            public string Group
            {
                get { return group; }
                set { group = value; }
            }
            #endregion properties
        }
        #endregion methods

        #region Members

        /// <summary>
        /// Names a column and the members shown in it.
        /// </summary>
        public class ColumnProcessingOptions
        {
            public string ColumnName;
            public ESMember[] Members;
        }
        /// <summary>
        /// Marked serializable, so every field type must also be serializable for the class to go
        /// through binary serialization.
        /// </summary>
        [Serializable]
        public class DimProcessingOptions
        {
            public string DimName;
            public int[] SubsetIndexes;
            public ESSubset Subset;
            public ESDimensionDefn SubsetDefn;
            public SubsetProcOptions SubsetProcessingOptions;
        }
        /// <summary>
        /// Carries the view's names, its row window and chunk settings, its dimension counts, and
        /// per-dimension options for titles, columns and rows.
        /// </summary>
        [Serializable]
        public class ViewProcessingOptions
        {
            public string ViewName;
            public string CubeName;
            public string SandboxName;

            public bool SetParent;
            public bool EnableSandboxes;
            public bool SpreadConsolidations;
            public bool IsFirstRow;
            public bool IsPreview;
            public int StartRow;
            public int EndRow;
            public int ChunkSize;
            public int NumColumnDims;
            public int NumRowDims;
            public int NumTitleDims;
            public int NumRows;
            public int NumColumns;
            public int RowLimit;
            public DimProcessingOptions[] TitleOptions;
            public DimProcessingOptions[] ColumnOptions;
            public DimProcessingOptions[] RowOptions;
            public ESColumn[] Columns;
            /// <summary>
            /// The callback is left out of serialization, so a deserialized copy has
            /// OnObjectCreated set to null and needs it set again.
            /// </summary>
            [NonSerialized()]
            public Action<ESBase> OnObjectCreated = null;
        }
        #endregion members
    }
}
