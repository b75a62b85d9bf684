/*
 * Finishes adding or editing a server application in the editor. On a call made while IsEditing is
 * false, it picks a parent (the active application or site, else the default site), creates the
 * server application with the chosen authentication, pool and paths, and adds web shortcuts. It
 * then refreshes the main window's tree, selects the new node and creates a Settings object for
 * the new item. Every call that gets past creation then saves the UI values against the active
 * object's physical path and sets IsEditing. Because of that flag, later calls only save.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.ServiceProcess;
using System.Windows.Threading;
using Microsoft.Win32;
using Telerik.Windows.Controls;


namespace ServerConfiguration
{
    public partial class ucServerApplicationEditor : UserControl
    {
        private void FinalizeApplicationEditing()
        {
            // Creation runs only while IsEditing is false; after the first successful pass, calls
            // go straight to the save.
            if (!IsEditing)
            {
                try
                {
                    ApplicationItem newitem = new ApplicationItem();
                    newitem.ItemType = Globals.NewInstanceType;
                    newitem.PhysicalPath = this.txtIISPhysicalDirectory.Text;
                    // Only an active application or site becomes the parent; any other active
                    // object leaves sourceItem as it already was.
                    if ((MainWindow.ActiveObject != null && MainWindow.ActiveObject.GetType() == typeof(ApplicationItem)) || (MainWindow.ActiveObject != null && MainWindow.ActiveObject.GetType() == typeof(SiteItem)))
                        sourceItem = MainWindow.ActiveObject;
                    string physicalPath = "";
                    string ApplicationPath = "/" + this.txtIISVirtualDirectory.Text;
                    // With no parent found, the application goes under a site item named after the
                    // default site.
                    if (sourceItem == null)
                    {
                        sourceItem = new SiteItem();
                        sourceItem.ItemType = ItemType.Site;
                        sourceItem.Name = IISMgr.GetDefaultSite().Name;
                    }
                    WebDirectory.AuthenticationType authenticationType = WebDirectory.AuthenticationType.Anonymous;
                    if (IISIntegrated.IsChecked == true)
                        authenticationType = WebDirectory.AuthenticationType.Integrated;
                    // Basic is checked last, so it wins if both boxes are checked; neither checked
                    // leaves Anonymous.
                    if (this.IISBasic.IsChecked == true)
                        authenticationType = WebDirectory.AuthenticationType.Basic;

                    string fullAppPath = string.Empty;
                    string newAppPath = this.txtIISPhysicalDirectory.Text;
                    // Only the path passed to creation gets the suffix, for example C:\Apps\X
                    // becomes C:\Apps\X\Web; newitem.PhysicalPath keeps the typed text.
                    if (Globals.NewInstanceType == ItemType.TM1Connect) newAppPath += @"\Web";
                    string iisAppPool = this.ddlAppPools.Text.Trim();
                    // An empty pool choice falls back to the virtual directory name as the pool
                    // name.
                    if (string.IsNullOrEmpty(iisAppPool)) iisAppPool = this.txtIISVirtualDirectory.Text;
                    string fullPhysicalPath = Path.Combine(WebDirectory.DALRIVIKProgramDir, Globals.GetProductNameByType(Globals.NewInstanceType));                 

                    if (sourceItem.ItemType == ItemType.Site)
                    {
                        WebDirectory.CreateServerApplication(sourceItem.Name, ApplicationPath, newAppPath, fullPhysicalPath, iisAppPool, authenticationType, true);
                        // physicalPath is the slash-separated tree path used below to find and
                        // select the new node.
                        physicalPath = Globals.WebSitesPath + sourceItem.Name + "/" + ApplicationPath;
                        fullAppPath = sourceItem.Name;
                    }
                    else
                    {
                        // Under an application, the new virtual path is the parent's VirtualPath,
                        // a slash, then the typed name.
                        WebDirectory.CreateServerApplication(sourceItem.SiteName, sourceItem.VirtualPath + "/" + this.txtIISVirtualDirectory.Text, newAppPath, fullPhysicalPath, iisAppPool, authenticationType, true);
                        physicalPath = Globals.WebSitesPath + sourceItem.SiteName + "/" + sourceItem.VirtualPath + "/" + this.txtIISVirtualDirectory.Text;
                        fullAppPath = sourceItem.SiteName;
                    }

                    // Create shortcuts
                    string title = string.Empty;
                    string descr = string.Empty;
                    // Other item types leave title and descr empty, giving a shortcut name such as
                    // " Manager (app)".
                    if (Globals.NewInstanceType == ItemType.ES)
                    {
                        title = "ES";
                        descr = "Enterprise Services";
                    }
                    else if (Globals.NewInstanceType == ItemType.TM1Connect)
                    {
                        title = "TM1Connect";
                        descr = "TM1Connect";
                    }
                    CreateWebShortcuts(title + " Manager (" + this.txtIISVirtualDirectory.Text + ")", CreateUrl(fullAppPath), descr);
                    // The new item stays active unless its tree node is found below.
                    MainWindow.ActiveObject = newitem;

                    MainWindow mw = (MainWindow)Window.GetWindow(this);
                    // Without a hosting MainWindow, the tree refresh and node selection are
                    // skipped, and newitem stays active.
                    if (mw != null)
                    {
                        mw.RefreshTree();
                        this.txtIISPhysicalDirectory.IsEnabled = false;
                        this.txtIISVirtualDirectory.IsEnabled = false;
                        this.btnIISPhysicalDirectory.IsEnabled = false;

                        // The node's item is cast to ApplicationItem, so a match here must hold an
                        // application.
                        RadTreeViewItem theitem = mw.IISTreeView.GetItemByPath(physicalPath, "/");
                        if (theitem != null)
                        {
                            MainWindow.ActiveObject = (object)theitem.Item;
                            Globals.LastViewedApplication = (ApplicationItem)theitem.Item;
                            Globals.LastViewedApplication.KeepVisible = true;
                            theitem.IsSelected = true;
                        } 
                    }

                    // Create settings for new application
                    Globals.AddingNew = true;
                    // AddingNew is set before the Settings object is built from the new item and
                    // its type.
                    settings = new Settings((ItemType)newitem.ItemType, newitem);

                }
                catch (Exception ex)
                {
                    // Errors are logged and the settings save below is skipped.
                    Lgr.LogError(ex.Message, ex);
                    // Returning skips the save and leaves IsEditing false, so the next call
                    // attempts creation again.
                    return;
                }
            }
            // Save the current app settings
            SaveSettingsFromUI(settings, MainWindow.ActiveObject.PhysicalPath);

            IsEditing = true;
        }
    }
}
