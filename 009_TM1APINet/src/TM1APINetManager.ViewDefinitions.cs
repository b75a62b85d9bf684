/*
 * Builds view definitions, dimension lists and view listings for TM1 cubes, reading them either
 * through the native TM1 API or, when _use_OData is set, through _oDataNet. On the native path,
 * each public entry point creates a value pool, resolves the cube and view handles, and passes
 * that pool to private helpers that walk the view's title, row and column subset arrays. It
 * releases the pool in a finally block. The row, title and column helpers turn each axis entry
 * into a definition holding an MDX expression, a named subset or an explicit member list.
 * Published view metadata supplied by the caller is merged ahead of the server's own private and
 * public views when listing a cube's views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESObjects;

namespace TM1APINet
{
		public partial class TM1APINetManager
    {



			/// <summary>
			/// Resolves a view handle by first finding the cube in the server's cube list and then
			/// searching the cube's private views before its public ones. If a private and a public
			/// view share a name, the private one wins. A zero handle and an error handle are
			/// reported as two different exceptions, and both lookups allocate into hWorkPool, so
			/// the handle is only valid while that pool lives.
			/// </summary>
			private IntPtr ViewHandleGet( IntPtr hWorkPool, string cubeName, string viewName, bool PrivateView = false)
        {
            IntPtr hView = IntPtr.Zero;
            IntPtr hCubes = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerCubes(), cubeName);
            if (hCubes == IntPtr.Zero)
            {
                throw new Exception("Cube [" + cubeName + "] was not found or could not be accessed.");
            }
            if (TM1IsError(hCubes))
            {
                throw new Exception("Error occured while accessing cube [" + cubeName + "]. Error received: " + TM1ValErrorString(hCubes));
            }
            hView = TM1ObjectPrivateListHandleByNameGet(hWorkPool, hCubes, TM1CubeViews(), viewName);
            if (hView == IntPtr.Zero)
            {
                hView = TM1ObjectListHandleByNameGet(hWorkPool, hCubes, TM1CubeViews(), viewName);
            }
            if (hView == IntPtr.Zero)
            {
                throw new Exception("View [" + viewName + "] for cube [" + cubeName + "] was not found or could not be accessed.");
            }
            if (TM1IsError(hView))
            {
                throw new Exception("Error occurred while accessing view [" + viewName + "] for cube [" + cubeName + "]. Error received: " + TM1ValErrorString(hView));
            }
            return hView;
        }

        /// <summary>
        /// Reads the full view with no large-subset cap, because a threshold of 0 disables member
        /// truncation in the row helper.
        /// </summary>
        public ESViewDefn TM1ViewDefnGet(string CubeName, string ViewName)
        {
            return TM1ViewDefnGet(CubeName, ViewName, 0, false);
        }

        public ESViewDefn TM1ViewDefnGet(string CubeName, string ViewName, bool PrivateView)
        {
            return TM1ViewDefnGet(CubeName, ViewName, 0, PrivateView);
        }

        /// <summary>
        /// An empty or null view name short-circuits to the cube definition instead of a view. On
        /// the OData path no pool is created, and hWorkPool stays IntPtr.Zero all the way down to
        /// the core overload.
        /// </summary>
        public ESViewDefn TM1ViewDefnGet(string CubeName, string ViewName, int largeSubsetThreshold, bool PrivateView = false)
        {
            if (string.IsNullOrEmpty(ViewName))
            {
                return TM1CubeDefnGet(CubeName);
            }
            IntPtr hWorkPool = IntPtr.Zero;
            try
            {
                if (!_use_OData)
                {
                    hWorkPool = TM1ValPoolCreate();
                }
                return TM1ViewDefnGet(hWorkPool, CubeName, ViewName, largeSubsetThreshold, PrivateView);
            }
            finally
            {
                // Destroys the pool only on the native path, mirroring the creation condition
                // above, so an exception thrown during the lookup still releases it.
                if (!_use_OData)
                {
                    TM1ValPoolDestroy(hWorkPool);
                }
            }
        }

        protected ESViewDefn TM1ViewDefnGet( IntPtr hWorkPool, string CubeName, string ViewName, bool PrivateView = false)
        {
            return TM1ViewDefnGet(hWorkPool, CubeName, ViewName, 0, PrivateView);
        }

        /// <summary>
        /// Skips the handle lookup under OData because the core overload then ignores hView and
        /// asks _oDataNet by name instead.
        /// </summary>
        protected ESViewDefn TM1ViewDefnGet( IntPtr hWorkPool, string CubeName, string ViewName, int largeSubsetThreshold, bool PrivateView = false)
        {
            IntPtr hView = IntPtr.Zero;
            if (!_use_OData)
            {
                hView = ViewHandleGet(hWorkPool, CubeName, ViewName, PrivateView);
            }
            return TM1ViewDefnGet(hWorkPool, hView, CubeName, largeSubsetThreshold, ViewName, PrivateView);
        }


				/// <summary>
				/// Core builder: on the native path it fills titles, then rows, then columns from
				/// the view handle into a new ESViewDefn. The six scratch pools are tracked so that
				/// any that were created get destroyed however the method exits.
				/// </summary>
				private ESViewDefn TM1ViewDefnGet(IntPtr hWorkPool, IntPtr hView, string CubeName, int largeSubsetThreshold, string ViewName = "", bool PrivateView = false) {
            ESViewDefn esViewDefn = null;

            if (_use_OData) {
                // The OData result is returned as is, so the defaults set below, such as the
                // "DynamicView" name and UseLabels, apply only to the native path.
                esViewDefn = _oDataNet.GetViewDefn(CubeName, ViewName, largeSubsetThreshold, PrivateView);
                return esViewDefn;
            }

            esViewDefn = new ESViewDefn();
            IntPtr hRowDimNamePool = IntPtr.Zero;
            IntPtr hColDimNamePool = IntPtr.Zero;
            IntPtr hTitleDimNamePool = IntPtr.Zero;
            IntPtr hTitleElemPool = IntPtr.Zero;
            IntPtr hTitleDimElemIDPool = IntPtr.Zero;
            IntPtr hTitleDimElemNamePool = IntPtr.Zero;
            int nTitleDimCount = 0;
            int nColDimCount = 0;
            int nRowDimCount = 0;
            esViewDefn.CubeName = CubeName;
            // A view built without a name, for example when only a handle is supplied, is labelled
            // "DynamicView".
            esViewDefn.ViewName = (string.IsNullOrEmpty(ViewName) ? "DynamicView" : ViewName);
            // These four pools are created before the try block; the row and column name pools are
            // created later inside it, so the finally block skips any that are still IntPtr.Zero.
            hTitleDimNamePool = TM1ValPoolCreate();
            hTitleElemPool = TM1ValPoolCreate();
            hTitleDimElemIDPool = TM1ValPoolCreate();
            hTitleDimElemNamePool = TM1ValPoolCreate();
            try
            {
            IntPtr hViewTitleSubsets = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewTitleSubsets());
            // The title-subset property is checked for both a zero handle and an error value
            // before the title helper reads it again, so a broken view fails here with a
            // view-specific message.
            if (hViewTitleSubsets == IntPtr.Zero) {
                throw new Exception("Error occurred while getting title dimensions for view [" + ViewName + "]");
            }
            if (TM1IsError(hViewTitleSubsets)) {
                throw new Exception("Error occurred while getting title dimensions for view [" + ViewName + "]. Error received: " + TM1ValErrorString(hViewTitleSubsets));
            }
            nTitleDimCount = TM1ValArrayMaxSize(hViewTitleSubsets);
            // Title dimension names go into hTitleDimNamePool and element names into
            // hTitleDimElemIDPool, keeping those strings out of the shared work pool. A null
            // filter means every dimension is included.
            List<ESTitleDefn> titleDimDefns = GetTitleDefnsByViewHandle(hWorkPool, hView, hTitleDimNamePool, hTitleDimElemIDPool, CubeName, ViewName, null);
            esViewDefn.TitleDims.AddRange(titleDimDefns.AsEnumerable());
            IntPtr hViewRowSuppressZeroes = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewRowSuppressZeroes());
            // Zero suppression flags are read straight from the view properties without an error
            // check on the returned value.
            esViewDefn.SuppressZerosOnRows = TM1ValBoolGet(hViewRowSuppressZeroes);
            hRowDimNamePool = TM1ValPoolCreate();
            IntPtr hViewRowSubsets = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewRowSubsets());
            nRowDimCount = TM1ValArrayMaxSize(hViewRowSubsets);
            // largeSubsetThreshold is passed only to rows; the column helper always lists every
            // member of a subset it enumerates.
            List<ESRowDefn> rowDimDefns = GetRowDefnsByViewHandle(hWorkPool, hView, hRowDimNamePool, largeSubsetThreshold, null);
            esViewDefn.RowDims.AddRange(rowDimDefns.AsEnumerable());
            IntPtr hViewColSuppressZeroes = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewColumnSuppressZeroes());
            esViewDefn.SuppressZerosOnColumns = TM1ValBoolGet(hViewColSuppressZeroes);
            // UseLabels is forced true for every natively read view.
            esViewDefn.UseLabels = true;
            hColDimNamePool = TM1ValPoolCreate();
            IntPtr hViewColSubsets = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewColumnSubsets());
            nColDimCount = TM1ValArrayMaxSize(hViewColSubsets);
            List<ESColumnDefn> colDimDefns = GetColDefnsByViewHandle(hWorkPool, hView, hColDimNamePool, null);
            esViewDefn.ColumnDims.AddRange(colDimDefns.AsEnumerable());
            return esViewDefn;
            }
            finally
            {
                // Each pool that was created is destroyed exactly once, whether the method returns
                // normally or throws partway through an axis.
                foreach (IntPtr hPool in new[] { hTitleDimNamePool, hTitleElemPool, hTitleDimElemIDPool, hTitleDimElemNamePool, hRowDimNamePool, hColDimNamePool })
                {
                    if (hPool != IntPtr.Zero)
                    {
                        TM1ValPoolDestroy(hPool);
                    }
                }
            }
        }

        /// <summary>
        /// Returns definitions for the named dimensions wherever they sit in the view. With no
        /// filters, or an empty view name, the result is an empty list rather than the whole view.
        /// </summary>
        public List<TM1DimensionDefn> FindDimDefnsByName(string cubeName, string viewName, params string[] dimNameFilters)
        {
            List<TM1DimensionDefn> listDims = new List<TM1DimensionDefn>();
            if (dimNameFilters == null || dimNameFilters.Length == 0)
            {
                return listDims;
            }
            IntPtr hWorkPool = IntPtr.Zero;
            try
            {
                if (!_use_OData)
                {
                    hWorkPool = TM1ValPoolCreate();
                }
                if (!string.IsNullOrEmpty(viewName))
                {
                    // Natively, the view is read once and each axis helper filters on its own.
                    // Results come back grouped as titles, then rows, then columns, and the one
                    // work pool doubles as every name pool.
                    IntPtr safeHandle;
                    if (!_use_OData)
                    {
                        safeHandle = ViewHandleGet(hWorkPool, cubeName, viewName);
                        List<TM1DimensionDefn> foundDims = GetTitleDefnsByViewHandle(hWorkPool, safeHandle, hWorkPool, hWorkPool, cubeName, viewName, dimNameFilters).ToList<TM1DimensionDefn>();
                        listDims.AddRange(foundDims);
                        // A threshold of 0 means matching row subsets that need member enumeration
                        // are listed in full.
                        foundDims = GetRowDefnsByViewHandle(hWorkPool, safeHandle, hWorkPool, 0, dimNameFilters).ToList<TM1DimensionDefn>();
                        listDims.AddRange(foundDims);
                        foundDims = GetColDefnsByViewHandle(hWorkPool, safeHandle, hWorkPool, dimNameFilters).ToList<TM1DimensionDefn>();
                        listDims.AddRange(foundDims);
                        return listDims;
                    }

                    // Under OData the whole view definition is fetched and then searched, since
                    // there is no handle to filter against.
                    ESViewDefn esViewDefn = _oDataNet.GetViewDefn(cubeName, viewName, 0, false);
                    if (esViewDefn != null)
                    {
                        string[] array = dimNameFilters;
                        // Each filter yields at most one definition, searched case-insensitively
                        // in titles, then rows, then columns, with continue stopping at the first
                        // hit. A filter that is repeated yields the same dimension twice, and a
                        // filter that matches nothing adds nothing.
                        foreach (string filter in array)
                        {
                            if (esViewDefn.TitleDims != null)
                            {
                                TM1DimensionDefn td = esViewDefn.TitleDims.FirstOrDefault((ESTitleDefn x) => x.Name.ToLower() == filter.ToLower());
                                if (td != null)
                                {
                                    listDims.Add(td);
                                    continue;
                                }
                            }
                            if (esViewDefn.RowDims != null)
                            {
                                TM1DimensionDefn td = esViewDefn.RowDims.FirstOrDefault((ESRowDefn x) => x.Name.ToLower() == filter.ToLower());
                                if (td != null)
                                {
                                    listDims.Add(td);
                                    continue;
                                }
                            }
                            if (esViewDefn.ColumnDims != null)
                            {
                                TM1DimensionDefn td = esViewDefn.ColumnDims.FirstOrDefault((ESColumnDefn x) => x.Name.ToLower() == filter.ToLower());
                                if (td != null)
                                {
                                    listDims.Add(td);
                                }
                            }
                        }
                        return listDims;
                    }
                }
                return listDims;
            }
            finally
            {
                // Mirrors the conditional creation above; under OData hWorkPool was never
                // allocated.
                if (!_use_OData)
                {
                    TM1ValPoolDestroy(hWorkPool);
                }
            }
        }

        /// <summary>
        /// Always uses the native API regardless of _use_OData. One pool serves as both the work
        /// pool and the name pool, and the returned definitions hold copied strings, so destroying
        /// the pool afterwards does not affect them.
        /// </summary>
        public List<ESColumnDefn> GetColDefnsByView(string cubeName, string viewName, params string[] dimNameFilters)
        {
            IntPtr hWorkPool = IntPtr.Zero;
            try
            {
                hWorkPool = TM1ValPoolCreate();
                IntPtr hView = ViewHandleGet(hWorkPool, cubeName, viewName);
                return GetColDefnsByViewHandle(hWorkPool, hView, hWorkPool, dimNameFilters);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// Row counterpart of GetColDefnsByView; threshold 0 means subsets that need enumeration
        /// are listed in full.
        /// </summary>
        public List<ESRowDefn> GetRowDefnsByView(string cubeName, string viewName, params string[] dimNameFilters)
        {
            IntPtr hWorkPool = IntPtr.Zero;
            try
            {
                hWorkPool = TM1ValPoolCreate();
                IntPtr hView = ViewHandleGet(hWorkPool, cubeName, viewName);
                return GetRowDefnsByViewHandle(hWorkPool, hView, hWorkPool, 0, dimNameFilters);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// Title counterpart; the same pool is passed for work, dimension names and element names.
        /// </summary>
        public List<ESTitleDefn> GetTitleDefnsByView(string cubeName, string viewName, params string[] dimNameFilters)
        {
            IntPtr hWorkPool = IntPtr.Zero;
            try
            {
                hWorkPool = TM1ValPoolCreate();
                IntPtr hView = ViewHandleGet(hWorkPool, cubeName, viewName);
                return GetTitleDefnsByViewHandle(hWorkPool, hView, hWorkPool, hWorkPool, cubeName, viewName, dimNameFilters);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }


				/// <summary>
				/// Walks the view's row axis, a 1-based TM1 array whose entries are either a whole
				/// dimension or a subset of one. A subset's dimension is found through its parent
				/// property. Entries whose dimension name is empty, or that match none of the given
				/// filters (case-insensitive), are skipped, and a null filter array keeps every
				/// entry.
				/// </summary>
				private List<ESRowDefn> GetRowDefnsByViewHandle(IntPtr hWorkPool, IntPtr hView, IntPtr hDimNamePool, int largeSubsetThreshold, params string[] dimNameFilters)
        {
            List<ESRowDefn> rowDims = new List<ESRowDefn>();
            IntPtr hRowDim = IntPtr.Zero;
            IntPtr hRowElement = IntPtr.Zero;
            string strRowDim = "";
            IntPtr hViewRowSubsets = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewRowSubsets());
            int nRowDims = TM1ValArrayMaxSize(hViewRowSubsets);
            for (int r = 1; r <= nRowDims; r++)
            {
                IntPtr safeHandle = TM1ValArrayGet(hViewRowSubsets, r);
                if (TM1ObjectType(hWorkPool, safeHandle) == TM1TypeDimension())
                {
                    hRowDim = safeHandle;
                    strRowDim = "Dimension";
                }
                else if (TM1ObjectType(hWorkPool, safeHandle) == TM1TypeSubset())
                {
                    hRowDim = TM1ObjectPropertyGet(hWorkPool, safeHandle, TM1ObjectParent());
                    strRowDim = "Subset";
                }
                string sRowDimName = TM1ObjectNameGet(hDimNamePool, hRowDim);
                if (string.IsNullOrEmpty(sRowDimName) || (dimNameFilters != null && !dimNameFilters.Any((string x) => x.ToLower() == sRowDimName.ToLower())))
                {
                    continue;
                }
                ESRowDefn rDefn = new ESRowDefn();
                rDefn.Name = sRowDimName;
                // The subset element count is compared with the dimension's element count: if a
                // subset covers the whole dimension, it is written as the dimension's full member
                // set. For example, a row dimension named Region would get the MDX {
                // [Region].Members }.
                int nRowElementsCount = TM1ObjectListCountGet(hWorkPool, safeHandle, TM1SubsetElements());
                int nRowDimCount = TM1ObjectListCountGet(hWorkPool, hRowDim, TM1DimensionElements());
                if (strRowDim == "Dimension" || nRowElementsCount == nRowDimCount)
                {
                    rDefn.MDX = "{ [" + sRowDimName + "].Members }";
                }
                else if (strRowDim == "Subset")
                {
                    // The subset name is taken through hDimNamePool so it shares the lifetime of
                    // the dimension name strings.
                    IntPtr hRowSubsetNamePool = TM1ObjectPropertyGet(hDimNamePool, safeHandle, TM1ObjectName());
                    string strRowSubsetName = TM1ValStringGet(hRowSubsetNamePool);
                    IntPtr safeHandle2 = TM1ObjectPropertyGet(hWorkPool, safeHandle, TM1SubsetAlias());
                    // Alias is read only when the property exists and is not an error; a non-empty
                    // alias sets both Alias and Caption.
                    if (safeHandle2 != IntPtr.Zero && !TM1IsError(safeHandle2))
                    {
                        string strRowAlias = TM1ValStringGet(safeHandle2);
                        if (!string.IsNullOrEmpty(strRowAlias))
                        {
                            rDefn.Alias = strRowAlias;
                            rDefn.Caption = strRowAlias;
                        }
                    }
                    // Any MDX expression stored on the subset replaces the default MDX, whatever
                    // registration the subset has.
                    string strExpr = TM1SubsetExpression(safeHandle, hRowDim);
                    if (!string.IsNullOrEmpty(strExpr))
                    {
                        rDefn.MDX = strExpr;
                    }
                    bool bUseBackupMethod = false;
                    IntPtr hSubsetRegistration = TM1ObjectPropertyGet(hWorkPool, safeHandle, TM1ObjectRegistration());
                    // Private subsets cannot be referenced by name, so they are described by their
                    // expression, or by listing members when no expression exists. A public named
                    // subset without an expression is referenced by its name. Every other case,
                    // including a public subset that has an expression, falls through to member
                    // listing, so that case carries both the MDX set above and an explicit member
                    // list.
                    if (TM1ValIndexGet(hSubsetRegistration) == TM1ObjectPrivate())
                    {
                        if (!string.IsNullOrEmpty(strExpr))
                        {
                            rDefn.MDX = strExpr;
                        }
                        else
                        {
                            bUseBackupMethod = true;
                        }
                    }
                    else if (!string.IsNullOrEmpty(strRowSubsetName) && string.IsNullOrEmpty(strExpr))
                    {
                        rDefn.Subset = strRowSubsetName;
                    }
                    else
                    {
                        bUseBackupMethod = true;
                    }
                    if (bUseBackupMethod)
                    {
                        int memberCountToIterate = nRowElementsCount;
                        // A positive threshold caps how many members are read. For example, with
                        // 5000 subset elements and a threshold of 1000, only the first 1000 names
                        // are collected, and MemberCount records 5000 while both flags are set so
                        // callers know the list is partial. A threshold of 0 or less never
                        // truncates.
                        if (largeSubsetThreshold > 0 && memberCountToIterate > largeSubsetThreshold)
                        {
                            memberCountToIterate = largeSubsetThreshold;
                            rDefn.IsAboveThreshold = true;
                            rDefn.UseOriginalViewSubset = true;
                            rDefn.MemberCount = nRowElementsCount;
                        }
                        for (int e = 1; e <= memberCountToIterate; e++)
                        {
                            // Subset element indexes are 1-based, matching the loop bounds 1 to
                            // memberCountToIterate.
                            hRowElement = TM1ObjectListHandleByIndexGet(hWorkPool, safeHandle, TM1SubsetElements(), e);
                            string strRowName = TM1ObjectNameGet(hWorkPool, hRowElement);
                            rDefn.Members.Add(strRowName);
                        }
                    }
                }
                rowDims.Add(rDefn);
            }
            return rowDims;
        }

        /// <summary>
        /// Reads the view's title axis. The title-subset and title-element arrays are parallel, and
        /// position t in one pairs with position t in the other. Each title dimension yields one
        /// definition holding its current element name as the single member, or no member if that
        /// name is empty.
        /// </summary>
        private List<ESTitleDefn> GetTitleDefnsByViewHandle(IntPtr hWorkPool, IntPtr hView, IntPtr hDimNamePool, IntPtr hElemIdPool, string cubeName, string viewName, params string[] dimNameFilters)
        {
            List<ESTitleDefn> titleDims = new List<ESTitleDefn>();
            IntPtr hViewTitleSubsets = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewTitleSubsets());
            IntPtr hViewTitleElements = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewTitleElements());
            IntPtr hTitleDim = IntPtr.Zero;
            IntPtr hTitleElem = IntPtr.Zero;
            int nTitleDimCount = TM1ValArrayMaxSize(hViewTitleSubsets);
            for (int t = 1; t <= nTitleDimCount; t++)
            {
                IntPtr hDimOrSubset = TM1ValArrayGet(hViewTitleSubsets, t);
                // The stored title element is an index into the dimension's or subset's element
                // list rather than a name.
                int nElemPos = TM1ValIndexGet(TM1ValArrayGet(hViewTitleElements, t));
                if (TM1ObjectType(hWorkPool, hDimOrSubset) == TM1TypeDimension())
                {
                    // For a whole-dimension title the index is used directly on the dimension's
                    // elements, and unlike the subset branch, the resulting handle is not checked
                    // for errors.
                    hTitleElem = TM1ObjectListHandleByIndexGet(hDimNamePool, hDimOrSubset, TM1DimensionElements(), nElemPos);
                }
                else
                {
                    // A subset may have shrunk since the view was saved, so an index beyond its
                    // size falls back to the first element. For example, a stored position of 7
                    // against a 3-element subset reads element 1.
                    int hasCountTitleDimElems = TM1ObjectListCountGet(hWorkPool, hDimOrSubset, TM1SubsetElements());
                    if (nElemPos > hasCountTitleDimElems)
                    {
                        nElemPos = 1;
                    }
                    hTitleElem = TM1ObjectListHandleByIndexGet(hDimNamePool, hDimOrSubset, TM1SubsetElements(), nElemPos);
                    if (hTitleElem == IntPtr.Zero || TM1IsError(hTitleElem))
                    {
                        // Only the subset branch raises this, and only when even the corrected
                        // index yields no usable element.
                        throw new Exception("Element for title dimension at position [" + t + "] is unknown. Cube [" + cubeName + "], View [" + viewName + "]");
                    }
                }
                // The dimension name is taken from the element's parent, so it is correct for both
                // dimension and subset entries.
                hTitleDim = TM1ObjectPropertyGet(hWorkPool, hTitleElem, TM1ObjectParent());
                string sTitleDimName = TM1ObjectNameGet(hDimNamePool, hTitleDim);
                if (!string.IsNullOrEmpty(sTitleDimName))
                {
                    // A null filter array includes every title dimension; otherwise names are
                    // matched case-insensitively.
                    if (dimNameFilters == null || dimNameFilters.Any((string x) => x.ToLower() == sTitleDimName.ToLower()))
                    {
                        ESTitleDefn tDefn = new ESTitleDefn();
                        tDefn.Name = sTitleDimName;
                        tDefn.Members = new ESDimensionMemberList();
                        // Element names are allocated in hElemIdPool, which callers may set to a
                        // different pool than the dimension names.
                        IntPtr hElementNamePool = TM1ObjectPropertyGet(hElemIdPool, hTitleElem, TM1ObjectName());
                        string sElement = TM1ValStringGet(hElementNamePool);
                        if (!string.IsNullOrEmpty(sElement))
                        {
                            tDefn.Members.Add(sElement);
                        }
                        titleDims.Add(tDefn);
                    }
                }
            }
            return titleDims;
        }

        /// <summary>
        /// Reads the column axis much like the row helper, but with no private-registration check
        /// and no threshold. Any entry that is not a dimension is treated as a subset and resolved
        /// to its parent dimension.
        /// </summary>
        private List<ESColumnDefn> GetColDefnsByViewHandle(IntPtr hWorkPool, IntPtr hView, IntPtr hDimNamePool, params string[] dimNameFilters)
        {
            List<ESColumnDefn> colDims = new List<ESColumnDefn>();
            IntPtr hViewColSubsets = TM1ObjectPropertyGet(hWorkPool, hView, TM1ViewColumnSubsets());
            IntPtr hColElement = IntPtr.Zero;
            int nColDimCount = TM1ValArrayMaxSize(hViewColSubsets);
            string strColDim = "";
            for (int c = 1; c <= nColDimCount; c++)
            {
                IntPtr safeHandle = TM1ValArrayGet(hViewColSubsets, c);
                IntPtr hColDim;
                if (TM1ObjectType(hWorkPool, safeHandle) == TM1TypeDimension())
                {
                    hColDim = safeHandle;
                    strColDim = "Dimension";
                }
                else
                {
                    hColDim = TM1ObjectPropertyGet(hWorkPool, safeHandle, TM1ObjectParent());
                    strColDim = "Subset";
                }
                string sColDimName = TM1ObjectNameGet(hDimNamePool, hColDim);
                if (string.IsNullOrEmpty(sColDimName) || (dimNameFilters != null && !dimNameFilters.Any((string x) => x.ToLower() == sColDimName.ToLower())))
                {
                    continue;
                }
                ESColumnDefn cDefn = new ESColumnDefn();
                cDefn.Name = sColDimName;
                int hasCountColElems = TM1ObjectListCountGet(hWorkPool, safeHandle, TM1SubsetElements());
                int hasCountColDimAllElems = TM1ObjectListCountGet(hWorkPool, hColDim, TM1DimensionElements());
                // A whole dimension, or a subset as large as its dimension, becomes {
                // [Dimension].Members }; for example, a column dimension named Period would yield
                // { [Period].Members }.
                if (strColDim == "Dimension" || hasCountColElems == hasCountColDimAllElems)
                {
                    cDefn.MDX = "{ [" + sColDimName + "].Members }";
                }
                else
                {
                    if (!(strColDim == "Subset"))
                    {
                        continue;
                    }
                    IntPtr hColSubsetNamePool = TM1ObjectPropertyGet(hDimNamePool, safeHandle, TM1ObjectName());
                    string strColSubsetName = TM1ValStringGet(hColSubsetNamePool);
                    IntPtr safeHandle2 = TM1ObjectPropertyGet(hWorkPool, safeHandle, TM1SubsetAlias());
                    if (safeHandle2 != IntPtr.Zero && !TM1IsError(safeHandle2))
                    {
                        string strColAlias = TM1ValStringGet(safeHandle2);
                        if (!string.IsNullOrEmpty(strColAlias))
                        {
                            cDefn.Alias = strColAlias;
                            cDefn.Caption = strColAlias;
                        }
                    }
                    // Priority for a partial subset: a stored MDX expression first, then an
                    // explicit member list if the subset has no name, and otherwise a reference to
                    // the subset by name.
                    string strExpr = TM1SubsetExpression(safeHandle, hColDim);
                    if (!string.IsNullOrEmpty(strExpr))
                    {
                        cDefn.MDX = strExpr;
                    }
                    else if (string.IsNullOrEmpty(strColSubsetName))
                    {
                        // Every element is listed with no cap; empty element names are dropped, so
                        // Members can be shorter than the subset's element count.
                        for (int e = 1; e <= hasCountColElems; e++)
                        {
                            hColElement = TM1ObjectListHandleByIndexGet(hWorkPool, safeHandle, TM1SubsetElements(), e);
                            string strColName = TM1ObjectNameGet(hWorkPool, hColElement);
                            if (!string.IsNullOrEmpty(strColName))
                            {
                                cDefn.Members.Add(strColName);
                            }
                        }
                    }
                    else
                    {
                        cDefn.Subset = strColSubsetName;
                    }
                }
                colDims.Add(cDefn);
            }
            return colDims;
        }

        /// <summary>
        /// Checks only the cube's public view list. A missing cube, a missing view or an error
        /// handle all return false rather than throwing, and the lookup pool is always released.
        /// </summary>
        protected bool TM1ViewNameExists(string cubeName, string viewName)
        {
            IntPtr hView = IntPtr.Zero;
            IntPtr hCubes = IntPtr.Zero;
            IntPtr hPool = IntPtr.Zero;
            hPool = TM1ValPoolCreate();
            try
            {
                hCubes = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerCubes(), cubeName);
                if (hCubes == IntPtr.Zero)
                {
                    return false;
                }
                if (TM1IsError(hCubes))
                {
                    return false;
                }
                hView = TM1ObjectListHandleByNameGet(hPool, hCubes, TM1CubeViews(), viewName);
                if (hView != IntPtr.Zero && !TM1IsError(hView))
                {
                    return true;
                }
                return false;
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
        }

        /// <summary>
        /// Lists the cube's public views only, with no published-view metadata merged in.
        /// </summary>
        public ESList TM1CubeViews(string CubeName)
        {
            return TM1CubeViews(CubeName, false, false, null);
        }

        /// <summary>
        /// The pool is created only for the native path and destroyed under the same condition in
        /// finally.
        /// </summary>
        public ESList TM1CubeViews(string CubeName, bool IncludePrivateViews, bool DisplayPublishedViewsOnly, List<ESPublishedView> publishedViews)
        {
            IntPtr hWorkPool = IntPtr.Zero;
            try
            {
                if (!_use_OData)
                {
                    hWorkPool = TM1ValPoolCreate();
                }
                return TM1CubeViews(hWorkPool, CubeName, IncludePrivateViews, DisplayPublishedViewsOnly, publishedViews);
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
				/// Builds the view list in priority order. Caller-supplied published views for this
				/// cube come first, then the server's views. Any later entry whose name matches an
				/// earlier one, case-insensitively, is dropped, so the first source to list a name
				/// decides its reported type.
				/// </summary>
				protected ESList TM1CubeViews(IntPtr hWorkPool, string CubeName, bool IncludePrivateViews, bool DisplayPublishedViewsOnly, List<ESPublishedView> publishedViews) {
						ESList esViewList = new ESList();
						esViewList.Items = new List<ESListItem>();
						esViewList.Type = ESListType.View;
						if (publishedViews != null) {
								// Published entries are matched to the cube by case-insensitive
								// name, and null entries are skipped. The name shown is whatever
								// GetMethodName returns for the definition.
								foreach (ESPublishedView publishedView in publishedViews.Where((ESPublishedView x) => x != null && x.ViewDefn.CubeName.ToLower() == CubeName.ToLower()).ToList()) {
										if (DisplayPublishedViewsOnly && !publishedView.ViewDefn.IsPublished) {
												continue;
										}
										string viewName = publishedView.ViewDefn.GetMethodName();
										ESObjectType type = ESObjectType.View;
										// Type rules: a published view with a non-empty Error is
										// reported as Error. A published view that is not an error
										// is a connect-extract or standard published view
										// according to IsConnectExtract. An unpublished connect
										// extract gets its own type, and anything else stays a
										// plain View.
										if (publishedView.ViewDefn.IsPublished) {
												type = ((!string.IsNullOrEmpty(publishedView.ViewDefn.Error)) ? ESObjectType.Error : ((!publishedView.ViewDefn.IsConnectExtract) ? ESObjectType.PublishedStandardView : ESObjectType.PublishedConnectExtractView));
										} else if (publishedView.ViewDefn.IsConnectExtract) {
												type = ESObjectType.UnPublishedConnectExtractView;
										}
										esViewList.Items.Add(new ESViewItem {
												Name = viewName,
												ID = viewName,
												Type = type
										});
								}
						}
						// When only published views are wanted, the server is never queried, so
						// the cube is not even checked for existence.
						if (DisplayPublishedViewsOnly) {
								return esViewList;
						}
						if (_use_OData) {
								// OData results are cast to ESViewItem and appended unless a
								// published entry already uses that name.
								foreach (ESListItem listItem in _oDataNet.TM1CubeViews(CubeName, IncludePrivateViews).Items) {
										ESViewItem esViewItem = (ESViewItem)listItem;
										if (!esViewList.Items.Exists((ESListItem x) => x.Name.ToLower() == esViewItem.Name.ToLower())) {
												esViewList.Items.Add(esViewItem);
										}
								}
								return esViewList;
						}
						// A missing cube is an exception here, unlike in TM1ViewNameExists, which
						// returns false.
						IntPtr hCubes = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerCubes(), CubeName);
						if (hCubes == IntPtr.Zero) {
								throw new Exception("Cube [" + CubeName + "] was not found or could not be accessed.");
						}
						if (TM1IsError(hCubes)) {
								throw new Exception("Error occured while trying to access cube [" + CubeName + "]. Error received: " + TM1ValErrorString(hCubes));
						}
						// Private views are added before public ones, so a private and a public
						// view with the same name appear once, typed PrivateLocalView. Indexes
						// into the TM1 lists are 1-based, which is why the loop passes
						// privViewIndex + 1.
						if (IncludePrivateViews) {
								int nPrivateViews = TM1ObjectPrivateListCountGet(hWorkPool, hCubes, TM1CubeViews());
								for (int privViewIndex = 0; privViewIndex < nPrivateViews; privViewIndex++) {
										IntPtr hView = TM1ObjectPrivateListHandleByIndexGet(hWorkPool, hCubes, TM1CubeViews(), privViewIndex + 1);
										// Error handles for individual views are skipped silently
										// rather than aborting the whole listing.
										if (TM1IsError(hView)) {
												continue;
										}
										string viewName = TM1ObjectNameGet(hWorkPool, hView);
										if (esViewList.Items.FirstOrDefault((ESListItem x) => x.Name.ToLower() == viewName.ToLower()) == null) {
												ESViewItem eai = new ESViewItem();
												eai.Name = viewName;
												eai.ID = viewName;
												eai.Type = ESObjectType.PrivateLocalView;
												esViewList.Items.Add(eai);
										}
								}
						}
						// Public views fill in whatever names are still absent and are typed
						// PublicLocalView.
						int nViews = TM1ObjectListCountGet(hWorkPool, hCubes, TM1CubeViews());
						for (int viewIndex = 0; viewIndex < nViews; viewIndex++) {
								IntPtr hView2 = TM1ObjectListHandleByIndexGet(hWorkPool, hCubes, TM1CubeViews(), viewIndex + 1);
								if (TM1IsError(hView2)) {
										continue;
								}
								string viewName2 = TM1ObjectNameGet(hWorkPool, hView2);
								if (esViewList.Items.FirstOrDefault((ESListItem x) => x.Name.ToLower() == viewName2.ToLower()) == null) {
										ESViewItem eai2 = new ESViewItem();
										eai2.Name = viewName2;
										eai2.ID = viewName2;
										eai2.Type = ESObjectType.PublicLocalView;
										esViewList.Items.Add(eai2);
								}
						}
						return esViewList;
				}

				/// <summary>
				/// With no view name, this returns the cube's dimensions, each as an
				/// ESDimensionItem constructed with 0. If TM1CubeDimensions returns null, the
				/// method goes on to the view-based path with the empty view name.
				/// </summary>
				protected ESList TM1ViewDimensions(string CubeName, string ViewName, bool PrivateView = false)
        {
            if (string.IsNullOrEmpty(ViewName))
            {
                List<ESDimension> cubeDims = TM1CubeDimensions(CubeName);
                if (cubeDims != null)
                {
                    ESList esCubeDims = new ESList();
                    esCubeDims.Items = new List<ESListItem>();
                    foreach (ESDimension cubeDim in cubeDims)
                    {
                        esCubeDims.Items.Add(new ESDimensionItem(cubeDim.Name, 0));
                    }
                    return esCubeDims;
                }
            }
            IntPtr hWorkPool = IntPtr.Zero;
            try
            {
                // As elsewhere, a pool is created and destroyed only on the native path; the
                // pool-taking overload receives IntPtr.Zero under OData.
                if (!_use_OData)
                {
                    hWorkPool = TM1ValPoolCreate();
                }
                return TM1ViewDimensions(hWorkPool, CubeName, ViewName, PrivateView);
            }
            finally
            {
                if (!_use_OData)
                {
                    TM1ValPoolDestroy(hWorkPool);
                }
            }
        }



    }
}
