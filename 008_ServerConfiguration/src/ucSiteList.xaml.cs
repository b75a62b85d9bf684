/*
 * Code-behind for the site list control: its XAML content is built in the constructor, and its
 * Loaded handler does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.Administration;

namespace ServerConfiguration
{
    /// <summary>
    ///     Interaction logic for ucSiteList.xaml
    /// </summary>
    public partial class ucSiteList : UserControl
    {
        public ucSiteList()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
