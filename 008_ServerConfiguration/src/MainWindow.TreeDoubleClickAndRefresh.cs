/*
 * Opens an editor for a double-clicked IIS tree item and rebuilds the tree when Refresh is
 * clicked. The double-click handler reads the selected item's type, builds the matching editor,
 * adds it to MainContentGrid and passes it to SetControlVisibility. Sites and servers also get
 * their buttons set by SetButtonVisibility; ES and TM1Connect items open only when their version
 * passes a check.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Application = System.Windows.Application;
using System.Linq.Expressions;
using log4net.Plugin;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using MahApps.Metro.Controls;
using Path = System.IO.Path;

namespace ServerConfiguration
{
    public partial class MainWindow : MetroWindow
    {
        #region Editors
        /// <summary>
        /// Each double-click on a matching item assigns a new editor instance to its field.
        /// </summary>
        public ucServerApplicationEditor serverApplicationEditor;
        public ucDataAgentEditor dataAgentEditor;
        public ucSiteEditor siteEditor;
        #endregion Editors


        private void IISTreeView_ItemDoubleClick(object sender, RadRoutedEventArgs e)
        {
            try
            {
                Lgr.LogDebug("IISTreeView_ItemDoubleClick");
                // The item is dynamic, so ItemType, Name and Version are resolved at runtime; a
                // missing member throws, and the catch below logs it.
                dynamic item = IISTreeView.SelectedItem;

                var type = (ItemType) item.ItemType;

                // Items with this exact name are skipped before the type is looked at.
                if (item.Name == "TM1Connect Data Agent")
                    return;


                switch (type)
                {
                    case ItemType.Site:
                        siteEditor = new ucSiteEditor(
                            item.Name,
                            true);
                        MainContentGrid.Children.Add(siteEditor);
                        SetControlVisibility(siteEditor);
                        SetButtonVisibility(ItemType.Site);
                        break;

                    case ItemType.TM1ConnectServer:
                        // This editor receives the selected item itself; the site editor receives
                        // only its name.
                        dataAgentEditor = new ucDataAgentEditor(IISTreeView.SelectedItem, true);
                        MainContentGrid.Children.Add(dataAgentEditor);
                        SetControlVisibility(dataAgentEditor);
                        SetButtonVisibility(ItemType.TM1ConnectServer);
                        break;

                    case ItemType.ES:
                    case ItemType.TM1Connect:
                        Lgr.LogDebug("IISTreeView_ItemDoubleClick: Case ES|TM1Connect");
                        // The editor opens only when CompareVersions returns zero or more for the
                        // item's version against Globals.VersionNumber.
                        if (Utilities.CompareVersions(item.Version, Globals.VersionNumber) >= 0)
                        {
                            // Unlike the other cases, this branch makes no SetButtonVisibility
                            // call.
                            serverApplicationEditor = new ucServerApplicationEditor(item, true, type);
                            MainContentGrid.Children.Add(serverApplicationEditor);
                            SetControlVisibility(serverApplicationEditor);
                        }
                        else
                        {
                            Lgr.LogInfo("Cannot Edit Application, Version is not current: " + item.Version);
                            MessageBox.Show("This server application must be upgraded before editing.");
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the handler never propagates an
                // exception.
                Lgr.LogError("IISTreeView_ItemDoubleClick: " + ex.Message, ex);
            }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshTree();
        }
    }
}
