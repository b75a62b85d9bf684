/*
 * Publishes TM1 view definitions, writes or clears cube data posted as a stream, and lists
 * published views, view definitions and extract types. TM1ViewDefnSave resolves each dimension's
 * member selections. For flattened views it also builds a one-row template ESView whose columns
 * come from the column-dimension members, then stores the result through ESMgrWeb. TM1ViewWrite
 * and TM1ViewClear share a private helper that parses XML or JSON, matches the data to a published
 * view by method name, logs in and passes it to the API manager. Every public method turns any
 * exception into ErrorInfo on its response instead of throwing.
 */
using RenneNia;
using ESDynamicWCFService;
using ESManager;
using ESObjects;
using ESResponses;
using ESWebService.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Reflection;
using System.Web;
using System.Web.UI;
using TM1APINet;

namespace ESWebService
{
    public partial class ESWeb : ESBase, IESWebBase
    {
        #region Service Methods

        /// <summary>
        /// Saves a view definition as a published view; nothing about the view is returned, so a
        /// caller learns of failure only from ErrorInfo on the response.
        /// </summary>
        [AdminMethod]
        public TM1ViewDefnSaveResponse TM1ViewDefnSave(ESViewDefn ViewDefn)
        {
            // save view definition
            TM1ViewDefnSaveResponse result = new TM1ViewDefnSaveResponse();
            // Every failure below, from permission checks to thrown exceptions, ends up in
            // result.ErrorInfo.
            try
            {
                // ensure user has permission
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());

                // get forced dims
                var forcedDims = new List<string>();
                // get forced row dims                
                forcedDims.AddRange(ViewDefn.RowDims.Where(x => x.UseOriginalViewSubset).Select(x => x.Name));
                // get forced title dims
                forcedDims.AddRange(ViewDefn.TitleDims.Where(x => x.UseOriginalViewSubset).Select(x => x.Name));
                // get forced column dims
                forcedDims.AddRange(ViewDefn.ColumnDims.Where(x => x.UseOriginalViewSubset).Select(x => x.Name));

                // get tm1 dimensions defns for the view
                foreach (var TM1DimensionDefn in _tm1ApiManager.FindDimDefnsByName(ViewDefn.CubeName, ViewDefn.ViewName, forcedDims.ToArray()))
                {
                    // look for dimension defn
                    var dimensionDefn = ViewDefn.GetDimensionDefnByName(TM1DimensionDefn.Name);
                    // check if exists
                    if (dimensionDefn != null)
                    {
                        // apply as placeholder
                        dimensionDefn.AssignMemberSelections(TM1DimensionDefn);

                        // force disable
                        dimensionDefn.UseOriginalViewSubset = false;
                    }
                }

                // default type
                var HorizontalDim = default(DimPlacement);
                // Row dimension defn whose name equals titleRowName; it is cloned later to detect
                // the member type of the horizontal dimension.
                ESDimensionDefn horizontalDimDefn = null;
                // Type of the horizontal-dimension member chosen by the scan further down; it
                // decides the uniform column type when the horizontal dimension is not a column
                // dimension.
                ESMemberType memberType = default(ESMemberType);
                // Position in ColumnDims of the column dimension named titleRowName; it stays -1
                // when no column dimension matches, and it is passed on to
                // GenerateColumnNamesRecurse.
                var titleCol = -1;
                // Set when the horizontal-dimension members mix types, which forces every column
                // to FormattedType.Mixed.
                var containsMixType = false;

                // For non-flattened views only ViewDefn is filled; Results and ResponseType are
                // set only in the flattened branch.
                var PublishedView = new ESPublishedView()
                {
                    ViewDefn = ViewDefn
                };

                // check if the view is flattened
                if (ViewDefn.IsFlattened)
                {
                    // find element for placement
                    string titleRowName = "";
                    // ID of the first member selected for the title dimension that matches
                    // titleRowName; it stays empty when there is no such title dimension.
                    string titleColumnName = "";

                    // The last cube dimension is the horizontal dimension; e.g. cube dims Year,
                    // Region, Measure give "Measure". When the stored list is empty the cube is
                    // queried, and if that query fails titleRowName stays "" and no dimension
                    // matches it.
                    if (ViewDefn.CubeDimensions != null && ViewDefn.CubeDimensions.Count > 0)
                    {
                        titleRowName = ViewDefn.CubeDimensions.Last().Name;
                    }
                    else
                    {
                        // get cube dims
                        var listResult = TM1CubeDimensions(ViewDefn.CubeName);

                        // check result
                        if (listResult.ErrorInfo.Success)
                        {
                            titleRowName = listResult.Results.Last().Name;
                        }
                    }

                    // save row setting
                    var origRowLimit = ViewDefn.RowLimit;
                    // Only one row is needed to build the template; the original limit is restored
                    // just before the response type is generated.
                    ViewDefn.RowLimit = 1;

                    ESSubset subset = null;

                    // get at least one row from the view
                    ESView esView = new ESView();
                    esView.CubeName = ViewDefn.CubeName;
                    // The view name is the method name, the same key TM1ViewWrite uses to match
                    // posted data back to this published view.
                    esView.ViewName = ViewDefn.GetMethodName();

                    esView.RowSet = new ESRowSet();
                    esView.RowSet.Rows = new List<ESRow>();

                    // The single template row receives every row dimension and every generated
                    // column.
                    ESRow esRow = new ESRow();
                    esView.RowSet.Rows.Add(esRow);

                    MemberSelectionMethod selectedMethod = default(MemberSelectionMethod);

                    // check for attributes
                    var hasAttributes = ViewDefn.ColumnDims.Exists(x => x.Attributes != null && x.Attributes.Count > 0);

                    // query for title dims first
                    foreach (var titleDim in ViewDefn.TitleDims)
                    {
                        // define dimension
                        ESDimension esDimension = new ESDimension();
                        esDimension.DimName = titleDim.Name;

                        // Determines how this title dimension's members are selected; a TurnList
                        // is read from the stored Members, and any other method goes through a
                        // subset lookup.
                        titleDim.GetMemberSelectionMethod(out selectedMethod, 10);

                        // only draw one level at from the source
                        if (selectedMethod != MemberSelectionMethod.TurnList)
                        {
                            // retrieve subset
                            subset = _tm1ApiManager.TM1SubsetByDefn(titleDim, false, false);
                            // check definition
                            if (subset != null && subset.Members != null && subset.Members.Count > 0)
                            {
                                // transfer value
                                esDimension.ID = subset.Members[0].ID;
                                // The first member of the retrieved subset becomes the title
                                // element for the template.
                                esDimension.Name = subset.Members[0].Name;
                                // private subset
                                if (!string.IsNullOrEmpty(titleDim.Subset) && _tm1ApiManager.IsPrivateSubset(titleDim.Name, titleDim.Subset))
                                {
                                    // A private subset is replaced by a static list of its member
                                    // IDs and Subset is cleared, so the saved definition lists
                                    // members explicitly instead of naming the subset.
                                    titleDim.Members = new ESDimensionMemberList();

                                    // make everything static
                                    foreach (var member in subset.Members)
                                    {
                                        titleDim.Members.Add(member.ID);
                                    }

                                    // reset subset
                                    titleDim.Subset = null;
                                }
                            }
                        }
                        else
                        {
                            // if a list is provided, use its first member
                            if (titleDim.Members != null && titleDim.Members.Count > 0)
                            {
                                // With a TurnList only the ID is taken from the first listed
                                // member; Name is left unset.
                                esDimension.ID = titleDim.Members[0];
                            }
                        }

                        // check if the current dimension is the targetted row for this title dim
                        if (esDimension.DimName.ToLower() == titleRowName.ToLower())
                        {
                            // Case-insensitive match on the horizontal dimension; an empty ID
                            // leaves titleColumnName unchanged.
                            if (!string.IsNullOrEmpty(esDimension.ID))
                            {
                                titleColumnName = esDimension.ID;
                            }
                        }

                        // check for attributes
                        if (titleDim.Attributes != null)
                        {
                            // Only attribute names are copied to the template; values are not
                            // resolved here.
                            esDimension.Attributes = new List<ESAttribute>();
                            foreach (var attrDefn in titleDim.Attributes)
                            {
                                ESAttribute esAttr = new ESAttribute();
                                esAttr.Name = attrDefn.Name;

                                esDimension.Attributes.Add(esAttr);
                            }
                        }

                        // add title element to view
                        esView.TitleDimensions.Add(esDimension);
                    }

                    // query for row dim defined
                    foreach (var rowDim in ViewDefn.RowDims)
                    {
                        // private subsets
                        if (!string.IsNullOrEmpty(rowDim.Subset) && _tm1ApiManager.IsPrivateSubset(rowDim.Name, rowDim.Subset))
                        {
                            // Members is emptied before the subset lookup, so when the lookup
                            // returns no subset the dimension keeps its Subset but has no static
                            // members.
                            rowDim.Members = new ESDimensionMemberList();

                            // get subset definition
                            subset = _tm1ApiManager.TM1SubsetByDefn(rowDim);

                            // make everything static
                            if (subset != null && subset.Members != null)
                            {
                                // define subset
                                rowDim.Members = new ESDimensionMemberList();

                                // seed with members
                                foreach (var member in subset.Members)
                                {
                                    rowDim.Members.Add(member.ID);
                                }

                                // reset subset
                                rowDim.Subset = null;
                            }
                        }

                        // row dim
                        ESRowDimension esRowDimension = new ESRowDimension();
                        // Each row dimension gets its name, attribute names and, when
                        // IncludeHierarchy is set, a Hierarchy list filled by
                        // TM1HierarchyFillGaps. The depth passed is one less than the dimension
                        // depth when the member itself is left out of the hierarchy.
                        esRowDimension.DimName = rowDim.Name;

                        // A row dimension named like the last cube dimension marks the horizontal
                        // dimension as placed on rows and keeps its defn for the type scan.
                        if (titleRowName != null && titleRowName.ToLower() == esRowDimension.DimName.ToLower())
                        {
                            HorizontalDim = DimPlacement.Row;

                            horizontalDimDefn = rowDim;
                        }

                        // add attributes
                        if (rowDim.Attributes != null)
                        {
                            // Attribute names are copied one by one; a null Attributes list leaves
                            // the row dimension's Attributes unset.
                            esRowDimension.Attributes = new List<ESAttribute>();
                            foreach (var attrDefn in rowDim.Attributes)
                            {
                                ESAttribute esAttr = new ESAttribute();
                                esAttr.Name = attrDefn.Name;

                                esRowDimension.Attributes.Add(esAttr);
                            }
                        }

                        // add hierarchy member if specified
                        if (rowDim.IncludeHierarchy)
                        {
                            // get dimension depth
                            var dimensionDepth = _tm1ApiManager.TM1DimensionDepthGet(rowDim.Name);

                            // row hierarchy
                            esRowDimension.Hierarchy = new List<ESMember>();

                            // determine level
                            if (!rowDim.IncludeMemberInHierarchy)
                            {
                                // subtract one
                                dimensionDepth--;
                            }

                            // fill gaps
                            _tm1ApiManager.TM1HierarchyFillGaps((rowDim.IncludeMemberInHierarchy ? new ESMember()
                            {
                                Name = esRowDimension.Name,
                                ID = esRowDimension.ID,
                                Attributes = esRowDimension.Attributes
                            } : null), esRowDimension.Hierarchy, rowDim, dimensionDepth);
                        }

                        // add row dimension
                        esRow.RowDimensions.Add(esRowDimension);
                    }

                    // define member list
                    var titleMembers = new List<List<ESMember>>();
                    // Counts column dimensions as they are visited, so titleCol equals the index
                    // of the matching entry in titleMembers.
                    var count = 0;

                    // get column elements
                    foreach (var columnDim in ViewDefn.ColumnDims)
                    {
                        // private subsets
                        if (!string.IsNullOrEmpty(columnDim.Subset) && _tm1ApiManager.IsPrivateSubset(columnDim.Name, columnDim.Subset))
                        {
                            // Same private-subset handling as for row dimensions: the member IDs
                            // become static and Subset is cleared only when a subset was found.
                            columnDim.Members = new ESDimensionMemberList();

                            // get subset definition
                            subset = _tm1ApiManager.TM1SubsetByDefn(columnDim);

                            // make everything static
                            if(subset != null && subset.Members != null)
                            {
                                // define subset
                                columnDim.Members = new ESDimensionMemberList();

                                // seed with members
                                foreach (var member in subset.Members)
                                {
                                    columnDim.Members.Add(member.ID);
                                }

                                // reset subset
                                columnDim.Subset = null;
                            }
                        }

                        // get members
                        List<ESMember> members = new List<ESMember>();

                        // check if the current dimension the horizontal dimension selected
                        if (titleRowName != null && titleRowName.ToLower() == columnDim.Name.ToLower())
                        {
                            // update type
                            HorizontalDim = DimPlacement.Column;

                            // Records the position of the horizontal dimension among the column
                            // dimensions; any earlier Row placement is overridden.
                            titleCol = count;
                        }

                        // make a clone of the current column
                        ESColumnDefn columnDefn = RenneNia.JavaScriptSerializerExtensions.Clone<ESColumnDefn>(columnDim);

                        // display name only
                        columnDefn.DisplayType = true;
                        // break hierarchy for retrieval
                        columnDefn.BreakHierarchy = true;

                        // retrieve subset
                        subset = _tm1ApiManager.TM1SubsetByDefn(columnDefn);
                        // The clone gets DisplayType and BreakHierarchy so the stored column defn
                        // is left unchanged. When no subset comes back an empty list is still
                        // added, which keeps titleMembers aligned with ColumnDims by index.
                        if (subset != null && subset.Members != null)
                        {
                            members = subset.Members.ToList();
                        }
                        
                        // add to title members
                        titleMembers.Add(members);
                        // Incremented for every column dimension, including those whose subset
                        // lookup failed.
                        count++;
                    }

                    // check if the horizontal is found
                    if (HorizontalDim != DimPlacement.Column)
                    {
                        // make a clone of the current title dimension                        
                        if (horizontalDimDefn != null)
                        {
                            // The row defn is cloned so setting DisplayType and BreakHierarchy
                            // below does not alter the saved row dimension.
                            horizontalDimDefn = RenneNia.JavaScriptSerializerExtensions.Clone<ESDimensionDefn>(horizontalDimDefn);
                        }
                        else
                        {
                            // default
                            horizontalDimDefn = new ESDimensionDefn();
                            horizontalDimDefn.Name = titleRowName;
                            // When the horizontal dimension is on neither rows nor columns, all
                            // its members are used; e.g. "Measure" gives "{[Measure].Members}".
                            horizontalDimDefn.MDX = "{[" + titleRowName + "].Members}";
                        }

                        // display name only
                        horizontalDimDefn.DisplayType = true;
                        // break hierarchy for retrieval
                        horizontalDimDefn.BreakHierarchy = true;

                        // retrieve subset
                        subset = _tm1ApiManager.TM1SubsetByDefn(horizontalDimDefn, false, false);
                        // With a title column name, memberType becomes the type of the member
                        // whose ID matches case-insensitively; until a match it follows each
                        // member, so with no match it ends as the last member's type. Without one,
                        // a change from a known, non-Consolidated type flags a mix; e.g. Numeric,
                        // Numeric, String flags a mix, while Consolidated then String does not.
                        if (subset != null && subset.Members != null)
                        {
                            // find title col defn
                            foreach (var member in subset.Members)
                            {
                                // match found
                                if (!string.IsNullOrEmpty(titleColumnName) && titleColumnName.ToLower() == member.ID.ToLower())
                                {
                                    // assign type
                                    memberType = member.Type;
                                    // The matching member decides the type, so the scan stops
                                    // there.
                                    break;
                                }
                                else
                                {
                                    // check if the column name is null or an empty
                                    if (string.IsNullOrEmpty(titleColumnName))
                                    {
                                        // check if type should be set
                                        if (memberType != default(ESMemberType) && memberType != ESMemberType.Consolidated && memberType != member.Type)
                                        {
                                            // flag mix
                                            containsMixType = true;
                                            // A single type change is enough, so the scan stops at
                                            // the first one.
                                            break;
                                        }
                                    }

                                    // update the member type
                                    memberType = member.Type;
                                }
                            }
                        }
                    }

                    // get the title rows first
                    List<Tuple<string, FormattedType>> titleColumns = new List<Tuple<string, FormattedType>>();
                    // Builds (name, type) pairs for every column from the column-dimension
                    // members, starting with the first column dimension. The attribute code below
                    // splits these names on '_' and reads one part per column dimension.
                    GenerateColumnNamesRecurse(titleMembers[0], titleMembers, 0, "", ref titleColumns, titleCol);

                    // determine the formatted type to use
                    FormattedType formattedColumnType = default(FormattedType);

                    // check if the title row is set
                    if (HorizontalDim != DimPlacement.Column)
                    {
                        // determine type
                        if (containsMixType)
                        {
                            // Mixed member types give mixed columns.
                            formattedColumnType = FormattedType.Mixed;
                        }
                        else
                        {
                            // Numeric and Consolidated members both give numeric columns; every
                            // other type is treated as Mixed.
                            formattedColumnType = (memberType == ESMemberType.Numeric || memberType == ESMemberType.Consolidated ? FormattedType.Numeric : FormattedType.Mixed);
                        }
                    }

                    // get the columns
                    foreach (var colDefn in titleColumns)
                    {
                        var column = new ESColumn();
                        column.Name = colDefn.Item1;
                        // When the horizontal dimension is a column dimension, each column keeps
                        // its own type from the name generation; otherwise all columns share
                        // formattedColumnType.
                        column.DataType = (HorizontalDim != DimPlacement.Column ? formattedColumnType : colDefn.Item2);

                        // set type
                        if (column.DataType == FormattedType.Mixed)
                        {
                            // Mixed maps to a string source type and Numeric to a numeric one; any
                            // other formatted type leaves SourceDataType at its default.
                            column.SourceDataType = ESDataType.String;
                        }
                        else if (column.DataType == FormattedType.Numeric)
                        {
                            column.SourceDataType = ESDataType.Numeric;
                        }

                        // add column
                        esRow.Columns.Add(column);

                        // check for attributes
                        if (hasAttributes)
                        {
                            // split them
                            var columnSplits = colDefn.Item1.Split('_');

                            // get attributes
                            var caList = new List<ESColumnAttribute>();

                            // index tracks the column dimension, so columnSplits[index] is that
                            // dimension's member in the column name. For example, "2024_Sales"
                            // over Year and Measure gives Year "2024" and Measure "Sales".
                            var index = 0;
                            // reference each column to the originating dimension
                            foreach (var colAttrs in ViewDefn.ColumnDims)
                            {
                                // iterate over attributes
                                foreach (var attrDefn in colAttrs.Attributes ?? new List<ESAttributeDefn>())
                                {
                                    // calculate current name
                                    var member = "";
                                    // A name with fewer parts than column dimensions leaves the
                                    // member empty instead of failing.
                                    if (index < columnSplits.Length)
                                    {
                                        member = columnSplits[index];
                                    }

                                    // check for existing column name
                                    var colAttr = caList.FirstOrDefault(x => x.Name.ToLower() == attrDefn.Name.ToLower());

                                    // add to collection
                                    if (colAttr == null)
                                    {
                                        // One ESColumnAttribute is created per attribute name
                                        // within a column, matched case-insensitively. Same-named
                                        // attributes on several column dimensions share it and
                                        // each adds a dimension entry; the ColumnName joins the
                                        // cleaned column and attribute names.
                                        colAttr = new ESColumnAttribute();
                                        colAttr.ColumnName = TextUtils.CleanName(colDefn.Item1) + TextUtils.CleanName(attrDefn.Name);
                                        colAttr.Name = attrDefn.Name;

                                        // add to master and collection
                                        esView.ColumnAttributes.Add(colAttr);
                                        // caList is rebuilt for each column, so attributes are
                                        // never shared across columns, while
                                        // esView.ColumnAttributes collects them all.
                                        caList.Add(colAttr);
                                    }

                                    // add a new attribute
                                    ESColumnAttributeDimension colAttrDim = new ESColumnAttributeDimension();
                                    // Links the attribute to the dimension it comes from and to
                                    // that dimension's member taken from the column name.
                                    colAttrDim.DimName = colAttrs.Name;
                                    colAttrDim.Name = member;

                                    // index is advanced after each column dimension even when it
                                    // has no attributes, so the positions stay aligned with the
                                    // name parts.
                                    colAttr.Dimensions.Add(colAttrDim);
                                }

                                // increment index
                                index++;
                            }
                        }
                    }

                    // assign template row
                    esView.RowTemplate = esRow;

                    // set output
                    PublishedView.Results = new ESResponse();
                    // The stored results hold the template view, not data; ResponseType is then
                    // generated from this published view.
                    PublishedView.Results.Results = esView;

                    // restore row limits
                    PublishedView.ViewDefn.RowLimit = origRowLimit;

                    // feed the method
                    PublishedView.ResponseType = ESDynamicWCFService.ServiceContractGenerator.GenerateResponseType(PublishedView, false);
                }

                // get cube dims
                var dimResult = TM1CubeDimensions(PublishedView.ViewDefn.CubeName);

                // check result
                if (!dimResult.ErrorInfo.Success)
                {
                    // Every view, flattened or not, needs the cube's dimensions; a failed query
                    // aborts the save with a message naming the method and the cube.
                    throw new Exception("Error occurred while publishing method [" + ViewDefn.GetMethodName() + "]. " +
                        "Unable to get dimensions for cube [" + PublishedView.ViewDefn.CubeName + "]. " + dimResult.ErrorInfo.Message);
                }

                // set version
                PublishedView.ViewDefn.Version = GetVersionString();

                // update cube dims
                PublishedView.ViewDefn.CubeDimensions.Clear();
                // CubeDimensions is rebuilt from the live cube query, replacing the list the
                // flattened branch may have read titleRowName from. The version is set before the
                // published view is stored.
                PublishedView.ViewDefn.OrderCubeDimensions(dimResult.Results.Select(x => x.Name).ToList());

                // save it to the memory
                ESManager.ESMgrWeb.ESPublishedViewSave(PublishedView);
            }
            catch (Exception ex)
            {
                // The exception is converted into ErrorInfo; the published view is not stored when
                // any earlier step throws.
                result.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            // On success the response carries only default values.
            return result;
        }
        
