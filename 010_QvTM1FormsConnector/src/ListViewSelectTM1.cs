using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using ESObjects;

namespace QvTM1FormsConnector
{
    internal class ListViewSelectTM1 : ListViewEx
    {
        public WebServiceManager  WebServiceManager;                   // TM1 WebServiceManager
        public ESViewDefn ViewDefn { get; set; }                    // ESViewDefn object                          

        /// <summary>
        /// Runs the parameterless constructor first, so styling, event wiring and
        /// InitializeComponent are all done before the manager is stored.
        /// </summary>
        public ListViewSelectTM1(WebServiceManager webServiceManager) : this()
        {
            WebServiceManager = webServiceManager;            
        }
        public ListViewSelectTM1()
        {
            // Init header and text highlighting style
            FullRowSelect   = true;
            View            = View.Details;
            ShowGroups      = true;
            GridLines       = false;
            MultiSelect     = false;
            BackColor       = Program.ColorListCtrl;
            Anchor          = (AnchorStyles.Top | AnchorStyles.Left);
            Dock            = DockStyle.Fill;

            // References
            button.Click        += new System.EventHandler(CustomizeButton_Click);
            // The Resize hook is virtual and does nothing here, so only subclasses that override
            // ListViewSelectTM1_Resize react to size changes.
            this.Resize         += new System.EventHandler(ListViewSelectTM1_Resize);

            InitializeComponent();
        }

        /// <summary>
        /// Sets the combo size and wires column clicks to the sorter, with layout suspended so
        /// these changes are applied in one pass.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            combo.Size      = new System.Drawing.Size(121, 24);
            ColumnClick     += new ColumnClickEventHandler(this.ListViewSelectTM1_ColumnClick);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Rebuilds the list for a view definition and returns OnCreatePanel's result. A null
        /// definition returns false and leaves the existing rows, columns and ViewDefn untouched.
        /// </summary>
        public  bool CreatePanel(ESViewDefn defn )
        {
            // Init
            if( defn == null)
                return false;

            ClearItems();

            // Create
            Columns.Clear();

            // Subclasses add their columns here. ViewDefn is only assigned further down, so
            // OnAddColumns and the resize call below still see the previous definition, or null on
            // the first call.
            OnAddColumns();

            AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            // Calls the resize hook directly with a placeholder sender and a null EventArgs, so
            // any override must not read e.
            ListViewSelectTM1_Resize(new object(), null);
                 
            // Store for reference
            ViewDefn    = defn;
            // Only OnCreatePanel runs after ViewDefn holds the new definition.
            return OnCreatePanel();
        }

        protected virtual bool OnCreatePanel()
        {
            return true;
        }

        protected virtual void OnAddColumns()
        { 
        }

        /// <summary>
        /// Does nothing here; subclasses fill rows from the dimension definitions, and nGroup
        /// defaults to -1 when no group is given.
        /// </summary>
        public virtual void AddRows(List<ESDimensionDefn> ESDimensionDefnList, int nGroup = -1)
        {            
        }

        protected virtual void ListViewSelectTM1_Resize(object sender, EventArgs e)
        {
        }
        public void ClickCustomizeButton()
        {
            // Opens the customise dialog only when the button exists and at least one item is
            // selected.
            if (button != null && SelectedItems != null && SelectedItems.Count > 0)
                CustomizeButton_Click(new object(), new System.EventArgs());
        }

