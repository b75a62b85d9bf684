/*
 * Builds the view-model tree that the configuration UI shows for the local IIS server, and
 * classifies each IIS application by the configuration files found under its physical folder.
 * GetFullTree creates one ServerItem with up to three folders: an optional data-agent folder
 * filled from a JSON file next to the assembly, an Application Pools folder, and a Web Sites
 * folder holding one SiteItem per IIS site. GetApplications turns each site's application paths
 * into nested ApplicationItem nodes, using GetApplicationType, GetIconImagePath and
 * GetApplicationVersion for each node. Besides returning that tree, GetApplications appends every
 * classified item to the static _applicationItemsList. Only GetApplicationsList replaces that list
 * before filling it, so GetFullTree's calls add to whatever list is already there.
 */
using Microsoft.Web.Administration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

using System.Windows;

namespace ServerConfiguration
{
    /// <summary>
    /// Stateless helpers plus two static collections that are shared by every caller in the
    /// process; none of the members lock, so concurrent calls share the same list instances.
    /// </summary>
    public static class IIS
    {
        /// <summary>
        /// Replaced by a new collection at the start of each GetFullTree call; the returned tree is
        /// that new instance, so earlier results are not changed by later calls.
        /// </summary>
        private static ObservableCollection<object> allServerItems = new ObservableCollection<object>();
        /// <summary>
        /// Flat list of every application node whose type is not None, gathered across all sites
        /// walked so far; it is public and mutable.
        /// </summary>
        public static List<ApplicationItem> _applicationItemsList = new List<ApplicationItem>();
        #region Methods

        /// <summary>
        /// Maps an item type to a WPF pack URI of an embedded icon, for example ItemType.ES gives
        /// the es icon. Any type not listed, including Application, falls through to the generic
        /// application icon.
        /// </summary>
        public static string GetIconImagePath(ItemType type)
        {
            switch (type)
            {
                case ItemType.ES:
                    return "/ServerConfiguration;component/Resources/icon16-es.png";
                case ItemType.TM1Connect:
                    return "/ServerConfiguration;component/Resources/icon16-tm1connect.png";
                case ItemType.None:
                    return "/ServerConfiguration;component/Resources/icon16-emptyfolder.png";
                case ItemType.Temporary:
                    return "/ServerConfiguration;component/Resources/icon16-checkcircle.png";
                default:
                    return "/ServerConfiguration;component/Resources/icon16-application.png";
            }
        }

        /// <summary>
        /// Probes up to four files under WebDirectory.BasePhysicalPath(physicalPath) in a fixed
        /// order, and the first one that exists decides the result. If none exists, both flags stay
        /// false and the result is Application.
        /// </summary>
        public static ItemType GetApplicationType(string physicalPath)
        {
            var type = ItemType.Application;
            var isESVersionOne = false;
            var isESVersionFour = false;            

            // A null or empty path returns Application without touching the disk.
            if (string.IsNullOrEmpty(physicalPath))
                return type;

            bool hasCBServer;
            var path = WebDirectory.BasePhysicalPath(physicalPath) + "\\ESWebData\\ESConfig.cfg";
            var path1 = WebDirectory.BasePhysicalPath(physicalPath) + "\\ESWebData\\es.config";
            var path2 = WebDirectory.BasePhysicalPath(physicalPath) + "\\ESWebData\\tm1connect.config";
            var path3 = WebDirectory.BasePhysicalPath(physicalPath) + "Web\\ESWebData\\ESConfig.cfg";

            // es.config is checked first, so a folder holding both es.config and tm1connect.config
            // is reported as ES.
            if (File.Exists(path1))
            {
                isESVersionFour = true;
                isESVersionOne = false;
            }
            else if (File.Exists(path2))
            {
                isESVersionFour = false;
                isESVersionOne = true;
            }
            else if (File.Exists(path))
            {
                // For ESConfig.cfg, the out flag from GetESConfigFeatures decides the type: true
                // gives TM1Connect and false gives ES. It receives the original physicalPath, not
                // the base path used for the probe.
                WebDirectory.GetESConfigFeatures(physicalPath, out isESVersionOne, out hasCBServer);

                if (!isESVersionOne)
                {
                    isESVersionFour = true;
                }
                else
                {
                    isESVersionOne = true;
                }
            }
            else if (File.Exists(path3))
            {
                // Same decision as above, reached only when the config sits under the Web
                // subfolder instead.
                WebDirectory.GetESConfigFeatures(physicalPath, out isESVersionOne, out hasCBServer);

                if (!isESVersionOne)
                {
                    isESVersionFour = true;
                }
                else
                {
                    isESVersionOne = true;
                }
            }
            // The TM1Connect flag is tested first; the probe branches never set both flags to
            // true.
            if (isESVersionOne)
                type = ItemType.TM1Connect;
            else if (isESVersionFour)
                type = ItemType.ES;

            return type;
        }