        /// <summary>
        /// Clear data in TM1 cube based on the values defined in the data stream.        
        /// </summary>
        /// <param name="ViewData">Data stream containing the struct of the view to clear</param>
        public TM1ViewClearResponse TM1ViewClear(Stream ViewData)
        {
            // Clearing uses the same write path as TM1ViewWrite; the only difference is the Clear
            // flag set on the cloned view definition.
            TM1ViewClearResponse result = new TM1ViewClearResponse();
            // Permission and parse errors are reported through ErrorInfo like every other service
            // method.
            try
            {
                // ensure user has permission
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());

                // process write
                TM1ViewWrite(ViewData, true);
            }
            catch (Exception ex)
            {
                result.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return result;
        }

        /// <summary>
        /// Validates the stream, parses it into an ESView, looks up the matching published
        /// definition, logs in and then writes; the login happens only after parsing has succeeded.
        /// </summary>
        private void TM1ViewWrite(Stream ViewData, bool clear)
        {
            // JSON is assumed unless the first character is '<'. Peek does not consume that
            // character, so ReadToEnd still returns the whole text. An empty stream peeks -1,
            // stays JSON and is then rejected as empty.
            bool isJson = true;
            ESViewDefn viewDefn = null;

            // ensure data is not null
            if (ViewData == null)
            {
                // A null stream and an unreadable stream are rejected before any reader is
                // created.
                throw new Exception("Unable to write the view. No data provided.");
            }

            // ensure data is readable
            if (!ViewData.CanRead)
            {
                // Reading a stream that cannot be read would fail inside StreamReader, so it is
                // checked here first.
                throw new Exception("Unable to write the view. Provided data stream is unreadable.");
            }

            // define view
            ESView esView = null;

            // Disposing the StreamReader also disposes the caller's ViewData stream.
            using (StreamReader reader = new StreamReader(ViewData))
            {
                // check data constraints
                if (reader.Peek() == '<')
                {
                    isJson = false;
                }

                // check if the data is empty
                var data = reader.ReadToEnd();
                // Whitespace-only data passes this check and is left to the parsers.
                if (string.IsNullOrEmpty(data))
                {
                    throw new Exception("No data supplied for write back.");
                }

                // de serialize the data
                if (!isJson)
                {
                    // Both parsers receive the published views to resolve the posted view against.
                    esView = ViewUtils.ViewFromXML(data, PublishedViews);
                }
                else
                {
                    esView = ViewUtils.ViewFromJSON(data, PublishedViews);
                }
            }

            // ensure the supplied view is filled
            if (esView == null)
            {
                // A parser returning null means the data did not describe a usable view.
                throw new Exception("No valid view was found for write back.");
            }

            // check against the view supplied to determine if it was a static view
            if (!string.IsNullOrEmpty(esView.ViewName))
            {
                // check for valid view name first
                var publishedView = PublishedViews.FirstOrDefault(x => x.ViewDefn.GetMethodName().ToLower() == esView.ViewName.ToLower());
                // The match is on method name, ignoring case. With no match or no view name,
                // viewDefn stays null and is still passed on to the write.
                if (publishedView != null)
                {
                    // set defn
                    viewDefn = RenneNia.JavaScriptSerializerExtensions.Clone<ESViewDefn>(publishedView.ViewDefn);
                    // The definition is a clone, so setting Clear here never changes the stored
                    // published view.
                    viewDefn.Clear = clear;
                }
            }

            // login into tm1 instance
            TM1Login();

            // create a published view data block
            ESPublishedView data1 = new ESPublishedView()
            {
                Results = new ESResponse()
                {
                    Results = esView
                },
                ViewDefn = viewDefn
            };

            // write the data to the cube
            _tm1ApiManager.TM1ViewWrite(data1, _esConfig.EmailInfoGet());
        }

