/*
 * Answers SQL SELECT statements against published views, returning rows either as an
 * ESViewBySqlResponse or as a piped JSON stream. When table mappings and OData are both on, the
 * work goes to TableMapper.ReturnJsonRecords, along with four lambdas that resolve views,
 * definitions, columns and row values. Otherwise the statement is parsed level by level down to
 * its innermost FROM table. WHERE conditions on cube dimensions are pushed into a cloned view
 * definition, and that definition's instance id is used to wait on, reuse or register cached
 * SQLite tables. Rows are then either projected straight from the view's package stream, or loaded
 * into a SQLite table and queried there with the original statement. ESViewBySql(Stream) and
 * ESViewColumnsGet use the same machinery for non-streamed callers and for column listings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using AutoMapper;
using EvviTix.ES;
using RenneNia;
using ESManager;
using ESObjects;
using ESResponses;
using ESWebService.Utils;
using MiscUtils = ESWebService.Utils.MiscUtils;
using Parser;

namespace ESWebService
{
   public partial class ESWeb : ESBase, IESWebBase
   {
      /// <summary>
      /// Returns an ESViewBySqlResponse when streaming is false, and the stream from
      /// MiscUtils.GetPipedStream when it is true. Even with streaming true, DROP/CREATE
      /// statements, table-less selects and caught errors return the response object. Errors after
      /// the empty-SQL check are logged and returned in ErrorInfo rather than thrown. The
      /// table-mapping path is the exception, since it runs outside the try.
      /// </summary>
      private object ESViewBySql(string sql, bool streaming)
      {
         // Set by EvaluateDimensionQueryParameter through its out parameter, or to MDX for LIKE
         // filters, before the switch that applies each dimension filter.
         MemberSelectionMethod memberSelectionMethod = default(MemberSelectionMethod);
         TM1Login();
         // Table-mapping path: view lookup, MDX filling, column listing and row mapping are
         // supplied as lambdas so TableMapper runs the whole query; nothing below this block runs.
         if (Global.UseTableMappings && _useOdata)
         {
            // Finds the published view by Id, or builds it with TableMapper.TableMapToView and
            // adds it to PublishedViews so later lookups find it; returns null when neither
            // succeeds. The caller gets a new ESPublishedView sharing the definition and results,
            // with a response type generated on the fly when the stored one is null (the generated
            // type is not stored back).
            Func<string, ESPublishedView> GetView = (pubViewId) =>
            {
               ESPublishedView view;
               if ((view = PublishedViews.FirstOrDefault(pv => pv.Id == pubViewId)) == null)
               {
                  view = TableMapper.TableMapToView(pubViewId);
                  if (view != null)
                  {
                     PublishedViews.Add(view);
                  }
               }
               // TableMapper reads the view's rows through this session, behind its licence check.
               return view == null ? null : new ESPublishedView { ViewDefn = view.ViewDefn, Results = view.Results, ResponseType = view.ResponseType ?? ESDynamicWCFService.ServiceContractGenerator.GenerateResponseType(view), RefParent = this };
            };
            // Works on the object returned by Clone: every title, row and column dimension with no
            // MDX gets one from LibraryToMDX, while dimensions that already carry MDX keep it.
            Func<ESPublishedView, ESViewDefn> GetViewDefn = (view) =>
            {
               var viewDefn = view.ViewDefn.Clone();
               foreach (ESTitleDefn dim in viewDefn.TitleDims)
               {
                  if (String.IsNullOrEmpty(dim.MDX))
                  {
                     dim.MDX = dim.LibraryToMDX();
                  }
               }
               foreach (ESRowDefn dim in viewDefn.RowDims)
               {
                  if (String.IsNullOrEmpty(dim.MDX))
                  {
                     dim.MDX = dim.LibraryToMDX();
                  }
               }
               foreach (ESColumnDefn dim in viewDefn.ColumnDims)
               {
                  if (String.IsNullOrEmpty(dim.MDX))
                  {
                     dim.MDX = dim.LibraryToMDX();
                  }
               }
               return viewDefn;
            };
            // One String column per property of the Row type reached through
            // Results.RowSet.Rows.Row on a type built by ESGenerics.PublishedViewResponseType,
            // followed by one String column per title dimension of the view.
            Func<ESPublishedView, List<ESDataColumnInfo>> GetViewColumns = (pubView) => {
               var viewColumns = new List<ESDataColumnInfo>();
               // The type name is 'P' followed by two GUIDs with dashes removed, so it is 65
               // characters long and differs on each call.
               var r = String.Format("P{0}{1}", Guid.NewGuid().ToString(), Guid.NewGuid().ToString()).Replace("-", "");
               var rProps = ESGenerics.PublishedViewResponseType(r).GetProperty("Results").PropertyType.GetProperty("RowSet").PropertyType.GetProperty("Rows").PropertyType.GetProperty("Row").PropertyType.GetProperties();
               foreach (var prop in rProps)
               {
                  var viewColumn = new ESDataColumnInfo();
                  viewColumn.Name = prop.Name;
                  viewColumn.ColumnType = "Column";
                  viewColumn.DataType = "String";
                  viewColumns.Add(viewColumn);
               }
               foreach (ESTitleDefn tt in pubView.ViewDefn.TitleDims)
               {
                  var viewColumn = new ESDataColumnInfo();
                  viewColumn.Name = tt.Name;
                  viewColumn.ColumnType = "Column";
                  viewColumn.DataType = "String";
                  viewColumns.Add(viewColumn);
               }
               return viewColumns;
            };
            // Maps one ESRow into the element type of the view's Rows array and returns a
            // Hashtable from every public property name of that type to its value.
            Func<ESPublishedView, ESRow, Hashtable> GetMappedValues = (pubView, row) =>
            {
               var values = new Hashtable();
               Type rt = pubView.ResponseType.GetProperty("Results").PropertyType.GetProperty("RowSet").PropertyType.GetProperty("Rows").PropertyType.GetElementType();
               object mapped = null;
               // Every Mapper.Map call in this file runs inside _mapperLock, so these mappings
               // never overlap one another.
               lock (_mapperLock)
               {
                  mapped = Mapper.Map(row, typeof(ESRow), rt);
               }
               foreach (var prop in rt.GetProperties())
               {
                  values[prop.Name] = prop.GetValue(mapped);
               }
               return values;
            };
            Action<Stream> returnRecords = (writeStream) =>
            {
               // Writes the JSON records for the whole SQL text into writeStream; the same action
               // serves both the in-memory and the piped cases below.
               TableMapper.ReturnJsonRecords(sql, writeStream, GetView, GetViewDefn, GetViewColumns, GetMappedValues, false);
            };
            if (!streaming)
            {
               // A caller that is not streamed (SOAP, ESViewBySql(Stream)) gets the response itself.
               var records = new MemoryStream();
               // The buffered JSON is read back as UTF-8 and deserialized, so this result comes
               // from the same output a streamed caller receives.
               returnRecords(records);
               return Newtonsoft.Json.JsonConvert.DeserializeObject<ESViewBySqlResponse>(Encoding.UTF8.GetString(records.ToArray()));
            }
            // Streamed callers get the stream from GetPipedStream, which is given returnRecords as
            // its writer together with MethodCompletedCallback.
            return MiscUtils.GetPipedStream(returnRecords, MethodCompletedCallback, "ESViewBySql");
         }

         // The locals below are captured by the getView and getSQLiteView lambdas, which read them
         // when they run, so any value set between a lambda's definition and its call is the one
         // used.
         var parsers = new List<SqlParser>();
         var originalQuery = "";
         Exception _exception = null;
         var sqliteTableName = "";
         var result = new ESDataTable();
         ESPublishedView esPublishedView = null;
         SqlParser mainParser = null;
         var idx = 0;
         var rowIdx = 0;
         var recordLimit = 0;
         var currentSql = sql;
         var json = "";
         var lastResponsePart = "";
         var subquery = "";
         var tableNameSelectFrom = "";
         var tableAlias = "";
         var tableCacheName = "";
         // Opening of the JSON body; the full output has the form {"Rows":[[...],[...]]}, with one
         // inner array per row.
         var rowsToken = "\"Rows\":[";
         var viewSignature = "";
         var selectColumnInfos = new List<SQLSelectColumn>();
         List<WhereClauseParam> whereClauseParams = null;
         ESDataColumnInfo viewColumn = null;
         List<ESDataColumnInfo> viewColumns = null;
         ESViewBySqlResponse viewBySqlResponse = null;
         ESViewDefn viewDefn = null;
         List<string> selectClauseColumnNames = null;
         var titleNames = new List<string>();
         var viewTitles = new Hashtable();
         bool foundInCache = false;
         bool runThroughSQLite = false;
         bool hasSubQuery = false;
         bool selectAll = false;
         bool pulledFromCache = false;
         bool reusingQuery = false;
         bool isDistinct = false;
         bool haveWhereClause = false;
         bool loadIntoCache = false;

         // Cache switches are read once per call; with both off and no need for SQLite, rows go
         // straight from the view to the caller.
         bool sessionCacheEnabled = _esConfig.IsSessionCacheEnabled();
         bool globalCacheEnabled = _esConfig.IsGlobalCacheEnabled();
         CachedView cacheView = null;

         // Thrown before the try, so a caller of this overload gets the exception instead of
         // ErrorInfo.
         if (string.IsNullOrEmpty(currentSql))
         {
            throw new Exception("sql parameter is empty");
         }

         try
         {
            // Created before parsing so the outer catch always has a response to set ErrorInfo on.
            viewBySqlResponse = new ESViewBySqlResponse();
            viewBySqlResponse.Results = result;
            viewBySqlResponse.ErrorInfo = new ESError();
            //
            // parse
            //
            while (true)
            {
               // Each pass parses one query level. When the FROM clause is a subquery, currentSql
               // becomes that subquery and the loop runs again. After the loop,
               // tableNameSelectFrom, whereClauseParams, haveWhereClause and runThroughSQLite
               // describe the innermost level, while originalQuery and the select list come from
               // the outermost.
               idx = 0;
               currentSql = ParserBase.CleanSql(currentSql);
               bool create = false;
               // DROP and CREATE statements bypass the views and run directly in SQLite, returning
               // an empty response. The create flag is assigned inside the condition and is only
               // evaluated when the text does not start with drop.
               if (currentSql.ToLower().StartsWith("drop ") || (create = currentSql.ToLower().StartsWith("create ")))
               {
                  if (create)
                  {
                     // A CREATE is lowercased, has TEMPORARY and LOCAL removed, and is cut after
                     // its last closing parenthesis: create temporary table t (a int) as select 1
                     // becomes create table t (a int).
                     currentSql = currentSql.ToLower().Replace(" temporary ", " ").Replace(" local ", " ");
                     idx = currentSql.LastIndexOf(')');
                     if (idx != -1)
                     {
                        currentSql = currentSql.Substring(0, idx + 1);
                     }
                  }
                  SQLite.RunCommand(currentSql);
                  return viewBySqlResponse;
               }
               string limitStmt = "";
               int limitNbr = 0;
               idx = 0;
               // DISTINCT * is reduced to * without setting isDistinct; any other DISTINCT sets
               // the flag and is removed from the text, so the parser never sees it.
               if (currentSql.ToLower().Contains("distinct *"))
               {
                  currentSql = Regex.Replace(currentSql, @"distinct \*", "*", RegexOptions.IgnoreCase);
               }
               if (currentSql.ToLower().Contains(" distinct "))
               {
                  isDistinct = true;
                  currentSql = Regex.Replace(currentSql, " distinct ", " ", RegexOptions.IgnoreCase);
               }
               //
               // Check for limit clause
               SqlParser.GetLimitClause(currentSql, "mysql", ref idx, ref limitNbr, ref limitStmt);
               // Tries the MySQL form of the limit clause first, and falls back to the default
               // form when idx shows no match.
               if (idx <= 0)
               {
                  SqlParser.GetLimitClause(currentSql, "", ref idx, ref limitNbr, ref limitStmt);
               }
               // Keeps the first non-zero limit met, starting from the outermost level, so an
               // inner LIMIT only applies when the outer query has none.
               if (recordLimit == 0)
               {
                  recordLimit = limitNbr;
               }
               // When a limit was found, parsing continues on the statement GetLimitClause
               // returned; otherwise limitStmt just mirrors currentSql.
               if (idx > 0 && !String.IsNullOrEmpty(limitStmt))
               {
                  currentSql = limitStmt;
               }
               else
               {
                  limitStmt = currentSql;
               }

               // Only the first pass sets originalQuery; it is the statement later rerun against
               // SQLite, with the view name swapped for a table name.
               if (string.IsNullOrEmpty(originalQuery))
               {
                  originalQuery = limitStmt;
               }

               // populate SqlParser from SQL text
               //
               mainParser = new SqlParser();
               mainParser.Parse(currentSql);
               parsers.Add(mainParser);

               // parse where clause
               //
               whereClauseParams = mainParser.WhereClauseParse();
               // Reassigned on each pass, so it ends up reflecting the innermost level's WHERE
               // clause.
               haveWhereClause = whereClauseParams != null && whereClauseParams.Count > 0;

               //set runThroughSQLite switch
               runThroughSQLite = isDistinct || !String.IsNullOrEmpty(mainParser.GroupByClause) || !String.IsNullOrEmpty(mainParser.OrderByClause);
               // Aggregates are looked for in the full sql text, not just this level, so an
               // aggregate anywhere routes the request through SQLite; select count(*) from Sales
               // sets the flag.
               if (!runThroughSQLite)
               {
                  var tempsql = sql.ToLower();
                  runThroughSQLite = tempsql.Contains("avg(") ||
                                     tempsql.Contains("count(") ||
                                     tempsql.Contains("min(") ||
                                     tempsql.Contains("max(") ||
                                     tempsql.Contains("sum(");
               }
               // parse select list
               //
               if (selectClauseColumnNames == null)
               {
                  // The select list is taken only from the outermost level; a lone * or a single
                  // empty name marks selectAll.
                  selectClauseColumnNames = mainParser.SelectClauseToColumnNames();
                  if (selectClauseColumnNames.Count == 1 && selectClauseColumnNames[0].Trim() == "*")
                  {
                     selectAll = true;
                  }
                  if (selectClauseColumnNames.Count == 1 && String.IsNullOrEmpty(selectClauseColumnNames[0]))
                  {
                     selectAll = true;
                     idx = limitStmt.ToLower().IndexOf(" from ");
                     if (idx != -1)
                     {
                        limitStmt = limitStmt.Insert(idx, "*");
                     }
                  }
               }
               // Before this level's table is read, tableAlias takes the previous level's table
               // name, so on a subquery pass the outer FROM name stays as the alias unless this
               // level names its own. A leading 'as ' is dropped first, then a name with a space
               // is split at that space: 'Sales s' gives table Sales and alias s.
               tableAlias = tableNameSelectFrom;
               tableNameSelectFrom = mainParser.GetTableName(ref subquery);
               if (tableNameSelectFrom.Contains(" "))
               {
                  if (tableNameSelectFrom.ToLower().StartsWith("as "))
                  {
                     tableNameSelectFrom = tableNameSelectFrom.Substring(3).Trim();
                  }
                  idx = tableNameSelectFrom.IndexOf(" ");
                  if (idx != -1)
                  {
                     tableAlias = tableNameSelectFrom.Substring(idx + 1);
                     tableNameSelectFrom = tableNameSelectFrom.Substring(0, idx);
                  }
               }
               // No subquery means this was the innermost level.
               if (String.IsNullOrEmpty(subquery))
                  break;
               hasSubQuery = true;
               currentSql = subquery;
            }
            if (hasSubQuery)
            {
               // A query with a subquery can only be answered by running originalQuery in SQLite.
               runThroughSQLite = true;
            }

            // No FROM table, as in select 1, 'a': a column is Numeric when its expression parses
            // as a double and String otherwise. The values come from running originalQuery in
            // SQLite with read_uncommitted enabled first.
            if (String.IsNullOrEmpty(tableNameSelectFrom))
            { //return one record of select params

               //select params
               foreach (var col in selectClauseColumnNames)
               {
                  var selectColumn = SQLScalarFunctions.ParseColumn(tableNameSelectFrom, tableAlias, col, ++idx);
                  viewColumn = new ESDataColumnInfo();
                  viewColumn.Name = selectColumn.DisplayName;
                  double parm;
                  if (double.TryParse(selectColumn.ColumnOrExpression, out parm))
                  {
                     viewColumn.DataType = "Numeric";
                  }
                  else
                  {
                     viewColumn.DataType = "String";
                  }
                  viewColumn.ColumnType = "Column";
                  result.Columns.Add(viewColumn);
               }
               try
               {
                  // Any SQLite error is logged and placed in ErrorInfo, and the columns built
                  // above are still returned with whatever rows were added before it.
                  foreach (DataRow row in SQLite.RunQuery("PRAGMA read_uncommitted = 1; " + originalQuery).Rows)
                  {
                     if (row.ItemArray != null)
                     {
                        var dataRow = new List<ESDataColumn>();
                        foreach (var rowItem in row.ItemArray)
                        {
                           var dataColumn = new ESDataColumn();
                           dataColumn.Value = rowItem;
                           dataRow.Add(dataColumn);
                        }
                        result.Rows.Add(dataRow);
                     }
                  }
               }
               catch (Exception ex)
               {
                  var innerException = "";
                  if (ex.InnerException != null)
                  {
                     innerException = ex.InnerException.Message;
                  }
                  viewBySqlResponse.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
                  WriteLog(LogLevel.ERROR, AppSection.ESWEBSERVICE, viewBySqlResponse.ErrorInfo.Message, innerException);
               }
               viewBySqlResponse.Results = result;
               return viewBySqlResponse;
            }

            // The table name must equal the view's method name exactly, case included, unlike the
            // cleaned, case-insensitive match in ESViewColumnsGet.
            esPublishedView = PublishedViews.FirstOrDefault(pv => pv.ViewDefn.GetMethodName() == tableNameSelectFrom);
            if (esPublishedView == null || esPublishedView.ViewDefn == null)
            {
               // Caught by the outer catch and returned as ErrorInfo.
               throw new Exception(string.Format("Published view [{0}] not found", tableNameSelectFrom));
            }

            result.CubeName = esPublishedView.ViewDefn.CubeName;
            result.ViewName = esPublishedView.ViewDefn.GetMethodName();
            // The generated response type is stored on the shared published view, so later calls
            // reuse it.
            if (esPublishedView.ResponseType == null)
               esPublishedView.ResponseType = ESDynamicWCFService.ServiceContractGenerator.GenerateResponseType(esPublishedView);

            object mappedResponse = null;
            lock (_mapperLock)
            {
               // Mapping the view's stored results into its response type gives ESViewColumnsGet
               // an object to read the column list from.
               mappedResponse = Mapper.Map(esPublishedView.Results, typeof(ESResponse), esPublishedView.ResponseType);
            }

            viewColumns = ESViewColumnsGet(mappedResponse, esPublishedView.ResponseType);
            // Every title starts in viewTitles with a null value; titles still there when rows are
            // inserted become extra SQLite columns holding null.
            titleNames = esPublishedView.GetTitleNames();
            foreach (string title in titleNames)
            {
               viewTitles[title] = null;
            }

            if (selectClauseColumnNames.Count > 0)
            {
               // Expands the first * in the select list into every view column name, in place.
               // With [a,*,b] and columns x, y, InsertRange at 1 gives [a,x,y,*,b], and RemoveAt(1
               // + 2) drops the *, leaving [a,x,y,b].
               bool haveAllSelect = false;
               idx = 0;
               foreach (string col in selectClauseColumnNames)
               {
                  if (col == "*")
                  {
                     haveAllSelect = true;
                     break;
                  }
                  idx++;
               }
               if (haveAllSelect)
               {
                  selectClauseColumnNames.InsertRange(idx, viewColumns.Select(x => x.Name));
                  selectClauseColumnNames.RemoveAt(idx + viewColumns.Count);
               }
            }

            viewDefn = esPublishedView.ViewDefn;
            // A limit or WHERE clause changes the definition, so the object from Clone is edited
            // instead of the published one; RowLimit is set even when it is 0. The single |
            // evaluates both operands and gives the same result as ||.
            if (recordLimit > 0 | haveWhereClause)
            {
               viewDefn = esPublishedView.ViewDefn.Clone();
               viewDefn.RowLimit = recordLimit;
               if (haveWhereClause)
               {
                  var titleParams = new List<WhereClauseParam>();
                  // Each cube dimension is matched to a WHERE condition by comparing cleaned,
                  // lowercased names with the condition's left operand; only the first match per
                  // dimension is used.
                  for (int i = 0; i < viewDefn.CubeDimensions.Count; i++)
                  {
                     var dimName = viewDefn.CubeDimensions[i].Name;
                     var dimValue = "";
                     var dimLike = false;
                     var cleanName = TextUtils.CleanName(dimName).ToLower();
                     //
                     var rdrConvert = selectColumnInfos.Where((x) =>
                     {
                        return x.DisplayName.ToLower() == cleanName && x.ExpressionName == "EBPPROPERTY";
                     }).ToList();
                     if (rdrConvert.Count > 0)
                     {
                        foreach (var selectColumnInfo in rdrConvert)
                        {
                           selectColumnInfo.IsDimension = true;
                           selectColumnInfo.Type = "String";
                        }
                     }
                     try
                     {
                        // A matched condition has spaces and single quotes stripped from its
                        // value, and is moved from whereClauseParams to titleParams, so only
                        // conditions on non-dimension columns remain. A null Value throws before
                        // the move; the error is swallowed and the condition stays for SQLite.
                        var param = whereClauseParams.FirstOrDefault((x) => { return TextUtils.CleanName(x.LeftOperand).ToLower() == cleanName; });
                        if (param != null)
                        {
                           dimValue = param.Value.ToString().Trim().Trim(new char[] { '\'' });
                           dimLike = param.ComparisonOperator.ToLower() == "like";
                           titleParams.Add(param);
                           whereClauseParams.Remove(param);
                        }
                     }
                     catch (Exception)
                     {
                     }
                     // Dimensions without a matched value, or not found by GetDimensionDefnByName,
                     // keep their original selection.
                     if (!String.IsNullOrEmpty(dimValue))
                     {
                        var dimDefn = viewDefn.GetDimensionDefnByName(dimName);
                        if (dimDefn != null)
                        {
                           var mdx = "";
                           if (!dimLike)
                           {
                              // Equality values are turned into MDX, a subset name or a member
                              // list by EvaluateDimensionQueryParameter, which reports which one
                              // through memberSelectionMethod.
                              mdx = ESMgrWeb.EvaluateDimensionQueryParameter(dimValue.Trim(), out memberSelectionMethod);
                           }
                           else
                           {
                              // LIKE values become a pattern filter with SQL % changed to *:
                              // Region LIKE 'North%' gives {TM1FILTERBYPATTERN([Region].Members,
                              // 'North*')}.
                              memberSelectionMethod = MemberSelectionMethod.MDX;
                              mdx = String.Format("TM1FILTERBYPATTERN([{0}].Members, '{1}')", dimName, dimValue.Replace("%", "*"));
                              mdx = "{" + mdx + "}";
                           }
                           // Each case clears the other selection kinds and leaves Members empty
                           // or rebuilt, so only one of MDX, Subset or the member list is in
                           // force.
                           switch (memberSelectionMethod)
                           {
                              case (MemberSelectionMethod.MDX):
                                 dimDefn.MDX = mdx;
                                 dimDefn.Subset = "";
                                 dimDefn.Library = null;
                                 dimDefn.Members = new ESDimensionMemberList();
                                 break;
                              case (MemberSelectionMethod.Subset):
                                 dimDefn.Subset = mdx;
                                 dimDefn.MDX = "";
                                 dimDefn.Library = null;
                                 dimDefn.Members = new ESDimensionMemberList();
                                 break;
                              default:
                                 dimDefn.MDX = "";
                                 dimDefn.Subset = "";
                                 dimDefn.Library = null;
                                 // A member list is split on ';' unless it is a parenthesised
                                 // comma list. ('A','B') loses its parentheses and is split on
                                 // commas, and each member is trimmed of spaces and single quotes,
                                 // giving A and B.
                                 char separator = ';';
                                 if (mdx.Contains(',') && mdx.StartsWith("(") && mdx.EndsWith(")"))
                                 {
                                    mdx = mdx.TrimStart(new char[] { '(' }).TrimEnd(new char[] { ')' });
                                    separator = ',';
                                 }
                                 var members = mdx.Split(new char[] { separator });
                                 dimDefn.Members = new ESDimensionMemberList();
                                 foreach (var member in members)
                                 {
                                    dimDefn.Members.Add(member.Trim().Trim(new char[] { '\'' }));
                                 }
                                 break;
                           }
                        }
                     }
                  }
                  //recreate whereClauseParams
                  if (whereClauseParams.Count > 0)
                  {
                     // Conditions left over after the dimension filters can only be applied by
                     // SQLite.
                     runThroughSQLite = true;
                  }
               }
            }

            // The instance id of the possibly filtered definition is the key for the in-progress
            // and cache lookups. For the global cache it is also the SQLite table name.
            viewSignature = viewDefn.GetInstanceId();
            // If the same view is already being fetched, this request waits for it instead of
            // fetching again.
            cacheView = _esCache.FindViewInProgress(viewSignature);
            if (cacheView != null)
            {
               // For entries whose store method is not Delivered, this request raises the table's
               // reference count before waiting. It lowers the count again on error, or in
               // getSQLiteView's finally block once the table has been read (reusingQuery).
               bool viewRefCountAlreadyIncremented = cacheView.CacheStoreMethod == CacheStoreMethod.Delivered;
               if (!viewRefCountAlreadyIncremented)
               {
                  SQLite.IncrementTableRefCount(cacheView.SQLTableName);
               }
               WriteLog(LogLevel.DEBUG, AppSection.ESWEBSERVICE, string.Format("View [{0}] is already running. Waiting to complete...", viewSignature));
               cacheView.Wait();
               WriteLog(LogLevel.DEBUG, AppSection.ESWEBSERVICE, string.Format("Finished waiting for view [{0}].", viewSignature));
               // An in-progress view that ended in Error falls through to the normal lookup below,
               // as if nothing was found.
               if (cacheView.Status != CachedObjectStatus.Error)
               {
                  sqliteTableName = cacheView.SQLTableName;
                  foundInCache = true;
                  if (viewRefCountAlreadyIncremented)
                  {
                     pulledFromCache = true;
                  }
                  else
                  {
                     reusingQuery = true;
                  }
               }
               else if (!viewRefCountAlreadyIncremented)
               {
                  SQLite.DecrementTableRefCount(cacheView.SQLTableName);
               }
            }
            if (!foundInCache)
            {
               lock (_sqliteLock)
               {
                  // Caches are consulted only when SQLite is needed or a cache is enabled;
                  // otherwise sqliteTableName stays empty and rows go straight through.
                  if (runThroughSQLite | sessionCacheEnabled | globalCacheEnabled)
                  {
                     if (globalCacheEnabled)
                     {
                        cacheView = _esCache.FindViewInCache(viewSignature, CacheScope.Global);
                        // A global hit needs both the cache entry and a SQLite table named by the
                        // signature.
                        foundInCache = cacheView != null && SQLite.TableExists(viewSignature);
                        if (foundInCache)
                        {
                           WriteLog(LogLevel.DEBUG, AppSection.ESWEBSERVICE, string.Format("Published view [{0}] found in global cache.", viewSignature));
                           sqliteTableName = cacheView.SQLTableName;
                        }
                        else
                        {
                           // On a global miss, the configured global cache view is chosen whose
                           // title, row and column dimension names (cleaned and lowercased) equal
                           // this definition's, in order. That configured entry is updated with
                           // this definition and signature and marked in progress, so later
                           // requests wait on it, and this request loads the table.
                           cacheView = _esConfig.GlobalCacheViews.FirstOrDefault((v) =>
                           {
                              var layoutMatch = Enumerable.SequenceEqual(viewDefn.TitleDims.Select(x => TextUtils.CleanName(x.Name, true).ToLower()), v.TitleNames);
                              if (layoutMatch)
                              {
                                 layoutMatch = Enumerable.SequenceEqual(viewDefn.RowDims.Select(x => TextUtils.CleanName(x.Name, true).ToLower()), v.RowNames);
                              }
                              if (layoutMatch)
                              {
                                 layoutMatch = Enumerable.SequenceEqual(viewDefn.ColumnDims.Select(x => TextUtils.CleanName(x.Name, true).ToLower()), v.ColumnNames);
                              }
                              return layoutMatch;
                           });
                           if (cacheView != null)
                           {
                              cacheView.ViewDefn = viewDefn;
                              cacheView.SQLTableName = viewSignature;
                              cacheView.CacheStoreMethod = CacheStoreMethod.Delivered;
                              cacheView.CacheScope = CacheScope.Global;
                              _esCache.SetViewInProgress(cacheView);
                              tableCacheName = viewSignature;
                              loadIntoCache = true;
                           }
                        }
                     }
                     if (!foundInCache && !loadIntoCache && sessionCacheEnabled)
                     {
                        // Session tables are per user: backslashes and spaces in the user name
                        // become underscores, so DOMAIN\first last gives DOMAIN_first_last_
                        // followed by the signature.
                        tableCacheName = UserName.Replace("\\", "_").Replace(" ", "_") + "_" + viewSignature;
                        cacheView = _esCache.FindViewInCache(viewSignature, CacheScope.User);
                        foundInCache = cacheView != null && SQLite.TableExists(tableCacheName);
                        if (foundInCache)
                        {
                           WriteLog(LogLevel.DEBUG, AppSection.ESWEBSERVICE, string.Format("Published view [{0}] found in session cache.", viewSignature));
                           sqliteTableName = cacheView.SQLTableName;
                        }
                        else
                        {
                           // A miss registers a new user-scoped entry, with the session TTL, as in
                           // progress, and this request loads it.
                           cacheView = new CachedView();
                           cacheView.SQLTableName = tableCacheName;
                           cacheView.TTL = this._esConfig.CacheSettings.SessionTTL;
                           cacheView.Name = viewDefn.GetMethodName();
                           cacheView.CacheStoreMethod = CacheStoreMethod.Delivered;
                           cacheView.CacheScope = CacheScope.User;
                           cacheView.ViewDefn = viewDefn;
                           _esCache.SetViewInProgress(cacheView);
                           loadIntoCache = true;
                        }
                     }
                     if (!foundInCache && (loadIntoCache | runThroughSQLite))
                     {
                        // Uncached SQLite runs get a throwaway table name built from the view
                        // name, DateTime.Now.Ticks and the managed thread id.
                        sqliteTableName = loadIntoCache ? tableCacheName : tableNameSelectFrom + "_" + DateTime.Now.Ticks + "_" + Thread.CurrentThread.ManagedThreadId;
                     }
                     if (foundInCache)
                     {
                        pulledFromCache = true;
                     }
                  }
               }
            }

            //get view columns and filters
            if (!selectAll)
            {
               // Select columns get 1-based positions; with selectAll the list stays empty and
               // every view column is passed through.
               idx = 0;
               foreach (string col in selectClauseColumnNames)
               {
                  var selectColumn = SQLScalarFunctions.ParseColumn(tableNameSelectFrom, tableAlias, col, ++idx);
                  selectColumnInfos.Add(selectColumn);
               }
            }
            // The SQLite table is created only when rows will be loaded into it and it does not
            // exist yet.
            if (!foundInCache && (runThroughSQLite | loadIntoCache) && !String.IsNullOrEmpty(sqliteTableName))
            {
               lock (_sqliteLock)
               {
                  if (!SQLite.TableExists(sqliteTableName))
                  {
                     SQLite.CreateViewTable(sqliteTableName, viewColumns, titleNames);
                     // Titles that are also view columns are dropped from viewTitles so their
                     // names are not inserted twice per row; this only happens when the table is
                     // created here.
                     foreach (var title in titleNames)
                     {
                        if (viewColumns.Exists((x) => x.Name.Equals(title)))
                        {
                           viewTitles.Remove(title);
                        }
                     }
                  }
               }
            }
            if (selectAll)
            {
               // Result columns: all view columns for selectAll, otherwise one per select item
               // with its display name and type.
               result.Columns = viewColumns;
            }
            else
            {
               foreach (var selectColumn in selectColumnInfos)
               {
                  var loadCol = new ESDataColumnInfo()
                  {
                     Name = selectColumn.DisplayName,
                     DataType = selectColumn.Type,
                     ColumnType = selectColumn.IsAlias ? "Alias" : "Column"
                  };
                  if (selectColumn.IsExpression)
                  {
                     loadCol.ColumnType = "Expression";
                  }
                  else
                  {
                     if (viewColumns != null) //unless ESPublishedView not reset correctly
                     {
                        // Table or alias prefixes are removed and everything up to the first
                        // remaining dot is cut. The view column is then matched
                        // case-insensitively, and its type is written back to the select column
                        // too. Unmatched columns default to String.
                        var cleanColName = SQLScalarFunctions.CleanColumn(selectColumn.ColumnOrExpression, tableNameSelectFrom, tableAlias);
                        if (cleanColName.Contains("."))
                           cleanColName = cleanColName.Substring(cleanColName.IndexOf('.') + 1);
                        viewColumn = viewColumns.FirstOrDefault((x) =>
                        {
                           return x.Name.ToLower() == cleanColName.ToLower();
                        });
                        if (viewColumn != null)
                        {
                           loadCol.DisplayName = viewColumn.DisplayName;
                           loadCol.DataType = viewColumn.DataType;
                           selectColumn.Type = loadCol.DataType;
                        }
                     }
                     if (string.IsNullOrEmpty(loadCol.DataType))
                     {
                        loadCol.DataType = "String";
                     }
                  }
                  result.Columns.Add(loadCol);
               }
            }

            if (!foundInCache)
            {
               // getView reads the rows of the view, filtered as above, from its streamed response.
               esPublishedView = new ESPublishedView() { ViewDefn = viewDefn, Results = esPublishedView.Results, ResponseType = esPublishedView.ResponseType };
               // Only uncached runs call InvokePublishedView; a cached table is read by
               // getSQLiteView alone.
               esPublishedView.SetPackageStream((Stream)InvokePublishedView(esPublishedView, new ParameterList(), true));
            }
            // Reads the view row by row. Each row is inserted into sqliteTableName when one is
            // set. On the direct route it is also projected to the select list and written as JSON
            // or added to result.Rows. Errors are kept in _exception rather than thrown, and mark
            // a loading cache entry as Error.
            Action<Stream> getView = (writeStream) =>
            {
               Action<string> write = (text) =>
               {
                  // With no stream nothing is written, which is how getView(null) fills result
                  // instead.
                  if (writeStream != null)
                  {
                     var bytes = Encoding.UTF8.GetBytes(text);
                     writeStream.Write(bytes, 0, bytes.Length);
                  }
               };
               try
               {
                  var dataRow = new ESResponseDataRow() { ViewBySql = this, ViewBySqlResponse = viewBySqlResponse };
                  var serializer = new JavaScriptSerializer();
                  var insertRows = !String.IsNullOrEmpty(sqliteTableName);
                  var columnIndexes = new List<int>();
                  foreach (var selectColumn in selectColumnInfos)
                  {
                     var cleanedColumn = SQLScalarFunctions.CleanColumn(selectColumn.ColumnOrExpression, tableNameSelectFrom, tableAlias);
                     if (cleanedColumn.Contains("."))
                        cleanedColumn = cleanedColumn.Substring(cleanedColumn.IndexOf('.') + 1);
                     // Maps each select column to its position in viewColumns once, with -1 when
                     // there is none.
                     columnIndexes.Add(viewColumns.FindIndex(x => x.Name.Equals(cleanedColumn, StringComparison.OrdinalIgnoreCase)));
                  }
                  if (!runThroughSQLite)
                  {
                     json = String.Format("{{{0}", rowsToken);
                     write(json);
                  }
                  lastResponsePart = "";
                  rowIdx = 0;
                  while (true)
                  {
                     // A null row or the closing ]} of the view's JSON ends the loop.
                     json = esPublishedView.GetRow();
                     if (json == null)
                        break;
                     json = json.Trim();
                     if (json == "]}")
                        break;

                     dataRow.json = json;
                     var viewRow = new List<ESDataColumn>();
                     foreach (var col in viewColumns)
                     {
                        // One formatted member is read per view column, in viewColumns order, and
                        // its display text becomes the value.
                        var viewCol = dataRow.ESDataRow_NextMemberFormatted(esPublishedView.GetPackageStream());
                        viewRow.Add(new ESDataColumn() { Value = viewCol.DisplayName });
                     }
                     if (insertRows)
                     {
                        var nvc = new List<KeyValuePair<string, object>>();
                        for (int colIdx = 0; colIdx < viewColumns.Count; colIdx++)
                        {
                           var text = viewRow[colIdx].Value as string;
                           // Empty strings are stored as SQL NULL, and each remaining title adds a
                           // NULL column too.
                           nvc.Add(new KeyValuePair<string, object>(viewColumns[colIdx].Name, string.IsNullOrEmpty(text) ? null : viewRow[colIdx].Value));
                        }
                        foreach (DictionaryEntry title in viewTitles)
                        {
                           nvc.Add(new KeyValuePair<string, object>((string)title.Key, title.Value));
                        }
                        // InsertTableValues returns the running row counter, which is carried into
                        // the next call and used for finalizing when any rows were inserted.
                        rowIdx = SQLite.InsertTableValues(sqliteTableName, nvc, rowIdx);
                     }
                     if (!runThroughSQLite)
                     {
                        var loadRow = viewRow;
                        if (!selectAll)
                        {
                           loadRow = new List<ESDataColumn>();
                           // Literals are copied, expressions are evaluated by
                           // EvaluateQueryParameter, mapped columns are taken by index, and
                           // unmatched columns are returned as empty strings.
                           for (int colIdx = 0; colIdx < selectColumnInfos.Count; colIdx++)
                           {
                              var selectColumn = selectColumnInfos[colIdx];
                              if (selectColumn.IsLiteral)
                              {
                                 loadRow.Add(new ESDataColumn() { Value = selectColumn.ColumnOrExpression });
                              }
                              else if (selectColumn.IsExpression)
                              {
                                 loadRow.Add(new ESDataColumn() { Value = EvaluateQueryParameter(selectColumn.ColumnOrExpression, true) });
                              }
                              else if (columnIndexes[colIdx] != -1)
                              {
                                 loadRow.Add(new ESDataColumn() { Value = viewRow[columnIndexes[colIdx]].Value });
                              }
                              else
                              {
                                 loadRow.Add(new ESDataColumn() { Value = "" });
                              }
                           }
                        }
                        if (writeStream != null)
                        {
                           // lastResponsePart puts a comma before every row but the first: rows
                           // [1,2] and [3,4] give {"Rows":[[1,2],[3,4]]}.
                           write(lastResponsePart + serializer.Serialize(loadRow.Select(x => x.Value)));
                           lastResponsePart = ",";
                        }
                        else
                        {
                           result.Rows.Add(loadRow);
                        }
                     }
                  }
                  if (insertRows && rowIdx > 0)
                  {
                     SQLite.InsertTableValuesFinalize(rowIdx);
                  }
                  if (!runThroughSQLite)
                  {
                     write("]}");
                  }
                  // Only a pass that finishes without error marks the cache entry Completed.
                  if (loadIntoCache && cacheView != null)
                  {
                     cacheView.Status = CachedObjectStatus.Completed;
                  }
               }
               catch (Exception ex)
               {
                  if (loadIntoCache && cacheView != null)
                  {
                     cacheView.Status = CachedObjectStatus.Error;
                  }
                  // Rethrown by the code below for in-memory runs; a streamed direct run has
                  // already returned its stream, so there the error is only logged.
                  _exception = ex;
                  if (writeStream != null)
                  {
                     WriteLog(LogLevel.ERROR, AppSection.ESWEBSERVICE, "Error occured while processing SQL.  Error reason: " + ex.Message.Replace(Environment.NewLine, " "), ex.InnerException != null ? ex.InnerException.Message : "");
                  }
               }
            };

            // Runs originalQuery against the SQLite table and writes the rows as JSON or into
            // result.Rows. Errors go to _exception, and a table reference taken while waiting is
            // released in finally.
            Action<Stream> getSQLiteView = (writeStream) =>
            {
               Action<string> write = (text) =>
               {
                  if (writeStream != null)
                  {
                     var bytes = Encoding.UTF8.GetBytes(text);
                     writeStream.Write(bytes, 0, bytes.Length);
                  }
               };
               try
               {
                  // The view name is replaced as a whole word, case-insensitively, by the quoted
                  // table name: with table T, select a from Sales where b > 1 becomes select a
                  // from "T" where b > 1, while SalesTotal is left alone.
                  var stmt = Regex.Replace(originalQuery, @"\b" + Regex.Escape(tableNameSelectFrom) + @"\b", "\"" + sqliteTableName + "\"", RegexOptions.IgnoreCase);
                  WriteLog(LogLevel.DEBUG, AppSection.ESWEBSERVICE, string.Format("About to run SQLite query:\n{0}", stmt));
                  var serializer = new JavaScriptSerializer();
                  json = String.Format("{{{0}", rowsToken);
                  write(json);
                  lastResponsePart = "";
                  foreach (DataRow row in SQLite.RunQuery(stmt).Rows)
                  {
                     var viewRow = new List<ESDataColumn>();
                     foreach (var rowItem in row.ItemArray)
                     {
                        // DBNull values are returned as empty strings.
                        viewRow.Add(new ESDataColumn() { Value = rowItem is DBNull ? "" : rowItem });
                     }
                     if (writeStream != null)
                     {
                        write(lastResponsePart + serializer.Serialize(viewRow.Select(x => x.Value)));
                        lastResponsePart = ",";
                     }
                     else
                     {
                        result.Rows.Add(viewRow);
                     }
                  }
                  write("]}");
               }
               catch (Exception ex)
               {
                  _exception = ex;
               }
               finally
               {
                  if (reusingQuery && cacheView != null)
                  {
                     SQLite.DecrementTableRefCount(cacheView.SQLTableName);
                  }
               }
            };

            // Direct route: no SQLite and no cache hit, so rows are streamed from the view or
            // collected in result.
            if (!runThroughSQLite && !foundInCache)
            {
               if (streaming)
               {
                  return MiscUtils.GetPipedStream(getView, MethodCompletedCallback, "ESViewBySql");
               }
               getView(null);
            }
            else
            {
               // Otherwise the table is loaded first unless it is cached, any load error is thrown
               // to the outer catch, and SQLite then answers the query.
               if (!foundInCache)
               {
                  getView(null);
               }
               if (_exception != null)
               {
                  throw _exception;
               }
               if (streaming)
               {
                  return MiscUtils.GetPipedStream(getSQLiteView, MethodCompletedCallback, "ESViewBySql");
               }
               getSQLiteView(null);
            }
            // Errors from an in-memory run are rethrown so the catch below turns them into
            // ErrorInfo.
            if (_exception != null)
            {
               throw _exception;
            }
         }
         catch (Exception ex)
         {
            // Logs the message together with the inner exception's message, then returns the
            // response with ErrorInfo set and result as far as it was filled.
            var innerException = "";
            if (ex.InnerException != null)
            {
               innerException = ex.InnerException.Message;
            }
            WriteLog(LogLevel.ERROR, AppSection.ESWEBSERVICE, "Error occured while processing SQL.  Error reason: " + ex.Message.Replace(Environment.NewLine, " "), innerException); 
            viewBySqlResponse.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
         }
         return viewBySqlResponse;
      }

      /// <summary>
      /// Stream entry point: reads the SQL text with SQLExtract and runs the non-streamed path,
      /// whose return value is the response object on every branch. On an exception, such as empty
      /// SQL text, the fresh response has its rows cleared and ErrorInfo set.
      /// </summary>
      public ESViewBySqlResponse ESViewBySql(Stream sql)
      {
         ESViewBySqlResponse response = new ESViewBySqlResponse();
         try
         {
            string sSql = SQLExtract(sql);
            response = (ESViewBySqlResponse)ESViewBySql(sSql, false);
         }
         catch (Exception ex)
         {
            response.Results.Rows.Clear();
            response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
         }
         return response;
      }

      /// <summary>
      /// Looks up a published view by cleaned, case-insensitive view and cube names. It maps the
      /// view's stored results into its response type and returns the column list from the other
      /// ESViewColumnsGet overload. A missing view or missing results are reported through
      /// ErrorInfo.
      /// </summary>
      public ESViewColumnsGetResponse ESViewColumnsGet(string CubeName, string ViewName)
      {
         ESViewColumnsGetResponse response = new ESViewColumnsGetResponse();
         try
         {
            ESPublishedView esPublishedView = PublishedViews.FirstOrDefault(x => x.ViewDefn.GetMethodName().ToLower() == TextUtils.CleanName(ViewName).ToLower() &&
                                                TextUtils.CleanName(x.ViewDefn.CubeName).ToLower() == TextUtils.CleanName(CubeName).ToLower());
            if (esPublishedView == null)
            {
               throw new Exception("Published view [" + ViewName + "] not found");
            }
            if (esPublishedView.Results == null)
            {
               throw new Exception("Published view [" + ViewName + "] has no structure");
            }
            if (esPublishedView.ResponseType == null)
            {
               esPublishedView.ResponseType = ESDynamicWCFService.ServiceContractGenerator.GenerateResponseType(esPublishedView);
            }

            object esResponse = null;
            lock (_mapperLock)
            {
               esResponse = Mapper.Map(esPublishedView.Results, typeof(ESResponse), esPublishedView.ResponseType);
            }
            response.Results = ESViewColumnsGet(esResponse, esPublishedView.ResponseType);
         }
         catch (Exception ex)
         {
            response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
         }
         return response;
      }
   }
}
