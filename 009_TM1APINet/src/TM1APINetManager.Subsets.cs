/*
 * Creates, edits and reads TM1 subsets, mostly through native API calls, with some public reads
 * handed to _oDataNet in OData mode. The private wrappers each call one _dll entry point and
 * rewrap any exception under a message for that task. TM1SubsetMembers and TM1SubsetByMDX pack
 * their arguments into an ESSubsetDefn for TM1SubsetByDefn. TM1SubsetFromHandle reads dimension
 * and subset counts into SubsetProcOptions, can reuse pooled members from the global dimension
 * cache, and then loads the members. TM1SubsetFromIndexList loads one batch of members by index
 * through a fixed chain of handle, parent, property, component, lineage and hierarchy steps, then
 * advances SubsetIndex.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using RenneNia;
using EvviTix.ES;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        #region "Subset Management"
        /// <summary>
        /// A plain accessor for _subsetChunkSize. Any int is stored, with no range check.
        /// </summary>
        public int SubsetChunkSize
        {
            get { return _subsetChunkSize; }
            set { _subsetChunkSize = value; }
        }
        ///<summary>
        /// Selects elements in a subset if their names match a pattern.
        /// </summary>
        private IntPtr TM1SubsetSelectByPattern(IntPtr hWorkPool, IntPtr hSubset, String pattern, Boolean selection)
        {
            IntPtr err = IntPtr.Zero;
            try
            {
                // The API result is returned unchecked, so the caller must test it with
                // TM1IsError. Like the other wrappers here, the catch keeps only EX.InnerException
                // as the inner exception and puts EX.Message into the text.
                err = _dllTM1SubsetSelectByPattern(hWorkPool, hSubset, TM1ValString(pattern), TM1ValBool(hWorkPool, selection));
            }
            catch (Exception EX)
            {
                throw new Exception("Unable to select by pattern.    [" + EX.Message + "]", EX.InnerException);
            }
            return err;
        }

        /// <summary>
        /// Rebuilds the TM1 subset sorted elements.
        /// </summary>
        private Boolean TM1SubsetCheck(IntPtr hWorkPool, IntPtr hSubset)
        {
            Boolean returnVal = false; ;
            try
            {
                // The API returns a TM1 boolean value, which is converted to a .NET Boolean.
                returnVal = TM1ValBoolGet(_dllTM1SubsetCheck(hWorkPool, hSubset));
            }
            catch (Exception EX)
            {
                throw new Exception("Unable to check subset.    [" + EX.Message + "]", EX.InnerException);
            }
            return returnVal;
        }

        /// <summary>
        /// Sorts the elements of a subset.
        /// </summary>
        private void TM1SubsetSortByHierarchy(IntPtr hWorkPool, IntPtr hSubset)
        {
            try
            {
                _dllTM1SubsetSortByHierarchy(hWorkPool, hSubset);
            }
            catch (Exception EX)
            {
                throw new Exception("Unable to sort the elements in the subset.    [" + EX.Message + "]", EX.InnerException);
            }
        }

        /// <summary>
        /// Deselects all selected elements in a subset.
        /// </summary>
        private void TM1SubsetSelectNone(IntPtr hWorkPool, IntPtr hSubset)
        {
            try
            {
                _dllTM1SubsetSelectNone(hWorkPool, hSubset);
            }
            catch (Exception EX)
            {
                throw new Exception("Unable to clear the selection flag from the selected elements in the subset.    [" + EX.Message + "]", EX.InnerException);
            }
        }

        /// <summary>
        /// Keeps selected elements in a subset.
        /// </summary>
        private void TM1SubsetSelectionKeep(IntPtr hWorkPool, IntPtr hSubset)
        {
            try
            {
                _dllTM1SubsetSelectionKeep(hWorkPool, hSubset);
            }
            catch (Exception EX)
            {
                throw new Exception("Unable to remove non-selected elements from the subset.    [" + EX.Message + "]", EX.InnerException);
            }
        }

        /// <summary>
        /// Deletes selected elements in a subset.
        /// </summary>
        private void TM1SubsetSelectionDelete(IntPtr hWorkPool, IntPtr hSubset)
        {
            try
            {
                _dllTM1SubsetSelectionDelete(hWorkPool, hSubset);
            }
            catch (Exception EX)
            {
                throw new Exception("Unable to delete selected elements from the subset.    [" + EX.Message + "]", EX.InnerException);
            }
        }

        /// <summary>
        /// Inserts the children of selected elements
        /// </summary>
        private void TM1SubsetSelectionInsertChildren(IntPtr hWorkPool, IntPtr hSubset)
        {
            try
            {
                _dllTM1SubsetSelectionInsertChildren(hWorkPool, hSubset);
            }
            catch (Exception EX)
            {
                throw new Exception("Unable to insert children under the selected elements. [" + EX.Message + "]", EX.InnerException);
            }
        }

        /// <summary>
        /// Adds all leaf elements in a dimension to a subset.
        /// </summary>
        private void TM1SubsetAll(IntPtr hSubset)
        {
            try
            {
                // hConnectUser is passed where the other wrappers pass a work pool, and the API
                // result is discarded.
                _dllTM1SubsetAll(hConnectUser, hSubset);
            }
            catch (Exception EX)
            {
                throw new Exception("Unable to populate subset with all elements from the parent dimension.    [" + EX.Message + "]", EX.InnerException);
            }
        }

        /// <summary>
        /// Updates a specified subset of the dimension.
        /// </summary>
        private IntPtr TM1SubsetUpdate(IntPtr hPool, IntPtr hOldSubset, IntPtr hNewSubset)
        {
            IntPtr hError = IntPtr.Zero;
            try
            {
                hError = _dllTM1SubsetUpdate(hPool, hOldSubset, hNewSubset);// Delete and recreate persistent subset
                // An error value is turned into an exception. That exception is caught by the
                // catch below and rewrapped, so the caller sees both messages, for example "...
                // are not empty. [Unable to update subset.]".
                if (TM1IsError(hError))
                {
                    throw new Exception("Unable to update subset.");
                }
            }
            catch (Exception EX)
            {
                throw new Exception("Unable to update subset. Please make sure the dimension and the new subset are not empty. [" + EX.Message + "]", EX.InnerException);
            }

            return hError;
        }


        /// <summary>
        /// Get a list of elements in a subset by their names.
        /// </summary>
        private IntPtr TM1SubsetElementListByNamesGet(IntPtr hWorkPool, IntPtr hSubset, ArrayList elemNames)
        {
            IntPtr hError = IntPtr.Zero;
            try
            {
                // Each name becomes a TM1 string value, in list order, and the set is then packed
                // into one TM1 array in the work pool. An empty list gives an empty array, and a
                // non-string item makes the foreach cast throw.
                var names1 = new IntPtr[elemNames.Count];
                Int32 index1 = 0;
                foreach (String s in elemNames)
                    names1[index1++] = TM1ValString(s);
                var names = TM1ValArray(hWorkPool, names1);

                hError = _dllTM1SubsetElementListByNamesGet(hWorkPool, hSubset, names);

            }
            catch (Exception EX)
            {
                throw new Exception("Unable to get element list by names.  [" + EX.Message + "]", EX.InnerException);
            }
            return hError;
        }

        /// <summary>
        /// Creates a new, empty subset in memory for a dimension, with the name "Untitled", at 0 elements. 
        /// </summary>
        private IntPtr TM1SubsetCreate(IntPtr hPool, IntPtr hDim)
        {
            IntPtr hSubset = IntPtr.Zero;
            try
            {
                hSubset = _dllTM1SubsetCreateEmpty(hPool, hDim);
                // A zero handle and an error value both throw, and the catch below rewraps the
                // message.
                if (hSubset == IntPtr.Zero || TM1IsError(hSubset))
                {
                    throw new Exception("Unable to create a new subset.");
                }
            }
            catch (Exception EX)
            {
                throw new Exception("Unable to create a new subset.  [" + EX.Message + "]", EX.InnerException);
            }
            return hSubset;
        }

        /// <summary>
        /// Inserts an element into the subset, at a specified position within the subset.
        /// </summary>
        private IntPtr TM1SubsetElementInsert(IntPtr hPool, IntPtr hSubset, IntPtr hElement, Int32 iPosition)
        {
            IntPtr hError = IntPtr.Zero;
            try
            {
                // If the element handle cannot be read, no insert is attempted and IntPtr.Zero is
                // returned instead of an API value.
                if (TM1ValObjectCanRead(hElement))
                {
                    hError = _dllTM1SubsetInsertElement(hPool, hSubset, hElement, TM1ValIndex(hPool, iPosition));
                }
                if (TM1IsError(hError))
                {
                    throw new Exception("Unable to insert element into the dimension subset.");
                }
            }
            catch (Exception EX)
            {
                throw new Exception("Unable to insert element into the dimension subset.  [" + EX.Message + "]", EX.InnerException);
            }
            return hError;
        }

        private void TM1SubsetSelectByLevel(IntPtr hPool, IntPtr hSubset, Int32 iLevel, Boolean bSelection)
        {
            try
            {
                // The level and selection flag are wrapped as TM1 index and boolean values in the
                // pool, and the API result is not inspected.
                _dllTM1SubsetSelectByLevel(hPool, hSubset, TM1ValIndex(hPool, iLevel), TM1ValBool(hPool, bSelection));
            }
            catch (Exception EX)
            {
                throw new Exception("Unable to insert element into the dimension subset. [" + EX.Message + "]", EX.InnerException);
            }
        }

        /// <summary>
        /// Gets element names of a subset defined by attributes.
        /// </summary>
        public ESObjects.ESSubset TM1SubsetMembers(String DimName, String SubsetName, Boolean BreakHierarchy, String AttrName1, String AttrName2, String AttrName3, String AttrName4, String AttrName5, Boolean privateSubset = false)

        {
            // All five attribute entries are always created in order 1 to 5. Nothing is filtered
            // here, so null or empty names still reach TM1SubsetByDefn as entries.
            var subsetDefn = new ESObjects.ESSubsetDefn
            {
                DimName = DimName,
                Subset = SubsetName,
                Private = privateSubset,
                BreakHierarchy = BreakHierarchy,
                Attributes = new System.Collections.Generic.List<ESObjects.ESAttributeDefn>
                {
                    new ESObjects.ESAttributeDefn{Name = AttrName1 },
                    new ESObjects.ESAttributeDefn{Name = AttrName2 },
                    new ESObjects.ESAttributeDefn{Name = AttrName3 },
                    new ESObjects.ESAttributeDefn{Name = AttrName4 },
                    new ESObjects.ESAttributeDefn{Name = AttrName5 }
                }
            };
            return this.TM1SubsetByDefn(subsetDefn);
        }

        public ESObjects.ESSubset TM1SubsetByMDX(String DimName, String MDX, Boolean BreakHierarchy, String AttrName1, String AttrName2, String AttrName3, String AttrName4, String AttrName5)

        {
            // This builds the same definition shape as TM1SubsetMembers, but sets MDX and leaves
            // Subset and Private at their defaults.
            var subsetDefn = new ESObjects.ESSubsetDefn
            {
                DimName = DimName,
                MDX = MDX,
                BreakHierarchy = BreakHierarchy,
                Attributes = new System.Collections.Generic.List<ESObjects.ESAttributeDefn>
                {
                    new ESObjects.ESAttributeDefn{Name = AttrName1 },
                    new ESObjects.ESAttributeDefn{Name = AttrName2 },
                    new ESObjects.ESAttributeDefn{Name = AttrName3 },
                    new ESObjects.ESAttributeDefn{Name = AttrName4 },
                    new ESObjects.ESAttributeDefn{Name = AttrName5 }
                }
            };

            return this.TM1SubsetByDefn(subsetDefn);
        }

        /// <summary>
        /// Creates a subset from a MDX expression
        /// </summary>
        
        private IntPtr TM1SubsetCreateByMDX(IntPtr hPool, String DimName, String MDXExpression)
        {
            IntPtr hSubset = IntPtr.Zero;
            IntPtr hTestSubset = IntPtr.Zero;

            // fixedName is the dimension name used for lookups and in the MDX. It differs from
            // DimName only when _objectPrefix is set.
            String fixedName = DimName;

            try
            {
                if (!string.IsNullOrEmpty(_objectPrefix) )
                {
                    // Regex.Escape makes the brackets and the name literal. Each "[DimName]",
                    // matched without regard to case, is rewritten to "[" + fixedName + "]", and
                    // "$" is doubled so a dollar sign in the name is not read as a group
                    // reference.
                    fixedName = TextUtils.AddPrefix(fixedName, _objectPrefix);
                    MDXExpression = Regex.Replace(MDXExpression, Regex.Escape("["+ DimName +"]"), ("[" + fixedName + "]").Replace("$", "$$"), RegexOptions.IgnoreCase);
                }
                try
                {
                    // The placeholder "{TM1SubsetBasis()}", braces included, is replaced by
                    // "[fixedName].Members". With fixedName "Region" it becomes
                    // "[Region].Members".
                    MDXExpression = MDXExpression.Replace("{TM1SubsetBasis()}", string.Format("[{0}].Members", fixedName) );
                }
                catch (Exception)
                {


                }
              



                //first find compiler errors through a test subset 
                IntPtr hDim = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerDimensions(), fixedName);
                // The expression is test-compiled only when the dimension is found under
                // fixedName. Otherwise it goes straight to creation.
                if (hDim != IntPtr.Zero)
                {
                    // A throwaway empty subset gives the compile test a context without building
                    // the real subset.
                    hTestSubset = TM1SubsetCreate(hPool, hDim);
                    if (hTestSubset != IntPtr.Zero)
                    {
                        //first catch compile errors
                        hSubset = _dllTM1SubsetTestCompileExpression_NR(hPool, hTestSubset, TM1ValString(MDXExpression));
                        // A non-empty compile message is thrown, so the outer catch reports it
                        // together with the rewritten MDX.
                        if (hSubset != IntPtr.Zero)
                        {
                            String compileMessage = TM1ValStringGet(hSubset);
                            if (!string.IsNullOrEmpty(compileMessage))
                            {
                                throw new Exception(compileMessage);
                            }
                        }
                    }
                }

                // The final subset is built on the server from the rewritten expression, replacing
                // the compile-result handle in hSubset. It is returned without an error check.
                hSubset = _dllTM1SubsetCreateByExpression(hPool, hServer, TM1ValString(MDXExpression));

            }
            catch (Exception EX)
            {
                // Unlike the other wrappers, this one keeps EX itself as the inner exception, and
                // the text shows the MDX after rewriting.
                throw new Exception("Unable to create the subset by MDX [" + MDXExpression + "]. " + EX.Message, EX);
            }

            return hSubset;
        }


        /// <summary>
        /// Gets the display format for the subset element.
        /// </summary>
        private IntPtr TM1SubsetElementDisplay(IntPtr hPool, IntPtr hSubset, Int32 iPosition)
        {
            IntPtr hError = IntPtr.Zero;
            try
            {
                // The int position is wrapped as a TM1 index value in hPool. The overload below
                // takes an index value that has already been built.
                hError = _dllTM1SubsetElementDisplay(hPool, hSubset, TM1ValIndex(hPool, iPosition));
                if (TM1IsError(hError))
                {
                    throw new Exception("Unable to get the display format for the subset element.");
                }
            }
            catch (Exception EX)
            {
                throw new Exception("Unable to get the display format for the subset element.  [" + EX.Message + "]", EX.InnerException);
            }
            return hError;
        }

        /// <summary>
        /// Gets the display format for the subset element.
        /// </summary>
        private IntPtr TM1SubsetElementDisplay(IntPtr hPool, IntPtr hSubset, IntPtr hIndex )
        {
            IntPtr hError = IntPtr.Zero;
            try
            {
                hError = _dllTM1SubsetElementDisplay(hPool, hSubset, hIndex);
                if (TM1IsError(hError))
                {
                    throw new Exception("Unable to get the display format for the subset element.");
                }
            }
            catch (Exception EX)
            {
                throw new Exception("Unable to get the display format for the subset element.  [" + EX.Message + "]", EX.InnerException);
            }
            return hError;
        }

        /// <summary>
        /// Gets the consolidation level for the subset element.
        /// </summary>
        private Int32 TM1SubsetElementDisplayLevel(IntPtr hElement)
        {
            Int32 ret = 0;
            try
            {
                // hConnectUser is passed in place of a pool. The level comes back as a plain
                // Int32.
                ret = _dllTM1SubsetElementDisplayLevel(hConnectUser, hElement);
            }
            catch (Exception EX)
            {
                throw new Exception("Unable to obtain the subset element level.  [" + EX.Message + "]", EX.InnerException);
            }
            return ret;
        }

        /// <summary>
        /// Gets an expression that defines a subset in a dimension.
        /// Note: MDX expression returned by TI MDX SUBSETCREATEBYMDX() will be presented with TI string enclosing quotes.
        ///       you must use an MDX filter expression (or modify substr() ) to extract MDX expression between quotes.
        /// </summary>
        public String TM1SubsetExpression(String DimName, String SubsetName, Boolean PrivateSubset = false)
        {
            IntPtr hPool = IntPtr.Zero;
            String val = "";
            try
            {
                // In OData mode no pool is made and hPool stays zero. The inner overload delegates
                // before using it, and the finally skips the destroy.
                if (!_use_OData)
                {
                    hPool = TM1ValPoolCreate();
                }
                // The inner overload takes SubsetName before DimName, the reverse of this method's
                // parameters.
                val = TM1SubsetExpression(hPool, SubsetName, DimName, PrivateSubset);

            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, and the finally still runs.
                throw;
            }
            finally
            {
                if (!_use_OData)
                {
                    TM1ValPoolDestroy(hPool);
                }
            }
            return val;
        }

        /// <summary>
        /// Gets an expression that defines a subset in a dimension.
        /// Note: TM1SubsetCreateByMDX will work with the TM1API returned MDX: '{{}HS.SUBSET_ALL_Generic}'
        /// </summary>
        protected String TM1SubsetExpression(IntPtr hWorkPool, String SubsetName, String DimName, Boolean PrivateSubset = false)
        {
            // OData mode delegates here, so the hWorkPool argument is ignored on that path.
            if (_use_OData)
            {
                return (_oDataNet.TM1SubsetExpressionGet(DimName, SubsetName, PrivateSubset));
            }

            IntPtr hDim = IntPtr.Zero;
            IntPtr hSubset = IntPtr.Zero;
            IntPtr hExpression = IntPtr.Zero;

            String returnVal = "";

            try
            {
                hDim = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), DimName);
                if (hDim == IntPtr.Zero)
                {
                    throw new Exception("Dimension [" + DimName + "] was not found or could not be accessed.");
                }

                if (TM1IsError(hDim))
                {
                    throw new Exception("Error occured while trying to access dimension [" + DimName + "]. Error received: " + TM1ValErrorString(hDim));
                }

                // The private subset list is searched first and the public list only when nothing
                // is found. A private subset therefore shadows a public one with the same name.
                hSubset = TM1ObjectPrivateListHandleByNameGet(hWorkPool, hDim, TM1DimensionSubsets(), SubsetName);

                if (hSubset == IntPtr.Zero)
                {
                    hSubset = TM1ObjectListHandleByNameGet(hWorkPool, hDim, TM1DimensionSubsets(), SubsetName);
                }

                if (hSubset == IntPtr.Zero)
                {
                    throw new Exception("Subset [" + SubsetName + "] for dimension [" + DimName + "] was not found or could not be accessed.");
                }

                if (TM1IsError(hSubset))
                {
                    throw new Exception("Error occured while trying to access subset [" + SubsetName + "] for dimension [" + DimName + "]. Error received: " + TM1ValErrorString(hSubset));
                }

                // The expression is read as a subset property and converted to a .NET string.
                hExpression = TM1ObjectPropertyGet(hWorkPool, hSubset, TM1SubsetExpression());
                returnVal = TM1ValStringGet(hExpression);
            }
            catch (Exception)
            {
                throw;
            }

            return returnVal;
        }

        protected String TM1SubsetExpression(IntPtr hSubset, IntPtr hDim)
        {
            // This overload takes handles that are already resolved and creates its own pool,
            // which the finally destroys. Only error values are rejected; zero handles are not
            // tested.
            IntPtr hWorkPool = TM1ValPoolCreate();
            IntPtr hExpression = IntPtr.Zero;

            String returnVal = "";

            try
            {
                if (TM1IsError(hDim))
                {
                    throw new Exception("Dimension was not found or could not be accessed.");
                }

                if (TM1IsError(hSubset))
                {
                    throw new Exception("Subset was not found or could not be accessed.");
                }

                hExpression = TM1ObjectPropertyGet(hWorkPool, hSubset, TM1SubsetExpression());

                returnVal = TM1ValStringGet(hExpression);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);

            }

            return returnVal;
        }

        /// <summary>
        /// Gets the number of elements in a subset.
        /// </summary>
        /// <returns>number of elements</returns>
        public Int32 TM1SubsetSizeGet(String DimName, String SubsetName)
        {
            IntPtr hDim = IntPtr.Zero;
            IntPtr hSubset = IntPtr.Zero;
            IntPtr hWorkPool = IntPtr.Zero;

            // OData mode returns before any pool exists, so the finally below is never entered on
            // that path.
            if (_use_OData)
            {
                return (_oDataNet.TM1SubsetSizeGet(DimName, SubsetName));
            }
            try
            {
                hWorkPool = TM1ValPoolCreate();
                hDim = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), DimName);

                // The subset is looked up in the private list first, then in the public list. Any
                // lookup that yields zero falls through to return 0, the same result as an empty
                // subset.
                if (hDim != IntPtr.Zero)
                {
                    hSubset = TM1ObjectPrivateListHandleByNameGet(hWorkPool, hDim, TM1DimensionSubsets(), SubsetName);
                    if (hSubset == IntPtr.Zero)
                    {
                        hSubset = TM1ObjectListHandleByNameGet(hWorkPool, hDim, TM1DimensionSubsets(), SubsetName);
                    }
                    if (hSubset != IntPtr.Zero)
                    {
                        // Returning inside try still runs the finally, which destroys the pool
                        // after the count has been read.
                        return (Int32)(TM1ObjectListCountGet(hWorkPool, hSubset, TM1SubsetElements()));
                    }
                }
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
            return 0;
        }


        /// <summary>
        /// A two-argument call binds to this overload rather than the one with optional parameters.
        /// This overload uses default options, does not set subsetDefn._hSubset and does not touch
        /// the cache.
        /// </summary>
        protected ESObjects.ESSubset TM1SubsetFromHandle(IntPtr hSubset, ESObjects.ESDimensionDefn subsetDefn)
        {
            var options = TM1SubsetGetProcessingOptions(subsetDefn);
            var subset = new ESObjects.ESSubset();

            TM1SubsetFromHandle(subset, hSubset, subsetDefn, options);
            return subset;
        }

        protected ESObjects.ESSubset TM1SubsetFromHandle(IntPtr hSubset, ESObjects.ESDimensionDefn subsetDefn, Boolean loadLookup = false, Boolean addToCache = false)
        {
            // The handle is stored on the definition before the options are built, so
            // TM1SubsetGetProcessingOptions can see it.
            subsetDefn._hSubset = hSubset;
            var options = TM1SubsetGetProcessingOptions(subsetDefn);
            // With AddingToCache set, the loader skips reading the cache and fills fresh member
            // data.
            options.AddingToCache = addToCache;

            var subset = new ESObjects.ESSubset();

            TM1SubsetFromHandle(subset, hSubset, subsetDefn, options);

            if (addToCache)
            {
                // The cache entry is created after the load, so it carries whatever the load left
                // in the options object, such as PoolMembers and RootList.
                var cObj = new ESObjects.CachedDimension();
                cObj.SubsetProcessingOptions = options;
                ESObjects.ESCache.DimensionGlobalAdd(cObj);
            }

            return subset;
        }

        protected void TM1SubsetFromHandle(ESObjects.ESSubset subset, IntPtr hSubset, ESObjects.ESDimensionDefn subsetDefn, ESObjects.SubsetProcOptions options)
        {
            var hPool = TM1ValPoolCreate();
            IntPtr hDim = IntPtr.Zero;

            try
            {
                // The dimension is taken from the subset's parent property, and its name is stored
                // on both the subset and the options.
                hDim = TM1ObjectPropertyGet(hPool, hSubset, TM1ObjectParent());
                subset.DimName = options.DimName = TM1ObjectNameGet(hDim);

                WriteLog(LogLevel.DETAIL, AppSection.Subset, string.Format("Starting [{0}] subset member load", subset.DimName  ));

                subset.DimensionAttributeCount = subsetDefn.Attributes != null ? subsetDefn.Attributes.Count : 0;
                subset.SubsetName = TM1ObjectNameGet(hSubset);
                // The subset and dimension member counts are stored for the later loading steps.
                options.SubsetMemberCount = TM1ObjectListCountGet(hPool, hSubset, TM1SubsetElements());
                options.DimensionMemberCount = TM1ObjectListCountGet(hPool, hDim, TM1DimensionElements());

                subset.DimensionMemberDepth = TM1ValIndexGet(TM1ObjectPropertyGet(hPool, hDim, TM1DimensionNofLevels()));
                // Lineage depth starts at the dimension's level count. It drops by one when the
                // hierarchy is included without the member itself: a 4-level dimension gives
                // MaxLineageDepth 3.
                options.DimensionDepth = options.MaxLineageDepth = subset.DimensionMemberDepth;
                if (subsetDefn.IncludeHierarchy && !subsetDefn.IncludeMemberInHierarchy)
                    options.MaxLineageDepth--;

                // Attribute handling switches on only when at least one attribute entry exists,
                // and GetAttributeInclusionList then fills the related options.
                if (subsetDefn.Attributes != null && subsetDefn.Attributes.Count > 0)
                {
                    options.IncludeAttributes = true;
                    GetAttributeInclusionList(hDim, subsetDefn, options);
                }

                // When not building the cache, a cached entry for this dimension name supplies the
                // pooled members, the reference members and the root list, and UsingCache is set.
                if (!options.AddingToCache)
                {
                    var cachedDim = ESObjects.ESCache.CachedDimensionGlobalGet(subset.DimName);
                    if (cachedDim != null)
                    {
                        options.PoolMembers = cachedDim.SubsetProcessingOptions.PoolMembers;
                        options.ReferenceMembers = cachedDim.SubsetProcessingOptions.ReferenceMembers;
                        options.RootList = cachedDim.SubsetProcessingOptions.RootList;

                        options.UsingCache = true;
                    }
                }

                TM1SubsetLoadMembers(hSubset, subset, options);
                WriteLog(LogLevel.DETAIL, AppSection.Subset, string.Format("Completed [{0}] subset member load", subset.DimName));
            }
            finally
            {
                // REMOVE CAPTION ATTRIBUTE (IF APPLICABLE)
                if (options.RemoveCaptionAttribute && subsetDefn.Attributes != null && options.CaptionAttributeIndex.HasValue && options.CaptionAttributeIndex.Value < subsetDefn.Attributes.Count)
                    subsetDefn.Attributes.RemoveAt(options.CaptionAttributeIndex.Value);

                // This runs after the optional removal of the caption attribute, which happens
                // even when loading fails, and releases the pool on every path.
                TM1ValPoolDestroy(hPool);
            }

        }

        protected void TM1SubsetFromIndexList(DimProcessingOptions dimOptions, IntPtr hSubset, Int32 startRow, Int32 endRow)
        {
            // A zero handle returns at once, leaving the subset's current members untouched.
            if (hSubset == IntPtr.Zero)
                return;

            var subset = dimOptions.Subset;
            // Members are cleared first so that the subset holds only this batch.
            subset.Members.Clear();

            var subsetDefn = dimOptions.SubsetDefn;

            var indexes = dimOptions.SubsetIndexes;
            var options = dimOptions.SubsetProcessingOptions;
            options.SubsetIndexes = indexes;

            var hStartPool = options.hSubsetMemberPool;

            var hParentMemberPool = options.hParentMemberPool;

            WriteLog(LogLevel.DETAIL, AppSection.Subset, "Loading [" + options.DimName + "] subset members");
            // Each requested index fetches its member handle into hStartPool. The return value is
            // discarded and the handles are collected in the pool.
            for (int i = 0; i < indexes.Length; i++)
            {
                TM1ObjectListHandleByIndexGetFast(hStartPool, hSubset, TM1SubsetElements(), indexes[i]);
            }

            // The count is taken from the pool, so it covers everything the pool holds, not only
            // indexes.Length.
            options.SubsetMemberCount = TM1ValPoolCount(hStartPool);
            TM1SubsetGetMemberHandles(hSubset, hStartPool, options);

            // Parents are collected and then resolved only when parents or lineage are requested.
            // Both steps work through hParentMemberPool.
            if (options.IncludeParents || options.IncludeLineage)
            {
                TM1SubsetGetParentHandles(hParentMemberPool, options);
                TM1SubsetResolveParents(hParentMemberPool, options);
            }

            // Member properties are read for the batch's startRow to endRow bounds, after the
            // handles and any parents are in place.
            TM1SubsetGetMemberProperties(options, startRow, endRow);

            // Components are built from the loaded properties, before any lineage or hierarchy
            // processing.
            TM1SubsetCreateComponents(hSubset, subset, options);

            if (options.IncludeLineage)
            {
                // Lineage is resolved and then filled, once the components exist.
                TM1SubsetResolveLineage(subset, options);
                TM1SubsetFillLineage(subset, options);
            }

            if (subsetDefn.BreakHierarchy)
            {
                // Breaking the hierarchy runs last, on the fully built members.
                TM1SubsetBreakHierarchy(subset, options);
            }

            // SubsetIndex advances by the batch size: from 0, a batch of 500 indexes moves it to
            // 500.
            options.SubsetIndex += indexes.Length;
        }
               
        #endregion
    }
}
