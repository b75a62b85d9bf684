/*
 * Applies the editor's choices to IIS and to the saved connection settings of one application. A
 * ServerManager session finds the target application, stops its pool, sets the virtual directory
 * logon method, the pool name when editing, and the location's authentication type, and rewrites
 * transport credential types in web.config. The TM1 connection fields then go into
 * settings.Config.Connections.Default, with non-empty passwords encrypted, and are saved. After
 * that the pool is restarted if stopped and the IIS changes are committed. The method returns true
 * only if this whole sequence finishes without an exception.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using System.IO;
using Microsoft.Web.Administration;
using System.Xml;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for ucServerApplicationEditor.xaml
    /// </summary>
    public partial class ucServerApplicationEditor : UserControl
    {
        /// <summary>
        /// Stores the passed settings in the settings field, which all later steps read and write
        /// through settings.Config. physicalPath is used only to find web.config. Inner failures
        /// log, try to restart the pool and return false; the outer catch covers failures around
        /// the ServerManager itself.
        /// </summary>
        public bool SaveSettingsFromUI(Settings _settings, string physicalPath)
        {
            settings = _settings;

            bool resp = false;

            try
            {
                //Do the IIS Settings
                using (ServerManager srvmgr = new ServerManager())
                {
                    ApplicationPool ap = null;
                    try
                    {
                        // Typed dynamic so that ItemType, SiteName, VirtualPath and Name are
                        // resolved at run time on whatever object sourceItem holds.
                        dynamic item = this.sourceItem;

                        Microsoft.Web.Administration.Site site = srvmgr.Sites[IISMgr.GetDefaultSite().Name];
                        // With no selected item, a SiteItem for the default site is built, with
                        // the physical path of the root application's first virtual directory. It
                        // is stored back into sourceItem, so later calls reuse it.
                        if (sourceItem == null)
                        {
                            var mysi = new SiteItem();
                            mysi.Name = site.Name;
                            mysi.ItemType = ItemType.Site;
                            mysi.PhysicalPath = site.Applications["/"].VirtualDirectories[0].PhysicalPath;
                            sourceItem = mysi;
                            item = mysi;
                        }

                        Microsoft.Web.Administration.Application app = null;
                        // ES, TM1Connect and Application items are looked up by their own SiteName
                        // and VirtualPath, and site is replaced by that site. Every other item
                        // type edits the default site's root application "/".
                        var applicationItem = ((item.ItemType == ItemType.ES) || (item.ItemType == ItemType.TM1Connect) || item.ItemType == ItemType.Application);
                        if (!applicationItem)
                        {
                            app = site.Applications["/"];
                        }
                        else
                        {
                            site = srvmgr.Sites[item.SiteName];
                            app = site.Applications[item.VirtualPath];
                        }
                        ap = srvmgr.ApplicationPools[app.ApplicationPoolName];
                        // Polls every 100 ms. The counter runs 0, 100, … 5000, 5100 and the loop
                        // breaks at 5100, so it waits at most 51 sleeps (about 5.1 s). After that
                        // it carries on even if the pool has not stopped.
                        if ((ap != null) && (ap.State == ObjectState.Started))
                        {
                            ap.Stop();
                            int to = 0;
                            while (ap.State != ObjectState.Stopped)
                            {
                                if (to > 5000)
                                    break;
                                System.Threading.Thread.Sleep(100);
                                to += 100;
                            }
                        }

                        // Only the first virtual directory is changed. The radio buttons are
                        // checked in order; if none is checked, LogonMethod keeps its current
                        // value.
                        var vdir = app.VirtualDirectories[0];
                        if (IISIntegrated.IsChecked == true)
                            vdir.LogonMethod = AuthenticationLogonMethod.Network;
                        else if (IISAnonymous.IsChecked == true)
                            vdir.LogonMethod = AuthenticationLogonMethod.ClearText;
                        else if (IISBasic.IsChecked == true)
                            vdir.LogonMethod = AuthenticationLogonMethod.Interactive;

                        // The pool held in ap is the one found before this change. The later
                        // restart therefore acts on the old pool, not the one chosen here.
                        if (IsEditing)
                            app.ApplicationPoolName = ddlAppPools.Text.ToString();

                        string pname = item.Name;

                        // The location path has the form "site/name", for example "Default Web
                        // Site/MyApp". It is built from the item's Name, not its virtual path. When
                        // the Name is the site name, the site name alone is used.
                        var OuterLocation = pname == site.Name ? site.Name : string.Format("{0}/{1}", site.Name, pname);
                        // Any choice other than Integrated, including Basic, sets Anonymous here.
                        WebDirectory.SetIISAuthenticationType(srvmgr, OuterLocation, IISIntegrated.IsChecked == true ? WebDirectory.AuthenticationType.Windows : WebDirectory.AuthenticationType.Anonymous);

                        try
                        {
                            //Change the web.config file as well
                            var webconfigpath = System.IO.Path.Combine(physicalPath, "web.config");
                            // A missing web.config is skipped. Every transport element in the
                            // document is visited, and only those carrying a clientCredentialType
                            // attribute are changed. The file is saved even if nothing matched.
                            if (File.Exists(webconfigpath))
                            {
                                XmlDocument doc = new XmlDocument();                                
                                doc.Load(webconfigpath);
                                foreach (XmlNode node in doc.DocumentElement.GetElementsByTagName("transport"))
                                {
                                    XmlAttribute attrib = node.Attributes["clientCredentialType"];
                                    if(attrib != null)
                                        attrib.Value = IISIntegrated.IsChecked == true ? "Windows" : "None";
                                }                                
                                doc.Save(webconfigpath);
                            }
                        }
                        catch (Exception)
                        {
                            //Do Nothing - the web.config may not be in the expected place
                        }

                        // TM1 Security Settings
                        var integrated = false;
                        // If neither API is checked, ConnectionType keeps its previous value.
                        if (TM1NativeAPI.IsChecked == true)
                        {
                            settings.Config.Connections.Default.ConnectionType = "TM1";
                        }
                        else if (TM1ODataAPI.IsChecked == true)
                        {
                            settings.Config.Connections.Default.ConnectionType = "TM1OData";
                        }

                        // These four fields are copied trimmed on every save, whichever provider
                        // or API is selected.
                        settings.Config.Connections.Default.AdminHost = txtTM1AdminHost.Text.Trim();
                        settings.Config.Connections.Default.TM1Server = txtTM1ServerName.Text.Trim();
                        settings.Config.Connections.Default.CertID = txtSSLCertId.Text.Trim();
                        settings.Config.Connections.Default.TM1ODataUrl = txtTM1ODataURL.Text.Trim();



                        // integrated becomes true only for the Integrated option under either
                        // provider. If neither provider is checked, AuthenticationType is
                        // unchanged and credentials are taken from the text boxes.
                        if (TM1SecurityProvider.IsChecked == true)
                        {
                            if (Integrated.IsChecked == true)
                            {
                                integrated = true;
                                settings.Config.Connections.Default.AuthenticationType = "integrated";
                            }
                            else if (Predefined.IsChecked == true)
                            {                                
                                settings.Config.Connections.Default.AuthenticationType = "Predefined";
                            }
                            else if (UserPrompt.IsChecked == true)
                            {                                
                                settings.Config.Connections.Default.AuthenticationType = "UserPrompt";
                            }
                        }
                        else if (CAMSecurityProvider.IsChecked == true)
                        {
                            integrated = (Integrated.IsChecked == true);
                            settings.Config.Connections.Default.AuthenticationType = (integrated ? "CAMNamespaceIntegrated" : "CAMNamespace");
                        }

                        // Integrated authentication clears all four stored credentials instead of
                        // keeping earlier values.
                        if (integrated == true)
                        {
                            settings.Config.Connections.Default.Username = "";
                            settings.Config.Connections.Default.Password = "";
                            settings.Config.Connections.Default.AdminUsername = "";
                            settings.Config.Connections.Default.AdminPassword = "";
                        }
                        else
                        {
                            // Usernames are trimmed, but passwords are stored exactly as typed
                            // before encryption.
                            settings.Config.Connections.Default.Username = txtUsername.Text.Trim();
                            //Dont encrypt blank passwords, as thses can be clear text in the web.config
                            settings.Config.Connections.Default.Password = !String.IsNullOrEmpty(txtPassword.Password) ? RenneNia.CryptoUtils.Encrypt(txtPassword.Password) : txtPassword.Password;
                            settings.Config.Connections.Default.AdminUsername = txtAdminUsername.Text.Trim();
                            //Dont encrypt blank passwords, as thses can be clear text in the web.config
                            settings.Config.Connections.Default.AdminPassword = !String.IsNullOrEmpty(txtAdminPassword.Password) ? RenneNia.CryptoUtils.Encrypt(txtAdminPassword.Password) : txtAdminPassword.Password;
                        }


                        // Stored for every provider, not only CAM.
                        settings.Config.Connections.Default.CAMNamespace = txtCAMNamespace.Text.Trim();
                        settings.Config.Connections.Default.TM1InstallDirectory = txtTM1InstallDirectory.Text.Trim();
                        settings.Config.Connections.Default.CertFile = txtSSLCertFilePath.Text.Trim();

                        // Settings are persisted before CommitChanges. If the commit later throws,
                        // these settings are already saved even though the method returns false.
                        settings.SaveSettings(settings.Config);

                        //Start the App Pool again
                        if ((ap != null) && (ap.State == ObjectState.Stopped))
                        {
                            // Same bounded wait as the stop loop: at most about 5.1 s, and it
                            // continues whether or not the pool has started.
                            ap.Start();
                            int from = 0;
                            while (ap.State != ObjectState.Started)
                            {
                                if (from > 5000)
                                    break;
                                System.Threading.Thread.Sleep(100);
                                from += 100;
                            }
                        }
                        // The configuration edits above (logon method, pool name, authentication)
                        // are written to IIS only here, after the pool has been restarted.
                        srvmgr.CommitChanges();

                        Lgr.LogInfo("Pool and Auth Update Successful");
                    }
                    catch (Exception e)
                    {
                        Lgr.LogError("Error Updating App Pool and/or Auth for Application: " + e.Message, e);
                        // Restarts without waiting. Returning here skips the outer success log and
                        // the outer catch.
                        if ((ap != null) && (ap.State == ObjectState.Stopped))
                            ap.Start();
                        return false;
                    }
                }


                Lgr.LogInfo("Settings Saved Successfully.");
                resp = true;
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error Saving Settings: " + ex.Message, ex);
                resp = false;
            }

            return resp;
        }
        }

    }
