/*
 * Wraps a TM1APINetManager in a per-session service object. It exposes published views, subsets,
 * processes and SQL objects, and keeps a global cache of views backed by SQLite tables. The
 * constructor builds and initializes the manager from global settings and then signals
 * _initWaitHandle. Initialize re-initializes the manager with a given config and calls
 * PrepareCache. On the first run per process, PrepareCache clears stored view files, hooks ESCache
 * refresh events and queues startup-only dimensions and views. Each view load runs on a
 * BackgroundWorker that streams rows from TM1ViewByDefn into a staging table, then renames that
 * table to the view's instance ID; ESCache removal events drop such tables again.
 */
using AutoMapper;
using EvviTix.ES;
using ESDynamicWCFService;
using ESManager;
using ESObjects;
using ESResponses;
using ESWebService.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Serialization;
using TM1APINet;

namespace ESWebService
{
    public partial class ESWeb : ESObjects.ESBase, IESWebBase
    {
        /// <summary>
        /// Lowered by MethodCompletedCallback, which clamps it at zero.
        /// </summary>
        private int _refCount = 0;
        /// <summary>
        /// Set from the CheckAdminRights app setting in the constructor, with "true" as the default
        /// when the setting is absent.
        /// </summary>
        private bool _checkAdminRights = true;
        /// <summary>
        /// True only when the configured connection type is exactly "TM1OData"; when true,
        /// PrepareCache loads nothing into the global cache.
        /// </summary>
        private bool _useOdata = false;
        private bool _isTrial = false;
        private int _trialDaysLeft = 0;
        /// <summary>
        /// Lock object passed to the SQLite table drops, existence checks and renames made by this
        /// instance, so those steps do not interleave with each other.
        /// </summary>
        private readonly object _sqliteLock = new object();
        private readonly string VERSION_CHECK_BASE_URL = "http://services.vendor.example/CurrentVersion/";

        /// <summary>
        /// Starts at -1 until the constructor copies the manager's value.
        /// </summary>
        private int _API_Minor_Version = -1;
        private int _API_Build = -1;
        /// <summary>
        /// Set in the constructor's finally block, so it becomes true even when setup throws.
        /// </summary>
        private bool _isInitialized = false;
        private ESConfig _esConfig = null;
        private ESCache _esCache = null;
        private string _userName = "";
        private string _password = "";
        private string _camNamespace = "";
        private string _camPassport = "";
        private RenneNia.CAMAuthData _camAuthData;

        /// <summary>
        /// Auto-reset event that starts unsignaled and is set once construction finishes; an
        /// auto-reset event releases a single waiter and then resets itself.
        /// </summary>
        private EventWaitHandle _initWaitHandle = null;
        private TM1APINetManager _tm1ApiManager = null;
        /// <summary>
        /// Follows UserName: true after a non-empty user name is assigned, false otherwise.
        /// </summary>
        private bool _credentialsSpecified = false;
        public RenneNia.CAMAuthData CAMAuthData
        {
            get
            {
                return _camAuthData;
            }
        }

        /// <summary>
        /// Marks one tracked call as finished and logs its completion at trace level.
        /// </summary>
        private void MethodCompletedCallback(string methodName)
        {
            // Decrement first, then clamp, so a completion with no matching start leaves the count
            // at 0 rather than -1.
            _refCount--;

            if (_refCount < 0)
                _refCount = 0;

            WriteLog(LogLevel.Trace, AppSection.Methods, "Method [" + methodName + "] - Completed");
        }

        public TM1APINetManager TM1ApiNetManager
        {
            get
            {
                return _tm1ApiManager;
            }
        }

        private System.Web.HttpContext _context = null;
        public System.Web.HttpContext WebContext
        {
            get
            {
                return _context;
            }
            set
            {
                this._context = value;
            }
        }


        /// <summary>
        /// Reads the file version resource of "&lt;assembly name&gt;.dll" in
        /// PathUtils.CurrentAssemblyPath, not the assembly's version attribute; GetVersionInfo
        /// throws FileNotFoundException if that file is absent.
        /// </summary>
        public static FileVersionInfo ApplicationVersion
        {
            get
            {
                Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                AssemblyName asmName = asm.GetName();

                return System.Diagnostics.FileVersionInfo.GetVersionInfo(Path.Combine(PathUtils.CurrentAssemblyPath, asmName.Name + ".dll"));
            }
        }

