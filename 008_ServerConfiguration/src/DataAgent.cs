/*
 * Reinstalls the data agent's Windows service under one fixed name: it removes any installed copy
 * first, then installs the executable under the program folder, logging each step.
 */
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
        /// <summary>
        /// Matches the name Globals.IsDataAgentInstalled searches for, and serves as both service
        /// name and display name below.
        /// </summary>
        public const string ServiceName = "TM1Connect Data Agent";

        /// <summary>Installs the agent's service afresh: one installed before is removed first.</summary>
        public static void InstallService()
        {
            // A failed removal is logged, not rethrown, so the install below still runs.
            try
            {
                if (Globals.IsDataAgentInstalled)
                {
                    ServiceInstaller.Uninstall(ServiceName);
                    Lgr.LogInfo("DataAgent Service Uninstalled");
                }
                else
                {
                    Lgr.LogInfo("TM1Connect Data Agent Service Not Present");
                }
            }
            catch (Exception error)
            {
                Lgr.LogError(error.Message, error);
            }

            // Runs whether or not removal succeeded; a failure here is only logged.
            try
            {
                ServiceInstaller.InstallService(ServiceName, ServiceName,
                    Path.Combine(WebDirectory.DALRIVIKProgramDir, "TM1Connect", "DataAgent", "ESExportService.exe"));
                Lgr.LogInfo("New DataAgent Service Installed");
            }
            catch (Exception err)
            {
                Lgr.LogError(err.Message, err);
            }
        }
    }
}
