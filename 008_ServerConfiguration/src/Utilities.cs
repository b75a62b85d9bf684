/*
 * Static helpers shared by the windows: locating folders, comparing version strings, writing the
 * data agent's config as indented JSON, and removing shortcuts. They also find, select and test
 * the visibility of elements in WPF DataGrids and the visual tree. GetCell reaches a cell through
 * its row container and GetVisualChild, scrolling the row into view when virtualization has not
 * yet created it. SelectDataGridRowByColumnValue builds on GetCell.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json;

namespace ServerConfiguration
{
    /// <summary>
    /// Helpers of the windows (grids, the visual tree, keys), the versions and files the tool
    /// compares and writes.
    /// </summary>
    public static class Utilities
    {
        /// <summary>The Windows folder; on a system without one, the root of the current folder.</summary>
        public static string WindowsDirectory()
        {
            string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // Path.GetPathRoot of a rooted current folder gives its drive root, for example C:\
            // for C:\work\x.
            return String.IsNullOrEmpty(windows) ? Path.GetPathRoot(Environment.CurrentDirectory) : windows;
        }

        /// <summary>Negative when version1 is older than version2; a version that can't be read counts as 0.0.</summary>
        public static int CompareVersions(string version1, string version2)
        {
            Version first, second;
            // Version.TryParse needs at least major.minor, so "5" or null counts as 0.0. Parts
            // compare as numbers, not text, so "10.2" against "9.8" gives a positive result.
            if (!Version.TryParse(version1, out first))
                first = new Version(0, 0);
            if (!Version.TryParse(version2, out second))
                second = new Version(0, 0);
            return first.CompareTo(second);
        }

        public static void SaveDataAgentConfig(DataAgent dataAgent)
        {
            // Overwrites the whole DataAgent.config beside the program with the given object. The
            // DataAgent folder must already exist, since WriteAllText does not create folders.
            File.WriteAllText(Path.Combine(WebDirectory.AssemblyPath, "DataAgent", "DataAgent.config"), JsonConvert.SerializeObject(dataAgent, Formatting.Indented));
        }

        /// <summary>Deletes an application's shortcuts from the product's programs folder and the desktop.</summary>
        public static void DeleteShortcuts(string shortcutFilename, string type)
        {
            // Shortcuts of the ES type live in a folder with a longer name. Any other type's text
            // is used as the folder name itself.
            string product = type == ItemType.ES.ToString() ? "Enterprise Services" : type;
            foreach (string shortcut in new[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "EvviTix", product, shortcutFilename),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), shortcutFilename)
            })
            {
                if (File.Exists(shortcut))
                    File.Delete(shortcut);
            }
        }

        public static bool IsLetterOrDigit(Key key)
        {
            // Both top-row digits and number-pad digits count. Letters are matched by key, so case
            // plays no part.
            return (key >= Key.A && key <= Key.Z) || (key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9);
        }

        public static void SelectDefaultRow(DataGrid grid)
        {
            if (grid.Items.Count > 0)
            {
                grid.SelectedIndex = 0;
                grid.ScrollIntoView(grid.Items[0]);
            }
        }

        /// <summary>Selects the first row whose cell in the column shows the value.</summary>
        public static void SelectDataGridRowByColumnValue(DataGrid grid, int column, string value)
        {
            // Rows are scanned in order and the first match wins. A cell whose content is not a
            // TextBlock, such as one from a template column, never matches.
            for (int row = 0; row < grid.Items.Count; row++)
            {
                DataGridCell cell = GetCell(grid, row, column);
                TextBlock text = cell == null ? null : cell.Content as TextBlock;
                if (text != null && text.Text == value)
                {
                    grid.SelectedIndex = row;
                    grid.ScrollIntoView(grid.Items[row]);
                    return;
                }
            }
        }

        public static DataGridCell GetCell(DataGrid grid, int row, int column)
        {
            var rowContainer = grid.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
            // With row virtualization, an off-screen row has no container yet. Updating the layout
            // and scrolling to the row makes the grid generate one, so the second lookup can
            // succeed.
            if (rowContainer == null)
            {
                grid.UpdateLayout();
                grid.ScrollIntoView(grid.Items[row]);
                rowContainer = grid.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
            }
            DataGridCellsPresenter presenter = rowContainer == null ? null : GetVisualChild<DataGridCellsPresenter>(rowContainer);
            // A null at any step returns null rather than throwing.
            return presenter == null ? null : presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
        }

        /// <summary>The first element of the type below the parent in the visual tree.</summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i) as Visual;
                // The search is depth-first: each child is tested and then searched below before
                // the next sibling is tried.
                T found = child as T ?? (child == null ? null : GetVisualChild<T>(child));
                if (found != null)
                    return found;
            }
            return null;
        }

        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            // A null parent yields nothing. Results come lazily, each element before its own
            // descendants.
            for (int i = 0; parent != null && i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                    yield return (T)child;
                foreach (T grandChild in FindVisualChildren<T>(child))
                    yield return grandChild;
            }
        }

        /// <summary>True when the element is shown and lies, at least in part, inside the container.</summary>
        public static bool IsUserVisible(FrameworkElement element, FrameworkElement container)
        {
            if (element == null || container == null || !element.IsVisible || !element.IsDescendantOf(container))
                return false;
            // The element's box is mapped into the container's coordinates and tested for overlap
            // with the container's box, so an element that is only partly scrolled into view still
            // counts.
            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
            return new Rect(0, 0, container.ActualWidth, container.ActualHeight).IntersectsWith(bounds);
        }
    }
}
