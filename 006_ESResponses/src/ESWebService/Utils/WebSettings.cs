/*
 * Reads and edits the web application's configuration. The constructor opens the application root
 * configuration and caches its appSettings and connectionStrings sections, and the other members
 * look up, add, replace, remove, encrypt or decrypt entries in those cached sections. Each
 * connection is stored as seven semicolon-separated fields whose positions come from connLoc.
 * AddConnection writes the fields in that order, and the GetConnection* accessors split the stored
 * string and pick one position. The _ConnStrings array is scratch state shared by all of these
 * members and is rewritten on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Configuration;
using System.Web.Configuration;

namespace ESWebService.Utils
{
    public class WebSettings
    {
        /// <summary>
        /// Gives each connection field its position in the stored string: Server 0, AuthType 1,
        /// Host 2, UserName 3, Password 4, CertFile 5, CertID 6. Reordering these members changes
        /// how already stored strings are read back.
        /// </summary>
        enum connLoc
        {
            Server,
            AuthType,
            Host,
            UserName,
            Password,
            CertFile,
            CertID
        }

        private Configuration _Config = null;
        private AppSettingsSection _AppSettings = null;
        private ConnectionStringsSection _Connections = null;
        /// <summary>
        /// Scratch array of connection fields: AddConnection fills it before joining, and each
        /// getter replaces it with its split result, so its contents reflect only the latest call.
        /// </summary>
        private string[] _ConnStrings = null;

        /// <summary>
        /// Constructor used to open settings file and work with its contents.
        /// </summary>
        public WebSettings()
        {
            // Any failure is swallowed and leaves the remaining fields null. Members that test for
            // null then act as if no settings exist, while AppSettings, Connections and the
            // Encrypt/Decrypt methods read the sections without a check.
            try //try to load settings file
            {
                _Config = WebConfigurationManager.OpenWebConfiguration("~");
                _AppSettings = (AppSettingsSection)_Config.GetSection("appSettings");
                _Connections = (ConnectionStringsSection)_Config.GetSection("connectionStrings");
                _ConnStrings = new string[7];
            }
            catch //do nothing
            {
            }
        }
        /// <summary>
        /// Destructor: call save.
        /// </summary>
        ~WebSettings()
        {
            // Runs as a finalizer during garbage collection and only re-marks the section; nothing
            // here writes the file.
            Save(); //save any changes made to the config file
        }
        /// <summary>
        /// Save settings API.
        /// </summary>
        public void Save()
        {
            // ForceSave marks the appSettings section to be written when the Configuration object
            // is next saved; this method does not call Configuration.Save itself.
            if (_Config != null)
            {
                _AppSettings.SectionInformation.ForceSave = true;
            }
        }
        /// <summary>
        /// Gets a collection of key/value pairs that represent the settings.
        /// </summary>
        public KeyValueConfigurationCollection AppSettings
        {
            get { return _AppSettings.Settings; }
        }
        /// <summary>
        /// Add a new key/value pair to the app settings section.
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strValue"></param>
        public void AddAppSetting(string strKey, string strValue)
        {
            if (_AppSettings != null)
            {
                // The existence check ignores case, so an existing key is overwritten in place
                // rather than added a second time.
                if (AppSettingExists(strKey))
                {
                    _AppSettings.Settings[strKey].Value = strValue;
                    return;
                }
                _AppSettings.Settings.Add(strKey, strValue);
            }
        }
        /// <summary>
        /// Verifies if the specified key exists within the app settings section.
        /// </summary>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public bool AppSettingExists(string strKey)
        {
            bool bFound = false;
            if (_AppSettings != null)
            {
                foreach (string settingKey in _AppSettings.Settings.AllKeys)
                {
                    // Compares the lower-cased form of every key, so 'Timeout' and 'TIMEOUT' count
                    // as the same setting; a null strKey throws here.
                    if (settingKey.ToLower() == strKey.ToLower()) //case insensitive comparison
                    {
                        bFound = true;
                        break;
                    }
                }
            }
            return bFound;
        }
        /// <summary>
        /// Get the requested setting and return the specified default if does not exist.
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strDefault"></param>
        /// <returns></returns>
        public string GetAppSetting(string strKey, string strDefault)
        {
            if ((_AppSettings != null) && (AppSettingExists(strKey)))
            {
                return _AppSettings.Settings[strKey].Value; //get existing
            }
            //does not exist, so just return the specified default
            return strDefault;
        }
        /// <summary>
        /// Get the requested setting and create it with the specified default if does not exist.
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strDefault"></param>
        /// <returns></returns>
        public string DefaultAppSetting(string strKey, string strDefault)
        {
            // Unlike GetAppSetting, a missing key is created with the default value, so that value
            // is recorded in the cached section for the next save.
            if ((_AppSettings != null) && (AppSettingExists(strKey)))
            {
                return _AppSettings.Settings[strKey].Value; //get existing
            }
            AddAppSetting(strKey, strDefault); //create and set default 
            return strDefault;
        }
        public void RemoveAppSetting(string strKey)
        {
            if (_AppSettings != null)
            {
                _AppSettings.Settings.Remove(strKey);
            }
        }
        public void UpdateAppSetting(string strKey, string strValue)
        {
            // Same behaviour as AddAppSetting: a missing key is added and an existing one is
            // overwritten.
            AddAppSetting(strKey, strValue);
        }
        public void DecryptAppSettings()
        {
            if (_AppSettings.SectionInformation.IsProtected)
            {
                _AppSettings.SectionInformation.UnprotectSection(); //decrypt settings
            }
        }
        public void EncryptAppSettings()
        {
            if (!_AppSettings.SectionInformation.IsProtected)
            {
                // Encrypts the section with the RSA protected-configuration provider; the
                // IsProtected check avoids protecting a section that is already protected.
                _AppSettings.SectionInformation.ProtectSection("RsaProtectedConfigurationProvider"); //encrypt settings
            }
        }
        public ConnectionStringSettingsCollection Connections
        {
            get { return _Connections.ConnectionStrings; }
        }
        public void AddConnectionSingleSignon(string strName, string strProvider, string strHost, string strServer, string strCertFile, string strCertID, string strUsername, string strPassword)
        {
            // Stores the auth type field as 'single', together with the given user name and
            // password.
            AddConnection(strName, strProvider, strHost, strServer, "single", strCertFile, strCertID, strUsername, strPassword);
        }
        public void AddConnectionIntegrated(string strName, string strProvider, string strHost, string strServer, string strCertFile, string strCertID)
        {
            // Integrated connections store the literal 'integrated' and empty user name and
            // password fields, which keeps all seven positions present.
            AddConnection(strName, strProvider, strHost, strServer, "integrated", strCertFile, strCertID, "", "");
        }
        private void AddConnection(string strName, string strProvider, string strHost, string strServer, string strAuthType, string strCertFile, string strCertID, string strUsername, string strPassword)
        {
            string strConnectionString = "";
            if (_Connections != null)
            {
                // A fresh array keeps fields left by an earlier getter call out of the new string.
                _ConnStrings = new string[7];
                //build the connection string members into the arrays in the order in which they must appear in the arrays
                _ConnStrings[(int)connLoc.Host] = strHost;
                _ConnStrings[(int)connLoc.Server] = strServer;
                _ConnStrings[(int)connLoc.UserName] = strUsername;
                _ConnStrings[(int)connLoc.Password] = strPassword;
                _ConnStrings[(int)connLoc.AuthType] = strAuthType;
                _ConnStrings[(int)connLoc.CertFile] = strCertFile;
                _ConnStrings[(int)connLoc.CertID] = strCertID;
                // Because connLoc fixes the positions, Host 'h', Server 's', integrated auth, cert
                // file 'c' and cert ID 'id' join to 's;integrated;h;;;c;id'. A field value
                // containing ';' would split into extra fields when read back.
                strConnectionString = String.Join(";", _ConnStrings); //collapse string array to semicolon delimited string
                // An existing entry is removed first so that the Add below acts as a replace.
                if (ConnectionExists(strName))
                {
                    _Connections.ConnectionStrings.Remove(strName); //remove connection string if exists
                }
                _Connections.ConnectionStrings.Add(new ConnectionStringSettings(strName, strConnectionString, strProvider));
            }
        }
        /// <summary>
        /// Verifies if the specified key exists within the connections section.
        /// </summary>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public bool ConnectionExists(string strKey)
        {
            bool bFound = false;
            if (_Connections != null)
            {
                foreach (ConnectionStringSettings setting in _Connections.ConnectionStrings)
                {
                    if (setting.Name.ToLower() == strKey.ToLower()) //case insensitive comparison
                    {
                        bFound = true;
                        break;
                    }
                }
            }
            return bFound;
        }
        public string GetConnection(string strKey)
        {
            if (_Connections != null)
            {
                try
                {
                    // The indexer yields null for an unknown name, and the resulting exception is
                    // caught, so a missing connection returns null.
                    return _Connections.ConnectionStrings[strKey].ConnectionString;
                }
                catch
                {
                }
            }
            return null;
        }
        public string GetConnectionProvider(string strKey)
        {
            if (_Connections != null)
            {
                try
                {
                    return _Connections.ConnectionStrings[strKey].ProviderName;
                }
                catch
                {
                }
            }
            return null;
        }
        public string GetConnectionHost(string strKey)
        {
            string strConnection = GetConnection(strKey);
            if (strConnection != null)
            {
                _ConnStrings = strConnection.Split(new Char[] { ';' });
                // A string with fewer fields than the requested position returns null instead of
                // throwing; e.g. 's;single' has two fields, so Host at position 2 is absent.
                if (_ConnStrings.GetLength(0) > (int)connLoc.Host)
                {
                    return _ConnStrings[(int)connLoc.Host];
                }
            }
            return null;
        }
        public string GetConnectionServer(string strKey)
        {
            string strConnection = GetConnection(strKey);
            if (strConnection != null)
            {
                // Server is field 0, so any non-null connection string yields this field, even one
                // with no semicolons.
                _ConnStrings = strConnection.Split(new Char[] { ';' });
                if (_ConnStrings.GetLength(0) > (int)connLoc.Server)
                {
                    return _ConnStrings[(int)connLoc.Server];
                }
            }
            return null;
        }
        public string GetConnectionUserName(string strKey)
        {
            string strConnection = GetConnection(strKey);
            if (strConnection != null)
            {
                _ConnStrings = strConnection.Split(new Char[] { ';' });
                if (_ConnStrings.GetLength(0) > (int)connLoc.UserName)
                {
                    return _ConnStrings[(int)connLoc.UserName];
                }
            }
            return null;
        }
        public string GetConnectionPassword(string strKey)
        {
            string strConnection = GetConnection(strKey);
            if (strConnection != null)
            {
                _ConnStrings = strConnection.Split(new Char[] { ';' });
                // The password is held as plain field text in the stored string; on disk it is
                // covered only when the section is encrypted with EncryptConnection.
                if (_ConnStrings.GetLength(0) > (int)connLoc.Password)
                {
                    return _ConnStrings[(int)connLoc.Password];
                }
            }
            return null;
        }
        public string GetAuthenticationType(string strKey)
        {
            string strConnection = GetConnection(strKey);
            if (strConnection != null)
            {
                _ConnStrings = strConnection.Split(new Char[] { ';' });
                // Same split-and-index pattern as GetConnectionHost, reading position 1.
                if (_ConnStrings.GetLength(0) > (int)connLoc.AuthType)
                {
                    return _ConnStrings[(int)connLoc.AuthType];
                }
            }
            return null;
        }
        public string GetConnectionCertFile(string strKey)
        {
            string strConnection = GetConnection(strKey);
            if (strConnection != null)
            {
                _ConnStrings = strConnection.Split(new Char[] { ';' });
                if (_ConnStrings.GetLength(0) > (int)connLoc.CertFile)
                {
                    return _ConnStrings[(int)connLoc.CertFile];
                }
            }
            return null;
        }
        public string GetConnectionCertID(string strKey)
        {
            string strConnection = GetConnection(strKey);
            if (strConnection != null)
            {
                _ConnStrings = strConnection.Split(new Char[] { ';' });
                if (_ConnStrings.GetLength(0) > (int)connLoc.CertID)
                {
                    return _ConnStrings[(int)connLoc.CertID];
                }
            }
            return null;
        }
        public void UpdateConnectionIntegrated(string strName, string strProvider, string strHost, string strServer, string strCertFile, string strCertID)
        {
            // Updating is the same operation as adding, because AddConnection replaces any
            // existing entry of that name.
            AddConnectionIntegrated(strName, strProvider, strHost, strServer, strCertFile, strCertID);
        }
        public void UpdateConnectionSingleSignon(string strName, string strProvider, string strHost, string strServer, string strUsername, string strPassword, string strCertFile, string strCertID)
        {
            // This method takes the user name and password before the certificate fields, while
            // AddConnectionSingleSignon takes them after, so the arguments are reordered here.
            AddConnectionSingleSignon(strName, strProvider, strHost, strServer, strCertFile, strCertID, strUsername, strPassword);
        }
        public void DecryptConnection()
        {
            if (_Connections.SectionInformation.IsProtected)
            {
                // Unprotecting decrypts the section in the cached configuration; the file changes
                // only once the configuration is saved.
                _Connections.SectionInformation.UnprotectSection(); //decrypt settings
            }
        }
        public void EncryptConnection()
        {
            if (!_Connections.SectionInformation.IsProtected)
            {
                _Connections.SectionInformation.ProtectSection("RsaProtectedConfigurationProvider"); //encrypt settings
            }
        }
    }
}
