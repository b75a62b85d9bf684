/*
 * Runs a fixed series of installation and environment checks and shows each outcome in one row of
 * TestsGrid, with a status icon in column 0 and a message in column 2. RunTestsOnlyInSequence has
 * the DoWork handler signature and passes every grid update and every check through
 * Application.Current.Dispatcher.Invoke, sleeping between steps so the rows fill in one at a time.
 * Each Test method returns a TestStatus whose Status string is "Pass", "Warn" or "Fail", and
 * GetStatusImage maps it to the shared imgPass, imgWarn or imgFail bitmaps. The checks read form
 * controls, the registry, IIS through IISMgr, the file system and HTTP endpoints.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Microsoft.Web.Administration;
using System.Xml;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.ComponentModel;
using RenneNia;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using Application = System.Windows.Application;


namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for ucServerApplicationEditor.xaml
    /// </summary>
    public partial class ucServerApplicationEditor : UserControl
    {
        /// <summary>
        /// A thread defining the step-wise but fast awending of the tests.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <exception cref="Exception"></exception>
        private void RunTestsOnlyInSequence(object sender, DoWorkEventArgs e)
        {
            // The pause used by each Thread.Sleep below. The sleeps run on the calling thread,
            // between synchronous Invoke calls, so the UI thread is free to repaint between rows.
            // A full run has eleven pauses, which add about 2.2 seconds.
            int IncrementalWait = 200; // delay between steps in milliseconds

            // Each step catches and logs its own exceptions inside its delegate, so a failing
            // check leaves only its own row unfinished and the next row still runs. Only
            // exceptions thrown outside those inner try blocks reach this outer handler.
            // Dispatcher.Invoke rethrows them on this thread.
            try
            {
                // bring the test tab to the front
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(
                        delegate()
                        {
                            // Invoke is synchronous, so the tab is selected and the grid is
                            // populated, in that order, before any row cell is looked up below.
                            TabConfigurationTest.IsSelected = true;
                        }));
                // make sure the tests grid is populated
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(PopulateTestsGrid));

                // When the editor is finishing, row 0 first shows the wait icon and an installing
                // message. FinalizeApplicationEditing then runs to completion before the first
                // check starts, so every check below runs after it.
                if (IsFinishing)
                {
                    // Normal priority is above the Background priority used by the other steps, so
                    // this status update is dispatched ahead of queued background work.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            try
                            {
                                // Row 0 only holds the progress text for now. The physical
                                // directory check below overwrites both of its cells when it
                                // finishes.
                                Utilities.GetVisualChild<Image>(Utilities.GetCell(TestsGrid, 0, 0)).Source =
                                    imgWait;
                                Utilities.GetCell(TestsGrid, 0, 2).Content = "Installing files, please wait...";
                            }
                            catch (Exception ex)
                            {
                                // A missing cell or image is only logged.
                                // FinalizeApplicationEditing still runs next.
                                Lgr.LogError(ex.Message, ex);
                            }
                        }));
                    // This runs on the UI thread and blocks this thread until it returns.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                        new Action(FinalizeApplicationEditing));
                }
                // exec 1st test
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        try
                        {
                            // Row 0 passes only if the IIS physical directory exists and holds at
                            // least one file or subfolder.
                            TestStatus ts = TestPhysicalDirectory();
                            Utilities.GetVisualChild<Image>(Utilities.GetCell(TestsGrid, 0, 0)).Source =
                                GetStatusImage(ts);
                            // Column 2 receives the message text, replacing whatever the cell
                            // held.
                            Utilities.GetCell(TestsGrid, 0, 2).Content = ts.Message;
                        }
                        catch (Exception ex)
                        {
                            // On error the row keeps its earlier icon and text. The sequence then
                            // continues with row 1.
                            Lgr.LogError(ex.Message, ex);
                        }
                    }));
                // brief pause
                Thread.Sleep(IncrementalWait);

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        try
                        {
                            // The Run All button is disabled from the second step onward. This
                            // method does not enable it again.
                            btnRunAllTests.IsEnabled = false;
                            // Row 1 is the application pool check, which reads ddlAppPools and
                            // IISIntegrated from the form.
                            TestStatus ts = TestApplicationPool();
                            Utilities.GetVisualChild<Image>(Utilities.GetCell(TestsGrid, 1, 0)).Source = GetStatusImage(ts);
                            Utilities.GetCell(TestsGrid, 1, 2).Content = ts.Message;
                        }
                        catch (Exception ex)
                        {
                            Lgr.LogError(ex.Message, ex);
                        }
                    }));
                // brief pause
                Thread.Sleep(IncrementalWait);

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        try
                        {
                            // Unlike the other rows, row 2's input comes from the grid itself:
                            // column 2 holds the config directory path as a TextBlock before the
                            // check runs.
                            DataGridCell cell = Utilities.GetCell(TestsGrid, 2, 2);
                            // If the cell content is not a TextBlock, the cast throws and the row
                            // is only logged.
                            string file = ((TextBlock)cell.Content).Text;
                            TestStatus ts = TestConfigDirectory(file);
                            Utilities.GetVisualChild<Image>(Utilities.GetCell(TestsGrid, 2, 0)).Source = GetStatusImage(ts);
                            // The path text is replaced by the result message. The path can only
                            // be read from this cell while it still holds the TextBlock.
                            cell.Content = ts.Message;
                        }
                        catch (Exception ex)
                        {
                            Lgr.LogError(ex.Message, ex);
                        }
                    }));
                // brief pause
                Thread.Sleep(IncrementalWait);

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        try
                        {
                            // Row 3 checks the SSL certificate file path from txtSSLCertFilePath.
                            TestStatus ts = TestSSLDirectory();
                            Utilities.GetVisualChild<Image>(Utilities.GetCell(TestsGrid, 3, 0)).Source = GetStatusImage(ts);
                            Utilities.GetCell(TestsGrid, 3, 2).Content = ts.Message;
                        }
                        catch (Exception ex)
                        {
                            Lgr.LogError(ex.Message, ex);
                        }
                    }));
                // brief pause
                Thread.Sleep(IncrementalWait);

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        try
                        {
                            // Row 4 checks the TM1 install directory, which may be created by the
                            // check.
                            TestStatus ts = TestTM1Directory();
                            Utilities.GetVisualChild<Image>(Utilities.GetCell(TestsGrid, 4, 0)).Source = GetStatusImage(ts);
                            Utilities.GetCell(TestsGrid, 4, 2).Content = ts.Message;
                        }
                        catch (Exception ex)
                        {
                            Lgr.LogError(ex.Message, ex);
                        }
                    }));
                // brief pause
                Thread.Sleep(IncrementalWait);


                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        try
                        {
                            // Row 5 shows the wait state in its own Invoke first. Render priority
                            // is above Background, so the icon and text can be drawn before the
                            // slower connection check occupies the UI thread.
                            Utilities.GetVisualChild<Image>(Utilities.GetCell(TestsGrid, 5, 0)).Source = imgWait;
                            Utilities.GetCell(TestsGrid, 5, 2).Content = "Testing TM1 Connection, please wait...";
                        }
                        catch (Exception ex)
                        {
                            Lgr.LogError(ex.Message, ex);
                        }
                    }));

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        // The image is looked up outside the try so that the catch can switch it
                        // to the warning icon. A failure in this lookup itself escapes Invoke and
                        // reaches the outer handler, which logs it, rethrows it and ends the run.
                        Image img = Utilities.GetVisualChild<Image>(Utilities.GetCell(TestsGrid, 5, 0));

                        try
                        {
                            // The connection test runs on the UI thread, so the window does not
                            // respond until it returns.
                            TestStatus ts = TestTM1Connection();
                            img.Source = GetStatusImage(ts);
                            Utilities.GetCell(TestsGrid, 5, 2).Content = ts.Message;
                        }
                        catch (Exception ex)
                        {
                            Lgr.LogError(ex.Message, ex);
                            // On error the icon becomes the warning image rather than staying on
                            // the wait image. The message cell keeps its "please wait" text.
                            if (img != null && imgWarn != null)
                                img.Source = imgWarn;
                        }
                    }));
                // brief pause
                Thread.Sleep(IncrementalWait);


                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        try
                        {
                            // Row 6 shows only the wait icon.
                            Utilities.GetVisualChild<Image>(Utilities.GetCell(TestsGrid, 6, 0)).Source = imgWait;
                            // The cell is fetched but its content is left unchanged, so the URL
                            // text it holds stays readable for the next step.
                            Utilities.GetCell(TestsGrid, 6, 2);
                        }
                        catch (Exception ex)
                        {
                            Lgr.LogError(ex.Message, ex);
                        }
                    }));
                // brief pause
                Thread.Sleep(IncrementalWait);

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        Image img = Utilities.GetVisualChild<Image>(Utilities.GetCell(TestsGrid, 6, 0));

                        try
                        {
                            DataGridCell cell = Utilities.GetCell(TestsGrid, 6, 2);
                            // This is the base URL, to which TestWebConnection appends the service
                            // path.
                            string url = ((TextBlock)cell.Content).Text;
                            TestStatus ts = TestWebConnection(url);
                            img.Source = GetStatusImage(ts);
                            cell.Content = ts.Message;
                        }
                        catch (Exception ex)
                        {
                            Lgr.LogError(ex.Message, ex);
                            // As in row 5, a failure replaces the wait icon with the warning icon.
                            // The URL text stays in the cell.
                            if (img != null && imgWarn != null)
                                img.Source = imgWarn;
                        }
                    }));
                // brief pause
                Thread.Sleep(IncrementalWait);

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        try
                        {
                            DataGridCell cell = Utilities.GetCell(TestsGrid, 7, 2);
                            // The web.config path comes from row 7's cell. The literal text
                            // "Server Not Yet Installed" is handled by TestWebConfig without
                            // touching the disk.
                            string path = ((TextBlock)cell.Content).Text;
                            TestStatus ts = TestWebConfig(path);
                            Utilities.GetVisualChild<Image>(Utilities.GetCell(TestsGrid, 7, 0)).Source = GetStatusImage(ts);
                            cell.Content = ts.Message;

                        }
                        catch (Exception ex)
                        {
                            Lgr.LogError(ex.Message, ex);
                        }
                    }));
                // brief pause
                Thread.Sleep(IncrementalWait);

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        try
                        {
                            // Row 8 combines the Internet Explorer, OS, .NET Framework and IIS
                            // version checks into one result.
                            TestStatus ts = TestEnvironment();
                            Utilities.GetVisualChild<Image>(Utilities.GetCell(TestsGrid, 8, 0)).Source = GetStatusImage(ts);
                            Utilities.GetCell(TestsGrid, 8, 2).Content = ts.Message;
                        }
                        catch (Exception ex)
                        {
                            Lgr.LogError(ex.Message, ex);
                        }
                    }));
                // brief pause
                Thread.Sleep(IncrementalWait);

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        try
                        {
                            // Row 9 checks WCF HTTP Activation through the registry.
                            TestStatus ts = TestHttpActivation();
                            Utilities.GetVisualChild<Image>(Utilities.GetCell(TestsGrid, 9, 0)).Source = GetStatusImage(ts);
                            Utilities.GetCell(TestsGrid, 9, 2).Content = ts.Message;
                        }
                        catch (Exception ex)
                        {
                            Lgr.LogError(ex.Message, ex);
                        }
                    }));
                // brief pause
                Thread.Sleep(IncrementalWait);

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        try
                        {
                            // Row 10 is the IIS auto-start configuration. No pause follows the
                            // last step.
                            TestStatus ts = TestApplicationConfig();
                            Utilities.GetVisualChild<Image>(Utilities.GetCell(TestsGrid, 10, 0)).Source = GetStatusImage(ts);
                            Utilities.GetCell(TestsGrid, 10, 2).Content = ts.Message;
                        }
                        catch (Exception ex)
                        {
                            Lgr.LogError(ex.Message, ex);
                        }

                    }));
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
                // The bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Maps the exact, case-sensitive Status string to a bitmap. Any other value, including
        /// null or "warn" in lower case, falls through to imgPass.
        /// </summary>
        public BitmapImage GetStatusImage(TestStatus testStatus)
        {
            try
            {
                switch (testStatus.Status)
                {
                    case "Pass":
                        return imgPass;
                    case "Fail":
                        return imgFail;
                    case "Warn":
                        return imgWarn;
                }
                return imgPass;
            }
            catch (Exception ex)
            {
                // A null testStatus throws NullReferenceException at the switch. It is logged here
                // and rethrown, and the caller's catch logs it again.
                Lgr.LogError(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Checks that a directory exists or can be created, and that a file can be created,
        /// written and deleted in it. An empty path, or a directory that cannot be created, gives
        /// Fail "Directory not specified". A file access error gives Fail "Failed to access
        /// directory". Success gives Pass "Directory is valid".
        /// </summary>
        public TestStatus TestDirectory(string sDirectory)
        {
            bool valid = false;
            var testStatus = new TestStatus {Status = "Fail", Message="Failed to find or create directory"};
            testStatus.Message = "Directory not specified";
            if (!string.IsNullOrEmpty(sDirectory))
            {
                valid = true;
                // make sure the directory exists
                try
                {
                    // A missing directory is created as a side effect, so running the check can
                    // leave a new empty directory behind.
                    if (!Directory.Exists(sDirectory))
                        valid = Directory.CreateDirectory(sDirectory).Exists;
                }
                catch (Exception)
                {
                    // Any exception, such as illegal path characters or access denied, marks the
                    // directory invalid, and the method returns Fail.
                    valid = false;
                }
                if (valid)
                {
                    testStatus.Message = "Directory is valid";
                    try // to create and delete a test file
                    {
                        // The probe file has a fixed name in the target directory. File.Create
                        // overwrites an existing file with that name.
                        var fs = File.Create(Path.Combine(sDirectory, "estst.tmp"));
                        fs.WriteByte(0x99);
                        // The read result is not used. The create, write, close and delete are
                        // what prove access.
                        fs.ReadByte();
                        // The stream is closed before the delete, because File.Delete fails on a
                        // file that is still open.
                        fs.Close();
                        File.Delete(Path.Combine(sDirectory, "estst.tmp"));

                        testStatus.Status = "Pass";
                        return testStatus;
                    }
                    catch (Exception ex) 
                    {
                        // The failure is logged at info level, and the method returns Fail "Failed
                        // to access directory".
                        Lgr.LogInfo("TestDirectory: " + ex.Message);
                    }
                    testStatus.Message = "Failed to access directory";
                }
            }
            //if we fail here, then we did not find the directory or were unable
            //to create it
            return testStatus;
        }

        /// <summary>
        /// Checks are applied in order and the first one that fails returns Warn. For example, a
        /// pool in Classic pipeline mode passes only when IISIntegrated is checked, while an
        /// Integrated pool passes either way. Only an exception gives Fail.
        /// </summary>
        public TestStatus TestApplicationPool()
        {
            var ts = new TestStatus {Message = "Pool is valid", Status = "Pass"};
            try
            {
                // Convert.ToBoolean on a null IsChecked (indeterminate) returns false, so that
                // state counts as not integrated.
                bool integ = IISIntegrated != null && Convert.ToBoolean(IISIntegrated.IsChecked);
                string pool = ddlAppPools.Text;
                if (string.IsNullOrEmpty(pool))
                {
                    ts.Message = "No pool specified";
                    ts.Status = "Warn";
                    return ts;
                }
                // IsFinishing is passed through to IISMgr. A null pool is reported as not yet
                // installed rather than as an error.
                var resourcePool = IISMgr.GetExistingPool(pool, IsFinishing);
                if (resourcePool == null)
                {
                    ts.Message = "Server Not Yet Installed";
                    ts.Status = "Warn";
                    return ts;
                }

                // This is an exact string match, so any other runtime value, such as "v2.0", gives
                // Warn and shows the value in brackets.
                if (resourcePool.ManagedRuntimeVersion != "v4.0")
                {
                    ts.Message = "Pool runtime version [" + resourcePool.ManagedRuntimeVersion + "] is invalid";
                    ts.Status = "Warn";
                    return ts;
                }
                if (resourcePool.ManagedPipelineMode == ManagedPipelineMode.Classic && !integ)
                {
                    ts.Message = "Pool managed pipeline mode is invalid for login type";
                    ts.Status = "Warn";
                    return ts;
                }

                ts.Message = "Pool is valid";
                ts.Status = "Pass";
                return ts;
            }
            catch (Exception ex)
            {
                // Any exception from IISMgr or the form controls becomes Fail.
                Lgr.LogError(ex.Message, ex);
                ts.Message = "Error Checking Pool";
                ts.Status = "Fail";
                return ts;
            }
        }

        /// <summary>
        /// Each call overwrites the shared tm1Connection's browser path, auth script, username and
        /// password with current values. It then passes the field by ref to SetTM1ConnectionConfig,
        /// so that method can change the field or replace its instance. Exceptions are not caught
        /// here, so the caller's catch shows the warning icon.
        /// </summary>
        public TestStatus TestTM1Connection()
        {
            // phantomjs.exe is looked up in the directory returned by
            // MiscUtils.GetCurrentDirectory.
            string path = Path.Combine(MiscUtils.GetCurrentDirectory(), "phantomjs.exe");

            tm1Connection.HeadlessBrowserPath = path;

            tm1Connection.AuthScript = ServerConfiguration.Properties.Settings.Default.AuthScript;
            tm1Connection.Username = txtUsername.Text;
            tm1Connection.Password = txtPassword.Password;
            SetTM1ConnectionConfig(ref tm1Connection);

            return TestServerConnectionTest(tm1Connection);
        }

        public TestStatus TestConfigDirectory(string target)
        {
            // This is the same create-and-write check as TestDirectory, applied to the path read
            // from the grid.
            return TestDirectory(target);
        }

        public TestStatus TestExportDirectory()
        {
            // Runs the create-and-write check on the IIS physical directory text box, so the
            // directory may be created and a probe file written there.
            return TestDirectory(txtIISPhysicalDirectory.Text);
        }

        /// <summary>
        /// Passes only when the directory exists and has at least one file or subfolder. An empty
        /// directory, a missing one, or one that cannot be read all give Warn "Server Not Yet
        /// Installed". Unlike TestDirectory, this check never creates anything.
        /// </summary>
        public TestStatus TestPhysicalDirectory()
        {
            TestStatus ts = new TestStatus();
            ts.Message = "Server Not Yet Installed";
            ts.Status = "Warn";

            try
            {
                // An empty text box makes the DirectoryInfo constructor throw, and the catch below
                // turns that into the default Warn.
                DirectoryInfo dInfo = new DirectoryInfo(txtIISPhysicalDirectory.Text);

                if (dInfo.Exists)
                {
                    // Only the top level is listed, so a single file or an empty subfolder is
                    // enough to pass.
                    FileInfo[] aFiles = dInfo.GetFiles();
                    DirectoryInfo[] aFolders = dInfo.GetDirectories();

                    // An existing but empty directory skips this branch and returns the initial
                    // Warn.
                    if ((aFiles.Length != 0) || (aFolders.Length != 0))
                    {
                        ts.Message = "Server Files Installed";
                        ts.Status = "Pass";
                    }
                }
                else // The physical directory is the issue
                {
                    ts.Message = "Server Not Yet Installed";
                    ts.Status = "Warn";
                    return ts;
                }

            }
            catch (Exception)
            {
                //wasn't valid
                return ts;
            }

            return ts;
        }

        public TestStatus TestTM1Directory()
        {
            // A checked OData option skips the directory test. A null IsChecked converts to false.
            if (Convert.ToBoolean(TM1ODataAPI.IsChecked))
            {
                return new TestStatus { Message = "Not required for OData connection", Status = "Pass" };
            }

            // Otherwise this is the full TestDirectory check, so a missing install directory may
            // be created.
            return TestDirectory(txtTM1InstallDirectory.Text);
        }

        /// <summary>
        /// Checks a certificate file path, not a directory. The OData option wins over every path
        /// check.
        /// </summary>
        public TestStatus TestSSLDirectory()
        {
            TestStatus ts = new TestStatus();

            try
            {

                if (Convert.ToBoolean(TM1ODataAPI.IsChecked))
                {
                    ts.Message = "Not required for OData connection";
                    ts.Status = "Pass";
                }
                else if (string.IsNullOrEmpty(txtSSLCertFilePath.Text))
                {
                    ts.Message = "SSL directory is empty";
                    ts.Status = "Fail";
                }
                else if (File.Exists(txtSSLCertFilePath.Text))
                {
                    // File.Exists returns false rather than throwing for a malformed or unreadable
                    // path, so those cases land in the not-found branch.
                    ts.Message = "SSL Certificate File found";
                    ts.Status = "Pass";
                }
                else
                {
                    ts.Message = "SSL Certificate File not found";
                    ts.Status = "Fail";
                }
            }
            catch (Exception ex)
            {
                // After logging, the object is returned without any Status or Message assigned by
                // this method.
                Lgr.LogError(ex.Message, ex);
            }

            return ts;

        }

        public TestStatus TestWebConfig(string sPath)
        {
            // This text is what the grid holds when nothing is installed. It becomes Warn without
            // any file access.
            if (sPath == "Server Not Yet Installed")
            {
                return new TestStatus { Status = "Warn", Message = sPath };
            }
            // Any other value is treated as a path and loaded as XML.
            return TestWebConfigFile(sPath);
        }

        /// <summary>
        /// Determines whether the HTTP Activation pipeline is installed and activated.
        /// </summary>
        /// <returns>Returns a "Pass" status if the HTTP Activation is installed and enabled, or otherwise a "Warn" status.</returns>
        public TestStatus TestHttpActivation()
        {
            // Starts as Warn "Not Installed". The registry is read only when the OS version is 6.2
            // or 6.3.
            var tstInstalled = new TestStatus() { Message = "WCF HTTP Activation Not Installed", Status = "Warn" };

            string osVersion = Environment.OSVersion.ToString();
            Lgr.LogInfo("TestHttpActivation: OSVersion: " + osVersion);
            // For a version string of the form "Microsoft Windows NT 6.3.9600.0", the three
            // characters from index 21 are "6.3". A string shorter than 24 characters makes
            // Substring throw here, outside the try.
            osVersion = osVersion.Substring(21, 3);

            // Windows Server 2012, Win 8
            if (osVersion == "6.2" || osVersion == "6.3")
            {
                // Three package keys are tried in order. The first key whose value is 1 gives Pass
                // and the first whose value is 0 gives Warn. A missing key, or any other value,
                // moves on to the next key.
                try
                {
                    // may exist on Win 8.1/2012r2 and later but probably not /2012
                    using (var regKeyWSCU = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages\Microsoft-Windows-NetFx4-WCF-US-OC-Package~31bf3856ad364e35~amd64~~6.3.9600.16384\Updates"))
                    {
                        if (regKeyWSCU != null)
                        {
                            // Convert.ToInt32 turns a missing value (null) into 0. A key without
                            // the value therefore returns Warn at once rather than trying the next
                            // key.
                            var activationOn = Convert.ToInt32(regKeyWSCU.GetValue("WCF-HTTP-Activation45"));
                            if (activationOn == 1)
                            {
                                tstInstalled.Message = "WCF HTTP Activation Installed";
                                tstInstalled.Status = "Pass";
                                return tstInstalled;
                            }
                            
                            if (activationOn == 0)
                            {
                                // The message is still the "Not Installed" text set at the start.
                                tstInstalled.Status = "Warn";
                                return tstInstalled;
                            }
                        }
                    }

                    // exists on all flavors of win/2012
                    using (var regKeyWOCU = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages\Microsoft-Windows-NetFx4-WCF-OC-Package~31bf3856ad364e35~amd64~~6.3.9600.16384\Updates"))
                    {
                        if (regKeyWOCU != null)
                        {
                            // This follows the same 1 gives Pass, 0 gives Warn rule for the second
                            // key.
                            var activationOn = Convert.ToInt32(regKeyWOCU.GetValue("WCF-HTTP-Activation45"));
                            if (activationOn == 1)
                            {
                                tstInstalled.Message = "WCF HTTP Activation Installed";
                                tstInstalled.Status = "Pass";
                                return tstInstalled;
                            }
                            
                            if (activationOn == 0)
                            {
                                tstInstalled.Message = "WCF HTTP Activation Not Installed";
                                tstInstalled.Status = "Warn";
                                return tstInstalled;
                            }
                        }
                    }

                    // try checking on win10
                    using (var regKeyWSCU = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages\Microsoft-Windows-NetFx4-WCF-US-OC-Package~31bf3856ad364e35~amd64~~10.0.10240.16384\Updates"))
                    {
                        if (regKeyWSCU != null)
                        {
                            // The third key follows the same rule.
                            var activationOn = Convert.ToInt32(regKeyWSCU.GetValue("WCF-HTTP-Activation45"));
                            if (activationOn == 1)
                            {
                                tstInstalled.Message = "WCF HTTP Activation Installed";
                                tstInstalled.Status = "Pass";
                                return tstInstalled;
                            }

                            if (activationOn == 0)
                            {
                                tstInstalled.Message = "WCF HTTP Activation Not Installed";
                                tstInstalled.Status = "Warn";
                                return tstInstalled;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Reached when no key decided the result or any registry call threw. It returns
                // the initial Warn.
                return tstInstalled;
            }

            // Every OS version other than 6.2 and 6.3 passes as not applicable.
            tstInstalled.Message = "Not Applicable - OS is not Windows 8/8.1/2012)";
            tstInstalled.Status = "Pass";
            return tstInstalled;
        }

        /// <summary>
        /// Counts failed conditions in invalid and passes only when the count is zero. Any
        /// exception returns Warn with whatever message had been built so far.
        /// </summary>
        public TestStatus TestEnvironment()
        {
            var ts = new TestStatus {Status = "Warn", Message = ""};
            try
            {
                var invalid = 0;
                string ver = null;
                // The registry is opened on the machine named by Globals.Host, while the OS check
                // below reads the version of the machine this process runs on.
                RegistryKey reg = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine,Globals.Host).OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer");
                if (reg != null)
                {
                    // If the Version value is missing, GetValue returns null and ToString throws.
                    // The outer catch then returns Warn.
                    ver = reg.GetValue("Version").ToString();
                    if (!string.IsNullOrEmpty(ver))
                    {
                        // Only the first character is compared, as a char. For example, "7.0"
                        // gives '7', which is less than '8' and counts as invalid.
                        if (ver[0] < '8')
                            invalid++;
                        ts.Message = "IE < 8";
                    }
                }

                //Microsoft Windows 2003 or Windows XP SP3; (Major=5, Minor=2)
                //Microsoft Windows XP SP2; (Major=5, Minor=1, Build=2600, ServicePack=Service Pack 2.)
                //OS version returns NT 5.1 for Windows XP SP3 and Windows XP SP2.
                //Microsoft Windows XP SP2 x64; (Major=5, Minor=2)
                //Microsoft Windows 2003; (Major=5, Minor=2)
                //Microsoft Windows XP; (Major=5, Minor=1, ServicePack=)
                //Microsoft Windows 2000; (Major=5, Minor=0)
                //Microsoft Windows 98; (Major=4, Minor=10, Build=1998)
                OperatingSystem os = Environment.OSVersion;
                // Only NT-platform systems are checked. Major versions below 5 count as invalid.
                if (os.Platform == PlatformID.Win32NT)
                {
                    if (os.Version.Major < 5)
                    {
                        invalid++;


                    }
                    else if (os.Version.Major == 5 && os.Version.Minor == 1 && !string.IsNullOrEmpty(os.ServicePack))
                    {
                        if (os.ServicePack[0] < '2')
                            invalid++;
                    }
                }

                // The .NET Framework key is read from the same Globals.Host registry.
                reg = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine,Globals.Host).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full");
                if (reg != null)
                {
                    ver = reg.GetValue("Version").ToString();
                    // The version must start with "4.0". A string shorter than three characters
                    // makes Substring throw, and the catch returns Warn.
                    if (string.IsNullOrEmpty(ver) || ver.Substring(0,3) != "4.0")
                    {
                        invalid++;
                    }
                    ts.Message += "NET Framework must be 4.5";
                }

                // An IIS major version below 7 counts as invalid.
                if (IISMgr.IISVersionMajor() < 7)
                {
                    invalid++;
                    ts.Message = "IIS version must be greater than 6";
                }

                // The outcome depends only on the count. These assignments replace whatever
                // message text the checks above built.
                if (invalid < 1)
                {
                    ts.Message = "Environment is Valid";
                    ts.Status = "Pass";
                    return ts;
                }
                ts.Message = "Environment Invalid";
                return ts;

            }
            catch (Exception)
            {
            }
            return ts;
        }

        /// <summary>
        /// Loads the file as XML and passes only if both an appSettings element and a
        /// connectionStrings element exist at any depth. Matching is case-sensitive by tag name.
        /// </summary>
        public TestStatus TestWebConfigFile(string sWebConfigPath)
        {
            TestStatus res = new TestStatus {Message = "Web Configuration file not found", Status = "Fail"};

            // With a null XmlResolver, no external DTDs or entities are fetched while loading.
            var xDoc = new XmlDocument { XmlResolver = null };
            try
            {
                xDoc.Load(sWebConfigPath);
                // The XmlNodeList indexer returns null when no element matches, which leads to the
                // Warn below.
                XmlElement appSettings = (XmlElement) xDoc.GetElementsByTagName("appSettings")[0];
                if (appSettings == null)
                {
                    res.Message = "Application Settings Section Not Found";
                    res.Status = "Warn";
                    return (res);
                }

                XmlElement connList = (XmlElement) xDoc.GetElementsByTagName("connectionStrings")[0];
                if (connList == null)
                {
                    res.Message = "Application Connection String Section Not Found";
                    res.Status = "Warn";
                    return (res);
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                // Only a missing directory means "not installed". A missing file in an existing
                // directory raises FileNotFoundException and falls to the Fail branch below,
                // showing the exception text.
                Lgr.LogError("Error in TestWebConfig: " + ex.Message, ex);
                res.Message = "Server Not Yet Installed";
                res.Status = "Warn";
                return res;
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error in TestWebConfig: " + ex.Message, ex);
                // Parse errors and access errors show their own message as a Fail.
                res.Message = ex.Message;
                res.Status = "Fail";
                return (res);
            }
            // if we got here, it's valid
            res.Message = "Web Configuration is valid";
            res.Status = "Pass";

            return (res);
        }

        /// <summary>
        /// Calls a fixed service path under the given base URL and passes only on HTTP 200. Every
        /// failure is Warn, not Fail.
        /// </summary>
        public TestStatus TestWebConnection(string strUrl)
        {
            HttpWebRequest myHttpWebRequest = null;
            TestStatus tstConnect = new TestStatus
            {
                Message = "Failed to connect to web host!",
                Status = "Warn"
                
            };

            string u = strUrl;
            // The service path is appended verbatim, so the base URL should not already contain
            // it.
            u += "/esweb.svc/json/TM1IsConnected";
            try
            {
                // A URL that is not absolute makes Create throw UriFormatException, which is
                // reported as Warn with that message.
                myHttpWebRequest = (HttpWebRequest)WebRequest.Create(u);
                // Default Windows credentials are sent only when IISIntegrated is checked. A null
                // IsChecked leaves the request anonymous.
                if (IISIntegrated.IsChecked != null)
                    if (IISIntegrated.IsChecked.Value)
                        myHttpWebRequest.UseDefaultCredentials = true;
                // GetResponse throws WebException for error status codes. Other success codes,
                // such as 204, fall through to the initial "Failed to connect" Warn.
                using (
                    var response = (HttpWebResponse)myHttpWebRequest.GetResponse())
                {
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            tstConnect.Message = "Successful: Web host found!";
                            tstConnect.Status = "Pass";
                            return tstConnect;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                tstConnect.Message = ex.Message;
                tstConnect.Status = "Warn";
                Lgr.LogInfo("Error in TestLocalWebUrl: " + ex.Message);
            }
            finally
            {
                // Abort runs in every case, and its own exceptions are swallowed so that cleanup
                // never changes the result.
                try
                {
                    if (myHttpWebRequest != null)
                        myHttpWebRequest.Abort();
                }
                catch
                {
                }
            }
            return tstConnect;
        }

        /// <summary>
        /// Checks the IIS auto-start configuration of the application.
        /// </summary>
        /// <returns></returns>
        public TestStatus TestApplicationConfig()
        {
            // When the IIS 8.0 flag is set, both IISMgr calls must return true. The && means the
            // second call is skipped if the first returns false. It uses the active object's
            // SiteName and VirtualPath.
            TestStatus status = new TestStatus { Message = "Error Checking Configuration", Status = "Warn" };

            try
            {
                if (Globals.IsIIS80Installed)
                {
                    if (IISMgr.CreateServiceAutoStartProvider() &&
                        IISMgr.ConfigureApplicationServiceAutoStartProvider(MainWindow.ActiveObject.SiteName,
                            MainWindow.ActiveObject.VirtualPath))
                    {
                        status.Message = "IIS Autostart Configuration Valid";
                        status.Status = "Pass";
                        return status;
                    }
                }
                else
                {
                    // Without the IIS 8.0 flag, auto-start is reported as not required and passes.
                    status.Message = "IIS Autostart Configuration not required";
                    status.Status = "Pass";
                    return status;
                }
            }
            catch (Exception)
            {
            }
            // Reached when either IISMgr call returned false or any exception was thrown. It
            // returns the initial Warn.
            return status;
        }
    }
}
