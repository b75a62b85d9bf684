/*
 * Streams a published view to the caller as piped JSON and, when caching applies, copies its rows
 * into a SQLite table that becomes a global or session cache entry. Caching is skipped if another
 * request is already loading the same view instance. Otherwise an on-demand global cache entry
 * matching the view's method name is used, or else a per-user session entry when session caching
 * is on and the view is not yet cached. Rows are inserted into a timestamped temporary table
 * inside a transaction on the shared connection. On success the table is committed, renamed to the
 * instance id and registered with the cache. The callback given to TM1ViewByDefn splits the view
 * header's JSON at its Rows array so each row object can be written between the header and its
 * tail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using AutoMapper;
using EvviTix.ES;
using RenneNia;
using ESObjects;
using ESResponses;
using ESWebService.Utils;
using DateTime = System.DateTime;

namespace ESWebService
{
    public partial class ESWeb : ESBase, IESWebBase
    {
        /// <summary>
        /// Reads the instance fields esViewDefn, esPublishedView and setParent and writes cacheView
        /// and obj, so the view definition and published view must be set before this is called.
        /// </summary>
        public void InvokePublishedView(Stream s)
        {
            StreamWriter writer = null;
            SQLiteCommand? insertCommand = null;
            SQLiteTransaction? transaction = null;
            List<ESDataColumnInfo>? viewColumns = null;
            Hashtable viewTitles = new Hashtable();
            bool loadIntoCache = false;
            // Set only after SetViewInProgress succeeds, so the outer catch clears the in-progress
            // mark only for an entry that was actually registered.
            bool markedInProgress = false;
            bool isSessionCacheEnabled = _esConfig.IsSessionCacheEnabled();
            bool isGlobalCacheEnabled = _esConfig.IsGlobalCacheEnabled();
            try
            {
                string tempTableName;
                string viewInstanceId = esViewDefn.GetInstanceId();
                // Method name plus the current tick count, so loads of the same view started at
                // different moments write to different tables; the table gets its final name only
                // at commit.
                tempTableName = esViewDefn.GetMethodName() + "_" + DateTime.Now.Ticks.ToString();
                // When another request is already loading this instance, loadIntoCache stays false
                // and the view is only streamed.
                if (_esCache.FindViewInProgress(viewInstanceId) is null)
                {
                    // check if any views are configured for global on-demand caching
                    if (isGlobalCacheEnabled && !ESCache.ViewGlobalExists(viewInstanceId))
                    {
                        // Only OnDemand entries with a non-empty name qualify, and the name is
                        // compared with the method name case-insensitively.
                        cacheView = _esConfig.GlobalCacheViews.FirstOrDefault(x =>
                            x.CacheLoadMethod == CacheLoadMethod.OnDemand &&
                            !String.IsNullOrEmpty(x.Name) && x.Name.ToLower() == esViewDefn.GetMethodName().ToLower()
                        );
                        loadIntoCache = cacheView is not null;

                        if (loadIntoCache)
                        {
                            this.WriteLog(LogLevel.Trace, AppSection.ESCache, $"View [{esViewDefn!.GetMethodName()}] is configured as on-demand and will be added to global cache...");

                            cacheView!.CacheScope = CacheScope.Global;
                            cacheView.CacheStoreMethod = CacheStoreMethod.Memory;
                            // The entry and its table are keyed by the instance id rather than the
                            // method name, which is the name the temporary table is renamed to at
                            // commit.
                            cacheView.SQLTableName = viewInstanceId;
                            cacheView!.Name = viewInstanceId;
                            cacheView!.ViewDefn = esViewDefn;
                        }
                    }

                    if (!loadIntoCache && isSessionCacheEnabled && !this._esCache.ViewExists(viewInstanceId, esViewDefn, false))
                    {
                        // Backslashes are dropped from the user name, so a user A\B gives AB_
                        // followed by the instance id; each user therefore gets a separate session
                        // table.
                        viewInstanceId = this.UserName.Replace("\\", "") + "_" + esViewDefn.GetInstanceId();
                        loadIntoCache = true;

                        cacheView = new CachedView();
                        cacheView!.TTL = _esConfig.CacheSettings.SessionTTL;
                        cacheView!.Name = viewInstanceId;
                        cacheView.SQLTableName = viewInstanceId;
                        cacheView.CacheStoreMethod = CacheStoreMethod.Memory;
                        cacheView.CacheScope = CacheScope.Session;
                        cacheView!.ViewDefn = esViewDefn;
                    }
                }

                if (loadIntoCache)
                {
                    try
                    {
                        // The insert command is bound to this transaction, so rows become visible
                        // only when the success branch commits; if the transaction is never
                        // committed, disposing it in finally rolls it back.
                        transaction = SQLite.SharedConnection.BeginTransaction();

                        insertCommand = new SQLiteCommand(SQLite.SharedConnection);
                        insertCommand.Transaction = transaction;

                        object? res = null;
                        // Every Mapper call in this method, including those in the callback, takes
                        // _mapperLock, so mappings never run concurrently.
                        lock(ESWeb._mapperLock)
                        {
                            // Maps the published view's results to its response type only to
                            // derive the column list for the cache table.
                            res = Mapper.Map(esPublishedView.Results, typeof(ESResponse), esPublishedView.ResponseType);
                        }

                        viewColumns = ESViewColumnsGet(res, esPublishedView.ResponseType!);

                        // Each title name starts out mapped to null; the loop after the table is
                        // created removes titles that are also columns, leaving only titles whose
                        // element ID the callback fills in.
                        List<string> viewTitleNames = esPublishedView.GetTitleNames();
                        foreach (string title in viewTitleNames)
                        {
                            viewTitles[title] = null;
                        }
                        SQLite.CreateViewTable(tempTableName, viewColumns, viewTitleNames);

                        foreach (string title in viewTitleNames)
                        {
                            if (viewColumns!.Exists(x => x!.Name!.Equals(title)))
                            {
                                viewTitles.Remove(title);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure during setup abandons caching but the view is still streamed;
                        // nulling insertCommand stops the callback from inserting rows.
                        this.WriteLog(LogLevel.Error, AppSection.ESCache, $"Unable to load view [{esViewDefn!.GetMethodName()}] into global cache.", ex.Message);
                        loadIntoCache = false;
                        try
                        {
                            insertCommand?.Dispose();
                            transaction?.Dispose();
                        }
                        catch
                        {
                            // ignore errors
                        }
                        insertCommand = null;
                        transaction = null;
                    }
                }

                // The writer is created only after cache setup, so if setup throws, the outer
                // catch has no writer and sends no error JSON.
                writer = new StreamWriter(s);
                writer.AutoFlush = true;

                // Holds the text after the Rows array opener of the header JSON, which is written
                // after all rows to close the document.
                string lastPart = "";
                int rowIdx = 0;
                // The output is well-formed JSON only when the ESView instance arrives before its
                // ESRow instances, because the header and lastPart come from it.
                Action<ESBase> callback = (instance) =>
                {
                    if (instance != null)
                    {
                        if (instance is ESView)
                        {
                            ESView view = (ESView)instance;
                            if (loadIntoCache && view.TitleDimensions is not null)
                            {
                                // Records each title dimension's ID under its cleaned name, but
                                // only for names still present in viewTitles.
                                foreach (ESDimension td in view!.TitleDimensions!)
                                {
                                    var titleName = TextUtils.CleanName(td!.DimName!);
                                    if (viewTitles.ContainsKey(titleName))
                                    {
                                        viewTitles![titleName] = td!.ID;
                                    }
                                }
                            }

                            if (esPublishedView.ResponseType != null)
                            {
                                var esResponse = new ESResponse() { Results = instance, ErrorInfo = new ESError() { } };
                                lock(_mapperLock)
                                {
                                    this.obj = Mapper.Map(esResponse, typeof(ESResponse), esPublishedView.ResponseType);
                                }
                            }

                            if (this.obj != null)
                            {
                                string json = MiscUtils.GetJson(this.obj);
                                string pattern = "\"Rows\":[";
                                // For {"Results":{"RowSet":{"Rows":[],"N":1}}} this sends
                                // everything up to and including "Rows":[ and keeps ],"N":1}}} for
                                // the end; if the pattern is absent, nothing is sent and lastPart
                                // stays empty.
                                int spos = json.IndexOf(pattern);
                                if (spos != -1)
                                {
                                    string sendJson = json.Substring(0, spos + pattern.Length);
                                    lastPart = json.Substring(spos + pattern.Length);
                                    MiscUtils.PipeWriteLine(writer, sendJson);
                                }
                            }
                        }
                        else if (instance is ESRow)
                        {
                            // The row type is reached by reflection through Results.RowSet.Rows to
                            // its element type; a missing property surfaces as an exception inside
                            // the callback.
                            var rowType = esPublishedView!.ResponseType!.GetProperty("Results")!.PropertyType.GetProperty("RowSet")!.PropertyType.GetProperty("Rows")!.PropertyType.GetElementType();

                            lock(_mapperLock)
                            {
                                this.obj = Mapper.Map(instance, typeof(ESRow), rowType);
                            }
                            var rightPart = MiscUtils.GetJson(this.obj);
                            // Every row except the first is prefixed with a comma, so rows r0, r1,
                            // r2 are written as r0, ,r1, ,r2.
                            if (rowIdx > 0)
                            {
                                rightPart = "," + rightPart;
                            }
                            MiscUtils.PipeWriteLine(writer, rightPart);
                            rowIdx++;

                            if (insertCommand != null)
                            {
                                SQLite.InsertViewRow(tempTableName!, this.obj!, viewColumns!, viewTitles, insertCommand);
                            }
                        }
                    }
                };
                // From here, FindViewInProgress in other calls sees this view, and they stream
                // without caching.
                if (loadIntoCache)
                {
                    _esCache.SetViewInProgress(cacheView!);
                    markedInProgress = true;
                }
                var isGlobalCache = (cacheView is not null && cacheView.CacheScope == CacheScope.Global);
                var esViewResp = TM1ViewByDefn(esViewDefn!, setParent, isGlobalCache, callback);

                if (!esViewResp.ErrorInfo.Success)
                {
                    var errorResp = new ESResponse();
                    errorResp.ErrorInfo = esViewResp.ErrorInfo;
                    MiscUtils.PipeWriteLine(writer, MiscUtils.GetJson(errorResp));
                    // A non-null transaction means caching survived setup, so the temporary table
                    // is dropped and the entry is marked as failed and taken off the in-progress
                    // list.
                    if (transaction != null)
                    {
                        try
                        {
                            SQLite.DropTable(tempTableName!);
                        }
                        catch {
                            // ignore errors
                        }

                        try
                        {
                            cacheView!.Status = CachedObjectStatus.Error;
                            _esCache.RemoveViewFromInProgress(cacheView);
                        }
                        catch
                        {
                            // ignore errors
                        }
                    }
                }
                else
                {
                    // Closes the streamed JSON with the tail saved from the view header.
                    MiscUtils.PipeWriteLine(writer, lastPart);
                    try
                    {
                        if (transaction != null)
                        {
                            // Commits before the rename so the renamed table holds the inserted
                            // rows; an existing table with the final name is dropped first because
                            // SQLite refuses to rename onto an existing table.
                            transaction.Commit();
                            // Identifiers are double-quoted with embedded quotes doubled, so a"b
                            // becomes "a""b".
                            string quotedTempTableName = "\"" + tempTableName.Replace("\"", "\"\"") + "\"";
                            string quotedViewInstanceId = "\"" + viewInstanceId.Replace("\"", "\"\"") + "\"";
                            string cmd = $"alter table {quotedTempTableName} rename to {quotedViewInstanceId}";
                            this.WriteLog(LogLevel.Trace, AppSection.ESCache, $"Updating cache item [{tempTableName}] to [{viewInstanceId}].");
                            if (SQLite.TableExists(viewInstanceId, _sqliteLock))
                            {
                                SQLite.DropTable(viewInstanceId, _sqliteLock);
                            }
                            SQLite.RunCommand(cmd, _sqliteLock);
                            _esCache.ViewAdd(cacheView!);
                            this.WriteLog(LogLevel.Trace, AppSection.ESCache, $"Added view [{viewInstanceId}] to {(cacheView!.CacheScope == CacheScope.Global ? "global": "session")} cache.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only logged here, because the client has already received the complete
                        // response.
                        this.WriteLog(LogLevel.Error, AppSection.ESCache, $"Unable to load view [{esViewDefn!.GetMethodName()}] into global cache.", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from anywhere above land here; the in-progress mark is cleared only if
                // this call set it.
                if (markedInProgress && cacheView is not null)
                {
                    try
                    {
                        cacheView.Status = CachedObjectStatus.Error;
                        _esCache.RemoveViewFromInProgress(cacheView);
                    }
                    catch
                    {
                        // ignore errors
                    }
                }
                // The error JSON is appended after whatever part of the view was already streamed.
                if (writer is not null)
                {
                    var response = new ESResponse();
                    response.ErrorInfo = this.ESErrorGet(ex, MethodBase.GetCurrentMethod());
                    MiscUtils.PipeWriteLine(writer, MiscUtils.GetJson(response));
                }
            }
            finally
            {
                // When setup failed, both objects were already disposed and nulled, so only a
                // successful setup is disposed here.
                if (loadIntoCache)
                {
                    try
                    {
                        insertCommand?.Dispose();
                        transaction?.Dispose();
                    }
                    catch {
                        //ignore errors
                    }
                }
            }
        }
    }
}
