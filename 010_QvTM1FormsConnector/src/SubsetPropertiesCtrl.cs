/*
 * Lets the user choose how a dimension's selection is defined: explicit members, a named server
 * subset, a library template with parameters, or an MDX script. All edits go into `Data`, a
 * working copy of a `DimensionContext`. `CreatePanel` must be called before anything else: it
 * stores the caller's context as `OriginalData`, disables radio buttons for sources the web
 * service reports as empty, and builds the active page. A checked radio button sets `PageType` and
 * switches the tab, and the tab change rebuilds the page from a fresh clone. The three buttons
 * belong to the host form; this control wires their clicks and enables them per `PageType`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text;

using ESObjects;
using ESManager;

using QvTM1FormsConnector.WebRef;
using ESResponses;

using QvTM1FormsConnector.Code;

namespace QvTM1FormsConnector
{
    public partial class SubsetPropertiesCtrl : UserControl
    {
        /// <summary>
        /// One `LibraryCtrl` is created here, placed inside groupBox1 by the constructor, and
        /// reused for every library; `CreatePanel` clears its text boxes and the library combo
        /// handler refills them.
        /// </summary>
        private Code.Controls.LibraryCtrl libCtrl = new Code.Controls.LibraryCtrl();

        /// <summary>
        /// Working copy that every page and button handler edits. `SetupActivePage` with its
        /// default argument replaces it with a fresh clone of `OriginalData`.
        /// </summary>
        public DimensionContext Data { get; set; }
        /// <summary>
        /// The context passed to `CreatePanel`. It is only read and cloned here, so switching
        /// selection methods can always start from it again.
        /// </summary>
        private DimensionContext OriginalData { get; set; }
        /// <summary>
        /// The active selection method. It is set from `OriginalData.SubsetType` in `CreatePanel`
        /// and by the radio handlers, and is copied into `Data.SubsetType` on each page setup.
        /// </summary>
        public SubsetType PageType { get; set; }

        private Button ButtonOk { get; set; }
        private Button ButtonSelectAll { get; set; }
        private Button ButtonMembers { get; set; }
        private Button ButtonTest { get; set; }

        /// <summary>
        /// The buttons are owned by the host, so their `Click` events are subscribed here. The
        /// combo box handlers are also attached here because the designer code does not attach
        /// them.
        /// </summary>
        public SubsetPropertiesCtrl(Button membersBtn, Button selectAllBtn, Button testBtn)
        {
            InitializeComponent();

            Anchor = AnchorStyles.Left | AnchorStyles.Top;
            Dock = DockStyle.Fill;

            ComboBoxSubsets.SelectedIndexChanged += ComboBoxSubsets_SelectedIndexChanged;
            ComboBoxLibraryType.SelectedIndexChanged += ComboBoxLibraryType_SelectedIndexChanged;

            ButtonMembers = membersBtn;
            ButtonSelectAll = selectAllBtn;
            ButtonTest = testBtn;

            ButtonMembers.Click += ButtonMembers_Click;
            ButtonSelectAll.Click += ButtonSelectAll_Click;
            ButtonTest.Click += ButtonTest_Click;

            TextBoxMembers.BackColor = Program.ColorEditCtrl;
            TextBoxSubsets.BackColor = Program.ColorEditCtrl;
            TextBoxMDX.BackColor = Program.ColorEditCtrl;

            //
            //  We only ever have one library control that we reset here
            //  to populate the parameters
            //
            this.groupBox1.Controls.Add(this.libCtrl);
        }

        /// <summary>
        /// Returns false, after showing an error, when `data` is null or invalid; otherwise it
        /// resets every page's text and combo items before the page is rebuilt.
        /// </summary>
        public bool CreatePanel(DimensionContext data)
        {
            if (data == null || !data.IsValid())
            {
                MessageBox.Show("An error occured while retrieving data from the server", "Communication Error");
                return false;
            }

            Cursor.Current = Cursors.WaitCursor;

            TextBoxMembers.Text = "";
            TextBoxSubsets.Text = "";
            libCtrl.TextBoxLibrary.Text = "";
            libCtrl.TextBoxLibraryTest.Text = "";
            TextBoxMDX.Text = "";

            ComboBoxSubsets.Items.Clear();
            ComboBoxLibraryType.Items.Clear();

            data.SetSelectedRange();

            OriginalData = data;
            PageType = OriginalData.SubsetType;

            // The library list is fetched only to decide whether the Library option can be
            // offered. It stays enabled when the saved type is already Library, so an existing
            // configuration can still be shown.
            ESLibrariesGetResponse libs = SelectionDlg.WebService.WebService.ESLibrariesGet();
            if (libs == null || libs.Libraries == null || libs.Libraries.Count < 1)
            {
                if (PageType != SubsetType.Library)
                {
                    RadioButtonLibrary.Enabled = false;
                }
            }

            // The same check is done for the dimension's subsets: the Subsets option is disabled
            // only when none are returned and the saved type is not Subset.
            TM1DimensionSubsetsResponse lookup = SelectionDlg.WebService.WebService.TM1DimensionSubsets(data.DimName(), true, false);
            if (lookup == null || lookup.Results == null || lookup.Results.Items == null || lookup.Results.Items.Count < 1)
            {
                if (PageType != SubsetType.Subset)
                {
                    RadioButtonSubsets.Enabled = false;
                }
            }

            // Called with its default reset, so `Data` starts as a clone of `OriginalData`.
            SetupActivePage();

            Cursor.Current = Cursors.Default;

            return true;
        }

        /// <summary>
        /// Rebuilds the page for `PageType`. The tab handler is detached first because checking a
        /// radio button sets the tab index, which would otherwise re-enter this method and reclone
        /// `Data`. It is reattached in `finally` so it is restored even after an exception. Passing
        /// false keeps the current `Data` so edits made by the button handlers survive.
        /// </summary>
        private void SetupActivePage(bool bReset = true)
        {
            TabControlSubsetProperties.SelectedIndexChanged -= TabControlSubsetProperties_SelectedIndexChanged;

            Cursor.Current = Cursors.WaitCursor;

            if (bReset)
            {
                //
                //  Must re-clone here because we might have chosen another type,
                //  and we don't want old selections hanging around....
                //
                Data = OriginalData.Clone();
            }

            Data.SubsetType = PageType;

            Data.SetSelectedRange();

            HandleButtonEnable();

            try
            {
                switch (PageType)
                {
                    case (SubsetType.Member):
                    case (SubsetType.Consolidation):
                        //
                        //  If we are doing members - we'll do consolidations too? Why not...
                        //
                        RadioButtonMembers.Checked = true;
                        // Members and Consolidation share the Members page, which shows the values
                        // as one joined line.
                        TextBoxMembers.Text = CreateMemberStringList(Data.SubsetValues);
                        TextBoxMembers.Select(0, -1);

                        break;

                    case (SubsetType.Subset):
                        RadioButtonSubsets.Checked = true;

                        ComboBoxSubsets.Items.Clear();

                        // Subsets are fetched again each time this page is built.
                        TM1DimensionSubsetsResponse lookup = SelectionDlg.WebService.WebService.TM1DimensionSubsets(Data.DimName(), true, false);
                        if (lookup != null && lookup.Results != null && lookup.Results.Items.Count > 0)
                        {
                            ComboBoxSubsets.Items.AddRange(lookup.Results.Items.Select(x => x.Name).ToArray());

                            // With no saved subset the first one is selected. Otherwise `IndexOf`
                            // finds the saved name, and an absent name gives -1, leaving no
                            // selection after the clear above. Setting a real index fires
                            // `ComboBoxSubsets_SelectedIndexChanged`, which loads that subset's
                            // members.
                            if (string.IsNullOrEmpty(Data.Subset))
                            {
                                ComboBoxSubsets.SelectedIndex = 0;
                            }
                            else
                            {
                                ComboBoxSubsets.SelectedIndex = ComboBoxSubsets.Items.IndexOf(Data.Subset);
                            }
                        }
                        else
                        {
                            MessageBox.Show("Subsets Not Found", "Invalid Selection", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        }

                        break;

                    case (SubsetType.MDX):
                        RadioButtonMDX.Checked = true;
                        // A null script is shown as an empty box.
                        TextBoxMDX.Text = Data.MDX == null ? "" : Data.MDX;
                        break;

                    case (SubsetType.Library):
                        RadioButtonLibrary.Checked = true;

                        ComboBoxLibraryType.Items.Clear();

                        ESLibrariesGetResponse libs = SelectionDlg.WebService.WebService.ESLibrariesGet();
                        if (libs != null && libs.Libraries != null && libs.Libraries.Count > 0)
                        {
                            ComboBoxLibraryType.Items.AddRange(libs.Libraries.Select(x => x.Name).ToArray());

                            // Selecting an index fires `ComboBoxLibraryType_SelectedIndexChanged`,
                            // which builds `Data.Library` and fills the parameter control; with no
                            // saved name the first library is used.
                            if (Data.Library != null && !String.IsNullOrEmpty(Data.Library.Name))
                            {
                                ComboBoxLibraryType.SelectedIndex = ComboBoxLibraryType.Items.IndexOf(Data.Library.Name);
                            }
                            else
                            {
                                ComboBoxLibraryType.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Libraries Not Found", "Invalid Selection", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        }

                        break;

                    // `None` fills no page, and `HandleButtonEnable` has already disabled all
                    // three buttons.
                    case (SubsetType.None):
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures from the web service or the selection handlers are logged, not shown to
                // the user.
                ESTraceLog.AddItem(ex, "SetupActivePage", EventLogEntryType.Error);
            }
            finally
            {
                Cursor.Current = Cursors.Default;

                TabControlSubsetProperties.SelectedIndexChanged += TabControlSubsetProperties_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// The MDX box and the library control are not bound to `Data`, so their current text and
        /// parameters are copied in before `SettingsToDefn` and the range is resolved from
        /// `Data.Defn`. `error` is only reset here. A null result is treated as invalid by
        /// `ButtonTest_Click`.
        /// </summary>
        public string[] TestConfiguration(ref string error)
        {
            error = "";

            if (PageType == SubsetType.MDX)
            {
                Data.MDX = TextBoxMDX.Text;
            }
            else if (PageType == SubsetType.Library && Data.Library != null)
            {
                Data.Library.MDX = libCtrl.TextBoxLibrary.Text;
                Data.Library.Parameters = libCtrl.GetParameterList();
            }

            Data.SettingsToDefn();

            return DimensionContext.GetSelectedRange(Data.Defn);
        }

        /// <summary>
        /// Joins values with a semicolon and two spaces, e.g. {"A","B"} gives "A;  B". A null or
        /// empty array gives "".
        /// </summary>
        private string CreateMemberStringList(string[] vals)
        {
            if (vals != null && vals.Length > 0)
            {
                StringBuilder cur = new StringBuilder();

                foreach (string s in vals)
                {
                    if (cur.Length > 0)
                        cur.Append(";  ");

                    cur.Append(s);
                }

                return cur.ToString();
            }

            return "";
        }

        /// <summary>
        /// Builds an MDX set from member names, e.g. label "Region" and {"East","West"} give
        /// "{[Region].[East], [Region].[West]}". The separator test uses `Length &gt; 1` because
        /// the builder already holds "{". No values or an empty label gives "".
        /// </summary>
        private string CreateMemberMDXStringList(string[] vals, string label)
        {
            if (vals != null && vals.Length > 0 && !string.IsNullOrEmpty(label))
            {
                StringBuilder cur = new StringBuilder("{");

                foreach (string s in vals)
                {
                    if (cur.Length > 1)
                        cur.Append(", ");

                    cur.Append("[" + label + "].[" + s + "]");
                }

                cur.Append("}");

                return cur.ToString();
            }

            return "";
        }

        /// <summary>
        /// All three buttons are disabled first, then enabled per type; Subset and `None` leave
        /// them all disabled.
        /// </summary>
        private void HandleButtonEnable()
        {
            ButtonSelectAll.Enabled = false;
            ButtonMembers.Enabled = false;
            ButtonTest.Enabled = false;

            switch (PageType)
            {
                case (SubsetType.Member):
                case (SubsetType.Consolidation):
                    ButtonSelectAll.Enabled = true;
                    ButtonMembers.Enabled = true;
                    break;

                case (SubsetType.MDX):
                    ButtonSelectAll.Enabled = true;
                    ButtonMembers.Enabled = true;
                    ButtonTest.Enabled = true;
                    break;

                case (SubsetType.Library):
                    ButtonTest.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// For MDX, the script is replaced by every member of the dimension. Otherwise all member
        /// names are fetched, and a null reply leaves the values unchanged. The page is then
        /// redrawn without recloning so the new values are kept.
        /// </summary>
        private void ButtonSelectAll_Click(object sender, EventArgs e)
        {
            if (PageType == SubsetType.MDX)
            {
                Data.MDX = "{ [" + Data.DimName() + "].Members }";
            }
            else
            {
                List<ESObjects.ESMember> dims = SelectionDlg.WebService.DimensionMembersGet(Data.DimName(), true);
                if (dims != null)
                {
                    Data.SubsetValues = dims.Select(x => x.Name).ToArray();
                }
            }

            SetupActivePage(false);
        }

        /// <summary>
        /// The member count is read first so that more than 8000 members can be declined before the
        /// dialog loads them. The count is also passed to the dialog.
        /// </summary>
        private void ButtonMembers_Click(object sender, EventArgs e)
        {
            //
            //  Read the member count from the server
            //
            int count = SelectionDlg.WebService.DimensionMemberCountGet(Data.DimName());
            if (count > 8000)
            {
                if (MessageBox.Show("The selected dimension contains " + count.ToString() + " members\nWould you like to continue?", "Large Data Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
                    return;
            }

            //
            //  Now retrieve all the members
            //
            HierarchialListDlg dlg = new HierarchialListDlg();
            dlg.Owner = FindForm();
            dlg.Init(Data, false, count);

            // The dialog receives `Data` through `Init`. On OK in MDX mode, the resulting
            // `SubsetValues` are turned into a set expression before the page is redrawn with the
            // current `Data`.
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                if (PageType == SubsetType.MDX)
                {
                    Data.MDX = CreateMemberMDXStringList(Data.SubsetValues, Data.DimName());
                }

                SetupActivePage(false);
            }
        }

        /// <summary>
        /// Tab changes come from the radio handlers and always rebuild from a fresh clone, so edits
        /// made under the previous selection method are dropped.
        /// </summary>
        private void TabControlSubsetProperties_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetupActivePage();
        }

        /// <summary>
        /// `CheckedChanged` also fires on the button being unchecked, so only the newly checked one
        /// acts. The tab indices 0 to 3 follow the page order Members, Subsets, Library, MDX.
        /// </summary>
        private void RadioButtonMembers_CheckedChanged(object sender, EventArgs e)
        {
            if (RadioButtonMembers.Checked)
            {
                PageType = SubsetType.Member;
                TabControlSubsetProperties.SelectedIndex = 0;
            }
        }

        private void RadioButtonSubsets_CheckedChanged(object sender, EventArgs e)
        {
            if (RadioButtonSubsets.Checked)
            {
                PageType = SubsetType.Subset;
                TabControlSubsetProperties.SelectedIndex = 1;
            }
        }

        private void RadioButtonLibrary_CheckedChanged(object sender, EventArgs e)
        {
            if (RadioButtonLibrary.Checked)
            {
                PageType = SubsetType.Library;
                TabControlSubsetProperties.SelectedIndex = 2;
            }
        }

        private void RadioButtonMDX_CheckedChanged(object sender, EventArgs e)
        {
            if (RadioButtonMDX.Checked)
            {
                PageType = SubsetType.MDX;
                TabControlSubsetProperties.SelectedIndex = 3;
            }
        }

        /// <summary>
        /// Any edit to the script makes the last test result stale, so it is cleared and the result
        /// panel is hidden.
        /// </summary>
        private void TextBoxMDX_TextChanged(object sender, EventArgs e)
        {
            TextBoxMDXTest.Text = "";
            SplitContainerMDX.Panel2Collapsed = true;
        }

        /// <summary>
        /// Test acts as a toggle: if the result panel for MDX or Library is open, the click only
        /// closes it and returns without running a test.
        /// </summary>
        private void ButtonTest_Click(object sender, EventArgs e)
        {
            if (PageType == SubsetType.MDX)
            {
                if (!SplitContainerMDX.Panel2Collapsed)
                {
                    SplitContainerMDX.Panel2Collapsed = true;

                    return;
                }
            }
            else if (PageType == SubsetType.Library)
            {
                if (!libCtrl.PanelCollapsed)
                {
                    libCtrl.PanelCollapsed = true;

                    return;
                }
            }

            string error = "";

            string[] cur = TestConfiguration(ref error);

            // On success, the resolved members are shown in the result panel of the current page;
            // on a null result, the panel is kept closed.
            if (cur != null)
            {
                if (PageType == SubsetType.MDX)
                {
                    SplitContainerMDX.Panel2Collapsed = false;
                    TextBoxMDXTest.Text = CreateMemberStringList(cur);
                }
                else if (PageType == SubsetType.Library)
                {
                    libCtrl.PanelCollapsed = false;
                    libCtrl.TextBoxLibraryTest.Text = CreateMemberStringList(cur);
                }
            }
            else
            {
                // The message names the current `PageType` and appends whatever text
                // `TestConfiguration` left in `error`.
                MessageBox.Show("The current " + PageType.ToString() + " configuration is not valid\n" + error, "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);

                if (PageType == SubsetType.MDX)
                {
                    SplitContainerMDX.Panel2Collapsed = true;
                }
                else if (PageType == SubsetType.Library)
                {
                    libCtrl.PanelCollapsed = true;
                }
            }
        }

        private void ComboBoxLibraryType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The library list is fetched again to find the chosen entry. `First` throws when
                // no name matches, and any exception here is swallowed by the empty catch.
                ESLibrariesGetResponse libs = SelectionDlg.WebService.WebService.ESLibrariesGet();
                if (libs != null && libs.Libraries.Count > 0)
                {
                    string sSelValue = ComboBoxLibraryType.SelectedItem.ToString();
                    ESLibrary temp = libs.Libraries.First(x => x.Name == sSelValue);

                    if (temp != null)
                    {
                        // `Data.Library` is rebuilt only when a different library is chosen, so
                        // reselecting the same one keeps its edited MDX and parameters.
                        if (Data.Library == null || Data.Library.Name != temp.Name)
                        {
                            Data.Library = new MDXLibrary();
                            Data.Library.Name = temp.Name;
                            Data.Library.MDX = temp.MDX ?? "";
                            if (temp.Parameters != null && temp.Parameters.Count > 0)
                            {
                                foreach (LibraryParameter libParameter in temp.Parameters)
                                {
                                    // Parameters named dimname or level, compared ignoring case,
                                    // get defaults when their value is empty: the dimension name
                                    // and "0". The default is written into the fetched parameter
                                    // object before it is added to `Data.Library.Parameters`.
                                    if ((String.Compare(libParameter.Name, "dimname", StringComparison.CurrentCultureIgnoreCase) == 0) && String.IsNullOrEmpty(libParameter.Value))
                                    {
                                        libParameter.Value = Data.DimName();
                                    }
                                    else if ((String.Compare(libParameter.Name, "level", StringComparison.CurrentCultureIgnoreCase) == 0) && String.IsNullOrEmpty(libParameter.Value))
                                    {
                                        libParameter.Value = "0";
                                    }
                                    Data.Library.Parameters.Add(libParameter.Name, libParameter.Value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // This runs even when the lookup failed, showing whatever library `Data` already
            // holds.
            if (Data.Library != null)
            {
                libCtrl.TextBoxLibrary.Text = Data.Library.MDX ?? "";

                if (Data.Library.Parameters != null && Data.Library.Parameters.Count > 0)
                {
                    libCtrl.Add(Data.Library.Parameters);
                }
            }
        }

        private void ComboBoxSubsets_SelectedIndexChanged(object sender, EventArgs e)
        {
            //
            //  Set the subset and retrieve the actual values
            //
            try
            {
                // The combo holds subset names, so the chosen name becomes `Data.Subset`. An
                // exception, such as from an index of -1, is logged by the catch below.
                Data.Subset = ComboBoxSubsets.Items[ComboBoxSubsets.SelectedIndex] as string;
                if (!string.IsNullOrEmpty(Data.Subset))
                {
                    TM1SubsetMembersResponse members = SelectionDlg.WebService.WebService.TM1SubsetMembers(Data.DimName(), Data.Subset, true, "", "", "", "", "");
                    if (members != null && members.Results != null)
                    {
                        // A member with no name is listed by its ID instead, and the text box
                        // shows the same values joined with semicolons.
                        Data.SubsetValues = members.Results.Members.Select(x => x.Name ?? x.ID).ToArray();
                        TextBoxSubsets.Text = CreateMemberStringList(Data.SubsetValues);
                    }
                }
            }
            catch (Exception ex)
            {
                ESTraceLog.AddItem(ex, "Combo Box Selection", EventLogEntryType.Error);
            }
        }
    }
}
