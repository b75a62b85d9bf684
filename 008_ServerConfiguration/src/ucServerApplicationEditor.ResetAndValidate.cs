using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for ucServerApplicationEditor.xaml
    /// </summary>
    public partial class ucServerApplicationEditor : UserControl
    {
        // Validate UI
        private bool ValidateFields()
        {
            // Validate TM1 API selected
            if (Convert.ToBoolean(TM1NativeAPI.IsChecked))
            {
                // Validate TM1 Admin Host
                if (string.IsNullOrEmpty(txtTM1AdminHost.Text.Trim()))
                {
                    // Checks run in order and stop at the first failure, so the user sees one
                    // message at a time and fixes fields one by one.
                    MessageBox.Show("TM1 Admin Host cannot be empty.");
                    return false;
                }
                // Validate TM1 Server Name
                if (string.IsNullOrEmpty(txtTM1ServerName.Text.Trim()))
                {
                    MessageBox.Show("TM1 Server Name cannot be empty.");
                    return false;
                }
                // Validate TM1 Install Directory
                if (string.IsNullOrEmpty(txtTM1InstallDirectory.Text.Trim()))
                {
                    MessageBox.Show("TM1 Installation Directory cannot be empty.");
                    return false;
                }
                // Validate that the TM1 Install Directory is valid
                if (!System.IO.Directory.Exists(txtTM1InstallDirectory.Text.Trim()))
                {
                    MessageBox.Show("The specified TM1 Installation Directory is not a valid directory.");
                    return false;
                }
                // Validate the TM1 SSL Cert path
                if (!System.IO.File.Exists(txtSSLCertFilePath.Text.Trim()))
                {
                    // The cert file is required only for the native API; the OData branch never
                    // checks it. An empty path fails here too, because File.Exists returns false
                    // for an empty string.
                    MessageBox.Show("TM1 SSL Cert File is not a valid file.");
                    return false;
                }
            }
            else if (Convert.ToBoolean(TM1ODataAPI.IsChecked))
            {
                // Validate TM1 OData Url
                if (string.IsNullOrEmpty(txtTM1ODataURL.Text.Trim()))
                {
                    MessageBox.Show("TM1 OData Url cannot be empty.");
                    return false;
                }
            }

            // Validate Admin Username if Integrated Security Mode is Predefined
            if (!(Integrated.IsChecked.HasValue && Integrated.IsChecked.Value))
            {
                // Validate Admin Username
                if (string.IsNullOrEmpty(txtAdminUsername.Text.Trim()))
                {
                    // The username is required whenever Integrated is unchecked or indeterminate;
                    // a null IsChecked counts as not integrated.
                    MessageBox.Show("TM1 Administrative Username cannot be empty.");
                    return false;
                }
            }
            // Validate IIS Physical Directory is not null
            if (string.IsNullOrEmpty(txtIISPhysicalDirectory.Text.Trim()))
            {
                MessageBox.Show("IIS Physical Directory cannot be empty.");
                return false;
            }
            // Validate IIS Physical Directory is a valid path
            try
            {
                // Path.IsPathRooted throws on illegal path characters under .NET Framework 4.5.1,
                // so the catch below reports those, while this branch reports a relative path.
                if (!Path.IsPathRooted(txtIISPhysicalDirectory.Text.Trim()))
                {
                    MessageBox.Show("Invalid");
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("IIS Physical Directory must contain a valid path.");
                Lgr.LogInfo(ex.Message);
                return false;
            }

            // Validate IIS Physical Directory is not null
            if (string.IsNullOrEmpty(txtIISPhysicalDirectory.Text.Trim()))
            {
                MessageBox.Show("IIS Physical Directory cannot be empty.");
                return false;
            }

            return true;
        }

        // Reset the User Interface by clearing all controls
        public void ResetUI()
        {
            try
            {
                //Api Choice
                TM1NativeAPI.IsChecked = false;
                // OData is the default API, so after a reset the native-only fields (host, server
                // name, install directory, cert file) are not validated.
                TM1ODataAPI.IsChecked = true;

                //Session
                Predefined.IsChecked = true;

                //Authentication
                txtAdminUsername.Text = "";
                txtAdminPassword.Password = "";

                //Server
                txtTM1ODataURL.Text = "";
                txtTM1AdminHost.Text = "";
                txtTM1ServerName.Text = "";
                // This is the only server field that resets to a non-empty value.
                txtSSLCertId.Text = "tm1adminserver";
                txtTM1InstallDirectory.Text = "";
                txtSSLCertFilePath.Text = "";
                TM1SecurityProvider.IsChecked = true;

                //Application
                Predefined.IsChecked = true;
            }
            catch (Exception ex)
            {
                Lgr.LogError(ex.Message, ex);
                // The error is logged and then rethrown, so the caller still sees any failure from
                // a control.
                throw;
            }
        }
    }
}
