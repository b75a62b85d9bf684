// Stand-in for the Telerik WPF controls the configuration tool uses, written as plain WPF
// controls with only the members it calls. RadTreeView is a TreeView that finds items by a path
// of their texts (each item's Text, else its Name, e.g. "host/Web Sites (IIS 10.0)/Default Web
// Site"), reports selection as SelectionChanged and double clicks as ItemDoubleClick.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadTreeViewItem : TreeViewItem
    {
        /// <summary>The data item the container shows.</summary>
        public object Item
        {
            get { return DataContext; }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }
    }

    public class RadTreeView : System.Windows.Controls.TreeView
    {
        public static readonly RoutedEvent ItemDoubleClickEvent = EventManager.RegisterRoutedEvent("ItemDoubleClick", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadTreeView));

        public event SelectionChangedEventHandler SelectionChanged;

        public event EventHandler<RadRoutedEventArgs> ItemDoubleClick
        {
            add { AddHandler(ItemDoubleClickEvent, value); }
            remove { RemoveHandler(ItemDoubleClickEvent, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent,
                e.OldValue == null ? new object[0] : new[] { e.OldValue }, e.NewValue == null ? new object[0] : new[] { e.NewValue }));
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // Any double click on the tree raises ItemDoubleClick while an item is selected, with
            // the selected data item as source, even when the click lands elsewhere. Telerik
            // raises it for the item that was double-clicked.
            if (SelectedItem != null)
                RaiseEvent(new RadRoutedEventArgs(ItemDoubleClickEvent, SelectedItem));
        }

        /// <summary>The container of the item at the path, its ancestors expanded on the way; null when there is none.</summary>
        public RadTreeViewItem GetItemByPath(string path, string separator)
        {
            ItemsControl parent = this;
            RadTreeViewItem container = null;
            foreach (string text in path.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries))
            {
                object item = parent.Items.Cast<object>().FirstOrDefault(i => TextOf(i) == text);
                if (item == null)
                    return null;
                if (container != null)
                    container.IsExpanded = true;
                parent.UpdateLayout();
                container = parent.ItemContainerGenerator.ContainerFromItem(item) as RadTreeViewItem;
                if (container == null)
                    return null;
                parent = container;
            }
            return container;
        }

        public void SelectItemByPath(string path, string separator)
        {
            RadTreeViewItem container = GetItemByPath(path, separator);
            if (container != null)
                container.IsSelected = true;
        }

        private static string TextOf(object item)
        {
            foreach (string name in new[] { "Text", "Name" })
            {
                var property = item.GetType().GetProperty(name);
                object value = property == null ? null : property.GetValue(item, null);
                if (value != null)
                    return value.ToString();
            }
            return item.ToString();
        }
    }

    public class RadContextMenu : ContextMenu
    {
    }
}

namespace Telerik.Windows.Controls.Navigation
{
    public class Button : System.Windows.Controls.Button
    {
    }
}

namespace Telerik.Windows.Controls.TreeView { internal static class Namespace { } }
namespace Telerik.Windows.Controls.GridView { internal static class Namespace { } }
namespace Telerik.Windows.Data { internal static class Namespace { } }
