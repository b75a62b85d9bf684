/*
 * Sets up tracing to a file beside the executable and to the event log, enables visual styles,
 * then starts an ESServer. With at least two command-line arguments it runs with the parent and
 * pipe values; otherwise it runs standalone with fixed values. Arguments and control colours are
 * public statics shared with other code.
 */
using System;
using System.Drawing;

using System.Diagnostics;
using System.Windows.Forms;
using ESManager;
namespace QvTM1FormsConnector
{
    static class Program
    {
        /// <summary>
        /// Stay null unless the matching command-line argument is supplied.
        /// </summary>
        public static string _ParentString = null;
        public static string _PipeString = null;
        public static string _QueryString = null;

        /// <summary>
        /// All three control colours start as the system Info colour.
        /// </summary>
        public static Color ColorTreeCtrl = System.Drawing.SystemColors.Info;
        public static Color ColorEditCtrl = System.Drawing.SystemColors.Info;
        public static Color ColorListCtrl = System.Drawing.SystemColors.Info;


        #region Main Entry Point
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            ESTraceLog.Configuration.Level = TraceConfiguration.TraceLevel.Debug;
            ESTraceLog.Configuration.SetTraceFile(true);
            ESTraceLog.Configuration.SetTraceEventViewer(true);
            ESTraceLog.Configuration.LogEventApp = "TM1Connector";
            ESTraceLog.Configuration.LogEventName = "Application";
            // Trace files go in the folder of the executing assembly, named after the entry
            // assembly with a ".trace" extension.
            ESTraceLog.Configuration.LogDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            ESTraceLog.Configuration.LogFileName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name + ".trace";
            ESTraceLog.Configuration.Verbose = false; // more verbose logging about ES stuff

            ESTraceLog.AddItem("New Server", EventLogEntryType.Information, null, 0);

            Application.EnableVisualStyles();
            // Must run before any window is created, or WinForms throws.
            Application.SetCompatibleTextRenderingDefault(false);

            ESServer oServer = new ESServer();
            // A single argument is not enough and falls through to standalone mode.
            if (args != null && args.Length > 1)
            {
                _ParentString = args[0];
                _PipeString = args[1];

                if (args.Length > 2)
                {
                    _QueryString = args[2];
                }

                // A missing query concatenates as empty text, since C# treats null strings as
                // empty here.
                ESTraceLog.AddItem("Args : Parent -> " + _ParentString + " : Pipe -> " + _PipeString + " : Query -> " + _QueryString, EventLogEntryType.Information, null, 0);
                ESTraceLog.AddItem("Run With QlikView", EventLogEntryType.Information, null, 0);
                // Only parent and pipe are passed on; the query is kept in _QueryString.
                oServer.Run(_ParentString, _PipeString);

            }
            else
            {
                ESTraceLog.AddItem("Run StandAlone No Args", EventLogEntryType.Information, null, 0);

                oServer.RunStandalone("", "ConnectPipe", "", @"c:\test.qvx", string.Empty);
                
            }

        }
        #endregion
    }
}
