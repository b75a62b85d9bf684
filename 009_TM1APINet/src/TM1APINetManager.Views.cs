/*
 * Reads TM1 cube views into managed ES objects through the native TM1 API, with an OData path for
 * listing view dimensions and a pass-through for SQL queries. Named views are found by cube and
 * then by view name, with the cube's private views tried before its public ones. Views are either
 * built whole or, for MDX, walked axis by axis into pools of dimension names, element IDs and
 * display names, which are then read back by running index to build rows, columns and cell values.
 * A separate pass adds member hierarchies to the row dimensions of a view that is already built,
 * taken either from a global dimension cache or from the server. Most pools a method creates are
 * released in its finally block, so results are copied into managed strings and objects before the
 * method returns.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;

using ESObjects;
using RenneNia;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {



        /// <summary>
        /// Lists a view's dimensions as ESDimensionItem entries in title, row, column order, each
        /// with a member count, and throws when the cube, the view or a title element cannot be
        /// resolved. On the OData path the count is the number of members in the view definition.
        /// On the native path, titles take the element count of the title object's subset element
        /// list; row and column slots take the subset element count only for unnamed subsets
        /// without an expression, and 0 otherwise. Cube and view handles are allocated in the
        /// caller's hWorkPool, which this method does not destroy.
        /// </summary>
        private ESList TM1ViewDimensions(nint hWorkPool, string CubeName, string ViewName, bool PrivateView = false)
        {
            ESList esList = new ESList { Items = new List<ESListItem>(), Type = ESListType.ViewDimensions };

            // hDim is reused: it holds the selected title element, then that element's parent
            // dimension, then the dimension of each row or column slot.
            nint hDim;
            nint hView;
            nint hCube;

            TupleInfo tupleInfo = new TupleInfo();
            TupleInfo tupleRowInfo = new TupleInfo();
            TupleInfo tupleColInfo = new TupleInfo();

            // dimType carries the kind of the current row or column slot from the type test to the
            // choice of count.
            string dimType = "";

            // The OData branch returns before any pool is created, so the finally block below
            // covers only the native path. A null definition is treated as a failure rather than
            // as an empty list.
            if (_use_OData)
            {
                ESViewDefn viewDefn = _oDataNet.GetViewDefn(CubeName, ViewName, 0, PrivateView);

                if (viewDefn == null)
                {
                    throw new Exception("Unable to get the list of view dimensions. Cube [" + CubeName + "], View [" + ViewName + "].");
                }

                // Titles, rows and columns are appended in the same order as on the native path,
                // so callers get one ordering either way.
                foreach (ESTitleDefn dim in viewDefn.TitleDims)
                {
                    esList.Items.Add(new ESDimensionItem(dim.Name, dim.Members.Count));
                }
                foreach (ESRowDefn dim in viewDefn.RowDims)
                {
                    esList.Items.Add(new ESDimensionItem(dim.Name, dim.Members.Count));
                }
                foreach (ESColumnDefn dim in viewDefn.ColumnDims)
                {
                    esList.Items.Add(new ESDimensionItem(dim.Name, dim.Members.Count));
                }

                return esList;

            }

            hDim = IntPtr.Zero;
            hView = IntPtr.Zero;
            dimType = "";

            // A zero handle means the cube was not found, and an error value carries the server's
            // message, so the two are checked separately to give distinct exceptions.
            hCube = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerCubes(), CubeName);
            if (hCube == IntPtr.Zero)
            {
                throw new Exception("Cube [" + CubeName + "] was not found or could not be accessed.");
            }

            if (TM1IsError(hCube))
            {
                throw new Exception("Error occured while accessing cube [" + CubeName + "]. Error received: " + TM1ValErrorString(hCube));
            }

            // The cube's private views are searched first, and the public list only when that
            // returns a zero handle, so a private view takes precedence over a public view with
            // the same name.
            hView = TM1ObjectPrivateListHandleByNameGet(hWorkPool, hCube, TM1CubeViews(), ViewName);
            if (hView == IntPtr.Zero)
            {
                hView = TM1ObjectListHandleByNameGet(hWorkPool, hCube, TM1CubeViews(), ViewName);
            }

            if (hView == IntPtr.Zero)
            {
                throw new Exception("View [" + ViewName + "] for cube [" + CubeName + "] was not found or could not be accessed.");
            }

            if (TM1IsError(hView))
            {
                throw new Exception("Error occurred while accessing view [" + ViewName + "] for cube [" + CubeName + "]. Error received: " + TM1ValErrorString(hView));
            }

            // These pools own the names and elements read below, and are destroyed when the list
            // is built.
            tupleInfo.hDimNamePool = TM1ValPoolCreate();
            tupleInfo.hElemPool = TM1ValPoolCreate();
            tupleInfo.hElemIDPool = TM1ValPoolCreate();
            tupleInfo.hElemNamePool = TM1ValPoolCreate();
            // Everything from here on reads through the pools above, so it sits in a try whose
            // finally destroys them even when a check throws.
            try
            {

            /* title dimensions */
            nint hViewSubsets = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewTitleSubsets());
            if (hViewSubsets == IntPtr.Zero)
            {
                throw new Exception("Error occurred while getting title dimensions for view [" + ViewName + "]");
            }
            if (TM1IsError(hViewSubsets))
            {
                throw new Exception("Error occurred while getting title dimensions for view [" + ViewName + "]. Error received: " + TM1ValErrorString(hViewSubsets));
            }

            tupleInfo.nDimCount = (int)(TM1ValArrayMaxSize(hViewSubsets));

            nint hRowSubsetsLocal = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewTitleSubsets());
            nint hTitleElements = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewTitleElements());
            // Title subsets and title elements are parallel arrays: slot i of the elements array
            // holds the index of the selected element within slot i of the subsets array. TM1
            // value arrays are 1-based, so the loop runs from 1 to the maximum size inclusive.
            int titleCount = (int)(TM1ValArrayMaxSize(hRowSubsetsLocal));
            for (int i = 1; i <= titleCount; i++)
            {
                nint hCurrObject = TM1ValArrayGet(hRowSubsetsLocal, i);
                int position = TM1ValIndexGet(TM1ValArrayGet(hTitleElements, i));

                // A title can be a whole dimension or a subset; for a dimension, the position
                // indexes the dimension's elements directly.
                if (TM1ObjectType(hWorkPool, hCurrObject) == TM1TypeDimension())
                {
                    hDim = TM1ObjectListHandleByIndexGet(tupleInfo.hDimNamePool, hCurrObject, TM1DimensionElements(), position);
                }
                else
                {
                    var totalNumberOfElements = TM1ObjectListCountGet(hWorkPool, hCurrObject, TM1SubsetElements());
                    // A stored position beyond the subset's current size falls back to the first
                    // element instead of failing the lookup. For example, position 7 in a subset
                    // that now holds 5 elements becomes position 1.
                    if (position > totalNumberOfElements)
                        position = 1;
                    hDim = TM1ObjectListHandleByIndexGet(tupleInfo.hDimNamePool, hCurrObject, TM1SubsetElements(), position);

                    if (hDim == IntPtr.Zero || TM1IsError(hDim))
                    {
                        throw new Exception("Element for title dimension at position [" + i + "] is unknown. Cube [" + CubeName + "], View [" + ViewName + "]");
                    }

                }

                // The selected element's parent is its dimension, so the title item is named after
                // the dimension, not the element.
                hDim = TM1ObjectPropertyGet(hWorkPool, hDim, TM1ObjectParent());
                string Title = TM1ObjectNameGet(tupleInfo.hDimNamePool, hDim);

                ESDimensionItem esDimItem = new ESDimensionItem(Title, TM1ObjectListCountGet(hWorkPool, hCurrObject, TM1SubsetElements()));

                esList.Items.Add(esDimItem);

            }


            /* row dimensions */
            tupleRowInfo.hDimNamePool = TM1ValPoolCreate();

            nint hRowSubsetsCount = TM1ValArrayMaxSize(TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewRowSubsets()));
            tupleRowInfo.nDimCount = (int)(hRowSubsetsCount);

            nint hRowSubsets = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewRowSubsets());
            int rowCount = (int)(TM1ValArrayMaxSize(hRowSubsets));
            // Each row slot holds either a dimension or a subset. A subset is resolved to its
            // parent dimension, so the item is named after the dimension.
            for (int i = 1; i <= rowCount; i++)
            {
                nint hCurrObject = TM1ValArrayGet(hRowSubsets, i);
                if (TM1ObjectType(hWorkPool, hCurrObject) == TM1TypeDimension())
                {
                    hDim = hCurrObject;
                    dimType = "Dimension";
                }
                else if (TM1ObjectType(hWorkPool, hCurrObject) == TM1TypeSubset())
                {
                    hDim = TM1ObjectPropertyGet(hWorkPool, hCurrObject, TM1ObjectParent());
                    dimType = "Subset";
                }

                string Title = TM1ObjectNameGet(tupleRowInfo.hDimNamePool, hDim);

                // A slot whose dimension name is empty adds no item.
                if (!String.IsNullOrEmpty(Title))
                {
                    if (dimType == "Dimension")
                    {
                        esList.Items.Add(new ESDimensionItem(Title, 0));
                    }
                    else if (dimType == "Subset")
                    {
                        nint sn = TM1ObjectPropertyGet(tupleRowInfo.hDimNamePool, hCurrObject, TM1ObjectName());
                        // An empty subset name marks an unnamed subset. Only an unnamed subset
                        // with no expression reports its element count: an unnamed static subset
                        // of 12 elements gives 12, while named or expression-based subsets give 0.
                        if (String.IsNullOrEmpty(TM1ValStringGet(sn)))
                        {
                            var subsetExpr = TM1SubsetExpression(hCurrObject, hDim);
                            if (!String.IsNullOrEmpty(subsetExpr))
                            {
                                esList.Items.Add(new ESDimensionItem(Title, 0));
                            }
                            else
                            {
                                var count = TM1ObjectListCountGet(hWorkPool, hCurrObject, TM1SubsetElements());
                                esList.Items.Add(new ESDimensionItem(Title, count));
                            }
                        }
                        else
                        {
                            esList.Items.Add(new ESDimensionItem(Title, 0));
                        }
                    }
                }
            }

            /* column dimensions */
            tupleColInfo.hDimNamePool = TM1ValPoolCreate();

            nint hColSubsetsCount = TM1ValArrayMaxSize(TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewColumnSubsets()));
            tupleColInfo.nDimCount = (int)(hColSubsetsCount);

            nint hColSubsets = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewColumnSubsets());
            int colCount = (int)(TM1ValArrayMaxSize(hColSubsets));
            for (int i = 1; i <= colCount; i++)
            {
                nint hCurrObject = TM1ValArrayGet(hColSubsets, i);
                // Unlike the row loop, any object that is not a dimension is treated as a subset
                // here.
                if (TM1ObjectType(hWorkPool, hCurrObject) == TM1TypeDimension())
                {
                    hDim = hCurrObject;
                    dimType = "Dimension";
                }
                else
                {
                    hDim = TM1ObjectPropertyGet(hWorkPool, hCurrObject, TM1ObjectParent());
                    dimType = "Subset";
                }

                string Title = TM1ObjectNameGet(tupleColInfo.hDimNamePool, hDim);

                if (!String.IsNullOrEmpty(Title))
                {
                    if (dimType == "Dimension")
                    {
                        esList.Items.Add(new ESDimensionItem(Title, 0));
                    }
                    else if (dimType == "Subset")
                    {
                        nint sn = TM1ObjectPropertyGet(tupleColInfo.hDimNamePool, hCurrObject, TM1ObjectName());
                        if (String.IsNullOrEmpty(TM1ValStringGet(sn)))
                        {
                            var subsetExpr = TM1SubsetExpression(hCurrObject, hDim);
                            if (!String.IsNullOrEmpty(subsetExpr))
                            {
                                esList.Items.Add(new ESDimensionItem(Title, 0));
                            }
                            else
                            {
                                var count = TM1ObjectListCountGet(hWorkPool, hCurrObject, TM1SubsetElements());
                                esList.Items.Add(new ESDimensionItem(Title, count));
                            }

                        }
                        else
                        {
                            esList.Items.Add(new ESDimensionItem(Title, 0));
                        }
                    }
                }
            }

            // The list is returned from inside the try, so the pools are destroyed only after
            // every item, holding just a managed name and a count, is complete.
            return esList;
            }
            finally
            {
                // Destroys the four pools of tupleInfo plus the name pools of the row and column
                // infos; handles taken from hWorkPool are left to the caller.
                TM1ValPoolDestroy(tupleInfo.hDimNamePool);
                TM1ValPoolDestroy(tupleInfo.hElemPool);
                TM1ValPoolDestroy(tupleInfo.hElemIDPool);
                TM1ValPoolDestroy(tupleInfo.hElemNamePool);
                TM1ValPoolDestroy(tupleRowInfo.hDimNamePool);
                TM1ValPoolDestroy(tupleColInfo.hDimNamePool);
            }
        }

        /// <summary>
        /// Runs an MDX query as a view and converts it into an ESView. The view handle lives in
        /// hPool, which is destroyed once the conversion returns, so the returned ESView carries
        /// only managed data. The same handle is passed as both view arguments.
        /// </summary>
        public ESView TM1ViewByMDX(string CubeName, string MDX, bool UseLabels)
        {
            nint hPool = IntPtr.Zero;
            try
            {
            hPool = TM1ValPoolCreate();
            nint hView = TM1ViewCreateByMDX(hPool, MDX);
            return TM1ViewFromHandleMDX(hView, hView, CubeName, UseLabels);
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
        }

        /// <summary>
        /// Converts an MDX view handle into an ESView in two phases. First, every tuple on every
        /// axis is walked, and each element's ID and display label are pushed into pools; dimension
        /// names are pushed only from an axis's first tuple. Axis 2 fills rowTupleInfo and the
        /// other axes fill colTupleInfo. Then the cell values are fetched as one rowset, and the
        /// pools are read back by running index to build one ESRow per axis-2 tuple with one
        /// ESColumn per tuple of the other axis. A zero handle returns null.
        /// </summary>
        private ESView TM1ViewFromHandleMDX(nint hView, nint hViewAry, string CubeName, bool UseLabels)
        {
            ESView esView = new ESView();

            nint hPool1 = IntPtr.Zero;
            nint hPool2 = IntPtr.Zero;
            nint hName = IntPtr.Zero;
            nint hAttribute = IntPtr.Zero;

            TupleInfo rowTupleInfo = new TupleInfo();
            TupleInfo colTupleInfo = new TupleInfo();
            TupleInfo titleTupleInfo = new TupleInfo();

            string sElementIDItem;
            string sElementNameItem;
            string sValueItem = null;
            string leftDimPhrase = null;
            string rowIDs = null;
            string rowNames = null;
            string colNames = null;
            string delimiter = null;

            int i = 0;
            int dimCount = 0;
            int dimItem = 0;
            int memCountCol = 0;
            int dimCountCol = 0;
            int memCountRow = 0;
            int cellItem = 0;

            // This return comes before any pool exists, so nothing needs releasing.
            if (hView == IntPtr.Zero)
            {
                return null;
            }

            hPool1 = TM1ValPoolCreate();
            hPool2 = TM1ValPoolCreate();
            nint hElementPool1 = TM1ValPoolCreate();
            nint hElementPool2 = TM1ValPoolCreate();
            nint hPool3 = TM1ValPoolCreate();

            try
            {

                string viewName = TM1ObjectNameGet(hPool1, hView);
                if (viewName == "" || viewName == null)
                {
                    viewName = "MDXQuery";
                }

                nint hTempObject = TM1ObjectPropertyGet(hPool1, hView, TM1ObjectParent());
                sValueItem = TM1ObjectNameGet(hPool1, hTempObject);

                // An element is labelled by its attribute of this name when that attribute exists,
                // otherwise by its element name.
                string tupleRetrieveKey = "Name";

                rowTupleInfo.hDimNamePool = TM1ValPoolCreate();
                rowTupleInfo.hElemIDPool = TM1ValPoolCreate();
                rowTupleInfo.hElemNamePool = TM1ValPoolCreate();
                colTupleInfo.hDimNamePool = TM1ValPoolCreate();
                colTupleInfo.hElemIDPool = TM1ValPoolCreate();
                colTupleInfo.hElemNamePool = TM1ValPoolCreate();
                titleTupleInfo.nDimCount = 0;
                titleTupleInfo.nElemCount = 0;
                titleTupleInfo.hDimNamePool = TM1ValPoolCreate();
                titleTupleInfo.hElemPool = TM1ValPoolCreate();
                titleTupleInfo.hElemIDPool = TM1ValPoolCreate();
                titleTupleInfo.hElemNamePool = TM1ValPoolCreate();

                // memCountCol and dimCountCol count axis-2 tuples and dimensions, which become
                // ESView rows stored in rowTupleInfo. memCountRow and dimCount count the other
                // axis, whose tuples become columns stored in colTupleInfo.
                int rsetAxesCount = (int)(TM1ViewArrayAxesCount(hPool1, hView));
                for (i = 1; i <= rsetAxesCount; i++)
                {
                    if (i == 2)
                    {
                        memCountCol = TM1ViewArrayAxisTupleCount(hPool1, hView, i);
                        for (int j = 1; j <= memCountCol; j++)
                        {
                            nint hTupleAry = TM1ViewArrayAxisTupleGet(hPool1, hView, i, j);
                            dimCountCol = TM1ValArrayMaxSize(hTupleAry);
                            for (int k = 1; k <= dimCountCol; k++)
                            {
                                nint hElement = TM1ValArrayGet(hTupleAry, k);
                                // Dimension names are recorded only from the first tuple, so the
                                // dimension-name pool ends up with one entry per dimension on the
                                // axis.
                                if (j == 1)
                                {
                                    nint hDimension = TM1ObjectPropertyGet(hPool1, hElement, TM1ObjectParent());
                                    hName = TM1ObjectPropertyGet(rowTupleInfo.hDimNamePool, hDimension, TM1ObjectName());
                                }
                                // The row-building loop reads the ID and name pools by one shared
                                // index, so each element adds one name here and one label below.
                                // With 2 dimensions per tuple, the second element of tuple 3 sits
                                // at index 5 in both pools.
                                hName = TM1ObjectPropertyGet(rowTupleInfo.hElemIDPool, hElement, TM1ObjectName());

                                //Dim Attributes
                                bool bElementAttributsExists = false;
                                // A zero or error result means the element has no attribute with
                                // that name.
                                hAttribute = TM1ObjectListHandleByNameGetFast(hPool1, hElement, TM1ObjectAttributes(), tupleRetrieveKey);
                                if (hAttribute != IntPtr.Zero && !TM1IsError(hAttribute))
                                {
                                    bElementAttributsExists = true;
                                }
                                if (bElementAttributsExists)
                                {
                                    // The attribute value is placed in the name pool, where the
                                    // row-building loop reads it by index.
                                    var att = TM1ObjectAttributeValueGetFast(rowTupleInfo.hElemNamePool, hElement, hAttribute);
                                }
                                else
                                {
                                    hName = TM1ObjectPropertyGet(rowTupleInfo.hElemNamePool, hElement, TM1ObjectName());
                                }
                            }
                        }
                    }
                    else
                    {
                        // Every axis other than 2 fills the column pools in the same way as the
                        // axis-2 branch, and also collects the column dimension names.
                        memCountRow = TM1ViewArrayAxisTupleCount(hPool1, hView, i);
                        for (int j = 1; j <= memCountRow; j++)
                        {
                            nint hTupleAry = TM1ViewArrayAxisTupleGet(hPool1, hView, i, j);
                            dimCount = TM1ValArrayMaxSize(hTupleAry);
                            for (int k = 1; k <= dimCount; k++)
                            {
                                nint hElement = TM1ValArrayGet(hTupleAry, k);
                                nint hDimension = TM1ObjectPropertyGet(hPool1, hElement, TM1ObjectParent());

                                if (j == 1)
                                {
                                    // Column dimension names are also joined with '|' into
                                    // colNames, which becomes RowSet.ColDims. The delimiter starts
                                    // as null and the null prefix adds nothing, so Year and Region
                                    // give Year|Region.
                                    hName = TM1ObjectPropertyGet(colTupleInfo.hDimNamePool, hDimension, TM1ObjectName());
                                    colNames = colNames + delimiter + TM1ValStringGet(hName);
                                    delimiter = "|";
                                }
                                hName = TM1ObjectPropertyGet(colTupleInfo.hElemIDPool, hElement, TM1ObjectName());

                                //Dim Attributes
                                bool bElementAttributsExists = false;
                                hAttribute = TM1ObjectListHandleByNameGetFast(hPool1, hElement, TM1ObjectAttributes(), tupleRetrieveKey);
                                if (hAttribute != IntPtr.Zero && !TM1IsError(hAttribute))
                                {
                                    bElementAttributsExists = true;
                                }
                                if (bElementAttributsExists)
                                {
                                    var att = TM1ObjectAttributeValueGetFast(colTupleInfo.hElemNamePool, hElement, hAttribute);
                                }
                                else
                                {
                                    hName = TM1ObjectPropertyGet(colTupleInfo.hElemNamePool, hElement, TM1ObjectName());
                                }
                            }


                        }
                    }



                }

                // Both tuple counts are raised by one because the build loops below stop before
                // count plus dimension count; this makes each loop run exactly once per tuple.
                memCountCol = memCountCol + 1;
                memCountRow = memCountRow + 1;
                // A one-slot value array is built as the tuple argument of the rowset call, and
                // its slot is then set to the null object.
                var tempArray = new IntPtr[1];
                tempArray[0] = TM1ValIndex(hPool1, 1);
                nint hPoolTupleApex = TM1ValArray(hPool1, tempArray, 1);
                TM1ValArraySet(hPoolTupleApex, TM1ObjectNull(), 1);
                nint hRowSetCells = TM1OLEDBRowsetGet(hPool1, hView, TM1ValIndex(hPool1, 102), hPoolTupleApex);

                int numDataCells = TM1ObjectListCountGet(hPool1, hRowSetCells, TM1RowsetMembers());
                nint hPoolDataCells = TM1ValArray(hPool1, tempArray, 1);
                TM1ValArraySet(hPoolDataCells, TM1ValIndex(hPool1, 1), 1);
                // Data for rowset members 1 to numDataCells is fetched into one 1-based value
                // array, which the column loop consumes in order through cellItem.
                nint dataCellValuesAry = TM1OLEDBRowsetGetData(hPool1, hRowSetCells, TM1ValIndex(hPool1, 1), TM1ValIndex(hPool1, numDataCells), hPoolDataCells);

                // The dimension counts are reread from the name pools, so they equal the number of
                // names recorded from each axis's first tuple.
                dimCountCol = TM1ValPoolCount(rowTupleInfo.hDimNamePool);

                dimCount = TM1ValPoolCount(colTupleInfo.hDimNamePool);

                // RowTemplate is created with no row dimensions.
                esView.RowTemplate = new ESRow();

                esView.RowSet = new ESRowSet();
                esView.RowSet.ColDims = colNames;


                // The loop runs from dimCount+1 to below memCountCol+dimCount, which gives one
                // iteration per row-axis tuple whatever the number of dimensions.
                for (int j = dimCount + 1; j < memCountCol + dimCount; j++)
                {
                    ESRow esRow = new ESRow();
                    esView.RowSet.Rows.Add(esRow);

                    // dimItem is not reset per row, so row r (counting from 0) reads its dimension
                    // d (from 0) at index r × dimCountCol + d. With 2 row dimensions, the third
                    // row starts at index 4.
                    for (i = 1; i <= dimCountCol; i++)
                    {
                        nint hPoolDimNameObj = TM1ValPoolGet(rowTupleInfo.hDimNamePool, i - 1);
                        leftDimPhrase = TM1ValStringGet(hPoolDimNameObj);

                        nint hElemIDObj = TM1ValPoolGet(rowTupleInfo.hElemIDPool, dimItem);
                        sElementIDItem = TM1ValStringGet(hElemIDObj);

                        nint hValueNameObj = TM1ValPoolGet(rowTupleInfo.hElemNamePool, dimItem);
                        sElementNameItem = TM1ValStringGet(hValueNameObj);

                        // An empty label falls back to the element ID.
                        if (String.IsNullOrEmpty(sElementNameItem))
                        {
                            sElementNameItem = sElementIDItem;
                        }

                        dimItem = dimItem + 1;

                        ESRowDimension cell = new ESRowDimension();
                        cell.DimName = leftDimPhrase;
                        cell.ID = sElementIDItem;
                        cell.Name = sElementNameItem;

                        esRow.RowDimensions.Add(cell);
                    }

                    // memItem restarts for every row, so each row rebuilds the same column IDs and
                    // names from the start of the column pools.
                    int memItem = 0;

                    for (i = dimCountCol + 1; i < memCountRow + dimCountCol; i++)
                    {
                        rowIDs = "";
                        rowNames = "";
                        delimiter = "";
                        // Elements of a multi-dimension column tuple are joined with '_': elements
                        // 2024 and North give the ID 2024_North.
                        for (int j1 = 1; j1 <= dimCount; j1++)
                        {
                            nint hElemIDObj = TM1ValPoolGet(colTupleInfo.hElemIDPool, memItem);
                            rowIDs = rowIDs + delimiter + TM1ValStringGet(hElemIDObj);

                            nint hValueNameObj = TM1ValPoolGet(colTupleInfo.hElemNamePool, memItem);
                            rowNames = rowNames + delimiter + TM1ValStringGet(hValueNameObj);

                            delimiter = "_";
                            memItem++;

                        }

                        // Names fall back to the IDs only when the whole joined name is empty.
                        if (String.IsNullOrEmpty(rowNames))
                        {
                            rowNames = rowIDs;
                        }

                        ESColumn esColumn = new ESColumn();
                        esColumn.ID = rowIDs;
                        esColumn.Name = rowNames;

                        esRow.Columns.Add(esColumn);

                        // cellItem is shared by all rows and pre-incremented, so reads start at
                        // slot 1 of the 1-based array and take cells row by row, with column
                        // tuples varying fastest. With 3 columns, row 2 column 1 reads slot 4.
                        nint valueData = TM1ValArrayGet(dataCellValuesAry, ++cellItem);
                        // Only real values are marked NUMERIC; every other value type is read as a
                        // string and marked STRING.
                        if (TM1ValType(valueData) == TM1ValTypeReal())
                        {
                            sValueItem = TM1ValRealGet(valueData).ToString();
                            esColumn.SourceDataType = ESDataType.NUMERIC;
                        }
                        else
                        {
                            sValueItem = TM1ValStringGet(valueData);
                            esColumn.SourceDataType = ESDataType.STRING;
                        }
                        esColumn.Value = sValueItem;

                    }
                }
            }
            finally
            {
                // Destroys the locally created pools, the tuple info pools included.
                TM1ValPoolDestroy(rowTupleInfo.hDimNamePool);
                TM1ValPoolDestroy(rowTupleInfo.hElemIDPool);
                TM1ValPoolDestroy(rowTupleInfo.hElemNamePool);
                TM1ValPoolDestroy(colTupleInfo.hDimNamePool);
                TM1ValPoolDestroy(colTupleInfo.hElemIDPool);
                TM1ValPoolDestroy(colTupleInfo.hElemNamePool);
                TM1ValPoolDestroy(titleTupleInfo.hDimNamePool);
                TM1ValPoolDestroy(titleTupleInfo.hElemPool);
                TM1ValPoolDestroy(titleTupleInfo.hElemIDPool);
                TM1ValPoolDestroy(titleTupleInfo.hElemNamePool);
                TM1ValPoolDestroy(hPool2);
                TM1ValPoolDestroy(hPool3);
                TM1ValPoolDestroy(hElementPool1);
                TM1ValPoolDestroy(hElementPool2);
                TM1ValPoolDestroy(hPool1);
            }
            // The view is returned after the finally block, so an exception during building
            // propagates instead of returning a partial view.
            return esView;
        }

        /// <summary>
        /// Finds a named view on a cube, trying the cube's private views before its public ones,
        /// and builds an ESView from it through TM1ViewFromHandle. The cube and view handles live
        /// in hCur, which is destroyed only after the build has returned.
        /// </summary>
        public ESView TM1View(string CubeName, string ViewName)
        {
            nint hCur = TM1ValPoolCreate();
            nint hView = IntPtr.Zero;
            try
            {
            nint hCube = TM1ObjectListHandleByNameGet(hCur, hServer, TM1ServerCubes(), CubeName);
            if (hCube == IntPtr.Zero)
            {
                throw new Exception("Cube [" + CubeName + "] was not found or could not be accessed.");
            }

            if (TM1IsError(hCube))
            {
                throw new Exception("Error occured while trying to access cube [" + CubeName + "]. Error received: " + TM1ValErrorString(hCube));
            }

            hView = TM1ObjectPrivateListHandleByNameGet(hCur, hCube, TM1CubeViews(), ViewName);
            if (hView == IntPtr.Zero)
            {
                hView = TM1ObjectListHandleByNameGet(hCur, hCube, TM1CubeViews(), ViewName);
            }

            if (hView == IntPtr.Zero)
            {
                throw new Exception("View [" + ViewName + "] for cube [" + CubeName + "] was not found or could not be accessed.");
            }

            if (TM1IsError(hView))
            {
                throw new Exception("Error occured while trying to access view [" + ViewName + "] for cube [" + CubeName + "]. Error received: " + TM1ValErrorString(hView));
            }

            return TM1ViewFromHandle(hView, null);
            }
            finally
            {
                TM1ValPoolDestroy(hCur);
            }
        }

        /// <summary>
        /// Adds ancestor lists to the row dimensions of an existing ESView in place and returns the
        /// same instance. For each row definition that asks for a hierarchy, members come either
        /// from the global dimension cache or, when the dimension is not cached, from the server in
        /// two passes. The first pass collects each row member's ancestors into pools and records
        /// how many each has; the second reads them back in the same order to build ESMember lists.
        /// The optional rowDimHierarchies supplies reference dimension handles by dimension name.
        /// </summary>
        public ESView TM1ViewHierarchyAdd(ESView esView, ESViewDefn esViewDefn, Hashtable rowDimHierarchies = null)
        {
            nint hPool = TM1ValPoolCreate();
            nint hCurPool = TM1ValPoolCreate();
            nint hParentsPool = TM1ValPoolCreate();
            nint hPoolAttribute = TM1ValPoolCreate();
            try
            {
            nint hObject;
            // Holds ancestor handles when a reference dimension is in use, read by the running
            // index i across all rows and dimensions.
            List<nint> sRefHierarchySet = new List<nint>();
            int hierCountMax = 0;
            // j is the size of hCurPool, j2 its read position, and i the read position in
            // sRefHierarchySet; j3 and i1 are passed by reference to attribute population. None of
            // these is reset between dimensions, so each read continues where the previous
            // dimension stopped.
            int i = 0;
            int j = 0;
            int j2 = 0;
            int j3 = 0;
            int i1 = 0;
            // j4 is the position of the current definition within RowDims, and so within each
            // row's RowDimensions. It advances on every path, skipped definitions included, to
            // keep that alignment.
            int j4 = 0;
            foreach (ESRowDefn dim in esViewDefn.RowDims)
            {
                if (!dim.IncludeHierarchy)
                {
                    j4 = j4 + 1;
                    continue;
                }

                // A cached dimension supplies ready-made member hierarchies and bypasses both
                // server passes below.
                CachedDimension cachedDim = ESCache.CachedDimensionGlobalGet(dim.Name);

                Hashtable dimMembers = null;
                List<int> attributeIndexes = null;
                if (cachedDim != null)
                {
                    dimMembers = cachedDim.Members;
                    if (dim.IncludeAttributesInHierarchy)
                    {
                        attributeIndexes = cachedDim.GetAttributeIndexes(dim.Attributes);
                    }
                }

                ESSubsetDefn subsetDefn = null;
                ESRowDimension rowDim = null;
                nint hSubset = IntPtr.Zero;
                nint hRefDim = IntPtr.Zero;

                // BreakHierarchy is set for every included definition, including cached ones and
                // ones later skipped because the dimension is missing.
                dim.BreakHierarchy = true;

                if (dim.Attributes == null)
                {
                    dim.Attributes = new List<ESAttributeDefn>();
                }

                // The dimension is looked up even when cached, and a missing or error handle skips
                // the definition in either case.
                nint hDim = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerDimensions(), dim.Name);

                if (hDim == IntPtr.Zero || TM1IsError(hDim))
                {
                    j4 = j4 + 1;
                    continue;
                }

                // A reference dimension is used only when there is no cache, the root is non-empty
                // and UseHierarchyRoot is set. A caller-supplied handle is preferred; a new one is
                // built in hPool from a reference subset only when none is given or the given one
                // is zero or an error.
                if (dimMembers == null && !String.IsNullOrEmpty(dim.HierarchyRoot) && dim.UseHierarchyRoot)
                {
                    if (rowDimHierarchies != null && rowDimHierarchies.ContainsKey(dim.Name))
                    {
                        hRefDim = (nint)(rowDimHierarchies[dim.Name]);
                    }

                    if (hRefDim == IntPtr.Zero || TM1IsError(hRefDim))
                    {
                        subsetDefn = TM1ReferenceSubsetDefnCreate(dim);
                        hSubset = TM1SubsetHandleByDefn(hPool, subsetDefn);
                        hRefDim = TM1RefDimCreate(hPool, hSubset);
                    }
                }

                // hierCount is the dimension's level count, less one when the member itself is
                // excluded; 4 levels without the member gives 3, which is passed to
                // TM1HierarchyFillGaps.
                int hierCount = TM1ValIndexGet(TM1ObjectPropertyGet(hPool, hDim, TM1DimensionNofLevels()));
                if (!dim.IncludeMemberInHierarchy)
                {
                    hierCount = hierCount - 1;
                }

                if (dimMembers == null)
                {
                    hierCountMax = 0;
                    foreach (ESRow esRow in esView.RowSet.Rows)
                    {
                        var hRowPool = TM1ValPoolCreate();
                        if (esRow.RowDimensions != null && j4 < esRow.RowDimensions.Count)
                        {
                            rowDim = esRow.RowDimensions[j4];
                            string sMember = rowDim.ID;
                            if (!String.IsNullOrEmpty(sMember))
                            {
                                hObject = TM1ObjectListHandleByNameGet(hPool, hDim, TM1DimensionElements(), sMember);

                                if (hObject != IntPtr.Zero && !TM1IsError(hObject))
                                {
                                    // hierCountMax is seeded from the row's current
                                    // HierarchyLength and updated by reference, then stored back
                                    // as the row's ancestor count. The second pass reads exactly
                                    // that many members for the row.
                                    hierCountMax = rowDim.HierarchyLength;
                                    TM1MemberHierarchyGet(hPool, hCurPool, hPoolAttribute, hParentsPool, hRefDim, hObject, dim, sRefHierarchySet, ref hierCountMax);

                                    rowDim.HierarchyLength = hierCountMax;
                                }
                            }
                        }
                    }
                    // The template takes the count from the last row whose member was found, or 0
                    // when none was.
                    if (esView.RowTemplate != null && esView.RowTemplate.RowDimensions != null && j4 < esView.RowTemplate.RowDimensions.Count)
                    {
                        esView.RowTemplate.RowDimensions[j4].HierarchyLength = hierCountMax;
                    }
                    //Only consider CurPool because the sRefHierarchySet are stored in hPool because they need to be preserved until the hPool is destroyed.
                    j = TM1ValPoolCount(hCurPool);
                }

                // The second pass visits rows in the same order as the first, so the running pool
                // indexes line up with each row's ancestors.
                foreach (ESRow esRow in esView.RowSet.Rows)
                {
                    if (esRow.RowDimensions != null && j4 < esRow.RowDimensions.Count)
                    {
                        rowDim = esRow.RowDimensions[j4];

                        

                        if (dimMembers == null)
                        {
                            rowDim.Hierarchy = new List<ESMember>();
                            for (int x = 0; x < rowDim.HierarchyLength; x++)
                            {
                                if (hRefDim != IntPtr.Zero)
                                {
                                    hObject = sRefHierarchySet[i++];
                                }
                                else
                                {
                                    // Zero or error handles are skipped while unread entries
                                    // remain; once j2 reaches j, the last handle read is used as
                                    // it is.
                                    hObject = TM1ValPoolGet(hCurPool, j2++);

                                    while ((hObject == IntPtr.Zero || TM1IsError(hObject)) && j2 < j)
                                    {
                                        hObject = TM1ValPoolGet(hCurPool, j2++);
                                    }
                                }

                                string sName = TM1ObjectNameGet(hPool, hObject);
                                // The parent count is passed to attribute population along with
                                // the running counters j3 and i1.
                                int hierCountX = TM1ObjectListCountGet(hPool, hObject, TM1ElementParents());

                                ESMember hierMember = new ESMember();
                                hierMember.ID = sName;
                                hierMember.Name = sName;

                                TM1HierarchyAttributesPopulate(hierMember, dim, hPool, hPoolAttribute, hParentsPool, hierCountX, ref j3, ref i1);

                                // Inserting at the front reverses the read order, so the first
                                // handle read ends up last in the list.
                                rowDim.Hierarchy.Insert(0, hierMember);
                            }
                        }
                        else
                        {
                            // The cached member is found by the row's element ID. Hashtable
                            // returns null for a missing key, and a missing member adds nothing to
                            // the hierarchy.
                            ESMember cachedMember = (ESMember)(dimMembers[rowDim.ID]);
                            if (cachedMember != null)
                            {
                                foreach (ESMember member in cachedMember.Hierarchy)
                                {
                                    // Each cached ancestor is copied into a new ESMember with its
                                    // own attribute list.
                                    ESMember addedMember = new ESMember();
                                    addedMember.ID = member.ID;
                                    addedMember.Name = member.Name;
                                    addedMember.Attributes = new List<ESAttribute>();
                                    
                                    if (dim.IncludeAttributesInHierarchy)
                                    {
                                        // Only attributes at the indexes resolved from the
                                        // definition are kept, and null entries are dropped, so
                                        // the list can be shorter than the index list.
                                        foreach (int i3 in attributeIndexes)
                                        {
                                            ESAttribute attribute = member.Attributes[i3];
                                            if (attribute != null)
                                            {
                                                addedMember.Attributes.Add(attribute);
                                            }
                                        }
                                    }
                                    rowDim.Hierarchy.Add(addedMember);
                                }
                            }
                        }
                        ESMember toppestParent;
                        // When the member itself is included, a top member built from the row
                        // dimension's own ID, name and attribute list goes to the gap filler;
                        // otherwise it gets null.
                        if (!dim.IncludeMemberInHierarchy)
                        {
                            toppestParent = null;
                        }
                        else
                        {
                            toppestParent = new ESMember();
                            toppestParent.Name = rowDim.Name; //use the name because that is what is used in LIKE clauses
                            toppestParent.ID = rowDim.ID;
                            toppestParent.Attributes = rowDim.Attributes;
                        }
                        TM1HierarchyFillGaps(toppestParent, rowDim.Hierarchy, dim, hierCount);

                    }
                }
                // The template's hierarchy becomes the same list object as the last processed
                // row's, not a copy.
                if (esView.RowTemplate != null && esView.RowTemplate.RowDimensions != null && j4 < esView.RowTemplate.RowDimensions.Count && rowDim != null)
                {
                    esView.RowTemplate.RowDimensions[j4].Hierarchy = rowDim.Hierarchy;
                }
                j4 = j4 + 1;
            }

            }
            finally
            {
                // The four working pools are destroyed after every member has been copied into
                // managed ESMember objects.
                TM1ValPoolDestroy(hCurPool);
                TM1ValPoolDestroy(hPool);
                TM1ValPoolDestroy(hParentsPool);
                TM1ValPoolDestroy(hPoolAttribute);
            }

            return esView;
        }

        public void ESViewBySql(string sql, Stream outputStream, Func<string, ESPublishedView> getPublishedView, Func<ESPublishedView, List<ESDataColumnInfo>> getViewColumns, Func<ESPublishedView, ESRow, Hashtable> getMappedValues, Func<ESPublishedView, ESViewDefn> getViewDefn, EvviTix.ES.Managed.RequestContextNet context)
        {
            // Hands the SQL text, the output stream, the callbacks and the request context
            // unchanged to the OData client.
            _oDataNet.ESViewBySql(sql, outputStream, getPublishedView, getViewColumns, getMappedValues, getViewDefn, context);
        }

        /// <summary>
        /// The TM1ViewByDefn overloads supply defaults and forward toward the fullest form:
        /// threshold 0 with the threshold flag discarded, no parent setting, and a row range of 0
        /// to 0.
        /// </summary>
        public ESView TM1ViewByDefn(ESViewDefn viewDefn, bool privateView=false)
        {
            bool isAbove = false;
            return TM1ViewByDefn(viewDefn, 0, ref isAbove,privateView: privateView);
        }

        public ESView TM1ViewByDefn(ESViewDefn viewDefn, int largeViewThreshold, ref bool isAboveThreshold, bool privateView = false)
        {
            return TM1ViewByDefn(viewDefn, largeViewThreshold, ref isAboveThreshold, false, privateView);
        }

        public ESView TM1ViewByDefn(ESViewDefn viewDefn, int largeViewThreshold, ref bool isAboveThreshold, bool setParent, bool privateView = false)
        {
            return TM1ViewByDefn(viewDefn, largeViewThreshold, ref isAboveThreshold, setParent, 0, 0, privateView);
        }

        public ESView TM1ViewByDefn(ESViewDefn viewDefn, int largeViewThreshold, ref bool isAboveThreshold, bool setParent, int startRow, int endRow, bool privateView = false)
        {
            // Adds the remaining fixed arguments null, false, null and 5000 for the fullest
            // overload.
            return TM1ViewByDefn(viewDefn, largeViewThreshold, ref isAboveThreshold, setParent, startRow, endRow, null, false, null, 5000);
        }


    }

}