        /// <summary>
        /// Apply the data changes supplied in the data stream to TM1 data cube using
        /// the associated configuration settings in the ESConnect Configuration instance
        /// </summary>        
        /// <param name="ViewData">Data stream containing the struct of the view to write back</param>
        public TM1ViewWriteResponse TM1ViewWrite(Stream ViewData)
        {
            // save named view
            TM1ViewWriteResponse result = new TM1ViewWriteResponse();
            // Same flow as TM1ViewClear but with clear set to false.
            try
            {
                // ensure user has permission
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());

                // process write
                TM1ViewWrite(ViewData, false);
            }
            catch (Exception ex)
            {
                result.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return result;
        }

        /// <summary>
        /// Reads a comma-separated setting of extract types. Entries with a colon become Name:Value
        /// pairs and others use the entry for both, e.g. "A:B,C" gives (A,B) and (C,C). The
        /// built-in default applies when the setting is absent.
        /// </summary>
        public TM1ConnectExtractTypesGetResponse TM1ConnectExtractTypesGet()
        {
            TM1ConnectExtractTypesGetResponse result = new TM1ConnectExtractTypesGetResponse();
            try
            {
                // ensure user has permission
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());

                // get all extract types
                var connectExtractType = Global.WebSettings.GetAppSetting("TM1ConnectExtractTypes", "QlikView Data File (QVX):QVX");

                // transform to usable items
                var connectExtractTypes = connectExtractType.Split(',').ToList();

                // process each
                foreach (var type in connectExtractTypes)
                {
                    // create a new tuple
                    var tuple = new SerializableTuple();

                    // check if display value is included
                    if (type.Contains(':'))
                    {
                        // split it
                        var tuples = type.Split(':');

                        // set values
                        tuple.Name = tuples[0];
                        // Only the first two colon-separated parts are used; "A:B:C" yields Name A
                        // and Value B.
                        tuple.Value = tuples[1];
                    }
                    else
                    {
                        // set values
                        tuple.Name = type;
                        // Without a colon the entry serves as both display name and value;
                        // whitespace around entries is kept.
                        tuple.Value = type;
                    }

                    // add to mix
                    result.Results.Add(tuple);
                }
            }
            catch (Exception ex)
            {
                result.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return result;
        }

