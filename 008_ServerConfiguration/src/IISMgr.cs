/*
 * Manages IIS on the configured host through one shared ServerManager held in a static field. It
 * creates, edits and deletes sites, applications and application pools, registers a preload
 * auto-start provider, allows all ISAPI/CGI restriction entries, and runs iisreset.exe to reset,
 * stop or start the services. Most methods call RecycleManager to load fresh configuration, change
 * objects taken from that instance, call CommitChanges, and recycle again in a finally block so
 * the next caller starts from the written state. Recycling disposes the previous instance, so
 * objects fetched before a recycle belong to a dead manager; this is why several methods look a
 * site up again after calling other helpers. Failures are logged through Lgr and come back as
 * false or null rather than as exceptions, and DeleteApplication alone opens its own
 * ServerManager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Web.Administration;

namespace ServerConfiguration
{
    /// <summary>
    /// Uses the Microsoft.Web.Administration ServerManager as the main API.
    /// We call RecycleManager() to keep the instance refreshed, then call manager methods to do things, and CommitChanges() to commit to IIS.
    /// UpgradePool() updates the apppool to start automatically when the machine starts.
    /// </summary>
    public static class IISMgr
    {
        /// <summary>
        /// Every method below uses this field, and RecycleManager replaces it wholesale. It stays
        /// null until the first recycle, so methods that use it without recycling first, such as
        /// UpdateIsapiRestrictions, GetExistingPool and GetApplicationsUsingPool, rely on an
        /// earlier call having created it. CommitChanges on it writes only changes made through
        /// objects this same instance handed out.
        /// </summary>
        public static Microsoft.Web.Administration.ServerManager manager ;
        /// <summary>
        /// Runs iisreset.exe against Globals.Host, or against localhost when that is empty, and
        /// blocks until the process exits. It returns true once the process ends, whatever its exit
        /// code, and false when starting it throws. When the executable exists, the finally block
        /// refreshes the shared manager even after the return, so later calls see the state after
        /// the reset.
        /// </summary>
        public static bool IISReset()
        {

            // The path is fixed rather than derived from the Windows directory; if no file is
            // there, nothing runs, the manager is not recycled and the result is false.
            if (File.Exists(@"C:\WINDOWS\system32\iisreset.exe"))
            {
                try
                {
                    String host = Globals.Host;
                    if (String.IsNullOrEmpty(host)) host = "localhost";
                    Process process = new Process();
                    process.StartInfo.FileName = @"C:\WINDOWS\system32\iisreset.exe";
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    // With only a computer name and no switch, iisreset stops and then restarts
                    // the IIS services on that machine.
                    process.StartInfo.Arguments = host;
                    process.StartInfo.CreateNoWindow = true;
                    process.Start();
                    // WaitForExit blocks the calling thread, so a Windows Forms caller stays
                    // unresponsive until iisreset finishes.
                    process.WaitForExit();
                    return true;
                }
                catch (Exception ex)
                {
                    Lgr.LogError("Error in IISReset(): " + ex.Message,ex);
                }
                finally
                {
                    RecycleManager();
                }
            }
            return false;
        }

        /// <summary>
        /// Same flow as IISReset, but passes /STOP after the host, for example "localhost /STOP",
        /// so the services are only stopped; the finally block still recycles the manager.
        /// </summary>
        public static bool IISStop()
        {

            if (File.Exists(@"C:\WINDOWS\system32\iisreset.exe"))
            {
                try
                {
                    String host = Globals.Host;
                    if (String.IsNullOrEmpty(host)) host = "localhost";
                    Process process = new Process();
                    process.StartInfo.FileName = @"C:\WINDOWS\system32\iisreset.exe";
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.Arguments = String.Format("{0} /STOP", host);
                    process.StartInfo.CreateNoWindow = true;
                    process.Start();
                    process.WaitForExit();
                    return true;
                }
                catch (Exception ex)
                {
                    Lgr.LogError("Error in IISReset(): " + ex.Message,ex);
                }
                finally
                {
                    RecycleManager();
                }
            }
            return false;
        }

        /// <summary>
        /// Same flow as IISReset, but passes /START after the host, for example "localhost /START",
        /// so stopped services are started without a stop first.
        /// </summary>
        public static bool IISStart()
        {

            if (File.Exists(@"C:\WINDOWS\system32\iisreset.exe"))
            {
                try
                {
                    String host = Globals.Host;
                    if (String.IsNullOrEmpty(host)) host = "localhost";
                    Process process = new Process();
                    process.StartInfo.FileName = @"C:\WINDOWS\system32\iisreset.exe";
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.Arguments = String.Format("{0} /START", host);
                    process.StartInfo.CreateNoWindow = true;
                    process.Start();
                    process.WaitForExit();
                    return true;
                }
                catch (Exception ex)
                {
                    Lgr.LogError("Error in IISReset(): " + ex.Message,ex);
                }
                finally
                {
                    RecycleManager();
                }
            }
            return false;
        }
        
        /// <summary>
        /// Disposes the current ServerManager, if there is one, and creates a new one that reads
        /// applicationHost configuration afresh. Any Site, Application or ApplicationPool obtained
        /// before this call belongs to the disposed instance, and the new manager does not commit
        /// changes made on those objects. Callers must therefore fetch objects after the last
        /// recycle and commit before the next one.
        /// </summary>
        public static void RecycleManager()
        {
            if (manager != null)
            {
                manager.Dispose();
                manager = null;
            }
            manager = new Microsoft.Web.Administration.ServerManager();
        }

        /// <summary>
        /// Returns GetIISVersion().Major. That method yields 0.0 when the registry data is absent,
        /// so such a machine gives 0 here.
        /// </summary>
        public static int IISVersionMajor()
        {
            System.Version iisVersion = GetIISVersion();
            if (iisVersion != null)  return iisVersion.Major;
            return -1;
        }
        /// <summary>
        /// Reads MajorVersion and MinorVersion from HKLM\Software\Microsoft\InetStp, opened
        /// read-only; a machine reporting 10 and 0 gives version 10.0. A missing key, or either
        /// value missing, gives 0.0 rather than null.
        /// </summary>
        public static System.Version GetIISVersion()
        {
            using (RegistryKey componentsKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp", false))
            {

                if (componentsKey != null)
                {
                    // The default -1 marks an absent value. The cast expects DWORD data, so a
                    // value stored as another registry type throws InvalidCastException, which
                    // this method does not catch.
                    int versionMajor = (int)componentsKey.GetValue("MajorVersion", -1);
                    int versionMinor = (int)componentsKey.GetValue("MinorVersion", -1);

                    if (versionMajor != -1 && versionMinor != -1)
                    {
                        return new System.Version(versionMajor, versionMinor);
                    }
                }

                return new System.Version(0, 0);
            }
        }

        /// <summary>
        /// Sets allowed to true on every entry of the ISAPI and CGI restriction list, using the
        /// shared manager as it stands without recycling, then commits. An entry whose flag can't
        /// be read or set is logged and skipped. Only a failure to load the section or to commit
        /// fills sErrInfo with user guidance and returns false; on success sErrInfo stays as the
        /// caller passed it.
        /// </summary>
        public static bool UpdateIsapiRestrictions(ref string sErrInfo)
        {
            try
            {
                ConfigurationSection sectionSecurity = manager.GetApplicationHostConfiguration().GetSection("system.webServer/security/isapiCgiRestriction");

                ConfigurationElementCollection collection = sectionSecurity.GetCollection();

                foreach (ConfigurationElement child in collection)
                {
                    // Entries without an allowed attribute are left alone; the cast below expects
                    // the attribute to hold a boolean.
                    var attr = child.Attributes.FirstOrDefault(x => x.Name == "allowed");
                    try
                    {
                        if (attr != null)
                        {
                            // Only false values are written, so entries that are already allowed
                            // are not marked as changed.
                            if (!(bool)attr.Value)
                            {
                                attr.Value = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Lgr.LogError("Error in UpdateIsapiRestrictions: " + ex.Message,ex);
                    }
                }
                manager.CommitChanges();
                return true;
            }
            catch (Exception ex)
            {
                sErrInfo = "Please check the \"ISAPI and CGI Restrictions\" section of IIS and ensure your target framework is set to \"allowed\".";
                Lgr.LogError("Error in UpdateIsapiRestrictions(ref string sErrInfo): " + ex.Message, ex);
            }
            return false;
        }


        /// <summary>
        /// refreshes application pool config in manager to be called for IIS7.
        /// </summary>
        /// <returns></returns>
        public static Microsoft.Web.Administration.ApplicationPoolCollection GetApplicationPools()
        {
            // The returned collection belongs to the new instance and stays usable only until the
            // next RecycleManager call, which most methods here make.
            RecycleManager();
            return manager.ApplicationPools;
        }

        /// <summary>
        /// Writes a new application pool to the application host configuration.
        /// </summary>
        /// <param name="poolName"></param>
        /// <param name="pipeline"></param>
        /// <param name="runtime"></param>
        /// <returns></returns>
        public static bool WriteNewApplicationPool(string poolName, string pipeline, string runtime)
        {
            try
            {
                // Recycling first makes sure the element is added to, and committed by, the same
                // freshly loaded manager.
                RecycleManager();
                ConfigurationSection sectionServer = manager.GetApplicationHostConfiguration().GetSection("system.applicationHost/applicationPools");
                ConfigurationElementCollection collection = sectionServer.GetCollection();
                // Builds a new add element under applicationPools. Pipeline and runtime are
                // written as plain strings, such as "Integrated" and "v4.0" as GetExistingPool
                // passes them.
                ConfigurationElement item1 = collection.CreateElement("add");
                item1["name"] = poolName;
                item1["managedRuntimeVersion"] = runtime;
                item1["managedPipelineMode"] = pipeline;
                // startMode is written only when Globals.IsIIS70Installed is false; otherwise the
                // pool keeps the server's default start mode.
                if (!Globals.IsIIS70Installed) item1["startMode"] = @"AlwaysRunning";
                collection.Add(item1);
                manager.CommitChanges();
                return true;
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message,ex);
                return false;
            }
            finally
            {
                // Callers depend on this finally recycle: GetExistingPool and CreateApplication
                // read manager.ApplicationPools right after this returns, and only a reloaded
                // manager contains the newly committed pool.
                RecycleManager();
            }
        }

        /// <summary>
        /// Finds the pool element by its old name, which FindElement compares case-insensitively,
        /// rewrites name, runtime and pipeline in place, and commits. It returns false when no pool
        /// has that name or when the commit throws. Only the pool element changes; applications
        /// that name the old pool are not touched here.
        /// </summary>
        public static bool UpdateApplicationPool(string oldPoolName, string newPoolName, string pipeline, string runtime)
        {
            RecycleManager();
            try
            {
                //this code gets root level application pools collection
                ConfigurationSection sectionServer = manager.GetApplicationHostConfiguration().GetSection("system.applicationHost/applicationPools");
                //selecting pool by name
                ConfigurationElement ce = FindElement(sectionServer.GetCollection(), "add", "name", oldPoolName);
                if (!(ce == null))
                {
                    // The rename check is exact and case-sensitive, so changing "Pool1" to "pool1"
                    // still writes the new spelling.
                    if (oldPoolName != newPoolName) ce["name"] = newPoolName;
                    ce["managedRuntimeVersion"] = runtime;
                    ce["managedPipelineMode"] = pipeline;
                    if (!Globals.IsIIS70Installed) ce["startMode"] = @"AlwaysRunning";
                    manager.CommitChanges();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message,ex);
            }
            finally
            {
                RecycleManager();
            }
            return false;
        }

        /// <summary>
        /// gets application pool name by iis site and application name
        /// </summary>
        /// <param name="sSiteName"></param>
        /// <param name="sApplicationName"></param>
        /// <returns></returns>
        public static string GetApplicationPoolName(string sSiteName, string sApplicationName)
        {
            // Resolves the site by name, which recycles the shared manager, and then hands off to
            // the Site overload; an empty site name or a lookup error gives null.
            if (!string.IsNullOrEmpty(sSiteName))
            {
                try
                {
                    return GetApplicationPoolName(GetExistingSite(sSiteName), sApplicationName);
                }
                catch (Exception ex)
                {
                    Lgr.LogError("Error in GetApplicationPoolName(string oldSiteName, string sApplicationName): " + ex.Message,ex);
                }
            }
            return null;
        }

         /// <summary>
         /// Looks the pool up in the shared manager as it stands, without recycling. If the name is
         /// empty or not found and shouldCreate is true, it writes an Integrated v4.0 pool and
         /// reads it back. WriteNewApplicationPool recycles the manager, so the read-back sees the
         /// new pool, and passing false there stops a failed read from recursing into another
         /// create.
         /// </summary>
         public static ApplicationPool GetExistingPool(string poolName, bool shouldCreate)
        {
            try
            {
                ApplicationPool pool = null;
                if (! string.IsNullOrEmpty(poolName))
                {
                    pool = manager.ApplicationPools[poolName];
                }
                if (pool == null && shouldCreate)
                {
                    if (WriteNewApplicationPool(poolName, "Integrated", "v4.0"))
                        pool = GetExistingPool(poolName, false);   
                }

                return pool;

            }
            catch (Exception ex)
            {
                Lgr.LogError("GetExistingPool: " + ex.Message,ex);
            }
            return null;
        }

        /// <summary>
        /// Sets startMode to AlwaysRunning on the named pool when Globals.IsIIS70Installed is
        /// false, and commits either way. It returns true whenever the pool element exists, even if
        /// nothing was written, and false when the pool isn't found or the commit throws. The
        /// manager is recycled before and after, so any Site or Application objects a caller holds
        /// become detached from it.
        /// </summary>
        public static bool UpgradePool(string strPoolName)
        {
            RecycleManager();
            try
            {
                //get application pool
                ConfigurationSection sectionServer = manager.GetApplicationHostConfiguration().GetSection("system.applicationHost/applicationPools");
                ConfigurationElement ce = FindElement(sectionServer.GetCollection(), "add", "name", strPoolName);
                if (!(ce == null))
                {
                    if (!Globals.IsIIS70Installed) ce["startMode"] = @"AlwaysRunning";
                    manager.CommitChanges();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
            }
            finally
            {
                RecycleManager();
            }
            return false;
        }

        /// <summary>
        /// gets application pool name by site and application name
        /// </summary>
        /// <param name="site"></param>
        /// <param name="sApplicationName"></param>
        /// <returns></returns>
        public static string GetApplicationPoolName(Site site, string sApplicationName)
        {
            // Needs both a site and a non-empty application name. The pool name comes from the
            // matching application, or is null when no application matches.
            if (site != null && !string.IsNullOrEmpty(sApplicationName))
            {
                try
                {
                    Microsoft.Web.Administration.Application existingTM1 = GetExistingApplication(site, sApplicationName);
                    return existingTM1 == null ? null : existingTM1.ApplicationPoolName;
                }
                catch (Exception ex)
                {
                    Lgr.LogError("Error in GetApplicationPoolName(Site site, string sApplicationName): " + ex.Message,ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes a pool only when no application in any site still names it: a started pool is
        /// stopped first, then deleted and committed. A pool in use shows a message box and returns
        /// false; an empty name, an unknown pool or an exception also return false.
        /// DeleteApplication calls this only after committing its removals, because the recycle
        /// here reloads configuration and would otherwise still see those applications.
        /// </summary>
        public static bool DeletePool(string strPoolName)
        {
            RecycleManager();
            bool isPoolInUse = false;
            try
            {
                if (!string.IsNullOrEmpty(strPoolName))
                {
                    // Scans every application of every site with an exact, case-sensitive name
                    // match, so a single application anywhere that uses the pool blocks deletion.
                    if (manager.Sites.Where(site => site.Applications.Any(app => app.ApplicationPoolName == strPoolName)).Any()) 
                    {
                        isPoolInUse = true;
                    }

                    if (!isPoolInUse)
                    {
                        ApplicationPool pool = manager.ApplicationPools[strPoolName];
                        if (pool != null)
                        {
                            // Only a pool in the Started state is stopped; a pool in any other
                            // state goes straight to Delete.
                            if (pool.State == Microsoft.Web.Administration.ObjectState.Started) pool.Stop();
                            pool.Delete();
                            manager.CommitChanges();
                            return true;
                        }
                    }
                    else
                    {
                        MessageBox.Show("One or more application pools are still in use and could not be deleted.");
                        return false;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error Removing Pool: " + ex.Message,ex);
            }
            finally
            {
                RecycleManager();
            }
            return false;
        }

        /// <summary>
        /// Counts applications across all sites whose pool name matches exactly. It uses the shared
        /// manager as currently loaded and recycles only afterwards; two sites that each have one
        /// application on "PoolA" give 2. An error also returns 0, so callers can't tell it apart
        /// from an unused pool.
        /// </summary>
        public static int GetApplicationsUsingPool(string poolName)
        {
            try
            {
                int count = manager.Sites.ToList().SelectMany(site => site.Applications)
                    .Count(app => app.ApplicationPoolName == poolName);
                RecycleManager();
                return count;
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
            }
            return 0;
        }

        /// <summary>
        /// Deletes the site with all of its applications.
        /// </summary>
        /// <param name="siteName"></param>
        public static bool DeleteSiteByName(string siteName)
        {
            try
            {
                // Each non-root application is removed through DeleteApplication first, which also
                // deletes its files, shortcuts and pool. A failure on one application is logged
                // and the loop continues.
                Site site = GetExistingSite(siteName);
                if (site != null)
                {
                    // The loop reads the collection from the first lookup; DeleteApplication makes
                    // its removals through its own ServerManager, not through this collection.
                    foreach (Microsoft.Web.Administration.Application ex in site.Applications)
                    {
                        try
                        {
                            // The root application "/" is skipped because it goes away with the
                            // site itself.
                            if (ex.Path != "/") DeleteApplication(site.Name, ex.Path);
                        }
                        catch (Exception innerEx)
                        {
                            Lgr.LogError("Error in DeleteSiteByName: RemoveApplication: " + innerEx.Message, innerEx);
                        }
                    }
                    // The site is fetched again because DeletePool, reached through
                    // DeleteApplication, recycled the shared manager. The earlier Site object
                    // belongs to the disposed instance, so the removal has to go through an object
                    // from the current one.
                    Site curSite = GetExistingSite(siteName);
                    manager.Sites.Remove(curSite);
                    manager.CommitChanges();
                }
                // A name that matches no site skips the block above and still logs success and
                // returns true.
                Lgr.LogInfo("Site Deleted Sucessfully.");
                return true;
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error Deleting Site", ex);
            }
            return false;
        }
        
        /// <summary>
        /// get site by name
        /// </summary>
        /// <param name="siteName"></param>
        /// <returns></returns>
        public static Site GetExistingSite(string siteName)
        {
            // Every call recycles the shared manager, so the returned site is fresh but any site,
            // application or pool fetched earlier is detached. The name match is exact and
            // case-sensitive; an empty name or no match gives null.
            RecycleManager();
            try
            {
                if (!string.IsNullOrEmpty(siteName))
                {
                    return manager.Sites.FirstOrDefault(x => x.Name == siteName);
                }
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error in GetExistingSite(string oldSiteName): " + ex.Message,ex);
            }
            return null;
        }

        /// <summary>
        /// Returns the first site in the collection, which need not be named Default Web Site; a
        /// site is created only when the server has no sites at all.
        /// </summary>
        public static Site GetDefaultSite()
        {
            RecycleManager();
            try
            {
                if (manager.Sites.Count > 0) return manager.Sites[0];
                else
                {
                    // Binding information takes the form IP:port:host, so "*:80:" listens on all
                    // addresses on port 80 with no host header. String.Format with no arguments
                    // returns the text unchanged.
                    string strBinding = String.Format("*:80:");
                    // Built from the root of the Windows directory, so C:\Windows gives
                    // C:\inetpub\wwwroot. The folder is created when absent, before the new site
                    // points at it.
                    string strPhysicalDirectory = System.IO.Path.Combine(System.IO.Path.GetPathRoot(Utilities.WindowsDirectory()), "inetpub", "wwwroot");
                    if (!Directory.Exists(strPhysicalDirectory)) Directory.CreateDirectory(strPhysicalDirectory);
                    Site site = manager.Sites.Add("Default Web Site", "http", strBinding, strPhysicalDirectory);

                    manager.CommitChanges();
                    // The site is read back by name after the commit; this recycles the manager,
                    // so the returned object comes from a freshly loaded instance.
                    Site defaultSite = GetExistingSite("Default Web Site");
                    return defaultSite;
                }
            }
            catch(Exception ex){
                Lgr.LogError("Error in GetDefaultSite(): " + ex.Message, ex);
            }
            return null;
        }

        /// <summary>
        /// Edit existing IIS Web site
        /// </summary>
        /// <param name="oldSiteName"></param>
        /// <param name="newSiteName"></param>
        /// <param name="physicalDirectory"></param>
        /// <returns></returns>
        public static Site EditSite(string oldSiteName, string newSiteName, string physicalDirectory, string poolName, string bindingProtocol = "http",string bindingInfo = "*:8080:")
        {
            
            // Old name, physical directory and pool name must all be non-empty; otherwise nothing
            // changes and null is returned.
            if (!string.IsNullOrEmpty(oldSiteName) && !string.IsNullOrEmpty(physicalDirectory) && !string.IsNullOrEmpty(poolName))
            {
                try
                {
                    // This lookup recycles the manager. Everything below, including the pool
                    // lookup, must use that same instance so that one CommitChanges writes all the
                    // edits.
                    Site site = GetExistingSite(oldSiteName);
                    if (site != null)
                    {
                        if (newSiteName != oldSiteName) site.Name = newSiteName;
                        // Only the first binding changes and any further bindings keep their
                        // values. A site with no bindings throws here, which is logged and yields
                        // null.
                        site.Bindings[0].Protocol = bindingProtocol;
                        site.Bindings[0].BindingInformation = bindingInfo;

                        // The pool must already exist. With shouldCreate false a missing pool is
                        // null, reading pool.Name below then throws, and the edit is logged and
                        // abandoned before any commit.
                        ApplicationPool pool = GetExistingPool(poolName, false);                      
                        // The root application and its root virtual directory hold the site's
                        // content path and pool; both indexers are checked for null before use.
                        Microsoft.Web.Administration.Application app = site.Applications["/"];
                        if (app != null)
                        {
                            app.ApplicationPoolName = pool.Name;
                            VirtualDirectory virtualDir = app.VirtualDirectories["/"];
                            if (virtualDir != null)
                            {
                                virtualDir.PhysicalPath = physicalDirectory;
                            }
                        }
                        // ApplicationDefaults makes applications added later without an explicit
                        // pool use this one as well.
                        site.ApplicationDefaults.ApplicationPoolName = pool.Name;

                        manager.CommitChanges();
                        site.Start();
                        // The site is looked up by its new name, since after a rename the old name
                        // no longer matches.
                        return GetExistingSite(newSiteName);
                    }
                    Lgr.LogInfo("EditSite: GetExistingSite was null");
                }
                catch (Exception ex)
                {
                    Lgr.LogError("Error in Site EditSite(string oldSiteName,... : " + ex.Message,ex);
                }
                finally
                {
                    RecycleManager();
                }
            }
            return null;
        }

        /// <summary>
        /// Delete Application we use to delete an existing MOLAP/OLAP app
        /// </summary>
        /// <param name="strSite"></param>
        /// <param name="strApplicationPath"></param>
        /// <returns></returns>
        public static bool DeleteApplication(string strSite, string strApplicationPath)
        {
            try
            {
                // Uses a private ServerManager rather than the shared field, so this instance
                // alone commits the removals, and the shared manager is left alone until
                // DeletePool recycles it. If the site lookup yields nothing, the loop throws,
                // which is logged and gives false.
                using (ServerManager iisManager = new ServerManager())
                {                    
                    Site site = iisManager.Sites[strSite];
                    // Matches are collected first and removed after the loop, because removing
                    // from site.Applications while enumerating it would break the enumeration.
                    List<Microsoft.Web.Administration.Application> toDelete = new List<Microsoft.Web.Administration.Application>();
                    foreach (Microsoft.Web.Administration.Application app in site.Applications)
                    {
                        if (app.Path != "/")
                        {
                            // Catches applications nested below the target by a case-insensitive
                            // prefix. For "/Apps", "/Apps/ES1" matches here, "/Apps" itself falls
                            // to the exact, case-sensitive branch below, and "/Apps2" matches
                            // neither.
                            if (app.Path.Split('/').Length > 1 && app.Path.StartsWith(strApplicationPath + "/", StringComparison.OrdinalIgnoreCase))
                            {

                                #region Clear LastViewedApplication
                                //If the application being edited was previously loaded in our settings we need to remove it
                                if (Globals.LastViewedApplication != null && Globals.LastViewedApplication.VirtualPath == app.Path)
                                {
                                    // The global and the persisted setting are both cleared, and
                                    // Save writes the settings at once.
                                    Globals.LastViewedApplication = null; 
                                    ServerConfiguration.Properties.Settings.Default.LastViewedApplication = ""; 
                                    ServerConfiguration.Properties.Settings.Default.Save();
                                } 
                                #endregion

                                toDelete.Add(app);
                                // The first virtual directory's physical path is passed through
                                // WebDirectory.BasePhysicalPath before the recursive delete.
                                string physpth = app.VirtualDirectories[0].PhysicalPath;
                                physpth = WebDirectory.BasePhysicalPath(physpth);

                                try
                                {
                                    // The recursive delete removes the folder and everything under
                                    // it. If it throws, the shortcut cleanup after it in this
                                    // block is skipped, but the application is already queued for
                                    // removal from IIS.
                                    Directory.Delete(physpth, true);
                                    string[] shortcuts = GetWebShortcutNamesFromVirtualPath(app.Path);
                                    foreach (string shortcut in shortcuts)
                                    {
                                        if (File.Exists(shortcut))
                                        {
                                            File.Delete(shortcut);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Lgr.LogError("Error Deleting Files at: " + physpth + ". " + ex.Message, ex);
                                }
                            }
                            else if (app.Path == strApplicationPath)
                            {
                                #region Clear LastViewedApplication
                                //If the application being edited was previously loaded in our settings we need to remove it
                                if (Globals.LastViewedApplication != null && Globals.LastViewedApplication.VirtualPath == app.Path)
                                {
                                    Globals.LastViewedApplication = null; 
                                    ServerConfiguration.Properties.Settings.Default.LastViewedApplication = ""; 
                                    ServerConfiguration.Properties.Settings.Default.Save();
                                } 
                                #endregion

                                // Same cleanup as the nested branch, for the application whose
                                // path equals the target exactly.
                                toDelete.Add(app);
                                string physpth = app.VirtualDirectories[0].PhysicalPath;
                                physpth = WebDirectory.BasePhysicalPath(physpth);

                                try
                                {
                                    Directory.Delete(physpth, true);
                                    string[] shortcuts = GetWebShortcutNamesFromVirtualPath(app.Path);
                                    foreach (string shortcut in shortcuts)
                                    {
                                        if (File.Exists(shortcut))
                                        {
                                            File.Delete(shortcut);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Lgr.LogError("Error Deleting Files at: " + physpth + ". " + ex.Message,ex);
                                }
                            }
                        }
                    }
                    foreach (Microsoft.Web.Administration.Application app in toDelete)
                    {
                        site.Applications.Remove(app);
                    }
                    
                    // One commit writes all the removals. If no application matched, nothing
                    // changes and the method still returns true.
                    iisManager.CommitChanges();

                    //cant delete a pool until commited chanres
                    foreach (Microsoft.Web.Administration.Application app in toDelete)
                    {
                        // Each removed application's pool goes to DeletePool, which recycles the
                        // shared manager and so reads the just-committed configuration. A pool
                        // still used elsewhere is kept after a message box. If two removed
                        // applications share one pool, the second call finds no pool and returns
                        // false; this method ignores those results.
                        DeletePool(app.ApplicationPoolName);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Builds the two shortcut paths from the last segment of the virtual path. For example,
        /// "/Apps/ES1" gives appName "ES1" and exeStr "ES", which leads to "ES Manager (ES1).lnk"
        /// under the Programs folder's EvviTix\es subfolder and on the desktop. Index 0 is the
        /// Programs path and index 1 is the desktop path. On failure both entries stay null.
        /// </summary>
        public static string[] GetWebShortcutNamesFromVirtualPath(string virtualPath)
        {
            // Both entries start null and are filled only after every path is built, so a null or
            // failing input returns two nulls. A path without a slash gives LastIndexOf -1 and a
            // remove count of 0, so the whole string becomes the application name.
            string[] res = new string[2];
            try
            {
                //find shortcut name:
                //assumption being made the last part of the virtual path after the last "/" is the application configured name.
                string appName = virtualPath.Remove(0, virtualPath.LastIndexOf("/") + 1);
                // The "es" test runs first and matches anywhere in the lowered name, so
                // "TestTM1Connect" yields ES. A name matching neither test leaves exeStr empty,
                // which gives " Manager (X).lnk" directly in the fixed Programs subfolder.
                string exeStr = string.Empty;
                if (appName.ToLower().Contains("es")) exeStr = "ES";
                else if (appName.ToLower().Contains("tm1connect")) exeStr = "TM1Connect";

                string winProgramsFolder = Path.Combine(
                     Environment.GetFolderPath(Environment.SpecialFolder.Programs),
                     @"EvviTix\", 
                     exeStr.ToLower());

                // The Programs entry and the desktop entry share the same file name and differ
                // only in folder.
                string winProgramsAppShortCut = String.Format("{0} Manager ({1})", exeStr, appName) + ".lnk";
                string winProgramsAppPath = Path.Combine(winProgramsFolder, winProgramsAppShortCut);

                string desktopFolder =
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string desktopAppShortcut = String.Format("{0} Manager ({1})", exeStr, appName) + ".lnk";
                string desktopAppPath = Path.Combine(desktopFolder, desktopAppShortcut);

                res[0] = winProgramsAppPath;
                res[1] = desktopAppPath;
                return res;
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
            }
            return res;
        }

        public static string BuildWebUrl(string siteName, string virtualPath)
        {
            try
            {
                Site site = IISMgr.GetExistingSite(siteName);
                string newUrl = "";
                foreach (Microsoft.Web.Administration.Binding bd in site.Bindings)
                {
                    newUrl = bd.EndPoint.Port.ToString();
                }
                return "http://" + Globals.Host + ":" + newUrl + virtualPath;

            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
            }
            return null;
        }
        /// <summary>
        /// Get Existing Site Application by name
        /// </summary>
        /// <param name="sSite"></param>
        /// <param name="sApplicationName"></param>
        /// <returns></returns>
        public static Microsoft.Web.Administration.Application GetExistingApplication(string sSite, string sApplicationName)
        {
            // Recycles the manager through GetExistingSite before searching, so the returned
            // application belongs to the freshly loaded instance.
            return GetExistingApplication(GetExistingSite(sSite), sApplicationName);
        }

        /// <summary>
        /// Get Existing Application under site
        /// </summary>
        /// <param name="site"></param>
        /// <param name="sApplicationName"></param>
        /// <returns></returns>
        public static Microsoft.Web.Administration.Application GetExistingApplication(Site site, string sApplicationName)
        {
            // Both a non-empty name and a site are required; otherwise the result is null.
            if (!string.IsNullOrEmpty(sApplicationName) && site != null)
            {
                try
                {
                    // Trims slashes and backslashes from both ends and adds one leading slash, so
                    // "ES1", "/ES1/" and "\ES1" all become "/ES1". The comparison below is exact
                    // and case-sensitive.
                    string sFullPath = "/" + sApplicationName.Trim('/', '\\');

                    return site.Applications.FirstOrDefault(x => x.Path == sFullPath);
                }
                catch (Exception ex)
                {
                    Lgr.LogError("Error in GetExistingApplication(Site site, string strApplicationName): " + ex.Message,ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Create a new application and pool for it.
        /// </summary>
        /// <param name="strSiteName"></param>
        /// <param name="strApplicationName"></param>
        /// <param name="strPhysicalDirectory"></param>
        /// <param name="poolName"></param>
        /// <param name="strErrorInfo"></param>
        /// <param name="AuthType"></param>
        /// <param name="isIntegrated"></param>
        /// <param name="strManagedRuntimeVersion"></param>
        /// <returns></returns>
        public static Microsoft.Web.Administration.Application CreateApplication(string strSiteName,
            string strApplicationName, string strPhysicalDirectory, string poolName, ref string strErrorInfo,
            WebDirectory.AuthenticationType AuthType, bool isIntegrated = true, string strManagedRuntimeVersion = "v4.0")
        {
            try
            {
                //reset our manager info.
                RecycleManager();
                Lgr.LogInfo("IISVersion: " + IISMgr.GetIISVersion().ToString());
                Lgr.LogInfo("CreateApplication: Recycled Manager");

                Lgr.LogInfo(String.Format("Creating Application: siteName='{0}', applicationName='{1}'...", strSiteName, strApplicationName));

                // The pool is written first using the requested runtime. If writing it or reading
                // it back fails, pool stays null, nothing else runs, and the method returns null.
                ApplicationPool pool = null;
                try
                {
                    Lgr.LogInfo("Creating pool with poolName: " + poolName);
                    if (WriteNewApplicationPool(poolName, "Integrated", strManagedRuntimeVersion))
                        pool = GetExistingPool(poolName, false);

                }
                catch (Exception ex)
                {
                    Lgr.LogError(ex.Message,ex);
                }

                if (pool != null)
                {
                    Lgr.LogInfo("CreateApplication: Created Pool: PoolName" + pool.Name);
                    // Folder permissions and ISAPI restrictions are set before the application
                    // exists. Their return values are ignored, so a failure only adds text to
                    // strErrorInfo or the log and does not stop creation.
                    WebDirectory.UpdateFolderPermissions(strPhysicalDirectory, poolName, ref strErrorInfo);
                    Lgr.LogInfo("CreateApplication: Updated Folder Permissions ");
                    UpdateIsapiRestrictions(ref strErrorInfo);
                    Lgr.LogInfo("CreateApplication: Updated IsapiRestrictions");
                    // The site lookup below recycles again. The overload commits through the
                    // shared field, so it needs a site tied to the current manager.
                    RecycleManager();
                    Site site = GetExistingSite(strSiteName);
                    // A null site makes the overload log and return null, which leads to the throw
                    // below.
                    Microsoft.Web.Administration.Application newApplication = CreateApplication(site, strApplicationName, strPhysicalDirectory, pool.Name, AuthType);

                    if (newApplication != null)
                    {
                        Lgr.LogInfo("CreateApplication: newApplication Name: " + newApplication.Path.ToString());

                        // Auto-start setup runs only when Globals.IsIIS70Installed is false. The
                        // provider is registered first because the application entry then refers
                        // to it by the name "Preloader". Both methods log their own failures, and
                        // neither failure stops creation.
                        if (!Globals.IsIIS70Installed)
                        {
                            if (CreateServiceAutoStartProvider())
                            {
                                Lgr.LogInfo("CreateApplication: CreateServiceAutoStartProvider: Succeeded");
                            }

                            if (ConfigureApplicationServiceAutoStartProvider(site.Name, strApplicationName))
                            {
                                Lgr.LogInfo("CreateApplication: ConfigureApplicationServiceAutoStartProvider Succeded for: " + newApplication.Path.ToString());
                            }
                        }
                        

                        // This result only decides whether, for Integrated authentication,
                        // strErrorInfo asks for a manual change; the application is returned in
                        // both cases.
                        if (!WebDirectory.SetIISAuthenticationType(AuthType, site.Name, strApplicationName,strPhysicalDirectory))
                        {
                            Lgr.LogInfo("CreateApplication: SetIISAuthenticationType succeeded");
                            if (AuthType == WebDirectory.AuthenticationType.Integrated)
                                strErrorInfo = "Please reset IIS authentication mode manually";
                        }
                        return newApplication;
                    }
                    // Reached when the overload returned null. The catch just below logs this
                    // exception and turns it into a null result.
                    throw new Exception("CreateApplication Failed.");
                }
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error in CreateApplication: " + ex.Message,ex);
            }
            return null;
        }

        /// <summary>
        /// Create Application from Site
        /// </summary>
        /// <param name="site"></param>
        /// <param name="sApplicationName"></param>
        /// <param name="sPhysicalDirectory"></param>
        /// <param name="poolName">Keep apppool as it calls upgradePool.</param>
        /// <returns></returns>
        public static Microsoft.Web.Administration.Application CreateApplication(Site site, string sApplicationName, string sPhysicalDirectory, string poolName, WebDirectory.AuthenticationType AuthType)
        {
            try
            {
                // A null site becomes an exception, so the shared catch logs it and the method
                // returns null.
                if (site == null)
                {
                    throw new Exception("Unable to create application. Host Site is invalid.");
                }

                // An application that already exists is returned unchanged, without applying
                // poolName and without committing.
                Microsoft.Web.Administration.Application application = GetExistingApplication(site, sApplicationName);
                if (application != null)
                {
                    Lgr.LogInfo("CreateApplication aborted. Application already exists.");
                    return application;
                }

                // The application is added through the site object from the shared manager and
                // committed before UpgradePool runs, because UpgradePool recycles that manager and
                // anything uncommitted on it would be lost.
                Microsoft.Web.Administration.Application newApp = site.Applications.Add(sApplicationName, sPhysicalDirectory);
                newApp.ApplicationPoolName = poolName;
                manager.CommitChanges();
                UpgradePool(poolName);
                manager.CommitChanges();

                //truly no idea why we do this, but it is needed to make launch go through.
                try
                {
                    // Restart errors are shown to the user and then swallowed, so creation still
                    // succeeds when the site can't be restarted.
                    site.Stop();
                    site.Start();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "IIS Error");
                }
                //GetExistingApplication calls RecycleManager() so pointer is new.
                return GetExistingApplication(site.Name, newApp.Path);
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error in  CreateApplication(Microsoft.Web.Administration.Site: " + ex.Message,ex);
            }
            finally
            {
                RecycleManager();
            }
            return null;
        }

        /// <summary>
        /// Inserts or updates a serviceAutoStartProviders entry named Preloader with a fixed type
        /// string, then commits; repeated calls leave a single entry.
        /// ConfigureApplicationServiceAutoStartProvider points applications at this name, so the
        /// two strings must stay equal.
        /// </summary>
        public static bool CreateServiceAutoStartProvider()
        {
            RecycleManager();
            try
            {
                ConfigurationSection sectionServer = manager.GetApplicationHostConfiguration().GetSection("system.applicationHost/serviceAutoStartProviders");
                ConfigurationElementCollection col = sectionServer.GetCollection(); ConfigurationElement el = FindElement(col, "add", "name", "Preloader");
                if (el == null)
                {
                    el = col.CreateElement("add");
                    el["name"] = "Preloader";
                    el["type"] = @"ESWebService.Utils.AppPreloader,ESWebService";
                    col.Add(el);
                }
                else
                {
                    el["name"] = "Preloader";
                    el["type"] = @"ESWebService.Utils.AppPreloader,ESWebService";
                }
                manager.CommitChanges();

                Lgr.LogInfo("CreateServiceAutoStartProvider: Success");
                return true;
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error in CreateServiceAutoStartProvider: " + ex.Message, ex);
            }
            finally
            {
                RecycleManager();
            }
            return false;
        }

        /// <summary>
        /// Marks one application for service auto-start with the Preloader provider by editing the
        /// raw sites section rather than the Application object. GetExistingApplication recycles
        /// the manager again, but afterwards only the application's path string is used, and the
        /// section is read from the current manager, so the commit covers the edit. A missing
        /// application makes app.Path throw, and a missing site or application element throws
        /// InvalidOperationException; each case is logged and returns false.
        /// </summary>
        public static bool ConfigureApplicationServiceAutoStartProvider(string strSiteName, string strApplicationName)
        {
            RecycleManager();
            try
            {
                Microsoft.Web.Administration.Application app = GetExistingApplication(strSiteName, strApplicationName);

                ConfigurationElement sites = FindElement(manager.GetApplicationHostConfiguration().GetSection("system.applicationHost/sites").GetCollection(), "site", "name", strSiteName);
                if (sites == null) throw new InvalidOperationException("Site element not found!");

                // Application elements are children of the site element and are matched on path
                // case-insensitively, such as "/ES1".
                ConfigurationElement p = FindElement(sites.GetCollection(), "application", "path", app.Path);
                if (p == null) throw new InvalidOperationException("Application element not found!");

                // serviceAutoStartEnabled takes effect only when the application's pool runs with
                // startMode AlwaysRunning, which UpgradePool sets.
                p["serviceAutoStartEnabled"] = true;
                p["serviceAutoStartProvider"] = "Preloader";

                //save iis with updated site data.
                manager.CommitChanges();
                Lgr.LogInfo("ConfigureApplicationServiceAutoStartProvider: Success. Application '" + app.Path + "' configured to use ServiceAutoStartProvider");


                return true;

            }
            catch (Exception ex)
            {
                Lgr.LogError("Error in ConfigureApplicationServiceAutoStartProvider: " + ex.Message,ex);
            }
            finally
            {
                RecycleManager();
            }
            return false;
        }

        /// <summary>
        /// Finds a configuration element by tag name and attribute name/value pairs.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="elementTagName"></param>
        /// <param name="keyValues"></param>
        /// <returns></returns>
        public static ConfigurationElement FindElement(ConfigurationElementCollection collection, string elementTagName, params string[] keyValues)
        {
            // keyValues is read as name/value pairs: "name", "Preloader" checks the name attribute
            // against Preloader. An odd count reads past the end on the last pair and throws
            // IndexOutOfRangeException. With no pairs, the first element with a matching tag is
            // returned.
            foreach (ConfigurationElement element in collection)
            {
                // Tag names are compared case-insensitively, so "ADD" and "add" match.
                if (String.Equals(element.ElementTagName, elementTagName,StringComparison.OrdinalIgnoreCase))
                {
                    bool matches = true;

                    for (int i = 0; i < keyValues.Length; i += 2)
                    {
                        object o = element.GetAttributeValue(keyValues[i]);
                        string value = null;
                        if (o != null)
                        {
                            value = o.ToString();
                        }

                        // Attribute values are compared as strings, ignoring case. An absent value
                        // becomes null, which matches only a null expected value.
                        if (!String.Equals(value, keyValues[i + 1], StringComparison.OrdinalIgnoreCase))
                        {
                            matches = false;
                            break;
                        }
                    }
                    if (matches)
                    {
                        return element;
                    }
                }
            }
            // Null means no element had the tag with every pair matching; callers treat it as not
            // found.
            return null;
        }
    }
}