        /// <summary>
        /// Reads DataAgent.config from the DataAgent folder beside the assembly, deserializes it as
        /// DataAgent, and adds one SiteItem per listed server to the folder passed in. Returns
        /// false only when the file is absent, which tells GetFullTree to leave the folder out.
        /// Read or JSON errors are not caught here.
        /// </summary>
        public static bool LoadTM1ConnectServers(SitesFolderItem tm1ConnectDataAgent)
        {
            var path = Path.Combine(WebDirectory.AssemblyPath, "DataAgent", "DataAgent.config");

            if (File.Exists(path))
            {
                var obj = (DataAgent)JsonConvert.DeserializeObject(File.ReadAllText(path), typeof(DataAgent));

                foreach (var tm1ConnectServer in obj.TM1ConnectServers)
                {
                    var item = new SiteItem();
                    item.Name = tm1ConnectServer.Name;
                    // Key and Name are both the server name, so two servers with the same name
                    // give two items with the same key.
                    item.Key = tm1ConnectServer.Name;
                    item.IconImage = "/ServerConfiguration;component/Resources/icon16-data-agent.png";
                    item.ParentItem = tm1ConnectDataAgent;
                    item.Type = "TM1Connect Server";
                    item.ItemType = ItemType.TM1ConnectServer;
                    item.IsExpanded = true;
                    // The full path is Globals.AgentsPath with the server name appended directly,
                    // with no separator added here.
                    item.IISFullPath = Globals.AgentsPath + item.Name;
                    tm1ConnectDataAgent.SiteItems.Add(item);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the ProductVersion of bin\ESWebService.dll under the application folder. It
        /// returns an empty string when the bin folder exists but has no such file, and "IIS App"
        /// when any exception occurs.
        /// </summary>
        public static string GetApplicationVersion(string physicalPath)
        {
            string version = "";

            try
            {
                // The search pattern has no wildcards, so it can only match that file name;
                // FirstOrDefault yields null when nothing matches.
                var dll = Directory
                                .GetFiles(Path.Combine(physicalPath, "bin"), "ESWebService.dll")
                                .FirstOrDefault();

                if (dll == null)
                {
                    version = "";
                }
                else
                {
                    version = FileVersionInfo
                                .GetVersionInfo(dll)
                                .ProductVersion;
                }
            }
            catch (System.Exception)
            {
                // A missing bin folder makes Directory.GetFiles throw, and a null path makes
                // Path.Combine throw. Both cases land here, so a plain IIS application without a
                // bin folder shows "IIS App" instead of an empty string.
                version = "IIS App";
            }
            return version;
        }

        /// <summary>
        /// Starts a new flat list, walks every IIS site through GetApplications, discards the
        /// per-site tree collections, and returns only the flat list of classified applications.
        /// </summary>
        public static List<ApplicationItem> GetApplicationsList()
        {
            _applicationItemsList = new List<ApplicationItem>();
            // The ServerManager is disposed when the loop ends, so the Site objects are only read
            // while it is open.
            using (var srvman = new ServerManager())
            {
                foreach (var site in srvman.Sites)
                {
                    GetApplications(site);
                }
            }
            return _applicationItemsList;
        }

        /// <summary>
        /// Feeds each application's path and root virtual directory folder into an ApplicationNode
        /// tree. Every entry in root._nodes then becomes a top-level ApplicationItem, and nested
        /// entries become Children down to six levels in total. The sixth level's own _nodes are
        /// never read, so deeper paths get no items.
        /// </summary>
        public static ObservableCollection<ApplicationItem> GetApplications(Site site)
        {
            ObservableCollection<ApplicationItem> ApplicationItems = new ObservableCollection<ApplicationItem>();
            ApplicationCollection app = site.Applications;

            var root = new ApplicationNode();

            foreach (var webApp in app)
            {
                // The root virtual directory ("/") of each application supplies the physical
                // folder that is later probed for type and version.
                var physicalPath = webApp.VirtualDirectories["/"].PhysicalPath;

                root.AddPath(webApp.Path, physicalPath);
            }

            foreach (var item in root._nodes)
            {
                // The node key becomes Name and Key. For key "es" on site "Default Web Site",
                // VirtualPath is "/es" and IISFullPath is "Default Web Site/es".
                ApplicationItem application = new ApplicationItem() { Name = item.Key };

                application.PhysicalPath = item.Value.PhysicalPath;
                application.Version = GetApplicationVersion(application.PhysicalPath);
                application.Key = item.Key;
                application.VirtualPath = "/" + application.Key;
                application.SiteName = site.Name;

                // The type is probed only when IIS reports an application at exactly this virtual
                // path. A node that is only a path segment gets None and the empty-folder icon; it
                // stays in the tree but not in the flat list.
                var existingApp = IISMgr.GetExistingApplication(site.Name, application.VirtualPath);

                application.ItemType = (existingApp == null) ? ItemType.None : GetApplicationType(application.PhysicalPath);

                application.IconImage = GetIconImagePath(application.ItemType);

                // Top-level items point at the IIS Site object itself, not at the SiteItem wrapper
                // built in GetFullTree; nested items point at their parent ApplicationItem.
                application.ParentItem = site;
                // The pool name is looked up per virtual path, so nested applications can report a
                // pool different from their parent's.
                application.PoolName = IISMgr.GetApplicationPoolName(site, application.VirtualPath);
                application.IISFullPath = application.SiteName + application.VirtualPath;

                if (application.ItemType != ItemType.None)
                {
                    _applicationItemsList.Add(application);
                }

                // Each nested level builds its virtual path by appending "/" plus the node key to
                // the parent's, so "/es" with child "api" gives "/es/api".
                if (item.Value._nodes.Count > 0)
                {
                    foreach (var subApp in item.Value._nodes)
                    {
                        ApplicationItem subItem = new ApplicationItem() { Name = subApp.Key };

                        subItem.PhysicalPath = subApp.Value.PhysicalPath;
                        subItem.Version = GetApplicationVersion(subItem.PhysicalPath);
                        subItem.Key = subApp.Key;
                        subItem.VirtualPath = application.VirtualPath + "/" + subItem.Key;

                        existingApp = IISMgr.GetExistingApplication(site.Name, subItem.VirtualPath);

                        subItem.ItemType = (existingApp == null) ? ItemType.None : GetApplicationType(subItem.PhysicalPath);

                        subItem.IconImage = GetIconImagePath(subItem.ItemType);

                        subItem.ParentItem = application;
                        subItem.SiteName = site.Name;
                        subItem.PoolName = IISMgr.GetApplicationPoolName(site, subItem.VirtualPath);
                        subItem.IISFullPath = subItem.SiteName + subItem.VirtualPath;

                        // Children are added to the tree whatever their type; the None filter
                        // applies only to the flat list.
                        application.Children.Add(subItem);
                        if (subItem.ItemType != ItemType.None)
                        {
                            _applicationItemsList.Add(subItem);
                        }

                        // Same steps as the level above, with subItem as parent.
                        if (subApp.Value._nodes.Count > 0)
                        {
                            foreach (var subSubApp in subApp.Value._nodes)
                            {
                                ApplicationItem subSubItem = new ApplicationItem() { Name = subSubApp.Key };

                                subSubItem.Key = subSubApp.Key;
                                subSubItem.PhysicalPath = subSubApp.Value.PhysicalPath;
                                subSubItem.Version = GetApplicationVersion(subSubItem.PhysicalPath);
                                subSubItem.VirtualPath = subItem.VirtualPath + "/" + subSubItem.Key;

                                existingApp = IISMgr.GetExistingApplication(site.Name, subSubItem.VirtualPath);

                                subSubItem.ItemType = (existingApp == null) ? ItemType.None : GetApplicationType(subSubItem.PhysicalPath);

                                subSubItem.IconImage = GetIconImagePath(subSubItem.ItemType);
                                subSubItem.ParentItem = subItem;
                                subSubItem.SiteName = site.Name;
                                subSubItem.PoolName = IISMgr.GetApplicationPoolName(site, subSubItem.VirtualPath);
                                subSubItem.IISFullPath = subSubItem.SiteName + subSubItem.VirtualPath;

                                subItem.Children.Add(subSubItem);
                                if (subSubItem.ItemType != ItemType.None)
                                {
                                    _applicationItemsList.Add(subSubItem);
                                }


                                // Same steps again, one level deeper.
                                if (subSubApp.Value._nodes.Count > 0)
                                {
                                    foreach (var subSubSubApp in subSubApp.Value._nodes)
                                    {
                                        ApplicationItem subSubSubItem = new ApplicationItem() { Name = subSubSubApp.Key };

                                        subSubSubItem.PhysicalPath = subSubSubApp.Value.PhysicalPath;
                                        subSubSubItem.Version = GetApplicationVersion(subSubSubItem.PhysicalPath);
                                        subSubSubItem.Key = subSubSubApp.Key;
                                        subSubSubItem.VirtualPath = subSubItem.VirtualPath + "/" + subSubSubItem.Key;

                                        existingApp = IISMgr.GetExistingApplication(site.Name, subSubSubItem.VirtualPath);

                                        subSubSubItem.ItemType = (existingApp == null) ? ItemType.None : GetApplicationType(subSubSubItem.PhysicalPath);

                                        subSubSubItem.IconImage = GetIconImagePath(subSubSubItem.ItemType);

                                        subSubSubItem.ParentItem = subSubItem;
                                        subSubSubItem.SiteName = site.Name;
                                        subSubSubItem.PoolName = IISMgr.GetApplicationPoolName(site, subSubSubItem.VirtualPath);
                                        subSubSubItem.IISFullPath = subSubSubItem.SiteName + subSubSubItem.VirtualPath;

                                        subSubItem.Children.Add(subSubSubItem);
                                        if (subSubSubItem.ItemType != ItemType.None)
                                        {
                                            _applicationItemsList.Add(subSubSubItem);
                                        }

                                        // Same steps again, one level deeper.
                                        if (subSubSubApp.Value._nodes.Count > 0)
                                        {
                                            foreach (var subSubSubSubApp in subSubSubApp.Value._nodes)
                                            {
                                                ApplicationItem subSubSubSubItem = new ApplicationItem() { Name = subSubSubSubApp.Key };

                                                subSubSubSubItem.PhysicalPath = subSubSubSubApp.Value.PhysicalPath;


                                                subSubSubSubItem.Version = GetApplicationVersion(subSubSubSubItem.PhysicalPath);
                                                subSubSubSubItem.Key = subSubSubSubApp.Key;
                                                subSubSubSubItem.VirtualPath = subSubSubItem.VirtualPath + "/" + subSubSubSubItem.Key;

                                                existingApp = IISMgr.GetExistingApplication(site.Name, subSubSubSubItem.VirtualPath);

                                                subSubSubSubItem.ItemType = (existingApp == null) ? ItemType.None : GetApplicationType(subSubSubSubItem.PhysicalPath);

                                                subSubSubSubItem.IconImage = GetIconImagePath(subSubSubSubItem.ItemType);

                                                subSubSubSubItem.ParentItem = subSubSubItem;
                                                subSubSubSubItem.SiteName = site.Name;
                                                subSubSubSubItem.PoolName = IISMgr.GetApplicationPoolName(site, subSubSubSubItem.VirtualPath);
                                                subSubSubSubItem.IISFullPath = subSubSubSubItem.SiteName + subSubSubSubItem.VirtualPath;

                                                subSubSubItem.Children.Add(subSubSubSubItem);
                                                if (subSubSubSubItem.ItemType != ItemType.None)
                                                {
                                                    _applicationItemsList.Add(subSubSubSubItem);
                                                }

                                                // Last level built. The loop body below never looks
                                                // at subSubSubSubSubApp.Value._nodes.
                                                if (subSubSubSubApp.Value._nodes.Count > 0)
                                                {
                                                    foreach (var subSubSubSubSubApp in subSubSubSubApp.Value._nodes)
                                                    {
                                                        ApplicationItem subSubSubSubSubItem = new ApplicationItem() { Name = subSubSubSubSubApp.Key };

                                                        subSubSubSubSubItem.PhysicalPath = subSubSubSubSubApp.Value.PhysicalPath;
                                                        subSubSubSubSubItem.Version = GetApplicationVersion(subSubSubSubSubItem.PhysicalPath);
                                                        subSubSubSubSubItem.Key = subSubSubSubSubApp.Key;
                                                        subSubSubSubSubItem.VirtualPath = subSubSubSubItem.VirtualPath + "/" + subSubSubSubSubItem.Key;

                                                        existingApp = IISMgr.GetExistingApplication(site.Name, subSubSubSubSubItem.VirtualPath);

                                                        subSubSubSubSubItem.ItemType = (existingApp == null) ? ItemType.None : GetApplicationType(subSubSubSubSubItem.PhysicalPath);

                                                        subSubSubSubSubItem.IconImage = GetIconImagePath(subSubSubSubSubItem.ItemType);

                                                        subSubSubSubSubItem.ParentItem = subSubSubSubItem;
                                                        subSubSubSubSubItem.SiteName = site.Name;
                                                        subSubSubSubSubItem.PoolName = IISMgr.GetApplicationPoolName(site, subSubSubSubSubItem.VirtualPath);
                                                        subSubSubSubSubItem.IISFullPath = subSubSubSubSubItem.SiteName + subSubSubSubSubItem.VirtualPath;

                                                        subSubSubSubItem.Children.Add(subSubSubSubSubItem);
                                                        if (subSubSubSubSubItem.ItemType != ItemType.None)
                                                        {
                                                            _applicationItemsList.Add(subSubSubSubSubItem);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Only top-level items go into the returned collection; deeper items are reachable
                // only through Children.
                ApplicationItems.Add(application);

            }

            return ApplicationItems;
        }

        /// <summary>
        /// Builds the whole tree from scratch on each call. It opens a ServerManager, creates the
        /// server node, conditionally adds the data-agent folder, then adds Application Pools and
        /// Web Sites in that order. Any exception is logged and rethrown with its stack trace
        /// intact.
        /// </summary>
        public static ObservableCollection<object> GetFullTree()
        {
            allServerItems = new ObservableCollection<object>();

            try
            {
                using (var srvman = new ServerManager())
                {
                    // IIS Server
                    var serverItem = new ServerItem();
                    // The display name joins the host and Windows version with a space, while Text
                    // and VirtualPath hold the host alone.
                    serverItem.Name = Globals.Host + " " + Globals.WindowsDisplayVersion;
                    serverItem.IconImage = "/ServerConfiguration;component/Resources/icon16-webserver.png";
                    serverItem.Text = Globals.Host;
                    serverItem.VirtualPath = Globals.Host;
                    serverItem.ItemType = ItemType.Server;
                    serverItem.IconImage = "/ServerConfiguration;component/Resources/icon16-webserver.png";
                    serverItem.IsExpanded = true;
                    serverItem.IISFullPath = Globals.ServerPath;

                    // The data-agent folder is considered only when the agent is installed and the
                    // product switch is not "es". Even then it is attached only if its config file
                    // exists.
                    if (Globals.IsDataAgentInstalled && Globals.ProductSwitch != "es")
                    {
                        // TM1Connect Data Agents folder

                        var tm1ConnectDataAgent = new SitesFolderItem();

                        tm1ConnectDataAgent.Name = "TM1Connect Data Agent";
                        tm1ConnectDataAgent.IconImage = "/ServerConfiguration;component/Resources/icon16-data-agent.png";
                        tm1ConnectDataAgent.Text = "TM1Connect Data Agent";
                        tm1ConnectDataAgent.VirtualPath = Globals.Host + "/" + "TM1Connect Data Agent";
                        tm1ConnectDataAgent.ParentItem = serverItem;
                        tm1ConnectDataAgent.ItemType = ItemType.DataAgents;
                        tm1ConnectDataAgent.IsExpanded = true;
                        tm1ConnectDataAgent.IISFullPath = Globals.AgentsPath;

                        // The folder's children are loaded before the folder joins the server
                        // node.
                        if (LoadTM1ConnectServers(tm1ConnectDataAgent))
                        {
                            serverItem.SitesFolderItems.Add(tm1ConnectDataAgent);
                        }
                    }

                    // Applications Pools folder

                    var appPoolsFolderItem = new SitesFolderItem();

                    // The pools folder gets no children here; its full path is ServerPath with
                    // "Application Pools" appended directly.
                    appPoolsFolderItem.Name = "Application Pools";
                    appPoolsFolderItem.IconImage = "/ServerConfiguration;component/Resources/icon16-pools1.png";
                    appPoolsFolderItem.Text = "Application Pools";
                    appPoolsFolderItem.VirtualPath = Globals.Host;
                    appPoolsFolderItem.ParentItem = serverItem;
                    appPoolsFolderItem.ItemType = ItemType.ApplicationPools;
                    appPoolsFolderItem.IISFullPath = Globals.ServerPath + @"Application Pools";

                    serverItem.SitesFolderItems.Add(appPoolsFolderItem);

                    // Web Sites folder

                    var webSites = new SitesFolderItem();

                    // The folder name embeds the IIS version reported by IISMgr, for example "Web
                    // Sites (IIS 10.0)" if that is the returned string; Key repeats the name.
                    webSites.Name = "Web Sites (IIS " + IISMgr.GetIISVersion() + ")";
                    webSites.IconImage = "/ServerConfiguration;component/Resources/icon16-webserver.png";
                    webSites.Text = webSites.Name;
                    webSites.Key = webSites.Name;
                    webSites.VirtualPath = Globals.Host;
                    webSites.ParentItem = serverItem;
                    webSites.ItemType = ItemType.Sites;
                    webSites.IsExpanded = true;
                    webSites.IISFullPath = Globals.WebSitesPath;

                    // One SiteItem per IIS site. Its applications come from GetApplications, which
                    // also appends to the shared _applicationItemsList without resetting it.
                    foreach (var site in srvman.Sites)
                    {
                        var tm1Site = new SiteItem();
                        tm1Site.Name = site.Name;
                        tm1Site.IconImage = "/ServerConfiguration;component/Resources/icon16-earth1.png";
                        tm1Site.Text = site.Name;
                        tm1Site.Key = site.Name;
                        tm1Site.VirtualPath = Globals.Host + "/" + site.Name;
                        tm1Site.ParentItem = webSites;
                        tm1Site.ItemType = ItemType.Site;
                        tm1Site.IISFullPath = Globals.WebSitesPath + tm1Site.Name;
                        tm1Site.IsExpanded = true;

                        ObservableCollection<ApplicationItem> ApplicationItems = GetApplications(site);

                        // Replaces the SiteItem's default empty collection with the one just
                        // built, before the site is added to the folder.
                        tm1Site.ApplicationItems = ApplicationItems;

                        webSites.SiteItems.Add(tm1Site);
                    }

                    serverItem.SitesFolderItems.Add(webSites);

                    // On success the returned collection holds exactly one element, the server
                    // node.
                    allServerItems.Add(serverItem);
                }

                return allServerItems;
            }
            catch (Exception ex)
            {
                // Only the message and exception are logged; the bare throw passes the original
                // exception on to the caller.
                Lgr.LogError(ex.Message, ex);
                throw;
            }
        }
        #endregion
    }

    /// <summary>
    /// Root node of the tree. IsSelected and IsExpanded raise change notifications through
    /// BindableObject only when the value actually changes, so setting the same value twice
    /// notifies once.
    /// </summary>
    public class ServerItem : BindableObject
    {
        private ObservableCollection<SitesFolderItem> _sitesFolderItems = new ObservableCollection<SitesFolderItem>();
        public string Name { get; set; }
        public string IconImage { get; set; }
        public string Text { get; set; }
        public string VirtualPath { get; set; }
        /// <summary>
        /// Typed as object because parents differ across node kinds. GetFullTree never sets it for
        /// the server node, so it stays null there.
        /// </summary>
        public object ParentItem { get; set; }
        public ItemType ItemType { get; set; }
        public string IISFullPath { get; set; }
        private bool _isSelected = false;
        private bool _isExpanded = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }
            }
        }
        /// <summary>
        /// Replacing this collection raises no change notification, while additions to the existing
        /// ObservableCollection do notify bound views.
        /// </summary>
        public ObservableCollection<SitesFolderItem> SitesFolderItems
        {
            get { return _sitesFolderItems; }
            set { _sitesFolderItems = value; }
        }
    }
    /// <summary>
    /// Used both for IIS sites and for data-agent servers. Type is set only for data-agent servers,
    /// and PhysicalPath is not set by the builder methods shown.
    /// </summary>
    public class SiteItem : BindableObject
    {
        private ObservableCollection<ApplicationItem> _applicationItems = new ObservableCollection<ApplicationItem>();
        public string Name { get; set; }
        public string Type { get; set; }
        public string IconImage { get; set; }
        public string Text { get; set; }
        public string Key { get; set; }
        public string VirtualPath { get; set; }
        public object ParentItem { get; set; }
        public string PhysicalPath { get; set; }
        public string IISFullPath { get; set; }
        public ItemType ItemType { get; set; }
        private bool _isSelected = false;
        private bool _isExpanded = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }
        /// <summary>
        /// Both builders set this to true, so sites and agent servers start expanded.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }
            }
        }
        /// <summary>
        /// GetFullTree assigns this before the site joins the tree; later replacements would not
        /// notify bound views.
        /// </summary>
        public ObservableCollection<ApplicationItem> ApplicationItems
        {
            get { return _applicationItems; }
            set { _applicationItems = value; }
        }
    }
    /// <summary>
    /// Folder node under the server, used for the data-agent, Application Pools and Web Sites
    /// groups. It tracks expansion but not selection.
    /// </summary>
    public class SitesFolderItem : BindableObject
    {
        private ObservableCollection<SiteItem> _siteItems = new ObservableCollection<SiteItem>();
        public string Name { get; set; }
        public string IconImage { get; set; }
        public string Key { get; set; }
        public string Text { get; set; }
        public string VirtualPath { get; set; }
        public object ParentItem { get; set; }
        public ItemType ItemType { get; set; }
        public string IISFullPath { get; set; }
        private bool _isExpanded = false;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }
            }
        }
        /// <summary>
        /// Holds sites or data-agent servers depending on the folder. It stays empty for
        /// Application Pools.
        /// </summary>
        public ObservableCollection<SiteItem> SiteItems
        {
            get { return _siteItems; }
            set { _siteItems = value; }
        }
    }
}
