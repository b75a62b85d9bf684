/*
 * Copies settings from an existing web application's Web.config into the default connection of the
 * settings built for the given item, then saves them. The dynamic activeObject supplies the item
 * type and physical path; Globals.NewInstanceType is set from it, and Globals.Host selects which
 * connection string to read. The admin login and password come from appSettings, and seven
 * positional fields come from the matching connection string. Errors are logged rather than
 * thrown, and a config with no appSettings element ends the method without saving.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Xml;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Microsoft.Win32;
using System.Windows.Threading;

using ESObjects;

using Newtonsoft.Json;

using System.Security.Principal;
using System.Security.AccessControl;
using System.Windows.Controls.Primitives;
using MahApps.Metro;
using MahApps.Metro.Controls;
using System.Xml.Serialization;

using Path = System.IO.Path;
using log4net.Core;
using log4net.Repository.Hierarchy;
using System.Xml.XPath;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private void MigrateSettings(dynamic activeObject)
        {
            try
            {
                Lgr.LogInfo("Migrating Settings...");
                Globals.NewInstanceType = activeObject.ItemType;
                string webDirectory = activeObject.PhysicalPath;
                // The admin and connection fields below are written into
                // Config.Connections.Default of this object, and its Config is what gets saved at
                // the end.
                Settings fromReg = new Settings(activeObject.ItemType, activeObject);
                var applicationSettings = fromReg.Config.Connections.Default;
                // The ESWeb subfolder is tried first; the root Web.config is used only when that
                // file does not exist.
                string file = Path.Combine(webDirectory, @"ESWeb\Web.config");
                if (!File.Exists(file))
                {
                    file = Path.Combine(webDirectory, @"Web.config");
                }
                XmlDocument configXml = new XmlDocument();
                configXml.Load(file);

                XmlElement appSettings = null;
                try
                {
                    appSettings = (XmlElement)configXml.GetElementsByTagName("appSettings")[0];
                }
                catch (Exception ex)
                {
                    Lgr.LogError(ex.Message, ex);
                }
                // Without appSettings nothing is migrated and SaveSettings is never reached.
                if (appSettings == null)
                    return;

                XmlNodeList appSettingNodes = appSettings.GetElementsByTagName("add");

                foreach (XmlNode appSetting in appSettingNodes)
                {
                    // Only the first add element whose key is AdminLogin is used; reaching a node
                    // with no attributes ends this search and leaves AdminUsername unchanged.
                    if (appSetting.Attributes == null || appSetting.Attributes["key"].Value == "AdminLogin")
                    {
                        if (appSetting.Attributes == null) break;
                        applicationSettings.AdminUsername = appSetting.Attributes["value"].Value;
                        break;
                    }
                }


                // This second pass looks for AdminPassword on its own, skipping nodes without
                // attributes instead of stopping.
                foreach (XmlNode appSetting in appSettingNodes)
                {
                    if (appSetting.Attributes != null && appSetting.Attributes["key"].Value == "AdminPassword")
                    {
                        applicationSettings.AdminPassword = appSetting.Attributes["value"].Value;
                        break;
                    }
                }


                // A missing connectionStrings element gives null here, so the whole
                // connection-string block is skipped.
                var connectionStrings = (XmlElement)configXml.GetElementsByTagName("connectionStrings")[0];
                if (connectionStrings != null && connectionStrings.ChildNodes.Count > 0)
                {
                    XmlElement addElement = null;
                    foreach (XmlNode c in connectionStrings.ChildNodes)
                    {
                        if (c.NodeType.ToString().ToLower() == "comment")
                            continue;
                        // The entry is picked by its name attribute matching Globals.Host,
                        // ignoring case under the current culture.
                        if (c.Attributes != null && c.Attributes["name"] != null && string.Equals(c.Attributes["name"].Value, Globals.Host, StringComparison.CurrentCultureIgnoreCase))
                        {
                            addElement = (XmlElement)c;
                            break;
                        }
                    }
                    if (addElement != null)
                    {
                        XmlAttribute connectionStringAttribute = addElement.Attributes["connectionString"];
                        if (connectionStringAttribute != null)
                        {
                            string[] csValues = connectionStringAttribute.Value.Split(';');
                            // The value must split into exactly seven fields, in the order server,
                            // auth mode, admin host, username, password, cert file, cert ID. For
                            // example, "srv;single;host;u;p;c.pem;id" gives AuthenticationMethod
                            // "Predefined". Any other count leaves every connection field
                            // unchanged.
                            if (csValues.Length == 7)
                            {
                                applicationSettings.TM1ServerName = csValues[0];
                                string authMethod = "";
                                // A mode other than "integrated" or "single" (case-sensitive)
                                // stores an empty AuthenticationMethod.
                                if (csValues[1] == "integrated")
                                {
                                    authMethod = "Integrated";
                                }
                                else if (csValues[1] == "single")
                                {
                                    authMethod = "Predefined";
                                }
                                applicationSettings.AuthenticationMethod = authMethod;

                                applicationSettings.TM1AdminHost = csValues[2];
                                applicationSettings.Username = csValues[3];
                                applicationSettings.Password = csValues[4];
                                applicationSettings.CertFile = csValues[5];
                                applicationSettings.CertID = csValues[6];

                                // The install directory does not come from the config file; it is
                                // looked up separately.
                                applicationSettings.TM1InstallDirectory = WebDirectory.GetTM1InstallDirectory();
                            }
                        }
                    }
                }
                // Saving happens whenever appSettings exists, even if no key or connection string
                // matched.
                fromReg.SaveSettings(fromReg.Config);
                Lgr.LogInfo("MigrateSettings: Success");
            }
            catch (Exception ex)
            {
                Lgr.LogError("Error in MigrateSettings: " + ex.Message, ex);
            }
        }
    }
}
