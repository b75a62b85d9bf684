/*
 * Part of the main window class that keeps static references to the list controls and a
 * dynamically typed active object whose setter writes a debug log entry.
 */
using RenneNia;
using MahApps.Metro.Controls;
using System;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        public static ucServerApplicationList serverApplicationList;
        public static ucApplicationPoolList poolList;

        private static dynamic _activeObject;

        /// <summary>
        /// Typed dynamic, so ItemType and Name are resolved only at run time; an object lacking
        /// either member throws, which the setter catches and logs.
        /// </summary>
        public static dynamic ActiveObject
        {
            get
            {
                return _activeObject;
            }
            set
            {
                // Stored before logging, so a failure while logging still leaves the new value in
                // place.
                _activeObject = value;
                try
                {
                    // Setting null clears the active object without writing a log entry.
                    if (_activeObject != null)
                    {
                        Lgr.LogDebug("ActiveObject: Type: " + _activeObject.ItemType.ToString() + ". Name: " + _activeObject.Name.ToString(), null);
                    }
                }
                catch (Exception ex)
                {
                    Lgr.LogDebug(ex.Message, ex);
                }
            }
        }

        public ucApplicationPoolEditor applicationPoolEditor;
        public static ucDataAgentList dataAgentList;

        bool IsRegistered;
        bool IsExpired;
        int trialDaysLeft;


        private UserSettings userSettings;

        public bool IsDataAgentOnly;
    }
}
