/*
 * Creates, replaces, deletes and reads TM1 dimension subsets, either through the OData client in
 * _oDataNet or through native TM1 API calls, depending on the _use_OData flag that each subset
 * operation checks first. In native mode an operation creates a value pool, looks up dimension and
 * subset handles by name in that pool, and destroys the pool in a finally block. The create,
 * replace and read methods all pass through the private TM1SubsetHandleByDefn overloads. Those
 * overloads build a subset handle from MDX, a library, an existing named subset, an explicit
 * member list or all members, and the callers then register, update or convert that handle. The
 * wrappers at the end pass booleans, indexes, reals, strings and arrays to and from the native DLL
 * functions, often with hConnectUser or hConnectPool. A recursive helper reorders XML element
 * trees by a list of attributes.
 */
using RenneNia;
using ESObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System.Xml.XPath;
namespace TM1APINet
{
    public partial class TM1APINetManager
    {

        #region API Methods

        //Retrieve a subset from TM1 by its subset definition
        public ESObjects.ESSubset TM1SubsetByDefn(ESDimensionDefn subsetDefn, bool loadLookup = false, bool addToCache = false)
        {
            // Both handles start at zero. hPool is assigned only in native mode, and the finally
            // block destroys it only in that mode.
            IntPtr hPool = IntPtr.Zero;
            IntPtr hTM1Subset = IntPtr.Zero;
            try
            {
                if (_use_OData)
                {
                    ESDimensionDefn defn = null;

                    // The cast needs subsetDefn to be a TM1DimensionDefn; if it is not, the
                    // InvalidCastException goes to the catch below. When a library is set, it is
                    // turned into MDX on a clone, so the caller's definition keeps its library and
                    // gains no MDX.
                    if (((TM1DimensionDefn)subsetDefn).Library != null)
                    {
                        defn = (subsetDefn).Clone();
                        ((TM1DimensionDefn)defn).MDX = subsetDefn.LibraryToMDX();
                    }
                    else
                    {
                        defn = subsetDefn;
                    }

                    // In OData mode the whole subset, members included, comes back from GetSubset,
                    // and addToCache is ignored.
                    ESSubset t = _oDataNet.GetSubset(defn);

                    // The lookup table is built only when asked for and only when the subset has a
                    // member list. A null subset is returned as it is.
                    if (loadLookup && t != null)
                    {
                        if (t.Members != null)
                        {
                            t.LoadLookupTable();
                        }
                    }


                    return t;
                }
                else
                {
                    hPool = TM1ValPoolCreate();

                    // This changes the caller's definition: a null attribute list is replaced by
                    // an empty list before the definition is passed on.
                    if (((TM1DimensionDefn)subsetDefn).Attributes == null)
                        ((TM1DimensionDefn)subsetDefn).Attributes = new List<ESAttributeDefn>();


                    // The two-argument overload passes an empty dimension name, so the dimension
                    // comes from the definition, and it turns recovery off, so any failure throws.
                    hTM1Subset = TM1SubsetHandleByDefn(hPool, subsetDefn);

                    // A zero handle and an error handle both lead to the same exception, which the
                    // catch below passes to TM1ErrorException.
                    if (hTM1Subset == IntPtr.Zero || TM1IsError(hTM1Subset))
                    {
                        throw new Exception("Unable to create dynamic subset");
                    }

                    // The conversion receives the caller's definition plus the loadLookup and
                    // addToCache flags. The pool is destroyed in finally only after this call
                    // returns.
                    return TM1SubsetFromHandle(hTM1Subset, subsetDefn, loadLookup, addToCache);
                }

            }
            catch (System.Exception ex)
            {
                // Every failure, including the one thrown above, goes to TM1ErrorException with
                // ThrowError set, so the final return null is reached only if that call returns.
                TM1ErrorException(ex.Message, ThrowError: true, InnerException: ex);
            }
            finally
            {
                if(!_use_OData)
                    TM1ValPoolDestroy(hPool);
            }

            return null;

        }

