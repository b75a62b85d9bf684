/*
 * Shows an MDX library's text in a short box above a two-column grid of its parameters, with a
 * test result box in the lower half of a horizontal split. Callers fill the grid with Add and read
 * it back with GetParameterList. Only the values can be edited.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace QvTM1FormsConnector.Code.Controls
{
    /// <summary>
    /// An MDX library: its MDX, its parameters and, below them, the members a test returned.
    /// </summary>
    public class LibraryCtrl : UserControl
    {
        /// <summary>
        /// AllowUserToAddRows is false, so the grid has no blank new row whose empty name would
        /// break GetParameterList.
        /// </summary>
        private readonly DataGridView _parameters = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersVisible = false };
        private readonly SplitContainer _split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };

        public TextBox TextBoxLibrary { get; } = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Top, Height = 60, ScrollBars = ScrollBars.Vertical };

        public TextBox TextBoxLibraryTest { get; } = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };

        public LibraryCtrl()
        {
            Dock = DockStyle.Fill;
            _parameters.Columns.Add("Name", "Parameter");
            _parameters.Columns.Add("Value", "Value");
            _parameters.Columns[0].ReadOnly = true;
            _parameters.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _split.Panel1.Controls.Add(_parameters);
            // Docking is laid out from the last-added control back, so the Top box added second
            // claims its 60 pixels first and the Fill grid takes the rest. In the other order the
            // grid would lie under the box.
            _split.Panel1.Controls.Add(TextBoxLibrary);
            _split.Panel2.Controls.Add(TextBoxLibraryTest);
            Controls.Add(_split);
        }

        /// <summary>Hides the test's members.</summary>
        public bool PanelCollapsed
        {
            get { return _split.Panel2Collapsed; }
            set { _split.Panel2Collapsed = value; }
        }

        /// <summary>Shows these parameters in place of the ones shown.</summary>
        public void Add(Dictionary<string, string> parameters)
        {
            _parameters.Rows.Clear();
            foreach (var parameter in parameters)
                _parameters.Rows.Add(parameter.Key, parameter.Value);
        }

        /// <summary>
        /// Rows become name/value pairs. A duplicated name keeps its last row's value, and an empty
        /// value cell yields "" instead of null.
        /// </summary>
        public Dictionary<string, string> GetParameterList()
        {
            var parameters = new Dictionary<string, string>();
            foreach (DataGridViewRow row in _parameters.Rows)
                parameters[(string)row.Cells[0].Value] = (string)row.Cells[1].Value ?? "";
            return parameters;
        }
    }
}
