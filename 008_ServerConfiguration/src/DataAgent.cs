using System;
using System.IO;
using ESExportService.Classes;

namespace ServerConfiguration
{
    /// <summary>
    /// The data agent's settings (DataAgent\DataAgent.config), and its Windows service.
    /// </summary>
    public class DataAgent : ConnectConfiguration
    {
        public const string ServiceName = "TM1Connect Data Agent";

        /// <summary>Installs the agent's service afresh: one installed before is removed first.</summary>
        public static void InstallService()
        {
            try
            {
                if (Globals.IsDataAgentInstalled)
                    ServiceInstaller.Uninstall(ServiceName);
                ServiceInstaller.InstallService(ServiceName, ServiceName, Path.Combine(WebDirectory.DALRIVIKProgramDir, "TM1Connect", "DataAgent", "ESExportService.exe"));
                Lgr.LogInfo("DataAgent Service Installed");
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
            }
        }
    }
}
