/*
 * Routes a tree-view selection to the matching content panel in the main window. The
 * selection-changed event passes the selected tree item to HandleSelected, which reads the item's
 * ItemType at runtime and updates the toolbar buttons. It then creates the needed list control on
 * first use, adds it to MainContentGrid and shows it through SetControlVisibility. For
 * application-type items it also sets ActiveObject and highlights the matching row in the server
 * application list. Any exception is logged instead of being thrown back to the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using log4net;
using log4net.Config;
using Microsoft.Web.Administration;




using IWshRuntimeLibrary;
using System.Windows.Threading;
using FontFamily = System.Windows.Media.FontFamily;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using MenuItem = System.Windows.Controls.MenuItem;
using Telerik.Windows.Controls;
using DataGrid = System.Windows.Controls.DataGrid;
using RadContextMenu = Telerik.Windows.Controls.RadContextMenu;
using Telerik.Windows.Controls.TreeView;
using MessageBox = System.Windows.MessageBox;
using System.Security.Principal;

using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Xml.Serialization;

using System.Security.AccessControl;
using System.ComponentModel.Design;

using System.Security;
using System.Drawing;
using System.ServiceProcess;
using Microsoft.CSharp.RuntimeBinder;
using SITE = Microsoft.Web.Administration.Site;
using APP = Microsoft.Web.Administration.Application;
using VDIR = Microsoft.Web.Administration.VirtualDirectory;
using System.Windows.Interop;
using Microsoft.Win32.SafeHandles;
using System.Runtime.CompilerServices;
using ESExportService.Classes;



namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {

        /// <summary>
        /// The parameter is dynamic because tree items of different classes share no common member
        /// set here. Every member access on it is resolved at run time, so a missing member throws
        /// and is caught by the outer catch.
        /// </summary>
        private void HandleSelected(dynamic selectedItem)
        {
            try
            {
                Lgr.LogDebug("Tree Selection Handler");
                ItemType type = selectedItem.ItemType;
                // The runtime class takes precedence over the reported ItemType. A
                // TM1ConnectServer instance always takes the TM1ConnectServer branch, whatever its
                // ItemType property says.
                if (selectedItem.GetType() == typeof(TM1ConnectServer)) { type = ItemType.TM1ConnectServer; }
                // Temporary items skip the button update and the pending tree refresh, and no case
                // below matches them, so selecting one changes nothing.
                if (type != ItemType.Temporary)
                {
                    SetButtonVisibility(type);
                    // The flag is cleared before RefreshTree. A selection raised while the tree
                    // rebuilds then does not start another refresh.
                    if (Globals.AddingNew)
                    {
                        Globals.AddingNew = false;
                        RefreshTree();
                    }
                }
                switch (type)
                {
                    case ItemType.ApplicationPools:
                       
                        SetButtonVisibility(ItemType.ApplicationPools);
                        // The pool list is built only once and stays in MainContentGrid. Later
                        // selections only switch which child is shown.
                        if (poolList == null)
                        {
                            poolList = new ucApplicationPoolList();
                            MainContentGrid.Children.Add(poolList);
                        }

                        SetControlVisibility(poolList);
                        break;

                    case ItemType.Server:
                    case ItemType.Sites:
                        if (serverApplicationList == null)
                        {
                            serverApplicationList = new ucServerApplicationList();
                            MainContentGrid.Children.Add(serverApplicationList);
                        }
                        // The list is already shown, so only its row selection is cleared. No site
                        // or application row stays highlighted when the server or sites node is
                        // chosen.
                        if (serverApplicationList != null && serverApplicationList.IsVisible)
                        {
                            serverApplicationList.ServerApplicationsGrid.UnselectAll();
                        }
                        if (serverApplicationList != null && serverApplicationList.IsVisible == false)
                        {
                            SetControlVisibility(serverApplicationList);
                        }
                        break;

                    case ItemType.DataAgents:
                        // No null check is made here, so dataAgentList must already exist before a
                        // DataAgents node is selected.
                        SetControlVisibility(dataAgentList);
						break;

                    case ItemType.TM1ConnectServer:
						SetButtonVisibility(ItemType.TM1ConnectServer);
                        SetControlVisibility(dataAgentList);
                        // This finds the data agent row whose first column equals the server
                        // item's Name, which syncs the grid to the tree.
                        Utilities.SelectDataGridRowByColumnValue(dataAgentList.DataAgentsGrid, 0, selectedItem.Name);
                        break ;

                    case ItemType.Site:
						ActiveObject = (SiteItem)selectedItem;
                        SetButtonVisibility(ItemType.Site);
						// When the editor is open mid-edit and not finishing, the editor is
						// swapped back to the application list. Otherwise an already visible list
						// only has its selection cleared.
						if (serverApplicationEditor != null && !serverApplicationEditor.IsFinishing
                            && serverApplicationEditor.IsEditing && !serverApplicationList.IsVisible)
                        {
                            if (serverApplicationList == null)
                            {
                                serverApplicationList = new ucServerApplicationList();
                                MainContentGrid.Children.Add(serverApplicationList);
                            }
                            SetControlVisibility(serverApplicationList);
                            serverApplicationList.ServerApplicationsGrid.UnselectAll();
                        }
                        else if (serverApplicationList != null && serverApplicationList.IsVisible)
                        {
                            serverApplicationList.ServerApplicationsGrid.UnselectAll();
                        }
                        break;
                    case ItemType.Application:
                    case ItemType.ES:
                    case ItemType.TM1Connect:
                        ActiveObject = selectedItem;
                        // This is true when the application list is hidden behind the application
                        // editor, or when another panel is showing: the data agent list, the pool
                        // list, the pool editor or the data agent editor.
                        if (
                            (serverApplicationEditor != null && !serverApplicationEditor.IsFinishing
                                 && !serverApplicationList.IsVisible)
                            ||
                            (serverApplicationEditor != null && !serverApplicationEditor.IsEditing
                                 && !serverApplicationList.IsVisible)
                            ||
                            (dataAgentList != null && dataAgentList.IsVisible)
                            ||
                            (ServerConfiguration.MainWindow.poolList != null && ServerConfiguration.MainWindow.poolList.IsVisible) ||
                            (applicationPoolEditor != null && applicationPoolEditor.IsVisible) ||
                            (dataAgentEditor != null && dataAgentEditor.IsVisible)
                            )
                        {
                            if (serverApplicationList == null)
                            {
                                serverApplicationList = new ucServerApplicationList();
                                MainContentGrid.Children.Add(serverApplicationList);
                            }
                            bool keepVisible = false;
                            // Items that lack a KeepVisible member make the dynamic lookup throw.
                            // The empty catch then leaves keepVisible false for them.
                            try
                            {
                                keepVisible = selectedItem.KeepVisible;                                
                            }
                            catch
                            {
                            }
                            if (!keepVisible)
                            {
                                // Application items never switch the panel here. Only ES and
                                // TM1Connect items bring the list forward, and only when the item
                                // did not ask to keep the current view.
                                if (type == ItemType.ES || type == ItemType.TM1Connect)
                                {
                                    SetControlVisibility(serverApplicationList);
                                }                                
                            }
                            // KeepVisible applies to one selection only. It is reset so the next
                            // selection of the same item switches panels normally.
                            try
                            {
                                selectedItem.KeepVisible = false;
                            }
                            catch
                            {
                            }
                        }
                        // The cast assumes the tree's selected item is an ApplicationItem for
                        // these two types. The header text shows the IIS path in upper case, for
                        // example a path like Default Web Site/App shows as DEFAULT WEB SITE/APP.
                        if (type == ItemType.ES || type == ItemType.TM1Connect)
                        {
                            Globals.LastViewedApplication = (ApplicationItem)IISTreeView.SelectedItem;
                            BasicIISPath.Text = (ActiveObject.IISFullPath).ToUpper();
                        }
                        try
                        {
                            // The list may never have been created if none of the earlier
                            // conditions held. A failed row match is logged here without
                            // cancelling the rest of the handler.
                            if (serverApplicationList != null)
                            {
								Utilities.SelectDataGridRowByColumnValue(serverApplicationList.ServerApplicationsGrid, 0, ActiveObject.IISFullPath);
                            }
                        }
                        catch(Exception ex)
                        {
                            Lgr.LogError($"HandleSelected Error: {ex.Message}", ex);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Lgr.LogError($"Error in TreeView Selection Handler: {ex.Message}", ex);
            }
        }


        /// <summary>
        /// This handler ignores the event arguments and reads the current selection straight from
        /// the tree.
        /// </summary>
        private void IISTreeView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HandleSelected(IISTreeView.SelectedItem);
        }
    }
}
