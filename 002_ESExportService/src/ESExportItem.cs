/*
 * Runs one view extraction from a cube server to a file in the export directory. Start logs in and
 * creates a temporary view. It then builds and runs a temporary process whose script writes each
 * cell into a server-side blob as an index string, a separator and a value. The blob is downloaded
 * to a working .cma file, parsed into a ViewTable, and written out as QVX, CSV or tab-delimited
 * text. Start holds a static lock for the whole run and reports progress by setting
 * ViewDefn.ConnectExtractStatus and calling ViewDefnUpdate. Cube dimensions are cached in
 * Dimensions; their order fixes the colN names shared by the process columns and the generated
 * script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using ESObjects;
using DrameVel;
using ESManager;
using ESExportService.Classes;
using RenneNia;
using ESExportService.Properties;

namespace ESExportService
{
    /// <summary>
    /// Each instance carries one ViewDefn through the export; ViewDefn must be set before Start or
    /// any path, name or script member is used, because they read it without a null check (except
    /// ExportPath).
    /// </summary>
    public class ESExportItem : ESManager.ESMgrWin
    {
        /// <summary>
        /// Lock to protect the extract processing
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// ESExportItem thread class used for running the extraction threads; also responsible for 
        /// doing the actual export of the data
        /// </summary>
        /// <param name="server"></param>
        public ESExportItem(TM1ConnectServer server) : base(server.ConnectData.GetESConfig())
        {
            // The base class is built from the server's connection configuration before Server is
            // assigned, so the base constructor cannot read Server.
            this.Server = server;
        }

        /// <summary>
        /// TM1 server that will be used for the extraction
        /// </summary>
        public TM1ConnectServer Server { get; set; }

        /// <summary>
        /// ExportPath reads this field directly, so its null check works even when the ViewDefn
        /// property has not been set.
        /// </summary>
        private ESViewDefn _ViewDefn;
        /// <summary>
        /// View for which will be extracted.
        /// </summary>
        public ESViewDefn ViewDefn
        {
            get { return _ViewDefn; }
            set { _ViewDefn = value; }
        }

        /// <summary>
        /// List of cube dimensions
        /// </summary>
        List<ESDimension> Dimensions { get; set; }

        /// <summary>
        /// Should the extraction stop?
        /// </summary>
        private bool ShouldStop { get; set; }
        /// <summary>
        /// Is the extraction running?
        /// </summary>
        public bool IsRunning { get; set; }

        /// <summary>
        /// Prolog section of the export process script
        /// </summary>
        private string ScriptProlog { get; set; }
        /// <summary>
        /// Data section of the export process script
        /// </summary>
        private string ScriptData { get; set; }
        /// <summary>
        /// Epilog section of the export process script
        /// </summary>
        private string ScriptEpilog { get; set; }
        /// <summary>
        /// Metadata section of the export process script
        /// </summary>
        private string ScriptMetaData { get; set; }

        #region File I/O members

        /// <summary>
        /// Working directory
        /// </summary>
        public string WorkingDir
        {
            get { return Server.WorkingDirectory; }
        }
        /// <summary>
        /// Directory where the extracted file will be placed
        /// </summary>
        public string ExportDir
        {
            get { return Server.ExportPath; }
        }
        /// <summary>
        /// The extract filename
        /// </summary>
        public string FileNameNoExt
        {
            get { 
                // When no extract name is set, one is built and written back into ViewDefn, so
                // later reads and the web service update see it; for cube Sales and method Monthly
                // the name becomes Sales_Monthly.
                if(string.IsNullOrEmpty(ViewDefn.ConnectExtractFileName)){
                    ViewDefn.ConnectExtractFileName = CubeName + "_" + MethodName;
                }
                // Keeps any folder part of the stored name and drops only its extension: q1.csv
                // gives q1, and reports\q1.csv gives reports\q1, so the same base name serves the
                // .cma, .qvx, .csv and .txt files.
                return Path.Combine(Path.GetDirectoryName(ViewDefn.ConnectExtractFileName), Path.GetFileNameWithoutExtension(ViewDefn.ConnectExtractFileName)); 
            }
        }
        /// <summary>
        /// Full path of the name of the file created by the temp process.
        /// </summary>
        public string WorkingPath
        {            
            get {
                // The name may carry subfolders, so the parent directory is created on every read;
                // CombineWithinBase throws InvalidOperationException when the name would leave
                // WorkingDir.
                string retVal = CombineWithinBase(WorkingDir, FileNameNoExt + ".cma");
                string parent = Path.GetDirectoryName(retVal);
                if (!Directory.Exists(parent)) {
                    Directory.CreateDirectory(parent);
                }
                return retVal;
            }
        }
        /// <summary>
        /// Full name and path of the name of the file used for extracting the data from TM1
        /// </summary>
        public string ExportPath
        {
            get 
            {
                // QVX is the default; only an ExtractType of csv or txt, in any letter case,
                // changes the extension, so an unknown or empty type still yields a .qvx path.
                string fileExtension = ".qvx";
                if (_ViewDefn != null && !string.IsNullOrEmpty(_ViewDefn.ExtractType))
                {
                    if (_ViewDefn.ExtractType.ToLower() == "csv")
                    {
                        fileExtension = ".csv";
                    }
                    else if (_ViewDefn.ExtractType.ToLower() == "txt")
                    {
                        fileExtension = ".txt";
                    }
                }
                // Like WorkingPath, this creates the parent folder on each read and throws when
                // the name resolves outside ExportDir.
                string retVal = CombineWithinBase(ExportDir, FileNameNoExt + fileExtension); 
                string parent = Path.GetDirectoryName(retVal);
                if (!Directory.Exists(parent)) {
                    Directory.CreateDirectory(parent);
                }
                return retVal;
            }
        }

        /// <summary>
        /// Combines a base directory and a file name, ensuring the result stays within the base directory
        /// </summary>
        /// <param name="baseDir"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static string CombineWithinBase(string baseDir, string fileName)
        {
            // A null base is treated as empty, so the name is then resolved against the current
            // directory.
            string combined = Path.Combine(baseDir ?? string.Empty, fileName);
            // root is the absolute form of the base directory and is what the combined path must
            // start with.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The trailing separator stops a sibling folder from passing the prefix test: with
            // base C:\exp, the path C:\exp2\a.qvx does not start with C:\exp\ and is rejected.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            // GetFullPath collapses .. segments, so a name such as ..\x.cma under base C:\exp
            // becomes C:\x.cma and fails the test; if fileName is absolute, Path.Combine returns
            // it alone and it is checked the same way.
            string full = Path.GetFullPath(combined);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                // The comparison ignores case, so C:\EXP\a.cma counts as inside C:\exp.
                throw new InvalidOperationException("Extract file name [" + fileName + "] resolves outside of directory [" + root + "].");
            }
            // The combined path is returned as built, not the normalized full path used only for
            // the check.
            return combined;
        }

        #endregion
        #region Names

        /// <summary>
        /// View name of the temp view used for the view extraction
        /// </summary>
        public string _tempViewName = "";
        /// <summary>
        /// View name of the view being extracted
        /// </summary>
        public string ViewName
        {
            // ViewName, CubeName and MethodName read the field directly and throw
            // NullReferenceException when no ViewDefn is set.
            get { return _ViewDefn.ViewName; }
        }
        /// <summary>
        /// The name of the cube from which the data will be extracted
        /// </summary>
        public string CubeName
        {
            get { return _ViewDefn.CubeName; }
        }
        public string MethodName
        {
            get { return _ViewDefn.MethodName; }
        }

        #endregion

        /// <summary>
        /// Web reference to the server that is serving up the view definitions for the extraction
        /// </summary>
        private WebServiceManager _WebRef = null;
        /// <summary>
        /// Create/retrieve the web reference to the server that is serving up the view definitions for the extraction
        /// </summary>
        /// <returns></returns>
        public WebServiceManager Web()
        {
            // The manager is cached and rebuilt only when there is none yet or when the URL made
            // from Server.Uri differs from the cached one.
            try
            {
                // With no server or an empty Uri nothing is built and null is returned, so callers
                // that chain ViewDefnUpdate onto Web() need a configured Uri.
                if (Server != null && !string.IsNullOrEmpty(Server.Uri))
                {
                    if (_WebRef == null || WebServiceManager.MakeUrl(Server.Uri) != _WebRef.URL)
                    {
                        // Integrated authentication is requested when AuthenticationType equals
                        // integrated in any letter case.
                        _WebRef = new WebServiceManager(Server.Uri, (Server.ConnectData.AuthenticationType.ToLower() == "integrated"));
                    }
                    return _WebRef;
                }
            }
            catch (Exception ex)
            {
                // Construction errors are logged and swallowed; the method then falls through and
                // returns null.
                ESTraceLog.AddItem(ex, "Failed to Create Web Reference", EventLogEntryType.Error);
            }
            return null;
        }
        /// <summary>
        /// Main procedural entry point for this class; main extraction process
        /// </summary>
        public void Start()
        {
            // Clearing the flag first means a Stop from an earlier run does not cancel this one; a
            // Stop that arrives before this line is lost.
            ShouldStop = false;
            // The start time is taken before waiting on the lock, so the elapsed seconds in the
            // completion log include time spent queued behind another export.
            DateTime start = DateTime.Now;
            ESTraceLog.AddItem("View export started. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
            // Lock the process so that only one export runs at a time
            lock (locker)
            {
                // Declared outside the try so the finally block can delete the blob, and only once
                // TM1BlobCreate has returned and blobCreated is true.
                string blobName = "";
                bool blobCreated = false;
                try
                {
                    // The status is sent to the web service before any work, so a viewer sees
                    // Exporting Data while the run is in progress.
                    ViewDefn.ConnectExtractStatus = "Exporting Data";
                    Web().ViewDefnUpdate(ViewDefn);
                    if (!Directory.Exists(ExportDir))
                    {
                        Directory.CreateDirectory(ExportDir);
                    }
                    bool ret = false;
                    // The directory is checked again after the create attempt; when it is still
                    // missing the export is skipped, but the failure branch below still runs.
                    bool exportPathExists = Directory.Exists(ExportDir);
                    if (!exportPathExists)
                    {
                        ESTraceLog.AddItem("Directory [" + ExportDir + "] does not exist or cannot be accessed. Export aborted.", EventLogEntryType.Information);
                    }
                    // Login returns true at once when already connected, so a connection shared
                    // through CloneConnection is reused.
                    bool loginResult = Login();
                    if (!loginResult)
                    {
                        ESTraceLog.AddItem("Unable to login. Export aborted.", EventLogEntryType.Information);
                    }
                    if (ShouldStop)
                    {
                        ESTraceLog.AddItem("Export stopped.", EventLogEntryType.Information);
                    }
                    // All three checks gate the server work; any false value sends control
                    // straight to the status handling below with ret still false.
                    if (exportPathExists && !ShouldStop && loginResult)
                    {
                        // This sets _tempViewName, which the script, the process datasource and
                        // TM1DeleteView all rely on, so it has to run before CreateExportScript.
                        bool tempViewCreated = TM1CreateView();
                        if (!tempViewCreated)
                        {
                            ESTraceLog.AddItem("Unable to create view. Export aborted.", EventLogEntryType.Information);
                        }
                        if (!ShouldStop && tempViewCreated)
                        {
                            //Remove the work file in case it already exists, since we test for existence to determine
                            //whether the export succeeded or not.
                            try
                            {
                                if (File.Exists(WorkingPath))
                                {
                                    File.Delete(WorkingPath);
                                }
                            }
                            catch (Exception ex)
                            {
                                // The original error is kept as the inner exception and the outer
                                // catch marks the export Failed.
                                throw new Exception("Unable to delete existing CMA file [" + WorkingPath + "]. View name: [" + ViewDefn.GetMethodName() + "].", ex);
                            }
                            if (!ShouldStop)
                            {
                                // A new GUID per run keeps concurrent or repeated runs from
                                // sharing a blob.
                                blobName = string.Format("{0}", Guid.NewGuid().ToString());
                                // The blob exists before the script is built, because the
                                // generated process writes its output to it by name.
                                base.Api.TM1BlobCreate(blobName);
                                blobCreated = true;
                                // The script gets the name with .blb appended, while the download
                                // and TM1BlobDelete use the bare GUID.
                                if (CreateExportScript(string.Format("{0}.blb", blobName)))
                                {
                                    ret = OnStart(string.Format("{0}.blb", blobName));
                                }
                                else
                                {
                                    ESTraceLog.AddItem("Unable to create export script. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                                }
                            }
                            // Deletion settings are reloaded before each read of RemoveTM1Views;
                            // the view is kept when the setting is anything but true or when
                            // running in debug mode.
                            Program.GetDeletionSettings();
                            if (Settings.Default.RemoveTM1Views.ToLower() == "true" && !Program.IsDebug)
                            {
                                TM1DeleteView();
                            }
                        }
                    }

                    // Success needs both a true result and the status Complete, which only the
                    // export methods set; any other combination goes to failure handling.
                    if (!ret || ViewDefn.ConnectExtractStatus != "Complete")
                    {
                        // No Records is set by ImportCmaFileToViewRows when no working file
                        // exists; it is kept and logged as information, while every other status
                        // is overwritten with Failed.
                        if (ViewDefn.ConnectExtractStatus != "No Records")
                        {
                            ViewDefn.ConnectExtractStatus = "Failed";
                            ESTraceLog.AddItem("Extraction process ended in error - Removing export File. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Error);
                        }
                        else
                        {
                            ESTraceLog.AddItem("Extraction process returned no data. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                        }
                        // The final status is reported whether the run failed or returned no data.
                        Web().ViewDefnUpdate(ViewDefn);
                        // The export file is removed on failure and on No Records unless
                        // RetainOldExportsOnFailure is set, so a stale file from an earlier run
                        // does not look current.
                        if (!Settings.Default.RetainOldExportsOnFailure)
                        {
                            if (File.Exists(ExportPath))
                            {
                                File.Delete(ExportPath);
                            }
                        }
                    }
                    else { ESTraceLog.AddItem("View export completed. View name: [" + ViewDefn.GetMethodName() + "]. Seconds elapsed: [" + DateTime.Now.Subtract(start).TotalSeconds + "].", EventLogEntryType.Information); }
                }
                catch (System.Exception ex)
                {
                    // Any exception in the export is logged here; the status update is tried once
                    // more and its own failure is ignored so the finally block still runs.
                    ESTraceLog.AddItem(ex, "Error during view export. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Error);
                    try
                    {
                        ViewDefn.ConnectExtractStatus = "Failed";
                        Web().ViewDefnUpdate(ViewDefn);
                    }
                    catch { }
                }
                finally
                {
                    try
                    {
                        // The working file is removed after every run, and delete errors are
                        // ignored so blob cleanup still runs.
                        if (File.Exists(WorkingPath)) { File.Delete(WorkingPath); }
                    }
                    catch { }
                    try
                    {
                        // blobCreated is set only after TM1BlobCreate succeeds, so no delete is
                        // tried for a blob that was never made.
                        if (blobCreated)
                            base.Api.TM1BlobDelete(blobName);
                    }
                    catch{}
                }
            }
            // IsRunning is cleared after the lock is released, on both success and failure,
            // because the try block handles its own exceptions.
            IsRunning = false;
        }

        /// <summary>
        /// Called by the service to stop the extract
        /// </summary>
        public void Stop()
        {
            // Only sets the flag; steps and read loops check it between operations, so a running
            // server process or blob download finishes before the stop takes effect.
            ShouldStop = true;
        }

        /// <summary>
        /// Processes the export after the TM1 process creation.
        /// </summary>
        /// <returns></returns>
        private bool OnStart(string blobName)
        {
            // Runs the process that fills the blob, downloads the blob into the working .cma file,
            // then hands off to ProcessCmaFile for parsing and export.
            if (!ShouldStop)
            {
                if (RunExportScript())
                {
                    string tempRevFile = WorkingPath;

                    DateTime start = DateTime.Now;
                    ESManager.ESTraceLog.AddItem("Writing blob to working file. View name: [" + ViewDefn.GetMethodName() + "]", EventLogEntryType.Information);
                    // The .blb suffix added for the script is stripped again because the blob API
                    // takes the bare name.
                    bool blobWritten = WriteBlobToFile(blobName.Replace(".blb",string.Empty), tempRevFile);

                    ESManager.ESTraceLog.AddItem("Finished writing blob to working file. View name: [" +
                        ViewDefn.GetMethodName() + "]. Seconds elapsed: [" +
                        DateTime.Now.Subtract(start).TotalSeconds + "].", EventLogEntryType.Information);

                    // WriteBlobToFile returns true whenever its call returns; a download error
                    // arrives as an exception and is handled by the catch in Start.
                    if (blobWritten)
                    {
                        return ProcessCmaFile();
                    }
                    else
                    {
                        ESTraceLog.AddItem("Unable to run export script. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                    }
                }
                else
                {
                    ESTraceLog.AddItem("Unable to run export script. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieve a blob from the server and write it to the filesystem
        /// </summary>
        /// <param name="blobName"></param>
        /// <param name="workingPath"></param>
        /// <returns></returns>
        private bool WriteBlobToFile(string blobName, string workingPath)
        {
            // The third argument is passed as given; any failure of the download call propagates
            // to the caller instead of returning false.
            base.Api.TM1BlobContentWriteToFile(blobName, workingPath, 8192);
            return true;
        }

        /// <summary>
        /// For debug use; main extraction process run more synchronously than the service version;
        /// View the console for logging data.
        /// </summary>
        /// <returns></returns>
        public bool OnStartDebug()
        {
            // Console-driven variant for debug runs: it runs the export script and then reads
            // whatever file is at WorkingPath, logging timings to the main form.
            Program._MainForm.SetConsoleText("Begin -> RunExportScript()");
            DateTime start = DateTime.UtcNow;
            if (!ShouldStop && RunExportScript())
            {
                TimeSpan ts = DateTime.UtcNow - start;
                Program._MainForm.SetConsoleText("End -> RunExportScript() : Seconds to complete " + ts.TotalSeconds.ToString() + Environment.NewLine);
                //Import the cma file into a ViewTable
                if (File.Exists(WorkingPath))
                {
                    FileInfo fi = new FileInfo(WorkingPath);
                    // The file size picks the route: a working file over 500000 bytes, for example
                    // 600000, is loaded into a full ViewTable and written as QVX, while a smaller
                    // one goes through the streaming import.
                    if(fi == null || fi.Length > 500000){
                        Program._MainForm.SetConsoleText("Begin -> ImportCmaFileToViewRows()");
                        start = DateTime.UtcNow;
                        ViewTable t = ImportCmaFileToViewRows();
                        ts = DateTime.UtcNow - start;
                        Program._MainForm.SetConsoleText("End -> ImportCmaFileToViewRows() : Seconds to complete " + ts.TotalSeconds.ToString() + Environment.NewLine);

                        // QVX output is written only when the import produced a table and no stop
                        // was requested.
                        if (!ShouldStop && t != null)
                        {
                            Program._MainForm.SetConsoleText("Begin -> ExportViewTableToQvx()");
                            start = DateTime.UtcNow;
                            //Process the ViewTable and write to a QVX file
                            ExportViewTableToQvx(t);
                            ts = DateTime.UtcNow - start;
                            Program._MainForm.SetConsoleText("End -> ExportViewTableToQvx() : Seconds to complete " + ts.TotalSeconds.ToString() + Environment.NewLine);
                            Program._MainForm.SetConsoleText("_________________________________________________________________" + Environment.NewLine);
                            return true;
                        }
                        Program._MainForm.SetConsoleText("End -> ImportCmaFileToViewRows() : FAILED" + Environment.NewLine);
                        Program._MainForm.SetConsoleText("_________________________________________________________________" + Environment.NewLine);
                    }
                    else
                    {
                        Program._MainForm.SetConsoleText("Begin -> ImportCsvFileToQmaStream()");
                        start = DateTime.UtcNow;
                        // This branch returns true whatever ImportCsvFileToQvxStream reports; a
                        // false result only adds a FAILED line to the console.
                        if (!ImportCsvFileToQvxStream())
                        {
                            Program._MainForm.SetConsoleText("End -> ImportCmaFileToQvxStream() : FAILED" + Environment.NewLine);
                            Program._MainForm.SetConsoleText("_________________________________________________________________" + Environment.NewLine);
                        }
                        ts = DateTime.UtcNow - start;
                        Program._MainForm.SetConsoleText("End -> ImportCsvFileToQvxStream() : Seconds to complete " + ts.TotalSeconds.ToString() + Environment.NewLine);
                        Program._MainForm.SetConsoleText("_________________________________________________________________" + Environment.NewLine);
                        return true;
                    }
                }
                else
                {
                    Program._MainForm.SetConsoleText("End -> Failed to locate working file : FAILED" + Environment.NewLine);
                    Program._MainForm.SetConsoleText("_________________________________________________________________" + Environment.NewLine);
                }
            }
            else
            {
                Program._MainForm.SetConsoleText("End -> RunExportScript() : FAILED" + Environment.NewLine);
                Program._MainForm.SetConsoleText("_________________________________________________________________" + Environment.NewLine);
            }
            return false;
        }

        /// <summary>
        /// Load the CMA file into a view defn
        /// </summary>
        /// <returns></returns>
        protected ViewTable ImportCmaFileToViewRows()
        {
            // When called from Start, the lock is already held by the same thread and the
            // reentrant lock is entered again without blocking.
            lock (locker)
            {
                try
                {
                    if(File.Exists(WorkingPath)){
                        // Dimensions must load before CreateTable; if they fail, the method logs
                        // and returns null.
                        if(LoadCubeDimensions())
                        {
                            DateTime start = DateTime.Now;
                            ESTraceLog.AddItem("Importing CMA file. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);

                            // The table's columns come from the view definition and the server's
                            // subsets, so records can be matched to them by AddRow.
                            ViewTable retVal = CreateTable();
                            if (retVal != null)
                            {
                                #region Load the Rev file into the ViewTable

                                using (StreamReader sr = new StreamReader(WorkingPath))
                                {
                                    string row = null;
                                    bool isNewRow = false;
                                    int linesProcessed = 0;
                                    // Character 3 is what the generated script appends with
                                    // CHAR(3) at the end of every record, so it marks a complete
                                    // record.
                                    string lineDelineator = Char.ConvertFromUtf32(0x3).ToString();
                                    while (!ShouldStop)
                                    {
                                        // A null read is end of file and ends the loop normally;
                                        // the logged count is one less than the records processed.
                                        row = sr.ReadLine();
                                        if (row == null)
                                        {
                                            ESTraceLog.AddItem("Empty line encountered in the CMA file. Lines processed: " + (linesProcessed - 1).ToString() + ".", EventLogEntryType.Information);
                                            break;
                                        }
                                        //TM1 return results that are greater than 255 characters long will be on multiple lines.
                                        //This code identifies the condition and concatenates the lines into a single row for processing.
                                        while (!row.EndsWith(lineDelineator + "\""))
                                        {
                                            // ReadLine drops line breaks, so pieces of a split
                                            // record are joined without them; reaching end of file
                                            // inside a record leaves a partial row that is still
                                            // passed on.
                                            string rowNext = sr.ReadLine();
                                            if (rowNext == null) { break; }
                                            row += rowNext;
                                        }
                                        // Counts records, not physical lines, because split
                                        // records were joined above.
                                        linesProcessed++;
                                        //Remove whitespace and incompatible line feeds
                                        row = row.Replace("\"", "");
                                        row = row.Replace("\r\n", "\n");
                                        // After quotes and the end marker are removed, a record
                                        // written as the index string, ";" and the value, such as
                                        // 4|17,2";"105.5, reaches AddRow as 4|17,2;105.5.
                                        row = row.Replace(lineDelineator, "");

                                        //Add row to view table
                                        ViewRow workingRow = retVal.AddRow(row, ref isNewRow);
                                        // One record that cannot be placed abandons the whole
                                        // import: the table is dropped and null is returned.
                                        if (workingRow == null)
                                        {
                                            ESTraceLog.AddItem("Unable to add row to the table. Lines processed: " + (linesProcessed - 1).ToString() + ". View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                                            retVal = null;
                                            break;
                                        }
                                    }
                                }
                                int rows = 0;
                                if (retVal != null)
                                {
                                    rows = retVal.RowCount();
                                }
                                // The row count is taken after the loop, so it is 0 when the
                                // import was abandoned.
                                ESTraceLog.AddItem("Finished importing CMA file. View name: [" + ViewDefn.GetMethodName() + "]. Rows added: " + rows + ". Seconds elapsed: [" + DateTime.Now.Subtract(start).TotalSeconds + "].", EventLogEntryType.Information);
                                return retVal;
                            }
                            else
                            {
                                ESTraceLog.AddItem("Unable to create records table from view definition. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                            }
                            #endregion
                        }
                        else
                        {
                            ESTraceLog.AddItem("Could not load cube dimensions. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                        }
                    }
                    else
                    {
                        // A missing working file is treated as no data rather than failure, and
                        // Start keeps the No Records status.
                        ESTraceLog.AddItem("Working file does not exist or could not be accessed. Full path [" + WorkingPath + "]. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                        ViewDefn.ConnectExtractStatus = "No Records";
                    }
                }
                catch (Exception ex)
                {
                    ESTraceLog.AddItem(ex, "Error while importing the CMA file", EventLogEntryType.Error);
                }
                // Reached on every path except a successful table build, including caught
                // exceptions.
                return null;
            }
        }

        /// <summary>
        /// Select the proper export method to use
        /// </summary>
        /// <returns></returns>
        protected bool ProcessCmaFile()
        {
            // Parses the working file once, then picks the writer from ExtractType: csv and txt in
            // any letter case select their writers, and any other value or an empty one writes
            // QVX.
            var viewTable = ImportCmaFileToViewRows();
            if (!ShouldStop)
            {
                if (viewTable != null)
                {
                    // With no view definition set, no writer is chosen and the method returns
                    // false.
                    if (_ViewDefn != null)
                    {
                        if (!string.IsNullOrEmpty(_ViewDefn.ExtractType))
                        {
                            switch (_ViewDefn.ExtractType.ToLower())
                            {
                                case "csv":
                                    {
                                        return ExportViewTableToCsv(viewTable);
                                    }
                                case "txt":
                                    {
                                        return ExportViewTableToTxt(viewTable);
                                    }
                                default:
                                    {
                                        return ExportViewTableToQvx(viewTable);
                                    }
                            }
                        }
                        return ExportViewTableToQvx(viewTable);
                    }
                }
                else { ESTraceLog.AddItem("No data rows returned after processing the CMA file. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information); }
            }
            else { return false; }
            return false;
        }

        /// <summary>
        /// Streams the working file into a QVX file while reading, so the table never holds more
        /// than the row being filled and the one waiting to be written; Start does not call it.
        /// </summary>
        protected bool ImportCsvFileToQvxStream()
        {
            lock (locker)
            {
                try
                {
                    if (File.Exists(WorkingPath))
                    {
                        if(LoadCubeDimensions())
                        {
                            // Status and last-run time are sent before conversion so the web
                            // service shows the step in progress.
                            ViewDefn.ConnectExtractStatus = "Converting to QVX";
                            ViewDefn.ConnectExtractLastRun = DateTime.UtcNow.ToString();
                            Web().ViewDefnUpdate(ViewDefn);

                            #region Load the Rev file into the ViewTable

                            ViewTable retVal = CreateTable();
                            QvxDocument output = new QvxDocument(MethodName);
                            FileStream outStream = null;
                            // The reader is closed only after the loop and the QVX file are
                            // finished.
                            StreamReader sr = new StreamReader(WorkingPath);
                            bool firstTime = true;
                            bool isNewRow = false;
                            ViewRow currRow = null;
                            ViewRow prevRow = null;
                            string lineDelineator = Char.ConvertFromUtf32(0x3).ToString();
                            string line = null;
                            while (!ShouldStop)
                            {
                                line = sr.ReadLine();
                                if(line == null) { break; }
                                //TM1 return results that are greater than 255 characters long will be on multiple lines.
                                //This code identifies the condition and concatenates the lines into a single row for processing.
                                while (!line.EndsWith(lineDelineator + "\""))
                                {
                                    string lineNext = sr.ReadLine();
                                    if (lineNext == null) { break; }
                                    line += lineNext;
                                }
                                //Remove whitespace and incompatible line feeds
                                line = line.Replace("\"", "");
                                line = line.Replace("\r\n", "\n");
                                line = line.Replace(lineDelineator, "");
                                //Add row to view table
                                ViewRow workingRow = retVal.AddRow(line, ref isNewRow);
                                // A row is written only once a different row appears: for records
                                // A1, A2, B1, where AddRow returns row A twice, A is written and
                                // removed when B1 arrives.
                                if (prevRow != workingRow)
                                {
                                    prevRow = currRow;
                                }
                                currRow = workingRow;
                                // Requiring two rows in the table means the row just added is
                                // never written while it may still receive values.
                                if (retVal.RowCount() > 1 && prevRow != null)
                                {
                                    if (firstTime)
                                    {
                                        // Headers come from the first completed row and must be
                                        // added before BeginWriteQvxFile opens the stream.
                                        AddQvxFieldHeaders(output, retVal, prevRow);
                                        outStream = output.BeginWriteQvxFile(ExportPath);
                                        firstTime = false;
                                    }
                                    if (outStream != null)
                                    {
                                        output.WriteRow(outStream, new QvxRow(prevRow.Values));
                                        // Each written row is removed so the table never holds
                                        // more than the current and pending rows. The last row
                                        // read is written after the loop ends.
                                        retVal.RemoveRow(prevRow);
                                    }
                                }
                            }
                            // The last row never meets the two-row condition in the loop, so it is
                            // written here; for a single-row file the headers are also created
                            // here.
                            if (!ShouldStop && currRow != null)
                            {
                                if (firstTime)
                                {
                                    AddQvxFieldHeaders(output, retVal, currRow);
                                    outStream = output.BeginWriteQvxFile(ExportPath);
                                    firstTime = false;
                                }
                                output.WriteRow(outStream, new QvxRow(currRow.Values));
                                retVal.RemoveRow(currRow);
                            }
                            // Closes the QVX stream opened on the first write.
                            output.EndWriteQvxFile(outStream);
                            sr.Close();

                            #endregion
                            // The file name sent back to the web service keeps its name relative
                            // to the export folder, with the extension of the QVX writer's file.
                            ViewDefn.ConnectExtractFileName = FileNameNoExt + Path.GetExtension(output.QvxFilePath);
                            // The reported size comes from the QVX writer rather than from the
                            // file system.
                            ViewDefn.ConnectExtractFileSize = output.QvxFileLength;
                            ViewDefn.ConnectExtractStatus = "Complete";
                            ViewDefn.ConnectExtractLastRun = DateTime.UtcNow.ToString();
                            Web().ViewDefnUpdate(ViewDefn);
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ESTraceLog.AddItem(ex, "Error while importing the CSV file", EventLogEntryType.Error);
                }
                return false;
            }
        }

        /// <summary>
        /// Adds one QVX field header for each column of the given row
        /// </summary>
        private static void AddQvxFieldHeaders(QvxDocument output, ViewTable table, ViewRow row)
        {
            // Each column becomes a UTF-8 (code page 65001), zero-terminated text field whose null
            // representation is QVX_NULL_NEVER, so numeric values are carried as text too.
            foreach (var col in row.Columns)
            {
                QvxFieldHeader head = new QvxFieldHeader();
                head.BigEndian = false;
                head.ByteWidth = 1;
                head.CodePage = "65001";
                head.Extent = QvxFieldHeader.QvxFieldExtent.QVX_ZERO_TERMINATED;
                head.FixPointDecimals = 0;
                head.NullRepresentation = QvxFieldHeader.QvxNullRepresentation.QVX_NULL_NEVER;
                head.Type = QvxFieldHeader.QvxFieldType.QVX_TEXT;
                // A column index past the table's named columns gets the placeholder name -, so
                // the header count always matches the row's column count.
                if (col.Index >= table.ColumnCount())
                {
                    head.FieldName = "-";
                }
                else
                {
                    head.FieldName = table.ColumnNames().ElementAt(col.Index);
                }
                output.AddFieldHeader(head);
            }
        }

        /// <summary>
        /// Export the ViewTable to a QVX file
        /// </summary>
        /// <param name="rows"></param>
        /// <returns></returns>
        protected bool ExportViewTableToQvx(ViewTable rows)
        {
            try
            {
                DateTime start = DateTime.Now;
                ESTraceLog.AddItem("Exporting to QVX. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                // The status reflects the conversion step before any checks, so it is sent even
                // when the checks below fail.
                ViewDefn.ConnectExtractStatus = "Converting to QVX";
                ViewDefn.ConnectExtractLastRun = DateTime.UtcNow.ToString();
                Web().ViewDefnUpdate(ViewDefn);
                bool dims = LoadCubeDimensions();
                // A missing table, failed dimension load or empty table each stop the export with
                // false; the cases are logged one by one below.
                if (rows == null || !dims || rows.RowCount() < 1)
                {
                    if (rows == null)
                    {
                        ESTraceLog.AddItem("Error occurred while creating QVX file. No rows supplied. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                    }
                    if (!dims)
                    {
                        ESTraceLog.AddItem("Error occurred while creating QVX file. Could not load cube dimensions. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                    }
                    if (rows.RowCount() < 1)
                    {
                        ESTraceLog.AddItem("Error occurred while creating QVX file. Row count is 0. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                    }
                    return false;
                }

                QvxDocument output = new QvxDocument(FileNameNoExt);
                // Only the plain cube datasource type is exported; the subset type and any other
                // type log an error and return false.
                switch (Server.ProcType)
                {
                    case ESProcessDatasourceType.DsTm1:
                        {
                            #region store results (GET)
                            // With no row dimensions, no rows or headers are added, but the empty
                            // document is still written and marked Complete.
                            if (rows.RowDimensionCount > 0)
                            {
                                bool disclaimerLogged = false;
                                bool first = true;
                                foreach (ViewRow row in rows.Rows)
                                {
                                    if (first)
                                    {
                                        // Headers are built from the first row only, so every row
                                        // is assumed to have the same column layout.
                                        AddQvxFieldHeaders(output, rows, row);
                                        first = false;
                                    }
                                    // All rows are added to the in-memory document before anything
                                    // is written, so memory grows with the extract.
                                    output.AddDataRow(new QvxRow(row.Values));
                                    // The one-gigabyte check only logs once as a warning; the
                                    // export goes on.
                                    if (output.QvxFileLength > 1000000000) //1 gigabyte
                                    {
                                        if (!disclaimerLogged)
                                        {
                                            ESTraceLog.AddItem("WARNING: In-memory QVX document has exceeded one gigabyte in size. Total row count: " + rows.RowCount() + ". View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                                            disclaimerLogged = true;
                                        }
                                    }
                                }
                            }
                            #endregion
                        } break;
                    case ESProcessDatasourceType.DsTm1Subsets:
                        {
                            ESTraceLog.AddItem("Subsets not supported", EventLogEntryType.Error);
                            return false;
                        }
                    default:
                        ESTraceLog.AddItem("Unknown datasource type", EventLogEntryType.Error);
                        return false;
                }

                // WriteQvxFile writes the whole document to ExportPath in one call after the loop.
                output.WriteQvxFile(ExportPath);
                // The stored file name keeps only the name relative to the export folder plus the
                // extension of the file the QVX writer made.
                ViewDefn.ConnectExtractFileName = FileNameNoExt + Path.GetExtension(output.QvxFilePath);
                ViewDefn.ConnectExtractFileSize = output.QvxFileLength;
                ViewDefn.ConnectExtractStatus = "Complete";
                ViewDefn.ConnectExtractLastRun = DateTime.UtcNow.ToString();
                Web().ViewDefnUpdate(ViewDefn);
                ESTraceLog.AddItem("Finished exporting to QVX. View name: [" + ViewDefn.GetMethodName() + "]. Seconds elapsed: [" + DateTime.Now.Subtract(start).TotalSeconds + "].", EventLogEntryType.Information);
                return true;
            }
            catch (System.Exception ex)
            {
                ESTraceLog.AddItem(ex, "Error while creating the QVX file", EventLogEntryType.Error);
            }
            return false;
        }

        /// <summary>
        /// Export the ViewTable to a CSV file
        /// </summary>
        /// <param name="rows"></param>
        /// <returns></returns>
        protected bool ExportViewTableToCsv(ViewTable rows)
        {
            try
            {
                DateTime start = DateTime.Now;
                ESTraceLog.AddItem("Exporting to CSV. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                ViewDefn.ConnectExtractStatus = "Converting to CSV";
                ViewDefn.ConnectExtractLastRun = DateTime.UtcNow.ToString();
                Web().ViewDefnUpdate(ViewDefn);
                bool dims = LoadCubeDimensions();
                if (rows == null || !dims || rows.RowCount() < 1)
                {
                    if (rows == null)
                    {
                        ESTraceLog.AddItem("Error occurred while creating CSV file. No rows supplied. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                    }
                    if (!dims)
                    {
                        ESTraceLog.AddItem("Error occurred while creating CSV file. Could not load cube dimensions. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                    }
                    if (rows.RowCount() < 1)
                    {
                        ESTraceLog.AddItem("Error occurred while creating CSV file. Row count is 0. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                    }
                    return false;
                }

                long bytesRead = 0;
                long rowsRead = 0;
                switch (Server.ProcType)
                {
                    case ESProcessDatasourceType.DsTm1:
                        {
                            #region store results (GET)
                            // The using block disposes the writer before the status update, even
                            // when a row write throws.
                            using (CsvFileWriter writer = new CsvFileWriter(ExportPath))
                            {
                                if (rows.RowDimensionCount > 0)
                                {
                                    // AutoFlush writes each row through at once, so
                                    // BaseStream.Length below matches what is on disk.
                                    writer.AutoFlush = true;
                                    bool first = true;
                                    foreach (ViewRow row in rows.Rows)
                                    {
                                        CsvRow csvRow;
                                        if (first)
                                        {
                                            csvRow = new CsvRow();
                                            foreach (var col in row.Columns)
                                            {
                                                string colName = "";
                                                if (col.Index >= rows.ColumnCount())
                                                {
                                                    colName = "-";
                                                }
                                                else
                                                {
                                                    colName = rows.ColumnNames().ElementAt(col.Index);
                                                }
                                                csvRow.Add(colName);
                                            }
                                            // The header row passes null as the second argument
                                            // and data rows pass the table, so CsvFileWriter
                                            // receives the table only for data rows.
                                            writer.WriteRow(csvRow, null);
                                            first = false;
                                        }
                                        csvRow = new CsvRow();
                                        csvRow.AddRange(row.Values);
                                        writer.WriteRow(csvRow, rows);
                                        rowsRead++;
                                    }
                                    // The size is read after the last row while the stream is
                                    // still open; it stays 0 when there are no row dimensions.
                                    bytesRead = writer.BaseStream.Length;
                                }
                            }
                            #endregion
                            break;
                    }
                    case ESProcessDatasourceType.DsTm1Subsets:
                    {
                        ESTraceLog.AddItem("Subsets not supported", EventLogEntryType.Error);
                        return false;
                    }
                    default:
                        ESTraceLog.AddItem("Unknown datasource type", EventLogEntryType.Error);
                        return false;
                }

                // Unlike the QVX export, ConnectExtractFileName is not updated; only size, status
                // and last-run time are.
                ViewDefn.ConnectExtractFileSize = bytesRead;
                ViewDefn.ConnectExtractStatus = "Complete";
                ViewDefn.ConnectExtractLastRun = DateTime.UtcNow.ToString();
                Web().ViewDefnUpdate(ViewDefn);
                ESTraceLog.AddItem("Finished exporting to CSV. View name: [" + ViewDefn.GetMethodName() + "]. Total rows: [" + rowsRead + "]. Seconds elapsed: [" + DateTime.Now.Subtract(start).TotalSeconds + "].", EventLogEntryType.Information);
                return true;
            }
            catch (System.Exception ex)
            {
                ESTraceLog.AddItem(ex, "Error while creating the CSV file", EventLogEntryType.Error);
            }
            return false;
        }

        /// <summary>
        /// Export the ViewTable to a Tab Delimited Text file
        /// </summary>
        /// <param name="rows"></param>
        /// <returns></returns>
        protected bool ExportViewTableToTxt(ViewTable rows)
        {
            try
            {
                DateTime start = DateTime.Now;
                ESTraceLog.AddItem("Exporting to TXT. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                ViewDefn.ConnectExtractStatus = "Converting to TXT";
                ViewDefn.ConnectExtractLastRun = DateTime.UtcNow.ToString();
                Web().ViewDefnUpdate(ViewDefn);
                bool dims = LoadCubeDimensions();
                if (rows == null || !dims || rows.RowCount() < 1)
                {
                    if (rows == null)
                    {
                        ESTraceLog.AddItem("Error occurred while creating TXT file. No rows supplied. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                    }
                    if (!dims)
                    {
                        ESTraceLog.AddItem("Error occurred while creating TXT file. Could not load cube dimensions. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                    }
                    if (rows.RowCount() < 1)
                    {
                        ESTraceLog.AddItem("Error occurred while creating TXT file. Row count is 0. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                    }
                    return false;
                }
                long bytesRead = 0;
                long rowsRead = 0;
                switch (Server.ProcType)
                {
                    case ESProcessDatasourceType.DsTm1:
                        {
                            #region store results (GET)
                            // Header and data lines are joined with tabs and written one line each
                            // by WriteLine.
                            using (StreamWriter writer = new StreamWriter(ExportPath))
                            {
                                if (rows.RowDimensionCount > 0)
                                {
                                    writer.AutoFlush = true;
                                    bool first = true;
                                    foreach (ViewRow row in rows.Rows)
                                    {
                                        if (first)
                                        {
                                            string csvRow = "";
                                            int colIndex = 0;
                                            int lastCol = row.Columns.Count();
                                            foreach (var col in row.Columns)
                                            {
                                                string colName = "";
                                                if (col.Index >= rows.ColumnCount())
                                                {
                                                    colName = "-";
                                                }
                                                else
                                                {
                                                    colName = rows.ColumnNames().ElementAt(col.Index);
                                                }
                                                csvRow += colName;
                                                // A tab goes between names but not after the last
                                                // one: three columns give a\tb\tc.
                                                if (colIndex < lastCol - 1) { csvRow += "\t"; }
                                                colIndex++;
                                            }
                                            writer.WriteLine(csvRow);
                                            first = false;
                                        }
                                        string delimLine = "";
                                        int valIndex = 0;
                                        int lastVal = row.Values.Count();
                                        foreach (var val in row.Values)
                                        {
                                            // An empty value in a numeric column is written as 0
                                            // and stays empty in any other column; the type comes
                                            // from the table column at the same position as the
                                            // value.
                                            if (string.IsNullOrEmpty(val))
                                            {
                                                if (rows.Columns.ElementAt(valIndex).MemberType == ESMemberType.Numeric)
                                                {
                                                    delimLine += "0";
                                                }
                                                else
                                                {
                                                    delimLine += val;
                                                }
                                            }
                                            else
                                            {
                                                delimLine += val;
                                            }
                                            // Like the header, values are tab-separated with no
                                            // trailing tab.
                                            if (valIndex < lastVal - 1) { delimLine += "\t"; }
                                            valIndex++;
                                        }
                                        writer.WriteLine(delimLine);
                                        rowsRead++;
                                    }
                                }
                                // With AutoFlush on, the stream length is the number of bytes
                                // written for header and data lines.
                                bytesRead = writer.BaseStream.Length;
                            }
                            #endregion
                            break;
                    }
                    case ESProcessDatasourceType.DsTm1Subsets:
                    {
                        ESTraceLog.AddItem("Subsets not supported", EventLogEntryType.Error);
                        return false;
                    }
                    default:
                        ESTraceLog.AddItem("Unknown datasource type", EventLogEntryType.Error);
                        return false;
                }

                ViewDefn.ConnectExtractFileSize = bytesRead;
                ViewDefn.ConnectExtractStatus = "Complete";
                ViewDefn.ConnectExtractLastRun = DateTime.UtcNow.ToString();
                Web().ViewDefnUpdate(ViewDefn);
                ESTraceLog.AddItem("Finished exporting to TXT. View name: [" + ViewDefn.GetMethodName() + "]. Total rows: [" + rowsRead + "]. Seconds elapsed: [" + DateTime.Now.Subtract(start).TotalSeconds + "].", EventLogEntryType.Information);
                return true;
            }
            catch (System.Exception ex)
            {
                ESTraceLog.AddItem(ex, "Error while creating the QVX file", EventLogEntryType.Error);
            }
            return false;
        }

        /// <summary>
        /// Create the rev file process script
        /// </summary>
        /// <returns></returns>
        protected bool CreateExportScriptRev()
        {
            // Builds a variant script that writes with AsciiOutput to WorkingPath plus .rev,
            // placing column indexes before row indexes; the export path above uses
            // CreateExportScript.
            ScriptEpilog = "";
            ScriptMetaData = "";
            string workingPathRev = WorkingPath + ".rev";
            ScriptProlog = Environment.NewLine +
            "vFileName = '" + workingPathRev + "';" + Environment.NewLine;
            // At least one row dimension is required; the prolog is already assigned when this
            // returns false.
            if (ViewDefn == null || ViewDefn.RowDims.Count < 1) { return false; }
            if (ViewDefn.SkipConsolidatedValues == false && (ViewDefn.ColumnDims.Count > 0 || ViewDefn.TitleDims.Count > 0))
            {
                //Part if ON Column OR Title Dimensions Present (Stops C overwriting the values of S & N when other dims include the calc value)
                ScriptProlog += "ViewExtractSkipCalcsSet('" + CubeName + "','" + _tempViewName + "',0);" + Environment.NewLine;
            }
            //End of ScriptProlog Creation
            string dimString = "";
            if (LoadCubeDimensions())
            {
                //Columns
                ViewDefn.ColumnDims.Reverse();
                // The column list is reversed only while the script text is built and reversed
                // back afterwards, so ViewDefn keeps its order.
                foreach (ESColumnDefn colDim in ViewDefn.ColumnDims)
                {
                    if (!string.IsNullOrEmpty(colDim.Name))
                    {
                        // c is the dimension's position in cube order and names the process
                        // variable colN that TM1CreateProcess declares for it.
                        int c = 1;
                        foreach (ESDimension cubeDim in Dimensions)
                        {
                            if (cubeDim.Name == colDim.Name)
                            {
                                dimString += "TRIM(STR(DIMIX( '" + cubeDim.Name + "', col" + c.ToString() + " ),8,0)) | '|' |" + Environment.NewLine;
                            }
                            c++;
                        }
                    }
                }
                ViewDefn.ColumnDims.Reverse();
                // With a two-character newline, cutting 6 characters removes the last |' | and its
                // newline, and ,' | makes a comma separate the column indexes from the row
                // indexes.
                if (dimString.Length > 7)
                {
                    dimString = dimString.Substring(0, dimString.Length - 6) + ",' |" + Environment.NewLine;
                }
                //Rows
                ViewDefn.RowDims.Reverse();
                foreach (ESRowDefn rowDim in ViewDefn.RowDims)
                {
                    if (!string.IsNullOrEmpty(rowDim.Name))
                    {
                        int c = 1;
                        foreach (ESDimension cubeDim in Dimensions)
                        {
                            if (cubeDim.Name == rowDim.Name)
                            {
                                dimString += "TRIM(STR(DIMIX( '" + cubeDim.Name + "', col" + c.ToString() + " ),8,0)) | '|' |" + Environment.NewLine;
                            }
                            c++;
                        }
                    }
                }
                ViewDefn.RowDims.Reverse();
                // Cutting 10 characters removes the trailing  | '|' | and a two-character newline,
                // and the semicolon ends the vStr statement.
                if (dimString.Length > 9)
                {
                    dimString = dimString.Substring(0, dimString.Length - 10) + ";" + Environment.NewLine;
                }
            }
            //ScriptData
            ScriptData = Environment.NewLine + "vStr = " + dimString +
                "AsciiOutput( vFileName, vStr, value );" + Environment.NewLine;
            return true;
        }

        /// <summary>
        /// Execute the TM1 creation process
        /// </summary>
        /// <returns></returns>
        protected bool RunExportScript()
        {
            // The Script fields must already be filled by CreateExportScript, because
            // TM1CreateProcess copies them into the new process.
            if (IsConnected())
            {
                ESProcessDefn process = TM1CreateProcess();
                if (process != null)
                {
                    DateTime start = DateTime.Now;
                    ESTraceLog.AddItem("Executing export process. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information);
                    // The finished log and the elapsed time are written only after the execute
                    // call returns.
                    base.TM1ExecuteProcessByName(process.Name);
                    ESTraceLog.AddItem("Finished executing export process. View name: [" + ViewDefn.GetMethodName() + "]. Seconds elapsed: [" + DateTime.Now.Subtract(start).TotalSeconds + "].", EventLogEntryType.Information);
                    Program.GetDeletionSettings();
                    // The temporary process is deleted only when RemoveTM1Processes is true in any
                    // letter case and not in debug mode; this method still returns true either
                    // way.
                    if (Settings.Default.RemoveTM1Processes.ToLower() == "true" && !Program.IsDebug)
                    {
                        base.TM1DeleteProcess(process.Name);
                    }
                    return true;
                }
                else { ESTraceLog.AddItem("Unable to create export process. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information); }
            }
            else { ESTraceLog.AddItem("Unable to create export process. Not connected or session expired. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Information); }
            return false;
        }

        /// <summary>
        /// Create a new connection of the existing one in the passed parameter
        /// </summary>
        /// <param name="inst"></param>
        public void CloneConnection(ESExportItem inst)
        {
            // Assigns the other instance's Api to this one so Login can see an existing
            // connection; a null argument changes nothing.
            if (inst != null)
            {
                base.Api = inst.Api;
            }
        }

        /// <summary>
        /// Login to TM1
        /// </summary>
        /// <returns></returns>
        public bool Login()
        {
            // A new login happens only when no connection exists; otherwise true is returned
            // without touching the session.
            if (!IsConnected())
            {
                RenneNia.TM1Connection c = new RenneNia.TM1Connection();
                c.AdminHost = Server.ConnectData.AdminHost;
                c.CamNamespace = Server.ConnectData.CAMNamespace;
                c.CertFile = Server.ConnectData.CertFile;
                c.CertID = Server.ConnectData.CertID;
                c.TM1Server = Server.ConnectData.TM1Server;
                c.UserName = Server.ConnectData.AdminUsername;
                c.PasswordEncrypted = Server.ConnectData.AdminPassword;
                c.ODATAUrl = Server.ConnectData.TM1ODataUrl;
                c.CamUri = Server.ConnectData.CAMDispatchUri;
                c.AuthType = Server.ConnectData.AuthenticationType;
                // An empty authentication type falls back to tm1.
                if (string.IsNullOrEmpty(c.AuthType))
                {
                    c.AuthType = "tm1";
                }
                // The OData switch is set before base.Login because it depends on ConnectionType
                // being tm1odata in any letter case.
                base.Api.Use_OData = (!string.IsNullOrEmpty(Server.ConnectData.ConnectionType) && Server.ConnectData.ConnectionType.ToLower() == "tm1odata");
                return base.Login(c);
            }
            return true;
        }

        /// <summary>
        /// Create a view table from the view definition
        /// </summary>
        /// <returns></returns>
        protected ViewTable CreateTable()
        {
            // Returns null when there is no view definition, after logging.
            if (ViewDefn == null) { ESTraceLog.AddItem("Export failed. View Definition is invalid. View name: [" + ViewDefn.GetMethodName() + "].", EventLogEntryType.Error); return null; }
            try
            {
                bool includeAttributesInColumns = false;
                ESColumnDefn colDef = new ESColumnDefn() { IncludeAttributesInColumns = includeAttributesInColumns };
                List<ViewColumn> viewColumns = new List<ViewColumn>();

                // Every non-data column takes the next sequence number, so their order of creation
                // is kept in the sequence values.
                ulong colSeq = (ulong)9992080100101;
                int rowCount = 0;
                foreach (ESRowDefn rowDef in ViewDefn.RowDims)
                {
                    // Each row dimension is changed in place on ViewDefn, including its attribute
                    // list and, on fallback, its MDX.
                    rowDef.BreakHierarchy = true;
                    if (rowDef.Attributes == null) { rowDef.Attributes = new List<ESAttributeDefn>(); }

                    // memberindex and parentid are added only when missing, with a
                    // case-insensitive lookup, so a user-requested MemberIndex stays; the ones
                    // added here are stripped again once the subset is fetched.
                    bool appendMemberIndex = rowDef.Attributes.Find(c => c.Name.ToLower() == "memberindex") == null;
                    bool appendMemberParentId = rowDef.Attributes.Find(c => c.Name.ToLower() == "parentid") == null;

                    if (appendMemberIndex)
                    {
                        rowDef.Attributes.Add(new ESAttributeDefn() { Name = "memberindex" });
                    }
                    if (appendMemberParentId)
                    {
                        rowDef.Attributes.Add(new ESAttributeDefn() { Name = "parentid" });
                    }

                    #region Code for creating a column for the row and attributes
                    //Expand until members are cast. For very large subsets there can be a delay of > 20 seconds for this.
                    ESSubset rowSubset = null;
                    try
                    {
                        // If the defined selection fails, the error is logged and all members are
                        // requested instead; a second failure goes to the outer catch and null is
                        // returned.
                        rowSubset = base.Api.TM1SubsetByDefn(rowDef);
                    }
                    catch (Exception ex)
                    {
                        ESTraceLog.AddItem(ex);
                        rowDef.MDX = "{[" + rowDef.Name + "].Members}";
                        rowSubset = base.Api.TM1SubsetByDefn(rowDef);
                    }
                    // An empty or missing subset stops the whole table build; the log names the
                    // member selection method and its expression when one is set.
                    if (rowSubset == null || rowSubset.Members == null || rowSubset.Members.Count == 0)
                    {
                        string al = "No members returned in a row dimension subset. Dimension name: [" + rowDef.Name + "]. ";
                        MemberSelectionMethod met;
                        string mxStr = rowDef.GetMemberSelectionMethod(out met);
                        if (met != MemberSelectionMethod.None && !string.IsNullOrEmpty(mxStr))
                        {
                            al += "Member selection method: [" + Enum.GetName(typeof(MemberSelectionMethod), met);
                            al += ": " + mxStr + "]. ";
                        }
                        al += "View name: [" + ViewDefn.GetMethodName() + "].";
                        ESTraceLog.AddItem(al, EventLogEntryType.Information);
                        return null;
                    }

                    //Check subset for attribute index and remove member index no longer applicable because of the subset expansion
                    foreach (ESMember member in rowSubset.Members)
                    {
                        // Added attributes are removed from hierarchy members and from the members
                        // themselves, so they never show up as values.
                        if (member.Hierarchy != null)
                        {
                            foreach (ESMember memberAttr in member.Hierarchy)
                            {
                                if (appendMemberIndex && memberAttr.Attributes != null)
                                {
                                    var removeEsa = memberAttr.Attributes.Find(c => c.Name.ToLower() == "memberindex");
                                    if (removeEsa != null) { memberAttr.Attributes.Remove(removeEsa); }
                                }
                                if (appendMemberParentId && memberAttr.Attributes != null)
                                {
                                    var removeEsa = memberAttr.Attributes.Find(c => c.Name.ToLower() == "parentid");
                                    if (removeEsa != null) { memberAttr.Attributes.Remove(removeEsa); }
                                }
                            }
                        }
                        if (appendMemberIndex && member.Attributes != null)
                        {
                            var removeEsa = member.Attributes.Find(c => c.Name.ToLower() == "memberindex");
                            if (removeEsa != null) { member.Attributes.Remove(removeEsa); }
                        }
                        if (appendMemberParentId && member.Attributes != null)
                        {
                            var removeEsa = member.Attributes.Find(c => c.Name.ToLower() == "parentid");
                            if (removeEsa != null) { member.Attributes.Remove(removeEsa); }
                        }
                    }

                    //Check sort order for attribute index and remove member index no longer applicable because of the subset expansion
                    if (appendMemberIndex)
                    {
                        // The same added attributes are removed from the subset and from rowDef,
                        // so only user-requested attributes become columns below.
                        if (rowSubset.Attributes != null)
                        {
                            var removeEsa = rowSubset.Attributes.Find(c => c.Name.ToLower() == "memberindex");
                            if (removeEsa != null) { rowSubset.Attributes.Remove(removeEsa); }
                        }
                        if (rowDef.Attributes != null)
                        {
                            var removeEsa = rowDef.Attributes.Find(c => c.Name.ToLower() == "memberindex");
                            if (removeEsa != null) { rowDef.Attributes.Remove(removeEsa); }
                        }
                    }
                    if (appendMemberParentId)
                    {
                        if (rowSubset.Attributes != null)
                        {
                            var removeEsa = rowSubset.Attributes.Find(c => c.Name.ToLower() == "parentid");
                            if (removeEsa != null) { rowSubset.Attributes.Remove(removeEsa); }
                        }
                        if (rowDef.Attributes != null)
                        {
                            var removeEsa = rowDef.Attributes.Find(c => c.Name.ToLower() == "parentid");
                            if (removeEsa != null) { rowDef.Attributes.Remove(removeEsa); }
                        }
                    }
                    #endregion
                    rowCount++;
                    // With no column dimensions, the last row dimension is moved to the column
                    // side and gets no row columns: for row dimensions Region and Month, Month
                    // becomes the column dimension and only Region gets row columns.
                    if (ViewDefn.ColumnDims.Count == 0 && rowCount == ViewDefn.RowDims.Count)
                    {
                        //The last row dimension becomes the column dimension
                        ESColumnDefn lastColumnDef = new ESColumnDefn() { Name = rowSubset.DimName };
                        lastColumnDef.MDX = "{ Hierarchize( [" + rowSubset.DimName + "].Members ) }";
                        lastColumnDef.Name = rowSubset.DimName;
                        lastColumnDef.IncludeAttributesInColumns = false;
                        // The moved dimension keeps the row attributes, which no longer hold the
                        // added memberindex or parentid.
                        lastColumnDef.Attributes = rowDef.Attributes;
                        ViewDefn.ColumnDims.Add(lastColumnDef);
                        break;
                    }

                    //Dimension attribute columns
                    if (rowDef.Attributes != null)
                    {
                        // Attribute columns are named dimension.attribute, for example
                        // Region.Code.
                        foreach (ESAttributeDefn attrDef in rowDef.Attributes)
                        {
                            viewColumns.Add(new ViewColumn(rowDef.Name + "." + attrDef.Name, colSeq++, ViewColumn.ColumnType.DimensionAttribute, rowDef));
                        }
                    }

                    //Dimension hierarchy columns
                    if (rowDef.IncludeHierarchy && rowSubset.Members != null)
                    {
                        // The level count is the subset's member depth, less one when the member
                        // itself is excluded: depth 3 with IncludeMemberInHierarchy false gives
                        // Region.L1 and Region.L2.
                        int hierCount = rowSubset.DimensionMemberDepth;
                        if (!rowDef.IncludeMemberInHierarchy)
                        {
                            hierCount--;
                        }
                        for (int i = 0; i < hierCount; i++)
                        {
                            string columnName = rowDef.Name + ".L" + (i + 1).ToString();
                            viewColumns.Add(new ViewColumn(columnName, colSeq++, ViewColumn.ColumnType.Lineage, rowSubset, rowDef));
                            //Hierarchy level attributes
                            if (rowDef.IncludeAttributesInHierarchy && rowDef.Attributes != null)
                            {
                                foreach (ESAttributeDefn attrDef in rowDef.Attributes)
                                {
                                    viewColumns.Add(new ViewColumn(columnName + "." + attrDef.Name, colSeq++, ViewColumn.ColumnType.LineageAttribute, rowDef));
                                }
                            }
                        }
                    }
                    // For each row dimension the column order is attributes, then levels with
                    // their attributes, then the dimension's own column.
                    viewColumns.Add(new ViewColumn(rowDef.Name, colSeq++, ViewColumn.ColumnType.Dimension, rowSubset, rowDef));
                }

                //Add data columns.
                if (ViewDefn.ColumnDims.Count > 0)
                {
                    // Each entry pairs a column definition with its fetched subset; a null subset
                    // leaves that dimension out of the data columns.
                    List<object> returnDimSet = new List<object>();

                    foreach (ESColumnDefn columnDef in ViewDefn.ColumnDims)
                    {
                        if (columnDef.Attributes == null) { columnDef.Attributes = new List<ESAttributeDefn>(); }

                        // Column dimensions get the same added memberindex and parentid
                        // attributes, but here they are not removed after the fetch.
                        bool appendMemberIndex = columnDef.Attributes.Find(c => c.Name.ToLower() == "memberindex") == null;
                        bool appendMemberParentId = columnDef.Attributes.Find(c => c.Name.ToLower() == "parentid") == null;

                        if (appendMemberIndex)
                        {
                            columnDef.Attributes.Add(new ESAttributeDefn() { Name = "memberindex" });
                        }
                        if (appendMemberParentId)
                        {
                            columnDef.Attributes.Add(new ESAttributeDefn() { Name = "parentid" });
                        }

                        columnDef.BreakHierarchy = true;
                        columnDef.DisplayType = true;

                        //Get the column dimension subset
                        dynamic subsetColumn = new { Subset = base.Api.TM1SubsetByDefn(columnDef), Column = columnDef };
                        if (subsetColumn.Subset != null)
                        {
                            returnDimSet.Add(subsetColumn);
                        }
                    }
                    List<StringBuilder> memberStrings = new List<StringBuilder>();
                    List<ESMemberType> memberASwitch = new List<ESMemberType>();
                    List<List<string>> memberAIndex = new List<List<string>>();
                    // The first column dimension seeds one entry per member; each later one
                    // multiplies the list, so member counts 3 and 4 give 12 data columns.
                    bool first = true;
                    foreach (dynamic dimSet in returnDimSet)
                    {
                        if (first)
                        {
                            first = false;
                            foreach (ESMember item in dimSet.Subset.Members)
                            {
                                memberASwitch.Add(item.Type);
                                memberAIndex.Add(new List<string> { item.Index.ToString() });
                                memberStrings.Add(new StringBuilder(item.Name));
                            }
                        }
                        else
                        {
                            List<StringBuilder> memberStringsNew = new List<StringBuilder>();
                            List<List<string>> memberAIndexNew = new List<List<string>>();
                            List<ESMemberType> memberASwitchNew = new List<ESMemberType>();
                            int m = 0;
                            foreach (StringBuilder s in memberStrings)
                            {
                                foreach (ESMember item in dimSet.Subset.Members)
                                {
                                    List<string> idxs = new List<string>(memberAIndex[m]);
                                    idxs.Add(item.Index.ToString());
                                    memberAIndexNew.Add(idxs);
                                    // Names join members with dots: Actual and Budget crossed with
                                    // Qty and Amt give Actual.Qty, Actual.Amt, Budget.Qty and
                                    // Budget.Amt.
                                    memberStringsNew.Add(new StringBuilder(s + "." + item.Name));
                                    // The member type always comes from the first column
                                    // dimension's member and is carried unchanged through later
                                    // products.
                                    memberASwitchNew.Add(memberASwitch[m]);
                                }
                                m++;
                            }
                            memberAIndex = memberAIndexNew;
                            memberStrings = memberStringsNew;
                            memberASwitch = memberASwitchNew;
                        }
                    }

                    int ii = 0;
                    foreach (StringBuilder s in memberStrings)
                    {
                        StringBuilder ss = new StringBuilder();
                        // Member indexes are joined with |, so indexes 5 and 12 give 5|12, the
                        // same shape as the column part the export script writes after the comma.
                        foreach (string m in memberAIndex[ii])
                        {
                            ss.Append(m + "|");
                        }
                        ss = ss.Remove(ss.Length - 1, 1);
                        // All data columns share the blank column definition made at the start of
                        // this method.
                        ViewColumn addViewColumn = new ViewColumn(s.ToString(), ViewTable.MakeColSignature(ss.ToString()), ViewColumn.ColumnType.Data, colDef);
                        addViewColumn.MemberType = memberASwitch[ii];
                        viewColumns.Add(addViewColumn);
                        ii++;
                    }
                }

                // The table is told how many column dimensions there are, which counts one moved
                // from the row side.
                return new ViewTable(viewColumns, ViewDefn.ColumnDims.Count);
            }
            catch(Exception ex)
            {
                ESTraceLog.AddItem(ex, "Error while converting view definition to a table", EventLogEntryType.Error);
            }
            return null;
        }

        /// <summary>
        /// Recursive workings of getting the attribute names correct
        /// </summary>
        /// <param name="subsets"></param>
        /// <param name="Names"></param>
        /// <param name="nSubset"></param>
        private void RecurseSubsetNames(List<ESSubset> subsets, ref List<StringBuilder> Names, int nSubset = 1)
        {
            // Builds dotted names for every combination of members of subsets from index nSubset
            // on; the caller seeds Names from subset 0, which is why the default start is 1.
            if (nSubset < subsets.Count)
            {
                List<StringBuilder> Names2 = new List<StringBuilder>();
                foreach (StringBuilder s in Names)
                {
                    var nMem = 1;
                    foreach (ESMember item in subsets[nSubset].Members)
                    {
                        StringBuilder SB2 = new StringBuilder(s.ToString());
                        SB2.Append("." + item.Name);
                        // With Names A and B and members X and Y, the new list is A.X, A.Y, B.X,
                        // B.Y, and the recursion moves on to the next subset.
                        Names2.Add(SB2);
                        nMem++;
                    }
                }
                // The ref parameter gets the replaced list, so the caller sees the final names
                // after the last level.
                Names = Names2;
                RecurseSubsetNames(subsets, ref Names, ++nSubset);
            }
        }

        /// <summary>
        /// Creates a blank view used for the extraction from the view definition
        /// </summary>
        /// <returns></returns>
        public bool TM1CreateView()
        {
            // Tick-based names keep separate runs apart, and the name is kept for the script, the
            // process datasource and TM1DeleteView.
            _tempViewName = DateTime.UtcNow.Ticks.ToString();
            // A clone is created so that renaming the view and setting SkipRuleValues do not
            // change the definition reported to the web service.
            ESViewDefn createView = ESExportService.Classes.Extensions.Clone<ESViewDefn>(ViewDefn);
            createView.ViewName = _tempViewName;
            // Rule skipping on the temporary view is set here; the script prolog sets it again
            // from ViewDefn.SkipRuleValues.
            createView.SkipRuleValues = true;            
            return base.TM1ViewCreateByDefn(createView);
        }

        /// <summary>
        /// Delete the previously created blank view
        /// </summary>
        public void TM1DeleteView()
        {
            // Deletes the view named by _tempViewName on the current cube; it relies on
            // TM1CreateView having run first.
            base.TM1ViewDelete(CubeName, _tempViewName);
        }

        /// <summary>
        /// Create the process script to be used for the extraction
        /// </summary>
        /// <returns></returns>
        protected bool CreateExportScript(string blobName)
        {
            // The blob name becomes the script's output file name, and the datasource delimiter is
            // set to ; to match the process datasource.
            ScriptEpilog = "";
            ScriptMetaData = "";
            ScriptProlog = Environment.NewLine +
            "vFileName = '" + blobName + "';" + Environment.NewLine +
            "DatasourceASCIIDelimiter = ';';" + Environment.NewLine;
            // At least one row dimension is needed; the prolog is already written when this
            // returns false.
            if (ViewDefn == null || ViewDefn.RowDims.Count < 1) { return false; }
            // Consolidated values are included (flag 0) only when SkipConsolidatedValues is false
            // and column or title dimensions exist; otherwise they are skipped (flag 1).
            if (ViewDefn.SkipConsolidatedValues == false && (ViewDefn.ColumnDims.Count > 0 || ViewDefn.TitleDims.Count > 0))
            {
                //Part if ON Column OR Title Dimensions Present (Stops C overwriting the values of S & N when other dims include the calc value)
                ScriptProlog += "ViewExtractSkipCalcsSet('" + CubeName + "','" + _tempViewName + "',0);" + Environment.NewLine;
            } else {
                ScriptProlog += "ViewExtractSkipCalcsSet('" + CubeName + "','" + _tempViewName + "',1);" + Environment.NewLine;
            }
            if (!ViewDefn.SkipRuleValues) {
                ScriptProlog += "ViewExtractSkipRuleValuesSet('" + CubeName + "','" + _tempViewName + "',0);" + Environment.NewLine;
            } else {
                ScriptProlog += "ViewExtractSkipRuleValuesSet('" + CubeName + "','" + _tempViewName + "',1);" + Environment.NewLine;
            }
            if (ViewDefn.SkipZeros)
            {
                ScriptProlog += "ViewExtractSkipZeroesSet('" + CubeName + "','" + _tempViewName + "',1);" + Environment.NewLine;
            }
            else
            {
                ScriptProlog += "ViewExtractSkipZeroesSet('" + CubeName + "','" + _tempViewName + "',0);" + Environment.NewLine;
            }
            //End of ScriptProlog Creation
            string dimString = "";
            if (LoadCubeDimensions())
            {
                //Rows
                foreach (ESRowDefn rowDim in ViewDefn.RowDims)
                {
                    if (!string.IsNullOrEmpty(rowDim.Name))
                    {
                        int c = 1;
                        // c is the dimension's position in cube order, matching the colN variables
                        // from TM1CreateProcess: with cube dimensions Region, Month, Measure, row
                        // dimension Month reads col2.
                        foreach (ESDimension cubeDim in Dimensions)
                        {
                            if (cubeDim.Name == rowDim.Name)
                            {
                                dimString += "TRIM(STR(DIMIX( '" + cubeDim.Name + "', col" + c.ToString() + " ),8,0)) | '|' |" + Environment.NewLine;                                
                            }
                            c++;
                        }
                    }
                }
                if (dimString.Length > 7)
                {
                    // Cutting the final "|' |" and its newline from the row segments leaves their
                    // last "'", and the appended ",' |" makes a comma the separator between the
                    // row indexes and the column indexes. If there are no row segments, this step
                    // is skipped because the string is 7 characters or shorter.
                    dimString = dimString.Substring(0, dimString.Length - 4 - Environment.NewLine.Length) + ",' |" + Environment.NewLine;
                }

                //Columns
                string cubeDim2 = "";
                // cubeDim2 and CubeDimColNo end up holding the last matched column dimension,
                // which the value type test below uses.
                int CubeDimColNo = 0;
                foreach (ESColumnDefn colDim in ViewDefn.ColumnDims)
                {
                    if (!string.IsNullOrEmpty(colDim.Name))
                    {
                        int c = 1;
                        foreach (ESDimension cubeDim in Dimensions)
                        {
                            if (cubeDim.Name == colDim.Name)
                            {
                                dimString += "TRIM(STR(DIMIX( '" + cubeDim.Name + "', col" + c.ToString() + " ),8,0)) | '|' |" + Environment.NewLine;
                                cubeDim2 = cubeDim.Name;
                                CubeDimColNo = c;
                            }
                            c++;
                        }
                    }
                }
                if (dimString.Length > 9)
                {
                    // Cutting the trailing " | '|' |" and its newline closes the TurboIntegrator
                    // statement with ";". With no column dimensions, this step trims whatever the
                    // row step left behind.
                    dimString = dimString.Substring(0, dimString.Length - 8 - Environment.NewLine.Length) + ";" + Environment.NewLine;
                }

                StringBuilder vTypeCheck = new StringBuilder();
                vTypeCheck.Append("vVal = value;" + Environment.NewLine);
                // When the element of that dimension has type N or C, the value is converted with
                // NUMBR and NumberToString; otherwise vVal keeps the raw value.
                vTypeCheck.Append("IF ( DTYPE( '" + cubeDim2 + "', col" + CubeDimColNo.ToString() + ") @= 'N' % ");
                vTypeCheck.Append("DTYPE( '" + cubeDim2 + "', col" + CubeDimColNo.ToString() + ") @= 'C');" + Environment.NewLine);
                vTypeCheck.Append("vVal = NumberToString(NUMBR(value));" + Environment.NewLine);
                vTypeCheck.Append("ENDIF;" + Environment.NewLine);
                // Each record is the index string, a literal ";" between quotes, the value and
                // CHAR(3), which ImportCmaFileToViewRows uses to find record ends; output is set
                // to UTF-8 before TextOutput.
                ScriptData = Environment.NewLine + vTypeCheck.ToString() + "vStr = " + dimString +
                    "vOutput = vStr | '\";\"' | vVal | CHAR(3);" + Environment.NewLine +
                    "SetOutputCharacterSet(vFileName, 'TM1CS_UTF8');" + Environment.NewLine +
                    "TextOutput(vFileName, vOutput);" + Environment.NewLine;
            }
            // Returns true even when the dimensions fail to load; in that case ScriptData is not
            // rebuilt by this call.
            return true;
        }

        /// <summary>
        /// Create a new process for the extraction
        /// </summary>
        /// <returns></returns>
        public ESProcessDefn TM1CreateProcess()
        {
            try
            {
                DateTime start = DateTime.Now;
                ESTraceLog.AddItem("Creating temp process. View name: [" + ViewDefn.GetMethodName() + "]", EventLogEntryType.Information);
                ESProcessDefn procDef = new ESProcessDefn();
                // The process is built for a single run: it is neither saved nor run in the
                // background.
                procDef.Background = false;
                procDef.Save = false;
                procDef.SuccessNotify = null;
                procDef.WebMethod = null;
                // Backslashes in the prolog are first collapsed and then doubled, so a\\b\c
                // becomes a\\b\\c whether a path arrived with single or doubled backslashes.
                procDef.Prolog = ScriptProlog.Replace(@"\\",@"\").Replace(@"\",@"\\");
                procDef.MetaData = ScriptMetaData;
                procDef.Data = ScriptData;
                procDef.Epilog = ScriptEpilog;
                procDef.Datasource = new ESProcessDatasource();
                procDef.Datasource.Unicode = false;
                procDef.Datasource.Cube = CubeName;
                // The datasource is the temporary view on the cube, read with the same ; delimiter
                // the prolog sets.
                procDef.Datasource.Delimiter = ";";
                procDef.Datasource.HeaderRecords = 0;
                procDef.Datasource.Name = "TM1";
                procDef.Datasource.Type = Server.ProcType;
                procDef.Datasource.View = _tempViewName;
                procDef.Datasource.Columns = new List<ESProcessColumn>();
                // The return value is not checked here; the Dimensions count below decides whether
                // a process is created.
                LoadCubeDimensions();
                if (Dimensions.Count > 0)
                {
                    procDef.Datasource.Columns = new List<ESProcessColumn>();
                    int c = 1;
                    // One string variable per cube dimension in cube order, col1 to colN, gives
                    // the script its colN names.
                    foreach (ESDimension dim in Dimensions)
                    {
                        ESProcessColumn col = new ESProcessColumn();
                        col.ColType = ESProcessColType.Normal;
                        col.Length = 0;
                        col.Type = ESProcessVarType.String;
                        col.Position = 0;
                        col.Name = "col" + c.ToString();
                        col.VarPosition = c++;
                        procDef.Datasource.Columns.Add(col);
                    }
                    // The cell value comes last as variable value at position N plus one, so a
                    // three-dimension cube gets col1, col2, col3 and value.
                    ESProcessColumn colV = new ESProcessColumn();
                    colV.ColType = ESProcessColType.Normal;
                    colV.Length = 0;
                    colV.Type = ESProcessVarType.String;
                    colV.Position = 0;
                    colV.Name = "value";
                    colV.VarPosition = c;
                    procDef.Datasource.Columns.Add(colV);

                    // Any error in building or creating the process is caught below and returns
                    // null, which RunExportScript logs.
                    ESProcessDefn retProc = base.TM1CreateProcessByDefn(procDef);
                    ESTraceLog.AddItem("Finished creating temp process. View name: [" + ViewDefn.GetMethodName() + "]. Seconds elapsed: [" + DateTime.Now.Subtract(start).TotalSeconds + "].", EventLogEntryType.Information);
                    return retProc;
                }
            }
            catch(Exception ex)
            {
                ESTraceLog.AddItem(ex, "Error while creating a temporary process", EventLogEntryType.Error);
            }
            return null;
        }

        /// <summary>
        /// Retrieve the cube dimensions from TM1
        /// </summary>
        /// <returns></returns>
        protected bool LoadCubeDimensions()
        {
            // Dimensions is fetched only while it is null or empty, so the first successful load
            // for CubeName is reused for the rest of the instance's life.
            if (Dimensions == null || Dimensions.Count < 1)
            {
                Dimensions = base.TM1CubeDimensions(CubeName);
            }
            // A failed or empty fetch returns false and leaves the next call free to try again.
            if (Dimensions == null || Dimensions.Count < 1)
            {
                return false;
            }
            return true;
        }
    }
}
