/*
 * Provides the configuration, error-reporting, logging and request-dispatch support for the ESWeb
 * service class. Web methods such as ESConfigGet and ESConfigSave start with
 * EnsureMethodPermission, which checks the per-method switch in the cached _esConfig, then the
 * AdminMethod attribute, then registration. Any exception they raise is turned by ESErrorGet into
 * an ESError that is logged and returned in the response's ErrorInfo. Configuration changes go
 * through ConfigSave, which under _CONFIG_MUTEX writes the global config and passes it to the
 * logger, the data cache and _tm1ApiManager before refreshing _esConfig. Method names that match
 * no web method fall back to HandleNotFound, which looks the name up among published objects, and
 * every WriteLog overload forwards to _tm1ApiManager and does nothing while it is null.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel.Activation;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Data;
using System.Reflection;
using System.Xml.Serialization;
using ESObjects;
using ESResponses;
using ESManager;
using TM1APINet;
using System.Web;
using RenneNia;
using EvviTix.ES;
using System.Web.Configuration;
using ESWebService.Utils;

namespace ESWebService
    {
        public partial class ESWeb : ESBase, IESWebBase
        {
            /// <summary>
            /// Builds column descriptions for a view response by reflection: it reads the response
            /// type's Results property, then the Columns property of that type, and turns each
            /// property declared on the Columns type into one ESDataColumnInfo. Failures are
            /// swallowed, so the caller gets the columns built before the error, or an empty list.
            /// </summary>
            private List<ESDataColumnInfo> ESViewColumnsGet(object result, System.Type responseType)
            {
                List<ESDataColumnInfo> colInfoList = new List<ESDataColumnInfo>();
                PropertyInfo propInfo = null;
                object objResults = null;
                object objMyProp = null;
                object objProp = null;
                PropertyInfo[] propListOriginal = null;
                PropertyInfo propI = null;
                string typeName = "";

                try
                {
                    // Each lookup is null-checked because responseType can be any response class;
                    // if Results or Columns is missing, propListOriginal stays null.
                    propInfo = responseType.GetProperty("Results");
                    if (propInfo != null)
                    {
                        objResults = propInfo.GetValue(result);
                        if (objResults != null)
                        {
                            propInfo = propInfo.PropertyType.GetProperty("Columns");
                            if (propInfo != null)
                            {
                                // The property list comes from the declared Columns type, while
                                // objMyProp is the Columns object of this particular result, whose
                                // values are read below.
                                propListOriginal = propInfo.PropertyType.GetProperties();
                                objMyProp = propInfo.GetValue(objResults);
                            }
                        }
                    }
                }
                catch
                {
                }

                // If propListOriginal is null, the foreach throws and the empty catch below
                // returns the empty list.
                try
                {
                    foreach (PropertyInfo pi in propListOriginal)
                    {
                        // Every entry starts as a plain "Column" of type "String" and keeps these
                        // values when the column object has no usable DataType.
                        ESDataColumnInfo colInfo = new ESDataColumnInfo();
                        colInfo.Name = pi.Name;
                        colInfo.ColumnType = "Column";
                        colInfo.DataType = "String";
                        colInfoList.Add(colInfo);

                        if (propListOriginal != null)
                        {
                            // The lookup searches the list being iterated, so it finds pi itself;
                            // propI is then used to read this column's object from objMyProp.
                            propI = propListOriginal.FirstOrDefault(x => x.Name == pi.Name);
                            if (propI != null)
                            {
                                objProp = propI.GetValue(objMyProp);

                                propInfo = propI.PropertyType.GetProperty("DataType");
                                if (propInfo != null)
                                {
                                    object objValue = propInfo.GetValue(objProp, null);
                                    if (objValue != null)
                                    {
                                        ESObjects.ESDataType dataType = (ESObjects.ESDataType)objValue;

                                        // String is reported as Varchar, so a column whose
                                        // DataType is ESDataType.String ends up with DataType
                                        // "Varchar", while other values keep their own enum name.
                                        if (dataType == ESDataType.String)
                                        {
                                            dataType = ESDataType.Varchar;
                                        }

                                        colInfo.DataType = Enum.GetName(typeof(ESObjects.ESDataType), dataType);
                                    }
                                }

                                propInfo = propI.PropertyType.GetProperty("Source");
                                if (propInfo != null)
                                {
                                    object enumValue = propInfo.GetValue(objProp, null);
                                    if (enumValue != null)
                                    {
                                        // Source decides the display name: "Member" columns take
                                        // the DimName value, "Value" columns take the Name value,
                                        // and any other source leaves it empty.
                                        typeName = enumValue.ToString();
                                        if (typeName == "Member")
                                        {
                                            propInfo = propI.PropertyType.GetProperty("DimName");
                                            if (propInfo != null)
                                            {
                                                enumValue = propInfo.GetValue(objProp, null);
                                                if (enumValue != null)
                                                {
                                                    colInfo.DisplayName = enumValue.ToString();
                                                }
                                            }
                                        }
                                        else if (typeName == "Value")
                                        {
                                            propInfo = propI.PropertyType.GetProperty("Name");
                                            if (propInfo != null)
                                            {
                                                enumValue = propInfo.GetValue(objProp, null);
                                                if (enumValue != null)
                                                {
                                                    colInfo.DisplayName = enumValue.ToString();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Falls back to the property name, so a column with no usable DimName or
                        // Name is shown under its property name.
                        if (string.IsNullOrEmpty(colInfo.DisplayName))
                        {
                            colInfo.DisplayName = colInfo.Name;
                        }
                    }
                }
                catch
                {
                }

                return colInfoList;
            }

            /// <summary>
            /// Builds one column name for each combination of members by walking allMembers depth
            /// first, joining member names with "_" and adding each finished name with its format
            /// to columnNames. When called with allMembers[0], index 0 and an empty column,
            /// allMembers [[A, B], [X, Y]] yields A_X, A_Y, B_X and B_Y, in that order.
            /// </summary>
            private void GenerateColumnNamesRecurse(List<ESMember> memberList, List<List<ESMember>> allMembers,
                int allMembersIdx, string column, ref List<Tuple<string, FormattedType>> columnNames, int measureDimIdx)
            {
                foreach (var mem in memberList)
                {
                    string col = "";

                    // The separator is added only after a prefix exists, so the first level gives
                    // a bare member name.
                    if (!string.IsNullOrEmpty(column))
                    {
                        col = column + "_";
                    }

                    // Members without a Name fall back to their ID; either one is trimmed before
                    // it is joined.
                    if (!string.IsNullOrEmpty(mem.Name))
                    {
                        col = col + mem.Name.Trim();
                    }
                    else
                    {
                        col = col + mem.ID.Trim();
                    }

                    // Recurses into the next member list until the last one is reached; a name is
                    // complete and added only at the last list.
                    if (allMembersIdx < allMembers.Count - 1)
                    {
                        int allMembersIdx1 = allMembersIdx + 1;
                        GenerateColumnNamesRecurse(allMembers[allMembersIdx1], allMembers, allMembersIdx1, col,
                            ref columnNames, measureDimIdx);
                    }
                    else
                    {
                        FormattedType formattedType = FormattedType.None;
                        // Formats are set only at the last list, so a measureDimIdx other than the
                        // last index leaves every column as FormattedType.None, and -1 means there
                        // is no measure dimension. Numeric and Consolidated members format as
                        // Number, and String members as String.
                        if (measureDimIdx != -1 && measureDimIdx == allMembersIdx)
                        {
                            if (mem.Type == ESMemberType.Numeric || mem.Type == ESMemberType.Consolidated)
                            {
                                formattedType = FormattedType.Number;
                            }
                            else if (mem.Type == ESMemberType.String)
                            {
                                formattedType = FormattedType.String;
                            }
                        }
                        columnNames.Add(new Tuple<string, FormattedType>(col, formattedType));
                    }
                }
            }

            /// <summary>
            /// Reads the connection string named after this machine; for example, host SRV1 reads
            /// the entry "SRV1:db". A missing entry and an empty connection string both throw the
            /// same exception.
            /// </summary>
            public System.Configuration.ConnectionStringSettings GetConnStringSettingsOrThrow()
            {
                System.Configuration.ConnectionStringSettings connStrSettings =
                    WebConfigurationManager.ConnectionStrings[Dns.GetHostName() + ":db"];

                if (connStrSettings == null)
                {
                    throw (new Exception("Unable to get the connection string. Please check the configuration."));
                }

                if (string.IsNullOrEmpty(connStrSettings.ConnectionString))
                {
                    throw (new Exception("Unable to get the connection string. Please check the configuration."));
                }

                return connStrSettings;
            }

            public string GetVersionString()
            {
                Version appVer = Assembly.GetExecutingAssembly().GetName().Version;
                return appVer.Major + "." + appVer.Minor;
            }

            /// <summary>
            /// Applies a new configuration and passes it to every consumer; it does nothing while
            /// _tm1ApiManager is null, because the connection name comes from it.
            /// </summary>
            private void ConfigSave(ESConfig config)
            {
                if (_tm1ApiManager == null)
                {
                    return;
                }
                // The steps run under _CONFIG_MUTEX in a fixed order: the global config is updated
                // and saved, then the logger, data cache and TM1 API manager read it, and only
                // then is _esConfig fetched again from Global.
                lock (_CONFIG_MUTEX)
                {
                    Global.GetConfig().UpdateConfig(config, _tm1ApiManager.GetConnectionName());
                    Global.GetConfig().Save();
                    Global.GetLogger().ReadConfig(Global.GetConfig());
                    Global.GetDataCache().ReadConfig(Global.GetConfig());
                    _tm1ApiManager.UpdateSettings(Global.GetConfig());

                    _esConfig = Global.GetESConfig(true);

                    // Each cached view sent with the new configuration is passed to ESCache; a
                    // null list skips this step.
                    if (config.GlobalCacheViews != null)
                    {
                        foreach (CachedView cachedView in config.GlobalCacheViews)
                        {
                            ESCache.ViewGlobalUpdate(cachedView);
                        }
                    }
                }
            }


            /// <summary>
            /// Returns the cached configuration with runtime values added: the trial state that
            /// CheckRegistration set, the OData flag and the application's file version. The
            /// permission check runs first, so a disabled method or a failed registration returns
            /// only ErrorInfo.
            /// </summary>
            public ESConfigGetResponse ESConfigGet()
            {
                ESConfigGetResponse resp = new ESConfigGetResponse();
                try
                {
                    EnsureMethodPermission(MethodInfo.GetCurrentMethod());

                    ESConfig conf = _esConfig;

                    conf.TrialDaysLeft = _trialDaysLeft;
                    conf.IsTrial = _isTrial;
                    conf.Features.OData = _useOdata;

                    FileVersionInfo file = ApplicationVersion;
                    conf.VersionMajor = file.FileMajorPart;
                    conf.VersionMinor = file.FileMinorPart;
                    conf.VersionBuild = file.FileBuildPart;
                    resp.Results = conf;
                }
                catch (Exception e)
                {
                    resp.ErrorInfo = ESErrorGet(e, MethodInfo.GetCurrentMethod());
                }

                return resp;
            }
            
            /// <summary>
            /// AdminMethod makes EnsureMethodPermission require IsAdmin before ConfigSave runs; the
            /// attribute is read from the method that GetCurrentMethod returns.
            /// </summary>
            [AdminMethod]
            public ESConfigSaveResponse ESConfigSave(ESConfig Config)
            {
                ESConfigSaveResponse resp = new ESConfigSaveResponse();
                try
                {
                    EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                    ConfigSave(Config);
                }
                catch (Exception e)
                {
                    resp.ErrorInfo = ESErrorGet(e, MethodInfo.GetCurrentMethod());
                }

                return resp;
            }

            /// <summary>
            /// Checks a proposed method name against published views, then subsets, then processes,
            /// and reports the first kind of object already using it. The input goes through
            /// CleanName, and both sides are lower-cased before they are compared.
            /// </summary>
            public ESMethodNameAvailableResponse ESMethodNameAvailable(string MethodName)

            {
                ESMethodNameAvailableResponse resp = new ESMethodNameAvailableResponse();

                try
                {
                    EnsureMethodPermission(MethodInfo.GetCurrentMethod());

                    ESPublishedView view = PublishedViews.FirstOrDefault(x => x.ViewDefn.GetMethodName().ToLower() ==
                                                                              RenneNia.TextUtils.CleanName(MethodName)
                                                                                  .ToLower());
                    // A match sets IsNameAvailable to false and sets ExistingObjectType; when no
                    // list matches, the response is returned without touching these fields.
                    if (view != null)
                    {
                        resp.IsNameAvailable = false;
                        resp.ExistingObjectType = TM1ObjectType.View;
                        return resp;
                    }

                    ESSubsetDefn publishedSubset = PublishedSubsets.FirstOrDefault(x =>
                        x.GetMethodName().ToLower() == RenneNia.TextUtils.CleanName(MethodName).ToLower());
                    if (publishedSubset != null)
                    {
                        resp.IsNameAvailable = false;
                        resp.ExistingObjectType = TM1ObjectType.Subset;
                        return resp;
                    }

                    ESProcessDefn publishedProcess = PublishedProcesses.FirstOrDefault(x =>
                        x.GetMethodName().ToLower() == RenneNia.TextUtils.CleanName(MethodName).ToLower());
                    if (publishedProcess != null)
                    {
                        resp.IsNameAvailable = false;
                        resp.ExistingObjectType = TM1ObjectType.Process;
                        return resp;
                    }
                }
                catch (Exception e)
                {
                    resp.ErrorInfo = ESErrorGet(e, MethodInfo.GetCurrentMethod());
                }

                return resp;
            }
            
            /// <summary>
            /// Asks the version service for the latest release, either on demand or when the
            /// configured schedule says a check is due, and sets NewerVersionAvailable when that
            /// release is newer than the running file version. Failures, including network errors,
            /// are only logged, so the caller then sees NewerVersionAvailable false and no
            /// ErrorInfo.
            /// </summary>
            public ESUpdateCheckResponse ESUpdateCheck(bool ForceCheck)
            {
                string latestVersion = "";
                ESUpdateCheckResponse resp = new ESUpdateCheckResponse() {NewerVersionAvailable = false};
                try
                {
                    // A forced check ignores the schedule and does not update LastUpdateCheck or
                    // save the configuration.
                    if (ForceCheck)
                    {
                        // .Result blocks the calling thread until the HTTP request finishes; an
                        // error arrives as an AggregateException and is caught below.
                        latestVersion = GetLatestVersion().Result;
                    }
                    else
                    {
                        if (_esConfig.UpdateCheckFrequency != Schedule.Epoch.Never)
                        {
                            // For scheduled checks, a due check records the current time in
                            // LastUpdateCheck and saves it through ConfigSave, so the schedule is
                            // counted from the last check; Never skips all of this.
                            switch (_esConfig.UpdateCheckFrequency)
                            {
                                case Schedule.Epoch.Daily:
                                    // Daily compares the elapsed days with zero, so any time that
                                    // has passed since LastUpdateCheck makes a check due.
                                    if (DateTime.Now.Subtract(_esConfig.LastUpdateCheck).TotalDays > 0)
                                    {
                                        latestVersion = GetLatestVersion().Result;
                                        _esConfig.LastUpdateCheck = DateTime.Now;
                                        ConfigSave(_esConfig);
                                    }
                                    break;

                                case Schedule.Epoch.Weekly:
                                    // Weekly needs at least seven full days; for example, 6.9 days
                                    // since the last check still skips it.
                                    if (DateTime.Now.Subtract(_esConfig.LastUpdateCheck).TotalDays >= 7)
                                    {
                                        latestVersion = GetLatestVersion().Result;
                                        _esConfig.LastUpdateCheck = DateTime.Now;
                                        ConfigSave(_esConfig);
                                    }
                                    break;

                                case Schedule.Epoch.Monthly:
                                    // Monthly is due when the stored month number or year is
                                    // smaller than the current one; for example, a last check in
                                    // December of one year is due in January of the next, because
                                    // the year is smaller even though month 12 is larger.
                                    if (_esConfig.LastUpdateCheck.Month < DateTime.Now.Month || _esConfig.LastUpdateCheck.Year < DateTime.Now.Year)
                                    {
                                        // This keeps a LastUpdateCheck from a later year from
                                        // starting a check just because its month number is
                                        // smaller.
                                        if (_esConfig.LastUpdateCheck.Year <= DateTime.Now.Year)
                                        {
                                            latestVersion = GetLatestVersion().Result;
                                            _esConfig.LastUpdateCheck = DateTime.Now;
                                            ConfigSave(_esConfig);
                                        }
                                    }
                                    break;
                            }
                        }
                    }

                    // An empty or null value means no check ran or the service returned nothing,
                    // so the answer stays false.
                    if (!string.IsNullOrEmpty(latestVersion))
                    {
                        // Only the major and minor parts are compared: against file version 3.1, a
                        // service value of "3.2" reports an update, while "3.1.5" and "2.9" do
                        // not. A value that is not a dotted version makes new Version throw, which
                        // ends in the catch below.
                        Version cloudVer = new Version(latestVersion);
                        FileVersionInfo appVer = ApplicationVersion;
                        if ((cloudVer.Major > appVer.FileMajorPart) || (cloudVer.Major == appVer.FileMajorPart && appVer.FileMinorPart < cloudVer.Minor))
                        {
                            resp.NewerVersionAvailable = true;
                        }
                    }
                }
                catch(Exception e)
                {
                    WriteLog(LogLevel.ERROR, AppSection.SYSTEM, "Error occured while checking the latest version.  Error reason:" + e.Message);
                }

                return resp;
            }

            /// <summary>
            /// Requests VERSION_CHECK_BASE_URL with ApplicationName appended and returns only the
            /// first line of the response body. An HTTP error status makes GetResponseAsync throw,
            /// and an empty body yields null, which the caller treats like an empty string.
            /// </summary>
            private async System.Threading.Tasks.Task<string> GetLatestVersion()
            {
                string latestVersion = "";

                WebRequest webRequest = WebRequest.CreateHttp(VERSION_CHECK_BASE_URL + ApplicationName);

                using (WebResponse httpResponse = await webRequest.GetResponseAsync())
                {
                    using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        latestVersion = await streamReader.ReadLineAsync();
                    }
                }

                return latestVersion;
            }

            /// <summary>
            /// Lists the parameter names and type names of a method on the IESWebBase interface,
            /// matched by name without regard to case. An unknown name leaves Parameters empty and
            /// sets no ErrorInfo. A name shared by overloads makes GetMethod throw
            /// AmbiguousMatchException, which is reported through ErrorInfo.
            /// </summary>
            public TM1MethodParametersResponse TM1MethodParametersGet(string MethodName)
            {
                TM1MethodParametersResponse resp = new TM1MethodParametersResponse();
                try
                {
                    EnsureMethodPermission(MethodInfo.GetCurrentMethod());

                    MethodInfo methodInfo =
                        typeof(IESWebBase).GetMethod(MethodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                    if (methodInfo != null)
                    {
                        ParameterInfo[] methodParams = methodInfo.GetParameters();

                        foreach (ParameterInfo param in methodParams)
                        {
                            // TypeName is the short type name, such as "String" or "Boolean",
                            // without its namespace.
                            resp.Parameters.Add(new ParamInfo() {Name = param.Name, TypeName = param.ParameterType.Name.ToString()});
                        }
                    }
                }
                catch (Exception e)
                {
                    resp.ErrorInfo = ESErrorGet(e, MethodInfo.GetCurrentMethod());
                }

                return resp;
            }

            /// <summary>
            /// Copies the TM1 connection settings from _esConfig, adds the API version reported by
            /// _tm1ApiManager, and fills in the user name and password through TM1CredentialsGet.
            /// Exceptions here are not turned into ErrorInfo and reach the caller.
            /// </summary>
            public TM1Connection TM1ConnectionGet()
            {
                TM1Connection resp = new TM1Connection();

                string machineName = Dns.GetHostName();

                resp.AdminHost = _esConfig.TM1Connection.AdminHost;
                resp.TM1Server = _esConfig.TM1Connection.TM1Server;
                resp.AuthType = _esConfig.TM1Connection.AuthType;
                resp.CertFile = _esConfig.TM1Connection.CertFile;
                resp.CertID = _esConfig.TM1Connection.CertID;
                resp.VersionMajor = _tm1ApiManager.API_Major_Version;
                resp.VersionMinor = _tm1ApiManager.API_Minor_Version;
                resp.CamUri = _esConfig.TM1Connection.CamUri;
                resp.CamNamespace = _esConfig.TM1Connection.CamNamespace;
                resp.PAUsernameInputSelector = _esConfig.TM1Connection.PAUsernameInputSelector;
                resp.PAPasswordInputSelector = _esConfig.TM1Connection.PAPasswordInputSelector;
                resp.PASigninBtnSelector = _esConfig.TM1Connection.PASigninBtnSelector;
                resp.AuthScript = _esConfig.TM1Connection.AuthScript;
                resp.AuthScriptTimeout = _esConfig.TM1Connection.AuthScriptTimeout;
                resp.AuthScriptWriteToFile = _esConfig.TM1Connection.AuthScriptWriteToFile;
                resp.AuthScriptDeleteOutputFile = _esConfig.TM1Connection.AuthScriptDeleteOutputFile;
                resp.HeadlessBrowserPath = _esConfig.TM1Connection.HeadlessBrowserPath;

                string username = "", password = "";
                TM1CredentialsGet(false, out username, out password);
                resp.UserName = username;
                resp.Password = password;

                return resp;
            }

            /// <summary>
            /// Writes the current local time of day into the LastRestart app setting of the root
            /// web.config, adding the setting if it is absent, and saves the file. Saving
            /// web.config makes ASP.NET recycle the application, so the stored value only needs to
            /// change.
            /// </summary>
            private void RestartApplication()
            {
                Configuration webConfig = WebConfigurationManager.OpenWebConfiguration("~");

                KeyValueConfigurationElement lastRestart = webConfig.AppSettings.Settings["LastRestart"];

                if (lastRestart == null)
                {
                    webConfig.AppSettings.Settings.Add("LastRestart", DateTime.Now.ToLocalTime().TimeOfDay.ToString());
                }
                else
                {
                    lastRestart.Value = DateTime.Now.ToLocalTime().TimeOfDay.ToString();
                }

                webConfig.Save();
            }

            public string SystemDirectoryPathGet()
            {
                return _tm1ApiManager.TM1SystemDirectoryPathGet();
            }

            /// <summary>
            /// Turns any exception into the ESError returned in a response's ErrorInfo and writes
            /// it to the CLIENT_REQUESTS error log. An ESError found inside a
            /// RuntimeWrappedException, either the caught one or its inner exception, is reused so
            /// that its Details carry over; otherwise a new ESError is created.
            /// </summary>
            public ESError ESErrorGet(Exception e, MethodBase sourceMethod)
            {
                ESError esError = null;

                string msg = "";

                // Only these two nesting levels are checked, and the type tests are exact, so a
                // subclass of ESError is not unwrapped.
                if (e.GetType() == typeof(System.Runtime.CompilerServices.RuntimeWrappedException))
                {
                    System.Runtime.CompilerServices.RuntimeWrappedException we =
                        (System.Runtime.CompilerServices.RuntimeWrappedException) e;
                    if (we.WrappedException != null && we.WrappedException.GetType() == typeof(ESError))
                    {
                        esError = (ESError) we.WrappedException;
                        msg = esError.Message;
                    }
                }
                else if (e.InnerException != null &&
                         e.InnerException.GetType() == typeof(System.Runtime.CompilerServices.RuntimeWrappedException))
                {
                    System.Runtime.CompilerServices.RuntimeWrappedException re =
                        (System.Runtime.CompilerServices.RuntimeWrappedException) e.InnerException;
                    if (re.WrappedException != null && re.WrappedException.GetType() == typeof(ESError))
                    {
                        esError = (ESError) re.WrappedException;
                        msg = esError.Message;
                    }
                }

                // Without a message from an unwrapped ESError, the exception's own message is
                // used.
                if (String.IsNullOrEmpty(msg))
                {
                    msg = e.Message;
                }

                // Line breaks become spaces so the message stays on one line; for example, a
                // failure in ESConfigSave reads "Error occurred in ESConfigSave method.  Error
                // reason: ...".
                string resMessage = "Error occurred in " + sourceMethod.Name + " method.  Error reason: " +
                                    msg.Replace(Environment.NewLine, " ");

                string resDetails = esError != null && !String.IsNullOrEmpty(esError.Details) ? esError.Details : "";

                // An inner exception replaces any details taken from the ESError with a line break
                // followed by the inner exception's message.
                if (e.InnerException != null)
                {
                    resDetails = Environment.NewLine + e.InnerException.Message;
                }

                // Each non-null entry of e.Data is added as a "key: value" line, so context
                // attached to the exception appears in the logged and returned details.
                if (e.Data != null)
                {
                    foreach (object key in e.Data.Keys)
                    {
                        if (e.Data[key] != null)
                        {
                            resDetails = resDetails + Environment.NewLine +
                                         String.Format("{0}: {1}", key, e.Data[key].ToString());
                        }
                    }
                }

                WriteLog(LogLevel.ERROR, AppSection.CLIENT_REQUESTS, resMessage, resDetails);

                if (esError == null)
                {
                    esError = new ESError();
                }

                // Success, Message, Details and Method are overwritten even on a reused ESError,
                // so its original message survives only inside resMessage.
                esError.Success = false;
                esError.Message = resMessage;
                esError.Details = resDetails;
                esError.Method = sourceMethod.Name;

                return esError;
            }

            /// <summary>
            /// Reads the user settings file for ApplicationName and asks Registration whether this
            /// version is registered; that call also sets _isTrial and _trialDaysLeft, which
            /// ESConfigGet later reports. A null result from reading the file is replaced by empty
            /// settings, which go through the same check.
            /// </summary>
            private void CheckRegistration()
            {
                UserSettings userSettings =
                    UserSettings.GetSettingsFromFile(Registration.GetUserSettingsFilename(ApplicationName));

                if (userSettings == null) userSettings = new UserSettings();

                if (!Registration.UserIsRegistered(userSettings, ApplicationName, ApplicationVersion.FileVersion, out _isTrial,
                        out _trialDaysLeft, false))
                {
                    throw (new Exception("Software is not registered or the registration key is invalid."));
                }

                // A trial with zero days left counts as expired, the same as a negative count.
                if (_isTrial && _trialDaysLeft <= 0)
                {
                    throw (new Exception("Software evaluation period has expired."));
                }
            }

            /// <summary>
            /// Throws when the caller may not run the given method, checking in order the Active
            /// switch in _esConfig.ESMethods, the AdminMethod attribute and registration. When
            /// _checkAdminRights is false, all three checks are skipped, the registration check
            /// included. Methods not listed in ESMethods count as active, and names are matched
            /// exactly, with case.
            /// </summary>
            private void EnsureMethodPermission(MethodBase method)
            {
                if (!_checkAdminRights)
                {
                    return;
                }

                ESConfig config = _esConfig;

                if (config.ESMethods != null)
                {
                    ESMethod methodConfig = config.ESMethods.FirstOrDefault(x => x.Name == method.Name);
                    if (methodConfig != null)
                    {
                        if (methodConfig.Active == false)
                        {
                            throw (new Exception("Unable to call method [" + method.Name + "]. This method has been disabled."));
                        }
                    }
                }

                // The attribute is read from the MethodBase passed in, which callers obtain with
                // MethodInfo.GetCurrentMethod(), so it belongs to the public web method itself.
                if (method.GetCustomAttributes(true).FirstOrDefault(x => x.GetType() == typeof(AdminMethod)) != null)
                {
                    if (!IsAdmin())
                    {
                        throw (new Exception("Only admin users are allowed to call this method. Method name [" +
                                             method.Name + "]."));
                    }
                }

                // Registration is checked last, so a disabled or admin-only method reports that
                // reason before any registration error.
                CheckRegistration();
            }

            /// <summary>
            /// Serves requests whose method name matches no web method: it looks the name up among
            /// published objects and invokes the match with the query string parameters. The
            /// object's type is matched exactly against five published types, and any other type
            /// leaves the response null.
            /// </summary>
            public object HandleNotFound()
                {
                    object resp = null;

                    try
                    {
                        // The method name is URL-decoded, so a published name with spaces or other
                        // encoded characters can still be matched.
                        string methodName = HttpUtility.UrlDecode(HttpUtils.GetRequestMethodName());

                        WriteLog(LogLevel.TRACE, AppSection.CLIENT_REQUESTS,
                            "Web method [" + methodName + "] - not found. Searching published objects...");

                        string[] paramNames = HttpUtils.QueryStringParamNamesGet();
                        // Names and values are read as separate arrays and paired by position in
                        // ParameterList.
                        object[] paramValues = HttpUtils.QueryStringParamValuesGet();

                        var publishedObject = ESMgrWeb.FindPublishedObject(methodName);
                        if (publishedObject != null)
                        {
                            ParameterList paramList = new ParameterList(paramNames, paramValues);

                            if (publishedObject.GetType() == typeof(ESPublishedView))
                            {
                                WriteLog(LogLevel.TRACE, AppSection.CLIENT_REQUESTS, "Published view [" + methodName + "] found.");
                                ESPublishedView view = (ESPublishedView) publishedObject;
                                // A view with no known cube dimensions is only logged as an error
                                // and is still invoked.
                                if (view.ViewDefn.CubeDimensions == null || view.ViewDefn.CubeDimensions.Count == 0)
                                {
                                    WriteLog(LogLevel.ERROR, AppSection.CLIENT_REQUESTS, "Unable to parse parameters for method [" + methodName + "]. Cube dimensions are unknown. Executing method with default parameters.");
                                }
                                WriteLog(LogLevel.DEBUG, AppSection.CLIENT_REQUESTS, "Method [" + methodName + "] - Parameters", paramList);
                                resp = InvokePublishedView(view, paramList, false);
                            }
                            else if (publishedObject.GetType() == typeof(ESPublishedSQL))
                            {
                                WriteLog(LogLevel.DEBUG, AppSection.CLIENT_REQUESTS, "Published ODBC [" + methodName + "] found.");
                                resp = InvokePublishedSql((ESPublishedSQL) publishedObject, paramList);
                            }
                            else if (publishedObject.GetType() == typeof(ESPublishedStoredProc))
                            {
                                WriteLog(LogLevel.DEBUG, AppSection.CLIENT_REQUESTS, "Published stored procedure [" + methodName + "] found.");
                                resp = InvokePublishedStoredProc((ESPublishedStoredProc) publishedObject, paramList);
                            }
                            else if (publishedObject.GetType() == typeof(ESSubsetDefn))
                            {
                                WriteLog(LogLevel.DEBUG, AppSection.CLIENT_REQUESTS, "Published subset [" + methodName + "] found.");
                                resp = InvokePublishedSubset(methodName, (ESSubsetDefn) publishedObject, paramList);
                            }
                            else if (publishedObject.GetType() == typeof(ESProcessDefn))
                            {
                                WriteLog(LogLevel.DEBUG, AppSection.CLIENT_REQUESTS, "Published process [" + methodName + "] found.");
                                ESProcessDefn process = (ESProcessDefn) publishedObject;
                                WriteLog(LogLevel.DEBUG, AppSection.CLIENT_REQUESTS, "Method [" + methodName + "] - Parameters", paramList);
                                resp = InvokePublishedProcess(methodName, process, paramList);
                            }
                        }
                        else
                        {
                            // An unknown name returns a normal response with ErrorInfo set, with
                            // Success false, instead of throwing.
                            ESBaseResponse r = new ESBaseResponse();
                            r.ErrorInfo = new ESError();
                            r.ErrorInfo.Message = "Method [" + methodName + "] not found.";
                            r.ErrorInfo.Success = false;
                            resp = r;
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions are logged with their stack trace but not returned, and the
                        // method then returns null.
                        WriteLog(LogLevel.ERROR, AppSection.CLIENT_REQUESTS, e.Message, e.StackTrace);
                    }

                    return resp;
                }

            /// <summary>
            /// Collects the session, connection name, Windows user, client address, TM1 user and
            /// thread of the current request into a LogInfo and hands it to _tm1ApiManager. The
            /// work runs under _GLOBAL_LOG and does nothing while _tm1ApiManager is null.
            /// </summary>
            private void UpdateLog()
            {
                if (_tm1ApiManager == null)
                {
                    return;
                }

                lock (_GLOBAL_LOG)
                {
                    LogInfo logInfo = new LogInfo();

                    logInfo.SessionID = SessionID;
                    logInfo.ConnectionName = _tm1ApiManager.GetConnectionName();

                    // The Windows user name is recorded only for an authenticated WCF caller that
                    // has a Windows identity; otherwise ClientUserName stays unset.
                    if (ServiceSecurityContext.Current != null && !ServiceSecurityContext.Current.IsAnonymous &&
                        ServiceSecurityContext.Current.WindowsIdentity != null)
                    {
                        logInfo.ClientUserName = ServiceSecurityContext.Current.WindowsIdentity.Name;
                    }

                    if (_context != null)
                    {
                        // Any exception while reading the client address is ignored and leaves
                        // HostAddress unset.
                        try
                        {
                            logInfo.HostAddress = _context.Request.UserHostAddress;
                        }
                        catch
                        {
                        }
                    }

                    logInfo.TM1UserName = UserName;
                    logInfo.ThreadID = Thread.CurrentThread.ManagedThreadId;

                    // The log timer is reset before the new log info is set.
                    _tm1ApiManager.ResetLogTimer();
                    _tm1ApiManager.SetLogInfo(logInfo);
                }
            }

            /// <summary>
            /// Reports false while there is no _tm1ApiManager; otherwise the manager decides by
            /// section and level.
            /// </summary>
            protected bool IsLogEnabled(AppSection section, LogLevel level)
            {
                if (_tm1ApiManager == null)
                {
                    return false;
                }

                return _tm1ApiManager.IsTraceEnabled(section, level);
            }

            /// <summary>
            /// The caller's line number, member name and file path are filled in at the call site.
            /// The path is cut to the part after the last backslash, so a call from ESConfigGet in
            /// C:\src\ESWeb.cs is tagged "ESWeb.cs:ESConfigGet". Line breaks in the comment become
            /// spaces, and this overload sends empty data.
            /// </summary>
            public void WriteLog(LogLevel level, AppSection section, string comment, [CallerLineNumber] int sourceLineNumber = 0, [CallerMemberName] string function = "", [CallerFilePath] string filePath = "")
            {
                if (_tm1ApiManager == null)
                {
                    return;
                }

                _tm1ApiManager.WriteLog(level, section, comment.Replace(Environment.NewLine, " "), "", sourceLineNumber, filePath.Substring(filePath.LastIndexOf("\\") + 1) + ":" + function);
            }
            /// <summary>
            /// Works like the overload above, but data is passed through unchanged and may span
            /// several lines.
            /// </summary>
            public void WriteLog(LogLevel level, AppSection section, string comment, string data, [CallerLineNumber] int sourceLineNumber = 0, [CallerMemberName] string function = "", [CallerFilePath] string filePath = "")
            {
                if (_tm1ApiManager == null)
                {
                    return;
                }

                _tm1ApiManager.WriteLog(level, section, comment.Replace(Environment.NewLine, " "), data, sourceLineNumber, filePath.Substring(filePath.LastIndexOf("\\") + 1) + ":" + function);
            }
            /// <summary>
            /// Logs the comment with an XML-like list of the parameters, which is built only when
            /// the ClientRequests trace setting is "Trace" or "Debug"; at any other setting the
            /// data is empty. Parameters whose value is null are left out.
            /// </summary>
            public void WriteLog(LogLevel level, AppSection section, string comment, ParameterList parameters, [CallerLineNumber] int sourceLineNumber = 0, [CallerMemberName] string function = "", [CallerFilePath] string filePath = "")
            {
                if (_tm1ApiManager == null)
                {
                    return;
                }

                string outValue = "";
                StringBuilder sbParams = new StringBuilder();

                bool doAppend = false;

                if (_esConfig.TraceSettings.ClientRequests == "Trace")
                {
                    doAppend = true;
                }
                if (_esConfig.TraceSettings.ClientRequests == "Debug")
                {
                    doAppend = true;
                }

                if (parameters != null && doAppend)
                {
                    sbParams.Append("  <Parameters>" + Environment.NewLine);
                    
                    int i = 0;
                    foreach (var p in parameters)
                    {
                        if (p.ParamValue != null)
                        {
                            // Stream parameters are recognised by type name, and their content is
                            // taken from parameters.WebParams at the same position. i counts every
                            // parameter, null ones included, so positions stay aligned with
                            // WebParams.
                            if (p.ParamValue.GetType().Name.ToLower().Contains("stream"))
                            {
                                if (parameters.WebParams != null && i < parameters.WebParams.Length)
                                {
                                    object val = parameters.WebParams[i];
                                    if (val != null && val.GetType().IsSubclassOf(typeof(System.IO.Stream)))
                                    {
                                        // CopyTo reads the stream from its current position to the
                                        // end, and the copied bytes are passed through SQLExtract.
                                        using (var ms = new MemoryStream())
                                        {
                                            ((Stream) val).CopyTo(ms);
                                            outValue = Environment.NewLine + SQLExtract(ms) + Environment.NewLine;
                                        }
                                    }   
                                    
                                }
                            }
                            else
                            {
                                outValue = Convert.ToString(p.ParamValue);
                            }
                            // For example, a parameter Region with value North is written as
                            // <Parameter Name="Region">North</Parameter>.
                            sbParams.Append("    <Parameter Name=\"" + p.ParamName + "\">" + outValue + "</Parameter>" + Environment.NewLine);
                        }
                        i++;
                    }
                    sbParams.Append("  </Parameters>");
                }

                _tm1ApiManager.WriteLog(level, section, comment.Replace(Environment.NewLine, " "), sbParams.ToString(), sourceLineNumber, filePath.Substring(filePath.LastIndexOf("\\") + 1) + ":" + function);
            }

            /// <summary>
            /// Logs the comment followed by one line per exception, with the inner exception's
            /// message appended when present; a null list sends empty data. Unlike the other
            /// overloads, this one keeps the line breaks in the comment.
            /// </summary>
            public void WriteLog(LogLevel level, AppSection section, string comment, List<Exception> list, [CallerLineNumber] int sourceLineNumber = 0, [CallerMemberName] string function = "", [CallerFilePath] string filePath = "")
            {
                if (_tm1ApiManager == null)
                {
                    return;
                }

                StringBuilder sb = new StringBuilder();

                if (list != null)
                {
                    sb.Append(Environment.NewLine + comment + Environment.NewLine);
                    foreach (var ex in list)
                    {
                        sb.Append("Error Message: " + ex.Message + (ex.InnerException == null ? "" : "Error Details :" + ex.InnerException.Message) + Environment.NewLine);
                    }
                }

                _tm1ApiManager.WriteLog(level, section, comment, Convert.ToString(sb), sourceLineNumber, filePath.Substring(filePath.LastIndexOf("\\") + 1) + ":" + function);
            }
        }
    }
