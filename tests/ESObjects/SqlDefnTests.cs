/*
 * Tests SQLDefn, which builds SQL text from its column and parameter definitions and edits limit,
 * WHERE, GROUP BY and ORDER BY clauses in an existing query for a given database syntax. Also
 * tests SqlParser, which splits a statement into its clauses, breaks a WHERE clause into
 * conditions, finds limit forms and lists nested function calls. The expected strings show the
 * exact spacing each method produces, double spaces included.
 */
using System.Collections.Generic;
using System.Linq;
using ESObjects;
using Parser;
using Xunit;

namespace Backend.Tests.ESObjects
{
    public class SqlDefnTests
    {
        private static SQLDefn Defn(string query, string syntax) => new SQLDefn(query, syntax);

        [Fact]
        public void GenerateQueryBuildsSelectWhereGroupAndOrder()
        {
            var defn = new SQLDefn { ParentName = "Sales" };
            // Only columns with IncludeInQuery are selected, in SelectOrder; Hidden is left out,
            // and Region also gets GROUP BY and ORDER BY.
            defn.ColumnDefinitions.Add(new ESDataColumnDefn { Name = "Region", IncludeInQuery = true, SelectOrder = 1, GroupByOrder = 1, OrderByOrder = 1 });
            defn.ColumnDefinitions.Add(new ESDataColumnDefn { Name = "Amount", IncludeInQuery = true, SelectOrder = 2 });
            defn.ColumnDefinitions.Add(new ESDataColumnDefn { Name = "Hidden", IncludeInQuery = false, SelectOrder = 3 });
            // With a default value the placeholder carries it: for "in", 'N','S' becomes
            // ${Region:('N','S')}.
            defn.ParameterDefinitions.Add(new ESWebMethodParameter { Name = "Region", DefaultCondition = "in", DefaultValue = "'N','S'", IncludeInWebMethod = true });
            // The placeholder uses WebMethodName with its space removed, giving ${FiscalYear}.
            defn.ParameterDefinitions.Add(new ESWebMethodParameter { Name = "Year", WebMethodName = "Fiscal Year", DefaultCondition = "=", IncludeInWebMethod = true });
            // The "(None)" condition leaves this parameter out of the WHERE clause.
            defn.ParameterDefinitions.Add(new ESWebMethodParameter { Name = "Unused", DefaultCondition = "(None)", IncludeInWebMethod = true });

            Assert.Equal("SELECT Region, Amount FROM Sales WHERE Region in ${Region:('N','S')} AND Year = ${FiscalYear} GROUP BY Region ORDER BY Region",
                defn.GenerateQuery());
            // With invoking set, the Year condition, which has no default value, is dropped, while
            // Region keeps its default.
            Assert.Equal("SELECT Region, Amount FROM Sales WHERE Region in ${Region:('N','S')} GROUP BY Region ORDER BY Region",
                defn.GenerateQuery(invoking: true));
        }

        [Fact]
        public void SetRecordLimitWritesEachDatabasesForm()
        {
            // For sqlserver the limit becomes "top 5" after select; the CRLF turns into a space
            // and the trailing semicolon is removed.
            var sqlServer = Defn("select a from t\r\nwhere b = 1;", "sqlserver");
            sqlServer.SetRecordLimit(5);
            Assert.Equal("select top 5 a from t where b = 1", sqlServer.Query);

            var mysql = Defn("select a from t", "mysql");
            mysql.SetRecordLimit(10);
            Assert.Equal("select a from t limit 10", mysql.Query);
            // Without overwrite an existing limit is kept (10 stays); with overwrite it is
            // replaced by 20.
            mysql.SetRecordLimit(20);
            Assert.Equal("select a from t limit 10", mysql.Query);
            mysql.SetRecordLimit(20, overwrite: true);
            Assert.Equal("select a from t limit 20", mysql.Query);

            var oracle = Defn("select a from t where b = 1", "oracle");
            oracle.SetRecordLimit(3);
            // For oracle a "rownum <= 3" condition goes first in the WHERE clause, joined to the
            // old condition by "and".
            Assert.Equal("select a from t where rownum <= 3 and b = 1", oracle.Query);
        }

