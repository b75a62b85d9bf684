/*
 * Builds cube views from view definitions, either through an OData client or through TM1 API
 * handles, and runs optional TurboIntegrator-style processes before and after the read.
 * TM1ViewByDefn fills missing MDX on a cloned definition and obtains a view handle through the
 * TM1ViewHandleByDefn overload chain. It then calls the before-read trigger, TM1ViewFromHandle,
 * and the after-read trigger, in that order. Each trigger registers a duplicate of the view under
 * a temporary name, passes that name to the process and deletes the view afterwards.
 * BuildBlankView and TM1ViewClearByDefn are separate helpers that shape an empty view skeleton or
 * zero out a view's cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Xml.Linq;
using RenneNia;
using EvviTix.ES;
using ESObjects;
using System.Threading;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        #region Read Views
        /// <summary>
        /// Returns the view read from the server. isAboveThreshold is filled by the handle builder
        /// when largeViewThreshold is exceeded. startRow, endRow and chunkSize are passed on to
        /// TM1ViewFromHandle. Any exception from the handle or read step propagates, and the work
        /// pool is still destroyed.
        /// </summary>
        public ESView TM1ViewByDefn(ESViewDefn viewDefn, int largeViewThreshold, ref bool isAboveThreshold, bool setParent, int startRow,
            int endRow, EmailInfo emailInfo, bool privateView = false, Action<ESBase> onObjectCreated = null, int chunkSize = 5000)
        {
            #region var
            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hView = IntPtr.Zero;
            // The MDX filling and attribute sorting below run on this clone, while trigger names
            // and flags are still read from the caller's viewDefn.
            var cloned_viewdefn = viewDefn.Clone();

            // Receives a second flag from the handle builder; nothing here reads it afterwards.
            bool isShortLimit = false;
            #endregion

            ///store mdx statements in dimension defns to support OData,
            ///this means not parsing them (extra calculation time) if we don't have to
            foreach (var tdim_defn_iter in cloned_viewdefn.TitleDims)
            {
                // MDX already present on a dimension is kept, so LibraryToMDX runs only for
                // dimensions that lack it.
                if (string.IsNullOrEmpty(tdim_defn_iter.MDX))
                    tdim_defn_iter.MDX = tdim_defn_iter.LibraryToMDX();
            }

            foreach (var rdim_defn_iter in cloned_viewdefn.RowDims)
            {
                // Row dimensions get the same MDX filling as title and column dimensions.
                if (string.IsNullOrEmpty(rdim_defn_iter.MDX))
                    rdim_defn_iter.MDX = rdim_defn_iter.LibraryToMDX();

                //sort so we don't have to during the read
                if (rdim_defn_iter.Attributes != null)
                    rdim_defn_iter.Attributes.Sort((x, y) => x.Name.CompareTo(y.Name));
            }

            // Column dimensions get MDX filling but no attribute sort.
            foreach (var cdim_defn_iter in cloned_viewdefn.ColumnDims)
            {
                if (string.IsNullOrEmpty(cdim_defn_iter.MDX))
                    cdim_defn_iter.MDX = cdim_defn_iter.LibraryToMDX();
            }

            // The OData path returns before any work pool is created, so the triggers and the
            // finally block below never run for it.
            if (_use_OData)
            {
                // The OData client receives the definition marked as flattened.
                cloned_viewdefn.IsFlattened = true;
                return _oDataNet.GetView(cloned_viewdefn, onObjectCreated);
            }
            else
            {
                // All handles created during the read belong to this pool and become invalid once
                // it is destroyed in the finally block.
                hWorkPool = TM1ValPoolCreate();
                try
                {
                    // The view is not registered on the server here, because registerView is
                    // false.
                    hView = TM1ViewHandleByDefn(hWorkPool, cloned_viewdefn, false, largeViewThreshold, ref isAboveThreshold, ref isShortLimit, privateView);

                    // The before-read process runs after the handle exists but before any cell is
                    // read, so its effect can appear in the values read.
                    if (!string.IsNullOrEmpty(viewDefn.TriggerBeforeRead))
                        TM1ViewExecuteTriggerBeforeRead(hView, viewDefn, emailInfo);

                    // The read uses the cloned definition, so the MDX and sorted attributes
                    // prepared above are in effect.
                    ESView newView = TM1ViewFromHandle(hView, cloned_viewdefn, setParent, startRow, endRow, onObjectCreated, chunkSize);

                    // The after-read process runs only after the whole view has been materialised
                    // into newView.
                    if (!string.IsNullOrEmpty(viewDefn.TriggerAfterRead))
                        TM1ViewExecuteTriggerAfterRead(hView, viewDefn, emailInfo);

                    return newView;
                }
                finally
                {
                    // CompactOnce makes the next blocking full garbage collection compact the
                    // large object heap, after which the runtime resets the mode to default. It is
                    // set on every non-OData exit, including exceptions.
                    GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;                     
                    TM1ValPoolDestroy(hWorkPool);
                }
            }
        }

        /// <summary>
        /// Failures are logged at Error level and swallowed, so a failing trigger never stops the
        /// read that called it.
        /// </summary>
        protected void TM1ViewExecuteTriggerBeforeRead(IntPtr hView, ESViewDefn viewDefn, EmailInfo emailInfo)
        {
            // This is a separate pool from the caller's, so the duplicate view handle is released
            // here without touching hView.
            IntPtr hWorkPool = TM1ValPoolCreate();
            string viewName = null;

            try
            {
                ///////////////////////////////////////////////////////////////////////////////////////////////////
                // First Clone a new view since we will possibly change the name for this view.
                ///////////////////////////////////////////////////////////////////////////////////////////////////
                IntPtr hSrvVwsLst = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerCubes(), viewDefn.CubeName);
                // The temporary name is cube name plus the current time-of-day in ticks. For
                // example, cube Sales at exactly 10:00 gives "Sales_OnBeforeRead_360000000000".
                // Two triggers on the same cube within one tick would get the same name.
                viewName =  viewDefn.CubeName + "_OnBeforeRead_" + DateTime.Now.ToLocalTime().TimeOfDay.Ticks.ToString();
                // The duplicate is registered rather than hView itself, so the caller's handle
                // stays unregistered.
                IntPtr hNewView = TM1ObjectDuplicate(hWorkPool, hView);
                // Registration is what lets the process find the view by name. After this line
                // viewName is set, so the finally block will delete it.
                TM1ObjectRegister(hWorkPool, hSrvVwsLst, hNewView, viewName);

                // Parameters carry only values, so the process receives them by position: method
                // name, cube name, then temporary view name.
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter { ParamValue = viewDefn.GetMethodName() });
                parameters.Add(new Parameter { ParamValue = viewDefn.CubeName });
                parameters.Add(new Parameter { ParamValue = viewName });

                ///set when the email should be triggered
                if (emailInfo != null)
                {
                    // These assignments write onto the caller's EmailInfo object, replacing
                    // whatever flags it held before this trigger.
                    emailInfo.NotifyOnSuccess = viewDefn.TriggerBeforeReadNotifyOnSuccess;
                    emailInfo.NotifyOnFailure = viewDefn.TriggerBeforeReadNotifyOnFailure;
                }

                if (viewDefn.TriggerBeforeReadBackground)
                {
                    // A background run returns at once; failures inside the process are not caught
                    // here, and the thread deletes the temporary view once the process has finished.
                    string bgViewName = viewName;
                    // The lambda captures bgViewName, parameters and emailInfo. This work pool is
                    // not used inside the thread.
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        try { TM1ProcessExecute(viewDefn.TriggerBeforeRead, parameters, emailInfo); }
                        finally { TM1ViewDelete(viewDefn.CubeName, bgViewName, false); }
                    }));
                    // A background thread does not keep the process alive, so an unfinished
                    // trigger is abandoned at shutdown.
                    thread.IsBackground = true;
                    thread.Start();
                    // Clearing viewName hands deletion over to the thread and stops the finally
                    // block from deleting the view while the process may still use it.
                    viewName = null;
                }
                else
                    TM1ProcessExecute(viewDefn.TriggerBeforeRead, parameters, emailInfo);
            }
            catch (Exception ex)
            {
                // The exception message is appended straight after the method-name sentence with
                // no separator.
                string message = "Error occurred while executing trigger (process '" + viewDefn.TriggerBeforeRead +
                    "') before reading view. " + string.Format("Cube name [{0}],  method name [{1}].", viewDefn.CubeName,
                    viewDefn.GetMethodName()) + ex.Message;
                WriteLog(LogLevel.Error_, AppSection.DATA, message);
            }
            finally
            {
                // The pool is destroyed before the view deletion, which takes only names and not
                // handles from this pool.
                TM1ValPoolDestroy(hWorkPool);

                // The temporary view is deleted only once a name was assigned, so a failure before
                // registration leaves nothing to remove. In background mode the thread removes it
                // instead.
                if (!string.IsNullOrEmpty(viewName))
                    TM1ViewDelete(viewDefn.CubeName, viewName, false);
            }
        }

        /// <summary>
        /// This mirrors the before-read trigger with the after-read settings, but failures are
        /// logged at Warn level instead of Error.
        /// </summary>
        protected void TM1ViewExecuteTriggerAfterRead(IntPtr hView, ESViewDefn viewDefn, EmailInfo emailInfo)
        {
            // A fresh pool, as in the before-read trigger, keeps the duplicate handle's lifetime
            // separate from the caller's pool.
            IntPtr hWorkPool = TM1ValPoolCreate();
            string viewName = null;

            try
            {
                ///////////////////////////////////////////////////////////////////////////////////////////////////
                // First Clone a new view since we will possibly change the name for this view.
                ///////////////////////////////////////////////////////////////////////////////////////////////////
                IntPtr hSrvVwsLst = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerCubes(), viewDefn.CubeName);
                // The "_OnAfterRead_" infix keeps these names apart from the before-read names
                // built the same way.
                viewName =  viewDefn.CubeName + "_OnAfterRead_" + DateTime.Now.ToLocalTime().TimeOfDay.Ticks.ToString();
                // Duplicating and registering happens after the read, so the process sees the view
                // as it was defined, not the data already returned.
                IntPtr hNewView = TM1ObjectDuplicate(hWorkPool, hView);
                TM1ObjectRegister(hWorkPool, hSrvVwsLst, hNewView, viewName);

                ///set when the email should be triggered
                if (emailInfo != null)
                {
                    // Here the notification flags are set before the parameter list is built. The
                    // order has no effect, because neither step reads the other.
                    emailInfo.NotifyOnSuccess = viewDefn.TriggerAfterReadNotifyOnSuccess;
                    emailInfo.NotifyOnFailure = viewDefn.TriggerAfterReadNotifyOnFailure;
                }

                // Parameter order must match the before-read trigger so one process can serve
                // both: method name, cube name, view name.
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter { ParamValue = viewDefn.GetMethodName() });
                parameters.Add(new Parameter { ParamValue = viewDefn.CubeName });
                parameters.Add(new Parameter { ParamValue = viewName });

                // Background mode returns at once, and the thread deletes the temporary view in
                // its finally block whether or not the process succeeds.
                if (viewDefn.TriggerAfterReadBackground)
                {
                    string bgViewName = viewName;
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        try { TM1ProcessExecute(viewDefn.TriggerAfterRead, parameters, emailInfo); }
                        finally { TM1ViewDelete(viewDefn.CubeName, bgViewName, false); }
                    }));
                    thread.IsBackground = true;
                    thread.Start();
                    // With viewName null, the synchronous cleanup below is skipped and the thread
                    // owns deletion.
                    viewName = null;
                }
                else
                    TM1ProcessExecute(viewDefn.TriggerAfterRead, parameters, emailInfo);
            }
            catch (Exception ex)
            {
                // The exception is caught and logged, so the already-built view is still returned
                // to TM1ViewByDefn's caller.
                string message = "Error occurred while executing trigger (process '" + viewDefn.TriggerAfterRead +
                    "') after reading view. " + string.Format("Cube name [{0}],  method name [{1}].", viewDefn.CubeName,
                    viewDefn.GetMethodName()) + ex.Message;
                // Warn rather than Error, because the data was read successfully before this
                // point.
                WriteLog(LogLevel.Warn_, AppSection.DATA, message);
            }
            finally
            {
                // The temporary view is deleted only when it was registered and no background
                // thread took ownership of it.
                TM1ValPoolDestroy(hWorkPool);

                if (!string.IsNullOrEmpty(viewName))
                    TM1ViewDelete(viewDefn.CubeName, viewName, false);
            }
        }

        /// <summary>
        /// Returns a view skeleton with no data rows: title dimensions with element names and
        /// attributes, a row template with empty row dimensions, and one zero column per
        /// column-subset element. Returns null on a null definition, on an empty or unresolvable
        /// column subset, or on any exception.
        /// </summary>
        protected ESView BuildBlankView(IntPtr hWorkPool, ESViewDefn viewDefn)
        {
            // A null definition returns null before any pool call is made.
            if (viewDefn == null)
                return null;

            ESView view = new ESView();
            // Collects the column dimension names separated by "|", later trimmed and stored on
            // the row set.
            string colDims = "";

            try
            {
                ///////////////////////////////////////////////////////////////////////////////////////////////////
                // Build cube description
                ///////////////////////////////////////////////////////////////////////////////////////////////////
                view.CubeName = viewDefn.CubeName;
                // The consolidation-spreading setting is carried from the definition onto the view
                // unchanged.
                view.SpreadConsolidations = viewDefn.SpreadConsolidations;

                ///////////////////////////////////////////////////////////////////////////////////////////////////
                // Build dimension descriptions
                ///////////////////////////////////////////////////////////////////////////////////////////////////
                // Build TitleDimensions
                foreach (var tDimDefn in viewDefn.TitleDims)
                {
                    ESDimension dim = new ESDimension();
                    dim.DimName = tDimDefn.Name;
                    view.TitleDimensions.Add(dim);

                    // A title dimension with no members keeps only its DimName, with no ID, Name
                    // or attributes.
                    if (tDimDefn.Members.Count > 0)
                    {
                        // Only the first member is used as the title, and any further members are
                        // ignored.
                        string title = tDimDefn.Members[0];

                        // ID stays the element name, while Name may be replaced below by the
                        // element's "Name" attribute.
                        dim.ID = dim.Name = title;

                        //Get title description from TM1 element attribute
                        Error err = null;
                        IntPtr hDim = TM1DimensionHandleGet(hWorkPool, dim.DimName, ref err);
                        // If the dimension handle cannot be found, the title keeps the element
                        // name and gets no attributes.
                        if (hDim != IntPtr.Zero)
                        {
                            try
                            {
                                string title_desc = "";
                                IntPtr hElmsLst = TM1ObjectListHandleByNameGet(hWorkPool, hDim, TM1DimensionElements(), title);
                                if (hElmsLst != IntPtr.Zero)
                                {
                                    // An empty "Name" attribute value leaves dim.Name as the
                                    // element name.
                                    IntPtr hAttbsList = TM1ObjectListHandleByNameGet(hWorkPool, hElmsLst, TM1ObjectAttributes(), "Name");
                                    if (hAttbsList != IntPtr.Zero)
                                    {
                                        title_desc = TM1ObjectAttributeValueGet(hWorkPool, hElmsLst, hAttbsList);
                                        if (!string.IsNullOrEmpty(title_desc))
                                            dim.Name = title_desc;
                                    }

                                    // Attributes are added in definition order, and entries with
                                    // empty names are skipped.
                                    foreach (var attb in tDimDefn.Attributes)
                                    {
                                        string atrbName = attb.Name;

                                        if (!string.IsNullOrEmpty(atrbName))
                                        {
                                            ESAttribute atrb = new ESAttribute();
                                            atrb.Name = atrbName;

                                            hAttbsList = TM1ObjectListHandleByNameGet(hWorkPool, hElmsLst, TM1ObjectAttributes(),
                                                atrbName);
                                            // An attribute whose handle cannot be resolved is
                                            // still added, with no value set.
                                            if (hAttbsList != IntPtr.Zero)
                                            {
                                                atrb.Value = TM1ObjectAttributeValueGet(hWorkPool, hElmsLst, hAttbsList);
                                            }
                                            dim.Attributes.Add(atrb);
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }

                // Build RowDimensions
                view.RowTemplate = new ESRow();
                // Row dimensions are created with attribute names only. Values are left for the
                // actual read to fill.
                foreach (var rDimDefn in viewDefn.RowDims)
                {
                    ESRowDimension rDim = new ESRowDimension();
                    rDim.DimName = rDimDefn.Name;
                    view.RowTemplate.RowDimensions.Add(rDim);

                    foreach (var attb in rDimDefn.Attributes)
                    {
                        string atrbName = attb.Name;
                        ESAttribute atrb = new ESAttribute();
                        atrb.Name = atrbName;
                        rDim.Attributes.Add(atrb);
                    }
                }

                // Build the columns for the row template
                foreach (var col in viewDefn.ColumnDims)
                {
                    // The name is appended before the subset check, although an early return below
                    // discards it anyway.
                    colDims += col.Name + "|";
                    IntPtr hColSubsList = IntPtr.Zero;
                    try
                    {
                        hColSubsList = TM1SubsetHandleByDefn(hWorkPool, col);
                    }
                    catch { } //Sometimes it fails

                    // A missing or empty column subset aborts the whole skeleton with null, rather
                    // than producing a view with fewer columns.
                    if (hColSubsList == IntPtr.Zero)
                    {
                        TM1ValPoolDestroy(hWorkPool);
                        return null;
                    }

                    // Subset element indexes are 1-based, so the loop below runs from 1 to subsCnt
                    // inclusive.
                    int subsCnt = TM1ObjectListCountGet(hWorkPool, hColSubsList, TM1SubsetElements());
                    if (subsCnt == 0)
                    {
                        TM1ValPoolDestroy(hWorkPool);
                        return null;
                    }

                    for (int idx = 1; idx <= subsCnt; idx++)
                    {
                        IntPtr elmt = TM1ObjectListHandleByIndexGet(hWorkPool, hColSubsList, TM1SubsetElements(), idx);
                        string colTitle = TM1ValStringGet(TM1ObjectPropertyGet(hWorkPool, elmt, TM1ObjectName()));

                        // Build the Columns for the Row Template
                        if (!string.IsNullOrEmpty(colTitle))
                        {
                            IntPtr colAtrb = TM1ObjectListHandleByNameGet(hWorkPool, elmt, TM1ObjectAttributes(), "Name");
                            TM1ValStringGet(TM1ObjectAttributeValueGet(hWorkPool, elmt, colAtrb, true));
                            ESColumn column = new ESColumn();
                            // Every template column starts at zero, and the template carries no
                            // column titles.
                            column.Value = 0;
                            view.RowTemplate.Columns.Add(column);
                        }
                    }
                }

                // Build Row set dim order
                view.RowSet = new ESRowSet();
                // The trailing separator is trimmed, so for example "Period|Measure|" becomes
                // "Period|Measure".
                if (colDims.EndsWith("|"))
                    colDims = colDims.Remove(colDims.Length - 1, 1);
                view.RowSet.ColDims = colDims;
            }
            catch (Exception)
            {
                // Any exception during the build returns null rather than a partly built view.
                view = null;
            }

            return view;
        }

        /// <summary>
        /// Clears the values of the specified view.
        /// </summary>
        /// <param name="viewDefn"></param>
        protected void TM1ViewClearByDefn(ESViewDefn viewDefn)
        {
            // Defaults to a public view.
            TM1ViewClearByDefn(viewDefn, false);
        }

        /// <summary>
        /// Reads the view, then writes it back with the clearing flag set. The caller's definition
        /// is changed in the process: UseRowNames and Clear stay true afterwards. Exceptions
        /// propagate to the caller.
        /// </summary>
        protected void TM1ViewClearByDefn(ESViewDefn viewDefn, bool privateView)
        {
            IntPtr hWorkPool = IntPtr.Zero;

            try
            {
                ///////////////////////////////////////////////////////////////////////////////////////////////////
                // Create work pool and handle for the view
                ///////////////////////////////////////////////////////////////////////////////////////////////////
                hWorkPool = TM1ValPoolCreate();
                IntPtr hView = TM1ViewHandleByDefn(hWorkPool, viewDefn, privateView);
                // These flags are set after the handle is created and before the read, so they
                // affect the read and the write but not how the handle was built.
                viewDefn.UseRowNames = true;
                viewDefn.Clear = true;

                ESPublishedView pView = new ESPublishedView()
                {
                    Results = new ESResponse() { Results = TM1ViewFromHandle(hView, viewDefn) },
                    ViewDefn = viewDefn
                };

                // Clear the view
                TM1ViewWrite(pView, true);
            }
            finally
            {
                // The pool is destroyed after the write, so hView stays valid for both the read
                // and the write.
                TM1ValPoolDestroy(hWorkPool);
            }

        }

        /// <summary>
        /// The view is never registered on the server through this overload.
        /// </summary>
        protected IntPtr TM1ViewHandleByDefn(IntPtr hWorkPool, ESViewDefn viewDefn, bool privateView = false)
        {
            // Resolves to the overload with separate registerView and privateView arguments.
            return TM1ViewHandleByDefn(hWorkPool, viewDefn, false, privateView);
        }

        private IntPtr TM1ViewHandleByDefn(IntPtr hWorkPool, ESViewDefn viewDefn, bool registerView, bool privateView)
        {
            bool isShortLimit = false;
            // A threshold of 0 is passed, and the resulting threshold flag lands in a local that
            // is discarded.
            return TM1ViewHandleByDefn(hWorkPool, viewDefn, registerView, 0, ref isShortLimit, privateView);
        }

        private IntPtr TM1ViewHandleByDefn(IntPtr hWorkPool, ESViewDefn viewDefn, bool registerView, int largeViewThreshold, ref bool isAboveThreshold, bool privateView)
        {
            bool isShortLimit = false;
            // The short-limit flag produced by the full overload is discarded, and only
            // isAboveThreshold reaches the caller.
            return TM1ViewHandleByDefn(hWorkPool, viewDefn, registerView, largeViewThreshold, ref isAboveThreshold, ref isShortLimit, privateView);
        }
        #endregion
    }
}
