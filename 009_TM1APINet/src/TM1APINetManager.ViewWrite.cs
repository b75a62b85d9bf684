/*
 * Writes a view of rows and columns back into a cube on the TM1 server through the TM1 API, and
 * supplies helpers that build a blank row template from a view and add missing dimension elements.
 * TM1ViewWrite either hands the whole view to an OData writer or, on the API path, resolves
 * titles, rows and columns into element handles, writes the cell values, checks each row's write
 * status, writes attributes and runs optional TM1 processes as triggers before and after the
 * write. ProcessRows resolves each row element, inserts missing ones and can pass a subset of
 * newly added elements to an element-add trigger, while InsertRowElement does the insert and keeps
 * an auto-number counter in attributes. Each value pool these methods create is destroyed in a
 * finally block. Temporary views and subsets named from the time of day are deleted after the
 * triggers that use them have run.
 */
using EvviTix;
using EvviTix.ES;
using ESObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using RenneNia;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        #region Row Template

        /// <summary>
        /// Creates an empty row holding the row dimensions and one column for each column tuple of the view.
        /// </summary>
        /// <param name="hView"></param>
        /// <param name="hValPool">pool holding one value per column, used to determine the column data type</param>
        /// <param name="viewDefn"></param>
        /// <param name="Titles"></param>
        /// <param name="Rows"></param>
        /// <param name="Cols"></param>
        /// <param name="rowTemplate">the resulting empty row</param>
        private void CreateBlankRow(IntPtr hView, IntPtr hValPool, ESViewDefn viewDefn, TupleInfo Titles, TupleInfo Rows, TupleInfo Cols, out ESRow rowTemplate)
        {
            // rowTemplate is assigned before any call that can fail, so the out parameter always
            // holds a row object, with whatever dimensions and columns were added before a
            // failure.
            rowTemplate = new ESRow();
            // colElemIndex walks the column element pools across all columns together: each column
            // takes colDimCount consecutive entries, so column c starts at entry (c - 1) *
            // colDimCount.
            int colElemIndex = 0;
            int rowElemIndex = 0;
            // valueIndex takes one value from hValPool per column, in column order; the type of
            // that value decides the column's source data type.
            int valueIndex = 0;
            string format = null;

            // Scratch pool used only by CreateRowElement; it is destroyed in the finally block
            // whatever happens.
            IntPtr hPool = TM1ValPoolCreate();
            try
            {
                int rowDimCount = TM1ValPoolCount(Rows.hDimNamePool);
                int colDimCount = TM1ValPoolCount(Cols.hDimNamePool);
                // The element ID pool holds one entry per column per column dimension, which is
                // what the division further down relies on.
                int colElemCount = TM1ValPoolCount(Cols.hElemIDPool);

                // With a view definition the row dimensions are built from its RowDims; without
                // one only the dimension names from the Rows pool are copied, with no elements.
                if (viewDefn != null)
                {
                    foreach (ESRowDefn rowDefn in viewDefn.RowDims)
                    {
                        // Rows and rowElemIndex go by reference, so the way CreateRowElement moves
                        // rowElemIndex decides which row format entry is read when a column has no
                        // format.
                        ESRowDimension rDim = CreateRowElement(hPool, viewDefn, rowDefn, ref Rows, ref rowElemIndex, true);
                        rowTemplate.RowDimensions.Add(rDim);
                    }
                }
                else
                {
                    // The pool is zero-based while this loop counts from 1, hence i - 1. Each pass
                    // also bumps rowElemIndex, so it ends equal to rowDimCount and the format
                    // lookup reads the last row dimension's entry.
                    for (int i = 1; i <= rowDimCount; i++)
                    {
                        string dimName = TM1ValStringGet(TM1ValPoolGet(Rows.hDimNamePool, i - 1));
                        rowElemIndex++;
                        ESRowDimension rDim = new ESRowDimension();
                        rDim.DimName = dimName;
                        rowTemplate.RowDimensions.Add(rDim);
                    }
                }

                int colCount = 0;
                if (colDimCount > 0)
                {
                    // Integer division: for example 2 column dimensions and 6 entries in the ID
                    // pool give 3 columns. With no column dimensions colCount stays 0 and the
                    // template has no columns.
                    colCount = colElemCount / colDimCount;
                }

                for (int c = 1; c <= colCount; c++)
                {
                    string colID = "";
                    string colName = "";
                    string nameSeparator = "";
                    string idSeparator = "";
                    // format is reset for each column but not for each column dimension, so a
                    // format found for an earlier dimension of the same column survives a later
                    // dimension whose format handle is zero.
                    format = null;

                    for (int d = 1; d <= colDimCount; d++)
                    {
                        // Both separators are empty for the first dimension and set at the end of
                        // each pass, so nothing leads the joined text. With labels and elements
                        // named Jan and Actual the name becomes Jan_Actual, and the IDs are joined
                        // with | in the same order.
                        colName = colName + nameSeparator + TM1ValStringGet(TM1ValPoolGet(Cols.hElemNamePool, colElemIndex));
                        colID = colID + idSeparator + TM1ValStringGet(TM1ValPoolGet(Cols.hElemIDPool, colElemIndex));

                        ///look for a format on the column element first, then on the last row element, then on the title elements
                        try
                        {
                            // Any failure in these lookups is swallowed by the empty catch below,
                            // leaving format as found so far, so a missing format never stops the
                            // column from being built.
                            IntPtr hFormat = TM1ValPoolGet(Cols.hFormatAttrPool, colElemIndex);
                            if (hFormat != IntPtr.Zero)
                            {
                                format = TM1ValStringGet(hFormat);
                            }

                            if (string.IsNullOrEmpty(format))
                            {
                                hFormat = TM1ValPoolGet(Rows.hFormatAttrPool, rowElemIndex - 1);
                                if (hFormat != IntPtr.Zero)
                                {
                                    format = TM1ValStringGet(hFormat);
                                }

                                if (string.IsNullOrEmpty(format))
                                {
                                    // Titles are scanned from the highest pool index down, so a
                                    // later title's format takes precedence over an earlier one,
                                    // and the first non-empty format ends the scan.
                                    for (int t = TM1ValPoolCount(Titles.hFormatAttrPool) - 1; t >= 0; t--)
                                    {
                                        hFormat = TM1ValPoolGet(Titles.hFormatAttrPool, t);
                                        if (hFormat != IntPtr.Zero)
                                        {
                                            format = TM1ValStringGet(hFormat);
                                        }

                                        if (!string.IsNullOrEmpty(format))
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception) { }

                        idSeparator = "|";
                        // Without a view definition labels are assumed, giving the _ separator; a
                        // definition with UseLabels false joins names with a space instead.
                        bool useLabels = true;
                        if (viewDefn != null)
                        {
                            useLabels = viewDefn.UseLabels;
                        }

                        if (useLabels)
                        {
                            nameSeparator = "_";
                        }
                        else
                        {
                            nameSeparator = " ";
                        }
                        colElemIndex++;
                    }

                    ESColumn column = new ESColumn();
                    // The template carries no value; only the ID, name and type information are
                    // filled in.
                    column.Value = null;
                    column.ID = colID;
                    column.Name = colName;
                    rowTemplate.Columns.Add(column);

                    string formatType = "";
                    // The value pool is read by position, so it must hold at least colCount values
                    // in the same order as the columns.
                    IntPtr hValue = TM1ValPoolGet(hValPool, valueIndex++);
                    // Only a real value makes the column numeric; any other value type makes it a
                    // string column.
                    if (TM1ValType(hValue) == TM1ValTypeReal())
                    {
                        column.SourceDataType = ESDataType.Numeric;
                        column.DataType = FormattedType.Numeric;
                    }
                    else
                    {
                        column.SourceDataType = ESDataType.String;
                        column.DataType = FormattedType.String;
                    }

                    if (!string.IsNullOrEmpty(format))
                    {
                        // GetFormattedValue is called with an empty value only to obtain the
                        // format's type name through the ref argument; the formatted text it
                        // returns is discarded.
                        FormatUtils.GetFormattedValue(format, "", ref formatType);
                    }

                    // A recognised format type overrides DataType only; SourceDataType keeps the
                    // type taken from the value, so a string column with a percent format reports
                    // Percent while its source stays String. An empty or unknown type leaves
                    // DataType as set above.
                    switch (formatType)
                    {
                        case "percent":
                            column.DataType = FormattedType.Percent;
                            break;
                        case "currency":
                            column.DataType = FormattedType.Currency;
                            break;
                        case "numeric":
                            column.DataType = FormattedType.Numeric;
                            break;
                        case "date":
                            column.DataType = FormattedType.Date;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are passed on through TM1ErrorException with the flag set; the scratch
                // pool is still destroyed in the finally block.
                TM1ErrorException("Error occured while creating template row", true, ex);
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
        }

        #endregion

        #region ProcessRows

        /// <summary>
        /// Process a set of rows to insert missing elements into their respective dimensions.
        /// </summary>
        /// <param name="rows">The rows.</param>
        /// <param name="viewDefn"></param>    
        public void ProcessRows(List<ESRow> rows, ESViewDefn viewDefn)
        {
            // Runs the same element processing with no email notification object.
            ProcessRows(rows,viewDefn, null);
        }

        /// <summary>
        /// Process a set of rows to insert missing elements into their respective dimensions.
        /// </summary>
        /// <param name="rows">The rows.</param>
        /// <param name="viewDefn"></param>
        /// <param name="emailInfo">object used to send notifications on trigger process success / failure</param>
        public void ProcessRows(List<ESRow> rows, ESViewDefn viewDefn, EmailInfo emailInfo)
        {
            // hWorkPool starts as zero and is destroyed in the outer finally, so every subset and
            // handle obtained through it below lives only for this call.
            IntPtr hWorkPool = IntPtr.Zero;
            // subsetList is handed to ProcessRowDimension on every call, so anything it stores is
            // shared across all rows and dimensions of this batch.
            Hashtable subsetList = new Hashtable();
            bool processElementsSubset = false;
            // These five arrays are parallel, one slot per row dimension of the first row; slot j
            // is later matched with dimension position j of every row.
            IntPtr[] hElementsSubsetList = null;
            IntPtr[] hListToUpdateSubset = null;
            string[] hDimToProcessList = null;
            string[] bogusSubNameList = null;
            bool[] subsetHasElements = null;
            try
            {
                hWorkPool = TM1ValPoolCreate();
                ///generate a test object to determine if a trigger should be processed
                try
                {
                    // Trigger tracking is set up only for a non-empty batch with a view definition
                    // that names an element-add trigger; otherwise the arrays stay null and
                    // processElementsSubset stays false.
                    if (rows != null && rows.Count > 0 && viewDefn != null && !string.IsNullOrEmpty(viewDefn.TriggerOnElementAdd))
                    {
                        ///only use one row in the rowset to determine if a trigger should be called since its assumed
                        ///there will not be any extra rows added to the rowset on a element add process 
                        ///and if there are, this won't break anyting
                        ESRow row = rows.First<ESRow>();

                        hElementsSubsetList = new IntPtr[row.RowDimensions.Count];
                        hListToUpdateSubset = new IntPtr[row.RowDimensions.Count];
                        hDimToProcessList = new string[row.RowDimensions.Count];
                        bogusSubNameList = new string[row.RowDimensions.Count];
                        subsetHasElements = new bool[row.RowDimensions.Count];
                        int i = 0;
                        foreach (ESRowDimension rDim in row.RowDimensions)
                        {
                            // Each dimension is looked up on the server by name; a missing one
                            // throws, which the catch below turns into a log entry.
                            IntPtr hDims = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), rDim.DimName);
                            if (hDims == IntPtr.Zero || TM1IsError(hDims))
                            {
                                throw new Exception("Dimension [" + rDim.DimName + "] was not found or could not be accessed.");
                            }
                            // An empty subset per dimension is created in the work pool to collect
                            // the elements inserted during this call.
                            hElementsSubsetList[i] = TM1SubsetCreate(hWorkPool, hDims);
                            hListToUpdateSubset[i] = hDims;
                            hDimToProcessList[i] = rDim.DimName;
                            i++;
                        }
                        processElementsSubset = true;
                    }
                }
                catch (Exception ex)
                {
                    // A failure here only logs the error. processElementsSubset stays false, so
                    // new elements are still inserted but no trigger subset is collected. The
                    // arrays may stay partly filled, and the trigger loop below is skipped.
                    string logString = "Error occurred in the trigger [" + viewDefn.TriggerOnElementAdd + "] of method [" + viewDefn.GetMethodName() + "]. " + ex.Message;
                    WriteLog(LogLevel.Error, AppSection.TM1API, logString);
                }

                IntPtr hDimension;
                IntPtr hWork;

                // ElementValuePool is filled by ProcessRowDimension during the first pass and read
                // back by position in the second, so both passes must visit rows in the same
                // order.
                IntPtr ElementValuePool = TM1ValPoolCreate();
                try
                {
                    // Jagged arrays keep, per row and per dimension, the handling and auto-insert
                    // methods chosen in the first pass, so the second pass can use them when an
                    // element turns out to be missing.
                    ESMemberHandlingMethod[][] handlingMethods = new ESMemberHandlingMethod[rows.Count][];
                    ESAutoInsertMethod[][] autoInsertMethods = new ESAutoInsertMethod[rows.Count][];

                    for (int i = 0; i < rows.Count; i++)
                    {
                        ESRow row = rows[i];
                        handlingMethods[i] = new ESMemberHandlingMethod[row.RowDimensions.Count];
                        autoInsertMethods[i] = new ESAutoInsertMethod[row.RowDimensions.Count];
                        for (int j = 0; j < row.RowDimensions.Count; j++)
                        {
                            ESRowDimension rDim = row.RowDimensions[j];
                            bool resolvingViaUpperCase = false;

                            ESMemberHandlingMethod handlingMethod;
                            ESAutoInsertMethod autoInsertMethod;

                            // resolvingViaUpperCase is reset to false for each dimension before
                            // the call and is not read again here.
                            ProcessRowDimension(hWorkPool, ElementValuePool, rDim, viewDefn, subsetList, ref resolvingViaUpperCase, out handlingMethod, out autoInsertMethod);
                            handlingMethods[i][j] = handlingMethod;
                            autoInsertMethods[i][j] = autoInsertMethod;
                        }
                    }

                    ///now process each row to see if any element was missed and process it if found
                    for (int i = 0; i < rows.Count; i++)
                    {
                        ESRow row = rows[i];
                        for (int j = 0; j < row.RowDimensions.Count; j++)
                        {
                            ESRowDimension rDim = row.RowDimensions[j];
                            IntPtr hValueIn = TM1ValPoolGet(ElementValuePool, i);

                            bool elementProcessed = false;
                            // A zero handle or an error value at this position counts as a missing
                            // element.
                            if (hValueIn == IntPtr.Zero || TM1IsError(hValueIn))
                            {
                                // ProcessNonExistingRowElement reports whether it handled the
                                // element; only then can the element be added to the trigger
                                // subset.
                                elementProcessed = ProcessNonExistingRowElement(hWorkPool, handlingMethods[i][j], autoInsertMethods[i][j], rDim);
                            }

                            if (elementProcessed && processElementsSubset)
                            {
                                ///also add it to the subset that will be used to call the 'On element add' process
                                hDimension = hListToUpdateSubset[j];
                                // The element is looked up by the row dimension's ID in the
                                // dimension handle recorded for position j.
                                hWork = TM1ObjectListHandleByNameGet(hWorkPool, hDimension, TM1DimensionElements(), rDim.ID);
                                if (hWork == IntPtr.Zero)
                                {
                                    string logString = "Error occurred in the trigger [" + viewDefn.TriggerOnElementAdd + "] of method [" + viewDefn.GetMethodName() + "]. Element [" + rDim.ID + "] for dimension [" + rDim.DimName + "] was not found or could not be accessed. Skipping this element...";
                                    WriteLog(LogLevel.Error, AppSection.TM1API, logString);
                                }
                                else if (TM1IsError(hWork))
                                {
                                    string logString = "Error occurred in the trigger [" + viewDefn.TriggerOnElementAdd + "] of method [" + viewDefn.GetMethodName() + "]. Element [" + rDim.ID + "] for dimension [" + rDim.DimName + "] was not found or could not be accessed. Skipping this element. " + TM1ValErrorString(hWork);
                                    WriteLog(LogLevel.Error, AppSection.TM1API, logString);
                                }
                                else
                                {
                                    IntPtr hValueSubset = hElementsSubsetList[j];
                                    // The element is inserted at position 0 of the subset, and the
                                    // subset is marked so the trigger loop runs for this
                                    // dimension.
                                    TM1SubsetElementInsert(hWorkPool, hValueSubset, hWork, 0);
                                    subsetHasElements[j] = true;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    TM1ValPoolDestroy(ElementValuePool);
                }

                ///if a trigger to process on element add was specified and there was a new element, process the trigger
                if (processElementsSubset)
                {
                    for (int i = 0; i < hElementsSubsetList.Length; i++)
                    {
                        // Dimensions with no newly added element are skipped, so the trigger runs
                        // at most once per dimension and only when something was added.
                        if (!subsetHasElements[i])
                        {
                            continue;
                        }

                        IntPtr hValueSubset = hElementsSubsetList[i];
                        hDimension = hListToUpdateSubset[i];
                        string dimName = hDimToProcessList[i];

                        DateTime dt = DateTime.Now;
                        dt = dt.ToLocalTime();
                        // The subset name is the time of day in ticks; at 10:30:00 local time, for
                        // example, it is 378000000000. ToLocalTime leaves the value unchanged
                        // because DateTime.Now is already local.
                        string subsetName = dt.TimeOfDay.Ticks.ToString();
                        bogusSubNameList[i] = subsetName;
                        //create the subset
                        hWork = TM1ObjectRegister(hWorkPool, hDimension, hValueSubset, subsetName);

                        // TM1ObjectRegister saves the collected subset on the server under
                        // subsetName; an error value is logged and the trigger for this dimension
                        // is skipped.
                        if (TM1IsError(hWork))
                        {
                            string logString = "Error occurred in the trigger [" + viewDefn.TriggerOnElementAdd + "] of method [" + viewDefn.GetMethodName() + "]. Unable to create subset for dimension [" + dimName + "]. " + TM1ValErrorString(hWork);
                            WriteLog(LogLevel.Error, AppSection.TM1API, logString);
                        }
                        else
                        {
                            // The trigger process receives three parameters in this order: the
                            // method name, the dimension name and the subset name.
                            List<Parameter> parameters = new List<Parameter>();
                            //process the 'OnElementAdd' trigger
                            parameters.Add(new Parameter { ParamValue = viewDefn.GetMethodName() });
                            parameters.Add(new Parameter { ParamValue = dimName });
                            parameters.Add(new Parameter { ParamValue = subsetName });
                            // The element-add notification flags are written onto the caller's
                            // emailInfo object, which is then passed to the trigger process.
                            if (emailInfo != null)
                            {
                                emailInfo.NotifyOnSuccess = viewDefn.TriggerOnElementAddNotifyOnSuccess;
                                emailInfo.NotifyOnFailure = viewDefn.TriggerOnElementAddNotifyOnFailure;
                            }
                            if (viewDefn.TriggerOnElementAddBackground)
                            {
                                // The background thread deletes its own subset once the
                                // trigger has finished, so the loop below skips it.
                                bogusSubNameList[i] = null;
                                // The thread runs the trigger and deletes its subset in a finally,
                                // so the subset is removed even if the trigger throws; a failed
                                // delete is ignored.
                                Thread thread = new Thread(delegate() { try { TM1ProcessExecute(viewDefn.TriggerOnElementAdd, parameters, emailInfo); } finally { try { TM1SubsetDelete(dimName, subsetName); } catch (Exception) { } } });
                                // As a background thread it does not keep the process alive, and
                                // this method returns without waiting for it.
                                thread.IsBackground = true;
                                thread.Start();

                            }
                            else
                            {
                                // A foreground trigger runs to completion here before the next
                                // dimension is handled.
                                TM1ProcessExecute(viewDefn.TriggerOnElementAdd, parameters, emailInfo);
                            }
                        }
                    }

                    int counter = 0;
                    // Every subset name registered here and not handed to a background trigger is
                    // deleted after the triggers, including ones whose registration failed. counter
                    // matches bogusSubNameList with hDimToProcessList by position.
                    foreach (string subName in bogusSubNameList)
                    {
                        // Both arrays have one slot per row dimension, so counter stays within
                        // hDimToProcessList.
                        string subDimName = hDimToProcessList[counter++];
                        if (subName != null)
                        {
                            TM1SubsetDelete(subDimName, subName);
                        }
                    }
                }
            }
            finally
            {
                // Destroying the work pool frees the values allocated through it for this call;
                // the registered subsets on the server are removed by the deletes above instead.
                TM1ValPoolDestroy(hWorkPool);
            }
        }
        #endregion

        #region Data Functions

        /// <summary>
        /// Writes a bogus view onto the server using the specified view definition as the basisetc for the dimensions to use in a view
        /// </summary>
        /// <param name="esPublishedView"></param>
        /// <param name="batchWrite"></param>
        public void TM1ViewWrite(ESPublishedView esPublishedView, bool batchWrite = true)
        {
            ErrorList errors = null;
            // With a null error list, an empty rowset makes the main overload throw instead of
            // recording an error; batchWrite is passed through.
            TM1ViewWrite(esPublishedView, ref errors, null, batchWrite);
        }

        public void TM1ViewWrite(ESPublishedView esPublishedView, EmailInfo emailInfo)
        {
            ErrorList errors = null;
            // Sends notifications through emailInfo and writes in batch mode, the default.
            TM1ViewWrite(esPublishedView, ref errors, emailInfo);
        }

        public void TM1ViewWrite(ESPublishedView esPublishedView, ref ErrorList errorList)
        {
            // Records errors in the given list, with no notifications and the default batch write.
            TM1ViewWrite(esPublishedView, ref errorList, null);
        }

        /// <summary>
        /// Writes a bogus view onto the server using the specified view definition as the basis for the dimensions to use in a view
        /// </summary>
        /// <param name="esPublishedView"></param>
        /// <param name="errorList"></param>
        /// <param name="emailInfo"></param>
        /// <param name="ignoreConsolidations"></param>
        /// <param name="batchWrite"></param>
        public void TM1ViewWrite(ESPublishedView esPublishedView, ref ErrorList errorList, EmailInfo emailInfo, bool batchWrite = true, bool ignoreConsolidations = false)
        {

            // The published view supplies both the data, its results cast to ESView, and the view
            // definition that carries the triggers.
            ESView view = (ESView)esPublishedView.Results.Results;
            ESViewDefn viewDefn = (ESViewDefn)esPublishedView.ViewDefn;

            ///create the view and save it to the server                                
            string viewName = "";

            // On the OData path the whole view is handed to the OData writer together with the API
            // version numbers, and none of the steps below run, including the triggers.
            if (_use_OData)
            {
                _oDataNet.WriteView(view, viewDefn, _API_Major_Version, _API_Minor_Version);
            }
            else
            {
                // A missing view on the API path ends the call before any pool is created.
                if (view == null)
                {
                    return;
                }

                // Seven pools are created for the steps below and all destroyed in the finally
                // block, including on the early returns inside the try.
                IntPtr hWorkPool = TM1ValPoolCreate();
                IntPtr hLocalPool = TM1ValPoolCreate();
                IntPtr hRowDimPool = TM1ValPoolCreate();
                IntPtr hLocalRowDimPool = TM1ValPoolCreate();
                IntPtr hElementsPool = TM1ValPoolCreate();
                IntPtr hLocalElementsPool = TM1ValPoolCreate();
                IntPtr hUniqueElementNamePool = TM1ValPoolCreate();
                List<Thread> triggerThreads = new List<Thread>();

                try
                {
                    // A zero handle is read as missing access to the cube and an error value as a
                    // server error; both stop the write before any trigger runs.
                    IntPtr hCube = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerCubes(), view.CubeName);
                    if (hCube == IntPtr.Zero)
                    {
                        throw new Exception("Unable to access cube [" + view.CubeName + "]. Check permissions.");
                    }
                    else if (TM1IsError(hCube))
                    {
                        throw new Exception(TM1ValErrorString(hCube));
                    }

                    ///if a trigger before write is specified, process it here
                    if (esPublishedView != null && esPublishedView.ViewDefn != null)
                    {
                        string triggerMethodDesc = "";
                        string process = "";
                        bool triggerProcessInBackground = false;
                        bool processNotifyOnSuccess = false;
                        bool processNotifyOnFailure = false;
                        // Clear selects the before-clear trigger and its settings; otherwise the
                        // before-write trigger is used, so at most one of the two runs per call.
                        if (esPublishedView.ViewDefn.Clear)
                        {
                            process = esPublishedView.ViewDefn.TriggerBeforeClear;
                            triggerProcessInBackground = esPublishedView.ViewDefn.TriggerBeforeClearBackground;
                            processNotifyOnSuccess = esPublishedView.ViewDefn.TriggerBeforeClearNotifyOnSuccess;
                            processNotifyOnFailure = esPublishedView.ViewDefn.TriggerBeforeClearNotifyOnFailure;
                            triggerMethodDesc = "before view clear";

                        }
                        else
                        {
                            process = esPublishedView.ViewDefn.TriggerBeforeWrite;
                            triggerProcessInBackground = esPublishedView.ViewDefn.TriggerBeforeWriteBackground;
                            processNotifyOnSuccess = esPublishedView.ViewDefn.TriggerBeforeWriteNotifyOnSuccess;
                            processNotifyOnFailure = esPublishedView.ViewDefn.TriggerBeforeWriteNotifyOnFailure;
                            triggerMethodDesc = "before data writeback";
                        }

                        // An empty process name means no before trigger, and no temporary view is
                        // made at this point.
                        if (!string.IsNullOrEmpty(process))
                        {
                            try
                            {
                                if (emailInfo != null)
                                {
                                    emailInfo.NotifyOnSuccess = processNotifyOnSuccess;
                                    emailInfo.NotifyOnFailure = processNotifyOnFailure;
                                }

                                DateTime dt = DateTime.Now;
                                dt = dt.ToLocalTime();
                                // The temporary view is named from the time of day in ticks;
                                // keeping the name in viewName lets the after-write trigger reuse
                                // it and the finally block delete it.
                                viewName = dt.TimeOfDay.Ticks.ToString();
                                TM1ViewCreateByViewObject(view, esPublishedView.ViewDefn, viewName);
                                List<Parameter> parameters = new List<Parameter>();
                                parameters.Add(new Parameter { ParamValue = esPublishedView.ViewDefn.GetMethodName() });
                                parameters.Add(new Parameter { ParamValue = ((TM1ViewDefn)esPublishedView.ViewDefn).CubeName });
                                // Parameters in order: the method name, the cube name and the
                                // temporary view name.
                                parameters.Add(new Parameter { ParamValue = viewName });
                                if (triggerProcessInBackground)
                                {
                                    // A background trigger is not waited on here. The temporary
                                    // view is deleted only after it has finished.
                                    Thread thread = new Thread(delegate() { TM1ProcessExecute(process, parameters, emailInfo); });
                                    thread.IsBackground = true;
                                    thread.Start();
                                    // Adding the thread to triggerThreads is what makes the
                                    // cleanup in the finally block join it before deleting the
                                    // view.
                                    triggerThreads.Add(thread);
                                }
                                else
                                {
                                    // A foreground trigger finishes before any data is written.
                                    TM1ProcessExecute(process, parameters, emailInfo);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed before trigger, including a failure to create its view,
                                // is only logged and the writeback goes on.
                                string logString = "Error occurred while executing trigger (process '" + process + "') " + triggerMethodDesc + ". " +
                                        string.Format(@"Cube name [{0}],  method name [{1}].", ((TM1ViewDefn)esPublishedView.ViewDefn).CubeName, 
                                        esPublishedView.ViewDefn.GetMethodName()) + ex.Message;
                                WriteLog(LogLevel.Error, AppSection.TM1API, logString);

                            }
                        }
                    }

                    // The rowset is checked after the before trigger, so that trigger can already
                    // have run when the write is stopped here. With an error list the problem is
                    // recorded and the method returns; without one it throws.
                    if (view.RowSet == null || view.RowSet.Rows == null || view.RowSet.Rows.Count == 0)
                    {
                        var errorString = "Rowset does not have any child nodes. Data writeback aborted.";
                        if (errorList != null)
                        {
                            errorList.List.Add(new Error("", errorString));
                            return;
                        }
                        else
                        {
                            throw new Exception(errorString);
                        }
                    }
                    
                    // titleCount is the number of dimensions of the cube; it is passed to both the
                    // title step and the row step.
                    int titleCount = TM1ObjectListCountGet(hWorkPool, hCube, TM1CubeDimensions());

                    // Set by ProcessTitleDimensions and handed on to WriteValues.
                    bool IsTitleElementTransientForCubeViewName = false;

                    // Each step below returns false to stop the write; the method then returns
                    // early and the finally block still cleans up. The out values of each step
                    // feed the later ones.
                    if (!ProcessTitleDimensions(hWorkPool, hLocalPool, view, hCube, errorList, out IntPtr[] hTitleDims, out List<int> TitleDimNums, titleCount, ref IsTitleElementTransientForCubeViewName))
                    {
                        return;
                    }

                    // Maps the rowset columns to cube dimensions, giving the handles and dimension
                    // numbers used when resolving column elements.
                    if (!ProcessRowsetColumns(hWorkPool, view.RowSet, hCube, out List<IntPtr> hCubeDims, out List<int> CubeDimNums))
                    {
                        return;
                    }
                    
                    // Resolves the row dimension elements of every row into hRowDims; the
                    // transient flags and hRowDimIndex are used later by WriteValues and by the
                    // row attribute writer.
                    if (!ProcessRowDimensionElements(hWorkPool, hRowDimPool, view, viewDefn, hCube, out IntPtr[][] hRowDims, errorList, titleCount, out bool[] IsElementTransientForRowDimForThisRow, out List<int> hRowDimIndex, ignoreConsolidations))
                    {
                        return;
                    }

                    // Combines the column elements with the row handles into the index and element
                    // arrays that WriteValues uses to address each cell.
                    if (!ProcessColumnDimensionElements(hWorkPool, hLocalRowDimPool, view, viewDefn, hCubeDims, CubeDimNums, hRowDims, out int[][] hIndices, out IntPtr[][][] hCubeDimElems))
                    {
                        return;
                    }

                    ///write down the values resolved above
                    WriteValues(hWorkPool, hElementsPool, esPublishedView, view, hCube, hRowDims, hIndices, errorList, out string[][] writeStatuses, hTitleDims, TitleDimNums, hCubeDimElems, CubeDimNums, IsElementTransientForRowDimForThisRow, IsTitleElementTransientForCubeViewName, batchWrite);

                    ///now process each view row to see if any of the elements had to be inserted or updated
                    ///the overall status of each of the row will deterime whether a values commint command should be sent
                    ///to write down the values or to roll them back
                    if (!ProcessWriteStatuses(hWorkPool, hElementsPool, view, hRowDims, hCube, writeStatuses, errorList))
                    {
                        return;
                    }
                    
                    ///if any cells contained an 'alias' message, the alias could not be written because the user didn't 
                    //have admin privelegies, write it down here, ignore any that could not be written earlier.
                    WriteColumnAttributes(hWorkPool, view);
                    ///if any field contained a 'desc' messag, the description could not be written down because the 
                    //user did't have admin privelegies to write it to the element properties table, write it down here.
                    //this still not resolve the issue of the value's substitute...
                    WriteRowDimensionAttributes(hWorkPool, hLocalElementsPool, hUniqueElementNamePool, view, viewDefn, hRowDims, hRowDimIndex);


                    ///if a trigger after write is specified, process it here
                    if (esPublishedView != null && esPublishedView.ViewDefn != null && !esPublishedView.ViewDefn.Clear && !string.IsNullOrEmpty(viewDefn.TriggerAfterWrite))
                    {
                        try
                        {
                            if (string.IsNullOrEmpty(viewName))
                            {
                                DateTime dt = DateTime.Now;
                                dt = dt.ToLocalTime();
                                viewName = dt.TimeOfDay.Ticks.ToString();
                                TM1ViewCreateByViewObject(view, esPublishedView.ViewDefn, viewName);
                            }

                            if (emailInfo != null)
                            {
                                emailInfo.NotifyOnSuccess = esPublishedView.ViewDefn.TriggerAfterWriteNotifyOnSuccess;
                                emailInfo.NotifyOnFailure = esPublishedView.ViewDefn.TriggerAfterWriteNotifyOnFailure;
                            }

                            List<Parameter> parameters = new List<Parameter>();
                            parameters.Add(new Parameter { ParamValue = esPublishedView.ViewDefn.GetMethodName() });
                            parameters.Add(new Parameter { ParamValue = ((TM1ViewDefn)esPublishedView.ViewDefn).CubeName });
                            // Same parameter order as the before trigger: method name, cube name,
                            // view name.
                            parameters.Add(new Parameter { ParamValue = viewName });
                            if (esPublishedView.ViewDefn.TriggerAfterWriteBackground)
                            {
                                // The delegate reads TriggerAfterWrite from the view definition
                                // when the thread runs.
                                Thread thread = new Thread(delegate() { TM1ProcessExecute(esPublishedView.ViewDefn.TriggerAfterWrite, parameters, emailInfo); });
                                thread.IsBackground = true;
                                thread.Start();
                                triggerThreads.Add(thread);
                            }
                            else
                            {
                                TM1ProcessExecute(esPublishedView.ViewDefn.TriggerAfterWrite, parameters, emailInfo);
                            }


                        }
                        catch (Exception ex)
                        {
                            // A failed after trigger is only logged, so the method still returns
                            // normally once the values are written.
                            string logString = "Error occurred while executing trigger (process '" + viewDefn.TriggerAfterWrite + "') after the view writeback. " +
                                    string.Format(@"Cube name [{0}], method name[{1}]. ", ((TM1ViewDefn)esPublishedView.ViewDefn).CubeName, esPublishedView.ViewDefn.GetMethodName()) + ex.Message;
                            WriteLog(LogLevel.Error, AppSection.TM1API, logString);

                        }
                    }
                }
                finally
                {
                    TM1ValPoolDestroy(hWorkPool);
                    TM1ValPoolDestroy(hLocalPool);
                    TM1ValPoolDestroy(hRowDimPool);
                    TM1ValPoolDestroy(hLocalRowDimPool);
                    TM1ValPoolDestroy(hElementsPool);
                    TM1ValPoolDestroy(hLocalElementsPool);
                    TM1ValPoolDestroy(hUniqueElementNamePool);

                    // The temporary view is deleted only when one was created. When background
                    // triggers were started, the delete waits for them on a separate thread.
                    if (!string.IsNullOrEmpty(viewName))
                    {
                        if (triggerThreads.Count > 0)
                        {
                            // Local copies of the cube and view names are captured for the cleanup
                            // thread.
                            string cubeToClean = view.CubeName;
                            string viewToDelete = viewName;
                            // Exceptions from the delete on this thread are swallowed so they
                            // cannot escape the thread.
                            Thread cleanup = new Thread(delegate() { foreach (Thread t in triggerThreads) { t.Join(); } try { TM1ViewDelete(cubeToClean, viewToDelete, false); } catch (Exception) { } });
                            cleanup.IsBackground = true;
                            cleanup.Start();
                        }
                        else
                        {
                            // With no background triggers the view is deleted at once, on the
                            // calling thread.
                            TM1ViewDelete(view.CubeName, viewName, false);
                        }
                    }
                }
            }
        }

        #endregion

        #region Dimension Functions

        #region Add Element

        /// <summary>
        /// Inserts a new dimension element if none already exists with that name.
        /// </summary>
        /// <param name="memberID"></param>
        /// <param name="memberName"></param>
        /// <param name="parentID"></param>
        /// <param name="dimName"></param>
        /// <param name="newElementName"></param>
        void InsertRowElement(IntPtr hWorkPool, string memberID, string memberName, string parentID, string dimName, 
            ESMemberHandlingMethod memberHandlingMethod, ESAutoInsertMethod autoInsertMethod, string autoNumFormat, 
            ref string newElementName)
        {
            // All handles below come from the caller's hWorkPool; this method creates no pool of
            // its own.
            IntPtr hd = IntPtr.Zero;
            IntPtr hDims = IntPtr.Zero;
            IntPtr hWork = IntPtr.Zero;
            IntPtr hNewParent = IntPtr.Zero;
            IntPtr hElementsList = IntPtr.Zero;
            IntPtr hAutoNumber = IntPtr.Zero;
            IntPtr hAutoNumFormat = IntPtr.Zero;
            // count holds the auto-number counter; it starts at 0 and stays so when the stored
            // value is missing or not a whole number.
            int count = 0;

            // A blank dimension name is rejected before any server call.
            if (string.IsNullOrEmpty(dimName))
            {
                throw new Exception("Error occurred while trying to create a dimension element. Dimension name cannot be blank.");
            }

            try
            {
                // Lookup exceptions are swallowed; a zero or error handle is then turned into one
                // exception that carries the server's error text when there is one.
                hDims = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), dimName);
            }
            catch (Exception) { }

            if (hDims == IntPtr.Zero || TM1IsError(hDims))
            {
                string message = "Error occurred while trying to create a dimension element. Unable to get a handle to the dimension. ";

                if (TM1IsError(hDims))
                {
                    message += TM1ValErrorString(hDims);                  
                }

                throw new Exception(message);
            }

            ///if auto num mode is selected, then create a new id if ID field was left blank or get the next auto num
            ///if ID field contains a value (this is so that you could have an inclusivity for both auto 
            ///increment and by parent if you wanted to manually override the incrementing
            if (memberHandlingMethod == ESMemberHandlingMethod.AutoNum)
            {

                // ByParent keeps the counter on the parent element in this dimension, so each
                // parent numbers its own children; for that reason a parentID is required.
                if (autoInsertMethod == ESAutoInsertMethod.ByParent)
                {
                    if (string.IsNullOrEmpty(parentID))
                    {
                        throw new Exception("Error occurred while incrementing member ID for dimension [" + dimName + "]. An attempt to increment by parent failed because no parent ID has been specified.");
                    }

                    // The first element of the dimension, list index 1, is used to check whether
                    // the AutoNumber and AutoNumFormat attributes exist yet.
                    hElementsList = TM1ObjectListHandleByIndexGet(hWorkPool, hDims, TM1DimensionElements(), 1);
                    hAutoNumber = TM1ObjectListHandleByNameGet(hWorkPool, hElementsList, TM1ObjectAttributes(), "AutoNumber");
                    hAutoNumFormat = TM1ObjectListHandleByNameGet(hWorkPool, hElementsList, TM1ObjectAttributes(), "AutoNumFormat");

                    if (hAutoNumber == IntPtr.Zero || TM1IsError(hAutoNumber))
                    {
                        // A missing AutoNumber attribute is created as a string attribute and the
                        // parent's counter is set to 0.
                        TM1ObjectAttributeInsert(hWorkPool, hElementsList, TM1ObjectNull(), TM1ValString(hWorkPool, "AutoNumber", 0), TM1ValIndex(hWorkPool, TM1TypeAttributeString()));
                        TM1AttributeWrite("0", dimName, parentID, "AutoNumber");
                    }
                    else
                    {
                        // The counter is read as text; a stored "4", for example, gives count 4,
                        // and the new ID is built from 5.
                        string sAutoNumber = TM1AttributeRead(dimName, parentID, "AutoNumber");
                        int autoNumber;
                        if (Int32.TryParse(sAutoNumber, out autoNumber))
                        {
                            count = (int)autoNumber;
                        }
                    }

                    if (hAutoNumFormat == IntPtr.Zero || TM1IsError(hAutoNumFormat))
                    {
                        TM1ObjectAttributeInsert(hWorkPool, hElementsList, TM1ObjectNull(), TM1ValString(hWorkPool, "AutoNumFormat", 0), TM1ValIndex(hWorkPool, TM1TypeAttributeString()));
                    }

                    // The counter is raised and written back together with the format, so the next
                    // call continues from here; with a freshly created attribute the first number
                    // used is 1.
                    count += 1;
                    TM1AttributeWrite(autoNumFormat, dimName, parentID, "AutoNumFormat");
                    TM1AttributeWrite(count.ToString(), dimName, parentID, "AutoNumber");
                }
                else
                {
                    // Otherwise the counter lives on the element named after this dimension in the
                    // }Dimensions dimension, giving one counter per dimension.
                    IntPtr hDim = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), "}Dimensions");
                    hElementsList = TM1ObjectListHandleByIndexGet(hWorkPool, hDim, TM1DimensionElements(), 1);
                    hAutoNumber = TM1ObjectListHandleByNameGet(hWorkPool, hElementsList, TM1ObjectAttributes(), "AutoNumber");
                    hAutoNumFormat = TM1ObjectListHandleByNameGet(hWorkPool, hElementsList, TM1ObjectAttributes(), "AutoNumFormat");
                    
                    if (hAutoNumber == IntPtr.Zero || TM1IsError(hAutoNumber))
                    {
                        TM1ObjectAttributeInsert(hWorkPool, hElementsList, TM1ObjectNull(), TM1ValString(hWorkPool, "AutoNumber", 0), TM1ValIndex(hWorkPool, TM1TypeAttributeString()));
                        TM1AttributeWrite("0", "}Dimensions", dimName, "AutoNumber");
                    }
                    else
                    {
                        string sAutoNumber = TM1AttributeRead("}Dimensions", dimName, "AutoNumber");
                        int autoNumber;

                        if (Int32.TryParse(sAutoNumber, out autoNumber))
                        {
                            count = (int)autoNumber;
                        }
                    }

                    if (hAutoNumFormat == IntPtr.Zero || TM1IsError(hAutoNumFormat))
                    {
                        TM1ObjectAttributeInsert(hWorkPool, hElementsList, TM1ObjectNull(), TM1ValString(hWorkPool, "AutoNumFormat", 0), TM1ValIndex(hWorkPool, TM1TypeAttributeString()));
                    }

                    count += 1;
                    TM1AttributeWrite(autoNumFormat, "}Dimensions", dimName, "AutoNumFormat");
                    TM1AttributeWrite(count.ToString(), "}Dimensions", dimName, "AutoNumber");
                }

                // memberID is replaced by the counter formatted with autoNumFormat and parentID,
                // so in AutoNum mode the ID passed in is not used.
                memberID = RenneNia.FormatUtils.ApplyAutoNumberFormat(count, autoNumFormat, "", parentID);
            }

            ///if memberID is still blank, don't add the element
            if (string.IsNullOrEmpty(memberID))
            {
                // With no ID nothing is inserted and newElementName keeps the value the caller
                // passed in.
                return;
            }

            ///check if member exists, if not do a dimension update to save the new member to the server
            ///after either way, do a direct attribute write to end
            hWork = TM1ObjectListHandleByNameGet(hWorkPool, hDims, TM1DimensionElements(), memberID);

            // An existing element is reported back under its ID and left unchanged, including its
            // Name alias.
            if (hWork != IntPtr.Zero && !TM1IsError(hWork))
            {
                newElementName = memberID;
                return; //member already exists, discontinue operation
            }
            else
            {
                //member does not exist, add it
                hNewParent = TM1ObjectDuplicate(hWorkPool, hDims);
                // The edit is made on a duplicate of the dimension, which TM1DimensionUpdate then
                // applies to the server dimension; the parent is looked up in that duplicate.
                if (!string.IsNullOrEmpty(parentID))
                {
                    hd = TM1ObjectListHandleByNameGet(hWorkPool, hNewParent, TM1DimensionElements(), parentID);
                }

                // hd stays zero when no parentID is given or it is not found, and the element then
                // goes in at the top level without a parent.
                hWork = IntPtr.Zero;
                if (hd != IntPtr.Zero && !TM1IsError(hd))
                {
                    //check the type of the parent element, if it is not consolidated, make it one!
                    if (TM1ElementType(hWorkPool, hd) != TM1TypeElementConsolidated())
                    {
                        // A parent that is not consolidated is turned into one so it can take
                        // children.
                        TM1ObjectPropertySet(hWorkPool, hd, TM1ElementType(), TM1ValIndex(hWorkPool, TM1TypeElementConsolidated()));
                    }

                    //this inserts it as a child (nested)
                    hWork = TM1DimensionElementInsert(hWorkPool, hNewParent, hd, TM1ValString(hWorkPool, memberID, 0), TM1ValIndex(hWorkPool, TM1TypeElementSimple()));
                    // The new element is added as a component of the parent with weight 1.
                    TM1DimensionElementComponentAdd(hWorkPool, hd, hWork, TM1ValReal(hWorkPool, 1));
                }
                else
                {
                    hWork = TM1DimensionElementInsert(hWorkPool, hNewParent, TM1ObjectNull(), TM1ValString(hWorkPool, memberID, 0), TM1ValIndex(hWorkPool, TM1TypeElementSimple()));
                }


                // Until this update runs none of the changes above are on the server; the Name
                // lookup below reads the updated dimension through hDims.
                TM1DimensionUpdate(hWorkPool, hDims, hNewParent);

                // The Name alias is written only when a name is given that differs from the ID
                // ignoring case; ID "A1" with name "a1", for example, writes nothing.
                if (!string.IsNullOrEmpty(memberName) && memberName.ToLower() != memberID.ToLower())
                {
                    try
                    {
                        hWork = TM1ObjectListHandleByNameGet(hWorkPool, hDims, TM1DimensionElements(), memberID);

                        ///'if the element does not have an alias attribute, create one
                        ///validate that it has an alias attribute since a dim element binder will throw an exception
                        if (TM1ObjectListHandleByNameGet(hWorkPool, hWork, TM1ObjectAttributes(), "Name") == IntPtr.Zero)
                        {
                            // A missing Name attribute is created as an alias attribute before the
                            // write.
                            TM1ObjectAttributeInsert(hWorkPool, hWork, TM1ObjectNull(), TM1ValString(hWorkPool, "Name", 0), TM1ValIndex(hWorkPool, TM1TypeAttributeAlias()));
                        }

                        RenneNia.Error error = null;
                        // Any failure while writing the alias is swallowed, so the element stays
                        // inserted even when its name cannot be set.
                        TM1AttributeWrite(memberName, hWorkPool, hWork, memberID, "Name", "alias", ref error);
                    }
                    catch (Exception) { }
                }

                newElementName = memberID;
            }
        }
        #endregion
        #endregion
    }
}
