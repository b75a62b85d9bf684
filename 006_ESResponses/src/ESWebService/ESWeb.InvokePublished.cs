using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using AutoMapper;
using RenneNia;
using ESManager;
using ESObjects;
using ESResponses;
using ESWebService.Utils;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using EvviTix.ES;
using ESDynamicWCFService;
using System.Runtime.InteropServices;

namespace ESWebService
{
    public partial class ESWeb : ESBase, IESWebBase
    {
        private static readonly object _GLOBAL_CACHE = new object();
        private static readonly object _GLOBAL_CACHE_DIMENSIONS = new object();
        private static readonly object _GLOBAL_CACHE_VIEWS = new object();
        private static readonly object _GLOBAL_LOG = new object();

        private static List<string> _globalCacheDimsInProgress = new List<string>();
        private static readonly object _CONFIG_MUTEX = new object();

        private static object _mapperLock = new object();

        /// <summary>
        /// Generic Invoker for published Views.
        /// </summary>
        private object InvokePublishedView(ESPublishedView esPublishedView, ParameterList parameters, bool streaming = false)
        {
            object response = null;
            int RetryCounter = 0;
            int maxRetries;
            MemberSelectionMethod memberSelectionMethod;
            int rowLimit;
            string instanceId;
            CachedView cacheView = null;

            // Determine number of retries
            if (!Int32.TryParse(Global.WebSettings.GetAppSetting("NumRetries", "0"), out maxRetries))
                maxRetries = 0; // Default to no retries


            esPublishedView.ViewDefn.IsPreview = false;
            // View now contains no dimensions, call TM1 to get its dimensions.
            if (esPublishedView.ViewDefn.CubeDimensions.Count == 0)
            {
                var cubeDimensionsResponse = TM1CubeDimensions(((TM1ViewDefn)esPublishedView.ViewDefn).CubeName);
                if (!cubeDimensionsResponse.ErrorInfo.Success)
                    throw new Exception("Error occurred while getting cube dimensions for cube [" + ((TM1ViewDefn)esPublishedView.ViewDefn).CubeName + "], view [" + ((TM1ViewDefn)esPublishedView.ViewDefn).ViewName + "]. Error: " + cubeDimensionsResponse.ErrorInfo.Message);

                esPublishedView.ViewDefn.OrderCubeDimensions(cubeDimensionsResponse.Results.Select(x => x.Name).ToList());
            }


            // Parameters are applied to a clone, so per-request member selections and the row
            // limit never change the shared published definition.
            ESViewDefn esViewDefn = ((ESViewDefn)esPublishedView.ViewDefn).Clone();

            rowLimit = 0;
            if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.QueryString != null)
            {
                string requestRowLimit = HttpContext.Current.Request.QueryString.Get("RowLimit");
                if (!String.IsNullOrEmpty(requestRowLimit))
                {
                    int value = 0;
                    // A non-numeric or zero RowLimit leaves the view's own row limit unchanged
                    // (see the rowLimit != 0 check).
                    if (Int32.TryParse(requestRowLimit, out value))
                    {
                        rowLimit = value;
                    }
                }
            }