        /// <summary>
        /// Reports whether the named dimension has a private subset with this name. In native mode
        /// the result is false when the dimension lookup gives a zero or error handle, and also
        /// when the private-list lookup does.
        /// </summary>
        public bool IsPrivateSubset(String dimName, String subsetName)
        {
            if (_use_OData)
            {
                return _oDataNet.TM1SubsetExistsPrivate(dimName, subsetName);
            }
            else
            {
                IntPtr hWorkPool = TM1ValPoolCreate();
                try
                {
                    // The dimension handle is looked up in the server's dimension list inside the
                    // work pool, so it is valid only until the pool is destroyed below.
                    IntPtr hObjectList = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), dimName);

                    if (hObjectList != IntPtr.Zero && TM1IsError(hObjectList) == false)
                    {
                        // Only the private subset list is searched here, so a public subset with
                        // the same name still yields false.
                        IntPtr hObject = TM1ObjectPrivateListHandleByNameGet(hWorkPool, hObjectList, TM1DimensionSubsets(), subsetName);
                        return (hObject != IntPtr.Zero && TM1IsError(hObject) == false);
                    }
                }
                finally
                {
                    // The pool is destroyed on every path, including the early return of the
                    // lookup result.
                    TM1ValPoolDestroy(hWorkPool);
                }
                return false;
            }
        }
        #endregion


        #region Subset Methods

        //Function to recursively order the elements of an XML element tree by the supplied attributes.
        protected void SortXMLByAttributes(XElement startingElement, ArrayList sortByAttrs, string sortDirection)
        {
            //Declare Local Variables

            XElement[] sortedElements;

            // The guard returns without sorting or recursing when the element has no children, or
            // when sortDirection, compared without regard to case, is neither asc nor desc. A null
            // argument instead throws, and the throw is wrapped by the catch below.
            try
            {


                //Bale out if there is any incorrect information or if there is no elements at this level to sort.
                if (startingElement.Elements().Count() == 0 || (sortDirection.ToLower() != "asc" && sortDirection.ToLower() != "desc"))
                    return;


                //Loop through each level in the SortBy array in reverse order.
                //By looping this way we are ensuring that our final sort has all the 
                //attributes in the order specified.

                for (int iCounter = sortByAttrs.Count - 1; iCounter >= 0; iCounter--)
                {
                    // Each entry of sortByAttrs must be an object[] whose item 0 is the attribute
                    // name and whose item 1 is a type flag, where n means numeric. The reverse
                    // loop works because LINQ OrderBy is stable. For example, with [Region, s]
                    // then [ID, n], the pass by ID runs first, and the later pass by Region keeps
                    // equal regions in ID order.
                    object[] rowdata = (object[])sortByAttrs[iCounter];
                    // The name is also cleaned with TextUtils.CleanName before each attribute
                    // lookup, so the key must match the cleaned attribute name on the child
                    // elements.
                    string attrName = rowdata[0].ToString();



                    //Check for Name or MemberID. These two elements are special because they are actually attributes to the Element Element. 
                    //This part of the loop allows us to accept MemberID and MemberName values for sorting.
                    if (attrName.ToLower() == "memberid")
                        attrName = "ID";
                    // Both special names are matched without regard to case, so MEMBERNAME and
                    // membername both map to Name.
                    if (attrName.ToLower() == "membername")
                        attrName = "Name";


                    //Sort Array by Attribute Name. Depending on if the AttributeName is Numeric or Alphanumeric, we will sort it differently.
                    //We first check to see if the Numeric flag is set.

                    if (rowdata[1].ToString().ToLower() == "n")
                    {
                        //Since the Numeric flag is set, we will sort numerically it in at this level of the XML Element Tree
                        //Depending if direction asc or desc requires ascending or descending numeric sort.

                        if (sortDirection.ToLower() == "asc")
                        {
                            // The numeric sort casts the attribute to int, so any child that lacks
                            // the attribute or holds a non-integer value throws, and the whole
                            // sort fails with the wrapped exception.
                            sortedElements = startingElement.Elements().OrderBy(p => (int)p.Attribute(TextUtils.CleanName(attrName))).ToArray();
                        }
                        else
                        {
                            // The descending numeric order uses the same int cast, so the same
                            // children that break the ascending sort also break this one.
                            sortedElements = startingElement.Elements().OrderByDescending(p => (int)p.Attribute(TextUtils.CleanName(attrName))).ToArray();
                        }
                    }
                    else
                    {
                        //Since the Numeric flag is NOT set, we will sort alphabetically it in at this level of the XML Element Tree.
                        //Depending if direction asc or desc requires ascending or descending alphabetical sort.

                        if (sortDirection.ToLower() == "asc")
                        {
                            // The string sort casts the attribute to string, so a missing
                            // attribute gives null, which the default comparer places before any
                            // text when sorting ascending.
                            sortedElements = startingElement.Elements().OrderBy(p => (string)p.Attribute(TextUtils.CleanName(attrName))).ToArray();
                        }
                        else
                        {
                            // When sorting descending, children with a missing attribute move to
                            // the end, because null sorts lowest.
                            sortedElements = startingElement.Elements().OrderByDescending(p => (string)p.Attribute(TextUtils.CleanName(attrName))).ToArray();
                        }
                    }


                    //At this point the xml child elements in the document have been sorted accordingly one level down in the element tree. 
                    //We must now remove the existing child elements of the element we just sorted at the current level. 
                    //This is to prevent the xml document from having duplicate Element Hierarchies.
                    startingElement.Elements().Remove();


                    //After the elements on the current level are removed, we need to apply or re-add the current level list of elements 
                    //below the current level starting point. This will essentially restore the parent Element and all the child elements 
                    //below it. Although, now the children are in the proper order.
                    startingElement.Add(sortedElements);

                }

                // The recursion uses the same key list and direction at every depth, so each
                // element's children are ordered only among themselves and never moved across
                // parents.
                foreach (XElement childElement in startingElement.Elements())
                {
                    // Each call changes only its own element's children, so this loop's collection
                    // of direct children is left as it is while it runs.
                    SortXMLByAttributes(childElement, sortByAttrs, sortDirection);
                }

            }
            catch (Exception ex)
            {
                // Any failure at any depth is wrapped here. A failure deep in the tree can be
                // wrapped several times, once for each level it passes up through.
                throw new Exception("Error occured while sorting the XML document.", ex);
            }

        }

        //Create a subset from TM1 using a dynamic MDX Query
        protected void TM1SubsetCreate(string sDimName, string sSubsetName, ESSubsetDefn subsetDefn)
        {
            // A null errorInfo makes the full overload throw its failures instead of storing them.
            Error errorInfo = null;

            // This forwards with no alias and alwaysCreate false, through the four-argument
            // overload.
            TM1SubsetCreate(sDimName, sSubsetName, subsetDefn, ref errorInfo);
        }

        // Replace Subset given a SubsetDefinition (Modified to accommodate private Subsets)
        // Added ability to change the Alias of an existing Subset
        protected void TM1SubsetReplace(string sDimName, string sSubsetName,string sAlias, ESSubsetDefn subsetDefn, ref Error errorInfo, bool alwaysCreate = false)
        {
            // Updates an existing subset or creates it when it is missing. Errors are stored in
            // errorInfo only when the caller passes in a non-null Error; with null they are
            // thrown, so a caller that wants an error object must supply one first.
            IntPtr hWorkPool = IntPtr.Zero;

            try
            {

                //Return if the dimension name does not exist.
                if (!_use_OData)
                {
                    // The work pool holds every handle looked up below, and it is destroyed in
                    // finally on every native path, including the early returns.
                    hWorkPool = TM1ValPoolCreate();
                    IntPtr hObjectList = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), sDimName);
                    // Only a zero handle counts as a missing dimension here; an error handle from
                    // the lookup goes on to the subset lookup.
                    if (hObjectList == IntPtr.Zero)
                    {
                        string err2 = "Error occured while replacing subset [" + sSubsetName + "]. Error received: dimension [" + sDimName + "] does not exist or could not be accessed.";
                        if (errorInfo != null)
                        {
                            errorInfo = new Error("", err2);
                            return;
                        }
                        else
                            throw new System.Exception(err2);
                    }

                    // The subset is looked up in the dimension's subset list by name. A zero or
                    // error result means it does not exist yet.
                    IntPtr hObject = TM1ObjectListHandleByNameGet(hWorkPool, hObjectList, TM1DimensionSubsets(), sSubsetName);
                    if (hObject == IntPtr.Zero || TM1IsError(hObject))
                    {
                        // When the subset is missing, creation receives the same alias and
                        // alwaysCreate flag, and it sets the alias itself.
                        TM1SubsetCreate(sDimName, sSubsetName, sAlias, subsetDefn, ref errorInfo, alwaysCreate);
                    }
                    else
                    {
                        // A new handle is built from the definition in the same pool. It is then
                        // passed, together with the registered subset hObject, to TM1SubsetUpdate.
                        IntPtr hSubset = TM1SubsetHandleByDefn(hWorkPool, sDimName, (ESDimensionDefn)subsetDefn, alwaysCreate);


                        // Both failure forms produce the same message. Whether it is stored or
                        // thrown depends on errorInfo, as above.
                        if (hSubset == IntPtr.Zero || TM1IsError(hSubset))
                        {
                            string err2 = "Unable to replace subset [" + sSubsetName + "] for dimension [" + sDimName + "].";
                            if (errorInfo != null)
                            {
                                errorInfo = new Error("", err2);
                                return;
                            }
                            else
                                throw new System.Exception(err2);
                        }
                        else
                            TM1SubsetUpdate(hWorkPool, hObject, hSubset);

                        //Check if sAlias is passed. If so, change alias and update
                        if (!string.IsNullOrEmpty(sAlias))
                        {
                            //First get the existing subset handle
                            hSubset = TM1ObjectListHandleByNameGet(hWorkPool, hObjectList, TM1DimensionSubsets(), sSubsetName);
                            //Update Alias
                            TM1ObjectPropertySet(hWorkPool, hSubset, TM1SubsetAlias(), TM1ValString(sAlias));
                        }
                    }
                }
                else
                {
                    // In OData mode the Private flag chooses both the existence check and the list
                    // that is emptied. An existing subset is emptied and then patched from the
                    // definition, and a missing one is created. sAlias and alwaysCreate are not
                    // passed on in this mode.
                    if ((subsetDefn.Private) ?
                        _oDataNet.TM1SubsetExistsPrivate(sDimName, sSubsetName) :
                        _oDataNet.TM1SubsetExists(sDimName, sSubsetName))
                    {
                        _oDataNet.TM1SubsetEmpty(sDimName, sSubsetName, subsetDefn.Private);
                        _oDataNet.TM1SubsetPatchByDefn(subsetDefn);
                    }
                    else
                    {
                        _oDataNet.TM1SubsetCreateByDefn(subsetDefn);
                    }
                }

            }
            catch (Exception ex)
            {
                // With a null errorInfo the original exception is rethrown with its stack intact;
                // otherwise it is wrapped into a new Error that keeps the exception.
                if (errorInfo != null)
                    errorInfo = new Error("", ex.Message, ex);
                else
                    throw;
            }
            finally
            {
                // The pool is released in native mode only, matching its creation in that branch.
                if (!_use_OData)
                    TM1ValPoolDestroy(hWorkPool);
            }

        }

        //Create a subset from TM1 using a dynamic MDX Query. Returns an error
        protected void TM1SubsetCreate(string sDimName, string sSubsetName, ESSubsetDefn subsetDefn, ref Error errorInfo)
        {
            // This is the shortest path to creation: no alias, and alwaysCreate false, so a
            // definition that names an existing subset can be reused by the builder.
            TM1SubsetCreate(sDimName, sSubsetName, "", subsetDefn, ref errorInfo, alwaysCreate:false);
        }

        //Create a subset from TM1 using a dynamic MDX Query. Returns an error
        protected void TM1SubsetCreate(string sDimName, string sSubsetName, string sAlias, ESSubsetDefn subsetDefn, ref Error errorInfo, bool alwaysCreate = false)
        {
            // Creates and registers a subset in native mode only when no subset of that name
            // exists, then sets the alias in either case. In OData mode it always creates from the
            // definition. Errors are stored or reported the same way as in TM1SubsetReplace,
            // except that thrown ones go through TM1ErrorException.
            IntPtr hWorkPool = IntPtr.Zero;

            try
            {

                if (!_use_OData)
                {

                    // The pool is created first, so every lookup and property value below shares
                    // its lifetime.
                    hWorkPool = TM1ValPoolCreate();
                    IntPtr hObjectList = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), sDimName);

                    // As in replace, only a zero dimension handle is reported as a missing
                    // dimension.
                    if (hObjectList == IntPtr.Zero)
                    {
                        string err2 = "Error occured while creating subset [" + sSubsetName + "]. Error received: dimension [" + sDimName + "] does not exist or could not be accessed.";
                        if (errorInfo != null)
                        {
                            errorInfo = new Error("", err2);
                            return;
                        }
                        else
                            throw new System.Exception(err2);
                    }

                    IntPtr hObject = TM1ObjectListHandleByNameGet(hWorkPool, hObjectList, TM1DimensionSubsets(), sSubsetName);
                    // An existing subset is left unchanged; control skips to the alias step below.
                    if (hObject == IntPtr.Zero || TM1IsError(hObject))
                    {
                        // Passing alwaysCreate makes the builder skip reuse of a subset named in
                        // the definition when the definition has no MDX or library.
                        hObject = TM1SubsetHandleByDefn(hWorkPool, sDimName, (ESDimensionDefn)subsetDefn, alwaysCreate:alwaysCreate);


                        // Only a zero handle is rejected at this point. Any other handle goes on
                        // to naming and TM1SubsetCheck.
                        if (hObject == IntPtr.Zero)
                        {
                            string err2 = "Unable to create subset [" + sSubsetName + "] for dimension [" + sDimName + "].";
                            if (errorInfo != null)
                            {
                                errorInfo = new Error("", err2);
                                return;
                            }
                            else
                            {
                                throw new System.Exception(err2);
                            }
                        }
                        //Error may occur if the current process does not have permission to create a shared subset.
                        else
                        {
                            // The name is set on the new handle before the integrity check and
                            // registration, and registration also receives sSubsetName.
                            TM1ObjectPropertySet(hWorkPool, hObject, TM1ObjectName(), TM1ValString(sSubsetName));
                            if (TM1SubsetCheck(hWorkPool, hObject) == false)
                            {
                                string err2 = "Exception occured while creating subset [" + sSubsetName + "] for dimension [" + sDimName + "]. Error received: Subset integrity is invalid.";
                                if (errorInfo != null)
                                {
                                    errorInfo = new Error("", err2);
                                    return;
                                }
                                else
                                {
                                    throw new System.Exception(err2);
                                }
                            }
                            else
                            {
                                // The Private flag decides whether the subset is registered to the
                                // private or the public list of the dimension.
                                if (subsetDefn.Private == true)
                                {
                                    TM1ObjectPrivateRegister(hWorkPool, hObjectList, hObject, sSubsetName);
                                }
                                else
                                {
                                    TM1ObjectRegister(hWorkPool, hObjectList, hObject, sSubsetName);
                                }
                            }
                        }
                    }
                    // The alias is set on a handle looked up again by name from the dimension
                    // list, so it applies both to a newly registered subset and to one that
                    // already existed.
                    if (!string.IsNullOrEmpty(sAlias))
                    {
                        hObject = TM1ObjectListHandleByNameGet(hWorkPool, hObjectList, TM1DimensionSubsets(), sSubsetName);
                        TM1ObjectPropertySet(hWorkPool, hObject, TM1SubsetAlias(), TM1ValString(sAlias));
                    }
                }
                else
                {
                    // In OData mode creation runs without any existence check, and sAlias and
                    // alwaysCreate are not used.
                    _oDataNet.TM1SubsetCreateByDefn(subsetDefn);
                }

            }
            catch (Exception ex)
            {
                // Failures are stored when errorInfo is non-null; otherwise they are handed to
                // TM1ErrorException with ThrowError set.
                if (errorInfo != null)
                    errorInfo = new Error("", ex.Message, ex);
                else
                    TM1ErrorException("Unable to create dynamic subset from XML definition", ThrowError: true, InnerException: ex);

            }
            finally
            {
                // This releases the native pool together with every handle created in it above.
                if (!_use_OData)
                    TM1ValPoolDestroy(hWorkPool);
            }

        }

        //Delete a TM1 dynamic subset
        protected void TM1SubsetDelete(string sDimName, string sSubsetName)
        {
            // With a null errorInfo, failures are thrown, and the default privateSubset of false
            // applies.
            Error errorInfo = null;
            TM1SubsetDelete(sDimName, sSubsetName, ref errorInfo);
        }

        //Delete a TM1 dynamic subset. Returns an error
        protected void TM1SubsetDelete(string sDimName, string sSubsetName, ref Error errorInfo, bool privateSubset = false)
        {
            // In native mode nothing happens, and no error is raised, when the dimension or subset
            // lookup returns zero. privateSubset is used only in OData mode.
            IntPtr hWorkPool = IntPtr.Zero;
            try
            {

                if (!_use_OData)
                {
                    hWorkPool = TM1ValPoolCreate();
                    IntPtr hObjectList = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), sDimName);

                    if (hObjectList != IntPtr.Zero)
                    {
                        IntPtr hObject = TM1ObjectListHandleByNameGet(hWorkPool, hObjectList, TM1DimensionSubsets(), sSubsetName);
                        if (hObject != IntPtr.Zero)
                        {
                            // The subset object is deleted through the handle looked up in the
                            // dimension's subset list.
                            TM1ObjectDelete(hWorkPool, hObject);
                        }
                    }
                }
                else
                {
                    // In OData mode the private flag selects which subset is deleted.
                    _oDataNet.TM1SubsetDelete(sDimName, sSubsetName, privateSubset);
                }

            }
            catch (Exception ex)
            {
                // With a null errorInfo the caught exception is thrown again; otherwise it is
                // stored as a new Error.
                if (errorInfo != null)
                    errorInfo = new Error("", ex.Message, ex);
                else
                    throw ex;

            }
            finally
            {
                if (!_use_OData)
                    TM1ValPoolDestroy(hWorkPool);
            }

        }

        //Create a dynamic subset and return it as a TM1 object handle
        private IntPtr TM1SubsetHandleByDefn(IntPtr hWorkPool, ESDimensionDefn defn)
        {
            // The empty dimension name makes the builder take the dimension from the definition,
            // and alwaysCreate false lets it reuse a named subset.
            return TM1SubsetHandleByDefn(hWorkPool, "", defn, false);
        }

        //Create a dynamic subset and return it as a TM1 object handle
        private IntPtr TM1SubsetHandleByDefn(IntPtr hWorkPool, string sDimName, ESDimensionDefn defn, bool alwaysCreate = false)
        {
            bool fake = false;
            // The local flag only satisfies the ref parameter. With recovery off, the builder
            // throws instead of setting it.
            return TM1SubsetHandleByDefn(hWorkPool, sDimName, defn, recoverOnFailure:false, errorOccurred: ref fake, alwaysCreate: alwaysCreate);
        }

        //Create a dynamic subset and return it as a TM1 object handle
        //This method will attempt to recover from errors by returning the first element of the dimension as a subset
        private IntPtr TM1SubsetHandleByDefn(IntPtr hWorkPool, string sDimName, ESDimensionDefn defn, bool recoverOnFailure, ref bool errorOccurred, bool alwaysCreate = false)
        {
            // Builds a subset handle by checking, in this order: non-empty MDX, then a library,
            // then a named existing subset unless alwaysCreate is set, then an explicit member
            // list, then all members. Recovery paths return TM1GetSubsetWithFirstElement and skip
            // the alias step. errorOccurred is only ever set to true here, so callers must reset
            // it themselves.
            var subsetDefn = (TM1DimensionDefn)defn;
            string sMDX = subsetDefn.MDX;
            string s = "";
            string sSubsetName = subsetDefn.Subset;

            IntPtr hSubset = IntPtr.Zero;
            IntPtr hObjDims = IntPtr.Zero;

            // The dimension name comes from the definition only when none is passed. An object
            // whose runtime type is exactly ESSubsetDefn uses DimName and falls back to Name; any
            // other type, including subclasses, uses Name.
            if (String.IsNullOrEmpty(sDimName))
            {
                if (defn.GetType() == typeof(ESSubsetDefn))
                {
                    ESSubsetDefn subsetdef1 = (ESSubsetDefn)defn;
                    sDimName = subsetdef1.DimName;
                    if (String.IsNullOrEmpty(sDimName))
                    {
                        sDimName = ((TM1DimensionDefn)subsetdef1).Name;
                    }
                }
                else
                {
                    sDimName = ((TM1DimensionDefn)defn).Name;
                }
            }

            if (!String.IsNullOrEmpty(sMDX))
            {
                try
                {
                    // The stored MDX has its entity-escaped characters restored before use; for
                    // example "Filter(x, y &gt; 0)" becomes "Filter(x, y > 0)".
                    string sQuery = sMDX.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&#xD;", "\r").Replace("&#xA;", "\n").Replace("&quot;", "\"");
                    // A positive MemberLimit wraps the query; for example, MDX
                    // "{[Region].Members}" with limit 10 becomes "TopCount({[Region].Members},
                    // 10)".
                    if (defn.MemberLimit > 0)
                        sQuery = "TopCount(" + sQuery + ", " + defn.MemberLimit + ")";
                    hSubset = TM1SubsetCreateByMDX(hWorkPool, sDimName, sQuery);

                    if (hSubset == IntPtr.Zero)
                    {
                        throw new Exception("Unable to create subset");
                    }
                    else if (TM1IsError(hSubset))
                    {
                        // An error handle with code 0 triggers a fallback: a blank subset is
                        // created on the dimension and the query is stored as its expression
                        // property. Any other code is thrown with its error text.
                        if (TM1ValErrorCode(hSubset) == 0)
                        {
                            //* Create new subset
                            hObjDims = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), sDimName);

                            if (hObjDims == IntPtr.Zero || TM1IsError(hObjDims))
                            {
                                throw new Exception("Dimension [" + sDimName + "] was not found or could not be accessed.");
                            }
                            else
                            {
                                hSubset = TM1SubsetCreate(hWorkPool, hObjDims);
                                TM1ObjectPropertySet(hWorkPool, hSubset, TM1SubsetExpression(), TM1ValString(sQuery));
                            }

                        }
                        else
                        {
                            throw new Exception(TM1ValErrorString(hSubset));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // With recovery on, any failure in this branch, including a missing dimension,
                    // yields a subset holding the dimension's first element and sets
                    // errorOccurred.
                    if (recoverOnFailure)
                    {
                        errorOccurred = true;
                        return TM1GetSubsetWithFirstElement(hWorkPool, sDimName);
                    }
                    else
                        throw new Exception("Unable create subset using MDX [" + sMDX + "]", ex);
                }
            }
            else if (((TM1DimensionDefn)defn).Library != null)
            {
                // Library MDX is used without entity replacement and without the code-0 fallback;
                // any error handle is thrown.
                sMDX = defn.LibraryToMDX();
                try
                {
                    if (defn.MemberLimit > 0)
                      sMDX = "TopCount(" + sMDX + ", " + defn.MemberLimit + ")";

                    hSubset = TM1SubsetCreateByMDX(hWorkPool, sDimName, sMDX);

                    if (hSubset == IntPtr.Zero)
                    {
                        throw new Exception("Unable to create subset");
                    }
                    else if (TM1IsError(hSubset))
                    {
                        throw new Exception(TM1ValErrorString(hSubset));
                    }
                }
                catch (Exception ex)
                {
                    if (recoverOnFailure)
                    {
                        errorOccurred = true;
                        return TM1GetSubsetWithFirstElement(hWorkPool, sDimName);
                    }
                    else
                        throw new Exception("Unable create subset using MDX [" + sMDX + "]", ex);
                }
            }
            else
            {
                try
                {
                    // From here on the dimension handle is required, and the lookup below has no
                    // recovery path.
                    hObjDims = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), sDimName);

                    if (hObjDims == IntPtr.Zero || TM1IsError(hObjDims))
                    {
                        throw new Exception("Dimension [" + sDimName + "] was not found or could not be accessed.");
                    }
                }
                catch (Exception ex)
                {
                    // Failures here are rethrown even when recoverOnFailure is set.
                    throw new Exception("Unable locate dimension [" + sDimName + "]", ex.InnerException);
                }


                //* Refer to existing subset
                if (!string.IsNullOrEmpty(sSubsetName) && !alwaysCreate)
                {
                    try
                    {

                        // The private list is searched first, so a private subset hides a public
                        // one with the same name.
                        hSubset = TM1ObjectPrivateListHandleByNameGet(hWorkPool, hObjDims, TM1DimensionSubsets(), sSubsetName);
                        if (hSubset == IntPtr.Zero)
                        {
                          hSubset = TM1ObjectListHandleByNameGet(hWorkPool, hObjDims, TM1DimensionSubsets(), sSubsetName);
                        }

                        if (hSubset == IntPtr.Zero)
                        {
                            throw new Exception("Subset [" + sSubsetName + "] for dimension[" + sDimName + "] was not found or could not be accessed.");
                        }
                        else if (TM1IsError(hSubset))
                        {
                            throw new Exception(TM1ValErrorString(hSubset));
                        }
                        // The handle returned is the result of TM1ObjectDuplicate, not the handle
                        // found in the subset list.
                        hSubset = TM1ObjectDuplicate(hWorkPool, hSubset);
                    }
                    catch (Exception ex)
                    {
                        // With recovery on, a missing or failing named subset falls back to the
                        // first-element subset.
                        if (recoverOnFailure)
                        {
                            errorOccurred = true;
                            return TM1GetSubsetWithFirstElement(hWorkPool, sDimName);
                        }
                        else
                            throw new Exception("Unable locate subset [" + sSubsetName + "] in dimension [" + sDimName + "]", ex.InnerException);
                    }
                }
                else
                {
                    IntPtr hElement = IntPtr.Zero;
                    bool bHasMembers = false;
                    // Members is cast to List<string>. This check is outside the try below, so any
                    // other collection type throws without recovery.
                    if ((subsetDefn.Members) != null && ((List<string>)(subsetDefn.Members)).Count > 0)
                    {
                        bHasMembers = true;
                    }
                    if (bHasMembers)
                    {
                        IntPtr hPool = IntPtr.Zero;
                        try
                        {
                            //* Subset has a non-empty element list
                            if (((List<string>)(subsetDefn.Members)).Count == 1)
                            {
                                // With a single member, an empty string skips creation entirely,
                                // so hSubset stays IntPtr.Zero and that zero handle is what the
                                // caller receives.
                                s = ((List<string>)(subsetDefn.Members))[0];
                                if (!String.IsNullOrEmpty(s))
                                {
                                    hElement = TM1ObjectListHandleByNameGet(hWorkPool, hObjDims, TM1DimensionElements(), s);
                                    if (hElement == IntPtr.Zero)
                                    {
                                        throw new Exception("Element [" + s + "] for dimension [" + sDimName + "] was not found or could not be accessed.");
                                    }
                                    else if (TM1IsError(hElement))
                                    {
                                        throw new Exception("Error occured while trying to obtain a handle to element [" + s + "] for dimension [" + sDimName + "]. Error: " + TM1ValErrorString(hElement));
                                    }
                                    hSubset = TM1SubsetCreate(hWorkPool, hObjDims);
                                    if (hSubset == IntPtr.Zero)
                                    {
                                        throw new Exception("Unable to create subset");
                                    }
                                    else if (TM1IsError(hSubset))
                                    {
                                        throw new Exception(TM1ValErrorString(hSubset));
                                    }
                                    // The single element is inserted at position 0, while the
                                    // multi-member branch inserts at positions starting from 1.
                                    TM1SubsetElementInsert(hWorkPool, hSubset, hElement, 0);
                                }
                            }
                            else
                            {
                                // A separate pool holds only the element handles, so each one can
                                // be fetched later by position. It is destroyed in the finally
                                // below.
                                hPool = TM1ValPoolCreate();

                                hSubset = TM1SubsetCreate(hWorkPool, hObjDims);
                                if (hSubset == IntPtr.Zero)
                                {
                                    throw new Exception("Unable to create subset");
                                }
                                else if (TM1IsError(hSubset))
                                {
                                    throw new Exception(TM1ValErrorString(hSubset));
                                }
                                //* Find elements
                                int iIndex = 1;
                                // The first pass only checks that each name exists, collecting the
                                // handles in hPool, so nothing is inserted unless all names are
                                // found. Empty names are skipped without counting. With
                                // MemberLimit 3 and members A, empty, B, C, D, the pass checks A,
                                // B and C and stops at D, when iIndex is 4.
                                foreach (string item in ((List<string>)(subsetDefn.Members)))
                                {
                                    s = item;
                                    if (!string.IsNullOrEmpty(s))
                                    {
                                        if (defn.MemberLimit > 0 && iIndex > defn.MemberLimit)
                                            break;
                                        // Lookups go into hPool rather than the work pool, so the
                                        // second pass can find each handle by its position.
                                        hElement = TM1ObjectListHandleByNameGet(hPool, hObjDims, TM1DimensionElements(), s);
                                        if (hElement == IntPtr.Zero)
                                        {
                                            throw new Exception("Element [" + s + "] for dimension [" + sDimName + "] was not found or could not be accessed.");
                                        }
                                        iIndex++;
                                    }
                                }
                                iIndex = 1;
                                foreach (string item in ((List<string>)(subsetDefn.Members)))
                                {
                                    s = item;
                                    if (!string.IsNullOrEmpty(s))
                                    {
                                        if (defn.MemberLimit > 0 && iIndex > defn.MemberLimit)
                                            break;
                                        // This relies on each lookup in the first pass having
                                        // added one value to hPool in order, so position iIndex-1
                                        // holds the handle for the same member. For that reason
                                        // both passes must skip empties and stop at the limit in
                                        // the same way.
                                        hElement = TM1ValPoolGet(hPool, iIndex - 1);
                                        if (TM1IsError(hElement))
                                        {
                                            throw new Exception("Error occured while trying to obtain a handle to element [" + s + "] for dimension [" + sDimName + "]. Error: " + TM1ValErrorString(hElement));
                                        }
                                        // Each element is inserted at its 1-based running index,
                                        // so the subset keeps the member list's order.
                                        TM1SubsetElementInsert(hWorkPool, hSubset, hElement, iIndex);
                                        iIndex++;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // With recovery on, any failure in the member branch, including a
                            // missing element, returns the first-element subset.
                            if (recoverOnFailure)
                            {
                                errorOccurred = true;
                                return TM1GetSubsetWithFirstElement(hWorkPool, sDimName);
                            }
                            else
                                throw;
                        }
                        finally
                        {
                            // The element pool is released whether the build succeeded, failed or
                            // recovered.
                            if (hPool != IntPtr.Zero)
                                TM1ValPoolDestroy(hPool);
                        }
                    }
                    else
                    {
                        if (hObjDims != IntPtr.Zero)
                        {
                            // With no members, the subset covers the whole dimension; for example
                            // dimension Region with MemberLimit 5 gives
                            // "TopCount(TM1SubsetAll([Region]), 5)".
                            sMDX = "TM1SubsetAll([" + sDimName + "])";
                            if (defn.MemberLimit > 0)
                                sMDX = "TopCount(" + sMDX + ", " + defn.MemberLimit + ")";
                            hSubset = TM1SubsetCreateByMDX(hWorkPool, sDimName, sMDX);
                            if (hSubset == IntPtr.Zero)
                            {
                                throw new Exception("Unable to create subset");
                            }
                            else if (TM1IsError(hSubset))
                            {
                                throw new Exception(TM1ValErrorString(hSubset));
                            }
                        }
                    }
                }
            }

            // The definition's alias is set on whichever handle the branches above produced, using
            // a string value from hConnectPool.
            if (!string.IsNullOrEmpty(((TM1DimensionDefn)defn).Alias))
            {
                TM1ObjectPropertySet(hWorkPool, hSubset, TM1SubsetAlias(), TM1ValString(((TM1DimensionDefn)defn).Alias));
            }

            // The handle belongs to hWorkPool, so it is valid only as long as the caller keeps
            // that pool.
            return hSubset;

        }
        #endregion

        #region API Helper Functions

        // Return the type of the supplied value as an enumerated integer
        private int TM1ValType(IntPtr hTM1Val)
        {

            // A zero handle returns 0 without calling the DLL. Otherwise the DLL receives
            // hConnectUser together with the value handle.
            int iRtn = 0;

            try
            {
                if (!(hTM1Val == IntPtr.Zero))
                {
                    unsafe
                    {
                        void* hTM1ValPtr = hTM1Val.ToPointer();
                        iRtn = (int)_dllTM1ValType(hConnectUser.ToPointer(), hTM1ValPtr);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get value type.   [" + ex.Message + "]", ex.InnerException);
            }

            return iRtn;

        }

        // Return the object type of the supplied object handle as an enumerated integer
        private int TM1ValObjectType(IntPtr hTM1Val)
        {

            // As with TM1ValType, a zero handle gives 0, and hConnectUser is passed together with
            // the handle.
            int iRtn = 0;

            try
            {
                if (!(hTM1Val == IntPtr.Zero))
                {
                    unsafe
                    {
                        void* hTM1ValPtr = hTM1Val.ToPointer();
                        iRtn = (int)_dllTM1ValObjectType(hConnectUser.ToPointer(), hTM1ValPtr);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get object type.   [" + ex.Message + "]", ex.InnerException);
            }

            return iRtn;

        }

        // Create a boolean value in the specified pool based upon the supplied boolean value
        private IntPtr TM1ValBool(IntPtr hPool, bool bValue)
        {

            IntPtr hTM1Val = IntPtr.Zero;

            try
            {
                // The boolean is passed to the DLL as a ushort, 1 for true and 0 for false.
                hTM1Val = _dllTM1ValBool(hPool, (ushort)(bValue == true ? 1 : 0));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a boolean value.   [" + ex.Message + "]", ex.InnerException);
            }

            return hTM1Val;


        }

        // Obtain a boolean value from the specified object handle
        private bool TM1ValBoolGet(IntPtr hTM1Val)
        {
            // A zero handle gives false without calling the DLL.
            bool bRtn = false;

            try
            {
                if (!(hTM1Val == IntPtr.Zero))
                {
                    unsafe
                    {
                        void* hTM1ValPtr = hTM1Val.ToPointer();
                        // Any non-zero result from the DLL counts as true, not only 1.
                        if ((ushort)_dllTM1ValBoolGet(hConnectUser.ToPointer(), hTM1ValPtr) != 0)
                        {
                            bRtn = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get a boolean value.   [" + ex.Message + "]", ex.InnerException);
            }
            return bRtn;
        }

        // Obtain an index value from the specified object handle
        private int TM1ValIndexGet(IntPtr hTM1Val)
        {
            // A zero handle returns index 0, which callers cannot tell apart from a real index of
            // 0.
            int iRtn = 0;

            try
            {
                if (hTM1Val != IntPtr.Zero)
                {
                    unsafe
                    {
                        void* hTM1ValPtr = hTM1Val.ToPointer();
                        iRtn = (int)_dllTM1ValIndexGet(hConnectUser.ToPointer(), hTM1ValPtr);
                    }
                }
            }
            catch (Exception ex)
            {

                throw new Exception("Unable to get a index value.   [" + ex.Message + "]", ex.InnerException);
            }

            return iRtn;

        }

        // Create an index value in the specified pool based upon the supplied integer value
        private IntPtr TM1ValIndex(IntPtr hPool, int iIndex)
        {
            IntPtr hTM1Val = IntPtr.Zero;

            try
            {
                unsafe
                {
                    void* hPoolPtr = hPool.ToPointer();
                    hTM1Val = (IntPtr)_dllTM1ValIndex(hPoolPtr, (int)iIndex);
                    // A zero result is treated as failure. The throw is caught just below and
                    // wrapped again, so the final message contains the first one in brackets.
                    if (hTM1Val == IntPtr.Zero)
                    {
                        throw new Exception("Unable to create an index.   Possibly out of memory.");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create an index.   Possibly out of memory.   [" + ex.Message + "]", ex.InnerException);
            }

            return hTM1Val;

        }

        // Create a real value in the specified pool based upon the supplied string
        private IntPtr TM1ValReal(IntPtr hPool, string sValue)
        {
            double dtemp = System.Convert.ToDouble(sValue);

            return TM1ValReal(hPool, dtemp);
        }

        // Create a real value in the specified pool based upon the supplied double value
        private IntPtr TM1ValReal(IntPtr hPool, double dValue)
        {

            IntPtr hTM1Val = IntPtr.Zero;

            try
            {
                // The double goes to the DLL unchanged; only exceptions from the call itself are
                // wrapped.
                hTM1Val = _dllTM1ValReal(hPool, dValue);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a numeric value.   [" + ex.Message + "]", ex.InnerException);
            }

            return hTM1Val;

        }

        // Obtain a real value from the specified object handle
        private double TM1ValRealGet(IntPtr hTM1Val)
        {

            double dtemp = 0;

            try
            {
                if (!(hTM1Val == IntPtr.Zero))
                {
                    // A zero handle returns 0.0. Otherwise the value is read with hConnectUser.
                    dtemp = _dllTM1ValRealGet(hConnectUser, hTM1Val);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get real value.   [" + ex.Message + "]", ex.InnerException);
            }

            return dtemp;

        }

        //* Create a string in the specified pool
        private IntPtr TM1ValString(string sString)
        {
            // Overloads without a pool allocate in hConnectPool, not in a work pool.
            // TM1SubsetReplace and TM1SubsetCreate use this form for alias values.
            return TM1ValString(hConnectPool, sString);
        }

        //* Create a string in the specified pool
        private IntPtr TM1ValString(string sString, uint uiMaxSize)
        {
            return TM1ValString(hConnectPool, sString, uiMaxSize);
        }

        //* Create a string in the specified pool
        private IntPtr TM1ValString(IntPtr hPool, string sString)
        {
            // A size of 0 tells the full overload to size the buffer from the string itself.
            return TM1ValString(hPool, sString, 0);
        }

        //* Create a string in the specified pool
        private IntPtr TM1ValString(IntPtr hPool, string sString, uint uiMaxSize)
        {

            IntPtr hTM1Val = IntPtr.Zero;

            // A null string is sent as an empty string rather than rejected.
            if (sString == null)
            {
                sString = "";
            }
            try
            {
                if (uiMaxSize == 0)
                {
                    // The size defaults to the length plus one; for example "abc" gives 4.
                    uiMaxSize = (uint)(sString.Length + 1);
                }
                unsafe
                {
                    hTM1Val = (IntPtr)_dllTM1ValString(hPool.ToPointer(), sString, uiMaxSize);
                }
                // A zero handle from the DLL is treated as an allocation failure and wrapped by
                // the catch below.
                if (hTM1Val == IntPtr.Zero)
                {
                    throw new Exception("Unable to create a string.   Possibly out of memory.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a string.   Possibly out of memory.   [" + ex.Message + "]", ex.InnerException);
            }

            return hTM1Val;

        }

        //* Create a string in the specified pool
        private IntPtr TM1ValStringW(string sString)
        {
            // Wide-string overloads also fall back to hConnectPool when no pool is given.
            return TM1ValStringW(hConnectPool, sString);
        }

        //* Create a string in the specified pool
        private IntPtr TM1ValStringW(string sString, uint uiMaxSize)
        {
            return TM1ValStringW(hConnectPool, sString, uiMaxSize);
        }

        //* Create a string in the specified pool
        private IntPtr TM1ValStringW(IntPtr hPool, string sString)
        {
            return TM1ValStringW(hPool, sString, 0);
        }

        //* Create a string in the specified pool
        private IntPtr TM1ValStringW(IntPtr hPool, string sString, uint uiMaxSize)
        {

            IntPtr hTM1Val = IntPtr.Zero;

            // The same null and size rules as the narrow version apply before the wide DLL
            // function is called.
            if (sString == null)
            {
                sString = "";
            }
            try
            {
                if (uiMaxSize == 0)
                {
                    // The length counts UTF-16 chars, so a string with surrogate pairs gets one
                    // slot for each char.
                    uiMaxSize = (uint)(sString.Length + 1);
                }
                unsafe
                {
                    hTM1Val = (IntPtr)_dllTM1ValStringW(hPool.ToPointer(), sString, uiMaxSize);
                }
                if (hTM1Val == IntPtr.Zero)
                {
                    throw new Exception("Unable to create a string.   Possibly out of memory.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a string.   Possibly out of memory.   [" + ex.Message + "]", ex.InnerException);
            }

            return hTM1Val;

        }

        //* Create an encrypted string in the specified pool
        private IntPtr TM1ValStringEncryptW(IntPtr hPool, string sString, uint uiMaxSize)
        {

            // Encrypted strings follow the same null-to-empty and length-plus-one size rules as
            // plain strings.
            IntPtr hTM1Val = IntPtr.Zero;

            if (sString == null)
            {
                sString = "";
            }
            try
            {
                if (uiMaxSize == 0)
                {
                    uiMaxSize = (uint)(sString.Length + 1);
                }
                unsafe
                {
                    hTM1Val = (IntPtr)_dllTM1ValStringEncryptW(hPool.ToPointer(), sString, uiMaxSize);
                }
                if (hTM1Val == IntPtr.Zero)
                {
                    throw new Exception("Unable to encrypt a string.   Possibly out of memory.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to encrypt a string.   Possibly out of memory.   [" + ex.Message + "]", ex.InnerException);
            }

            return hTM1Val;

        }

        // Obtain a string object from the specified handle
        private string TM1ValStringGet(IntPtr hTM1Val)
        {
            // This overload passes hConnectUser as the first argument of the pool-taking overload.
            return TM1ValStringGet(hConnectUser, hTM1Val);
        }

        // Obtain a string object from the specified pool and handle
        private string TM1ValStringGet(IntPtr hPool, IntPtr hTM1Val)
        {


            string sRtn = "";

            try
            {
                if (hTM1Val != IntPtr.Zero)
                {
                    unsafe
                    {
                        void* hTM1ValPtr = hTM1Val.ToPointer();
                        // PtrToStringAuto reads the native buffer in the platform's default
                        // character set; a zero handle returns an empty string.
                        sRtn = Marshal.PtrToStringAuto(_dllTM1ValStringGet(hPool.ToPointer(), hTM1ValPtr));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get a string value.   [" + ex.Message + "]", ex.InnerException);
            }

            return sRtn;
        }

        // Obtain a string object from the specified handle
        private string TM1ValStringGetW(IntPtr hTM1Val)
        {

            string sRtn = "";

            try
            {
                if (hTM1Val != IntPtr.Zero)
                {
                    unsafe
                    {
                        void* hTM1ValPtr = hTM1Val.ToPointer();
                        // The wide version always reads the result as UTF-16 with PtrToStringUni,
                        // using hConnectUser.
                        sRtn = Marshal.PtrToStringUni(_dllTM1ValStringGetW(hConnectUser.ToPointer(), hTM1ValPtr));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get a string value.   [" + ex.Message + "]", ex.InnerException);
            }

            return sRtn;
        }

        // Create a value array in the specified pool with the specified size
        private IntPtr TM1ValArray(IntPtr hPool, ulong MaxSize)
        {

            IntPtr hTM1Val = IntPtr.Zero;
            // A managed array of MaxSize zero handles is built and passed to the DLL together with
            // the size; MaxSize 0 gives an empty array.
            IntPtr[] szAry = new IntPtr[MaxSize];
            try
            {
                hTM1Val = _dllTM1ValArray(hPool, szAry, MaxSize);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a value array.   [" + ex.Message + "]", ex.InnerException);
            }

            return hTM1Val;
        }

        #endregion

    }
}
