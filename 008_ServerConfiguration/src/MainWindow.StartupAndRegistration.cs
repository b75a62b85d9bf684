/*
 * Runs the main window's startup. The constructor loads the saved license settings, checks
 * registration and trial status, and upgrades the app settings if needed. It then restores the
 * last viewed IIS application, binds the IIS tree and chooses which editors and view mode to show.
 * The license fields userSettings, trialDaysLeft, IsExpired and IsTrial are set first, because
 * CheckExpiration and the license label depend on them. Register shows the registration dialog,
 * checks the license again and saves the settings. CheckExpiration calls Register when the trial
 * has expired.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows;
using Telerik.Windows.Controls;
using RenneNia;
using Newtonsoft.Json;
using ServerConfiguration.Properties;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Holds the IIS tree items; the constructor replaces it with the result of IIS.GetFullTree
        /// and binds it to IISTreeView.
        /// </summary>
        ObservableCollection<object> serverItems = new ObservableCollection<object>();
        /// <summary>
        /// Starts as true and is overwritten through the out argument of
        /// Registration.UserIsRegistered in the constructor; Register uses a local variable
        /// instead, so a later registration leaves this field unchanged.
        /// </summary>
        public bool IsTrial = true; 
        public MainWindow()
        {
            // Must come first because the steps below write to named controls such as
            // lblLicenseInfo and IISTreeView.
            InitializeComponent();

            try
            {
                //Initialize license data
                userSettings = UserSettings.GetSettingsFromFile(Registration.GetUserSettingsFilename(Globals.BaseProductName));
                if (userSettings == null)
                {
                    // A missing settings file gives a fresh settings object, so the registration
                    // check always receives an instance.
                    userSettings = new UserSettings();
                }
                IsRegistered = Registration.UserIsRegistered(userSettings, Globals.BaseProductName, Globals.VersionNumber.ToString(), out IsTrial, out trialDaysLeft, true);
                // Only a trial can expire: a trial with 0 days left is expired, while a registered
                // non-trial copy is never expired, whatever trialDaysLeft holds.
                IsExpired = IsTrial && (trialDaysLeft <= 0);

                if (IsRegistered)
                {
                    // Settings are written back only for a registered user.
                    UserSettings.SaveSettings(userSettings, Registration.GetUserSettingsPath(Globals.BaseProductName), Registration.GetUserSettingsFilename(Globals.BaseProductName));
                }
                else
                {
                    Close();
                }

                // Runs only after IsExpired is set; when expired, it offers registration and
                // closes the window if the user declines or registration fails.
                CheckExpiration();

                //If license is found, hide the registration option but show the remaining days on the trial if the product is a trial version
                if (!IsTrial)
                {
                    HideRegistrationElements();
                }
                else
                {
                    // For example, 12 days left gives "Expires in 12 day(s).".
                    lblLicenseInfo.Content = "Expires in " + trialDaysLeft + " day(s).";
                }

                //Set header text color
                ServersText.Foreground = Globals.ProductColorBrush;
                //Update settings on new version
                if (Properties.Settings.Default.UpdateRequired)
                {
                    // Upgrade copies values from the previous settings version; the flag is then
                    // cleared so the copy is not repeated.
                    Properties.Settings.Default.Upgrade();
                    Properties.Settings.Default.UpdateRequired = false;
                }

                //Was the last mode basic or advanced?
                Globals.ViewMode = Properties.Settings.Default.LastViewedMode;
                //Was there a last viewed application
                if (!String.IsNullOrEmpty(Properties.Settings.Default.LastViewedApplication))
                {
                    //Deserialize the last viewed application
                    Globals.LastViewedApplication =
                        JsonConvert.DeserializeObject<ApplicationItem>(Properties.Settings.Default.LastViewedApplication);
                    
                    // The restored item becomes the active object so its site name and virtual
                    // path can be checked against IIS.
                    ActiveObject = Globals.LastViewedApplication;

                    //Try to get the existing IISMgr (if it exists)
                    var appMgr = IISMgr.GetExistingApplication(ActiveObject.SiteName, ActiveObject.VirtualPath);

                    //appMgr is null, so the server registration is gone. Treat this case as "adding new". If not, the last 
                    //viewed application is selected in the tree
                    if (appMgr == null)
                    {
                        // Both references are cleared together so the tree selection step below is
                        // skipped.
                        Globals.LastViewedApplication = null;
                        ActiveObject = null;
                        Globals.AddingNew = true;
                    }
                    else
                    {
                        //Normal

                        Globals.AddingNew = false;
                        // Shows the application's full IIS path in upper case in the basic-view
                        // path box.
                        BasicIISPath.Text = ActiveObject.IISFullPath.ToUpper();
                    }
                }
                else
                {
                    //No last viewed server application, so flag global as currently adding new
                    ActiveObject = null;
                    Globals.LastViewedApplication = null;
                    Globals.AddingNew = true;
                }

                // An ordinal string comparison, so only the exact lowercase value "true" installs
                // the service.
                if ( Globals.DataAgentInstall == "true" )
                {
                    DataAgent.InstallService();
                }

                // The tree is bound first, so the last viewed application can then be selected in it.
                serverItems = IIS.GetFullTree();
                IISTreeView.ItemsSource = serverItems;

                if (ActiveObject != null)
                {
                    // The lookup path is Globals.WebSitesPath followed by the application's full
                    // IIS path, split on "/".
                    IISTreeView.SelectItemByPath(Globals.WebSitesPath + ActiveObject.IISFullPath, "/");
                }

                // Only the exact value "basic" selects basic mode; any other stored value falls
                // through to advanced.
                if (Globals.ViewMode == "basic")
                {
                    if ( Globals.StartupMode == "DataAgent" )
                    {
                        // In basic mode, both editors are passed to SetControlVisibility only when
                        // starting in DataAgent mode.
                        SetControlVisibility( dataAgentEditor );
                        SetControlVisibility( serverApplicationEditor );
                    }

                    ShowBasic();
                }
                else
                {
                    if ( Globals.StartupMode == "DataAgent" )
                    {
                        SetControlVisibility( dataAgentEditor );
                    }
                    else
                    {
                        SetControlVisibility( serverApplicationEditor );
                    }

                    ShowAdvanced();
                }
            }
            catch (Exception ex)
            {
                // Any startup failure is logged and the window stays open with whatever state was
                // set before the exception.
                Lgr.LogError(ex.Message, ex);
            }
        }

        private bool Register()
        {
            // The dialog gets the same userSettings instance, so the check afterwards sees what
            // the user entered.
            Window win = new RegistrationWindow(userSettings, Globals.BaseProductName, Globals.VersionNumber);
            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            win.ShowDialog();

            bool trial = false;
            // A local flag is used, so the IsTrial field keeps its constructor value.
            bool retVal = Registration.UserIsRegistered(userSettings, Globals.BaseProductName, Globals.VersionNumber.ToString(), out trial, out trialDaysLeft, true);
            if (retVal)
            {
                UserSettings.SaveSettings(userSettings, Registration.GetUserSettingsPath(Globals.BaseProductName), Registration.GetUserSettingsFilename(Globals.BaseProductName));
                IsExpired = trial && (trialDaysLeft <= 0);

                // CheckExpiration may call Register again, so a trial that is still expired keeps
                // prompting until the user registers, declines or registration fails.
                CheckExpiration();

                if (!trial)
                {
                    HideRegistrationElements();
                    // A full license hides the registration controls and skips the trial label.
                    return retVal;
                }

                lblLicenseInfo.Content = "Expires in " + trialDaysLeft + " day(s).";
            }

            // False when the user is still not registered after the dialog; in that case nothing
            // is saved.
            return retVal;
        }

        private void CheckExpiration()
        {
            if (IsExpired)
            {
                // Only Yes leads to registration; No, Cancel or closing the box all close the
                // window.
                if (MessageBox.Show("Your evaluation period has expired. You must register in order to continue using the product. Would you like to register now?", "Register", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    // do register dialog
                    if (!Register())
                    {
                        Close();
                    }
                }
                else
                {
                    Close();
                }
            }
        }

        private void HideRegistrationElements()
        {
            // Collapsed rather than hidden, so the controls also give up their layout space.
            btnRegister.Visibility = Visibility.Collapsed;
            lblLicenseInfo.Visibility = Visibility.Collapsed;
        }
    }
}
