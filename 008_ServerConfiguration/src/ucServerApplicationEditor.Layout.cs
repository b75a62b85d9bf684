/*
 * Builds the editor's whole interface in code: three tabs for IIS settings, TM1 connection and
 * configuration tests above a row of navigation buttons, with each control's events wired to
 * handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.ServiceProcess;
using Newtonsoft.Json;

using Microsoft.Win32;
using Microsoft.Web.Administration;
using log4net; 

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for ucServerApplicationEditor.xaml
    /// </summary>
    public partial class ucServerApplicationEditor : UserControl
    {

        public ucServerApplicationEditor()
        {
            // Every control field is null until this runs, so it must come before anything touches
            // them.
            InitializeComponent();
        }

        /// <summary>
        /// The button row is docked and added before the tab control, so the tab control, as the
        /// DockPanel's last child, fills the remaining space.
        /// </summary>
        private void InitializeComponent()
        {
            TabContent = new TabControl();
            TabContent.SelectionChanged += TabContent_SelectionChanged;

            // IIS configuration
            TabIISConfiguration = new TabItem();
            IISIntegrated = new RadioButton { GroupName = "IISAuthentication" };
            IISBasic = new RadioButton { GroupName = "IISAuthentication" };
            IISAnonymous = new RadioButton { GroupName = "IISAuthentication" };
            txtIISVirtualDirectory = new TextBox();
            txtIISVirtualDirectory.KeyUp += txtIISVirtualDirectory_KeyUp;
            txtIISVirtualDirectory.KeyDown += txtIISVirtualDirectory_KeyDown;
            txtIISVirtualDirectory.TextChanged += txtIISVirtualDirectory_TextChanged;
            txtIISPhysicalDirectory = new TextBox();
            btnIISPhysicalDirectory = new Button();
            btnIISPhysicalDirectory.Click += btnIISPhysicalDirectory_Click;
            ddlAppPools = new ComboBox();

            var iisPanel = new StackPanel();
            iisPanel.Children.Add(IISIntegrated);
            iisPanel.Children.Add(IISBasic);
            iisPanel.Children.Add(IISAnonymous);
            iisPanel.Children.Add(txtIISVirtualDirectory);
            iisPanel.Children.Add(txtIISPhysicalDirectory);
            iisPanel.Children.Add(btnIISPhysicalDirectory);
            iisPanel.Children.Add(ddlAppPools);
            TabIISConfiguration.Content = iisPanel;

            // TM1 connection
            TabTM1Connection = new TabItem();
            TM1NativeAPI = new RadioButton { GroupName = "TM1API" };
            TM1ODataAPI = new RadioButton { GroupName = "TM1API" };
            TM1ODataAPI.Checked += TM1ODataAPI_Checked;
            TM1ODataAPI.Unchecked += TM1ODataAPI_Unchecked;

            TM1ConnectionODataPanel = new Grid();
            txtTM1ODataURL = new TextBox();
            TM1ConnectionODataPanel.Children.Add(txtTM1ODataURL);

            TM1ConnectionNativePanel = new Grid();
            txtTM1AdminHost = new TextBox();
            txtTM1ServerName = new TextBox();
            txtSSLCertId = new TextBox();
            var nativeFields = new StackPanel();
            nativeFields.Children.Add(txtTM1AdminHost);
            nativeFields.Children.Add(txtTM1ServerName);
            nativeFields.Children.Add(txtSSLCertId);
            TM1ConnectionNativePanel.Children.Add(nativeFields);

            TM1ConnectionNativePanel2 = new StackPanel();
            txtTM1InstallDirectory = new TextBox();
            btnTM1InstallationDirectory = new Button();
            btnTM1InstallationDirectory.Click += btnTM1InstallDirectory_click;
            txtSSLCertFilePath = new TextBox();
            btnSSLCertFilePath = new Button();
            btnSSLCertFilePath.Click += btnSSLCertFilePath_Click;
            TM1ConnectionNativePanel2.Children.Add(txtTM1InstallDirectory);
            TM1ConnectionNativePanel2.Children.Add(btnTM1InstallationDirectory);
            TM1ConnectionNativePanel2.Children.Add(txtSSLCertFilePath);
            TM1ConnectionNativePanel2.Children.Add(btnSSLCertFilePath);

            TM1SecurityProvider = new RadioButton { GroupName = "SecurityProvider" };
            TM1SecurityProvider.Checked += TM1SecurityProvider_Checked;
            CAMSecurityProvider = new RadioButton { GroupName = "SecurityProvider" };
            CAMSecurityProvider.Checked += CAMSecurityProvider_Checked;

            Integrated = new RadioButton { GroupName = "TM1Credentials" };
            Integrated.Checked += TM1Integrated_Checked;
            Integrated.Unchecked += TM1Integrated_Unchecked;
            Predefined = new RadioButton { GroupName = "TM1Credentials" };
            Predefined.Checked += TM1Predefined_Checked;
            UserPrompt = new RadioButton { GroupName = "TM1Credentials" };
            UserPrompt.Checked += TM1UserPrompt_Checked;

            gbUserCreds = new GroupBox();
            lblUsername = new Label();
            txtUsername = new TextBox();
            lblPassword = new Label();
            gridPassword = new Grid();
            txtPassword = new PasswordBox();
            gridPassword.Children.Add(txtPassword);
            var userCredsPanel = new StackPanel();
            userCredsPanel.Children.Add(lblUsername);
            userCredsPanel.Children.Add(txtUsername);
            userCredsPanel.Children.Add(lblPassword);
            userCredsPanel.Children.Add(gridPassword);
            gbUserCreds.Content = userCredsPanel;

            gbAdminCreds = new GroupBox();
            lblTM1AdminUsername = new Label();
            txtAdminUsername = new TextBox();
            lblTM1AdminPassword = new Label();
            gridAdminPassword = new Grid();
            txtAdminPassword = new PasswordBox();
            gridAdminPassword.Children.Add(txtAdminPassword);
            var adminCredsPanel = new StackPanel();
            adminCredsPanel.Children.Add(lblTM1AdminUsername);
            adminCredsPanel.Children.Add(txtAdminUsername);
            adminCredsPanel.Children.Add(lblTM1AdminPassword);
            adminCredsPanel.Children.Add(gridAdminPassword);
            gbAdminCreds.Content = adminCredsPanel;

            gbCAMNamespace = new GroupBox();
            txtCAMNamespace = new TextBox();
            gbCAMNamespace.Content = txtCAMNamespace;

            var tm1Panel = new StackPanel();
            tm1Panel.Children.Add(TM1NativeAPI);
            tm1Panel.Children.Add(TM1ODataAPI);
            tm1Panel.Children.Add(TM1ConnectionODataPanel);
            tm1Panel.Children.Add(TM1ConnectionNativePanel);
            tm1Panel.Children.Add(TM1ConnectionNativePanel2);
            tm1Panel.Children.Add(TM1SecurityProvider);
            tm1Panel.Children.Add(CAMSecurityProvider);
            tm1Panel.Children.Add(Integrated);
            tm1Panel.Children.Add(Predefined);
            tm1Panel.Children.Add(UserPrompt);
            tm1Panel.Children.Add(gbUserCreds);
            tm1Panel.Children.Add(gbAdminCreds);
            tm1Panel.Children.Add(gbCAMNamespace);
            TabTM1Connection.Content = tm1Panel;

            // Configuration tests
            TabConfigurationTest = new TabItem();
            TestsGrid = new DataGrid();
            btnTestConnection = new Button();
            btnTestConnection.Click += btnTestConnections_Click;
            btnRunAllTests = new Button();
            btnRunAllTests.Click += btnRunAllTests_Click;
            var testPanel = new StackPanel();
            testPanel.Children.Add(TestsGrid);
            testPanel.Children.Add(btnTestConnection);
            testPanel.Children.Add(btnRunAllTests);
            TabConfigurationTest.Content = testPanel;

            TabContent.Items.Add(TabIISConfiguration);
            TabContent.Items.Add(TabTM1Connection);
            TabContent.Items.Add(TabConfigurationTest);

            // Navigation buttons
            btnBack = new Button();
            btnBack.Click += btnBack_Click;
            btnNext = new Button();
            btnNext.Click += btnNext_Click;
            btnFinish = new Button();
            btnFinish.Click += btnFinish_Click;
            btnClose = new Button();
            btnClose.Click += btnClose_Click;
            btnCancel = new Button();
            btnCancel.Click += btnCancel_Click;

            var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttonPanel.Children.Add(btnBack);
            buttonPanel.Children.Add(btnNext);
            buttonPanel.Children.Add(btnFinish);
            buttonPanel.Children.Add(btnClose);
            buttonPanel.Children.Add(btnCancel);

            var root = new DockPanel();
            DockPanel.SetDock(buttonPanel, Dock.Bottom);
            root.Children.Add(buttonPanel);
            root.Children.Add(TabContent);
            Content = root;
        }

    }
}
