/*
 * Updates the main window's command ribbon so that its label texts and button visibilities match
 * the kind of tree item the user has selected. The ItemType passed in picks a case, and each case
 * reads the shared ActiveObject, the pool grid's selected row, the tree view's selected item and
 * the Globals install flags to build captions such as "EDIT POOL NAME". Cases set only some of the
 * buttons and labels, so whatever a case leaves alone keeps the state from the previous call. Any
 * exception is logged rather than thrown, and the ribbon keeps whatever had been set before it.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls;
using CSV = ServerConfiguration;


namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
 

    public partial class MainWindow : MetroWindow
    {
        //Determines what button text says and what buttons appear on the command ribbon
        public void SetButtonVisibility(ItemType type)
        {
            // Every case runs inside this try, so a failure partway through leaves the earlier
            // assignments in place and only logs the error.
            try
            {
                // No case resets all five buttons and their labels, so untouched controls carry
                // over from the last call; for example, DataAgents never sets btnUpgrade and
                // leaves it as it was.
                switch (type)
                {
                    case ItemType.ApplicationPools:
                    case ItemType.ApplicationPool:

                        lblAdd.Content = "NEW POOL"; //This is referring to the static text label above the button
                        btnAdd.Visibility = Visibility.Visible; //Declare visible or not
                        if (ActiveObject != null)
                        {
                            // ToUpper makes the match case-insensitive, so a node named
                            // "Application Pools" takes this branch and the captions use the row
                            // selected in the pool grid instead of the tree node.
                            if (ActiveObject.Name.ToUpper() == "APPLICATION POOLS") //first level item, use the pool selected in the grid
                            {
                                ApplicationPoolItem currentpool = (ApplicationPoolItem)poolList.PoolsGrid.SelectedItem;
                                // With no grid row selected, the edit and delete captions keep
                                // their previous text while both buttons are still shown below.
                                if (currentpool != null)
                                {
                                    //Set the labels and buttons
                                    lblEdit.Content = "EDIT POOL " + currentpool.Name.ToUpper().Replace("_", "__");
                                    lblDelete.Content = "DELETE POOL " + currentpool.Name.ToUpper().Replace("_", "__");
                                }
                            }
                            else
                            {
                                // Doubling each underscore stops WPF from treating "_" in label
                                // content as an access-key marker, so a pool named "app_1" becomes
                                // "APP__1" and displays as "APP_1".
                                lblEdit.Content = "EDIT POOL " + ActiveObject.Name.ToUpper().Replace("_", "__");
                                lblDelete.Content = "DELETE POOL " + ActiveObject.Name.ToUpper().Replace("_", "__");
                            }
                        }
                        else
                        {
                            // With no active object the captions carry no name, but Edit and
                            // Delete are still made visible.
                            lblEdit.Content = "EDIT POOL";
                            lblDelete.Content = "DELETE POOL";
                        }
                        btnEdit.Visibility = Visibility.Visible; //Declare visible or not
                        btnDelete.Visibility = Visibility.Visible; //Declare visible or not
                        btnAdd2.Visibility = Visibility.Collapsed; //Declare visible or not
                        btnUpgrade.Visibility = Visibility.Collapsed; //Declare visible or not
                        break;
                    case ItemType.DataAgents:
                        lblAdd.Content = "NEW SERVER CONNECTION";
                        btnAdd.Visibility = Visibility.Visible;
                        btnAdd2.Visibility = Visibility.Collapsed;
                        btnEdit.Visibility = Visibility.Collapsed;
                        btnDelete.Visibility = Visibility.Collapsed;
                        break;
                    case ItemType.TM1ConnectServer:
                    {
                        // Because x is dynamic, Name is resolved at run time; a selected item
                        // without a Name member, or no selection at all, throws here and the catch
                        // logs it before any button in this case changes.
                        dynamic x = IISTreeView.SelectedItem;
                        lblEdit.Content = "EDIT " + x.Name.ToUpper();
                        btnEdit.Visibility = Visibility.Visible;
                        lblAdd.Content = "NEW SERVER CONNECTION";
                        btnAdd.Visibility = Visibility.Visible;
                        btnAdd2.Visibility = Visibility.Collapsed;
                        lblDelete.Content = "DELETE  " + x.Name.ToUpper();
                        btnDelete.Visibility = Visibility.Visible;
                        btnUpgrade.Visibility = Visibility.Visible;
                        break;
                    }
                    case ItemType.Server:
                    case ItemType.Sites:
                        lblAdd.Content = "NEW SITE";
                        btnAdd.Visibility = Visibility.Visible;
                        btnAdd2.Visibility = Visibility.Collapsed;
                        btnEdit.Visibility = Visibility.Collapsed;
                        btnUpgrade.Visibility = Visibility.Collapsed;
                        btnDelete.Visibility = Visibility.Collapsed;
                        break;
                    case ItemType.Site:

                        // The three install flags are checked in order and the first true one
                        // wins; if none is true, this case leaves the add labels and buttons
                        // unchanged, unlike the Application case, which has an "ADD" fallback.
                        if (Globals.OnlyTM1ConnectInstalled)
                        {
                            lblAdd.Content = "NEW TM1CONNECT";
                            btnAdd.Visibility = Visibility.Visible;
                            btnAdd2.Visibility = Visibility.Collapsed;
                        }
                        else if (Globals.OnlyESInstalled)
                        {
                            lblAdd.Content = "NEW ES";
                            btnAdd.Visibility = Visibility.Visible;
                            btnAdd2.Visibility = Visibility.Collapsed;
                        }
                        else if (Globals.BothProductsInstalled)
                        {
                            lblAdd.Content = "NEW TM1CONNECT";
                            btnAdd.Visibility = Visibility.Visible;
                            lblAdd2.Content = "NEW ES";
                            btnAdd2.Visibility = Visibility.Visible;
                        }
                        btnEdit.Visibility = Visibility.Visible;
                        // A null ActiveObject leaves the edit and delete captions from the
                        // previous call, while both buttons are still shown.
                        if (ActiveObject != null)
                        {
                            //Set the labels and buttons
                            lblEdit.Content = "EDIT " + ActiveObject.Name.ToUpper().Replace("_", "__");
                            lblDelete.Content = "DELETE " + ActiveObject.Name.ToUpper().Replace("_", "__");
                        }
                        btnDelete.Visibility = Visibility.Visible;
                        btnUpgrade.Visibility = Visibility.Collapsed;
                        break;
                    // All five buttons are hidden, but their labels keep their last text for the
                    // next time a case shows them.
                    case ItemType.None:
                        btnEdit.Visibility = Visibility.Collapsed;
                        btnAdd.Visibility = Visibility.Collapsed;
                        btnAdd2.Visibility = Visibility.Collapsed;
                        btnDelete.Visibility = Visibility.Collapsed;
                        btnUpgrade.Visibility = Visibility.Collapsed;
                        break;
                    case ItemType.Application:
                    case ItemType.ES:
                    case ItemType.TM1Connect:
                    {
                        if (Globals.OnlyTM1ConnectInstalled)
                        {
                            lblAdd.Content = "NEW TM1CONNECT";
                            btnAdd.Visibility = Visibility.Visible;
                            btnAdd2.Visibility = Visibility.Collapsed;
                        }
                        else if (Globals.OnlyESInstalled)
                        {
                            lblAdd.Content = "NEW ES";
                            btnAdd.Visibility = Visibility.Visible;
                            btnAdd2.Visibility = Visibility.Collapsed;
                        }
                        else if (Globals.BothProductsInstalled)
                        {  
                            lblAdd.Content = "NEW TM1CONNECT";
                            btnAdd.Visibility = Visibility.Visible;
                            lblAdd2.Content = "NEW ES";
                            btnAdd2.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            // The fallback caption comes from Globals.ProductSwitch, so a value of
                            // "es" gives "ADD ES".
                            lblAdd.Content = "ADD " + Globals.ProductSwitch.ToUpper();
                            btnAdd.Visibility = Visibility.Visible;
                            btnAdd2.Visibility = Visibility.Collapsed;
                        }

                        // ActiveObject is used here without a null check, so a null throws after
                        // the add buttons are already set; this case names the item by Key rather
                        // than Name.
                        lblDelete.Content = "DELETE " + ActiveObject.Key.ToUpper().Replace("_", "__");
                        btnDelete.Visibility = Visibility.Visible;
                        // GetType is compared for an exact match, so an object of a type derived
                        // from ApplicationItem fails this test and falls through to the branch
                        // that hides both Edit and Upgrade.
                        if (type == ItemType.ES && ActiveObject.GetType() == typeof(ApplicationItem))
                        {
                            // A negative result from CompareVersions on the item's Version and
                            // Globals.VersionNumber shows Upgrade in place of Edit; any other
                            // result shows Edit with the item's key and hides Upgrade.
                            if (CSV.Utilities.CompareVersions(ActiveObject.Version, Globals.VersionNumber) < 0)
                            {
                                btnUpgrade.Visibility = Visibility.Visible;
                                btnEdit.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                lblEdit.Content = "EDIT " + ActiveObject.Key.ToUpper().Replace("_", "__");
                                btnEdit.Visibility = Visibility.Visible;
                                btnUpgrade.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            if (type == ItemType.TM1Connect && ActiveObject.GetType() == typeof(ApplicationItem))
                            {
                                // For TM1Connect, Upgrade is visible whatever the comparison
                                // returns; only the Edit button and its caption depend on the
                                // result.
                                if (CSV.Utilities.CompareVersions(ActiveObject.Version, Globals.VersionNumber) < 0)
                                {
                                    btnUpgrade.Visibility = Visibility.Visible;
                                    btnEdit.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    btnUpgrade.Visibility = Visibility.Visible;
                                    lblEdit.Content = "EDIT " + ActiveObject.Key.ToUpper().Replace("_", "__");
                                    btnEdit.Visibility = Visibility.Visible;
                                }
                            }
                            else
                            {
                                // Reached for the Application type, or for ES and TM1Connect when
                                // the active object is not exactly an ApplicationItem; neither
                                // Edit nor Upgrade is offered.
                                btnEdit.Visibility = Visibility.Collapsed;
                                btnUpgrade.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception object goes to the logger along with its message, so the details
                // are kept even though the user sees no error.
                Lgr.LogError("Error in SetButtonVisibility: " + ex.Message, ex);
            }
        }
    }
}
