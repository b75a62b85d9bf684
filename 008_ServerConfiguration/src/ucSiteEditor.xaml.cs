/*
 * Loads an IIS site into a form through IISMgr, or fills in defaults for a new site. On Finish it
 * saves the site through IISMgr.EditSite and asks the hosting MainWindow to refresh its tree and
 * controls. A new site is first created with ServerManager and committed, so that EditSite, given
 * the same name twice, works on an existing site. Failures while loading or saving are logged
 * through Lgr. The only failure shown to the user is a null result from EditSite.
 */
using Microsoft.Web.Administration;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for ucSiteEditor.xaml: edits an IIS web site (its name, folder, pool and
    /// binding), or adds one.
    /// </summary>
    public partial class ucSiteEditor : UserControl
    {
        /// <summary>
        /// Set by the caller: true opens an existing site and false adds one. Finish reads it to
        /// decide whether to create the site before editing it.
        /// </summary>
        public bool IsEditing;
        /// <summary>
        /// The name the site had when the editor opened. EditSite uses it to find the site even
        /// after txtSiteName has been changed to rename it.
        /// </summary>
        private readonly string _siteName;

        public ucSiteEditor(string siteName, bool isEditing)
        {
            InitializeComponent();
            try
            {
                _siteName = siteName;
                IsEditing = isEditing;
                // Pool names are listed rather than pool objects, so ddlAppPools.Text holds the
                // plain name that Finish passes on.
                ddlAppPools.ItemsSource = IISMgr.GetApplicationPools().Select(p => p.Name).ToList();
                // When adding, site is null and the form gets only the default binding. A null
                // from GetExistingSite while editing takes the same path.
                Site site = IsEditing ? IISMgr.GetExistingSite(siteName) : null;
                if (site != null)
                {
                    // The root application "/" and its root virtual directory hold the site's
                    // folder and its pool.
                    Microsoft.Web.Administration.Application root = site.Applications["/"];
                    txtSiteName.Text = site.Name;
                    txtPhysicalPath.Text = root.VirtualDirectories["/"].PhysicalPath;
                    ddlAppPools.Text = root.ApplicationPoolName;
                    // Only the first binding is loaded into the form.
                    txtBinding.Text = site.Bindings[0].BindingInformation;
                }
                else
                {
                    // The binding uses IIS's address:port:host form, so a new site defaults to all
                    // addresses, port 8080 and no host name.
                    txtBinding.Text = "*:8080:";
                }
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
            }
        }

        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Values are trimmed here, and the path and binding below, so stray spaces never
                // reach IIS.
                string siteName = txtSiteName.Text.Trim();
                string pool = ddlAppPools.Text.Trim();
                if (!IsEditing)
                {
                    // A new site is added with its root folder first; EditSite then gives it its
                    // pool, creating the pool when it is new.
                    using (var manager = new ServerManager())
                    {
                        manager.Sites.Add(siteName, "http", txtBinding.Text.Trim(), txtPhysicalPath.Text.Trim());
                        manager.CommitChanges();
                    }
                    IISMgr.RecycleManager();
                    IISMgr.GetExistingPool(pool, true);
                }
                // When editing, the old name locates the site and siteName becomes its name. When
                // adding, both arguments are the new name.
                Site site = IISMgr.EditSite(IsEditing ? _siteName : siteName, siteName, txtPhysicalPath.Text.Trim(), pool, "http", txtBinding.Text.Trim());
                if (site == null)
                {
                    // Returning here leaves the editor open so the values can be corrected.
                    MessageBox.Show("The web site could not be saved.");
                    return;
                }
                Lgr.LogInfo("Site Saved");
                // The cast requires the editor to be hosted inside MainWindow.
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                mainWindow.RefreshTree();
                mainWindow.SetControlVisibility();
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.SetButtonVisibility(ItemType.Site);
            mainWindow.SetControlVisibility();
        }
    }
}
