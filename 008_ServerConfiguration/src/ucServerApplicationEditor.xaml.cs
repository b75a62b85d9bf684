/*
 * Declares the state and control references for a WPF UserControl whose layout is grouped into IIS
 * configuration, TM1 connection and configuration test tabs, followed by navigation and close
 * buttons. The class keeps two separate Settings instances and two background workers. It also
 * exposes public flags and values that outside code can set or read. The layout fields give code
 * in the class direct access to the named controls on each tab.
 */
using log4net;
using log4net.Appender;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Microsoft.Web.Administration;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Diagnostics.Eventing.Reader;
using Telerik.Windows.Controls;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Security.Policy;
using Newtonsoft.Json.Linq;
using System.IO.Compression;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for ucServerApplicationEditor.xaml
    /// </summary>
    public partial class ucServerApplicationEditor : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Kept apart from settings, so the class can hold two independent Settings references at
        /// once; both are null until assigned.
        /// </summary>
        private Settings settingsDefaults;
        private Settings settings;

        #region Class Level Variable Declarations
        /// <summary>
        /// Neither worker is created in this declaration, so each stays null until it is assigned
        /// before use.
        /// </summary>
        private BackgroundWorker bw;
        private BackgroundWorker bw2;

        /// <summary>
        /// Auto-properties with public setters; both flags start as false, so any caller can switch
        /// the control's mode from outside.
        /// </summary>
        public bool IsEditing { get; set; }
        public bool IsFinishing { get; set; }
        /// <summary>
        /// Typed as dynamic, so member access on it is bound at run time and a missing member fails
        /// only when it is read.
        /// </summary>
        public dynamic sourceItem { get; set; }
        public string siteName { get; set; }
        #endregion

        #region Layout Elements
        /// <summary>
        /// Internal fields are reachable from any code in the same assembly, and each is null until
        /// it is assigned its element.
        /// </summary>
        internal System.Windows.Controls.TabControl TabContent;
        internal System.Windows.Controls.TabItem TabIISConfiguration;
        internal System.Windows.Controls.RadioButton IISIntegrated;
        internal System.Windows.Controls.RadioButton IISBasic;
        internal System.Windows.Controls.RadioButton IISAnonymous;
        internal System.Windows.Controls.TextBox txtIISVirtualDirectory;
        internal System.Windows.Controls.TextBox txtIISPhysicalDirectory;
        internal System.Windows.Controls.Button btnIISPhysicalDirectory;
        internal System.Windows.Controls.ComboBox ddlAppPools;
        internal System.Windows.Controls.TabItem TabTM1Connection;
        internal System.Windows.Controls.RadioButton TM1NativeAPI;
        internal System.Windows.Controls.RadioButton TM1ODataAPI;
        internal System.Windows.Controls.Grid TM1ConnectionODataPanel;
        internal System.Windows.Controls.TextBox txtTM1ODataURL;
        internal System.Windows.Controls.Grid TM1ConnectionNativePanel;
        internal System.Windows.Controls.TextBox txtTM1AdminHost;
        internal System.Windows.Controls.TextBox txtTM1ServerName;
        internal System.Windows.Controls.TextBox txtSSLCertId;
        internal System.Windows.Controls.StackPanel TM1ConnectionNativePanel2;
        internal System.Windows.Controls.TextBox txtTM1InstallDirectory;
        internal System.Windows.Controls.Button btnTM1InstallationDirectory;
        internal System.Windows.Controls.TextBox txtSSLCertFilePath;
        internal System.Windows.Controls.Button btnSSLCertFilePath;
        internal System.Windows.Controls.RadioButton TM1SecurityProvider;
        internal System.Windows.Controls.RadioButton CAMSecurityProvider;
        internal System.Windows.Controls.RadioButton Integrated;
        internal System.Windows.Controls.RadioButton Predefined;
        internal System.Windows.Controls.RadioButton UserPrompt;
        internal System.Windows.Controls.GroupBox gbUserCreds;
        internal System.Windows.Controls.Label lblUsername;
        internal System.Windows.Controls.TextBox txtUsername;
        internal System.Windows.Controls.Label lblPassword;
        internal System.Windows.Controls.Grid gridPassword;
        /// <summary>
        /// PasswordBox keeps its text out of data binding because its Password property is not a
        /// dependency property, so the entered value has to be read through this field reference.
        /// </summary>
        internal System.Windows.Controls.PasswordBox txtPassword;
        internal System.Windows.Controls.GroupBox gbAdminCreds;
        internal System.Windows.Controls.Label lblTM1AdminUsername;
        internal System.Windows.Controls.TextBox txtAdminUsername;
        internal System.Windows.Controls.Label lblTM1AdminPassword;
        internal System.Windows.Controls.Grid gridAdminPassword;
        /// <summary>
        /// Held separately from txtPassword, so the admin credentials and the user credentials are
        /// read from different controls.
        /// </summary>
        internal System.Windows.Controls.PasswordBox txtAdminPassword;
        internal System.Windows.Controls.GroupBox gbCAMNamespace;
        internal System.Windows.Controls.TextBox txtCAMNamespace;
        internal System.Windows.Controls.TabItem TabConfigurationTest;
        internal System.Windows.Controls.DataGrid TestsGrid;
        internal System.Windows.Controls.Button btnTestConnection;
        internal System.Windows.Controls.Button btnRunAllTests;
        internal System.Windows.Controls.Button btnBack;
        internal System.Windows.Controls.Button btnNext;
        internal System.Windows.Controls.Button btnFinish;
        internal System.Windows.Controls.Button btnClose;
        internal System.Windows.Controls.Button btnCancel;
        #endregion
    }
}
