/*
 * Parse cleans a SELECT statement, cuts it at its top-level clause keywords and stores each
 * clause's text, then reads the WHERE clause into conditions. SelectClauseToColumnNames,
 * GetTableName and WhereClauseParse work on those stored clauses, so before Parse they see only
 * empty text. Each Parse clears the previous results first, so one instance can parse one
 * statement after another. The static methods need no instance: they find the record-limit clause
 * of a query for a given database syntax, and list the function calls inside a column formula.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Parser
{
    /// <summary>
    /// Splits a SELECT statement into its clauses (each without its keyword) and reads the
    /// select list, the table, the WHERE conditions and the record limit.
    /// </summary>
    public class SqlParser : ParserBase
    {
        /// <summary>
        /// These are regex fragments that FindTopLevel matches at word starts outside quotes and
        /// parentheses, and \s+ allows any spacing inside GROUP BY and ORDER BY. A keyword inside a
        /// subquery is at depth above zero and does not mark a clause boundary.
        /// </summary>
        private static readonly string[] ClauseKeywords = { "select", "from", "where", @"group\s+by", "having", @"order\s+by", "limit" };

        public SqlParser()
        {
            Reset();
        }

        public string Sql { get; private set; }
        public string SelectClause { get; private set; }
        public string FromClause { get; private set; }
        public string WhereClause { get; private set; }
        public string GroupByClause { get; private set; }
        public string HavingClause { get; private set; }
        public string OrderByClause { get; private set; }
        public string LimitClause { get; private set; }

        /// <summary>
        /// The conditions of the WHERE clause as written, without their AND/OR.
        /// </summary>
        public List<string> WhereClauses { get; private set; }

        private void Reset()
        {
            Sql = SelectClause = FromClause = WhereClause = GroupByClause = HavingClause = OrderByClause = LimitClause = "";
            WhereClauses = new List<string>();
        }

        public override void Parse(string sql)
        {
            // Clears the last statement's clauses, so a clause missing from this statement reads
            // as "" rather than as the old text.
            Reset();
            Sql = CleanSql(sql);
            List<KeyValuePair<int, string>> keywords = FindTopLevel(Sql, ClauseKeywords);
            for (int i = 0; i < keywords.Count; i++)
            {
                // A clause runs from just after its keyword to the start of the next keyword. In
                // "SELECT a, b FROM t WHERE x = 1", FROM is found at 12, so SelectClause is
                // Sql[6..12) trimmed, which is "a, b".
                int start = keywords[i].Key + keywords[i].Value.Length;
                int end = i + 1 < keywords.Count ? keywords[i + 1].Key : Sql.Length;
                string text = Sql.Substring(start, end - start).Trim();
                // The keyword is lowercased with single inner spacing, so "Order  By" picks the
                // "order by" case. Text before the first keyword is dropped, and a keyword found
                // twice keeps only its last clause.
                switch (Regex.Replace(keywords[i].Value.ToLower(), @"\s+", " "))
                {
                    case "select": SelectClause = text; break;
                    case "from": FromClause = text; break;
                    case "where": WhereClause = text; break;
                    case "group by": GroupByClause = text; break;
                    case "having": HavingClause = text; break;
                    case "order by": OrderByClause = text; break;
                    case "limit": LimitClause = text; break;
                }
            }
            // Each condition is flattened to name, operator and value. Quotes around a single
            // literal are already stripped, so x = 'a' becomes "x = a", and the AND/OR links and
            // group parentheses are lost.
            WhereClauses = WhereClauseParse().Select(p => (p.Name + " " + p.ComparisonOperator + " " + p.Value).Trim()).ToList();
        }

        /// <summary>
        /// The columns and expressions of the select list, split at the commas that stand
        /// outside parentheses and quotes.
        /// </summary>
        public List<string> SelectClauseToColumnNames()
        {
            // A leading DISTINCT is removed before splitting, so "DISTINCT a, b" gives a and b.
            string select = Regex.Replace(SelectClause ?? "", @"^distinct\s+", "", RegexOptions.IgnoreCase);
            return SplitTopLevel(select, ',');
        }

        public string GetTableName()
        {
            string subquery = "";
            return GetTableName(ref subquery);
        }

        /// <summary>
        /// The table of the FROM clause with its alias, if any ("Sales s"). When the FROM
        /// clause is a subquery, subquery is its statement and the alias is returned.
        /// </summary>
        public string GetTableName(ref string subquery)
        {
            subquery = "";
            string from = (FromClause ?? "").Trim();
            // Parentheses are counted, ignoring quotes, to find the one that closes the first:
            // "(SELECT a FROM b) x" gives the subquery "SELECT a FROM b" and returns "x". With no
            // matching ')', the whole text falls through to the last line.
            if (from.StartsWith("("))
            {
                int depth = 0;
                for (int i = 0; i < from.Length; i++)
                {
                    if (from[i] == '(') depth++;
                    else if (from[i] == ')' && --depth == 0)
                    {
                        subquery = from.Substring(1, i - 1).Trim();
                        return from.Substring(i + 1).Trim();
                    }
                }
            }
            // Removes brackets only at the two ends of the text, so "[Sales]" gives "Sales".
            return from.Trim('[', ']');
        }

        /// <summary>
        /// The conditions of the WHERE clause, in order.
        /// </summary>
        public List<WhereClauseParam> WhereClauseParse()
        {
            var result = new List<WhereClauseParam>();
            string where = WhereClause ?? "";
            int i = 0;
            string conditional = "";
            while (i < where.Length)
            {
                while (i < where.Length && where[i] == ' ') i++;
                // Leading '(' characters that group conditions are skipped and counted, but one
                // that opens a subquery (followed by SELECT) stays part of the condition.
                int opened = 0;
                while (i < where.Length && where[i] == '(' && !StartsSubquery(where, i))
                {
                    opened++;
                    i++;
                    while (i < where.Length && where[i] == ' ') i++;
                }
                int end = FindConditionEnd(where, i, out string nextConditional);
                string condition = where.Substring(i, end - i).Trim();
                int closed = 0;
                // Strips ')' from the end while the condition closes more than it opens. A group's
                // closing parenthesis leaves the text, but a call such as a = f(x) keeps its own.
                while (condition.EndsWith(")") && Unbalanced(condition) < 0)
                {
                    condition = condition.Substring(0, condition.Length - 1).TrimEnd();
                    closed++;
                }
                WhereClauseParam param = ParseCondition(condition);
                if (param != null)
                {
                    param.ConditionalOperator = conditional;
                    // Only one symbol is kept: "(" when the condition opened a group, else ")"
                    // when it closed one. For "(a = 1 OR b = 2) AND c LIKE 'x%'", the three
                    // conditions get "(", ")" and "", with links "", "OR" and "AND".
                    param.AddtlSymbol = opened > 0 ? "(" : closed > 0 ? ")" : "";
                    result.Add(param);
                }
                conditional = nextConditional;
                // end points at the space before the link, so its length plus 2 skips " AND " or "
                // OR ". With no link, end is the text length and the loop stops.
                i = end + (nextConditional.Length > 0 ? nextConditional.Length + 2 : 0);
            }
            return result;
        }

        private static bool StartsSubquery(string text, int index)
        {
            return Regex.IsMatch(text.Substring(index + 1), @"^\s*select\s", RegexOptions.IgnoreCase);
        }

        private static int Unbalanced(string text)
        {
            int depth = 0;
            char quote = '\0';
            foreach (char c in text)
            {
                if (quote != '\0') { if (c == quote) quote = '\0'; }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '(') depth++;
                else if (c == ')') depth--;
            }
            return depth;
        }

        /// <summary>
        /// The end of the condition that starts at start: the next AND or OR outside quotes and
        /// parentheses, where an AND that closes a BETWEEN doesn't count.
        /// </summary>
        private static int FindConditionEnd(string text, int start, out string conditional)
        {
            int depth = 0;
            char quote = '\0';
            bool inBetween = false;
            for (int i = start; i < text.Length; i++)
            {
                char c = text[i];
                if (quote != '\0') { if (c == quote) quote = '\0'; continue; }
                if (c == '\'' || c == '"') { quote = c; continue; }
                if (c == '(') { depth++; continue; }
                if (c == ')') { depth--; continue; }
                // Only a space at depth zero or below can start a link. Depth drops below zero
                // after a group's closing ')', which is how "b = 2) AND c" still splits.
                if (c != ' ' || depth > 0)
                    continue;
                Match match = Regex.Match(text.Substring(i), @"^ (and|or|between) ", RegexOptions.IgnoreCase);
                if (!match.Success)
                    continue;
                string word = match.Groups[1].Value.ToUpper();
                // BETWEEN sets a flag so that its own AND is passed over: "x BETWEEN 1 AND 5 AND y
                // = 2" ends at the second AND.
                if (word == "BETWEEN")
                    inBetween = true;
                else if (word == "AND" && inBetween)
                    inBetween = false;
                else
                {
                    conditional = word;
                    return i;
                }
            }
            conditional = "";
            return text.Length;
        }

        private static WhereClauseParam ParseCondition(string condition)
        {
            if (String.IsNullOrEmpty(condition))
                return null;
            // The name is matched lazily, so the first operator after it wins. Two-character
            // symbols are tried before '<' and '>', so "a <= 1" reads as <=. Word operators need
            // whitespace before them and a space or '(' after. A condition with no operator, such
            // as a bare column, is kept whole as Name.
            Match match = Regex.Match(condition,
                @"^(?<name>.+?)\s*(?<op><>|!=|<=|>=|=|<|>|\s(not\s+like|like|not\s+in|in|not\s+between|between|is\s+not|is)(?=[\s(]))\s*(?<value>.*)$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
                return new WhereClauseParam { Name = condition, ComparisonOperator = "", Value = "" };
            // Operators come out lowercase with all spacing removed: "NOT LIKE" gives "notlike",
            // "IS NOT" gives "isnot", and != becomes <>.
            string op = Regex.Replace(match.Groups["op"].Value.Trim().ToLower(), @"\s+", "");
            if (op == "!=")
                op = "<>";
            string value = match.Groups["value"].Value.Trim();
            // The quotes are stripped only when the value is one literal with no other single
            // quote, so 'abc' gives abc, while 'a''b' and 'a' || 'b' stay as written.
            if (value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'' && value.IndexOf('\'', 1) == value.Length - 1)
                value = value.Substring(1, value.Length - 2);
            return new WhereClauseParam { Name = match.Groups["name"].Value.Trim(), ComparisonOperator = op, Value = value };
        }

        private static string LimitPattern(string dbSyntax)
        {
            // Group 1 of each pattern holds the limit's digits. Any syntax not named here, null
            // included, uses SQL Server's TOP right after SELECT.
            switch ((dbSyntax ?? "").ToLower())
            {
                case "mysql":
                case "netezza":
                case "sqlite":
                    return @"\s+limit\s+(\d+)\s*$";
                case "oracle":
                    return @"\brownum\s*<=?\s*(\d+)";
                default:
                    return @"(?<=\bselect\s+)top\s+(\d+)\s*";
            }
        }

        /// <summary>
        /// The regex of the record-limit clause that ends a statement of this database's
        /// syntax; other clauses go before it. SQL Server's TOP stands at the start, so its
        /// trailing form is OFFSET ... ROWS.
        /// </summary>
        public static string GetLimitClauseRegex(string dbSyntax)
        {
            switch ((dbSyntax ?? "").ToLower())
            {
                case "mysql":
                case "netezza":
                case "sqlite":
                case "oracle":
                    return LimitPattern(dbSyntax);
                default:
                    // Matches from OFFSET n ROWS to the end of the statement, as in "offset 0 rows
                    // fetch next 10 rows only".
                    return @"\boffset\s+\d+\s+rows\b.*$";
            }
        }

        /// <summary>
        /// The record-limit clause of the query in this database's syntax (" limit 10",
        /// "rownum &lt;= 10", "top 10 ") as it stands in the query, or ""; index is where it
        /// starts, or -1.
        /// </summary>
        public static string GetLimitClause(string query, string dbSyntax, ref int index)
        {
            int limit = 0;
            string statement = "";
            return GetLimitClause(query, dbSyntax, ref index, ref limit, ref statement);
        }

        /// <summary>
        /// As above; also gives the limit's number and the statement without the clause.
        /// </summary>
        public static string GetLimitClause(string query, string dbSyntax, ref int index, ref int limit, ref string statement)
        {
            index = -1;
            // index is reset first, but limit and statement are set only when a clause is found,
            // so on no match they keep the caller's values.
            if (String.IsNullOrEmpty(query))
                return "";
            Match match = Regex.Match(query, LimitPattern(dbSyntax), RegexOptions.IgnoreCase);
            if (!match.Success)
                return "";
            index = match.Index;
            // A number beyond int's range makes int.Parse throw OverflowException.
            limit = int.Parse(match.Groups[1].Value);
            // With the default syntax, "select top 10 a from t" matches "top 10 " at 7, giving
            // limit 10 and statement "select a from t". With MySQL, "select a from t limit 5"
            // matches " limit 5" at 15.
            statement = (query.Substring(0, match.Index) + query.Substring(match.Index + match.Length)).Trim();
            return match.Value;
        }

        /// <summary>
        /// The function calls in a column formula, innermost first ("LEFT(x, 2)" in
        /// "UPPER(LEFT(x, 2))" comes before the UPPER call).
        /// </summary>
        public static List<string> ColumnToFunctions(string formula)
        {
            var calls = new List<KeyValuePair<int, string>>();
            if (String.IsNullOrEmpty(formula))
                return new List<string>();
            var starts = new Stack<int>();
            char quote = '\0';
            for (int i = 0; i < formula.Length; i++)
            {
                char c = formula[i];
                if (quote != '\0') { if (c == quote) quote = '\0'; continue; }
                if (c == '\'' || c == '"') quote = c;
                else if (c == '(')
                {
                    int nameStart = i;
                    while (nameStart > 0 && IsWordChar(formula[nameStart - 1]))
                        nameStart--;
                    // -1 marks a parenthesis with no name in front, a grouping one, whose ')' adds
                    // nothing, so "(y)" in "UPPER(x) + (y)" gives no entry. A ')' with no open '('
                    // is ignored.
                    starts.Push(nameStart < i ? nameStart : -1);
                }
                else if (c == ')' && starts.Count > 0)
                {
                    int start = starts.Pop();
                    if (start >= 0)
                        calls.Add(new KeyValuePair<int, string>(i, formula.Substring(start, i - start + 1)));
                }
            }
            // Calls are ordered by the position of their ')'. An inner call always closes before
            // its outer one, and calls side by side come left to right.
            return calls.OrderBy(x => x.Key).Select(x => x.Value).ToList();
        }
    }
}
