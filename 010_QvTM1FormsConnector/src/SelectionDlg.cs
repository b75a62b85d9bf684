/*
 * Signs in to the web service, lists its published views by cube and method name, and shows the
 * chosen view's title, row and column dimensions in a ListViewSelectTM1, one row per dimension.
 * Each row's Tag holds the DimensionContext that the row edits. GetSelectStatement turns those
 * contexts into a SELECT over the view with one WHERE condition per restricted dimension. The
 * static WebService is replaced each time a dialog is built, and other controls read it from
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ESObjects;
using RenneNia;

namespace QvTM1FormsConnector
{
    /// <summary>
    /// Picks a published view and the members of its dimensions, and makes the SELECT that
    /// extracts them.
    /// </summary>
    public class SelectionDlg : Form
    {
        private readonly ComboBox _views = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        private readonly ListViewSelectTM1 _dimensions;
        private readonly List<ESViewDefn> _viewDefns = new List<ESViewDefn>();

        /// <summary>The web service of the dialog open, for the controls it shows.</summary>
        public static WebServiceManager WebService { get; private set; }

        /// <summary>
        /// Signs in at url and lists its published views; DialogResult is Cancel when it can't.
        /// </summary>
        public SelectionDlg(string url, TM1Connection connection)
        {
            Text = "TM1 Select";
            Width = 640;
            Height = 480;
            StartPosition = FormStartPosition.CenterParent;

            // Assigned before any other use, so the list view and the dialogs it opens share this
            // signed-in service.
            WebService = new WebServiceManager();
            _dimensions = new ListViewSelectTM1(WebService);
            // ListViewEx has already put the picked member into the cell when this handler runs.
            // The handler then overwrites the cell with the labelled form.
            _dimensions.CellValueChanged += Dimensions_CellValueChanged;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            var panel = new Panel { Dock = DockStyle.Fill };
            panel.Controls.Add(_dimensions);
            Controls.Add(panel);
            Controls.Add(_views);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;

            // Failure leaves DialogResult Cancel and the view list empty.
            if (!WebService.Initialize(url, connection))
            {
                MessageBox.Show("Unable to connect to [" + url + "].\n" + WebService.LastError, "Connection Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                DialogResult = DialogResult.Cancel;
                return;
            }
            // A null ErrorInfo is treated as success.
            var views = WebService.WebService.TM1PublishedViewListGet();
            if (views.ErrorInfo != null && !views.ErrorInfo.Success)
            {
                MessageBox.Show(views.ErrorInfo.Message, "Published Views", MessageBoxButtons.OK, MessageBoxIcon.Error);
                DialogResult = DialogResult.Cancel;
                return;
            }
            // _viewDefns and _views.Items are filled in the same order, which is what lets
            // SelectedView index one by the other.
            _viewDefns.AddRange(views.Results ?? new List<ESViewDefn>());
            _views.Items.AddRange(_viewDefns.Select(v => (object)(v.CubeName + ": " + v.GetMethodName())).ToArray());
            // The handler is attached before index 0 is selected, so the first view's dimensions
            // load at once.
            _views.SelectedIndexChanged += Views_SelectedIndexChanged;
            if (_views.Items.Count > 0)
                _views.SelectedIndex = 0;
        }

        private ESViewDefn SelectedView
        {
            // For example, the second entry in the combo box maps to _viewDefns[1]. With nothing
            // selected the result is null.
            get { return _views.SelectedIndex < 0 ? null : _viewDefns[_views.SelectedIndex]; }
        }

        private void Views_SelectedIndexChanged(object sender, EventArgs e)
        {
            ESViewDefn view = SelectedView;
            // When CreatePanel refuses the view, the columns and rows are left unfilled.
            if (!_dimensions.CreatePanel(view))
                return;
            _dimensions.Columns.Add("Dimension", 180);
            _dimensions.Columns.Add("Members", 400);
            // Rows go in title, row, column order, each holding a new context built from the
            // view's dimension.
            foreach (var context in view.TitleDims.Select(d => new DimensionContext(d))
                .Concat(view.RowDims.Select(d => new DimensionContext(d)))
                .Concat(view.ColumnDims.Select(d => new DimensionContext(d))))
            {
                var item = new ListViewItem(new[] { context.DimName(), context.Label }) { Tag = context };
                _dimensions.Items.Add(item);
            }
        }

        /// <summary>A member picked in a row's list becomes that dimension's only member.</summary>
        private void Dimensions_CellValueChanged(int row, int column, string member)
        {
            // A member picked from the list replaces whatever subset, MDX or library the dimension
            // had.
            var context = (DimensionContext)_dimensions.Items[row].Tag;
            context.SubsetType = SubsetType.Member;
            context.SubsetValues = new[] { member };
            context.Label = "[Member]: " + member;
            _dimensions.Items[row].SubItems[column].Text = context.Label;
        }

        public string GetSelectStatement()
        {
            // Reads each row's context, so the result reflects every edit made in the list.
            return SelectStatement(SelectedView, _dimensions.Items.Cast<ListViewItem>().Select(i => (DimensionContext)i.Tag));
        }

        /// <summary>
        /// The SELECT of a published view that keeps each dimension's choice: a member or a list
        /// of members by name, and a subset, MDX or library in the web service's "subset:",
        /// "mdx:" and "library:" forms.
        /// </summary>
        public static string SelectStatement(ESViewDefn view, IEnumerable<DimensionContext> dimensions)
        {
            // Without a view there is nothing to select from, and the caller gets null.
            if (view == null)
                return null;
            var conditions = new List<string>();
            foreach (DimensionContext dimension in dimensions)
            {
                string name = TextUtils.CleanName(dimension.DimName());
                switch (dimension.SubsetType)
                {
                    case SubsetType.Member:
                    case SubsetType.Consolidation:
                        // The selected range is set before SubsetValues is read.
                        dimension.SetSelectedRange();
                        string[] members = dimension.SubsetValues ?? new string[0];
                        // No values adds no condition, so the dimension is unrestricted. One value
                        // gives Region = 'North', and several give Region IN ('North', 'South').
                        if (members.Length == 1)
                            conditions.Add(name + " = " + Quote(members[0]));
                        else if (members.Length > 1)
                            conditions.Add(name + " IN (" + String.Join(", ", members.Select(Quote)) + ")");
                        break;
                    // A subset, MDX expression or library is passed to the web service as a single
                    // quoted string with its prefix, for example Region = 'subset:Top'.
                    case SubsetType.Subset:
                        conditions.Add(name + " = " + Quote("subset:" + dimension.Subset));
                        break;
                    case SubsetType.MDX:
                        conditions.Add(name + " = " + Quote("mdx:" + dimension.MDX));
                        break;
                    case SubsetType.Library:
                        // Parameters are joined as key=value pairs, so a library Sales with
                        // Year=2020 and Qtr=1 becomes 'library:Sales(Year=2020,Qtr=1)'. Without
                        // parameters the parentheses are dropped.
                        string parameters = String.Join(",", dimension.Library.Parameters.Select(p => p.Key + "=" + p.Value));
                        conditions.Add(name + " = " + Quote("library:" + dimension.Library.Name + (parameters.Length > 0 ? "(" + parameters + ")" : "")));
                        break;
                }
            }
            // Dimensions of type None add nothing. With no conditions at all the statement has no
            // WHERE clause.
            return "SELECT * FROM " + view.GetMethodName() + (conditions.Count > 0 ? " WHERE " + String.Join(" AND ", conditions) : "");
        }

        private static string Quote(string value)
        {
            // Embedded quotes are doubled, so O'Neil becomes 'O''Neil'.
            return "'" + value.Replace("'", "''") + "'";
        }
    }
}
