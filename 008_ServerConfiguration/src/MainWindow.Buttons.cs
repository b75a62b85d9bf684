/*
 * Routes the main window's button clicks: upgrade asks for Yes/No confirmation, logs the choice
 * and passes the active object to UpgradeApplication for two item types; help opens a page picked
 * by the product switch; exit ends the application; register calls Register. An edit-mode flag is
 * kept too.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Windows;
using log4net;
using Telerik.Windows.Controls;
using IWshRuntimeLibrary;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            // Only a No answer returns early; the dialog offers just Yes or No, so anything else
            // counts as consent.
            if (MessageBox.Show("Are you sure you want to update this application?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
            {
                Lgr.LogInfo("User chose not to upgrade.");
                return;
            }
            else
            {
                Lgr.LogInfo("User chose to upgrade.");
                // For any other item type the consent is logged but nothing is upgraded.
                if (ActiveObject.ItemType == ItemType.ES || ActiveObject.ItemType == ItemType.TM1Connect)
                {
                    Lgr.LogInfo("Preparing to upgrade application...");
                    UpgradeApplication(ActiveObject);
                }
            }
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Lower-casing makes the match case-insensitive; an unmatched switch opens nothing.
            if (Globals.ProductSwitch.ToLower() == "es")
            { System.Diagnostics.Process.Start("http://www.producthelp.example/ES4Help/index.htm"); }
            else if (Globals.ProductSwitch.ToLower() == "tm1connect")
            { System.Diagnostics.Process.Start("http://www.producthelp.example/TM1Connect4Help/index.html"); }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole application, not only this window.
            System.Windows.Application.Current.Shutdown();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            Register();
        }

        private bool IsEditMode;

        public void SetEditMode(bool editMode)
        {
            IsEditMode = editMode;
        }
    }
}
