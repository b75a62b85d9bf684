/*
 * Caches views and dimensions in two layers: static tables shared by every ESCache instance for
 * global scope, and tables owned by each instance for other scopes. Each table is guarded by its
 * own lock object and keyed by a lower-cased name. Adding an entry first stops the timers of any
 * entry under the same key and replaces it. It then starts a one-shot TTL timer that later removes
 * the entry and, where configured, a repeating refresh timer that only raises OnViewRefresh or
 * OnDimensionRefresh for subscribers to act on. Removal stops the timers, drops or deletes the
 * stored view and raises OnCachedObjectRemoved. A second pair of tables records views still
 * loading, so concurrent callers can find one with FindViewInProgress and block on its Wait until
 * ViewAdd or RemoveViewFromInProgress calls Set and clears it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Collections;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using System.Timers;
using RenneNia;

namespace ESObjects
{
    public class ESCache
    {
        public class DimensionRefreshEventArgs : EventArgs
        {
            public CachedDimension CachedDimension { get; set; }
        }

        public class ViewRefreshEventArgs : EventArgs
        {
            public CachedView CachedView { get; set; }
        }

        /// <summary>
        /// Payload of OnCachedObjectRemoved; SQLTableName is filled only for views, and ObjectName
        /// carries the name as passed to the remove call.
        /// </summary>
        public class CachedObjectEventArgs : EventArgs
        {
            public string ObjectName { get; set; }
            public string SQLTableName { get; set; }
            public CachedObjectType ObjectType { get; set; }
            public CacheScope CacheScope { get; set; }
            public CacheStoreMethod StoreMethod { get; set; }
        }

        public delegate void OnDimensionRefreshHandler(object sender, DimensionRefreshEventArgs e);
        public delegate void OnViewRefreshHandler(object sender, ViewRefreshEventArgs e);
        public delegate void OnCachedObjectRemovedHandler(object sender, CachedObjectEventArgs e);

        /// <summary>
        /// These are static, so one subscriber list serves every instance, and timer threads raise
        /// them with a null sender.
        /// </summary>
        public static event OnViewRefreshHandler OnViewRefresh;
        public static event OnDimensionRefreshHandler OnDimensionRefresh;
        public static bool StartupCacheInitialized = false;

        private static OnCachedObjectRemovedHandler _onCachedObjectRemoved = null;
        /// <summary>
        /// The custom add keeps a single handler: a subscription is ignored while any handler is
        /// attached, so a second subscriber is dropped until the first unsubscribes.
        /// </summary>
        public static event OnCachedObjectRemovedHandler OnCachedObjectRemoved
        {
            add
            {
                if (_onCachedObjectRemoved == null) _onCachedObjectRemoved += value;
            }
            remove
            {
                _onCachedObjectRemoved -= value;
            }
        }

        /// <summary>
        /// Guards this instance's in-progress table, while the global in-progress table has a
        /// static lock, so the two never block each other.
        /// </summary>
        private readonly Object _MUTEX_VIEWS_IN_PROGRESS_SESSION = new Object();
        private static readonly Object _MUTEX_VIEWS_IN_PROGRESS_GLOBAL;
        private System.Collections.Hashtable _viewsInProgressSession = new System.Collections.Hashtable();
        private static System.Collections.Hashtable _viewsInProgressGlobal;

        /// <summary>
        /// Instance locks guard only _cachedViews and _cachedDimensions; the global tables use the
        /// static locks set up in the static constructor.
        /// </summary>
        private readonly Object _MUTEX_VIEWS = new Object();
        private readonly Object _MUTEX_DIMENSIONS = new Object();
        private static readonly Object _MUTEX_VIEWS_GLOBAL;
        private static readonly Object _MUTEX_DIMENSIONS_GLOBAL;

        /// <summary>
        /// Shared by all instances for the life of the process, holding CachedView and
        /// CachedDimension values keyed by lower-case name.
        /// </summary>
        private static Hashtable GlobalViews;
        private static Hashtable GlobalDimensions;
        private System.Collections.Hashtable _cachedViews;
        private System.Collections.Hashtable _cachedDimensions;


        //================================================================================
        //               S T A T I C   C O N S T R U C T O R S
        //================================================================================
        static ESCache()
        {
            // The static constructor runs once before the type is first used, so these readonly
            // locks and tables exist before any static method locks on them.
            _MUTEX_VIEWS_IN_PROGRESS_GLOBAL = new Object();
            _viewsInProgressGlobal = new System.Collections.Hashtable();
            _MUTEX_VIEWS_GLOBAL = new Object();
            _MUTEX_DIMENSIONS_GLOBAL = new Object();
            GlobalViews = new System.Collections.Hashtable();
            GlobalDimensions = new System.Collections.Hashtable();
        }
        
        //================================================================================
        //               I N S T A N C E   C O N S T R U C T O R
        //================================================================================
        public ESCache()
        {
            _cachedViews = new System.Collections.Hashtable();
            _cachedDimensions = new System.Collections.Hashtable();
        }


        //================================================================================
        //                     G L O B A L   D I M E N S I O N S
        //================================================================================
        public static void DimensionGlobalAdd(CachedDimension cachedDimension)
        {
            // Forcing Global scope here is what removal events later report; the entry must
            // already carry SubsetProcessingOptions with a DimName, since that supplies the key.
            cachedDimension.CacheScope = CacheScope.Global;
            DimensionAdd(cachedDimension, GlobalDimensions, _MUTEX_DIMENSIONS_GLOBAL);
        }

        public void DimensionAdd(ESSubset esDim, int ttl)
        {
            CachedDimension cachedDimension = new CachedDimension();
            cachedDimension.Dimension = esDim;
            cachedDimension.TTL = ttl;
            cachedDimension.CacheScope = CacheScope.User;
            // The options are built here to carry DimName, because DimensionAdd derives the key
            // from it; esDim must not be null.
            cachedDimension.SubsetProcessingOptions = new SubsetProcOptions { DimName = esDim.DimName };
            DimensionAdd(cachedDimension, _cachedDimensions, _MUTEX_DIMENSIONS);
        }

        private static void DimensionAdd(CachedDimension pCachedDim, Hashtable pLookupTable, object pMutex)
        {
            // The key comes from SubsetProcessingOptions.DimName. An entry without options is
            // silently not cached.
            if (pCachedDim == null || pCachedDim.SubsetProcessingOptions == null) return;
            // Keys are lower-case, so Region and REGION share one entry; a null DimName throws
            // here before the lock is taken.
            string key = pCachedDim.SubsetProcessingOptions.DimName.ToLower();
            lock (pMutex)
            {
                CachedDimension existingCachedDim = null;
                if (pLookupTable.ContainsKey(key))
                {
                    existingCachedDim = (CachedDimension)pLookupTable[key];
                    // The old entry's timers are stopped so its TTL cannot later remove the
                    // replacement, which uses the same key, and its refreshes don't go on.
                    if (existingCachedDim.TimerTTL != null) existingCachedDim.TimerTTL.Stop();
                    if (existingCachedDim.TimerRefresh != null) existingCachedDim.TimerRefresh.Stop();
                    pLookupTable.Remove(key);
                }

                //--------------------
                //Time to Live
                //--------------------
                if (pCachedDim.TTL > 0)
                {
                    // The interval is in milliseconds, so TTL counts seconds: TTL 300 gives 300000
                    // ms. With AutoReset off, the entry is removed once, five minutes after being
                    // added.
                    System.Timers.Timer timer = new System.Timers.Timer();
                    timer.Interval = pCachedDim.TTL * 1000;
                    timer.AutoReset = false;
                    timer.Elapsed += (object sender, ElapsedEventArgs args) =>
                    {
                        try
                        {
                            DimensionRemove(key, pLookupTable, pMutex);
                        }
                        catch { }
                    };
                    pCachedDim.TimerTTL = timer;
                    timer.Start();
                }

                //--------------------
                //Refresh Frequency
                //--------------------
                if (pCachedDim.CacheRefresh == CacheRefresh.Duration && pCachedDim.RefreshFrequency > 0)
                {
                    System.Timers.Timer refreshTimer = new System.Timers.Timer();
                    refreshTimer.Interval = pCachedDim.RefreshFrequency * 1000;
                    refreshTimer.AutoReset = true;
                    refreshTimer.Elapsed += (object sender, ElapsedEventArgs args) =>
                    {
                        try
                        {
                            // The event receives the cached entry object itself, so a subscriber
                            // can update it in place.
                            if (OnDimensionRefresh != null) OnDimensionRefresh(null, new DimensionRefreshEventArgs() { CachedDimension = pCachedDim });
                        }
                        catch { }
                    };
                    pCachedDim.TimerRefresh = refreshTimer;
                    refreshTimer.Start();
                }

                // The entry is stored even when neither timer was started; with TTL 0 it stays
                // until it is removed explicitly.
                pLookupTable[key] = pCachedDim;
            }
        }

        /// <summary>
        /// Reads without taking the lock, lower-casing the name to match the stored key.
        /// </summary>
        public static bool DimensionGlobalExists(string dimName)
        {
            return GlobalDimensions.ContainsKey(dimName.ToLower());
        }

        /// <summary>
        /// Member IDs are looked up with their case as given, unlike the dimension name; null comes
        /// back when the dimension, its Members table or the ID is absent.
        /// </summary>
        public static ESMember DimensionGlobalMemberGet(string dimName, string memberID)
        {
            if (GlobalDimensions.ContainsKey(dimName.ToLower()))
            {
                CachedDimension dim = (CachedDimension)GlobalDimensions[dimName.ToLower()];
                if (dim.Members != null && dim.Members.ContainsKey(memberID)) return (ESMember)dim.Members[memberID];
            }

            return null;
        }

        /// <summary>
        /// Returns the whole cache entry, including timers and options, rather than just the
        /// ESSubset; a null or empty name gives null.
        /// </summary>
        public static CachedDimension CachedDimensionGlobalGet(string dimName)
        {
            if (string.IsNullOrEmpty(dimName)) return null;
            else if (GlobalDimensions.ContainsKey(dimName.ToLower())) return (CachedDimension)GlobalDimensions[dimName.ToLower()];
            else return null;
        }

        public static ESSubset DimensionGlobalGet(string dimName)
        {
            return DimensionGet(dimName, GlobalDimensions, _MUTEX_DIMENSIONS_GLOBAL);
        }

        public ESSubset DimensionGet(string dimName)
        {
            return DimensionGet(dimName, _cachedDimensions, _MUTEX_DIMENSIONS);
        }

        /// <summary>
        /// Shared by the global and instance getters, with each caller passing its own table and
        /// matching lock; a null key throws.
        /// </summary>
        private static ESSubset DimensionGet(string pKey, Hashtable pLookupTable, object pLock)
        {
            lock(pLock)
            {
                if(pLookupTable.ContainsKey(pKey.ToLower()))
                {
                    CachedDimension dimension = (CachedDimension)pLookupTable[pKey.ToLower()];
                    return dimension.Dimension;
                }
            }
            return null;
        }

        public static void DimensionGlobalRemove(string dimName)
        {
            DimensionRemove(dimName, GlobalDimensions, _MUTEX_DIMENSIONS_GLOBAL);
        }

        public void DimensionRemove(string dimName)
        {
            DimensionRemove(dimName, _cachedDimensions, _MUTEX_DIMENSIONS);
        }

        private static void DimensionRemove(string pKey, Hashtable pLookupTable, object pLock)
        {
            lock(pLock)
            {
                string key = pKey.ToLower();
                if (!pLookupTable.ContainsKey(key)) return;
                CachedDimension cachedDimension = (CachedDimension)pLookupTable[key];
                if (cachedDimension.TimerTTL != null) cachedDimension.TimerTTL.Stop();
                if (cachedDimension.TimerRefresh != null) cachedDimension.TimerRefresh.Stop();
                pLookupTable.Remove(key);

                //Raise Cache Remove Event
                CachedObjectEventArgs e = new CachedObjectEventArgs();
                e.CacheScope = cachedDimension.CacheScope;
                e.ObjectName = pKey;
                e.ObjectType = CachedObjectType.Dimension;
                e.StoreMethod = cachedDimension.CacheStoreMethod;
                cachedDimension = null;
                if (_onCachedObjectRemoved != null) _onCachedObjectRemoved(null, e);
            }
        }

        //================================================================================
        //        V I E W S   I N  P R O G R E S S
        //================================================================================
        private static string GetCacheKey(CachedView cachedView)
        {
            // Key precedence: an explicit CacheKey, else the definition's instance ID, both
            // lower-cased. An empty string means the view cannot be keyed, which the in-progress
            // methods ignore and ViewAdd rejects.
            if (!string.IsNullOrEmpty(cachedView.CacheKey)) return cachedView.CacheKey.ToLower();
            else if (cachedView.ViewDefn != null) return cachedView.ViewDefn.GetInstanceId().ToLower();
            else return "";
        }

        public void RemoveViewFromInProgress(CachedView cachedView)
        {
            if (cachedView == null) return;
            // Set runs before the key check, so a thread blocked in Wait is released even when the
            // view has no key to clear.
            cachedView.Set();

            string key = GetCacheKey(cachedView);

            if (string.IsNullOrEmpty(key)) return;

            // Only Global entries live in the static table; every other scope is tracked in this
            // instance's table.
            if (cachedView.CacheScope == CacheScope.Global)
            {
                lock(_MUTEX_VIEWS_IN_PROGRESS_GLOBAL)
                {
                    if (_viewsInProgressGlobal.ContainsKey(key)) _viewsInProgressGlobal.Remove(key);
                }
            }
            else
            {
                lock(_MUTEX_VIEWS_IN_PROGRESS_SESSION)
                {
                    if (_viewsInProgressSession.ContainsKey(key)) _viewsInProgressSession.Remove(key);
                }
            }
        }


        //Tracks what views are in a loading state so we don't attempt to retrieve the same view simultaneously and cause retrieving parallel conflicts
        public void SetViewInProgress(CachedView cachedView)
        {
            string key = GetCacheKey(cachedView);
            if (string.IsNullOrEmpty(key)) return;

            if (cachedView.CacheScope == CacheScope.Global)
            {
                lock (_MUTEX_VIEWS_IN_PROGRESS_GLOBAL)
                {
                    // Overwrites any entry under the same key, so FindViewInProgress then returns
                    // the later loader's object.
                    _viewsInProgressGlobal[key] = cachedView;
                }
            }
            else
            {
                lock (_MUTEX_VIEWS_IN_PROGRESS_SESSION)
                {
                    _viewsInProgressSession[key] = cachedView;
                }
            }
        }


        /// <summary>
        /// Global is searched before this session, so when both hold the key the global entry wins;
        /// the name is matched against GetCacheKey's keys, ignoring case.
        /// </summary>
        public CachedView FindViewInProgress(string name)
        {
            //find in global
            lock (_MUTEX_VIEWS_IN_PROGRESS_GLOBAL)
            {
                if (_viewsInProgressGlobal.ContainsKey(name.ToLower())) return (CachedView)_viewsInProgressGlobal[name.ToLower()];
            }

            //find in session
            lock(_MUTEX_VIEWS_IN_PROGRESS_SESSION)
            {
                if (_viewsInProgressSession.ContainsKey(name.ToLower())) return (CachedView)_viewsInProgressSession[name.ToLower()];
            }

            return null;
        }


        /// <summary>
        /// Only Global and Session are looked up; any other scope returns null without a lookup.
        /// </summary>
        public CachedView FindViewInCache(string name, CacheScope cacheScope)
        {
            if(cacheScope == CacheScope.Global)
            {
                lock (_MUTEX_VIEWS_GLOBAL)
                {
                    if (GlobalViews.ContainsKey(name.ToLower())) return (CachedView)GlobalViews[name.ToLower()];
                }
            }
            
            if (cacheScope == CacheScope.Session)
            {
                lock (_MUTEX_VIEWS)
                {
                    if (_cachedViews.ContainsKey(name.ToLower())) return (CachedView)_cachedViews[name.ToLower()];
                }
            }
            return null;
        }

        //================================================================================
        //                     G L O B A L   V I E W S
        //================================================================================
        public void ViewAdd(ESView esView, int ttl, ESViewDefn viewDefn)
        {
            // With no CacheKey set, the key comes from viewDefn's instance ID, so a null viewDefn
            // makes ViewAdd throw for lack of a key.
            CachedView cachedView = new CachedView();
            cachedView.ViewDefn = viewDefn;
            cachedView.TTL = ttl;
            cachedView.View = esView;
            cachedView.CacheScope = CacheScope.Session;
            ViewAdd( cachedView);
        }

        public void ViewAdd(CachedView cachedView)
        {
            object pMutex = null;
            Hashtable pLookupTable = null;
            // Global goes to the static table and every other scope to this instance's table.
            if (cachedView.CacheScope == CacheScope.Global)
            {
                pLookupTable = GlobalViews;
                pMutex = _MUTEX_VIEWS_GLOBAL;
            }
            else
            {
                pLookupTable = _cachedViews;
                pMutex = _MUTEX_VIEWS;
            }

            ViewAdd(cachedView, pLookupTable, pMutex);

            //Unlock in progress
            if (cachedView.CacheScope != CacheScope.Global)
            {
                // The global in-progress entry is cleared inside the private ViewAdd, but the
                // session table belongs to this instance and is out of that static method's reach,
                // so it is cleared here.
                string key = GetCacheKey(cachedView);
                if (!string.IsNullOrEmpty(key))
                {
                    lock (_MUTEX_VIEWS_IN_PROGRESS_SESSION)
                    {
                        if (_viewsInProgressSession.ContainsKey(key)) _viewsInProgressSession.Remove(key);
                    }
                }
            }
        }

        public static void ViewGlobalAdd(CachedView cachedView)
        {
            //Do not go ahead if view is already expire
            if (cachedView.IsExpired) return;
            
            // Scope is set before storing, so ViewAdd's finally block clears the global
            // in-progress entry and removal events report Global.
            cachedView.CacheScope = CacheScope.Global;
            ViewAdd(cachedView, GlobalViews, _MUTEX_VIEWS_GLOBAL);
        }

        public static void ViewGlobalUpdate(CachedView cachedView)
        {
            ViewUpdate(cachedView, GlobalViews, _MUTEX_VIEWS_GLOBAL);
        }

        private static void ViewUpdate(CachedView pCachedView, Hashtable pLookupTable, object pMutex)
        {
            // Changes an existing entry's settings in place without replacing its View; a missing
            // key or a null View in the argument leaves the cache unchanged.
            if (pCachedView == null || pCachedView.View == null) return;

            // The entry is found under the key that ViewAdd stored it by.
            string key = GetCacheKey(pCachedView);
            
            lock (pMutex)
            {
                CachedView cachedView = null;
                if (pLookupTable.ContainsKey(key))
                {
                    cachedView = (CachedView)pLookupTable[key];

                    // These are copied as settings only; no data moves between memory and disk
                    // here.
                    cachedView.CacheRefresh = pCachedView.CacheRefresh;
                    cachedView.CacheStoreMethod = pCachedView.CacheStoreMethod;

                    //TTL
                    if (cachedView.TTL != pCachedView.TTL)
                    {
                        cachedView.TTL = pCachedView.TTL;
                        if (cachedView.TimerTTL != null) cachedView.TimerTTL.Stop();
                        if (pCachedView.TTL > 0)
                        {
                            //TTLTimer will call Remove View
                            System.Timers.Timer timerTTL = new System.Timers.Timer();
                            timerTTL.Interval = pCachedView.TTL * 1000;
                            timerTTL.AutoReset = false;
                            timerTTL.Elapsed += (object sender, ElapsedEventArgs args) =>
                            {
                                try
                                {
                                    ViewRemove(key, pLookupTable, pMutex);
                                }
                                catch { }
                            };
                            cachedView.TimerTTL = timerTTL;
                            timerTTL.Start();
                        }

                    }

                    //Refresh Frequency
                    //RefreshTimer will trigger subset refresh event and someone monitoring for that event will have to handle updating the view explicitly
                    if (cachedView.RefreshFrequency != pCachedView.RefreshFrequency)
                    {
                        cachedView.RefreshFrequency = pCachedView.RefreshFrequency;
                        if (cachedView.TimerRefresh != null) cachedView.TimerRefresh.Stop();
                        if (pCachedView.RefreshFrequency > 0)
                        {
                            System.Timers.Timer refreshTimer = new System.Timers.Timer();
                            refreshTimer.Interval = pCachedView.RefreshFrequency * 1000;
                            refreshTimer.AutoReset = true;
                            refreshTimer.Elapsed += (object sender, ElapsedEventArgs args) =>
                            {
                                try
                                {
                                    // Captures the stored entry, not the update argument, so
                                    // subscribers receive the object held in the table.
                                    if (OnViewRefresh != null) OnViewRefresh(null, new ViewRefreshEventArgs() { CachedView = cachedView });
                                }
                                catch { }
                            };
                            cachedView.TimerRefresh = refreshTimer;
                            refreshTimer.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the view after disarming and removing any entry with the same key, then arms its
        /// timers; the finally block clears the global in-progress entry even when this throws.
        /// </summary>
        private static void ViewAdd(CachedView pCachedView, Hashtable pLookupTable, object pMutex)
        {
            string key = "";

            try
            {
                if (pCachedView == null) return;
                key = GetCacheKey(pCachedView);
                if (string.IsNullOrEmpty(key)) throw new Exception("Unable to add view [" + pCachedView.Name + "] to cache. No cache key has been specified.");

                // Set runs before the lock, so a waiter is released even if storing then fails.
                pCachedView.Set(); //this just releases a waiting Wait() command
                lock (pMutex)
                {
                    //If view already exists, remove it (also stops timers)
                    CachedView existingCachedView = null;
                    if (pLookupTable.ContainsKey(key))
                    {
                        existingCachedView = (CachedView)pLookupTable[key];
                        if (existingCachedView.TimerTTL != null) existingCachedView.TimerTTL.Stop();
                        if (existingCachedView.TimerRefresh != null) existingCachedView.TimerRefresh.Stop();
                        pLookupTable.Remove(key);
                    }

                    //Store In Memory or On Disk
                    if (pCachedView.CacheStoreMethod == CacheStoreMethod.OnDisk)
                    {
                        // The view is written to FilePath and its in-memory reference dropped, so
                        // ViewGet must reload it. An OnDisk view without a FilePath is not stored
                        // at all, though any old entry under the key is already gone.
                        if (!string.IsNullOrEmpty(pCachedView.FilePath))
                        {
                            MiscUtils.SerializeToBytes<ESView>(pCachedView.View, pCachedView.FilePath);
                            pCachedView.View = null;
                            pLookupTable[key] = pCachedView;
                        }
                    }
                    else pLookupTable[key] = pCachedView;

                    // Local time of the add; expiry does not read it and is left to the TTL timer.
                    pCachedView.Added = DateTime.Now;

                    //Time to Live
                    if (pCachedView.TTL > 0)
                    {
                        System.Timers.Timer timerTTL = new System.Timers.Timer();
                        timerTTL.Interval = pCachedView.TTL * 1000;
                        timerTTL.AutoReset = false;
                        timerTTL.Elapsed += (object sender, ElapsedEventArgs args) =>
                        {
                            try
                            {
                                ViewRemove(key, pLookupTable, pMutex);
                            }
                            catch { }
                        };
                        pCachedView.TimerTTL = timerTTL;
                        timerTTL.Start();
                    }

                    //Refresh Frequency
                    if (pCachedView.RefreshFrequency > 0)
                    {
                        System.Timers.Timer refreshTimer = new System.Timers.Timer();
                        refreshTimer.Interval = pCachedView.RefreshFrequency * 1000;
                        refreshTimer.AutoReset = true;
                        refreshTimer.Elapsed += (object sender, ElapsedEventArgs args) =>
                        {
                            try
                            {
                                if (OnViewRefresh != null) OnViewRefresh(null, new ViewRefreshEventArgs() { CachedView = pCachedView });
                            }
                            catch { }
                        };
                        pCachedView.TimerRefresh = refreshTimer;
                        refreshTimer.Start();
                    }
                }
            }
            finally
            {
                //Remove from in progress 
                if (!string.IsNullOrEmpty(key) && pCachedView.CacheScope == CacheScope.Global)
                {
                    // Reached only with a non-empty key and Global scope; a null pCachedView
                    // leaves the key empty, so the condition stops before reading it.
                    lock (_MUTEX_VIEWS_IN_PROGRESS_GLOBAL)
                    {
                        if (_viewsInProgressGlobal.ContainsKey(key)) _viewsInProgressGlobal.Remove(key);
                    }
                }
            }            
        }

        /// <summary>
        /// Checks the global table, then this instance's, without locks or definition checks.
        /// </summary>
        public bool ViewExistsInAnyCache(string viewName)
        {
            return ViewGlobalExists(viewName) || _cachedViews.ContainsKey(viewName.ToLower());
        }

        public static bool ViewGlobalExists(string viewName)
        {
            return GlobalViews.ContainsKey(viewName.ToLower());
        }

        /// <summary>
        /// With the default null viewDefn and validation on, an entry stored with a definition is
        /// not returned; the matching definition must be passed to get it.
        /// </summary>
        public static ESView ViewGlobalGet(string viewName, ESViewDefn viewDefn = null)
        {
            return ViewGet(viewName, GlobalViews, _MUTEX_VIEWS_GLOBAL, viewDefn);
        }

        public ESView ViewGet(string viewName, ESViewDefn viewDefn, bool validateViewDefn = true)
        {
            return ViewGet(viewName, _cachedViews, _MUTEX_VIEWS,viewDefn, validateViewDefn);
        }

        public bool ViewExists(string viewName, ESViewDefn viewDefn, bool validateViewDefn = true)
        {
            return ViewExists(viewName, _cachedViews, _MUTEX_VIEWS, viewDefn, validateViewDefn);
        }
        private static ESView ViewGet(string pKey, Hashtable pLookupTable, object pLock, ESViewDefn viewDefn, bool validateViewDefn = true)
        {
            lock (pLock)
            {
                if(pLookupTable.ContainsKey(pKey.ToLower()))
                {
                    CachedView view = (CachedView)pLookupTable[pKey.ToLower()];

                    // Definitions must match, meaning both are null or both are set and Equal; any
                    // mismatch returns null just as a miss does.
                    if (validateViewDefn)
                    {
                        if (view.ViewDefn != null && viewDefn == null) return null;
                        else if (view.ViewDefn == null && viewDefn != null) return null;
                        else if (view.ViewDefn != null && viewDefn != null && !view.ViewDefn.Equals(viewDefn)) return null;
                    }

                    // On-disk entries are read back from FilePath on each call while the file
                    // exists, and the loaded view stays on the entry afterwards. If the file is
                    // gone, whatever View holds is returned, which is null after an on-disk add.
                    if (view.CacheStoreMethod == CacheStoreMethod.OnDisk && 
                        !string.IsNullOrEmpty(view.FilePath) &&
                        File.Exists(view.FilePath)
                        ) view.View = MiscUtils.DeserializeFromBytes<ESView>(view.FilePath);                       

                    return view.View;
                }
            }
            return null;
        }

        /// <summary>
        /// Follows the same lookup and definition rules as ViewGet but never reads the file.
        /// </summary>
        private static bool ViewExists(string pKey, Hashtable pLookupTable, object pLock, ESViewDefn viewDefn, bool validateViewDefn = true)
        {
            lock (pLock)
            {
                if (pLookupTable.ContainsKey(pKey.ToLower()))
                {
                    CachedView view = (CachedView)pLookupTable[pKey.ToLower()];
                    if (validateViewDefn)
                    {
                        if (view.ViewDefn != null && viewDefn == null) return false;
                        else if (view.ViewDefn == null && viewDefn != null) return false;
                        else if (view.ViewDefn != null && viewDefn != null && !view.ViewDefn.Equals(viewDefn)) return false;
                    }
                    return true;
                }
                return false;
            }
        }

        public static void ViewGlobalRemove(string viewName)
        {
            ViewRemove(viewName, GlobalViews, _MUTEX_VIEWS_GLOBAL);
        }

        public void ViewRemove(string viewName)
        {
            // Empty names are ignored here, while ViewGlobalRemove passes its name straight
            // through, and a null name throws there.
            if (string.IsNullOrEmpty(viewName)) return;
            string key = (viewName.ToLower());
            ViewRemove(key, _cachedViews, _MUTEX_VIEWS);
        }

        private static void ViewRemove(string pKey, Hashtable pLookupTable, object pLock)
        {
            lock (pLock)
            {
                string key = pKey.ToLower();
                if (!pLookupTable.ContainsKey(key)) return;
                CachedView cachedView = (CachedView)pLookupTable[key];
                // Flagged first, so code still holding this object, and ViewGlobalAdd, can tell it
                // was removed.
                cachedView.IsExpired = true;
                if (cachedView.TimerTTL != null) cachedView.TimerTTL.Stop();
                if (cachedView.TimerRefresh != null) cachedView.TimerRefresh.Stop();

                //Remove the File if OnDisk caching
                if (cachedView.CacheStoreMethod == CacheStoreMethod.OnDisk)
                {
                    if (!string.IsNullOrEmpty(cachedView.FilePath) && File.Exists(cachedView.FilePath))                    
                        File.Delete(cachedView.FilePath);
                }
                else
                {
                    cachedView.View = null; //release pointer so now it can be garbage collected
                    cachedView.ViewDefn = null;
                }
                pLookupTable.Remove(key);
                
                // Raised while the lock is held and only when a handler is attached; ObjectName
                // keeps pKey's case, which for instance removals is already lower-case.
                if (_onCachedObjectRemoved != null)
                {
                    //Raise Cache Remove Event
                    CachedObjectEventArgs e = new CachedObjectEventArgs();                   
                    e.CacheScope = cachedView.CacheScope;                    
                    e.SQLTableName = cachedView.SQLTableName;
                    e.ObjectName = pKey;
                    e.ObjectType = CachedObjectType.View;
                    e.StoreMethod = cachedView.CacheStoreMethod;
                    _onCachedObjectRemoved(null, e);
                }

                cachedView = null; //release pointer so it can get cleaned up by garbage collecter
            }
        }

        /// <summary>
        /// Stops the timers of global views only and leaves the entries in the table; instance
        /// tables and dimension timers keep running.
        /// </summary>
        public static void KillTimers()
        {
            lock (_MUTEX_VIEWS_GLOBAL)
            {
                foreach (string key in GlobalViews.Keys)
                {
                    CachedView cachedView = (CachedView)GlobalViews[key];
                    if (cachedView.TimerRefresh != null) cachedView.TimerRefresh.Stop();
                    if (cachedView.TimerTTL != null) cachedView.TimerTTL.Stop();
                }
            }
        }
    }    
}
