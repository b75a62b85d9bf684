/*
 * A WPF user control that either creates a new IIS application pool or edits the one selected in
 * the main window. The constructor fills the form from MainWindow.ActiveObject when editing, or
 * with defaults otherwise. The Finish handler reads the form and writes it through IISMgr, then
 * returns the main window to the pool list, refreshes it and selects the saved pool by name.
 * Cancel returns to the list without writing, and errors are logged through Lgr rather than shown.
 */
using Microsoft.Web.Administration;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for ucApplicationPoolEditor.xaml
    /// </summary>
    public partial class ucApplicationPoolEditor : UserControl
    {
        public Object activeItem { get; set; }

        /// <summary>
        /// Set once by the constructor; btnFinish_Click uses it to choose between updating the
        /// active pool and creating a new one.
        /// </summary>
        public bool IsEditing;
        public ucApplicationPoolEditor(bool isEditing = false)
        {

            InitializeComponent();
            try
            {
                IsEditing = isEditing;
                if (IsEditing)
                {
                    this.txtPoolName.IsEnabled = true;
                    // The name box is locked when at least one application uses the pool, so such
                    // a pool cannot be renamed from this form.
                    if (IISMgr.GetApplicationsUsingPool(MainWindow.ActiveObject.Name) >= 1)
                    {
                        this.txtPoolName.IsEnabled = false;
                    }
                    this.txtPoolName.Text = MainWindow.ActiveObject.Name;
                    this.ddlPipelineMode.SelectedValue = MainWindow.ActiveObject.PipelineMode;
                    this.cbRuntimeVersion.Text = MainWindow.ActiveObject.ManagedRuntimeVersion;
                }
                else
                {
                    // Defaults for a new pool: an empty name, Integrated pipeline mode and runtime
                    // "v4.0".
                    this.txtPoolName.Text = "";
                    ddlPipelineMode.SelectedValue = "Integrated";
                    this.cbRuntimeVersion.Text = "v4.0";
                }
            }
            catch (Exception ex)
            {
                // A failure while reading the active pool is logged and the form stays as far as
                // it was filled.
                Lgr.LogError(ex.Message, ex);
            }
        }

        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedValue is null when the version was typed in rather than picked; the
                // typed text is used in that case.
                string poolVersion = (this.cbRuntimeVersion.SelectedValue ?? this.cbRuntimeVersion.Text).ToString();
                // The first combo entry is a display label, not a runtime version; it is mapped to
                // "v4.0" before being written, for both new and edited pools.
                if (poolVersion == ".NET CLR Version v4.0.30319")
                {
                    poolVersion = "v4.0";
                }
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                bool pipeMode = ddlPipelineMode.SelectedValue.ToString().Trim() == "Integrated";
                if (IsEditing)
                {
                    Lgr.LogDebug("Editing Pool....");
                    // The name from ActiveObject identifies the existing pool, and the trimmed
                    // text box value is passed as its name.
                    IISMgr.UpdateApplicationPool(MainWindow.ActiveObject.Name,
                        this.txtPoolName.Text.Trim(),
                        ddlPipelineMode.SelectedValue.ToString().Trim(),
                        poolVersion);
                    MainWindow.poolList.RefreshPools();
                    Lgr.LogInfo("Edit Pool Successful.");
                }
                else
                {
                    // A failed add is logged here and not rethrown, so the view still switches
                    // back to the pool list below.
                    try
                    {
                        Lgr.LogDebug("Not Editing Pool...");
                        IISMgr.WriteNewApplicationPool(this.txtPoolName.Text, ddlPipelineMode.SelectedValue.ToString().Trim(), poolVersion);
                        Lgr.LogInfo("Add Pool Successful.");
                    }
                    catch (Exception ex)
                    {
                        Lgr.LogError("Add Pool Failed: " + ex.Message, ex);
                    }
                }

                mainWindow.SetControlVisibility(MainWindow.poolList);
                MainWindow.poolList.RefreshPools();
                // Column 0 of the pool grid is matched against the text box name to highlight the
                // saved pool.
                Utilities.SelectDataGridRowByColumnValue(MainWindow.poolList.PoolsGrid, 0, this.txtPoolName.Text);
                Lgr.LogInfo("Pool Saved");
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            // Restores the application-pool toolbar buttons before showing the list; nothing is
            // written to IIS.
            mainWindow.SetButtonVisibility(ItemType.ApplicationPool);
            mainWindow.SetControlVisibility(MainWindow.poolList);
        }
    }
}