        /// <summary>
        /// Returns the view definitions that ESMgrWeb reports as awaiting processing.
        /// </summary>
        public TM1ConnectViewDefnListGetResponse TM1ConnectViewDefnListGet()
        {
            TM1ConnectViewDefnListGetResponse result = new TM1ConnectViewDefnListGetResponse();
            try
            {
                // ensure user has permission
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());

                // Converted to an array for the response contract.
                result.Results = ESManager.ESMgrWeb.ESViewDefnListToProcess().ToArray();
            }
            catch (Exception ex)
            {
                result.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return result;
        }

        /// <summary>
        /// Uses the same response type as the list method but takes its definitions from the reset
        /// list in ESMgrWeb.
        /// </summary>
        public TM1ConnectViewDefnListGetResponse TM1ConnectViewDefnListReset()
        {
            TM1ConnectViewDefnListGetResponse result = new TM1ConnectViewDefnListGetResponse();
            try
            {
                // ensure user has permission
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());

                // The result of ESViewDefnListToReset is returned as an array, just as in the list
                // method.
                result.Results = ESManager.ESMgrWeb.ESViewDefnListToReset().ToArray();
            }
            catch (Exception ex)
            {
                result.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return result;
        }

        /// <summary>
        /// Only definitions flagged IsPublished are returned, even though PublishedViews may hold
        /// others.
        /// </summary>
        public TM1PublishedViewListGetResponse TM1PublishedViewListGet()
        {
            TM1PublishedViewListGetResponse result = new TM1PublishedViewListGetResponse();
            try
            {
                // ensure user has permission
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());

                // The definitions are returned in the order of PublishedViews, without sorting.
                result.Results = PublishedViews.Select(x => x.ViewDefn).Where(x => x.IsPublished).ToList();
            }
            catch (Exception ex)
            {
                result.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return result;
        }

