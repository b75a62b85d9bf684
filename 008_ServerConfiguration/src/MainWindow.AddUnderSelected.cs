/*
 * When the selected tree node is a site, application, ES or TM1Connect item, the handler opens an
 * editor for a new ES instance and hides the buttons. It then adds a temporary, expanded "Add New"
 * node under the selected node and selects that node by path. Site nodes take the new node in
 * ApplicationItems and other nodes in Children, so the path is built differently for each.
 */
using System;
using System.Runtime.CompilerServices;
using Telerik.Windows.Controls;
using System.Xml.XPath;
using Microsoft.Web.Administration;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using System.ServiceProcess;



namespace ServerConfiguration
{
    public partial class MainWindow 
    {
        #region events

        private void btnAdd2_Click(object sender, RoutedEventArgs e)
        {
            ActiveObject = this.IISTreeView.SelectedItem;
            ItemType it = ((dynamic)ActiveObject).ItemType;
            // For any other item type the handler does nothing.
            if (it == ItemType.Site || it == ItemType.Application || it == ItemType.ES || it == ItemType.TM1Connect)
            {
                serverApplicationEditor = new ucServerApplicationEditor((dynamic)ActiveObject, false, ItemType.ES);
                MainContentGrid.Children.Add(serverApplicationEditor);
                SetControlVisibility(serverApplicationEditor);

                SetButtonVisibility(ItemType.None);
                Globals.NewInstanceType = ItemType.ES;
                dynamic aNode = IISTreeView.SelectedItem;

                var newNode = new ApplicationItem() { ItemType = ItemType.Temporary };
                newNode.IconImage = IIS.GetIconImagePath(ItemType.Temporary);

                Globals.AddingNew = true;
                newNode.IsExpanded = true;
                newNode.Name = "Add New";
                String key = "";

                if (aNode.ItemType == ItemType.Site)
                {
                    aNode.ApplicationItems.Add(newNode);
                    // For a site named Default the key is WebSitesPath followed by "Default/Add
                    // New".
                    key = Globals.WebSitesPath + aNode.Name + "/Add New";
                }
                else
                {
                    aNode.Children.Add(newNode);
                     // For an application node, SiteName and VirtualPath place the new node under
                     // that application's path.
                     key = Globals.WebSitesPath + aNode.SiteName + aNode.VirtualPath + "/Add New";

                }
                // The key ends in "/Add New", which matches the new node's Name.
                IISTreeView.SelectItemByPath(key, "/");
            }
        }
        #endregion
    }
}
