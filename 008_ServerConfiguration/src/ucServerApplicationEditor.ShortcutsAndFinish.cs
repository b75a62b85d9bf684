/*
 * Finishes the application editor, keeps the wizard buttons in step with the selected tab, filters
 * the virtual directory name, builds the application URL from IIS bindings, and creates Windows
 * shortcuts. Finish starts a background worker that runs RunTestsOnlyInSequence and then
 * RunTestsFromFinishCompleted. CreateUrl joins Globals.Host, the port of an http binding on the
 * named site, and a path chosen by whether sourceItem is a site and whether IsEditing is set. Both
 * shortcut methods write a .lnk under the Start Menu Programs folder, in "EvviTix" and then the
 * product name, and copy it to the desktop, overwriting any copy there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.IO;
using log4net;
using Microsoft.Web.Administration;
using System.Net;
using System.Collections;
using System.Windows.Threading;
using Telerik.Windows.Controls.Navigation;
using MahApps.Metro.Controls;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for ucServerApplicationEditor.xaml
    /// </summary>
    public partial class ucServerApplicationEditor : UserControl
    {
        /// <summary>
        /// IsFinishing is set before the worker starts, so it is already true while
        /// RunTestsOnlyInSequence runs and when RunTestsFromFinishCompleted fires. Each call
        /// replaces the bw field with a new worker and attaches the handlers to it.
        /// </summary>
        private void Finish()
        {
            try
            {
                IsFinishing = true;

                bw = new BackgroundWorker();
                bw.RunWorkerCompleted += RunTestsFromFinishCompleted;
                bw.DoWork += RunTestsOnlyInSequence;
                bw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                // Only failures in setting up or starting the worker reach this handler. By
                // BackgroundWorker's rules, an exception thrown inside DoWork goes to the
                // completed handler's Error property instead.
                Lgr.LogError(ex.Message, ex);
                throw;
            }
        }

        #region "UI Events" //========================================================================

        /// <summary>
        /// The IIS tab leaves btnNext as it was, and the test tab leaves btnFinish as an earlier
        /// selection set it.
        /// </summary>
        private void TabContent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.TabIISConfiguration.IsSelected)
            {
                this.btnBack.IsEnabled = false;
                this.btnFinish.Visibility = System.Windows.Visibility.Visible;
                this.btnFinish.IsEnabled = true;
            }
            else if (this.TabTM1Connection.IsSelected)
            {
                this.btnBack.IsEnabled = true;
                this.btnNext.IsEnabled = true;
                this.btnFinish.Visibility = System.Windows.Visibility.Visible;
                this.btnFinish.IsEnabled = true;
            }
            else if (this.TabConfigurationTest.IsSelected)
            {
                // The grid is filled only when it has no rows, so going back to this tab keeps the
                // rows and results already shown.
                if (TestsGrid.Items == null || (TestsGrid.Items != null && TestsGrid.Items.Count == 0))
                {
                    PopulateTestsGrid();
                }
                this.btnBack.IsEnabled = true;
                this.btnNext.IsEnabled = false;
            }
            // Hidden rather than Collapsed keeps the button's layout space, so the other buttons
            // do not move when tabs change.
            this.btnTestConnection.Visibility = (TabTM1Connection.IsSelected) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            this.btnRunAllTests.Visibility = (TabConfigurationTest.IsSelected) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        private void txtIISVirtualDirectory_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys that Utilities.IsLetterOrDigit rejects are swallowed before they reach the box.
            // Pasted text skips this check and is cleaned in TextChanged.
            if (!Utilities.IsLetterOrDigit(e.Key))
                e.Handled = true;
        }

        private void txtIISVirtualDirectory_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsEditing)
            {
                // Runs of anything but letters, digits and underscore are removed, e.g. "my app-1"
                // becomes "myapp1". Setting Text raises TextChanged again, and that second pass
                // finds nothing to remove. No filtering happens while IsEditing is set.
                Regex rgx = new Regex("[^A-Za-z0-9_]+");
                txtIISVirtualDirectory.Text = rgx.Replace(txtIISVirtualDirectory.Text, "");
            }
        }

        #endregion //==================================================

        private string GetAlias(string virtualPath)
        {
            // Keeps only the text after the last '/', e.g. "/Sales/Api" gives "Api". With no '/',
            // LastIndexOf gives -1, so Remove(0, 0) returns the whole string.
            string s = virtualPath.Remove(0, virtualPath.LastIndexOf('/') + 1);
            return s;
        }


        private string CreateUrl(string siteName)
        {
            string url = string.Empty;
            try
            {
                Site s = IISMgr.GetExistingSite(siteName);

                string http = string.Empty;

                // Only bindings whose protocol is "http" and that have an endpoint are used. Both
                // branches of the loop break, so the port comes from the first such binding, e.g.
                // a binding on 8080 gives "8080".
                IEnumerable<Binding> httpBindings = s.Bindings.Where(binding => binding.Protocol != null && binding.Protocol == "http").Where(binding => binding.EndPoint != null);
                foreach (Binding b in httpBindings)
                {
                    if (b.EndPoint.Port == 80)
                    {
                        http = b.EndPoint.Port.ToString();
                        break;
                    }
                    else
                    {
                        try
                        {
                            http = b.EndPoint.Port.ToString();
                            break;
                        }
                        catch
                        {
                            http = "80";
                            break;
                        }
                    }
                }

                if (((dynamic)sourceItem).ItemType == ItemType.Site)
                {
                    url = "http://" + Globals.Host + ":" + http + "/" + txtIISVirtualDirectory.Text.Trim();
                }
                else
                {
                    string virtualPath = ((dynamic)sourceItem).VirtualPath;
                    // Counts as an edit if the box matches the whole VirtualPath, the path without
                    // its first character, or its last segment. For example, "/Apps/Sales" matches
                    // "Sales" by the third test, and the URL then uses MainWindow.ActiveObject's
                    // VirtualPath.
                    if (virtualPath == txtIISVirtualDirectory.Text ||
                        virtualPath.Remove(0, 1) == txtIISVirtualDirectory.Text ||
                        virtualPath.Remove(0, (virtualPath.LastIndexOf("/") + 1)) == txtIISVirtualDirectory.Text) //This is an edit
                    {
                        url = "http://" + Globals.Host + ":" + http + ((dynamic)MainWindow.ActiveObject).VirtualPath;
                    }
                    else if (!IsEditing) // This is an add, and the sourceItem doesn't equal the txtIISVirtualDirectory.Text
                    {
                        url = "http://" + Globals.Host + ":" + http + ((dynamic)MainWindow.ActiveObject).VirtualPath + "/" + txtIISVirtualDirectory.Text;
                    }
                    else //IsEditing and Site is different than sourceItem
                    {
                        url = "http://" + Globals.Host + ":" + http + ((dynamic)MainWindow.ActiveObject).VirtualPath;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including Remove on an empty VirtualPath, is logged, and the method
                // returns an empty string.
                Lgr.LogError(ex.Message, ex);
            }
            return url;
        }

        public static void CreateConfigurationShortcut(string productName)
        {
            try
            {
                string exe = string.Empty;
                // Uses Contains, so any product name that includes one of these texts gets that
                // icon. Other names leave exe empty, giving the icon file name ".ico".
                if (productName.Contains("Enterprise Services"))
                    exe = "es";
                else if (productName.Contains("TM1Connect"))
                    exe = "tm1connect";
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "EvviTix", productName);
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // The folder comes from the productName parameter, but the file is named after
                // Globals.ProductName.
                string shortcutPath = System.IO.Path.Combine(path, Globals.ProductName + ".lnk");
                string desktopShortcutPath = System.IO.Path.Combine(desktopPath, Globals.ProductName + ".lnk");
                // An existing Start Menu shortcut is kept as it is. Only a missing one is created.
                if (!File.Exists(shortcutPath))
                {
                    // WshShellClass is the Windows Script Host COM class. CreateShortcut returns
                    // an object that is cast to IWshShortcut before its properties are set.
                    IWshRuntimeLibrary.IWshShortcut Shortcut = new IWshRuntimeLibrary.WshShellClass().CreateShortcut(shortcutPath) as IWshRuntimeLibrary.IWshShortcut;
                    Shortcut.Description = productName + " Configuration";
                    Shortcut.TargetPath = System.IO.Path.Combine(WebDirectory.AssemblyPath, "ServerConfiguration.exe");
                    Shortcut.IconLocation = System.IO.Path.Combine(WebDirectory.AssemblyPath, exe + ".ico");
                    Shortcut.Save();
                }
                // The desktop copy is always refreshed from the Start Menu shortcut, because
                // overwrite is true.
                System.IO.File.Copy(shortcutPath, desktopShortcutPath, true);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed shortcut does not stop the
                // caller.
                Lgr.LogError("Error creating configuration shortcut: " + ex.Message, ex);
            }
        }

        private void CreateWebShortcuts(string label, string url, string productName)
        {
            // Answering No returns before any folder or file is touched.
            if (MessageBox.Show("Do you want to create a desktop shortcut for this application instance?", "Create Desktop Shortcut?", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
                try
                {
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "EvviTix", productName);
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                string exe = string.Empty;
                // Unlike CreateConfigurationShortcut, this compares the whole product name, so
                // only exact names get a named icon.
                if (productName == "Enterprise Services")
                    exe = "es";
                else if (productName == "TM1Connect")
                    exe = "tm1connect";
                string shortcutPath = System.IO.Path.Combine(path, label + ".lnk");
                string desktopShortcutPath = System.IO.Path.Combine(desktopPath, label + ".lnk");
                // The file is named after label. If a shortcut with that label already exists, it
                // keeps its old target URL, and the desktop copy is refreshed from it.
                if (!File.Exists(shortcutPath))
                {
                    IWshRuntimeLibrary.IWshShortcut Shortcut = new IWshRuntimeLibrary.WshShellClass().CreateShortcut(shortcutPath) as IWshRuntimeLibrary.IWshShortcut;
                    Shortcut.Description = label;
                    Shortcut.TargetPath = url;
                    Shortcut.IconLocation = System.IO.Path.Combine(WebDirectory.AssemblyPath, exe + ".ico");
                    Shortcut.Save();
                }
                System.IO.File.Copy(shortcutPath, desktopShortcutPath, true);
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message,ex);
            }
        }
    }
}
