/*
 * Switches the window's main area to one user control and saves the user's view state when the
 * window closes. SetControlVisibility collapses every UserControl in the window's visual tree
 * except the chosen one, and takes the editor controls that exist out of MainContentGrid. On
 * closing, the current view mode and the last viewed application are written to the user settings.
 * The application is stored as JSON only if the IIS lookup succeeds, and is cleared otherwise.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;

using MahApps.Metro.Controls;
using Microsoft.Win32;
using Telerik.Windows;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls;
using System.Windows.Threading;

using System.ComponentModel;
using log4net.Core;
using System.Xml.Linq;
using Newtonsoft.Json;
using Microsoft.Web.Administration;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Calling with no argument collapses every UserControl found and shows none.
        /// </summary>
        public void SetControlVisibility(UserControl controlToShow = null)
        {
            try
            {
                // hide all the user controls that we don't want to show
                foreach (UserControl rad in Utilities.FindVisualChildren<UserControl>(MainWindow1))
                {
                    // Collapsing happens before the show step below, so the chosen control is
                    // never hidden, even for a moment.
                    if (!rad.Equals(controlToShow))
                    {
                        rad.Visibility = Visibility.Collapsed;
                    }

                }
                // The editors are removed from the grid rather than only collapsed. The null
                // checks skip editors that were never created, and the chosen control keeps its
                // place in the grid.
                if (dataAgentEditor != null && !dataAgentEditor.Equals(controlToShow))
                {
                    MainContentGrid.Children.Remove(dataAgentEditor);
                }
                if (applicationPoolEditor != null && !applicationPoolEditor.Equals(controlToShow))
                {
                    MainContentGrid.Children.Remove(applicationPoolEditor);
                }
                if (siteEditor != null && !siteEditor.Equals(controlToShow))
                {
                    MainContentGrid.Children.Remove(siteEditor);
                }
                if (serverApplicationEditor != null && ! serverApplicationEditor.Equals(controlToShow))
                {
                    MainContentGrid.Children.Remove(serverApplicationEditor);
                }

                if (controlToShow != null)
                {
                    controlToShow.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and swallowed, so the caller is not told whether the
                // switch finished.
                Lgr.LogError("Error in SetControlVisibility: " + ex.Message, ex);
            }
        }


        private void MainWindow1_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // The view mode is set before any serialization, so a failure below does not stop
                // it from being stored.
                ServerConfiguration.Properties.Settings.Default.LastViewedMode = Globals.ViewMode;
                var jsonSettings = new JsonSerializerSettings();
                jsonSettings.ContractResolver = new CustomResolver();
                jsonSettings.PreserveReferencesHandling = PreserveReferencesHandling.None;
                // Loops in the object graph are skipped instead of throwing, and no $id/$ref
                // metadata is written.
                jsonSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                jsonSettings.Formatting = Formatting.None;

                try
                {
                    // If LastViewedApplication is null or has no matching site, this throws and
                    // the catch below stores an empty string.
                    var siteKey = IISMgr.GetExistingApplication(Globals.LastViewedApplication.SiteName, Globals.LastViewedApplication.VirtualPath);
                    // if we get here, no exceptions thrown 
                    ServerConfiguration.Properties.Settings.Default.LastViewedApplication = JsonConvert.SerializeObject(Globals.LastViewedApplication, jsonSettings);
                }
                catch (Exception)
                {
                    ServerConfiguration.Properties.Settings.Default.LastViewedApplication = ""; // make sure the app exists (does not throw). Otherwise set the saved app to empty. 
                }
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error in MainWindow1_Closing: " + ex.Message, ex);
            }

            // Save is outside both try blocks, so it runs even when building the settings failed.
            // An exception from Save itself is not caught here.
            ServerConfiguration.Properties.Settings.Default.Save();

        }

    }
}
