/*
 * Builds the rows of the editor's tests grid. Each row is one configuration check with a type, a
 * target, a description, and the shared imgTest image as its result. Targets come from the form's
 * current field values and, for the web check, from the IIS site behind sourceItem.
 * PopulateTestsGrid fills ConfigTests in a fixed order and binds it to TestsGrid at the end. Each
 * row is built inside its own try block, so an exception logs through Lgr and loses only that row;
 * the outer block logs anything that escapes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.Administration;
using Newtonsoft.Json;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for ucServerApplicationEditor.xaml
    /// </summary>
    public partial class ucServerApplicationEditor : UserControl
    {
        private void PopulateTestsGrid()
        {
            try
            {
                // A fresh list on every call keeps repeated calls from piling up rows, and
                // TestsGrid receives the new reference when it is bound at the end.
                ConfigTests = new List<ConfigTest>();
                try
                {
                    ConfigTest ct1 = new ConfigTest();
                    ct1.TestType = "Physical Directory";
                    ct1.Target = txtIISPhysicalDirectory.Text;
                    ct1.Description = "Check directory access and server installation";
                    ct1.Result = imgTest;
                    ConfigTests.Add(ct1);
                }
                catch (Exception exc)
                {
                    Lgr.LogError("Error Populating Test 0: " + exc.Message, exc);
                }
                try
                {
                    ConfigTest ct2 = new ConfigTest();
                    ct2.TestType = "IIS Pool";
                    // When the pool box is empty or only whitespace, Target is left unassigned
                    // rather than set to blank text.
                    if (!String.IsNullOrEmpty(ddlAppPools.Text.Trim()))
                    {
                        ct2.Target = ddlAppPools.Text;
                    }
                    ct2.Description = "Check pool creation and attributes";
                    ct2.Result = imgTest;
                    ConfigTests.Add(ct2);
                }
                catch (Exception exc)
                {
                    Lgr.LogError("Error Populating Test 1: " + exc.Message, exc);
                }
                try
                {
                    ConfigTest ct3 = new ConfigTest();
                    ct3.TestType = "Configuration Directory";
                    // Derives the data folder from the physical directory. For example,
                    // "C:\inetpub\esweb\" loses its trailing backslash, giving "C:\inetpub\esweb".
                    // Removing "\esweb" then gives "C:\inetpub", and appending the suffix gives
                    // "C:\inetpub\ESWebData". Replace is case-sensitive and removes every
                    // occurrence.
                    string directory = txtIISPhysicalDirectory.Text;
                    if (directory.Trim().EndsWith("\\"))
                    {
                        directory = directory.Remove(directory.LastIndexOf("\\"));
                    }
                    directory = directory.Replace("\\esweb", "") + "\\ESWebData"; 
                    ct3.Target = directory;
                    ct3.Description = "Check directory creation and access";
                    ct3.Result = imgTest;
                    ConfigTests.Add(ct3);
                }
                catch (Exception exc)
                {
                    Lgr.LogError("Error Populating Test 2: " + exc.Message, exc);
                }
                try
                {
                    ConfigTest ct5 = new ConfigTest();
                    ct5.TestType = "TM1 SSL Cert File Directory";
                    ct5.Target = txtSSLCertFilePath.Text;
                    ct5.Description = "Verify TM1 SSL Certicate";
                    ct5.Result = imgTest;
                    ConfigTests.Add(ct5);
                }
                catch (Exception exc)
                {
                    Lgr.LogError("Error Populating Test 4: " + exc.Message, exc);
                }
                try
                {
                    ConfigTest ct6 = new ConfigTest();
                    ct6.TestType = "TM1 Install Directory";
                    ct6.Target = txtTM1InstallDirectory.Text;
                    ct6.Description = "Verify TM1 Installation files";
                    ct6.Result = imgTest;
                    ConfigTests.Add(ct6);
                }
                catch (Exception exc)
                {
                    Lgr.LogError("Error Populating Test 5: " + exc.Message, exc);
                }
                try
                {
                    ConfigTest ct7 = new ConfigTest();
                    ct7.TestType = "TM1 Connection";
                    // IsChecked is a nullable bool, and Convert.ToBoolean turns a boxed null into
                    // false. So an unchecked or indeterminate box selects the OData URL instead of
                    // the server name.
                    if (Convert.ToBoolean(TM1NativeAPI.IsChecked))
                    {
                        ct7.Target = txtTM1ServerName.Text.Trim();
                    }
                    else
                    {
                        ct7.Target = txtTM1ODataURL.Text.Trim();
                    }
                    ct7.Description = "Check TM1 connectivity";
                    ct7.Result = imgTest;
                    ConfigTests.Add(ct7);
                }
                catch (Exception exc)
                {
                    Lgr.LogError("Error Populating Test 6: " + exc.Message, exc);
                }
                // This row is created before its try block, but it is only added to the list after
                // its target has been built successfully.
                ConfigTest ct8 = new ConfigTest();
                ct8.TestType = "Web Connection";
                try
                {
                    if (sourceItem != null)
                    {                       
                        // A Site item is looked up by its own name; any other item type is looked
                        // up by the name of the site that contains it.
                        Site sSite = IISMgr.GetExistingSite(sourceItem.ItemType == ItemType.Site ? sourceItem.Name : sourceItem.SiteName);
                        string portNumber = "";
                        foreach (Binding b in sSite.Bindings)
                        {
                            if (b.Protocol != null && b.Protocol == "http")
                            {
                                if (b.EndPoint != null)
                                {
                                    portNumber = b.EndPoint.Port.ToString();
                                    break;
                                }
                            }
                        }
                        string sTestTarget1 = "";
                        // For a site, the virtual directory text is appended directly after the
                        // port.
                        if (sourceItem.ItemType == ItemType.Site)
                        {
                            sTestTarget1 = "http://" + Globals.Host + ":" + portNumber + "/" + txtIISVirtualDirectory.Text.Trim();
                        }
                        else if(sourceItem.VirtualPath == txtIISVirtualDirectory.Text ||
                            sourceItem.VirtualPath.Remove(0, 1) == txtIISVirtualDirectory.Text ||
                            sourceItem.VirtualPath.Remove(0, sourceItem.VirtualPath.LastIndexOf("/") + 1) == txtIISVirtualDirectory.Text)
                        {
                            sTestTarget1 = "http://" + Globals.Host + ":" + portNumber + sourceItem.VirtualPath;
                        }
                        else
                        {
                            // When creating a new item, the text names a child under sourceItem's
                            // path. When editing, it is treated as the item's own name, so only
                            // the existing path is used.
                            if(!IsEditing)
                            {
                                sTestTarget1 = "http://" + Globals.Host + ":" + portNumber + sourceItem.VirtualPath + "/" + txtIISVirtualDirectory.Text;
                            }
                            else
                            {
                                sTestTarget1 = "http://" + Globals.Host + ":" + portNumber + sourceItem.VirtualPath;
                            }
                        }
                        ct8.Target = sTestTarget1;                   
                    }
                    else
                    {
                        // Without a source item there is no site to read a port from, so the row
                        // shows a status message instead of a URL.
                        ct8.Target = "Server Not Yet Installed";
                    }
                    ct8.Description = "Check web connectivity";
                    ct8.Result = imgTest;
                    ConfigTests.Add(ct8);
                }
                catch (Exception exc)
                {
                    // An exception from the IIS lookup or the path tests lands here, leaving this
                    // row out of the grid.
                    Lgr.LogError("Error Populating Test 9: " + exc.Message, exc);
                }
                try
                {
                    ConfigTest ct10 = new ConfigTest();
                    ct10.TestType = "Web Configuration";
                    // Chooses a Web.config location by folder layout. A path that contains "esweb"
                    // (case-sensitive) is taken as the web folder itself. A TM1Connect instance
                    // nests the file under "Web\esweb". Any other path nests it under "esweb".
                    if (txtIISPhysicalDirectory.Text.Contains("esweb"))
                    {
                        ct10.Target = txtIISPhysicalDirectory.Text + "\\Web.config";
                    }
                    else if(Globals.NewInstanceType == ItemType.TM1Connect)
                    {
                        ct10.Target = txtIISPhysicalDirectory.Text + "\\Web\\esweb\\Web.config";
                    }
                    else
                    {
                        ct10.Target = txtIISPhysicalDirectory.Text + "\\esweb\\Web.config";
                    }
                    ct10.Description = "Check web configuration settings and access";
                    ct10.Result = imgTest;
                    ConfigTests.Add(ct10);
                }
                catch (Exception exc)
                {
                    Lgr.LogError("Error Populating Test 10: " + exc.Message, exc);
                }
                try
                {
                    ConfigTest ct11 = new ConfigTest();
                    ct11.TestType = "Software Environment";
                    // These three environment checks have no target, so an empty string is shown
                    // in the grid.
                    ct11.Target = "";
                    ct11.Description = "Check prerequisite software availability";
                    ct11.Result = imgTest;
                    ConfigTests.Add(ct11);
                }
                catch (Exception exc)
                {
                    Lgr.LogError("Error Populating Test 12: " + exc.Message, exc);
                }
                try
                {
                    ConfigTest ct12 = new ConfigTest();
                    ct12.TestType = "Windows Features";
                    ct12.Target = "";
                    ct12.Description = "Check .NET Environment";
                    ct12.Result = imgTest;
                    ConfigTests.Add(ct12);
                }
                catch (Exception exc)
                {
                    Lgr.LogError("Error Populating Test 13: " + exc.Message, exc);
                }
                try
                {
                    ConfigTest ct13 = new ConfigTest();
                    ct13.TestType = "IIS Autostart Configuration";
                    ct13.Target = "";
                    ct13.Description = "Check .NET Environment";
                    ct13.Result = imgTest;
                    ConfigTests.Add(ct13);
                }
                catch (Exception exc)
                {
                    Lgr.LogError("Error Populating Test 14: " + exc.Message, exc);
                }
                // Binding happens after all rows are added, so the grid shows whichever rows were
                // built without error.
                TestsGrid.ItemsSource = ConfigTests;
            }
            catch (Exception exc)
            {
                // This catches failures outside the per-row blocks, such as the binding itself.
                // The grid then keeps its previous source.
                Lgr.LogError(exc.Message, exc);
            }
        }
    } // end class
}// end namespace
