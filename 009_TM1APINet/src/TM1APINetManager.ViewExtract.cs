/*
 * Turns an open TM1 view into an ESView of title dimensions, rows and columns, and builds the
 * pieces around it: column attribute values, a leaf-level drill view and row dimension members
 * read from value pools. TM1ViewExtract reads the view's raw value stream in one-second batches
 * into parallel lists. It then walks those lists, treating index values as dimension positions,
 * strings at those positions as element names and everything else as cells, and turns each tuple
 * into an ESRow. When an extract column dimension is named, rows are keyed by their other elements
 * and carry one column per member of that dimension's subset. TM1ViewDrillToDetail rebuilds a
 * view's title, row and column selections as subsets cut down to leaves by GetLeaves and creates a
 * new view from them. CreateRowElement and AddTitlesToView read names, IDs and handles from the
 * parallel pools of a TupleInfo at a shared index, and every method that creates a value pool
 * destroys it in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Linq;

using ESObjects;
using RenneNia;

namespace TM1APINet
{
    /// <summary>
    /// Class for interacting with the TM1 API.
    /// </summary>
    public partial class TM1APINetManager
    {
        #region "Views"

        /// <summary>
        /// Extracts data from a TM1 view.
        /// </summary>
        /// <param name="hCube">TM1 handle referencing the cube containing the view.</param>
        /// <param name="hExtractView">TM1 handle referencing the view to be extracted.</param>
        /// <param name="viewOpts">Options for extracting this view.</param>
        /// <returns>ESView containing the extracted data.</returns>
        public ESView TM1ViewExtract(IntPtr hCube, IntPtr hExtractView, string viewName, XMLViewOptions viewOpts, 
            bool bPrivateView, ESViewDefn viewDefn = null, int startRow = 0, int endRow = 0)
        {
            ESView esView = null;
            ESRow esRow = null;

            // Three pools with separate roles: hPool1 serves the cube name and dimension count,
            // hPool2 the dimension handles and element-by-name lookups, and hPool3 the column
            // subset, its members and cell reads. All three are destroyed in the finally block.
            IntPtr hPool1 = IntPtr.Zero;
            IntPtr hPool2 = IntPtr.Zero;
            IntPtr hPool3 = IntPtr.Zero;
            IntPtr hWorkSubset = IntPtr.Zero;

            int iValType = 0;
            // The 1-based cube position of the dimension that the last streamed string belongs to.
            // An index value sets it to its own value minus one, and each string then bumps it by
            // one before it is stored.
            int iValElemIndex = 1;
            // Zero-based cube position of the extract column dimension. It stays -1 when no column
            // dimension is named or no cube dimension matches the name.
            int iExtractColIndex = -1;
            int iNumColDims = 0;

            string sElem_Name = "";
            string sCubeName = "";
            string sParentElemName = "";
            string sFullRow = "";
            string sSubElem_Name = "";
            string sElemID = "";

            // bFirstTuple marks that a row element has just changed, so the next cell starts a new
            // row. bIsFirstColElem is reset together with it, so the first cell of a fresh tuple
            // is the one that gets its column added.
            bool bFirstTuple = false;
            bool bIsFirstColElem = true;

            // One entry per cube dimension in cube order, keyed by dimension name. The value holds
            // the element name most recently streamed for that dimension, so at any point the list
            // holds the current tuple.
            List<System.Collections.DictionaryEntry> Dims = null;
            // Keys of the row tuples already built in the column-dimension mode, used to build
            // each row only once.
            List<string> FoundTuples = new List<string>();
            // Element handles in cube order for TM1CubeCellValueGet. The row slots are filled by
            // name and the column slot is filled once per subset member.
            IntPtr[] Columns = null;

            DictionaryEntry pair;
            IntPtr hViewExtractPool = IntPtr.Zero;
            IntPtr hElemAttr = IntPtr.Zero;

            // Titles is passed to AddTitlesToView, which reads its name, ID and element pools at
            // matching indexes.
            TupleInfo Titles = TupleInfo.CreateInstance(this);
            TupleInfo Columns2 = TupleInfo.CreateInstance(this);
            TupleInfo parents = TupleInfo.CreateInstance(this);

            // A zero view handle yields null before any pool is created, so the finally block
            // never runs with unset pools.
            if (hExtractView == IntPtr.Zero)
                return null;

            try
            {
                hPool1 = TM1ValPoolCreate();
                hPool2 = TM1ValPoolCreate();
                hPool3 = TM1ValPoolCreate();
                // The view name, or "DynamicView" when none is given, names the ESView and is also
                // the name used to load the view definition.
                sParentElemName = viewName;
                if (string.IsNullOrEmpty(sParentElemName))
                    sParentElemName = "DynamicView";
                sCubeName = TM1ObjectNameGet(hPool1, hCube);

                // The definition is loaded only when the caller passed none. It is needed for the
                // title attributes and for building the column dimension's subset.
                if (viewDefn == null)
                    viewDefn = TM1ViewDefnGet(sCubeName, sParentElemName, bPrivateView);

                esView = new ESView();
                esView.ViewName = sParentElemName;
                esView.CubeName = sCubeName;
                esView.RowSet = new ESRowSet();
                esView.RowTemplate = new ESRow();

                // The type codes are fetched once so that each streamed value can be classified by
                // integer comparison.
                int iIndexType = (int)TM1ValTypeIndex();
                int iRealType = (int)TM1ValTypeReal();
                int iStringType = (int)TM1ValTypeString();
                List<int> ValueTypes = new List<int>();
                List<int> ValueElemIndexes = new List<int>();
                List<object> Values = new List<object>();

                int iTitleDimCount = viewDefn.CubeDimensions.Count;
                int iIndex = 0;
                bool vendOfRow = false;

                // Each pass of this loop is one batch of the stream. The loop ends once a batch
                // contains the end marker.
                while (!vendOfRow)
                {
                    List<IntPtr> buildRowBuf = new System.Collections.Generic.List<IntPtr>();
                    // Each pass gets a fresh pool, which is destroyed at the end of that pass. The
                    // strings and numbers are therefore copied into Values before the handles
                    // become invalid.
                    hViewExtractPool = TM1ValPoolCreate();

                    // Load 1 sec of the view contents
                    System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
                    timer.Start();

                    // Handles are collected for a full second without being inspected, so a batch
                    // can hold entries past the end marker. The walk below breaks at the marker
                    // and never reads them.
                    while (timer.ElapsedMilliseconds < 1000)
                    {
                        hElemAttr = TM1ViewExtractGetNext(hViewExtractPool, hExtractView);
                        buildRowBuf.Add(hElemAttr);
                    }
                    timer.Stop();
                    foreach (IntPtr _hElemAttr in buildRowBuf)
                    {
                        Object obj = null;

                        // ValueTypes receives every entry, including the end marker, while
                        // ValueElemIndexes and Values skip the marker. The final walk is bounded
                        // by Values.Count, so that trailing type is never read.
                        iValType = (int)TM1ValType(_hElemAttr);
                        ValueTypes.Add(iValType);

                        // An index value names the dimension position that the following strings
                        // fill. For example, index 3 sets the position to 2, and the next string
                        // is stored at position 3, the third dimension.
                        if (iValType == iIndexType)
                        {
                            iValElemIndex = TM1ValIndexGet(_hElemAttr) - 1;
                            if (iValElemIndex < 0)
                            {
                                // An index of zero or less becomes negative here and marks the end
                                // of the stream. The break also stops the outer loop through
                                // vendOfRow.
                                vendOfRow = true;
                                break;
                            }
                        }
                        else if (iValType == iStringType)
                        {
                            // Each string moves one position to the right. For 3 dimensions, after
                            // index 1 the strings "A", "B" and "C" land at positions 1, 2 and 3,
                            // and a further string would land at 4 and be treated as a string cell
                            // value.
                            iValElemIndex++;
                            obj = TM1ValStringGet(_hElemAttr);
                        }
                        else if (iValType == iRealType)
                            obj = TM1ValRealGet(_hElemAttr);
                        // Index entries are stored with a null value. They match neither branch of
                        // the final walk, which tests only for string and real types.
                        ValueElemIndexes.Add(iValElemIndex);
                        Values.Add(obj);
                    }
                    TM1ValPoolDestroy(hViewExtractPool);
                    hViewExtractPool = IntPtr.Zero;
                }

                int iDimCount = TM1ObjectListCountGet(hPool1, hCube, TM1CubeDimensions());
                Dims = new List<System.Collections.DictionaryEntry>();
                // The dimension handles in cube order, for the element lookups of each row.
                IntPtr[] DimHandles = new IntPtr[iDimCount];

                for (int i = 0; i < iDimCount; i++)
                {
                    // Cube dimension lists are 1-based, hence i + 1. The handle lives in hPool2
                    // and is kept in DimHandles for the element-by-name lookups of each row.
                    IntPtr hDim = DimHandles[i] = TM1ObjectListHandleByIndexGet(hPool2, hCube, TM1CubeDimensions(), i + 1);
                    // The column dimension is matched case-insensitively. On a match, its position
                    // is recorded and a working subset is built from the column definition of that
                    // name in hPool3.
                    if (!string.IsNullOrEmpty(viewOpts.extractViewColumnDim))
                    {
                        sElemID = TM1ObjectNameGet(hPool2, hDim);
                        if (sElemID.ToLower() == viewOpts.extractViewColumnDim.ToLower())
                        {
                            iExtractColIndex = i;
                            hWorkSubset = TM1SubsetHandleByDefn(hPool3, (ESDimensionDefn)viewDefn.GetColumnDimensionByName(sElemID));
                        }
                    }
                    // Each dimension is keyed by name with an empty element. The stream fills the
                    // element before any cell of that dimension is used.
                    sElemID = TM1ObjectNameGet(hDim);
                    Dims.Add(new DictionaryEntry(sElemID, ""));
                }

                // Title dimensions and their attributes are added to the view before any rows are
                // built.
                AddTitlesToView(hExtractView, viewDefn, Titles, esView);

                for (int i = 0; i < Dims.Count; i++)
                {
                    pair = Dims[i];
                    sElemID = pair.Key.ToString();

                    // With no column dimension, every cube dimension becomes a row dimension, and
                    // the template gets one unnamed column after the last dimension.
                    if (iExtractColIndex == -1)
                    {
                        ESRowDimension rowDim = new ESRowDimension();
                        rowDim.ID = rowDim.Name = sElemID;
                        rowDim.DimName = sElemID;
                        esView.RowTemplate.RowDimensions.Add(rowDim);
                        if (i == Dims.Count - 1)
                        {
                            ESColumn e = new ESColumn();
                            e.Value = IntPtr.Zero;
                            esView.RowTemplate.Columns.Add(e);
                        }
                        iNumColDims++;
                    }
                    else
                    {
                        // With a column dimension, every dimension except that one becomes a row
                        // dimension. Its members become columns below.
                        if (viewOpts.extractViewColumnDim.ToLower() != sElemID.ToLower())
                        {
                            ESRowDimension rowDim = new ESRowDimension();
                            rowDim.ID = rowDim.Name = sElemID;
                            rowDim.DimName = sElemID;
                            esView.RowTemplate.RowDimensions.Add(rowDim);
                            iNumColDims++;
                        }
                    }
                }

                // The template gets one column per subset member, in subset order, with both ID
                // and name set to the member's element name.
                if (iExtractColIndex != -1)
                {
                    int ColSubsetCount = TM1ObjectListCountGet(hPool3, hWorkSubset, TM1SubsetElements());
                    for (int j = 1; j <= ColSubsetCount; j++)
                    {
                        IntPtr hWork1 = TM1ObjectListHandleByIndexGet(hPool3, hWorkSubset,
                            TM1SubsetElements(), j);
                        sSubElem_Name = TM1ValStringGet(TM1ObjectPropertyGet(hPool3, hWork1, TM1ObjectName()));
                        
                        ESColumn e = new ESColumn();
                        e.Name = sSubElem_Name;
                        e.ID = sSubElem_Name;
                        esView.RowTemplate.Columns.Add(e);
                        iNumColDims++;
                    }
                }

                // Walks the buffered stream. For 3 dimensions, the entries [index 1, "A", "B",
                // "C", 5.0, index 3, "D", 7.0] set the tuple to A,B,C, emit 5.0, change only the
                // third element to D, and emit 7.0 for A,B,D.
                for (int i = 0; i < Values.Count; i++)
                {
                    iValType = ValueTypes[i];
                    iValElemIndex = ValueElemIndexes[i];
                    // A string at or before the last dimension position is an element name. A
                    // string further right, or any real, is a cell value.
                    if (iValType == iStringType && iValElemIndex <= iDimCount)
                    {
                        pair = Dims[iValElemIndex - 1];
                        sElemID = pair.Key.ToString();
                        sElem_Name = Values[i].ToString();
                        pair.Value = sElem_Name;
                        // DictionaryEntry is a struct, so the changed copy has to be written back
                        // into the list for the new element name to stick.
                        Dims[iValElemIndex - 1] = pair;

                        // Only a change in a row dimension starts a new row. A change in the
                        // column dimension alone keeps adding cells to the current row.
                        if (iExtractColIndex != -1)
                        {
                            if (sElemID.ToLower() != viewOpts.extractViewColumnDim.ToLower())
                            {
                                bFirstTuple = true;
                                bIsFirstColElem = true;
                            }
                        }
                        else
                        {
                            bFirstTuple = true;
                        }
                    }
                    else if (iValType == iRealType || iValType == iStringType)
                    {
                        // The first cell after a row element change builds a new row from the
                        // current tuple in Dims.
                        if (bFirstTuple)
                        {
                            iIndex = 0;
                            // esRow is cleared first, so a tuple skipped as a duplicate leaves no
                            // row for its later cells to join.
                            esRow = null;
                            // Without a column dimension, each cell becomes its own row: every
                            // dimension is listed, and the value goes into a single column named
                            // after the last dimension's element.
                            if (iExtractColIndex == -1)
                            {
                                esRow = new ESRow();
                                esRow.IsUpdated = !viewOpts.bWriteUpdatesOnly;

                                for (int j = 0; j < Dims.Count; j++)
                                {
                                    pair = Dims[j];
                                    sElemID = pair.Key.ToString();
                                    sParentElemName = pair.Value.ToString();
                                    sElem_Name = sParentElemName;

                                    ESRowDimension rowDim = new ESRowDimension();
                                    rowDim.DimName = sElemID;
                                    rowDim.Name = sElem_Name;
                                    rowDim.ID = sParentElemName;
                                    esRow.RowDimensions.Add(rowDim);

                                    // The column takes both its ID and its name from the last
                                    // dimension's current element.
                                    if (j == Dims.Count - 1)
                                    {
                                        esRow.Columns.Add(GetColumnForViewExtract(sParentElemName, sElem_Name,
                                            Values[i], iValType == iStringType));
                                        esView.RowSet.ColDims = sElemID;
                                    }
                                    iIndex++;
                                }
                            }
                            else
                            {
                                // The key joins the row element names, skipping the column
                                // dimension, with each name prefixed by its length. For example,
                                // "North" and "Q1" give "5:North2:Q1".
                                sFullRow = "";
                                for (int j = 0; j < Dims.Count; j++)
                                {
                                    pair = Dims[j];
                                    sElemID = pair.Key.ToString();
                                    sParentElemName = pair.Value.ToString();
                                    if (viewOpts.extractViewColumnDim.ToLower() != sElemID.ToLower())
                                    {
                                        sFullRow += sParentElemName.Length + ":" + sParentElemName;
                                    }
                                }
                                // Rows are de-duplicated on the joined row element names. Each
                                // name is prefixed with its length, so different tuples never
                                // give the same key.
                                if (FoundTuples.IndexOf(sFullRow) == -1)
                                {
                                    esRow = new ESRow();
                                    esRow.IsUpdated = !viewOpts.bWriteUpdatesOnly;
                                    // The array spans all cube dimensions. The row slots are set
                                    // by element name below and the column slot once per subset
                                    // member.
                                    Columns = new IntPtr[iDimCount];

                                    for (int j = 0; j < Dims.Count; j++)
                                    {
                                        pair = Dims[j];
                                        sElemID = pair.Key.ToString();
                                        sParentElemName = pair.Value.ToString();
                                        sElem_Name = sParentElemName;
                                        if (viewOpts.extractViewColumnDim.ToLower() != sElemID.ToLower())
                                        {
                                            ESRowDimension rowDim = new ESRowDimension();
                                            rowDim.DimName = sElemID;
                                            rowDim.Name = sElem_Name;
                                            rowDim.ID = sParentElemName;
                                            esRow.RowDimensions.Add(rowDim);
                                            iIndex++;
                                            // This is the path for when the column dimension is
                                            // not the last one. Each row gets one column per
                                            // subset member, and each column's value is read from
                                            // the cube at the row's elements and its member.
                                            if (iExtractColIndex != (iDimCount - 1))
                                            {
                                                // Looks up the row element's handle by name in the
                                                // element list of its own dimension, using the
                                                // handle kept in DimHandles.
                                                Columns[j] = TM1ObjectListHandleByNameGet(hPool2,
                                                    DimHandles[j], TM1DimensionElements(), sParentElemName);
                                            }
                                        }
                                    }

                                    // When the column dimension is not last, every subset member's
                                    // cell is read directly from the cube here. The remaining
                                    // streamed cells of this tuple fall through, because the
                                    // later-cell branch below runs only when the column dimension
                                    // is last.
                                    if (iExtractColIndex != (iDimCount - 1))
                                    {
                                        int i2 = 1;
                                        int iSubElemCount = TM1ObjectListCountGet(hPool3, hWorkSubset, TM1SubsetElements());
                                        while (i2 <= iSubElemCount)
                                        {
                                            IntPtr hWork2 = TM1ObjectListHandleByIndexGet(hPool3, hWorkSubset,
                                                TM1SubsetElements(), i2++);
                                            // Zero or error handles are skipped, so such a row
                                            // holds fewer columns than the template.
                                            if (hWork2 != IntPtr.Zero && !TM1IsError(hWork2))
                                            {
                                                Columns[iExtractColIndex] = hWork2;
                                                sParentElemName = TM1ValStringGet(TM1ObjectPropertyGet(hPool3, hWork2, TM1ObjectName()));
                                                // Reads the cell at the row's elements plus the
                                                // current member. The value is taken as real or
                                                // string from the cell's own type.
                                                IntPtr hCell = TM1CubeCellValueGet(hPool3, hCube, Columns);
                                                bool isRealCell = TM1ValType(hCell) == iRealType;
                                                esRow.Columns.Add(GetColumnForViewExtract(sParentElemName, sElem_Name,
                                                    isRealCell ? (object)TM1ValRealGet(hCell) : TM1ValStringGet(hCell), !isRealCell));
                                                esView.RowSet.ColDims = sElemID;
                                                iIndex++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When the column dimension is last, the stream delivers
                                        // one cell per column element. This adds the first one,
                                        // named after the column element the inner loop left in
                                        // sParentElemName, and the later-cell branch below adds
                                        // the rest.
                                        if (bIsFirstColElem)
                                        {
                                            esRow.Columns.Add(GetColumnForViewExtract(sParentElemName, sElem_Name,
                                                Values[i], iValType == iStringType));
                                            esView.RowSet.ColDims = sElemID;
                                            iIndex++;
                                        }
                                    }
                                    FoundTuples.Add(sFullRow);       // Mark tuple as found so we skip the rest of the cells in it
                                    bIsFirstColElem = false;
                                }
                            }
                        }
                        else if (iExtractColIndex == (iDimCount - 1))
                        {
                            // Later cells of a tuple whose column dimension is last. esRow stays
                            // set until the next tuple starts, so this branch only adds columns
                            // when the tuple built a row.
                            sParentElemName = sElem_Name = Dims[iExtractColIndex].Value.ToString();
                            if (esRow != null && !string.IsNullOrEmpty(sParentElemName))
                            {
                                esRow.Columns.Add(GetColumnForViewExtract(sParentElemName, sElem_Name,
                                    Values[i], iValType == iStringType));
                                esView.RowSet.ColDims = sElemID;
                                iIndex++;
                            }
                        }
                        // Clearing bFirstTuple makes the following cells of the same tuple extend
                        // this row instead of starting another one.
                        bFirstTuple = false;
                        // A row is added to RowSet once, on the cell that created it. esRow is
                        // kept for the later cells of its tuple, and a row that is already last
                        // in RowSet is not added again.
                        if (esView.RowSet.Rows == null)
                            esView.RowSet.Rows = new List<ESRow>();

                        if (esRow != null && (esView.RowSet.Rows.Count == 0 ||
                            esView.RowSet.Rows[esView.RowSet.Rows.Count - 1] != esRow))
                        {
                            esView.RowSet.Rows.Add(esRow);
                            esView.RowSet.RowCount++;
                        }
                    }
                }
            }
            finally
            {
                // hViewExtractPool is zero once the loop has destroyed the pool of a pass, so it
                // is only destroyed here when a pass ended early.
                TM1ValPoolDestroy(hPool1);
                if (hViewExtractPool != IntPtr.Zero)
                    TM1ValPoolDestroy(hViewExtractPool);
                TM1ValPoolDestroy(hPool2);
                TM1ValPoolDestroy(hPool3);
            }
            return esView;
        }

        /// <summary>
        /// The first argument becomes the column ID and the second becomes its name. isString picks
        /// the string or numeric formatted and source types.
        /// </summary>
        private static ESColumn GetColumnForViewExtract(string sElemID, string sElemName, object value, bool isString)
        {
            ESColumn esCol = new ESColumn()
            {
                Name = sElemName,
                ID = sElemID,
                Value = value,
                DataType = isString ? FormattedType.String : FormattedType.Numeric,
                SourceDataType = isString ? ESDataType.String : ESDataType.Numeric
            };
            return esCol;
        }

        /// <summary>
        /// For each attribute defined on the named column dimension, records the member's value in
        /// colAttrs, either by creating an entry or by appending to the existing entries of that
        /// name. It does nothing without a view definition or a column definition of that name.
        /// </summary>
        private void StoreColumnAttr(IntPtr hWorkPool, IntPtr hElement, 
            ESViewDefn viewDefn, List<ESColumnAttribute> colAttrs,
            string dimName, string memberID, string memberName )
        {
            if (viewDefn == null)
                return;
            ESColumnDefn esColDefn = viewDefn.GetColumnDimensionByName(dimName);
            if (esColDefn != null)
            {
                foreach (ESAttributeDefn attrDefn in esColDefn.Attributes)
                {
                    string sAttrName = attrDefn.Name;
                    
                    // A member already recorded under this attribute name, matched by dimension
                    // name and member ID, is skipped. Calling this twice for the same member
                    // therefore appends nothing.
                    if (colAttrs.Where(x => x.Name == sAttrName && x.Dimensions.FirstOrDefault(y => y.DimName == dimName &&
                        y.ID == memberID) != null).ToList().Count > 0)
                        continue;

                    // A new attribute name creates one entry holding the first member's value. For
                    // a name already present, the value is appended to every entry of that name
                    // along with another dimension reference.
                    List<ESColumnAttribute> historyAttrs = colAttrs.Where(x => x.Name == sAttrName).ToList();
                    if (historyAttrs.Count == 0)
                    {
                        ESColumnAttribute colAttr = new ESColumnAttribute();
                        colAttr.Name = sAttrName;
                        colAttr.Value = GetAttribute(hWorkPool, hElement,
                            sAttrName, memberID, memberName);

                        colAttr.Dimensions.Add(new ESColumnAttributeDimension() 
                        { DimName = dimName, ID = memberID });
                        colAttrs.Add(colAttr);

                        if (viewDefn.IsFlattened)
                            colAttr.GenerateFlattenedColumnName();
                    }
                    else
                    {
                        // Values are joined with "|", or with "_" when the attribute is "name" in
                        // any case. For example, "Red" then "Blue" gives "Red|Blue", while names
                        // "Jan" then "Q1" give "Jan_Q1".
                        string delimiter = "|";
                        if (sAttrName.ToLower() == "name")
                            delimiter = "_";
                        foreach (ESColumnAttribute colAttr in historyAttrs)
                        {
                            colAttr.Value = colAttr.Value +
                                delimiter + GetAttribute(hWorkPool, hElement,
                                   sAttrName, memberID, memberName);
                            colAttr.Dimensions.Add(new ESColumnAttributeDimension()
                            { DimName = dimName, ID = memberID } );
                            // For a flattened view the column name is regenerated after each
                            // append, so that it reflects every dimension reference added so far.
                            if (viewDefn.IsFlattened)
                                colAttr.GenerateFlattenedColumnName();
                        }
                    }
                }
            }
        }
        #endregion

        #region Drill to Detail
        
        /// <summary>
        /// Builds a new view on the same cube in which each title selection becomes a
        /// single-element subset, each row and column selection becomes a subset, and every subset
        /// is cut down to leaf elements. It returns the new view handle, or zero for a zero or
        /// error view.
        /// </summary>
        private IntPtr TM1ViewDrillToDetail(IntPtr hView)
        {
            IntPtr hWorkPool = IntPtr.Zero;
            int i,
                iRowTitleSubsetCount,
                iColSubsetCount,
                iRowSubsetCount;

            IntPtr hArrayRow = IntPtr.Zero,
                   hArrayCol = IntPtr.Zero,
                   hViewClone= IntPtr.Zero,
                   hWorkRow= IntPtr.Zero,
                   hWorkTitleSubset= IntPtr.Zero,
                   hWorkTitleElements= IntPtr.Zero,
                   hWorkRowSubsets= IntPtr.Zero,
                   hWorkColSubsets= IntPtr.Zero,
                   hParentElements= IntPtr.Zero,
                   hRowSubsetArray = IntPtr.Zero,
                   hRow_SubsetArray = IntPtr.Zero,
                   hCol_SubsetArray = IntPtr.Zero,
                   hDimension= IntPtr.Zero;

            // Fixed at 16 handles, so the title count plus the row subset count must not exceed
            // 16, or the index assignments below throw.
            IntPtr[] hWorkVar1 = new IntPtr[16], // Titles
                     hWorkSubsets = new IntPtr[16], // Titles
                     hRow_articleArray = new IntPtr[16],
                     hCol_articleArray = new IntPtr[16];

            try
            {
                hWorkPool = TM1ValPoolCreate();

                int hDimTypeVal = TM1TypeDimension(); 
                int hSubsetTypeVal = TM1TypeSubset();

                if (hView == IntPtr.Zero)
                    return IntPtr.Zero;
                if (TM1IsError(hView))
                    return IntPtr.Zero;
                // Only the row array is checked for an error. A failure there is reported as a
                // permissions problem.
                hArrayRow = _dllTM1ViewArrayRowsNof(hWorkPool, hView);
                hArrayCol = _dllTM1ViewArrayColumnsNof(hWorkPool, hView);
                if (TM1IsError(hArrayRow))
                    throw new Exception("Error occured while trying to drill to the view details. Unable to create row subset array.  Check permissions.");

                hWorkTitleSubset = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewTitleSubsets());
                hWorkTitleElements = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewTitleElements());
                hWorkRowSubsets = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewRowSubsets());
                hWorkColSubsets = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewColumnSubsets());
                int iTotalRows = TM1ValIndexGet(hArrayRow);
                int iTotalCols = TM1ValIndexGet(hArrayCol);
                iColSubsetCount = TM1ValArrayMaxSize(hWorkColSubsets);
                iRowSubsetCount = TM1ValArrayMaxSize(hWorkRowSubsets);
                iRowTitleSubsetCount = TM1ValArrayMaxSize(hWorkTitleSubset);

                // Collects each title's subset-or-dimension entry and its selected element index.
                // TM1 value arrays are 1-based, hence i + 1.
                for (i = 0; i < iRowTitleSubsetCount; i++)
                {
                    hRow_articleArray[i] = TM1ValArrayGet(hWorkTitleSubset, i + 1);
                    hWorkVar1[i] = TM1ValArrayGet(hWorkTitleElements, i + 1);
                }
                for (i = 0; i < iRowTitleSubsetCount; i++)
                {
                    hWorkRow = hWorkVar1[i];
                    // A title given as a whole dimension is replaced by a new subset holding the
                    // element at the title's index in the dimension's element list.
                    if (TM1ObjectType(hWorkPool, hRow_articleArray[i]) == hDimTypeVal)
                    {
                        hDimension = hRow_articleArray[i];
                        hRow_articleArray[i] = TM1SubsetCreate(hWorkPool, hDimension);
                        TM1SubsetElementInsert(hConnectPool, hRow_articleArray[i], TM1ObjectListHandleByIndexGet(hConnectPool, hDimension, TM1DimensionElements(), TM1ValIndexGet(hWorkRow)), 0);
                    }
                    else
                    {
                        // A title given as a subset is replaced by a new subset of its parent
                        // dimension, holding the element at the title's index within that subset.
                        hParentElements = hRow_articleArray[i];
                        hDimension = TM1ObjectPropertyGet(hWorkPool, hParentElements, TM1ObjectParent());
                        hRow_articleArray[i] = TM1SubsetCreate(hWorkPool, hDimension);
                        TM1SubsetElementInsert(hWorkPool, hRow_articleArray[i], TM1ObjectListHandleByIndexGet(hWorkPool, hParentElements, TM1SubsetElements(), TM1ValIndexGet(hWorkRow)), 0);
                    }
                }
                // Row selections are stored after the titles in the same array: a whole dimension
                // gets a new subset of all its elements, and a subset is duplicated so that the
                // view's own subset is left unchanged.
                for (i = 0; i < iRowSubsetCount; i++)
                {
                    hParentElements = TM1ValArrayGet(hWorkRowSubsets, i + 1);
                    if (TM1ValObjectType(hParentElements) == hDimTypeVal)
                    {
                        hDimension = hParentElements;
                        hRow_articleArray[i + iRowTitleSubsetCount] = TM1SubsetCreate(hWorkPool, hDimension);
                        TM1SubsetAll(hRow_articleArray[i + iRowTitleSubsetCount]);
                    }
                    else
                    {
                        hRow_articleArray[i + iRowTitleSubsetCount] = TM1ObjectDuplicate(hWorkPool, hParentElements);
                    }
                }
                // From here on, the row count covers the title-derived subsets followed by the
                // real row subsets.
                iRowSubsetCount += iRowTitleSubsetCount;
                for (i = 0; i < iColSubsetCount; i++)
                {
                    hParentElements = TM1ValArrayGet(hWorkColSubsets, i + 1);
                    if (TM1ValObjectType(hParentElements) == hDimTypeVal)
                    {
                        hDimension = hParentElements;
                        hCol_articleArray[i] = TM1SubsetCreate(hWorkPool, hDimension);
                        TM1SubsetAll(hCol_articleArray[i]);
                    }
                    else
                    {
                        hCol_articleArray[i] = TM1ObjectDuplicate(hWorkPool, hParentElements);
                    }
                }
                hRowSubsetArray = TM1ValArray(hWorkPool, hCol_articleArray, (ulong)iColSubsetCount);
                for (i = 0; i < iColSubsetCount; i++)
                {
                    // Each column subset is reduced to leaves in place before it is placed in the
                    // value array.
                    GetLeaves(hWorkPool, hCol_articleArray[i], 1);
                    TM1ValArraySet(hRowSubsetArray, hCol_articleArray[i], i + 1);
                }
                // The title-derived and row subsets together form the row selection of the new
                // view.
                hCol_SubsetArray = TM1ValArray(hWorkPool, hRow_articleArray, (ulong)iRowSubsetCount);
                for (i = 0; i < iRowSubsetCount; i++)
                {
                    GetLeaves(hWorkPool, hRow_articleArray[i], 1);
                    TM1ValArraySet(hCol_SubsetArray, hRow_articleArray[i], i + 1);
                }
                // An array of size zero, passed as the title selection, so the new view has no
                // titles.
                hRow_SubsetArray = TM1ValArray(hWorkPool, hWorkSubsets, 0L);

                // The parent of a view is its cube, which becomes the cube of the new view.
                hParentElements = TM1ObjectPropertyGet(hWorkPool, hView, TM1ObjectParent());

                // TM1ViewCreate takes its subset arrays in title, column and row order. The new
                // view therefore has no titles, uses the leaf column subsets as columns, and uses
                // the title-derived plus row subsets as rows.
                hViewClone = TM1ViewCreate(hConnectPool, hParentElements, hRow_SubsetArray, hRowSubsetArray, hCol_SubsetArray);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
            return hViewClone;
        }

        /// <summary>
        /// Replaces every consolidated element in a subset by its descendants, keeps only level-0
        /// elements and sorts the result by hierarchy. The work is done in hSubsetPool, and a
        /// subset that is itself a dimension handle is used as its own dimension.
        /// </summary>
        private void GetLeaves(IntPtr hSubsetPool, IntPtr hSubset, int SortOption)
        {
            int i;
            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hDimension = IntPtr.Zero;
            
            try
            {
                hWorkPool = TM1ValPoolCreate();
                int iValType = TM1TypeDimension();
                int iSubsetVal = TM1TypeSubset();
                if (TM1ValObjectType(hSubset) == iValType)
                    hDimension = hSubset;
                else
                    hDimension = TM1ObjectPropertyGet(hWorkPool, hSubset, TM1ObjectParent());

                // Goes from the highest level down to 1. With 3 levels, the loop runs for levels 2
                // and 1: each level's elements have their children inserted and are then deleted,
                // so children added at level i are expanded on the next pass.
                for (i = TM1ValIndexGet(TM1ObjectPropertyGet(hWorkPool, hDimension, TM1DimensionNofLevels())) - 1;
                    i > 0; i--)
                {
                    TM1SubsetSelectByLevel(hSubsetPool, hSubset, i, true);
                    TM1SubsetSelectionInsertChildren(hSubsetPool, hSubset);
                    TM1SubsetSelectNone(hSubsetPool, hSubset);
                    TM1SubsetSelectByLevel(hSubsetPool, hSubset, i, true);
                    TM1SubsetSelectionDelete(hSubsetPool, hSubset);
                }
                // After the expansion, only level-0 elements are kept, and they are put into
                // hierarchy order.
                TM1SubsetSelectNone(hSubsetPool, hSubset);
                TM1SubsetSelectByLevel(hSubsetPool, hSubset, 0, true);
                TM1SubsetSelectionKeep(hSubsetPool, hSubset);
                TM1SubsetSortByHierarchy(hSubsetPool, hSubset);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }
        #endregion

        /// <summary>
        /// Reads a member from the pools, as CreateRowElement with createBlankRow false.
        /// </summary>
        private ESRowDimension CreateRowElement(IntPtr hWorkPool, ESViewDefn viewDefn, ESRowDefn rowDefn, ref TupleInfo Rows, ref int iRowPoolIdx)
        {
            return CreateRowElement(hWorkPool, viewDefn, rowDefn, ref Rows, ref iRowPoolIdx, false);
        }

        /// <summary>
        /// Builds a row dimension member for rowDefn. Unless createBlankRow is set, it reads the
        /// name, ID and element handle at iRowPoolIdx and advances that index. Attributes come from
        /// the member cache when it holds the member, and otherwise from the parent-ID and
        /// attribute pools at their own moving indexes.
        /// </summary>
        private ESRowDimension CreateRowElement(IntPtr hWorkPool, ESViewDefn viewDefn, ESRowDefn rowDefn, ref TupleInfo Rows, ref int iRowPoolIdx, bool createBlankRow)
        {
            bool bParIDSet = false;

            ESRowDimension esRowDim = new ESRowDimension();
            esRowDim.DimName = rowDefn.Name;
            
            if (rowDefn != null)
            {
                esRowDim.MemberHandlingMethod = rowDefn.MemberHandlingMethod;
                esRowDim.AutoInsertMethod = rowDefn.AutoInsertMethod;
                esRowDim.AutoNumberFormat = rowDefn.AutoNumberFormat;
            }

            string sElemName = "";
            string sElemID = "";

            if (!createBlankRow)
            {
                IntPtr hWork = TM1ValPoolGet(Rows.hElemNamePool, iRowPoolIdx);
                sElemName = TM1ValStringGet(hWork);

                hWork = TM1ValPoolGet(Rows.hElemIDPool, iRowPoolIdx);
                sElemID = TM1ValStringGet(hWork);

                IntPtr hdimElement = TM1ValPoolGet(Rows.hElemPool, iRowPoolIdx);

                // The index advances before the check, so a zero ID handle still uses up its slot
                // and the method returns null.
                iRowPoolIdx++;

                if (hWork == IntPtr.Zero)
                    return null;
            }
            esRowDim.Name = sElemName;
            esRowDim.ID = sElemID;
            // The cached member, when found, supplies the parent ID and attributes instead of the
            // pools.
            ESMember esMember = ESCache.DimensionGlobalMemberGet(esRowDim.DimName, sElemID);

            // With auto-numbering on, the parent ID is always set. In blank mode it is an empty
            // string.
            if (viewDefn.EnableAutoNumbering)
            {
                string sParentID = "";
                string sDelimiter = "";
                if (!createBlankRow)
                {
                    if (esMember != null)
                        sParentID = esMember.ParentId;
                    else
                    {
                        // The parent pool stores a count followed by that many parent IDs. For
                        // example, the entries 2, "A", "B" give "A;B" and move the pool index
                        // forward by 3.
                        int nParentCountIdx = TM1ValIndexGet(
                            TM1ValPoolGet(Rows.hParentIDPool, Rows.nParentIDPoolIdx++));
                        for (int i = 0; i < nParentCountIdx; i++)
                        {
                            IntPtr hWork = TM1ValPoolGet(Rows.hParentIDPool, Rows.nParentIDPoolIdx++);
                            sParentID = sParentID + sDelimiter + TM1ValStringGet(hWork);
                            sDelimiter = ";";
                        }
                    }
                }
                esRowDim.ParentID = sParentID;
                esRowDim.Attributes.Add(new ESAttribute()
                {
                    Name = "ParentID",
                    Value = sParentID,
                    DataType = ESAttributeType.String
                });
                bParIDSet = true;
            }

            if (rowDefn != null && rowDefn.Attributes != null)
            {
                if (rowDefn.Attributes.Count > 0)
                    esRowDim.Attributes = new List<ESAttribute>();

                foreach (ESAttributeDefn attrDefn in rowDefn.Attributes)
                {
                    string sAttrName = attrDefn.Name;
                    // A "parentid" attribute, in any case, is filled only when auto-numbering has
                    // not already set it, using the same cache-or-pool read.
                    if (sAttrName.ToLower() == "parentid")
                    {
                        if (!bParIDSet)
                        {
                            string sDelimiter = "";
                            string sParentID = "";
                            if (!createBlankRow)
                            {
                                if (esMember != null)
                                    sParentID = esMember.ParentId;
                                else
                                {
                                    int nParentCountIdx = TM1ValIndexGet(
                                        TM1ValPoolGet(Rows.hParentIDPool, Rows.nParentIDPoolIdx++));
                                    for (int i = 0; i < nParentCountIdx; i++)
                                    {
                                        IntPtr hWork = TM1ValPoolGet(Rows.hParentIDPool, 
                                            Rows.nParentIDPoolIdx++);
                                        sParentID = sParentID + sDelimiter + TM1ValStringGet(hWork);
                                        sDelimiter = ";";
                                    }
                                }
                            }
                            esRowDim.ParentID = sParentID;
                            esRowDim.Attributes.Add(new ESAttribute()
                            {
                                Name = "ParentID",
                                Value = sParentID,
                                DataType = ESAttributeType.String
                            });
                        }
                    }
                    else
                    {
                        ESAttribute esAttr = new ESAttribute();
                        esAttr.Name = sAttrName;

                        if (!createBlankRow)
                        {
                           
                            // A cached member supplies its attribute of the same name, matched
                            // case-insensitively, in place of the new one.
                            if (esMember != null)
                            {
                                esAttr = esMember.Attributes.FirstOrDefault(x => x.Name.ToLower()== sAttrName.ToLower());
                            }
                            else
                                TM1AttributeValueGet(esAttr, sAttrName, Rows.hAttrValPool, Rows.nAttrValPoolIdx);

                            // Every attribute except "memberdepth" uses up one attribute pool
                            // slot. The index advances even on the cache path, which keeps the
                            // pool slots in step with the defined attribute order.
                            if (sAttrName.ToLower() != "memberdepth")
                                Rows.nAttrValPoolIdx++;
                        }
                        else
                        {
                            // A blank row carries no values, only each attribute's data type,
                            // taken from the cached member or from the type code "S", "N" or "A".
                            try
                            {        
                                string attrType = "";

                                var esDimAttr = esMember != null ? esMember.Attributes.FirstOrDefault(x => x.Name.ToLower() == sAttrName.ToLower()) : null;

                                if (esDimAttr != null)
                                {
                                    esAttr.DataType = esDimAttr.DataType;
                                }
                                else
                                {
                                    attrType = TM1AttributeType(hWorkPool, rowDefn.Name, sAttrName);
                                    if (attrType == "S")
                                        esAttr.DataType = ESAttributeType.String;
                                    else if (attrType == "N")
                                        esAttr.DataType = ESAttributeType.Numeric;
                                    else if (attrType == "A")
                                        esAttr.DataType = ESAttributeType.Alias;
                                }


                            }
                            catch
                            {
                            }
                        }
                        esRowDim.Attributes.Add(esAttr);
                    }
                }
            }
            return esRowDim;
        }


        

        /// <summary>
        /// Adds one ESDimension per entry in the Titles pools, reading the dimension name, element
        /// name, element ID and element handle at the same index. Attributes are added from the
        /// title definition of that dimension.
        /// </summary>
        private void AddTitlesToView(IntPtr hView, ESViewDefn viewDefn, TupleInfo Titles, ESView esView)
        {
            int iTotalTitles = 0;
            IntPtr hDimName = IntPtr.Zero,
                   hTitlePool = IntPtr.Zero,
                   hElem = IntPtr.Zero,
                   hElemID = IntPtr.Zero,
                   hWorkPool = IntPtr.Zero;

            string sTitleSelectionDim = null,
                   sTitleSelectionElem = null,
                   sTitleSelectionElemID = null;

            hWorkPool = TM1ValPoolCreate();

            try
            {
                // The count comes from the dimension name pool, and the other pools are read at
                // the same zero-based index.
                iTotalTitles = TM1ValPoolCount(Titles.hDimNamePool);
                for (int i = 1; i <= iTotalTitles; i++)
                {
                    hDimName = TM1ValPoolGet(Titles.hDimNamePool, i - 1);
                    sTitleSelectionDim = TM1ValStringGet(hDimName);
                    hTitlePool = TM1ValPoolGet(Titles.hElemNamePool, i - 1);
                    sTitleSelectionElem = TM1ValStringGet(hTitlePool);
                    hElemID = TM1ValPoolGet(Titles.hElemIDPool, i - 1);
                    sTitleSelectionElemID = TM1ValStringGet(hElemID);
                    hElem = TM1ValPoolGet(Titles.hElemPool, i - 1);
                    IntPtr hWorkTitleSubset = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewTitleSubsets());
                    IntPtr hWorkTitleElements = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewTitleElements());

                    ESDimension esDimension = new ESDimension();
                    // The prefix is stripped only for the displayed dimension name. The title
                    // definition lookup below uses the raw name.
                    esDimension.DimName = TextUtils.RemovePrefix(sTitleSelectionDim, _objectPrefix);
                    esDimension.ID = sTitleSelectionElemID;
                    // An empty element name falls back to the element ID.
                    esDimension.Name = !string.IsNullOrEmpty(sTitleSelectionElem) ? sTitleSelectionElem : sTitleSelectionElemID;
                    esView.TitleDimensions.Add(esDimension);

                    if (viewDefn != null)
                    {
                        ESTitleDefn titleDefn = viewDefn.GetTitleDimensionByName(sTitleSelectionDim);
                        if (titleDefn != null && titleDefn.Attributes != null)
                        {
                            foreach (ESAttributeDefn attrDefn in titleDefn.Attributes)
                            {
                                string sAttrName = attrDefn.Name;
                                ESAttribute esAttr = new ESAttribute();
                                esAttr.Name = sAttrName;
                                // Each defined attribute is read for the title's element handle in
                                // the method's work pool.
                                esAttr.Value = GetAttribute(hWorkPool, hElem, sAttrName);
                                esDimension.Attributes.Add(esAttr);
                            }
                        }
                    }
                }
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }

        }
    }
}
