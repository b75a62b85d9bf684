/*
 * Sets up the editor for an IIS-hosted application, either for adding a new ES or TM1Connect
 * instance or for editing an existing one. Add mode picks a unique virtual directory name,
 * proposes a matching physical folder and app pool, and loads default settings. Edit mode reads
 * the item's saved settings and the IIS application's logon method and pool, then locks the path
 * fields. Globals and MainWindow.ActiveObject record what is being viewed or added. Any exception
 * is logged and swallowed, so the control can be left only partly filled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using Microsoft.Web.Administration;
using System.Linq;
using Telerik.Windows.Controls;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for ucServerApplicationEditor.xaml
    /// </summary>
    public partial class ucServerApplicationEditor : UserControl
    {
        private BitmapImage imgPass = new BitmapImage(new Uri("/ServerConfiguration;component/Resources/icon16-pass.png", UriKind.Relative));
        private BitmapImage imgFail = new BitmapImage(new Uri("/ServerConfiguration;component/Resources/icon16-fail.gif", UriKind.Relative));
        private BitmapImage imgWarn = new BitmapImage(new Uri("/ServerConfiguration;component/Resources/icon16-warning.gif", UriKind.Relative));
        private BitmapImage imgTest = new BitmapImage(new Uri("/ServerConfiguration;component/Resources/icon16-plus.png", UriKind.Relative));
        private BitmapImage imgWait = new BitmapImage(new Uri("/ServerConfiguration;component/Resources/icon16-wait.png", UriKind.Relative));
        List<ConfigTest> ConfigTests = new List<ConfigTest>();
        public TM1Connection tm1Connection = new TM1Connection();

        /// <summary>
        /// activeItem is dynamic, so members such as ItemType, SiteName and VirtualPath are
        /// resolved at run time. productToAdd is only read when isEditing is false, and values
        /// other than ES or TM1Connect leave the name fields empty and load no defaults.
        /// </summary>
        public ucServerApplicationEditor(dynamic activeItem = null, bool isEditing = false, ItemType productToAdd = ItemType.None)
        {
            try
            {
                InitializeComponent();

                // While the constructor runs, the control may not be inside a window yet, so this
                // can be null; the final block checks for that.
                MainWindow mainWindow = (MainWindow)System.Windows.Window.GetWindow(this);

                IsEditing = isEditing;
                sourceItem = activeItem;
                var sites = IISMgr.GetApplicationPools().ToArray();
                ddlAppPools.ItemsSource = sites;

                // Root of the Windows directory, for example "C:\Windows" gives "C:\"; new
                // instances get their physical folder under it.
                string systemDriveLetter = Path.GetPathRoot(Utilities.WindowsDirectory());

                if (sourceItem != null)
                {
                    // Exact type comparison, so a subclass of ApplicationItem is not recorded
                    // here.
                    if (sourceItem.GetType() == typeof(ApplicationItem))
                    {
                        Globals.LastViewedApplication = (ApplicationItem)activeItem;
                    }
                }
                else
                {
                    // With no item passed in, the default IIS site stands in as the source, using
                    // the physical path of its root application's root virtual directory.
                    var defaultSite = IISMgr.GetDefaultSite();
                    SiteItem item = new SiteItem();
                    item.Name = defaultSite.Name;
                    item.ItemType = ItemType.Site;
                    item.PhysicalPath = defaultSite.Applications["/"].VirtualDirectories["/"].PhysicalPath;
                    item.IISFullPath = Globals.WebSitesPath + defaultSite.Name;
                    sourceItem = item;
                    MainWindow.ActiveObject = item;
                }

                if (IsEditing == false)
                {
                    Lgr.LogDebug("ucServerApplicationEditor: Editing: false");
                    Globals.AddingNew = true;
                    // methods to Add ES and Add TM1Connect are largely the same, but will be split here
                    if (productToAdd == ItemType.ES)
                    {
                        Lgr.LogDebug("ucServerApplicationEditor: Editing == false: ItemType.ES");
                        // If this returns "ES2" and the drive root is "C:\", the physical
                        // directory becomes "C:\ES2" and the pool text is also "ES2".
                        txtIISVirtualDirectory.Text = WebDirectory.GetUniqueAppNameOnServer("ES");
                        if (systemDriveLetter != null)
                        {
                            txtIISPhysicalDirectory.Text = System.IO.Path.Combine(systemDriveLetter, txtIISVirtualDirectory.Text);
                            // The pool list is editable in add mode, so this text can name a pool
                            // that is not in the list.
                            ddlAppPools.Text = txtIISVirtualDirectory.Text;
                        }

                        Globals.NewInstanceType = ItemType.ES;
                        settingsDefaults = new Settings(ItemType.ES);
                        Lgr.LogDebug("ucServerApplicationEditor: Editing == false: ItemType.ES: Loaded default settings file");
                        // Add mode passes true here, while edit mode passes false.
                        PopulateUIFromSettings(settingsDefaults.Config, true);
                        Lgr.LogDebug("ucServerApplicationEditor: Editing == false: ItemType.ES: Populated UI");
                    }
                    else if (productToAdd == ItemType.TM1Connect)
                    {
                        Lgr.LogDebug("ucServerApplicationEditor: Editing == false: ItemType.TM1Connect");
                        txtIISVirtualDirectory.Text = WebDirectory.GetUniqueAppNameOnServer("TM1Connect");
                        if (systemDriveLetter != null)
                        {
                            txtIISPhysicalDirectory.Text = System.IO.Path.Combine(systemDriveLetter, txtIISVirtualDirectory.Text);
                            ddlAppPools.Text = txtIISVirtualDirectory.Text;
                        }

                        Globals.NewInstanceType = ItemType.TM1Connect;
                        settingsDefaults = new Settings(ItemType.TM1Connect);
                        Lgr.LogDebug("ucServerApplicationEditor: Editing == false: ItemType.TM1Connect: Loaded default settings file");
                        PopulateUIFromSettings(settingsDefaults.Config, true);
                        Lgr.LogDebug("ucServerApplicationEditor: Editing == false: ItemType.TM1Connect: Populated UI");
                    }

                    // A site item is its own site, while an application item names the site it
                    // belongs to.
                    siteName = sourceItem.ItemType == ItemType.Site ? sourceItem.Name : sourceItem.SiteName;
                }
                else if (IsEditing == true) // methods to Edit ES and Edit TM1Connect are largely the same, but will be split here
                {
                    Lgr.LogDebug("ucServerApplicationEditor: Editing == true");
                    // In edit mode the pool can only be chosen from the existing pools, not typed.
                    ddlAppPools.IsEditable = false;
                    // load settings or settingsDefaults file <-- reads file from disk
                    try
                    {
                        // Any failure to load the item's saved settings falls back to defaults, so
                        // the user is told and editing continues.
                        this.settings = new Settings(sourceItem.ItemType, sourceItem);
                        Lgr.LogDebug("ucServerApplicationEditor: Editing == true: Loaded Settings File");
                    }
                    catch (Exception err)
                    {
                        this.settings = new Settings(sourceItem.ItemType, null);
                        MessageBox.Show("Could not find configuration file. Creating new configuration from defaults");
                        Lgr.LogError("Could not find configuration file. Creating new configuration from defaults: " + err.Message, err);
                    }

                    PopulateUIFromSettings(settings.Config, false);
                    Lgr.LogDebug("ucServerApplicationEditor: Editing == true: Populated UI from settings");

                    // set virtual directory, physical directory and ready-only status
                    var VDir = IISMgr.GetExistingApplication(sourceItem.SiteName, sourceItem.VirtualPath);

                    txtIISPhysicalDirectory.Text = sourceItem.PhysicalPath;
                    // The field shows the alias taken from the virtual path and not the full path,
                    // and is then disabled together with the physical path controls.
                    txtIISVirtualDirectory.Text = GetAlias(sourceItem.VirtualPath);

                    Lgr.LogDebug("ucServerApplicationEditor: Editing == true: ItemType.ES: Get Alias Finished");

                    txtIISVirtualDirectory.IsEnabled = false;
                    txtIISPhysicalDirectory.IsEnabled = false;
                    btnIISPhysicalDirectory.IsEnabled = false;

                    // get authentication

                    switch (((Microsoft.Web.Administration.VirtualDirectory)VDir.VirtualDirectories[0]).LogonMethod)
                    {
                        // ClearText selects Anonymous, Network selects Integrated and Interactive
                        // selects Basic; any other method leaves the radio buttons as they are.
                        case AuthenticationLogonMethod.ClearText:
                            IISAnonymous.IsChecked = true;
                            break;
                        case AuthenticationLogonMethod.Network:
                            IISIntegrated.IsChecked = true;
                            break;
                        case AuthenticationLogonMethod.Interactive:
                            IISBasic.IsChecked = true;
                            break;
                        default:
                            break;
                    }

                    // The default connection's authentication type can override the IIS choice:
                    // any value containing "integrated" in any letter case checks Integrated. If
                    // any part of that chain fails, the exception is ignored and isTrue stays
                    // false.
                    bool isTrue = false;
                    try
                    {
                        isTrue = (settings.Config.Connections.Default.AuthenticationType.ToString().ToLower().Contains("integrated"));
                    }
                    catch { /*ignore*/ }
                    if (isTrue)
                    {
                        IISIntegrated.IsChecked = true;
                    }

                    // Selects the pool the existing application runs under.
                    ddlAppPools.SelectedValue = VDir.ApplicationPoolName;
                    Lgr.LogDebug("ucServerApplicationEditor: Editing == true: Populated Rest of UI");

                }
                if (mainWindow != null)
                {
                    // For example, an IISFullPath of "x" with alias "es" shows "X/ES". The box is
                    // hidden when the view mode is "advanced".
                    mainWindow.BasicIISPath.Text = (sourceItem.IISFullPath + "/" + txtIISVirtualDirectory.Text).ToUpper();
                    // basic IIS path textbox
                    mainWindow.BasicIISPath.Visibility = (Globals.ViewMode == "advanced") ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            catch (Exception err)
            {
                // The exception is not rethrown, so the control is still created even if setup
                // failed.
                Lgr.LogError(err.Message, err);
            }
        }
    }
}
