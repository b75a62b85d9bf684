using RenneNia;
using Parser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

namespace ESObjects
{
    /// <summary>
    /// Saved query definition published as a web method. GenerateQuery builds a SELECT from column
    /// and parameter settings, and the clause getters and setters edit the Query text with regular
    /// expressions.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SQLDefn : ESBase
    {
        /// <summary>
        /// Each pattern runs from the keyword to the end of the input. Without Singleline the dot
        /// stops at a newline, so the setters turn newlines into spaces first. With RightToLeft
        /// these patterns find the last occurrence.
        /// </summary>
        const string GROUP_BY_CLAUSE_REGEX = @"(group[\s]+by.*?$)";
        const string ORDER_BY_CLAUSE_REGEX = @"(order[\s]+by.*?$)";
        const string WHERE_CLAUSE_REGEX = @"(where.*?$)";

        // Constructor
        public SQLDefn()
        {
            ColumnDefinitions = new List<ESDataColumnDefn>();
            ParameterDefinitions = new List<ESWebMethodParameter>();
            ParentName = "";
            MethodName = "";
        }

        public SQLDefn(string query, string dbSyntax)
        {
            ColumnDefinitions = new List<ESDataColumnDefn>();
            ParameterDefinitions = new List<ESWebMethodParameter>();
            ParentName = "";
            MethodName = "";

            Query = query;
            DBSyntax = dbSyntax;
        }

        /// <summary>
        /// Not a data member. SetRecordLimit checks it for "netezza", "mysql" and "oracle"; any
        /// other value takes the SQL Server TOP form.
        /// </summary>
        public string DBSyntax { get; set; }

        // These are the original properties from the generator prior to v 4.2.7
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string ParentName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESDataColumnDefn> ColumnDefinitions { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESWebMethodParameter> ParameterDefinitions { get; set; } 
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string MethodName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Query { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool IsFlattened { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool IsPublished { get; set; }

        // These are the new properties for SQL Libraries
        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool IsSqlLibrary { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public OutputFormat OutputFormat { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int RowLimit { get; set; }        

        /// <summary>
        /// Matches cleaned names case-insensitively, with WebMethodName taking priority. Name is
        /// only tried on parameters without a WebMethodName, so a parameter that has one cannot be
        /// found by its Name. Null or empty input returns null.
        /// </summary>
        public ESWebMethodParameter FindParameter(string name)
        {
            if (string.IsNullOrEmpty(name) || ParameterDefinitions == null)  return null;

            ESWebMethodParameter webMethodParam = ParameterDefinitions.FirstOrDefault(x => (!string.IsNullOrEmpty(x.WebMethodName) &&
                TextUtils.CleanName(x.WebMethodName).ToLower() == TextUtils.CleanName(name).ToLower())); // search WebMethodName first
            if (webMethodParam != null) return webMethodParam;

            return ParameterDefinitions.FirstOrDefault(x => (string.IsNullOrEmpty(x.WebMethodName) &&
                TextUtils.CleanName(x.Name).ToLower() == TextUtils.CleanName(name).ToLower())); // then Name
        }
        /// <summary>
        /// Throws when ParentName is empty. Returns an empty string when there are no column
        /// definitions or no included column has SelectOrder above 0. Each clause lists only
        /// columns whose order is above 0, sorted by that order. RowLimit is not written here.
        /// </summary>
        public string GenerateQuery(bool invoking = false)
        {
            if (string.IsNullOrEmpty(ParentName))
                throw new Exception("Unable to generate SQL statement. Unknown table or view name.");

            int counter = 0;
            StringBuilder sb = new StringBuilder();
            List<ESDataColumnDefn> columns = null;
            List<ESDataColumnDefn> columnsNotOrdered = null;

            if (ColumnDefinitions != null)
            {
                columns = ColumnDefinitions.Where(x => x.IncludeInQuery == true).ToList();                
                columnsNotOrdered = columns.Where(x => x.SelectOrder > 0).OrderBy(x => x.SelectOrder).ToList();
                if (columnsNotOrdered.Count == 0) return sb.ToString();

                sb.Append("SELECT ");
                foreach (var column in columnsNotOrdered)
                {
                    sb.Append(column.Name);
                    if (counter < columnsNotOrdered.Count - 1) sb.Append(", ");
                    counter++;
                }

                sb.Append(" FROM ").Append(ParentName);

                // Each qualifying parameter becomes "Name condition ${param}" or "${param:value}",
                // with WHERE before the first and AND before the rest. For example, Name Region,
                // condition "=" and default West give " WHERE Region = ${Region:West}".
                if (ParameterDefinitions != null)
                {
                    counter = 0;
                    foreach (var p in ParameterDefinitions)
                    {
                        string condValue = p.DefaultValue != null ? p.DefaultValue.ToString() : "";
                        if (invoking == true && string.IsNullOrEmpty(condValue))
                        {
                            continue; // don't append invocation parameters w/o a value to WHERE
                        }
                        if (string.IsNullOrEmpty(condValue) && RowLimit > 0)
                        {
                            continue; // don't include parameters with no value in published libraries if there is a row/size limit.
                        }
                        // A "(None)" condition means the parameter adds no filter.
                        if (string.IsNullOrEmpty(p.DefaultCondition) == false && p.IncludeInWebMethod == true && p.DefaultCondition != "(None)")
                        {
                            if (counter == 0) sb.Append(" WHERE ");
                            else sb.Append(" AND ");
                            sb.Append(p.Name).Append(" ");
                            sb.Append(p.DefaultCondition).Append(" ");

                            // If we have no WebMethodName, use regular Name as WebMethodName so we can populate it into the query
                            string queryParam = !string.IsNullOrEmpty(p.WebMethodName) ? p.WebMethodName : p.Name;
                            queryParam = TextUtils.CleanName(queryParam);
                            sb.Append("${").Append(queryParam);

                            if (p.DefaultValue != null)
                            {
                                string defaultValue = p.DefaultValue.ToString();
                                if (!string.IsNullOrEmpty(defaultValue))
                                {
                                    // An IN default of a,b becomes (a,b). A value that already
                                    // starts with "(" or ends with ")" is left as it is.
                                    sb.Append(":");

                                    // Append "IN" parens if they are missing.
                                    if (p.DefaultCondition.ToLower() == "in")
                                        if (!defaultValue.StartsWith("(") && !defaultValue.EndsWith(")"))
                                            defaultValue = string.Format("{0}{1}{2}", "(", defaultValue, ")");

                                    sb.Append(defaultValue);
                                }
                            }
                            sb.Append("}");
                            counter++;
                        }
                    }
                }

                // GROUP BY
                counter = 0;
                // Grouping and ordering draw only on columns included in the query.
                columnsNotOrdered = columns.Where(x => x.GroupByOrder > 0).OrderBy(x => x.GroupByOrder).ToList();
                if (columnsNotOrdered.Count > 0)
                {
                    sb.Append(" GROUP BY ");
                    foreach (var column in columnsNotOrdered)
                    {
                        sb.Append(column.Name);
                        if (counter < columnsNotOrdered.Count - 1) sb.Append(", ");
                        counter++;
                    }
                }
        
                // ORDER BY
                counter = 0;
                columnsNotOrdered = columns.Where(x => x.OrderByOrder > 0).OrderBy(x => x.OrderByOrder).ToList();
                if (columnsNotOrdered.Count > 0)
                {
                    sb.Append(" ORDER BY ");
                    foreach (var column in columnsNotOrdered)
                    {
                        sb.Append(column.Name);
                        if (counter < columnsNotOrdered.Count - 1) sb.Append(", ");
                        counter++;
                    }
                }
            }

            return sb.ToString();
        }

        public string GetRecordLimitClause(string query)
        {
            int index = -1;
            // Starting at -1 means no position is known.
            return GetRecordLimitClause(query, ref index);
        }

        /// <summary>
        /// The index comes back from SqlParser. SetRecordLimit inserts an Oracle limit there when
        /// it is above -1.
        /// </summary>
        private string GetRecordLimitClause(string query, ref int index)
        {
            return SqlParser.GetLimitClause(query, DBSyntax, ref index);            
        }

        /// <summary>
        /// Finds the first match, case-insensitively. A failed match also reports Index 0, so
        /// callers test for a value above 0, and a clause at position 0 counts as absent.
        /// </summary>
        public int GetClauseIndex(string clause, string query)
        {
            Regex orderByRegex = new Regex(clause, RegexOptions.IgnoreCase);
            var clauseMatch = orderByRegex.Match(query);
            return clauseMatch.Index;
        }

        /// <summary>
        /// Returns from the last ORDER BY to the end of the query, with the limit clause text
        /// removed.
        /// </summary>
        public string GetOrderByClause(string query)
        {
            // Comb backwards to find the clause, start with order, remove if it's there, then find rownum/limit
            Regex orderByRegex = new Regex(ORDER_BY_CLAUSE_REGEX, RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
            var clauseMatch = orderByRegex.Match(query);
            if (clauseMatch.Success)
            {
                // Remove any trailing clauses
                string orderBy = clauseMatch.Value;
                string limit = GetRecordLimitClause(clauseMatch.Value);
                if (!string.IsNullOrEmpty(limit))
                    orderBy = orderBy.Replace(limit, "");
                return orderBy;
            }
            else return "";
        }

        /// <summary>
        /// Returns from the last GROUP BY to the end of the query, with any limit and ORDER BY text
        /// removed.
        /// </summary>
        public string GetGroupByClause(string query)
        {
            // Comb backwards to find the clause, start with order, remove if it's there, then find rownum/limit
            Regex orderByRegex = new Regex(GROUP_BY_CLAUSE_REGEX, RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
            var clauseMatch = orderByRegex.Match(query);
            if (clauseMatch.Success)
            {
                // Remove any trailing clauses
                string groupBy = clauseMatch.Value;
                string limit = GetRecordLimitClause(clauseMatch.Value);
                if (!string.IsNullOrEmpty(limit))
                    groupBy = groupBy.Replace(limit, "");

                string orderBy = GetOrderByClause(clauseMatch.Value);
                if (!string.IsNullOrEmpty(orderBy))
                    groupBy = groupBy.Replace(orderBy, "");
                return groupBy;
            }
            else return "";
        }

        /// <summary>
        /// Returns from the last "where" to the end of the query, then strips the limit, ORDER BY
        /// and GROUP BY text in that order. Because the last occurrence wins, a WHERE inside a
        /// subquery near the end is the one returned.
        /// </summary>
        public string GetWhereClause(string query)
        {
            // Comb backwards to find the clause, start with order, remove if it's there, then find rownum/limit
            Regex orderByRegex = new Regex(WHERE_CLAUSE_REGEX, RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
            var clauseMatch = orderByRegex.Match(query);
            if (clauseMatch.Success)
            {
                // Remove any trailing clauses
                string whereClause = clauseMatch.Value;
                string limit = GetRecordLimitClause(whereClause);
                if (!string.IsNullOrEmpty(limit))
                    whereClause = whereClause.Replace(limit, "");

                string orderBy = GetOrderByClause(whereClause);
                if (!string.IsNullOrEmpty(orderBy))
                    whereClause = whereClause.Replace(orderBy, "");

                string groupBy = GetGroupByClause(whereClause);
                if (!string.IsNullOrEmpty(groupBy))
                    whereClause = whereClause.Replace(groupBy, "");

                return whereClause;
            }
            else return "";
        }

        public void SetRecordLimit(int limit, bool overwrite = false)
        {           
            // First, strip only ONE trailing semicolon to accomodate Netezza, and replace any \r\n with some kind of space so the query will parse
            int limitIndex = -1;
            // Every trailing semicolon is trimmed, and newlines become spaces so the clause
            // patterns can match across the whole statement.
            string query = Query.Replace("\r\n", " ").Replace("\n", " ").TrimEnd(';');
            string limitClause = GetRecordLimitClause(query, ref limitIndex);
            bool removeClauseOnOverwrite = false;

            if (string.IsNullOrEmpty(limitClause) == false)
            {
                // Returning here leaves Query exactly as it was, newlines included.
                if (overwrite == false) return;
                else removeClauseOnOverwrite = true; // will be removed as match of the regex used above on DB syntax select                
            }

            SqlParser parser = new SqlParser();
            ((ParserBase)parser).Parse(query);

            List<string> whereClause = parser.WhereClauses;

            // Throws when DBSyntax is null.
            switch (DBSyntax.ToLower())
            {
                case "netezza":
                case "mysql":
                    if (removeClauseOnOverwrite)
                    {
                        // using RegEx will replace any "limit" regardless of where it is on the line including if "limit" is the last word of the last select column
                        query = Regex.Replace(query, limitClause, " limit " + limit.ToString(), RegexOptions.IgnoreCase);
                    }
                    else
                        query = query + " limit " + limit.ToString();
                    break;
                case "oracle":
                    if (limitIndex > -1) // if the statement contains oracle limit but "rownum" is nowhere close to the end of the query, it was likely misplaced
                    {
                        query = query.Insert(limitIndex, " rownum <= " + limit.ToString()); // insert a specific index
                        break;
                    }
                    // Puts the limit first in an existing WHERE. For example, "where a = 1" with a
                    // limit of 10 becomes "where rownum <= 10 and a = 1".
                    string wc = GetWhereClause(query);
                    if (!string.IsNullOrEmpty(wc))
                    {
                        int wcIndex = wc.ToLower().IndexOf("where ") + "where ".Length; // We know where is in the string uniquely, since we're having the user add it.
                        var newwc = wc.Insert(wcIndex, "rownum <= " + limit.ToString() + " and ");
                        query = query.Replace(wc, newwc);
                    }
                    else
                        query = query + " where rownum <= " + limit.ToString();
                    break;
                default: // sqlserver
                    // For example, "select a from t" with a limit of 5 becomes "select top 5 a
                    // from t". Only the first "select " is changed.
                    if (removeClauseOnOverwrite)
                    {
                        int existingIndex = query.IndexOf(limitClause);
                        if (existingIndex > -1) query = query.Remove(existingIndex, limitClause.Length);
                    }
                    int selectIndex = query.ToLower().IndexOf("select ");
                    if (selectIndex == -1) break; // no select statement - shouldn't ever happen here.
                    query = query.Insert(selectIndex + "select ".Length, "top " + limit.ToString() + " ");
                    break;

            }
            Query = query;
        }

        /// <summary>
        /// Replaces an existing WHERE. Otherwise inserts before the first GROUP BY, ORDER BY or
        /// limit clause, or appends at the end. The stored Query keeps the flattened,
        /// semicolon-trimmed form, and a null clause throws.
        /// </summary>
        public void SetWhereClause(string clause)
        {
            string query = Query.Replace("\r\n", " ").Replace("\n", " ").TrimEnd(';');
            // For example, "status = 1" becomes " where status = 1 ".
            if (clause.ToLower().TrimStart().StartsWith("where") == false) clause = clause.Insert(0, "where "); // prepend "where" if necessary   
            clause = string.Format("{0}{1}{2}", " ", clause, " "); // make sure the query is space-padded on either side

            string whc = GetWhereClause(query); // search for an existing where clause
            if (!string.IsNullOrEmpty(whc)) // if it exists, replace it with what was passed in
                query = query.Replace(whc, clause);
            else // if it doesn't exist,  comb backwards for previously existing clauses to insert before and should order by or group by or limit exist insert there, else append at the end
            {
                int index = -1;
                if ((index = GetClauseIndex(GROUP_BY_CLAUSE_REGEX, query)) > 0) query = query.Insert(index, clause);
                else if ((index = GetClauseIndex(ORDER_BY_CLAUSE_REGEX, query)) > 0) query = query.Insert(index, clause);
                else if ((index = GetClauseIndex(SqlParser.GetLimitClauseRegex(DBSyntax), query)) > 0) query = query.Insert(index, clause);
                else query += clause;
            }

            Query = query;
        }

        /// <summary>
        /// Replaces an existing ORDER BY. Otherwise inserts before a limit clause, or appends at
        /// the end.
        /// </summary>
        public void SetOrderByClause(string clause)
        {
            string query = Query.Replace("\r\n", " ").Replace("\n", " ").TrimEnd(';');
            if (clause.ToLower().TrimStart().StartsWith("order") == false) clause = clause.Insert(0, "order by "); // prepend "order" if necessary
            clause = string.Format("{0}{1}{2}", " ", clause, " "); // make sure the query is space-padded on either side

            string orc = GetOrderByClause(query); // search for an existing order by clause     
            if (!string.IsNullOrEmpty(orc)) // if it exists, replace it with what was passed in
                query = query.Replace(orc, clause);
            else // if it doesn't exist, comb backwards for previously existing clauses to insert before and should limit exist insert there, else append at the end
            {
                int index = -1;
                if ((index = GetClauseIndex(SqlParser.GetLimitClauseRegex(DBSyntax), query)) > 0) query = query.Insert(index, clause);
                else query += clause;
            }

            Query = query;
        }

        /// <summary>
        /// Replaces an existing GROUP BY. Otherwise inserts before ORDER BY or a limit clause, or
        /// appends at the end.
        /// </summary>
        public void SetGroupByClause(string clause)
        {
            string query = Query.Replace("\r\n", " ").Replace("\n", " ").TrimEnd(';');
            if (clause.ToLower().TrimStart().StartsWith("group") == false) clause = clause.Insert(0, "group by "); // prepend "group" if necessary
            clause = string.Format("{0}{1}{2}", " ", clause, " "); // make sure the query is space-padded on either side

            string orc = GetGroupByClause(query); // search for an existing group by clause 
            if (!string.IsNullOrEmpty(orc)) // if it exists, replace it with what was passed in
                query = query.Replace(orc, clause);
            else // if it doesn't exist, comb backwards for previously existing clauses to insert before and should order by or limit exist insert there, else append at the end
            {                
                int index = -1;
                if ((index = GetClauseIndex(ORDER_BY_CLAUSE_REGEX, query)) > 0) query = query.Insert(index, clause);
                else if ((index = GetClauseIndex(SqlParser.GetLimitClauseRegex(DBSyntax), query)) > 0) query = query.Insert(index, clause);
                else query += clause;
            }

            Query = query;
        }

        /// <summary>
        /// Unlike the clause setters above, this appends to Query as it stands, without flattening
        /// newlines or choosing a position.
        /// </summary>
        public void SetUpdateClause(string clause)
        {
            if (clause.ToLower().TrimStart().StartsWith("update") == false) clause = clause.Insert(0, " update "); // prepend "update" if necessary
            else clause = clause.Insert(0, " "); // monkey see, monkey do
            Query += clause; // append to the end
        }

        public void SetDeleteClause(string clause)
        {
            if (clause.ToLower().TrimStart().StartsWith("delete") == false) clause = clause.Insert(0, " delete "); // prepend "delete" if necessary
            else clause = clause.Insert(0, " "); // monkey see, monkey do
            Query += clause; // append to the end
        }

        public void SetInsertClause(string clause)
        {
            if (clause.ToLower().TrimStart().StartsWith("insert") == false) clause = clause.Insert(0, " insert "); // prepend "insert" if necessary
            else clause = clause.Insert(0, " "); // monkey see, monkey do
            Query += clause; // append to the end
        }

        /// <summary>
        /// Returns an empty string for unpublished definitions. Otherwise stores the cleaned name
        /// back into MethodName, falling back to ParentName. With both empty, MethodName is
        /// returned unchanged.
        /// </summary>
        public string GetMethodName()
        {
            if (!IsPublished) return "";
            
            // All new methods are created with a method name, so use it
            if (!string.IsNullOrEmpty(MethodName)) 
                MethodName = TextUtils.CleanName(MethodName);
            else // May be processing the old wsdl, which does not contain a method name, so fall back to parentName
            {
                if (!string.IsNullOrEmpty(ParentName)) 
                    MethodName = TextUtils.CleanName(ParentName); // use the table or view name from the get-go
            }
            return MethodName;
        }
    }
}