        public static string ApplicationName
        {
            get
            {
                return "TM1Connect";
            }
        }

        public int API_Minor_Version
        {
            get
            {
                return this._API_Minor_Version;
            }
            set
            {
                this._API_Minor_Version = value;
            }
        }

        public int API_Build
        {
            get
            {
                return _API_Build;
            }
            set
            {
                this._API_Build = value;
            }
        }

        public string UserName
        {
            // Assigning null or "" sets _credentialsSpecified to false, and any other value sets
            // it to true.
            set { _userName = value; if (!string.IsNullOrEmpty(_userName)) { _credentialsSpecified = true; } else { _credentialsSpecified = false; } }
            get { return _userName; }
        }

        public string Password
        {
            set { _password = value; }
            get { return _password; }
        }

        public string CAMNamespace
        {
            set { _camNamespace = value; }
            get { return _camNamespace; }
        }

        public string CAMPassport
        {
            set { _camPassport = value; }
            get { return _camPassport; }
        }

        public string SessionID { get; set; }

        /// <summary>
        /// ESMgrWeb is used as a static type, so its data path is reset before every read. Errors
        /// gathered in ESMgrWeb.ExceptionList are logged, but the list is returned anyway.
        /// </summary>
        public List<ESPublishedView> PublishedViews
        {
            get
            {
                ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;
                var results = ESMgrWeb.PublishedViews;
                if (ESMgrWeb.ExceptionList().Count > 0)
                {
                    WriteLog(LogLevel.Error, AppSection.ESViews, "Error(s) occured while loading published views", ESMgrWeb.ExceptionList());
                }
                return results;
            }
        }

        /// <summary>
        /// Same pattern as PublishedViews: the path is reset, load errors are logged, and results
        /// are returned regardless.
        /// </summary>
        public List<ESSubsetDefn> PublishedSubsets
        {
            get
            {
                ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;
                var results = ESMgrWeb.PublishedSubsets;
                if (ESMgrWeb.ExceptionList().Count > 0)
                {
                    WriteLog(LogLevel.Error, AppSection.ESSubsets, "Error(s) occured while loading published subsets", ESMgrWeb.ExceptionList());
                }
                return results;
            }
        }

        /// <summary>
        /// Same pattern as PublishedViews, logged under the processes section.
        /// </summary>
        public List<ESProcessDefn> PublishedProcesses
        {
            get
            {
                ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;
                var results = ESMgrWeb.PublishedProcesses;
                if(ESMgrWeb.ExceptionList().Count > 0)
                {
                    WriteLog(LogLevel.Error, AppSection.ESProcesses, "Error(s) occured while loading published processes", ESMgrWeb.ExceptionList());
                }
                return results;
            }
        }


        /// <summary>
        /// Type.GetMethods on an interface returns only the members declared on that interface, not
        /// those of interfaces it extends; the result is ordered by method name.
        /// </summary>
        public List<MethodInfo> ExposedMethods
        {
            get
            {
                return typeof(IESWebBase).GetMethods().OrderBy(x => x.Name).ToList<MethodInfo>();
            }
        }

        /// <summary>
        /// Unlike the views, subsets and processes getters, this one does not check or log
        /// ESMgrWeb.ExceptionList.
        /// </summary>
        public List<ESLibrary> Libraries
        {
            get
            {
                ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;
                return ESMgrWeb.Libraries;
            }
        }

        public List<ESPublishedSQL> PublishedODBCs
        {
            get
            {
                ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;
                return ESMgrWeb.PublishedODBCs;
            }
        }

        public List<ESPublishedStoredProc> PublishedStoredProcedures
        {
            get
            {
                ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;
                return ESMgrWeb.PublishedStoredProcs;
            }
        }

