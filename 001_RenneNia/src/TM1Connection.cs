/*
 * Holds connection settings and stores both passwords only after passing them through
 * CryptoUtils.Encrypt. The plain Password and AdminPassword getters call CryptoUtils.Decrypt on
 * each read. The Encrypted properties return the stored text directly and, when set, decrypt the
 * value and route it back through the plain setter. The constructor sets most text settings to
 * empty strings and creates an EncryptionSettings.
 */
using RenneNia;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace RenneNia
{
    public class EncryptionSettings
    {
        public EncryptionSettings()
        { 
            // Only SSLVersion gets a starting value; Ciphers stays null until it is set.
            SSLVersion = -1;
        }

        public int SSLVersion
        {
            get;
            set;
        }

        public string Ciphers
        {
            get;
            set;
        }
    }

    public class TM1Connection
    {
        /// <summary>
        /// These defaults are CSS selectors that locate a username field, a password field and a
        /// sign-in link by name or id. Callers can override them through the PA selector
        /// properties.
        /// </summary>
        private string _paUsernameInputSelector = "input[name='username']";
        private string _paPasswordInputSelector = "input[name='password']";
        private string _paSigninBtnSelector = "a[id='signinbutton']";
        private int _authScriptTimeout = 15000;
        /// <summary>
        /// Both backing fields start empty, so the getters return "" without calling Decrypt.
        /// </summary>
        private string _password = "";
        private string _adminPassword = "";

        public TM1Connection()
        {
            UserName = "";
            Password = "";
            AdminUserName = "";
            AdminPassword = "";
            ODATAUrl = "";
            AdminHost = "";
            TM1Server = "";
            AuthType = "";
            CertFile = "";
            CertID = "";
            CamNamespace = "";
            CamPassport = "";
            CamUri = "";
            AuthScriptDeleteOutputFile = true;
            EncryptionSettings = new EncryptionSettings(); 
        }

        public string UserName { get; set; }
        public string Password
        {
            get
            {
                // A null or empty stored value is returned as it is; any other value is decrypted
                // on every read.
                return string.IsNullOrEmpty(_password) ? _password : CryptoUtils.Decrypt(_password);
            }

            set
            {
                // Empty values are stored without encryption, so an empty password reads back as
                // empty rather than being passed to Decrypt.
                if (!string.IsNullOrEmpty(value))
                    _password = CryptoUtils.Encrypt(value);
                else _password = value;
            }
        }
        public string AdminUserName { get; set; }
        public string AdminPassword
        {
            get
            {
                return string.IsNullOrEmpty(_adminPassword) ? _adminPassword : CryptoUtils.Decrypt(_adminPassword);
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                    _adminPassword = CryptoUtils.Encrypt(value);
                else _adminPassword = value;
            }
        }

        /// <summary>
        /// The getter returns the stored encrypted text. The setter decrypts the incoming value and
        /// hands it to Password, which encrypts it again, so the value is not stored as given.
        /// </summary>
        public string PasswordEncrypted
        {
            get
            {
                return _password;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                    Password = CryptoUtils.Decrypt(value);
                else Password = value;
            }
        }

        /// <summary>
        /// Works the same way as PasswordEncrypted, but for the admin password.
        /// </summary>
        public string AdminPasswordEncrypted
        {
            get
            {
                return _adminPassword;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                    AdminPassword = CryptoUtils.Decrypt(value);
                else AdminPassword = value;
            }
        }

        public string ODATAUrl { get; set; }
        public string AdminHost { get; set; }
        public string TM1Server { get; set; }
        public string AuthType { get; set; }
        /// <summary>
        /// Unlike the strings above, ConnectionType is not set by the constructor and starts as
        /// null. The same holds for TM1InstallDirectory, Proxy, AuthScript, HeadlessBrowserPath,
        /// AuthScriptWriteDirectory and UserAgent.
        /// </summary>
        public string ConnectionType { get; set; }
        public string CertFile { get; set; }
        public string CertID { get; set; }
        public string CamNamespace { get; set; }
        public string CamPassport { get; set; }
        public string CamUri { get; set; }
        public int VersionMajor { get; set; }
        public int VersionMinor { get; set; }
        public string TM1InstallDirectory { get; set; }
        public string Proxy { get; set; }
        public string PAUsernameInputSelector { get { return _paUsernameInputSelector; } set { _paUsernameInputSelector = value; } }
        public string PAPasswordInputSelector { get { return _paPasswordInputSelector; } set { _paPasswordInputSelector = value; } }
        public string PASigninBtnSelector { get { return _paSigninBtnSelector; } set { _paSigninBtnSelector = value; } }
        public int AuthScriptTimeout { get { return _authScriptTimeout; } set { _authScriptTimeout = value; } }
        public string AuthScript { get; set; }
        public string HeadlessBrowserPath { get; set; }
        /// <summary>
        /// AuthScriptWriteToFile starts false, while the constructor sets
        /// AuthScriptDeleteOutputFile to true.
        /// </summary>
        public bool AuthScriptWriteToFile { get; set; }
        public bool AuthScriptDeleteOutputFile { get; set; }
        public string AuthScriptWriteDirectory { get; set; }
        public bool UseCustomAuthScript { get; set; }
        public string UserAgent { get; set; }
        public EncryptionSettings EncryptionSettings { get; set; }
    }
}
