using System.ComponentModel;
using System.ServiceModel;
using System.ServiceProcess;
using System.Runtime.CompilerServices;

using ESObjects;

// ReSharper disable once InconsistentNaming
namespace ESExportService
{
    /// <summary>
    /// Implements common Windows service methodologies to host the export item manager
    /// </summary>
    public class ConnectService : ServiceBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        protected ESExportItemManager ExportManager = new ESExportItemManager();
        public ConnectService()
        {
            InitializeComponent();
            // This overrides the placeholder name set by InitializeComponent. It must come after
            // that call.
            ServiceName = Program._ServiceName;
        }

        protected override void OnStart(string[] args)
        {
            // The interval value is passed on to the export manager; its unit is defined there.
            // Start runs before the base call so the export is set up when the service reports it
            // has started.
            ExportManager.Start(60000);
            base.OnStart(args);
        }

        protected override void OnContinue()
        {
            ExportManager.Continue();
            base.OnContinue();
        }

        protected override void OnPause()
        {
            ExportManager.Pause();
            base.OnPause();
        }

        /// <summary>
        /// Shutdown and stop both stop the export, so the manager is stopped even when the system
        /// shuts down without a service stop request.
        /// </summary>
        protected override void OnShutdown()
        {
            ExportManager.Stop();
            base.OnShutdown();
        }
        protected override void OnStop()
        {
            ExportManager.Stop();
            base.OnStop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ServiceName = "Service1";
        }

        #endregion
    }
}