        /// <summary>
        /// One dialog instance is reused across clicks, and Init reloads it from the row's context
        /// before each showing.
        /// </summary>
        protected CustomSetupDlg    CustomDlg = new CustomSetupDlg();
        private void CustomizeButton_Click(object sender, EventArgs e)
        {
            // Exception 
            try
            {
                // Get info to diffrentiate member, cube and dimension
                DimensionContext dimCtx = (DimensionContext)Items[Row].Tag;
                if (dimCtx == null)
                    return;

                // A context without a Defn skips this check and goes straight to the dialog.
                if (dimCtx.Defn != null && !dimCtx.Defn.IncludeInWebMethod)
                {
                    // Not allowed to modified at runtime
                    System.Windows.Forms.MessageBox.Show("The selected dimension cannot be modifed\nThe view administrator must designate the dimension as\n 'Allow Member List to be Modified at Runtime'.", "Unmodifiable Member", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);                
                    return;
                }

                // Init
                CustomDlg.Init(dimCtx);
                // Makes the dialog owned by the form that contains this list.
                CustomDlg.Owner = FindForm();

                // Open dlg 
                if (CustomDlg.ShowDialog() == DialogResult.OK)
                {
                    // Set Tag (TAG is used in other areas of code ... so don't change it)                                
                    Items[Row].Tag = CustomDlg.DimCtx;

                    // Column 1 shows the context label and is rewritten only when the dialog
                    // changed it.
                    if (Items[Row].SubItems[1].Text != CustomDlg.DimCtx.Label)
                        Items[Row].SubItems[1].Text = CustomDlg.DimCtx.Label;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed customise leaves the row as it
                // was.
                ESManager.ESTraceLog.AddItem(ex, "Custom Dlg", EventLogEntryType.Error, null, 0);
            }
        }

        /// <summary>
        /// Fills the cell's combo from the context stored on the current row (Row, not nRow). A
        /// valid context sets its selected range, adds its subset values and writes its label into
        /// column nCol. Otherwise the combo is emptied and false is returned.
        /// </summary>
        protected override bool OnLoadComboBox(ComboBox combo, int nRow, int nCol)
        {
            DimensionContext dimCtx = Items[Row].Tag as DimensionContext;
            if (dimCtx.IsValid() == true)
            {
                dimCtx.SetSelectedRange();

                foreach (string val in dimCtx.SubsetValues)
                    combo.Items.Add(val);

                Items[Row].SubItems[nCol].Text = dimCtx.Label;
                return true;
            }

            combo.Items.Clear();
            return false;
        }

        private void ListViewSelectTM1_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // The sorter starts at column 0 with order None, so a first click on column 0 takes
            // the toggle branch and sorts Descending, not Ascending.
            if (e.Column == lvwColumnSorter.SortColumn)
                // Reverse the current sort direction for this column.
                lvwColumnSorter.Order = (lvwColumnSorter.Order == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                lvwColumnSorter.SortColumn  = e.Column;
                lvwColumnSorter.Order       = SortOrder.Ascending;
            }
            // lvwColumnSorter is assigned to ListViewItemSorter so Sort() uses the chosen column
            // and direction.
            ListViewItemSorter = lvwColumnSorter;
            // Assigning the sorter and calling Sort() re-sorts every item with the new column and
            // direction.
            Sort();
        }
        private ListViewColumnSorter lvwColumnSorter = new ListViewColumnSorter();
    }

    /// <summary>
    /// Compares two ListViewItems by the text of one sub-item column, as text or as integers, and
    /// applies the sort order.
    /// </summary>
    public class ListViewColumnSorter : IComparer
    {
        private int         ColumnToSort;
        private SortOrder   OrderOfSort;
        private CaseInsensitiveComparer ObjectCompare;
        /// <summary>
        /// Defaults to Text in the constructor; nothing in this code sets it to Numeric.
        /// </summary>
        public LVSortType   SortType { get; set; }

        public ListViewColumnSorter()
        {
            ColumnToSort    = 0;
            OrderOfSort     = SortOrder.None;
            SortType        = LVSortType.Text;
            ObjectCompare   = new CaseInsensitiveComparer();
        }

        public int Compare(object x, object y)
        {
            ListViewItem item1  = (ListViewItem)x;
            ListViewItem item2  = (ListViewItem)y;
            int compareResult   = 0;

            // Compare based on SortType
            if (SortType == LVSortType.Numeric)
            {
                int num1 = 0, num2 = 0;
                // In Numeric mode, compareResult stays 0 unless both texts parse as int, so "abc"
                // and "5" compare equal. Parsed values compare numerically: "10" against "9" gives
                // 1, whereas the text comparison would give "10" before "9".
                if (int.TryParse(item1.SubItems[ColumnToSort].Text, out num1))
                {
                    if (int.TryParse(item2.SubItems[ColumnToSort].Text, out num2))
                    {
                        if (num1 == num2)
                            compareResult = 0;
                        else
                            compareResult = (num1 < num2) ? -1 : 1;
                    }
                }
            }
            else
                compareResult   = ObjectCompare.Compare(item1.SubItems[ColumnToSort].Text, item2.SubItems[ColumnToSort].Text);

            // Return comparison result
            if (OrderOfSort == SortOrder.Ascending)
                return compareResult;
            else if (OrderOfSort == SortOrder.Descending)
                return (-compareResult);
            else
                return 0;
        }

        public int SortColumn
        {
            set { ColumnToSort = value; }
            get { return ColumnToSort; }
        }

        public SortOrder Order
        {
            set { OrderOfSort   = value;    }
            get { return OrderOfSort;       }
        }        
    }
}
