/*
 * Provides the TM1 connection part of the server application editor. Browse dialogs and key
 * handlers fill text boxes. The security-provider radio handlers (TM1 or CAM) and login-mode
 * handlers (Integrated, Predefined, UserPrompt) write the matching TM1ConnectionType into the
 * shared tm1Connection field and show or hide the credential groups. The test button copies that
 * field and fills each copy through SetTM1ConnectionConfig. It then tests the user credentials
 * and, if given, the admin credentials through TestServerConnection. The wizard handlers run the
 * test suite on the shared bw BackgroundWorker and restore button state when it completes.
 */
using RenneNia;
using static ESManager.ESMgrWin;
using ServerConfiguration.Properties;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ServerConfiguration
{
    public partial class ucServerApplicationEditor : UserControl
    {
        #region form fields event handlers

        private void btnIISPhysicalDirectory_Click(object sender, RoutedEventArgs e)
        {
            // The WinForms folder dialog is used from WPF here, and only an OK result changes the
            // text box.
            System.Windows.Forms.FolderBrowserDialog folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtIISPhysicalDirectory.Text = folderBrowser.SelectedPath;
            }
        }

        private void txtIISVirtualDirectory_KeyUp(object sender, KeyEventArgs e)
        {
            // Suggests a physical path on the Windows system drive as the user types. For example,
            // a Windows directory of C:\Windows gives the root C:\, so typing MyApp sets C:\MyApp.
            string sysDrive = Path.GetPathRoot(Utilities.WindowsDirectory());
            if (sysDrive != null) txtIISPhysicalDirectory.Text = Path.Combine(sysDrive, txtIISVirtualDirectory.Text);

            //set app pool text
            ddlAppPools.Text = txtIISVirtualDirectory.Text;
        }

        /// <summary>
        /// Writes the form's current values into the given connection. It does not touch Username
        /// or Password, so credentials the caller set beforehand are kept.
        /// </summary>
        private void SetTM1ConnectionConfig(ref TM1Connection _tm1Connection)
        {
            try
            {
                //set tm1Connection Method
                _tm1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1Predefined;
                if (_tm1Connection.TM1ConnectionMethod == TM1ConnectionType.Null)
                    _tm1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1Predefined;

                // The branches are tried in order and the first provider/mode pair that matches
                // wins. Convert.ToBoolean on a null IsChecked gives false. If no pair matches, the
                // method stays TM1Predefined.
                if (Convert.ToBoolean(TM1SecurityProvider.IsChecked) && Convert.ToBoolean(Integrated.IsChecked))
                {
                    _tm1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1Integrated;
                }
                else if (Convert.ToBoolean(TM1SecurityProvider.IsChecked) && Predefined.IsChecked.Value)
                {
                    _tm1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1Predefined;
                }
                else if (Convert.ToBoolean(TM1SecurityProvider.IsChecked) && UserPrompt.IsChecked.Value)
                {
                    _tm1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1UserPrompted;
                }
                else if (Convert.ToBoolean(CAMSecurityProvider.IsChecked) && UserPrompt.IsChecked.Value)
                {
                    _tm1Connection.TM1ConnectionMethod = TM1ConnectionType.CAMNamespaceUserPrompted;
                }
                else if (Convert.ToBoolean(CAMSecurityProvider.IsChecked) && Predefined.IsChecked.Value)
                {
                    _tm1Connection.TM1ConnectionMethod = TM1ConnectionType.CAMNamespacePredefined;
                }
                else if (Convert.ToBoolean(CAMSecurityProvider.IsChecked) && Integrated.IsChecked == true)
                {
                    _tm1Connection.TM1ConnectionMethod = TM1ConnectionType.CAMNamespaceIntegrated;
                }

                // Text boxes are copied as they are, so an empty box writes an empty string.
                _tm1Connection.AdminHost = txtTM1AdminHost.Text;
                _tm1Connection.TM1InstallDirectory = txtTM1InstallDirectory.Text;
                _tm1Connection.CertID = txtSSLCertId.Text;
                _tm1Connection.CertFile = txtSSLCertFilePath.Text;
                _tm1Connection.ODataURI = txtTM1ODataURL.Text;

                // The condition reads the editor's stored tm1Connection field, not the parameter,
                // while the assignment writes the parameter.
                if (string.IsNullOrEmpty(tm1Connection.TM1InstallDirectory) && !string.IsNullOrEmpty(tm1Connection.CertFile))
                {
                    // Takes the install directory as the parent of the certificate's folder. For
                    // example, D:\tm1\bin64\ssl\applixca.pem gives folder D:\tm1\bin64\ssl, whose
                    // parent is D:\tm1\bin64.
                    _tm1Connection.TM1InstallDirectory = Directory.GetParent(Path.GetDirectoryName(tm1Connection.CertFile)).FullName;
                }
                _tm1Connection.ServerName = txtTM1ServerName.Text;
                _tm1Connection.CAMNamespace = txtCAMNamespace.Text;
            }
            catch (Exception ex)
            {
                // Any exception, including one from reading .Value of a null IsChecked, is only
                // logged. The fields after the failing step are then left as they were.
                Lgr.LogError(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns a message for display. Non-TM1 connections get an empty string and are never
        /// connected.
        /// </summary>
        public string TestServerConnection(Connection connection)
        {
            if (connection is TM1Connection)
            {
                TM1Server tm1 = null;

                try
                {
                    tm1 = new TM1Server(connection as TM1Connection);
                    if (tm1.Connect())
                    {
                        return "Test connection succeeded.";
                    }
                    else
                    {
                        return "Test connection failed.";
                    }
                }
                catch (System.Exception ex)
                {
                    // The failure text is followed by the exception detail from
                    // Utils.GetExceptionMessage, so a thrown error is told apart from a plain
                    // false result of Connect.
                    return "Test connection failed." + Environment.NewLine + Utils.GetExceptionMessage(ex);
                }
                finally
                {
                    // Runs even when the constructor threw, in which case tm1 is still null and
                    // this line is skipped.
                    if (tm1 != null) tm1.Disconnect();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Works like TestServerConnection but returns a TestStatus. It starts as Warn with a
        /// failure message and becomes Pass only when Connect returns true. Exceptions are logged,
        /// not returned.
        /// </summary>
        public TestStatus TestServerConnectionTest(Connection connection)
        {
            TestStatus RC = new TestStatus();
            RC.Message = "TM1 Connection failed";
            RC.Status = "Warn";
            if (connection is TM1Connection)
            {
                TM1Server tm1 = null;

                try
                {
                    tm1 = new TM1Server(connection as TM1Connection);
                    if (tm1.Connect())
                    {
                        RC.Message = "TM1 Connection succeeded";
                        RC.Status = "Pass";
                    }
                }
                catch (System.Exception ex)
                {
                    Lgr.LogError(Utils.GetExceptionMessage(ex), ex);
                }
                finally
                {
                    if (tm1 != null) tm1.Disconnect();
                }
            }
            return RC;
        }

        private void btnTestConnections_Click(object sender, RoutedEventArgs e)
        {
            // Each test runs on its own copy, so the stored connection keeps its credentials.
            TM1Connection tempTM1 = tm1Connection.Clone();
            // Both copies have their credentials cleared so that only what the form supplies is
            // tested.
            TM1Connection tempTM1Admin = tm1Connection.Clone();
            tempTM1.Username = "";
            tempTM1.Password = "";
            tempTM1Admin.Username = "";
            tempTM1Admin.Password = "";

            // Both copies point at phantomjs.exe in the directory from
            // MiscUtils.GetCurrentDirectory and share the AuthScript setting.
            var headlessBrowserPath = System.IO.Path.Combine(MiscUtils.GetCurrentDirectory(), "phantomjs.exe");
            tempTM1.HeadlessBrowserPath = tempTM1Admin.HeadlessBrowserPath = headlessBrowserPath;
            tempTM1.AuthScript = tempTM1Admin.AuthScript = Properties.Settings.Default.AuthScript;

            // isIntegrated stays true when Integrated is checked or its state is null. Only an
            // explicit false asks for credentials.
            bool isIntegrated = true;
            if (Integrated.IsChecked.HasValue)
            {
                if (!Integrated.IsChecked.Value)
                {
                    isIntegrated = false;
                    // An empty username stops before any connection is tried.
                    if (string.IsNullOrEmpty(txtUsername.Text))
                    {
                        MessageBox.Show("Please specify User Credentials");
                        return;
                    }
                    tempTM1.Password = txtPassword.Password;
                    tempTM1.Username = txtUsername.Text;
                }
            }

            string sMsg = string.Empty;
            try
            {
                // The config is applied after the credentials are set, since
                // SetTM1ConnectionConfig leaves Username and Password alone.
                SetTM1ConnectionConfig(ref tempTM1);
                sMsg = TestServerConnection(tempTM1);
                sMsg += Environment.NewLine + Environment.NewLine;

                // The admin test runs only in non-integrated mode and only when an admin username
                // was typed. Otherwise the message holds just the user result.
                if (!isIntegrated)
                {
                    tempTM1Admin.Username = txtAdminUsername.Text;
                    tempTM1Admin.Password = txtAdminPassword.Password;

                    if (!string.IsNullOrEmpty(txtAdminUsername.Text))
                    {
                        SetTM1ConnectionConfig(ref tempTM1Admin);
                        sMsg += "Administrative Credentials: " + Environment.NewLine;
                        sMsg += TestServerConnection(tempTM1Admin);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown outside TestServerConnection's own catch, such as from the
                // clone copies' setup, are appended to whatever message was built so far.
                sMsg += ex.Message + Environment.NewLine + ex.ToString();
            }
            MessageBox.Show(sMsg);
        }

        private void btnTM1InstallDirectory_click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog opens on the current install directory only if that text names an
            // existing folder. Path.Combine with one argument returns it unchanged.
            string folderCheck = txtTM1InstallDirectory.Text.Trim();
            if (!string.IsNullOrEmpty(folderCheck) && Directory.Exists(folderCheck))
            {
                folderBrowser.SelectedPath = System.IO.Path.Combine(folderCheck);
            }

            if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtTM1InstallDirectory.Text = folderBrowser.SelectedPath;
            }
        }

        private void btnSSLCertFilePath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog fileBrowser = new System.Windows.Forms.OpenFileDialog();
                // The filter lets only a file named applixca.pem be picked.
                fileBrowser.Filter = "X.509 SSL Certificate File|applixca.pem";
                string defaultSSLPath = @"C:\Program Files\ibm\cognos\tm1_64\bin64\ssl\";
                // The fixed default SSL folder takes priority. The install directory is used only
                // when that folder is absent.
                if (Directory.Exists(defaultSSLPath))
                {
                    fileBrowser.InitialDirectory = defaultSSLPath;
                }
                else
                {
                    string currentPath = txtTM1InstallDirectory.Text.Trim();
                    if (!string.IsNullOrEmpty(currentPath) && Directory.Exists(currentPath))
                    {
                        // Only the install directory is checked for existence, not its ssl
                        // subfolder.
                        fileBrowser.InitialDirectory = Path.Combine(currentPath, "ssl");
                    }
                }

                if (fileBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    txtSSLCertFilePath.Text = fileBrowser.FileName;
                }
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
            }
        }

        private void TM1ODataAPI_Checked(object sender, RoutedEventArgs e)
        {
            // Switching to OData hides both native panels and sets UseOData on the stored
            // connection at once.
            TM1ConnectionNativePanel.Visibility = Visibility.Hidden;
            TM1ConnectionNativePanel2.Visibility = Visibility.Hidden;
            TM1ConnectionODataPanel.Visibility = Visibility.Visible;
            tm1Connection.UseOData = true;
        }

        private void TM1ODataAPI_Unchecked(object sender, RoutedEventArgs e)
        {
            TM1ConnectionODataPanel.Visibility = Visibility.Hidden;
            TM1ConnectionNativePanel.Visibility = Visibility.Visible;
            TM1ConnectionNativePanel2.Visibility = Visibility.Visible;
            tm1Connection.UseOData = false;
        }

        /// <summary>
        /// Each mode handler updates the stored tm1Connection method immediately, choosing the TM1
        /// or CAM variant from TM1SecurityProvider. A null IsChecked counts as not TM1.
        /// </summary>
        private void TM1Integrated_Checked(object sender, RoutedEventArgs e)
        {
            if (TM1SecurityProvider.IsChecked.HasValue && TM1SecurityProvider.IsChecked.Value)
            {
                tm1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1Integrated;
            }
            else
            {
                tm1Connection.TM1ConnectionMethod = TM1ConnectionType.CAMNamespaceIntegrated;
            }
            // Integrated login needs no typed credentials, so both credential groups are hidden.
            gbUserCreds.Visibility = Visibility.Hidden;
            gbAdminCreds.Visibility = Visibility.Hidden;
        }

        private void TM1Predefined_Checked(object sender, RoutedEventArgs e)
        {
            // The null checks let this run while these elements are still unassigned.
            if (gbUserCreds != null) gbUserCreds.Visibility = Visibility.Visible;
            if (gbAdminCreds != null)
            {
                // With predefined login, the admin group sits in column 1 beside the user group.
                gbAdminCreds.SetValue(Grid.ColumnProperty, 1);
                gbAdminCreds.SetValue(Grid.ColumnSpanProperty, 1);
            }

            if (TM1SecurityProvider.IsChecked.HasValue && TM1SecurityProvider.IsChecked.Value)
            {
                tm1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1Predefined;
            }
            else
            {
                tm1Connection.TM1ConnectionMethod = TM1ConnectionType.CAMNamespacePredefined;
            }
        }

        /// <summary>
        /// This reverses the hiding done in TM1Integrated_Checked. The mode handler that fires next
        /// then sets the method and layout.
        /// </summary>
        private void TM1Integrated_Unchecked(object sender, RoutedEventArgs e)
        {
            gbUserCreds.Visibility = Visibility.Visible;
            gbAdminCreds.Visibility = Visibility.Visible;
        }

        private void TM1UserPrompt_Checked(object sender, RoutedEventArgs e)
        {
            gbUserCreds.Visibility = Visibility.Hidden;
            // The user group is hidden, so the admin group moves to column 0 and spans both
            // columns to fill the row.
            gbAdminCreds.SetValue(Grid.ColumnProperty, 0);
            gbAdminCreds.SetValue(Grid.ColumnSpanProperty, 2);

            if (TM1SecurityProvider.IsChecked.HasValue && TM1SecurityProvider.IsChecked.Value)
            {
                tm1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1UserPrompted;
            }
            else
            {
                tm1Connection.TM1ConnectionMethod = TM1ConnectionType.CAMNamespaceUserPrompted;
            }
        }

        private void CAMSecurityProvider_Checked(object sender, RoutedEventArgs e)
        {
            // The CAM namespace box is shown only for the CAM provider. The login modes are
            // checked in the order Integrated, Predefined, UserPrompt. If none is checked, the
            // method is left unchanged.
            gbCAMNamespace.Visibility = Visibility.Visible;

            if (Integrated.IsChecked.HasValue && Integrated.IsChecked.Value)
            {
                tm1Connection.TM1ConnectionMethod = TM1ConnectionType.CAMNamespaceIntegrated;
                return;
            }
            if (Predefined.IsChecked.HasValue && Predefined.IsChecked.Value)
            {
                tm1Connection.TM1ConnectionMethod = TM1ConnectionType.CAMNamespacePredefined;
                return;
            }
            if (UserPrompt.IsChecked.HasValue && UserPrompt.IsChecked.Value)
            {
                tm1Connection.TM1ConnectionMethod = TM1ConnectionType.CAMNamespaceUserPrompted;
            }
        }

        private void TM1SecurityProvider_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Collapsed, unlike the Hidden used elsewhere, also frees the group's layout
                // space.
                if (gbCAMNamespace != null && gbCAMNamespace.IsVisible) gbCAMNamespace.Visibility = Visibility.Collapsed;

                // When Integrated exists and is enabled, the method changes only if it is checked.
                // An enabled but unchecked Integrated leaves the method as it was.
                if (Integrated != null && Integrated.IsEnabled)
                {
                    if (Integrated.IsChecked.HasValue && Integrated.IsChecked.Value)
                    {
                        tm1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1Integrated;
                    }
                }
                else
                {
                    if (Predefined != null && Predefined.IsChecked.HasValue && Predefined.IsChecked.Value)
                    {
                        tm1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1Predefined;
                        return;
                    }
                    if (UserPrompt != null && UserPrompt.IsChecked.HasValue && UserPrompt.IsChecked.Value)
                    {
                        tm1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1UserPrompted;
                        return;
                    }

                    // Reached when Integrated is null or disabled and neither Predefined nor
                    // UserPrompt is checked, so it falls back to TM1Predefined.
                    tm1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1Predefined;
                }
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
            }
        }

        #endregion

        #region wizard buttons event handlers

        private void btnRunAllTests_Click(object sender, RoutedEventArgs e)
        {
            // Tests start only after ValidateFields passes. Finish stays disabled until
            // RunTestsOnlyCompleted enables it again.
            if (ValidateFields())
            {
                btnFinish.IsEnabled = false;
                RunTestsOnly();
            }
        }

        /// <summary>
        /// Finishes the run tests from finish.
        /// </summary>
        private void RunTestsFromFinishCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clears the finishing and adding-new flags, then replaces the wizard navigation with
            // a single Close button.
            btnRunAllTests.IsEnabled = true;
            IsFinishing = false;
            Globals.AddingNew = false;

            btnNext.Visibility = Visibility.Hidden;
            btnBack.Visibility = Visibility.Hidden;
            btnFinish.Visibility = Visibility.Hidden;
            btnCancel.Visibility = Visibility.Hidden;

            btnClose.Visibility = Visibility.Visible;
        }

        private void RunTestsOnly()
        {
            // A new worker replaces the shared bw field on each run. RunTestsOnlyInSequence does
            // the work off the UI thread, and the completed handler is raised back on the thread
            // that started it.
            bw = new BackgroundWorker();
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunTestsOnlyCompleted);
            bw.DoWork += new DoWorkEventHandler(RunTestsOnlyInSequence);
            bw.RunWorkerAsync();
        }

        private void RunTestsOnlyCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Re-enables both buttons whether the tests passed, failed or threw, since the
            // completed event args are not inspected.
            btnFinish.IsEnabled = true;
            btnRunAllTests.IsEnabled = true;
        }

        #endregion
    }
}
