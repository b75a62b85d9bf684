/*
 * Exposes web service operations that return a response object instead of throwing: failures are
 * caught and stored in ErrorInfo through ESErrorGet. Application operations pass the caller's data
 * to ESManager.ESMgrWeb to create, save, list, rename, remove or delete application definitions
 * and folders. TM1 operations pass through to _tm1ApiManager for applications, chores, cubes and
 * dimensions after TM1Login. Dimension and view requests can also start a background load into the
 * global cache for names listed in configuration. The list _globalCacheDimsInProgress, guarded by
 * a lock on _GLOBAL_CACHE_DIMENSIONS, keeps the same dimension from being loaded twice at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.ComponentModel;
using ESObjects;
using System.IO;
using System.Reflection;
using ESWebService.Utils;
using EvviTix.ES;

namespace ESWebService
{
    public partial class ESWeb : ESBase, IESWebBase
    {
        /// <summary>
        /// Looks up viewName case-insensitively among the configured global cache views and passes
        /// the match to GlobalCacheLoadViewAsync, returning that call's result. It returns false
        /// when the name is empty, when no views are configured, or when nothing matches.
        /// </summary>
        private bool GlobalCacheLoadView(string viewName)
        {
            if (string.IsNullOrEmpty(viewName)) return false; // nothing to do
            List<CachedView> views = _esConfig.GlobalCacheViews;
            if (views != null)
            {
                // Drops views whose CacheLoadMethod is None, so a view configured as not cached is
                // never loaded even if its name matches.
                views = views.Where(x => x.CacheLoadMethod != CacheLoadMethod.None).ToList();
                // Both sides are lowercased for the comparison, so a request for "Sales" matches a
                // configured "SALES"; entries with an empty Name are skipped rather than compared.
                string viewLower = viewName.ToLower();
                CachedView view = views.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToLower() == viewLower);
                if (view != null)
                {
                    return GlobalCacheLoadViewAsync(view);
                }
            }
            return false;
        }

        /// <summary>
        /// Starts a background load of one dimension into the global cache and returns at once
        /// without waiting. Nothing happens unless both the All and Global cache settings are on,
        /// or while a load of the same dimension is already running.
        /// </summary>
        private void GlobalCacheLoadDimensionAsync(CachedDimension cachedDim, bool updateOnly = false)
        {
            if (!_esConfig.CacheSettings.All || !_esConfig.CacheSettings.Global) return;

            string dimName = cachedDim.Name;
            string dimLower = dimName.ToLower();
            // The check and the add happen inside one lock, so two requests for the same dimension
            // cannot both pass the check and start two loads; names are stored lowercased, so
            // "Region" and "REGION" count as the same load.
            lock (_GLOBAL_CACHE_DIMENSIONS)
            {
                if (_globalCacheDimsInProgress.Exists(x => x == dimLower)) return;
                _globalCacheDimsInProgress.Add(dimLower);
            }
            // The BackgroundWorker runs DoWork on a pool thread, so the calling request is not
            // held up by the load.
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += delegate (object sender, DoWorkEventArgs e)
            {
                try
                {
                    WriteLog(LogLevel.Debug, AppSection.Global, "Started loading dimension [" + dimName + "] into global cache");
                    // Status moves to Loading before the load and to Loaded only after
                    // TM1DimensionAddToCache returns. If it throws, the catch logs the error and
                    // Status stays Loading.
                    cachedDim.Status = CachedObjectStatus.Loading;
                    TM1DimensionAddToCache(dimName);
                    WriteLog(LogLevel.Debug, AppSection.Global, "Finished loading dimension [" + dimName + "] into global cache");
                    cachedDim.Status = CachedObjectStatus.Loaded;
                }
                catch (Exception ex)
                {
                    WriteLog(LogLevel.Error, AppSection.Global, "Error loading dimension [" + dimName + "] into global cache", new List<Exception> { ex });
                }
            };
            // Runs after DoWork ends, whether the load succeeded or was caught and logged. It
            // takes the name off the in-progress list so a later request can load the dimension
            // again; without it the name would stay listed and every later load of that dimension
            // would return early.
            backgroundWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
            {
                try
                {
                    lock (_GLOBAL_CACHE_DIMENSIONS)
                    {
                        _globalCacheDimsInProgress.Remove(dimLower);
                    }
                }
                catch
                {
                }
            };
            // dimName is also passed as the worker argument, but DoWork reads the captured local
            // variables instead.
            backgroundWorker.RunWorkerAsync(argument: dimName);
        }

        /// <summary>
        /// Entry point used by the dimension operations below. It starts a global cache load only
        /// when the dimension is configured with a load method other than None and is not already
        /// in ESCache. It skips the work when the name is empty or _useOdata is set.
        /// </summary>
        private void GlobalCacheLoadDimension(string dimName)
        {
            if (string.IsNullOrEmpty(dimName) || _useOdata) return; // nothing to do
            string dimLower = dimName.ToLower();
            // This early check runs outside the lock. The locked check in
            // GlobalCacheLoadDimensionAsync is what finally decides whether a second load may
            // start.
            if (_globalCacheDimsInProgress.Exists(x => x == dimLower))
            {
                return;
            }
            List<CachedDimension> dims = _esConfig.GlobalCacheDimensions;
            if (dims != null)
            {
                dims = dims.Where(x => x.CacheLoadMethod != CacheLoadMethod.None).ToList();
                // The match is case-insensitive, as in GlobalCacheLoadView; configured entries
                // with an empty Name never match.
                CachedDimension dim = dims.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToLower() == dimLower);
                if (dim != null)
                {
                    // A dimension already held in the global cache is not reloaded. Because of
                    // this, a call after a change does not refresh a dimension that is already
                    // cached. The original-case name is what goes to ESCache.
                    if (ESCache.DimensionGlobalExists(dimName)) return;
                    GlobalCacheLoadDimensionAsync(dim);
                }
            }
        }

        /// <summary>
        /// Asks for all configured views to be loaded into the global cache, after the permission
        /// check.
        /// </summary>
        public ESResponses.ESCacheLoadViewsResponse ESCacheLoadViews()
        {
            ESResponses.ESCacheLoadViewsResponse resp = new ESResponses.ESCacheLoadViewsResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());

                // Both cache settings must be on. The exception thrown here is caught below and
                // returned as ErrorInfo, so the caller gets an error response instead of a fault.
                if (!_esConfig.CacheSettings.All || !_esConfig.CacheSettings.Global)
                {
                    throw new Exception("Caching is not enabled. Unable to load views.");
                }

                GlobalCacheLoadViews();
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// Creates an application entry of the kind named by Type, compared case-insensitively:
        /// "tm1folder", "webfolder", "esfolder" or "url". An empty or unrecognised Type does
        /// nothing and returns a response with no error. TM1Login runs before the permission check,
        /// and ESWebDataPath is set before any save so the manager writes under the configured data
        /// path.
        /// </summary>
        [ESWebService.Utils.AdminMethod]
        public ESResponses.ESApplicationCreateResponse ESApplicationCreate(string Name, string Path, string Type, string Reference)
        {
            ESResponses.ESApplicationCreateResponse resp = new ESResponses.ESApplicationCreateResponse();

            try
            {
                TM1Login();
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                ESManager.ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;

                if (!string.IsNullOrEmpty(Type))
                {
                    switch (Type.ToLower())
                    {
                        case "tm1folder":
                            // Splits Reference into a parent location and a folder name. When Name
                            // is given and Reference ends with it, ignoring case, the last
                            // occurrence is cut off and slashes are trimmed from both ends:
                            // Reference "Planning/Budget" with Name "Budget" gives "Planning/" and
                            // then "Planning". If Reference does not end with Name, it is kept
                            // unchanged.
                            int originalLength = -1;
                            string refLocation = Reference, pathLocation = "";
                            if (!string.IsNullOrEmpty(Name))  // it is a folder, we want to extract folder name as well since it is appended to ref. remove it.
                            {
                                pathLocation = Name;
                                if (refLocation?.ToLower().EndsWith(pathLocation.ToLower()) == true)
                                {
                                    originalLength = refLocation.ToLower().LastIndexOf(pathLocation.ToLower());
                                    refLocation = refLocation.Remove(originalLength);
                                    refLocation = refLocation.Trim('/');
                                }
                            }
                            else if (refLocation != null)
                            {
                                // With no Name, the last "/" segment is taken as the folder name:
                                // "Planning/Budget" gives pathLocation "Budget" and refLocation
                                // "Planning". Split always returns at least one element, so the
                                // Length test always passes; a bare "Budget" leaves refLocation
                                // empty. This branch matches case-sensitively, unlike the branch
                                // above.
                                string[] allPaths = refLocation.Split('/');
                                if (allPaths.Length > 0)
                                {
                                    pathLocation = allPaths[allPaths.Length - 1];
                                    originalLength = refLocation.LastIndexOf(pathLocation);
                                    refLocation = refLocation.Remove(originalLength);
                                    refLocation = refLocation.Trim('/');
                                }
                            }
                            // A definition is saved only when Name is given. With no Name the
                            // split values above are not used, nothing is saved, and no error is
                            // reported.
                            if (!string.IsNullOrEmpty(Name))  // it is a folder, only need to create the definition file
                            {
                                // For a TM1 folder, the parent location is stored in TM1Path. The
                                // web folder case below stores it in Reference instead.
                                ESApplicationDefn appDefn = new ESApplicationDefn { ESPath = Path, 
                                    Name = Name, TM1Path = refLocation, ApplicationTypeEnum = ESApplicationType.TM1Folder };
                                string error = "";
                                // ESAppSave reports problems through the ref error string instead
                                // of throwing. A non-empty string is turned into a failed
                                // ErrorInfo here, so the request still returns normally.
                                ESManager.ESMgrWeb.ESAppSave(appDefn, TM1ConnectionGet(), _tm1ApiManager, _esConfig.TM1WebUrl, false, ref error);
                                if (!string.IsNullOrEmpty(error))
                                {
                                    resp.ErrorInfo = new ESError { Message = error, Success = false };
                                }
                            }
                            break;

                        // Parses Reference the same way as the tm1folder case, with its own
                        // variables. The only difference is that the result goes into Reference of
                        // a WebFolder definition.
                        case "webfolder":
                            int originalLength2 = -1;
                            string refLocation2 = Reference, pathLocation2 = "";
                            // Same case-insensitive trailing-name removal as above: Reference
                            // "Docs/Reports" with Name "Reports" leaves "Docs".
                            if (!string.IsNullOrEmpty(Name))  // it is a folder, we want to extract folder name as well since it is appended to ref. remove it.
                            {
                                pathLocation2 = Name;
                                if (refLocation2?.ToLower().EndsWith(pathLocation2.ToLower()) == true)
                                {
                                    originalLength2 = refLocation2.ToLower().LastIndexOf(pathLocation2.ToLower());
                                    refLocation2 = refLocation2.Remove(originalLength2);
                                    refLocation2 = refLocation2.Trim('/');
                                }
                            }
                            else if (refLocation2 != null)
                            {
                                // Same last-segment split as above when no Name is given; its
                                // result is not saved, because saving below requires a Name.
                                string[] allPaths = refLocation2.Split('/');
                                if (allPaths.Length > 0)
                                {
                                    pathLocation2 = allPaths[allPaths.Length - 1];
                                    originalLength2 = refLocation2.LastIndexOf(pathLocation2);
                                    refLocation2 = refLocation2.Remove(originalLength2);
                                    refLocation2 = refLocation2.Trim('/');
                                }
                            }
                            if (!string.IsNullOrEmpty(Name))  // it is a folder, only need to create the definition file
                            {
                                ESApplicationDefn appDefn = new ESApplicationDefn { ESPath = Path,
                                    Name = Name, Reference = refLocation2, ApplicationTypeEnum = ESApplicationType.WebFolder };
                                string error = "";
                                ESManager.ESMgrWeb.ESAppSave(appDefn, TM1ConnectionGet(), _tm1ApiManager, _esConfig.TM1WebUrl, false, ref error);
                                if (!string.IsNullOrEmpty(error))
                                {
                                    resp.ErrorInfo = new ESError { Message = error, Success = false };
                                }
                            }
                            break;

                        // Builds the folder path from Path and Name: Path "/Apps/" with Name "Q1"
                        // becomes "Apps/Q1". An empty Path with Name "Q1" becomes "/Q1", and an
                        // empty Name leaves just the trimmed Path.
                        case "esfolder":
                            string path = "";
                            if (!string.IsNullOrEmpty(Path))
                                path = Path.Trim('/');
                            if (!string.IsNullOrEmpty(Name))
                                path += "/" + Name;
                            ESManager.ESMgrWeb.ESAppFolderCreate(path);
                            break;

                        // A URL entry stores Reference as given, with no splitting, and reports
                        // save errors the same way as the folder cases.
                        case "url":
                            ESApplicationDefn appDefn2 = new ESApplicationDefn { ESPath = Path, Name = Name, 
                                   Reference = Reference, ApplicationTypeEnum = ESApplicationType.URL };
                            string error2 = "";
                            ESManager.ESMgrWeb.ESAppSave(appDefn2, TM1ConnectionGet(), _tm1ApiManager, _esConfig.TM1WebUrl, false, ref error2);
                            if (!string.IsNullOrEmpty(error2))
                            {
                                resp.ErrorInfo = new ESError { Message = error2, Success = false };
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// Returns the stored content at Path. Unlike most operations here, it calls neither
        /// TM1Login nor EnsureMethodPermission.
        /// </summary>
        public ESResponses.ESApplicationFileGetResponse ESApplicationFileGet(string Path)
        {
            ESResponses.ESApplicationFileGetResponse resp = new ESResponses.ESApplicationFileGetResponse();
            try
            {
                resp.Results = ESManager.ESMgrWeb.ApplicationContentGet(Path);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// Reads a JSON application file definition from the request stream and stores it. The
        /// admin check is done inline and applies only when _checkAdminRights is set.
        /// </summary>
        [ESWebService.Utils.AdminMethod]
        public ESResponses.ESApplicationFilePutResponse ESApplicationFilePut(Stream AppFileDefn)
        {
            ESResponses.ESApplicationFilePutResponse resp = new ESResponses.ESApplicationFilePutResponse();
            try
            {
                if (_checkAdminRights && !IsAdmin())
                {
                    throw (new Exception("Only admin users are allowed to call this method. Method name [" +
                                         MethodInfo.GetCurrentMethod().Name + "]."));
                }
                // The stream is rewound first so deserialization reads from the start even if it
                // was read before. A stream that cannot seek throws here, and the catch returns
                // that as ErrorInfo.
                AppFileDefn.Seek(0, SeekOrigin.Begin);
                // The "as" cast yields null if the result is not an ESApplicationFileDefn, and
                // that value is passed to ApplicationContentPut unchanged.
                ESApplicationFileDefn defn = new DataContractJsonSerializer(typeof(ESApplicationFileDefn)).ReadObject(AppFileDefn) as ESApplicationFileDefn;
                ESManager.ESMgrWeb.ApplicationContentPut(defn);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// Saves a caller-supplied definition after login and the permission check. Results holds
        /// whatever ESAppSave returns, even when the ref error string is also set; this call passes
        /// true where ESApplicationCreate passes false.
        /// </summary>
        [ESWebService.Utils.AdminMethod]
        public ESResponses.ESApplicationSaveResponse ESApplicationSave(ESApplicationDefn AppDefn)
        {
            ESResponses.ESApplicationSaveResponse resp = new ESResponses.ESApplicationSaveResponse();

            try
            {
                TM1Login();
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                string error = "";
                resp.Results = ESManager.ESMgrWeb.ESAppSave(AppDefn, TM1ConnectionGet(), _tm1ApiManager, _esConfig.TM1WebUrl, true, ref error);
                if(!string.IsNullOrEmpty(error))
                {
                    resp.ErrorInfo = new ESError { Message = error, Success = false };
                }
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }

            return resp;
        }

        /// <summary>
        /// Deletes an application definition. No TM1Login is done first; the manager receives only
        /// the definition, false and the API manager.
        /// </summary>
        [ESWebService.Utils.AdminMethod]
        public ESResponses.ESApplicationDeleteResponse ESApplicationDelete(ESApplicationDefn AppDefn)
        {
            ESResponses.ESApplicationDeleteResponse resp = new ESResponses.ESApplicationDeleteResponse();

            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                ESManager.ESMgrWeb.ESAppDelete(AppDefn, false, _tm1ApiManager);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }

            return resp;
        }

        /// <summary>
        /// Renames the entry at Path to Name. RenameSource and the current TM1 connection go to
        /// ESAppRename unchanged; the reply uses the remove response type.
        /// </summary>
        [ESWebService.Utils.AdminMethod]
        public ESResponses.ESApplicationRemoveResponse ESApplicationRename(string Path, string Name, bool RenameSource)
        {
            ESResponses.ESApplicationRemoveResponse resp = new ESResponses.ESApplicationRemoveResponse();

            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                ESManager.ESMgrWeb.ESAppRename(Path, Name, RenameSource, _tm1ApiManager, TM1ConnectionGet());
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }

            return resp;
        }

        /// <summary>
        /// Removes the entry at Path. The Delete flag goes to ESAppRemove as given, together with
        /// the TM1 connection.
        /// </summary>
        [ESWebService.Utils.AdminMethod]
        public ESResponses.ESApplicationRemoveResponse ESApplicationRemove(string Path, bool Delete)
        {
            ESResponses.ESApplicationRemoveResponse resp = new ESResponses.ESApplicationRemoveResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                ESManager.ESMgrWeb.ESAppRemove(Path, Delete, _tm1ApiManager, TM1ConnectionGet());
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// Returns the published application tree starting at Path. Note the order FollowLinks,
        /// Recurse in the call, which differs from this method's parameter order.
        /// </summary>
        public ESResponses.ESApplicationDefnGetResponse ESApplicationDefnGet(string Path, bool Recurse, bool FollowLinks, string Filter)
        {
            ESResponses.ESApplicationDefnGetResponse resp = new ESResponses.ESApplicationDefnGetResponse();

            try
            {
                TM1Login();
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                ESManager.ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;
                string error = "";
                resp.Results = ESManager.ESMgrWeb.PublishedApplicationsGet(Path, TM1ConnectionGet(), _tm1ApiManager, _esConfig.TM1WebUrl, ref error, FollowLinks, Recurse);
                if(!string.IsNullOrEmpty(error))
                {
                    resp.ErrorInfo = new ESError { Message = error, Success = false };
                }

                // Errors the manager collected while building the tree are only logged. The
                // response still carries the results and no ErrorInfo unless the ref error string
                // was set.
                if (ESManager.ESMgrWeb.ExceptionList().Count > 0)
                {
                    WriteLog(LogLevel.Error, AppSection.Application, "Error(s) occured while loading applications", ESManager.ESMgrWeb.ExceptionList());
                }
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }

            return resp;
        }

        /// <summary>
        /// Lists every published application from the root ("" with link following and recursion
        /// on), returning only the root's Children rather than the root node itself.
        /// </summary>
        public ESResponses.ESApplicationsGetResponse ESApplications()
        {
            ESResponses.ESApplicationsGetResponse resp = new ESResponses.ESApplicationsGetResponse();

            try
            {
                TM1Login();
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                ESManager.ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;
                string error = "";
                resp.Results = ESManager.ESMgrWeb.PublishedApplicationsGet("", TM1ConnectionGet(), _tm1ApiManager, _esConfig.TM1WebUrl, ref error, true, true).Children;
                if (!string.IsNullOrEmpty(error))
                {
                    resp.ErrorInfo = new ESError { Message = error, Success = false };
                }
                if (ESManager.ESMgrWeb.ExceptionList().Count > 0)
                {
                    WriteLog(LogLevel.Error, AppSection.Application, "Error(s) occured while loading applications", ESManager.ESMgrWeb.ExceptionList());
                }
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// Creates an application folder under the configured data path. ESWebDataPath is set
        /// first, as in the other methods that write through the manager.
        /// </summary>
        [ESWebService.Utils.AdminMethod]
        public ESResponses.ESApplicationFolderCreateResponse ESApplicationFolderCreate(string FolderName)
        {
            ESResponses.ESApplicationFolderCreateResponse resp = new ESResponses.ESApplicationFolderCreateResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                ESManager.ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;
                ESManager.ESMgrWeb.ESAppFolderCreate(FolderName);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// The TM1 pass-through operations from here on check permission before TM1Login, the
        /// reverse of the application methods above. Any failure in either step, or in the API
        /// call, becomes ErrorInfo.
        /// </summary>
        public ESResponses.TM1ApplicationDefnGetResponse TM1ApplicationDefnGet(string AppName, string FolderPath, bool IncludeContent)
        {
            ESResponses.TM1ApplicationDefnGetResponse resp = new ESResponses.TM1ApplicationDefnGetResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                TM1Login();
                // IncludeContent is passed through, so the returned definition includes file
                // content only when the caller asks for it.
                resp.Results = _tm1ApiManager.TM1ApplicationDefnGet(AppName, FolderPath, IncludeContent);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        [ESWebService.Utils.AdminMethod]
        public ESResponses.TM1ApplicationFileAddResponse TM1ApplicationFileAdd(string FileLocation, string FileName, string FolderPath)
        {
            ESResponses.TM1ApplicationFileAddResponse resp = new ESResponses.TM1ApplicationFileAddResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                TM1Login();
                _tm1ApiManager.TM1ApplicationFileAdd(FileLocation, FileName, FolderPath);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        [ESWebService.Utils.AdminMethod]
        public ESResponses.TM1ApplicationURLDeleteResponse TM1ApplicationURLDelete(string FolderPath, string URLName)
        {
            ESResponses.TM1ApplicationURLDeleteResponse resp = new ESResponses.TM1ApplicationURLDeleteResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                TM1Login();
                _tm1ApiManager.TM1ApplicationURLDelete(FolderPath, URLName);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// Lists the TM1 server's applications. Like the application methods above, it logs in
        /// before the permission check.
        /// </summary>
        public ESResponses.TM1ServerApplicationsResponse TM1ServerApplications()
        {
            ESResponses.TM1ServerApplicationsResponse resp = new ESResponses.TM1ServerApplicationsResponse();
            try
            {
                TM1Login();
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                resp.Results = _tm1ApiManager.TM1ServerApplications();
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        public ESResponses.TM1ChoreDefnGetResponse TM1ChoreDefnGet(string ChoreName)
        {
            ESResponses.TM1ChoreDefnGetResponse resp = new ESResponses.TM1ChoreDefnGetResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                TM1Login();
                resp.Results = _tm1ApiManager.TM1ChoreDefnGet(ChoreName);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// Runs the chore and waits for the API call to return. The response carries no result,
        /// only ErrorInfo on failure.
        /// </summary>
        public ESResponses.TM1ChoreExecuteResponse TM1ChoreExecute(string ChoreName)
        {
            ESResponses.TM1ChoreExecuteResponse resp = new ESResponses.TM1ChoreExecuteResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                TM1Login();
                _tm1ApiManager.TM1ChoreExecute(ChoreName);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// Hands the chore to the API manager's background runner along with Email; the response
        /// carries only ErrorInfo on failure.
        /// </summary>
        public ESResponses.TM1ChoreExecuteBackgroundResponse TM1ChoreExecuteBackground(string Email, string ChoreName)
        {
            ESResponses.TM1ChoreExecuteBackgroundResponse resp = new ESResponses.TM1ChoreExecuteBackgroundResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                TM1Login();
                _tm1ApiManager.TM1ChoreExecuteBackground(Email, ChoreName);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// IncludeControlObjects is passed straight to the API, which decides whether control
        /// objects are listed.
        /// </summary>
        public ESResponses.TM1ServerChoresResponse TM1ServerChores(bool IncludeControlObjects)
        {
            ESResponses.TM1ServerChoresResponse resp = new ESResponses.TM1ServerChoresResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                TM1Login();
                resp.Results = _tm1ApiManager.TM1ServerChores(IncludeControlObjects);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        public ESResponses.TM1CubeDimensionsResponse TM1CubeDimensions(string CubeName)
        {
            ESResponses.TM1CubeDimensionsResponse resp = new ESResponses.TM1CubeDimensionsResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                TM1Login();
                resp.Results = _tm1ApiManager.TM1CubeDimensions(CubeName);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        public ESResponses.TM1CubeRuleDefnGetResponse TM1CubeRuleDefnGet(string CubeName)
        {
            ESResponses.TM1CubeRuleDefnGetResponse resp = new ESResponses.TM1CubeRuleDefnGetResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                TM1Login();
                resp.Results = _tm1ApiManager.TM1CubeRuleDefnGet(CubeName);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// PublishedViews is passed along so the API can limit the list when
        /// DisplayPublishedViewsOnly is set.
        /// </summary>
        public ESResponses.TM1CubeViewsResponse TM1CubeViews(string CubeName, bool IncludePrivateViews, bool DisplayPublishedViewsOnly)
        {
            ESResponses.TM1CubeViewsResponse resp = new ESResponses.TM1CubeViewsResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                TM1Login();
                resp.Results = _tm1ApiManager.TM1CubeViews(CubeName, IncludePrivateViews, DisplayPublishedViewsOnly, PublishedViews);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        public ESResponses.TM1ServerCubesResponse TM1ServerCubes(bool IncludeControlObjects, bool DisplayPublishedOnly)
        {
            ESResponses.TM1ServerCubesResponse resp = new ESResponses.TM1ServerCubesResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                TM1Login();
                // Only published entries with a non-null ViewDefn are passed on; the API uses them
                // when DisplayPublishedOnly is set.
                List<ESViewDefn> views = PublishedViews.Where(x => x.ViewDefn != null).Select(x => x.ViewDefn).ToList();
                resp.Results = _tm1ApiManager.TM1ServerCubes(IncludeControlObjects, DisplayPublishedOnly, views);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// Appends a member to a dimension. The cache load is requested before the append, but it
        /// runs in the background, so this call does not wait for it.
        /// </summary>
        [ESWebService.Utils.AdminMethod]
        public ESResponses.TM1DimensionAppendMemberResponse TM1DimensionAppendMember(string DimName, string ParentMemberID,
                    string MemberIDFormat, bool AutoNumberByHierarchy, string MemberName)
        {
            ESResponses.TM1DimensionAppendMemberResponse resp = new ESResponses.TM1DimensionAppendMemberResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                TM1Login();
                GlobalCacheLoadDimension(DimName);
                resp.Results = _tm1ApiManager.TM1DimensionAppendMember(DimName, ParentMemberID, MemberIDFormat, AutoNumberByHierarchy, MemberName);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// Asks for a background cache load of the dimension if one is configured and not cached,
        /// then reads its attributes straight from the API.
        /// </summary>
        public ESResponses.TM1DimensionAttributesResponse TM1DimensionAttributes(string DimName)
        {
            ESResponses.TM1DimensionAttributesResponse resp = new ESResponses.TM1DimensionAttributesResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                TM1Login();
                GlobalCacheLoadDimension(DimName);
                resp.Results = _tm1ApiManager.TM1DimensionAttributes(DimName);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// Deletes a single member. Unlike the delete-with-children operation, it does not request
        /// a cache load afterwards.
        /// </summary>
        [ESWebService.Utils.AdminMethod]
        public ESResponses.TM1DimensionDeleteMemberResponse TM1DimensionDeleteMember(string DimName, string MemberID)
        {
            ESResponses.TM1DimensionDeleteMemberResponse resp = new ESResponses.TM1DimensionDeleteMemberResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                TM1Login();
                _tm1ApiManager.TM1DimensionDeleteMember(DimName, MemberID);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// The cache load is requested after the delete. It still skips a dimension already in
        /// ESCache, so it only matters when the dimension was not cached yet.
        /// </summary>
        [ESWebService.Utils.AdminMethod]
        public ESResponses.TM1DimensionDeleteMemberAndChildrenResponse TM1DimensionDeleteMemberAndChildren(string DimName, string MemberID)
        {
            ESResponses.TM1DimensionDeleteMemberAndChildrenResponse resp = new ESResponses.TM1DimensionDeleteMemberAndChildrenResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                TM1Login();
                _tm1ApiManager.TM1DimensionDeleteMemberAndChildren(DimName, MemberID);
                GlobalCacheLoadDimension(DimName);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }

        /// <summary>
        /// Inserts a member with the given type and weight under ParentMemberID. No cache load is
        /// requested here.
        /// </summary>
        [ESWebService.Utils.AdminMethod]
        public ESResponses.TM1DimensionInsertMemberResponse TM1DimensionInsertMember(string DimName, string ParentMemberID, string MemberID, string MemberName, string MemberType, double Weight)
        {
            ESResponses.TM1DimensionInsertMemberResponse resp = new ESResponses.TM1DimensionInsertMemberResponse();
            try
            {
                EnsureMethodPermission(MethodInfo.GetCurrentMethod());
                TM1Login();
                _tm1ApiManager.TM1DimensionInsertMember(DimName, ParentMemberID, MemberID, MemberName, MemberType, Weight);
            }
            catch (Exception ex)
            {
                resp.ErrorInfo = ESErrorGet(ex, MethodInfo.GetCurrentMethod());
            }
            return resp;
        }
    }
}
