using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


using System.Windows.Threading;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        private void btnAdvanced_Click(object sender, RoutedEventArgs e)
        {
            // The button caption doubles as the mode flag, so these strings must match the text
            // that ShowAdvanced and ShowBasic set; any other caption makes a click do nothing.
            switch (btnAdvanced.Content.ToString())
            {
                case "SHOW ADVANCED SETTINGS":
                    ShowAdvanced();
                    break;
                case "HIDE ADVANCED SETTINGS":
                    ShowBasic();
                    break;
            }
        }



        /// <summary>
        /// Runs all of the code that generates the tree.  This can 
        /// be called several times from subordinate screens if they know
        /// that their activity might have changed the structure of the treeview
        /// </summary>
        public void RefreshTree()
        {
            // Disabled while the tree reloads so the refresh cannot be started again mid-rebuild.
            btnRefresh.IsEnabled = false;
            try
            {
                // Get everything for the IIS tree
                serverItems = IIS.GetFullTree();
                IISTreeView.ItemsSource = serverItems;
                // Update the Application List object, if we have one
                if (serverApplicationList != null)
                {
                    serverApplicationList.RefreshApplicationsList();
                }
                // Handle Possible Selection Chanage on Refresh
                if (ActiveObject.ItemType == ItemType.TM1ConnectServer)
                {
                    IISTreeView.SelectItemByPath(
                    (Globals.AgentsPath + ActiveObject.Name), "/");
                }
                else
                {
                    // Items with no IIS path are not re-selected.
                    if (ActiveObject.IISFullPath != null)
                    {
                        IISTreeView.SelectItemByPath(
                            (Globals.WebSitesPath + ActiveObject.IISFullPath), "/");
                    }
                }
                // Re-enabling happens only on success; if any step above throws, the refresh
                // button stays disabled after the error is logged.
                btnRefresh.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error in RefreshTree(): " + ex.Message, ex);
            }
                
        }

  

    }
}
