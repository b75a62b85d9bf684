/*
 * Lists every member of a dimension, fetched through the static SelectionDlg.WebService, in a
 * checked list box indented two spaces per level. The context's current SubsetValues start
 * checked. On OK the checked entries, with the indent trimmed off, replace the context's
 * SubsetValues. Cancel closes without touching the context. Init must run before the dialog is
 * shown, since Ok_Click writes to the context it stored.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace QvTM1FormsConnector.Code
{
    /// <summary>
    /// Picks members of a dimension from the list of all its members, indented by level; the
    /// chosen ones become the context's SubsetValues.
    /// </summary>
    public class HierarchialListDlg : Form
    {
        private readonly CheckedListBox _members = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private DimensionContext _data;

        public HierarchialListDlg()
        {
            Text = "Select Members";
            Width = 400;
            Height = 500;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK" };
            ok.Click += Ok_Click;
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(_members);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Lists the dimension's members, the context's current values checked. With singleSelect
        /// only one member can be checked.
        /// </summary>
        public void Init(DimensionContext data, bool singleSelect, int memberCount)
        {
            _data = data;
            // memberCount appears only in the title.
            Text = "Select Members: " + data.DimName() + " (" + memberCount + ")";
            _members.Items.Clear();
            var chosen = data.SubsetValues ?? new string[0];
            // A null member list from the web service is treated as empty, which leaves the box
            // blank.
            foreach (var member in SelectionDlg.WebService.DimensionMembersGet(data.DimName(), true) ?? new System.Collections.Generic.List<ESObjects.ESMember>())
            {
                string name = member.Name ?? member.ID;
                // A member is shown and matched by Name, or by ID when Name is null. Math.Max
                // keeps a negative depth from making a negative string length; for example, depth
                // 2 gives four leading spaces.
                _members.Items.Add(new string(' ', Math.Max(member.Depth, 0) * 2) + name, chosen.Contains(name));
            }
            // ItemCheck fires before the new state applies, so checking one item clears every
            // other checked item. ToList copies the indices first because unchecking changes
            // CheckedIndices while it is being read.
            if (singleSelect)
                _members.ItemCheck += (sender, e) =>
                {
                    if (e.NewValue == CheckState.Checked)
                        foreach (int index in _members.CheckedIndices.Cast<int>().Where(i => i != e.Index).ToList())
                            _members.SetItemChecked(index, false);
                };
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            // Trim removes the indentation added in Init, so a depth-2 entry "    Q1" is saved as
            // "Q1" and matches chosen on the next Init.
            _data.SubsetValues = _members.CheckedItems.Cast<string>().Select(x => x.Trim()).ToArray();
            DialogResult = DialogResult.OK;
        }
    }
}
