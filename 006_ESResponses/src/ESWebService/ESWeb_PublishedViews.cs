/*
 * Turns a SQL-style query into a published view definition and offers helpers that run SQL-like
 * filtering, grouping and command building over in-memory rows of ESDataColumn.
 * TM1PublishedViewDefnBySql parses the statement and finds the published view named in the FROM
 * clause. It then narrows a cloned view definition: WHERE values set each dimension's MDX, subset
 * or member list, and SELECT column names cut down the column dimension members. RunFilters turns
 * WHERE parameters into a System.Linq.Dynamic.Core predicate with bound values. SqlGroupRows walks
 * a nested GroupResult tree into one row per leaf group, filling aggregates through
 * RunAggregateFunction. GenerateCommandString builds "insert into" or "create table" text from
 * column metadata.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using RenneNia;
using ESManager;
using ESObjects;
using ESResponses;
using Parser;
using ESWebService.Utils;
using System.Data.SQLite;
using System.Dynamic;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Linq.Dynamic.Core;
using GroupResult = Parser.GroupResult;

namespace ESWebService
{
    public partial class ESWeb : ESBase, IESWebBase
    {
        #region Published View functions

        #region TM1PublishedViewDefnBySql
        /// <summary>
        /// Returns a response object rather than throwing: every failure inside the try block
        /// becomes ErrorInfo on the response. On success Results holds a clone of the published
        /// definition, so later changes never reach the shared PublishedViews entries.
        /// </summary>
        public TM1PublishedViewDefnBySqlResponse TM1PublishedViewDefnBySql(string sql)
        {
            TM1PublishedViewDefnBySqlResponse api = new TM1PublishedViewDefnBySqlResponse();

            try
            {
                if (String.IsNullOrEmpty(sql))
                {
                    // An empty or null statement is rejected before any parsing.
                    throw new Exception("sql parameter is empty");
                }

                // parse sql
                SqlParser sqlParser = new SqlParser();
                sqlParser.Parse(sql);

                // The FROM table name is used as the published view's method name and compared
                // without regard to case.
                string methodName = sqlParser.GetTableName();

                if (String.IsNullOrEmpty(methodName))
                {
                    throw new Exception("Sql 'From' clause is invalid");
                }

                // look up view from method name
                ESPublishedView publishedView = PublishedViews.FirstOrDefault(x => x.ViewDefn.GetMethodName().ToLower() == methodName.ToLower());

                // FirstOrDefault picks the first match, so if two published views share a method
                // name ignoring case, the earlier one in PublishedViews is used.
                if (publishedView == null || publishedView.ViewDefn == null)
                {
                    throw new Exception("Published view [" + methodName + "] not found");
                }

                // clone the view definition so we don't update the original version with query performance level parameter settings
                ESViewDefn viewDef = publishedView.ViewDefn.Clone(); // we don't want to update the defn in the PublishedViews collection

                // A null clone is reported with the original cube and view names, because the
                // clone has none to offer.
                if (viewDef == null)
                {
                    throw new Exception("Error occurred while creating view definition for cube [" + publishedView.ViewDefn.CubeName + "], view [" + publishedView.ViewDefn.ViewName + "]. ");
                }

                // if no dimensions defined in defn, look them up .. dim order was not stored with viewDefn in earlier version of published view table 
                if (viewDef.CubeDimensions.Count == 0)
                {
                    // Cube dimension order from the server is needed because the WHERE fallback
                    // below maps values to dimensions by position.
                    TM1CubeDimensionsResponse dimResponse = TM1CubeDimensions(viewDef.CubeName);

                    if (!dimResponse.ErrorInfo.Success)
                    {
                        throw new Exception("Error occurred while getting cube dimensions for cube [" + viewDef.CubeName + "], view [" + viewDef.ViewName + "]. Error: " + dimResponse.ErrorInfo.Message);
                    }
                    // Sort the defn
                    viewDef.OrderCubeDimensions(dimResponse.Results.Select(x => x.Name).ToList());
                }

                // WHERE parameters are read once and matched against every dimension of the clone.
                List<WhereClauseParam> whereParams = sqlParser.WhereClauseParse();
                // Shared across loop iterations; it is set through the out parameter each time a
                // dimension gets a value, so no earlier value leaks into a later case.
                MemberSelectionMethod selection = default(MemberSelectionMethod);

                // Dimensions are visited in cube order; the index i is also the position used for
                // unnamed WHERE values.
                for (int i = 0; i < viewDef.CubeDimensions.Count; i++)
                {
                    string name = viewDef.CubeDimensions[i].Name;
                    string value = "";

                    // now clean names to exclude white space
                    string cleanName = TextUtils.CleanName(name).ToLower();

                    List<WhereClauseParam> dimValues = new List<WhereClauseParam>();

                    try
                    {
                        // Names are compared after CleanName and lowercasing on both sides. Any
                        // exception here is swallowed and leaves dimValues empty, so the dimension
                        // falls back to the positional rule.
                        WhereClauseParam param = whereParams.FirstOrDefault(p => TextUtils.CleanName(p.Name).ToLower() == cleanName);

                        if (param != null)
                        {
                            dimValues.Add(param);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // if none are found then just use whereParams  in requested order
                    value = (dimValues.Count > 0) ? Convert.ToString(dimValues[0].Value) :
                        (i < whereParams.Count && !viewDef.CubeDimensions.Any(d => TextUtils.CleanName(d.Name).ToLower() == TextUtils.CleanName(whereParams[i].Name).ToLower())) ? whereParams[i].Value.ToString() : "";

                    // A named match wins. Otherwise the i-th WHERE value is used only if its name
                    // is not some other dimension's name. Example: dimensions [Year, Region] with
                    // WHERE a='2020' AND Region='East': Year has no named match, whereParams[0] is
                    // "a", which names no dimension, so Year gets 2020; Region matches by name and
                    // gets East. An empty value leaves the dimension as published.
                    if (!string.IsNullOrEmpty(value))
                    {
                        // see if drilldown function is selection function
                        ESDimensionDefn dimDef = viewDef.GetDimensionDefnByName(name);

                        if (dimDef != null)
                        {
                            // Splits the trimmed value into the expression text and the selection
                            // method it stands for, returned through selection.
                            string dimQueryExpr = ESMgrWeb.EvaluateDimensionQueryParameter(value.Trim(), out selection);

                            switch (selection)
                            {
                                // Each case sets one selection source and clears the other two, so
                                // the dimension has only one way of choosing members.
                                case MemberSelectionMethod.MDX:
                                    dimDef.MDX = dimQueryExpr;
                                    dimDef.Subset = "";
                                    dimDef.Members = new ESDimensionMemberList();
                                    break;

                                case MemberSelectionMethod.Subset:

                                    dimDef.Subset = dimQueryExpr;
                                    dimDef.MDX = "";
                                    dimDef.Members = new ESDimensionMemberList();

                                    break;

                                // Any other method is an explicit member list separated by
                                // semicolons, e.g. "Jan;Feb" gives two members.
                                default:
                                    dimDef.MDX = "";
                                    dimDef.Subset = "";
                                    dimDef.Members = new ESDimensionMemberList(dimQueryExpr.Split(new char[] { ';' }));
                                    break;
                            }
                        }
                    }
                }

                // Column names from the SELECT list drive the narrowing of column dimensions
                // below.
                List<string> colNames = sqlParser.SelectClauseToColumnNames();

                // A null or empty list, or a list starting with "*", leaves all column dimensions
                // as published.
                if (colNames != null && colNames.Count > 0 && colNames[0].Trim() != "*")
                {
                    foreach (ESColumnDefn col in viewDef.ColumnDims)
                    {
                        if (!string.IsNullOrEmpty(col.Subset))
                        {
                            // because the pattern calls the subsetbydefn method, we need to specify the 'Subset' param value
                            // rather than the 'MDX' param value ..
                            // this should also cover the "Library" because a library is just a wrapper round a subset or MDX def

                            ESSubsetDefn subDef = new ESSubsetDefn() { DimName = col.Name };
                            // The subset name moves into the request and is cleared on the column,
                            // so the column ends up defined only by members.
                            subDef.Subset = col.Subset;
                            col.Subset = null;

                            // Resolves the subset's members on the server.
                            TM1SubsetByDefnResponse result = TM1SubsetByDefn(subDef);

                            // A missing result or member list stops the whole request, unlike the
                            // Library and MDX branches, which just leave the column unchanged.
                            if (result == null || result.Results == null || result.Results.Members == null)
                            {
                                throw new Exception("Error occurred while getting subset definition [" + subDef.Subset + "]");
                            }

                            // Members are rebuilt from scratch and kept in subset order, not
                            // SELECT order.
                            col.Members = new ESDimensionMemberList();
                            // remove all subset members which are not in the sql column list 
                            foreach (var member in result.Results.Members)
                            {
                                // Find returns null when no SELECT name matches, so IsNullOrEmpty
                                // tests membership; names are compared after CleanName and
                                // lowercasing.
                                if (!string.IsNullOrEmpty(colNames.Find(new Predicate<string>(c => c.CleanName().ToLower() == member.Name.CleanName().ToLower()))))
                                {
                                    col.Members.Add(member.Name);
                                }
                            }
                        }
                        // if it has members list cut it down to just the columns in this sql statement
                        else if (col.Members != null && col.Members.Count() > 0)
                        {
                            // count backwards so you can safely remove from the list
                            for (int m = col.Members.Count - 1; m >= 0; m--)
                            {
                                string mbr = col.Members[m];

                                // A member survives only if some SELECT column matches it after
                                // CleanName and lowercasing, e.g. SELECT [Jan] keeps "Jan" and
                                // drops "Feb".
                                if (string.IsNullOrEmpty(colNames.Find(new Predicate<string>(c => c.CleanName().ToLower() == mbr.CleanName().ToLower()))))
                                {
                                    col.Members.RemoveAt(m);
                                }
                            }
                        }
                        // turn library into a members definition
                        else if (col.Library != null)
                        {
                            // Resolves the library's MDX into concrete members on this column's
                            // dimension.
                            TM1DimensionMembersByMDXResponse result = TM1DimensionMembersByMDX(
                                        // input MDX is a set of dim members in column order
                                        col.Name,
                                        col.Library.MDX,
                                        true /* INCLUDE ALL ATTRIBUTE DEFN */,
                                        null, null, null, null, null);

                            // Only on success is the library replaced by members; on failure the
                            // column keeps its Library untouched and no exception is raised.
                            if (result != null && result.Results != null && result.ErrorInfo.Success)
                            {
                                col.Library = null;
                                col.Members = new ESDimensionMemberList();

                                if (result.Results.Members != null)
                                {
                                    foreach (var member in result.Results.Members)
                                    {
                                        if (!string.IsNullOrEmpty(colNames.Find(new Predicate<string>(c => c.CleanName().ToLower() == member.Name.CleanName().ToLower()))))
                                        {
                                            col.Members.Add(member.Name);
                                        }
                                    }
                                }
                            }
                        }
                        // turn MDX into a members definition
                        else if (!string.IsNullOrEmpty(col.MDX))
                        {
                            // Same resolution as the library branch, using the column's own MDX
                            // text.
                            TM1DimensionMembersByMDXResponse result = TM1DimensionMembersByMDX(
                                    // input MDX is a set of dim members in column order
                                    col.Name,
                                    col.MDX,
                                    true /* INCLUDE ALL ATTRIBUTE DEFN */,
                                    null, null, null, null, null);

                            // MDX is cleared only when the call succeeded; otherwise the column
                            // keeps its MDX and is not narrowed.
                            if (result != null && result.Results != null && result.ErrorInfo.Success)
                            {
                                col.MDX = null;
                                col.Members = new ESDimensionMemberList();

                                if (result.Results.Members != null)
                                {
                                    foreach (var member in result.Results.Members)
                                    {
                                        if (!string.IsNullOrEmpty(colNames.Find(new Predicate<string>(c => c.CleanName().ToLower() == member.Name.CleanName().ToLower()))))
                                        {
                                            col.Members.Add(member.Name);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // This path always reports the result as not above the threshold.
                api.IsAboveThreshold = false;
                api.Results = viewDef;
                api.ErrorInfo = new ESError { Success = true };

                if (!api.ErrorInfo.Success)
                {
                    throw new Exception("Error occurred while retrieving view definition [" + viewDef.MethodName + "]");
                }
            }
            catch (Exception e)
            {
                // The exception and the current method are turned into the ErrorInfo; Results
                // remains whatever it was when the failure occurred.
                api.ErrorInfo = ESErrorGet(e, System.Reflection.MethodBase.GetCurrentMethod());
            }

            return api;
        }
        #endregion
        #region RunAggregateFunction

        /// <summary>
        /// Computes one aggregate for the column at colIdx across all rows of a group. The function
        /// name is matched without regard to case, and an unknown name returns null. For sum and
        /// avg every value goes through double.Parse, so non-numeric text raises FormatException,
        /// which SqlGroupRowsRecurse reports against the column.
        /// </summary>
        private object RunAggregateFunction(List<List<ESDataColumn>> rows, SQLSelectColumn selectColumn, int colIdx)
        {
            // For min and max, a column typed "Numeric" compares parsed doubles; otherwise values
            // compare as strings, so "10" sorts before "9".
            Func<object, object> getUpdatedType = (x) =>
            {
                double result;

                if (selectColumn.Type != null && selectColumn.Type == "Numeric" && double.TryParse(x.ToString(), out result))
                {
                    return result;
                }
                else
                {
                    return x.ToString();
                }
            };

            switch (selectColumn.AggregateFunction.ToLower())
            {
                case "sum":
                    return rows.Sum(x => double.Parse(x[colIdx].Value.ToString()));

                case "avg":
                    return rows.Average(x => double.Parse(x[colIdx].Value.ToString()));

                case "min":
                    return rows.Min(x => getUpdatedType(x[colIdx].Value));

                case "max":
                    return rows.Max(x => getUpdatedType(x[colIdx].Value));

                // Count is the number of rows in the group and does not look at the column's
                // values.
                case "count":
                    return rows.Count();

                default:
                    return null;
            }
        }
        #endregion
        #region SqlGroupRows
        /// <summary>
        /// Collects one output row per leaf group; the recursion starts with an empty key list that
        /// it fills as it descends.
        /// </summary>
        private List<List<ESDataColumn>> SqlGroupRows(GroupResult groupResult, List<SQLSelectColumn> selectColumns, List<int> groupByIndexes)
        {
            List<List<ESDataColumn>> groupedRows = new List<List<ESDataColumn>>();

            SqlGroupRowsRecurse(groupedRows, groupResult, new List<object>(), selectColumns, groupByIndexes);

            return groupedRows;
        }
        #endregion
        #region SqlGroupRowsRecurse
        /// <summary>
        /// Walks the grouping tree depth first. A node with subgroups records its key in the shared
        /// groupKeys list and recurses, then stops at the Contains check, so only leaf groups add
        /// rows. Keys are never removed: when the list already holds one fewer key than there are
        /// group-by columns, the last key is overwritten instead. With group-by [Region, Year],
        /// East is added, its leaves 2020 and 2021 give rows (East, 2020) and (East, 2021), and the
        /// next node West replaces East.
        /// </summary>
        private void SqlGroupRowsRecurse(List<List<ESDataColumn>> groupedRows, GroupResult groupResult, List<object> groupKeys, List<SQLSelectColumn> selectColumns, List<int> groupByIndexes)
        {
            if (groupResult.SubGroups != null)
            {
                if (groupKeys.Count == groupByIndexes.Count - 1)
                {
                    groupKeys[groupKeys.Count - 1] = groupResult.Key;
                }
                else
                {
                    groupKeys.Add(groupResult.Key);
                }
                foreach (GroupResult subGroup in groupResult.SubGroups)
                {
                    SqlGroupRowsRecurse(groupedRows, subGroup, groupKeys, selectColumns, groupByIndexes);
                }
            }

            int i = 0;
            ESDataColumn column = null;

            ESDataColumn[] row = new ESDataColumn[selectColumns.Count];
            // The group's item rows, taken before the early return; each one is a list of cells in
            // select-column order.
            List<List<ESDataColumn>> rows = (groupResult.Items as IEnumerable<List<ESDataColumn>>).ToList();

            // Puts a value into the first empty slot, so aggregates fill the positions not taken
            // by group keys from left to right. It returns false if the row is already full.
            Func<ESDataColumn, bool> fillRow = (x) =>
            {
                for (int rowIdx = 0; rowIdx < row.Length; rowIdx++)
                {
                    if (row[rowIdx] == null)
                    {
                        row[rowIdx] = x;

                        return true;
                    }
                }
                return false;
            };

            // A node whose key is already in groupKeys is an inner node handled above, so it adds
            // no row of its own.
            if (groupKeys.Contains(groupResult.Key))
                return;

            // Parent keys take the positions in groupByIndexes in order, and the leaf key takes
            // the next one, so groupByIndexes must hold at least one more entry than groupKeys.
            foreach (object groupKey in groupKeys)
            {
                column = new ESDataColumn() { Value = groupKey };
                row[groupByIndexes[i++]] = column;
            }

            column = new ESDataColumn() { Value = groupResult.Key };
            row[groupByIndexes[i++]] = column;

            // colIdx is the position in selectColumns and is also used to index each item row, so
            // the two are expected to share column order.
            int colIdx = 0;
            foreach (var col in selectColumns)
            {
                if (!string.IsNullOrEmpty(col.AggregateFunction))
                {
                    try
                    {
                        column = new ESDataColumn();
                        column.Value = RunAggregateFunction(rows, col, colIdx);
                        fillRow(column);
                    }
                    catch (FormatException)
                    {
                        // A FormatException from the parse in sum or avg becomes a message naming
                        // the column and the operator.
                        throw new Exception("Error on column [" + col.ColumnOrExpression + "]. Operand data type is invalid for " + col.AggregateFunction.ToLower() + " operator.");
                    }
                }
                colIdx++;
            }

            // Select columns that are neither grouped nor aggregated leave their slot null in the
            // added row.
            groupedRows.Add(row.ToList());
        }
        #endregion
        #region FindSqlColumnIndex
        /// <summary>
        /// Returns the position of the select column a reference means, or -1. It tries three
        /// matches in turn: the trimmed expression ignoring case, then the display name, then the
        /// expression as ParseColumn would build it with all spaces removed on both sides, so
        /// "UPPER( name )" still finds "UPPER(name)".
        /// </summary>
        private int FindSqlColumnIndex(List<SQLSelectColumn> selectColumns, string columnName, string tableName, string tableAlias)
        {
            if (string.IsNullOrEmpty(columnName) || selectColumns == null)
                return -1;

            // The name is passed through CleanColumn with the table name and alias before any
            // comparison.
            columnName = SQLScalarFunctions.CleanColumn(columnName, tableName, tableAlias);

            int index = selectColumns.FindIndex(x => !string.IsNullOrEmpty(x.ColumnOrExpression) && x.ColumnOrExpression.Trim().Equals(columnName.Trim(), StringComparison.OrdinalIgnoreCase));

            if (index == -1)
                index = selectColumns.FindIndex(x => !string.IsNullOrEmpty(x.DisplayName) && x.DisplayName.Trim().Equals(columnName.Trim(), StringComparison.OrdinalIgnoreCase));

            // If still couldn't find the column the WHERE was referencing, it likely called a scalar function when it was initialized. 
            // We need to convert it to the likely display name it created and search by that instead.
            // removing space from in between the () of functions itself
            // sql does not allow space between a function and its arguments anyway
            if (index == -1)
            {
                SQLSelectColumn selCol = SQLScalarFunctions.ParseColumn(tableName, tableAlias, columnName, 0);

                index = selectColumns.FindIndex(x => !string.IsNullOrEmpty(x.ColumnOrExpression) && x.ColumnOrExpression.Replace(" ", "").Trim().Equals(selCol.ColumnOrExpression.Replace(" ", "").Trim(), StringComparison.OrdinalIgnoreCase));
            }

            return index;
        }
        #endregion

        #region RunFilters
        private List<List<ESDataColumn>> RunFilters(string tableName, string tableAlias, List<WhereClauseParam> whereClauseParams, List<List<ESDataColumn>> unfilteredRows, List<SQLSelectColumn> selectColumnInfos, List<ESDataColumnInfo> dataColumnInfos)
        {
            // With no parameters the same row list is returned as is.
            if (whereClauseParams == null || whereClauseParams.Count == 0)
                return unfilteredRows;

            int paramCounter = 0;
            int colIdx = -1;

            bool comparingNegated = false;
            bool isNumericCol = false;

            string filterString = "";
            List<object> filterValues = new List<object>();
            // Adds the value to filterValues and returns its placeholder; the first call returns
            // "@0", the second "@1".
            Func<object, string> bindValue = (v) =>
            {
                filterValues.Add(v);
                return "@" + (filterValues.Count - 1).ToString();
            };
            string numericFormat = "Convert.ToDouble(it[{0}].Value)";

            string comparingStr = "";
            string operand = "";
            // Cell text is lowercased and the bound values are lowercased too, so text comparisons
            // ignore case.
            string nonNumericFormat = "it[{0}].Value.ToString().ToLower()";
            string containsValueFormat = "it[{0}].Value.ToString().ToLower().Contains({1})";
            string startsWithFormat = "it[{0}].Value.ToString().ToLower().StartsWith({1})";
            string endsWithFormat = "it[{0}].Value.ToString().ToLower().EndsWith({1})";

            // Numeric cells are turned into round-trip ("R") text before matching, so 12.5
            // satisfies LIKE '%2.5%'.
            string numericContainsFormat = "Convert.ToDouble(it[{0}].Value).ToString(\"R\").Contains({1})";
            string numericStartsWithFormat = "Convert.ToDouble(it[{0}].Value).ToString(\"R\").StartsWith({1})";
            string numericEndsWithFormat = "Convert.ToDouble(it[{0}].Value).ToString(\"R\").EndsWith({1})";

            foreach (WhereClauseParam param in whereClauseParams)
            {
                // Parameters with a null value add nothing to the filter.
                if (param.Value != null)
                {
                    operand = param.Value.ToString();
                    // The cleaned name is written back to the caller's parameter object.
                    param.Name = SQLScalarFunctions.CleanColumn(param.Name, tableName, tableAlias);

                    if (selectColumnInfos.Count > 0)
                    {
                        colIdx = FindSqlColumnIndex(selectColumnInfos, param.Name, tableName, tableAlias);
                    }
                    else
                    {
                        colIdx = dataColumnInfos.FindIndex(x => x.Name.Trim().Equals(param.Name.Trim(), StringComparison.OrdinalIgnoreCase));
                    }

                    // A parameter whose column cannot be found is skipped without error.
                    if (colIdx != -1) // Filter the fields by the value
                    {
                        // If we have more than one where comparison, insert the conditional AND/OR 
                        if (paramCounter > 0 && !string.IsNullOrEmpty(filterString))
                        {
                            // The joining word is this parameter's own conditional operator,
                            // placed between it and the comparison already built.
                            filterString += " " + param.ConditionalOperator + " ";
                        }

                        // The column type comes from dataColumnInfos at the same index that was
                        // found above.
                        isNumericCol = dataColumnInfos[colIdx].DataType.ToString() == "Numeric";

                        // If we are trying to compare a number type column with an empty string value, cannot be used in a dynamic filter below
                        // This tells us the value given is meaningless for the filter so we ignore it and move on to next filter param
                        if (isNumericCol && string.IsNullOrEmpty(operand))
                        {
                            colIdx++;
                        }
                        else
                        {
                            switch (param.ComparisonOperator.ToLower()) // Formatting for dynamic filter
                            {
                                case "like":
                                case "notlike":

                                    // NOT LIKE uses the same patterns as LIKE with a leading "!".
                                    comparingNegated = param.ComparisonOperator.ToLower() == "notlike";

                                    // Leading and trailing % mean contains: '%abc%' binds "abc". A
                                    // lone "%" passes both tests, trims to "", and so matches
                                    // every row.
                                    if (operand.StartsWith("%") && operand.EndsWith("%")) // Contains
                                    {
                                        // Format comparision to evaluate if after casting the parameter value string, check if it contains the value.
                                        comparingStr = string.Format(isNumericCol ? numericContainsFormat : containsValueFormat, colIdx.ToString(), bindValue(operand.TrimStart('%').TrimEnd('%').ToLower()));

                                        // Negate if param is negated
                                        if (comparingNegated)
                                        {
                                            comparingStr = "!" + comparingStr;
                                        }

                                        filterString += comparingStr;
                                    }
                                    else if (param.Value.ToString().StartsWith("%")) // EndsWith
                                    {
                                        // Format comparision to evaluate if after casting the parameter value string, check if it ends with the value.
                                        comparingStr = string.Format(isNumericCol ? numericEndsWithFormat : endsWithFormat, colIdx.ToString(), bindValue(operand.TrimStart('%').ToLower()));

                                        if (comparingNegated)
                                        {
                                            comparingStr = "!" + comparingStr;
                                        }

                                        filterString += comparingStr;
                                    }
                                    else if (operand.EndsWith("%")) // StartsWith
                                    {
                                        // Format comparision to evaluate if after casting the parameter value string, check if it starts with the value.
                                        comparingStr = string.Format(isNumericCol ? numericStartsWithFormat : startsWithFormat, colIdx.ToString(), bindValue(operand.TrimEnd('%').ToLower()));

                                        if (comparingNegated)
                                        {
                                            comparingStr = "!" + comparingStr;
                                        }

                                        filterString += comparingStr;
                                    }
                                    else // Regular comparison (doesn't contain a wild card)
                                    {
                                        // Format comparision to evaluate if after casting the parameter value string, check if it is equal to the value itself.
                                        filterString += comparingStr = string.Format(isNumericCol ? numericFormat : nonNumericFormat, colIdx.ToString(), param.Value.ToString());

                                        string notEqualsDelimiter = comparingNegated ? "!=" : "=";

                                        // For numeric columns, pass the comparison value as a number, or comparison will fail bc comparing numeric to a string
                                        // For non-numeric columns, pass the comparison value as a string
                                        filterString += string.Format(" {0} {1}", notEqualsDelimiter, bindValue(isNumericCol ? (object)Convert.ToDouble(param.Value) : param.Value.ToString().ToLower()));
                                    }

                                    break;
                                case "in":
                                case "notin":
                                    // The whole list is wrapped in parentheses so it combines as
                                    // one term with the other conditions.
                                    filterString += "(";

                                    comparingNegated = param.ComparisonOperator.ToLower() == "notin";

                                    // For notin, use != instead of = and AND instead of OR.
                                    string notInComparatorDelimiter = comparingNegated ? "!=" : "=";
                                    // Values are split on commas and trimmed, so a single value
                                    // cannot itself contain a comma.
                                    var paramValSplit = param.Value.ToString().Split(',');

                                    for (int i = 0; i < paramValSplit.Length; i++)
                                    {
                                        string individualVal = paramValSplit[i].Trim();

                                        if (isNumericCol && string.IsNullOrEmpty(individualVal))
                                            continue;

                                        if (isNumericCol)
                                        {
                                            comparingStr = string.Format(numericFormat, colIdx.ToString());
                                        }
                                        else
                                        {
                                            comparingStr = string.Format(nonNumericFormat, colIdx.ToString());
                                        }

                                        // Example: region IN ('a, b') gives
                                        // (it[1].Value.ToString().ToLower() = @0 OR
                                        // it[1].Value.ToString().ToLower() = @1); NOT IN uses !=
                                        // joined by AND. Empty entries are skipped for numeric
                                        // columns.
                                        filterString += string.Format(comparingStr + " {0} {1}", notInComparatorDelimiter, bindValue(isNumericCol ? (object)Convert.ToDouble(individualVal.ToLower()) : individualVal.ToLower()));

                                        // Add OR token to filter unless we are at last value in list, which is we insert ")"
                                        if (i < paramValSplit.Length - 1)
                                        {
                                            filterString += comparingNegated ? " AND " : " OR ";
                                        }
                                    }
                                    filterString += ")";
                                    break;
                                default:       
                                    // Both numericFormat and nonNumericFormat will format to a comparison that evaluates against the trimmed params provided in the where clause.
                                    if (isNumericCol)
                                    {
                                        comparingStr = string.Format(numericFormat, colIdx.ToString());
                                    }
                                    else
                                    {
                                        comparingStr = string.Format(nonNumericFormat, colIdx.ToString());
                                    }

                                    filterString += string.Format(comparingStr + " {0} {1}", param.ComparisonOperator, bindValue(isNumericCol ? (object)Convert.ToDouble(param.Value) : param.Value.ToString().ToLower()));

                                    break;
                            }

                            // Counts the parameters that took part, so later ones know a joining
                            // word is needed.
                            paramCounter++;
                        }
                    }
                }
            }
            // If no parameter added a condition the rows come back unfiltered; otherwise the
            // predicate text and the bound values array go to Dynamic LINQ's Where.
            if (string.IsNullOrEmpty(filterString))
                return unfilteredRows;

            // Apply the dynamic filter to the rows saved.
            return unfilteredRows.AsQueryable().Where(filterString, filterValues.ToArray()).ToList();
        }
        #endregion

        #region GenerateCommandString
        /// <summary>
        /// Builds "insert into T (a,b)" or "create table T (a varchar(100),b int)". Any other
        /// clause type gives just the parenthesised column list after an empty prefix. With
        /// selectAll every data column is used; otherwise each select column is reduced to a
        /// display name through ColumnDisplayNameGet and matched to a data column ignoring case,
        /// and names that match nothing are left out.
        /// </summary>
        private string GenerateCommandString(string clauseType, string tableName, List<ESDataColumnInfo> dataColInfos, List<string> selectColumns, bool selectAll)
        {
            string sql = "";

            if (clauseType.ToLower() == "insert")
                sql += "insert into " + tableName + " (";
            else if (clauseType.ToLower() == "create")
                sql += "create table " + tableName + " (";

            if (selectAll)
            {
                foreach (ESDataColumnInfo columnInfo in dataColInfos)
                {
                    sql += columnInfo.Name;

                    if (clauseType.ToLower() == "create")
                    {
                        // Type mapping for create: "Numeric" becomes int and every other data type
                        // becomes varchar(100).
                        string dataType = "varchar(100)";

                        if (columnInfo.DataType == "Numeric")
                        {
                            dataType = "int";
                        }

                        sql += " " + dataType;
                    }

                    sql += ",";
                }
            }
            else
            {
                foreach (string col in selectColumns)
                {
                    string cleanedCol = "";

                    bool isAggregateFunc = false;
                    string columnName = SQLScalarFunctions.ColumnDisplayNameGet(col, ref cleanedCol, ref isAggregateFunc);

                    ESDataColumnInfo columnInfo = dataColInfos.FirstOrDefault(x => x.Name.ToLower() == columnName.ToLower());

                    if (columnInfo != null)
                    {
                        sql += columnInfo.Name;

                        if (clauseType.ToLower() == "create")
                        {
                            string dataType = "varchar(100)";

                            if (columnInfo.DataType == "Numeric")
                            {
                                dataType = "int";
                            }

                            sql += " " + dataType;
                        }

                        sql += ",";
                    }
                }
            }
            // Removes the trailing comma left by the loops. If no column matched, the result is an
            // empty list, e.g. "create table T ()".
            sql = sql.Trim(new char[] { ',' });

            sql += ")";

            return sql;
        }
        #endregion

        #endregion
    }

}
