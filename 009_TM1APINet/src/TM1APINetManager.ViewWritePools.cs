/*
 * Prepares a batch writeback of grid rows into a cube and handles its results, working through TM1
 * API handle calls. Column labels become element handles for each column dimension. Row dimension
 * members are looked up, renumbered or created. Row and title elements go into tuples whose slots
 * follow the cube's dimension order, and rowDimMap, colDimMap and titleElemMap hold each
 * dimension's 0-based cube position. Several steps pass data only through value pools, which later
 * code reads back by index, so handles must be added in the same order they are read. Failed cell
 * writes become messages, attribute values are written alongside, and failures go into an
 * ErrorList when one is given; many otherwise throw.
 */
using RenneNia;
using ESObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        #region private methods. Methods implemented for internal use.
        /// <summary>
        /// Fills colElems[row][columnDim][column] with element handles for every row that passes
        /// IsValidForWriteback. Rows that fail keep a null entry, so readers must check for null.
        /// The caller must allocate the outer array with one slot per row.
        /// </summary>
        private void LoadColumnElementPool(IntPtr hColumnElementPool, ESView esView, ESViewDefn esViewDefn, List<IntPtr> colDims,
                                                List<int> colDimMap, ref IntPtr[][][] colElems)
        {
            for (int rowIndex = 0; rowIndex < esView.RowSet.Rows.Count; rowIndex++)
            {
                ESRow esRow = esView.RowSet.Rows[rowIndex];

                if (esRow.IsValidForWriteback(esViewDefn))
                {
                    // Every column gets a slot in every column dimension, even when its label
                    // names fewer parts. Slots that are never filled stay IntPtr.Zero, and
                    // ProcessColumnDimensionElements skips them.
                    colElems[rowIndex] = new IntPtr[colDims.Count][];

                    int iDim = 0;
                    while (iDim < colDims.Count)
                        colElems[rowIndex][iDim++] = new IntPtr[esRow.Columns.Count];

                    // When the view definition asks for updated rows only, a row that is not
                    // updated loads no column handles. All its slots stay zero, and the row later
                    // reads as all-numeric columns.
                    bool writebackUpdatedColumnsOnly = true;
                    if (esViewDefn != null && !esViewDefn.IgnoreIsUpdated && esViewDefn.WriteUpdatesOnly)
                        writebackUpdatedColumnsOnly = esRow.IsUpdated;

                    for (int colIndex = 0; colIndex < esRow.Columns.Count; colIndex++)
                    {
                        ESColumn esCol = esRow.Columns[colIndex];

                        // ProcessColumn throws for an unknown element, so a single bad column
                        // label stops the whole load; no partial error list is built here.
                        if (writebackUpdatedColumnsOnly)
                            ProcessColumn(hColumnElementPool, colDims, colDimMap, esCol, ref colElems[rowIndex], colIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Checks that a row dimension belongs to the cube and appends its 0-based cube position to
        /// rowDimMap. The by-name lookup is made in hRowDimPool, which is the pool the caller later
        /// reads dimension handles from by row-dimension index.
        /// </summary>
        private void LoadRowDimensionPool(IntPtr hRowDimPool, IntPtr hCube, string sDimName, ref List<int> rowDimMap)
        {
            IntPtr hDim = IntPtr.Zero;
            IntPtr hCubeDim = IntPtr.Zero;
            // A local pool holds the count, the name string and the per-index handles, so that
            // only the dimension handle lands in the caller's pool.
            IntPtr hValPool = TM1ValPoolCreate();

            try
            {
                int iCubeDimCount = TM1ObjectListCountGet(hValPool, hCube, TM1CubeDimensions());

                IntPtr hString = TM1ValString(hValPool, sDimName);
                // The lookup uses the name as given. The position search below uses the prefixed
                // name, so both spellings must resolve to the same cube dimension.
                hDim = TM1ObjectListHandleByNameGet(hRowDimPool, hCube, TM1CubeDimensions(), hString);
                if (TM1IsError(hDim))
                    throw new Exception("Dimension [" + sDimName + "] not defined in cube [" + TM1ObjectNameGet(hValPool, hCube) + "] or permission denied.");

                // Example: if the cube's dimensions are Year, Version, Account and the prefixed
                // name matches Account, the loop stops at iCubeDim 2 and rowDimMap gets 2. The
                // comparison ignores case and surrounding spaces.
                sDimName = TextUtils.AddPrefix(sDimName, _objectPrefix);

                int iCubeDim = 0;
                for (; iCubeDim < iCubeDimCount; iCubeDim++)
                {
                    // The API index is 1-based, which is why iCubeDim + 1 is passed, while
                    // rowDimMap stores the 0-based position.
                    hCubeDim = TM1ObjectListHandleByIndexGet(hValPool, hCube, TM1CubeDimensions(), iCubeDim + 1);

                    if (TM1ObjectNameGet(hValPool, hCubeDim).ToLower().Trim() == sDimName.ToLower().Trim())
                    {
                        rowDimMap.Add(iCubeDim);
                        break;
                    }
                }
                // iCubeDim only equals the count when the loop ran to the end without a break, so
                // this throws exactly when no position matched.
                if (iCubeDim == iCubeDimCount)
                    throw new Exception("Unable to locate dimension [" + sDimName + "] cube [" + TM1ObjectNameGet(hValPool, hCube) + "] or permission denied.");

            }
            finally
            {
                // Only the local pool is destroyed here; hRowDimPool belongs to the caller and
                // keeps the dimension handle.
                TM1ValPoolDestroy(hValPool);
            }
        }

        /// <summary>
        /// For each row dimension of each row, resolves or creates the member through
        /// ProcessRowDimension and records the member handling and auto-insert methods that were
        /// used. The results are jagged arrays indexed [row][row dimension]. All rows are processed
        /// here, not only writeback rows.
        /// </summary>
        private void LoadRowDimElemPool(IntPtr hWorkPool, IntPtr hRowDimElemPool, ESView esView, ESViewDefn esViewDefn,
                                            out ESMemberHandlingMethod[][] memberHandlingMethods, out ESAutoInsertMethod[][] autoInsertMethods, ref ErrorList errorList)
        {
            // A single lookup is shared by every row in this call, so Renumber counters continue
            // from row to row instead of restarting at 1.
            Hashtable renumberLookup = new Hashtable();

            memberHandlingMethods = new ESMemberHandlingMethod[esView.RowSet.Rows.Count][];
            autoInsertMethods = new ESAutoInsertMethod[esView.RowSet.Rows.Count][];
            for (int iRow = 0; iRow < esView.RowSet.Rows.Count; iRow++)
            {
                ESRow esRow = esView.RowSet.Rows[iRow];
                memberHandlingMethods[iRow] = new ESMemberHandlingMethod[esRow.RowDimensions.Count];
                autoInsertMethods[iRow] = new ESAutoInsertMethod[esRow.RowDimensions.Count];
                for (int iCol = 0; iCol < esRow.RowDimensions.Count; iCol++)
                {
                    ESRowDimension esRowDim = esRow.RowDimensions[iCol];
                    bool memberCreated = false;

                    ESMemberHandlingMethod memberHandlingMethod;
                    ESAutoInsertMethod autoInsertMethod;

                    // On failure the rest of this row's dimensions are skipped, and their method
                    // slots keep the enum default. Both branches break; the only difference is
                    // whether a message is recorded.
                    if (!ProcessRowDimension(hWorkPool, hRowDimElemPool, esRowDim, esViewDefn, renumberLookup, ref memberCreated, out memberHandlingMethod, out autoInsertMethod))
                    {
                        if (errorList != null)
                        {
                            string errorMsg = "Skipping row " + iRow + " because member [" + esRowDim.ID + "] for dimension [" + esRowDim.DimName + "] ";
                            errorMsg += "does not exist or there is no access. Please check the auto-numbering configuration for this row dimension.";
                            errorList.List.Add(new Error("", errorMsg));
                            break;
                        }
                        else
                            break;
                    }

                    // Save handling method
                    memberHandlingMethods[iRow][iCol] = memberHandlingMethod;

                    autoInsertMethods[iRow][iCol] = autoInsertMethod;
                }
            }
        }

        /// <summary>
        /// Loads the element named by each title dimension's ID into hTitleDimElemPool. A dimension
        /// that is not found on the server adds nothing, which shifts the pool index of every later
        /// title element.
        /// </summary>
        private void LoadTitleDimElemPool(IntPtr hTitleDimElemPool, ESView esView, ESViewDefn esViewDefn, ref ErrorList errorList)
        {
            IntPtr hValPool = TM1ValPoolCreate();
            IntPtr hDim;

            try
            {
                foreach (ESDimension esDim in esView.TitleDimensions)
                {
                    // Dimension lookups go to the local pool, so hTitleDimElemPool receives only
                    // element handles.
                    hDim = TM1ObjectListHandleByNameGet(hValPool, hServer, TM1ServerDimensions(), esDim.DimName);
                    if (hDim != IntPtr.Zero)
                        TM1ObjectListHandleByNameGet(hTitleDimElemPool, hDim, TM1DimensionElements(), esDim.ID);
                }

            }
            finally
            {
                TM1ValPoolDestroy(hValPool);
            }
        }

        /// <summary>
        /// Resolves one column label into element handles, one per column dimension. Part k of the
        /// '|'-split label is looked up in colDims[k] and stored at colElems[k][colIndex]. Example:
        /// with column dimensions Year and Measure, "2024|Amount" fills slot 0 with the Year
        /// element and slot 1 with the Measure element.
        /// </summary>
        private bool ProcessColumn(IntPtr hColumnElementPool, List<IntPtr> colDims, List<int> colDimMap, ESColumn esCol, ref IntPtr[][] colElems, int colIndex)
        {
            int subDimIndex = 0;
            // The ID is preferred and Name is used only when ID is null. A null or empty label
            // leaves every slot at zero and still returns true.
            string elemIds = esCol.ID != null ? esCol.ID : esCol.Name;
            if (!string.IsNullOrEmpty(elemIds))
            {
                foreach (string elemId in elemIds.Split('|'))
                {
                    // Both a zero handle and an error value count as not found, and either one
                    // throws, naming the element and the column dimension.
                    IntPtr hColElem = TM1ObjectListHandleByNameGet(hColumnElementPool, colDims[subDimIndex], TM1DimensionElements(), elemId);
                    if (hColElem == IntPtr.Zero || TM1IsError(hColElem))
                        throw new Exception("Unable to locate element [" + elemId + "] in column dimension [" + TM1ObjectNameGet(colDims[subDimIndex]) + "].");

                    colElems[subDimIndex][colIndex] = hColElem;
                    subDimIndex++;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the column element handles and then derives a type for each cell column of every
        /// writeback row. Each column's SourceDataType is set as a side effect. Rows that are not
        /// valid for writeback keep null entries in both elementTypes and colElems.
        /// </summary>
        private bool ProcessColumnDimensionElements(IntPtr hWorkPool, IntPtr hColumnElementPool, ESView esView, ESViewDefn esViewDefn,
                                                    List<IntPtr> colDims, List<int> colDimMap, IntPtr[][] aTuples, out int[][] elementTypes, out IntPtr[][][] colElems)
        {
            colElems = new IntPtr[esView.RowSet.Rows.Count][][];

            // This must run first, because the type loop below reads the handles that it stores.
            LoadColumnElementPool(hColumnElementPool, esView, esViewDefn, colDims, colDimMap, ref colElems);

            elementTypes = new int[esView.RowSet.Rows.Count][];
            for (int rowIndex = 0; rowIndex < esView.RowSet.Rows.Count; rowIndex++)
            {
                ESRow esRow = esView.RowSet.Rows[rowIndex];
                if (esRow.IsValidForWriteback(esViewDefn))
                {
                    elementTypes[rowIndex] = new int[esRow.Columns.Count];
                    for (int colIndex = 0; colIndex < esRow.Columns.Count; colIndex++)
                    {
                        // The element handles are read from colElems for this row and column, one
                        // per column dimension. A string element in any column dimension makes the
                        // column a string column; slots left at zero are not read.
                        int elemType = 0;
                        for (int iDim = 0; iDim < colElems[rowIndex].Length; iDim++)
                        {
                            IntPtr hElem = colElems[rowIndex][iDim][colIndex];
                            if (hElem == IntPtr.Zero)
                                continue;
                            // After a handle yields 21, the remaining dimensions are not queried,
                            // so a single such element decides the column. Otherwise the last
                            // non-zero handle's type wins.
                            if (elemType != 21)
                                elemType = this.TM1ElementType(hWorkPool, hElem);
                        }
                        elementTypes[rowIndex][colIndex] = elemType;

                        // Only 21 maps to String; every other value, including 0 for a column with
                        // no handles, maps to Numeric.
                        esRow.Columns[colIndex].SourceDataType = elemType == 21 ? ESDataType.String : ESDataType.Numeric;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Looks up sElemID in hDim, adds the handle to hDimElemPool and stores it at
        /// aTuple[iDimPos]. With an empty ID the slot is left as it is, which is zero for a new
        /// array. The hWorkPool, hCube, isRowUpdated and errorInfo parameters are not read here.
        /// </summary>
        private void ProcessDimensionElement(IntPtr hWorkPool, IntPtr hDimElemPool, IntPtr hCube, IntPtr hDim,
                                             IntPtr[] aTuple, string sElemID, bool isRowUpdated, int iDimPos, ref Error errorInfo)
        {
            // Skip trying to get element offset if there is no element ID.
            // This means nothing is selected on the filter (e.g. ALL chosen in the filter)
            if (!string.IsNullOrEmpty(sElemID))
            {
                // Get element offset
                IntPtr hElem = TM1ObjectListHandleByNameGet(hDimElemPool, hDim, TM1DimensionElements(), sElemID);
                // The handle is stored without checking for an error value. Callers find error
                // values later by reading the pool.
                aTuple[iDimPos] = hElem;
                return;
            }

        }

        /// <summary>
        /// Decides what happens to a row member that was not found. DoNotCreate throws,
        /// DefaultBehavior returns false and changes nothing, and any other method inserts the
        /// element and stores the generated name as the row dimension's ID.
        /// </summary>
        private bool ProcessNonExistingRowElement(IntPtr hWorkPool, ESMemberHandlingMethod memberHandlingMethod, ESAutoInsertMethod autoInsertMethod, ESRowDimension rowDim)
        {
            string autoNumberFormat = rowDim.AutoNumberFormat;
            string autoNumberedMemberName = "";
            string dimName = rowDim.DimName;
            string parentId = rowDim.ParentID;
            string elementId = rowDim.ID;
            string elementName = rowDim.Name;
            bool memberCreated = false;

            if (memberHandlingMethod == ESMemberHandlingMethod.DoNotCreate)
                throw new Exception("Member [" + elementId + "] was not found in dimension [" + dimName + "].");
            else if (memberHandlingMethod != ESMemberHandlingMethod.DefaultBehavior)
            {
                // try to create the element
                InsertRowElement(hWorkPool, elementId, elementName, parentId, dimName, memberHandlingMethod, autoInsertMethod, autoNumberFormat, ref autoNumberedMemberName);
                // The name produced by InsertRowElement replaces the ID, so later lookups for this
                // row use the new member.
                rowDim.ID = autoNumberedMemberName;
                memberCreated = true;

            }
            return memberCreated;
        }

        /// <summary>
        /// Works out the member handling and auto-insert methods for one row dimension, may
        /// renumber or blank its element ID, then loads the element into hRowDimElemPool or creates
        /// it. Returns false only when the ID ends up empty and the method is neither
        /// DefaultBehavior nor Replace.
        /// </summary>
        private bool ProcessRowDimension(IntPtr hWorkPool, IntPtr hRowDimElemPool, ESRowDimension esRowDim, ESViewDefn viewDefn, Hashtable renumberLookup,
                                         ref bool memberCreated, out ESMemberHandlingMethod memberHandlingMethod, out ESAutoInsertMethod autoInsertMethod)
        {
            memberCreated = false;
            IntPtr hDim = IntPtr.Zero;

            string dimName = esRowDim.DimName;
            string parentId = esRowDim.ParentID;
            string elementId = esRowDim.ID;
            string elementName = esRowDim.Name;
            string autoNumberFormat = "";
            string autoNumberedMemberName = "";
            bool enableClientAutoNumberingControl = false;

            // Set up defaults in case a viewdefn is not provided.
            memberHandlingMethod = ESMemberHandlingMethod.DefaultBehavior;
            // These defaults apply when there is no view definition or the definition has no row
            // entry whose Name equals dimName.
            autoInsertMethod = ESAutoInsertMethod.Consecutive;
            ESRowDefn esDimDefn = null;
            if (viewDefn != null)
            {
                esDimDefn = viewDefn.RowDims.FirstOrDefault(x => x.Name == dimName);
                if (esDimDefn != null)
                {
                    // Client control is read only when a matching row definition exists, so
                    // without one the row's own settings are never used.
                    enableClientAutoNumberingControl = viewDefn.EnableClientAutoNumberControl;
                    memberHandlingMethod = esDimDefn.MemberHandlingMethod;
                    autoInsertMethod = esDimDefn.AutoInsertMethod;
                    autoNumberFormat = esDimDefn.AutoNumberFormat;
                }
            }

            // The client and config support setting the parent via a "ParentID" attribute on the row dimension,
            // which is used when no parent was passed in.
            if (String.IsNullOrEmpty(parentId) && esRowDim.Attributes != null)
            {
                ESAttribute esAttr = esRowDim.Attributes.FirstOrDefault(x => x.Name == "ParentID");
                if (esAttr != null && esAttr.Value != null)
                    parentId = esAttr.Value.ToString();
            }

            // Client values replace the configured ones only when client control is on and the
            // configured method is Default. Default is a different member from DefaultBehavior.
            if (enableClientAutoNumberingControl && (memberHandlingMethod == ESMemberHandlingMethod.Default))
            {
                memberHandlingMethod = esRowDim.MemberHandlingMethod;
                autoInsertMethod = esRowDim.AutoInsertMethod;
                autoNumberFormat = esRowDim.AutoNumberFormat;
            }
            // The format in force is kept on the row dimension for a member created later on.
            esRowDim.AutoNumberFormat = autoNumberFormat;

            // If ParentId was passed in as a semicolon-delimited list of parents given the attributes of the row dimension, the
            // user must have edited them directly in the client grid. In this case take the first parent in the list.
            if (!String.IsNullOrEmpty(parentId) && parentId.Contains(';'))
                parentId = parentId.Split(new char[] { ';' })[0];

            // Get the element based on filter and row templete properties.
            if (memberHandlingMethod == ESMemberHandlingMethod.Renumber)
            {
                // A new table made here exists only for this call, so each row renumbers from 1
                // when the caller passes null.
                if (renumberLookup == null)
                    renumberLookup = new Hashtable();

                int start = 1;
                string key = "";
                // Consecutive numbering with a parent keeps a separate counter per parent.
                // Example: dim "Acct" under parent "P1" uses key "Acct_P1", while a row with no
                // parent uses "Acct".
                if (autoInsertMethod == ESAutoInsertMethod.Consecutive && !String.IsNullOrEmpty(parentId))
                    key = dimName + "_" + parentId;
                else
                    key = dimName;
                if (renumberLookup.ContainsKey(key))
                    start = (int)renumberLookup[key];

                // Example: the first row with key "Acct_P1" formats number 1 and stores 2, and the
                // next row with that key formats 2 and stores 3.
                elementId = FormatUtils.ApplyAutoNumberFormat(start, autoNumberFormat, elementId, parentId);

                renumberLookup[key] = ++start;
            }
            else if (memberHandlingMethod == ESMemberHandlingMethod.Replace)
            {
                // Blanking the ID makes the code below take the create branch.
                elementId = ""; // always overwrite element with empty
            }

            // A non-empty ID is only loaded into the pool and is not checked here. If the
            // dimension is not on the server, nothing is added and the method still returns true.
            if (!String.IsNullOrEmpty(elementId))
            {
                // If the dimension exists, load the element into the pool
                IntPtr hDimServer = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), dimName);
                if (hDimServer != IntPtr.Zero)
                {
                    TM1ObjectListHandleByNameGet(hRowDimElemPool, hDimServer, TM1DimensionElements(), elementId);
                }
            }
            else
            {
                // if there is no replacement element then delete or create member
                if (memberHandlingMethod == ESMemberHandlingMethod.DefaultBehavior)
                    return true;
                else
                {
                    // Only Replace reaches creation, and it passes the blanked ID, so the name
                    // comes back through autoNumberedMemberName.
                    if (memberHandlingMethod == ESMemberHandlingMethod.Replace)
                    {
                        // create new element
                        InsertRowElement(hRowDimElemPool, elementId, elementName, parentId, dimName, memberHandlingMethod, autoInsertMethod, autoNumberFormat, ref autoNumberedMemberName);
                        esRowDim.ID = autoNumberedMemberName;
                        memberCreated = true;
                        return true;
                    }
                    // Any other method with an empty ID, such as a Renumber format that produced
                    // nothing, reports failure to the caller.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds one cube-ordered tuple per writeback row from its row dimension elements, and
        /// flags rows that touch a consolidated element. rowDimMap comes from the row template, or
        /// from the first row when there is no template, so every row must list its dimensions in
        /// that order. aTuples and tupleConsolidationFlags have one slot per row, and rows that are
        /// not valid for writeback keep null or false.
        /// </summary>
        private bool ProcessRowDimensionElements(IntPtr hWorkPool, IntPtr hRowDimElemPool, ESView esView, ESViewDefn esViewDefn, IntPtr hCube,
                                                    out IntPtr[][] aTuples, ErrorList errorList, int iCubeDimCount, out bool[] tupleConsolidationFlags,
                                                        out List<int> rowDimMap, bool ignoreConsolidations = false)
        {
            // This local pool receives one dimension handle per template row dimension, in order,
            // from LoadRowDimensionPool.
            IntPtr hValPool = TM1ValPoolCreate();
            int hashIndex = 0;

            try
            {
                rowDimMap = new List<int>();
                ESRow esRow = esView.RowTemplate;
                if (esRow == null && esView.RowSet.Rows.Count > 0)
                    esRow = esView.RowSet.Rows.First();

                if (esRow != null)
                {
                    foreach (ESRowDimension esDim in esRow.RowDimensions)
                        LoadRowDimensionPool(hValPool, hCube, esDim.DimName, ref rowDimMap);
                }

                tupleConsolidationFlags = new bool[esView.RowSet.Rows.Count];
                aTuples = new IntPtr[esView.RowSet.Rows.Count][];

                for (int rowIndex = 0; rowIndex < esView.RowSet.Rows.Count; rowIndex++)
                {
                    ESRow esRow2 = esView.RowSet.Rows[rowIndex];
                    if (esRow2.IsValidForWriteback(esViewDefn))
                    {
                        // The tuple has one slot per cube dimension. Row elements fill their
                        // mapped positions, and the caller fills the remaining slots.
                        aTuples[rowIndex] = new IntPtr[iCubeDimCount];

                        for (int iRowDimIndex = 0; iRowDimIndex < esRow2.RowDimensions.Count; iRowDimIndex++)
                        {
                            // Example: if rowDimMap is [2, 0], row dimension 0 goes into cube slot
                            // 2 and row dimension 1 into slot 0.
                            int iCubeDim = rowDimMap[iRowDimIndex];
                            ESRowDimension esDim = esRow2.RowDimensions[iRowDimIndex];
                            Error error = new Error();

                            // This read relies on entry iRowDimIndex of the local pool being the
                            // dimension that LoadRowDimensionPool added for that row dimension.
                            IntPtr hDim = TM1ValPoolGet(hValPool, iRowDimIndex);

                            ProcessDimensionElement(hWorkPool, hRowDimElemPool, hCube, hDim, aTuples[rowIndex], esDim.ID, esRow2.IsUpdated,
                                                    iCubeDim, ref error);
                            // A single message takes precedence over a nested list. An Error with
                            // neither adds nothing.
                            if (error != null && !string.IsNullOrEmpty(error.Message))
                                errorList.List.Add(new Error("", error.Message));
                            else if (error != null && error.ErrorList != null && error.ErrorList.Count > 0)
                                errorList.List.AddRange(error.ErrorList);
                        }
                    }
                }

                for (int rowIndex = 0; rowIndex < esView.RowSet.Rows.Count; rowIndex++)
                {
                    ESRow esRow3 = esView.RowSet.Rows[rowIndex];
                    if (esRow3.IsValidForWriteback(esViewDefn))
                    {
                        bool dataSpreadElemConsolidated = false;
                        // With ignoreConsolidations set, no pool entries are read and every flag
                        // stays false.
                        if (!ignoreConsolidations)
                        {
                            for (int colIndex = 0; colIndex < esRow3.RowDimensions.Count; colIndex++)
                            {
                                // Reads hRowDimElemPool from index 0, one entry per row dimension
                                // of each writeback row. This depends on the pool holding element
                                // handles in exactly that order.
                                IntPtr hElem = TM1ValPoolGet(hRowDimElemPool, hashIndex++);
                                if (this.TM1ElementType(hWorkPool, hElem) == TM1TypeElementConsolidated())
                                {
                                    if (!dataSpreadElemConsolidated)
                                        dataSpreadElemConsolidated = true;

                                    // Writeback is blocked only when SpreadConsolidations is
                                    // explicitly false; null or true allows spreading. Each
                                    // consolidated element in a blocked row adds its own message.
                                    if (esView.SpreadConsolidations != null && esView.SpreadConsolidations.HasValue)
                                    {
                                        if (!esView.SpreadConsolidations.Value)
                                        {
                                            string errMsg = "Spreading consolidations is turned off. " +
                                                            "Data writeback aborted for row " + rowIndex + ".";

                                            if (errorList != null)
                                                errorList.List.Add(new Error("", errMsg));
                                            else
                                                throw new Exception(errMsg);
                                        }
                                    }
                                }
                            }
                        }
                        // The flag is set even when an error was recorded for the row.
                        tupleConsolidationFlags[rowIndex] = dataSpreadElemConsolidated;
                    }
                }
            }
            finally
            {
                // Destroying the local pool removes the dimension handles used above; the element
                // handles live in the caller's hRowDimElemPool.
                TM1ValPoolDestroy(hValPool);
            }

            return true;
        }

        /// <summary>
        /// Turns the row set's '|'-separated ColDims into dimension handles, stored in colDims, and
        /// 0-based cube positions, stored in colDimMap. A null row set or null ColDims gives two
        /// empty lists. The method always returns true.
        /// </summary>
        private bool ProcessRowsetColumns(IntPtr hWorkPool, ESRowSet rowSet, IntPtr hCube, out List<IntPtr> colDims, out List<int> colDimMap)
        {
            colDims = new List<IntPtr>();
            colDimMap = new List<int>();

            IntPtr hDim = IntPtr.Zero;
            IntPtr hCubeDim = IntPtr.Zero;
            int iCubeDimCount = 0;

            if (rowSet != null && rowSet.ColDims != null)
            {
                foreach (string sColDim in rowSet.ColDims.Split('|'))
                {
                    // The name is looked up without the prefix. The position match below uses the
                    // prefixed name.
                    hDim = TM1ObjectListHandleByNameGet(hWorkPool, hCube, TM1CubeDimensions(), sColDim);
                    if (TM1IsError(hDim))
                        throw new Exception("Dimension [" + TM1ObjectNameGet(hWorkPool, hDim) + "] not defined in cube " +
                            "[" + TM1ObjectNameGet(hWorkPool, hCube) + "] or permission denied.");

                    iCubeDimCount = TM1ObjectListCountGet(hWorkPool, hCube, TM1CubeDimensions());

                    // There is no break, so every cube position whose name matches is added. A
                    // dimension with no match adds no position, which puts colDimMap out of step
                    // with colDims.
                    for (int iCubeDimIndex = 0; iCubeDimIndex < iCubeDimCount; iCubeDimIndex++)
                    {
                        hCubeDim = TM1ObjectListHandleByIndexGet(hWorkPool, hCube, TM1CubeDimensions(), iCubeDimIndex + 1);

                        string sColDimPfx = TextUtils.AddPrefix(sColDim, _objectPrefix);
                        if (TM1ObjectNameGet(hWorkPool, hCubeDim).ToLower() == sColDimPfx.ToLower())
                            colDimMap.Add(iCubeDimIndex);
                    }

                    colDims.Add(hDim);
                }
            }

            return true;
        }

        /// <summary>
        /// Maps each title dimension to its cube position, stores its element in titleElems[title
        /// index], writes its attributes, and reports consolidated title elements. Returns false
        /// only when spreading is explicitly turned off and a title element is consolidated.
        /// haveConsolidations is only ever set to true, never cleared.
        /// </summary>
        private bool ProcessTitleDimensions(IntPtr hWorkPool, IntPtr hTitleDimElemPool, ESView esView, IntPtr hCube, ErrorList errorList,
            out IntPtr[] titleElems, out List<int> titleElemMap, int iCubeDimCount, ref bool haveConsolidations)
        {
            bool success = true;
            IntPtr hCubeDim = IntPtr.Zero;
            int iCubeDim;

            titleElems = new IntPtr[esView.TitleDimensions.Count];
            titleElemMap = new List<int>();
            for (int iTitleDimIndex = 0; iTitleDimIndex < esView.TitleDimensions.Count; iTitleDimIndex++)
            {
                ESDimension esDim = esView.TitleDimensions[iTitleDimIndex];
                Error error = new Error();
                // A title dimension that is not found on the server gets no map entry and no
                // element, so titleElemMap can be shorter than the title list.
                IntPtr hDim = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), esDim.DimName);
                if (hDim != IntPtr.Zero)
                {
                    for (iCubeDim = 0; iCubeDim < iCubeDimCount; iCubeDim++)
                    {
                        hCubeDim = TM1ObjectListHandleByIndexGet(hWorkPool, hCube, TM1CubeDimensions(), iCubeDim + 1);
                        string tmpName = TextUtils.AddPrefix(esDim.DimName, _objectPrefix);
                        string cubeDimName = TM1ObjectNameGet(hWorkPool, hCubeDim);
                        // Names are compared after CleanName and lowercasing, which differs from
                        // the trimmed comparison used for row dimensions.
                        if (TextUtils.CleanName(tmpName).ToLower() == TextUtils.CleanName(cubeDimName).ToLower())
                        {
                            titleElemMap.Add(iCubeDim);
                            break;
                        }
                    }
                    // The slot is the title index, not the cube position, so titleElems follows
                    // the title order and titleElemMap gives the cube slot.
                    ProcessDimensionElement(hWorkPool, hTitleDimElemPool, hCube, hDim, titleElems, esDim.ID, false, iTitleDimIndex, ref error);
                }

                if (error != null && !string.IsNullOrEmpty(error.Message))
                    errorList.List.Add(new Error("", error.Message));
                else if (error != null && error.ErrorList != null && error.ErrorList.Count > 0)
                    errorList.List.AddRange(error.ErrorList);
            }

            IntPtr hElem = IntPtr.Zero;

            // Need to convert the error into something meaningful
            for (int iDim = 0; iDim < esView.TitleDimensions.Count; iDim++)
            {
                // Entry iDim of hTitleDimElemPool is taken to be the element of title dimension
                // iDim.
                hElem = TM1ValPoolGet(hTitleDimElemPool, iDim);
                // The first missing or unreadable title element throws, naming its ID, dimension
                // and cube, before any attribute for that title is written.
                if (TM1IsError(hElem))
                    throw new Exception("Element [" + esView.TitleDimensions[iDim].ID + "] does not exist (or permission denied) " +
                        "in dimension [" + esView.TitleDimensions[iDim].DimName + "] in cube [" + TM1ObjectNameGet(hWorkPool, hCube) + "].");

                ESDimension esDim = esView.TitleDimensions[iDim];
                List<ESAttribute> esAttrs = esDim.Attributes;
                if (esAttrs != null)
                {
                    foreach (ESAttribute esAttr in esAttrs)
                    {
                        Error error = new Error();
                        // Attribute failures are collected and do not stop the remaining writes.
                        TM1AttributeWrite(Convert.ToString(esAttr.Value), hWorkPool, hElem, esDim.ID, esAttr.Name, "", ref error);
                        if (!error.Success)
                            errorList.List.Add(error);
                    }
                }
            }

            for (int iDim = 0; iDim < esView.TitleDimensions.Count; iDim++)
            {
                hElem = TM1ValPoolGet(hTitleDimElemPool, iDim);
                // The consolidation check runs only after all attributes are written, so
                // attributes are written even when writeback is then refused.
                if (this.TM1ElementType(hWorkPool, hElem) == TM1TypeElementConsolidated())
                {
                    haveConsolidations = true;

                    if (esView.SpreadConsolidations != null && esView.SpreadConsolidations.HasValue)
                    {
                        if (!esView.SpreadConsolidations.Value)
                        {
                            string errMsg = "Spreading consolidations is turned off. Data writeback aborted.";

                            if (errorList != null)
                                errorList.List.Add(new Error("", errMsg));
                            else
                                throw new Exception(errMsg);

                            // The break stops at the first blocked element, so there is at most
                            // one such message per call.
                            success = false;
                            break;
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Turns the write status of each cell into a readable message. Status index = row × column
        /// count + column; for example, with 3 columns, row 2, column 1 reads entry 7. This assumes
        /// every row has the same column count as the layout used when the statuses were written.
        /// </summary>
        private bool ProcessWriteStatuses(IntPtr hWorkPool, IntPtr hWriteStatusPool, ESView esView, IntPtr[][] aTuples,
                                          IntPtr hCube, string[][] values, ErrorList errorList)
        {
            for (int rowId = 0; rowId < esView.RowSet.Rows.Count; rowId++)
            {
                ESRow esRow = esView.RowSet.Rows[rowId];

                for (int colId = 0; colId < esRow.Columns.Count; colId++)
                {
                    ESColumn esCol = esRow.Columns[colId];
                    IntPtr hStatus = TM1ValPoolGet(hWriteStatusPool, rowId * esRow.Columns.Count + colId);
                    if (TM1IsError(hStatus))
                    {
                        string status = "";
                        // An error code not listed here leaves the status text empty, but the
                        // message is still produced.
                        if (TM1ValErrorCode(hStatus) == TM1ErrorCubeKeyInvalid())
                            status = "Cube key invalid";
                        else if (TM1ValErrorCode(hStatus) == TM1ErrorCubeNumberOfKeysInvalid())
                            status = "Number of keys invalid";
                        else if (TM1ValErrorCode(hStatus) == TM1ErrorCubeCellValueTypeMismatch())
                            status = "Cell value type mismatch";
                        else if (TM1ValErrorCode(hStatus) == TM1ErrorObjectSecurityNoReadRights())
                            status = "No read rights";
                        else if (TM1ValErrorCode(hStatus) == TM1ErrorObjectSecurityNoWriteRights())
                            status = "No write rights or rule applies";
                        else if (TM1ValErrorCode(hStatus) == TM1ErrorDataSpreadFailed())
                            status = "Data spread failed";
                        else if (TM1ValErrorCode(hStatus) == TM1ErrorCubeCellWriteStatusCubeNoWriteAccess())
                            status = "No write access to cube";
                        else if (TM1ValErrorCode(hStatus) == TM1ErrorCubeCellWriteStatusCubeReserved())
                            status = "Cube reserved";
                        else if (TM1ValErrorCode(hStatus) == TM1ErrorCubeCellWriteStatusCubeLocked())
                            status = "Cube locked";
                        else if (TM1ValErrorCode(hStatus) == TM1ErrorCubeCellWriteStatusRuleApplies())
                            status = "Rule applies to cell";
                        else if (TM1ValErrorCode(hStatus) == TM1ErrorCubeCellWriteStatusElementIsConsolidated())
                            status = "Element is consolidated";
                        else if (TM1ValErrorCode(hStatus) == TM1ErrorCubeCellWriteStatusElementNoWriteAccess())
                            status = "No write access to element";
                        else if (TM1ValErrorCode(hStatus) == TM1ErrorCubeCellWriteStatusElementReserved())
                            status = "Element reserved";
                        else if (TM1ValErrorCode(hStatus) == TM1ErrorCubeCellWriteStatusElementLocked())
                            status = "Element locked";

                        // Error Message
                        StringBuilder errBuff = new StringBuilder();
                        // The message reads "Row r: status. Cube(e1, e2, …) = value;", using
                        // element names from the row's tuple in cube order.
                        errBuff.Append("Row ");
                        errBuff.Append(rowId.ToString());
                        errBuff.Append(": ");
                        errBuff.Append(status);
                        errBuff.Append(". ");
                        errBuff.Append(TM1ObjectNameGet(hWorkPool, hCube));
                        errBuff.Append("(");
                        IntPtr[] tuple = aTuples[rowId];
                        for (int i = 0; i < tuple.Length; i++)
                        {
                            errBuff.Append(TM1ObjectNameGet(hWorkPool, tuple[i]));
                            if (i == tuple.Length - 1)
                                errBuff.Append(")");
                            else
                                errBuff.Append(", ");
                        }
                        errBuff.Append(" = ");
                        // values must match the status layout, indexed [row][column].
                        errBuff.Append(values[rowId][colId]);
                        errBuff.Append(";");

                        // Without an error list, the first failed cell throws and the rest are not
                        // reported.
                        if (errorList != null)
                            errorList.List.Add(new Error("", errBuff.ToString()));
                        else
                            throw new Exception(errBuff.ToString());
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes each column attribute whose name, dimension list and value are all present. A
        /// value for several dimensions is split on '|', and part k goes to dimension k. Example:
        /// "A|B" with two dimensions writes A to the first and B to the second. If the part count
        /// differs from the dimension count, nothing is written for that attribute.
        /// </summary>
        private void WriteColumnAttributes(IntPtr hWorkPool, ESView esView)
        {
            //Write the column attributes
            if (esView.ColumnAttributes != null)
            {
                foreach (ESColumnAttribute esColAttrib in esView.ColumnAttributes)
                {
                    if (!string.IsNullOrEmpty(esColAttrib.Name) && esColAttrib.Dimensions != null && esColAttrib.Dimensions.Count > 0 && esColAttrib.Value != null)
                    {
                        if (esColAttrib.Dimensions.Count > 1)
                        {
                            string[] vals = esColAttrib.Value.Split('|');
                            if (vals.Length == esColAttrib.Dimensions.Count)
                            {
                                int iDex = 0;
                                foreach (ESColumnAttributeDimension esAttr in esColAttrib.Dimensions)
                                {
                                    TM1AttributeWrite(vals[iDex++], esAttr.DimName, esAttr.ID, esColAttrib.Name);
                                }
                            }
                        }
                        else
                        {
                            // With one dimension the whole value is written, '|' characters
                            // included.
                            ESColumnAttributeDimension esAttr = esColAttrib.Dimensions[0];
                            TM1AttributeWrite(esColAttrib.Value, esAttr.DimName, esAttr.ID, esColAttrib.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes row dimension attribute values in two passes that walk rows, dimensions and
        /// attributes in the same order. The first pass collects attribute handles and current
        /// values into parallel lists. The second writes each new value, matched to those lists by
        /// a shared running index. The skip rules in both passes must stay identical, or values
        /// would be written to the wrong attributes. hAttrPool and hAttrValuePool belong to the
        /// caller.
        /// </summary>
        private void WriteRowDimensionAttributes(IntPtr hWorkPool, IntPtr hAttrPool, IntPtr hAttrValuePool, ESView esView, ESViewDefn esViewDefn,
                                                    IntPtr[][] aTuples, List<int> rowDimMap)
        {
            List<IntPtr> originalValues = new List<IntPtr>();
            List<IntPtr> hAttrs = new List<IntPtr>();

            IntPtr hOldValPool = IntPtr.Zero;

            try
            {
                // Current values are kept in this local pool until all new values are written, and
                // it is destroyed in the finally block.
                hOldValPool = TM1ValPoolCreate();

                // First capture all the original values of the attributes
                for (int rowIndex = 0; rowIndex < esView.RowSet.Rows.Count; rowIndex++)
                {
                    ESRow esRow = esView.RowSet.Rows[rowIndex];

                    if (esRow.IsValidForWriteback(esViewDefn))
                    {
                        int iDim = 0;
                        foreach (ESRowDimension esDim in esRow.RowDimensions)
                        {
                            if (esDim.Attributes != null)
                            {
                                // The element is taken from the tuple slot given by this row
                                // dimension's cube position. iDim counts every row dimension,
                                // including those without attributes, so it stays aligned with
                                // rowDimMap.
                                IntPtr hElem = aTuples[rowIndex][rowDimMap[iDim]];

                                #region Get Label and possibly call writedata or labelwrite
                                foreach (ESAttribute hAttr in esDim.Attributes)
                                {
                                    // Skip reserved words. They are not attributes on the server.
                                    if (hAttr.Name.ToLower() == "membertype" || hAttr.Name.ToLower() == "memberlevel"
                                        || hAttr.Name.ToLower() == "parentid" || hAttr.Name.ToLower() == "memberdepth")
                                        continue;

                                    // Skip if the attribute is empty (this really shouldn't happen, but in case...)
                                    if (hAttr.Value == null)
                                        continue;

                                    IntPtr hTmAttr = TM1ObjectListHandleByNameGet(hAttrPool, hElem, TM1ObjectAttributes(), hAttr.Name);
                                    hAttrs.Add(hTmAttr);
                                    // Only the type of this value is used later, to decide how the
                                    // new value is built.
                                    originalValues.Add(TM1ObjectAttributeValueGet(hOldValPool, hElem, hTmAttr, true));
                                }
                                #endregion
                            }

                            iDim++;
                        }
                    }
                }

                // Write all the new attributes.
                int attrIndex = 0;
                for (int rowIndex = 0; rowIndex < esView.RowSet.Rows.Count; rowIndex++)
                {
                    ESRow esRow = esView.RowSet.Rows[rowIndex];

                    if (esRow.IsValidForWriteback(esViewDefn))
                    {
                        int iDim = 0;
                        foreach (ESRowDimension esDim in esRow.RowDimensions)
                        {
                            if (esDim.Attributes != null)
                            {
                                IntPtr hElem = aTuples[rowIndex][rowDimMap[iDim]];

                                #region Get Label and possibly call writedata or labelwrite
                                int iAttr = 0;
                                foreach (ESAttribute hAttr in esDim.Attributes)
                                {
                                    // Skip reserved words. They are not attributes on the server.
                                    if (hAttr.Name.ToLower() == "membertype" || hAttr.Name.ToLower() == "memberlevel"
                                        || hAttr.Name.ToLower() == "parentid" || hAttr.Name.ToLower() == "memberdepth")
                                        continue;

                                    // Skip if the attribute is empty (this really shouldn't happen, but in case...)
                                    if (hAttr.Value == null)
                                        continue;

                                    // attrIndex follows the same order as the first pass, so these
                                    // are the handle and old value for this attribute.
                                    IntPtr hTmAttr = hAttrs[attrIndex];
                                    IntPtr hOldTmAttrVal = originalValues[attrIndex];
                                    attrIndex++;
                                    int iOldAttrType = TM1ValType(hOldTmAttrVal);

                                    IntPtr hNewAttrVal = IntPtr.Zero;
                                    // An attribute whose current value is real gets a real value;
                                    // any other type gets a string. Both are built from
                                    // Convert.ToString of the new value.
                                    if (iOldAttrType == (int)TM1ValTypeReal())
                                        hNewAttrVal = TM1ValReal(hAttrValuePool, Convert.ToString(hAttr.Value));
                                    else
                                        hNewAttrVal = TM1ValString(hAttrValuePool, Convert.ToString(hAttr.Value));

                                    TM1ObjectAttributeValueSet(hAttrValuePool, hElem, hTmAttr, hNewAttrVal);
                                    iAttr++;
                                }
                                #endregion
                            }

                            iDim++;
                        }
                    }
                }
            }
            finally
            {
                // hOldValPool may still be IntPtr.Zero here if the pool could not be created.
                TM1ValPoolDestroy(hOldValPool);
            }
        }
        #endregion

    }
}
