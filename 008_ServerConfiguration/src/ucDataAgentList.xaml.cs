/*
 * Loads the data agent's JSON configuration from a DataAgent folder under the assembly path into
 * the dataAgent field. It shows that configuration's polling interval, log path, logging flags and
 * server list, and writes edited values back through Utilities.SaveDataAgentConfig.
 * RefreshDataAgentsList fills the controls and reselects the row matching MainWindow.ActiveObject;
 * picking a row updates ActiveObject and the parent window's tree view, and double-clicking a row
 * opens an editor for it. The control also reports and toggles a Windows service, with the toggle
 * button's caption carrying the last known state between QueryDataAgentStatus and the click
 * handler. Refreshes run on load and on visibility change, and saving writes into the object the
 * last refresh loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace ServerConfiguration
{
	/// <summary>
	/// Interaction logic for ucDataAgentList.xaml
	/// </summary>
	public partial class ucDataAgentList : System.Windows.Controls.UserControl
	{
        /// <summary>
        /// Null until RefreshDataAgentsList deserializes the config; btnSaveSettings_Click assigns
        /// into it outside any try block, so saving depends on a prior successful refresh.
        /// </summary>
        public DataAgent dataAgent;

		public ucDataAgentList()
		{
			InitializeComponent();
		}
        public void RefreshDataAgentsList()
        {
            try
            {
                string filename = Path.Combine(WebDirectory.AssemblyPath, "DataAgent", "DataAgent.config");
                string json = File.ReadAllText(filename);
                dataAgent = (DataAgent)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(DataAgent));
                // The log path box is filled only when both directory and file name are set;
                // otherwise it keeps its previous text. A null LogData throws here and lands in
                // the outer catch, leaving the remaining controls unfilled.
                if(!string.IsNullOrEmpty(dataAgent.LogData.LogDirectory) && !string.IsNullOrEmpty(dataAgent.LogData.LogFileName))
                {
                    txtDataAgentLogFilename.Text = dataAgent.LogData.LogDirectory + "\\" + dataAgent.LogData.LogFileName;
                }
                txtDataAgentPollingFrequency.Text = dataAgent.PollingIntervalSeconds.ToString();
                // The grid's rows are the elements of the list held by dataAgent, so the list
                // later saved is the same one the grid shows.
                DataAgentsGrid.ItemsSource = dataAgent.TM1ConnectServers;
                chkDataAgentFileLogging.IsChecked = dataAgent.EnableLogging;
                chkVerboseMode.IsChecked = dataAgent.LogData.Verbose;

                // ActiveObject is read as dynamic, so ItemType and Name are resolved at run time
                // and a missing member throws into the surrounding catch. When it is null, no row
                // is selected at all.
                dynamic activeObject = MainWindow.ActiveObject;
                if (activeObject != null)
                {
                    if(activeObject.ItemType == ItemType.TM1ConnectServer)
                    {
                        try
                        {
                            // Matches the object's Name against column 0; if that throws, the
                            // default row is selected instead and the failure is only logged at
                            // debug level.
                            Utilities.SelectDataGridRowByColumnValue(DataAgentsGrid, 0, MainWindow.ActiveObject.Name);
                        }
                        catch (Exception ex)
                        {
                            Utilities.SelectDefaultRow(DataAgentsGrid);

                            Lgr.LogDebug("RefreshDataAgentsList: Error Selecting Data Agent Row: " + ex.Message, ex);
                        }
                    }
                    else
                    {
                        Utilities.SelectDefaultRow(DataAgentsGrid);
                    }
                }

            }
            catch (Exception ex)
            {
                Lgr.LogError("RefreshDataAgentsList: " + ex.Message, ex);
            }
        }
        /// <summary>
        /// Selecting a row, including one chosen by RefreshDataAgentsList, makes it the
        /// ActiveObject that the next refresh reselects, and moves the tree view to the matching
        /// node.
        /// </summary>
        public void DataAgentsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (DataAgentsGrid.SelectedItem != null)
                {
                    dynamic selectedItem = DataAgentsGrid.SelectedItem;

                    MainWindow.ActiveObject = selectedItem;

                    // Plain concatenation with no separator added, so any trailing "/" must come
                    // from Globals.AgentsPath; the result is split on "/" by SelectItemByPath.
                    dynamic activeObjectNode = Globals.AgentsPath + selectedItem.Name;
                    try
                    {
                        // GetWindow returns null while the control is not hosted in a window, in
                        // which case the tree view is simply not synced.
                        MainWindow parentForm = (MainWindow)Window.GetWindow(this);
                        if(parentForm != null)
                        {
                            parentForm.IISTreeView.SelectItemByPath(activeObjectNode, "/");
                        }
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
        /// Each double-click builds a new editor for the selected item, adds it to the main content
        /// grid's children and makes it the visible control.
        /// </summary>
        private void DataAgentsGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                MainWindow parentForm = (MainWindow)Window.GetWindow(this);
                MainWindow.ActiveObject = DataAgentsGrid.SelectedItem;
                parentForm.dataAgentEditor = new ucDataAgentEditor(MainWindow.ActiveObject, true);
                parentForm.MainContentGrid.Children.Add(parentForm.dataAgentEditor);
                parentForm.SetControlVisibility(parentForm.dataAgentEditor);
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error in DataAgentsGrid_MouseDoubleClick: " + ex.Message, ex);
            }
        }
        /// <summary>
        /// Returns display text for the service state and, for Running, Stopped and Paused, also
        /// sets the toggle button's caption; pending states leave the caption unchanged. Any
        /// exception, such as the service not existing, yields "Not Installed".
        /// </summary>
        private string QueryDataAgentStatus()
        {
            try
            {
                ServiceController svc = new ServiceController("TM1Connect Data Agent");
                switch (svc.Status)
                {
                    case ServiceControllerStatus.Running:
                        btnToggleService.Content = "Stop Service";
                        return "Running";
                    case ServiceControllerStatus.Stopped:
                        btnToggleService.Content = "Start Service";
                        return "Stopped";
                    case ServiceControllerStatus.Paused:
                        btnToggleService.Content = "Start Service";
                        return "Paused";
                    case ServiceControllerStatus.StopPending:
                        return "Stopping";
                    case ServiceControllerStatus.StartPending:
                        return "Starting";
                    default:
                        return "Status Changing";
                }
            }
            catch
            {
                return "Not Installed";
            }
        }
        /// <summary>
        /// Handles both directions; an indeterminate (null) state changes nothing. Hidden keeps the
        /// controls' layout space reserved.
        /// </summary>
        private void chkDataAgentFileLogging_Checked(object sender, RoutedEventArgs e)
        {
            if (chkDataAgentFileLogging.IsChecked == true)
            {
                chkVerboseMode.Visibility = Visibility.Visible;
                stkLoggingInputs.Visibility = Visibility.Visible;
            }
            else if (chkDataAgentFileLogging.IsChecked == false)
            {
                chkVerboseMode.Visibility = Visibility.Hidden;
                stkLoggingInputs.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// The caption decides whether to start or stop, compared case-insensitively; any other
        /// caption skips both branches but still waits and re-queries.
        /// </summary>
        private void btnToggleService_Click(object sender, RoutedEventArgs e)
        {
            ServiceController ds = new ServiceController("TM1Connect Data Agent");
            if (this.btnToggleService.Content.ToString().ToUpper() == "START SERVICE")
            {
                try
                {
                    ds.Start();
                }
                catch(Exception ex)
                {
                    System.Windows.MessageBox.Show("There was a problem starting the TM1Connect Data Agent service: " + ex.Message);

                    Lgr.LogError("Error starting Data Agent: " + ex.Message, ex);
                }
            }
            else if (this.btnToggleService.Content.ToString().ToUpper() == "STOP SERVICE")
            {
                try
                {
                    ds.Stop();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("There was a problem stopping the TM1Connect Data Agent service: " + ex.Message);

                    Lgr.LogError("Error stopping Data Agent: " + ex.Message, ex);
                }
            }
            // Start and Stop return without waiting for the service, so this one-second pause on
            // the UI thread gives it time; if it is still pending afterwards, the label shows
            // Starting or Stopping and the caption stays as it was.
            Thread.Sleep(1000);
            this.lblServiceStatus.Content = this.QueryDataAgentStatus().ToUpper();
            if (this.lblServiceStatus.Content.ToString().ToUpper() == "RUNNING")
            {
                this.btnToggleService.Content = "Stop Service";
            }
            else if (this.lblServiceStatus.Content.ToString().ToUpper() == "STOPPED")
            {
                this.btnToggleService.Content = "Start Service";
            }
        }
        private void btnDataAgentLogFilename_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only a folder is chosen; the file name is always DataAgent.log.
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtDataAgentLogFilename.Text = Path.Combine(fbd.SelectedPath, "DataAgent.log");
            }
        }
        private void btnSaveSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A blank or non-numeric interval is reported and nothing is saved.
            int pollingInterval;
            if (!int.TryParse(this.txtDataAgentPollingFrequency.Text, out pollingInterval))
            {
                System.Windows.MessageBox.Show("Invalid polling frequency entered");
                return;
            }
            this.dataAgent.PollingIntervalSeconds = pollingInterval;
            // With an empty log path, the new interval stays in memory only: nothing is saved and
            // no message appears.
            if (!string.IsNullOrEmpty(this.txtDataAgentLogFilename.Text))
            {
                try
                {
                    string s = this.txtDataAgentLogFilename.Text;
                    string fileName = Path.GetFileName(this.txtDataAgentLogFilename.Text);
                    this.dataAgent.LogData.LogFileName = fileName;
                    // Strips the last backslash plus the file name, e.g. "C:\Logs\DataAgent.log":
                    // LastIndexOf gives 7, the name is 13 characters, so Remove(7, 14) leaves
                    // "C:\Logs". A path without a backslash gives index -1, which throws and shows
                    // the invalid-path message.
                    string logDirectory = this.txtDataAgentLogFilename.Text.Remove(s.LastIndexOf("\\"), fileName.Length + 1);
                    this.dataAgent.LogData.LogDirectory = logDirectory;
                    // The logging flags are copied only on this path, so they are saved together
                    // with the log location.
                    this.dataAgent.EnableLogging = Convert.ToBoolean(this.chkDataAgentFileLogging.IsChecked);
                    this.dataAgent.LogData.Verbose = Convert.ToBoolean(this.chkVerboseMode.IsChecked);
                    Lgr.LogInfo("LogData Filename: " + fileName);
                    Lgr.LogInfo("LogData Directory: " + logDirectory);
                    Utilities.SaveDataAgentConfig(this.dataAgent);
                    System.Windows.MessageBox.Show("Settings Saved");
                }
				catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Invalid directory and/or filename entered");
                    Lgr.LogError(ex.Message, ex);
                }
            }
        }
        /// <summary>
        /// On load, a refresh happens only if the list counts as visible within the main window;
        /// the visibility handler below checks against MainContentGrid instead.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow parentForm = (MainWindow)Window.GetWindow(this);
                if (Utilities.IsUserVisible(MainWindow.dataAgentList, parentForm.MainWindow1))
                {
                    RefreshDataAgentsList();
                    lblServiceStatus.Content = QueryDataAgentStatus().ToUpper();
                }
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error in ucDataAgentsList constructor: " + ex.Message, ex);
            }
        }
        /// <summary>
        /// Re-reads the config file and service state every time visibility changes while the list
        /// is visible, discarding unsaved edits to the text boxes.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MainWindow parentForm = (MainWindow)Window.GetWindow(this);
            if (Utilities.IsUserVisible(MainWindow.dataAgentList, parentForm.MainContentGrid))
            {
                RefreshDataAgentsList();
                lblServiceStatus.Content = QueryDataAgentStatus().ToUpper();
            }
        }
    }
}