        /// <summary>
        /// Returns method names for every entry in PublishedViews, with no IsPublished filter,
        /// sorted by the default string comparer.
        /// </summary>
        public TM1PublishedViewNamesGetResponse TM1PublishedViewNamesGet()
        {
            TM1PublishedViewNamesGetResponse result = new TM1PublishedViewNamesGetResponse();
            try
            {
                // ensure user has permission
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());

                // These names are the keys TM1ViewWrite matches posted data against.
                result.Results = PublishedViews.Select(x => x.ViewDefn.GetMethodName()).OrderBy(x => x).ToList();
            }
            catch (Exception ex)
            {
                result.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return result;
        }

        /// <summary>
        /// Resolves a view definition from a SQL string, then runs it through TM1ViewByDefn. The
        /// first flag is true only for flattened definitions with at least one mapping.
        /// </summary>
        public TM1PublishedViewBySqlResponse TM1PublishedViewBySql(string sql)
        {
            TM1PublishedViewBySqlResponse result = new TM1PublishedViewBySqlResponse();
            try
            {
                // execute sql to get view initially
                var definition = TM1PublishedViewDefnBySql(sql);

                // check for null view
                if (definition == null || !definition.ErrorInfo.Success || definition.Results == null)
                {
                    // A null response, a failed lookup or a missing definition all end here with
                    // the same generic message.
                    throw new Exception("Error occurred while retrieving view definition by sql");
                }

                // execute the view by defn
                var html = TM1ViewByDefn(definition.Results, (definition.Results.IsFlattened && definition.Results.Mappings != null && definition.Results.Mappings.Count > 0), false, null);

                // check for failure
                if(html == null)
                {
                    // A null view result is reported with the definition's method name.
                    throw new Exception("Error occurred while retrieving view by sql [" + definition.Results.MethodName + "]");
                }

                // store output values
                result.IsAboveThreshold = html.IsAboveThreshold;
                // The inner call's ErrorInfo is copied as is, so a failed view run is reported
                // without an exception.
                result.Results = html.Results;
                result.ErrorInfo = html.ErrorInfo;
            }
            catch (Exception ex)
            {
                result.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return result;
        }
        #endregion
    }
}