            // Check for dimension parameters
            foreach (var cubeDimension in esViewDefn.CubeDimensions)
            {
                var cleanName = ((TM1DimensionDefn)cubeDimension).Name;
                var parameterValue = "";
                var parameter = parameters.FindCleanParameter(cleanName);
                if (parameter != null)
                    parameterValue = Convert.ToString(parameter.ParamValue);

                // Dimensions with no matching parameter, or an empty value, keep the selection
                // stored in the view.
                if (!string.IsNullOrEmpty(parameterValue))
                {
                    var dimensionDefn = esViewDefn.GetDimensionDefnByName(cleanName);
                    if (dimensionDefn != null)
                    {
                        var memberDefn = ESMgrWeb.EvaluateDimensionQueryParameter(Convert.ToString(parameterValue), out memberSelectionMethod);
                        // Each case clears the other selection kinds, so exactly one of MDX,
                        // Subset or Members drives the dimension.
                        switch (memberSelectionMethod)
                        {
                            case MemberSelectionMethod.MDX:
                                ((TM1DimensionDefn)dimensionDefn).MDX = memberDefn; ((TM1DimensionDefn)dimensionDefn).Subset = ""; ((TM1DimensionDefn)dimensionDefn).Library = null; ((TM1DimensionDefn)dimensionDefn).Members = new ESDimensionMemberList();
                                break;

                            case MemberSelectionMethod.Subset:
                                ((TM1DimensionDefn)dimensionDefn).Subset = memberDefn; ((TM1DimensionDefn)dimensionDefn).MDX = ""; ((TM1DimensionDefn)dimensionDefn).Library = null; ((TM1DimensionDefn)dimensionDefn).Members = new ESDimensionMemberList();
                                break;
                            default:
                                ((TM1DimensionDefn)dimensionDefn).MDX = ""; ((TM1DimensionDefn)dimensionDefn).Subset = ""; ((TM1DimensionDefn)dimensionDefn).Library = null; ((TM1DimensionDefn)dimensionDefn).Members = new ESDimensionMemberList(memberDefn.Replace(Environment.NewLine, ";").Split(';'));
                                break;
                        }
                    }
                }
            }
            if (rowLimit != 0)
                esViewDefn.RowLimit = rowLimit;

            // If flatten with mappings method is enabled, we need the Parent value in E.L.RowDimensions list
            // in ESView response for each dimension
            bool setParent = esViewDefn.IsFlattened && esViewDefn.Mappings != null && esViewDefn.Mappings.Count > 0;