        [Fact]
        public void ClauseSettersReplaceOrInsertInOrder()
        {
            var defn = Defn("select a, sum(b) from t order by a limit 5", "mysql");
            // The WHERE clause is inserted before ORDER BY; the setter accepts the condition with
            // or without the leading "where" keyword.
            defn.SetWhereClause("a > 1");
            Assert.Equal("select a, sum(b) from t  where a > 1 order by a limit 5", defn.Query);
            defn.SetGroupByClause("a");
            Assert.Equal("select a, sum(b) from t  where a > 1  group by a order by a limit 5", defn.Query);
            defn.SetWhereClause("where a < 9");
            Assert.Contains(" where a < 9 ", defn.Query);
            Assert.DoesNotContain("a > 1", defn.Query);
            // GetGroupByClause returns the keyword and a trailing space.
            Assert.Equal("group by a ", defn.GetGroupByClause(defn.Query));

            var noOrder = Defn("select a from t limit 2", "mysql");
            // With no ORDER BY present, it is inserted before the limit.
            noOrder.SetOrderByClause("a desc");
            Assert.Equal("select a from t order by a desc  limit 2", noOrder.Query);
        }
    }

    public class SqlParserTests
    {
        [Fact]
        public void ParseSplitsTheClausesOutsideQuotesAndSubqueries()
        {
            var parser = new SqlParser();
            // Commas and keywords inside quotes or parentheses do not split clauses, and the
            // trailing semicolon is kept out of the limit.
            parser.Parse("SELECT Region, SUM(Amount) AS Total, 'a, from b' FROM (select * from Sales where x = 'where') s\n" +
                         "WHERE Year = 2020 GROUP BY Region HAVING SUM(Amount) > 0 ORDER BY Region DESC LIMIT 10;");
            Assert.Equal(new[] { "Region", "SUM(Amount) AS Total", "'a, from b'" }, parser.SelectClauseToColumnNames());
            Assert.Equal("Year = 2020", parser.WhereClause);
            Assert.Equal("Region", parser.GroupByClause);
            Assert.Equal("SUM(Amount) > 0", parser.HavingClause);
            Assert.Equal("Region DESC", parser.OrderByClause);
            Assert.Equal("10", parser.LimitClause);

            string subquery = "";
            // The alias is returned as the table name and the subquery text is written to the ref
            // argument.
            Assert.Equal("s", parser.GetTableName(ref subquery));
            Assert.Equal("select * from Sales where x = 'where'", subquery);
        }

        [Fact]
        public void WhereClauseParseReadsOperatorsConjunctionsAndGroups()
        {
            var parser = new SqlParser();
            parser.Parse("select * from v where (Region = 'North' or Region like 'S%') and Amount between 1 and 5 and Month not in ('Jan','Feb')");
            List<WhereClauseParam> p = parser.WhereClauseParse();

            Assert.Equal(4, p.Count);
            Assert.Equal(new[] { "Region", "Region", "Amount", "Month" }, p.Select(x => x.Name));
            // "not in" is reported as "notin".
            Assert.Equal(new[] { "=", "like", "between", "notin" }, p.Select(x => x.ComparisonOperator));
            // Quotes are stripped from single values, while a between range and an in list are
            // kept as written.
            Assert.Equal(new object[] { "North", "S%", "1 and 5", "('Jan','Feb')" }, p.Select(x => x.Value));
            // Each condition records the operator that joins it to the one before, empty for the
            // first.
            Assert.Equal(new[] { "", "OR", "AND", "AND" }, p.Select(x => x.ConditionalOperator));
            // AddtlSymbol marks the condition that opens or closes a parenthesised group.
            Assert.Equal(new[] { "(", ")", "", "" }, p.Select(x => x.AddtlSymbol));
        }

        [Fact]
        public void LimitClauseIsFoundPerSyntax()
        {
            int index = 0, limit = 0;
            string statement = "";
            // With empty syntax the "top" form is found: the clause comes back with a trailing
            // space, limit gets 7 and statement gets the query without it.
            Assert.Equal("top 7 ", SqlParser.GetLimitClause("select top 7 a from t", "", ref index, ref limit, ref statement));
            Assert.Equal(7, limit);
            Assert.Equal("select a from t", statement);
            Assert.Equal("", SqlParser.GetLimitClause("select a from t", "mysql", ref index));
            // No limit for mysql: empty text and index -1.
            Assert.Equal(-1, index);
        }

        [Fact]
        public void ColumnToFunctionsListsInnermostCallsFirst()
        {
            // Nested calls come innermost first; ROUND(x) is listed without the parentheses around
            // it.
            Assert.Equal(new[] { "LEFT(Name, 2)", "UPPER(LEFT(Name, 2))", "ROUND(x)" },
                SqlParser.ColumnToFunctions("UPPER(LEFT(Name, 2)) || (ROUND(x))"));
        }
    }
}