        /// <summary>
        /// Builds the manager from the global language, logger, config, data cache and default
        /// connection. It then applies the ObjectPrefix setting and copies the API version numbers
        /// into this object.
        /// </summary>
        public ESWeb()
        {
            try
            {
                string prefix = Global.WebSettings.GetAppSetting("ObjectPrefix", "");
                _initWaitHandle = new System.Threading.AutoResetEvent(initialState: false);
                _tm1ApiManager = new TM1APINetManager(Global.GetLanguage(), Global.GetLogger());
                _tm1ApiManager.Initialize(Global.GetConfig(), Global.GetDataCache(), Global.GetDefaultConnectionName());
                _tm1ApiManager.ObjectPrefix = prefix;
                _API_Minor_Version = _tm1ApiManager.API_Minor_Version;
                _API_Build = _tm1ApiManager.API_Build;
                UpdateLog();
                string checkAdminRightsStr = Global.WebSettings.GetAppSetting("CheckAdminRights", "true");
                // Boolean.Parse accepts only "true" or "false" (any case, surrounding spaces
                // ignored) and throws FormatException otherwise, which aborts construction.
                _checkAdminRights = Boolean.Parse(checkAdminRightsStr);
            }
            finally
            {
                // Runs even if a step above throws, so a caller blocked on _initWaitHandle is
                // released. Errors from Set are swallowed so they cannot replace the original
                // exception.
                _isInitialized = true;
                try
                {
                    _initWaitHandle.Set();
                }
                catch { }
            }
        }

