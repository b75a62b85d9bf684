/*
 * Runs a TM1 view definition row by row and turns each row into the columns of an SQL-style
 * select. The rows are either streamed as JSON into the given stream or collected in a result
 * table. A local writeResponse function does the work: it builds a per-row callback and hands it
 * to TM1ViewByDefn. When the SQLite or cache flag is set, it also inserts each mapped row into an
 * SQLite table inside one transaction on the shared connection. Row state (rowIdx, lastRow, json)
 * and the stored failure (_exception) are captured locals shared by the callback and the code
 * around it, so the callback does not throw and the code checks _exception after the view has run.
 * The streamed JSON is the serialized response split at a rows token: the head goes first, then
 * comma-separated rows, then the tail.
 */
using AutoMapper;
using EvviTix.ES;
using EvviTix.TM1;
using EvviTix.TM1.API;
using EvviTix.TM1.OData;
using RenneNia;
using ESDynamicWCFService;
using ESMgr;
using ESObjects;
using ESResponses;
using ESWebService.Utils;
using Microsoft.Web.Infrastructure.DynamicModuleHelper;
using Parser;
using ScaryRat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using static System.Runtime.CompilerServices.RuntimeHelpers;


using Response = System.ServiceModel.Web.IncomingWebResponseContext;

namespace ESWebService
{
    public partial class ESWeb: ESObjects.ESBase, IESWebBase
    {
        /// <summary>
        /// Returns the response object after writeResponse has run. With a non-null stream the rows
        /// have already been written to it; otherwise rows are added to result, and failures show
        /// up in the response's ErrorInfo.
        /// </summary>
        public ESViewBySqlResponse ESViewBySql(System.IO.Stream stream)
        {
            string tableNameSelectFrom = null;
            string tableAlias = null;
            ESObjects.ESViewDefn viewDefn = null;
            ESPublishedView esPublishedView = null;
            bool runThroughSQLite = false;
            bool selectAll = false;
            System.Collections.Generic.List<SQLSelectColumn> selectColumnInfos = null;
            ESDataTable result = null;
            // Count of rows emitted so far. Zero marks the first row, which decides comma
            // placement, the caching of constant expressions and the types of literal columns.
            int rowIdx = 0;
            string json = null;
            bool loadIntoCache = false;
            string sqliteTableName = null;
            System.Collections.Generic.List<ESDataColumnInfo> viewColumns = null;
            Hashtable viewTitles = null;
            SQLiteCommand insertCommand = null;
            // Holds an exception caught inside the row callback or, when there is no writer, by
            // writeResponse. It is checked after the view has run instead of being thrown from the
            // callback.
            Exception _exception = null;
            SQLiteConnection sqliteConnection = null;
            SQLiteTransaction insertTransaction = null;
            // Serialized twice when streaming: once before the rows to produce the head, and again
            // for the tail, which is written after the rows or after an error.
            ESViewBySqlResponse viewBySqlResponse = new ESViewBySqlResponse();
            int idx = -1;
            // Marker searched for in the serialized response. Everything up to and including it is
            // sent before the rows, and the rest is sent after them.
            string rowsToken = null;
            string lastResponsePart = null;
            // Session cache entry registered as in progress during a SQLite run. When it is set,
            // the finally block takes it out of the in-progress set again.
            CachedView cacheView = null;
            string viewSignature = null;
            string tableCacheName = null;

            #region Define Utility Methods

            // Finds the first published view whose method name equals the given name, ignoring
            // case. On the first lookup it generates and stores that view's ResponseType, so later
            // lookups reuse it.
            Func<string, ESPublishedView> funcGetPublishedView = (viewName) =>
            {
                ESPublishedView r = this.PublishedViews.FirstOrDefault(x => x.ViewDefn.GetMethodName().ToLower() == viewName.ToLower());
                if (r != null)
                {
                    if (r.ResponseType == null)
                    {
                        r.ResponseType = ServiceContractGenerator.GenerateResponseType(r);
                    }
                }
                return r;
            };

            // Maps the view's results onto its generated response type to read the column infos.
            // When mappings are enabled, each column's DataType is replaced by that of the first
            // mapping with the same name, ignoring case; columns without a mapping keep their
            // derived type.
            Func<ESPublishedView, System.Collections.Generic.List<ESDataColumnInfo>> funcGetColumnInfoFromPubisshedView = (pubView) =>
            {
                System.Collections.Generic.List<ESDataColumnInfo> columnInfos = null;

                var mapped = Mapper.Map(pubView.Results, typeof(ESResponse), pubView.ResponseType);
                columnInfos = ESViewColumnsGet(mapped, pubView.ResponseType);
                // override with datatypes output by defn include

                if (pubView.ViewDefn != null && pubView.ViewDefn.EnableMappings && pubView.ViewDefn.Mappings != null)
                {
                    foreach (var columnInfo in columnInfos)
                    {
                        var mapping = pubView.ViewDefn.Mappings.FirstOrDefault(x => x.ColumnName.ToLower() == columnInfo.Name.ToLower() );
                        if (mapping != null)
                        {
                            columnInfo.DataType = mapping.DataType;
                        }
                    }
                }
                
                return columnInfos;
            };

            // Compares names ignoring case and reads tableNameSelectFrom when called, not when
            // created, so it sees the value the local holds at that moment.
            Func<ESPublishedView, bool> funcPubishedView = x => x.ViewDefn.GetMethodName().ToLower() == tableNameSelectFrom.ToLower();

            // Matches a schema-only cached view with a non-empty name equal to the view
            // definition's method name. viewDefn is read at call time.
            Func<CachedView, bool> funcCachedView = x => x.CacheLoadMethod == CacheLoadMethod.SchemaOnly && !string.IsNullOrEmpty(x.Name) && x.Name.ToLower() == viewDefn.GetMethodName().ToLower();

            #endregion

            // Handles the whole request. With a null stream, rows go to result.Rows instead of
            // being written, and an error is kept in _exception rather than streamed.
            void writeResponse(System.IO.Stream responseStream)
            {
                System.IO.StreamWriter writer = null;
                bool hasError = false;
                try
                {

                    if (responseStream != null)
                    {
                        writer = new StreamWriter(responseStream);
                        // AutoFlush sends each row piece to the client as soon as it is written.
                        writer.AutoFlush = true;
                    }

                    // Columns of the previous emitted row, used to repeat literal values after the
                    // first row.
                    System.Collections.Generic.List<ESDataColumn> lastRow = null;

                    #region Retrieve view values

                    // Callback that TM1ViewByDefn calls for each instance it produces. Only ESRow
                    // instances that are not ESView are handled, and any exception is stored
                    // rather than thrown back to TM1ViewByDefn.
                    Action<ESBase> OnFirePublishedInstance = (instance) =>
                    {

                        try
                        {
                            // The row type is the element type of the Rows array found at
                            // Results.RowSet.Rows on the generated response type.
                            if (instance != null && (!(instance is ESView)) && instance is ESRow)
                            {
                                // have a published view which has the rows as a property
                                Type rowType = esPublishedView.ResponseType.GetProperty("Results").PropertyType.GetProperty("RowSet").PropertyType.GetProperty("Rows").PropertyType.GetElementType();
                                object mapped = null;
                                // Mapping runs under _mapperLock, so callers that share this lock
                                // map one at a time.
                                lock (_mapperLock)
                                {
                                    mapped = Mapper.Map(instance, typeof(ESObjects.ESRow), rowType);
                                }
                                if (!runThroughSQLite)
                                {
                                    System.Collections.Generic.List<ESDataColumn> rowColumns = new System.Collections.Generic.List<ESDataColumn>();
                                    // With selectAll, the row gets one column per public property
                                    // of the mapped row, in reflection order, and no column type
                                    // is set.
                                    if (selectAll)
                                    {

                                        foreach (var prop in mapped.GetType().GetProperties())
                                        {
                                            var val = new ESDataColumn
                                            {
                                                Value = RenneNia.MiscUtils.GetValue(mapped, prop)
                                            };
                                            rowColumns.Add(val);

                                        }
                                    }
                                    else
                                    {
                                        // col indexes selectColumnInfos, result.Columns and
                                        // lastRow together, so the select list and the result
                                        // columns must line up one to one.
                                        var col = 0;
                                        foreach (var expression in selectColumnInfos)
                                        {
                                            var val = new ESDataColumn();

                                            // Non-aggregate expression: a stored StaticValue wins.
                                            // Otherwise the expression is evaluated against this
                                            // row, and its returned type name is written to the
                                            // expression and to the result column on every row.
                                            if (expression.IsExpression && String.IsNullOrEmpty(expression.AggregateFunction))
                                            {
                                                if (expression.StaticValue != null)
                                                {
                                                    val.Value = expression.StaticValue;
                                                }
                                                else
                                                {
                                                    string returnTypeName = "";
                                                    val.Value = SQLScalarFunctions.EvaluateColumn(expression.ColumnOrExpression, mapped, this, "", expression, ref returnTypeName);
                                                    expression.Type = returnTypeName;
                                                    result.Columns[col].DataType = returnTypeName;
                                                }
                                            }
                                            else
                                            {
                                                // Handles aggregate expressions and plain column
                                                // references. GetColumnValue can itself report
                                                // through isExpression that its returned value is to
                                                // be used as is.
                                                bool isExpression = false;
                                                object colValue = null;

                                                if (expression.IsExpression)
                                                {
                                                    if (expression.StaticValue != null)
                                                    {
                                                        colValue = expression.StaticValue;
                                                    }
                                                    else
                                                    {
                                                        string returnTypeName = "";
                                                        colValue = SQLScalarFunctions.EvaluateColumn(expression.ColumnOrExpression, mapped, this, "", expression, ref returnTypeName);

                                                        // don't want to run this expression each time or we'll get the same results.  We'll store the first calculation and use for all rows.
                                                        if (rowIdx == 0)
                                                        {

                                                            // On the first row the value is kept as StaticValue
                                                            // only if the expression text contains no property
                                                            // name of the row, ignoring case. For example, with
                                                            // properties Region and Value, an expression of
                                                            // constants is kept, while "Value*2" contains
                                                            // "value" and is evaluated on every row. The check
                                                            // is a substring test, so a property name inside a
                                                            // longer word also prevents caching.
                                                            bool canStore = true;
                                                            foreach (var prop in mapped.GetType().GetProperties())
                                                            {
                                                                string name = prop.Name.ToLower();
                                                                if (expression.ColumnOrExpression.ToLower().Contains(name))
                                                                {
                                                                    canStore = false;
                                                                    break;
                                                                }
                                                            }
                                                            if (canStore)
                                                            {
                                                                expression.StaticValue = colValue;
                                                            }
                                                        }
                                                    }
                                                    isExpression = true;
                                                }
                                                else
                                                {
                                                    // Resolves a plain column reference against the
                                                    // mapped row, using the table name and alias.
                                                    // isExpression is set by reference and decides the
                                                    // branch below.
                                                    colValue = SQLScalarFunctions.GetColumnValue(mapped, expression.ColumnOrExpression, expression, tableNameSelectFrom, tableAlias, ref isExpression);
                                                }

                                                if (isExpression)
                                                {
                                                    val.Value = colValue;
                                                }
                                                else
                                                {
                                                    // Anything not reported as an expression is treated
                                                    // as a literal. Its value is fixed on the first row
                                                    // and copied from lastRow after that.
                                                    if (expression.IsFullyQualified)
                                                    {
                                                        val.Value = expression.DisplayName;
                                                    }

                                                    // On the first row the text itself is the value. For
                                                    // example, "42" parses to 42.0 and types the column
                                                    // Numeric, while "abc" stays a string and types it
                                                    // String.
                                                    if (rowIdx == 0)
                                                    {
                                                        val.Value = expression.ColumnOrExpression;

                                                        double asDouble;
                                                        if (double.TryParse(expression.ColumnOrExpression, out asDouble))
                                                        {
                                                            expression.Type = "Numeric";
                                                            result.Columns[col].DataType = "Numeric";
                                                            val.Value = asDouble;
                                                        }
                                                        else
                                                        {
                                                            expression.Type = "String";
                                                            result.Columns[col].DataType = "String";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Later rows reuse the value of the same column in
                                                        // the previous emitted row.
                                                        val.Value = lastRow[col].Value;
                                                    }
                                                }
                                            }
                                            rowColumns.Add(val);
                                            col++;
                                        }
                                    }

                                    if (writer != null)
                                    {
                                        // Each row is serialized on its own. Rows after the first
                                        // get a leading comma, so the streamed rows form a
                                        // comma-separated list between the head and the tail of
                                        // the response JSON.
                                        json = ESWebService.Utils.MiscUtils.GetJson(rowColumns);
                                        if (rowIdx > 0)
                                        {
                                            json = json.Insert(0, ",");
                                        }
                                        ESWebService.Utils.MiscUtils.PipeWriteLine(writer, json);
                                    }
                                    else
                                    {
                                        // Without a writer the row is collected in result instead.
                                        result.Rows.Add(rowColumns);
                                    }
                                    rowIdx++;
                                    lastRow = rowColumns;
                                }
                                // now insert into Sqlite
                                if (runThroughSQLite | loadIntoCache)
                                {

                                    // In SQLite or cache mode each mapped row is inserted with the
                                    // single command bound to the open transaction. When
                                    // runThroughSQLite is set, rows are not emitted by the code
                                    // above.
                                    SQLite.InsertViewRow(sqliteTableName, mapped, viewColumns, viewTitles, insertCommand);
                                }

                            }
                        }
                        catch (Exception exc)
                        {
                            // The failing command text is attached under the "SQL" key of the
                            // exception data before the exception is stored.
                            if (insertCommand != null && !string.IsNullOrEmpty(insertCommand.CommandText))
                            {
                                exc.Data.Add("SQL", insertCommand.CommandText);
                            }
                            _exception = exc;
                        }

                    };

                    // SQLite path: all inserts share one transaction and one command on the shared
                    // connection. Both are disposed when the block ends, whether or not Commit
                    // ran.
                    if ((runThroughSQLite | loadIntoCache ))
                    {
                        sqliteConnection = SQLite.SharedConnection;
                        using (insertTransaction = sqliteConnection.BeginTransaction())
                        using (insertCommand = new SQLiteCommand(sqliteConnection))
                        {

                            insertCommand.Transaction = insertTransaction;

                            if (writer != null)
                            {
                                // Sends the response JSON up to and including rowsToken before any
                                // row, and keeps the remainder in lastResponsePart. If the token
                                // is not found, nothing is sent here.
                                json = ESWebService.Utils.MiscUtils.GetJson(viewBySqlResponse);
                                idx = json.IndexOf(rowsToken);
                                if (idx != -1)
                                {
                                    string requestPartString = json.Substring(0, idx + rowsToken.Length);
                                    lastResponsePart = json.Substring(idx + rowsToken.Length);
                                    ESWebService.Utils.MiscUtils.PipeWriteLine(writer, requestPartString);
                                }
                            }

                            // Outside cache loading, a memory-stored, session-scoped cache entry
                            // keyed by viewSignature and naming the SQLite table is registered as
                            // in progress for this request.
                            if (!loadIntoCache)
                            {
                                // this is for current request session
                                cacheView = new CachedView();
                                cacheView.CacheKey = viewSignature;
                                cacheView.SQLTableName = sqliteTableName;
                                cacheView.CacheScope = CacheScope.Session;
                                cacheView.CacheStoreMethod = CacheStoreMethod.Memory;


                                // add this to in-cache
                                _esCache.SetViewInProgress(cacheView);

                            }

                            // Sub-names are used only for flattened definitions with at least one
                            // mapping. Names are used instead of codes only when loading into a
                            // global-scope cache.
                            bool useSubNames = viewDefn.IsFlattened && viewDefn.Mappings != null && viewDefn.Mappings.Count > 0;
                            bool useNameInsteadOfCode = false;
                            if (loadIntoCache && cacheView.CacheScope == CacheScope.Global)
                            {
                                useNameInsteadOfCode = true;
                            }

                            // TM1ViewByDefn drives the callback once per instance. A failed
                            // response is turned into an exception, which is handled by the outer
                            // catch.
                            var response = TM1ViewByDefn(viewDefn, useSubNames, useNameInsteadOfCode, OnFirePublishedInstance);
                            if (!response.ErrorInfo.Success)
                            {
                                throw new Exception(response.ErrorInfo.Message);
                            }


                            // Commits only when no row failed. Otherwise the transaction is
                            // disposed without a commit, and the table is dropped further down.
                            if (_exception == null)
                            {
                                insertTransaction.Commit();

                                WriteLog(LogLevel.Verbose, AppSection.ESWeb, "Insert transaction committed. Cache item name: " + sqliteTableName);
                            }

                            if (loadIntoCache && _exception == null)
                            {
                                try
                                {
                                    // The table is renamed and cached only when loading into the
                                    // cache without runThroughSQLite. Failures here are logged
                                    // together with any inner message and are not rethrown.
                                    if (!runThroughSQLite)
                                    {
                                        // let's rename this sqlite table to a cache name
                                        SQLite.RenameTable(sqliteTableName, tableCacheName, _sqliteLock);
                                        // now place this instance in the cache 

                                        _esCache.ViewAdd(cacheView);
                                        WriteLog(LogLevel.Verbose, AppSection.ESWeb, "Added view [" + tableCacheName + "] to " + (cacheView.CacheScope == CacheScope.Global ? "global" : "session") + " cache.");
                                    }
                                }
                                catch (Exception exc)
                                {
                                    string innerMessage = "";

                                    if (exc.InnerException != null)
                                    {
                                        innerMessage = exc.InnerException.Message;
                                    }
                                    WriteLog(LogLevel.Error, AppSection.ESWeb, "Unable to add view [" + tableCacheName + "] to " + (cacheView.CacheScope == CacheScope.Global ? "global" : "session") + " cache. " + exc.Message, innerMessage);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (writer != null)
                        {
                            json = ESWebService.Utils.MiscUtils.GetJson(viewBySqlResponse);
                            idx = json.IndexOf(rowsToken);
                            if (idx != -1)
                            {
                                string requestPartString = json.Substring(0, idx + rowsToken.Length);
                                lastResponsePart = json.Substring(idx + rowsToken.Length);
                                ESWebService.Utils.MiscUtils.PipeWriteLine(writer, requestPartString);
                            }
                        }

                        bool useSubNames = viewDefn.IsFlattened && viewDefn.Mappings != null && viewDefn.Mappings.Count > 0;
                        var response = TM1ViewByDefn(viewDefn, useSubNames, false, OnFirePublishedInstance);
                        if (!response.ErrorInfo.Success)
                        {
                            throw new Exception(response.ErrorInfo.Message);
                        }
                    }

                    // A stored row failure drops the working SQLite table, ignoring any error from
                    // the drop, and is then rethrown into the outer catch.
                    if (_exception != null)
                    {
                        try
                        {
                            var temp = sqliteTableName;
                            if (SQLite.TableExists(temp, _sqliteLock))
                            {
                                SQLite.DropTable(temp, _sqliteLock);
                            }
                        }
                        catch
                        {

                        }
                        throw _exception;
                    }

                    // Closes the streamed JSON with the tail saved when the head was split off.
                    if (writer != null && writer != null)
                    {
                        ESWebService.Utils.MiscUtils.PipeWriteLine(writer, lastResponsePart);
                    }
                    #endregion

                }
                catch (Exception exc)
                {
                    // hasError lets the finally block mark the cached view as failed. ErrorInfo
                    // records the error in the returned response.
                    hasError = true;
                    viewBySqlResponse.ErrorInfo = ESErrorGet(exc, System.Reflection.MethodBase.GetCurrentMethod());
                    WriteLog(LogLevel.Error, AppSection.ESWeb, "Error occured while processing rows from TM1 view.  Error reason:" + viewBySqlResponse.ErrorInfo.Message);
                    if (writer != null)
                    {
                        // return the last section
                        json = ESWebService.Utils.MiscUtils.GetJson(viewBySqlResponse);
                        // The response is serialized again after ErrorInfo is set, so the tail
                        // carries the current error fields. If the token is not found, the tail
                        // saved earlier is written instead.
                        idx = json.IndexOf(rowsToken);
                        if (idx != -1)
                        {
                            lastResponsePart = json.Substring(idx + rowsToken.Length);
                        }
                        ESWebService.Utils.MiscUtils.PipeWriteLine(writer, lastResponsePart);
                    }
                    else
                    {
                        // With no stream the exception is only stored, and the failure reaches the
                        // caller through ErrorInfo on the returned response.
                        _exception = exc;
                    }
                }
                finally
                {
                    try
                    {
                        // Cleanup errors are swallowed. A failed entry is marked Error before it
                        // leaves the in-progress set.
                        if (cacheView != null)
                        {
                            if (hasError)
                            {
                                cacheView.Status = CachedObjectStatus.Error;
                            }
                            _esCache.RemoveViewFromInProgress(cacheView);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // internal function
            writeResponse(stream);
            return viewBySqlResponse;
        }
    }

}
