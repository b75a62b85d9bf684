/*
 * Service installer that registers the agent under Program's service name with automatic start,
 * then tries to start it straight away once installation finishes.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace ESExportService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Start failures, such as the service already running, are swallowed so they cannot fail
        /// the install.
        /// </summary>
        private void serviceProcessInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
            // Start the service
            System.ServiceProcess.ServiceController sController = new System.ServiceProcess.ServiceController(Program._ServiceName);

            try
            {
                sController.Start();
            }
            catch (Exception)
            {
            }
        }

        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
            // The service is registered now, so starting it can succeed
            serviceProcessInstaller1_AfterInstall(sender, e);
        }
    }
}