        /// <summary>
        /// Re-initializes the manager that the constructor already set up, this time with the
        /// supplied config, cache and connection name. It then loads published objects and the
        /// global cache through PrepareCache.
        /// </summary>
        public void Initialize(EvviTix.ES.Managed.ConfigNet Config, EvviTix.ES.Managed.DataCacheNet Cache, string ConnectionName)
        {
            _esConfig = Config.GetESConfig();
            // Case-sensitive comparison: any other spelling of the connection type selects the
            // native API path.
            _useOdata = _esConfig.TM1Connection.ConnectionType == "TM1OData";
            _esCache = new ESCache();

            try
            {
                WriteLog(LogLevel.Info, AppSection.SectionN, ESWeb.ApplicationName + " Initializing Session");

                if (_useOdata)
                {
                    WriteLog(LogLevel.Info, AppSection.SectionN, "Using TM1 OData REST API");
                }
                else
                {
                    WriteLog(LogLevel.Info, AppSection.SectionN, "Using TM1 Native API version [" + _tm1ApiManager.API_Major_Version + "." + _tm1ApiManager.API_Minor_Version + "." + _tm1ApiManager.API_Build + "]");
                }

                _tm1ApiManager.Initialize(Config, Cache, ConnectionName);
                PrepareCache();
            }
            catch (Exception ex)
            {
                // The failure is logged and rethrown as a plain Exception holding only the
                // formatted message, so the original exception type and stack trace do not reach
                // the caller.
                ESError error = this.ESErrorGet(ex, System.Reflection.MethodInfo.GetCurrentMethod());
                WriteLog(LogLevel.Error, AppSection.Initialization, error.Message);
                throw new Exception(error.Message);
            }
        }
        /// <summary>
        /// Reads each published-object list once so load errors appear in the log at startup; the
        /// lists themselves are discarded. For native connections, it then starts global cache
        /// loading only when both CacheSettings.All and CacheSettings.Global are set.
        /// </summary>
        public void PrepareCache()
        {
            try
            {
                WriteLog(LogLevel.Trace, AppSection.SectionN, "Loading Published Objects");
                var publishedViews = this.PublishedViews;
                var publishedSubsets = this.PublishedSubsets;
                var publishedProcesses = this.PublishedProcesses;
                var publishedODBCs = this.PublishedODBCs;
                var pubishedStoredProcs = this.PublishedStoredProcedures;
                WriteLog(LogLevel.Trace, AppSection.SectionN, "Published Objects Loaded");

                // This handler is attached on every call, but the static event keeps only the first
                // subscription, so later instances add nothing.
                ESCache.OnCachedObjectRemoved += ESCache_OnCachedObjectRemoved;

                if (_useOdata == false)
                {
                    // If either flag is off, nothing is loaded. The trace message appears only
                    // when the config still lists StartupOnly dimensions or views, flagging
                    // entries that will not load.
                    if (!_esConfig.CacheSettings.All || !_esConfig.CacheSettings.Global)
                    {
                        int startupDims = _esConfig.GlobalCacheDimensions.Count(x => x.CacheLoadMethod == CacheLoadMethod.StartupOnly);
                        int startupViews = _esConfig.GlobalCacheViews.Count(x => x.CacheLoadMethod == CacheLoadMethod.StartupOnly);
                        if (startupDims > 0 || startupViews > 0)
                        {
                            WriteLog(LogLevel.Trace, AppSection.CacheGlobal, "Global cache is not enabled");
                        }
                    }
                    else
                    {
                        WriteLog(LogLevel.Trace, AppSection.CacheGlobal, "Loading objects into global cache");
                        // The _GLOBAL_CACHE lock together with ESCache.StartupCacheInitialized
                        // means only the first instance to reach this point does the startup load.
                        // Later instances find the flag already set and skip the whole block.
                        lock (_GLOBAL_CACHE)
                        {
                            if (!ESCache.StartupCacheInitialized)
                            {
                                ESCache.StartupCacheInitialized = true;

                                // Removes view files left in CachedViewStoragePath before fresh
                                // loads start.
                                if (Directory.Exists(PathUtils.CachedViewStoragePath))
                                {
                                    Directory.Delete(PathUtils.CachedViewStoragePath, true);
                                }

                                // Subscribed inside the one-time block, so these refresh handlers
                                // are attached once, to the instance that performed the startup
                                // load.
                                ESCache.OnViewRefresh += ESCache_OnViewRefresh;
                                ESCache.OnDimensionRefresh += ESCache_OnDimensionRefresh;

                                // Empties _globalCacheDimsInProgress before the startup dimension
                                // loads are queued.
                                _globalCacheDimsInProgress.Clear();

                                if (_useOdata == false)
                                {
                                    List<CachedDimension> dimsToCache = _esConfig.GlobalCacheDimensions;
                                    if (dimsToCache != null)
                                    {
                                        // Only StartupOnly dimensions with a non-empty name are
                                        // handed to GlobalCacheLoadDimensionAsync.
                                        dimsToCache = dimsToCache.Where(x => x.CacheLoadMethod == CacheLoadMethod.StartupOnly).ToList();
                                        foreach (CachedDimension dim in dimsToCache)
                                        {
                                            if (!string.IsNullOrEmpty(dim.Name))
                                            {
                                                GlobalCacheLoadDimensionAsync(dim);
                                            }
                                        }
                                    }
                                }

                                // Called with startupOnly left at its default of true, so only
                                // StartupOnly views are queued.
                                GlobalCacheLoadViews();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ESError error = this.ESErrorGet(ex, System.Reflection.MethodInfo.GetCurrentMethod());
                WriteLog(LogLevel.Error, AppSection.SectionN, error.Message);
                throw new Exception(error.Message);
            }
        }
        /// <summary>
        /// Stores the session ID and user name, which also sets _credentialsSpecified. It then
        /// points ESMgrWeb at the data path and at this instance's manager.
        /// </summary>
        public void SessionInit(string sessionID = "", string userName = "")
        {
            try
            {
                WriteLog(LogLevel.Trace, AppSection.SectionN, "Initializing web session");
                this.SessionID = sessionID;
                this.UserName = userName;
                ESManager.ESMgrWeb.Init(PathUtils.ESWebDataPath, _tm1ApiManager);
            }
            catch (Exception ex)
            {
                ESError error = this.ESErrorGet(ex, System.Reflection.MethodInfo.GetCurrentMethod());
                WriteLog(LogLevel.Error, AppSection.SectionN, error.Message);
                throw new Exception(error.Message);
            }
        }

        /// <summary>
        /// Exceptions are swallowed because an exception escaping a finalizer would end the
        /// process.
        /// </summary>
        ~ESWeb()
        {
            try
            {
                TM1Logout();
                UpdateLog();
                WriteLog(LogLevel.Trace, AppSection.SectionN, "Web session terminated");
                return;
            }
            catch { return; }
        }
        /// <summary>
        /// Static, so it can be called without an ESWeb instance; it only delegates to
        /// ESCache.KillTimers.
        /// </summary>
        public static void KillCacheTimers()
        {
            ESCache.KillTimers();
        }

        /// <summary>
        /// Queues a background load for each configured global view that has a non-empty name. With
        /// startupOnly true, views whose CacheLoadMethod is not StartupOnly are skipped.
        /// </summary>
        private void GlobalCacheLoadViews(bool startupOnly = true)
        {
            List<CachedView> viewsToCache = _esConfig.GlobalCacheViews;
            if (viewsToCache != null)
            {
                if (startupOnly)
                {
                    viewsToCache = viewsToCache.Where(x => x.CacheLoadMethod == CacheLoadMethod.StartupOnly).ToList();
                }
                foreach (CachedView view in viewsToCache)
                {
                    if (!string.IsNullOrEmpty(view.Name))
                    {
                        GlobalCacheLoadViewAsync(view);
                    }
                }
            }
        }
        /// <summary>
        /// Logs which object left which cache and forces a full collection with a one-time large
        /// object heap compaction. For disk-stored objects it also drops the backing SQLite table.
        /// </summary>
        private void ESCache_OnCachedObjectRemoved(object sender, ESCache.CachedObjectEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            if (e.ObjectType == CachedObjectType.View)
            {
                sb.Append("View [").Append(e.ObjectName).Append("] ");
            }
            else
            {
                sb.Append("Dimension [").Append(e.ObjectName).Append("] ");
            }
            sb.Append("removed from ");
            if (e.CacheScope == CacheScope.Global)
            {
                sb.Append("global cache.");
            }
            else if (e.CacheScope == CacheScope.Session)
            {
                sb.Append("session cache.");
            }
            else
            {
                sb.Append("user cache.");
            }
            // CompactOnce applies only to the next blocking full collection, which GC.Collect
            // triggers immediately; the setting then reverts to its default.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            System.GC.Collect();
            WriteLog(LogLevel.Debug, AppSection.CacheGlobal, sb.ToString());

            if (e.StoreMethod == CacheStoreMethod.Disk)
            {
                try
                {
                    // Failures are logged rather than thrown, so a failed drop does not escape the
                    // event handler.
                    SQLite.DropTable(e.SQLTableName, _sqliteLock);
                }
                catch (Exception ex)
                {
                    WriteLog(LogLevel.Error, AppSection.CacheGlobal, "Unable to remove cached view [" + e.ObjectName + "]. " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Skips a dimension that is already loading; otherwise reloads it with the refresh flag
        /// set.
        /// </summary>
        private void ESCache_OnDimensionRefresh(object sender, ESCache.DimensionRefreshEventArgs e)
        {
            if (e.CachedDimension.Status != CachedObjectStatus.Loading)
            {
                GlobalCacheLoadDimensionAsync(e.CachedDimension, true);
            }
        }
        /// <summary>
        /// Handles a periodic refresh of a global view. Statuses Loading and Checking both mean
        /// work is already under way, so an overlapping refresh does nothing.
        /// </summary>
        private void ESCache_OnViewRefresh(object sender, ESCache.ViewRefreshEventArgs e)
        {
            try
            {
                if (e.CachedView.Status != CachedObjectStatus.Loading && e.CachedView.Status != CachedObjectStatus.Checking)
                {
                    // The view is claimed as Checking before any slow call, so a second refresh
                    // event for the same view is ignored.
                    e.CachedView.Status = CachedObjectStatus.Checking;
                    bool loadingView = false;
                    // OnDataChange views reload only when the cube's LastDataUpdate parses to a
                    // time later than the view's Added time. If the view was added at 10:00 and
                    // the cube was updated at 10:05, it reloads; an update at 09:55, or an empty,
                    // unparseable or DateTime.MinValue update, means no reload.
                    if (e.CachedView.CacheRefresh == CacheRefresh.OnDataChange)
                    {
                        this.WriteLog(LogLevel.Verbose, AppSection.CacheGlobal, "Checking view [" + e.CachedView.ViewDefn.GetMethodName() + "] for data changes");
                        TM1CubeDefn tm1Cube = _tm1ApiManager.TM1CubeMetadataGet(((TM1ViewDefn)e.CachedView.ViewDefn).CubeName);
                        if (tm1Cube != null && !string.IsNullOrEmpty(tm1Cube.LastDataUpdate))
                        {
                            DateTime dataUpdate;
                            if (DateTime.TryParse(tm1Cube.LastDataUpdate, out dataUpdate))
                            {
                                if (dataUpdate != DateTime.MinValue)
                                {
                                    if (dataUpdate > e.CachedView.Added)
                                    {
                                        loadingView = GlobalCacheLoadViewAsync(e.CachedView, true);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other refresh mode reloads without checking for data changes.
                        loadingView = GlobalCacheLoadViewAsync(e.CachedView, true);
                    }
                    // loadingView is true once a worker has been started, and that worker then
                    // moves the status out of Checking; otherwise the status is reset here.
                    if (!loadingView)
                    {
                        e.CachedView.Status = CachedObjectStatus.Ready;
                    }
                }
            }
            catch (Exception ex)
            {
                // Restores Ready so a failed check does not leave the view stuck in Checking,
                // where later refreshes would skip it.
                e.CachedView.Status = CachedObjectStatus.Ready;
                this.WriteLog(LogLevel.Error, AppSection.CacheGlobal, "Error refreshing view [" + e.CachedView.ViewDefn.GetMethodName() + "].", new List<Exception> { ex });
            }
        }
        /// <summary>
        /// Returns false only when the global cache is disabled. True means a worker was started,
        /// even if that worker later finds the view missing, already cached or already loading and
        /// exits early.
        /// </summary>
        private bool GlobalCacheLoadViewAsync(CachedView cachedView, bool isRefresh = false)
        {
            if (!_esConfig.IsGlobalCacheEnabled())
            {
                return false;
            }

            // Filled in by the worker once the published view is found; until then, log messages
            // show it as empty.
            string viewName = "";

            // Lowercased once so the published-view lookup below ignores case.
            string viewLower = cachedView.Name.ToLower();
            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.DoWork += new DoWorkEventHandler(delegate (object sender, DoWorkEventArgs e)
            {
                try
                {
                    Exception exception = null;
                    Hashtable viewTitles = new Hashtable();
                    // Rows go into a uniquely named staging table, such as "sales_<ticks>_global"
                    // for view "Sales". That table takes the final name only after a successful
                    // load.
                    string tableTempName = viewLower + "_" + System.DateTime.Now.Ticks + "_global";
                    string tableName = "";
                    string alterQuery = "";
                    // Captured by the row callback below. It is assigned just before TM1ViewByDefn
                    // runs, and the lambda reads the variable itself, not its value at the time
                    // the lambda was created.
                    SQLiteCommand insertCommand = null;

                    List<ESDataColumnInfo> viewColumns = null;
                    ESPublishedView publishedView = this.PublishedViews.FirstOrDefault(x => x.ViewDefn.GetMethodName().ToLower() == viewLower);

                    if (publishedView == null || publishedView.ViewDefn == null)
                    {
                        WriteLog(LogLevel.Error, AppSection.CacheGlobal, "Unable to load view [" + cachedView.Name + "] into global cache. View not found.");
                        return;
                    }

                    viewName = publishedView.ViewDefn.GetInstanceId();

                    // A first load stops if the view is already in the global cache; a refresh
                    // continues and replaces it.
                    if (!isRefresh)
                    {
                        if (ESCache.ViewGlobalExists(viewName))
                        {
                            return;
                        }
                    }

                    // Stops if a global load of the same view is already under way.
                    CachedView cachedViewInProgress = _esCache.FindViewInProgress(viewName);
                    if (cachedViewInProgress != null && cachedViewInProgress.CacheScope == CacheScope.Global)
                    {
                        return;
                    }

                    // FilePath is set only for File-configured views, but the store method is then
                    // forced to Disk, so a later removal drops the SQL table named below.
                    if (cachedView.CacheStoreMethod == CacheStoreMethod.File)
                    {
                        cachedView.FilePath = Path.Combine(PathUtils.CachedViewStoragePath, viewName + ".view");
                    }
                    cachedView.ViewDefn = publishedView.ViewDefn;
                    cachedView.CacheScope = CacheScope.Global;
                    cachedView.SQLTableName = viewName;
                    cachedView.CacheStoreMethod = CacheStoreMethod.Disk;
                    cachedView.Status = CachedObjectStatus.Loading;

                    // Registers this load as in progress; the finally block removes it whatever
                    // the outcome.
                    _esCache.SetViewInProgress(cachedView);

                    WriteLog(LogLevel.Trace, AppSection.CacheGlobal, "Preparing global cache for view [" + viewName + "]");

                    // The response type is generated once and stored on the published view for
                    // later calls.
                    if (publishedView.ResponseType == null)
                    {
                        publishedView.ResponseType = ServiceContractGenerator.GenerateResponseType(publishedView);
                    }

                    Action<ESBase> actionFillData;

                    // A failure while building the staging table is kept in exception instead of
                    // ending the worker, and the view is then loaded into memory without disk
                    // rows.
                    try
                    {
                        object viewResult = null;
                        // Calls to Mapper in this method are made under _mapperLock.
                        lock (_mapperLock)
                        {
                            // Maps the published view's Results to its generated response type so
                            // its columns and title dimensions can be inspected.
                            viewResult = Mapper.Map(publishedView.Results, typeof(ESResponse), publishedView.ResponseType);
                        }
                        viewColumns = this.ESViewColumnsGet(viewResult, publishedView.ResponseType);
                        if (viewColumns == null || viewColumns.Count == 0)
                        {
                            throw new Exception("Unable to get column information for view [" + viewName + "]");
                        }

                        /* Adding titles to our viewColumns list isn't going to work. The ddl needs to indicate which columns are our titles */
                        PropertyInfo resultProp = publishedView.ResponseType.GetProperty("Results");
                        // Walks Results.TitleDimensions on the mapped object by reflection. Each
                        // title property that is not already a column is added to viewTitles,
                        // keyed by property name, with its current ID as the value ("" when the ID
                        // is null).
                        if (resultProp != null)
                        {
                            object resultsObj = resultProp.GetValue(viewResult);
                            resultProp = resultProp.PropertyType.GetProperty("TitleDimensions");
                            if (resultProp != null)
                            {
                                object titleDimsObj = resultProp.GetValue(resultsObj);
                                if (titleDimsObj != null)
                                {
                                    var titleProps = resultProp.PropertyType.GetProperties();
                                    foreach (PropertyInfo propInfo in titleProps)
                                    {
                                        if (!viewColumns.Exists(x => x.Name.Equals(propInfo.Name)))
                                        {
                                            resultProp = propInfo.PropertyType.GetProperty("ID");
                                            if (resultProp != null)
                                            {
                                                object dimObj = propInfo.GetValue(titleDimsObj);
                                                if (dimObj != null)
                                                {
                                                    object idObj = resultProp.GetValue(dimObj);
                                                    string colValue = idObj != null ? idObj.ToString() : "";
                                                    viewTitles[propInfo.Name] = colValue;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        tableName = tableTempName;
                        // The title names become extra columns in the staging table, so each
                        // inserted row carries the title values.
                        SQLite.CreateViewTable(tableTempName, viewColumns, viewTitles.Keys.Cast<string>().ToList());
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }

                    // Called by TM1ViewByDefn with loaded objects. For an ESView, it copies the
                    // IDs of title dimensions whose cleaned names match a viewTitles key. For an
                    // ESRow, it maps the row to the generated row type and inserts it into the
                    // staging table.
                    actionFillData = new Action<ESBase>((instance) =>
                    {
                        if (instance != null)
                        {
                            if (instance is ESView)
                            {
                                ESView view = instance as ESView;
                                if (view.TitleDimensions != null)
                                {
                                    foreach (ESDimension dim in view.TitleDimensions)
                                    {
                                        string dimName = RenneNia.TextUtils.CleanName(dim.DimName);
                                        if (viewTitles.ContainsKey(dimName))
                                        {
                                            viewTitles[dimName] = dim.ID;
                                        }
                                    }
                                }
                            }
                            else if (instance is ESRow)
                            {
                                try
                                {
                                    // Element type of Results.RowSet.Rows in the generated
                                    // response type.
                                    Type rowType = publishedView.ResponseType.GetProperty("Results").PropertyType.GetProperty("RowSet").PropertyType.GetProperty("Rows").PropertyType.GetElementType();
                                    object row = null;
                                    lock (_mapperLock)
                                    {
                                        row = Mapper.Map(instance, typeof(ESRow), rowType);
                                    }
                                    SQLite.InsertViewRow(tableName, row, viewColumns, viewTitles, insertCommand);
                                }
                                catch (Exception rowEx)
                                {
                                    // Only the last failing row's exception is kept, and the
                                    // callback keeps handling later rows.
                                    exception = rowEx;
                                }
                            }
                        }
                    });

                    TM1ViewByDefnResponse viewResponse = null;

                    // Rows are written inside one transaction; if any insert failed, Commit is
                    // skipped and disposing the uncommitted transaction discards the rows.
                    if (exception == null)
                    {
                        using (SQLiteConnection dbConnection = SQLite.ConnectionCreate())
                        {
                            dbConnection.Open();
                            using (SQLiteTransaction dbTransaction = dbConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                            {
                                using (insertCommand = new SQLiteCommand(dbConnection))
                                {
                                    // insertCommand is bound to this connection before the view is
                                    // read, so each row insert reuses it within the open
                                    // transaction.
                                    viewResponse = this.TM1ViewByDefn(publishedView.ViewDefn, false, true, actionFillData);
                                    if (exception == null)
                                    {
                                        dbTransaction.Commit();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a staging table, the view is read with no callback and cached in
                        // memory only.
                        viewResponse = this.TM1ViewByDefn(publishedView.ViewDefn, false, true, null);
                    }

                    if (!viewResponse.ErrorInfo.Success)
                    {
                        WriteLog(LogLevel.Error, AppSection.CacheGlobal, "Error loading view [" + viewName + "] into global cache", viewResponse.ErrorInfo.Message);
                    }
                    else
                    {
                        // The in-memory copy is cached even when disk storage failed. Added is the
                        // time that later data-change checks compare against.
                        cachedView.View = viewResponse.Results;
                        cachedView.Added = DateTime.Now;

                        WriteLog(LogLevel.Debug, AppSection.CacheGlobal, "Loading view data [" + viewName + "] into global cache");
                        ESCache.ViewGlobalAdd(cachedView);

                        WriteLog(LogLevel.Trace, AppSection.CacheGlobal, "View [" + viewName + "] loaded into global cache");
                        try
                        {
                            // Double quotes inside the names are doubled, which is how a quote is
                            // escaped inside an SQL quoted identifier.
                            alterQuery = "alter table \"" + tableTempName.Replace("\"", "\"\"") + "\" rename to \"" + viewName.Replace("\"", "\"\"") + "\"";

                            WriteLog(LogLevel.Debug, AppSection.CacheGlobal, "Updating cache item [" + tableTempName + "] to [" + viewName + "].");

                            // Any existing table under the final name is dropped before the
                            // staging table is renamed, so the old table stays in place until the
                            // new one is complete.
                            if (exception == null)
                            {
                                if (SQLite.TableExists(viewName, _sqliteLock))
                                {
                                    SQLite.DropTable(viewName, _sqliteLock);
                                }

                                SQLite.RunCommand(alterQuery, _sqliteLock);
                            }
                        }
                        catch (Exception ex)
                        {
                            exception = ex;
                        }

                        // On any disk error the staging table is dropped so partial data is not
                        // left behind; an error from that drop is ignored.
                        if (exception != null)
                        {
                            WriteLog(LogLevel.Error, AppSection.CacheGlobal, "Error occured while loading view [" + viewName + "] into cache.  Cache not saved to disk storage. " + exception.Message);
                            try
                            {
                                SQLite.DropTable(tableTempName);
                            }
                            catch { }
                        }
                    }

                    // Reached only when nothing above has thrown.
                    cachedView.Status = CachedObjectStatus.Ready;

                }
                catch (Exception ex)
                {
                    WriteLog(LogLevel.Error, AppSection.CacheGlobal, "Error loading view [" + viewName + "] into global cache", new List<Exception> { ex });
                }
                finally
                {
                    // Early exits above leave a refresh-claimed view in Checking; this returns it
                    // to Ready so later refreshes run again.
                    if (cachedView.Status == CachedObjectStatus.Checking)
                    {
                        cachedView.Status = CachedObjectStatus.Ready;
                    }
                    _esCache.RemoveViewFromInProgress(cachedView);
                }
            });

            // The worker runs on a thread-pool thread, and this method returns true without
            // waiting for the load.
            bgWorker.RunWorkerAsync(viewName);

            return true;
        }

    }
}
