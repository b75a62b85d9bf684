/*
 * Provides the service's subset and SQL operations, plus the TM1 logout step. Most public
 * operations follow one pattern: create a response object, check the caller with
 * EnsureMethodPermission, log in, call the shared _tm1ApiManager or a database helper, and on any
 * exception store ESErrorGet's result in ErrorInfo instead of throwing. Subset and SQL definitions
 * arrive as streams and are parsed by extract helpers that accept either JSON or XML. Subset reads
 * that return members then call GlobalCacheLoadDimension for that dimension. SQL results are
 * flattened into rows of column-name/value pairs, and one path re-serialises them through a
 * response type generated at run time.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Runtime.Serialization;
using EvviTix.ES;
using ESObjects;
using ESManager;
using ESResponses;
using ESDynamicWCFService;
using RenneNia;
using ESWebService.Utils;

namespace ESWebService
{
    public partial class ESWeb : ESBase, IESWebBase
    {
        #region Methods

        public void Logout(bool forgetCredentials)
        {
            WriteLog(LogLevel.Info, AppSection.Login, "Logging out of TM1");
            // While _refCount is positive, the method returns before anything is touched. The
            // connection stays open and the credentials and passport are kept.
            if (_refCount > 0)
            {
                WriteLog(LogLevel.Debug, AppSection.Login, "Reference count is greater than 0. Logout skipped.");
                return;
            }
            // The shared manager may not exist yet, so it is only disconnected when it is present.
            if (_tm1ApiManager != null)
                _tm1ApiManager.Disconnect();
            // Name and password are cleared only on request, so a later TM1Login can reuse them.
            // The passport below is cleared in every case that gets this far.
            if (forgetCredentials)
            {
                UserName = "";
                Password = "";
            }
            _camPassport = "";
        }

        /// <summary>
        /// Decides whether the current user may use this service. With OData on, the answer is true
        /// at once, with no login and no group lookup. Otherwise it logs in and returns true if the
        /// user belongs to any one of the four named groups.
        /// </summary>
        private bool IsAdmin()
        {
            if (_useOdata) return true;
            // Both guards throw instead of returning false, so a caller sees a missing manager or
            // an empty user name as an error, not as a refusal.
            if (_tm1ApiManager == null) throw new Exception("Unable to check user group. API manager is empty.");
            TM1Login();
            if (string.IsNullOrEmpty(_userName)) throw new Exception("Unable to check user group. User name is empty.");
            return _tm1ApiManager.TM1IsClientInGroup(_userName, "ADMIN") 
                || _tm1ApiManager.TM1IsClientInGroup(_userName, "TM1ConnectUser") 
                || _tm1ApiManager.TM1IsClientInGroup(_userName, "ESAdmin") 
                || _tm1ApiManager.TM1IsClientInGroup(_userName, "ESUser");
        }

        /// <summary>
        /// Loads every member of a dimension, with all of its attributes, into the data cache. It
        /// runs on its own TM1APINetManager, so the shared _tm1ApiManager and its session are never
        /// used here.
        /// </summary>
        public void TM1DimensionAddToCache(string DimName)
        {
            var apiManager = default(TM1APINet.TM1APINetManager);
            try
            {
                // The private manager is built and initialised from the Global configuration,
                // cache and default connection. TM1Login is then called with it, so the login
                // applies to this instance.
                apiManager = new TM1APINet.TM1APINetManager(
                    Lang: Global.GetLanguage(), 
                    Logger: Global.GetLogger()
                    );

                apiManager.Initialize(
                    Config: Global.GetConfig(), 
                    Cache: Global.GetDataCache(), 
                    ConnectionName: Global.GetDefaultConnectionName()
                    );

                TM1Login(true, apiManager);

                // The member request below gets every attribute name of the dimension, so the
                // cached members carry all attributes.
                var listAttrnames = apiManager.TM1DimensionAttributes(DimName).Select(x => x.Name).ToList();
                // TM1SubsetAll selects the whole dimension. For example, DimName "Region" gives
                // TM1SubsetAll([Region]).
                var mdx = $"TM1SubsetAll([{DimName}])";

                // The member list that comes back is thrown away. The call is made only for its
                // addToCache side effect.
                apiManager                
                    .TM1DimensionMembersByMDX(
                        DimName: DimName,
                        MDX: mdx,
                        sort: default(ESSubsetSortDirection),
                        sAttributes: listAttrnames,
                        addToCache: true
                        )
                    ;

            } catch (Exception exInit)
            {
                // Failures are logged and swallowed, so callers get no signal that the cache was
                // not filled.
                WriteLog(LogLevel.Error, AppSection.Cache, $"Unable to get the entire subset for dimension [{DimName}]. {exInit.Message}", exInit.StackTrace);
            }
            finally
            {
                // Disconnect errors are ignored, so cleanup can never hide the outcome of the load
                // above.
                try
                {
                    if(apiManager != null) apiManager.Disconnect();
                }
                catch { }
            }
        }

        public TM1SubsetByMDXResponse TM1SubsetByMDX(string DimName, string MDX, bool BreakHierarchy, 
            string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            var response = new TM1SubsetByMDXResponse();
            try
            {
                EnsureMethodPermission(System.Reflection.MethodBase.GetCurrentMethod());
                TM1Login();
                // The five attribute names pass straight through to the manager, which fills the
                // returned members from them.
                response.Results = _tm1ApiManager.TM1SubsetByMDX(DimName, MDX, BreakHierarchy, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
                
                // The dimension is cached only after the MDX call succeeds. If that call throws,
                // the error goes to ErrorInfo and no cache load happens.
                GlobalCacheLoadDimension(DimName);
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return response;
        }
        
        /// <summary>
        /// Returns a subset definition. Unless IgnorePublished is true, the published definitions
        /// are tried first, and the TM1 server is asked only when none matches.
        /// </summary>
        public TM1SubsetDefnGetResponse TM1SubsetDefnGet(string DimName, string SubsetName, bool IgnorePublished)
        {
            var response = new TM1SubsetDefnGetResponse();
            try
            {
                EnsureMethodPermission(System.Reflection.MethodBase.GetCurrentMethod());
                ESSubsetDefn subset = null;

                if(IgnorePublished == false)
                {
                    // The data path is set on ESMgrWeb before PublishedSubsets is read.
                    ESMgrWeb.ESWebDataPath = Utils.PathUtils.ESWebDataPath;
                    // A match needs two things, both compared case-insensitively: the definition's
                    // method name must equal the cleaned SubsetName, and the dimension must equal
                    // DimName. For example, a request for "region" with dimension "REGION" can
                    // match a definition stored under "Region".
                    subset = PublishedSubsets.FirstOrDefault(x => x.GetMethodName().ToLower() == TextUtils.CleanName(SubsetName).ToLower() 
                        && x.DimName.ToLower() == DimName.ToLower());
                }

                // This also covers IgnorePublished being true, because subset is still null at
                // that point.
                if (subset == null)
                {
                    TM1Login();
                    subset = _tm1ApiManager.TM1SubsetDefnGet(DimName, SubsetName, false);
                }
                response.Results = subset;
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return response;
        }

        public TM1SubsetDefnValidateResponse TM1SubsetDefnValidate(Stream SubsetDefn)
        {
            var response = new TM1SubsetDefnValidateResponse();
            try
            {
                EnsureMethodPermission(System.Reflection.MethodBase.GetCurrentMethod());
                // Validation here just means parsing. The parsed definition is returned, or the
                // parse error is reported through ErrorInfo.
                response.Results = ESSubsetDefnExtract(SubsetDefn);
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return response;
        }

        [AdminMethod]
        public TM1SubsetDefnSaveResponse TM1SubsetDefnSave(ESSubsetDefn subsetDefn)
        {
            var response = new TM1SubsetDefnSaveResponse();
            try
            {
                EnsureMethodPermission(System.Reflection.MethodBase.GetCurrentMethod());
                // The definition is stamped with the current version string before it is saved.
                subsetDefn.Version = GetVersionString();
                ESMgrWeb.ESPublishedSubsetSave(subsetDefn);
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return response;
        }

        [AdminMethod]
        public TM1SubsetDefnDeleteResponse TM1SubsetDefnDelete(ESSubsetDefn subsetDefn)
        {
            var response = new TM1SubsetDefnDeleteResponse();
            try
            {
                EnsureMethodPermission(System.Reflection.MethodBase.GetCurrentMethod());
                ESMgrWeb.ESPublishedSubsetDelete(subsetDefn);
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return response;
        }

        public TM1SubsetByDefnResponse TM1SubsetByDefn(Stream SubsetDefn)
        {
            var response = new TM1SubsetByDefnResponse();
            try
            {
                EnsureMethodPermission(System.Reflection.MethodBase.GetCurrentMethod());
                TM1Login();
                // The stream is parsed after login. A null parse result leaves Results unset and
                // ErrorInfo empty.
                var subsetDefn = ESSubsetDefnExtract(SubsetDefn);
                if (subsetDefn != null)
                {
                    response.Results = _tm1ApiManager.TM1SubsetByDefn(subsetDefn, false, false);
                    // The dimension cache is loaded only for non-OData connections and only when
                    // the definition names a dimension.
                    if (!_useOdata && !string.IsNullOrEmpty(subsetDefn.DimName))
                        GlobalCacheLoadDimension(subsetDefn.DimName);
                }
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return response;
        }

        public TM1SubsetByDefnJSONResponse TM1SubsetByDefnJSON(Stream SubsetDefn)
        {
            var response = new TM1SubsetByDefnJSONResponse();
            try
            {
                EnsureMethodPermission(System.Reflection.MethodBase.GetCurrentMethod());
                TM1Login();
                var subsetDefn = ESSubsetDefnExtract(SubsetDefn);
                if (subsetDefn != null)
                {
                    // The limit is raised to int.MaxValue, so large subset results do not fail
                    // during serialisation.
                    var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    serializer.MaxJsonLength = int.MaxValue;
                    response.Results = serializer.Serialize(_tm1ApiManager.TM1SubsetByDefn(subsetDefn, false, false));

                    // Unlike the stream-to-object variant above, this load does not depend on
                    // _useOdata.
                    if (!string.IsNullOrEmpty(subsetDefn.DimName))
                        GlobalCacheLoadDimension(subsetDefn.DimName);
                }
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Internal overloads that run a definition without a permission check. The second one can
        /// override parts of the definition with named parameters first.
        /// </summary>
        private TM1SubsetByDefnResponse TM1SubsetByDefn(ESSubsetDefn subsetDefn)
        {
            return TM1SubsetByDefn(subsetDefn, null);
        }

        private TM1SubsetByDefnResponse TM1SubsetByDefn(ESSubsetDefn subsetDefn, ParameterList parameters)
        {
            var response = new TM1SubsetByDefnResponse();
            try
            {
                TM1Login();
                ESSubsetDefn subset = subsetDefn;
                // With no parameters, the passed definition runs as given. Otherwise changes are
                // made to the object returned by Clone, not to subsetDefn.
                if (parameters != null)
                {
                    subset = subsetDefn.Clone<ESSubsetDefn>();

                    foreach (var parameter in parameters)
                    {
                        // Parameters with a null value are skipped.
                        if (parameter.ParamValue != null && (!string.IsNullOrEmpty(parameter.ParamName) || parameter.ParamName.ToLower() == "dimname")) {
                            // Names are compared in lower case. "members", "subset" and "mdx" each
                            // pick the member source and clear the other two sources and the
                            // library. For example, a "members" value of "A;B;C" gives a list of
                            // three members, and MDX, Subset and Library become empty.
                            switch (parameter.ParamName.ToLower())
                            {
                                case "members":
                                    subset.MDX = "";
                                    subset.Subset = "";
                                    subset.Library = null;
                                    subset.Members = new ESDimensionMemberList(parameter.ParamValue.ToString().Split(';'));
                                    // continue skips the library lookup, because these three names
                                    // are never treated as library parameters.
                                    continue;
                                case "subset":
                                    subset.Subset = parameter.ParamValue.ToString();
                                    subset.MDX = "";
                                    subset.Library = null;
                                    subset.Members = new ESDimensionMemberList();
                                    continue;
                                case "mdx":
                                    subset.MDX = parameter.ParamValue.ToString();
                                    subset.Subset = "";
                                    subset.Library = null;
                                    subset.Members = new ESDimensionMemberList();
                                    continue;
                                default:
                                    break;
                            }
                            // Any other name is matched, case-insensitively, against the library's
                            // parameters. Names with no match are ignored, as is every parameter
                            // when there is no library or no parameter list.
                            if (subset.Library != null)
                            {
                                if (subset.Library.Parameters != null)
                                {
                                    var sParam = subset.Library.Parameters.FirstOrDefault(x => x.Name.ToLower() == parameter.ParamName.ToLower());
                                    if (sParam != null)
                                    {
                                        // An existing value is kept when it parses as a number and
                                        // the incoming value is empty. For example, an original of
                                        // "12" with an incoming "" stays "12". An original of
                                        // "abc" with an incoming "" becomes "".
                                        var dblDummy = 0.0; // required for double.TryParse
                                                            // Do not replace the param if the original param is not empty and the new param is empty.
                                        if (!string.IsNullOrEmpty(sParam.Value) && string.IsNullOrEmpty(parameter.ParamValue.ToString()) && double.TryParse(sParam.Value.ToString(), out dblDummy))
                                            continue;

                                        sParam.Value = parameter.ParamValue.ToString();
                                    }
                                }
                            }
                        }
                    }
                }

                // The definition runs after all parameters are applied. If a "members", "subset"
                // or "mdx" parameter came after a library parameter in the list, it has already
                // cleared the library.
                response.Results = _tm1ApiManager.TM1SubsetByDefn(subset, false, false);
                if (!string.IsNullOrEmpty(subset.DimName))
                    GlobalCacheLoadDimension(subset.DimName);
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return response;
        }

        public TM1SubsetExpressionGetResponse TM1SubsetExpressionGet(string DimName, string SubsetName)
        {
            var response = new TM1SubsetExpressionGetResponse();
            try
            {
                EnsureMethodPermission(System.Reflection.MethodBase.GetCurrentMethod());
                TM1Login();
                // The manager's expression result is returned as is. The final false argument is
                // passed straight to the manager.
                response.Results = _tm1ApiManager.TM1SubsetExpression(DimName, SubsetName, false);
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return response;
        }

        public TM1SubsetMembersResponse TM1SubsetMembers(string DimName, string SubsetName, bool BreakHierarchy,
            string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            var response = new TM1SubsetMembersResponse();
            try
            {
                EnsureMethodPermission(System.Reflection.MethodBase.GetCurrentMethod());
                TM1Login();
                // Members come back with up to five attribute values. The dimension is cached only
                // when this call succeeds.
                response.Results = _tm1ApiManager.TM1SubsetMembers(DimName, SubsetName, BreakHierarchy, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5, false);

                GlobalCacheLoadDimension(DimName);
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return response;
        }

        public TM1SubsetSizeGetResponse TM1SubsetSizeGet(string DimName, string SubsetName)
        {
            var response = new TM1SubsetSizeGetResponse();
            try
            {
                EnsureMethodPermission(System.Reflection.MethodBase.GetCurrentMethod());
                TM1Login();
                // No cache load follows, because only a size comes back.
                response.Results = _tm1ApiManager.TM1SubsetSizeGet(DimName, SubsetName);
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return response;
        }

        public TM1PublishedSubsetListGetResponse TM1PublishedSubsetListGet()
        {
            var response = new TM1PublishedSubsetListGetResponse();
            try
            {
                EnsureMethodPermission(System.Reflection.MethodBase.GetCurrentMethod());
                // Only definitions flagged IsPublished are listed, even though PublishedSubsets
                // can contain others.
                response.Results = PublishedSubsets.Where(x => x.IsPublished).ToList();
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Reads the SQL dialect name. First it looks in the connection string keyed by this host's
        /// DNS name plus ":db", then falls back to the DefaultDBSyntax app setting.
        /// </summary>
        private string DBSyntaxGet()
        {
            System.Configuration.ConnectionStringSettings connectionStringSettings = System.Web.Configuration.WebConfigurationManager.ConnectionStrings[System.Net.Dns.GetHostName() + ":db"];
            string retVal = "";
            if (connectionStringSettings != null)
            {
                string syntax = "syntax=";
                int index = -1;
                if (!string.IsNullOrEmpty(connectionStringSettings.ConnectionString))
                {
                    // The key is found without regard to case, and everything after "syntax=" up
                    // to the end of the string is returned. For example, "Server=x;Syntax=TSQL"
                    // gives "TSQL".
                    if ((index = connectionStringSettings.ConnectionString.ToLower().IndexOf(syntax)) != -1)
                        retVal = connectionStringSettings.ConnectionString.Substring(index + syntax.Length);
                }
            }
            // The fallback applies both when the key is missing and when "syntax=" is followed by
            // nothing. It can return null if the app setting is also absent.
            if (string.IsNullOrEmpty(retVal))
                retVal = System.Web.Configuration.WebConfigurationManager.AppSettings["DefaultDBSyntax"];
            return retVal;
        }

        /// <summary>
        /// Parses a SQL definition from JSON or XML. The stream must support seeking, because it is
        /// rewound before the format check and again before parsing.
        /// </summary>
        private SQLDefn ODBCDefnExtract(Stream ODBCDefn)
        {
            if (ODBCDefn == null)
                throw new Exception("Unable to create ODBC. No data provided.");

            if (!ODBCDefn.CanRead)
                throw new Exception("Unable to create ODBC. Provided data stream is unreadable.");

            var useJSON = true;
            SQLDefn retVal = null;

            ODBCDefn.Seek(0, SeekOrigin.Begin);
            // The first byte alone decides the format: "<" means XML, and anything else, including
            // whitespace or a byte-order mark, is read as JSON.
            if (ODBCDefn.ReadByte() == '<')
                useJSON = false;

            // This rewind puts back the byte consumed by ReadByte, so the serialiser sees the
            // whole document.
            ODBCDefn.Seek(0, SeekOrigin.Begin);
            if (useJSON)
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(SQLDefn));
                retVal = serializer.ReadObject(ODBCDefn) as SQLDefn;
            }
            else
            {
                using (XmlReader reader = XmlReader.Create(ODBCDefn))
                {
                    string elementName = "";
                    string elementNS = "";
                    // The root element's name and its xmlns attribute, if any, decide which XML
                    // serialiser is used.
                    if (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        elementName = reader.Name;
                        if (reader.MoveToAttribute("xmlns"))
                            elementNS = reader.Value;
                    }
                    // With no namespace, the root element name is passed to
                    // NamespacelessXmlSerializer. With a namespace, a DataContractSerializer is
                    // built for that exact name and namespace.
                    if (string.IsNullOrEmpty(elementNS))
                        retVal = NamespacelessXmlSerializer.Deserialize(reader, typeof(SQLDefn), elementName) as SQLDefn;
                    else
                    {
                        DataContractSerializer serializer = new DataContractSerializer(typeof(SQLDefn), elementName, elementNS);
                        // MoveToAttribute left the reader on the xmlns attribute. ReadObject needs
                        // it back on the root element.
                        reader.MoveToElement();
                        retVal = serializer.ReadObject(reader) as SQLDefn;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same JSON-or-XML parsing as ODBCDefnExtract, for stored procedure definitions. It has
        /// the same need for a seekable stream.
        /// </summary>
        private SQLStoredProcedureDefn SQLStoredProcDefnExtract(Stream defn)
        {
            if (defn == null)
                throw new Exception("Unable to create stored procedure definition. No data provided.");

            if (!defn.CanRead)
                throw new Exception("Unable to create stored procedure definition. Provided data stream is unreadable.");

            var useJSON = true;
            SQLStoredProcedureDefn retVal = null;

            defn.Seek(0, SeekOrigin.Begin);
            if (defn.ReadByte() == '<')
                useJSON = false;

            defn.Seek(0, SeekOrigin.Begin);
            if (useJSON)
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(SQLStoredProcedureDefn));
                retVal = serializer.ReadObject(defn) as SQLStoredProcedureDefn;
            }
            else
            {
                using (XmlReader reader = XmlReader.Create(defn))
                {
                    string elementName = "";
                    string elementNS = "";
                    if (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        elementName = reader.Name;
                        if (reader.MoveToAttribute("xmlns"))
                            elementNS = reader.Value;
                    }
                    if (string.IsNullOrEmpty(elementNS))
                        retVal = NamespacelessXmlSerializer.Deserialize(reader, typeof(SQLStoredProcedureDefn), elementName) as SQLStoredProcedureDefn;
                    else
                    {
                        DataContractSerializer serializer = new DataContractSerializer(typeof(SQLStoredProcedureDefn), elementName, elementNS);
                        reader.MoveToElement();
                        retVal = serializer.ReadObject(reader) as SQLStoredProcedureDefn;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Runs a SQL definition against the configured database and returns the rows as lists of
        /// column-name/value pairs. It also reports whether ParentName is a table or a view.
        /// </summary>
        private SQLResponse ODBCQueryByDefn(SQLDefn ODBCDefn)
        {
            var sqlResponse = new SQLResponse();
            sqlResponse.MethodName = ODBCDefn.GetMethodName();
            System.Data.DataTable dt = null;
            System.Data.DataTableReader dtr = null;
            var type = SQLObjectType.Undefined;

            var connStringSettins = GetConnStringSettingsOrThrow();
            var cs = connStringSettins.ConnectionString;

            // The dialect is set before the query is generated, so GenerateQuery can use it.
            ODBCDefn.DBSyntax = DBSyntaxGet();
            // A query written by the caller takes priority. The definition only builds one when
            // Query is empty.
            if (string.IsNullOrEmpty(ODBCDefn.Query))
                ODBCDefn.Query = ODBCDefn.GenerateQuery(false);

            // Check for dynamic substitution
            var regex = new System.Text.RegularExpressions.Regex(@"\${.+?\:(.+?)\}", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            // Each ${name:value} placeholder is replaced by the text after its colon. For example,
            // "WHERE r='${Region:North}'" becomes "WHERE r='North'".
            foreach (System.Text.RegularExpressions.Match match in regex.Matches(ODBCDefn.Query))
            {
                var result = match.Result("$1");
                ODBCDefn.Query = ODBCDefn.Query.Replace(match.Value, result);
            }

            // A row limit of zero or below means no limit is applied.
            if (ODBCDefn.RowLimit > 0)
            {
                ODBCDefn.SetRecordLimit(ODBCDefn.RowLimit, true);
            }

            try
            {
                // The provider name picks the ADO.NET connection type, compared
                // case-insensitively. Any provider other than oledb, odbc or sql throws.
                switch (connStringSettins.ProviderName.ToLower())
                {
                    case "oledb":
                        dt = Utils.SQL.RunQuery<System.Data.OleDb.OleDbConnection>(cs, ODBCDefn.Query);
                        type = Utils.SQL.ObjectTypeGet<System.Data.OleDb.OleDbConnection>(cs, ODBCDefn.ParentName);
                        break;
                    case "odbc":
                        dt = Utils.SQL.RunQuery<System.Data.Odbc.OdbcConnection>(cs, ODBCDefn.Query);
                        type = Utils.SQL.ObjectTypeGet<System.Data.Odbc.OdbcConnection>(cs, ODBCDefn.ParentName);
                        break;
                    case "sql":
                        dt = Utils.SQL.RunQuery<System.Data.SqlClient.SqlConnection>(cs, ODBCDefn.Query);
                        type = Utils.SQL.ObjectTypeGet<System.Data.SqlClient.SqlConnection>(cs, ODBCDefn.ParentName);
                        break;
                    default:
                        throw new Exception("Unable to run database query. Unknown provider.");
                }
            }
            catch (Exception ex) {
                // The query text goes into the message, and the provider error is kept as the
                // inner exception.
                throw new Exception($"Error in SQL: {ODBCDefn.Query}.", ex);
            }

            // If ParentName is neither a table nor a view, both TableName and ViewName are left
            // unset.
            if (type == SQLObjectType.Table)
                sqlResponse.TableName = ODBCDefn.ParentName;
            else if (type == SQLObjectType.View)
                sqlResponse.ViewName = ODBCDefn.ParentName;

            dtr = new System.Data.DataTableReader(dt);
            while (dtr.Read())
            {
                List<SerializableTuple> row = new List<SerializableTuple>();
                for (int i = 0; i < dtr.FieldCount; i++)
                {
                    object value = dtr[i];
                    // Only string, int, double and float values are kept as they are. Every other
                    // non-null value becomes its ToString text, so a long 5 becomes "5" and a
                    // decimal 1.5 becomes "1.5".
                    if (value != null && value.GetType() != typeof(string) && value.GetType() != typeof(int) && value.GetType() != typeof(double) && value.GetType() != typeof(float))
                        value = value.ToString();
                    row.Add(new SerializableTuple(dtr.GetName(i), value));
                }
                sqlResponse.RowSet.Rows.Add(row);
                // RowCount is counted here by hand, one for each row added.
                sqlResponse.RowSet.RowCount++;
            }
            return sqlResponse;
        }

        /// <summary>
        /// Runs a stored procedure with the definition's parameters and converts the rows the same
        /// way ODBCQueryByDefn does. There is no query rewriting and no row limit.
        /// </summary>
        private SQLResponse SQLStoredProcByDefn(SQLStoredProcedureDefn defn)
        {
            var sqlResponse = new SQLResponse();
            sqlResponse.MethodName = defn.GetMethodName();
            sqlResponse.ProcedureName = defn.Name;
            System.Data.DataTable dt = null;
            System.Data.DataTableReader dtr = null;

            var connStringSettins = GetConnStringSettingsOrThrow();
            var cs = connStringSettins.ConnectionString;

            // Provider matching is the same as in ODBCQueryByDefn. Here, however, provider errors
            // are not wrapped.
            switch (connStringSettins.ProviderName.ToLower())
            {
                case "oledb":
                    dt = Utils.SQL.StoredProcedureExecute<System.Data.OleDb.OleDbConnection>(cs, defn.Name, defn.ParameterDefinitions);
                    break;
                case "odbc":
                    dt = Utils.SQL.StoredProcedureExecute<System.Data.Odbc.OdbcConnection>(cs, defn.Name, defn.ParameterDefinitions);
                    break;
                case "sql":
                    dt = Utils.SQL.StoredProcedureExecute<System.Data.SqlClient.SqlConnection>(cs, defn.Name, defn.ParameterDefinitions);
                    break;
                default:
                    throw new Exception("Unable to execute stored procedure. Unknown provider.");
            }

            dtr = new System.Data.DataTableReader(dt);
            while (dtr.Read())
            {
                List<SerializableTuple> row = new List<SerializableTuple>();
                for (int i = 0; i < dtr.FieldCount; i++)
                {
                    object value = dtr[i];
                    // The same value conversion as in the query path, so both paths return
                    // matching row shapes.
                    if (value != null && value.GetType() != typeof(string) && value.GetType() != typeof(int) && value.GetType() != typeof(double) && value.GetType() != typeof(float))
                        value = value.ToString();
                    row.Add(new SerializableTuple(dtr.GetName(i), value));
                }
                sqlResponse.RowSet.Rows.Add(row);
                sqlResponse.RowSet.RowCount++;
            }
            return sqlResponse;
        }

        public SQLQueryByDefnResponse SQLQueryByDefn(Stream SQLDefn)
        {
            var response = new SQLQueryByDefnResponse();
            try
            {
                EnsureMethodPermission(System.Reflection.MethodBase.GetCurrentMethod());
                var odbcDefn = ODBCDefnExtract(SQLDefn);
                // A null parse result is turned into an error, so ODBCQueryByDefn is never handed
                // null.
                if (odbcDefn == null)
                    throw new Exception("Unable to parse SQL definition.");

                response.Results = ODBCQueryByDefn(odbcDefn);
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return response;
        }

        public SQLQueryByDefnStringResponse SQLQueryByDefnString(Stream SQLDefn)
        {
            var response = new SQLQueryByDefnStringResponse();
            try
            {
                EnsureMethodPermission(System.Reflection.MethodBase.GetCurrentMethod());
                var odbcDefn = ODBCDefnExtract(SQLDefn);
                if (odbcDefn == null)
                    throw new Exception("Unable to parse ODBC definition.");

                // The query runs first. Its result is then wrapped in an ESPublishedSQL so a
                // response type can be generated for it.
                var result = ODBCQueryByDefn(odbcDefn);

                var publishedSQL = new ESPublishedSQL()
                {
                    Results = new ESObjects.ESResponse()
                    {
                        Results = result,
                        ErrorInfo = new ESError()
                    },
                    ODBCDefn = odbcDefn
                };

                // A null MethodName becomes empty before the tick count is added.
                if (publishedSQL.ODBCDefn.MethodName == null) publishedSQL.ODBCDefn.MethodName = "";
                // Adding the current tick count gives the generated response type a name that
                // changes from call to call.
                publishedSQL.ODBCDefn.MethodName += DateTime.Now.Ticks.ToString();
                Type t = ServiceContractGenerator.GenerateResponseType(publishedSQL);

                // AutoMapper copies the ESResponse wrapper into an instance of the generated type.
                // That instance is what gets serialised.
                object ret = AutoMapper.Mapper.Map(publishedSQL.Results, typeof(ESResponse), t);

                // The definition's OutputFormat chooses JSON through JavaScriptSerializer, with no
                // length cap. Any other format is written as XML without namespaces.
                if (odbcDefn.OutputFormat == OutputFormat.JSON)
                {
                    var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    serializer.MaxJsonLength = int.MaxValue;
                    response.Results = serializer.Serialize(ret);
                }
                else
                    using (Stream s = NamespacelessXmlSerializer.Serialize(ret, ret.GetType()))
                        response.Results = new StreamReader(s).ReadToEnd();
                
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return response;
        }

        public SQLDefnValidateResponse SQLDefnValidate(Stream SQLDefn)
        {
            var response = new SQLDefnValidateResponse();
            try
            {
                EnsureMethodPermission(System.Reflection.MethodBase.GetCurrentMethod());
                // As with subsets, validation only parses the stream and returns the parsed
                // definition.
                response.Results = ODBCDefnExtract(SQLDefn);
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return response;
        }

        public SQLStoredProcedureDefnValidateResponse SQLStoredProcedureDefnValidate(Stream StoredProcedureDefn)
        {
            var response = new SQLStoredProcedureDefnValidateResponse();
            try
            {
                EnsureMethodPermission(System.Reflection.MethodBase.GetCurrentMethod());
                // Stored procedure definitions are checked by parsing only. Nothing is run against
                // the database.
                response.Results = SQLStoredProcDefnExtract(StoredProcedureDefn);
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return response;
        }
        #endregion
    }
}
