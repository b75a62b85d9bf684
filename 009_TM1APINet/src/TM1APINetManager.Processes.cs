/*
 * Runs, inspects, lists and deletes server processes, either through the OData client when
 * `_use_OData` is set or through native API handles otherwise. Each native path creates a value
 * pool, gets the process handle by name or index from the server's process list, reads or acts on
 * it, and destroys the pool when done. Execution fills in the process name in the caller's email
 * texts and sends a success or failure email from the native result. Listing merges a
 * caller-supplied published list with the server's public and, optionally, private processes,
 * skipping names already present.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using ESObjects;
using RenneNia;
using EvviTix.ES;
using System.Xml.XPath;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {

        /// <summary>
        /// Returns null on success or on any native-path failure that only produced an email;
        /// returns an Error only when an exception is caught, after logging it. The caller's
        /// EmailInfo is changed in place.
        /// </summary>
        public Error TM1ProcessExecute(string sProcessName, List<ESProcessParameter> ParamList, EmailInfo emailInfo)
        {
            Error errorInfo = null;

            // The OData branch sits outside the try block, so its exceptions reach the caller
            // instead of becoming an Error, and no email is sent on this path.
            if (_use_OData == true)
            {
                _oDataNet.TM1ExecuteProcessByName(sProcessName, ParamList);
                return errorInfo;
            }

            IntPtr hPool = IntPtr.Zero;
            IntPtr hParams = IntPtr.Zero;
            IntPtr hProc = IntPtr.Zero;
            IntPtr hError = IntPtr.Zero;
            IntPtr hParam = IntPtr.Zero;
            string ErrorString = "";
            string ErrorLogFile = "";
            string tmpStr = "";
            ulong ErrorCode = 0;

            try
            {
                // Every handle below belongs to this pool, so they become invalid once the finally
                // block destroys it.
                hPool = TM1ValPoolCreate();
                
                // Substitute for the process name in Subject and Body
                if (emailInfo != null)
                {
                    // "%Name%" is replaced with the process name. For example, the subject "Run
                    // %Name% done" for process "Load" becomes "Run Load done". A success subject
                    // left empty gets a default, but an empty body stays empty.
                    if (emailInfo.NotifyOnSuccess)
                    {
                        if (!string.IsNullOrEmpty(emailInfo.SuccessSubject))
                            emailInfo.SuccessSubject = emailInfo.SuccessSubject.Replace("%Name%", sProcessName);
                        else
                            emailInfo.SuccessSubject = "Process [" + sProcessName + "] executed successfully";
                        if (!string.IsNullOrEmpty(emailInfo.SuccessBody))
                            emailInfo.SuccessBody = emailInfo.SuccessBody.Replace("%Name%", sProcessName);
                    }
                    if (emailInfo.NotifyOnFailure)
                    {
                        if (!string.IsNullOrEmpty(emailInfo.ErrorSubject))
                            emailInfo.ErrorSubject = emailInfo.ErrorSubject.Replace("%Name%", sProcessName);
                        else
                            emailInfo.ErrorSubject = "Process [" + sProcessName + "] failed";
                        if (!string.IsNullOrEmpty(emailInfo.ErrorBody))
                            emailInfo.ErrorBody = emailInfo.ErrorBody.Replace("%Name%", sProcessName);
                    }
                }

                // A zero handle and an error handle are reported separately, so the message can
                // include the server's error text when there is one.
                hProc = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerProcesses(), sProcessName);

                if (hProc == IntPtr.Zero)
                {
                    throw (new Exception("Process [" + sProcessName + "] not found or could not be accessed."));
                }
                else if (TM1IsError(hProc))
                {
                    throw (new Exception("Process [" + sProcessName + "] not found or could not be accessed. " + TM1ValErrorString(hProc)));
                }

                int paramListCount = 0;
                if (ParamList != null) paramListCount = ParamList.Count;
                // The handle array is sized to the parameter count, and each parameter fills one
                // slot in list order. A null list yields an empty array, so the process runs with
                // no parameters.
                IntPtr[] arr = new IntPtr[paramListCount];

                int i = 0;
                if (ParamList != null)
                    foreach (ESProcessParameter param in ParamList)
                    {
                        if (param.Type == ESProcessParameterType.NUMERIC)
                        {
                            if (string.IsNullOrEmpty(param.Default))
                                hParam = TM1ValReal(hPool, (string)null);
                            else
                            {
                                try
                                {
                                    hParam = TM1ValReal(hPool, Convert.ToDouble(param.Default));
                                }
                                catch (Exception)
                                {
                                    hParam = TM1ValReal(hPool, (string)null);
                                }
                            }
                            arr[i] = hParam;
                            i++;
                        }
                        else
                        {
                            // Every non-numeric parameter type is passed as a string, using the
                            // default text unchanged.
                            arr[i] = TM1ValString(hPool, param.Default);
                            i++;
                        }
                    }
                hParams = TM1ValArray(hPool, arr);

                hError = _dllTM1ProcessExecuteEx(hPool, hProc, hParams);
                // An index value of 1 in the result counts as success. Any other result is
                // examined for error details.
                if (TM1ValIndexGet(hError) == 1)
                {
                    if (emailInfo != null)
                        emailInfo.SendSuccessEmail();
                }
                else
                {
                    if (TM1IsError(hError))
                        ErrorString = TM1ValErrorString(hError);
                    else if (TM1ValArrayMaxSize(hError) == 2)
                    {
                        // Get Additional error information
                        try
                        {
                            ErrorCode = TM1ValErrorCode(TM1ValArrayGet(hError, 1));
                            ErrorString = TM1ValErrorString(TM1ValArrayGet(hError, 1));
                            ErrorLogFile = TM1ValStringGet(TM1ValArrayGet(hError, 2));
                        }
                        catch { }
                    }

                    // The details are appended to the error body even when NotifyOnFailure is off.
                    // A zero error code or an empty log file name is left out of the text.
                    if (emailInfo != null)
                    {
                        tmpStr = "\n\nAdditional error information:\n";
                        tmpStr = tmpStr + "\tError: " + ErrorString + "\n";
                        if (ErrorCode != 0)
                            tmpStr = tmpStr + "\tError code: " + ErrorCode + "\n";
                        if (!string.IsNullOrEmpty(ErrorLogFile))
                            tmpStr = tmpStr + "\tError log file: " + ErrorLogFile + "\n";
                        emailInfo.ErrorBody = emailInfo.ErrorBody + tmpStr;
                        emailInfo.SendErrorEmail();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and wrapped rather than rethrown, so callers must check
                // the returned Error.
                string tmp = "Error occurred while executing process [" + sProcessName + "]. ";
                WriteLog(LogLevel.ERROR, AppSection.GENERAL, tmp + ex.Message);
                errorInfo = new Error("", tmp, ex);
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }

            return errorInfo;
        }

        public List<ESProcessParameter> TM1ProcessParameters(string ProcessName)
        {
            if (_use_OData == true)
            {
                // On the OData path the definition is cast to TM1ProcessDefn and its Parameters
                // list is returned as-is.
                return ((TM1ProcessDefn)_oDataNet.TM1ProcessDefnGet(ProcessName)).Parameters;
            }

            List<ESProcessParameter> pList = new List<ESProcessParameter>();
            IntPtr hPool;
            IntPtr hProc = IntPtr.Zero;
            IntPtr hParams = IntPtr.Zero;
            IntPtr hParamTypes = IntPtr.Zero;
            IntPtr hParamValues = IntPtr.Zero;
            IntPtr hPromptStrings = IntPtr.Zero;

            // The not-found throws below destroy the pool first; the throw in the parameter loop
            // leaves it, because nothing here wraps it in try/finally.
            hPool = TM1ValPoolCreate();

            hProc = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerProcesses(), ProcessName);

            if (hProc == IntPtr.Zero)
            {
                TM1ValPoolDestroy(hPool);
                throw (new Exception("Process [" + ProcessName + "] was not found or could not be accessed."));
            }
            else if (TM1IsError(hProc))
            {
                string sProcError = TM1ValErrorString(hProc);
                TM1ValPoolDestroy(hPool);
                throw (new Exception("Error occured while trying to access process [" + ProcessName + "]. Error received: " + sProcError));
            }

            // The names, types, default values and prompt strings come back as four parallel
            // arrays, read together by position. The prompt strings are fetched but not used
            // below.
            hParams = TM1ObjectPropertyGet(hPool, hProc, TM1ProcessParametersNames());
            hParamTypes = TM1ObjectPropertyGet(hPool, hProc, TM1ProcessParametersTypes());
            hParamValues = TM1ObjectPropertyGet(hPool, hProc, TM1ProcessParametersDefaultValues());
            hPromptStrings = TM1ObjectPropertyGet(hPool, hProc, TM1ProcessParametersPromptStrings());

            // The native arrays are 1-based, so loop index i reads element i + 1. For example, the
            // first parameter is element 1.
            int iMaxSize = TM1ValArrayMaxSize(hParams);
            for (int i = 0; i < iMaxSize; i++)
            {
                ESProcessParameter processParam = new ESProcessParameter();
                // The parameter is added to the list before it is filled in, so any exception
                // below leaves the caller with nothing and a partly built entry is never returned.
                pList.Add(processParam);

                IntPtr hParam = TM1ValArrayGet(hParams, i + 1);
                string paramVal = TM1ValStringGet(hParam);
                IntPtr hType = TM1ValArrayGet(hParamTypes, i + 1);
                int paramType = TM1ValIndexGet(hType);
                // A type that is neither numeric nor string gets the enum's default value.
                if (paramType == TM1TypeVariableNumeric())
                    processParam.Type = ESProcessParameterType.NUMERIC;
                else if (paramType == TM1TypeVariableString())
                    processParam.Type = ESProcessParameterType.STRING;
                else
                    processParam.Type = default(ESProcessParameterType);
                if (TM1IsError(hParam))
                {
                    throw (new Exception("Param [" + hParam.ToString() + "] for process [" + ProcessName + "] was not found or could not be accessed."));
                }
                IntPtr hParamValue = TM1ValArrayGet(hParamValues, i + 1);
                string paramDefVal = "";
                // A numeric default is read as a real and turned into text with the current
                // culture. Every other type is read as a string.
                if (processParam.Type == ESProcessParameterType.NUMERIC)
                    paramDefVal = TM1ValRealGet(hParamValue).ToString();
                else
                    paramDefVal = TM1ValStringGet(hParamValue);

                // Name and ID are both set to the parameter name.
                processParam.Name = paramVal;
                processParam.ID = paramVal;
                processParam.Default = paramDefVal;
            }
            return pList;
        }

        /// <summary>
        /// Uses no published list and leaves out private processes.
        /// </summary>
        public ESList TM1ServerProcesses(bool IncludeControlObjects)
        {
            return TM1ServerProcesses(IncludeControlObjects, false, false, null);
        }
        public ESList TM1ServerProcesses(bool IncludeControlObjects, bool IncludePrivateProcesses, bool DisplayPublishedProcessesOnly, List<ESProcessDefn> PublishedProcesses)
        {
            IntPtr hPool = IntPtr.Zero;
            string processName = "";
            IntPtr hProcess;

            // Published entries are added first, so later server entries with the same name are
            // skipped and the published type marking wins.
            ESList processes = new ESList();
            processes.Items = new List<ESListItem>();
            processes.Type = ESListType.PROCESS;

            try
            {
                if (_use_OData == false)
                    hPool = TM1ValPoolCreate();

                // Published Processes first
                if (PublishedProcesses != null)
                    foreach (ESProcessDefn pub in PublishedProcesses)
                    {
                        string methodName = pub.GetMethodName();
                        ESObjectType processType = ESObjectType.PROCESS_REGULAR;
                        // An unpublished definition stays PROCESS_REGULAR. A published one becomes
                        // PROCESS_POSTED_ERRORED when its Error text is non-empty, and
                        // PROCESS_POSTED otherwise.
                        if (pub.IsPublished)
                        {
                            if (!string.IsNullOrEmpty(pub.Error))
                                processType = ESObjectType.PROCESS_POSTED_ERRORED;
                            else
                                processType = ESObjectType.PROCESS_POSTED;
                        }
                        processes.Items.Add(new ESListItem() { Name = methodName, ID = methodName, Type = processType });
                    }

                // When only published processes are wanted, the list built so far is returned
                // without asking the server.
                if (DisplayPublishedProcessesOnly == false)
                {
                    if (_use_OData == true)
                    {
                        foreach (ESListItem processItem in _oDataNet.TM1ServerProcesses(IncludeControlObjects, IncludePrivateProcesses).Items)
                        {
                            // On OData, a server process is dropped only when a posted or
                            // posted-errored entry matches it after TextUtils.CleanName and
                            // lower-casing. A same-named PROCESS_REGULAR entry from the published
                            // list does not suppress it.
                            if (processes.Items.Exists(x => (x.Type == ESObjectType.PROCESS_POSTED_ERRORED || x.Type == ESObjectType.PROCESS_POSTED)  && TextUtils.CleanName(x.ID).ToLower() == TextUtils.CleanName(processItem.ID).ToLower()) == false)
                                processes.Items.Add(processItem);
                        }
                        return processes;
                    }

                    int iMaxSize = TM1ObjectListCountGet(hPool, hServer, TM1ServerProcesses());
                    for (int i = 0; i < iMaxSize; i++)
                    {
                        hProcess = TM1ObjectListHandleByIndexGet(hPool, hServer, TM1ServerProcesses(), i + 1);
                        // Zero handles, error handles and processes the session cannot read are
                        // skipped without failing the listing.
                        if (hProcess == IntPtr.Zero || TM1IsError(hProcess) || TM1ValObjectCanRead(hProcess) == false)
                            continue;

                        processName = TM1ObjectNameGet(hPool, hProcess);

                        // Names starting with "}" are skipped unless IncludeControlObjects is
                        // true.
                        if (IncludeControlObjects == false && processName.StartsWith("}") == true)
                            continue;
                        // Names are compared case-insensitively against every entry so far,
                        // published ones included. For example, a published "LoadData" hides a
                        // server "loaddata".
                        if (processes.Items.FirstOrDefault(x => x.ID.ToLower() == processName.ToLower()) != null)
                            continue;
                        ESListItem newProc = new ESListItem();
                        newProc.Name = processName;
                        newProc.ID = processName;
                        processes.Items.Add(newProc);
                    }
                    if (IncludePrivateProcesses)
                    {
                        // Private processes go through the same duplicate check but have no
                        // read-permission or "}" filter. Each one is given the default object
                        // type.
                        int iPrivMaxSize = TM1ObjectPrivateListCountGet(hPool, hServer, TM1ServerProcesses());
                        for (int i = 0; i < iPrivMaxSize; i++)
                        {
                            hProcess = TM1ObjectPrivateListHandleByIndexGet(hPool, hServer, TM1ServerProcesses(), i + 1);
                            if (hProcess == IntPtr.Zero || TM1IsError(hProcess))
                                continue;

                            processName = TM1ObjectNameGet(hPool, hProcess);

                            if (processes.Items.FirstOrDefault(x => x.ID.ToLower() == processName.ToLower()) != null)
                                continue;
                            ESListItem newProc = new ESListItem();
                            newProc.Name = processName;
                            newProc.ID = processName;
                            newProc.Type = default(ESObjectType);
                            processes.Items.Add(newProc);
                        }
                    }
                }
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }

            return processes;
        }

        public void TM1ProcessDelete(string processName)
        {
            Error errorInfo = null;
            // Passing a null errorInfo makes the protected overload rethrow any exception to this
            // caller.
            TM1ProcessDelete(processName, ref errorInfo);
        }
        /// <summary>
        /// Returns the names of the chores that use the process. A process that is not found gives
        /// an empty list.
        /// </summary>
        protected List<string> TM1ProcessChores(string processName, ref Error errorInfo)
        {
            List<string> chores = new List<string>();
            IntPtr hPool = IntPtr.Zero;
            if (_use_OData == true)
            {
                // A null OData result is turned into an empty list.
                ESList choresESList = _oDataNet.TM1ProcessChores(processName);
                if (choresESList != null)
                    return choresESList.Items.Select(x => x.Name).ToList();
                else
                    return new List<string>();
            }
            try
            {
                hPool = TM1ValPoolCreate();
                IntPtr hProcess = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerProcesses(), processName);
                if (hProcess != IntPtr.Zero)
                {
                    // Chore handles are read from the process's chores-using list with 1-based
                    // indexes.
                    int iMaxSize = TM1ObjectListCountGet(hPool, hProcess, TM1ProcessChoresUsing());
                    for (int i = 0; i < iMaxSize; i++)
                    {
                        IntPtr hChore = TM1ObjectListHandleByIndexGet(hPool, hProcess, TM1ProcessChoresUsing(), i + 1);
                        chores.Add(TM1ObjectNameGet(hChore));
                    }
                }
            }
            catch (Exception Ex)
            {
                // An Error passed in by the caller is replaced with one holding the exception
                // message, and the current chore list is returned. A null errorInfo makes the
                // exception propagate instead.
                if (errorInfo != null)
                    errorInfo = new Error("", GetExceptionMessage(Ex));
                else
                    throw Ex;
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
            return chores;
        }
        /// <summary>
        /// A process that is not found is silently ignored. Errors follow the same rule as in the
        /// chores method: they are stored in a non-null errorInfo or otherwise rethrown.
        /// </summary>
        protected void TM1ProcessDelete(string processName, ref Error errorInfo)
        {
            IntPtr hPool = IntPtr.Zero;
            try
            {
                if (_use_OData == true)
                {
                    // The return still runs the finally block, which skips pool cleanup on this
                    // path because no pool was created.
                    _oDataNet.TM1ProcessDelete(processName);
                    return;
                }

                hPool = TM1ValPoolCreate();

                IntPtr hProcess = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerProcesses(), processName);
                if (hProcess != IntPtr.Zero)
                {
                    TM1ObjectListCountGet(hPool, hProcess, TM1ProcessChoresUsing());
                    IntPtr hChore = TM1ObjectListHandleByIndexGet(hPool, hProcess, TM1ProcessChoresUsing(), 1);
                    TM1ObjectNameGet(hChore);
                    TM1ObjectDelete(hPool, hProcess);
                }
            }
            catch (Exception ex)
            {
                if (errorInfo != null)
                    errorInfo = new Error("", GetExceptionMessage(ex));
                else
                    throw ex;
            }
            finally
            {
                // The pool is destroyed only on the native path, where it was created.
                if (_use_OData == false)
                    TM1ValPoolDestroy(hPool);
            }
        }

        /// <summary>
        /// Calls the ref overload with a null errorInfo.
        /// </summary>
        public ESProcessDefn TM1ProcessDefnGet(string ProcessName)
        {
            Error errorInfo = null;
            return TM1ProcessDefnGet(ProcessName, ref errorInfo);
        }
    }
}
