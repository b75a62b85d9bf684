/*
 * Switches the main window into its advanced view. Missing list controls are created once and
 * added to the content grid. A tree node and panel are then chosen from the active object, and
 * finally the toolbar, splitter and tree tab are shown and the window is widened. Globals.ViewMode
 * is set first and is passed to the data agent editor at the end.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Web.Administration;
using ESExportService.Classes;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public void ShowAdvanced()
        {
            // Set before anything else, so the mode handed to UpdateMode at the end is "advanced".
            Globals.ViewMode = "advanced";
            btnRefresh.Visibility = Visibility.Visible;


            BasicIISPath.Visibility = Visibility.Collapsed;

            if (!IsDataAgentOnly)
            {
                // Controls are added collapsed and kept for later calls; SetControlVisibility
                // decides which one is shown.
                if (poolList == null){
                    poolList = new ucApplicationPoolList();
                    poolList.Visibility = Visibility.Collapsed;
                    MainContentGrid.Children.Add(poolList);
                }

                if(serverApplicationList == null){
                    serverApplicationList = new ucServerApplicationList();
                    serverApplicationList.Visibility = Visibility.Collapsed;
                    MainContentGrid.Children.Add(serverApplicationList);

                }

            }
             

            // The data agent list is shown when first created; on later calls it is shown again
            // only outside edit mode, so an open editor is not replaced.
            if (Globals.ProductSwitch != "es")
            {

                if (dataAgentList == null)
                {
                    dataAgentList = new ucDataAgentList();
                    MainContentGrid.Children.Add(dataAgentList);
                    SetControlVisibility(dataAgentList);


                }
                else if (!IsEditMode)
                {
                    SetControlVisibility(dataAgentList);
                }
            }
             

            if (IsDataAgentOnly)
            {
                SetControlVisibility(dataAgentList);

                // Drops everything from the last slash on, so an agents path of "a/b/" gives
                // "a/b", the parent node that gets selected.
                var item = IISTreeView.GetItemByPath(Globals.AgentsPath.Remove(Globals.AgentsPath.LastIndexOf('/')), "/");

                if (item != null)
                {
                    item.IsSelected = true;
                }
            }
            else if ((ActiveObject != null && ActiveObject.ItemType == ItemType.TM1ConnectServer) || (ActiveObject != null && ActiveObject.GetType() == typeof(TM1ConnectServer)))
            {
                // A connect server is recognised either by its ItemType or by its runtime type,
                // and its node is found by name under the agents path.
                IISTreeView.SelectItemByPath(Globals.AgentsPath + ActiveObject.Name, "/");
            }
            else if ((ActiveObject != null && ActiveObject.ItemType == ItemType.ES) || (ActiveObject != null && ActiveObject.ItemType == ItemType.TM1Connect))
            {
                IISTreeView.SelectItemByPath(Globals.WebSitesPath + ActiveObject.IISFullPath, "/");

                SetButtonVisibility(ActiveObject.ItemType);

                SetControlVisibility(serverApplicationList);
            }
            else if (ActiveObject == null || (ActiveObject.GetType() != typeof(ApplicationItem) && ActiveObject.GetType() != typeof(SiteItem)))
            {
                // Fallback when nothing is active or the active object is neither an application
                // nor a site: the default IIS site becomes the active item, keyed by its name.
                Site facility = IISMgr.GetDefaultSite();

                SiteItem item1 = new SiteItem();
                item1.Name = facility.Name;
                item1.IISFullPath = Globals.WebSitesPath + item1.Name;
                item1.ItemType = ItemType.Site;
                item1.Key = item1.Name;
                ActiveObject = item1;
                // The application list is refreshed only when an editor exists and is hidden.
                if(serverApplicationEditor != null && !serverApplicationEditor.IsVisible)
                {
                    SetControlVisibility(serverApplicationList);

                    serverApplicationList.RefreshApplicationsList();

                    Lgr.LogInfo("1st condition");
                }
            }


            if (ActiveObject != null)
            {
                // A TM1ConnectServer instance gets its own button set whatever its ItemType holds.
                SetButtonVisibility(ActiveObject.GetType() == typeof(TM1ConnectServer) ? ItemType.TM1ConnectServer : ActiveObject.ItemType);
            }

            btnAdvanced.Content = "HIDE ADVANCED SETTINGS";

            ToolbarPanel.Visibility = Visibility.Visible;
            MainWindow1.Width = 1000;
            MainWindow1.MinWidth = 1000;

            MainContentGrid.SetValue(Grid.ColumnSpanProperty, 4);
            MainContentGrid.SetValue(Grid.ColumnProperty, 2);
            Split.Visibility = Visibility.Visible;
            TreeTab.Visibility = Visibility.Visible;

            if (dataAgentEditor != null)
            {
                // The editor is told the new mode only if it has been created.
                dataAgentEditor.UpdateMode(Globals.ViewMode);
            }
        }
    }
}
