/*
 * Builds the file-system paths the service uses, all under an ESWebData folder that sits beside
 * the parent of the folder holding the executing assembly. Each property recomputes its path on
 * every read, and only CachedViewStoragePath creates folders, making Cache and then Cache\Views
 * when they are missing.
 */
using System;
using System.IO;
using System.Reflection;

namespace ESWebService.Utils
{
    public class PathUtils
    {
        public static String ESWebDataPath
        {
            get
            {
                // With the assembly in C:\inetpub\ES\bin, the first GetParent gives C:\inetpub\ES
                // and the second C:\inetpub, so this returns C:\inetpub\ESWebData.
                DirectoryInfo grandParent = Directory.GetParent(Directory.GetParent(PathUtils.CurrentAssemblyPath).FullName);
                return Path.Combine(grandParent.FullName, @"ESWebData");
            }
        }
        public static String DatabaseFilePath
        {
            get
            {
                return Path.Combine(ESWebDataPath, @"es.db");
            }
        }
        public static String CachedViewStoragePath
        {
            get
            {
                String path = Path.Combine(ESWebDataPath, @"Cache");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                path = Path.Combine(path, @"Views");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;
            }
        }
        public static String ConfigPath
        {
            get
            {
                String configPath = "";

                configPath = @"TM1Connect.config";
                return Path.Combine(ESWebDataPath, configPath);
            }
        }
        public static string CurrentAssemblyPath
        {
            get
            {
                // CodeBase is a file URI, so its path is unescaped, for example %20 back to a
                // space, before the directory part is taken.
                var codeBaseUrl = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                var codeBasePath = Uri.UnescapeDataString(codeBaseUrl.Path);
                var dirPath = Path.GetDirectoryName(codeBasePath);
                return dirPath;
            }
        }

        public static String CustomViewsFolderPath
        {
            get
            {
                return Path.Combine(ESWebDataPath, @"WebMethods\CustomViews");
            }
        }
    }
}
