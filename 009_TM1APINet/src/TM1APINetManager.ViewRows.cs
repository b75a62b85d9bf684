/*
 * Builds an ESView from a view handle. It constructs the view array, fetches the column and title
 * subsets in parallel, and reads the dimension, row and column counts. It then fills in titles,
 * column headers, view properties and a blank row template before loading data rows. Data rows
 * load in batches with double buffering: the calling thread reads row indexes, row subsets and
 * cell values for one batch into one of two pool pairs and one of two ViewProcessingOptions, while
 * a background task turns the previous batch into ESRow objects from the other pair. Cell values
 * are written into pools row by row and read back by running indexes in the same order, so the
 * fetch and read loops must stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using ESObjects;
using RenneNia;
using System.Threading;
using System.Threading.Tasks;
using EvviTix.ES;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        /// <summary>
        /// Returns null for a zero handle. Otherwise it returns the built view, whose rows are
        /// either in RowSet or were handed to OnObjectCreated instead. The finally block destroys
        /// the view array and the pools created here, including the per-row-dimension member and
        /// parent pools, even when a step throws.
        /// </summary>
        private ESView TM1ViewFromHandle(IntPtr hView, ESViewDefn viewDefn, ViewProcessingOptions options)
        {
            List<Task> taskArray = new List<Task>();
            if (hView == IntPtr.Zero)
                return null;
            ESView view = new ESView();
            view.RowSet = new ESRowSet();
            view.RowSet.Rows = new List<ESRow>();
            view.ColumnAttributes = new List<ESColumnAttribute>();
            IntPtr hMasterPool = IntPtr.Zero;
            IntPtr hViewArrayPool = IntPtr.Zero;
            IntPtr hViewDataPoolBatch1 = IntPtr.Zero;
            IntPtr hViewDataPoolBatch2 = IntPtr.Zero;
            IntPtr hViewFormattedDataPoolBatch1 = IntPtr.Zero;
            IntPtr hViewFormattedDataPoolBatch2 = IntPtr.Zero;


            #region Constructing Pools to join threads
            // The master pool holds property and count results read from the view. The view-array
            // pool is handed to the construct task and lives until finally.
            hMasterPool = TM1ValPoolCreate();
            hViewArrayPool = TM1ValPoolCreate();
            #endregion

            bool rowLimitTest = ((options.RowLimit > 0) || options.IsPreview);
            Task fetchTask = null;

            try
            {
                taskArray = new List<Task>();
                // Building the view array runs in the background while the subset tasks are set
                // up. It must finish before any count or cell value is read, which the Wait below
                // ensures.
                Task constructTask = new Task(() => {
                    WriteLog(LogLevel.Debug, AppSection.View, "View [" + options.CubeName + "." + options.ViewName + "] - Constructing view array");
                    TM1ViewArrayConstruct(hViewArrayPool, hView);
                    WriteLog(LogLevel.Debug, AppSection.View, "View [" + options.CubeName + "." + options.ViewName + "] - View construction complete");
                });
                constructTask.Start();

                for (int i = 0; i < viewDefn.ColumnDims.Count(); i ++)
                {
                    // Copied into a local so each lambda captures its own index rather than the
                    // shared loop variable, which would hold Count() by the time the task runs.
                    int dimIndex = i;
                    // The fetched subset is stored on both the definition and the matching column
                    // options. TM1ViewProcessColumns later indexes these members.
                    taskArray.Add(new Task(() => { (viewDefn.ColumnDims[dimIndex])._subset = options.ColumnOptions[dimIndex].Subset = TM1ViewGetSubset(viewDefn.ColumnDims[dimIndex]); }));
                }

                for (int i = 0; i < viewDefn.TitleDims.Count(); i++)
                {
                    int dimIndex = i;
                    taskArray.Add(new Task(() => { (viewDefn.TitleDims[dimIndex])._subset = options.TitleOptions[dimIndex].Subset = TM1ViewGetSubset(viewDefn.TitleDims[dimIndex]); }));
                }

                // Row dimensions get no subset task here. Instead each gets a member pool and a
                // parent pool, which both option sets share across all batches and which finally
                // destroys.
                for (int i = 0; i < viewDefn.RowDims.Count(); i ++)
                {
                    options.RowOptions[i].SubsetProcessingOptions.hSubsetMemberPool = TM1ValPoolCreate();
                    options.RowOptions[i].SubsetProcessingOptions.hParentMemberPool = TM1ValPoolCreate();
                }
                
                foreach (Task t in taskArray)
                {
                    t.Start();
                }

                // Both waits must complete before the counts below, because those read the
                // constructed array and the column subsets.
                constructTask.Wait();
                Task.WaitAll(taskArray.ToArray());

                //Gather dimensions and columns
                WriteLog(LogLevel.Debug, AppSection.View, "View [" + options.CubeName + "." + options.ViewName + "] - Gathering view information");
                // Dimension counts come from the sizes of the view's column, row and title subset
                // arrays. The row and column counts include the header rows and the row-dimension
                // columns, which later code skips.
                options.NumColumnDims = TM1ValArrayMaxSize(TM1ObjectPropertyGet(hMasterPool, hView, TM1ViewColumnSubsets()));
                options.NumRowDims = TM1ValArrayMaxSize(TM1ObjectPropertyGet(hMasterPool, hView, TM1ViewRowSubsets()));
                options.NumTitleDims = TM1ValArrayMaxSize(TM1ObjectPropertyGet(hMasterPool, hView, TM1ViewTitleSubsets()));
                options.NumRows = TM1ViewArrayRowCount(hMasterPool, hView);
                options.NumColumns = TM1ViewArrayColumnCount(hMasterPool, hView);

                // Process Title Dimensions
                TM1ViewProcessTitles(view, hView, options);

                //Build Columns
                TM1ViewProcessColumns(view, hView, options);

                //Property Bag
                TM1ViewLoadESViewProperties(view, hView, viewDefn, options);

                // The callback receives the view before any rows. By then titles, columns,
                // properties and the row template are set.
                if (options.OnObjectCreated != null)
                    options.OnObjectCreated(view);

                //Determine range to process
                int batchStartRow = 1;
                //The first rows hold the column dimensions
                int viewDataStartRow = options.StartRow + options.NumColumnDims;
                // An EndRow of 0 means up to the last row of the array.
                int viewDataEndRow = options.EndRow == 0 ? options.NumRows : options.EndRow;
                // The limit counts from viewDataStartRow. For example, StartRow 0 with one column
                // dimension and RowLimit 50 gives an end row of 51. The end row never passes the
                // view's own end.
                if (options.RowLimit > 0 && viewDataStartRow + options.RowLimit < viewDataEndRow)
                    viewDataEndRow = viewDataStartRow + options.RowLimit;

                //Get View row member size
                WriteLog(LogLevel.Debug, AppSection.View, "View [" + options.CubeName + "." + options.ViewName + "] - Building rows. Batch size [" + options.ChunkSize + "]. Total rows to process [" + (viewDataEndRow - viewDataStartRow) + "].");
                // batchStartRow2 is the first array row of the current batch. batchStartRow only
                // numbers batches for the log.
                int batchStartRow2 = viewDataStartRow;
                int batchEndRow = viewDataEndRow;

                options.IsFirstRow = true;
                // The toggle picks which options set and which pool pair the current batch uses:
                // true means options with the Batch1 pools, false means options2 with the Batch2
                // pools.
                bool batchPoolToggle = true;

                // Two data pools and two formatted pools let one batch be fetched while the
                // background task is still reading the previous batch.
                hViewDataPoolBatch1 = TM1ValPoolCreate();
                hViewDataPoolBatch2 = TM1ValPoolCreate();
                hViewFormattedDataPoolBatch1 = TM1ValPoolCreate();
                hViewFormattedDataPoolBatch2 = TM1ValPoolCreate();

                //Initialize a new options for the second processing thread
                ViewProcessingOptions options2 = options.Clone();
                // The callback is assigned explicitly so that rows built from options2 go to the
                // same handler.
                options2.OnObjectCreated = options.OnObjectCreated;

                //Shallow clone each subset processing options into the second options class
                for (int i = 0; i < viewDefn.RowDims.Count(); i ++)
                {
                    // Both option sets get the same pool and subset handles, so only the handles
                    // on options need destroying in finally.
                    options2.RowOptions[i].SubsetProcessingOptions.hSubsetMemberPool = options.RowOptions[i].SubsetProcessingOptions.hSubsetMemberPool;
                    options2.RowOptions[i].SubsetProcessingOptions.hParentMemberPool = options.RowOptions[i].SubsetProcessingOptions.hParentMemberPool;
                    options2.RowOptions[i].SubsetDefn._hSubset = options.RowOptions[i].SubsetDefn._hSubset;
                    // Without cache, new member and reference arrays of DimensionMemberCount + 1
                    // slots are created and shared by both sets. With cache, options2 reuses the
                    // arrays on options. Either way, both sets point at the same arrays.
                    if (options.RowOptions[i].SubsetProcessingOptions.UsingCache == false)
                    {
                        options.RowOptions[i].SubsetProcessingOptions.PoolMembers = options2.RowOptions[i].SubsetProcessingOptions.PoolMembers = new PoolMember[options.RowOptions[i].SubsetProcessingOptions.DimensionMemberCount + 1];
                        options.RowOptions[i].SubsetProcessingOptions.ReferenceMembers = options2.RowOptions[i].SubsetProcessingOptions.ReferenceMembers = new ESMember[options.RowOptions[i].SubsetProcessingOptions.DimensionMemberCount + 1];
                    }
                    else
                    {
                        options2.RowOptions[i].SubsetProcessingOptions.PoolMembers = options.RowOptions[i].SubsetProcessingOptions.PoolMembers;
                        options2.RowOptions[i].SubsetProcessingOptions.ReferenceMembers = options.RowOptions[i].SubsetProcessingOptions.ReferenceMembers;
                    }
                }

                //Start processing in chunks
                while (batchStartRow2 < viewDataEndRow)
                {
                    WriteLog(LogLevel.Debug, AppSection.View, "Batch # " + batchStartRow + " started for view [" + options.CubeName + "." + options.ViewName + "]");
                    // For example, with a start of 1, an end of 251 and a ChunkSize of 100,
                    // batches cover [1,101), [101,201) and [201,251). A ChunkSize of 0 or less
                    // makes one batch covering the whole range.
                    batchEndRow = batchStartRow2 + options.ChunkSize;
                    if (options.ChunkSize <= 0 || (batchStartRow2 + options.ChunkSize > viewDataEndRow))
                    {
                        batchEndRow = viewDataEndRow;
                    }

                    // Batches alternate between the two option sets, so the background task can
                    // read one set while this thread loads the next batch into the other.
                    ViewProcessingOptions prcOptions = options;
                    ViewProcessingOptions nextPrcOptions = options2;

                    if (!batchPoolToggle)
                    {
                        prcOptions = options2;
                        nextPrcOptions = options;
                    }

                    //Build slice
                    TM1ViewLoadRowIndexes(hView, batchStartRow2, batchEndRow, prcOptions);
                    // Both helpers write into prcOptions. The first fills SubsetIndexes for the
                    // batch rows and the second fills the Subset of each row dimension. The
                    // background task later reads both through TM1ViewBuildRow.
                    TM1ViewLoadRowSubsets(hView, batchStartRow2, batchEndRow, prcOptions);

                    WriteLog(LogLevel.Debug, AppSection.View, "Loading view data values from [" + options.CubeName + "." + options.ViewName + "]");
                    for (int j = batchStartRow2; j < batchEndRow; j++)
                    {
                        // Array columns are 1-based, so data cells start after the row-dimension
                        // columns, and rows are also passed 1-based as j + 1. Values go in row by
                        // row and column by column, the order in which TM1ViewBuildRow reads them
                        // back.
                        for (int i = options.NumRowDims + 1; i <= options.NumColumns; i++)
                        {
                            TM1ViewArrayValueGet(batchPoolToggle ? hViewDataPoolBatch1 : hViewDataPoolBatch2, hView, i, j + 1);
                            TM1ViewArrayFormattedValueGet(batchPoolToggle ? hViewFormattedDataPoolBatch1 : hViewFormattedDataPoolBatch2, hView, i, j + 1);
                        }
                    }

                    if (fetchTask != null)
                    {
                        // Waiting here ensures the previous batch has finished reading its pools
                        // before they are destroyed. Those pools are the pair the current toggle
                        // did not pick.
                        fetchTask.Wait();
                        TM1ValPoolDestroy(batchPoolToggle ? hViewDataPoolBatch2 : hViewDataPoolBatch1);
                        TM1ValPoolDestroy(batchPoolToggle ? hViewFormattedDataPoolBatch2 : hViewFormattedDataPoolBatch1);
                        // The freed pair is recreated at once so the next batch, which flips the
                        // toggle, finds empty pools.
                        if (batchPoolToggle)
                        {
                            hViewDataPoolBatch2 = TM1ValPoolCreate();
                            hViewFormattedDataPoolBatch2 = TM1ValPoolCreate();
                        }
                        else
                        {
                            hViewDataPoolBatch1 = TM1ValPoolCreate();
                            hViewFormattedDataPoolBatch1 = TM1ValPoolCreate();
                        }
                    }

                    // The pool handles and row range are copied into locals so the task keeps this
                    // batch's values after the loop variables move on.
                    IntPtr hViewPool = batchPoolToggle ? hViewDataPoolBatch1 : hViewDataPoolBatch2;
                    IntPtr hViewFormattedDataPool = batchPoolToggle ? hViewFormattedDataPoolBatch1 : hViewFormattedDataPoolBatch2;
                    int fetchStartRow = batchStartRow2;
                    int fetchEndRow = batchEndRow;
                    fetchTask = new Task(() => {
                        TM1ViewProcessRows(hViewPool, hViewFormattedDataPool, view, hView, fetchStartRow, fetchEndRow, prcOptions);
                    });
                    fetchTask.Start();
    
                    Thread.Sleep(100);

                    //Pass objects for next set
                    for (int i = 0; i < viewDefn.RowDims.Count(); i ++)
                    {
                        // The next batch continues where this one ended, so the position and root
                        // state are carried over to the other option set.
                        nextPrcOptions.RowOptions[i].SubsetProcessingOptions.SubsetIndex = prcOptions.RowOptions[i].SubsetProcessingOptions.SubsetIndex;
                        nextPrcOptions.RowOptions[i].SubsetProcessingOptions.ReferenceIndex = prcOptions.RowOptions[i].SubsetProcessingOptions.ReferenceIndex;
                        nextPrcOptions.RowOptions[i].SubsetProcessingOptions.RootList = prcOptions.RowOptions[i].SubsetProcessingOptions.RootList;
                    }

                    // The next batch starts at this batch's end row and uses the other options and
                    // pool pair.
                    batchPoolToggle = !batchPoolToggle;
                    batchStartRow++;
                    batchStartRow2 = batchEndRow;
                }

                // This is the requested range, counted from the bounds rather than from rows
                // actually built.
                int viewRowsProcessed = viewDataEndRow - viewDataStartRow;
                WriteLog(LogLevel.Debug, AppSection.View, "Loaded view [" + options.CubeName + "." + options.ViewName + "] - (" + viewRowsProcessed + " rows x " + options.NumColumns + " columns)");

                // The last batch's task is not awaited inside the loop, so it is awaited here,
                // before finally destroys its pools.
                if (fetchTask != null)
                    fetchTask.Wait();


            }
            finally
            {
                // If an exception occurred before the batch pools were created, their handles are
                // still IntPtr.Zero here.
                TM1ViewArrayDestroy(hMasterPool, hView);
                TM1ValPoolDestroy(hViewArrayPool);
                TM1ValPoolDestroy(hViewDataPoolBatch1);
                TM1ValPoolDestroy(hViewDataPoolBatch2);

                TM1ValPoolDestroy(hViewFormattedDataPoolBatch1);
                TM1ValPoolDestroy(hViewFormattedDataPoolBatch2);

                TM1ValPoolDestroy(hMasterPool);

                for (int i = 0; i < viewDefn.RowDims.Count(); i ++)
                {
                    // The null check skips row options that have no subset processing options.
                    if (options.RowOptions[i].SubsetProcessingOptions != null)
                    {
                        TM1ValPoolDestroy(options.RowOptions[i].SubsetProcessingOptions.hSubsetMemberPool);
                        TM1ValPoolDestroy(options.RowOptions[i].SubsetProcessingOptions.hParentMemberPool);
                    }
                }

            }
            return view;
        }

        #region View Helpers

        /// <summary>
        /// Fills each row dimension's SubsetIndexes with one entry per batch row, taken from the
        /// row-dimension cells of the batch's rows. For example, with 2 row dimensions, startRow 10
        /// and endRow 12, pool slots 0 and 1 hold row 10's two cells and slots 2 and 3 hold row
        /// 11's, so slot 3 lands in RowOptions[1].SubsetIndexes[1]. An empty range leaves
        /// zero-length arrays.
        /// </summary>
        public void TM1ViewLoadRowIndexes(IntPtr hView, int startRow, int endRow, ViewProcessingOptions options)
        {
            int i = 0;
            //Intermediate values
            IntPtr hViewDataPool = TM1ValPoolCreate();

            WriteLog(LogLevel.Debug, AppSection.View, "Loading row member indexes for view [" + options.CubeName + "." + options.ViewName + "]");
            try
            {
                //Initialize arrays - one value for every dimension for every row
                for (int i2 = 0; i2 < options.NumRowDims; i2++)
                {
                    // The arrays are replaced for each batch, so indexes are batch-relative:
                    // position 0 is startRow.
                    options.RowOptions[i2].SubsetIndexes = new int[endRow - startRow];
                }

                //Preliminary fetch of values we'll need later in our object pool
                for (int j = startRow; j < endRow; j++)
                {
                    // All values are fetched into the pool first and then read back by a running
                    // counter, so the two loops must visit cells in the same order.
                    for (int i2 = 0; i2 < options.NumRowDims; i2++)
                    {
                        TM1ViewArrayValueGet(hViewDataPool, hView, i2 + 1, j + 1);
                    }
                }

                i = 0;
                //Process rows
                for (int j = startRow; j < endRow; j++)
                {
                    for (int i2 = 0; i2 < options.NumRowDims; i2++)
                    {
                        options.RowOptions[i2].SubsetIndexes[j - startRow] = TM1ValIndexGet(TM1ValPoolGet(hViewDataPool, i++));
                    }
                }
            }
            finally
            {
                TM1ValPoolDestroy(hViewDataPool);
            }

        }

        /// <summary>
        /// Rebuilds the Subset of every entry in RowOptions for the given batch range, running one
        /// task per dimension. It returns only after all tasks have finished.
        /// </summary>
        public void TM1ViewLoadRowSubsets(IntPtr hView, int startRow, int endRow, ViewProcessingOptions options)
        {
            List<Task> taskList = new List<Task>();
            for (int i = 0; i < options.RowOptions.Length; i ++)
            {
                // dimOptions and hSubset are declared inside the loop, so each task captures its
                // own dimension.
                DimProcessingOptions dimOptions = options.RowOptions[i];

                IntPtr hSubset = dimOptions.SubsetDefn._hSubset;
                taskList.Add(new Task(() => {
                    if (dimOptions.Subset == null)
                        dimOptions.Subset = new ESSubset();
                    // BreakHierarchy is forced to true for this call only, then set back to its
                    // previous value on the shared subset definition.
                    bool cachedBreak = dimOptions.SubsetDefn.BreakHierarchy;
                    dimOptions.SubsetDefn.BreakHierarchy = true;
                    TM1SubsetFromIndexList(dimOptions, hSubset, startRow, endRow);
                    dimOptions.SubsetDefn.BreakHierarchy = cachedBreak;
                }));
            }

            foreach (Task t in taskList)
                t.Start();

            Task.WaitAll(taskList.ToArray());
        }

        /// <summary>
        /// Adds one ESDimension per title dimension to the view, appending to an existing list if
        /// there is one. Its member is the first member of the title subset, or null when the
        /// subset is missing or empty.
        /// </summary>
        public void TM1ViewProcessTitles(ESView view, IntPtr hView, ViewProcessingOptions options)
        {

            WriteLog(LogLevel.Debug, AppSection.View, "Loading title members for view [" + options.CubeName + "." + options.ViewName + "]");
            var titleDimension = (view.TitleDimensions = view.TitleDimensions ?? new List<ESDimension>());
            for (int i = 0; i < options.NumTitleDims; i ++)
            {
                ESMember thisTitleMember = null;

                if (options.TitleOptions[i].Subset != null && options.TitleOptions[i].Subset.Members != null && options.TitleOptions[i].Subset.Members.Count > 0)
                    thisTitleMember = options.TitleOptions[i].Subset.Members[0];

                ESDimension newDimension = new ESDimension(thisTitleMember);
                newDimension.DimName = options.TitleOptions[i].DimName;
                titleDimension.Add(newDimension);
            }
        }

        /// <summary>
        /// Builds options.Columns, one entry per data column, from the header rows of the view
        /// array. Each header cell's index is 1-based, hence the - 1 before indexing the column
        /// subset. With several column dimensions, the first header row creates the column and
        /// later rows append with "_", so members A then B give the ID and Name "A_B".
        /// </summary>
        public void TM1ViewProcessColumns(ESView view, IntPtr hView, ViewProcessingOptions options)
        {
            int i = 0;

            //Intermediate values
            IntPtr hViewDataPool = TM1ValPoolCreate();

            WriteLog(LogLevel.Debug, AppSection.View, "Loading column members for view [" + options.CubeName + "." + options.ViewName + "]");
            try
            {
                options.Columns = new ESColumn[options.NumColumns - options.NumRowDims];
                //Preliminary fetch of values we'll need later in our object pool
                for (int j = 0; j < options.NumColumnDims; j++)
                {
                    // In 1-based array terms, header rows are 1 to NumColumnDims and data columns
                    // are NumRowDims+1 to NumColumns. The second loop reads the pool back in this
                    // same order.
                    for (int k = options.NumRowDims; k < options.NumColumns; k++)
                    {
                        TM1ViewArrayValueGet(hViewDataPool, hView, k + 1, j + 1);
                    }
                }

                i = 0;

                //Process Columns
                for (int j = 0; j < options.NumColumnDims; j++)
                {
                    for (int k = options.NumRowDims; k < options.NumColumns; k++)
                    {
                        int columnMemberIndex = TM1ValIndexGet(TM1ValPoolGet(hViewDataPool, i++)) - 1;
                        ESMember columnMember = options.ColumnOptions[j].Subset.Members[columnMemberIndex];
                        ESColumn col = options.Columns[k - options.NumRowDims];

                        if (col == null)
                        {
                            options.Columns[k - options.NumRowDims] = new ESColumn(columnMember);
                        }

                        else
                        {
                            col.ID = col.ID + "_" + columnMember.ID;
                            col.Name = col.Name + "_" + columnMember.Name;
                        }
                    }
                }
            }
            finally
            {
                TM1ValPoolDestroy(hViewDataPool);
            }
        }


        /// <summary>
        /// Builds one ESRow per row in [startRow, endRow) from the given pools, whose values must
        /// follow the order written by the fetch loop in TM1ViewFromHandle. Rows go to
        /// OnObjectCreated when it is set, and otherwise into the view's RowSet.
        /// </summary>
        public void TM1ViewProcessRows(IntPtr hViewDataPool, IntPtr hViewFormatDataPool, ESView esView, IntPtr hView, int startRow, int endRow, ViewProcessingOptions options)
        {
            int viewDataPoolIdx = 0;
            int viewFormatDataPoolIdx = 0;
            uint stringValueType = TM1ValTypeString();
            uint realValueType = TM1ValTypeReal();

            WriteLog(LogLevel.Debug, AppSection.View, "Creating row data for [" + options.CubeName + "." + options.ViewName + "]");
            //Process rows and make calls for columns in each row
            int rowNum = 0;
            // rowNum restarts at 0 on each call, matching the batch-relative SubsetIndexes and
            // subset members loaded for the same range.
            for (int i = startRow; i < endRow; i++)
            {
                ESRow row = TM1ViewBuildRow(hViewDataPool, hViewFormatDataPool, rowNum++, false, ref viewDataPoolIdx, ref viewFormatDataPoolIdx, options);
                row.RefParent = esView;
                if (options.OnObjectCreated != null)
                    options.OnObjectCreated(row);
                else
                    esView.RowSet.Rows.Add(row);
            }
        }

        /// <summary>
        /// Builds a blank row with the view's shape. Zero handles and dummy indexes are passed
        /// because the empty-row path never reads the pools.
        /// </summary>
        private ESRow TM1ViewBuildRowTemplate(ViewProcessingOptions options)
        {
            int loopDummy = 0;
            int loopDummy2 = 0;
            return TM1ViewBuildRow(IntPtr.Zero, IntPtr.Zero, 0, true, ref loopDummy, ref loopDummy2, options);
        }


        /// <summary>
        /// For each row dimension, produces an ESRowDimension from the row's member, or a blank one
        /// when emptyRow is set, and then one ESColumn per data column. A non-empty row takes one
        /// value from each pool per data column and advances poolIdx and formattedDataPoolIdx, so
        /// successive calls walk the pools row by row.
        /// </summary>
        private ESRow TM1ViewBuildRow(IntPtr hViewDataPool, IntPtr hViewFormatDataPool, int idxRowNum,
                                        bool emptyRow, ref int poolIdx, ref int formattedDataPoolIdx, ViewProcessingOptions options)
        {
            uint stringValueType = TM1ValTypeString();
            uint realValueType = TM1ValTypeReal();

            ESRow row = new ESRow();
            for (int j = 0; j < options.NumRowDims; j++)
            {
                ESMember rowMember = null;
                if (!emptyRow)
                {
                    int rowMemberIndex = options.RowOptions[j].SubsetIndexes[idxRowNum];
                    // The member is taken from this batch's subset for the dimension, using the
                    // batch-relative row number.
                    rowMember = options.RowOptions[j].Subset.Members[idxRowNum];
                }
                else
                {
                    //If the processing options have a subset, pull the ID and Name from the first member of the subset format the new row.
                    //(Occurs when using processing options from view preview)
                    if (options.RowOptions[j].Subset != null && options.RowOptions[j].Subset.Members != null && options.RowOptions[j].Subset.Members.Count > 0)
                    {
                        // For the template, a clone of the first subset member supplies the
                        // structure; its values are blanked further down.
                        rowMember = options.RowOptions[j].Subset.Members[0].Clone();
                    }
                    else
                    {
                        DimProcessingOptions dimOptions = options.RowOptions[j];
                        rowMember = new ESMember();
                        if (dimOptions.SubsetDefn.Attributes != null)
                        {
                            int hiddenAttributes = 0;
                            foreach (TM1AttributeDefn att in dimOptions.SubsetDefn.Attributes)
                            {
                                // The counter tracks each attribute's position, hidden or not. For
                                // example, with CaptionAttributeIndex 1, RemoveCaptionAttribute
                                // set and three attributes, the first and third are added and the
                                // second is skipped.
                                if (hiddenAttributes == dimOptions.SubsetProcessingOptions.CaptionAttributeIndex && dimOptions.SubsetProcessingOptions.RemoveCaptionAttribute)
                                {
                                    hiddenAttributes++;
                                    continue;
                                }

                                ESAttribute attCell = new ESAttribute();
                                attCell.Name = att.Name;
                                rowMember.Attributes.Add(attCell);
                                hiddenAttributes++;
                            }
                        }

                        if (dimOptions.SubsetDefn.IncludeHierarchy)
                        {
                            rowMember.Hierarchy = new List<ESMember>();
                            // Adds one blank hierarchy member per lineage level up to
                            // MaxLineageDepth, each given a clone of the attribute list when
                            // IncludeAttributesInHierarchy is set.
                            for (int i2 = 0; i2 < dimOptions.SubsetProcessingOptions.MaxLineageDepth; i2++)
                            {
                                ESMember newHierarchyMember = new ESMember();
                                if (dimOptions.SubsetDefn.IncludeAttributesInHierarchy)
                                {
                                    newHierarchyMember.Attributes = rowMember.Attributes.Clone();
                                }
                                rowMember.Hierarchy.Add(newHierarchyMember);
                            }
                        }
                    }
                }
                ESRowDimension rowDimension = new ESRowDimension();
                rowDimension.ID = rowMember.ID;
                rowDimension.Name = rowMember.Name;
                rowDimension.ParentID = rowMember.ParentId;
                rowDimension.Hierarchy = rowMember.Hierarchy;
                rowDimension.Attributes = rowMember.Attributes;

                // Template values are cleared: names and IDs become empty, numeric attributes
                // become 0 and all other attributes the empty string.
                if (emptyRow)
                {
                    if (rowDimension.Hierarchy != null)
                    {
                        foreach (ESMember attMember in rowDimension.Hierarchy)
                        {
                            attMember.Name = "";
                            attMember.ID = "";

                            //Attributes for hierarchy members
                            if (attMember.Attributes != null)
                            {
                                foreach (ESAttribute att in attMember.Attributes)
                                {
                                    if (att.DataType == ESAttributeType.Numeric)
                                        att.Value = 0;
                                    else
                                        att.Value = "";
                                }
                            }
                        }
                    }

                    //Parent level attributes
                    if (rowDimension.Attributes != null)
                    {
                        foreach (ESAttribute att in rowDimension.Attributes)
                        {
                            if (att.DataType == ESAttributeType.Numeric)
                                att.Value = 0;
                            else
                                att.Value = "";
                        }
                    }

                }
                rowDimension.DimName = options.RowOptions[j].DimName;
                row.RowDimensions.Add(rowDimension);

            }

            // Data columns follow the row-dimension columns, so options.Columns is indexed from 0
            // by subtracting NumRowDims.
            for (int i = options.NumRowDims; i < options.NumColumns; i++)
            {
                ESColumn colMemb = options.Columns[i - options.NumRowDims];
                ESColumn colT = new ESColumn();

                colT.ID = colMemb.ID;
                colT.Name = colMemb.Name;

                if (!emptyRow)
                {
                    IntPtr hDataValue = TM1ValPoolGet(hViewDataPool, poolIdx++);
                    IntPtr hFormattedDataValue = TM1ValPoolGet(hViewFormatDataPool, formattedDataPoolIdx++);

                    long valueType = TM1ValType(hDataValue);
                    // Values of other types leave Value and FormattedValue unset, though both pool
                    // indexes still advance.
                    if (valueType == stringValueType)
                    {
                        colT.Value = TM1ValStringGet(hDataValue);
                        colT.FormattedValue = TM1ValStringGet(hFormattedDataValue);
                    }
                    else if (valueType == realValueType)
                    {
                        colT.Value = (decimal)TM1ValRealGet(hDataValue);
                        colT.FormattedValue = TM1ValStringGet(hFormattedDataValue);
                    }
                }
                else
                {
                    // The template gets an empty string for string-sourced columns and 0.0 for all
                    // others.
                    if (colMemb.SourceDataType == ESDataType.String)
                        colT.Value = "";
                    else
                        colT.Value = 0.0;
                }
                colT.DataType = colMemb.DataType;
                colT.SourceDataType = colMemb.SourceDataType;
                row.Columns.Add(colT);
            }
            return row;
        }

        /// <summary>
        /// Sets the names, the sandbox and spread flags, the column-dimension header string and the
        /// row template on the view. It relies on options.Columns, so TM1ViewProcessColumns must
        /// run first.
        /// </summary>
        private void TM1ViewLoadESViewProperties(ESView esView, IntPtr hView, ESViewDefn viewDefn, ViewProcessingOptions options)
        {
            //Build column string
            esView.ViewName = options.ViewName;
            esView.CubeName = options.CubeName;
            if (options.EnableSandboxes)
                esView.SandboxName = options.SandboxName;
            esView.SpreadConsolidations = options.SpreadConsolidations;
            string colHeader = "";
            string colDelm = null;
            // Column dimension names, with _objectPrefix removed, are joined by "|", so dimensions
            // Region and Product give "Region|Product". colDelm starts as null, so no separator
            // comes before the first name.
            for (int i = 0; i < options.NumColumnDims; i++)
            {
                string curColumnDim = RenneNia.TextUtils.RemovePrefix(options.ColumnOptions[i].DimName, this._objectPrefix);
                colHeader = colHeader + colDelm + curColumnDim;
                colDelm = "|";
            }
            esView.RowSet.ColDims = colHeader;
            esView.RowTemplate = TM1ViewBuildRowTemplate(options);
        }
        #endregion
    }
}
