using System.Collections.ObjectModel;

namespace ServerConfiguration
{
    /// <summary>
    /// Tree node for an IIS application (or a folder of the application paths that holds none),
    /// with the applications nested under its virtual path as Children.
    /// </summary>
    public class ApplicationItem : BindableObject
    {
        private bool _isExpanded;

        public ApplicationItem()
        {
            Children = new ObservableCollection<ApplicationItem>();
        }

        public string Name { get; set; }
        public string Key { get; set; }
        public ItemType ItemType { get; set; }
        public string IconImage { get; set; }
        public string SiteName { get; set; }
        public string VirtualPath { get; set; }
        public string PhysicalPath { get; set; }
        public string IISFullPath { get; set; }
        public string PoolName { get; set; }
        /// <summary>Product version of the application's ESWebService.dll.</summary>
        public string Version { get; set; }
        public object ParentItem { get; set; }
        /// <summary>Set on a new application so that selecting it keeps the editor in view.</summary>
        public bool KeepVisible { get; set; }
        public ObservableCollection<ApplicationItem> Children { get; set; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }
            }
        }
    }
}
