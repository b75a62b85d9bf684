/*
 * Runs the service's polling loop: each timer tick walks the configured servers, fetches each
 * server's export view definitions from a web service and hands each definition, wrapped in an
 * ESExportItem, to its own BackgroundWorker. A static dictionary guarded by _HashTableLock tracks
 * items by an id hashed from the definition, so an item still marked running is not given a second
 * worker. When a worker completes, its item is dropped so the next poll builds a fresh one. The
 * constructor loads configuration and TLS settings, Start arms the timer, and Stop, Pause and
 * Continue control it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;
using System.ComponentModel;
using System.Configuration;
using ESManager;
using System.ServiceModel;
using ESObjects;
using ESExportService.Classes;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace ESExportService
{
    public class ESExportItemManager
    {
        /// <summary>
        /// Static, so it is shared across instances; each LoadConfiguration call reassigns it, and
        /// every timer tick reads the server list and polling interval from it.
        /// </summary>
        private static ConnectConfiguration ConnectConfig = null;
        private readonly static object _HashTableLock = new object();
        /// <summary>
        /// Tracked export items keyed by the id from CreateInstanceId; an entry lives from the poll
        /// that creates it until its worker completes or Start or Stop clears the table.
        /// </summary>
        private static Dictionary<int, ESExportItem> HashTable = new Dictionary<int, ESExportItem>();
        private WebServiceManager _wsManager;
        /// <summary>
        /// The Elapsed handler is attached in the constructor, but nothing fires until Start sets
        /// an interval and enables the timer.
        /// </summary>
        private Timer ConfigTimer = new Timer();

        public ESExportItemManager()
        {
            try
            {
                // The protocol is changed only when configuration loads and names one of the four
                // recognised values; any other text leaves ServicePointManager's current setting
                // in place.
                if (LoadConfiguration())
                {
                    if (!string.IsNullOrEmpty(ConnectConfig.SecurityProtocol))
                    {
                        switch (ConnectConfig.SecurityProtocol)
                        {
                            case "Tls12":
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                ESTraceLog.AddItem("Security Protocol: TLS 1.2", EventLogEntryType.Error);
                                break;
                            case "Tls":
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
                                ESTraceLog.AddItem("Security Protocol: TLS", EventLogEntryType.Error);
                                break;
                            case "Tls11":
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11;
                                ESTraceLog.AddItem("Security Protocol: TLS 1.1", EventLogEntryType.Error);
                                break;
                            case "Ssl3":
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3;
                                ESTraceLog.AddItem("Security Protocol: SSL 3.0", EventLogEntryType.Error);
                                break;
                        }
                    }
                }
                // This applies to the whole process: every later HTTPS call accepts a server
                // certificate only when the policy check reports no errors, and it is set even
                // when configuration returns null.
                ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors) { return errors == SslPolicyErrors.None; };
            }
            catch (Exception ex)
            {
                ESTraceLog.AddItem(ex, "Error while loading configuration", EventLogEntryType.Error);
            }
            // The handler is attached after the try block, so it is in place even when loading
            // throws.
            ConfigTimer.Elapsed += this.OnConfigTimerEvent;
        }

        private bool LoadConfiguration()
        {
            // Loads from DataAgent.config beside the assembly; a null result returns false and
            // leaves the trace log settings untouched.
            ConnectConfig = ConnectConfiguration.Load(Program._ConfigPath);
            if (ConnectConfig != null)
            {
                ESTraceLog.LimitSize(50000);
                ESTraceLog.Configuration = ConnectConfig.LogData;
                ConnectConfig.LastExecuted = DateTime.UtcNow;
                return true;
            }
            return false;
        }

        private void OnConfigTimerEvent(object source, ElapsedEventArgs e)
        {
            // The timer is disabled first so no tick fires while this pass runs; the pass blocks
            // only while definitions are fetched, because the exports themselves run on background
            // workers.
            ConfigTimer.Enabled = false;

            foreach (var instance in ConnectConfig.TM1ConnectServers)
            {
                ExportInstanceItems(instance);
            }
            // After the first pass, the interval switches from the Start value to the configured
            // seconds, e.g. 30 seconds becomes 30000 ms.
            ConfigTimer.Interval = ConnectConfig.PollingIntervalSeconds * 1000;

            // In debug mode the timer stays off after this pass, so a debug run performs a single
            // poll.
            ConfigTimer.Enabled = !Program.IsDebug;
        }

        private void ExportInstanceItems(TM1ConnectServer instance)
        {
            // A server with no URI is logged and skipped, and the caller moves on to the next
            // server.
            if (string.IsNullOrEmpty(instance.Uri))
            {
                ESTraceLog.AddItem("URL is invalid", EventLogEntryType.Error);
                return;
            }

            try
            {
                // Each server gets a new manager in the shared field. Integrated authentication is
                // chosen when the configured type equals "integrated" in any letter case.
                _wsManager = new WebServiceManager(instance.Uri, instance.ConnectData.AuthenticationType.ToLower() == "integrated");
            }
            catch (Exception ex)
            {
                ESTraceLog.AddItem(ex, "Error while creating web service connection", EventLogEntryType.Error);
                return;
            }

            try
            {
                ESViewDefn[] definitions = this._wsManager.ViewDefnListGet();

                if (definitions != null)
                { 
                    foreach (var d in definitions)
                    {
                        // Returns the tracked item for this definition, or creates and registers a
                        // new one; null means no id could be formed.
                        ESExportItem ei = ESExportItemManager.GetInstance(d, instance);
                        // An item still marked running from an earlier poll gets no second worker.
                        if (ei != null && !ei.IsRunning)
                        {
                            BackgroundWorker bgWorker = new BackgroundWorker();
                            bgWorker.DoWork += new DoWorkEventHandler(worker_DoWork);
                            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
 
                            // The item travels as the worker argument and comes back as its Result
                            // so the completion handler can remove it.
                            bgWorker.RunWorkerAsync(ei);
                        }
                    }
                }
                else
                {
                    ESTraceLog.AddItem("Web Definition List Call Failed", EventLogEntryType.Error);
                }
            }
            catch (Exception ex)
            {
                ESTraceLog.AddItem(ex, "Error while processing export definitions", EventLogEntryType.Error);
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            { 
                if (e.Result != null)
                {
                    ESExportItem ei = e.Result as ESExportItem;
                    // Removing the item lets the next poll create a fresh ESExportItem for the
                    // same definition.
                    RemoveInstance(ei);
                }
            }
            catch { }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            ESExportItem ei = e.Argument as ESExportItem;
            // The flag is set on the worker thread, and it is what the poll loop checks before
            // starting a worker.
            ei.IsRunning = true;

            // Result is set before Start, so the completion handler removes the item even when the
            // export throws.
            e.Result = ei;
            try
            {
                ei.Start();
            }
            catch (Exception ex)
            {
                ESTraceLog.AddItem(ex, "Error while exporting item", EventLogEntryType.Error);
            }
        }


        /// <summary>
        /// The first tick comes after 60000 ms (one minute) by default; later ticks use the
        /// configured polling interval.
        /// </summary>
        public void Start(double dMSecInterval = 60000)
        {
            if (HashTable != null)
            {
                try
                {
                    // Emptying the table means no item tracked before this start counts as
                    // running.
                    HashTable.Clear();
                }
                catch { }
            }

            ConfigTimer.Interval = dMSecInterval;
            ConfigTimer.Enabled = true;
            ESTraceLog.AddItem("Service Started", EventLogEntryType.Information);
        }

        public void Stop()
        {
            ConfigTimer.Enabled = false;
            // Items are stopped and the table emptied under the same lock that guards lookups,
            // additions and removals.
            lock (_HashTableLock)
            {
                foreach (var i in HashTable)
                {
                    if (i.Value != null)
                    {
                        i.Value.Stop();
                    }
                }
                HashTable.Clear();
            }
            ESTraceLog.AddItem("Service Stopped", EventLogEntryType.Information);
        }

        public void Pause()
        {
            // This only stops new polls; exports already running on workers carry on.
            ConfigTimer.Enabled = false;
            ESTraceLog.AddItem("Service Paused", EventLogEntryType.Information);
        }

        public void Continue()
        {
            ConfigTimer.Enabled = true;
            ESTraceLog.AddItem("Service Continued", EventLogEntryType.Information);
        }


        #region --- Instance Management ---

        /// <summary>
        /// Id 0 means "no definition", so it never matches an entry.
        /// </summary>
        private static ESExportItem GetInstance(int nInstanceId)
        {
            lock (_HashTableLock)
            {
                if (nInstanceId != 0 && HashTable.ContainsKey(nInstanceId))
                {
                    return HashTable[nInstanceId];
                }
            }
            return null;
        }

        /// <summary>
        /// An existing entry is returned unchanged, so its ViewDefn is not replaced by the newly
        /// fetched definition.
        /// </summary>
        private static ESExportItem GetInstance(ESViewDefn defn, TM1ConnectServer instance)
        {
            int nInstanceId = CreateInstanceId(defn);
            if (nInstanceId == 0)
            {
                return null;
            }

            ESExportItem inst = GetInstance(nInstanceId);
            if (inst != null)
            {
                return inst;
            }
            
            // The item is registered before ViewDefn is set. RemoveInstance later rebuilds the key
            // from this same ViewDefn, which gives the same id.
            inst = new ESExportItem(instance);
            AddInstance(nInstanceId, inst);
            inst.ViewDefn = defn;

            return inst;
        }

        /// <summary>
        /// XORs the hash codes of the cube name, view name and method name, skipping null parts;
        /// the casts require the definition to be a TM1ViewDefn.
        /// </summary>
        private static int CreateInstanceId(ESViewDefn defn)
        {
            if (defn != null)
            {
                int nHash = 0;

                if (((TM1ViewDefn)defn).CubeName != null)
                {
                    nHash = ((TM1ViewDefn)defn).CubeName.GetHashCode();
                }
                if (((TM1ViewDefn)defn).ViewName != null)
                {
                    nHash ^= ((TM1ViewDefn)defn).ViewName.GetHashCode();
                }
                if (defn.MethodName != null)
                {
                    nHash ^= defn.MethodName.GetHashCode();
                }

                // 0 is remapped to -1 because 0 means no id; e.g. when all three names are null,
                // nHash stays 0 and the id becomes -1.
                if (nHash == 0)
                {
                    return -1;
                }

                return nHash;
            }

            // 0 for a null definition, which callers treat as "do not track".
            return 0;
        }

        private static void AddInstance(int nInstanceId, ESExportItem inst)
        {
            lock (_HashTableLock)
            {
                if (nInstanceId != 0)
                {
                    HashTable[nInstanceId] = inst;
                }
            }
        }

        /// <summary>
        /// The key is not stored, so it is recomputed from the item's own definition, matching the
        /// one AddInstance used.
        /// </summary>
        private static void RemoveInstance(ESExportItem inst)
        {
            if (inst != null && inst.ViewDefn != null)
            {
                int nInstanceId = CreateInstanceId(inst.ViewDefn);
                if (nInstanceId != 0)
                {
                    lock (_HashTableLock)
                    {
                        // Checked again inside the lock, since another thread may have removed the
                        // entry in the meantime.
                        if (nInstanceId != 0 && HashTable.ContainsKey(nInstanceId))
                        {
                            HashTable.Remove(nInstanceId);
                        }
                    }
                }
            }
        }

        #endregion --- Instance Management ---

    }
}
