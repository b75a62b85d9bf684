/*
 * Handles the Add button by reading the item selected in the IIS tree view and opening a matching
 * editor control in the main content grid. Server or Sites nodes open a site editor. Data agent
 * nodes open a data agent editor. Site or application nodes open an application editor and insert
 * a temporary "Add New" node. Application pool nodes open a pool editor. Only one branch runs per
 * click, and exceptions are logged, not rethrown.
 */
namespace ServerConfiguration
{
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow 
    {
        private void btnAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ActiveObject = IISTreeView.SelectedItem;
            SetButtonVisibility(ItemType.None);

            try
            {
                if (ActiveObject.ItemType == ItemType.Server || ActiveObject.ItemType == ItemType.Sites)
                {
                    siteEditor = new ucSiteEditor("", false);
                    MainContentGrid.Children.Add(siteEditor);
                    SetControlVisibility(siteEditor);
                    return;
                }

                if (ActiveObject.ItemType == ItemType.DataAgents || ActiveObject.ItemType == ItemType.TM1ConnectServer)
                {
                    dataAgentEditor = new ucDataAgentEditor(null, false);
                    MainContentGrid.Children.Add(dataAgentEditor);
                    SetControlVisibility(dataAgentEditor);
                    IISTreeView.SelectItemByPath(Globals.AgentsPath, "/");
                    return;
                }

                if (ActiveObject.ItemType == ItemType.Site || ActiveObject.ItemType == ItemType.ES || ActiveObject.ItemType == ItemType.TM1Connect || ActiveObject.ItemType == ItemType.Application)
                {
                    // The Add label's text picks the type: "New ES" upper-cases to "NEW ES" and
                    // gives ES, while any other text gives TM1Connect.
                    ItemType appType = (ItemType)(lblAdd.Content.ToString().ToUpper() == "NEW ES" ? ItemType.ES : ItemType.TM1Connect);
                    serverApplicationEditor = new ucServerApplicationEditor(ActiveObject, false, appType);
                    MainContentGrid.Children.Add(serverApplicationEditor);
                    SetControlVisibility(serverApplicationEditor);
                    Globals.NewInstanceType = ItemType.TM1Connect;

                    // The selected item is typed dynamic because it may be a site
                    // (ApplicationItems, Name) or an application-level node (Children, SiteName,
                    // VirtualPath), so these members are resolved at run time.
                    dynamic o = IISTreeView.SelectedItem;
                    ApplicationItem item = new ApplicationItem();
                    item.ItemType = ItemType.Temporary;
                    item.IconImage = IIS.GetIconImagePath(ItemType.Temporary);

                    Globals.AddingNew = true;
                    item.IsExpanded = true;
                    item.Name = "Add New";
                    string itemPath = "";

                    // For site "Default" the path becomes WebSitesPath + "Default/Add New". Other
                    // nodes also append their virtual path, and only they store the result in
                    // AddNewPath.
                    if (o.ItemType == ItemType.Site)
                    {
                        o.ApplicationItems.Add(item);
                        itemPath = Globals.WebSitesPath + o.Name + "/" + "Add New";
                    }
                    else
                    {
                        o.Children.Add(item);
                        itemPath = Globals.WebSitesPath + o.SiteName + o.VirtualPath + "/" + "Add New";
                        Globals.AddNewPath = itemPath;
                    }

                    // Selecting the placeholder by its path moves the tree's selection onto the
                    // new node.
                    IISTreeView.SelectItemByPath(itemPath, "/");
                    return;
                }

                if (ActiveObject.ItemType == ItemType.ApplicationPools)
                {
                    applicationPoolEditor = new ucApplicationPoolEditor(false);
                    MainContentGrid.Children.Add(applicationPoolEditor);
                    SetControlVisibility(applicationPoolEditor);
                }
            }
            catch (System.Exception ex)
            {
                Lgr.LogError("Error in btnAdd_Click: " + ex.Message, ex);
            }
        }
    }
}
