/*
 * When the IIS tree view finishes loading, this picks a starting selection. In data-agent-only
 * mode it selects the tree node one level above the agents path. Otherwise it makes sure the
 * active object is a site or application, falling back to the default IIS site. Any exception is
 * logged at debug level and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Windows.Media.Effects;
using MahApps.Metro.Controls;
using System.Windows.Threading;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using System.Collections.Concurrent;
using Microsoft.Web.Administration;

namespace ServerConfiguration
{
    public partial class MainWindow : MetroWindow
    {

        private void IISTreeView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsDataAgentOnly)
                {
                    // Cuts AgentsPath at its last '/' (for example "x/y/z" becomes "x/y") and
                    // looks that path up using '/' as separator. A path with no '/' makes
                    // Remove(-1) throw, which ends in the catch below.
                    var item =  IISTreeView.GetItemByPath(Globals.AgentsPath.Remove(Globals.AgentsPath.LastIndexOf('/')),"/");
                    if (item != null)
                        item.IsSelected = true;
                    
                }
                else
                if (ActiveObject == null || (ActiveObject.GetType() != typeof(ApplicationItem) && ActiveObject.GetType() != typeof(SiteItem)))
                {
                    // The exact GetType comparison above means subclasses of SiteItem or
                    // ApplicationItem are also replaced by this default-site item.
                    Site defaultSite = IISMgr.GetDefaultSite();
                    SiteItem aItem = new SiteItem();
                    aItem.Name = defaultSite.Name;
                    // The full path is the web-sites root plus the site name, and Key reuses that
                    // name.
                    aItem.IISFullPath = Globals.WebSitesPath + aItem.Name;
                    aItem.ItemType = ItemType.Site;
                    aItem.Key = aItem.Name;
                    
                    ActiveObject = aItem;
                    
                }

            }
            #region Exceptions
            catch (Exception ex)
            {
                Lgr.LogDebug("IISTreeView_Loaded: " + ex.Message, ex);
            }
            #endregion
        }

    }
}