            // The loop exists only for retries: the mapping catch block uses continue, and every
            // other path ends at break or return.
            while (true)
            {
                if (streaming)
                {
                    // Return Piped Stream
                    WebOperationContext.Current.OutgoingResponse.Headers[System.Net.HttpResponseHeader.ContentType] = "application/json";
                    // The callback runs later, when the piped stream is read, so everything it
                    // captures (esViewDefn, cacheView, response) is read at that time, not at the
                    // time this method returns.
                    Action<Stream> streamWriter = (stream) =>
                    {
                        StreamWriter writer = null;
                        SQLiteCommand insertCommand = null;
                        SQLiteTransaction transaction = null;
                        List<ESDataColumnInfo> viewColumns = null;
                        var viewTitles = new Hashtable(); // Titles that do not have mappings associated or that do not exist in the view's column list
                        var loadIntoCache = false; // True if data will be loaded into the cache
                        var sessionCacheEnabled = _esConfig.IsSessionCacheEnabled();
                        var globalCacheEnabled = _esConfig.IsGlobalCacheEnabled();
                        string tempTableName = null;

                        // A non-null transaction means a cache load was started; on an error the
                        // temp table is dropped and the view is taken off the in-progress list as
                        // Failed, so a later request can try again.
                        Action abandonCacheLoad = () =>
                        {
                            if (transaction != null)
                            {
                                // Drop temp table from loaded rows
                                try
                                {
                                    SQLite.DropTable(tempTableName);
                                }
                                catch { }

                                // Mark view as failed, allow system to retry it immediately
                                try
                                {
                                    cacheView.Status = CachedObjectStatus.Failed;
                                    _esCache.RemoveViewFromInProgress(cacheView);
                                }
                                catch { }
                            }
                        };

                        try
                        {
                            instanceId = esViewDefn.GetInstanceId();
                            tempTableName = "" + esViewDefn.GetMethodName() + "_" + DateTime.Now.Ticks;
                            // Determine if view needs to be loaded into cache

                            // Check if view is already being loaded into SQLite cache
                            // If so, don't load it into cache again
                            var viewInProgress = _esCache.FindViewInProgress(instanceId);
                            if (viewInProgress == null)
                            {
                                // First, check if view matches preconfigured cache views
                                if (globalCacheEnabled && !ESCache.ViewGlobalExists(instanceId))
                                {
                                    var configView = _esConfig.GlobalCacheViews.FirstOrDefault(x => x.CacheLoadMethod == CacheLoadMethod.OnDemand && !String.IsNullOrEmpty(x.Name) && x.Name.ToLower() == esViewDefn.GetMethodName().ToLower());
                                    loadIntoCache = configView != null;
                                    if (loadIntoCache)
                                    {
                                        // View found, get any other info from view (schedule, etc.)
                                        WriteLog(LogLevel.Debug, EvviTix.ES.AppSection.WS, "View [" + esViewDefn.GetMethodName() + "] is configured as on-demand and will be added to global cache...");
                                        // The config entry keeps its name for later requests; this
                                        // instance is cached as a copy of it.
                                        cacheView = new CachedView { TTL = configView.TTL, RefreshFrequency = configView.RefreshFrequency, CacheRefresh = configView.CacheRefresh, CacheLoadMethod = configView.CacheLoadMethod };
                                        cacheView.CacheScope = CacheScope.Global;
                                        cacheView.CacheStoreMethod = CacheStoreMethod.SQLiteDB;
                                        cacheView.SQLTableName = instanceId;
                                        cacheView.Name = instanceId;
                                        cacheView.ViewDefn = esViewDefn;
                                        // TTL and Schedule are already set from config
                                    }

                                }

                                // If not cached globally and session cache is enabled, check session cache
                                if (!loadIntoCache && sessionCacheEnabled && !_esCache.ViewExists(instanceId, esViewDefn, false))
                                {
                                    // Amend instance id with username to identify the cached view for the current user (session cache)
                                    instanceId = UserName.Replace("\\", "") + "_" + esViewDefn.GetInstanceId(); // Current user, and cube/view name are added as namespace
                                    loadIntoCache = true;
                                    cacheView = new CachedView();
                                    cacheView.TTL = _esConfig.CacheSettings.SessionTTL;
                                    cacheView.Name = instanceId;
                                    cacheView.SQLTableName = instanceId;
                                    cacheView.CacheStoreMethod = CacheStoreMethod.SQLiteDB;
                                    cacheView.CacheScope = CacheScope.Session;
                                    cacheView.ViewDefn = esViewDefn;
                                }
                            }

                            if (loadIntoCache)
                            {
                                // Loading this view into cache, SQLite table must be created
                                try
                                {
                                    transaction = SQLite.SharedConnection.BeginTransaction();
                                    insertCommand = new SQLiteCommand(SQLite.SharedConnection);
                                    insertCommand.Transaction = transaction;

                                    // At this point, we've retrieved the whole view, 
                                    // so we can parse and create it in the Global SQLite DB
                                    object responseObject = null;
                                    // Map the view response type being used by the service method,
                                    // so we can insert rows into SQLite as they return from TM1
                                    lock (_mapperLock)
                                    {
                                        // Mapping the view's stored results once gives a typed
                                        // sample object, so the SQLite table's columns can be
                                        // derived before any streamed row arrives.
                                        responseObject = Mapper.Map(esPublishedView.Results, typeof(ESResponse), esPublishedView.ResponseType);
                                    }

                                    // Calculate view response properties (columns, etc.) from object
                                    viewColumns = ESViewColumnsGet(responseObject, esPublishedView.ResponseType);

                                    // When titles do not have mappings associates and will be added to the view as additional 
                                    // dimensions, they will not be included in the view.Columns list (in ESView object).
                                    // Note that this is not the case when the .Columns property is populated manually and titles are included.
                                    // At view response run-time, a sample row's dimensions (or titles) must be expanded before
                                    // inserting rows into a SQLITE view in order to account for any non-mapped titles and 
                                    // add them as additional columns.
                                    // In order to create the SQL view (table) before inserting rows, we create the titles names
                                    // list and add it to the ViewTitles Hashtable as keys.
                                    List<string> titleNames = esPublishedView.GetTitleNames();
                                    foreach (var title in titleNames)
                                    {
                                        viewTitles[title] = null; // Added as key
                                    }

                                    // The table is created under a temporary name made unique by
                                    // DateTime.Now.Ticks, so a half-loaded view never replaces a
                                    // cached table of the final name until commit.
                                    SQLite.CreateViewTable(tempTableName, viewColumns, titleNames);

                                    //Parse view columns for added titles, remove from view titles list if column exists
                                    foreach (var title in titleNames)
                                    {
                                        // Titles that already appear as view columns are removed
                                        // from viewTitles, so only unmapped titles are inserted as
                                        // extra columns; the rest are filled with the title member
                                        // ID from the ESView header callback.
                                        if (viewColumns.Exists(x => x.Name.Equals(title)))
                                        {
                                            viewTitles.Remove(title);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // If there's any problems getting the view ready to be cached, continue without cacheing it
                                    WriteLog(LogLevel.Warning, EvviTix.ES.AppSection.WS, "Unable to load view [" + esViewDefn.GetMethodName() + "] into global cache.", ex.Message);
                                    // On any failure preparing the cache, streaming still goes
                                    // ahead; with insertCommand and transaction null, rows are
                                    // only written to the client and no rename or commit happens
                                    // later.
                                    loadIntoCache = false;
                                    try
                                    {
                                        if (insertCommand != null)
                                            insertCommand.Dispose();
                                        if (transaction != null)
                                            transaction.Dispose();
                                    }
                                    catch { }
                                    insertCommand = null;
                                    transaction = null;
                                }
                            }

                            writer = new StreamWriter(stream);
                            // Set AutoFlush property for the StreamWriter object only when we're using an internal object
                            writer.AutoFlush = true;

                            string lastPart = "";


                            int rowIdx = 0;
                            // The callback is called first with an ESView (header, titles) and
                            // then once per ESRow; the header must arrive first, because lastPart
                            // and the title IDs come from it.
                            Action<ESBase> Callback = delegate (ESBase instance)
                            {
                                if (instance != null)
                                {
                                    if (instance is ESView)
                                    {
                                        // Keep track of the view's Title names to know which are mapped and which ones were added
                                        // as additional columns
                                        var view = (ESView)instance;
                                        if (loadIntoCache && view.TitleDimensions != null)
                                        {
                                            foreach (var dimension in view.TitleDimensions)
                                            {
                                                var escapedName = TextUtils.CleanName(dimension.DimName);
                                                if (viewTitles.ContainsKey(escapedName))
                                                    viewTitles[escapedName] = dimension.ID;
                                            }
                                        }

                                        // A view loaded from its file gets its type here, before its rows are mapped.
                                        if (esPublishedView.ResponseType == null)
                                            esPublishedView.ResponseType = ServiceContractGenerator.GenerateResponseType(new ESPublishedView { ViewDefn = esViewDefn, Results = new ESResponse { Results = instance } });
                                        if (esPublishedView.ResponseType != null)
                                        {
                                            var esResponse = new ESResponse();
                                            esResponse.Results = instance;
                                            esResponse.ErrorInfo = new ESError();

                                            // Ensure that AutoMapper is called serially
                                            lock (_mapperLock)
                                            {
                                                response = Mapper.Map(esResponse, typeof(ESResponse), esPublishedView.ResponseType);
                                            }
                                        }

                                        // Since stream can only run in non-flattened mode, send only the header info that 
                                        // comes before the rows
                                        if (response != null)
                                        {
                                            // Build sample view response so we can pipe the header
                                            var viewJson = response.GetJson();
                                            // The sample JSON is split just after "Rows":[, so the
                                            // header is written at once and the tail (closing
                                            // bracket and the rest) is held in lastPart until all
                                            // rows are written. If the marker is missing, no
                                            // header is written and lastPart stays empty.
                                            var split = "\"Rows\":[";
                                            var splitIndex = viewJson.IndexOf(split);
                                            if (splitIndex != -1)
                                            {
                                                var firstPart = viewJson.Substring(0, splitIndex + split.Length);
                                                // Save second part for the end, since response can contain zero to many rows
                                                lastPart = viewJson.Substring(splitIndex + split.Length);
                                                writer.PipeWriteLine(firstPart);
                                            }
                                        }
                                    }
                                    else if (instance is ESRow)
                                    {
                                        // This is a view row that returned from TM1
                                        Type rowResponse = esPublishedView.ResponseType.GetProperty("Results").PropertyType.GetProperty("RowSet").PropertyType.GetProperty("Rows").PropertyType.GetElementType();

                                        // Ensure that AutoMapper is called serially
                                        lock (_mapperLock)
                                        {
                                            response = Mapper.Map(instance, typeof(ESRow), rowResponse);
                                        }
                                        var responseJson = response.GetJson();
                                        // Rows after the first are prefixed with a comma so the
                                        // piped rows form a valid JSON array between the header
                                        // and lastPart.
                                        if (rowIdx > 0)
                                            responseJson = "," + responseJson;

                                        // Write row
                                        writer.PipeWriteLine(responseJson);

                                        rowIdx++;


                                        // Write row to SQLite cache
                                        if (insertCommand != null)
                                        {
                                            // At this point we have the parameter values that will be required when inserting into the temp table
                                            // - esViewDefn
                                            // - viewInfo
                                            // - viewColumnNames or view object
                                            SQLite.InsertViewRow(tempTableName, response, viewColumns, viewTitles, insertCommand);
                                        }
                                    }
                                }
                            };


                            if (loadIntoCache)
                            {
                                // Set view status to the in-progress list
                                _esCache.SetViewInProgress(cacheView);
                            }

                            // Only global-scope cached views ask TM1ViewByDefn to cache on disk;
                            // session views and uncached streams pass false.
                            var cacheOnDisk = cacheView != null && cacheView.CacheScope == CacheScope.Global;
                            TM1ViewByDefnResponse viewResponse = TM1ViewByDefn(esViewDefn, setParent, cacheOnDisk, Callback);
                            if (!viewResponse.ErrorInfo.Success)
                            {
                                // Write error to output, don't update cached file
                                var esResponse = new ESResponse();
                                esResponse.ErrorInfo = viewResponse.ErrorInfo;
                                writer.PipeWriteLine(esResponse.GetJson());

                                abandonCacheLoad();
                            }
                            else
                            {
                                // Write the rest of the view response
                                writer.PipeWriteLine(lastPart);

                            // Commit and update cached table to final schema
                            try
                            {
                                if (transaction != null)
                                {
                                    // Commit happens before the rename, so the renamed table holds
                                    // every inserted row. An existing table with the final name is
                                    // dropped first, because the SQL rename fails if the target
                                    // exists.
                                    transaction.Commit();

                                    // Rename table from temp name to final instance id name (removing temp in the process)
                                    var renameCommand = "alter table " + tempTableName + " rename to " + instanceId;
                                    WriteLog(LogLevel.Debug, EvviTix.ES.AppSection.WS, "Updating cache item [" + tempTableName + "] to [" + instanceId + "].");

                                    // Remove existing view if it exists, followed by rename (to avoid rename failure due to existing table)
                                    if (SQLite.TableExists(instanceId, _sqliteLock))
                                    {
                                        SQLite.DropTable(instanceId, _sqliteLock);
                                    }

                                    SQLite.RunCommand(renameCommand, _sqliteLock);

                                    // Update cached view object
                                    _esCache.ViewAdd(cacheView);
                                    WriteLog(LogLevel.Debug, EvviTix.ES.AppSection.WS, "Added view [" + instanceId + "] to " + (cacheView.CacheScope == CacheScope.Global ? "global" : "session") + " cache.");
                                }

                            }
                            catch (Exception ex)
                            {
                                // If there's any problems getting the view ready to be cached, continue without cacheing it
                                WriteLog(LogLevel.Warning, EvviTix.ES.AppSection.WS, "Unable to load view [" + esViewDefn.GetMethodName() + "] into global cache.", ex.Message);
                            }
                            }
                        }
                        catch (Exception ex)
                        {
                            abandonCacheLoad();

                            // Errors after the header may already have been piped, so the error
                            // JSON is appended to whatever was written; with no writer, nothing
                            // reaches the client.
                            if (writer != null)
                            {
                                var esResponse = new ESResponse();
                                esResponse.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
                                writer.PipeWriteLine(esResponse.GetJson());
                            }
                        }
                        finally
                        {
                            // Clean-up view cache creation objects here (if necessary)
                            if (loadIntoCache)
                            {
                                try
                                {
                                    if (insertCommand != null)
                                        insertCommand.Dispose();

                                    if (transaction != null)
                                        transaction.Dispose();
                                }
                                catch { }
                            }
                        }
                    };

                    // The stream is returned at once and filled by streamWriter while the client
                    // reads; the retry loop does not apply here, because the return leaves it on
                    // the first pass.
                    return streamWriter.GetPipedStream(MethodCompletedCallback, esPublishedView.ViewDefn.GetMethodName());
                }
                else
                {
                    TM1ViewByDefnResponse viewResponse = TM1ViewByDefn(esViewDefn, setParent, false);
                    // Convert response to published response
                    ESPublishedView esPubView = new ESPublishedView();
                    esPubView.Results = new ESResponse();
                    esPubView.Results.Results = viewResponse.Results;
                    esPubView.Results.ErrorInfo = viewResponse.ErrorInfo;
                    esPubView.ViewDefn = esViewDefn;


                    string viewName = ((TM1ViewDefn)esViewDefn).CubeName + "." + (String.IsNullOrEmpty(esViewDefn.MethodName) ? ((TM1ViewDefn)esViewDefn).ViewName : esViewDefn.MethodName);

                    WriteLog(LogLevel.Debug, EvviTix.ES.AppSection.ESManager, "View [" + viewName + "] - Published view created");


                    try
                    {
                        // A failed call has no view to shape the type, and leaves none behind.
                        if (!viewResponse.ErrorInfo.Success)
                            return esPubView.Results;
                        if (esPublishedView.ResponseType == null)
                            esPublishedView.ResponseType = ServiceContractGenerator.GenerateResponseType(esPubView);
                        WriteLog(LogLevel.Trace, EvviTix.ES.AppSection.ESManager, "View [" + viewName + "] - Service contract generated");
                        // Unlike the streaming path, this Mapper call is not inside _mapperLock.
                        response = Mapper.Map(esPubView.Results, typeof(ESResponse), esPublishedView.ResponseType);
                        WriteLog(LogLevel.Trace, EvviTix.ES.AppSection.ESManager, "View [" + viewName + "] - Response type mapped");

                    }
                    catch (Exception e)
                    {
                        WriteLog(LogLevel.Warning, EvviTix.ES.AppSection.ESManager, "View [" + viewName + "] - Mapping Error");

                        // The diagnostic dump writes every row and column at Trace level, so its
                        // cost grows with the row count.
                        if (esPubView.Results != null && esPubView.Results.Results != null && esPubView.Results.Results.GetType() == typeof(ESView))
                        {
                            ESView es_view = (ESView)esPubView.Results.Results;
                            if (es_view.RowSet != null)
                            {
                                if (es_view.RowSet.Rows != null)
                                {
                                    WriteLog(LogLevel.Debug, EvviTix.ES.AppSection.ESManager, "View [" + viewName + "] - Row count: " + es_view.RowSet.Rows.Count.ToString());
                                    int rowCnt = 1;
                                    foreach (ESRow esRow in es_view.RowSet.Rows)
                                    {
                                        WriteLog(LogLevel.Trace, EvviTix.ES.AppSection.ESManager, "---- View [" + viewName + "] - Row " + rowCnt++ + " ----");
                                        if (esRow.RowDimensions != null)
                                        {
                                            string rowDims = "Row dimensions: ";
                                            foreach (ESRowDimension rowDim in esRow.RowDimensions)
                                            {
                                                rowDims += rowDim.DimName + " [" + rowDim.ID + "], ";
                                            }
                                            rowDims = rowDims.Trim().TrimEnd(',');
                                            WriteLog(LogLevel.Trace, EvviTix.ES.AppSection.ESManager, rowDims);
                                        }
                                        else
                                        {
                                            WriteLog(LogLevel.Trace, EvviTix.ES.AppSection.ESManager, "esRow.RowDimensions is NULL");
                                        }
                                        if (esRow.Columns != null)
                                        {
                                            string cols = "Columns: ";
                                            foreach (ESColumn col in esRow.Columns)
                                            {
                                                string colVal = "VALUE IS NULL";

                                                if (col.Value != null)
                                                    colVal = col.Value.ToString();

                                                cols += col.ID + " [" + colVal + "], ";
                                            }
                                            cols = cols.Trim().TrimEnd(',');
                                            WriteLog(LogLevel.Trace, EvviTix.ES.AppSection.ESManager, cols);
                                        }
                                    }
                                }
                                else
                                {
                                    WriteLog(LogLevel.Trace, EvviTix.ES.AppSection.ESManager, "Rowset.Rows is NULL");
                                }
                            }
                            else
                            {
                                WriteLog(LogLevel.Trace, EvviTix.ES.AppSection.ESManager, "Rowset is NULL");
                            }
                        }

                        // A retry re-runs the whole TM1 query as well as the mapping, and the
                        // response type generated on the failed pass is kept.
                        if (RetryCounter < maxRetries)
                        {
                            RetryCounter++;
                            continue;
                        }

                        // After the retries run out, the caller gets an untyped ESResponse
                        // carrying only ErrorInfo, not the published response type.
                        ESResponse es_resp = new ESResponse();
                        es_resp.ErrorInfo = ESErrorGet(e, MethodInfo.GetCurrentMethod());
                        response = es_resp;
                    }
                }
                break;
            }
            return response;
        }

        /// <summary>
        /// Generic Invoker for published Subsets.
        /// </summary>
        private object InvokePublishedSubset(string methodName, ESSubsetDefn esPublishedSubset, ParameterList parameters)
        {
            // The subset query runs before mapping; a TM1 error is still passed through ErrorInfo
            // in the mapped response, and only mapping exceptions replace it with a plain
            // ESResponse.
            TM1SubsetByDefnResponse subResponse = TM1SubsetByDefn(esPublishedSubset, parameters);
            ESResponse es_resp = new ESResponse();
            es_resp.Results = subResponse.Results;
            es_resp.ErrorInfo = subResponse.ErrorInfo;
            object response = null;

            try
            {
                Type responseType = ServiceContractGenerator.GenerateResponseType(methodName, es_resp);
                response = Mapper.Map(es_resp, typeof(ESResponse), responseType);
            }
            catch (Exception se)
            {
                es_resp = new ESResponse();
                es_resp.ErrorInfo = ESErrorGet(se, MethodInfo.GetCurrentMethod());
                response = es_resp;
            }
            return response;
        }

        /// <summary>
        /// Generic Invoker for published Processes.
        /// </summary>
        private object InvokePublishedProcess(string methodName, ESProcessDefn esProcessDefn, ParameterList parameters)
        {
            TM1ProcessExecuteByDefnResponse procResponse = TM1ProcessExecuteByDefn(esProcessDefn, parameters);
            ESResponse es_resp = new ESResponse();
            // Processes return no results, so the response carries only ErrorInfo.
            es_resp.ErrorInfo = procResponse.ErrorInfo;
            object response = null;

            try
            {
                Type responseType = ServiceContractGenerator.GenerateResponseType(methodName, es_resp);
                response = Mapper.Map(es_resp, typeof(ESResponse), responseType);
            }
            catch (Exception se)
            {
                es_resp = new ESResponse();
                es_resp.ErrorInfo = ESErrorGet(se, MethodInfo.GetCurrentMethod());
                response = es_resp;
            }
            return response;
        }

        /// <summary>
        /// Generic Method Invoker.
        /// </summary>
        private object InvokeMethod(string methodName, MethodInfo methodInfo, ParameterList parameters)
        {
            // Reflection wraps exceptions from the target method in TargetInvocationException.
            return methodInfo.Invoke(this, parameters.WebParams);
        }

    }
}
