/*
 * Evaluates the columns of a SQL-like SELECT list against in-memory row objects. ParseColumn turns
 * one select-list item into a SQLSelectColumn: alias, literal and expression flags, CASE parts,
 * function name, aggregate and coarse type. EvaluateColumn then uses that description to produce
 * one value per row. Expression evaluation first replaces each function call with its result,
 * using reflection to find methods marked with the nested ScalarFunction attribute, then puts row
 * property values in place of property names, and finally runs arithmetic text through
 * DataTable.Compute. Row values come from public properties matched case-insensitively, or from
 * the first row of an ESDataTable. String and date functions resolve a text argument that names a
 * row property to that property's value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ESObjects;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Resources;
using System.Collections;
using System.Globalization;

namespace ESWebService.Utils
{
    public class SQLScalarFunctions
    {
        /// <summary>
        /// Lower-case interval names that match the switch cases of TIMESTAMPDIFF and TIMESTAMPADD.
        /// Both methods lower-case their interval argument before switching, so callers may pass
        /// any letter case.
        /// </summary>
        public static string[] SQL_TIMESTAMP_INTERVALS = new string[] { "sql_tsi_frac_second", "sql_tsi_second", "sql_tsi_minute", "sql_tsi_hour",
                                                                                        "sql_tsi_day", "sql_tsi_week", "sql_tsi_month", "sql_tsi_quarter", "sql_tsi_year" };

        /// <summary>
        /// The same 28 lower-case type names that key the SqlToSqliteDatatype table and form the
        /// cases of GetTypeAndConvert, so the three lists must be changed together.
        /// </summary>
        public static string[] SQL_DATA_TYPES = new string[] { "sql_bigint", "sql_binary", "sql_varbinary", "sql_longvarbinary", "sql_bit",
                                                                                                "sql_longvarchar", "sql_varchar", "sql_long_varchar", "sql_wchar", "sql_wlongvarchar", "sql_wvarchar", "sql_char",
                                                                                                "sql_decimal", "sql_numeric", "sql_double", "sql_guid", "sql_integer", "sql_real", "sql_smallint", "sql_tinyint",
                                                                                                "sql_timestamp", "sql_time", "sql_type_timestamp", "sql_type_times", "sql_interval_month", "sql_interval_year_to_month", "sql_interval_year", "sql_date" };

        /// <summary>
        /// Filled on the first call of SqlToSqliteDatatype and then reused by every later call;
        /// null means it has not been built yet.
        /// </summary>
        private static Hashtable _sqlToSqliteDatatype = null;

        /// <summary>
        /// Looks the name up after lower-casing it, so "SQL_VARCHAR" gives "text", "sql_decimal"
        /// gives "real" and "sql_bit" gives "integer". An unknown name gives an empty string rather
        /// than an error, so callers must test for "". A null argument throws from ToLower.
        /// </summary>
        public static string SqlToSqliteDatatype(string sqlDatatype)
        {
            if (_sqlToSqliteDatatype == null)
            {
                _sqlToSqliteDatatype = new Hashtable();
                _sqlToSqliteDatatype.Add("sql_bigint", "integer");
                _sqlToSqliteDatatype.Add("sql_binary", "integer");
                _sqlToSqliteDatatype.Add("sql_varbinary", "integer");
                _sqlToSqliteDatatype.Add("sql_longvarbinary", "integer");
                _sqlToSqliteDatatype.Add("sql_bit", "integer");
                _sqlToSqliteDatatype.Add("sql_longvarchar", "text");
                _sqlToSqliteDatatype.Add("sql_varchar", "text");
                _sqlToSqliteDatatype.Add("sql_long_varchar", "text");
                _sqlToSqliteDatatype.Add("sql_wchar", "text");
                _sqlToSqliteDatatype.Add("sql_wlongvarchar", "text");
                _sqlToSqliteDatatype.Add("sql_wvarchar", "text");
                _sqlToSqliteDatatype.Add("sql_char", "text");
                _sqlToSqliteDatatype.Add("sql_decimal", "real");
                _sqlToSqliteDatatype.Add("sql_numeric", "real");
                _sqlToSqliteDatatype.Add("sql_double", "real");
                _sqlToSqliteDatatype.Add("sql_guid", "text");
                _sqlToSqliteDatatype.Add("sql_integer", "integer");
                _sqlToSqliteDatatype.Add("sql_real", "real");
                _sqlToSqliteDatatype.Add("sql_smallint", "integer");
                _sqlToSqliteDatatype.Add("sql_tinyint", "integer");
                _sqlToSqliteDatatype.Add("sql_timestamp", "text");
                _sqlToSqliteDatatype.Add("sql_time", "text");
                _sqlToSqliteDatatype.Add("sql_type_timestamp", "text");
                _sqlToSqliteDatatype.Add("sql_type_times", "text");
                _sqlToSqliteDatatype.Add("sql_interval_month", "integer");
                _sqlToSqliteDatatype.Add("sql_interval_year_to_month", "integer");
                _sqlToSqliteDatatype.Add("sql_interval_year", "integer");
                _sqlToSqliteDatatype.Add("sql_date", "text");
            }

            if (_sqlToSqliteDatatype.ContainsKey(sqlDatatype.ToLower()))
            {
                return (string)_sqlToSqliteDatatype[sqlDatatype.ToLower()];
            }

            return "";
        }

        /// <summary>
        /// Tests the runtime type of the boxed value, not its text: a boxed int 5 counts as
        /// numeric, the string "5" does not, and null is false. Only int, double, decimal, float,
        /// short and long are accepted, so byte, ushort and other integer types give false.
        /// </summary>
        private static bool IsNumeric(object value)
        {
            if (value != null)
            {
                var type = value.GetType();
                return type == typeof(int) || type == typeof(Double) || type == typeof(Decimal) ||
                            type == typeof(float) || type == typeof(short) || type == typeof(int) || type == typeof(long);
            }
            return false;
        }

        /// <summary>
        /// Coerces a row value to the Type that ParseColumn recorded. "Numeric" becomes double,
        /// "Date" becomes DateTime and "Boolean" becomes bool. Any other non-empty type, including
        /// "Unknown" and "String", becomes the value's ToString text. A null column, an empty type
        /// or a null value returns the value unchanged. A failed conversion is rethrown as a plain
        /// Exception naming the value and the target, so callers see "Unable to convert value [abc]
        /// to numeric type." instead of a FormatException.
        /// </summary>
        public static object ConvertValueToProperTypeOrThrow(SQLSelectColumn selectCol, object value)
        {
            if (selectCol == null || String.IsNullOrEmpty(selectCol.Type) || value == null)
            {
                return value;
            }

            object convertedValue;
            // Type names are compared case-sensitively, so a type of "numeric" would take the
            // ToString branch at the end.
            if (selectCol.Type == "Numeric")
            {
                try
                {
                    convertedValue = Convert.ToDouble(value);
                }
                catch (Exception)
                {
                    throw new Exception("Unable to convert value [" + value.ToString() + "] to numeric type.");
                }
            }
            else if (selectCol.Type == "Date")
            {
                try
                {
                    convertedValue = Convert.ToDateTime(value);
                }
                catch (Exception)
                {
                    throw new Exception("Unable to convert value [" + value.ToString() + "] to date type.");
                }
            }
            else if (selectCol.Type == "Boolean")
            {
                try
                {
                    convertedValue = Convert.ToBoolean(value);
                }
                catch (Exception)
                {
                    throw new Exception("Unable to convert value [" + value.ToString() + "] to boolean type.");
                }
            }
            else
            {
                return value.ToString();
            }

            return convertedValue;
        }

        /// <summary>
        /// Passes null column info and no table prefixes, so a matched property's value comes back
        /// with no type conversion and the caller learns nothing about whether a property matched.
        /// </summary>
        public static object GetColumnValue(object dataRow, string columnName)
        {
            bool propertyFound = false;
            return GetColumnValue(dataRow, columnName, null, "", "", ref propertyFound);
        }

        /// <summary>
        /// Resolves a name against one row. An ESDataTable row is searched by column name first.
        /// Otherwise the table name or alias prefix is stripped and a public instance property is
        /// looked up ignoring case. When nothing matches, the name itself is read as a literal:
        /// "12.5" gives the double 12.5 under the current culture, date text gives a DateTime,
        /// "NULL" gives null, and anything else comes back as the same string. propertyFound tells
        /// the caller whether a column or property matched.
        /// </summary>
        public static object GetColumnValue(object dataRow, string columnName, SQLSelectColumn sqlSelectCol, string tableName, string tableAlias, ref bool propertyFound)
        {
            // Reset first so that the early return and the literal fallbacks all report no match.
            propertyFound = false;
            if (dataRow == null || String.IsNullOrEmpty(columnName))
            {
                return null;
            }

            // Check for data table with Colums and Rows where a column is in the table as its own data and not top level attribute
            if (dataRow.GetType() == typeof(ESDataTable))
            {
                ESDataTable esDataTable = dataRow as ESDataTable;
                // Column names are compared after lower-casing both sides. Only the cell at the
                // matching index of Rows[0] is read, so the table is treated as a single record
                // and must hold at least one row when a column matches. That value skips
                // ConvertValueToProperTypeOrThrow.
                int colIndex = esDataTable.Columns.FindIndex(x => x.Name.ToLower() == columnName.ToLower());
                if (colIndex != -1)
                {
                    ESDataColumn esDataColumn = esDataTable.Rows[0][colIndex];
                    propertyFound = true;
                    return esDataColumn.Value;
                }
            }

            string cleanColumn = CleanColumn(columnName, tableName, tableAlias);
            // IgnoreCase lets "amount" find a property named Amount. The cleaned name is used
            // here, but the literal fallbacks below test the name as passed in.
            var property = dataRow.GetType().GetProperty(cleanColumn, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property != null)
            {
                propertyFound = true;
                object val = property.GetValue(dataRow, null);
                return ConvertValueToProperTypeOrThrow(sqlSelectCol, val);
            }
            else
            {
                // With no property found, the name is parsed as a literal. Numbers are tried
                // before dates, so numeric text never reaches the date parse.
                double num = 0;
                if (Double.TryParse(columnName, out num))
                {
                    return num;
                }
                DateTime dt = DateTime.MinValue;
                if (DateTime.TryParse(columnName, out dt))
                {
                    return dt;
                }
                // Only the exact upper-case text NULL maps to null. "null" fails both parses and
                // is returned as the string "null".
                if (columnName == "NULL")
                {
                    return null;
                }
                return columnName;
            }
        }

        /// <summary>
        /// Used by the numeric scalar functions, which need only the substituted text and drop the
        /// inferred type.
        /// </summary>
        private static string ReplaceColumnNamesWithValues(object dataRow, string expression)
        {
            string dataType = "";
            return ReplaceColumnNamesWithValues(dataRow, expression, ref dataType);
        }

        /// <summary>
        /// Performs a plain textual substitution. The expression is lower-cased, and for each
        /// public property whose lower-cased name appears anywhere in it, every occurrence is
        /// replaced by the property's ToString text. Matching is by substring, not by whole word.
        /// Properties are visited in reflection order, so an earlier replacement can change what a
        /// later name matches. Properties whose value is null are left as their names in the text.
        /// </summary>
        private static string ReplaceColumnNamesWithValues(object dataRow, string expression, ref string dataType)
        {
            string computedDataType = "";
            // Lower-casing the whole expression lower-cases any literal text inside it too; only
            // the inserted property values keep their own letter case.
            string formula = expression.ToLower();
            if (dataRow != null)
            {
                foreach (PropertyInfo prop in dataRow.GetType().GetProperties())
                {
                    string p = prop.Name.ToLower();
                    if (formula.Contains(p))
                    {
                        object value = prop.GetValue(dataRow, null);
                        if (value != null)
                        {
                            formula = formula.Replace(p, value.ToString());
                            // The type comes from the first property actually substituted:
                            // "Numeric" for boxed number types and "String" for anything else,
                            // including numbers held in strings.
                            if (String.IsNullOrEmpty(computedDataType))
                            {
                                computedDataType = IsNumeric(value) ? "Numeric" : "String";
                            }
                        }
                    }
                }
            }

            // The ref argument is overwritten only when a substitution happened, so a type already
            // set by RunColumnExpressions survives when no property name was found.
            if (!String.IsNullOrEmpty(computedDataType))
            {
                dataType = computedDataType;
            }

            return formula;
        }

        /// <summary>
        /// Splits a select-list item into the expression, returned through cleanColumn, and the
        /// display name, which is the return value. An explicit " as " alias wins; otherwise a
        /// single space can separate expression and alias. With no alias, the quote-stripped text
        /// is both the display name and the cleaned column, and isAlias is left as the caller set
        /// it, so callers must initialise it to false.
        /// </summary>
        public static string ColumnDisplayNameGet(string column, ref string cleanColumn, ref bool isAlias)
        {
            Regex aliasRegEx = new Regex(" as ", RegexOptions.IgnoreCase);
            Match aliasMatch = aliasRegEx.Match(column);
            // "amt * 2 as Doubled" gives cleanColumn "amt * 2" and returns "Doubled". The match
            // index is the space before "as", so adding 4 skips " as ". Text ending in ')' is not
            // split, which keeps "cast(x as sql_integer)" whole for CAST to handle.
            if (aliasMatch.Success && !column.Trim().EndsWith(")"))
            {
                isAlias = true;
                cleanColumn = column.Substring(0, aliasMatch.Index).Trim();
                return column.Substring(aliasMatch.Index + 4).Trim().Replace("'", "").Replace("\"", "");
            }

            cleanColumn = column.Trim().Replace("'", "").Replace("\"", "");

            // Check for column display name (space is used in Access SQL, need a check on when clause || case when or search for the last parantheses)
            int indx = -1;
            // Only the first space splits: "price total" gives cleanColumn "price" and returns
            // "total". Text holding WHEN, THEN or ELSE is left whole. An alias part containing a
            // parenthesis is rejected, so "sum (x)" is not split and comes back whole.
            if ((indx = cleanColumn.IndexOf(" ")) != -1 && !cleanColumn.ToLower().Contains(" when ") && !cleanColumn.ToLower().Contains(" then ") && !cleanColumn.ToLower().Contains(" else "))
            {
                string expression = cleanColumn.Substring(0, indx);
                string alias = cleanColumn.Substring(indx + 1);
                expression = expression.Trim();
                alias = alias.Trim();
                if (!String.IsNullOrEmpty(expression) && !String.IsNullOrEmpty(alias))
                {
                    if (!alias.Contains("(") && !alias.Contains(")"))
                    {
                        isAlias = true;
                        cleanColumn = expression;
                        return alias;
                    }
                }
            }

            return cleanColumn;
        }

        /// <summary>
        /// Compares two values under a CASE operator. Two nulls are equal, and a null against a
        /// value is unequal for every operator, so "&lt;&gt;" with one null still returns false.
        /// For "Numeric" and "Date", both sides are parsed again from their text; if either fails
        /// to parse, the result is false, and unknown operators fall back to equality. Any other
        /// type compares ToString text.
        /// </summary>
        private static bool CompareValues(object value1, object value2, string comparisonOperator, string dataType)
        {
            if (value1 == null && value2 != null)
            {
                return false;
            }
            else if (value1 != null && value2 == null)
            {
                return false;
            }
            else if (value1 == null && value2 == null)
            {
                return true;
            }

            // Numeric comparison works on parsed doubles, so the text "10" and the value 10.0
            // compare equal because both parse to 10.
            if (dataType == "Numeric")
            {
                double num1, num2;
                if (!double.TryParse(value1.ToString(), out num1) || !double.TryParse(value2.ToString(), out num2))
                {
                    return false;
                }

                switch (comparisonOperator)
                {
                    case "=":
                        return num1 == num2;
                    case "<>":
                    case "!=":
                        return num1 != num2;
                    case "<":
                        return num1 < num2;
                    case "<=":
                        return num1 <= num2;
                    case ">":
                        return num1 > num2;
                    case ">=":
                        return num1 >= num2;
                    default:
                        return num1 == num2;
                }
            }
            else if (dataType == "Date")
            {
                DateTime dt1, dt2;
                if (!DateTime.TryParse(value1.ToString(), out dt1) || !DateTime.TryParse(value2.ToString(), out dt2))
                {
                    return false;
                }

                switch (comparisonOperator)
                {
                    case "=":
                        return dt1 == dt2;
                    case "<>":
                    case "!=":
                        return dt1 != dt2;
                    case "<":
                        return dt1 < dt2;
                    case "<=":
                        return dt1 <= dt2;
                    case ">=":
                        return dt1 >= dt2;
                    case ">":
                        return dt1 > dt2;
                    default:
                        return value1.ToString() == value2.ToString();
                }
            }
            else
            {
                // Text comparison supports only equality and inequality; "<", ">" and the other
                // operators fall to the default, text equality.
                switch (comparisonOperator)
                {
                    case "=":
                        return value1.ToString() == value2.ToString();
                    case "<>":
                    case "!=":
                        return value1.ToString() != value2.ToString();
                    default:
                        return value1.ToString() == value2.ToString();
                }
            }
        }

        /// <summary>
        /// Evaluates the function-call substrings that Parser.SqlParser.ColumnToFunctions returns,
        /// in list order, and replaces each call's text in the formula with its result. After a
        /// call is replaced, later list entries that contain the same call text get the result
        /// substituted too, so an enclosing call listed later sees the computed value. dataType
        /// starts as "Unknown". The first entry's declared return type can set it; otherwise the
        /// first non-null result's runtime type decides.
        /// </summary>
        private static string RunColumnExpressions(string column, object dataRow, ESWeb esWeb, string originalFormula, ref string dataType)
        {
            dataType = "Unknown";
            object result = null;
            string formula = column;

            // Parse and find functions with paramters then replace function with values coming from those functions
            List<string> colFunctions = Parser.SqlParser.ColumnToFunctions(formula);
            if (colFunctions.Count > 0)
            {
                for (int c = 0; c < colFunctions.Count; c++)
                {
                    string func = colFunctions[c];
                    string functionName = "";
                    string parameters = "";
                    if (!String.IsNullOrEmpty(func))
                    {
                        ParseExpression(func, out functionName, out parameters);
                        if (!String.IsNullOrEmpty(functionName))
                        {
                            // Only the first listed function's declared return type is checked.
                            // Int-returning functions such as LENGTH leave the type Unknown here,
                            // and the type then comes from their result.
                            if (c == 0)
                            {
                                MethodInfo method = typeof(SQLScalarFunctions)
                                    .GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                                    .Where(x => x.GetCustomAttributes(typeof(ScalarFunction), false).Length > 0).ToArray()
                                    .Where(x => x.Name.ToLower() == functionName.ToLower()).FirstOrDefault();
                                if (method != null)
                                {
                                    if (method.ReturnType == typeof(Decimal) || method.ReturnType == typeof(double))
                                    {
                                        dataType = "Numeric";
                                    }
                                    else if (method.ReturnType == typeof(string))
                                    {
                                        dataType = "String";
                                    }
                                }
                            }

                            // When originalFormula is given, a call is evaluated only if its name,
                            // followed by optional spaces and '(', appears in it; an empty
                            // originalFormula evaluates every call. The name goes into the pattern
                            // as it stands, and the match is case-sensitive.
                            if (String.IsNullOrEmpty(originalFormula) || (new Regex(functionName + "[\\s]*\\(").IsMatch(originalFormula)))
                            {
                                result = EvaluateExpression(functionName, parameters, dataRow, esWeb);
                                if (result != null && dataType == "Unknown")
                                {
                                    if (IsNumeric(result))
                                    {
                                        dataType = "Numeric";
                                    }
                                    else if (result.GetType() == typeof(string))
                                    {
                                        dataType = "String";
                                    }
                                    else if (result.GetType() == typeof(DateTime))
                                    {
                                        dataType = "Date";
                                    }
                                }

                                // String.Replace swaps every occurrence of the call text. With a
                                // name property holding "Alice", "length(name)*2" becomes "5*2".
                                formula = formula.Replace(func, result.ToString());
                                for (int c2 = c + 1; c2 < colFunctions.Count; c2++)
                                {
                                    string function = colFunctions[c2];
                                    if (function.IndexOf(func) != -1)
                                    {
                                        colFunctions[c2] = function.Replace(func, result.ToString());
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return formula;
        }

        /// <summary>
        /// Turns an expression into one value in three passes: function calls are evaluated and
        /// replaced, row property names are replaced by their values, and the remaining text is
        /// computed. Example: "price * qty" with a double price of 2.5 and an int qty of 4 becomes
        /// "2.5 * 4", is typed Numeric by the first substituted property, and computes to 10. On
        /// return, dataType is Numeric, String or Date.
        /// </summary>
        private static object ExpressionToValue(string expression, object dataRow, ESWeb esWeb, string originalFormula, ref string dataType)
        {
            DataTable dataTable = new DataTable();
            char[] mathOps = new char[] { '+', '-', '*', '/' };
            object result = null;
            string formula = expression;

            // Replace functions with their values from executing any functions
            formula = RunColumnExpressions(formula, dataRow, esWeb, originalFormula, ref dataType);

            // Replace Column names (any words in the string) with their actual values
            formula = ReplaceColumnNamesWithValues(dataRow, formula, ref dataType);

            bool isNumExpression = false;
            // Unknown means neither a function result nor a substituted property fixed the type,
            // so arithmetic signs decide. A String type wins over signs, so text built from string
            // properties is never computed.
            if (dataType == "Unknown" && formula.IndexOfAny(mathOps) != -1)
            {
                isNumExpression = true;
            }
            else
            {
                isNumExpression = (dataType == "Numeric");
            }

            if (isNumExpression)
            {
                // DataTable.Compute needs text free of column names; any name still left in it, or
                // text it cannot parse, makes it throw.
                result = dataTable.Compute(formula, "");
                dataType = "Numeric";
            }
            else
            {
                dataType = "String";
                // Outside arithmetic, '+' means concatenation with each piece trimmed: "first +
                // last" with values Ann and Lee becomes "Ann + Lee" and then "AnnLee", with no
                // separator.
                if (formula.Contains("+"))
                {
                    string val = "";
                    string[] items = formula.Split('+');
                    foreach (string item in items)
                    {
                        val += item.Trim();
                    }
                    result = val;
                }
                else
                {
                    DateTime d;
                    if (DateTime.TryParse(formula, out d))
                    {
                        result = d;
                        dataType = "Date";
                    }
                    else
                    {
                        result = formula;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Goes through the overload below with null column info, which returns the column text
        /// unchanged.
        /// </summary>
        public static object EvaluateColumn(string column, object dataRow, ESWeb esWeb)
        {
            return EvaluateColumn(column, dataRow, esWeb, "");
        }

        public static object EvaluateColumn(string column, object dataRow, ESWeb esWeb, string originalFormula)
        {
            string dataType = "";
            return EvaluateColumn(column, dataRow, esWeb, originalFormula, null, ref dataType);
        }

        /// <summary>
        /// Computes one select column for one row from the SQLSelectColumn built by ParseColumn. An
        /// expression column goes through ExpressionToValue. A plain column is looked up by
        /// ColumnOrExpression, with the literal fallback of GetColumnValue. When the CASE parts are
        /// set, that value is compared with the WHEN value and replaced by the evaluated THEN or
        /// ELSE part.
        /// </summary>
        public static object EvaluateColumn(string column, object dataRow, ESWeb esWeb, string originalFormula, SQLSelectColumn columnInfo, ref string dataType)
        {
            if (columnInfo == null)
            {
                return column;
            }

            object result = null;
            dataType = "Unknown";
            char[] mathOps = new char[] { '+', '-', '*', '/' };
            string formula = column.Replace("\n", "").Replace("\r\n", "");
            DataTable dataTable = new DataTable();

            // ParseColumn fills WHEN, THEN and ELSE only for text that matches its
            // case…when…then…else…end pattern, so a CASE without ELSE is never treated as a CASE
            // here.
            bool caseExpression = !String.IsNullOrEmpty(columnInfo.WhenCondition) && !String.IsNullOrEmpty(columnInfo.ThenReturn) && !String.IsNullOrEmpty(columnInfo.ElseReturn) && !String.IsNullOrEmpty(columnInfo.ColumnOrExpression);

            if (columnInfo.IsExpression)
            {
                result = ExpressionToValue(formula, dataRow, esWeb, originalFormula, ref dataType);
            }
            else
            {
                // For a CASE column, ParseColumn stores the left side of the WHEN test in
                // ColumnOrExpression, so this fetches the value being tested.
                result = GetColumnValue(dataRow, columnInfo.ColumnOrExpression);
            }

            if (caseExpression)
            {
                bool isResultValid = false;
                string computedResultDataType = "";
                object whenCondition;
                // The WHEN value is evaluated in its own right: function or arithmetic text goes
                // through ExpressionToValue, and a plain token goes through GetColumnValue, so "5"
                // becomes the number 5 and a property name becomes its value. Its type goes into a
                // separate variable, so the comparison type comes from the tested value.
                if (IsExpression(columnInfo.WhenCondition))
                {
                    whenCondition = ExpressionToValue(columnInfo.WhenCondition, dataRow, esWeb, originalFormula, ref computedResultDataType);
                }
                else
                {
                    whenCondition = GetColumnValue(dataRow, columnInfo.WhenCondition);
                }

                // The CASE applies only when both the tested value and the WHEN value are
                // non-null; otherwise the tested value itself is the result.
                if (result != null && whenCondition != null)
                {
                    // A comma in the WHEN value's text is read as a list of alternatives. Each
                    // piece is compared in turn, and the first match selects THEN.
                    if (whenCondition.ToString().Contains(","))
                    {
                        //Multiple search values
                        foreach (string when in whenCondition.ToString().Split(','))
                        {
                            // The list item is passed first and the tested value second. Order
                            // does not matter for "=" and "<>", but an ordering operator compares
                            // item against value.
                            isResultValid = CompareValues(when, result, columnInfo.ComparisonOperator, dataType);
                            if (isResultValid)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // For a plain, non-expression column, dataType is still "Unknown", so the
                        // comparison falls to text equality or inequality.
                        isResultValid = CompareValues(result, whenCondition, columnInfo.ComparisonOperator, dataType);
                    }

                    if (isResultValid)
                    {
                        object thenReturn;
                        // THEN is evaluated as an expression when it contains parentheses,
                        // arithmetic signs or a nested WHEN/THEN/ELSE. Otherwise GetColumnValue
                        // turns a property name into its value, numeric text into a number, and
                        // returns other text unchanged.
                        if (IsExpression(columnInfo.ThenReturn))
                        {
                            thenReturn = ExpressionToValue(columnInfo.ThenReturn, dataRow, esWeb, originalFormula, ref computedResultDataType);
                        }
                        else
                        {
                            thenReturn = GetColumnValue(dataRow, columnInfo.ThenReturn);
                        }
                        result = thenReturn;
                    }
                    else
                    {
                        object elseReturn;
                        // ELSE is resolved the same way as THEN, and its type also goes to the
                        // separate variable and does not change dataType.
                        if (IsExpression(columnInfo.ElseReturn))
                        {
                            elseReturn = ExpressionToValue(columnInfo.ElseReturn, dataRow, esWeb, originalFormula, ref computedResultDataType);
                        }
                        else
                        {
                            elseReturn = GetColumnValue(dataRow, columnInfo.ElseReturn);
                        }
                        result = elseReturn;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Removes single quotes, then strips a leading table name or alias up to the first '.',
        /// then removes every remaining "name." or "alias." case-insensitively. With table Sales
        /// and alias s, "s.Amount" gives "Amount" and "sales.Amount + s.Tax" gives "Amount + Tax".
        /// The table name is checked before the alias for the leading prefix.
        /// </summary>
        public static string CleanColumn(string column, string tableName, string tableAlias)
        {
            int count;
            string aliasFormat = "";
            column = column.Replace("'", "").Trim();

            // If table name or table alias is prefixed, remove them
            if (!String.IsNullOrEmpty(tableName) && column.ToLower().StartsWith(tableName.ToLower()))
            {
                aliasFormat = tableName;
            }
            else if (!String.IsNullOrEmpty(tableAlias) && column.ToLower().StartsWith(tableAlias.ToLower()))
            {
                aliasFormat = tableAlias;
            }

            if (!String.IsNullOrEmpty(aliasFormat))
            {
                count = aliasFormat.Length;
                // Scans from the end of the matched prefix to the next '.'. If there is none,
                // count reaches the length and the column is left as it was.
                for (; count < column.Length; count++)
                {
                    if (column[count] == '.')
                    {
                        break;
                    }
                }

                if (count < column.Length)
                {
                    column = column.Substring(count + 1);
                    column = column.Trim();
                }
            }

            if (!String.IsNullOrEmpty(tableName))
            {
                column = Regex.Replace(column, tableName + "\\.", "", RegexOptions.IgnoreCase);
            }

            if (!String.IsNullOrEmpty(tableAlias))
            {
                column = Regex.Replace(column, tableAlias + "\\.", "", RegexOptions.IgnoreCase);
            }

            return column;
        }

        /// <summary>
        /// Text counts as an expression when it contains both '(' and ')', or any of + - * /, or
        /// all three of " when ", " then " and " else ". A hyphen anywhere qualifies, so "order-id"
        /// and "-5" are both treated as expressions.
        /// </summary>
        private static bool IsExpression(string column)
        {
            char[] mathOps = new char[] { '+', '-', '*', '/' };
            bool expression = (column.Contains("(") && column.Contains(")")) || column.IndexOfAny(mathOps) != -1;

            if (!expression)
            {
                expression = column.ToLower().Contains(" when ") && column.ToLower().Contains(" then ") && column.ToLower().Contains(" else ");
            }

            return expression;
        }

        /// <summary>
        /// Builds the SQLSelectColumn for one select-list item; columnIndex only feeds the
        /// generated "Expr N" display name. The text is trimmed of brackets and outer parentheses,
        /// table prefixes are stripped unless it is a quoted literal, and the alias is split off.
        /// It then fills the CASE parts, the function name and type, the aggregate name and, for
        /// constant arithmetic, a precomputed StaticValue. Null or empty text returns null.
        /// </summary>
        public static SQLSelectColumn ParseColumn(string tableName, string tableAlias, string column, int columnIndex)
        {
            if (String.IsNullOrEmpty(column))
            {
                return null;
            }

            double num = 0;
            string[] compOps = new string[] { "<=", ">=", "<>", "=", "<", ">" };
            bool isDisplayName = false;
            bool caseCondition = false;
            string computedColumn = "";
            string functionName = "";
            string parameters = "";
            SQLSelectColumn selCol = new SQLSelectColumn();
            selCol.OriginalContent = column;
            selCol.Type = "Unknown";

            // Trim removes all leading and trailing '[' and ']', so "[Amount]" becomes "Amount".
            column = column.Trim().Trim(new char[] { '[', ']' });
            // A literal is wrapped in single quotes and has exactly two of them in total, so
            // "'abc'" is a literal but "'it''s'" is not.
            bool isLiteral = column.StartsWith("'") && column.EndsWith("'") && column.Count(x => x == '\'') == 2;
            // All leading '(' and all trailing ')' are removed, so "((a+b))" becomes "a+b".
            if (column.StartsWith("(") && column.EndsWith(")"))
            {
                column = column.Trim(new char[] { '(' }).Trim(new char[] { ')' });
            }

            if (!isLiteral)
            {
                column = CleanColumn(column, tableName, tableAlias);
            }

            selCol.DisplayName = ColumnDisplayNameGet(column, ref computedColumn, ref isDisplayName);
            selCol.IsAlias = isDisplayName;
            selCol.IsLiteral = isLiteral;
            selCol.IsExpression = IsExpression(column);
            // IsFullyQualified marks a plain column reference: not a literal, not numeric text and
            // not an expression. The numeric test uses the alias-free text.
            if (!isLiteral && !Double.TryParse(computedColumn, out num) && !selCol.IsExpression)
            {
                selCol.IsFullyQualified = true;
            }

            if (selCol.IsExpression)
            {
                // An expression with no explicit alias is named from the index; index 2 gives
                // "Expr 2".
                if (String.IsNullOrEmpty(selCol.DisplayName) || !isDisplayName)
                {
                    selCol.DisplayName = "Expr " + columnIndex;
                }
            }

            // This default may be overwritten below by the column side of a CASE test or by an
            // aggregate's argument.
            selCol.ColumnOrExpression = computedColumn;
            if (computedColumn.Trim().StartsWith("(") && computedColumn.Trim().EndsWith(")"))
            {
                computedColumn = computedColumn.Trim(new char[] { '(' }).Trim(new char[] { ')' });
            }

            // Check case statement
            Regex caseWhenThenElseRegEx = new Regex(@"case[\s]+when(.*?)then(.*?)else(.*?)end", RegexOptions.IgnoreCase);
            // Groups 1 to 3 capture the WHEN condition, the THEN value and the ELSE value. Each
            // group is lazy, so it stops at the first following keyword.
            Match caseWhenThenElseMatch = caseWhenThenElseRegEx.Match(computedColumn.Trim());
            if (caseWhenThenElseMatch.Success)
            {
                caseCondition = true;

                string whenCond = caseWhenThenElseMatch.Result("$1");
                // Outer parentheses are trimmed, so "(amount > 10)" is tested as "amount > 10".
                whenCond = whenCond.Trim().Trim(new char[] { '(' }).Trim(new char[] { ')' });

                // An IN test is found by reusing ParseExpression: for "status in (1,2)" the text
                // before '(' is "status in", which ends in " in". The column becomes "status" and
                // "1,2" becomes the WHEN value. ComparisonOperator is not assigned in this branch.
                ParseExpression(whenCond, out functionName, out parameters);
                if (!String.IsNullOrEmpty(functionName) && functionName.ToLower().EndsWith(" in"))
                {
                    string function = functionName.ToLower().Replace(" in", "").Trim();
                    if (!String.IsNullOrEmpty(function))
                    {
                        selCol.ColumnOrExpression = function.Trim().Trim(new char[] { '(' }).Trim(new char[] { ')' });
                    }

                    selCol.WhenCondition = parameters;
                }
                else
                {
                    // Operators are tried in the list order and the first one found wins. "<=",
                    // ">=" and "<>" are tested before "=", "<" and ">".
                    foreach (string compOp in compOps)
                    {
                        int index = -1;
                        if ((index = whenCond.IndexOf(compOp)) != -1)
                        {
                            selCol.ComparisonOperator = compOp;
                            // "qty >= 5" gives ColumnOrExpression "qty", operator ">=" and
                            // WhenCondition "5".
                            string whenCol = whenCond.Substring(0, index).Trim();
                            // The value starts right after the operator.
                            string whenValue = whenCond.Substring(index + compOp.Length).Trim();
                            selCol.ColumnOrExpression = whenCol;
                            selCol.WhenCondition = whenValue;
                            break;
                        }
                    }
                }

                // THEN and ELSE are stored as raw trimmed text and evaluated again for each row by
                // EvaluateColumn.
                selCol.ThenReturn = caseWhenThenElseMatch.Result("$2").Trim();
                selCol.ElseReturn = caseWhenThenElseMatch.Result("$3").Trim();
            }

            // Any '(' in the text yields a function name from the part before it: "round(price,
            // 2)" gives ExpressionName "ROUND" and parameters "price, 2".
            ParseExpression(column, out functionName, out parameters);
            if (!String.IsNullOrEmpty(functionName))
            {
                functionName = functionName.ToLower();
                selCol.ExpressionName = functionName.ToUpper();
                // For CONVERT, the target type is the text after the last comma, mapped by
                // GetTypeAndConvert in type-only mode. "convert(amount, SQL_INTEGER)" sets Type to
                // "Numeric"; an unknown type name leaves "Unknown".
                if (functionName == "convert")
                {
                    int lastCommaIndex = parameters.LastIndexOf(',');
                    if (lastCommaIndex != -1)
                    {
                        string convertType = parameters.Substring(lastCommaIndex + 1).Trim();
                        if (!String.IsNullOrEmpty(convertType))
                        {
                            string convertDataType = "";
                            GetTypeAndConvert(convertType, "", true, ref convertDataType);
                            if (!String.IsNullOrEmpty(convertDataType))
                            {
                                selCol.Type = convertDataType;
                            }
                        }
                    }
                }
                else
                {
                    // Other functions take their Type from the reflected return type: String for
                    // string-returning methods and Numeric for any other return type, including
                    // char from CHAR and object from CAST. A name with no matching ScalarFunction
                    // method leaves Type as set before.
                    MethodInfo method = typeof(SQLScalarFunctions)
                                        .GetMethods(BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                                        .Where(x => x.GetCustomAttributes(typeof(ScalarFunction), false).Length > 0).ToArray()
                                        .Where(x => x.Name.ToLower() == functionName).FirstOrDefault();
                    if (method != null)
                    {
                        string type = method.ReturnType.Name;
                        if (type == "String")
                        {
                            selCol.Type = "String";
                        }
                        else
                        {
                            selCol.Type = "Numeric";
                        }
                    }
                }

                // The five aggregate names force Type to Numeric and record the aggregate. Outside
                // a CASE, ColumnOrExpression becomes the cleaned argument and the expression flag
                // is recomputed from that argument alone.
                if (functionName == "sum" || functionName == "min" || functionName == "max" || functionName == "avg" || functionName == "count")
                {
                    selCol.Type = "Numeric";
                    selCol.AggregateFunction = functionName;
                    if (!caseCondition)
                    {
                        selCol.ColumnOrExpression = CleanColumn(parameters, tableName, tableAlias);
                        selCol.IsExpression = IsExpression(parameters);
                        string tmp = "";
                        // OriginalContent becomes the argument taken from the unprocessed item:
                        // "sum(t.qty) as total" with alias t gives ColumnOrExpression "qty" but
                        // OriginalContent "t.qty".
                        ParseExpression(selCol.OriginalContent, out functionName, out tmp);
                        selCol.OriginalContent = tmp;
                    }
                }
            }
            else if (selCol.IsExpression && !caseCondition && !selCol.DisplayName.ToLower().Contains(" when ") && !selCol.DisplayName.ToLower().Contains(" then ") && !selCol.DisplayName.ToLower().Contains(" else "))
            {
                // This case catches a calculation which is translated into something like "select 25 * 12 AS some_column", we'll want to return the result 300
                try
                {
                    DataTable dataTable = new DataTable();
                    // Compute succeeds only when no column names remain, so an expression that
                    // refers to columns throws here, StaticValue stays unset, and the expression
                    // is evaluated per row later.
                    selCol.StaticValue = dataTable.Compute(selCol.ColumnOrExpression, "");
                    selCol.Type = "Numeric";
                }
                catch
                {
                    // Invalid expression, ignore errors, not important, probably some human intervention formatting of a sql statement
                }
            }

            return selCol;
        }

        class AggregateFunction : Attribute
        {
            public AggregateFunction()
            {
            }
        }

        /// <summary>
        /// Marks the methods a query can reach: every reflective lookup in this class filters on
        /// it, so a method without it cannot be called from a query even if its name matches.
        /// </summary>
        class ScalarFunction : Attribute
        {
            public ScalarFunction()
            {
            }
        }

        /// <summary>
        /// Marks the parameter that receives the current row object instead of a parsed argument;
        /// EvaluateExpression fills it when the parameter type is object.
        /// </summary>
        class DataRow : Attribute
        {
            public DataRow()
            {
            }
        }

        /// <summary>
        /// Splits "name(args)" at the first '(' and the last ')': "{fn ucase(name)}" gives
        /// functionName "ucase" and parameters "name". Nested calls stay whole inside the
        /// parameters, so "round(sqrt(x), 2)" gives "sqrt(x), 2". Text without '(' gives two empty
        /// strings, and without ')' the parameters run to the end.
        /// </summary>
        private static void ParseExpression(string expression, out string functionName, out string parameters)
        {
            functionName = "";
            parameters = "";
            if (!String.IsNullOrEmpty(expression))
            {
                int fIndex = expression.IndexOf('(');
                if (fIndex != -1)
                {
                    functionName = expression.Substring(0, fIndex).Trim();
                    parameters = expression.Substring(fIndex + 1);
                    fIndex = parameters.LastIndexOf(')');
                    if (fIndex != -1)
                    {
                        parameters = parameters.Substring(0, fIndex).Trim();

                    }
                    functionName = functionName.Replace("{fn", "").Trim();
                    expression = expression.Replace("{fn", "").Trim();
                }
            }
        }

        /// <summary>
        /// Calls a ScalarFunction method by name through reflection, matching case-insensitively,
        /// and throws "Invalid scalar function" when nothing matches. The argument text is split on
        /// every comma, trimmed and placed by position. Int parameters are computed, the [DataRow]
        /// parameter gets the row, and an ESWeb parameter gets esWeb. Failures while converting an
        /// argument or inside the call are rethrown as a plain Exception naming the function.
        /// </summary>
        private static object EvaluateExpression(string functionName, string parameters, object dataRow, ESWeb esWeb)
        {
            object result = null;
            if (!String.IsNullOrEmpty(functionName))
            {
                MethodInfo method = typeof(SQLScalarFunctions)
                                    .GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                                    .Where(x => x.GetCustomAttributes(typeof(ScalarFunction), false).Length > 0).ToArray()
                                    .Where(x => x.Name.ToLower() == functionName.ToLower()).FirstOrDefault();
                if (method == null)
                {
                    throw new Exception("Invalid scalar function [" + functionName + "]");
                }

                ParameterInfo[] parameterInfo = method.GetParameters();
                int count = 0;
                string[] paramValues = new string[0];

                if (!String.IsNullOrEmpty(parameters))
                {
                    paramValues = parameters.Split(',');
                    foreach (string pvalue in paramValues)
                    {
                        paramValues[count++] = pvalue.Trim();
                    }
                }

                // paramCount is the number of parameters a query must supply: all of them minus
                // ESWeb and [DataRow] ones. For LEFT, paramCount is 3 − 0 − 1 = 2 and all three
                // parameters are optional, so 2 − 3 = −1 and even zero arguments pass.
                int paramCount = parameterInfo.Count() - parameterInfo.Count(x => x.ParameterType == typeof(ESWeb)) - parameterInfo.Count(x => x.GetCustomAttributes(typeof(DataRow), false).Length > 0);
                int optionalParamsCount = parameterInfo.Count(x => x.IsOptional);
                if (paramValues.Length < paramCount - optionalParamsCount)
                {
                    throw new Exception("Parameter mismatch for function [" + functionName + "]");
                }

                object[] parms = null;
                if (parameterInfo.Length == 0)
                {
                    parms = new object[0];
                }
                else
                {
                    // parms has one slot per declared parameter. Argument texts fill the leading
                    // slots by position, so the row and ESWeb parameters must be declared after
                    // all text parameters for positions to line up.
                    parms = new object[parameterInfo.Length];
                    paramValues.CopyTo(parms, 0);
                }

                count = 0;
                object p = null;
                foreach (ParameterInfo prm in parameterInfo)
                {
                    try
                    {
                        // A slot with no argument text stays null. A string parameter then
                        // receives null rather than its "" default, which is why the functions
                        // coalesce with ?? "". Reflection passes an int parameter as 0.
                        p = parms[count];
                        object val = null;
                        if (p != null)
                        {
                            if (prm.ParameterType == typeof(int))
                            {
                                DataTable dataTable = new DataTable();
                                // Int arguments are evaluated as arithmetic, so "3*2" becomes 6;
                                // text that Compute or Convert rejects is reported as an invalid
                                // parameter.
                                val = Convert.ToInt32(dataTable.Compute(p.ToString(), ""));
                            }
                            else
                            {
                                val = p;
                            }
                        }

                        // The row and ESWeb are injected by parameter type and attribute,
                        // overwriting any argument text that landed in those slots.
                        if (prm.ParameterType == typeof(object) && prm.GetCustomAttributes(typeof(DataRow), false).Length > 0)
                        {
                            val = dataRow;
                        }
                        else if (prm.ParameterType == typeof(ESWeb))
                        {
                            val = esWeb;
                        }

                        parms[count] = val;
                        count++;
                    }
                    catch (Exception)
                    {
                        throw new Exception("Invalid parameter [" + p.ToString() + "] passed into function [" + functionName + "]");
                    }
                }

                try
                {
                    result = method.Invoke(null, parms);
                }
                catch (Exception ex)
                {
                    // Retain a view of the original error, but format it in a more user friendly format
                    string error = "Error occurred while calling function [" + functionName + "]. ";
                    if (ex.InnerException != null)
                    {
                        Exception iex = ex.InnerException;
                        // Invoke wraps an exception thrown inside the function in a
                        // TargetInvocationException, so the function's own messages are found by
                        // walking this chain, one per line.
                        while (iex != null)
                        {
                            error += iex.Message + Environment.NewLine;
                            iex = iex.InnerException;
                        }
                    }

                    if (paramValues.Length > 0)
                    {
                        error += "Parameter values: ";
                        foreach (string parm in paramValues)
                        {
                            error += "[" + parm + "], ";
                        }

                        error = error.TrimEnd(new char[] { ',', ' ' });
                    }
                    error = error + ". " + ex.Message;

                    throw new Exception(error);
                }
            }

            return result;
        }

        /// <summary>
        /// True when the text before the first '(' is sum, min, max, avg or count in any letter
        /// case. "sum (x)" qualifies because the name is trimmed; "total_sum(x)" does not.
        /// </summary>
        public static bool IsAggregateFunction(string column)
        {
            string functionName = "";
            string parameters = "";
            ParseExpression(column, out functionName, out parameters);
            if (String.IsNullOrEmpty(functionName))
            {
                return false;
            }

            functionName = functionName.ToLower();
            if (functionName == "sum" || functionName == "min" || functionName == "max" || functionName == "avg" || functionName == "count")
            {
                return true;
            }

            return false;
        }

        [ScalarFunction]
        private static int ASCII(string string_exp = "", [DataRow] object dataRow = null)
        {
            if (String.IsNullOrEmpty(string_exp))
            {
                return (int)' ';
            }

            object value = GetColumnValue(dataRow, string_exp);
            if (value != null)
            {
                return (int)value.ToString().First();
            }

            return (int)string_exp.First();
        }

        [ScalarFunction]
        private static int BIT_LENGTH(string string_exp = "", [DataRow] object dataRow = null)
        {
            if (String.IsNullOrEmpty(string_exp))
            {
                return 0;
            }

            object value = GetColumnValue(dataRow, string_exp);
            if (value != null)
            {
                return value.ToString().Length;
            }
            return (int)string_exp.Length;
        }

        [ScalarFunction]
        private static char CHAR(int code = 0, [DataRow] object dataRow = null)
        {
            return (char)code;
        }

        [ScalarFunction]
        private static int CHAR_LENGTH(string string_exp = "", [DataRow] object dataRow = null)
        {
            object value = GetColumnValue(dataRow, string_exp);
            if (value != null)
            {
                return value.ToString().Count();
            }
            return string_exp.Count();
        }

        [ScalarFunction]
        private static int CHARACTER_LENGTH(string string_exp = "", [DataRow] object dataRow = null)
        {
            return CHAR_LENGTH(string_exp, dataRow);
        }

        [ScalarFunction]
        public static string CONCAT(string string_exp1 = "", string string_exp2 = "", [DataRow] object dataRow = null)
        {
            string concatList = string_exp1 ?? "";
            string ce = string_exp2 ?? "";

            object value = GetColumnValue(dataRow, concatList);
            if (value != null)
            {
                concatList = value.ToString();
            }
            value = GetColumnValue(dataRow, ce);
            if (value != null)
            {
                ce = value.ToString();
            }

            return concatList + ce;
        }

        [ScalarFunction]
        private static int DIFFERENCE(string string_exp1 = "", string string_exp2 = "", [DataRow] object dataRow = null)
        {
            int den = 0;
            string sound1 = SOUNDEX(string_exp1, dataRow).ToString();
            string sound2 = SOUNDEX(string_exp2, dataRow).ToString();
            if (sound1 == sound2)
            {
                den = 4;
            }
            else
            {
                string compare3 = sound1.Substring(1, 3);
                string compare2 = sound1.Substring(2, 2);
                string compare1 = sound1.Substring(1, 2);
                string compare1_1 = sound1.Substring(1, 1);
                string compare1_2 = sound1.Substring(2, 1);
                string compare1_3 = sound1.Substring(3, 1);

                if (sound2.IndexOf(compare3) > -1)
                {
                    den = 3;
                }
                else if (sound2.IndexOf(compare2) > -1)
                {
                    den = 2;
                }
                else if (sound2.IndexOf(compare1) > -1)
                {
                    den = 2;
                }
                else
                {
                    if (sound2.IndexOf(compare1_1) > -1) den += 1;
                    if (sound2.IndexOf(compare1_2) > -1) den += 1;
                    if (sound2.IndexOf(compare1_3) > -1) den += 1;
                }

                if (sound1.Substring(0, 1) == sound2.Substring(0, 1)) den += 1;
            }
            // A score of 0 is raised to 1, so 1 is the lowest result.
            if (den == 0) den = 1;
            return den;
        }

        [ScalarFunction]
        private static string INSERT(string string_exp1 = "", int start = 0, int length = 0, string string_exp2 = "", [DataRow] object dataRow = null)
        {
            string st = string_exp1 ?? "";
            string si = string_exp2 ?? "";

            object value = GetColumnValue(dataRow, st);
            if (value != null)
            {
                st = value.ToString();
            }
            value = GetColumnValue(dataRow, si);
            if (value != null)
            {
                si = value.ToString();
            }

            st = st.Remove(start, length);
            return st.Insert(start, si);
        }

        [ScalarFunction]
        private static string LCASE(string string_exp = "", [DataRow] object dataRow = null)
        {
            if (String.IsNullOrEmpty(string_exp))
            {
                return "";
            }

            object value = GetColumnValue(dataRow, string_exp);
            if (value != null)
            {
                return value.ToString().ToLower();
            }
            return string_exp.ToLower();
        }

        [ScalarFunction]
        private static string LEFT(string string_exp = "", int count = 0, [DataRow] object dataRow = null)
        {
            if (String.IsNullOrEmpty(string_exp))
            {
                return "";
            }

            object value = GetColumnValue(dataRow, string_exp);
            if (value != null)
            {
                return value.ToString().Substring(0, Math.Min(count, value.ToString().Length));
            }
            return string_exp.Substring(0, Math.Min(count, string_exp.Length));
        }

        [ScalarFunction]
        private static int LENGTH(string string_exp = "", [DataRow] object dataRow = null)
        {
            if (String.IsNullOrEmpty(string_exp))
            {
                return 0;
            }

            object value = GetColumnValue(dataRow, string_exp);
            if (value != null)
            {
                return value.ToString().Trim().Count();
            }
            return string_exp.ToString().Trim().Count();
        }

        [ScalarFunction]
        private static int LOCATE(string string_exp1 = "", string string_exp2 = "", int start = 0, [DataRow] object dataRow = null)
        {
            string charExp = string_exp1 ?? "";
            string charSet = string_exp2 ?? "";

            object value = GetColumnValue(dataRow, charExp);
            if (value != null)
            {
                charExp = value.ToString();
            }
            value = GetColumnValue(dataRow, charSet);
            if (value != null)
            {
                charSet = value.ToString();
            }

            return charSet.IndexOf(charExp, start);
        }

        [ScalarFunction]
        private static string LTRIM(string string_exp = "", [DataRow] object dataRow = null)
        {
            string st = string_exp ?? "";
            object value = GetColumnValue(dataRow, st);
            if (value != null)
            {
                st = value.ToString();
            }

            return st.TrimStart();
        }

        [ScalarFunction]
        private static int OCTET_LENGTH(string string_exp = "", [DataRow] object dataRow = null)
        {
            string st = string_exp ?? "";
            object value = GetColumnValue(dataRow, st);
            if (value != null)
            {
                st = value.ToString();
            }

            return Encoding.Default.GetByteCount(st);
        }

        [ScalarFunction]
        private static int POSITION(string string_exp1 = "", string string_exp2 = "", [DataRow] object dataRow = null)
        {
            return LOCATE(string_exp1, string_exp2, 0, dataRow);
        }

        [ScalarFunction]
        private static string REPEAT(string string_exp = "", int count = 0, [DataRow] object dataRow = null)
        {
            string st = string_exp ?? "";
            object value = GetColumnValue(dataRow, st);
            if (value != null)
            {
                st = value.ToString();
            }

            StringBuilder sb = new StringBuilder();
            for (int c = 0; c < count; c++)
            {
                sb.Append(st);
            }

            return sb.ToString();
        }

        [ScalarFunction]
        private static string REPLACE(string string_exp1 = "", string string_exp2 = "", string string_exp3 = "", [DataRow] object dataRow = null)
        {
            string st = string_exp1 ?? "";
            string si = string_exp2 ?? "";
            string repl = string_exp3 ?? "";

            object value = GetColumnValue(dataRow, st);
            if (value != null)
            {
                st = value.ToString();
            }
            value = GetColumnValue(dataRow, si);
            if (value != null)
            {
                si = value.ToString();
            }
            value = GetColumnValue(dataRow, repl);
            if (value != null)
            {
                repl = value.ToString();
            }

            return st.Replace(si, repl);
        }

        [ScalarFunction]
        public static string RIGHT(string string_exp = "", int count = 0, [DataRow] object dataRow = null)
        {
            string st = string_exp ?? "";
            object value = GetColumnValue(dataRow, st);
            if (value != null)
            {
                st = value.ToString();
            }
            return st.Substring(st.Length - Math.Min(count, st.Length));
        }

        [ScalarFunction]
        private static string RTRIM(string string_exp = "", [DataRow] object dataRow = null)
        {
            string st = string_exp ?? "";
            object value = GetColumnValue(dataRow, st);
            if (value != null)
            {
                st = value.ToString();
            }

            return st.TrimEnd(new char[] { });
        }

        [ScalarFunction]
        private static string SOUNDEX(string string_exp = "", [DataRow] object dataRow = null)
        {
            string st = string_exp ?? "";
            object value = GetColumnValue(dataRow, st);
            if (value != null)
            {
                st = value.ToString();
            }

            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrEmpty(st))
            {
                string lastKey = "";
                string key = "";
                string currentChar = "";
                sb.Append(st.Substring(0, 1));
                for (int j = 1; j < st.Length; j++)
                {
                    currentChar = st.Substring(j, 1).ToLower();
                    key = "";
                    if ("bfpv".IndexOf(currentChar) > -1) key = "1";
                    else if ("cgjkqsxz".IndexOf(currentChar) > -1) key = "2";
                    else if ("dt".IndexOf(currentChar) > -1) key = "3";
                    else if (currentChar == "l") key = "4";
                    else if ("mn".IndexOf(currentChar) > -1) key = "5";
                    else if (currentChar == "r") key = "6";

                    if (key != lastKey)
                    {
                        sb.Append(key);
                    }
                    if (sb.Length == 4) break;
                    if (key != "") lastKey = key;
                }
            }
            // Short codes are padded with zeros to four characters: "Lee" gives "L000", and empty
            // input gives "0000".
            if (sb.Length < 4) sb.Append(new string('0', 4 - sb.Length));
            return sb.ToString().ToUpper();
        }

        [ScalarFunction]
        private static string SPACE(int count = 0, [DataRow] object dataRow = null)
        {
            StringBuilder sb = new StringBuilder();
            for (int c = 0; c < count; c++)
            {
                sb.Append(" ");
            }
            return sb.ToString();
        }

        [ScalarFunction]
        private static string SUBSTRING(string string_exp = "", int start = 0, int length = 0, [DataRow] object dataRow = null)
        {
            string st = string_exp ?? "";
            object value = GetColumnValue(dataRow, st);
            if (value != null)
            {
                st = value.ToString();
            }
            if (length > st.Length)
            {
                return st;
            }
            return st.Substring(start, length);
        }

        [ScalarFunction]
        private static string UCASE(string string_exp = "", [DataRow] object dataRow = null)
        {
            string st = string_exp ?? "";
            object value = GetColumnValue(dataRow, st);
            if (value != null)
            {
                st = value.ToString();
            }
            return st.ToUpper();
        }

        [ScalarFunction]
        private static decimal ABS(string numeric_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, numeric_exp);
            DataTable dataTable = new DataTable();
            return Math.Abs(Decimal.Parse(dataTable.Compute(formula, "").ToString()));
        }

        [ScalarFunction]
        private static double ACOS(string float_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, float_exp);
            DataTable dataTable = new DataTable();
            return Math.Acos(double.Parse(dataTable.Compute(formula, "").ToString()));
        }

        [ScalarFunction]
        private static double ASIN(string float_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, float_exp);
            DataTable dataTable = new DataTable();
            return Math.Asin(double.Parse(dataTable.Compute(formula, "").ToString()));
        }

        [ScalarFunction]
        private static double ATAN(string float_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, float_exp);
            DataTable dataTable = new DataTable();
            return Math.Atan(double.Parse(dataTable.Compute(formula, "").ToString()));
        }

        [ScalarFunction]
        private static double ATAN2(string float_exp1 = "", string float_exp2 = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, float_exp1);
            string formula2 = ReplaceColumnNamesWithValues(dataRow, float_exp2);

            DataTable dataTable = new DataTable();
            object v1 = dataTable.Compute(formula, "");
            object v2 = dataTable.Compute(formula2, "");

            return Math.Atan2(double.Parse(v1.ToString()), double.Parse(v2.ToString()));
        }

        [ScalarFunction]
        private static decimal CEILING(string numeric_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, numeric_exp);
            DataTable dataTable = new DataTable();
            return Math.Ceiling(Decimal.Parse(dataTable.Compute(formula, "").ToString()));
        }

        [ScalarFunction]
        private static double COS(string float_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, float_exp);
            DataTable dataTable = new DataTable();
            return Math.Cos(double.Parse(dataTable.Compute(formula, "").ToString()));
        }

        [ScalarFunction]
        private static decimal DEGREES(string numeric_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, numeric_exp);
            DataTable dataTable = new DataTable();
            return Convert.ToDecimal(double.Parse(dataTable.Compute(formula, "").ToString()) * (180.0 / Math.PI));
        }

        [ScalarFunction]
        private static double EXP(string float_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, float_exp);
            DataTable dataTable = new DataTable();
            return Math.Exp(double.Parse(dataTable.Compute(formula, "").ToString()));
        }

        [ScalarFunction]
        private static decimal FLOOR(string numeric_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, numeric_exp);
            DataTable dataTable = new DataTable();
            return Math.Floor(Decimal.Parse(dataTable.Compute(formula, "").ToString()));
        }

        [ScalarFunction]
        private static double LOG(string float_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, float_exp);
            DataTable dataTable = new DataTable();
            return Math.Log(double.Parse(dataTable.Compute(formula, "").ToString()));
        }

        [ScalarFunction]
        private static double LOG10(string float_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, float_exp);
            DataTable dataTable = new DataTable();
            return Math.Log10(double.Parse(dataTable.Compute(formula, "").ToString()));
        }

        [ScalarFunction]
        private static decimal MOD(string integer_exp1 = "", string integer_exp2 = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, integer_exp1);
            string formula2 = ReplaceColumnNamesWithValues(dataRow, integer_exp2);

            DataTable dataTable = new DataTable();
            object v1 = dataTable.Compute(formula, "");
            object v2 = dataTable.Compute(formula2, "");

            return Decimal.Parse(v1.ToString()) % Decimal.Parse(v2.ToString());
        }

        [ScalarFunction]
        private static double PI()
        {
            return Math.PI;
        }

        [ScalarFunction]
        private static double POWER(string numeric_exp = "", string integer_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, numeric_exp);
            string formula2 = ReplaceColumnNamesWithValues(dataRow, integer_exp);

            DataTable dataTable = new DataTable();
            object v1 = dataTable.Compute(formula, "");
            object v2 = dataTable.Compute(formula2, "");

            return Math.Pow(double.Parse(v1.ToString()), double.Parse(v2.ToString()));
        }

        [ScalarFunction]
        private static decimal RADIANS(string numeric_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, numeric_exp);
            DataTable dataTable = new DataTable();
            return Convert.ToDecimal(double.Parse(dataTable.Compute(formula, "").ToString()) * (Math.PI / 180.0));
        }

        [ScalarFunction]
        private static int RAND(string integer_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, integer_exp);
            DataTable dataTable = new DataTable();
            Random r = new Random(int.Parse(dataTable.Compute(formula, "").ToString()));
            return r.Next();
        }

        [ScalarFunction]
        public static decimal ROUND(string numeric_exp = "", string integer_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, numeric_exp);
            string formula2 = ReplaceColumnNamesWithValues(dataRow, integer_exp);

            DataTable dataTable = new DataTable();
            object v1 = dataTable.Compute(formula, "");
            object v2 = dataTable.Compute(formula2, "");

            return Math.Round(decimal.Parse(v1.ToString()), int.Parse(v2.ToString()));
        }

        [ScalarFunction]
        public static int SIGN(string numeric_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, numeric_exp);
            DataTable dataTable = new DataTable();
            return Math.Sign(Decimal.Parse(dataTable.Compute(formula, "").ToString()));
        }

        [ScalarFunction]
        public static double SIN(string float_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, float_exp);
            DataTable dataTable = new DataTable();
            return Math.Sin(double.Parse(dataTable.Compute(formula, "").ToString()));
        }

        [ScalarFunction]
        public static double SQRT(string float_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, float_exp);
            DataTable dataTable = new DataTable();
            return Math.Sqrt(double.Parse(dataTable.Compute(formula, "").ToString()));
        }

        [ScalarFunction]
        public static double TAN(string float_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, float_exp);
            DataTable dataTable = new DataTable();
            return Math.Tan(double.Parse(dataTable.Compute(formula, "").ToString()));
        }

        [ScalarFunction]
        public static decimal TRUNCATE(string numeric_exp = "", string integer_exp = "", [DataRow] object dataRow = null)
        {
            string formula = ReplaceColumnNamesWithValues(dataRow, numeric_exp);
            string formula2 = ReplaceColumnNamesWithValues(dataRow, integer_exp);
            DataTable dt = new DataTable();
            object value = dt.Compute(formula, "");
            object count = dt.Compute(formula2, "");

            // 3.789 with 2 gives whole 3 and fraction 0.789; 0.789 × 100 is 78.9, truncated to 78
            // and divided by 100 is 0.78, so the result is 3.78. -3.789 gives -3.78 the same way.
            decimal whole = Math.Truncate(Convert.ToDecimal(value));
            decimal nominator = Convert.ToDecimal(value) - whole;
            decimal denominator = Convert.ToDecimal(Math.Pow(10, double.Parse(count.ToString())));
            decimal decimals = Math.Truncate(nominator * denominator) / denominator;
            return whole + decimals;
        }

        [ScalarFunction]
        private static string CURRENT_DATE()
        {
            return DateTime.Now.ToShortDateString();
        }

        [ScalarFunction]
        private static string CURRENT_TIME(int time_precision = 0, [DataRow] object dataRow = null)
        {
            return DateTime.Now.ToShortTimeString();
        }

        [ScalarFunction]
        private static string CURRENT_TIMESTAMP(int timestamp_precision = 0, [DataRow] object dataRow = null)
        {
            return DateTime.Now.ToString();
        }

        [ScalarFunction]
        private static string CURDATE()
        {
            return CURRENT_DATE();
        }

        [ScalarFunction]
        private static string CURTIME()
        {
            return CURRENT_TIME(0);
        }

        [ScalarFunction]
        public static string DAYNAME(string date_exp = "", [DataRow] object dataRow = null)
        {
            object value = GetColumnValue(dataRow, date_exp);
            if (value != null)
            {
                date_exp = value.ToString();
            }

            DateTime d;
            if (!DateTime.TryParse(date_exp, out d))
            {
                throw new Exception("Unable to convert value [" + date_exp + "] to a valid date");
            }
            return d.DayOfWeek.ToString();
        }

        [ScalarFunction]
        public static int DAYOFMONTH(string date_exp = "", [DataRow] object dataRow = null)
        {
            object value = GetColumnValue(dataRow, date_exp);
            if (value != null)
            {
                date_exp = value.ToString();
            }

            DateTime d;
            if (!DateTime.TryParse(date_exp, out d))
            {
                throw new Exception("Unable to convert value [" + date_exp + "] to a valid date");
            }
            return d.Day;
        }

        [ScalarFunction]
        public static int DAYOFWEEK(string date_exp = "", [DataRow] object dataRow = null)
        {
            object value = GetColumnValue(dataRow, date_exp);
            if (value != null)
            {
                date_exp = value.ToString();
            }

            DateTime d;
            if (!DateTime.TryParse(date_exp, out d))
            {
                throw new Exception("Unable to convert value [" + date_exp + "] to a valid date");
            }
            return (int)d.DayOfWeek;
        }

        [ScalarFunction]
        public static int DAYOFYEAR(string date_exp = "", [DataRow] object dataRow = null)
        {
            object value = GetColumnValue(dataRow, date_exp);
            if (value != null)
            {
                date_exp = value.ToString();
            }

            DateTime d;
            if (!DateTime.TryParse(date_exp, out d))
            {
                throw new Exception("Unable to convert value [" + date_exp + "] to a valid date");
            }
            return d.DayOfYear;
        }

        [ScalarFunction]
        public static int EXTRACT(string extract_field = "", string extract_source = "", [DataRow] object dataRow = null)
        {
            if (String.IsNullOrEmpty(extract_field))
            {
                return -1;
            }

            int extractIndex = extract_field.ToLower().IndexOf(" from ");
            if (extractIndex != -1)
            {
                string field = extract_field.Substring(0, extractIndex).Trim();
                string source = extract_field.Substring(extractIndex + " from ".Length).Trim();
                extract_field = field;
                extract_source = source;
            }

            if (String.IsNullOrEmpty(extract_source))
            {
                return -1;
            }

            object value = GetColumnValue(dataRow, extract_source);
            if (value != null)
            {
                extract_source = value.ToString();
            }

            DateTime d;
            if (!DateTime.TryParse(extract_source, out d))
            {
                throw new Exception("Unable to convert value [" + extract_source + "] to a valid date");
            }

            switch (extract_field.ToLower())
            {
                case "year": return d.Year;
                case "month": return d.Month;
                case "day": return d.Day;
                case "hour": return d.Hour;
                case "minute": return d.Minute;
                case "second": return d.Second;
                default: return -1;
            }
        }

        [ScalarFunction]
        public static int HOUR(string time_exp = "", [DataRow] object dataRow = null)
        {
            object value = GetColumnValue(dataRow, time_exp);
            if (value != null)
            {
                time_exp = value.ToString();
            }

            TimeSpan d;
            if (!TimeSpan.TryParse(time_exp, out d))
            {
                throw new Exception("Unable to convert value [" + time_exp + "] to a valid time");
            }
            return d.Hours;
        }

        [ScalarFunction]
        public static int MINUTE(string time_exp = "", [DataRow] object dataRow = null)
        {
            object value = GetColumnValue(dataRow, time_exp);
            if (value != null)
            {
                time_exp = value.ToString();
            }

            TimeSpan d;
            if (!TimeSpan.TryParse(time_exp, out d))
            {
                throw new Exception("Unable to convert value [" + time_exp + "] to a valid time");
            }
            return d.Minutes;
        }

        [ScalarFunction]
        public static int MONTH(string date_exp = "", [DataRow] object dataRow = null)
        {
            object value = GetColumnValue(dataRow, date_exp);
            if (value != null)
            {
                date_exp = value.ToString();
            }

            DateTime d;
            if (!DateTime.TryParse(date_exp, out d))
            {
                throw new Exception("Unable to convert value [" + date_exp + "] to a valid date");
            }
            return d.Month;
        }

        [ScalarFunction]
        public static string MONTHNAME(string date_exp = "", [DataRow] object dataRow = null)
        {
            object value = GetColumnValue(dataRow, date_exp);
            if (value != null)
            {
                date_exp = value.ToString();
            }

            DateTime d;
            if (!DateTime.TryParse(date_exp, out d))
            {
                throw new Exception("Unable to convert value [" + date_exp + "] to a valid date");
            }
            return d.ToString("MMM", CultureInfo.InvariantCulture);
        }

        [ScalarFunction]
        public static string NOW()
        {
            return CURRENT_TIMESTAMP(0);
        }

        [ScalarFunction]
        public static int QUARTER(string date_exp = "", [DataRow] object dataRow = null)
        {
            object value = GetColumnValue(dataRow, date_exp);
            if (value != null)
            {
                date_exp = value.ToString();
            }

            DateTime d;
            if (!DateTime.TryParse(date_exp, out d))
            {
                throw new Exception("Unable to convert value [" + date_exp + "] to a valid date");
            }

            if (d.Month <= 3)
            {
                return 1;
            }
            else if (d.Month <= 6)
            {
                return 2;
            }
            else if (d.Month <= 9)
            {
                return 3;
            }

            return 4;
        }

        [ScalarFunction]
        public static int SECOND(string time_exp = "", [DataRow] object dataRow = null)
        {
            object value = GetColumnValue(dataRow, time_exp);
            if (value != null)
            {
                time_exp = value.ToString();
            }

            TimeSpan d;
            if (!TimeSpan.TryParse(time_exp, out d))
            {
                throw new Exception("Unable to convert value [" + time_exp + "] to a valid time");
            }
            return d.Seconds;
        }

        [ScalarFunction]
        public static double TIMESTAMPDIFF(string interval = "", string timestamp_exp1 = "", string timestamp_exp2 = "", [DataRow] object dataRow = null)
        {
            object value = GetColumnValue(dataRow, timestamp_exp1);
            if (value != null)
            {
                timestamp_exp1 = value.ToString();
            }
            value = GetColumnValue(dataRow, timestamp_exp2);
            if (value != null)
            {
                timestamp_exp2 = value.ToString();
            }

            TimeSpan t1, t2;
            DateTime d1, d2;
            if (!TimeSpan.TryParse(timestamp_exp1, out t1))
            {
                if (!DateTime.TryParse(timestamp_exp1, out d1))
                {
                    throw new Exception("Unable to convert value [" + timestamp_exp1 + "] to a valid time");
                }
                // A DateTime becomes a TimeSpan of its ticks since the start of year 1, so two
                // dates subtract to their real difference.
                t1 = new TimeSpan(d1.Ticks);
            }
            if (!TimeSpan.TryParse(timestamp_exp2, out t2))
            {
                if (!DateTime.TryParse(timestamp_exp2, out d2))
                {
                    throw new Exception("Unable to convert value [" + timestamp_exp2 + "] to a valid time");
                }
                t2 = new TimeSpan(d2.Ticks);
            }

            TimeSpan diff = t2.Subtract(t1);
            switch (interval.ToLower())
            {
                case "sql_tsi_frac_second": return diff.TotalSeconds;
                // SQL_TSI_SECOND returns the whole seconds of the difference; the other intervals
                // return totals with their fractions.
                case "sql_tsi_second": return Math.Truncate(diff.TotalSeconds);
                case "sql_tsi_minute": return diff.TotalMinutes;
                case "sql_tsi_hour": return diff.TotalHours;
                case "sql_tsi_day": return diff.TotalDays;
                case "sql_tsi_week": return diff.TotalDays / 7;
                case "sql_tsi_month": return diff.TotalDays / 31;
                case "sql_tsi_quarter": return diff.TotalDays / 90;
                case "sql_tsi_year": return diff.TotalDays / 365;
                default: return 0;
            }
        }

        [ScalarFunction]
        public static string TIMESTAMPADD(string interval, int count, string timestamp_exp, [DataRow] object dataRow = null)
        {
            object value = GetColumnValue(dataRow, timestamp_exp);
            if (value != null)
            {
                timestamp_exp = value.ToString();
            }

            DateTime t;
            if (!DateTime.TryParse(timestamp_exp, out t))
            {
                throw new Exception("Unable to convert value [" + timestamp_exp + "] to a valid timestamp");
            }

            TimeSpan toAdd = new TimeSpan();
            switch (interval.ToLower())
            {
                case "sql_tsi_frac_second": toAdd = TimeSpan.FromMilliseconds(count); break;
                case "sql_tsi_second": toAdd = TimeSpan.FromSeconds(count); break;
                case "sql_tsi_minute": toAdd = TimeSpan.FromMinutes(count); break;
                case "sql_tsi_hour": toAdd = TimeSpan.FromHours(count); break;
                case "sql_tsi_day": toAdd = TimeSpan.FromDays(count); break;
                case "sql_tsi_week": toAdd = TimeSpan.FromDays(count * 7); break;
                case "sql_tsi_month": toAdd = TimeSpan.FromDays(count * 31); break;
                case "sql_tsi_quarter": toAdd = TimeSpan.FromDays(count * 90); break;
                case "sql_tsi_year": toAdd = TimeSpan.FromDays(count * 365); break;
            }

            t = t.Add(toAdd);
            return t.ToString();
        }

        [ScalarFunction]
        public static int WEEK(string date_exp = "", [DataRow] object dataRow = null)
        {
            object value = GetColumnValue(dataRow, date_exp);
            if (value != null)
            {
                date_exp = value.ToString();
            }

            DateTime d;
            if (!DateTime.TryParse(date_exp, out d))
            {
                throw new Exception("Unable to convert value [" + date_exp + "] to a valid time");
            }

            DateTimeFormatInfo fi = DateTimeFormatInfo.CurrentInfo;
            return fi.Calendar.GetWeekOfYear(d, fi.CalendarWeekRule, fi.FirstDayOfWeek);
        }

        [ScalarFunction]
        public static int YEAR(string date_exp = "", [DataRow] object dataRow = null)
        {
            object value = GetColumnValue(dataRow, date_exp);
            if (value != null)
            {
                date_exp = value.ToString();
            }

            DateTime d;
            if (!DateTime.TryParse(date_exp, out d))
            {
                throw new Exception("Unable to convert value [" + date_exp + "] to a valid time");
            }
            return d.Year;
        }

        [ScalarFunction]
        public static string DATABASE(ESWeb esWeb)
        {
            return esWeb.TM1ServerName().Results;
        }

        [ScalarFunction]
        public static string IFNULL(string exp = "", string value = "", [DataRow] object dataRow = null)
        {
            bool propertyFound = false;
            object val = GetColumnValue(dataRow, exp, null, "", "", ref propertyFound);
            if (val != null)
            {
                return val.ToString();
            }
            else
            {
                // Lowest case, an expression will return an empty string, a column will return the same column name
                if (!String.IsNullOrEmpty(exp) && !propertyFound)
                {
                    return exp;
                }

                val = GetColumnValue(dataRow, value);
                if (val != null)
                {
                    return val.ToString();
                }
                return value;
            }
        }

        [ScalarFunction]
        public static string USER(ESWeb esWeb)
        {
            return esWeb.TM1UserName().Results;
        }

        private static object GetTypeAndConvert(string data_type, string value_exp, bool getTypeOnly, ref string type)
        {
            object result = null;
            // Shared by the date and interval cases. It parses with the invariant culture, unlike
            // the current-culture parsing elsewhere in this class, and a failure names the
            // requested type.
            Func<string, DateTime> tryParseDate = (x) =>
            {
                DateTime parsedDate;
                if (!DateTime.TryParse(x, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate))
                {
                    throw new Exception("Unable to convert value [" + x + "] to " + data_type);
                }

                return parsedDate;
            };

            switch (data_type.ToLower())
            {
                case "sql_bigint":
                    type = "Numeric";
                    if (!getTypeOnly)
                    {
                        double bigInt;
                        // Parsed as a double first, so "12.7" is accepted and Convert.ToInt64
                        // rounds it to 13; values beyond the long range throw.
                        if (!Double.TryParse(value_exp, out bigInt))
                        {
                            throw new Exception("Unable to convert value [" + value_exp + "] to SQL_BIGINT");
                        }

                        try
                        {
                            result = Convert.ToInt64(bigInt);
                        }
                        catch (Exception)
                        {
                            throw new Exception("Unable to convert value [" + value_exp + "] to SQL_BIGINT");
                        }
                    }
                    break;
                case "sql_binary":
                case "sql_varbinary":
                case "sql_longvarbinary":
                    type = "Numeric";
                    if (!getTypeOnly)
                    {
                        // Returns the bytes of the text under Encoding.Default, while the reported
                        // type is Numeric.
                        result = Encoding.Default.GetBytes(value_exp);
                    }
                    break;
                case "sql_bit":
                    type = "Numeric";
                    if (!getTypeOnly)
                    {
                        // Convert.ToBoolean on a string accepts only "True" or "False" in any
                        // letter case, so "1" throws.
                        result = Convert.ToBoolean(value_exp);
                    }
                    break;
                case "sql_longvarchar":
                case "sql_varchar":
                case "sql_long_varchar":
                case "sql_wchar":
                case "sql_wlongvarchar":
                case "sql_wvarchar":
                case "sql_char":
                    type = "String";
                    if (!getTypeOnly)
                    {
                        result = value_exp;
                    }
                    break;
                case "sql_decimal":
                case "sql_numeric":
                    type = "Numeric";
                    if (!getTypeOnly)
                    {
                        result = Convert.ToDecimal(value_exp);
                    }
                    break;
                case "sql_double":
                    type = "Numeric";
                    if (!getTypeOnly)
                    {
                        result = Convert.ToDouble(value_exp);
                    }
                    break;
                case "sql_guid":
                    type = "Numeric";
                    if (!getTypeOnly)
                    {
                        result = Guid.Parse(value_exp);
                    }
                    break;
                case "sql_integer":
                    type = "Numeric";
                    if (!getTypeOnly)
                    {
                        result = Convert.ToInt32(value_exp);
                    }
                    break;
                case "sql_real":
                    type = "Numeric";
                    if (!getTypeOnly)
                    {
                        result = float.Parse(value_exp);
                    }
                    break;
                case "sql_smallint":
                    type = "Numeric";
                    if (!getTypeOnly)
                    {
                        result = Convert.ToInt16(value_exp);
                    }
                    break;
                case "sql_tinyint":
                    type = "Numeric";
                    if (!getTypeOnly)
                    {
                        // Convert.ToByte accepts 0 to 255 and throws OverflowException outside
                        // that range.
                        result = Convert.ToByte(value_exp);
                    }
                    break;
                case "sql_time":
                case "sql_timestamp":
                case "sql_type_timestamp":
                case "sql_type_times":
                    type = "Date";
                    if (!getTypeOnly)
                    {
                        result = tryParseDate(value_exp);
                    }
                    break;
                // Interval types read a date and keep one part of it: the month for
                // interval_month, and the year for both interval_year and interval_year_to_month.
                case "sql_interval_month":
                    type = "Numeric";
                    if (!getTypeOnly)
                    {
                        result = tryParseDate(value_exp).Month;
                    }
                    break;
                case "sql_interval_year":
                    type = "Numeric";
                    if (!getTypeOnly)
                    {
                        result = tryParseDate(value_exp).Year;
                    }
                    break;
                case "sql_interval_year_to_month":
                    type = "Numeric";
                    if (!getTypeOnly)
                    {
                        result = tryParseDate(value_exp).Year;
                    }
                    break;
                case "sql_date":
                    type = "Date";
                    if (!getTypeOnly)
                    {
                        result = tryParseDate(value_exp);
                    }
                    break;
                default:
                    if (!getTypeOnly)
                    {
                        throw new Exception("Invalid data type specified [" + data_type + "]");
                    }
                    break;
            }

            return result;
        }

        [ScalarFunction]
        public static object CONVERT(string value_exp = "", string data_type = "", [DataRow] object dataRow = null)
        {
            if (value_exp == null)
            {
                return null;
            }

            object value = GetColumnValue(dataRow, value_exp);
            if (value != null)
            {
                value_exp = value.ToString();
            }

            if (String.IsNullOrEmpty(data_type))
            {
                return value_exp;
            }

            string type = "";
            return GetTypeAndConvert(data_type, value_exp, false, ref type);
        }

        [ScalarFunction]
        public static object CAST(string value_exp = "", string data_type = "", [DataRow] object dataRow = null)
        {
            string inType = "";
            if (!String.IsNullOrEmpty(data_type))
            {
                inType = data_type;
            }
            else if (!String.IsNullOrEmpty(value_exp))
            {
                string cleanValExp = "";
                bool isAlias = false;
                inType = ColumnDisplayNameGet(value_exp, ref cleanValExp, ref isAlias);
                if (isAlias && !String.IsNullOrEmpty(cleanValExp) && !String.IsNullOrEmpty(inType))
                {
                    value_exp = cleanValExp;
                }
            }

            return CONVERT(value_exp, inType, dataRow);
        }
    }
}
