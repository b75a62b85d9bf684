/*
 * Edits the server entries of DataAgent.config beside the program. The constructor reads the file
 * and fills the boxes from the entry named like sourceItem. Finish reads the file again, updates
 * or appends the entry, writes it back and returns the main window to the data agent list. The
 * view mode decides whether Cancel returns to the list or shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ESExportService.Classes;
using Newtonsoft.Json;
using RenneNia;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for ucDataAgentEditor.xaml: edits one TM1Connect server of the data
    /// agent's DataAgent.config, or adds one.
    /// </summary>
    public partial class ucDataAgentEditor : UserControl
    {
        /// <summary>The server being edited (a grid row or tree node with its Name); null when adding.</summary>
        public dynamic sourceItem { get; set; }
        public bool IsEditing;
        private string _viewMode;

        public ucDataAgentEditor(object sourceItem, bool isEditing)
        {
            InitializeComponent();
            try
            {
                this.sourceItem = sourceItem;
                // Editing needs both the flag and an item, so a null item always means adding.
                IsEditing = isEditing && sourceItem != null;
                if (IsEditing)
                {
                    string name = this.sourceItem.Name;
                    // Single throws when no entry, or more than one, has this name. The catch then
                    // logs the error, UpdateMode is not reached, and the boxes stay as filled so
                    // far.
                    TM1ConnectServer server = Load().TM1ConnectServers.Single(s => s.Name == name);
                    txtName.Text = server.Name;
                    txtUri.Text = server.Uri;
                    txtWorkingDirectory.Text = server.WorkingDirectory;
                    txtExportPath.Text = server.ExportPath;
                    // The password box is never filled. An entry without ConnectData leaves the
                    // server boxes empty.
                    if (server.ConnectData != null)
                    {
                        txtTM1ODataURL.Text = server.ConnectData.TM1ODataUrl;
                        txtTM1ServerName.Text = server.ConnectData.TM1Server;
                        txtAdminUsername.Text = server.ConnectData.AdminUsername;
                    }
                }
                UpdateMode(Globals.ViewMode);
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
            }
        }

        /// <summary>
        /// The editor type is ignored; this overload only forwards to the other constructor.
        /// </summary>
        public ucDataAgentEditor(Type editorType, object sourceItem, bool isEditing) : this(sourceItem, isEditing)
        {
        }

        /// <summary>In the basic view the editor is the whole window, so Cancel leaves the program.</summary>
        public void UpdateMode(string viewMode)
        {
            _viewMode = viewMode;
            btnCancel.Content = viewMode == "basic" ? "Exit" : "Cancel";
        }

        private static DataAgent Load()
        {
            return (DataAgent)JsonConvert.DeserializeObject(File.ReadAllText(Path.Combine(WebDirectory.AssemblyPath, "DataAgent", "DataAgent.config")), typeof(DataAgent));
        }

        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataAgent dataAgent = Load();
                if (dataAgent.TM1ConnectServers == null)
                    dataAgent.TM1ConnectServers = new List<TM1ConnectServer>();
                // When editing, the entry is found by its old name, so a rename updates it in
                // place. When adding, a name that already exists updates that entry instead of
                // adding a second one.
                string name = IsEditing ? (string)sourceItem.Name : txtName.Text.Trim();
                TM1ConnectServer server = dataAgent.TM1ConnectServers.FirstOrDefault(s => s.Name == name);
                // A new entry gets the view process type. An entry without connection data gets an
                // OData connection with TM1 authentication, while values already stored are kept.
                if (server == null)
                    dataAgent.TM1ConnectServers.Add(server = new TM1ConnectServer { ProcType = ESObjects.ESProcessDatasourceType.TM1View });
                if (server.ConnectData == null)
                    server.ConnectData = new ConnectData { ConnectionType = "TM1OData", AuthenticationType = "TM1" };
                server.Name = txtName.Text.Trim();
                server.Uri = txtUri.Text.Trim();
                server.WorkingDirectory = txtWorkingDirectory.Text.Trim();
                server.ExportPath = txtExportPath.Text.Trim();
                server.ConnectData.TM1ODataUrl = txtTM1ODataURL.Text.Trim();
                server.ConnectData.TM1Server = txtTM1ServerName.Text.Trim();
                server.ConnectData.AdminUsername = txtAdminUsername.Text.Trim();
                // An empty box keeps the stored password.
                if (!String.IsNullOrEmpty(txtAdminPassword.Password))
                    server.ConnectData.AdminPassword = CryptoUtils.Encrypt(txtAdminPassword.Password);
                // The whole file is rewritten, including entries this editor did not touch.
                Utilities.SaveDataAgentConfig(dataAgent);
                Lgr.LogInfo("Data Agent Instance Saved");

                // The control must sit inside the MainWindow. The tree and the list are refreshed
                // so that they show the saved entry.
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                mainWindow.RefreshTree();
                mainWindow.SetControlVisibility(MainWindow.dataAgentList);
                MainWindow.dataAgentList.RefreshDataAgentsList();
            }
            catch (Exception ex)
            {
                // The failure is shown and logged, and the editor stays open.
                MessageBox.Show("The data agent instance could not be saved: " + ex.Message);
                Lgr.LogError(ex.Message, ex);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (_viewMode == "basic")
            {
                System.Windows.Application.Current.Shutdown();
                return;
            }
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.SetControlVisibility(MainWindow.dataAgentList);
        }
    }
}
