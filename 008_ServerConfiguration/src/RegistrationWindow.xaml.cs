/*
 * Shows the product and the user's current registration details in a dialog. On Register it writes
 * the trimmed boxes back into the same UserSettings object the caller passed, and closes with a
 * true result.
 */
using System.Windows;
using RenneNia;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for RegistrationWindow.xaml: takes the user's registration details into
    /// their settings; the caller then asks Registration whether they hold.
    /// </summary>
    public partial class RegistrationWindow : Window
    {
        private readonly UserSettings _userSettings;

        public RegistrationWindow(UserSettings userSettings, string productName, string version)
        {
            InitializeComponent();
            _userSettings = userSettings;
            txtProduct.Text = productName + " " + version;
            txtUserName.Text = userSettings.UserName;
            txtCompany.Text = userSettings.Company;
            txtEmail.Text = userSettings.Email;
            txtRegistrationKey.Text = userSettings.RegistrationKey;
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            _userSettings.UserName = txtUserName.Text.Trim();
            _userSettings.Company = txtCompany.Text.Trim();
            _userSettings.Email = txtEmail.Text.Trim();
            _userSettings.RegistrationKey = txtRegistrationKey.Text.Trim();
            // Setting DialogResult to true closes the dialog and makes ShowDialog return true. The
            // settings object has already been changed in place, so the caller reads the new
            // values from it.
            DialogResult = true;
        }
    }
}
