/*
 * Deletes whichever item is active, choosing the action from its item type. Data agent instances
 * are removed from the JSON config file, which is then saved back. Application pools, sites and
 * applications are deleted through IISMgr, and each branch then refreshes the tree or grid and the
 * button state. ActiveObject is shared state: a branch first replaces it from the selected grid
 * row or tree node, reads its Name, SiteName or VirtualPath, and most branches clear it
 * afterwards. Each branch catches its own exceptions and logs them through Lgr.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using MahApps.Metro.Controls;
using Microsoft.Web.Administration;
using Newtonsoft.Json;
using MessageBox = System.Windows.MessageBox;
using TreeView = System.Windows.Controls.TreeView;
using ESExportService.Classes;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // With nothing active there is no target, and the ItemType cast below would fail.
            if (ActiveObject == null)
            {
                return;
            }

            switch ((ItemType)ActiveObject.ItemType)
            {
                case ItemType.TM1ConnectServer:
                    try
                    {
                        // A selected grid row takes precedence; if no row is selected, the
                        // previously active object stays the target.
                        dynamic item = (TM1ConnectServer)dataAgentList.DataAgentsGrid.SelectedItem;
                        if (item != null)
                        {
                            ActiveObject = item;
                        }
                        
                        // The config is read from disk on every delete, so the removal applies to
                        // the file's current contents.
                        DataAgent dataAgentConfig =
                            (DataAgent)
                                JsonConvert.DeserializeObject(
                                    File.ReadAllText(Path.Combine(WebDirectory.AssemblyPath, "DataAgent", "DataAgent.config")),
                                    typeof(DataAgent));
                        TM1ConnectServer server = null;

                        // Single throws when no server, or more than one, has the name. The error
                        // is logged, server stays null, and the remove and save below still run.
                        try
                        {
                            server =
                            dataAgentConfig.TM1ConnectServers.Single(c => c.Name == ActiveObject.Name);
                        }
                        catch (Exception ex)
                        {
                            Lgr.LogError(ex.Message, ex);
                        }
                        
                        // Remove matches the exact instance found above in the deserialized list.
                        dataAgentConfig.TM1ConnectServers.Remove(server);
                        Utilities.SaveDataAgentConfig(dataAgentConfig);
                        ActiveObject = null;
                        // The tree and grid are reloaded before a default row is selected, so the
                        // selection comes from the updated list.
                        RefreshTree();
                        dataAgentList.RefreshDataAgentsList();
                        Utilities.SelectDefaultRow(dataAgentList.DataAgentsGrid);
                        SetButtonVisibility(ItemType.TM1ConnectServer);
                        Lgr.LogInfo("Data Agent Instance deleted successfully");
                    }
                    catch (Exception ex)
                    {
                        Lgr.LogError("Error Deleting Data Agent Instance: " + ex.Message, ex);
                    }
                    break;

                case ItemType.ApplicationPools:
                case ItemType.ApplicationPool:
                    try
                    {
                        dynamic item = (ApplicationPoolItem) poolList.PoolsGrid.SelectedItem;
                        if (item != null)
                        {
                            ActiveObject = item;
                        }

                        // DeletePool signals failure by returning false. The throw below sends
                        // that case down the same logging path as an exception, and ActiveObject
                        // is cleared only on success.
                        if (IISMgr.DeletePool(ActiveObject.Name))
                        {
                            Lgr.LogInfo("Pool Deleted Successfully");
                            ActiveObject = null;
                            poolList.RefreshPools();
                            SetControlVisibility(poolList);
                            SetButtonVisibility(ItemType.ApplicationPool);
                        }
                        else
                        {
                            throw new Exception("Error Deleting Pool");
                        }
                    }
                    catch (Exception ex)
                    {
                        Lgr.LogError("Error Deleting Pool: " + ex.Message, ex);
                    }
                    break;

                case ItemType.Site:
                    try
                    {
                        // Sites are taken from the tree selection rather than from a grid, unlike
                        // the branches above.
                        ActiveObject = IISTreeView.SelectedItem;
                        IISMgr.DeleteSiteByName(ActiveObject.Name);
                        Lgr.LogInfo("Site Deleted Successfully");
                        RefreshTree();
                        if (!serverApplicationList.IsVisible)
                        {
                            SetControlVisibility(serverApplicationList);
                        }
                        // Drops the last "/" segment of WebSitesPath and selects that parent node,
                        // so "X/Y" selects "X". If there is no "/", LastIndexOf gives -1, Remove
                        // throws, and the catch below logs it.
                        IISTreeView.SelectItemByPath(Globals.WebSitesPath.Remove(Globals.WebSitesPath.LastIndexOf("/")), "/");
                    }
                    catch (Exception ex)
                    {
                        Lgr.LogError("Error Deleting Site: " + ex.Message, ex);
                    }
                    break;

                case ItemType.Application:
                case ItemType.ES:
                case ItemType.TM1Connect:
                    try
                    {
                        ActiveObject = IISTreeView.SelectedItem;
                        IISMgr.DeleteApplication(ActiveObject.SiteName, ActiveObject.VirtualPath);
                        // The file name combines the item type and name, so an ES item named
                        // "Prod" gives "ES Manager (Prod).lnk".
                        string shortcutFilename = ActiveObject.ItemType.ToString() + " Manager (" + ActiveObject.Name +
                                                  ").lnk";
                        Utilities.DeleteShortcuts(shortcutFilename, ActiveObject.ItemType.ToString());
                        SetControlVisibility(serverApplicationList);
                        RefreshTree();
                        serverApplicationList.RefreshApplicationsList();
                        SetButtonVisibility(ItemType.None);
                        Lgr.LogInfo("Application Deleted Successfully");
                        ActiveObject = null;
                        Utilities.SelectDefaultRow(serverApplicationList.ServerApplicationsGrid);
                    }
                    catch (Exception ex)
                    {
                        Lgr.LogError("Error Deleting Application: " + ex.Message, ex);
                    }
                    
                    break;

                // These container nodes have no delete action.
                case ItemType.DataAgents:
                case ItemType.Sites:
                    break;
            }
        }
    }
}
