/*
 * Copies the default connection settings of a dynamic configuration object into the editor's text
 * boxes, password boxes and check controls. Each setting is applied only when present, and some
 * empty fields fall back to defaults. Connection and authentication types are read in two passes,
 * and the authentication type runs last, so it can override the security provider chosen earlier.
 * Any exception stops the copy, leaves the controls already set as they are, and is logged and
 * shown to the user.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using log4net.Config;
using Telerik.Windows.Controls.TreeView;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for ucServerApplicationEditor.xaml
    /// </summary>
    public partial class ucServerApplicationEditor : UserControl
    {
        /// <summary>
        /// Populate the UI with the default connection settings of the given configuration.
        /// </summary>
        public void PopulateUIFromSettings(dynamic config, bool isNew)
        {
            try
            {
                // Only the value "tm1", compared ignoring case and surrounding spaces, selects the
                // native API; every other value, "cam" included, selects the OData API.
                if (config.Connections.Default.ConnectionType != null)
                {
                    if (config.Connections.Default.ConnectionType.ToString().ToLower().Trim() == "tm1")
                    {
                        TM1NativeAPI.IsChecked = true;
                    }
                    else
                    {
                        TM1ODataAPI.IsChecked = true;
                    }
                }

                // A null setting leaves the control untouched rather than clearing it, so text
                // from an earlier call stays in place; the empty-field fallbacks below depend on
                // this.
                if (config.Connections.Default.Username != null)
                {
                    txtUsername.Text = config.Connections.Default.Username;
                }

                if (config.Connections.Default.Password != null)
                {
                    string passWord = (string)config.Connections.Default.Password;
                    // Stored passwords are encrypted, so they are decrypted before display; an
                    // empty string skips decryption and is shown as empty.
                    if (!String.IsNullOrEmpty(passWord))
                    {
                        passWord = RenneNia.CryptoUtils.Decrypt(passWord);
                    }
                    txtPassword.Password = passWord;
                }

                if (config.Connections.Default.AdminUsername != null)
                {
                    txtAdminUsername.Text = config.Connections.Default.AdminUsername;
                }

                if (config.Connections.Default.AdminPassword != null)
                {
                    string passWord = (string)config.Connections.Default.AdminPassword;
                    if (!String.IsNullOrEmpty(passWord))
                    {
                        passWord = RenneNia.CryptoUtils.Decrypt(passWord);
                    }
                    txtAdminPassword.Password = passWord;
                }

                if (config.Connections.Default.TM1ODataUrl != null)
                {
                    txtTM1ODataURL.Text = config.Connections.Default.TM1ODataUrl;
                }

                if (config.Connections.Default.AdminHost != null)
                {
                    txtTM1AdminHost.Text = config.Connections.Default.AdminHost;
                }

                if (config.Connections.Default.TM1Server != null)
                {
                    txtTM1ServerName.Text = config.Connections.Default.TM1Server;
                }

                if (config.Connections.Default.CertID != null)
                {
                    // For a new configuration a stored CertID is ignored in favour of
                    // "tm1adminserver", but only when the setting is non-null.
                    if (isNew)
                    {
                        txtSSLCertId.Text = "tm1adminserver";
                    }
                    else
                    {
                        txtSSLCertId.Text = config.Connections.Default.CertID;
                    }
                }

                //What if removed from config?
                if (String.IsNullOrEmpty(txtSSLCertId.Text))
                {
                    txtSSLCertId.Text = "tm1adminserver";
                }

                if (config.Connections.Default.TM1InstallDirectory != null)
                {
                    txtTM1InstallDirectory.Text = config.Connections.Default.TM1InstallDirectory;
                }

                if (config.Connections.Default.CAMNamespace != null)
                {
                    txtCAMNamespace.Text = config.Connections.Default.CAMNamespace;
                }

                //Config setting could be empty
                if (String.IsNullOrEmpty(txtTM1InstallDirectory.Text.Trim()))
                {
                    txtTM1InstallDirectory.Text = WebDirectory.GetTM1InstallDirectory();
                }

                if (config.Connections.Default.CertFile != null)
                {
                    txtSSLCertFilePath.Text = config.Connections.Default.CertFile;
                }
                //Config setting could be empty
                if (String.IsNullOrEmpty(txtSSLCertFilePath.Text.Trim()))
                {
                    // The certificate path is derived from a fresh install-directory lookup, not
                    // from txtTM1InstallDirectory, so a directory typed or loaded above is not
                    // used here.
                    txtSSLCertFilePath.Text = WebDirectory.GetApplixFileLocation(WebDirectory.GetTM1InstallDirectory());
                }

                // Second pass on ConnectionType: "tm1" and "cam" select a security provider, and
                // any other value leaves both unchanged.
                if (config.Connections.Default.ConnectionType != null)
                {
                    if (config.Connections.Default.ConnectionType.ToString().ToLower().Trim() == "tm1")
                    {
                        TM1SecurityProvider.IsChecked = true;
                    }
                    else if (config.Connections.Default.ConnectionType.ToString().ToLower().Trim() == "cam")
                    {
                        CAMSecurityProvider.IsChecked = true;
                    }
                }

                // Runs after the ConnectionType pass and always sets a provider, so a non-null
                // AuthenticationType takes precedence. Example: ConnectionType "CAM" with
                // AuthenticationType "Integrated" ends with the OData API, TM1SecurityProvider and
                // Integrated checked.
                if (config.Connections.Default.AuthenticationType != null)
                {
                    string authType = "";
                    authType = config.Connections.Default.AuthenticationType.ToString();
                    authType = authType.ToLower().Trim();
                    switch(authType)
                    {
                        case "tm1":
                            TM1SecurityProvider.IsChecked = true;
                            Predefined.IsChecked = true;
                            break;
                        case "integrated":
                            TM1SecurityProvider.IsChecked = true;
                            Integrated.IsChecked = true;
                            break;
                        case "predefined":
                            TM1SecurityProvider.IsChecked = true;
                            Predefined.IsChecked = true;
                            break;
                        // The login mode follows the Username: a non-blank value gives Predefined,
                        // and a blank or whitespace-only value gives UserPrompt. A null Username
                        // sets neither, leaving the previous login mode as it was.
                        case "camnamespace":
                            CAMSecurityProvider.IsChecked = true;
                            if (config.Connections.Default.Username != null)
                            {
                                string userName = config.Connections.Default.Username.ToString().Trim();
                                if (!String.IsNullOrEmpty(userName))
                                {
                                    Predefined.IsChecked = true;
                                }
                                else
                                {
                                    UserPrompt.IsChecked = true;
                                }
                            }
                            break;
                        case "camnamespaceintegrated":
                            CAMSecurityProvider.IsChecked = true;
                            Integrated.IsChecked = true;
                            break;
                        // Unrecognised values fall back to the same choice as "tm1" and
                        // "predefined".
                        default:
                            TM1SecurityProvider.IsChecked = true;
                            Predefined.IsChecked = true;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Controls filled before the failing setting keep their new values; nothing is
                // rolled back.
                Lgr.LogError(ex.Message, ex);
                MessageBox.Show("Settings Error: " + ex.Message);
            }
        }

    }
}
