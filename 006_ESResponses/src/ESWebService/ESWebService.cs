/*
 * Turns a parsed SQL query into SQLite SQL, runs it against a SQLite table, and either streams the
 * resulting rows as JSON into a response or collects them in the shared result. The shared
 * ViewBySqlState carries the SQL, the table names, the parsers, the result and the error slot
 * between these steps. RowLoadedHandler is called once per loaded instance. It maps each row to
 * the view's row type and then either emits it directly or inserts it into the SQLite table that
 * LoadViewRows later queries. TM1ViewBySqlRunner hands the SQL and a set of lookup delegates to
 * the TM1 API manager. The small matcher classes hold one value each and expose it as a predicate
 * for list searches.
 */
using EvviTix.ES;
using EvviTix.ES.Managed;
using ESObjects;
using ESWebService.Utils;
using ESWebService.Utils.Parser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using AutoMapper;
using Parser = ESWebService.Utils.Parser;

namespace ESWebService
{
    public partial class ESWeb : ESBase, IESWebBase
    {
        private sealed partial class ViewBySqlState
        {
            /// <summary>
            /// Splits the serialized response around rowsToken so that row JSON can be written
            /// between the head and the tail. It then rewrites originalQuery step by step into
            /// SQLite syntax, runs it, and turns each data row into a list of ESDataColumn. Errors
            /// are logged and either written into the stream tail or stored in _exception. The
            /// finally block always settles the SQLite table's cache and reference state.
            /// </summary>
            internal void LoadViewRows(Stream stream)
            {
                // When this stays null, no streaming happens and rows are added to result.Rows
                // instead.
                StreamWriter writer = null;

                try
                {
                    if (stream != null)
                    {
                        writer = new StreamWriter(stream);
                        // Each PipeWriteLine reaches the stream at once rather than waiting for
                        // the writer's buffer to fill.
                        writer.AutoFlush = true;
                    }

                    if (writer != null)
                    {
                        json = MiscUtils.GetJson(viewBySqlResponse);

                        // The head up to and including rowsToken is written now, and the tail is
                        // kept in lastResponsePart and written after the last row. For example,
                        // with a token that opens the rows array, the head opens the array and the
                        // tail closes it and the rest of the object. If the token is missing,
                        // nothing is written here.
                        idx = json.IndexOf(rowsToken);
                        if (idx != -1)
                        {
                            string responsePart = json.Substring(0, idx + rowsToken.Length);
                            lastResponsePart = json.Substring(idx + rowsToken.Length);

                            MiscUtils.PipeWriteLine(writer, responsePart);
                        }
                    }

                    if (haveWhereClause)
                    {
                        // The parser's original WHERE text is blanked out of the query so that it
                        // can be rebuilt from whereClauseParams below, or removed entirely when no
                        // params remain.
                        originalQuery = originalQuery.Replace(mainParser.WhereClause, " ");

                        if (whereClauseParams.Count > 0)
                        {
                            // idx is reused here as the position of the first "where " keyword. A
                            // keyword at position 0 is treated as not found.
                            idx = originalQuery.IndexOf("where ", StringComparison.OrdinalIgnoreCase);

                            if (idx > 0)
                            {
                                string newWhereClause = "";
                                int j = 0;

                                // Rebuilds the condition text from each param's name, operator and
                                // value. Worked example: params "a = 1" and "AND b in (2,3)" give
                                // "a = 1" first, then " AND " is appended, then "b in ", and the
                                // value "(2,3)" is stripped to "2,3" and rewrapped as "(2,3)". The
                                // result is "a = 1 AND b in (2,3)".
                                foreach (Parser.WhereClauseParam param in whereClauseParams)
                                {
                                    if (j > 0)
                                    {
                                        // When the text so far ends in ")" and the next param
                                        // neither opens a group nor joins with AND or OR, the
                                        // trailing parens are stripped before the operator is
                                        // appended.
                                        if (newWhereClause.EndsWith(")") && param.AddtlSymbol != "(" && param.ConditionalOperator != "AND" && param.ConditionalOperator != "OR")
                                        {
                                            newWhereClause = newWhereClause.TrimEnd(')');
                                        }
                                        newWhereClause = newWhereClause + " " + param.ConditionalOperator + " ";
                                    }

                                    if (param.AddtlSymbol == "(")
                                    {
                                        newWhereClause = newWhereClause + "(";
                                    }

                                    // Operator names arrive in compact form, so "notbetween" and
                                    // "notin" are spelled out as SQL keywords.
                                    newWhereClause = newWhereClause + param.Name + " " + param.ComparisonOperator.ToLower().Replace("notbetween", "not between").Replace("notin", "not in") + " ";

                                    // Parens are stripped from every value, and only IN and NOT IN
                                    // values get exactly one pair back.
                                    string value = ((object)param.Value).ToString().Trim().TrimStart('(').TrimEnd(')');

                                    if (param.ComparisonOperator.ToLower() == "in" || param.ComparisonOperator.ToLower() == "notin")
                                    {
                                        value = "(" + value + ")";
                                    }

                                    newWhereClause = newWhereClause + value;

                                    if (param.AddtlSymbol == ")")
                                    {
                                        newWhereClause = newWhereClause + ")";
                                    }

                                    j++;
                                }

                                // Drops every leading "(" when the rebuilt text starts with one,
                                // does not end with ")", and the open and close paren counts
                                // differ.
                                if (newWhereClause.StartsWith("(") && !newWhereClause.EndsWith(")"))
                                {
                                    int numOpenParens = newWhereClause.Count(x => x == '(');
                                    int numCloseParens = newWhereClause.Count(x => x == ')');

                                    if (numOpenParens != numCloseParens)
                                    {
                                        newWhereClause = newWhereClause.TrimStart('(');
                                    }
                                }

                                // The mirror case: trailing ")" characters are removed when the
                                // text does not start with "(" and the counts differ. In the
                                // example above both counts are 1, so nothing is trimmed.
                                if (newWhereClause.EndsWith(")") && !newWhereClause.StartsWith("("))
                                {
                                    int numOpenParens = newWhereClause.Count(x => x == '(');
                                    int numCloseParens = newWhereClause.Count(x => x == ')');

                                    if (numOpenParens != numCloseParens)
                                    {
                                        newWhereClause = newWhereClause.TrimEnd(')');
                                    }
                                }

                                // The constant 6 is the length of "where ". When the keyword sits
                                // at the very end, the clause is appended; otherwise it is
                                // inserted right after the keyword with a trailing space.
                                if (idx + 6 >= originalQuery.Length)
                                {
                                    originalQuery += newWhereClause;
                                }
                                else
                                {
                                    originalQuery = originalQuery.Insert(idx + 6, newWhereClause + " ");
                                }
                            }
                        }
                        else
                        {
                            // With no params left, a bare "where" would remain, so these patterns
                            // remove it before ")", at the end, and before GROUP BY, ORDER BY or
                            // HAVING.
                            originalQuery = Regex.Replace(originalQuery, "\\s+where\\s+[)]", ")", RegexOptions.IgnoreCase);
                            originalQuery = Regex.Replace(originalQuery, "\\s+where\\s+$", "", RegexOptions.IgnoreCase);
                            originalQuery = Regex.Replace(originalQuery, "\\s+where\\s+group\\s+by\\s+", " group by ", RegexOptions.IgnoreCase);
                            originalQuery = Regex.Replace(originalQuery, "\\s+where\\s+order\\s+by\\s+", " order by ", RegexOptions.IgnoreCase);
                            originalQuery = Regex.Replace(originalQuery, "\\s+where\\s+having\\s+", " having ", RegexOptions.IgnoreCase);
                        }
                    }

                    // Rewrites "extract(year from col" into "extract('year',col" so that the time
                    // unit becomes a quoted first argument. Trace: group 1 is "extract(year from
                    // ", group 2 is "year" and group 3 is " from ". Quoting gives "extract('year'
                    // from ", and replacing " from " with "," gives "extract('year',".
                    Regex extractRegex = new Regex(@"(extract[\s+]*[(][\s+]*([a-zA-Z]+)([\s]+from[\s]+))", RegexOptions.IgnoreCase);

                    if (extractRegex.IsMatch(originalQuery))
                    {
                        MatchCollection matches = extractRegex.Matches(originalQuery);
                        foreach (Match match in matches)
                        {
                            string originalText = match.Result("$1");
                            string timeSegment = match.Result("$2");
                            string fromText = match.Result("$3");

                            string replaceText = originalText.Replace(timeSegment, "'" + timeSegment + "'").Replace(fromText, ",");

                            originalQuery = originalQuery.Replace(originalText, replaceText);
                        }
                    }

                    // Replaces each "{d '...'}" escape with just its quoted literal "'...'".
                    Regex yourOutOfLuckRegExp = new Regex(@"{d[\s]+([\'].*?[\'])[\}]", RegexOptions.IgnoreCase | RegexOptions.Multiline);

                    if (yourOutOfLuckRegExp.IsMatch(originalQuery))
                    {
                        MatchCollection outOfLuckMatches = yourOutOfLuckRegExp.Matches(originalQuery);

                        foreach (Match outOfLuckMatch in outOfLuckMatches)
                        {
                            originalQuery = originalQuery.Replace(outOfLuckMatch.Value, outOfLuckMatch.Result("$1"));
                        }
                    }

                    // The first pattern replaces a column prefix naming the source table with the
                    // quoted SQLite table name. The second replaces the table after FROM with the
                    // SQLite table name.
                    sql = Regex.Replace(originalQuery, @"\s*[\'\""]]?" + tableNameSelectFrom + @"[\'\""]]?[\s]*\.[\s]*", " '" + sqliteTableName + "'.", RegexOptions.IgnoreCase);
                    sql = Regex.Replace(sql, @"\s+FROM\s+[\'\""]?" + tableNameSelectFrom + @"[\'\""]?\s*", " FROM " + sqliteTableName + " ", RegexOptions.IgnoreCase);

                    // With a subquery and an alias, any SQLite table name in the outer select list
                    // is turned back into the alias. The greedy match runs from the first "select"
                    // to the last "from (".
                    if (hasSubQuery && !string.IsNullOrEmpty(tableAlias))
                    {
                        Match outerMatch = new Regex(@"select\s+(.*)\s+from\s+[(]", RegexOptions.IgnoreCase).Match(sql);

                        if (outerMatch.Success)
                        {
                            string originalText2 = outerMatch.Result("$1");

                            if (originalText2 != "$1")
                            {
                                string replaceText = Regex.Replace(originalText2, sqliteTableName, tableAlias, RegexOptions.IgnoreCase);
                                sql = sql.Replace(originalText2, replaceText);
                            }
                        }
                    }

                    if (recordLimit > 0)
                    {
                        // LIMIT is appended last, so it follows any ORDER BY already in the query.
                        sql = sql + " LIMIT " + recordLimit;
                    }

                    if (isDistinct && sql.ToLower().StartsWith("select "))
                    {
                        // Index 7 is the length of "select ", so "distinct " lands directly after
                        // the keyword.
                        sql = sql.Insert(7, "distinct ");
                    }

                    // A freshly built table gets one reference here, and the finally block
                    // releases it. Cached or reused tables are not counted again.
                    if (!pulledFromCache && !reusingQuery)
                    {
                        SQLite.IncrementTableRefCount(sqliteTableName);
                    }

                    Regex convertRegex = new Regex(@"convert\s?[(]", RegexOptions.IgnoreCase);

                    // Inside convert calls, each type name that follows a comma is replaced by its
                    // index in SQL_DATA_TYPES. If the name at index 2 appears, ", NAME" becomes ",
                    // 2". Entries are replaced in array order.
                    if (convertRegex.IsMatch(sql))
                    {
                        for (int i = 0; i < SQLScalarFunctions.SQL_DATA_TYPES.Length; i++)
                        {
                            sql = Regex.Replace(sql, @",\s?" + SQLScalarFunctions.SQL_DATA_TYPES[i], ", " + i, RegexOptions.IgnoreCase);
                        }
                    }

                    Regex timestampAddRegex = new Regex(@"timestampadd\s?[(]", RegexOptions.IgnoreCase);

                    // Same scheme for timestampadd: an interval name right after "(" becomes "("
                    // followed by its index in SQL_TIMESTAMP_INTERVALS.
                    if (timestampAddRegex.IsMatch(sql))
                    {
                        for (int i = 0; i < SQLScalarFunctions.SQL_TIMESTAMP_INTERVALS.Length; i++)
                        {
                            sql = Regex.Replace(sql, @"\([\s]*" + SQLScalarFunctions.SQL_TIMESTAMP_INTERVALS[i], "(" + i, RegexOptions.IgnoreCase);
                        }
                    }

                    sql = Regex.Replace(sql, @"right\s?[(]", "scalar_right(", RegexOptions.IgnoreCase);  // The "right" keyword will conflict with the sqlite version use in the tm1api so change the function name.

                    // For any parser that has a HAVING clause but no GROUP BY, that HAVING text is
                    // removed from the SQL. Its parens are escaped first because the clause is
                    // used as a regex pattern.
                    foreach (Parser.SqlParser parser in parsers)
                    {
                        if (string.IsNullOrEmpty(parser.GroupByClause) && !string.IsNullOrEmpty(parser.HavingClause))
                        {
                            sql = Regex.Replace(sql, @"having\s?" + parser.HavingClause.Replace(")", "\\)").Replace("(", "\\("), "", RegexOptions.IgnoreCase);
                        }
                    }

                    // Every single quote that is not directly next to a double quote becomes a
                    // double quote before the query is run.
                    sql = Regex.Replace(sql, @"(?<!\"")['](?!\"")", "\"", RegexOptions.IgnoreCase);

                    DataTable dataTable = SQLite.RunQuery(sql);

                    idx = 0;

                    // idx now counts data rows, so a comma follows every streamed row except the
                    // last. Rows with a null ItemArray still advance idx.
                    foreach (DataRow row in dataTable.Rows)
                    {
                        if (row.ItemArray != null)
                        {
                            int i = 0;

                            List<ESDataColumn> currentRow = new List<ESDataColumn>();

                            foreach (object rawValue in row.ItemArray)
                            {
                                string title = dataTable.Columns[i].ColumnName;

                                // Columns whose name is in titleNames are skipped. i still
                                // advances, so result.Columns[i] stays aligned with the query's
                                // column positions.
                                if (titleNames.Exists(x => x.Equals(title)))
                                {
                                    i++;
                                    continue;
                                }
                                else
                                {
                                    ESDataColumnInfo currentColumnType = result.Columns[i];

                                    i++;

                                    ESDataColumn esRow = new ESDataColumn();

                                    // Date columns are parsed into DateTime from their string
                                    // form. Null and DBNull values pass through unchanged.
                                    if (currentColumnType.DataType == "Date" && rawValue != null && !Convert.IsDBNull(rawValue))
                                    {
                                        esRow.Value = DateTime.Parse(rawValue.ToString());
                                    }
                                    else
                                    {
                                        esRow.Value = rawValue;
                                    }

                                    currentRow.Add(esRow);
                                }
                            }

                            if (writer != null)
                            {
                                json = MiscUtils.GetJson(currentRow);

                                if (idx < dataTable.Rows.Count - 1)
                                {
                                    json = json + ",";
                                }

                                MiscUtils.PipeWriteLine(writer, json);
                            }
                            else
                            {
                                result.Rows.Add(currentRow);
                            }
                        }

                        idx++;
                    }

                    if (writer != null)
                    {
                        MiscUtils.PipeWriteLine(writer, lastResponsePart);
                    }
                }

                catch (Exception ex)
                {
                    // Only the message of the first inner exception is logged, not the deeper
                    // chain.
                    string innerMessage = "";
                    if (ex.InnerException != null)
                    {
                        innerMessage = ex.InnerException.Message;
                    }

                    pw.WriteLog(LogLevel.Error, AppSection.ESWebService, "Error occured while loading data rows.  Error reason: " + ex.Message.Replace(Environment.NewLine, " "), innerMessage);

                    // When streaming, the error is placed on the response, which is serialized
                    // again, and only the part after rowsToken is written. This closes JSON whose
                    // head may already be on the stream. If the token is not found, the previously
                    // stored tail is written.
                    if (writer != null)
                    {
                        viewBySqlResponse.ErrorInfo = pw.ESErrorGet(ex, MethodBase.GetCurrentMethod());

                        json = MiscUtils.GetJson(viewBySqlResponse);

                        idx = json.IndexOf(rowsToken);
                        if (idx != -1)
                        {
                            lastResponsePart = json.Substring(idx + rowsToken.Length);
                        }

                        MiscUtils.PipeWriteLine(writer, lastResponsePart);
                    }
                    else
                    {
                        // Without a stream, the exception is kept in _exception for the caller
                        // instead of being thrown.
                        _exception = ex;
                    }
                }
                finally
                {
                    // Errors here are logged and swallowed, so a cache or cleanup failure never
                    // replaces the outcome of the query itself.
                    try
                    {
                        // A table loaded for caching is renamed to its cache name and registered
                        // with the cache instead of being dropped.
                        if (loadIntoCache)
                        {
                            SQLite.RenameTable(sqliteTableName, tableCacheName, pw._sqliteLock);

                            pw._esCache.ViewAdd(cacheView);

                            pw.WriteLog(LogLevel.Trace, AppSection.ESWebService, "Added view [" + tableCacheName + "] to " + (cacheView.CacheScope == CacheScope.Global ? "global" : "session") + " cache.");
                        }
                        else
                        {
                            // Tables pulled from the cache are left alone. Otherwise the
                            // in-progress marker is cleared, the reference taken earlier is
                            // released, and the table is dropped only when no other user still
                            // holds it.
                            if (!pulledFromCache)
                            {
                                if (cacheView != null)
                                {
                                    pw._esCache.RemoveViewFromInProgress(cacheView);
                                }

                                SQLite.DecrementTableRefCount(sqliteTableName);

                                if (!SQLite.IsTableInUse(sqliteTableName))
                                {
                                    pw.WriteLog(LogLevel.Trace, AppSection.ESWebService, "Table [" + sqliteTableName + "] no longer in use. Dropping table.");

                                    SQLite.DropTable(sqliteTableName, null);
                                }
                                else
                                {
                                    pw.WriteLog(LogLevel.Trace, AppSection.ESWebService, "Table [" + sqliteTableName + "] is in use and was not dropped.");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (loadIntoCache)
                        {
                            pw.WriteLog(LogLevel.Error, AppSection.ESWebService, "Unable to add view [" + tableCacheName + "] to " + (cacheView.CacheScope == CacheScope.Global ? "global" : "session") + " cache.", ex.Message);
                        }
                        else
                        {
                            pw.WriteLog(LogLevel.Error, AppSection.ESWebService, "Unable to update in-progress view [" + sqliteTableName + "].", ex.Message);
                        }
                    }
                }
            }
        }

        private sealed class TM1ViewBySqlRunner
        {
            /// <summary>
            /// These delegates are passed straight to ESViewBySql, which uses them to look up
            /// published views, columns, mapped values and definitions.
            /// </summary>
            public Func<string, ESPublishedView> GetView;
            public Func<ESPublishedView, List<ESDataColumnInfo>> GetViewColumns;
            public Func<ESPublishedView, ESRow, Hashtable> GetMappedValues;
            public Func<ESPublishedView, ESViewDefn> GetViewDefn;
            public ViewBySqlState state;

            /// <summary>
            /// Builds a request context from the database path, the session's user and session ID,
            /// and the global extract setting, then runs state.sql through the TM1 API. Any output
            /// goes to the given stream.
            /// </summary>
            internal void RunViewBySql(Stream stream)
            {
                RequestContextNet requestContext = new RequestContextNet();
                requestContext.DatabaseFilePath = PathUtils.DatabaseFilePath;
                requestContext.UserId = state.pw._userName;
                requestContext.SessionId = state.pw.SessionID;
                requestContext.EnableViewExtracts = Global.EnableViewExtracts;

                state.pw._tm1ApiManager.ESViewBySql(state.sql, stream, GetView, GetViewColumns, GetMappedValues, GetViewDefn, requestContext);
            }
        }

        private sealed class ViewNameMatcher
        {
            public string viewName;

            /// <summary>
            /// Compares the lower-cased method name of the view definition with viewName, so the
            /// match ignores case.
            /// </summary>
            internal bool Matches(ESPublishedView x)
            {
                return x.ViewDefn.GetMethodName().ToLower() == viewName.ToLower();
            }
        }

        private sealed class MappingColumnMatcher
        {
            public ESDataColumnInfo columnInfo;

            /// <summary>
            /// Case-insensitive comparison of a mapping's column name with columnInfo.Name.
            /// </summary>
            internal bool Matches(ESMapping x)
            {
                return x.ColumnName.ToLower() == columnInfo.Name.ToLower();
            }
        }

        private sealed class CleanNameMatcher
        {
            public string cleanName;
            public ViewBySqlState state;

            /// <summary>
            /// Only the column side is lower-cased, so this matches only when cleanName is already
            /// lower case.
            /// </summary>
            internal bool MatchesSelectColumn(SQLSelectColumn x)
            {
                return x.ColumnOrExpression.ToLower() == cleanName;
            }

            /// <summary>
            /// Matches a where param whose column, once cleaned of the table name or alias, equals
            /// cleanName ignoring case. The param's operator must be "=", LIKE or IN. LIKE and IN
            /// are case-insensitive; "=" is compared literally.
            /// </summary>
            internal bool MatchesWhereClauseParam(Parser.WhereClauseParam x)
            {
                return SQLScalarFunctions.CleanColumn(x.Name.ToLower(), state.tableNameSelectFrom, state.tableAlias) == cleanName.ToLower() && (x.ComparisonOperator == "=" || x.ComparisonOperator.ToLower() == "like" || x.ComparisonOperator.ToLower() == "in");
            }
        }

        private sealed class TitleMatcher
        {
            public string title;

            /// <summary>
            /// Exact, case-sensitive comparison of a column name with title.
            /// </summary>
            internal bool Matches(ESDataColumnInfo x)
            {
                return x.Name.Equals(title);
            }
        }

        private sealed class CleanColumnNameMatcher
        {
            public string cleanColName;

            /// <summary>
            /// Case-insensitive comparison of a column name with cleanColName.
            /// </summary>
            internal bool Matches(ESDataColumnInfo x)
            {
                return x.Name.ToLower() == cleanColName.ToLower();
            }
        }

        /// <summary>
        /// Pairs the optional output writer with the shared state so that the row handler can reach
        /// both.
        /// </summary>
        private sealed class WriterState
        {
            public StreamWriter writer;
            public ViewBySqlState state;
        }

        private sealed class RowLoadedHandler
        {
            /// <summary>
            /// Holds the previous emitted row, so later rows can copy columns that could not be
            /// resolved against the mapped row.
            /// </summary>
            public List<ESDataColumn> lastRow;
            public WriterState writerState;

            /// <summary>
            /// Called for each loaded instance. Only ESRow instances that are not ESView are
            /// handled; anything else is ignored. Failures are stored in state._exception rather
            /// than thrown.
            /// </summary>
            internal void OnInstanceLoaded(ESBase instance)
            {
                ViewBySqlState state = writerState.state;

                try
                {
                    if (instance != null && !(instance is ESView) && instance is ESRow)
                    {
                        // The row type comes from reflection over the response type's
                        // Results.RowSet.Rows array element type. The mapping itself is done under
                        // the shared _mapperLock.
                        Type rowType = state.esPublishedView.ResponseType.GetProperty("Results").PropertyType.GetProperty("RowSet").PropertyType.GetProperty("Rows").PropertyType.GetElementType();
                        object mappedRow = null;

                        lock (_mapperLock)
                        {
                            mappedRow = Mapper.Map(instance, typeof(ESRow), rowType);
                        }

                        if (!state.runThroughSQLite)
                        {
                            List<ESDataColumn> currentRow = new List<ESDataColumn>();

                            // When all columns are selected, every property of the mapped row is
                            // emitted in reflection order.
                            if (state.selectAll)
                            {
                                foreach (PropertyInfo property in mappedRow.GetType().GetProperties())
                                {
                                    ESDataColumn column = new ESDataColumn() { Value = RenneNia.MiscUtils.GetValue(mappedRow, property) };
                                    currentRow.Add(column);
                                }
                            }
                            else
                            {
                                int columnIndex = 0;

                                foreach (SQLSelectColumn selectColumn in state.selectColumnInfos)
                                {
                                    ESDataColumn column = new ESDataColumn();

                                    // A plain expression (one without an aggregate) is evaluated
                                    // for each row unless a static value is cached. Each
                                    // evaluation also overwrites the column's data type in
                                    // result.Columns.
                                    if (selectColumn.IsExpression && string.IsNullOrEmpty(selectColumn.AggregateFunction))
                                    {
                                        if (selectColumn.StaticValue != null)
                                        {
                                            column.Value = selectColumn.StaticValue;
                                        }
                                        else
                                        {
                                            string dataType = "";
                                            column.Value = SQLScalarFunctions.EvaluateColumn(selectColumn.ColumnOrExpression, mappedRow, state.pw, "", selectColumn, ref dataType);
                                            selectColumn.Type = dataType;
                                            state.result.Columns[columnIndex].DataType = dataType;
                                        }
                                    }
                                    else
                                    {
                                        bool found = false;
                                        object value = null;

                                        if (selectColumn.IsExpression)
                                        {
                                            if (selectColumn.StaticValue != null)
                                            {
                                                value = selectColumn.StaticValue;
                                            }
                                            else
                                            {
                                                string dataType = "";
                                                value = SQLScalarFunctions.EvaluateColumn(selectColumn.ColumnOrExpression, mappedRow, state.pw, "", selectColumn, ref dataType);

                                                // On the first row, an aggregate expression whose
                                                // text contains no property name, checked as a
                                                // lower-case substring, is cached as StaticValue.
                                                // Later rows then reuse it without evaluating again.
                                                if (state.rowIdx == 0)
                                                {
                                                    bool isStatic = true;

                                                    foreach (PropertyInfo property in mappedRow.GetType().GetProperties())
                                                    {
                                                        string propertyName = property.Name.ToLower();

                                                        if (selectColumn.ColumnOrExpression.ToLower().Contains(propertyName))
                                                        {
                                                            isStatic = false;
                                                            break;
                                                        }
                                                    }

                                                    if (isStatic)
                                                    {
                                                        selectColumn.StaticValue = value;
                                                    }
                                                }
                                            }

                                            found = true;
                                        }
                                        else
                                        {
                                            // A plain column is looked up on the mapped row. found
                                            // reports whether a matching property was found.
                                            value = SQLScalarFunctions.GetColumnValue(mappedRow, selectColumn.ColumnOrExpression, selectColumn, state.tableNameSelectFrom, state.tableAlias, ref found);
                                        }

                                        if (found)
                                        {
                                            column.Value = value;
                                        }
                                        else
                                        {
                                            if (selectColumn.IsFullyQualified)
                                            {
                                                column.Value = selectColumn.DisplayName;
                                            }

                                            // For an unresolved column, the first row takes the
                                            // literal column text, typed Numeric if it parses as a
                                            // double and String otherwise. For example, "5" yields
                                            // the number 5 and the Numeric type. Later rows copy
                                            // the value from lastRow at the same index.
                                            if (state.rowIdx == 0)
                                            {
                                                column.Value = selectColumn.ColumnOrExpression;

                                                double number;
                                                if (double.TryParse(selectColumn.ColumnOrExpression, out number))
                                                {
                                                    selectColumn.Type = "Numeric";
                                                    state.result.Columns[columnIndex].DataType = "Numeric";
                                                    column.Value = number;
                                                }
                                                else
                                                {
                                                    selectColumn.Type = "String";
                                                    state.result.Columns[columnIndex].DataType = "String";
                                                }
                                            }
                                            else
                                            {
                                                column.Value = lastRow[columnIndex].Value;
                                            }
                                        }
                                    }

                                    currentRow.Add(column);
                                    columnIndex++;
                                }
                            }

                            if (writerState.writer != null)
                            {
                                state.json = MiscUtils.GetJson(currentRow);

                                // This path prepends the separating comma to every row after the
                                // first, so the stream needs no knowledge of the row count.
                                if (state.rowIdx > 0)
                                {
                                    state.json = state.json.Insert(0, ",");
                                }

                                MiscUtils.PipeWriteLine(writerState.writer, state.json);
                            }
                            else
                            {
                                state.result.Rows.Add(currentRow);
                            }

                            state.rowIdx++;
                            lastRow = currentRow;
                        }

                        // Rows are also inserted into the SQLite table when the query must run
                        // through SQLite or the view is being cached. In the SQLite case this is
                        // the only place the row is kept, because the direct-emit branch is
                        // skipped.
                        if (state.runThroughSQLite | state.loadIntoCache)
                        {
                            SQLite.InsertViewRow(state.sqliteTableName, mappedRow, state.viewColumns, state.viewTitles, state.insertCommand);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The insert statement's text is attached to the exception data under "SQL",
                    // so the stored error shows which statement failed.
                    if (state.insertCommand != null && !string.IsNullOrEmpty(state.insertCommand.CommandText))
                    {
                        ex.Data.Add("SQL", state.insertCommand.CommandText);
                    }

                    state._exception = ex;
                }
            }
        }

        private sealed class ColumnNameMatcher
        {
            public string columnName;

            /// <summary>
            /// Exact, case-sensitive string comparison with columnName.
            /// </summary>
            internal bool Matches(string x)
            {
                return x.Equals(columnName);
            }
        }

        private sealed partial class CachedViewState
        {
            /// <summary>
            /// Carries the owning ESWeb instance together with the view definition, cache entry,
            /// published view, an untyped object and a parent flag for one cached-view operation.
            /// </summary>
            public ESWeb web;
            public ESViewDefn esViewDefn;
            public CachedView cacheView;
            public ESPublishedView esPublishedView;
            public object obj;
            public bool setParent;
        }
    }
}
