/*
 * Dispatches a named web-service call and shapes its response. Invoke waits for initialization,
 * redirects metadata and WSDL requests, and logs the call. It then resolves the name in this
 * order: a published object (view, SQL, stored procedure, subset or process), then the special
 * name "esviewbysql", then a public instance method found by reflection. The published SQL and
 * stored-procedure handlers clone their definition and apply query-string values to the clone.
 * They execute it, cache a generated response type on the published object, and map the results
 * into that type with AutoMapper. Invoke returns responses as they are for SOAP URLs and for
 * Stream results; any other response is written as JSON into a piped stream.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Web;
using System.Reflection;
using EvviTix.ES;
using ESObjects;
using ESWebService.Utils;
using RenneNia;
using System.Text.RegularExpressions;
using AutoMapper;
using ESDynamicWCFService;
using System.IO.Compression;
using System.ServiceModel.Web;

namespace ESWebService {
    public partial class ESWeb : ESBase, IESWebBase {
        /// <summary>
        /// Success and failure both produce a return value. Exceptions from any step, including the
        /// dispatched handlers, are caught below and become an error response instead of
        /// propagating.
        /// </summary>
        public object Invoke(string methodName, ParameterList methodParams) {
            // Stays true when there is no HttpContext, so callers outside an HTTP request also get
            // non-Stream results wrapped in a piped stream.
            var usePipedResponse = true;

            // Calls named tm1logout, in any letter case, leave the reference count unchanged. Only
            // the catch block below decrements it.
            if (methodName.ToLower() != "tm1logout") {
                _refCount++;
            }
            try {
                // Blocks on the wait handle until initialization signals it.
                if (!_isInitialized) {
                    _initWaitHandle.WaitOne();
                }
                ESBase result;

                if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.Url != null && HttpContext.Current.Request.Url.AbsoluteUri != null) {
                    // Redirects a metadata request to the lower-cased URL with "?wsdl" in place of
                    // "/$metadata". For example, ".../ESWeb.svc/$metadata" becomes
                    // ".../esweb.svc?wsdl". Returning null ends the call without dispatching
                    // anything.
                    if (HttpContext.Current.Request.Url.AbsoluteUri.ToLower().EndsWith("/$metadata")) {
                        HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsoluteUri.ToLower().Replace("/$metadata", "?wsdl"));
                        return null;
                    } else if (HttpContext.Current.Request.Url.AbsoluteUri.ToLower().EndsWith("?wsdl")) {
                        // Rebuilds the WSDL URL from scheme, host, explicit port and execution
                        // file path, so any extra path info and other query text are dropped.
                        var url = String.Format("{0}://{1}:{2}{3}?wsdl", HttpContext.Current.Request.Url.Scheme, HttpContext.Current.Request.Url.Host, HttpContext.Current.Request.Url.Port, HttpContext.Current.Request.CurrentExecutionFilePath);
                        HttpContext.Current.Response.Redirect(url);
                        return null;
                    }
                    // Only URLs containing ".svc/soap" turn piping off, so SOAP callers receive
                    // the raw response object.
                    usePipedResponse = !HttpContext.Current.Request.Url.AbsoluteUri.ToLower().Contains(".svc/soap");
                }
                UpdateLog();
                if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.Url != null) {
                    WriteLog(LogLevel.Debug, AppSection.Services, "Method [" + methodName + "] - Invoked", HttpContext.Current.Request.Url.ToString());
                } else {
                    WriteLog(LogLevel.Debug, AppSection.Services, "Method [" + methodName + "] - Invoked");
                }
                object responseObj = null;
                // Only the first parameter is inspected. If its value derives from ESBase, it is
                // serialized and logged as a one-item list under the same name; otherwise the
                // whole list is logged. Any failure here is swallowed.
                if (methodParams != null && IsLogEnabled(AppSection.Services, LogLevel.Debug)) {
                    try {
                        var methodParam = methodParams.FirstOrDefault();
                        if (methodParam != null && methodParam.ParamValue != null) {
                            Type t = methodParam.ParamValue.GetType();
                            if (t.IsSubclassOf(typeof(ESBase))) {
                                var s = RenneNia.MiscUtils.SerializeToString(methodParam.ParamValue);
                                var lp = new Parameter();
                                lp.ParamName = methodParam.ParamName;
                                lp.ParamValue = s;
                                var plist = new ParameterList { lp };
                                WriteLog(LogLevel.Debug, AppSection.Services, "Method [" + methodName + "] - Parameters", plist);
                            } else {
                                WriteLog(LogLevel.Debug, AppSection.Services, "Method [" + methodName + "] - Parameters", methodParams);
                            }
                        }
                    } catch {
                        // something went wrong here but we don't really care as the affected object is debug only...
                    }
                }
                ESManager.ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;

                // A published object with this name takes precedence over both "esviewbysql" and a
                // reflected method of the same name.
                result = ESManager.ESMgrWeb.FindPublishedObject(methodName);
                if (result != null) {
                    // Published handlers are fed from the query string, not from methodParams.
                    var queryParamNames = HttpUtils.QueryStringParamNamesGet();
                    var queryParamValues = HttpUtils.QueryStringParamValuesGet();
                    var queryStrParams = new ParameterList(queryParamNames, queryParamValues);
                    // The type checks are exact comparisons, so a subclass of these types matches
                    // no branch and the response stays null.
                    if (result.GetType() == typeof(ESPublishedView)) {
                        responseObj = InvokePublishedView((ESPublishedView)result, queryStrParams, usePipedResponse);
                    } else if (result.GetType() == typeof(ESPublishedSQL)) {
                        responseObj = InvokePublishedSql((ESPublishedSQL)result, queryStrParams);
                    } else if (result.GetType() == typeof(ESPublishedStoredProc)) {
                        responseObj = InvokePublishedStoredProc((ESPublishedStoredProc)result, queryStrParams);
                    } else if (result.GetType() == typeof(ESSubsetDefn)) {
                        responseObj = InvokePublishedSubset(methodName, (ESSubsetDefn)result, queryStrParams);
                    } else if (result.GetType() == typeof(ESProcessDefn)) {
                        responseObj = InvokePublishedProcess(methodName, (ESProcessDefn)result, queryStrParams);
                    }
                } else if (methodName.ToLower() == "esviewbysql") {
                    responseObj = InvokeViewBySql(methodParams, usePipedResponse);
                } else {
                    // The lookup is case-insensitive on the runtime type. If several public
                    // overloads share the name, GetMethod throws an AmbiguousMatchException, which
                    // ends in the catch block.
                    var wcfMethod = GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance);
                    if (wcfMethod != null) {
                        responseObj = InvokeMethod(methodName, wcfMethod, methodParams);
                    } else {
                        // An unknown name only logs a warning. The response stays null, so null is
                        // returned rather than an error response.
                        WriteLog(LogLevel.Warn, AppSection.Services, "Invalid method [" + methodName + "]", methodParams);
                    }
                }
                // A non-positive connection timeout means the session is logged out after every
                // call.
                if (_esConfig.ConnectionTimeout <= 0) {
                    Logout(false);
                }
                // Stream responses are never serialized for the log. A serialization failure is
                // logged as a warning and does not fail the call.
                if (responseObj != null && IsLogEnabled(AppSection.ServiceResults, LogLevel.Debug)) {
                    WriteLog(LogLevel.Debug, AppSection.ServiceResults, "Method [" + methodName + "] - Serializing response");
                    var logResultValue = "";
                    try {
                        if (responseObj != null) {
                            if (!responseObj.GetType().IsSubclassOf(typeof(Stream))) {
                                logResultValue = RenneNia.MiscUtils.SerializeToString(responseObj);
                            }
                        }
                    } catch (Exception ex) {
                        WriteLog(LogLevel.Warn, AppSection.ServiceResults, "Method [" + methodName + "] - Unable to serialize result to string. " + ex.Message);
                    }
                    if (!String.IsNullOrEmpty(logResultValue)) {
                        WriteLog(LogLevel.Debug, AppSection.ServiceResults, "Method [" + methodName + "] - Response", logResultValue);
                    }
                }

                // Streams pass through untouched even when piping is on. Other responses are
                // serialized to JSON and handed to the piped stream together with the completion
                // callback and the method name.
                if (usePipedResponse && responseObj != null && !responseObj.GetType().IsSubclassOf(typeof(Stream))) {
                    return Utils.MiscUtils.GetPipedStream(s => Utils.MiscUtils.PipeWriteLine(new StreamWriter(s) { AutoFlush = true }, Utils.MiscUtils.GetJson(responseObj)), MethodCompletedCallback, methodName);
                } else {
                    return responseObj;
                }
            } catch (Exception ex) {
                // Any error becomes an ESBaseResponse carrying ErrorInfo. It is piped with no
                // callback and an empty method name, or returned directly for SOAP.
                var theError = ESErrorGet(ex, System.Reflection.MethodInfo.GetCurrentMethod());
                _refCount--;
                WriteLog(LogLevel.Warn, AppSection.Services, theError.Message, ex.StackTrace);
                var baseResp = new ESBaseResponse();
                baseResp.ErrorInfo = theError;
                if (usePipedResponse) {
                    return Utils.MiscUtils.GetPipedStream(s => Utils.MiscUtils.PipeWriteLine(new StreamWriter(s) { AutoFlush = true }, Utils.MiscUtils.GetJson(baseResp)), null, "");
                } else {
                    return baseResp;
                }
            }
        }

        /// <summary>
        /// Query-string names are matched to parameter definitions after TextUtils.CleanName and
        /// lower-casing on both sides. Only definitions with IncludeInWebMethod set can receive a
        /// value.
        /// </summary>
        private object InvokePublishedStoredProc(ESPublishedStoredProc publishedProc, ParameterList parameters) {
            // klone it as we don't want to go and change the local copy we already have access to!!!
            var storedProcCopy = publishedProc.StoredProcDefn.Clone();
            if (parameters != null && storedProcCopy.ParameterDefinitions != null) {
                foreach (var webParam in parameters) {
                    if (webParam.ParamValue != null && !String.IsNullOrEmpty(webParam.ParamName)) {
                        var cleanParamName = TextUtils.CleanName(webParam.ParamName).ToLower();
                        // The match is tried first against WebMethodName. The fallback below
                        // compares against Name, but only for definitions whose WebMethodName is
                        // empty.
                        var webMethodParam = storedProcCopy.ParameterDefinitions.FirstOrDefault(x => x.IncludeInWebMethod && TextUtils.CleanName(x.WebMethodName).ToLower() == cleanParamName);
                        if (webMethodParam == null) {
                            // might not have been specified (such as when we have have generated it... so try a name match too
                            webMethodParam = storedProcCopy.ParameterDefinitions.FirstOrDefault(x => x.IncludeInWebMethod && String.IsNullOrEmpty(x.WebMethodName) && TextUtils.CleanName(x.Name).ToLower() == cleanParamName);
                        }
                        // The value replaces DefaultValue on the clone only. Query parameters that
                        // match no definition are ignored.
                        if (webMethodParam != null && webParam.ParamValue != null) {
                            // only set the default value if the parameter passed yadda yadda...
                            webMethodParam.DefaultValue = webParam.ParamValue;
                        }
                    }
                }
            }
            // Executes the modified clone, so the published definition keeps its own defaults for
            // later calls.
            var theResponse = SQLStoredProcByDefn(storedProcCopy);
            var result = new ESPublishedStoredProc {
                Results = new ESResponse {
                    Results = theResponse,
                    ErrorInfo = new ESError()
                },
                StoredProcDefn = storedProcCopy
            };
            WriteLog(LogLevel.Debug, AppSection.StoredProcedures, "Stored procedure [" + storedProcCopy.GetMethodName() + "] - Published stored procedure created");
            // The response type is cached on the published object, not on the copy, and is
            // regenerated while RegenerateResponseType is true. That flag is then taken from the
            // new result.
            if (publishedProc.ResponseType == null || publishedProc.RegenerateResponseType) {
                publishedProc.ResponseType = ServiceContractGenerator.GenerateResponseType(result);
                publishedProc.RegenerateResponseType = result.RegenerateResponseType;
            }
            WriteLog(LogLevel.Debug, AppSection.StoredProcedures, "Stored procedure [" + storedProcCopy.GetMethodName() + "] - Service contract generated");

            object respToReturn = null;
            try {
                // A procedure that returns no data yields an empty ESResponse. A mapping failure
                // is returned as an ESResponse with ErrorInfo instead of being thrown.
                respToReturn = storedProcCopy.ReturnsData ? Mapper.Map(result.Results, typeof(ESResponse), publishedProc.ResponseType) : new ESResponse { };
                WriteLog(LogLevel.Debug, AppSection.StoredProcedures, "Stored procedure [" + storedProcCopy.GetMethodName() + "] - Response type mapped");
            } catch (Exception ex) {
                respToReturn = new ESResponse {
                    ErrorInfo = ESErrorGet(ex, System.Reflection.MethodInfo.GetCurrentMethod())
                };
            }
            return respToReturn;
        }

        private object InvokePublishedSql(ESPublishedSQL esPublishedODBC, ParameterList parameters) {
            // klone it as we don't want to go and change the local copy we already have access to!!!
            var odbcSQLDefnCopy = esPublishedODBC.ODBCDefn.Clone();
            // Parameter defaults are applied only when the definition has no fixed query. A value
            // is split at its first colon into condition and value. For example, "gt:100" gives
            // condition "gt" and value "100", "a:b:c" gives "a" and "b:c", and "100" sets only the
            // value, leaving the condition unchanged.
            if (String.IsNullOrEmpty(odbcSQLDefnCopy.Query)) {
                if (parameters != null) {
                    foreach (var webParam in parameters) {
                        if (webParam.ParamValue != null && !String.IsNullOrEmpty(webParam.ParamName)) {
                            var parts = webParam.ParamValue.ToString().Split(new[] { ':' }, 2);
                            var condition = "";
                            var value = "";
                            if (parts.Length == 2) {
                                condition = parts[0];
                                value = parts[1];
                            } else {
                                value = parts[0];
                            }
                            var webMethodParam = odbcSQLDefnCopy.FindParameter(webParam.ParamName);
                            if (webMethodParam != null) {
                                if (!String.IsNullOrEmpty(condition)) {
                                    webMethodParam.DefaultCondition = condition;
                                }
                                webMethodParam.DefaultValue = value;
                                // Clearing the value on the caller's list stops the second pass
                                // below from applying the same parameter again.
                                webParam.ParamValue = null;
                            }
                        }
                    }
                }
                //  now, generate our query...
                odbcSQLDefnCopy.Query = odbcSQLDefnCopy.GenerateQuery(true);
            }
            // This second pass handles parameters not consumed above, whether the query is fixed
            // or was just generated. For "where", "orderby" and "groupby", the text after the
            // first colon, or the whole value if there is no colon, replaces that clause.
            if (!String.IsNullOrEmpty(odbcSQLDefnCopy.Query) && parameters != null) {
                foreach (var webParam in parameters) {
                    if (webParam.ParamValue != null && !String.IsNullOrEmpty(webParam.ParamName)) {
                        var parts = webParam.ParamValue.ToString().Split(new[] { ':' }, 2);
                        var condition = "";
                        if (parts.Length == 2) {
                            condition = parts[1];
                        } else {
                            condition = parts[0];
                        }
                        if (webParam.ParamName.ToLower() == "where") {
                            odbcSQLDefnCopy.SetWhereClause(condition);
                        } else if (webParam.ParamName.ToLower() == "orderby") {
                            odbcSQLDefnCopy.SetOrderByClause(condition);
                        } else if (webParam.ParamName.ToLower() == "groupby") {
                            odbcSQLDefnCopy.SetGroupByClause(condition);
                        } else {
                            // Any other name replaces placeholders "${Name}" or "${Name:anything}"
                            // in the query, ignoring case. For example, Region="x:North" turns
                            // "${Region:South}" into "North".
                            var pattern = @"\${" + webParam.ParamName + @"\:.+?\}|\${" + webParam.ParamName + @"\}";
                            odbcSQLDefnCopy.Query = Regex.Replace(odbcSQLDefnCopy.Query, pattern, condition, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        }
                    }
                }
            }
            // RowLimit is read directly from the request query string. A non-integer value is
            // ignored and the definition's limit stays.
            if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.QueryString != null) {
                var rowLimit = HttpContext.Current.Request.QueryString.Get("RowLimit");
                if (!String.IsNullOrEmpty(rowLimit)) {
                    var vrowLimit = 0;
                    if (Int32.TryParse(rowLimit, out vrowLimit)) {
                        odbcSQLDefnCopy.RowLimit = vrowLimit;
                    }
                }
            }
            var theResponse = ODBCQueryByDefn(odbcSQLDefnCopy);
            var result = new ESPublishedSQL {
                Results = new ESResponse {
                    Results = theResponse,
                    ErrorInfo = new ESError()
                },
                ODBCDefn = odbcSQLDefnCopy
            };
            WriteLog(LogLevel.Debug, AppSection.ODBC, "SQL [" + esPublishedODBC.ODBCDefn.MethodName + "] - Published odbc created");
            // The response type is rebuilt on every call while RegenerateResponseType is set,
            // because this method leaves that flag unchanged.
            if (esPublishedODBC.ResponseType == null || esPublishedODBC.RegenerateResponseType) {
                esPublishedODBC.ResponseType = ServiceContractGenerator.GenerateResponseType(result);
            }
            WriteLog(LogLevel.Trace, AppSection.ODBC, "SQL [" + esPublishedODBC.ODBCDefn.MethodName + "] - Service contract generated");

            object respToReturn = null;
            try {
                // A mapping failure is returned as an ESResponse with ErrorInfo instead of being
                // thrown.
                respToReturn = Mapper.Map(result.Results, typeof(ESResponse), esPublishedODBC.ResponseType);
                WriteLog(LogLevel.Trace, AppSection.ODBC, "SQL [" + esPublishedODBC.ODBCDefn.MethodName + "] - Response type mapped");
            } catch (Exception ex) {
                respToReturn = new ESResponse {
                    ErrorInfo = ESErrorGet(ex, System.Reflection.MethodInfo.GetCurrentMethod())
                };
            }
            return respToReturn;
        }

        /// <summary>
        /// Only the first entry of WebParams is used. A Stream value goes through SQLExtract to
        /// obtain the SQL, and any other value is converted with ToString. When no entry exists,
        /// the thrown exception becomes an error response in Invoke, which passes usePipedResponse
        /// as streaming.
        /// </summary>
        public object InvokeViewBySql(ParameterList parameters, bool streaming = false) {
            var sql = "";
            if (parameters.WebParams != null && parameters.WebParams.Length > 0) {
                var p = parameters.WebParams[0];
                if (p.GetType().IsSubclassOf(typeof(Stream)) == true) {
                    sql = SQLExtract((Stream)p);
                    return ESViewBySql(sql, streaming);
                } else {
                    return ESViewBySql(p.ToString(), streaming);
                }
            } else {
                throw new Exception("SQL not specified");
            }
        }
    }
}
