/*
 * Upgrades an existing IIS-hosted instance in place by replacing its web and data files from the
 * assembly path and then migrating its settings. Before copying, it either stops all of IIS, after
 * the user agrees, when the upgrade requires a reset, or stops only the instance's application
 * pool. After a good copy it migrates settings, configures the auto-start provider, upgrades the
 * pool, refreshes and reselects the grid row, and restarts the pool. Failures are logged and the
 * method returns normally; the finally block restarts IIS whenever it was stopped here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Security.Permissions;
using System.Windows.Shell;
using log4net.Repository.Hierarchy;
using log4net;
using log4net.Appender;
using System.Windows.Threading;
using System.Threading;
using System.ComponentModel.Design;
using System.ServiceProcess;
using Microsoft.Web.Administration;
using log4net.Util;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Configuration.Install;
using System.Diagnostics.Eventing.Reader;
using MahApps.Metro.Controls;
using System.ServiceModel.Syndication;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Runtime.Serialization.Json;
using Telerik.Windows.Controls.Navigation;
using System.Linq.Expressions;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {        
        private void UpgradeApplication(dynamic activeObject)
        {
            // This flag decides both whether the pool stop below is skipped and whether the
            // finally block restarts IIS.
            bool wasStopped = false;

            // It is set before any check, so it keeps its new value even if the user declines the
            // reset.
            Globals.NewInstanceType = activeObject.ItemType;
            Lgr.LogInfo("Upgrading application...");
            try
            {
                if (WebDirectory.RequiresIISReset(ActiveObject.PhysicalPath, WebDirectory.AssemblyPath))
                {
                    if (MessageBox.Show("Upgrading this instance requires IIS to be reset as part of the upgrade process. Do you want to continue?",
                            "IIS Reset", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) !=
                        MessageBoxResult.Yes)
                    {
                        // Declining returns before anything changes; the finally block still runs
                        // but does nothing because wasStopped is still false.
                        return;
                    }
                    else
                    {
                        wasStopped = true;
                        // With all of IIS stopped, the pool-level stop below is skipped and ap
                        // stays null.
                        IISMgr.IISStop();
                    }
                }


                using (ServerManager serverManager = new ServerManager())
                {
                    ApplicationPool ap = null;
                    // If no application is found, reading ApplicationPoolName below throws
                    // NullReferenceException. The inner catch logs it, and ap stays null.
                    Microsoft.Web.Administration.Application existingApplication =
                            IISMgr.GetExistingApplication(activeObject.SiteName,
                                                                 activeObject.VirtualPath);
                    if (!wasStopped)
                    {
                        try
                        {
                            ap = serverManager.ApplicationPools[existingApplication.ApplicationPoolName];
                            if (ap != null)
                            {
                                if (ap.State == Microsoft.Web.Administration.ObjectState.Started)
                                {
                                    // The wait polls every 100 ms, and retryCount counts elapsed
                                    // milliseconds. It exits after 51 sleeps, about 5.1 seconds,
                                    // once retryCount reaches 5100, and the upgrade continues even
                                    // if the pool has not stopped.
                                    ap.Stop();
                                    int retryCount = 0;
                                    while (ap.State != Microsoft.Web.Administration.ObjectState.Stopped)
                                    {
                                        if (retryCount > 5000)
                                        {
                                            break; 
                                        }
                                        Thread.Sleep(100);
                                        retryCount += 100;

                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            //log the error here ...
                            Lgr.LogInfo("Error while trying to stop the app pool during the upgrade. " + e.Message);
                        }

                    }//wasStopped

                    // Because of short-circuiting, data files are copied only if the web file copy
                    // succeeds. Either copy returning false leads to the error branch.
                    if (
                        WebDirectory.CopyWebFilesFromSourceDirectory(WebDirectory.BasePhysicalPath(ActiveObject.PhysicalPath), WebDirectory.AssemblyPath,
                                                        true)
                        && WebDirectory.CopyWebDataFilesFromSourceDirectory(WebDirectory.BasePhysicalPath(ActiveObject.PhysicalPath),
                                                                 WebDirectory.AssemblyPath))
                    {
                        // Settings are migrated only after both copies succeed, so they are
                        // written into the new files.
                        MigrateSettings(activeObject);

                        IISMgr.CreateServiceAutoStartProvider();
                        IISMgr.ConfigureApplicationServiceAutoStartProvider(activeObject.SiteName,
                                                                     activeObject.VirtualPath);

                        // A null application skips the pool upgrade but not the rest of the
                        // success path.
                        if (existingApplication != null)
                        {
                            //Update the App Pool if we need to.
                            IISMgr.UpgradePool(existingApplication.ApplicationPoolName);
                        }
                        RefreshTree();
                        // This reselects the row whose column 0 matches the instance's full IIS
                        // path, so the same instance stays selected after the refresh.
                        Utilities.SelectDataGridRowByColumnValue(serverApplicationList.ServerApplicationsGrid, 0, ActiveObject.IISFullPath);
                        Lgr.LogInfo("Application upgrade completed successfully.");
                        MessageBox.Show("Application upgrade completed successfully!");
                    }
                    else
                    {
                        // Thrown inside the using, so the pool restart below is skipped; a pool
                        // stopped above is started here first.
                        if (ap != null && ap.State == Microsoft.Web.Administration.ObjectState.Stopped)
                        {
                            ap.Start();
                        }
                        // The outer catch logs this exception and the method returns, so the pool
                        // restart block is skipped. That is why the pool is started just above.
                        throw new Exception("Error During Application Upgrade");
                    }

                    //6 Restart the app pool
                    try
                    {
                        // ap is null when IIS was stopped or the pool lookup failed. In the first
                        // case, restarting IIS in the finally block stands in for the pool
                        // restart.
                        if (ap != null)
                        {
                            if (ap.State == Microsoft.Web.Administration.ObjectState.Stopped)
                            {
                                ap.Start();
                                int retryCount = 0;                                
                                // This wait has the same timing as the stop loop: about 5.1
                                // seconds at most, after which it gives up without error.
                                while (ap.State != Microsoft.Web.Administration.ObjectState.Started)
                                {
                                    if (retryCount > 5000)
                                    {
                                        break; 
                                    }
                                    Thread.Sleep(100);
                                    retryCount += 100;
                                }
                            }
                            
                        }
                    }
                    catch (Exception e)
                    {
                        //log the error here but keep going...
                        Lgr.LogInfo("Error while trying to start the app pool after the upgrade. " + e.Message);
                    }
                }//end using servermanager


            }
            catch (Exception e)
            {
                // The exception is not rethrown, so a failed upgrade looks like a normal return to
                // the caller; only the log records it.
                Lgr.LogError("Upgrade Failed: " + e.Message, e);
                return;
            }
            finally
            {
                //restart IIS
                if (wasStopped)
                {
                    Lgr.LogInfo("Starting IIS...");
                    // This runs on every exit path after a reset was accepted, including failed
                    // copies and exceptions, so IIS is not left stopped.
                    IISMgr.IISStart();
                }
            }
        }
    }
}
