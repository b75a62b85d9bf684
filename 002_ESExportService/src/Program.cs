/*
 * Entry point that sets up trace logging, then runs the agent either as a Windows service hosting
 * ConnectService or, when IsDebug is set, as a desktop form. The static fields hold the service
 * name and config path that the service and installer read. GetDeletionSettings copies two
 * deletion flags from the application's .exe.config text into the saved user settings.
 */
using System;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;
using ESManager;
using ESObjects;

namespace ESExportService
{
    static class Program
    {
        #region --- Constants ---

        /// <summary>
        /// It starts as false, so Main takes the service path unless this is set to true.
        /// </summary>
        public static bool IsDebug = false;
        public static Form1 _MainForm = null;
        public static string _ServiceName = "TM1Connect Data Agent";
        public static string _ConfigFileName = "DataAgent.config";
        /// <summary>
        /// Taken from the assembly's location, so the config path does not depend on the process's
        /// working directory.
        /// </summary>
        public static string _ConfigDir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
        public static string _ConfigPath = Path.Combine(_ConfigDir, _ConfigFileName);

        #endregion --- Constants ---

        /// <summary>
        /// Scans the config file as plain text, not through the configuration API: a line that
        /// names a setting is expected to be followed by a line holding its value.
        /// </summary>
        public static void GetDeletionSettings()
        {
            try
            {
                // look for user settings file
                string exefile = Path.Combine(_ConfigDir, "ESExportService.exe.config");
                if (File.Exists(exefile))
                {
                    // read application config
                    System.IO.StreamReader getString = System.IO.File.OpenText(exefile);
                    if (getString != null)
                    {
                        string line = getString.ReadLine();
                        while (line != null)
                        {
                            if (line.Contains("RemoveTM1Processes"))
                            {
                                line = getString.ReadLine();
                                // Any value line containing "true" in any case counts as true,
                                // e.g. <value>True</value> gives "true"; anything else gives
                                // "false".
                                if (line != null && line.Contains("value"))
                                {
                                    ESExportService.Properties.Settings.Default.RemoveTM1Processes = line.ToLower().Contains("true") ? "true" : "false";
                                }
                            }
                            else if (line.Contains("RemoveTM1Views"))
                            {
                                line = getString.ReadLine();
                                if (line != null && line.Contains("value"))
                                {
                                    ESExportService.Properties.Settings.Default.RemoveTM1Views = line.ToLower().Contains("true") ? "true" : "false";
                                }
                                // Scanning stops after RemoveTM1Views, so RemoveTM1Processes is
                                // read only if it appears earlier in the file.
                                break;
                            }
                            line = getString.ReadLine();
                        }

                        getString.Close();

                        // set default and save settings
                        ESExportService.Properties.Settings.Default.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                // If reading fails, both flags fall back to "true" and are saved, so the settings
                // still hold explicit values.
                ESExportService.Properties.Settings.Default.RemoveTM1Processes = "true";
                ESExportService.Properties.Settings.Default.RemoveTM1Views = "true";
                ESExportService.Properties.Settings.Default.Save();
                ESTraceLog.AddItem(ex, "Failed to read app.config for settings", EventLogEntryType.Information);
            }
        }

        static void Main()
        {
            // initialize diagnostics logging
            ESTraceLog.LimitSize(50000);
            ESTraceLog.Configuration.SetTraceConsole(false);
            ESTraceLog.Configuration.SetTraceEventViewer(true);
            ESTraceLog.Configuration.SetTraceFile(true);
            ESTraceLog.Configuration.SetTraceMemory(false);
            ESTraceLog.Configuration.Verbose = true;
            // Event log entries are written under the service name in the Application log.
            ESTraceLog.Configuration.LogEventApp = _ServiceName;
            ESTraceLog.Configuration.LogEventName = "Application";

            if (IsDebug)
            { 
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
                _MainForm = new Form1();
                System.Windows.Forms.Application.Run(_MainForm);
            }
            else
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] 
                { 
                    new ConnectService() 
                };
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
