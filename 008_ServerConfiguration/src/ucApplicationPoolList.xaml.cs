/*
 * Lists IIS application pools in a WPF data grid and keeps the main window's static ActiveObject
 * in step with the grid's selection. RefreshPools reads every pool through ServerManager, builds
 * one ApplicationPoolItem row per pool and binds the list to the grid. It then reselects the
 * active pool, or picks a default row, and updates the window's buttons. The load and visibility
 * handlers call RefreshPools only when the user can see the list. Selection and double-click
 * handlers write the chosen pool into ActiveObject, and a double-click also opens the pool editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;




using Microsoft.Web.Administration;
using System.ServiceProcess;
using System.Windows.Input;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for ucApplicationPoolList.xaml
    /// </summary>
    public partial class ucApplicationPoolList : UserControl
    {
        /// <summary>
        /// Rows last bound to PoolsGrid; each RefreshPools call replaces the list.
        /// </summary>
        List<ApplicationPoolItem> applicationPoolObjects;


        public ucApplicationPoolList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// StartMode is read from the pool only when neither IIS flag is set. With the 7.5 flag it
        /// returns "AlwaysRunning". With only the 7.0 flag, or if reading throws, it returns
        /// "OnDemand".
        /// </summary>
        public string TryGetStartMode(ApplicationPool applicationPool)
        {
            string value = string.Empty;
            try
            {
                if (!Globals.IsIIS70Installed && !Globals.IsIIS75Installed)
                {
                    value = applicationPool.StartMode.ToString();
                }
                else if (Globals.IsIIS75Installed)
                {
                    value = "AlwaysRunning";
                }
                else
                {
                    value = "OnDemand";
                }
            }
            catch (Exception)
            {
                value = "OnDemand";
            }
            return value;
        }

        public void RefreshPools()
        {
            try
            {
                // getting serverManager
                Lgr.LogInfo("Refreshing Pools...");
                using (ServerManager manager = new ServerManager())
                {
                    // Each pool's count adds up, over all sites, the applications whose pool name
                    // matches. For example, 2 in one site and 1 in another gives "3". ToList runs
                    // the lazy query inside the using block, before the manager is disposed.
                    applicationPoolObjects = manager.ApplicationPools
                        .Select(pool => new
                        {
                            pool,
                            appCount = manager.Sites.Sum(site => site.Applications.Count(app => app.ApplicationPoolName == pool.Name))
                        })
                        .Select(c => new ApplicationPoolItem()
                        {
                            Name = c.pool.Name,
                            Key = c.pool.Name,
                            Status = c.pool.State.ToString(),
                            ManagedRuntimeVersion = (String.IsNullOrEmpty(c.pool.ManagedRuntimeVersion) ? "No Managed Code" : c.pool.ManagedRuntimeVersion),
                            PipelineMode = c.pool.ManagedPipelineMode.ToString(),
                            IdentityName = c.pool.ProcessModel.IdentityType.ToString(),
                            ApplicationCount = c.appCount.ToString()
                        }).ToList();


                }
                PoolsGrid.ItemsSource = applicationPoolObjects;
                
                MainWindow wnd = (MainWindow)Window.GetWindow(this);
                // An active pool from an earlier selection is found again by matching column 0
                // against its Name. Any other active object, or none, leads to the default row.
                if (MainWindow.ActiveObject != null && MainWindow.ActiveObject.GetType() == typeof(ApplicationPoolItem))
                {
                    Lgr.LogDebug("Attempting to Select Pool...", null);
                    Utilities.SelectDataGridRowByColumnValue(PoolsGrid, 0, MainWindow.ActiveObject.Name);
                    if(wnd != null)
                    {
                        wnd.SetButtonVisibility(ItemType.ApplicationPool);
                    }
                    Lgr.LogDebug("Attempting to Select Pool...Success", null);
                }
                else
                {
                    Utilities.SelectDefaultRow(PoolsGrid);
                    // The active object becomes whatever default row was picked, so the window's
                    // buttons refer to a real row.
                    MainWindow.ActiveObject = PoolsGrid.SelectedItem;
                    if (wnd != null)
                    {
                        wnd.SetButtonVisibility(ItemType.ApplicationPool);
                    }


                }
            }
            catch (Exception ex)
            {
                // Failures are logged at debug level and not rethrown, so the grid keeps its
                // previous rows.
                Lgr.LogDebug("Error Refreshing Pools: " + ex.Message, ex);
            }
        }
        private void PoolsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MainWindow wnd = (MainWindow)Window.GetWindow(this);
            // ActiveObject is null when the selected item is not an ApplicationPoolItem.
            MainWindow.ActiveObject = ((DataGrid)sender).SelectedItem as ApplicationPoolItem;
            // A new editor is created and added on every double-click.
            wnd.applicationPoolEditor = new ucApplicationPoolEditor(true);
            wnd.MainContentGrid.Children.Add(wnd.applicationPoolEditor);
            wnd.SetControlVisibility(wnd.applicationPoolEditor);
        }

        private void PoolsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A cleared selection sets ActiveObject to null before the buttons are updated.
                MainWindow.ActiveObject = ((DataGrid)sender).SelectedItem as ApplicationPoolItem;
                MainWindow wnd = (MainWindow)Window.GetWindow(this);
                if (wnd != null)
                {
                    wnd.SetButtonVisibility(ItemType.ApplicationPool);
                }
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
            }
        }

        private void PoolsGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow wnd = (MainWindow)Window.GetWindow(this);
                // Nothing is loaded while the list is hidden from the user.
                if (Utilities.IsUserVisible(MainWindow.poolList, wnd.MainWindow1))
                {
                    RefreshPools();
                    // This repeats the selection step of RefreshPools against the freshly bound
                    // rows.
                    if (MainWindow.ActiveObject != null && MainWindow.ActiveObject.GetType() == typeof(ApplicationPoolItem))
                    {
                        Utilities.SelectDataGridRowByColumnValue(PoolsGrid, 0, MainWindow.ActiveObject.Name);
                    }
                    else
                    {
                        Utilities.SelectDefaultRow(PoolsGrid);
                        MainWindow.ActiveObject = PoolsGrid.SelectedItem;

                    }
                    if (wnd != null)
                    {
                        wnd.SetButtonVisibility(ItemType.ApplicationPool);
                    }
                }
            }
            catch (Exception ex)
            {
                Lgr.LogDebug("Error selecting active pool: " + ex.Message, ex);
            }

        }

        private void UserControl_IsVisibleChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
            MainWindow wnd = (MainWindow)Window.GetWindow(this);
            // The event fires when the control is shown and again when it is hidden. This check
            // makes only the visible case trigger a refresh.
            if (Utilities.IsUserVisible(MainWindow.poolList, wnd.MainContentGrid))
            {
                RefreshPools();
            }
        }
    }
}
