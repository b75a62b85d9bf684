/*
 * Answers a SQL SELECT over a published view by building the result in memory and writing it as
 * JSON. ESViewBySql supplies SqlResults with this instance's view reader and a pattern-to-members
 * lookup, and WriteSqlResponse turns the result, or any exception, into the response. SqlResults
 * parses the statement, narrows the view's dimension members from simple AND-joined conditions,
 * then reads the view or falls back to the published rows. It turns each row into a
 * case-insensitive dictionary, filters the rows, picks the columns, sorts, removes duplicates and
 * applies the limit, in that order. Lookup and ValueComparer are shared by the filtering, sorting
 * and projection steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ESObjects;
using EvviTix.ES.Managed;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parser;
using RenneNia;

namespace EvviTix.ES
{
    public partial class TM1ODataNet
    {
        /// <summary>
        /// Runs a SELECT over a published view and writes the answer to the stream as the JSON
        /// of an ESViewBySqlResponse: ErrorInfo, and Results with the columns and rows. The FROM
        /// clause names the view's web method. WHERE conditions on the view's dimensions select
        /// their members before the view is read; the others filter its rows. ORDER BY and
        /// LIMIT (or TOP) apply last.
        /// </summary>
        public void ESViewBySql(string sql, Stream outputStream, Func<string, ESPublishedView> getPublishedView, Func<ESPublishedView, List<ESDataColumnInfo>> getViewColumns,
            Func<ESPublishedView, ESRow, Hashtable> getMappedValues, Func<ESPublishedView, ESViewDefn> getViewDefn, RequestContextNet context)
        {
            // The LIKE lookup builds a TM1 set expression, doubling "]" in the dimension name and
            // '"' in the pattern and turning "%" into "*". For example, dimension Region with
            // pattern No% gives {TM1FILTERBYPATTERN(TM1SubsetAll([Region]), "No*")}. Passing false
            // leaves DISTINCT to the statement's own keyword.
            string error = WriteSqlResponse(outputStream, () => SqlResults(sql, getPublishedView, getViewColumns, getMappedValues, getViewDefn, (published, defn) => GetView(defn, null),
                (dim, pattern) => EvaluateSet("{TM1FILTERBYPATTERN(TM1SubsetAll([" + dim.Name.Replace("]", "]]") + "]), \"" + pattern.Replace("%", "*").Replace("\"", "\"\"") + "\")}").Select(m => (string)m["Name"]), false));
            // The response has already been written by this point, so a failure is only logged
            // here and is not rethrown.
            if (error != null)
                Log(LogLevel.Error, AppSection.SQL, "ESViewBySql [" + sql + "] failed: " + error);
        }

        /// <summary>
        /// Writes the JSON of an ESViewBySqlResponse to the stream: the Results that results
        /// gives, or its exception as the ErrorInfo. Returns the error's message, or null.
        /// </summary>
        public static string WriteSqlResponse(Stream outputStream, Func<JToken> results)
        {
            // Success stays true unless the results delegate throws.
            var response = new JObject { ["ErrorInfo"] = new JObject { ["Success"] = true } };
            string error = null;
            try
            {
                // The delegate runs inside the try, so parse, lookup and read errors all become
                // ErrorInfo instead of propagating. On failure the response has no Results key.
                response["Results"] = results();
            }
            catch (Exception e)
            {
                error = e.Message;
                // Method is always "ESViewBySql", whichever caller supplied the results.
                response["ErrorInfo"] = new JObject { ["Success"] = false, ["Message"] = e.Message, ["Method"] = "ESViewBySql" };
            }
            // The JSON is compact UTF-8 without a byte-order mark. The stream is flushed but left
            // open for the caller.
            byte[] bytes = new UTF8Encoding(false).GetBytes(response.ToString(Formatting.None));
            outputStream.Write(bytes, 0, bytes.Length);
            outputStream.Flush();
            return error;
        }

        /// <summary>
        /// The Results of a SELECT over the published view that its FROM clause names. readView
        /// reads the view by a definition in which the WHERE conditions on its dimensions have
        /// selected their members (membersLike gives those of a LIKE pattern; without it, LIKE
        /// filters the rows); when it gives no view, the published view's own rows (its Results)
        /// are filtered by every condition. DISTINCT, or distinct, keeps the first of equal rows.
        /// </summary>
        public static JObject SqlResults(string sql, Func<string, ESPublishedView> getPublishedView, Func<ESPublishedView, List<ESDataColumnInfo>> getViewColumns,
            Func<ESPublishedView, ESRow, Hashtable> getMappedValues, Func<ESPublishedView, ESViewDefn> getViewDefn, Func<ESPublishedView, ESViewDefn, ESView> readView,
            Func<ESDimensionDefn, string, IEnumerable<string>> membersLike, bool distinct)
        {
            string statement = ParserBase.CleanSql(sql);
            int index = 0, limit = 0;
            string withoutTop = "";
            // When the limit helper reports a clause, the statement is replaced by its text
            // without that clause and limit takes the helper's value.
            if (SqlParser.GetLimitClause(statement, "", ref index, ref limit, ref withoutTop) != "")
                statement = withoutTop;
            var parser = new SqlParser();
            parser.Parse(statement);
            if (!String.IsNullOrEmpty(parser.LimitClause))
                limit = int.Parse(parser.LimitClause.Split(' ', ',')[0], CultureInfo.InvariantCulture);
            // The select clause must start with "distinct" followed by whitespace, in any case.
            distinct |= Regex.IsMatch(parser.SelectClause, @"^distinct\s", RegexOptions.IgnoreCase);

            // Only the first word of FROM is used, so an alias is dropped: "[SalesByRegion] s"
            // gives SalesByRegion.
            string table = parser.GetTableName().Split(' ')[0].Trim('[', ']', '"');
            if (String.IsNullOrEmpty(table))
                throw new Exception("Sql 'From' clause is invalid");
            ESPublishedView published = getPublishedView(table) ?? throw new Exception("Published view [" + table + "] not found");
            // Without getViewDefn, the member changes below are made on Clone()'s result rather
            // than on the published view's ViewDefn object.
            ESViewDefn viewDefn = getViewDefn != null ? getViewDefn(published) : published.ViewDefn.Clone();

            List<WhereClauseParam> conditions = parser.WhereClauseParse();
            var selecting = new List<WhereClauseParam>();
            foreach (WhereClauseParam condition in conditions)
            {
                ESDimensionDefn dim = viewDefn.GetDimensionDefnByName(condition.Name);
                // A condition is applied through members only if it names a dimension of the view
                // and no condition in the list uses OR. Any OR leaves every condition to row
                // filtering, because narrowing members acts as an AND.
                if (dim == null || condition.ConditionalOperator == "OR" || conditions.Any(c => c.ConditionalOperator == "OR"))
                    continue;
                string value = Convert.ToString(condition.Value, CultureInfo.InvariantCulture);
                switch (condition.ComparisonOperator)
                {
                    case "=":
                        dim.Members = new ESDimensionMemberList(new[] { value });
                        break;
                    case "in":
                        // The value "('North', 'South')" gives the two members North and South.
                        dim.Members = new ESDimensionMemberList(value.Trim('(', ')').Split(',').Select(v => v.Trim().Trim('\'')));
                        break;
                    case "like":
                        if (membersLike == null)
                            continue;
                        dim.Members = new ESDimensionMemberList(membersLike(dim, value));
                        break;
                    default:
                        // Other operators, such as < or between, are left for row filtering.
                        continue;
                }
                // The narrowed dimension keeps only its new Members as a selection. The condition
                // is then recorded as already applied by the read.
                dim.MDX = "";
                dim.Subset = "";
                dim.Library = null;
                selecting.Add(condition);
            }

            ESView view = readView?.Invoke(published, viewDefn);
            // Conditions already used to read the view are not checked again. In the fallback
            // branch, every condition filters the stored rows, since those rows were not read with
            // the narrowed definition.
            if (view != null)
                conditions = conditions.Except(selecting).ToList();
            else
                view = published.Results?.Results as ESView ?? throw new Exception("Published view [" + table + "] has no rows");
            List<ESDataColumnInfo> viewColumns = getViewColumns != null ? getViewColumns(published) : null;
            var rows = new List<Dictionary<string, object>>();
            foreach (ESRow row in view.RowSet.Rows)
            {
                // Keys ignore case, so Region and REGION are one column.
                var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                Hashtable mapped = getMappedValues?.Invoke(published, row);
                if (mapped != null)
                    foreach (DictionaryEntry entry in mapped)
                        values[(string)entry.Key] = entry.Value;
                else
                {
                    // Without mapped values, the keys are the cleaned dimension and column names:
                    // dimensions map to member IDs and columns to cell values.
                    foreach (ESRowDimension dim in row.RowDimensions)
                        values[TextUtils.CleanName(dim.DimName)] = dim.ID;
                    foreach (ESColumn column in row.Columns)
                        values[TextUtils.CleanName(column.Name)] = column.Value;
                }
                // A title dimension is added only when the row lacks a value of that name, so row
                // values win.
                foreach (ESDimension title in view.TitleDimensions)
                    if (!values.ContainsKey(TextUtils.CleanName(title.DimName)))
                        values[TextUtils.CleanName(title.DimName)] = title.ID;
                // An empty condition list matches every row.
                if (Matches(values, conditions))
                    rows.Add(values);
            }

            // Column info, when given, is extended with the title dimensions. Otherwise the
            // columns are the keys of the matching rows, so with no rows a * selects nothing and
            // any named column throws.
            List<string> available = viewColumns != null && viewColumns.Count > 0
                ? viewColumns.Select(c => c.Name).Concat(view.TitleDimensions.Select(t => TextUtils.CleanName(t.DimName))).Distinct(StringComparer.OrdinalIgnoreCase).ToList()
                : rows.SelectMany(r => r.Keys).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var selected = new List<KeyValuePair<string, string>>();
            foreach (string item in parser.SelectClauseToColumnNames())
            {
                if (item == "*" || item == "")
                {
                    selected.AddRange(available.Select(c => new KeyValuePair<string, string>(c, c)));
                    continue;
                }
                // "Sales AS Total" and "Sales Total" both give source Sales and output name Total.
                // Without an alias, the output name is the item as written.
                Match alias = Regex.Match(item, @"^(.*?)\s+(?:as\s+)?([\w\[\]""]+)$", RegexOptions.IgnoreCase);
                string source = alias.Success ? alias.Groups[1].Value : item;
                string name = alias.Success ? alias.Groups[2].Value.Trim('[', ']', '"') : item;
                // The source is matched against the available columns by cleaned name, ignoring
                // case and surrounding brackets or quotes.
                string column = available.FirstOrDefault(c => String.Equals(TextUtils.CleanName(c), TextUtils.CleanName(source.Trim('[', ']', '"')), StringComparison.OrdinalIgnoreCase));
                if (column == null)
                    throw new Exception("Column [" + source + "] is not a column of published view [" + table + "]");
                selected.Add(new KeyValuePair<string, string>(column, name));
            }

            // The keys are sorted last-to-first with LINQ's stable sort, so the first key ends up
            // primary. "Region, Sales desc" sorts by Sales descending, then by Region, keeping the
            // Sales order within each region.
            foreach (string order in Enumerable.Reverse(String.IsNullOrEmpty(parser.OrderByClause) ? new string[0] : parser.OrderByClause.Split(',')))
            {
                string[] parts = order.Trim().Split(' ');
                string key = parts[0].Trim('[', ']', '"');
                bool desc = parts.Length > 1 && parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                Func<Dictionary<string, object>, object> value = r => Lookup(r, key);
                rows = (desc ? rows.OrderByDescending(value, ValueComparer.Instance) : rows.OrderBy(value, ValueComparer.Instance)).ToList();
            }
            if (distinct)
                rows = rows.GroupBy(r => String.Join("\u0001", selected.Select(c => Convert.ToString(Lookup(r, c.Key), CultureInfo.InvariantCulture)))).Select(g => g.First()).ToList();
            if (limit > 0)
                rows = rows.Take(limit).ToList();

            return new JObject
            {
                ["CubeName"] = viewDefn.CubeName,
                ["ViewName"] = viewDefn.GetMethodName(),
                ["Columns"] = new JArray(selected.Select(c =>
                {
                    // The type information comes from the source column, defaulting to String and
                    // Column. Name and DisplayName both carry the output name.
                    ESDataColumnInfo info = viewColumns?.FirstOrDefault(v => String.Equals(v.Name, c.Key, StringComparison.OrdinalIgnoreCase));
                    return new JObject { ["Name"] = c.Value, ["DisplayName"] = c.Value, ["DataType"] = info?.DataType ?? "String", ["ColumnType"] = info?.ColumnType ?? "Column" };
                })),
                ["Rows"] = new JArray(rows.Select(r => new JArray(selected.Select(c => new JObject { ["Value"] = JToken.FromObject(Lookup(r, c.Key) ?? "") }))))
            };
        }

        /// <summary>
        /// Tries the name as given, then its cleaned form, then scans for a key with the same
        /// cleaned name. It returns null when none matches.
        /// </summary>
        private static object Lookup(Dictionary<string, object> row, string column)
        {
            object value;
            if (row.TryGetValue(column, out value) || row.TryGetValue(TextUtils.CleanName(column), out value))
                return value;
            string key = row.Keys.FirstOrDefault(k => String.Equals(TextUtils.CleanName(k), TextUtils.CleanName(column), StringComparison.OrdinalIgnoreCase));
            return key == null ? null : row[key];
        }

        /// <summary>The WHERE conditions, applied left to right with their AND and OR.</summary>
        private static bool Matches(Dictionary<string, object> row, List<WhereClauseParam> conditions)
        {
            // There is no AND-over-OR precedence: "A OR B AND C" is evaluated as (A OR B) AND C.
            // The first condition's connective is ignored.
            bool result = true;
            for (int i = 0; i < conditions.Count; i++)
            {
                bool match = Matches(Lookup(row, conditions[i].Name), conditions[i]);
                result = i == 0 ? match : conditions[i].ConditionalOperator == "OR" ? result || match : result && match;
            }
            return result;
        }

        private static bool Matches(object value, WhereClauseParam condition)
        {
            // A null value or operand compares as "". Ordering uses ValueComparer, so "9" < "10"
            // when both sides are numbers.
            string operand = Convert.ToString(condition.Value, CultureInfo.InvariantCulture) ?? "";
            string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            Func<string, int> compare = o => ValueComparer.Instance.Compare(value, o);
            switch (condition.ComparisonOperator)
            {
                case "=": return compare(operand) == 0;
                case "<>": return compare(operand) != 0;
                case "<": return compare(operand) < 0;
                case ">": return compare(operand) > 0;
                case "<=": return compare(operand) <= 0;
                case ">=": return compare(operand) >= 0;
                case "like":
                case "notlike":
                    // "%" becomes ".*" and "_" becomes "." after escaping, matching the whole text
                    // without case: No% matches North.
                    bool like = Regex.IsMatch(text, "^" + Regex.Escape(operand).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase);
                    return condition.ComparisonOperator == "like" ? like : !like;
                case "in":
                case "notin":
                    // The operand "('A','B')" is split on commas, and each part is trimmed of
                    // spaces and quotes.
                    bool found = operand.Trim('(', ')').Split(',').Any(o => compare(o.Trim().Trim('\'')) == 0);
                    return condition.ComparisonOperator == "in" ? found : !found;
                case "between":
                case "notbetween":
                    // "10 and 20" gives inclusive bounds 10 and 20. Anything other than two bounds
                    // makes within false, so notbetween is then true.
                    string[] bounds = Regex.Split(operand, @"\s+and\s+", RegexOptions.IgnoreCase).Select(b => b.Trim().Trim('\'')).ToArray();
                    bool within = bounds.Length == 2 && compare(bounds[0]) >= 0 && compare(bounds[1]) <= 0;
                    return condition.ComparisonOperator == "between" ? within : !within;
                default:
                    // The exception is reported through WriteSqlResponse's ErrorInfo.
                    throw new Exception("Unsupported condition [" + condition.Name + " " + condition.ComparisonOperator + " " + operand + "]");
            }
        }

        /// <summary>Compares as numbers when both sides are numbers, else as text without case.</summary>
        private class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            /// <summary>
            /// Both sides go through invariant strings. If both parse as doubles, for example "9"
            /// and "10.5", they compare numerically; otherwise, as with "9" and "abc", they compare
            /// as ordinal text without case.
            /// </summary>
            public int Compare(object x, object y)
            {
                double a, b;
                string sx = Convert.ToString(x, CultureInfo.InvariantCulture) ?? "", sy = Convert.ToString(y, CultureInfo.InvariantCulture) ?? "";
                if (double.TryParse(sx, NumberStyles.Any, CultureInfo.InvariantCulture, out a) && double.TryParse(sy, NumberStyles.Any, CultureInfo.InvariantCulture, out b))
                    return a.CompareTo(b);
                return String.Compare(sx, sy, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
