/*
 * Manages the catalogue behind a web front end. It covers a Forms folder tree under ESWebDataPath,
 * application entries in Applications.cfg, referenced outside folders and files, and TM1 folders.
 * TM1 folders are read from the TM1 Web navigation tree for servers before 10.2, or through a TM1
 * API manager for newer ones. PublishedApplicationsGet turns a slash path into a tree of
 * ESApplicationDefn nodes, and the rename, delete and content methods reuse that resolution.
 * Published views, SQL, stored procedures, subsets, processes and MDX libraries are loaded lazily
 * from files under ESWebData/WebMethods into static caches, each with its own lock object. Init
 * must set the data path first, and errors met while loading are gathered in one shared exception
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using RenneNia;
using EvviTix.ES;
using ESObjects;
using static ESObjects.Schedule;
using ESManager.Utils;

namespace ESManager
{
    /// <summary>
    /// All state is static, including what the two instance WriteLog methods use: every cache, lock
    /// and the logging connection set by Init are shared by all callers in the process.
    /// </summary>
    public class ESMgrWeb
    {
        #region FIELDS

        /// <summary>
        /// Guards reading and rewriting Applications.cfg, so one save's remove, add and write steps
        /// are not interleaved with another save or delete. Monitor locks are re-entrant, so
        /// AppConfig can be read while this lock is held.
        /// </summary>
        private static readonly object _ES_APPLICATION_MUTEX = new object();
        /// <summary>
        /// Marker that AddAppDefnRecurse looks for in a folder's full path; the text after it is
        /// the folder's path relative to Forms, e.g. '...\ESWebData\Forms\Sales\Q1' gives
        /// 'Sales\Q1' with the platform separator kept.
        /// </summary>
        private static string _dirSubstring = "ESWebData" + Path.DirectorySeparatorChar + "Forms" + Path.DirectorySeparatorChar;
        private static readonly object _CONFIG_MUTEX = new object();
        private static readonly object _ES_LIBRARIES_MUTEX = new object();
        /// <summary>
        /// Replaced by a fresh list on every read of Libraries, so it only ever holds the result of
        /// the latest scan of the MDX folder.
        /// </summary>
        private static List<ESObjects.ESLibrary> _libraries = null;
        /// <summary>
        /// Logging target and TM1 manager handed to Init; most uses check it for null first, so
        /// logging is simply skipped when Init received none.
        /// </summary>
        private static TM1APINet.TM1APINetManager _conn;

        /// <summary>
        /// Collects errors from loaders that carry on instead of throwing; ExceptionList hands it
        /// out, and ESPublishedViewsGet swaps in an empty list each time views are scanned.
        /// </summary>
        private static List<Exception> _exceptionList = new List<Exception>();

        #endregion FIELDS

        #region PROPERTIES

        /// <summary>
        /// Re-reads Applications.cfg on every access rather than caching it, so changes reach disk
        /// only when the returned object is saved. With no data path it records an error and
        /// returns an empty config instead of throwing.
        /// </summary>
        public static ESObjects.ESApplicationConfig AppConfig
        {
            get
            {
                ESObjects.ESApplicationConfig AppConfig = null;
                lock (_ES_APPLICATION_MUTEX)
                {
                    if (string.IsNullOrEmpty(ESWebDataPath))
                    {
                        _exceptionList.Add(new Exception("Path to 'ESWebData' directory is unknown."));
                        AppConfig = new ESObjects.ESApplicationConfig();
                        return AppConfig;
                    }

                    AppConfig = ESObjects.ESApplicationConfig.Load(Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "Applications.cfg"));
                }

                return AppConfig;
            }
        }

        /// <summary>
        /// Compares case-insensitively after rewriting path2's separators to the style of path1:
        /// forward slashes if path1 holds any, otherwise backslashes. For example 'Sales/Q1' and
        /// 'sales\q1' compare equal. path1 itself is not normalised, so a path1 mixing both
        /// separators only matches a path2 written the same way.
        /// </summary>
        private static bool PathsEqual(string path1, string path2)
        {
            if (path1.Contains("/"))
            {
                path2 = path2.Replace("\\", "/");
            }
            else
            {
                path2 = path2.Replace("/", "\\");
            }

            return path1.ToLower() == path2.ToLower();
        }

        /// <summary>
        /// Joins TM1Path (backslashes turned into slashes) and Name and trims edge slashes.
        /// Example: TM1Path 'Finance\Plans' and Name 'Budget' give 'Finance/Plans/Budget'; an empty
        /// TM1Path yields '/Budget', trimmed to 'Budget'.
        /// </summary>
        private static string FormatFolderPath(ESObjects.ESApplicationDefn folderRef)
        {
            string TM1Path = folderRef.TM1Path;
            if (!string.IsNullOrEmpty(TM1Path))
            {
                TM1Path = TM1Path.Replace("\\", "/");
            }
            return string.Format("{0}/{1}", TM1Path, folderRef.Name).Trim(new char[] { '/' });
        }

        /// <summary>
        /// Maps a front-end path either to a path on the TM1 server or to a file inside a
        /// referenced folder. TM1Path entries are tried before ReferencePath ones and the first
        /// match wins; appType starts as Reference and '' is returned when nothing matches.
        /// </summary>
        public static string PathParse(string path, out ESObjects.ESApplicationType appType)
        {
            appType = ESObjects.ESApplicationType.Reference;
            // First see if this path corresponds to a TM1 path
            foreach (ESObjects.ESApplicationDefn appDefn in AppConfig.ApplicationDefns.Where(x => x.ApplicationTypeEnum is ESObjects.ESApplicationType.TM1Path).ToList())
            {
                // Full front-end path of the entry, e.g. ESPath 'Sales', TM1Path 'Apps', Name
                // 'Budget' give 'Sales/Apps/Budget'; empty parts collapse through the '//'
                // replacement. A request 'Sales/Apps/Budget/View1' then matches, and dropping the
                // length of ESPath and trimming slashes leaves 'Apps/Budget/View1', the path as
                // TM1 sees it.
                string strPath = string.Format("{0}/{1}/{2}", appDefn.ESPath, appDefn.TM1Path, appDefn.Name).Trim(new char[] { '/' }).Replace("//", "/").Replace("\\", "/");
                if (path.ToLower().StartsWith(strPath.ToLower()))
                {
                    // Found a match
                    strPath = path.Remove(0, appDefn.ESPath.Length).Trim(new char[] { '/' });
                    strPath = strPath.Trim(new char[] { '/' });
                    appType = ESObjects.ESApplicationType.TM1Path;
                    return strPath;
                }
            }

            // Get reference paths
            foreach (ESObjects.ESApplicationDefn appDefn in AppConfig.ApplicationDefns.Where(x => x.ApplicationTypeEnum is ESObjects.ESApplicationType.ReferencePath && !string.IsNullOrEmpty(x.Name)).ToList())
            {
                // The prefix of a reference is its lowercased ESPath without edge slashes plus its
                // Name, e.g. '/Docs/' and 'Specs' give 'docs/specs'. For 'Docs/Specs/sub/a.xlsx'
                // the rest 'sub/a.xlsx' is combined with the Reference folder, and the match only
                // counts when that file exists; otherwise later entries are tried.
                string strESPath = appDefn.ESPath.ToLower().Trim(new char[] { '/' });
                strESPath = strESPath + "/" + appDefn.Name.ToLower();

                if (path.ToLower().StartsWith(strESPath) && !string.IsNullOrEmpty(appDefn.Reference))
                {
                    string strReference = path.Remove(0, strESPath.Length).Trim(new char[] { '/' });
                    strReference = Path.Combine(appDefn.Reference, strReference);
                    if (File.Exists(strReference))
                    {
                        appType = ESObjects.ESApplicationType.ReferencePath;
                        return strReference;
                    }
                }
            }

            return "";
        }

        private static void ESAppDefnFill(ESObjects.ESApplication esApp, ref ESObjects.ESApplicationDefn esAppDefn, ESObjects.ESApplicationDefn parentDefn)
        {
            esAppDefn.Name = esApp.Name;
            esAppDefn.ID = esApp.Name;
            if (parentDefn != null)
            {
                esAppDefn.ESPath = parentDefn.ESPath;
            }
            if (esApp.TM1Path != null)
            {
                esAppDefn.TM1Path = esApp.TM1Path.Replace("\\", "/");
            }
            switch (esApp.ApplicationTypeEnum)
            {
                case ESObjects.ESApplicationType.Book:
                    esAppDefn.ApplicationTypeEnum = ESObjects.ESApplicationType.Document;
                    break;
                case ESObjects.ESApplicationType.Document:
                    if (!string.IsNullOrEmpty(esApp.URL))
                    {
                        if (esApp.URL.ToLower().StartsWith("http://") || esApp.URL.ToLower().StartsWith("https://"))
                        {
                            esAppDefn.ApplicationTypeEnum = ESObjects.ESApplicationType.URL;
                        }
                        else
                        {
                            esAppDefn.ApplicationTypeEnum = ESObjects.ESApplicationType.Document;
                        }
                    }
                    else
                    {
                        esAppDefn.ApplicationTypeEnum = ESObjects.ESApplicationType.Document;
                    }
                    break;
                case ESObjects.ESApplicationType.Folder:
                    esAppDefn.ApplicationTypeEnum = ESObjects.ESApplicationType.TM1Folder;
                    break;
                default:
                    esAppDefn.ApplicationTypeEnum = esApp.ApplicationTypeEnum;
                    break;
            }
            // Everything but a folder gets a Form.aspx link from ESPath, TM1Path and Name; e.g.
            // '', 'Apps', 'Budget' first give '/Apps/Budget', and trimming leaves
            // 'Form.aspx?Path=Apps/Budget'.
            if (esAppDefn.ApplicationTypeEnum != ESObjects.ESApplicationType.TM1Folder)
            {
                esAppDefn.URL = "Form.aspx?Path=" + string.Format("{0}/{1}/{2}", esAppDefn.ESPath, esAppDefn.TM1Path, esAppDefn.Name).Trim(new char[] { '/' }).Replace("//", "/");
            }
        }

        /// <summary>
        /// Returns the longest leading run of segments that exist as nested folders under Forms,
        /// stopping at the first segment that is not a folder. Example: with Forms/Sales/Q1 on
        /// disk, 'Sales/Q1/report.xlsx' returns 'Sales/Q1' and 'Other/x' returns ''. Callers treat
        /// the rest of the path as lying outside the Forms tree.
        /// </summary>
        private static string ESPathGet(string path)
        {
            string webMethodPath = "";
            string dirPath2 = "";
            string physPath = Path.Combine(ESWebDataPath, "Forms");

            string[] parts = path.Split(new char[] { '/' });

            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];

                // Each segment is looked up inside the folder matched by the previous one, so the
                // folders must nest.
                dirPath2 = Path.Combine(physPath, part);

                if (!Directory.Exists(dirPath2))
                {   //Not a folder
                    break;
                }

                //Reassign folder internals so we can use them next time through the loop
                physPath = dirPath2;

                //Build up the resulting webMethodPath with the path parts that match actual folders on disk
                if (i > 0)
                {
                    webMethodPath += "/";
                }

                webMethodPath += part;
            }

            return webMethodPath;
        }

        /// <summary>
        /// With no ESPath, every entry of the type is returned; otherwise only entries whose ESPath
        /// equals esPath ignoring case, so entries with an empty ESPath are left out of a non-empty
        /// query.
        /// </summary>
        private static List<ESObjects.ESApplicationDefn> AppDefnsByESPathGet(string esPath, ESObjects.ESApplicationType appType, ESObjects.ESApplicationConfig appConfig)
        {
            if (string.IsNullOrEmpty(esPath))
            {
                return appConfig.ApplicationDefns.Where(x => x.ApplicationTypeEnum == appType).ToList<ESObjects.ESApplicationDefn>();
            }
            return appConfig.ApplicationDefns.Where(x => x.ApplicationTypeEnum == appType && !string.IsNullOrEmpty(x.ESPath) && x.ESPath.ToLower() == esPath.ToLower()).ToList<ESObjects.ESApplicationDefn>();
        }

        /// <summary>
        /// Resolves path into one ESApplicationDefn whose Children describe what lives there. It
        /// merges the Forms folders on disk, PublishedApp and ReferencePath entries from
        /// Applications.cfg, and TM1 folders. The result object is created here and returned on
        /// every path, so callers always get a node. TM1 problems are reported through error and
        /// the exception list, not thrown. followLinks fills referenced and TM1 folders' contents,
        /// and recurse lets that filling and the Forms scan go below one level.
        /// </summary>
        public static ESObjects.ESApplicationDefn PublishedApplicationsGet(string path, RenneNia.TM1Connection tm1Connection, TM1APINet.TM1APINetManager tm1ApiManager, string tm1WebUrl, ref string error, bool followLinks, bool recurse)
        {
            ESObjects.ESApplicationDefn result = new ESObjects.ESApplicationDefn();
            // Maps lowercase folder paths relative to Forms to their nodes, so configured entries
            // can later be hung under the folder whose path equals their ESPath; only the first
            // node per key is kept.
            Hashtable folderByPathLookup = new Hashtable();

            string path2 = "";
            string unknownPath = "";
            string dirPath = Path.Combine(ESWebDataPath, "Forms");

            // Creates the Forms root on first use so the scan below always has a folder to read.
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            string dirPath2 = dirPath;
            if (!string.IsNullOrEmpty(path))
            {
                dirPath2 = Path.Combine(dirPath, path);
            }

            DirectoryInfo tempDirInfo = new DirectoryInfo(dirPath2);

            if (tempDirInfo.Exists) //Folder match
            {
                result = new ESObjects.ESApplicationDefn();
                result.ApplicationTypeEnum = ESObjects.ESApplicationType.Folder;

                if (!string.IsNullOrEmpty(path))
                {
                    if (!folderByPathLookup.ContainsKey(path.ToLower()))
                    {
                        folderByPathLookup[path.ToLower()] = result;
                    }

                    // The last segment is the folder name and the rest its parent path, e.g.
                    // 'Sales/Q1' gives Name 'Q1' and ESPath 'Sales', while a one-segment path
                    // 'Sales' gives Name 'Sales' and an empty ESPath.
                    string[] pathArray = path.Split(new char[] { '/' });
                    result.Name = pathArray.Last();
                    result.ESPath = pathArray.Length == 1 ? path : path.Remove(path.LastIndexOf(result.Name));
                    result.ESPath = result.ESPath.Trim(new char[] { '/' });
                    if (pathArray.Length == 1 && result.ESPath.ToLower() == result.Name.ToLower())
                    {
                        result.ESPath = "";
                    }
                }
                // Fills Children from disk; isRoot is true only when the whole Forms tree is
                // listed, because then there is no relative path to cut from the folder's full
                // name.
                AddAppDefnRecurse(tempDirInfo, result.Children, null, folderByPathLookup, string.IsNullOrEmpty(path), followLinks, recurse);
            }
            else if (!string.IsNullOrEmpty(path))
            {
                // The path is not a Forms folder, so find how much of it is: that part becomes
                // ESPath and the rest, unknownPath, is resolved below against referenced folders
                // and TM1. With nothing on disk the whole path stays unknown.
                path2 = ESPathGet(path);

                if (!string.IsNullOrEmpty(path2)) //Folder/File match
                {
                    result.ApplicationTypeEnum = ESObjects.ESApplicationType.Folder;
                    unknownPath = path.Remove(0, path2.Length).Trim(new char[] { '/' });
                    result.ESPath = path2;
                }
                else //Published or TM1 application
                {
                    unknownPath = path;
                }
            }

            // Get reference paths

            ESObjects.ESApplicationConfig appConfig = AppConfig;

            // chkPath is the ESPath that configured entries must carry to belong to this node,
            // e.g. ESPath 'Sales' and Name 'Q1' give 'Sales/Q1'; for the Forms root it stays
            // empty, which makes AppDefnsByESPathGet return every entry of a type.
            string chkPath = "";
            if (!string.IsNullOrEmpty(result.ESPath))
            {
                chkPath += result.ESPath;
            }
            if (!string.IsNullOrEmpty(result.Name))
            {
                chkPath += "/" + result.Name;
            }

            // Published applications are added directly when the node has an ESPath; otherwise
            // each is attached to the scanned folder named by its ESPath, and left out if no such
            // folder was found.
            foreach (ESObjects.ESApplicationDefn appDefn in AppDefnsByESPathGet(chkPath, ESObjects.ESApplicationType.PublishedApp, appConfig))
            {
                if (!string.IsNullOrEmpty(result.ESPath))
                {
                    if (PathsEqual(appDefn.ESPath, chkPath))
                    {
                        result.Children.Add(appDefn);
                    }
                }
                else
                {
                    if (folderByPathLookup.ContainsKey(appDefn.ESPath.ToLower()))
                    {
                        ((ESObjects.ESApplicationDefn)folderByPathLookup[appDefn.ESPath.ToLower()]).Children.Add(appDefn);
                    }
                }
            }

            List<ESObjects.ESApplicationDefn> websheetRefDefns = AppDefnsByESPathGet(chkPath, ESObjects.ESApplicationType.ReferencePath, appConfig);

            if (websheetRefDefns.Count > 0)
            {
                string strWordDoc = "";

                string chkName = "";
                if (!string.IsNullOrEmpty(unknownPath))
                {
                    // unknownPath splits into the reference name and the path inside it:
                    // 'Specs/sub/a.xlsx' gives chkName 'Specs' and strWordDoc 'sub/a.xlsx'.
                    chkName = unknownPath.Split(new char[] { '/' })[0];
                    strWordDoc = unknownPath.Remove(0, chkName.Length);
                    strWordDoc = strWordDoc.Trim(new char[] { '/' });
                }

                foreach (ESObjects.ESApplicationDefn appDefn in websheetRefDefns)
                {
                    // Only references whose target folder exists are considered; the others are
                    // skipped without an error.
                    if (!string.IsNullOrEmpty(appDefn.Reference))
                    {
                        DirectoryInfo tempDirInfo2 = new DirectoryInfo(appDefn.Reference);
                        if (tempDirInfo2.Exists)
                        {
                            // A request naming a reference turns the result into that reference,
                            // or into a folder or file inside it, and returns. Without a name,
                            // every reference at this level is listed as a child.
                            if (!string.IsNullOrEmpty(chkName))
                            {
                                if (appDefn.Name.ToLower() != chkName.ToLower())
                                {
                                    continue;
                                }

                                if (!string.IsNullOrEmpty(strWordDoc)) //Account for request to influence result path if only part of their requested path was a valid websheet reference
                                {
                                    if (!string.IsNullOrEmpty(result.ESPath))
                                    {
                                        result.ESPath += "/";
                                    }

                                    result.ESPath += chkName;
                                }

                                // dir2 is the requested item on disk, e.g. Reference 'D:\Specs'
                                // plus 'sub'. If it is neither a folder nor a file, the loop moves
                                // on and the method continues with the TM1 step.
                                string dir2 = appDefn.Reference;
                                if (!string.IsNullOrEmpty(strWordDoc))
                                {
                                    dir2 = Path.Combine(dir2, strWordDoc);
                                }

                                if (Directory.Exists(dir2))
                                {
                                    tempDirInfo2 = new DirectoryInfo(dir2);

                                    if (!string.IsNullOrEmpty(strWordDoc))
                                    {
                                        result.Name = tempDirInfo2.Name;
                                        result.ESPath += "/" + strWordDoc; //Pretending strWordDoc is a real folder here, to get the right name, and cut it off
                                        // Trace for 'Docs/Specs/sub' with Forms/Docs on disk:
                                        // ESPath 'Docs' grew to 'Docs/Specs' above, becomes
                                        // 'Docs/Specs/sub' here, and cutting at the last '/sub'
                                        // leaves 'Docs/Specs' with Name 'sub'.
                                        int foldLocation = result.ESPath.ToLower().LastIndexOf("/" + tempDirInfo2.Name.ToLower());
                                        if (foldLocation != -1)
                                        {
                                            result.ESPath = result.ESPath.Substring(0, foldLocation);
                                        }
                                    }
                                    else
                                    {
                                        result.Name = appDefn.Name;
                                    }
                                    result.Name = string.IsNullOrEmpty(strWordDoc) ? appDefn.Name : tempDirInfo2.Name;
                                    result.ApplicationTypeEnum = ESObjects.ESApplicationType.ReferencePath;
                                    // Reference joins the configured folder and the inner path
                                    // with a backslash and trims edge slashes of both kinds, so an
                                    // empty inner path leaves just the configured folder, e.g.
                                    // 'D:\Specs\' becomes 'D:\Specs'.
                                    result.Reference = string.Format("{0}\\{1}", appDefn.Reference, strWordDoc).Trim(new char[] { '/' }).Trim(new char[] { '\\' });
                                    if (followLinks)
                                    {
                                        // Lists the folder's files and subfolders as ReferenceFile
                                        // and ReferenceFolder children; returning here skips the
                                        // TM1 step.
                                        AddWebFolderRecurse(tempDirInfo2, result, recurse);
                                    }
                                    return result;
                                }
                                else if (File.Exists(dir2))
                                {
                                    // For 'Docs/Specs/sub/a.xlsx' this yields Name 'a.xlsx', URL
                                    // 'Form.aspx?Path=Docs/Specs/sub/a.xlsx', and ESPath
                                    // 'Docs/Specs/sub', which is the inner path with the file name
                                    // removed and slashes trimmed.
                                    FileInfo tempFileInfo = new FileInfo(dir2);

                                    result.Name = tempFileInfo.Name;
                                    result.ID = tempFileInfo.Name;
                                    result.Reference = string.Format("{0}\\{1}", appDefn.Reference, strWordDoc).Trim(new char[] { '/' }).Trim(new char[] { '\\' });
                                    result.ApplicationTypeEnum = ESObjects.ESApplicationType.ReferenceFile;
                                    result.URL = string.Format("{0}={1}/{2}", "Form.aspx?Path", result.ESPath, strWordDoc).Trim(new char[] { '/' });
                                    result.ESPath = string.Format("{0}/{1}", result.ESPath, strWordDoc.Replace(tempFileInfo.Name, "")).Trim(new char[] { '/' });
                                    return result;
                                }
                            }
                            else
                            {
                                if (followLinks)
                                {
                                    // Here the configured entry itself receives the folder listing
                                    // and is then placed as a child: at the top when it has no
                                    // ESPath, otherwise under its scanned folder.
                                    AddWebFolderRecurse(tempDirInfo2, appDefn, recurse);
                                }

                                if (string.IsNullOrEmpty(appDefn.ESPath))
                                {
                                    result.Children.Add(appDefn);
                                }
                                else
                                {
                                    if (folderByPathLookup.ContainsKey(appDefn.ESPath.ToLower()))
                                    {
                                        ((ESObjects.ESApplicationDefn)folderByPathLookup[appDefn.ESPath.ToLower()]).Children.Add(appDefn);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // TM1Path entries at this level link TM1 folders into the tree; they need a TM1
            // connection, and without one the method stops with error set.
            List<ESObjects.ESApplicationDefn> tm1AppDefns = AppDefnsByESPathGet(chkPath, ESObjects.ESApplicationType.TM1Path, appConfig);

            if (tm1AppDefns.Count > 0)
            {
                if ((object)tm1Connection == null)
                {
                    string strErrMsg = "Unable to import TM1 application references. ERROR: No TM1 connnection information has been specified.";
                    _exceptionList.Add(new Exception(strErrMsg));
                    error = strErrMsg;
                    return result;
                }

                try
                {
                    List<string> TM1ObjectsNotFound = new List<string>();

                    // Servers older than 10.2 are read through the TM1 Web navigation tree over
                    // HTTP and need tm1WebUrl; newer ones go through the API manager. Example:
                    // version 10.1 takes the HTTP branch, while 10.2 and 11.0 take the API branch.
                    if (tm1Connection.VersionMajor < 10 || (tm1Connection.VersionMajor == 10 && tm1Connection.VersionMinor < 2))
                    {
                        if (string.IsNullOrEmpty(tm1WebUrl))
                        {
                            // TM1 Web URL not known
                            string strErrMsg = "Unable to import TM1 application references. ERROR: TM1 Web URL is unknown.";
                            _exceptionList.Add(new Exception(strErrMsg));
                            error = strErrMsg;
                            return result;
                        }

                        // Get all TM1 objects
                        XDocument TM1NavigationTree = GetNavigationTree(tm1Connection, tm1WebUrl);
                        // The whole navigation tree is fetched once. Every entry is then found
                        // inside its Application element by its TM1 folder path.
                        if (TM1NavigationTree.Document != null)
                        {
                            XElement navRoot = TM1NavigationTree.Element("NavigationTree").Element("Application");
                            if (navRoot != null)
                            {
                                foreach (ESObjects.ESApplicationDefn appDefn in tm1AppDefns)
                                {
                                    string fullAppPath = FormatFolderPath(appDefn);
                                    // Names of entries that cannot be found are gathered and
                                    // turned into one error after the loop, rather than stopping
                                    // at the first.
                                    XElement appElem = FindElementByPathRecurse(navRoot, fullAppPath);

                                    if (appElem == null)
                                    {
                                        TM1ObjectsNotFound.Add(appDefn.Name);
                                        continue;
                                    }
                                    if (followLinks)
                                    {
                                        TM1AppRecurse(appElem, appDefn, recurse);
                                    }
                                    if (string.IsNullOrEmpty(appDefn.ESPath))
                                    {
                                        result.Children.Add(appDefn);
                                    }
                                    else
                                    {
                                        // Entries with an ESPath go under their scanned folder, or
                                        // directly under the result when the request path itself
                                        // equals their ESPath.
                                        if (folderByPathLookup.ContainsKey(appDefn.ESPath.ToLower()))
                                        {
                                            ((ESObjects.ESApplicationDefn)folderByPathLookup[appDefn.ESPath.ToLower()]).Children.Add(appDefn);
                                        }
                                        else if (!string.IsNullOrEmpty(path))
                                        {
                                            if (PathsEqual(appDefn.ESPath, path))
                                            {
                                                result.Children.Add(appDefn);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // This exception is caught by the handler at the end of the TM1 step and
                        // reported through error; it does not reach the caller.
                        if ((object)tm1ApiManager == null || !tm1ApiManager.IsConnected())
                        {
                            throw new Exception("Unable to get the list of applications. No connection to TM1 exists.");
                        }

                        // Get all TM1 objects
                        List<ESObjects.ESApplication> serverApps = tm1ApiManager.TM1ServerApplications();

                        // With nothing left over from the request, every TM1Path entry is looked
                        // up and linked the same way as in the HTTP branch.
                        if (string.IsNullOrEmpty(unknownPath))
                        {
                            foreach (ESObjects.ESApplicationDefn appDefn in tm1AppDefns)
                            {
                                string fullAppPath = FormatFolderPath(appDefn);
                                ESObjects.ESApplication cubeViewDefn = FindAppByPathRecurse(serverApps, fullAppPath);

                                if (cubeViewDefn == null)
                                {
                                    TM1ObjectsNotFound.Add(appDefn.Name);
                                    continue;
                                }
                                if (followLinks)
                                {
                                    TM1AppRecurse(cubeViewDefn, appDefn, recurse);
                                }
                                if (string.IsNullOrEmpty(appDefn.ESPath))
                                {
                                    result.Children.Add(appDefn);
                                }
                                else
                                {
                                    if (folderByPathLookup.ContainsKey(appDefn.ESPath.ToLower()))
                                    {
                                        ((ESObjects.ESApplicationDefn)folderByPathLookup[appDefn.ESPath.ToLower()]).Children.Add(appDefn);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A leftover path is taken as a TM1 path when it starts with some
                            // entry's TM1Path or Name, e.g. 'Apps/Budget/View1' when an entry has
                            // TM1Path 'Apps'. The item is then looked up from the server's top
                            // level and copied into the result itself.
                            if (tm1AppDefns.Exists(x => (!string.IsNullOrEmpty(x.TM1Path) && unknownPath.ToLower().StartsWith(x.TM1Path.ToLower())) || (!string.IsNullOrEmpty(x.Name) && unknownPath.ToLower().StartsWith(x.Name.ToLower()))))
                            {
                                ESObjects.ESApplication cubeViewDefn = FindAppByPathRecurse(serverApps, unknownPath);
                                if (cubeViewDefn != null)
                                {
                                    ESAppDefnFill(cubeViewDefn, ref result, null);
                                    if ((result.ApplicationTypeEnum == ESObjects.ESApplicationType.TM1Folder || result.ApplicationTypeEnum == ESObjects.ESApplicationType.TM1Path) && followLinks)
                                    {
                                        TM1AppRecurse(cubeViewDefn, result, recurse);
                                    }
                                    // The result is marked TM1Path whatever type the copy gave it,
                                    // after any folder children were added.
                                    result.ApplicationTypeEnum = ESObjects.ESApplicationType.TM1Path;
                                }
                            }
                        }
                    }

                    if (TM1ObjectsNotFound.Count > 0)
                    {
                        error = GetPathNotFoundError(TM1ObjectsNotFound);
                    }
                }
                catch (Exception e)
                {
                    // Any failure in the TM1 step lands here, including the missing-connection
                    // exception above; the partly built result is still returned.
                    string strError = "Error occurred while getting application navigation tree. " + e.Message;
                    _exceptionList.Add(new Exception(strError));
                    error = strError;
                }
            }
            return result;
        }

        /// <summary>
        /// Joins the names with ', ' inside a fixed sentence, e.g. ['Plans', 'Old'] gives
        /// '...folder(s): Plans, Old. Specified folder path(s) not found in TM1.'
        /// </summary>
        private static string GetPathNotFoundError(List<string> folderNames)
        {
            int count = 0;
            string output = "Unable to import TM1 objects for the following application folder(s): ";
            foreach (string folderName in folderNames)
            {
                if (count > 0)
                {
                    output += ", ";
                }
                output += folderName;
                ++count;
            }
            output += ". Specified folder path(s) not found in TM1.";
            return output;
        }

        /// <summary>
        /// Walks a slash path down the navigation tree one segment per call and returns the element
        /// at the end, or null when a segment cannot be matched. An empty path returns the current
        /// element, which ends the recursion. For each segment, a child whose Name text equals it
        /// is preferred, then one whose Name contains it, then one whose Description equals it.
        /// </summary>
        private static XElement FindElementByPathRecurse(XElement xElem, string path)
        {
            if (xElem == null || string.IsNullOrEmpty(path))
            {
                return xElem;
            }

            string node = "";
            int index = path.IndexOf('/');

            // Splits off the first segment, e.g. 'Finance/Budget' gives node 'Finance' with
            // 'Budget' left for the next call.
            if (index != -1)
            {
                node = path.Substring(0, index);
                path = path.Substring(index + 1);
            }
            else
            {
                node = path;
                path = "";
            }

            XElement childElem = xElem.XPathSelectElement("*/Name[text()='" + node + "']");
            if (childElem == null)
            {
                childElem = xElem.XPathSelectElement("*/Name[contains(text(), '" + node + "')]");
            }
            if (childElem == null)
            {
                childElem = xElem.XPathSelectElement("*/Description[text()='" + node + "']");
            }

            if (childElem != null)
            {
                // The match is the child's Name or Description element, so its parent is the child
                // node itself, where the next segment is searched.
                return FindElementByPathRecurse(childElem.Parent, path);
            }

            return null;
        }

        /// <summary>
        /// Does the same walk over the server's application list: each segment picks the first item
        /// whose Name matches ignoring case, and the last segment's match, or null, is returned.
        /// Backslashes count as separators, so 'Apps\Budget' and 'Apps/Budget' resolve alike, and a
        /// missing middle segment returns null.
        /// </summary>
        private static ESObjects.ESApplication FindAppByPathRecurse(List<ESObjects.ESApplication> esApps, string path)
        {
            if (esApps == null)
            {
                return null;
            }

            path = path.Replace("\\", "/");

            string node = "";
            int index = path.IndexOf('/');

            if (index != -1)
            {
                node = path.Substring(0, index);
                path = path.Substring(index + 1);
            }
            else
            {
                node = path;
                path = "";
            }

            ESObjects.ESApplication childApp = esApps.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToLower() == node.ToLower());
            if (string.IsNullOrEmpty(path))
            {
                return childApp;
            }
            if (childApp != null)
            {
                return FindAppByPathRecurse(childApp.Children, path);
            }

            return null;
        }

        /// <summary>
        /// Scans one Forms folder into definitions, listing files before folders. Files become Book
        /// entries with a Form.aspx link; subfolders become Folder entries and are also registered
        /// in folderByPathLookup. Items go under parentDefn when one is given, otherwise into
        /// appDefns, so only the first level lands in the caller's list.
        /// </summary>
        private static void AddAppDefnRecurse(DirectoryInfo dirInfo, List<ESObjects.ESApplicationDefn> appDefns, ESObjects.ESApplicationDefn parentDefn, Hashtable folderByPathLookup, bool isRoot, bool followLinks, bool recurse)
        {
            string envPath = "";
            // The Forms root has no separator after 'Forms' in its full name, so the marker search
            // would not match there; for the root the relative path is left empty.
            if (!isRoot)
            {
                envPath = dirInfo.FullName.Substring(dirInfo.FullName.IndexOf(_dirSubstring) + _dirSubstring.Length);
            }

            foreach (FileInfo fileInfo in dirInfo.GetFiles())
            {
                ESObjects.ESApplicationDefn appDef = new ESObjects.ESApplicationDefn();
                appDef.Name = fileInfo.Name;
                appDef.ID = fileInfo.Name;
                appDef.ESPath = envPath;
                appDef.ApplicationTypeEnum = ESObjects.ESApplicationType.Book;
                // Example: a file 'a.xlsx' in folder 'Sales' gets URL
                // 'Form.aspx?Path=Sales/a.xlsx', and one at the root gets 'Form.aspx?Path=a.xlsx'.
                appDef.URL = "Form.aspx?Path=" + (!string.IsNullOrEmpty(envPath) ? envPath + "/" + fileInfo.Name : fileInfo.Name);

                if (parentDefn != null)
                {
                    parentDefn.Children.Add(appDef);
                }
                else
                {
                    appDefns.Add(appDef);
                }
            }
            foreach (DirectoryInfo dirInfoFile in dirInfo.GetDirectories())
            {
                ESObjects.ESApplicationDefn appDef = new ESObjects.ESApplicationDefn();
                appDef.Name = dirInfoFile.Name;
                appDef.ID = dirInfoFile.Name;
                appDef.ApplicationTypeEnum = ESObjects.ESApplicationType.Folder;
                appDef.ESPath = envPath;

                // Keys are lowercased so lookups by ESPath ignore case. A key joins envPath, which
                // keeps the platform separator, and the folder name with '/'.
                string folderPath = !string.IsNullOrEmpty(envPath) ? envPath + "/" + appDef.Name : appDef.Name;
                if (!folderByPathLookup.ContainsKey(folderPath.ToLower()))
                {
                    folderByPathLookup[folderPath.ToLower()] = appDef;
                }

                if (parentDefn != null)
                {
                    parentDefn.Children.Add(appDef);
                }
                else
                {
                    appDefns.Add(appDef);
                }
                // Without recurse only the immediate subfolders are listed, not their contents.
                if (recurse)
                {
                    AddAppDefnRecurse(dirInfoFile, appDefns, appDef, folderByPathLookup, false, followLinks, recurse);
                }
            }
        }

        /// <summary>
        /// Lists a referenced folder under parentDefn. Files become ReferenceFile entries with a
        /// Form.aspx link and subfolders become ReferenceFolder entries without one; all get the
        /// parent's ESPath plus its Name as their ESPath. Example: parent ESPath 'Docs', Name
        /// 'Specs' and file 'a.xlsx' give ESPath 'Docs/Specs' and URL
        /// 'Form.aspx?Path=Docs/Specs/a.xlsx'. Subfolders are filled only when recurse is set.
        /// </summary>
        private static void AddWebFolderRecurse(DirectoryInfo dirInfo, ESObjects.ESApplicationDefn parentDefn, bool recurse)
        {
            string envPath = "";
            if (!string.IsNullOrEmpty(parentDefn.ESPath))
            {
                envPath = parentDefn.ESPath + "/";
            }
            envPath += parentDefn.Name;

            if (parentDefn.Children == null)
            {
                parentDefn.Children = new List<ESObjects.ESApplicationDefn>();
            }

            foreach (FileInfo fileInfo in dirInfo.GetFiles())
            {
                ESObjects.ESApplicationDefn appDef = new ESObjects.ESApplicationDefn();
                appDef.Name = fileInfo.Name;
                appDef.ID = fileInfo.Name;
                appDef.ESPath = envPath;
                appDef.ApplicationTypeEnum = ESObjects.ESApplicationType.ReferenceFile;
                appDef.URL = "Form.aspx?Path=" + envPath + "/" + fileInfo.Name;

                parentDefn.Children.Add(appDef);
            }
            foreach (DirectoryInfo dirInfoFile in dirInfo.GetDirectories())
            {
                ESObjects.ESApplicationDefn appDef = new ESObjects.ESApplicationDefn();
                appDef.Name = dirInfoFile.Name;
                appDef.ID = dirInfoFile.Name;
                appDef.ApplicationTypeEnum = ESObjects.ESApplicationType.ReferenceFolder;
                appDef.ESPath = envPath;
                parentDefn.Children.Add(appDef);

                if (recurse)
                {
                    AddWebFolderRecurse(dirInfoFile, appDef, recurse);
                }
            }
        }

        /// <summary>
        /// Stores appDefn in Applications.cfg, replacing any entry with the same name (ignoring
        /// case), the same ESPath (exact) and the same type. It then fills the entry's children
        /// from TM1 or from the referenced folder for the caller. A blank name throws before
        /// anything is written. Once the file is saved, later problems only set error or throw with
        /// a message saying the save itself succeeded.
        /// </summary>
        public static ESObjects.ESApplicationDefn ESAppSave(ESObjects.ESApplicationDefn appDefn, RenneNia.TM1Connection tm1Connection, TM1APINet.TM1APINetManager tm1ApiManager, string tm1WebUrl, bool returnChildObjects, ref string error)
        {
            if (string.IsNullOrEmpty(appDefn.Name))
            {
                throw new Exception("Unable to save application. Name cannot be blank.");
            }

            string prefixMsg = "Application definition has been saved, however the TM1 application references will not be displayed. ";

            lock (_ES_APPLICATION_MUTEX)
            {
                ESObjects.ESApplicationConfig appConfig = AppConfig;

                appConfig.ApplicationDefns.RemoveAll(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToLower() == appDefn.Name.ToLower() && x.ESPath == appDefn.ESPath && x.ApplicationTypeEnum == appDefn.ApplicationTypeEnum);
                appConfig.ApplicationDefns.Add(appDefn);
                appConfig.Save(Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "Applications.cfg"));
            }

            // Resolve out the TM1 items for the folder
            if (appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.TM1Path)
            {
                // tm1WebUrl is required here for both server versions, although only the HTTP
                // branch reads it.
                if (string.IsNullOrEmpty(tm1WebUrl))
                {
                    // Cannot get TM1 child elements
                    error = prefixMsg + "TM1 Web URL is unknown.";
                    return appDefn;
                }

                if ((object)tm1Connection == null)
                {
                    error = prefixMsg + "No TM1 connnection information has been specified.";
                    return appDefn;
                }

                List<string> TM1ObjectsNotFound = new List<string>();
                // e.g. TM1Path 'Apps' and Name 'Budget' give 'Apps/Budget'; an empty TM1Path gives
                // just 'Budget' after trimming.
                string fullAppPath = string.Format("{0}/{1}", appDefn.TM1Path, appDefn.Name).Trim(new char[] { '/' });

                // See what version of TM1 we are using; If it is below 10.2 use the HTTP API, if higher use the CL
                if (tm1Connection.VersionMajor < 10 || (tm1Connection.VersionMajor == 10 && tm1Connection.VersionMinor < 2))
                {
                    XElement navRoot = GetNavTreeRoot(tm1Connection, tm1WebUrl);
                    if (navRoot != null)
                    {
                        XElement appElem = FindElementByPathRecurse(navRoot, fullAppPath);
                        if (appElem == null)
                        {
                            // Cannot find child elements
                            TM1ObjectsNotFound.Add(appDefn.Name);
                            error = GetPathNotFoundError(TM1ObjectsNotFound);
                        }
                        else
                        {
                            // returnChildObjects decides whether folders below the first level are
                            // filled as well.
                            TM1AppRecurse(appElem, appDefn, returnChildObjects);
                        }
                    }
                }
                else
                {
                    if ((object)tm1ApiManager == null || !tm1ApiManager.IsConnected())
                    {
                        throw new Exception(prefixMsg + "No TM1 connnection information has been specified.");
                    }

                    ESObjects.ESApplication appElem = FindAppByPathRecurse(tm1ApiManager.TM1ServerApplications(), fullAppPath);
                    if (appElem == null)
                    {
                        // Cannot find child elements
                        TM1ObjectsNotFound.Add(appDefn.Name);
                        error = GetPathNotFoundError(TM1ObjectsNotFound);
                    }
                    else
                    {
                        TM1AppRecurse(appElem, appDefn, returnChildObjects);
                    }
                }
            }
            else if (appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.ReferencePath)
            {
                if (!string.IsNullOrEmpty(appDefn.Reference) && Directory.Exists(appDefn.Reference))
                {
                    // Only one level of the referenced folder is listed.
                    AddWebFolderRecurse(new DirectoryInfo(appDefn.Reference), appDefn, false);
                }
                else
                {
                    // A missing or unreadable reference throws here even though the entry is
                    // already saved.
                    throw new Exception(prefixMsg + "Path [" + appDefn.Reference + "] does not exist or there are no permissions to access it.");
                }
            }

            return appDefn;
        }

        /// <summary>
        /// Looks the path up with no TM1 Web URL, no link following and no recursion, which is
        /// enough to learn the item's type, name and ESPath, and then renames it.
        /// </summary>
        public static void ESAppRename(string path, string name, bool renameSource, TM1APINet.TM1APINetManager tm1ApiManager, RenneNia.TM1Connection tm1Connection)
        {
            string strError = "";
            ESObjects.ESApplicationDefn appDef = PublishedApplicationsGet(path, tm1Connection, tm1ApiManager, "", ref strError, false, false);
            if (appDef != null)
            {
                ESAppRename(appDef, name, renameSource);
            }
        }

        /// <summary>
        /// Renames by type. Forms folders and files are moved on disk inside the Forms tree without
        /// touching the config. ReferencePath entries are renamed in the config and may move their
        /// source folder, and ReferenceFile items may be renamed on disk. Any other type throws.
        /// </summary>
        private static void ESAppRename(ESObjects.ESApplicationDefn appDefn, string name, bool renameSource)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new Exception("Unable to rename application. Name cannot be blank.");
            }

            if (appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.Folder || appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.Book || appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.Reference)
            {
                string strPath = "";
                string webDataPath = Path.Combine(ESWebDataPath, "Forms");
                if (!string.IsNullOrEmpty(appDefn.ESPath))
                {
                    webDataPath = Path.Combine(webDataPath, appDefn.ESPath);
                }
                if (!string.IsNullOrEmpty(appDefn.Name))
                {
                    strPath = Path.Combine(webDataPath, appDefn.Name);
                }

                // The new name is checked after combining it with the item's folder, so a name
                // such as '..\..\x' that resolves outside Forms is refused.
                if (!IsPathUnderFolder(Path.Combine(ESWebDataPath, "Forms"), Path.Combine(webDataPath, name)))
                {
                    throw new Exception("Unable to rename application [" + appDefn.Name + "]. Path is outside the forms directory.");
                }

                // Something without an extension that exists as a folder is moved as a folder.
                // Anything else is moved as a file when it exists, and nothing happens when
                // neither exists.
                if (!Path.HasExtension(strPath) && Directory.Exists(strPath))
                {
                    Directory.Move(strPath, Path.Combine(webDataPath, name));
                }
                else if (File.Exists(strPath))
                {
                    File.Move(strPath, Path.Combine(webDataPath, name));
                }
            }
            else
            {
                lock (_ES_APPLICATION_MUTEX)
                {
                    ESObjects.ESApplicationConfig cfg = AppConfig;
                    if (appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.ReferencePath || appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.ReferenceFolder)
                    {
                        ESObjects.ESApplicationDefn webDefn = null;
                        // The config lookup runs for ReferencePath only; for a ReferenceFolder
                        // only the source folder can be renamed.
                        if (appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.ReferencePath)
                        {
                            webDefn = cfg.ApplicationDefns.FirstOrDefault(x => x.ApplicationTypeEnum == appDefn.ApplicationTypeEnum && x.Name.ToLower() == appDefn.Name.ToLower() && x.ESPath == appDefn.ESPath);
                            if (webDefn != null)
                            {
                                webDefn.Name = name;
                            }
                        }

                        if (renameSource && !string.IsNullOrEmpty(appDefn.Reference) && Directory.Exists(appDefn.Reference))
                        {
                            // The new folder is a sibling of the old one, e.g. 'D:\Refs\Specs'
                            // renamed to 'Spec2' becomes 'D:\Refs\Spec2', and the entry's
                            // Reference follows it.
                            string dirToRename = Path.Combine(Path.GetDirectoryName(appDefn.Reference), name);
                            Directory.Move(appDefn.Reference, dirToRename);

                            if (webDefn != null)
                            {
                                webDefn.Reference = dirToRename;
                            }
                        }

                        // The config is written only when an entry was found and changed.
                        if (webDefn != null)
                        {
                            cfg.Save(Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "Applications.cfg"));
                        }
                    }
                    else if (appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.ReferenceFile)
                    {
                        if (renameSource && !string.IsNullOrEmpty(appDefn.Reference) && File.Exists(appDefn.Reference))
                        {
                            string appToRename = Path.Combine(Path.GetDirectoryName(appDefn.Reference), name);
                            File.Move(appDefn.Reference, appToRename);
                        }
                    }
                    else
                    {
                        throw new Exception("Application of the specified type cannot be renamed.");
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the path as ESAppRename does and hands the node to ESAppDelete. delete decides
        /// whether referenced folders, files and TM1 folders are removed along with the definition.
        /// </summary>
        public static void ESAppRemove(string path, bool delete, TM1APINet.TM1APINetManager tm1ApiManager, RenneNia.TM1Connection tm1Connection)
        {
            string strError = "";
            ESObjects.ESApplicationDefn appDef = PublishedApplicationsGet(path, tm1Connection, tm1ApiManager, "", ref strError, false, false);
            if (appDef != null)
            {
                ESAppDelete(appDef, delete, tm1ApiManager);
            }
        }

        /// <summary>
        /// First drops matching entries from Applications.cfg, swallowing any failure there, then
        /// removes the item itself according to its type. Forms items are always deleted from disk;
        /// referenced folders, referenced files and TM1 folders are removed only when delete is
        /// true.
        /// </summary>
        public static void ESAppDelete(ESObjects.ESApplicationDefn appDefn, bool delete, TM1APINet.TM1APINetManager tm1ApiManager)
        {
            lock (_ES_APPLICATION_MUTEX)
            {
                // Remove ES Application definition
                ESObjects.ESApplicationConfig cfg = AppConfig;
                if (appDefn.ApplicationTypeEnum != ESObjects.ESApplicationType.Reference)
                {
                    try
                    {
                        // A null ESPath is turned into an empty one so the exact comparison below
                        // matches entries stored with an empty ESPath.
                        if (appDefn.ESPath == null)
                        {
                            appDefn.ESPath = "";
                        }
                        // Entries match on name ignoring case, on type, and on ESPath either
                        // exactly or ignoring case and separator style, e.g. 'Sales\Q1' matches
                        // 'sales/q1'.
                        cfg.ApplicationDefns.RemoveAll(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToLower() == appDefn.Name.ToLower() && ((x.ESPath == appDefn.ESPath) || (!string.IsNullOrEmpty(x.ESPath) && !string.IsNullOrEmpty(appDefn.ESPath) && x.ESPath.ToLower().Replace("\\", "/") == appDefn.ESPath.ToLower().Replace("\\", "/"))) && x.ApplicationTypeEnum == appDefn.ApplicationTypeEnum);
                        cfg.Save(Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "Applications.cfg"));
                    }
                    catch { }
                }
            }

            if (appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.Folder || appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.Book || appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.Reference)
            {
                // Remove a folder or file from the file system
                string strFilePath2 = Path.Combine(ESWebDataPath, "Forms");
                if (!string.IsNullOrEmpty(appDefn.ESPath))
                {
                    strFilePath2 = Path.Combine(strFilePath2, appDefn.ESPath);
                }
                if (!string.IsNullOrEmpty(appDefn.Name))
                {
                    strFilePath2 = Path.Combine(strFilePath2, appDefn.Name);
                }

                // The combined ESPath and name must stay inside Forms, so an entry whose path
                // climbs out with '..' is refused before anything is deleted.
                if (!IsPathUnderFolder(Path.Combine(ESWebDataPath, "Forms"), strFilePath2))
                {
                    throw new Exception("Unable to delete application [" + appDefn.Name + "]. Path is outside the forms directory.");
                }

                if (!Path.HasExtension(strFilePath2) && Directory.Exists(strFilePath2))
                {
                    // Removes the folder together with all its contents.
                    Directory.Delete(strFilePath2, true);
                }
                else if (File.Exists(strFilePath2))
                {
                    File.Delete(strFilePath2);
                }
            }
            else if (appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.ReferencePath || appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.ReferenceFolder)
            {
                // Delete the actual referenced directory
                if (delete && !string.IsNullOrEmpty(appDefn.Reference) && Directory.Exists(appDefn.Reference))
                {
                    Directory.Delete(appDefn.Reference, true);
                }
            }
            else if (appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.TM1Path)
            {
                if ((object)tm1ApiManager != null && delete)
                {
                    string fullAppPath = "";
                    if (!string.IsNullOrEmpty(appDefn.TM1Path))
                    {
                        // Builds the TM1 folder path, e.g. TM1Path 'Apps/' and Name 'Budget' give
                        // 'Apps/Budget'.
                        fullAppPath += appDefn.TM1Path.TrimEnd(new char[] { '/' }) + "/";
                    }
                    fullAppPath += appDefn.Name;

                    tm1ApiManager.TM1FolderDelete(fullAppPath);
                }
            }
            else if (appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.ReferenceFile)
            {
                // Delete the actual referenced file
                if (delete && File.Exists(appDefn.Reference))
                {
                    File.Delete(appDefn.Reference);
                }
            }
        }

        /// <summary>
        /// Creates a folder under Forms, including any missing parent folders, and refuses names
        /// that resolve outside it. A folder that already exists is left as it is.
        /// </summary>
        public static void ESAppFolderCreate(string folderName)
        {
            if (string.IsNullOrEmpty(ESWebDataPath))
            {
                throw new Exception("Unable to create directory [" + folderName + "]. Path to ES web data directory is unknown.");
            }

            string formsDir = Path.Combine(ESWebDataPath, "Forms");
            string newDir = Path.Combine(formsDir, folderName);
            if (!IsPathUnderFolder(formsDir, newDir))
            {
                throw new Exception("Unable to create directory [" + folderName + "]. Path is outside the forms directory.");
            }

            Directory.CreateDirectory(newDir);
        }

        /// <summary>
        /// Builds a TM1 Web login-handler URL ending in 'redirect=', so callers append the target
        /// page directly. User name and password are added only when AuthType is not 'integrated'
        /// (ignoring case). With integrated sign-in the query starts straight after '?' with
        /// '&amp;AdminHost='.
        /// </summary>
        public static string TM1WebLoginHandlerUrlGet(RenneNia.TM1Connection tm1Connection, string tm1WebUrl)
        {
            System.Text.StringBuilder strUrl = new System.Text.StringBuilder();
            strUrl.Append(tm1WebUrl + "/TM1WebLoginHandler.aspx?");
            if (tm1Connection.AuthType.ToLower() != "integrated")
            {
                strUrl.Append("Username=");
                strUrl.Append(tm1Connection.UserName);
                strUrl.Append("&Password=");
                strUrl.Append(tm1Connection.Password);
            }
            strUrl.Append("&AdminHost=");
            strUrl.Append(tm1Connection.AdminHost);
            strUrl.Append("&TM1Server=");
            strUrl.Append(tm1Connection.TM1Server);

            strUrl.Append("&redirect=");

            return strUrl.ToString();
        }

        /// <summary>
        /// Fetches the navigation tree XML by signing in through the login handler, which redirects
        /// to TM1WebMain. The '&amp;' signs of the target are written as %26 so they stay part of
        /// the redirect value instead of becoming login-handler parameters.
        /// </summary>
        private static XDocument GetNavigationTree(RenneNia.TM1Connection tm1Connection, string tm1WebUrl)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream receiveStream = null;

            request = (HttpWebRequest)HttpWebRequest.Create(TM1WebLoginHandlerUrlGet(tm1Connection, tm1WebUrl) + tm1WebUrl + "/TM1WebMain.aspx?action=OpenObject%26type=NavigationTree%26ContentType=xml");
            request.KeepAlive = false;
            request.Timeout = 20000; //20 seconds - Needs to be set high on integrated security because of auto user creation (one time cost)

            // The cookie container lets the session cookie set by the login handler travel with
            // the redirect to the tree page.
            CookieContainer cookies = new CookieContainer();
            request.CookieContainer = cookies;

            if (tm1Connection.AuthType.ToLower() == "integrated")
            {
                // Integrated sign-in sends the default credentials of the current security context
                // instead of a user name and password.
                request.UseDefaultCredentials = true;
            }

            response = (HttpWebResponse)request.GetResponse();
            receiveStream = response.GetResponseStream();

            // XDocument.Load reads the whole stream, so the request and response can be closed
            // once it returns.
            XDocument doc = XDocument.Load(receiveStream);
            request.Abort();

            if (response != null)
            {
                response.Close();
            }
            if (receiveStream != null)
            {
                receiveStream.Close();
                receiveStream.Dispose();
            }

            return doc;
        }

        /// <summary>
        /// Turns the child elements of a navigation-tree node into definitions under parentDefn.
        /// Name and Private children describe the node itself and are skipped. An item's label is
        /// its Description, else its Name, else 'Unknown', and its TM1Path is the parent's TM1Path
        /// plus the parent's Name. Only folder elements are descended into, and only when recurse
        /// is set.
        /// </summary>
        private static void TM1AppRecurse(XElement xNode, ESObjects.ESApplicationDefn parentDefn, bool recurse)
        {
            if (xNode == null)
            {
                return;
            }

            foreach (XElement xElement in xNode.Elements().ToList())
            {
                if (xElement.Name.LocalName.ToLower() == "name" || xElement.Name.LocalName.ToLower() == "private")
                {
                    continue;
                }

                ESObjects.ESApplicationType appType = ESObjects.ESApplicationType.Reference;
                string appDisplayName = "Unknown";
                XElement displayName = xElement.Element("Description");
                if (displayName == null)
                {
                    displayName = xElement.Element("Name");
                }
                if (displayName != null)
                {
                    appDisplayName = displayName.Value;
                }

                switch (xElement.Name.LocalName.ToLower())
                {
                    case "folder":
                        appType = ESObjects.ESApplicationType.TM1Folder;
                        break;
                    case "cubeviewer":
                        appType = ESObjects.ESApplicationType.CubeViewer;
                        break;
                    case "websheet":
                        appType = ESObjects.ESApplicationType.Document;
                        break;
                    case "file":
                        XElement source = xElement.Element("Source");
                        if (source != null)
                        {
                            if (source.Value.ToLower().StartsWith("http://") || source.Value.ToLower().StartsWith("https://"))
                            {
                                appType = ESObjects.ESApplicationType.URL;
                                break;
                            }
                        }
                        appType = ESObjects.ESApplicationType.Document;
                        break;
                }

                ESObjects.ESApplicationDefn child = new ESObjects.ESApplicationDefn();
                child.Name = appDisplayName;
                child.ID = appDisplayName;
                child.ESPath = parentDefn.ESPath;
                child.ApplicationTypeEnum = appType;
                // e.g. a parent with TM1Path 'Apps' and Name 'Budget' gives its children TM1Path
                // 'Apps/Budget'; a top-level parent with no TM1Path gives just 'Budget'.
                string s = string.Format("{0}/{1}", parentDefn.TM1Path, parentDefn.Name);
                child.TM1Path = s.Trim(new char[] { '/' });

                if (appType != ESObjects.ESApplicationType.TM1Folder)
                {
                    child.URL = string.Format("Form.aspx?Path={0}/{1}/{2}", child.ESPath, child.TM1Path, child.Name).Trim(new char[] { '/' }).Replace("//", "/");
                }

                if (parentDefn.Children == null)
                {
                    parentDefn.Children = new List<ESObjects.ESApplicationDefn>();
                }
                parentDefn.Children.Add(child);

                if (xElement.Name.LocalName.ToLower() == "folder" && recurse)
                {
                    TM1AppRecurse(xElement, child, recurse);
                }
            }
        }

        /// <summary>
        /// Does the same for the API branch, copying each child through ESAppDefnFill so it
        /// inherits the parent's ESPath but keeps its own TM1Path. An application without children
        /// adds nothing, and with recurse every child is descended into, not only folders.
        /// </summary>
        private static void TM1AppRecurse(ESObjects.ESApplication esApp, ESObjects.ESApplicationDefn parentDefn, bool recurse)
        {
            if (esApp == null)
            {
                return;
            }

            List<ESObjects.ESApplication> childApps = esApp.Children;

            if (childApps == null)
            {
                return;
            }

            foreach (ESObjects.ESApplication childApp in childApps)
            {
                ESObjects.ESApplicationDefn child = new ESObjects.ESApplicationDefn();
                ESAppDefnFill(childApp, ref child, parentDefn);

                if (parentDefn.Children == null)
                {
                    parentDefn.Children = new List<ESObjects.ESApplicationDefn>();
                }
                parentDefn.Children.Add(child);

                if (recurse)
                {
                    TM1AppRecurse(childApp, child, recurse);
                }
            }
        }

        /// <summary>
        /// Fetches the navigation tree and returns the Source text of the element, anywhere in it,
        /// whose Id attribute equals nodeID. Returns '' when the tree, element or Source is
        /// missing.
        /// </summary>
        public static string GetFileSource(RenneNia.TM1Connection tm1Connection, string tm1WebUrl, string nodeID)
        {
            XElement navRoot = GetNavTreeRoot(tm1Connection, tm1WebUrl);
            if (navRoot != null)
            {
                XElement node = navRoot.XPathSelectElement("//*[@Id='" + nodeID + "']");
                if (node != null)
                {
                    XElement source = node.Element("Source");
                    if (source != null)
                    {
                        return source.Value;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the Application element under the NavigationTree root, where both path walks
        /// start.
        /// </summary>
        public static XElement GetNavTreeRoot(RenneNia.TM1Connection tm1Connection, string tm1WebUrl)
        {
            XDocument TM1NavigationTree = GetNavigationTree(tm1Connection, tm1WebUrl);
            if (TM1NavigationTree.Document != null)
            {
                return TM1NavigationTree.Element("NavigationTree").Element("Application");
            }

            return null;
        }

        /// <summary>
        /// Turns a TM1 application path into the URL that opens it. Servers before 10.2 use the
        /// navigation tree and the login handler; newer ones use the API's application list and TM1
        /// Web's UrlApi.jsp page. '' is returned when the path cannot be resolved or its type has
        /// no URL.
        /// </summary>
        public static string ResolveAppUri(RenneNia.TM1Connection tm1Connection, List<ESObjects.ESApplication> serverApps, string tm1WebUrl, string fullAppPath)
        {
            if (tm1Connection.VersionMajor < 10 || (tm1Connection.VersionMajor == 10 && tm1Connection.VersionMinor < 2))
            {
                XElement navRoot = GetNavTreeRoot(tm1Connection, tm1WebUrl);
                if (navRoot != null)
                {
                    XElement node = FindElementByPathRecurse(navRoot, fullAppPath);
                    if (node != null)
                    {
                        string instanceId = "";
                        // The element's Id attribute identifies the object to TM1WebMain; it stays
                        // '' when absent.
                        XAttribute nodeId = node.Attribute("Id");
                        if (nodeId != null)
                        {
                            instanceId = nodeId.Value;
                        }

                        switch (node.Name.LocalName.ToLower())
                        {
                            case "cubeviewer":
                            case "cube":
                                // The target is URL-encoded as a whole so its '&' parameters stay
                                // inside the login handler's redirect value.
                                return TM1WebLoginHandlerUrlGet(tm1Connection, tm1WebUrl) + tm1WebUrl + "/" + HttpUtility.UrlEncode("TM1WebMain.aspx?action=OpenObject&type=Cubeviewer&value=" + instanceId);
                            case "websheet":
                                return TM1WebLoginHandlerUrlGet(tm1Connection, tm1WebUrl) + tm1WebUrl + "/" + HttpUtility.UrlEncode("TM1WebMain.aspx?action=OpenObject&type=Websheet&value=" + instanceId);
                            case "file":
                                XElement source = node.Element("Source");
                                if (source == null)
                                {
                                    // A file element without Source leaves the switch, and the
                                    // method returns ''.
                                    break;
                                }
                                else
                                {
                                    return source.Value;
                                }
                        }
                    }
                }
            }
            else if (serverApps != null)
            {
                ESObjects.ESApplication appDefn = FindAppByPathRecurse(serverApps, fullAppPath);

                if (appDefn != null)
                {
                    switch (appDefn.ApplicationTypeEnum)
                    {
                        case ESObjects.ESApplicationType.Book:
                        case ESObjects.ESApplicationType.Document:
                        {
                            // A path ending in .xls, .xlsx or .xlsm opens as a websheet. A path
                            // with a dot but another ending does not, and its URL is not checked.
                            // Without a dot the server's URL decides, e.g. a URL ending in
                            // 'Budget.xlsx'.
                            bool wsFound = false;
                            if (fullAppPath.IndexOf('.') != -1) //Book - must be a websheet so not sure if eventually the nav tree will no longer have a book entry for xlsx. Or maybe this is the only entry if xlsx
                            {
                                if (fullAppPath.ToLower().EndsWith(".xls") || fullAppPath.ToLower().EndsWith(".xlsx") || fullAppPath.ToLower().EndsWith(".xlsm"))
                                {
                                    wsFound = true;
                                }
                            }
                            else if (!string.IsNullOrEmpty(appDefn.URL)) //This is Document and got automatically mapped to a book in the web service request
                            {
                                if (appDefn.URL.ToLower().EndsWith(".xls") || appDefn.URL.ToLower().EndsWith(".xlsx") || appDefn.URL.ToLower().EndsWith(".xlsm"))
                                {
                                    wsFound = true;
                                }
                            }

                            if (wsFound)
                            {
                                // The websheet is addressed by the path prefixed with
                                // 'Applications/', e.g. 'Apps/Budget.xlsx' becomes
                                // 'Applications/Apps/Budget.xlsx'.
                                return string.Format("{0}/UrlApi.jsp#Action=Open&Type=WebSheet&Workbook={1}&AdminHost={2}&TM1Server={3}&Username={4}&Password={5}", tm1WebUrl, "Applications/" + fullAppPath, tm1Connection.AdminHost, tm1Connection.TM1Server, tm1Connection.UserName, tm1Connection.Password);
                            }

                            return appDefn.URL;
                        }
                        case ESObjects.ESApplicationType.CubeView:
                        case ESObjects.ESApplicationType.CubeViewer:
                        {
                            if (string.IsNullOrEmpty(appDefn.URL))
                            {
                                break;
                            }

                            string cube = "";
                            string view = "";

                            try
                            {
                                // Get cube and view from the url returned.
                                string[] urlParts = appDefn.URL.Split(new char[] { '/' });
                                // For a CubeViewer the last two URL segments are the cube and
                                // view, e.g. '.../Sales/Default' gives cube 'Sales' and view
                                // 'Default'. A CubeView takes only the last segment as the cube
                                // and leaves the view empty. Index errors are swallowed and leave
                                // the parts empty.
                                if (appDefn.ApplicationTypeEnum == ESObjects.ESApplicationType.CubeViewer)
                                {
                                    cube = urlParts[urlParts.Length - 2];
                                    view = urlParts[urlParts.Length - 1];
                                }
                                else
                                {
                                    cube = urlParts[urlParts.Length - 1];
                                }
                            }
                            catch { }

                            return string.Format("{0}/UrlApi.jsp#Action=Open&Type=CubeViewer&Cube={1}&View={2}&AccessType=Public&AdminHost={3}&TM1Server={4}&Username={5}&Password={6}", tm1WebUrl, cube, view, tm1Connection.AdminHost, tm1Connection.TM1Server, tm1Connection.UserName, tm1Connection.Password);
                        }
                        default:
                            return appDefn.URL;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the bytes of a Forms file or of a file inside a referenced folder, or null when
        /// none is found.
        /// </summary>
        public static byte[] ApplicationContentGet(string appPath)
        {
            return GetOrPutApplicationContent(appPath, false, null);
        }

        /// <summary>
        /// Checks the upload, then builds its target path from Path and Filename before writing.
        /// Example: Path 'Sales/Q1' and Filename 'a.xlsx' give 'Sales/Q1/a.xlsx', while a Path
        /// already ending in 'a.xlsx' (ignoring case) is used unchanged.
        /// </summary>
        public static void ApplicationContentPut(ESObjects.ESApplicationFileDefn fileDefn)
        {
            if (fileDefn == null || string.IsNullOrEmpty(fileDefn.Filename))
            {
                throw new Exception("File name cannot be empty.");
            }

            if (fileDefn.Content == null || fileDefn.Content.Length == 0)
            {
                throw new Exception("No file data supplied.");
            }

            string appPathStr = "";
            if (!string.IsNullOrEmpty(fileDefn.Path))
            {
                appPathStr += fileDefn.Path;
            }
            if (!string.IsNullOrEmpty(fileDefn.Filename) && !appPathStr.ToLower().EndsWith(fileDefn.Filename.ToLower()))
            {
                if (appPathStr.Length > 0)
                    appPathStr += "/";
                appPathStr += fileDefn.Filename;
            }

            GetOrPutApplicationContent(appPathStr, true, fileDefn.Content);
        }

        /// <summary>
        /// Looks for appPath first inside Forms, then as 'existing Forms folders / reference name /
        /// path inside the reference'. A read returns at the first file found and null otherwise. A
        /// write stores uploadData in Forms when the target's parent folder exists, then goes on to
        /// the reference step too. Paths that resolve outside Forms skip the first step only.
        /// </summary>
        private static byte[] GetOrPutApplicationContent(string appPath, bool put, byte[] uploadData)
        {
            FileStream fileStream = null;
            byte[] bArr = null;

            ESObjects.ESApplicationConfig appConfig = AppConfig;
            string webMethodPath = "";
            string webMethodRemainder = "";

            string formsDir = Path.Combine(ESWebDataPath, "Forms");
            string strFile2 = Path.Combine(formsDir, appPath);
            bool inFormsDir = IsPathUnderFolder(formsDir, strFile2);

            if (!inFormsDir)
            {
                // Path does not resolve to a location within the Forms folder
            }
            else if (put)
            {
                // FileMode.Create replaces an existing file; the write is skipped when the parent
                // folder is missing.
                if (Directory.Exists(Path.GetDirectoryName(strFile2)))
                {
                    fileStream = new FileStream(strFile2, FileMode.Create, FileAccess.ReadWrite);
                    fileStream.Write(uploadData, 0, uploadData.Length);
                    fileStream.Close();
                }
            }
            else if (File.Exists(strFile2))
            {
                bArr = File.ReadAllBytes(strFile2);
                return bArr;
            }

            // Trace: for 'Docs/Specs/sub/a.xlsx' with Forms/Docs on disk, webMethodPath is 'Docs'
            // and the remainder 'Specs/sub/a.xlsx'.
            webMethodPath = ESPathGet(appPath);
            webMethodRemainder = appPath.Remove(0, webMethodPath.Length).Trim(new char[] { '/' });

            List<ESObjects.ESApplicationDefn> websheetRefDefns = AppDefnsByESPathGet(webMethodPath, ESObjects.ESApplicationType.ReferencePath, appConfig);
            if (websheetRefDefns.Count > 0)
            {
                string checkName = "";
                if (!string.IsNullOrEmpty(webMethodRemainder))
                {
                    // The first remaining segment names the reference ('Specs'), and the rest
                    // ('sub/a.xlsx') is the file path inside its folder.
                    checkName = webMethodRemainder.Split(new char[] { '/' })[0];
                    webMethodRemainder = webMethodRemainder.Remove(0, checkName.Length);
                    webMethodRemainder = webMethodRemainder.Trim(new char[] { '/' });
                }

                // No file name specified in passed in path
                if (string.IsNullOrEmpty(webMethodRemainder))
                {
                    // A path that names only a reference, with no file inside it, returns null on
                    // read and writes nothing.
                    return bArr;
                }

                foreach (ESObjects.ESApplicationDefn appDefn in websheetRefDefns)
                {
                    if (!string.IsNullOrEmpty(appDefn.Reference))
                    {
                        if (appDefn.Name.ToLower() != checkName.ToLower())
                        {
                            continue;
                        }

                        strFile2 = Path.Combine(appDefn.Reference, webMethodRemainder);
                        // The file must stay inside the reference folder, so a remainder such as
                        // '../x' skips this entry.
                        if (!IsPathUnderFolder(appDefn.Reference, strFile2))
                        {
                            continue;
                        }
                        if (put)
                        {
                            // A write does not stop at the first matching entry, and a missing
                            // subfolder inside the reference makes the FileStream constructor
                            // throw.
                            fileStream = new FileStream(strFile2, FileMode.Create, FileAccess.ReadWrite);
                            fileStream.Write(uploadData, 0, uploadData.Length);
                            fileStream.Close();
                        }
                        else if (File.Exists(strFile2))
                        {
                            bArr = File.ReadAllBytes(strFile2);
                            return bArr;
                        }
                    }
                }
            }

            return bArr;
        }

        /// <summary>
        /// Resolves both paths to absolute form, which removes '.' and '..' segments, then checks
        /// that the candidate starts with the base plus a separator, ignoring case. Example: base
        /// 'C:\W\Forms' becomes 'C:\W\Forms\'. 'C:\W\Forms\..\x' resolves to 'C:\W\x' and fails,
        /// 'C:\W\Forms2\x' fails, and the base folder itself fails because it lacks the trailing
        /// separator. An empty base means the current directory.
        /// </summary>
        private static bool IsPathUnderFolder(string baseFolder, string candidatePath)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(candidatePath);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        public static string ConfigPath { get; set; }

        /// <summary>
        /// Rebuilds the library list from the files in ESWebData/MDX on every read, creating the
        /// folder if it is missing. Each non-empty file becomes a library named after the file
        /// without its extension, holding its text as MDX and the %name% tokens in it as
        /// parameters. A file that fails to read is recorded in the exception list and skipped.
        /// </summary>
        public static List<ESObjects.ESLibrary> Libraries
        {
            get 
            {
                lock (_ES_LIBRARIES_MUTEX)
                {
                    _libraries = new List<ESObjects.ESLibrary>();
                    if (string.IsNullOrEmpty(ESWebDataPath))
                    {
                        _exceptionList.Add(new Exception("Path to 'ESWebData' directory is unknown."));
                        return _libraries;
                    }

                    string libPath = Path.Combine(ESWebDataPath, "MDX");
                    if (!Directory.Exists(libPath))
                    {
                        Directory.CreateDirectory(libPath);
                    }
                    foreach (string filePath in Directory.GetFiles(libPath))
                    {
                        try
                        {
                            using (StreamReader reader = File.OpenText(filePath))
                            {
                                string libMDX = reader.ReadToEnd();
                                if (!string.IsNullOrEmpty(libMDX))
                                {
                                    ESLibrary lib = new ESLibrary();
                                    lib.MDX = libMDX;
                                    lib.Name = Path.GetFileNameWithoutExtension(filePath);

                                    // Identify library parameters and add to library
                                    string paramName = "";
                                    bool storeName = false;
                                    // Walks the text one character at a time: a '%' with nothing
                                    // collected starts a name, and the next '%' ends it. Trace for
                                    // 'SELECT %Year% ON %Dim%': the first '%' starts collecting
                                    // '%Year', and the second strips the '%' and adds 'Year';
                                    // 'Dim' follows the same way. A name repeated in any case is
                                    // added once, and a '%' with no closing partner is dropped.
                                    IEnumerator enumerator = libMDX.GetEnumerator();
                                    while (enumerator.MoveNext())
                                    {
                                        string nextChar = enumerator.Current.ToString();
                                        if (nextChar == "%")
                                        {
                                            if (paramName == "")
                                            {
                                                storeName = true;
                                            }
                                            else
                                            {
                                                storeName = false;
                                                paramName = paramName.Replace("%", "");
                                                if (!lib.Parameters.Exists(x => (x.Name.ToLower() == paramName.ToLower())))
                                                {
                                                    lib.Parameters.Add(new LibraryParameter() { Name = paramName});
                                                }
                                                paramName = "";
                                            }
                                        }
                                        if (storeName)
                                        {
                                            paramName += nextChar;
                                        }
                                    }

                                    _libraries.Add(lib);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            _exceptionList.Add(e);
                        }
                    }
                }
                
                return _libraries; 
            }
        }

        /// <summary>
        /// Writes the library's MDX to MDX/&lt;Name&gt;.txt, replacing any existing file. A library
        /// without a name is ignored and a missing data path throws. The lock is re-entrant, so
        /// reading Libraries inside it does not block.
        /// </summary>
        public static void ESLibrarySave(ESObjects.ESLibrary library)
        {
            if (string.IsNullOrEmpty(library.Name))
            {
                return;
            }

            lock (_ES_LIBRARIES_MUTEX)
            {
                Libraries.RemoveAll(x => x.Name.ToLower() == library.Name.ToLower());
                Libraries.Add(library);

                // Write library to file
                if (string.IsNullOrEmpty(ESWebDataPath))
                {
                    throw new Exception("Error occurred when saving a library. Path to 'ESWebData' directory is unknown.");
                }

                string dirPath = Path.Combine(ESWebDataPath, "MDX");
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }

                using (StreamWriter writer = new StreamWriter(Path.Combine(dirPath, library.Name + ".txt")))
                {
                    writer.Write(library.MDX);
                }
            }
        }

        /// <summary>
        /// Deletes MDX/&lt;Name&gt;.txt when it exists; a library without a name is ignored, and a
        /// missing data path throws.
        /// </summary>
        public static void ESLibraryDelete(ESObjects.ESLibrary library)
        {
            if (string.IsNullOrEmpty(library.Name))
            {
                return;
            }

            lock (_ES_LIBRARIES_MUTEX)
            {
                Libraries.RemoveAll(x => x.Name.ToLower() == library.Name.ToLower());

                if (string.IsNullOrEmpty(ESWebDataPath))
                {
                    throw new Exception("Error occurred when saving a library. Path to 'ESWebData' directory is unknown.");
                }

                string dirPath = Path.Combine(ESWebDataPath, "MDX");
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }

                string filePath = Path.Combine(dirPath, library.Name + ".txt");
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// Root folder for every store here, with Forms, MDX and WebMethods under it; Init sets it.
        /// While it is empty, several loaders record an error and return empty data instead of
        /// throwing.
        /// </summary>
        public static string ESWebDataPath { get; set; }

        #endregion PROPERTIES

        #region EXCEPTIONS

        /// <summary>
        /// Returns the shared list itself, not a copy; a caller holding it keeps the old list once
        /// ESPublishedViewsGet replaces the field.
        /// </summary>
        public static List<Exception> ExceptionList()
        {
            return _exceptionList;
        }

        #endregion EXCEPTIONS

        #region INITIALIZATION

        /// <summary>
        /// Must run before the other members: it sets the data root and the connection used for
        /// logging. Caches that are already loaded are not reset.
        /// </summary>
        public static void Init(string esWebDataPath, TM1APINet.TM1APINetManager conn)
        {
            ESWebDataPath = esWebDataPath;
            _conn = conn;
        }

        #endregion INITIALIZATION

        /// <summary>
        /// Looks up a published web method by name, trying views, SQL queries, stored procedures,
        /// subsets and processes in that order; the first published match is returned, or null.
        /// Views, subsets and processes compare the name as given, ignoring case, while SQL and
        /// stored procedures compare it after TextUtils.CleanName. Reading these collections loads
        /// them on first use, and the subset and process loaders rethrow load failures.
        /// </summary>
        public static ESObjects.ESBase FindPublishedObject(string methodName)
        {
            ESObjects.ESPublishedView pubView = null;
            if (PublishedViews != null)
            {
                pubView = PublishedViews.FirstOrDefault(x => x.ViewDefn != null && x.ViewDefn.GetMethodName().ToLower() == methodName.ToLower() && x.ViewDefn.IsPublished);
                if (pubView != null)
                {
                    return pubView;
                }
            }

            ESObjects.ESPublishedSQL sql = null;
            if (PublishedODBCs != null)
            {
                sql = PublishedODBCs.FirstOrDefault(x => x.ODBCDefn != null && x.ODBCDefn.IsPublished && x.ODBCDefn.MethodName.ToLower() == TextUtils.CleanName(methodName).ToLower());
                if (sql != null)
                {
                    return sql;
                }
            }

            ESObjects.ESPublishedStoredProc sproc = null;
            if (PublishedStoredProcs != null)
            {
                sproc = PublishedStoredProcs.FirstOrDefault(x => x.StoredProcDefn != null && x.StoredProcDefn.IsPublished && x.StoredProcDefn.GetMethodName().ToLower() == TextUtils.CleanName(methodName).ToLower());
                if (sproc != null)
                {
                    return sproc;
                }
            }

            ESObjects.ESSubsetDefn subsetDefn = null;
            if (PublishedSubsets != null)
            {
                subsetDefn = PublishedSubsets.FirstOrDefault(x => x.GetMethodName().ToLower() == methodName.ToLower() && x.IsPublished);
                if (subsetDefn != null)
                {
                    return subsetDefn;
                }
            }

            ESObjects.ESProcessDefn processDefn = null;
            if (PublishedProcesses != null)
            {
                processDefn = PublishedProcesses.FirstOrDefault(x => x.GetMethodName().ToLower() == methodName.ToLower() && x.IsPublished);
                if (processDefn != null)
                {
                    return processDefn;
                }
            }

            return null;
        }

        #region LOGGING

        /// <summary>
        /// Passes the entry to the connection given to Init, or does nothing when there is none.
        /// </summary>
        public void WriteLog(LogLevel level, AppSection section, string message)
        {
            if ((object)_conn == null)
            { return; }
            _conn.WriteLog(level, section, message);
        }

        public void WriteLog(LogLevel level, AppSection section, string message, string details)
        {
            if ((object)_conn == null)
            { return; }
            _conn.WriteLog(level, section, message, details);
        }

        #endregion LOGGING

        #region QUERY DEFINITION

        /// <summary>
        /// Classifies a dimension query string by its prefix, ignoring case, after trimming it.
        /// 'mdx:' returns the MDX text, 'subset:' returns the subset text, and 'library:' returns a
        /// saved library's MDX with its parameters filled in. Anything else is returned as element
        /// definitions, and so is a library that cannot be found.
        /// </summary>
        public static string EvaluateDimensionQueryParameter(string paramString, out MemberSelectionMethod queryParamType)
        {
            if (string.IsNullOrEmpty(ESWebDataPath))
            {
                throw new Exception("Path to 'ESWebData' directory is unknown.");
            }

            string libPath = Path.Combine(ESWebDataPath, "MDX");
            
            paramString = paramString.Trim();

            // First see if string is an MDX query string, subset or library id
            if (paramString.ToLower().StartsWith("mdx:")) // MDX Query
            {
                // Regex.Replace removes each occurrence of 'mdx:' in any case, e.g.
                // 'MDX:{[Year].Members}' becomes '{[Year].Members}'.
                queryParamType = MemberSelectionMethod.UsingMDX;
                // Need to replace "MDX:" with "" to get proper MDX query
                return Regex.Replace(paramString, "mdx:", "", RegexOptions.IgnoreCase);
            }
            else if (paramString.ToLower().StartsWith("subset:")) // Subset query
            {
                queryParamType = MemberSelectionMethod.SubsetXMLString;
                // Seven is the length of 'subset:', and taking the rest keeps its original casing.
                return paramString.Substring(7); // Get subset query after the first 7 characters
            }
            else if (paramString.ToLower().StartsWith("library:")) // Library query/query string
            {
                bool LibParamPresent = false;
                string libraryName = Regex.Replace(paramString, "library:", "", RegexOptions.IgnoreCase).Trim();

                // Need to check for library parameters
                if (libraryName.Contains("("))
                {
                    // Parameters follow the name in parentheses, e.g. 'library:Top(Year:2020,
                    // Region:EU)' gives the library name 'Top', so MDX/Top.txt is read.
                    LibParamPresent = true;
                    libraryName = libraryName.Substring(0, libraryName.IndexOf('('));
                }

                if (!string.IsNullOrEmpty(libraryName))
                {
                    string filePath = Path.Combine(libPath, libraryName + ".txt");
                    if (File.Exists(filePath))
                    {
                        string mdx = "";
                        using (StreamReader reader = File.OpenText(filePath))
                        {
                            mdx = reader.ReadToEnd();
                            if (!string.IsNullOrEmpty(mdx))
                            {
                                if (LibParamPresent)
                                {
                                    // Trace: the text between the first '(' and the next ')' is
                                    // 'Year:2020, Region:EU'. Each comma part splits at ':' into
                                    // name and value, so every '%year%' and '%region%' in any case
                                    // becomes '2020' and 'EU'. Parts with no ':' or with more than
                                    // one are ignored, and values are used untrimmed.
                                    string qString = paramString.Substring(paramString.IndexOf('(') + 1);
                                    qString = qString.Substring(0, qString.IndexOf(')'));
                                    if (!string.IsNullOrEmpty(qString))
                                    {
                                        string[] qArray = qString.Split(new char[] { ',' });
                                        foreach (string q in qArray)
                                        {
                                            if (!string.IsNullOrEmpty(q))
                                            {
                                                string[] nameValue = q.Split(new char[] { ':' });
                                                if (nameValue.Length == 2)
                                                {
                                                    mdx = Regex.Replace(mdx, "%" + nameValue[0].ToLower().Trim() + "%", nameValue[1], RegexOptions.IgnoreCase);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // An existing but empty library file yields UsingMDX with an empty query.
                        queryParamType = MemberSelectionMethod.UsingMDX;
                        return mdx;
                    }
                }
            }

            // At this point we should have a subset or Element/Expr pairs
            queryParamType = MemberSelectionMethod.ElementDefinitions;

            return paramString;
        }
        #endregion QUERY DEFINITION

        #region ODBC METHODS

        #region CONFIG

        /// <summary>
        /// Loads WebMethods/ODBC.xml on first use, and again whenever the cached config or its list
        /// is null. A failed load is recorded and leaves the previous value in place, which may be
        /// null. A missing data path caches an empty config.
        /// </summary>
        public static ESObjects.ESODBCConfig ODBCConfig
        {
            get
            {
                lock (_PUBLISHED_ODBC_MUTEX)
                {
                    if (_odbcConfig == null || _odbcConfig.PublishedODBCs == null)
                    {
                        if ((object)_conn != null)
                            _conn.WriteLog(LogLevel.Info, AppSection.Utility, "Loading published SQL...");
                        if (string.IsNullOrEmpty(ESWebDataPath))
                        {
                            _exceptionList.Add(new Exception("Path to 'ESWebData' directory is unknown."));
                            _odbcConfig = new ESObjects.ESODBCConfig();
                            return _odbcConfig;
                        }
                        try
                        {
                            _odbcConfig = ESObjects.ESODBCConfig.Load(Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "ODBC.xml"));
                        }
                        catch (Exception ex)
                        {
                            _exceptionList.Add(ex);
                        }
                        if ((object)_conn != null)
                            _conn.WriteLog(LogLevel.Info, AppSection.Utility, "Published SQL loaded");
                    }
                }
                return _odbcConfig;
            }
        }

        /// <summary>
        /// Returns a new empty list when the config is null, so additions to that list are not kept
        /// anywhere.
        /// </summary>
        public static List<ESPublishedSQL> PublishedODBCs
        {
            get
            {
                ESODBCConfig cfg = ESMgrWeb.ODBCConfig;
                if (cfg != null)
                {
                    return cfg.PublishedODBCs;
                }

                return new List<ESPublishedSQL>();
            }
        }

        /// <summary>
        /// Compares both names after TextUtils.CleanName, ignoring case; entries with an empty
        /// method name never match.
        /// </summary>
        public static bool ESPublishedODBCExists(SQLDefn odbcDefn)
        {
            bool exists = false;

            lock (_PUBLISHED_ODBC_MUTEX)
            {
                ESObjects.ESODBCConfig cfg = ESMgrWeb.ODBCConfig;
                if (cfg != null && cfg.PublishedODBCs != null)
                {
                    exists = cfg.PublishedODBCs.Exists(x => (!string.IsNullOrEmpty(x.ODBCDefn.MethodName) && RenneNia.TextUtils.CleanName(x.ODBCDefn.MethodName).ToLower() == RenneNia.TextUtils.CleanName(odbcDefn.MethodName).ToLower()));
                }
            }

            return exists;
        }

        /// <summary>
        /// Cleans the method name, replaces any entry whose stored name equals it ignoring case,
        /// and writes ODBC.xml. Nothing is saved when the config could not be loaded.
        /// </summary>
        public static void ESPublishedODBCSave(ESObjects.ESPublishedSQL publishedODBC)
        {
            if (publishedODBC == null || publishedODBC.ODBCDefn == null || string.IsNullOrEmpty(publishedODBC.ODBCDefn.MethodName))
            {
                throw new Exception("Unable to publish ODBC. Either the ODBC object is null or the method name is not specified.");
            }
            string methodName = RenneNia.TextUtils.CleanName(publishedODBC.ODBCDefn.MethodName);

            lock (_PUBLISHED_ODBC_MUTEX)
            {
                ESObjects.ESODBCConfig cfg = ESMgrWeb.ODBCConfig;
                if (cfg != null && cfg.PublishedODBCs != null)
                {
                    cfg.PublishedODBCs.RemoveAll(x => x.ODBCDefn.MethodName.ToLower() == methodName.ToLower());
                    cfg.PublishedODBCs.Add(publishedODBC);
                    cfg.Save(Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "ODBC.xml"));
                }
            }
        }

        /// <summary>
        /// Removes entries whose stored name equals the cleaned name ignoring case, then rewrites
        /// ODBC.xml; an empty name does nothing.
        /// </summary>
        public static void ESPublishedODBCDelete(SQLDefn odbcDefn)
        {
            string methodName = odbcDefn.MethodName;
            if (string.IsNullOrEmpty(methodName))
            {
                return;
            }

            lock (_PUBLISHED_ODBC_MUTEX)
            {
                ESMgrWeb.ODBCConfig.PublishedODBCs.RemoveAll(x => x.ODBCDefn.MethodName.ToLower() == RenneNia.TextUtils.CleanName(methodName).ToLower());
                ESMgrWeb.ODBCConfig.Save(Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "ODBC.xml"));
            }
        }

        /// <summary>
        /// Guards the cached ODBC config and every change made to it.
        /// </summary>
        private static readonly object _PUBLISHED_ODBC_MUTEX = new object();
        private static ESObjects.ESODBCConfig _odbcConfig;

        #endregion CONFIG

        #endregion ODBC METHODS

        #region PROCESSES

        #region CONFIG

        /// <summary>
        /// Loads WebMethods/Processes.xml once and keeps it. Definitions whose Active value is set
        /// to anything other than 'yes' or 'true' (ignoring case) are dropped at load, while an
        /// empty Active keeps the entry. A failed load is recorded and rethrown, leaving the cache
        /// empty so the next read tries again.
        /// </summary>
        public static ESObjects.ESProcessConfig ESProcessConfig
        {
            get
            {
                lock (_PUBLISHED_PROCESSES_MUTEX)
                {
                    if (_processConfig == null)
                    {
                        if ((object)_conn != null)
                            _conn.WriteLog(LogLevel.Info, AppSection.Utility, "Loading published processes...");
                        if (string.IsNullOrEmpty(ESWebDataPath))
                        {
                            _exceptionList.Add(new Exception("Path to 'ESWebData' directory is unknown."));
                            _processConfig = new ESObjects.ESProcessConfig();
                            return _processConfig;
                        }
                        try
                        {
                            string configFile = Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "Processes.xml");
                            _processConfig = ESObjects.ESProcessConfig.Load(configFile);
                            if (_processConfig != null)
                            {
                                _processConfig.ProcessDefns.RemoveAll(x => !string.IsNullOrEmpty(x.Active) && x.Active.ToLower() != "yes" && x.Active.ToLower() != "true");
                            }
                        }
                        catch (Exception e)
                        {
                            _exceptionList.Add(e);
                            throw e;
                        }

                        if ((object)_conn != null)
                            _conn.WriteLog(LogLevel.Info, AppSection.Utility, "Loaded published processes");
                    }
                }
                return _processConfig;
            }
        }

        public static List<ESObjects.ESProcessDefn> PublishedProcesses
        {
            get
            {
                ESProcessConfig cfg = ESMgrWeb.ESProcessConfig;
                if (cfg == null)
                {
                    return new List<ESObjects.ESProcessDefn>();
                }
                return cfg.ProcessDefns;
            }
        }

        /// <summary>
        /// Matches on GetMethodName, ignoring case.
        /// </summary>
        public static bool ESPublishedProcessExists(ESObjects.ESProcessDefn processDefn)
        {
            bool exists = false;

            lock (_PUBLISHED_PROCESSES_MUTEX)
            {
                exists = ESProcessConfig.ProcessDefns.Exists(x => x.GetMethodName().ToLower() == processDefn.GetMethodName().ToLower());
            }

            return exists;
        }

        /// <summary>
        /// Replaces any definition with the same method name, ignoring case, and writes the config.
        /// </summary>
        public static void ESPublishedProcessSave(ESObjects.ESProcessDefn processDefn)
        {
            lock (_PUBLISHED_PROCESSES_MUTEX)
            {
                ESProcessConfig.ProcessDefns.RemoveAll(x => x.GetMethodName().ToLower() == processDefn.GetMethodName().ToLower());
                ESProcessConfig.ProcessDefns.Add(processDefn);
                ESProcessConfig.Save();
            }
        }

        public static void ESPublishedProcessDelete(ESObjects.ESProcessDefn processDefn)
        {
            lock (_PUBLISHED_PROCESSES_MUTEX)
            {
                ESProcessConfig.ProcessDefns.RemoveAll(x => x.GetMethodName().ToLower() == processDefn.GetMethodName().ToLower());
                ESProcessConfig.Save();
            }
        }

        /// <summary>
        /// Returns the first definition whose method name equals ProcessName ignoring case, or
        /// null; no lock is taken.
        /// </summary>
        public static ESObjects.ESProcessDefn ESProcessDefnGet(string ProcessName)
        {
            return PublishedProcesses.FirstOrDefault(x => x.GetMethodName().ToLower() == ProcessName.ToLower());
        }

        private static readonly object _PUBLISHED_PROCESSES_MUTEX = new object();
        private static ESObjects.ESProcessConfig _processConfig;

        #endregion CONFIG

        #endregion PROCESSES

        #region SUBSETS

        #region CONFIG

        /// <summary>
        /// Loads WebMethods/Subsets.xml once. As with processes, a failed load is recorded and
        /// rethrown, and a missing data path caches an empty config.
        /// </summary>
        public static ESObjects.ESSubsetConfig ESSubsetConfig
        {
            get
            {
                lock (_PUBLISHED_SUBSETS_MUTEX)
                {
                    if (_subsetConfig == null)
                    {
                        if ((object)_conn != null)
                            _conn.WriteLog(LogLevel.Info, AppSection.Utility, "Loading published subsets...");
                        if (string.IsNullOrEmpty(ESWebDataPath))
                        {
                            _exceptionList.Add(new Exception("Path to 'ESWebData' directory is unknown."));
                            _subsetConfig = new ESObjects.ESSubsetConfig();
                            return _subsetConfig;
                        }
                        try
                        {
                            string configFile = Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "Subsets.xml");
                            _subsetConfig = ESObjects.ESSubsetConfig.Load(configFile);
                        }
                        catch (Exception e)
                        {
                            _exceptionList.Add(e);
                            throw e;
                        }

                        if ((object)_conn != null)
                            _conn.WriteLog(LogLevel.Info, AppSection.Utility, "Published subsets loaded");
                    }
                }
                return _subsetConfig;
            }
        }

        public static List<ESSubsetDefn> PublishedSubsets
        {
            get
            {
                ESSubsetConfig cfg = ESMgrWeb.ESSubsetConfig;
                if (cfg == null)
                {
                    return new List<ESSubsetDefn>();
                }
                return cfg.SubsetDefns;
            }
        }

        public static bool ESPublishedSubsetExists(ESObjects.ESSubsetDefn subsetDefn)
        {
            bool exists = false;

            lock (_PUBLISHED_SUBSETS_MUTEX)
            {
                exists = ESSubsetConfig.SubsetDefns.Exists(x => x.GetMethodName().ToLower() == subsetDefn.GetMethodName().ToLower());
            }

            return exists;
        }

        /// <summary>
        /// Replacement matches the method name only, so a subset with the same name on another
        /// dimension is replaced too.
        /// </summary>
        public static void ESPublishedSubsetSave(ESObjects.ESSubsetDefn subsetDefn)
        {
            string methodName = subsetDefn.GetMethodName();
            lock (_PUBLISHED_SUBSETS_MUTEX)
            {
                ESSubsetConfig.SubsetDefns.RemoveAll(x => x.GetMethodName().ToLower() == methodName.ToLower());
                ESSubsetConfig.SubsetDefns.Add(subsetDefn);
                ESSubsetConfig.Save();
            }
        }

        /// <summary>
        /// Deletion matches both the method name and the dimension name, ignoring case.
        /// </summary>
        public static void ESPublishedSubsetDelete(ESObjects.ESSubsetDefn subsetDefn)
        {
            string methodName = subsetDefn.GetMethodName();
            lock (_PUBLISHED_SUBSETS_MUTEX)
            {
                ESSubsetConfig.SubsetDefns.RemoveAll(x => x.GetMethodName().ToLower() == methodName.ToLower() && x.DimName.ToLower() == subsetDefn.DimName.ToLower());
                ESSubsetConfig.Save();
            }
        }

        #endregion CONFIG

        private static readonly object _PUBLISHED_SUBSETS_MUTEX = new object();
        private static ESObjects.ESSubsetConfig _subsetConfig;

        #endregion SUBSETS

        #region PUBLISHED VIEWS

        #region CONFIG

        /// <summary>
        /// Builds the list from the CustomViews folder on first read and keeps it; the saves and
        /// deletes below edit this cached list in place.
        /// </summary>
        public static List<ESPublishedView> PublishedViews
        {
            get 
            {
                lock (_PUBLISHED_VIEWS_MUTEX)
                {
                    if (_publishedViews == null)
                    {
                        if ((object)_conn != null)
                            _conn.WriteLog(LogLevel.Info, AppSection.Utility, "Loading published views...");
                        _publishedViews = ESPublishedViewsGet();
                        if ((object)_conn != null)
                            _conn.WriteLog(LogLevel.Info, AppSection.Utility, "Published views loaded");
                    }
                }
                return _publishedViews;
            }

            private set
            {
                lock (_PUBLISHED_VIEWS_MUTEX)
                {
                    _publishedViews = value;
                }
            }
        }

        /// <summary>
        /// Loads Views.xml on first read; ESViewConfigGet throws when the data path is unknown,
        /// which leaves the cache empty for the next attempt.
        /// </summary>
        public static ESObjects.ESViewConfig ESViewConfig
        {
            get
            {
                lock (_PUBLISHED_VIEWS_MUTEX)
                {
                    if (_esViewConfig == null)
                    {
                        _esViewConfig = ESViewConfigGet();
                    }
                }
                return _esViewConfig;
            }

            private set
            {
                lock (_PUBLISHED_VIEWS_MUTEX)
                {
                    _esViewConfig = value;
                }
            }
        }

        /// <summary>
        /// Reads every file two levels down in WebMethods/CustomViews, with one subfolder per
        /// server and one file per view. Files ending in .xml are converted with
        /// Xml2ESPublishedView and others go through ESPublishedView.Load; a file that fails is
        /// recorded and skipped. The exception list is replaced first, so only errors from this
        /// scan onward remain.
        /// </summary>
        private static List<ESObjects.ESPublishedView> ESPublishedViewsGet()
        {
            List<ESPublishedView> publishedViews = new List<ESPublishedView>();
            _exceptionList = new List<Exception>();

            string name = "";

            string configFile = Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "CustomViews");
            if (!Directory.Exists(configFile))
            {
                Directory.CreateDirectory(configFile);
            }
            string[] servers = Directory.GetDirectories(configFile);
            foreach (string server in servers)
            {
                string[] cubes = Directory.GetFiles(server);
                foreach (string cube in cubes)
                {
                    name = Path.GetFileNameWithoutExtension(cube);
                    try
                    {
                        if (Path.GetExtension(cube).ToLower() == ".xml")
                        {
                            // null means the file held no readable definition, so the view is left
                            // out.
                            ESPublishedView xmlView = Xml2ESPublishedView(name, cube);
                            if (xmlView != null)
                                publishedViews.Add(xmlView);
                        }
                        else
                            publishedViews.Add(ESPublishedView.Load(cube));
                    }
                    catch (Exception e)
                    {
                        _exceptionList.Add(e);
                    }
                }
            }

            return publishedViews;
        }

        private static ESObjects.ESViewConfig ESViewConfigGet()
        {
            if (string.IsNullOrEmpty(ESWebDataPath))
            {
                throw new Exception("Path to 'ESWebData' directory is unknown.");
            }

            return ESObjects.ESViewConfig.Load(Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "Views.xml"));
        }

        #endregion CONFIG

        #region PUBLISHED VIEW

        /// <summary>
        /// Removes the view from Views.xml by cube and method name, then deletes its stored file
        /// and drops it from the cached list. The file and cache steps are skipped when no cached
        /// view matches both names ignoring case.
        /// </summary>
        public static void ESPublishedViewDelete(ESViewDefn viewDefn)
        {
            lock (_PUBLISHED_VIEWS_MUTEX)
            {
                ESViewConfig.Delete(viewDefn.CubeName, viewDefn.GetMethodName());
                ESViewConfig.Save();

                ESPublishedView publishedView = PublishedViews.FirstOrDefault(x => x.ViewDefn.GetMethodName().ToLower() == viewDefn.GetMethodName().ToLower() && x.ViewDefn.CubeName.ToLower() == viewDefn.CubeName.ToLower());
                if (publishedView != null)
                {
                    publishedView.Delete(Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "CustomViews"));
                    PublishedViews.Remove(publishedView);
                }
            }
        }

        /// <summary>
        /// Replaces any cached view with the same method name on any cube, then records the cube,
        /// method name and published flag in Views.xml. After that it writes the view's own file,
        /// outside the lock.
        /// </summary>
        public static void ESPublishedViewSave(ESPublishedView publishedView)
        {
            if (publishedView == null || publishedView.ViewDefn == null)
            {
                throw new Exception("Unable to save view. View definition cannot be empty.");
            }

            string methodName = publishedView.ViewDefn.GetMethodName();
            lock (_PUBLISHED_VIEWS_MUTEX)
            {
                PublishedViews.RemoveAll(x => x.ViewDefn != null && x.ViewDefn.GetMethodName().ToLower() == methodName.ToLower());
                ESViewConfig.AddOrReplace(publishedView.ViewDefn.CubeName, methodName, publishedView.ViewDefn.IsPublished);
                ESViewConfig.Save();

                PublishedViews.Add(publishedView);
            }

            publishedView.Save(Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "CustomViews"));
        }

        /// <summary>
        /// Compares the stored method name with the cleaned ViewName and the cube name, both
        /// ignoring case; returns null when no view matches.
        /// </summary>
        public static ESViewDefn ESViewDefnGet(string CubeName, string ViewName)
        {
            ESPublishedView publishedView = PublishedViews.FirstOrDefault(x => x.ViewDefn != null && x.ViewDefn.CubeName != null && x.ViewDefn.GetMethodName().ToLower() == RenneNia.TextUtils.CleanName(ViewName).ToLower() && x.ViewDefn.CubeName.ToLower() == CubeName.ToLower());
            if (publishedView != null)
            {
                return publishedView.ViewDefn;
            }

            return null;
        }

        /// <summary>
        /// Swaps in the new definition and rewrites the view's file. Views.xml is not changed, so
        /// the published flag recorded there stays as it was.
        /// </summary>
        public static void ESViewDefnUpdate(ESViewDefn viewDefn)
        {
            lock (_PUBLISHED_VIEWS_MUTEX)
            {
                ESPublishedView publishedView = PublishedViews.FirstOrDefault(x => x.ViewDefn.GetMethodName().ToLower() == viewDefn.GetMethodName().ToLower() && x.ViewDefn.CubeName.ToLower() == viewDefn.CubeName.ToLower());
                if (publishedView != null)
                {
                    publishedView.ViewDefn = viewDefn;
                    publishedView.Save(Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "CustomViews"));
                }
            }
        }

        #endregion PUBLISHED VIEW

        /// <summary>
        /// Builds a published view from one stored file. The first child of the file's root is the
        /// definition; when it carries IsFlattened 'true', the second child must hold the data
        /// structure, otherwise the method throws. A structure without a ColumnAttributes element
        /// is flagged as having none. The method name is generated from the file name, and results
        /// are loaded only for flattened views.
        /// </summary>
        public static ESObjects.ESPublishedView Xml2ESPublishedView(string viewName, string filePath)
        {
            XmlDocument viewDefnDoc = null;
            XmlDocument viewDataDoc = null;
            XmlAttribute flatAttribute = null;
            bool isFlattened = false;
            bool noDataStructure = false;

            ESObjects.ESPublishedView publishedView = new ESObjects.ESPublishedView();

            // Get view definition
            viewDefnDoc = GetViewDefinition(filePath); // From the remote view file
            if (viewDefnDoc == null)
            {
                return null;
            }

            if (viewDefnDoc.DocumentElement == null)
            {
                return null;
            }

            flatAttribute = viewDefnDoc.DocumentElement.Attributes.GetNamedItem("IsFlattened") as XmlAttribute;
            bool bIsFlattened = false;

            // bool.TryParse accepts 'true' or 'false' in any case; a missing attribute or any
            // other value leaves the view unflattened.
            if (flatAttribute != null && Boolean.TryParse(flatAttribute.Value, out bIsFlattened))
            {
                isFlattened = bIsFlattened;
            }

            if (isFlattened)
            {
                // Get flattened view data structure
                viewDataDoc = GetViewStructureFromFile(filePath);
                if (viewDataDoc == null)
                {
                    throw new Exception("Published view [" + viewName + "] is flattened, but no data structure was found.");
                }
                if (viewDataDoc.DocumentElement == null)
                {
                    throw new Exception("Published view [" + viewName + "] is flattened, but no data structure was found.");
                }

                if (viewDataDoc.DocumentElement.SelectSingleNode("ColumnAttributes") == null)
                {
                    noDataStructure = true;
                }
            }
            try
            {
                publishedView.ViewDefn = ESManager.Utils.Xml2ESObject.XmlToESViewDefn(viewDefnDoc, noDataStructure);
            }
            catch (Exception e)
            {
                throw new Exception("Error occurred while importing view definition for view [" + viewName + "]. Error: " + e.Message);
            }
            publishedView.ViewDefn.IsPublished = true;
            publishedView.ViewDefn.IsFlattened = isFlattened;
            publishedView.ViewDefn.MethodName = RenneNia.TextUtils.GenerateWebMethodName(viewName);

            if (viewDataDoc != null)
            {
                try
                {
                    publishedView.Results = new ESObjects.ESResponse();
                    publishedView.Results.Results = ESManager.Utils.Xml2ESObject.XmlToESView(viewDataDoc.DocumentElement, publishedView.ViewDefn, isFlattened); // From the remote view file
                }
                catch (Exception e)
                {
                    throw new Exception("Error occured while importing published view [" + viewName + "]. Error: " + e.Message);
                }
            }

            return publishedView;
        }

        /// <summary>
        /// Reads the file, passes it through XMLUtils.GetLegalXMLString, and returns the root's
        /// first child as a document of its own. Returns null when the file is missing, fails to
        /// parse or has an empty root.
        /// </summary>
        public static XmlDocument GetViewDefinition(string physicalPath)
        {
            string fileContents = null;

            try
            {
                if (File.Exists(physicalPath))
                {
                    using (StreamReader wsrStream = new StreamReader(physicalPath))
                    {
                        fileContents = wsrStream.ReadToEnd();
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(XMLUtils.GetLegalXMLString(fileContents));

                        if (doc.DocumentElement != null && doc.DocumentElement.FirstChild != null)
                        {
                            string docPortion = doc.DocumentElement.FirstChild.OuterXml;
                            XmlDocument docStructure = new XmlDocument();
                            docStructure.LoadXml(docPortion);

                            return docStructure;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Loads the file as it is and returns the inner XML of the root's second child as a new
        /// document, after passing it through XMLUtils.GetLegalXMLString. Returns null when the
        /// file is missing, the root has fewer than two children, or parsing fails, which includes
        /// inner XML without a single root element.
        /// </summary>
        public static XmlDocument GetViewStructureFromFile(string physicalPath)
        {
            string inner = null;
            try
            {
                if (File.Exists(physicalPath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(physicalPath);

                    if (doc.DocumentElement != null)
                    {
                        if (doc.DocumentElement.ChildNodes.Count < 2)
                        {
                            return null;
                        }
                        inner = doc.DocumentElement.ChildNodes[1].InnerXml;
                        inner = XMLUtils.GetLegalXMLString(inner);
                        XmlDocument docStructure = new XmlDocument();
                        docStructure.LoadXml(inner);

                        return docStructure;
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Reads only the definitions from the same CustomViews layout, without data and without
        /// touching the cache, and returns an empty list when the folder does not exist. Files with
        /// no readable definition are skipped. A flattened view lacking its structure, or a failed
        /// conversion, throws and ends the whole listing.
        /// </summary>
        public static List<ESObjects.ESViewDefn> ESPublishedViewDefnsGet()
        {
            List<ESObjects.ESViewDefn> viewDefns = new List<ESObjects.ESViewDefn>();

            string name = "";
            XmlDocument viewDefnDoc = null;
            XmlAttribute flatAttribute = null;
            bool isFlattened = false;
            bool noDataStructure = false;

            if (string.IsNullOrEmpty(ESWebDataPath))
            {
                throw new Exception("Path to 'ESWebData' directory is unknown.");
            }

            string configFile = Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "CustomViews");
            if (!Directory.Exists(configFile))
            {
                return viewDefns;
            }
            string[] servers = Directory.GetDirectories(configFile);
            foreach (string server in servers)
            {
                string[] cubes = Directory.GetFiles(server);
                foreach (string cube in cubes)
                {
                    name = Path.GetFileNameWithoutExtension(cube);

                    // Get view definition
                    viewDefnDoc = GetViewDefinition(cube);
                    if (viewDefnDoc != null && viewDefnDoc.DocumentElement != null)
                    {
                        // The flags are reset for each file so one view's values do not carry into
                        // the next.
                        isFlattened = false;
                        flatAttribute = viewDefnDoc.DocumentElement.Attributes.GetNamedItem("IsFlattened") as XmlAttribute;
                        bool bIsFlattened = false;

                        if (flatAttribute != null && Boolean.TryParse(flatAttribute.Value, out bIsFlattened))
                        {
                            isFlattened = bIsFlattened;
                        }

                        noDataStructure = false;
                        if (isFlattened)
                        {
                            XmlDocument viewDataDoc = GetViewStructureFromFile(cube);
                            if (viewDataDoc == null)
                            {
                                throw new Exception("Published view [" + name + "] is flattened, but no data structure was found.");
                            }
                            if (viewDataDoc.DocumentElement == null)
                            {
                                throw new Exception("Published view [" + name + "] is flattened, but no data structure was found.");
                            }

                            if (viewDataDoc.DocumentElement.SelectSingleNode("ColumnAttributes") == null)
                            {
                                noDataStructure = true;
                            }
                        }

                        ESObjects.ESViewDefn viewDefn = null;
                        try
                        {
                            viewDefn = ESManager.Utils.Xml2ESObject.XmlToESViewDefn(viewDefnDoc, noDataStructure);
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Error occurred while importing view definition for view [" + name + "]. Error: " + e.Message);
                        }
                        if (viewDefn != null)
                        {
                            viewDefn.IsPublished = true;
                            viewDefn.IsFlattened = isFlattened;
                            viewDefn.MethodName = RenneNia.TextUtils.GenerateWebMethodName(name);
                            viewDefns.Add(viewDefn);
                        }
                    }    
                }
            }

            return viewDefns;
        }

        /// <summary>
        /// Returns the Connect extracts whose schedule says to run now. Each is stamped with the
        /// current UTC time, has RunNow cleared and is saved before it is returned. Skipped
        /// extracts are described in one debug log entry when tracing is on.
        /// </summary>
        public static List<ESObjects.ESViewDefn> ESViewDefnListToProcess()
        {
            List<ESObjects.ESViewDefn> viewDefns = new List<ESObjects.ESViewDefn>();
            StringBuilder strLogDetails = new StringBuilder();

            // Iterates a copy because ESPublishedViewSave removes and re-adds the view in
            // PublishedViews while the loop runs.
            foreach (ESObjects.ESPublishedView publishedView in PublishedViews.Where(x => x.ViewDefn.IsConnectExtract).ToList())
            {
                ESObjects.ESViewDefn viewDefn = publishedView.ViewDefn;
                DateTime dtLastRun;
                // A missing or unparsable last run becomes new DateTime(), which equals
                // DateTime.MinValue.
                if (string.IsNullOrEmpty(viewDefn.ConnectExtractLastRun) || !DateTime.TryParse(viewDefn.ConnectExtractLastRun, out dtLastRun))
                {
                    dtLastRun = new DateTime();
                }

                if (viewDefn.ExportSchedule.ShouldRun(dtLastRun))
                {
                    viewDefns.Add(viewDefn);
                    viewDefn.ConnectExtractLastRun = DateTime.UtcNow.ToString();
                    viewDefn.ExportSchedule.RunNow = false;
                    // Saving inside the loop writes the new last run and the cleared RunNow to
                    // disk before the extract is handed out.
                    ESPublishedViewSave(publishedView);
                }
                else
                {
                    try
                    {
                        // All the logging work sits in a try with an empty catch, so a missing
                        // connection or odd schedule data only loses the log detail.
                        if (_conn.IsTraceEnabled(AppSection.Process, LogLevel.Debug))
                        {
                            strLogDetails.Append("<Export Name=\"").Append(viewDefn.GetMethodName()).Append("\">");
                            strLogDetails.Append("<ScheduleType>").Append(Enum.GetName(typeof(Epoch), viewDefn.ExportSchedule.ScheduleType)).Append("</ScheduleType>");
                            strLogDetails.Append("<Recurring>").Append(viewDefn.ExportSchedule.Recur > 0 ? "true" : "false").Append("</Recurring>");
                            if (viewDefn.ExportSchedule.Recur > 0)
                            {
                                strLogDetails.Append("<RecurInterval>").Append(viewDefn.ExportSchedule.Recur).Append("</RecurInterval>");
                            }
                            strLogDetails.Append("<StartDateTime>").Append(viewDefn.ExportSchedule.StartDateTime != null ? viewDefn.ExportSchedule.StartDateTime.ToString() : "").Append("</StartDateTime>");
                            string lastRun = "";
                            if (!string.IsNullOrEmpty(viewDefn.ConnectExtractLastRun))
                            {
                                try
                                {
                                    // The stored time came from DateTime.UtcNow.ToString(), so it
                                    // parses with an unspecified kind; ToLocalTime treats that as
                                    // UTC and converts it to local time.
                                    DateTime tempDate = DateTime.Parse(viewDefn.ConnectExtractLastRun);
                                    tempDate = tempDate.ToLocalTime();
                                    lastRun = tempDate.ToString();
                                }
                                catch { }
                            }
                            strLogDetails.Append("<LastRun>").Append(lastRun).Append("</LastRun>");
                            strLogDetails.Append("</Export>");
                        }
                    }
                    catch { }
                }
            }

            if (strLogDetails.Length > 0 && ((object)_conn != null))
            {
                _conn.WriteLog(LogLevel.Debug, AppSection.Process, "TM1Connect skipped extracts", strLogDetails.ToString());
            }
                        
            return viewDefns;
        }

        /// <summary>
        /// Sets every Connect extract's last run to DateTime.MinValue as text and saves it; that is
        /// the same value a missing last run gets in ESViewDefnListToProcess.
        /// </summary>
        public static List<ESObjects.ESViewDefn> ESViewDefnListToReset()
        {
            List<ESObjects.ESViewDefn> viewDefns = new List<ESObjects.ESViewDefn>();

            foreach (ESObjects.ESPublishedView publishedView in PublishedViews.Where(x => x.ViewDefn.IsConnectExtract).ToList())
            {
                ESObjects.ESViewDefn viewDefn = publishedView.ViewDefn;
                viewDefn.ConnectExtractLastRun = (DateTime.MinValue).ToString();
                ESPublishedViewSave(publishedView);
            }

            return viewDefns;
        }

        #region VIEW CONFIG
        /// <summary>
        /// One lock guards both the cached view list and the Views.xml config.
        /// </summary>
        private static readonly object _PUBLISHED_VIEWS_MUTEX = new object();        
        private static List<ESPublishedView> _publishedViews;
        private static ESObjects.ESViewConfig _esViewConfig;

        #endregion VIEW CONFIG
        #endregion PUBLISHED VIEWS

        #region STORED proc

        #region CONFIG

        /// <summary>
        /// Loads WebMethods/StoredProcedures.xml on first use, and whenever the cached config or
        /// its list is null, with the same error handling as ODBCConfig.
        /// </summary>
        public static ESObjects.SQLStoredProcConfig StoredProcConfig
        {
            get
            {
                lock (_PUBLISHED_PROC_MUTEX)
                {
                    if (_storedProcConfig == null || _storedProcConfig.PublishedStoredProcs == null)
                    {
                        if ((object)_conn != null)
                            _conn.WriteLog(LogLevel.Info, AppSection.Utility, "Loading published stored procedures...");
                        if (string.IsNullOrEmpty(ESWebDataPath))
                        {
                            _exceptionList.Add(new Exception("Path to 'ESWebData' directory is unknown."));
                            _storedProcConfig = new ESObjects.SQLStoredProcConfig();
                            return _storedProcConfig;
                        }
                        try
                        {
                            _storedProcConfig = ESObjects.SQLStoredProcConfig.Load(Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "StoredProcedures.xml"));
                        }
                        catch (Exception ex)
                        {
                            _exceptionList.Add(ex);
                        }
                        if ((object)_conn != null)
                            _conn.WriteLog(LogLevel.Info, AppSection.Utility, "Published stored procedures loaded");
                    }
                }
                return _storedProcConfig;
            }
        }

        public static List<ESPublishedStoredProc> PublishedStoredProcs
        {
            get
            {
                SQLStoredProcConfig cfg = StoredProcConfig;
                if (cfg == null)
                {
                    return new List<ESPublishedStoredProc>();
                }
                return cfg.PublishedStoredProcs;
            }
        }

        /// <summary>
        /// Compares cleaned names ignoring case, as the ODBC check does.
        /// </summary>
        public static bool SQLPublishedStoredProcExists(ESObjects.SQLStoredProcedureDefn defn)
        {
            bool exists = false;

            lock (_PUBLISHED_PROC_MUTEX)
            {
                ESObjects.SQLStoredProcConfig cfg = StoredProcConfig;
                if (cfg != null && cfg.PublishedStoredProcs != null)
                {
                    exists = cfg.PublishedStoredProcs.Exists(x => (!string.IsNullOrEmpty(x.StoredProcDefn.MethodName) && RenneNia.TextUtils.CleanName(x.StoredProcDefn.MethodName).ToLower() == RenneNia.TextUtils.CleanName(defn.MethodName).ToLower()));
                }
            }

            return exists;
        }

        /// <summary>
        /// Replaces any procedure whose GetMethodName matches ignoring case and rewrites the file;
        /// nothing is written when the config is not loaded.
        /// </summary>
        public static void SQLPublishedStoredProcSave(ESObjects.ESPublishedStoredProc publishedProc)
        {
            if (publishedProc == null || publishedProc.StoredProcDefn == null)
            {
                throw new Exception("Unable to publish stored procedure. No definition supplied.");
            }
            string methodName = publishedProc.StoredProcDefn.GetMethodName();

            lock (_PUBLISHED_PROC_MUTEX)
            {
                ESObjects.SQLStoredProcConfig cfg = StoredProcConfig;
                if (cfg != null && cfg.PublishedStoredProcs != null)
                {
                    cfg.PublishedStoredProcs.RemoveAll(x => x.StoredProcDefn.GetMethodName().ToLower() == methodName.ToLower());
                    cfg.PublishedStoredProcs.Add(publishedProc);
                    cfg.Save(Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "StoredProcedures.xml"));
                }
            }
        }

        /// <summary>
        /// An empty method name does nothing; otherwise entries matching on GetMethodName ignoring
        /// case are removed and the file is rewritten.
        /// </summary>
        public static void SQLPublishedStoredProcDelete(ESObjects.SQLStoredProcedureDefn defn)
        {
            string methodName = defn.GetMethodName();
            if (string.IsNullOrEmpty(methodName))
            {
                return;
            }

            lock (_PUBLISHED_PROC_MUTEX)
            {
                ESObjects.SQLStoredProcConfig cfg = StoredProcConfig;
                if (cfg != null && cfg.PublishedStoredProcs != null)
                {
                    cfg.PublishedStoredProcs.RemoveAll(x => x.StoredProcDefn.GetMethodName().ToLower() == methodName.ToLower());
                    cfg.Save(Path.Combine(ESWebDataPath, "WebMethods" + Path.DirectorySeparatorChar + "StoredProcedures.xml"));
                }
            }
        }

        private static readonly object _PUBLISHED_PROC_MUTEX = new object();
        private static ESObjects.SQLStoredProcConfig _storedProcConfig;

        #endregion STOREDPROC

        #endregion STOREDPROC
    }
}
