/*
 * Button handlers for a three-tab server-application editor. Next and Back move between the IIS
 * configuration, TM1 connection and configuration test tabs and switch the Back and Next buttons
 * on or off to match. Finish runs only after validation. Cancel and Close shut the application
 * down in "basic" view mode, and in other modes return the main window to the server application
 * list. The handlers share the IsFinishing and IsEditing flags with the rest of the class.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Microsoft.Web.Administration;
using System.Windows.Markup;
using Telerik.Windows.Controls;
using Globals = ServerConfiguration.Globals;
using Microsoft.Win32;

namespace ServerConfiguration
{
    public partial class ucServerApplicationEditor : System.Windows.Controls.UserControl
    {
        #region Private controls

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both flags are cleared before any other step, so the later checks always see a
                // non-editing, non-finishing state.
                IsFinishing = false;
                IsEditing = false;

                if (Globals.ViewMode == "basic")
                {
                    System.Windows.Application.Current.Shutdown();
                }

                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);

                // IsEditing was cleared above, so this block runs on every cancel with a source item.
                if (!IsEditing && sourceItem != null)
                {
                    // Builds the tree path of the "Add New" node under the source item, for
                    // example WebSitesPath + "/App" + "/Add New", which is split on "/" for the
                    // lookup.
                    dynamic sourceItemPath = Globals.WebSitesPath + sourceItem.IISFullPath + "/Add New";
                    object newItem = mainWindow.IISTreeView.GetItemByPath(sourceItemPath, "/");

                    // The tree is refreshed only when that "Add New" node exists.
                    if (newItem != null)
                    {
                        (mainWindow as MainWindow).RefreshTree();
                    }
                }

                if (mainWindow != null)
                {
                    (mainWindow as MainWindow).SetControlVisibility(MainWindow.serverApplicationList);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failed cancel leaves the editor in
                // place instead of raising to the UI.
                Lgr.LogError("Error in btnCancel_Click: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Each branch returns after one move, so a click advances at most one tab. On the last tab
        /// Next is only disabled.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (TabIISConfiguration.IsSelected)
            {
                btnBack.IsEnabled = true;
                TabTM1Connection.IsSelected = true;

                return;
            }

            if (TabTM1Connection.IsSelected)
            {
                btnBack.IsEnabled = true;
                btnNext.IsEnabled = true;
                TabConfigurationTest.IsSelected = true;

                return;
            }

            if (TabConfigurationTest.IsSelected)
            {
                btnBack.IsEnabled = true;
                btnNext.IsEnabled = false;
            }
        }

        /// <summary>
        /// Mirrors Next. On the first tab there is nowhere to go, so Back is just disabled.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (TabIISConfiguration.IsSelected)
            {
                btnBack.IsEnabled = false;

                return;
            }

            if (TabTM1Connection.IsSelected)
            {
                TabIISConfiguration.IsSelected = true;
                btnBack.IsEnabled = false;
                btnNext.IsEnabled = true;

                return;
            }

            if (TabConfigurationTest.IsSelected)
            {
                btnBack.IsEnabled = true;
                TabTM1Connection.IsSelected = true;
                btnNext.IsEnabled = true;
            }
        }

        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateFields())
            {
                // IsFinishing is set, and Finish is disabled to block a second submit, before
                // Finish runs.
                IsFinishing = true;
                btnFinish.IsEnabled = false;

                Finish();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Globals.ViewMode == "advanced")
            {
                (Window.GetWindow(this) as MainWindow).SetControlVisibility(MainWindow.serverApplicationList);
                // The list is reloaded after it is shown, so changes saved by Finish appear in it.
                MainWindow.serverApplicationList.RefreshApplicationsList();

                IsFinishing = false;
            }
            else
            {
                System.Windows.Application.Current.Shutdown();
            }
        }
        #endregion
    }
}
