/*
 * Collects a web service URL, an authentication method, credentials and CAM settings in a
 * two-column table, with Connect and Cancel below. On Load it restores everything except the
 * password from Properties.Settings.Default. Connect signs in synchronously through a new
 * WebServiceManager. On failure it shows the service's LastError and stays open. On success it
 * copies the values, without the password, back to the settings and closes with OK.
 */
using System;
using System.Windows.Forms;
using RenneNia;

namespace QvTM1FormsConnector
{
    /// <summary>
    /// Asks for the web service and the TM1 credentials, and signs in to check them: the dialog
    /// closes with OK only when the web service accepts them.
    /// </summary>
    public class LoginDlg : Form
    {
        private readonly TextBox _url = new TextBox();
        private readonly ComboBox _authMethod = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox _userName = new TextBox();
        private readonly TextBox _password = new TextBox { UseSystemPasswordChar = true };
        private readonly TextBox _camNamespace = new TextBox();
        private readonly TextBox _camDispatchUri = new TextBox();

        public LoginDlg()
        {
            Text = "TM1 Connect Login";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Width = 420;
            Height = 300;
            // The order here sets the index that Load falls back to, which is "TM1".
            _authMethod.Items.AddRange(new object[] { "TM1", "Integrated", "CAMNamespace" });

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 0, Padding = new Padding(8) };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            AddRow(layout, "Web service URL:", _url);
            AddRow(layout, "Authentication:", _authMethod);
            AddRow(layout, "User name:", _userName);
            AddRow(layout, "Password:", _password);
            AddRow(layout, "CAM namespace:", _camNamespace);
            AddRow(layout, "CAM dispatch URI:", _camDispatchUri);
            // The room left over goes to an empty last row, so that each label stays beside its box.
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            // The filler row is counted in RowCount just like the rows AddRow adds.
            layout.RowCount++;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "Connect" };
            ok.Click += Ok_Click;
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(layout);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;

            Load += (sender, e) =>
            {
                _url.Text = Properties.Settings.Default.URL;
                // A saved value that matches none of the three entries leaves SelectedIndex at -1,
                // which the next line replaces with the first entry.
                _authMethod.SelectedItem = Properties.Settings.Default.AuthMethod;
                if (_authMethod.SelectedIndex < 0)
                    _authMethod.SelectedIndex = 0;
                _userName.Text = Properties.Settings.Default.UserName;
                _camNamespace.Text = Properties.Settings.Default.CAMNamespace;
                _camDispatchUri.Text = Properties.Settings.Default.CAMDispatchUri;
            };
        }

        private static void AddRow(TableLayoutPanel layout, string label, Control control)
        {
            control.Dock = DockStyle.Fill;
            // Each call takes the next free row and gives it a fixed 28-pixel height, so the rows
            // appear in call order.
            int row = layout.RowCount++;
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            layout.Controls.Add(control, 1, row);
        }

        public string URL { get { return _url.Text.Trim(); } }
        /// <summary>
        /// Convert.ToString turns a missing selection into an empty string rather than null.
        /// </summary>
        public string AuthMethod { get { return Convert.ToString(_authMethod.SelectedItem); } }
        public string UserName { get { return _userName.Text; } }
        public string Password { get { return _password.Text; } }
        public string CAMNamespace { get { return _camNamespace.Text; } }
        public string CAMDispatchUri { get { return _camDispatchUri.Text; } }

        /// <summary>The connection the dialog's values describe.</summary>
        public TM1Connection TM1Connection
        {
            // A new connection is built on each read, from the current field values. The URL is
            // not part of it and is passed to Initialize separately.
            get
            {
                return new TM1Connection
                {
                    AuthType = AuthMethod,
                    UserName = UserName,
                    Password = Password,
                    CamNamespace = CAMNamespace,
                    CamUri = CAMDispatchUri
                };
            }
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            var webService = new WebServiceManager();
            // Initialize runs on the UI thread, so the wait cursor is the only feedback until it
            // returns.
            Cursor = Cursors.WaitCursor;
            bool connected = webService.Initialize(URL, TM1Connection);
            Cursor = Cursors.Default;
            if (!connected)
            {
                // No DialogResult is set, so the dialog stays open for another attempt.
                MessageBox.Show(this, "Unable to connect to [" + URL + "].\n" + webService.LastError, "Connection Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The settings are assigned here but not saved by this method, and the password is
            // never stored.
            Properties.Settings.Default.URL = URL;
            Properties.Settings.Default.AuthMethod = AuthMethod;
            Properties.Settings.Default.UserName = UserName;
            Properties.Settings.Default.CAMNamespace = CAMNamespace;
            Properties.Settings.Default.CAMDispatchUri = CAMDispatchUri;
            // Setting DialogResult closes the modal dialog with OK.
            DialogResult = DialogResult.OK;
        }
    }
}
