/*
 * Opens the editor that matches the kind of object shown in the Active Object panel. The handler
 * branches on the object's item type and takes the item to edit from the matching selection
 * source: the pool grid, the server tree view or the data agent grid. It builds the matching
 * editor control, adds it to the main content grid and shows it, then switches the window into
 * edit mode.
 */
using System;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using IWshRuntimeLibrary;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Button = Telerik.Windows.Controls.Navigation.Button;
using MessageBox = System.Windows.MessageBox;
using ESExportService.Classes;

namespace ServerConfiguration
{
    public partial class MainWindow
        #region Event Procedures

    {
        /// <summary>
        /// When ActiveObject's item type is null, nothing runs: no editor is created and edit mode
        /// stays unchanged.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Allows editing the object in the Active Object panel
                if (ActiveObject.ItemType != null)
                {
                    if (ActiveObject.ItemType == ItemType.ApplicationPools || ActiveObject.ItemType == ItemType.ApplicationPool)
                    {
                        // A failed cast of the grid selection is only logged at debug level, so
                        // the pool editor still opens.
                        try
                        {
                            // Get the item selected in the list
                            ApplicationPoolItem appPoolMatch = (ApplicationPoolItem)poolList.PoolsGrid.SelectedItem;
                            // With no row selected, ActiveObject keeps its current value and the
                            // editor is still created.
                            if (appPoolMatch != null) ActiveObject = appPoolMatch;
                        }
                        catch (Exception ex)
                        {
                            Lgr.LogDebug(ex.Message, ex);
                        }

                        applicationPoolEditor = new ucApplicationPoolEditor(true);
                        MainContentGrid.Children.Add(applicationPoolEditor);
                        SetControlVisibility(applicationPoolEditor);
                    }
                    else if (ActiveObject.ItemType == ItemType.Site)
                    {
                        // The tree view selection replaces ActiveObject before its Name is read
                        // for the site editor.
                        ActiveObject = IISTreeView.SelectedItem;
                        siteEditor = new ucSiteEditor(ActiveObject.Name, true);
                        MainContentGrid.Children.Add(siteEditor);
                        SetControlVisibility(siteEditor);
                    }
                    else if (ActiveObject.ItemType == ItemType.ES || ActiveObject.ItemType == ItemType.TM1Connect)
                    {
                        ActiveObject = IISTreeView.SelectedItem;
                        serverApplicationEditor = new ucServerApplicationEditor(ActiveObject, true, ActiveObject.ItemType);
                        MainContentGrid.Children.Add(serverApplicationEditor);
                        SetControlVisibility(serverApplicationEditor);
                        // Only this branch also adjusts button visibility, keyed by the item type.
                        SetButtonVisibility(ActiveObject.ItemType);
                    }
                    else if (ActiveObject.ItemType == ItemType.DataAgents || ActiveObject.ItemType == ItemType.TM1ConnectServer ||
                        ActiveObject.GetType() == typeof(TM1ConnectServer))
                    {
                        // Get the item selected in the list
                        ActiveObject = (TM1ConnectServer) dataAgentList.DataAgentsGrid.SelectedItem;
                        // A selected row of another type fails the cast above, and the outer catch
                        // logs it before any editor is added.
                        dataAgentEditor = new ucDataAgentEditor(ActiveObject, true);
                        MainContentGrid.Children.Add(dataAgentEditor);
                        SetControlVisibility(dataAgentEditor);
                    }

                    // This runs for any non-null item type, even one that matched none of the
                    // branches.
                    SetEditMode(true);
                }
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error in btnEdit_Click: " + ex.Message, ex);
            }
        }

        #endregion
    }
}
