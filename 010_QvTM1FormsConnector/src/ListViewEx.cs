using System;
using System.Drawing;
using System.Windows.Forms;

namespace QvTM1FormsConnector
{
    /// <summary>
    /// A list view whose rows are edited in place: a click on a row's second column shows a combo
    /// box over that cell, filled by OnLoadComboBox, and a button beside it.
    /// </summary>
    public class ListViewEx : ListView
    {
        protected const int EditColumn = 1;

        protected ComboBox combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Visible = false };
        protected Button button = new Button { Text = "...", Visible = false };

        /// <summary>The row being edited, or -1.</summary>
        protected int Row { get; private set; } = -1;

        /// <summary>A value picked in the combo box: row, column and text.</summary>
        public event Action<int, int, string> CellValueChanged;

        public ListViewEx()
        {
            Controls.Add(combo);
            Controls.Add(button);
            combo.SelectionChangeCommitted += Combo_SelectionChangeCommitted;
            MouseUp += ListViewEx_MouseUp;
        }

        public void ClearItems()
        {
            HideEditors();
            Items.Clear();
        }

        protected virtual bool OnLoadComboBox(ComboBox combo, int nRow, int nCol)
        {
            return false;
        }

        private void ListViewEx_MouseUp(object sender, MouseEventArgs e)
        {
            ListViewHitTestInfo hit = HitTest(e.Location);
            HideEditors();
            if (hit.Item == null || hit.Item.SubItems.Count <= EditColumn || hit.SubItem != hit.Item.SubItems[EditColumn])
                return;

            Row = hit.Item.Index;
            combo.Items.Clear();
            Rectangle cell = hit.SubItem.Bounds;
            int buttonWidth = cell.Height + 4;
            if (OnLoadComboBox(combo, Row, EditColumn))
                ShowEditor(combo, new Rectangle(cell.X, cell.Y, Math.Max(cell.Width - buttonWidth, 20), cell.Height));
            ShowEditor(button, new Rectangle(cell.Right - buttonWidth, cell.Y, buttonWidth, cell.Height));
        }

        /// <summary>
        /// Shows an editor over the cell, in the list's parent: Mono's ListView draws its items
        /// over its own child controls and takes their clicks.
        /// </summary>
        private void ShowEditor(Control editor, Rectangle cell)
        {
            Control host = Parent ?? this;
            if (editor.Parent != host)
                host.Controls.Add(editor);
            editor.Bounds = host == this ? cell : host.RectangleToClient(RectangleToScreen(cell));
            editor.Visible = true;
            editor.BringToFront();
        }

        private void Combo_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (Row < 0 || combo.SelectedItem == null)
                return;
            string text = combo.SelectedItem.ToString();
            Items[Row].SubItems[EditColumn].Text = text;
            CellValueChanged?.Invoke(Row, EditColumn, text);
        }

        private void HideEditors()
        {
            combo.Visible = false;
            button.Visible = false;
        }
    }
}
