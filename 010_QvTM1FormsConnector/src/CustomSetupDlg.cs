/*
 * Edits one dimension's member choice in a SubsetPropertiesCtrl that works on a clone of the
 * caller's context, so Cancel leaves the caller's context unchanged. OK first asks the properties
 * control to test its configuration. Only when no error comes back does the dialog take the
 * control's data, run SettingsFromDefn on it and close with OK. Init must be called before the
 * dialog is shown.
 */
using System;
using System.Windows.Forms;

namespace QvTM1FormsConnector
{
    /// <summary>
    /// Sets how one dimension's members are chosen: members, a subset, MDX or an MDX library.
    /// </summary>
    public class CustomSetupDlg : Form
    {
        private readonly Button _members = new Button { Text = "Members...", Width = 90 };
        private readonly Button _selectAll = new Button { Text = "Select All", Width = 90 };
        private readonly Button _test = new Button { Text = "Test", Width = 90 };
        private readonly SubsetPropertiesCtrl _properties;

        public CustomSetupDlg()
        {
            Text = "Dimension Members";
            Width = 620;
            Height = 480;
            StartPosition = FormStartPosition.CenterParent;
            // The Members, Select All and Test buttons are created here and handed to the
            // properties control. They still sit in this dialog's bottom row.
            _properties = new SubsetPropertiesCtrl(_members, _selectAll, _test);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK" };
            ok.Click += Ok_Click;
            // The row flows right to left, so on screen the buttons read Members..., Select All,
            // Test, OK, Cancel.
            buttons.Controls.AddRange(new Control[] { cancel, ok, _test, _selectAll, _members });
            Controls.Add(_properties);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>The dimension's settings: a copy while the dialog is open, the result after OK.</summary>
        public DimensionContext DimCtx { get; private set; }

        public void Init(DimensionContext dimCtx)
        {
            DimCtx = dimCtx.Clone();
            _properties.CreatePanel(DimCtx);
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            string error = "";
            // An error left in the string keeps the dialog open, with the message shown as a
            // warning.
            _properties.TestConfiguration(ref error);
            if (!String.IsNullOrEmpty(error))
            {
                MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The result is the properties control's data object, which may differ from the clone
            // made in Init.
            DimCtx = _properties.Data;
            DimCtx.SettingsFromDefn();
            DialogResult = DialogResult.OK;
        }
    }
}
