/*
 * A WPF user control that lists IIS server applications in a data grid and keeps the grid's
 * selection in step with shared state held in MainWindow.ActiveObject and
 * Globals.LastViewedApplication. A refresh reloads the rows from IIS.GetApplicationsList and
 * reselects the row whose first column matches the active item's IISFullPath, or the default row
 * when nothing is active. Selecting a row publishes it as both the active and the last-viewed item
 * and syncs the main window's tree view and buttons. Double-clicking an ES or TM1Connect item
 * whose version is current enough opens an editor in the main window, but only if its config file
 * exists, and loading the grid restores the last-viewed row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for ucServerApplicationList.xaml
    /// </summary>
    public partial class ucServerApplicationList : UserControl
    {
        /// <summary>
        /// Fills the grid as soon as the control is built, logging any failure so construction
        /// still completes.
        /// </summary>
        public ucServerApplicationList()
        {
            InitializeComponent();
            try
            {
                RefreshApplicationsList();
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error in ucServerApplicationList constructor: " + ex.Message, ex);
            }
        }
                

        public void RefreshApplicationsList()
        {
            try
            {
                Lgr.LogDebug("Server Application List: Refreshing Application List");
                ServerApplicationsGrid.ItemsSource = IIS.GetApplicationsList();

                var currentWindow = (MainWindow)Window.GetWindow(this);
                if (MainWindow.ActiveObject != null)
                {
                    // The exact type comparison rejects subclasses of ApplicationItem, and an
                    // active object of any other type leaves the grid with no selection at all.
                    if (MainWindow.ActiveObject.GetType() == typeof(ApplicationItem))
                    {
                        if (((ApplicationItem)MainWindow.ActiveObject).IISFullPath != null && ServerApplicationsGrid.Items.Count > 0)
                        {
                            Utilities.SelectDataGridRowByColumnValue(ServerApplicationsGrid, 0, ((ApplicationItem)MainWindow.ActiveObject).IISFullPath);
                            Lgr.LogDebug("ServerApplicationList: RefreshApplicationsList: SelectDataGridRowByColumnValue: " + ((ApplicationItem)MainWindow.ActiveObject).IISFullPath);
                        }
                    }
                }
                else
                {
                    // Reached only when no object is active, so a fresh view falls back to the
                    // default row.
                    Lgr.LogDebug("Selecting First Row from else statement");
                    Utilities.SelectDefaultRow(ServerApplicationsGrid);
                }
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error Refreshing Applications: " + ex.Message, ex);
            }
        }




        /// <summary>
        /// SelectedItem is null while the grid is cleared or reloaded, so those events change
        /// nothing. The dynamic variable resolves SiteName, VirtualPath and ItemType at runtime.
        /// </summary>
        public void ServiceApplicationsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            try
            {
                if (ServerApplicationsGrid.SelectedItem != null)
                {
                    dynamic selectedItem = ServerApplicationsGrid.SelectedItem;
                    MainWindow.ActiveObject = selectedItem;

                    Globals.LastViewedApplication = selectedItem;

                    // This is plain concatenation with no separators added; for example, "Sites/"
                    // + "Default" + "/app" gives "Sites/Default/app".
                    var environmentPath = Globals.WebSitesPath + selectedItem.SiteName + selectedItem.VirtualPath;
                    try
                    {
                        var currentWindow = (MainWindow)Window.GetWindow(this);

                        // ActiveObject and LastViewedApplication have already been updated, so a
                        // detached control still records the selection and skips only the tree and
                        // button sync.
                        if (currentWindow == null)
                            return;

                        currentWindow.IISTreeView.SelectItemByPath(environmentPath, "/");
                        currentWindow.SetButtonVisibility(selectedItem.ItemType);
                    }
                    catch (Exception ex)
                    {
                        Lgr.LogError(ex.Message, ex);
                    }

                }
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
            }
        }




        /// <summary>
        /// With no selected row, the dynamic member access throws, and the outer catch logs the
        /// error.
        /// </summary>
        private void ServerApplicationsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            try
            {
                var currentWindow = (MainWindow)Window.GetWindow(this);
                dynamic item = ServerApplicationsGrid.SelectedItem;

                string config = "";

                // Items of type Application are ignored. Every other type must have a version at
                // least equal to Globals.VersionNumber (CompareVersions returning zero or more),
                // otherwise the upgrade message is shown.
                if (item.ItemType != ItemType.Application)
                {
                    if (Utilities.CompareVersions(item.Version, Globals.VersionNumber) >= 0)
                    {
                        // Only ES and TM1Connect items have an editable config, so other types end
                        // here silently.
                        if (item.ItemType != ItemType.ES && item.ItemType != ItemType.TM1Connect)
                            return;

                        if (item.ItemType == ItemType.ES)
                        {
                            config = "es.config";
                        }
                        else if (item.ItemType == ItemType.TM1Connect)
                        {
                            config = "tm1connect.config";
                        }

                        // The config file is expected under an ESWebData folder below the base
                        // physical path derived from the item's PhysicalPath.
                        if (!File.Exists((string)System.IO.Path.Combine(WebDirectory.BasePhysicalPath(item.PhysicalPath), "ESWebData", config)))
                        {
                            MessageBox.Show("Config File Not Found.");
                            return;
                        }
                        else
                        {
                            // The editor is stored on the window, added to MainContentGrid, and
                            // only then made the visible control, with the buttons set for this
                            // item's type.
                            currentWindow.serverApplicationEditor = new ucServerApplicationEditor(item, true, item.ItemType);

                            currentWindow.MainContentGrid.Children.Add(currentWindow.serverApplicationEditor);
                            currentWindow.SetControlVisibility(currentWindow.serverApplicationEditor);
                            currentWindow.SetButtonVisibility(item.ItemType);
                        }
                    }
                    else
                    {
                        MessageBox.Show("This server application must be upgraded before editing.");
                    }
                }
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error in ServerApplicationsGrid_MouseDoubleClick: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Restores the last-viewed application once the grid has columns and rows. It also sets
        /// ActiveObject, so a later refresh reselects the same row by IISFullPath.
        /// </summary>
        private void ServerApplicationsGrid_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                if (Globals.LastViewedApplication != null)
                {
                    dynamic item = Globals.LastViewedApplication;
                    if (item.GetType() == typeof(ApplicationItem))
                    {
                        if (ServerApplicationsGrid.Columns.Count > 0 && ServerApplicationsGrid.Items != null && ServerApplicationsGrid.Items.Count > 0)
                        {
                            if (item != null && item.IISFullPath != null)
                            {
                                Lgr.LogDebug("ServerApplicationsGrid_Loaded: Attempting To Select Row: " + item.IISFullPath);
                                Utilities.SelectDataGridRowByColumnValue(ServerApplicationsGrid, 0, item.IISFullPath);

                                MainWindow.ActiveObject = item;
                                var currentWindow = (MainWindow)Window.GetWindow(this);
                                if (currentWindow != null)
                                {
                                currentWindow.SetButtonVisibility(item.ItemType);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
            }
        }
  
     
      
    }
}
