using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using EvviTix.ES.Managed;
using ESObjects;
using Microsoft.Web.Administration;

namespace ServerConfiguration
{
    /// <summary>
    /// The folders of the products and of their server applications: where the files come from,
    /// where they go, and the IIS settings that go with them. A product's folder holds its web
    /// files under Web and its data files under ESWebData.
    /// </summary>
    public static class WebDirectory
    {
        public enum AuthenticationType
        {
            Anonymous,
            Basic,
            Integrated,
            Windows
        }

        /// <summary>The folder of this program.</summary>
        public static string AssemblyPath
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>The maker's folder under the program files, holding a folder per product.</summary>
        public static string DALRIVIKProgramDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "DALRIVIK"); }
        }

        /// <summary>
        /// An application's folder as a plain path: environment variables that IIS allows in a
        /// physical path (%SystemDrive%) are expanded and a trailing separator is dropped.
        /// </summary>
        public static string BasePhysicalPath(string physicalPath)
        {
            return Environment.ExpandEnvironmentVariables(physicalPath ?? "").TrimEnd('\\', '/');
        }

        /// <summary>
        /// Reads the ESConfig.cfg of an application (under ESWebData, or Web\ESWebData). An
        /// application whose features hold no ES is of the first version (TM1Connect); one whose
        /// connection signs in through a CAM dispatch URI has a Cognos BI server.
        /// </summary>
        public static void GetESConfigFeatures(string physicalPath, out bool isESVersionOne, out bool hasCBServer)
        {
            string basePath = BasePhysicalPath(physicalPath);
            string file = Path.Combine(basePath, "ESWebData", "ESConfig.cfg");
            if (!File.Exists(file))
                file = Path.Combine(basePath, "Web", "ESWebData", "ESConfig.cfg");
            ESConfig config = new ConfigNet(file).GetESConfig();
            isESVersionOne = config.Features == null || !config.Features.ES;
            hasCBServer = config.TM1Connection != null && !String.IsNullOrEmpty(config.TM1Connection.CamUri);
        }

        /// <summary>
        /// The product's web files (its Web folder: the web service's site) copied into the
        /// application's esweb folder, beside its ESWebData, where the configuration test finds
        /// its Web.config.
        /// </summary>
        public static bool CopyWebFilesFromSourceDirectory(string targetPath, string sourcePath, bool overwrite)
        {
            return CopyFolder(Path.Combine(sourcePath, "Web"), Path.Combine(targetPath, "esweb"), overwrite);
        }

        /// <summary>
        /// The product's data files (its ESWebData folder) copied into the application's
        /// ESWebData; files the application already has are its own and are kept.
        /// </summary>
        public static bool CopyWebDataFilesFromSourceDirectory(string targetPath, string sourcePath)
        {
            return CopyFolder(Path.Combine(sourcePath, "ESWebData"), Path.Combine(targetPath, "ESWebData"), false);
        }

        private static bool CopyFolder(string source, string target, bool overwrite)
        {
            try
            {
                Directory.CreateDirectory(target);
                foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    string copy = Path.Combine(target, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    if (overwrite || !File.Exists(copy))
                        File.Copy(file, copy, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error copying " + source + " to " + target + ": " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// True when the upgrade replaces a native library of the application's bin folder by a
        /// different one: the worker process keeps native libraries loaded until IIS restarts.
        /// </summary>
        public static bool RequiresIISReset(string physicalPath, string sourcePath)
        {
            string sourceBin = Path.Combine(sourcePath, "Web", "bin");
            if (!Directory.Exists(sourceBin))
                return false;
            foreach (string file in Directory.GetFiles(sourceBin, "*.dll"))
            {
                string installed = Path.Combine(BasePhysicalPath(physicalPath), "esweb", "bin", Path.GetFileName(file));
                if (File.Exists(installed) && !IsAssembly(file) && !File.ReadAllBytes(file).SequenceEqual(File.ReadAllBytes(installed)))
                    return true;
            }
            return false;
        }

        private static bool IsAssembly(string file)
        {
            try
            {
                AssemblyName.GetAssemblyName(file);
                return true;
            }
            catch (BadImageFormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Puts the product's files in the application's folder (when copyFiles) and makes it an
        /// IIS application of the site with its own pool and authentication.
        /// </summary>
        public static bool CreateServerApplication(string siteName, string applicationPath, string physicalPath, string sourcePath, string poolName, AuthenticationType authenticationType, bool copyFiles)
        {
            if (copyFiles && !(CopyWebFilesFromSourceDirectory(physicalPath, sourcePath, true) && CopyWebDataFilesFromSourceDirectory(physicalPath, sourcePath)))
                return false;
            string errorInfo = "";
            bool created = IISMgr.CreateApplication(siteName, applicationPath, physicalPath, poolName, ref errorInfo, authenticationType) != null;
            if (!String.IsNullOrEmpty(errorInfo))
                Lgr.LogInfo("CreateServerApplication: " + errorInfo);
            return created;
        }

        /// <summary>The name, or the name with the first number from 2 on, that no application or pool has.</summary>
        public static string GetUniqueAppNameOnServer(string name)
        {
            using (var manager = new ServerManager())
            {
                var used = manager.Sites.SelectMany(s => s.Applications).Select(a => a.Path.Trim('/'))
                    .Concat(manager.ApplicationPools.Select(p => p.Name)).ToList();
                string unique = name;
                for (int i = 2; used.Any(u => String.Equals(u, unique, StringComparison.OrdinalIgnoreCase)); i++)
                    unique = name + i;
                return unique;
            }
        }

        /// <summary>The TM1 client's folder: the first folder on the PATH that holds tm1api.dll, else empty.</summary>
        public static string GetTM1InstallDirectory()
        {
            return (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)
                .FirstOrDefault(d => d.Length > 0 && File.Exists(Path.Combine(d, "tm1api.dll"))) ?? "";
        }

        /// <summary>The TM1 SSL certificate authority file of a TM1 client folder.</summary>
        public static string GetApplixFileLocation(string tm1InstallDirectory)
        {
            return String.IsNullOrEmpty(tm1InstallDirectory) ? "" : Path.Combine(tm1InstallDirectory, "ssl", "applixca.pem");
        }

        /// <summary>Sets which IIS authentication the site or application at the location uses; the caller commits.</summary>
        public static void SetIISAuthenticationType(ServerManager manager, string location, AuthenticationType authenticationType)
        {
            Configuration config = manager.GetApplicationHostConfiguration();
            const string section = "system.webServer/security/authentication/";
            config.GetSection(section + "anonymousAuthentication", location)["enabled"] = authenticationType == AuthenticationType.Anonymous;
            config.GetSection(section + "basicAuthentication", location)["enabled"] = authenticationType == AuthenticationType.Basic;
            config.GetSection(section + "windowsAuthentication", location)["enabled"] = authenticationType == AuthenticationType.Integrated || authenticationType == AuthenticationType.Windows;
        }

        public static bool SetIISAuthenticationType(AuthenticationType authenticationType, string siteName, string applicationName, string physicalPath)
        {
            try
            {
                using (var manager = new ServerManager())
                {
                    SetIISAuthenticationType(manager, siteName + "/" + applicationName.Trim('/'), authenticationType);
                    manager.CommitChanges();
                }
                return true;
            }
            catch (Exception ex)
            {
                Lgr.LogError("SetIISAuthenticationType: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>Lets the pool's identity (IIS AppPool\name) change the files of the folder and below.</summary>
        public static bool UpdateFolderPermissions(string directory, string poolName, ref string errorInfo)
        {
            try
            {
                var info = new DirectoryInfo(directory);
                DirectorySecurity security = info.GetAccessControl();
                security.AddAccessRule(new FileSystemAccessRule(@"IIS AppPool\" + poolName, FileSystemRights.Modify,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                info.SetAccessControl(security);
                return true;
            }
            catch (Exception ex)
            {
                errorInfo = "Please give the application pool " + poolName + " access to " + directory + ".";
                Lgr.LogError("UpdateFolderPermissions: " + ex.Message, ex);
                return false;
            }
        }
    }
}
