/*
 * Manages TM1 dimensions for the manager class, using the OData client when _use_OData is set and
 * the native TM1 API otherwise. In native mode, each public method creates a value pool with
 * TM1ValPoolCreate, passes it to a protected overload that does the work with handles, and
 * destroys the pool in a finally block, even when the method returns early. Structural edits use a
 * duplicate, edit and update sequence: the server dimension is copied, the copy is changed, and
 * TM1DimensionUpdate writes the copy back. The member-listing methods build MDX strings and send
 * them through TM1DimensionMembersByMDX to TM1SubsetByDefn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using ESObjects;
using RenneNia;


namespace TM1APINet
{
    /// <summary>
    /// Interface to the TM1 API to manage dimensions in TM1 server
    /// </summary>
    public partial class TM1APINetManager
    {
        #region Handle to TM1 API Calls in Dimensions\Cube


        /// <summary>
        /// Creates a new dimension object against hServer with the caller's pool and returns its
        /// handle without registering it on the server. The native call signals failure with an
        /// error value rather than an exception, so the result is tested with TM1IsError and turned
        /// into an exception that carries the API's error string.
        /// </summary>
        protected IntPtr TM1DimensionCreateEmpty(IntPtr hWorkPool)
        {
            IntPtr returnValue = IntPtr.Zero;
            try
            {
                returnValue = _dllTM1DimensionCreateEmpty(hWorkPool, hServer);
                if (TM1IsError(returnValue))
                {
                    throw new System.Exception(TM1ValErrorString(returnValue));
                }
            }
            catch (System.Exception ex)
            {
                // Every failure, including the one thrown just above, is rethrown with a prefix.
                // For example, an API error "X" surfaces as "Unable to create dimension.    [X]".
                throw new System.Exception("Unable to create dimension.    [" + ex.Message + "]", ex.InnerException);
            }
            return returnValue;
        }
        /// <summary>
        /// Converts the native boolean value returned for the dimension handle into a bool.
        /// TM1DimensionCreate uses it to check a freshly created empty dimension before that
        /// dimension is registered.
        /// </summary>
        public bool TM1DimensionCheck(IntPtr hWorkPool, IntPtr hDim)
        {
            bool returnValue = false;
            try
            {
                returnValue = TM1ValBoolGet(_dllTM1DimensionCheck(hWorkPool, hDim));
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Unable to check dimension.    [" + ex.Message + "]", ex.InnerException);
            }
            return returnValue;
        }



        #endregion



        #region Cube\Dimension API Calls

        /// <summary>
        /// Lists the dimensions of a cube. OData mode delegates entirely. Native mode runs the
        /// handle-based overload inside a pool it owns, with UseLabels false.
        /// </summary>
        public List<ESObjects.ESDimension> TM1CubeDimensions(string CubeName)
        {

            if (_use_OData)
            {
                return _oDataNet.TM1CubeDimensions(CubeName);
            }
            else
            {
                IntPtr hWorkPool = IntPtr.Zero;
                try
                {
                    hWorkPool = TM1ValPoolCreate();
                    return TM1CubeDimensions(hWorkPool, CubeName, false);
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
        /// <summary>
        /// Looks the cube up by name in the server's cube list, then walks the cube's dimension
        /// list and builds one ESDimension per entry, with Name and ID both set to the dimension
        /// name.
        /// </summary>
        protected List<ESObjects.ESDimension> TM1CubeDimensions(IntPtr hWorkPool, string CubeName, bool UseLabels)
        {
            List<ESObjects.ESDimension> dimensions = new List<ESObjects.ESDimension>();

            try
            {
                IntPtr hCube = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerCubes(), CubeName);
                // A zero handle and an error handle are reported with different messages. Only the
                // error case includes the API's error string.
                if (hCube == System.IntPtr.Zero)
                {
                    throw new System.Exception("Cube [" + CubeName + "] was not found or could not be accessed.");

                }
                if (TM1IsError(hCube))
                {
                    throw new System.Exception("Error occured while trying to access cube [" + CubeName + "]. Error received: " + TM1ValErrorString(hCube));
                }
                // TM1 object lists are 1-based, so the loop index is shifted by one. With a count
                // of 3, the items at positions 1, 2 and 3 are fetched.
                int count = TM1ObjectListCountGet(hWorkPool, hCube, TM1CubeDimensions());
                for (int index = 0; index < count; index++)
                {
                    IntPtr hDimension = TM1ObjectListHandleByIndexGet(hWorkPool, hCube, TM1CubeDimensions(), index + 1);
                    if (TM1IsError(hDimension))
                    {
                        // An error handle ends the walk without an exception, so the caller
                        // receives the dimensions collected up to that point.
                        break;
                    }
                    string dimensionName = TM1ObjectNameGet(hWorkPool, hDimension);
                    ESObjects.ESDimension dimItem = new ESObjects.ESDimension();
                    dimItem.Name = dimensionName;
                    dimItem.ID = dimensionName;
                    dimensions.Add(dimItem);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dimensions;
        }

        /// <summary>
        /// Gets the attributes from a dimension
        /// </summary>
        /// <param name="DimName">The name of the dimension to get attributes from</param>
        public List<ESObjects.ESAttribute> TM1DimensionAttributes(string DimName)
        {
            // Public entry for attribute discovery. OData mode delegates directly; native mode
            // wraps the pool-based overload in its own pool.
            if (_use_OData)
            {
                return _oDataNet.TM1DimensionAttributes(DimName);
            }
            else
            {
                IntPtr hPool = IntPtr.Zero;
                try
                {
                    hPool = TM1ValPoolCreate();
                    return TM1DimensionAttributes(hPool, DimName);
                }
                finally
                {
                    TM1ValPoolDestroy(hPool);
                }
            }
        }


        /// <summary>
        /// Reports existence only when the name lookup yields a handle that is neither zero nor an
        /// error value. The finally block destroys the pool even though the result is returned
        /// inside the try block.
        /// </summary>
        public bool TM1DimensionExists(string DimName)
        {
            if (_use_OData)
            {
                return _oDataNet.TM1DimensionExists(DimName);
            }
            else
            {
                IntPtr hDimension = IntPtr.Zero;
                IntPtr hPool = IntPtr.Zero;
                try
                {
                    hPool = TM1ValPoolCreate();
                    hDimension = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerDimensions(), DimName);
                    return hDimension != IntPtr.Zero && !TM1IsError(hDimension);
                }
                finally
                {
                    TM1ValPoolDestroy(hPool);
                }
            }
        }
        /// <summary>
        /// Get Attributes from Dimension
        /// </summary>
        /// <param name="hWorkPool">Handle to a Worker Object Memory Pool</param>
        /// <param name="dimName">Dimension Name</param>
        protected List<ESObjects.ESAttribute> TM1DimensionAttributes(IntPtr hWorkPool, string dimName)
        {
            // Attributes are read from the first element of the dimension, because the native API
            // exposes them per element. The result always ends with five fixed member properties,
            // in both OData and native modes.
            List<ESObjects.ESAttribute> attributes = new List<ESObjects.ESAttribute>();
            string tempDimName = "";
            try
            {
                // This branch runs only when the protected overload is called directly while in
                // OData mode, since the public overload already delegates before creating a pool.
                if (_use_OData)
                {
                    attributes = _oDataNet.TM1DimensionAttributes(dimName);
                }
                else
                {
                    IntPtr hDimension = System.IntPtr.Zero;
                    IntPtr hAttribute = System.IntPtr.Zero;
                    IntPtr hElement = System.IntPtr.Zero;
                    hDimension = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), dimName);
                    if (hDimension == System.IntPtr.Zero)
                    {
                        throw new System.Exception("Dimension [" + dimName + "] was not found or could not be accessed.");

                    }
                    if (TM1IsError(hDimension))
                    {
                        throw new System.Exception("Error occured while trying to access dimension [" + dimName + "]. Error received: " + TM1ValErrorString(hDimension));
                    }
                    // A dimension with no elements has no element to read attributes from, so a
                    // temporary simple element is added first and removed again in the finally
                    // block.
                    if (TM1ObjectListCountGet(hWorkPool, hDimension, TM1DimensionElements()) == 0)
                    {
                        // The temporary name is "temp_" followed by the current tick count.
                        // tempDimName stays empty unless this branch runs, which is what the
                        // cleanup step tests.
                        tempDimName = "temp_" + DateTime.Now.Ticks.ToString();
                        // The element goes into a duplicate, with TM1ObjectNull as the position
                        // handle, and TM1DimensionUpdate then replaces the server dimension with
                        // that copy. This happens before the first element is fetched from
                        // hDimension.
                        IntPtr hNewDimension = TM1ObjectDuplicate(hWorkPool, hDimension);
                        TM1DimensionElementInsert(hWorkPool, hNewDimension, TM1ObjectNull(), TM1ValString(hWorkPool, tempDimName, 0), TM1ValIndex(hWorkPool, TM1TypeElementSimple()));
                        TM1DimensionUpdate(hWorkPool, hDimension, hNewDimension);
                    }
                    // Index 1 is the first element. If that lookup returns zero or an error, no
                    // server attributes are added, but the fixed properties below are still
                    // appended.
                    hElement = TM1ObjectListHandleByIndexGet(hWorkPool, hDimension, TM1DimensionElements(), 1);
                    if (hElement != System.IntPtr.Zero && !TM1IsError(hElement))
                    {
                        int count = TM1ObjectListCountGet(hWorkPool, hElement, TM1ObjectAttributes());
                        for (int x = 0; x < count; x++)
                        {
                            hAttribute = TM1ObjectListHandleByIndexGet(hWorkPool, hElement, TM1ObjectAttributes(), x + 1);
                            ESObjects.ESAttribute att = new ESObjects.ESAttribute();
                            // The attribute type is read as an index and matched against the three
                            // TM1 attribute type constants. An index that matches none of them
                            // leaves DataType at the ESAttribute default.
                            IntPtr attType = TM1ObjectPropertyGet(hWorkPool, hAttribute, TM1AttributeType());
                            int i = TM1ValIndexGet(attType);
                            if (i == TM1TypeAttributeAlias())
                            {
                                att.DataType = ESAttributeType.Alias;

                            }
                            else if (i == TM1TypeAttributeNumeric())
                            {
                                att.DataType = ESAttributeType.Numeric;

                            }
                            else if (i == TM1TypeAttributeString())
                            {
                                att.DataType = ESAttributeType.String;

                            }
                            // An error attribute handle aborts the whole call with an exception.
                            // The message shows the handle's numeric value, because no name can be
                            // read from it.
                            if (TM1IsError(hAttribute))
                            {
                                throw new System.Exception("Attribute [" + hAttribute.ToString() + "] for dimension [" + dimName + "] was not found or could not be accessed.");
                            }

                            att.Name = TM1ObjectNameGet(hWorkPool, hAttribute);
                            attributes.Add(att);
                        }
                    }
                }
                // These fixed entries have IsCustom set to false, which separates them from the
                // attributes read from the server above. They are added after the server
                // attributes, so they always come last.
                attributes.Add(new ESAttribute() { Name = "MemberLevel", DataType = ESAttributeType.Numeric, IsCustom = false });
                attributes.Add(new ESAttribute() { Name = "MemberIndex", DataType = ESAttributeType.Numeric, IsCustom = false });
                attributes.Add(new ESAttribute() { Name = "MemberType", DataType = ESAttributeType.String, IsCustom = false });
                attributes.Add(new ESAttribute() { Name = "MemberDepth", DataType = ESAttributeType.Numeric, IsCustom = false });
                attributes.Add(new ESAttribute() { Name = "ParentID", DataType = ESAttributeType.String, IsCustom = false });
            }
            finally
            {
                // The temporary element is removed by name through TM1DimensionDeleteMember. Any
                // exception from that removal is discarded, so cleanup never replaces the result
                // or an exception already in flight.
                try
                {
                    if (!string.IsNullOrEmpty(tempDimName))
                    {
                        TM1DimensionDeleteMember(dimName, tempDimName);
                    }
                }
                catch { }
            }
            return attributes;

        }


        /// <summary>
        /// Returns the dimension's number-of-levels property in native mode. It returns 0 when the
        /// name lookup yields a zero handle.
        /// </summary>
        public int TM1DimensionDepthGet(string DimName)
        {
            if (_use_OData)
            {
                return _oDataNet.TM1DimensionDepthGet(DimName);
            }
            else
            {
                IntPtr hDimension = System.IntPtr.Zero;
                IntPtr hWorkPool = IntPtr.Zero;
                try
                {
                    hWorkPool = TM1ValPoolCreate();
                    hDimension = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), DimName);
                    if (hDimension != System.IntPtr.Zero)
                    {
                        return TM1ValIndexGet(TM1ObjectPropertyGet(hWorkPool, hDimension, TM1DimensionNofLevels()));
                    }
                }
                finally
                {
                    TM1ValPoolDestroy(hWorkPool);

                }
            }
            return 0;
        }
        /// <summary>
        /// The size is the count of the dimension's element list. It is 0 when the name lookup
        /// yields a zero handle.
        /// </summary>
        public int TM1DimensionSizeGet(string DimName)
        {
            if (_use_OData)
            {
                return _oDataNet.TM1DimensionSizeGet(DimName);
            }
            else
            {
                IntPtr hDimension = System.IntPtr.Zero;
                IntPtr hWorkPool = IntPtr.Zero;
                try
                {
                    hWorkPool = TM1ValPoolCreate();
                    hDimension = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), DimName);
                    if (hDimension != System.IntPtr.Zero)
                    {
                        return TM1ObjectListCountGet(hWorkPool, hDimension, TM1DimensionElements());
                    }
                }
                finally
                {
                    TM1ValPoolDestroy(hWorkPool);

                }
            }
            return 0;
        }

        /// <summary>
        /// Get the dimensions accessible on the server.
        /// Optionally specify to return the Control Objects variables.
        /// </summary>
        public ESDimensionList TM1ServerDimensions(bool IncludeControlObjects)
        {
            // Applies no published-subset filter and passes a null subset list.
            return TM1ServerDimensions(IncludeControlObjects, false, null);
        }
        /// <summary>
        /// A pool is created only in native mode. In OData mode IntPtr.Zero is passed down, and the
        /// finally block skips the destroy step for the same reason.
        /// </summary>
        public ESDimensionList TM1ServerDimensions(bool IncludeControlObjects, bool DisplayPublishedOnly, List<ESObjects.ESSubsetDefn> PublishedSubsets)
        {
            IntPtr hWorkPool = IntPtr.Zero;
            try
            {
                if (!_use_OData)
                {
                    hWorkPool = TM1ValPoolCreate();

                }
                return TM1Dimensions(hWorkPool, IncludeControlObjects, DisplayPublishedOnly, PublishedSubsets);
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
        /// Builds the list of server dimensions, optionally hiding control objects and dimensions
        /// without a published subset, and sets HasChildren on each item.
        /// </summary>
        protected ESDimensionList TM1Dimensions(IntPtr hWorkPool, bool IncludeControlObjects, bool DisplayPublishedOnly, List<ESObjects.ESSubsetDefn> PublishedSubsets)
        {
            ESDimensionList list = new ESDimensionList()
            {
                Items = new List<ESObjects.ESDimensionItem>()
            };
            if (_use_OData)
            {
                // The OData result replaces the empty list created above, so later filtering works
                // on the OData items.
                list = _oDataNet.TM1ServerDimensions(IncludeControlObjects);
                if (DisplayPublishedOnly)
                {
                    // When only published dimensions are wanted and no subsets are supplied, the
                    // result is an empty list.
                    if (PublishedSubsets == null || PublishedSubsets.Count == 0)
                    {
                        list.Items.Clear();
                        return list;
                    }
                    // The loop runs backwards so that removing an item does not shift the items
                    // still to be visited. With 3 items, removing index 2 leaves indexes 1 and 0
                    // unchanged.
                    for (int i = list.Items.Count - 1; i >= 0; i--)
                    {
                        var item = list.Items[i];
                        // Names are compared case-insensitively through ToLower. A subset counts
                        // only if it is published and has a non-empty DimName.
                        if (!PublishedSubsets.Exists(x => !string.IsNullOrEmpty(x.DimName) && x.DimName.ToLower() == item.Name.ToLower() && x.IsPublished))
                        {
                            list.Items.Remove(item);
                        }
                    }
                }
                // This loop can set HasChildren to true but never clears a value already set by
                // _oDataNet.
                foreach (var listItem in list.Items)
                {
                    // Any subset naming the dimension, published or not, marks it as having
                    // children; subsets with no DimName are ignored.
                    if (PublishedSubsets != null && PublishedSubsets.Exists(x => !string.IsNullOrEmpty(x.DimName) && x.DimName.ToLower() == listItem.Name.ToLower()))
                    {
                        listItem.HasChildren = true;
                    }
                }
            }
            else
            {
                // Walks the server's dimension list by 1-based index. Error handles and dimensions
                // the current user cannot read are skipped silently.
                IntPtr hServerDimensions = TM1ServerDimensions();
                int count = TM1ObjectListCountGet(hWorkPool, hServer, hServerDimensions);
                for (int index = 0; index < count; index++)
                {
                    IntPtr hDim = TM1ObjectListHandleByIndexGet(hWorkPool, hServer, hServerDimensions, index + 1);
                    if (!TM1IsError(hDim))
                    {
                        if (TM1ValObjectCanRead(hDim))
                        {
                            string dimName = TM1ObjectNameGet(hWorkPool, hDim);
                            // Control dimensions have names starting with "}", and they are kept
                            // only when IncludeControlObjects is true.
                            if (IncludeControlObjects || (!dimName.StartsWith("}")))
                            {
                                // When DisplayPublishedOnly is true and PublishedSubsets is null,
                                // no dimension passes this test, which matches the empty result of
                                // the OData branch.
                                if (!DisplayPublishedOnly || (PublishedSubsets != null && PublishedSubsets.Exists(x => !string.IsNullOrEmpty(x.DimName) && x.DimName.ToLower() == dimName.ToLower() && x.IsPublished)))
                                {
                                    bool hasChildren = false;
                                    // HasChildren is settled in a fixed order: first any matching
                                    // entry in PublishedSubsets, then the server's public subset
                                    // count, then its private subset count. Each server query runs
                                    // only if the previous check found nothing.
                                    if (PublishedSubsets != null && PublishedSubsets.Exists(x => !string.IsNullOrEmpty(x.DimName) && x.DimName.ToLower() == dimName.ToLower()))
                                    {
                                        hasChildren = true;
                                    }
                                    if (!hasChildren)
                                    {
                                        hasChildren = TM1ObjectListCountGet(hWorkPool, hDim, TM1DimensionSubsets()) > 0;
                                        if (!hasChildren)
                                        {
                                            hasChildren = TM1ObjectPrivateListCountGet(hWorkPool, hDim, TM1DimensionSubsets()) > 0;
                                        }
                                    }
                                    ESObjects.ESDimensionItem dimItem = new ESObjects.ESDimensionItem();
                                    dimItem.Name = dimName;
                                    dimItem.ID = dimName;
                                    dimItem.HasChildren = hasChildren;
                                    list.Items.Add(dimItem);
                                }
                            }
                        }
                    }
                }
            }
            return list;
        }

        protected IntPtr TM1DimensionCreate(string sDimName)
        {
            // Passing a non-null Error makes the overload record failures into this object instead
            // of leaving them unreported.
            RenneNia.Error errorInfo = new RenneNia.Error();


            IntPtr hDimension = TM1DimensionCreate(sDimName, ref errorInfo);
            // A failure recorded in the local error object is thrown, so the caller never goes on
            // with a zero or bad handle.
            if (!errorInfo.Success) throw new Exception(errorInfo.Message, errorInfo.Exception);
            return hDimension;


        }
        /// <summary>
        /// Returns the existing dimension's handle when the name is already on the server.
        /// Otherwise it creates an empty dimension, checks it, and registers it under sDimName. In
        /// OData mode the dimension is created remotely with memberLookup and IntPtr.Zero is
        /// returned.
        /// </summary>
        protected IntPtr TM1DimensionCreate(string sDimName, ref RenneNia.Error errorInfo, Hashtable memberLookup = null)
        {
            if (_use_OData)
            {
                _oDataNet.TM1DimensionCreate(sDimName, memberLookup);
                return IntPtr.Zero;
            }

            IntPtr hDimension = IntPtr.Zero;

            IntPtr hWorkPool = TM1ValPoolCreate();

            try
            {
                hDimension = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), sDimName);
                if (hDimension == IntPtr.Zero || TM1IsError(hDimension))
                {
                    hDimension = TM1DimensionCreateEmpty(hWorkPool);
                    if (!TM1DimensionCheck(hWorkPool, hDimension))
                    {
                        // Casting to object forces a reference comparison, so an overloaded ==
                        // operator on Error cannot affect the null test.
                        if ((object)errorInfo != null)
                        {
                            errorInfo = new RenneNia.Error("", "Exception occured while creating dimension [" + sDimName + "]. Error received: Dimension integrity is invalid.");
                        }
                        // Returning here still runs the finally block, so the pool is destroyed.
                        // The caller sees a zero handle together with the recorded message.
                        return IntPtr.Zero;
                    }
                    TM1ObjectRegister(hWorkPool, hServer, hDimension, sDimName);
                }
            }
            catch (Exception ex)
            {
                // When errorInfo is null, the exception is not rethrown, and the handle value
                // reached so far is returned.
                if ((object)errorInfo != null)
                {
                    errorInfo = new RenneNia.Error("", ex.Message, ex);
                }
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
            return hDimension;

        }
        /// <summary>
        /// Creates external dimension, which is stored into the memory, but not into the server. Returns pointer to the created dimension.
        /// </summary>
        protected IntPtr TM1DimensionCreateEmpty()
        {
            IntPtr hDimension = IntPtr.Zero;
            IntPtr hWorkPool = TM1ValPoolCreate();
            try
            {
                hDimension = TM1DimensionCreateEmpty(hWorkPool);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
            return hDimension;
        }
        /// <summary>
        /// Remove all members from a dimension
        /// </summary>
        protected void TM1DimensionClear(string sDimName)
        {
            IntPtr hDimension = IntPtr.Zero;
            IntPtr hWorkPool = TM1ValPoolCreate();
            try
            {
                hDimension = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), sDimName);
                if (hDimension != System.IntPtr.Zero)
                {
                    IntPtr hNewDimension = TM1DimensionCreateEmpty(hWorkPool);
                    TM1DimensionUpdate(hWorkPool, hDimension, hNewDimension);
                }
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);

            }

        }
        /// <summary>
        /// A null errorInfo makes the overload rethrow any exception instead of recording it.
        /// </summary>
        protected void TM1DimensionDelete(string sDimName)
        {
            RenneNia.Error errorInfo = null;

            TM1DimensionDelete(sDimName, ref errorInfo);
        }

        /// <summary>
        /// Deletes a dimension by name, either through OData or by deleting the server object
        /// handle. A missing dimension or an error handle is ignored without an exception.
        /// </summary>
        protected void TM1DimensionDelete(string sDimName, ref RenneNia.Error errorInfo)
        {
            IntPtr hWorkPool = IntPtr.Zero;

            try
            {
                if (_use_OData)
                {
                    _oDataNet.TM1DimensionDelete(sDimName);
                    return;
                }
                hWorkPool = TM1ValPoolCreate();
                IntPtr hDimension = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), sDimName);
                if (hDimension != System.IntPtr.Zero && !TM1IsError(hDimension))
                {
                    TM1ObjectDelete(hWorkPool, hDimension);

                }
            }
            catch (Exception ex)
            {
                // If the caller supplied an Error object, the exception is stored in it; otherwise
                // the exception is rethrown.
                if ((object)errorInfo != null)
                {
                    errorInfo = new RenneNia.Error("", ex.Message, ex);
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                // The early OData return still passes through this finally block. The guard stops
                // it from destroying a pool that was never created.
                if (!_use_OData)
                {
                    TM1ValPoolDestroy(hWorkPool);

                }

            }



        }

        /// <summary>
        /// Returns the first name of first element
        /// </summary>
        protected string TM1GetFirstDimElement(string sDimName)
        {
            IntPtr hWorkPool = TM1ValPoolCreate();
            try
            {
                IntPtr hDim = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), sDimName);
                if (hDim != System.IntPtr.Zero)
                {
                    IntPtr hElem = TM1ObjectListHandleByIndexGet(hWorkPool, hDim, TM1DimensionElements(), 1);
                    if (hElem != System.IntPtr.Zero)
                        return TM1ObjectNameGet(hWorkPool, hElem);
                }
                return "";
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// Calls the native list lookup directly, so an error value comes back unchanged as a
        /// handle, and callers must test it with TM1IsError.
        /// </summary>
        protected IntPtr TM1DimMemberHandleByNameGet(IntPtr hWorkPool, IntPtr hDim, string sMemberName)
        {
            return _dllTM1ObjectListHandleByNameGet(hWorkPool, hDim, TM1DimensionElements(), TM1ValString(hWorkPool, sMemberName));
        }

        /// <summary>
        /// Reads the element's type property as an index and wraps any failure with a descriptive
        /// prefix.
        /// </summary>
        private int TM1ElementType(IntPtr hPool, IntPtr hElem)
        {
            int TMType = 0;
            try
            {
                TMType = TM1ValIndexGet(TM1ObjectPropertyGet(hPool, hElem, TM1ElementType()));
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Unable to get the element type.  [" + ex.Message + "]", ex.InnerException);
            }
            return TMType;
        }
        /// <summary>
        /// Reads the element's index property and wraps any failure with a prefix, in the same way
        /// as the other element property readers.
        /// </summary>
        private int TM1ElementIndex(IntPtr hPool, IntPtr hElem)
        {
            int ElemIndex = 0;
            try
            {
                ElemIndex = TM1ValIndexGet(TM1ObjectPropertyGet(hPool, hElem, TM1ElementIndex()));
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Unable to get the element level.  [" + ex.Message + "]", ex.InnerException);
            }
            return ElemIndex;
        }
        /// <summary>
        /// Reads the element's level property as an integer index.
        /// </summary>
        private int TM1ElementLevel(IntPtr hPool, IntPtr hElem)
        {
            int Level = 0;
            try
            {
                Level = TM1ValIndexGet(TM1ObjectPropertyGet(hPool, hElem, TM1ElementLevel()));
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Unable to get the element level.  [" + ex.Message + "]", ex.InnerException);
            }
            return Level;
        }

        /// <summary>
        /// Passes the handles straight to the native insert call. An error value returned by the
        /// API is passed back to the caller without being tested.
        /// </summary>
        protected IntPtr TM1DimensionElementInsert(IntPtr hPool, IntPtr hDimension, IntPtr hElement, IntPtr hName, IntPtr hType)
        {
            IntPtr hElementReturned = IntPtr.Zero;
            try
            {
                hElementReturned = _dllTM1DimensionElementInsert(hPool, hDimension, hElement, hName, hType);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Unable to insert the element.  [" + ex.Message + "]", ex.InnerException);
            }
            return hElementReturned;
        }

        #endregion


        #region TM1Dimension Object


        /// <param name="DimName">Name of the dimension to export members from</param>
        /// <param name="MDX">MDX expression to use to lookup elements</param>
        public ESObjects.ESSubset TM1DimensionMembersByMDX(string DimName, string MDX, bool BreakHierarchy = false, ESObjects.ESSubsetSortDirection sort = ESObjects.ESSubsetSortDirection.None, List<string> sAttributes = null, bool includeHeirarchy = false, bool displayType = false, bool displayWeight = false, bool includeHeirarchyAttrs = false, bool addToCache = false)
        {
            // Converts the arguments into a subset definition. Null or empty attribute names are
            // dropped, so the list {"Desc", null, "", null, null} yields a single attribute.
            ESObjects.ESSubsetDefn subern = new ESObjects.ESSubsetDefn();
            subern.MDX = MDX;
            subern.DimName = DimName;

            subern.BreakHierarchy = BreakHierarchy;
            subern.SortDirection = sort;
            subern.Attributes = new List<ESObjects.ESAttributeDefn>();
            if (sAttributes != null)
            {
                foreach (string att in sAttributes)
                {
                    if (!string.IsNullOrEmpty(att))
                    {
                        subern.Attributes.Add(new ESObjects.ESAttributeDefn() { Name = att });
                    }
                }
            }

            subern.IncludeHierarchy = includeHeirarchy;
            subern.IncludeAttributesInHierarchy = includeHeirarchyAttrs;
            subern.DisplayType = displayType;
            subern.DisplayWeight = displayWeight;

            return TM1SubsetByDefn(subern,false,addToCache);

        }
        /// <param name="DimName">Name of the dimension to export members from</param>
        /// <param name="MDX">MDX expression to use to lookup elements</param>
        public ESObjects.ESSubset TM1DimensionMembersByMDX(string DimName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            // Forwards the five attribute names with no sorting. Unused name slots can be null and
            // are filtered out downstream.
            return TM1DimensionMembersByMDX(DimName, MDX, BreakHierarchy, ESObjects.ESSubsetSortDirection.None, new List<string>() { AttrName1, AttrName2, AttrName3, AttrName4, AttrName5 });
        }



        public ESObjects.ESSubset TM1DimensionMembersByLevelFromMember(string DimName, int Level, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            // For DimName "Region", MemberID "Europe" and Level 0, this produces {Hierarchize(
            // TM1FilterByLevel( {TM1DrillDownMember( { [Region].[Europe] }, All, Recursive )},
            // 0))}, which is every level-0 descendant of Europe.
            string sMDX = "{Hierarchize( TM1FilterByLevel( {TM1DrillDownMember( { [" + DimName + "].[" + MemberID + "] }, All, Recursive )}, " + Level.ToString() + "))}";

            // Enum.Parse is case-sensitive and throws on null, empty or unknown values, so Sort
            // must exactly match an ESSubsetSortDirection member name.
            return TM1DimensionMembersByMDX(DimName, sMDX, false, (ESObjects.ESSubsetSortDirection)Enum.Parse(typeof(ESObjects.ESSubsetSortDirection), Sort), new List<string>() { AttrName1, AttrName2, AttrName3, AttrName4, AttrName5 });

        }
        public ESObjects.ESSubset TM1DimensionMembersByLevel(string DimName, int Level, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            // Same pattern as the member-based query, but it filters the whole dimension by level
            // rather than the descendants of one member.
            string sMDX = "{Hierarchize( TM1FilterByLevel( TM1SubsetAll( [" + DimName + "]), " + Level.ToString() + " ))}";
            return TM1DimensionMembersByMDX(DimName, sMDX, false, (ESObjects.ESSubsetSortDirection)Enum.Parse(typeof(ESObjects.ESSubsetSortDirection), Sort), new List<string>() { AttrName1, AttrName2, AttrName3, AttrName4, AttrName5 });
        }
        public ESObjects.ESSubset TM1DimensionMembersByAttribute(string DimName, string AttrName, string AttrValue, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            // For DimName "Region", AttrName "Type" and AttrValue "A", this produces { FILTER(
            // TM1SubsetAll( [Region] ), [Region].[Type] = "A")}.
            string sMDX = "{ FILTER( TM1SubsetAll( [" + DimName + "] ), [" + DimName + "].[" + AttrName + "] = \"" + AttrValue + "\")}";
            return TM1DimensionMembersByMDX(DimName, sMDX, BreakHierarchy, (ESObjects.ESSubsetSortDirection)Enum.Parse(typeof(ESObjects.ESSubsetSortDirection), Sort), new List<string>() { AttrName1, AttrName2, AttrName3, AttrName4, AttrName5 });
        }
        /// <summary>
        /// Parsing here ignores case and never throws. An empty or unrecognised Sort leaves sortDir
        /// at the enum's value 0, because Enum.TryParse writes the default value on failure.
        /// </summary>
        public ESObjects.ESSubset TM1DimensionMembers(string DimName, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            string sMDX = "{ Hierarchize( [" + DimName + "].Members ) }";
            ESObjects.ESSubsetSortDirection sortDir = 0;
            if (!string.IsNullOrEmpty(Sort))
            {
                Enum.TryParse<ESObjects.ESSubsetSortDirection>(Sort, true, out sortDir);
            }
            return TM1DimensionMembersByMDX(DimName, sMDX, BreakHierarchy, sortDir, new List<string>() { AttrName1, AttrName2, AttrName3, AttrName4, AttrName5 });
        }
        /// <summary>
        /// Sorting accepts only "asc" or "desc" in any letter case. Any other value, including
        /// null, means no sort.
        /// </summary>
        public ESObjects.ESSubset TM1DimensionLeaves(string DimName, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            string sMDX = "{Hierarchize( TM1FilterByLevel( TM1SubsetAll( [" + DimName + "]), 0))}";
            ESObjects.ESSubsetSortDirection sort = ESObjects.ESSubsetSortDirection.None;
            if (!string.IsNullOrEmpty(Sort))
            {
                if (Sort.ToLower() == "asc")
                {
                    sort = ESObjects.ESSubsetSortDirection.Ascending;
                }
                else if(Sort.ToLower() == "desc")
                {
                    sort = ESObjects.ESSubsetSortDirection.Descending;
                }
            }
            return TM1DimensionMembersByMDX(DimName, sMDX, false, sort, new List<string>() { AttrName1, AttrName2, AttrName3, AttrName4, AttrName5 });
        }



        /// <summary>
        /// Performs a bulk insert only in OData mode. In native mode the call does nothing.
        /// </summary>
        protected void TM1DimensionElementsInsert(string DimName, string HierarchyName, List<ESObjects.ESMember> Members)
        {
            if (_use_OData)
            {
                _oDataNet.TM1DimensionElementsInsert(DimName, HierarchyName, Members);
            }
        }
        /// <summary>
        /// Passes a null errorInfo, so any exception from the insert reaches the caller.
        /// </summary>
        public void TM1DimensionInsertMember(string DimName, string ParentMemberID, string MemberID, string MemberName, string MemberType, double Weight)
        {
            RenneNia.Error errorInfo = null;
            TM1DimensionElementInsert(DimName, ParentMemberID, MemberID, MemberName, MemberType, Weight, ref errorInfo);
        }
        /// <summary>
        /// Add a single Dimension element to a dimension
        /// </summary>
        protected void TM1DimensionElementInsert(string sDimName, string sParent, string MemberID, string MemberName, string MemberType, double Weight, ref RenneNia.Error errorInfo)
        {
            // An empty insert-after name is passed through unchanged.
            TM1DimensionElementInsert(sDimName, sParent, "", MemberID, MemberName, MemberType, Weight, ref errorInfo);
        }

        /// <summary>
        /// Add a single Dimension element to a dimension
        /// </summary>
        protected void TM1DimensionElementInsert(string sDimName, string sParent, string sInsertAfterElement, string MemberID, string MemberName, string MemberType, double Weight, ref RenneNia.Error errorInfo)
        {
            // The OData call receives -1 as the position. sInsertAfterElement and MemberName are
            // not passed to it.
            if (_use_OData)
            {
                _oDataNet.TM1DimensionElementInsert(sDimName, MemberID, sParent, MemberType, -1, Weight);
                return;
            }
            IntPtr hWorkPool = TM1ValPoolCreate();

            try
            {
                // The element is added to a duplicate of the dimension, and the update that
                // follows replaces the server dimension with that copy. The update must come after
                // the insert, or the change is never written back.
                IntPtr hDim = TM1DimensionHandleGet(hWorkPool, sDimName, ref errorInfo);
                IntPtr hDup = TM1ObjectDuplicate(hWorkPool, hDim);
                TM1DimensionElementInsert(hWorkPool, hDim, hDup, sParent, sInsertAfterElement, MemberID, MemberName, MemberType, Weight, ref errorInfo);
                TM1DimensionUpdate(hWorkPool, hDim, hDup);
            }
            catch (Exception ex)
            {
                if ((object)errorInfo != null)
                {
                    // Unlike the other handlers in this file, the recorded Error does not carry
                    // the exception object, only its message.
                    errorInfo = new RenneNia.Error("", ex.Message);
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }

        }
        /// <summary>
        /// Creates a second pool for this single call and destroys it in the finally block while
        /// leaving the caller's hWorkPool alone. It returns IntPtr.Zero when an exception is
        /// recorded in errorInfo.
        /// </summary>
        protected IntPtr TM1DimensionElementInsert(IntPtr hWorkPool, IntPtr hDim, IntPtr hDupDim, string sParent, string sInsertAfterElement, string MemberID, string MemberName, string MemberType, double Weight, ref RenneNia.Error errorInfo)
        {
            IntPtr hCallPool = IntPtr.Zero;
            try
            {
                hCallPool = TM1ValPoolCreate();
                return TM1DimensionElementInsert(hWorkPool, hCallPool, hDim, hDupDim, sParent, sInsertAfterElement, MemberID, MemberName, MemberType, Weight, ref errorInfo);


            }
            catch (Exception ex)
            {
                if ((object)errorInfo != null)
                {
                    errorInfo = new RenneNia.Error("", ex.Message);
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                TM1ValPoolDestroy(hCallPool);
            }
            return IntPtr.Zero;
        }
        #endregion
    }
}
