using System.ComponentModel;

namespace ServerConfiguration
{
    /// <summary>
    /// Base of the tree's items: tells bound controls when a property changes.
    /// </summary>
    public class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
