/*
 * Implements part of the ESWeb service: it describes, saves, lists, deletes and runs database
 * query and stored-procedure definitions, and adds rows through a published TM1 view. Public
 * methods build their response object first and do all work inside a try block, so any exception
 * becomes ESErrorGet output in ErrorInfo rather than propagating to the caller. Database work maps
 * the configured provider name to an OleDb, Odbc or SqlClient connection type and passes it to
 * generic SQL helpers. Listing and lookup methods read the PublishedODBCs,
 * PublishedStoredProcedures and PublishedViews collections. Save and delete methods set
 * ESMgrWeb.ESWebDataPath before calling ESMgrWeb. Private extract methods turn request streams
 * into text or definitions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESDynamicWCFService;
using ESObjects;
using ESResponses;
using AutoMapper;
using RenneNia;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Reflection;
using System.Web;
using System.Configuration;
using System.Data.SqlClient;
using System.Xml;
using ESManager;
using Parser;
using System.Security;
using Dynamic = System.Dynamic;
using static ESWebService.Utils.PathUtils;
using ESWebService.Utils;
using System.Text.RegularExpressions;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Web.Script.Serialization;
using System.Data;

namespace ESWebService
{
    public partial class ESWeb : ESObjects.ESBase, IESWebBase
    {
        #region SQL Querying

        /// <summary>
        /// Get a definition for a named database query
        /// </summary>
        /// <param name="ParentName">Name of the table or query</param>
        /// <param name="PublishedOnly">Only look in the published definitions</param>
        /// <returns>A definition for the database query</returns>
        public SQLDefnGetResponse SQLDefnGet(string ParentName, bool PublishedOnly)
        {
            // The response is created outside the try, so even a failed permission check or lookup
            // still returns this object with ErrorInfo filled in.
            SQLDefnGetResponse theResponse = new SQLDefnGetResponse();
            try
            {
                // Runs inside the try, so whatever this check throws is reported through ErrorInfo
                // at the bottom of the method.
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // A null or empty ParentName skips both branches and returns a response with no
                // Results and no error.
                if (!string.IsNullOrEmpty(ParentName))
                {
                    // If this is a request for just published models,
                    //     just return what we currently have
                    if (PublishedOnly)
                    {
                        ESObjects.ESPublishedSQL thePublishedDefn = null;
                        if (PublishedODBCs != null)
                        {
                            // The lookup is case-insensitive and compares each stored MethodName
                            // with ParentName after CleanName, not with the raw argument. With no
                            // match, or with a null PublishedODBCs, Results stays unset and no
                            // error is raised.
                            thePublishedDefn = PublishedODBCs.FirstOrDefault(x => x.ODBCDefn.MethodName.ToLower() == ParentName.CleanName().ToLower());
                        }
                        if (thePublishedDefn != null)
                        {
                            theResponse.Results = thePublishedDefn.ODBCDefn;
                            // Orders columns by ascending SelectOrder before returning. List.Sort
                            // is not stable, so columns that share a SelectOrder may come back in
                            // either order.
                            theResponse.Results.ColumnDefinitions.Sort((x, y) => x.SelectOrder.CompareTo(y.SelectOrder));
                        }
                    }
                    else
                    {
                        // Otherwise, inspect the DB connection to get the fields in the supplied table
                        List<string> theColumns = null;

                        // When published definitions are not requested, a fresh definition is
                        // built from the live table's column list instead of using any stored
                        // definition.
                        SQLDefn theResult = new SQLDefn();
                        theResult.ParentName = ParentName;
                        // The provider name is compared in lower case, so "OleDb", "ODBC" and
                        // "Sql" are all accepted. Any other name reaches the default case and
                        // throws, and the caller gets an error response.
                        ConnectionStringSettings theConn = GetConnStringSettingsOrThrow();
                        string theConnString = theConn.ConnectionString;
                        switch (theConn.ProviderName.ToLower())
                        {
                            case "oledb":
                                theColumns = SQL.ColumnNamesGet<OleDbConnection>(theConnString, ParentName);
                                break;
                            case "odbc":
                                theColumns = SQL.ColumnNamesGet<OdbcConnection>(theConnString, ParentName);
                                break;
                            case "sql":
                                theColumns = SQL.ColumnNamesGet<SqlConnection>(theConnString, ParentName);
                                break;
                            default:
                                throw new Exception("Unable to run database query. Unknown provider.");
                        }

                        // SelectOrder is numbered from 1 in the order the helper returns the
                        // columns, and each column also becomes a parameter with the same name.
                        // For example, columns Id and Name produce SelectOrder 1 and 2 and
                        // parameters Id and Name.
                        int i = 1;
                        foreach (string tmpColumn in theColumns)
                        {
                            theResult.ColumnDefinitions.Add(new ESDataColumnDefn() { Name = tmpColumn, SelectOrder = i++ });
                            theResult.ParameterDefinitions.Add(new ESWebMethodParameter() { Name = tmpColumn });
                        }

                        theResponse.Results = theResult;
                    }
                }
            }
            catch (Exception e)
            {
                theResponse.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return theResponse;
        }
        /// <summary>
        /// Save a definition for a database query
        /// </summary>
        /// <param name="SQLDefn">Definition of the database query</param>
        /// <returns>Any info in the response.</returns>
        public SQLDefnSaveResponse SQLDefnSave(ESObjects.SQLDefn SQLDefn)
        {
            // tmpQuery is declared outside the try and starts empty. It only takes a value when a
            // flattened definition has a query to test.
            SQLDefnSaveResponse theResponse = new SQLDefnSaveResponse();
            string tmpQuery = "";
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // Points the manager at this service's data path before the save below.
                ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;

                // The wrapper that gets saved holds the caller's SQLDefn. The query rewriting
                // below works on the object returned by Clone, so those edits go to that copy and
                // not to SQLDefn itself.
                ESPublishedSQL theResult = new ESPublishedSQL() { ODBCDefn = SQLDefn };

                // Only flattened definitions get a one-row sample run. Other definitions are saved
                // with whatever Results the wrapper starts with.
                if (SQLDefn.IsFlattened)
                {
                    SQLDefn theTempODBC = SQLDefn.Clone();

                    // If we don't have the query, rebuild it so we're sure it's valid
                    if (string.IsNullOrEmpty(theTempODBC.Query))
                    {
                        // When no query text was supplied, one is generated from the definition.
                        // If that also yields nothing, the sample run is skipped and the
                        // definition is saved without results.
                        theTempODBC.Query = theTempODBC.GenerateQuery(false);
                    }
                    if (!string.IsNullOrEmpty(theTempODBC.Query))
                    {
                        tmpQuery = theTempODBC.Query;

                        SQLResponse theImportData = null;

                        // Now, check for where clause statements.  If there
                        //     are any sub statements, send a call and replace
                        //     the sub statement with the value returned...but
                        //     if there's no subst statement, add a where 1 = 1
                        // Remove crlns
                        tmpQuery = tmpQuery.Replace("\r\n", " ").Replace("\n", " ");

                        // The parser receives the query as a single line after the line breaks
                        // were turned into spaces. Its WhereClauses list drives the rewriting
                        // below.
                        SqlParser theParser = new SqlParser();
                        theParser.Parse(tmpQuery);

                        List<string> whereClauses = theParser.WhereClauses;
                        if (whereClauses.Count > 0)
                        {
                            // Matches tokens of the form ${name:value} lazily and captures the
                            // text after the first colon up to the first closing brace. For
                            // example, "id = ${Id:5}" becomes "id = 5", so the sample run uses the
                            // embedded value in place of the token.
                            Regex theRegex = new Regex(@"\$\{.+?\:(.+?)\}", RegexOptions.IgnoreCase);
                            // Check substitution strings
                            foreach (string tmpWhereClause in whereClauses)
                            {
                                MatchCollection theMatches = theRegex.Matches(tmpWhereClause);
                                if (theMatches.Count > 0)
                                {
                                    string newWhereClause = tmpWhereClause;
                                    foreach (Match tmpMatch in theMatches)
                                    {
                                        string theReplace = tmpMatch.Result("$1");
                                        if (string.IsNullOrEmpty(theReplace))
                                        {
                                            theReplace = "''";
                                        }
                                        newWhereClause = newWhereClause.Replace(tmpMatch.Value, theReplace);
                                    }
                                    // Each rewritten clause gets " limit 1 ". The Replace that
                                    // follows swaps every occurrence of the trimmed original
                                    // clause text in the query, not just the first one.
                                    newWhereClause += " limit 1 ";
                                    tmpQuery = tmpQuery.Replace(tmpWhereClause.Trim(), newWhereClause);
                                }
                                else
                                {
                                    // Not a substitution string, just replace with where 1 = 1 limit 1
                                    int index = tmpQuery.IndexOf(tmpWhereClause, StringComparison.OrdinalIgnoreCase);
                                    // A clause with no tokens is cut out at its first
                                    // case-insensitive occurrence and replaced with " 1 = 1 limit
                                    // 1 ". This keeps the query syntactically complete while
                                    // dropping its filter. If the clause text cannot be found, the
                                    // query is left unchanged.
                                    if (index != -1)
                                    {
                                        tmpQuery = tmpQuery.Remove(index, tmpWhereClause.Length);
                                        tmpQuery = tmpQuery.Insert(index, " 1 = 1 limit 1 ");
                                    }
                                }
                            }  // End foreach (string tmpWhereClause in theParser.WhereClauses)
                        }

                        // The "limit 1" appended above can end up in front of a union, group by or
                        // order by. These three replacements remove it there. For example, "... 1
                        // = 1 limit 1 order by name" becomes "... 1 = 1 order by name".
                        tmpQuery = Regex.Replace(tmpQuery, @"\s+limit\s+1\s+union\s+", " union ", RegexOptions.IgnoreCase);
                        tmpQuery = Regex.Replace(tmpQuery, @"\s+limit\s+1\s+group\s+by\s+", " group by ", RegexOptions.IgnoreCase);
                        tmpQuery = Regex.Replace(tmpQuery, @"\s+limit\s+1\s+order\s+by\s+", " order by ", RegexOptions.IgnoreCase);

                        theTempODBC.Query = tmpQuery;
                        // RowLimit 1 together with the rewritten query means the sample run
                        // through ODBCQueryByDefn fetches at most one row.
                        theTempODBC.RowLimit = 1;

                        // Run it once
                        theImportData = ODBCQueryByDefn(theTempODBC);

                        // A null query result is replaced with an empty SQLResponse, so the saved
                        // view always carries a results object.
                        theResult.Results.Results = theImportData == null ? new SQLResponse() : theImportData;
                    }
                }

                // Save the published view
                ESManager.ESMgrWeb.ESPublishedODBCSave(theResult);
            }
            catch (Exception e)
            {
                // Any exception, including one from parsing or from the sample run, jumps here
                // before the save, so nothing is stored in that case.
                theResponse.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return theResponse;
        }
        /// <summary>
        /// Delete a named database query
        /// </summary>
        /// <param name="SQLDefn">Definition of the database query</param>
        /// <returns>Any info in the response.</returns>
        public SQLDefnDeleteResponse SQLDefnDelete(ESObjects.SQLDefn SQLDefn)
        {
            SQLDefnDeleteResponse theResponse = new SQLDefnDeleteResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // Sets the same data path as the save does, so the delete works against the same
                // published store.
                ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;

                // The whole definition is passed to the manager. Which of its fields pick the
                // record to delete is decided by ESMgrWeb.
                ESMgrWeb.ESPublishedODBCDelete(SQLDefn);
            }
            catch (Exception e)
            {
                theResponse.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return theResponse;
        }

        /// <summary>
        /// Return a list of database table names available from a connection
        /// </summary>
        /// <returns>A list of database table names in the response</returns>
        public SQLTablesResponse SQLTables()
        {
            SQLTablesResponse theResponse = new SQLTablesResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // Both the connection settings and PublishedODBCs are passed to the
                // provider-specific table-name helper.
                ConnectionStringSettings theConn = GetConnStringSettingsOrThrow();
                string theConnString = theConn.ConnectionString;
                switch (theConn.ProviderName.ToLower())
                {
                    case "oledb":
                        theResponse.Results = SQL.TableNamesGet<OleDbConnection>(theConnString, PublishedODBCs);
                        break;
                    case "odbc":
                        theResponse.Results = SQL.TableNamesGet<OdbcConnection>(theConnString, PublishedODBCs);
                        break;
                    case "sql":
                        theResponse.Results = SQL.TableNamesGet<SqlConnection>(theConnString, PublishedODBCs);
                        break;
                    default:
                        // The same provider switch as in SQLDefnGet: any provider name other than
                        // oledb, odbc or sql ends here and is reported through ErrorInfo.
                        throw new Exception("Unable to get database table names. Unknown provider.");
                }
            }
            catch (Exception e)
            {
                theResponse.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return theResponse;
        }
        /// <summary>
        /// Return a list of database view names available from a connection
        /// </summary>
        /// <returns>A list of database view names in the response</returns>
        public SQLViewsResponse SQLViews()
        {
            SQLViewsResponse theResponse = new SQLViewsResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                ConnectionStringSettings theConn = GetConnStringSettingsOrThrow();
                string theConnString = theConn.ConnectionString;
                switch (theConn.ProviderName.ToLower())
                {
                    case "oledb":
                        // Mirrors SQLTables, but asks the helper for view names instead of table
                        // names.
                        theResponse.Results = SQL.ViewNamesGet<OleDbConnection>(theConnString, PublishedODBCs);
                        break;
                    case "odbc":
                        theResponse.Results = SQL.ViewNamesGet<OdbcConnection>(theConnString, PublishedODBCs);
                        break;
                    case "sql":
                        theResponse.Results = SQL.ViewNamesGet<SqlConnection>(theConnString, PublishedODBCs);
                        break;
                    default:
                        throw new Exception("Unable to get database view names. Unknown provider.");
                }
            }
            catch (Exception e)
            {
                theResponse.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return theResponse;
        }

        /// <summary>
        /// Lists published SQL definitions flagged IsSqlLibrary. It calls no permission check
        /// before reading PublishedODBCs.
        /// </summary>
        public SQLLibrariesResponse SQLLibraries()
        {
            SQLLibrariesResponse theResponse = new SQLLibrariesResponse();
            try
            {
                // Entries with a null ODBCDefn are skipped, and ToList takes a snapshot before the
                // loop. If PublishedODBCs is null, Where throws ArgumentNullException, which ends
                // up in ErrorInfo.
                foreach (ESPublishedSQL pubObject in PublishedODBCs
                    .Where(x => x.ODBCDefn != null && x.ODBCDefn.IsSqlLibrary)
                    .ToList())
                {
                    // Definitions marked IsPublished are listed as PublishedView, and all others
                    // as View.
                    ESObjectType pubType = pubObject.ODBCDefn.IsPublished ? ESObjectType.PublishedView : ESObjectType.View;
                    theResponse.Results.Items.Add(new ESListItem() { Name = pubObject.ODBCDefn.MethodName, Type = pubType });
                }
            }
            catch (Exception e)
            {
                theResponse.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return theResponse;
        }
        /// <summary>
        /// Return a list of stored procedure names available from a connection
        /// </summary>
        /// <returns>A list of stored procedure names in the response</returns>
        public SQLStoredProceduresResponse SQLStoredProcedures()
        {
            SQLStoredProceduresResponse theResponse = new SQLStoredProceduresResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                ConnectionStringSettings theConn = GetConnStringSettingsOrThrow();
                string theConnString = theConn.ConnectionString;
                switch (theConn.ProviderName.ToLower())
                {
                    case "oledb":
                        // Passes PublishedStoredProcedures rather than PublishedODBCs, so the
                        // helper receives the stored-procedure definitions alongside the live
                        // procedure names.
                        theResponse.Results = SQL.StoredProcedureNamesGet<OleDbConnection>(theConnString, PublishedStoredProcedures);
                        break;
                    case "odbc":
                        theResponse.Results = SQL.StoredProcedureNamesGet<OdbcConnection>(theConnString, PublishedStoredProcedures);
                        break;
                    case "sql":
                        theResponse.Results = SQL.StoredProcedureNamesGet<SqlConnection>(theConnString, PublishedStoredProcedures);
                        break;
                    default:
                        throw new Exception("Unable to get stored procedure names. Unknown provider.");
                }
            }
            catch (Exception e)
            {
                theResponse.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return theResponse;
        }
        /// <summary>
        /// Return a list of stored procedure view names relevant to a stored procedure
        /// </summary>
        /// <param name="ProcedureName">The name of the stored procedure</param>
        /// <returns></returns>
        public SQLStoredProcedureViewsResponse SQLStoredProcedureViews(string ProcedureName)
        {
            SQLStoredProcedureViewsResponse theResponse = new SQLStoredProcedureViewsResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());

                // Compares the stored Name, not the method name, with ProcedureName,
                // case-insensitively and without CleanName. A null ProcedureName throws inside the
                // filter as soon as there is an entry to test.
                foreach (ESPublishedStoredProc pubObject in PublishedStoredProcedures
                    .Where(x => x.StoredProcDefn.Name.ToLower() == ProcedureName.ToLower())
                    .ToList())
                {
                    // Each matching definition is listed under its method name, which is used as
                    // both Name and ID.
                    string theName = pubObject.StoredProcDefn.GetMethodName();
                    ESObjectType pubType = pubObject.StoredProcDefn.IsPublished ? ESObjectType.PublishedView : ESObjectType.View;
                    theResponse.Results.Items.Add(new ESListItem() { Name = theName, ID = theName, Type = pubType });
                }
            }
            catch (Exception e)
            {
                theResponse.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return theResponse;
        }

        /// <summary>
        /// Return a list of database views relevant to a table name
        /// </summary>
        /// <param name="TableName">The name of the database table</param>
        /// <returns></returns>
        public SQLTableViewsResponse SQLTableViews(string TableName)
        {
            SQLTableViewsResponse theResponse = new SQLTableViewsResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());

                // Matches published definitions on ParentName, the table they were built from,
                // case-insensitively. One table can therefore list several views.
                foreach (ESPublishedSQL pubObject in PublishedODBCs
                    .Where(x => x.ODBCDefn.ParentName.ToLower() == TableName.ToLower())
                    .ToList())
                {
                    string theName = pubObject.ODBCDefn.GetMethodName();
                    ESObjectType pubType = pubObject.ODBCDefn.IsPublished ? ESObjectType.PublishedView : ESObjectType.View;
                    theResponse.Results.Items.Add(new ESListItem() { Name = theName, ID = theName, Type = pubType });
                }
            }
            catch (Exception e)
            {
                theResponse.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return theResponse;
        }

        /// <summary>
        /// Generate a query from an ODBC definition.
        /// </summary>
        /// <param name="ODBCDefn"></param>
        /// <returns></returns>
        public SQLQueryFromDefnGetResponse SQLQueryFromDefnGet(Stream ODBCDefn)
        {
            SQLQueryFromDefnGetResponse theResponse = new SQLQueryFromDefnGetResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // ODBCDefnExtract turns the stream into a definition. A null result is turned into
                // an exception so the caller gets an error instead of an empty query.
                SQLDefn theDefn = ODBCDefnExtract(ODBCDefn);
                if (theDefn == null)
                {
                    throw new Exception("Unable to parse ODBC definition.");
                }
                // GenerateQuery(false) is the same call SQLDefnSave uses to fill in a missing
                // query, so the text returned here matches what a save would test.
                theResponse.Results = theDefn.GenerateQuery(false);
            }
            catch (Exception e)
            {
                theResponse.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return theResponse;
        }

        /// <summary>
        /// Save a representation of a stored procedure and query results
        /// </summary>
        /// <param name="StoredProcedureDefn"></param>
        /// <returns></returns>
        public SQLStoredProcedureDefnSaveResponse SQLStoredProcedureDefnSave(SQLStoredProcedureDefn StoredProcedureDefn)
        {
            ESResponses.SQLStoredProcedureDefnSaveResponse theResult = new ESResponses.SQLStoredProcedureDefnSaveResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // The caller's definition is wrapped unchanged. Query results are attached to the
                // wrapper below before it is saved.
                ESPublishedStoredProc storedProcRes = new ESPublishedStoredProc() { StoredProcDefn = StoredProcedureDefn };

                // Sets the data path before the manager call, as the other save and delete methods
                // do.
                ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;

                SQLResponse theImportData = null;

                // The procedure is executed only when the definition is flattened and declared to
                // return data. Otherwise nothing is run and an empty SQLResponse is saved.
                if (StoredProcedureDefn.IsFlattened && StoredProcedureDefn.ReturnsData)
                {
                    theImportData = SQLStoredProcByDefn(StoredProcedureDefn);
                }

                // Any exception from the procedure run skips this line and the save after it, and
                // is reported through ErrorInfo.
                storedProcRes.Results.Results = theImportData == null ? new SQLResponse() : theImportData;

                // Save the published view
                ESMgrWeb.SQLPublishedStoredProcSave(storedProcRes);
            }
            catch (Exception e)
            {
                theResult.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return theResult;
        }  // End public SQLStoredProcedureDefnSaveResponse SQLStoredProcedureDefnSave

        /// <summary>
        /// Retrieve a definition of a stored procedure
        /// </summary>
        /// <param name="ProcedureName"></param>
        /// <returns></returns>
        public SQLStoredProcedureDefnGetResponse SQLStoredProcedureDefnGet(string ProcedureName)
        {
            SQLStoredProcedureDefnGetResponse theResponse = new SQLStoredProcedureDefnGetResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // A null or empty ProcedureName returns a response with neither Results nor error.
                if (!string.IsNullOrEmpty(ProcedureName))
                {
                    ESObjects.ESPublishedStoredProc thePublishedDefn = null;
                    if (PublishedStoredProcedures != null)
                    {
                        // Published definitions are matched on GetMethodName against the cleaned
                        // ProcedureName, unlike SQLStoredProcedureViews, which matches on Name. A
                        // stored definition therefore has to be requested by its method name here.
                        thePublishedDefn = PublishedStoredProcedures.FirstOrDefault(x => x.StoredProcDefn.GetMethodName().ToLower() == ProcedureName.CleanName().ToLower());
                    }
                    if (thePublishedDefn != null)
                    {
                        // A published definition always wins. There is no published-only switch
                        // like the one in SQLDefnGet, and the database is consulted only when no
                        // published entry matches.
                        theResponse.Results = thePublishedDefn.StoredProcDefn;
                    }
                    else
                    {
                        // Otherwise, inspect the DB connection to get the stored procedure parameters
                        SQLStoredProcedureDefn theResult = new SQLStoredProcedureDefn();
                        theResult.Name = ProcedureName;
                        // For an unpublished procedure, only the name and the parameter list read
                        // from the live database are returned.
                        ConnectionStringSettings theConn = GetConnStringSettingsOrThrow();
                        string theConnString = theConn.ConnectionString;
                        switch (theConn.ProviderName.ToLower())
                        {
                            case "oledb":
                                theResult.ParameterDefinitions = SQL.StoredProcedureParametersGet<OleDbConnection>(theConnString, ProcedureName);
                                break;
                            case "odbc":
                                theResult.ParameterDefinitions = SQL.StoredProcedureParametersGet<OdbcConnection>(theConnString, ProcedureName);
                                break;
                            case "sql":
                                theResult.ParameterDefinitions = SQL.StoredProcedureParametersGet<SqlConnection>(theConnString, ProcedureName);
                                break;
                            default:
                                throw new Exception("Unable to get stored procedure definition. Unknown provider.");
                        }

                        theResponse.Results = theResult;
                    }
                }
            }
            catch (Exception e)
            {
                theResponse.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return theResponse;
        }  // End SQLStoredProcedureDefnGet

        /// <summary>
        /// Delete a definition of a stored procedure
        /// </summary>
        /// <param name="StoredProcedureDefn"></param>
        /// <returns></returns>
        public SQLStoredProcedureDefnDeleteResponse SQLStoredProcedureDefnDelete(SQLStoredProcedureDefn StoredProcedureDefn)
        {
            SQLStoredProcedureDefnDeleteResponse theResponse = new SQLStoredProcedureDefnDeleteResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // The data path is set before the manager call, matching
                // SQLStoredProcedureDefnSave.
                ESManager.ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;

                ESManager.ESMgrWeb.SQLPublishedStoredProcDelete(StoredProcedureDefn);
            }
            catch (Exception e)
            {
                theResponse.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return theResponse;
        }

        /// <summary>
        /// Execute a stored procedure by its compiled definition
        /// </summary>
        /// <param name="StoredProcedureDefn"></param>
        /// <returns></returns>
        public SQLStoredProcedureExecuteByDefnResponse SQLStoredProcedureExecuteByDefn(Stream StoredProcedureDefn)
        {
            SQLStoredProcedureExecuteByDefnResponse theResponse = new SQLStoredProcedureExecuteByDefnResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // SQLStoredProcDefnExtract reads the request stream. A null definition is turned
                // into an exception so the response carries an error.
                SQLStoredProcedureDefn theDefn = SQLStoredProcDefnExtract(StoredProcedureDefn);
                if (theDefn == null)
                {
                    throw new Exception("Unable to parse stored procedure definition.");
                }
                // Runs the procedure through SQLStoredProcByDefn and returns its SQLResponse
                // directly, without saving anything.
                theResponse.Results = SQLStoredProcByDefn(theDefn);
            }
            catch (Exception e)
            {
                theResponse.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return theResponse;
        }  // End public SQLStoredProcedureExecuteByDefnResponse SQLStoredProcedureExecuteByDefn

        /// <summary>
        /// Execute a stored procedure by its compiled definition - results returned as a JSON or XML string payload
        /// </summary>
        /// <param name="StoredProcedureDefn"></param>
        /// <returns></returns>
        public ESResponses.SQLStoredProcedureExecuteByDefnStringResponse SQLStoredProcedureExecuteByDefnString(Stream StoredProcedureDefn)
        {
            SQLStoredProcedureExecuteByDefnStringResponse theResponse = new SQLStoredProcedureExecuteByDefnStringResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                SQLStoredProcedureDefn theDefn = SQLStoredProcDefnExtract(StoredProcedureDefn);
                if (theDefn == null)
                {
                    throw new Exception("Unable to parse stored procedure definition.");
                }

                // Runs the procedure first. Its result is then wrapped in a published
                // stored-procedure object because that is the input ServiceContractGenerator takes
                // to build a response type.
                SQLResponse theQueryDataResp = SQLStoredProcByDefn(theDefn);

                // Create a mock published view
                ESPublishedStoredProc retData = new ESPublishedStoredProc()
                {
                    Results = new ESObjects.ESResponse()
                    {
                        Results = theQueryDataResp,
                        ErrorInfo = new ESError()
                    },
                    StoredProcDefn = theDefn
                };

                // Just to make dynamic type unique
                if (theDefn.MethodName == null) theDefn.MethodName = "";
                // retData.StoredProcDefn was set to theDefn, so this appends the current tick
                // count to theDefn's MethodName. Each call therefore generates its response type
                // under a name that includes its own tick count.
                retData.StoredProcDefn.MethodName += DateTime.Now.Ticks.ToString();

                // Get the namespaceless object we need for XML serialization
                Type theResponseType = ServiceContractGenerator.GenerateResponseType(retData);
                // AutoMapper copies the ESResponse onto the generated type. That type is what gets
                // serialized, so the output uses its property names.
                object theResponseObj = Mapper.Map(retData.Results, typeof(ESObjects.ESResponse), theResponseType);

                // Serialize the data to the requested output
                if (theDefn.OutputFormat == OutputFormat.JSON)
                {
                    JavaScriptSerializer theSerializer = new JavaScriptSerializer();
                    // JavaScriptSerializer throws once output exceeds MaxJsonLength, whose default
                    // is 2,097,152 characters. Raising it to Int32.MaxValue lets large result sets
                    // serialize.
                    theSerializer.MaxJsonLength = Int32.MaxValue;

                    theResponse.Results = theSerializer.Serialize(theResponseObj);
                }
                else
                {
                    // Any OutputFormat other than JSON falls through to XML. The serializer's
                    // stream is read to the end as a string and disposed by the using block.
                    using (Stream theStream = NamespacelessXmlSerializer.Serialize(theResponseObj, theResponseObj.GetType()))
                    {
                        theResponse.Results = new StreamReader(theStream).ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                theResponse.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return theResponse;
        }  // End public SQLStoredProcedureExecuteByDefnStringResponse SQLStoredProcedureExecuteByDefnString

        #endregion SQL Querying

        #region TM1 Querying

        public TM1ViewAddResponse TM1ViewAdd(ESViewAddRequest Request)
        {
            TM1ViewAddResponse theResponse = new TM1ViewAddResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // Logs in to TM1 before any lookup. A failed login ends the call with an error
                // response.
                TM1Login();

                // Get the parameters we need to generate the new row(s)
                string theCube = Request.CubeName;
                string theView = Request.ViewName;
                // The view name is required, but the cube name is optional and only narrows the
                // lookup below.
                if (string.IsNullOrEmpty(theView))
                {
                    throw new Exception("View name must be specified.");
                }

                ESRow theRowTemplate = null;
                bool isFlatView = false;
                bool fromURLArgs = true;
                OutputFormat format = OutputFormat.JSON;
                // The output format follows the request endpoint: an endpoint named "json", in any
                // case, gives JSON, and every other endpoint gives XML.
                if (HttpUtils.GetEndpoint().ToLower() != "json")
                {
                    format = OutputFormat.XML;
                }

                // Find the corresponding published view
                ESObjects.ESPublishedView thePubView = null;
                if (!string.IsNullOrEmpty(theCube))
                {
                    // With a cube name, both the view method name and the cube must match,
                    // case-insensitively. The cast means a published view whose definition is not
                    // a TM1ViewDefn throws InvalidCastException and is reported as an error.
                    thePubView = PublishedViews
                        .FirstOrDefault(x => x.ViewDefn.GetMethodName().ToLower() == theView.ToLower()
                            && ((ESObjects.TM1ViewDefn)x.ViewDefn).CubeName.ToLower() == theCube.ToLower());
                }
                else
                {
                    // Without a cube name, the first published view with a matching method name is
                    // used, whatever cube it belongs to.
                    thePubView = PublishedViews.FirstOrDefault(x => x.ViewDefn.GetMethodName().ToLower() == theView.ToLower());
                }

                if (thePubView == null)
                {
                    throw new Exception($"Unable to generate new records. Published view [{theView}] for cube [{theCube}] not found.");
                }
                // Get the row template you'll be using for the new records
                if (thePubView.ViewDefn == null)
                {
                    throw new Exception($"Unable to generate new records. No view definition found in published view [{theView}], cube [{theCube}].");
                }

                // Determine the row template embedded in the request
                string tmpRowTemplate = Request.RowTemplate;
                // A row template starting with "<" is treated as XML request data. Any other
                // non-empty template is read as URL-argument data.
                if (!string.IsNullOrEmpty(tmpRowTemplate) && tmpRowTemplate.StartsWith("<"))
                {
                    fromURLArgs = false;
                }
                // A template in the request decides flat versus hierarchical from its own shape,
                // overriding the IsFlattened flag of the published definition.
                if (!string.IsNullOrEmpty(tmpRowTemplate))
                {
                    // If we get a row template in the request, use it to determine
                    // whether this is a flat or hierarchical view. The data in the
                    // request dictates how we build the rows
                    isFlatView = ViewUtils.IsRowFlattened(tmpRowTemplate, fromURLArgs);
                }
                else
                {
                    isFlatView = thePubView.ViewDefn.IsFlattened;
                }

                if (isFlatView)
                {
                    // A flat view needs a stored result whose type is exactly ESView. A subclass
                    // fails this GetType comparison and also raises the error.
                    if (thePubView.Results == null || thePubView.Results.Results == null || thePubView.Results.Results.GetType() != typeof(ESObjects.ESView))
                    {
                        throw new Exception("Unable to generate new records. No view structure found.");
                    }
                    theRowTemplate = ((ESObjects.ESView)thePubView.Results.Results).RowTemplate;
                }
                else
                {
                    // Hierarchical may only have a view definition to generate from
                    // In that case, use the row template provided in the request
                    // to build the row...so we expect the query string / body to contain
                    // fields to fill the row template
                    if (string.IsNullOrEmpty(tmpRowTemplate))
                    {
                        throw new Exception("Unable to generate new records. No row template supplied.");
                    }
                    // For hierarchical views, the template comes solely from the request data,
                    // parsed as XML or URL arguments according to fromURLArgs.
                    theRowTemplate = ViewUtils.RowFromData(tmpRowTemplate, fromURLArgs);
                }
                if (theRowTemplate == null)
                {
                    throw new Exception("Unable to generate new records. No row template found or invalid data.");
                }

                // We have a template row.  Generate the requested number of rows
                List<ESRow> theRows = new List<ESRow>();
                // Each new row is a clone of the template. A NumRecords of zero or less leaves the
                // list empty, and that empty list is still passed to ProcessRows.
                for (int i = 0; i < Request.NumRecords; i++)
                {
                    theRows.Add(theRowTemplate.Clone<ESRow>());
                }

                // Now save the rows
                _tm1ApiManager.ProcessRows(theRows, thePubView.ViewDefn, _esConfig.EmailInfoGet());

                // Flat view?
                if (isFlatView)
                {
                    // This is a flat view.  The return structure is already prescribed
                    // so we'll honor that structure.  First see if the publish result
                    // already has a serialized response (as it would if we had to
                    // generate one already)
                    if (thePubView.ResponseType == null)
                    {
                        // The generated response type is stored on the published view object.
                        // Later calls that reach this point with the same object reuse it instead
                        // of generating it again.
                        thePubView.ResponseType = ServiceContractGenerator.GenerateResponseType(thePubView);
                    }
                    Type rowType = null;
                    try
                    {
                        // Reads the type of Results.RowTemplate on the generated response type. If
                        // either property is missing, GetProperty returns null, and the resulting
                        // exception is rethrown with the view and cube in its message.
                        rowType = thePubView.ResponseType.GetProperty("Results").PropertyType.GetProperty("RowTemplate").PropertyType;
                    }
                    catch (Exception e)
                    {
                        throw new Exception($"Unable to generate new records. Tabular row format for view [{theView}], cube [{theCube}] is unknown. " + e.Message);
                    }

                    int i = 0;
                    object[] results = new object[theRows.Count];
                    foreach (ESRow tmpRow in theRows)
                    {
                        // Each saved row is mapped onto the generated row type, so flat output
                        // uses the same column structure as the published view.
                        results[i++] = Mapper.Map(tmpRow, typeof(ESRow), rowType);
                    }

                    // The mapped rows are serialized as an array in the format chosen from the
                    // endpoint.
                    theResponse.Results = (results).ObjectToString(format);
                }
                else
                {
                    // Otherwise hierarchical view, just send back what we saved in
                    // the view result.
                    theResponse.Results = theRows.ToArray().ObjectToString(format);
                }
            }
            catch (Exception e)
            {
                theResponse.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return theResponse;
        }  // End TM1ViewAdd

        #endregion TM1 Querying

        #region Extract data

        /// <summary>
        /// Returns the entire stream as text from its start. A null or unreadable stream throws
        /// before any read.
        /// </summary>
        private string SQLExtract(Stream Stream)
        {
            if (Stream == null)
            {
                throw new Exception("No SQL provided.");
            }
            if (!Stream.CanRead)
            {
                throw new Exception("Unable to read SQL.");
            }

            // Seek throws NotSupportedException on a non-seekable stream. Disposing the
            // StreamReader also closes the request stream.
            Stream.Seek(0, SeekOrigin.Begin);
            string retString = "";
            using (StreamReader reader = new StreamReader(Stream))
            {
                retString = reader.ReadToEnd();
            }

            return retString;
        }

        /// <summary>
        /// Accepts a view definition as either JSON or XML and returns null only when the JSON
        /// reader yields something other than an ESViewDefn.
        /// </summary>
        private ESViewDefn ESViewDefnExtract(Stream ViewDefn)
        {
            if (ViewDefn == null)
            {
                throw new Exception("Unable to create view. No data provided.");
            }
            if (!ViewDefn.CanRead)
            {
                throw new Exception("Unable to create view. Provided data stream is unreadable.");
            }

            bool isJSON = true;

            ESObjects.ESViewDefn theDefn = null;

            ViewDefn.Seek(0, SeekOrigin.Begin);
            // Only the first byte decides the format. XML that starts with whitespace or a
            // byte-order mark is therefore sent to the JSON reader.
            if (ViewDefn.ReadByte() == (byte)'<')
            {
                isJSON = false;
            }

            // Rewinds after the peek so whichever deserializer runs next sees the whole document.
            ViewDefn.Seek(0, SeekOrigin.Begin);
            if (isJSON)
            {
                DataContractJsonSerializer theSerializer = new DataContractJsonSerializer(typeof(ESObjects.ESViewDefn));
                // The "as" cast yields null rather than throwing if the deserialized object is not
                // an ESViewDefn.
                theDefn = theSerializer.ReadObject(ViewDefn) as ESObjects.ESViewDefn;
            }
            else
            {
                using (XmlReader reader = XmlReader.Create(ViewDefn))
                {
                    string theRoot = "";
                    string theNamesSpace = "";

                    // MoveToContent skips any declaration and comments to reach the root element,
                    // whose name is kept for the deserializer.
                    if (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        theRoot = reader.Name;

                        // Only a default xmlns attribute is read. A root bound through a prefixed
                        // namespace leaves theNamesSpace empty and takes the namespaceless path.
                        if (reader.MoveToAttribute("xmlns"))
                        {
                            theNamesSpace = reader.Value;
                        }
                    }

                    if (string.IsNullOrEmpty(theNamesSpace))
                    {
                        // Without a namespace, the namespaceless deserializer is given the actual
                        // root name, so the root element does not have to carry the type's own
                        // name.
                        theDefn = (ESObjects.ESViewDefn)NamespacelessXmlSerializer.Deserialize(reader, typeof(ESObjects.ESViewDefn), theRoot);
                    }
                    else
                    {
                        // With a namespace, DataContractSerializer is built for that root name and
                        // namespace. MoveToElement moves the reader off the xmlns attribute and
                        // back to the element before reading.
                        DataContractSerializer theSerializer = new DataContractSerializer(typeof(ESObjects.ESViewDefn), theRoot, theNamesSpace);
                        reader.MoveToElement();
                        theDefn = (ESObjects.ESViewDefn)theSerializer.ReadObject(reader);
                    }
                }
            }

            return theDefn;
        }

        /// <summary>
        /// Uses the same JSON-or-XML detection and the same deserialization paths as
        /// ESViewDefnExtract, but produces an ESSubsetDefn and uses subset wording in its errors.
        /// </summary>
        private ESSubsetDefn ESSubsetDefnExtract(Stream SubsetDefn)
        {
            if (SubsetDefn == null)
            {
                throw new Exception("Unable to create subset.  No data provided.");
            }
            if (!SubsetDefn.CanRead)
            {
                throw new Exception("Unable to create subset.  Provided data stream is unreadable.");
            }

            bool isJSON = true;

            ESObjects.ESSubsetDefn theDefn = null;

            SubsetDefn.Seek(0, SeekOrigin.Begin);
            // As with views, a first byte of '<' selects XML and anything else, including leading
            // whitespace, selects JSON.
            if (SubsetDefn.ReadByte() == (byte)'<')
            {
                isJSON = false;
            }

            SubsetDefn.Seek(0, SeekOrigin.Begin);
            if (isJSON)
            {
                DataContractJsonSerializer theSerializer = new DataContractJsonSerializer(typeof(ESObjects.ESSubsetDefn));
                theDefn = theSerializer.ReadObject(SubsetDefn) as ESObjects.ESSubsetDefn;
            }
            else
            {
                using (XmlReader reader = XmlReader.Create(SubsetDefn))
                {
                    string theRoot = "";
                    string theNamesSpace = "";

                    if (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        theRoot = reader.Name;

                        if (reader.MoveToAttribute("xmlns"))
                        {
                            theNamesSpace = reader.Value;
                        }
                    }

                    // An empty default namespace sends the document to the namespaceless
                    // deserializer with the captured root name. Otherwise a DataContractSerializer
                    // bound to that root and namespace is used.
                    if (string.IsNullOrEmpty(theNamesSpace))
                    {
                        theDefn = (ESObjects.ESSubsetDefn)NamespacelessXmlSerializer.Deserialize(reader, typeof(ESObjects.ESSubsetDefn), theRoot);
                    }
                    else
                    {
                        DataContractSerializer theSerializer = new DataContractSerializer(typeof(ESObjects.ESSubsetDefn), theRoot, theNamesSpace);
                        reader.MoveToElement();
                        theDefn = (ESObjects.ESSubsetDefn)theSerializer.ReadObject(reader);
                    }
                }
            }

            return theDefn;
        }
        #endregion Extract data
    }  // End public class ESWeb
}  // End namespace ESWebService
