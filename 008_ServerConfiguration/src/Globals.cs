using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using Microsoft.Win32;

namespace ServerConfiguration
{
    /// <summary>
    /// The state the tool shares between its windows: the options it was started with, the
    /// product it configures, what is selected or being added, and what this machine has
    /// installed.
    /// </summary>
    public static class Globals
    {
        #region Start options
        /// <summary>"es" or "tm1connect".</summary>
        public static string ProductSwitch { get; set; }
        /// <summary>"basic" or "advanced".</summary>
        public static string ViewMode { get; set; }
        public static string TM1ConnectServerInstall { get; set; }
        public static string DataAgentInstall { get; set; }
        public static string StartupMode { get; set; }
        #endregion

        #region Product
        public static string ProductName { get; set; }
        public static string ParentProduct { get; set; }
        public static string ProductIcon { get; set; }
        /// <summary>
        /// The product's colour, a SolidColorBrush. Held untyped so that this class loads where
        /// WPF's assemblies are absent and the tool's logic runs without its windows.
        /// </summary>
        public static dynamic ProductColorBrush { get; set; }

        /// <summary>The product the licence is held for.</summary>
        public static string BaseProductName
        {
            get { return ProductSwitch == "es" ? "Enterprise Services" : "TM1Connect"; }
        }

        /// <summary>This tool's version, which an application older than it is upgraded to.</summary>
        public static string VersionNumber
        {
            get { return typeof(Globals).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>The folder of a product's files under the program folder.</summary>
        public static string GetProductNameByType(ItemType type)
        {
            return type == ItemType.ES ? "ES" : "TM1Connect";
        }

        public static bool OnlyESInstalled
        {
            get { return IsProductInstalled(ItemType.ES) && !IsProductInstalled(ItemType.TM1Connect); }
        }

        public static bool OnlyTM1ConnectInstalled
        {
            get { return IsProductInstalled(ItemType.TM1Connect) && !IsProductInstalled(ItemType.ES); }
        }

        public static bool BothProductsInstalled
        {
            get { return IsProductInstalled(ItemType.ES) && IsProductInstalled(ItemType.TM1Connect); }
        }

        private static bool IsProductInstalled(ItemType type)
        {
            return Directory.Exists(Path.Combine(WebDirectory.DALRIVIKProgramDir, GetProductNameByType(type)));
        }
        #endregion

        #region Selection
        public static ApplicationItem LastViewedApplication { get; set; }
        public static bool AddingNew { get; set; }
        /// <summary>Tree path of the "Add New" node put in while adding.</summary>
        public static string AddNewPath { get; set; }
        public static ItemType NewInstanceType { get; set; }
        #endregion

        #region Server tree paths
        public static string Host
        {
            get { return Dns.GetHostName(); }
        }

        public static string WindowsDisplayVersion
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false))
                {
                    object name = key == null ? null : key.GetValue("ProductName");
                    return name == null ? Environment.OSVersion.VersionString : name.ToString();
                }
            }
        }

        /// <summary>The server node's path in the tree; the others are under it.</summary>
        public static string ServerPath
        {
            get { return Host + "/"; }
        }

        /// <summary>The web sites folder's name holds the IIS version, read once from the registry.</summary>
        private static string _webSitesFolder;

        public static string WebSitesPath
        {
            get { return ServerPath + (_webSitesFolder ?? (_webSitesFolder = "Web Sites (IIS " + IISMgr.GetIISVersion() + ")")) + "/"; }
        }

        public static string AgentsPath
        {
            get { return ServerPath + "TM1Connect Data Agent/"; }
        }
        #endregion

        #region Requirements
        public static bool IsIIS70Installed { get; private set; }
        public static bool IsIIS75Installed { get; private set; }
        public static bool IsIIS80Installed { get; private set; }
        public static bool NoRequiredIISVersionInstalled { get; private set; }

        /// <summary>Sets the IIS flags from the version installed; 7.0 is the least this tool needs.</summary>
        public static void GetIISVersions()
        {
            Version version = IISMgr.GetIISVersion();
            IsIIS70Installed = version.Major == 7 && version.Minor == 0;
            IsIIS75Installed = version.Major == 7 && version.Minor == 5;
            IsIIS80Installed = version.Major >= 8;
            NoRequiredIISVersionInstalled = version.Major < 7;
        }

        /// <summary>.NET 4.5.1 or later: the framework's release number is 378675 or more.</summary>
        public static bool HasDotNet451OrLater()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\", false))
            {
                object release = key == null ? null : key.GetValue("Release");
                return release != null && Convert.ToInt32(release) >= 378675;
            }
        }

        public static bool IsDataAgentInstalled
        {
            get
            {
                try
                {
                    return ServiceController.GetServices().Any(s => s.ServiceName == "TM1Connect Data Agent");
                }
                catch (Exception ex)
                {
                    Lgr.LogError("IsDataAgentInstalled: " + ex.Message, ex);
                    return false;
                }
            }
        }
        #endregion
    }
}
