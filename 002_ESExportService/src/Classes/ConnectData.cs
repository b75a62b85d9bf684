using System;

namespace ESExportService.Classes
{
    public class ConnectData
    {
        public ConnectData()
        {

        }

        /// <summary>
        /// Builds a fresh ESConfig on every call by copying each connection field across one by
        /// one; a property added here is ignored until it is copied in this method.
        /// </summary>
        public ESObjects.ESConfig GetESConfig()
        {
            var Configuration = new ESObjects.ESConfig(); 
            Configuration.TM1Connection = new RenneNia.TM1Connection();
            Configuration.TM1Connection.ConnectionType = ConnectionType;
            Configuration.TM1Connection.AuthType = AuthenticationType;
            Configuration.TM1Connection.UserName = Username;
            Configuration.TM1Connection.Password = Password;
            Configuration.TM1Connection.AdminUserName = AdminUsername;
            Configuration.TM1Connection.AdminPassword = AdminPassword;
            Configuration.TM1Connection.CamUri = CAMDispatchUri;
            Configuration.TM1Connection.CamNamespace = CAMNamespace;
            Configuration.TM1Connection.AdminHost = AdminHost;
            Configuration.TM1Connection.TM1Server = TM1Server;
            Configuration.TM1Connection.CertFile = CertFile;
            Configuration.TM1Connection.CertID = CertID;
            Configuration.TM1Connection.TM1InstallDirectory = TM1InstallDirectory;
            Configuration.TM1Connection.ODATAUrl = TM1ODataUrl;
            // TraceFile, LogFile, Proxy and the logging fields sit on the config itself rather
            // than on TM1Connection.
            Configuration.TraceFile = TraceFile;
            Configuration.LogFile = LogFile;
            Configuration.Proxy = Proxy;
            Configuration.EnableLogging = EnableLogging;
            Configuration.LogFormat = LogFormat;
            Configuration.ConfigVersion = ConfigVersion;
            // TraceSettings is assigned by reference, not copied, so changes made through the
            // returned config also affect this object.
            Configuration.TraceSettings = this.TraceSettings;
            // A null TraceSettings is replaced with a default TraceFlags so consumers never see
            // null, though this object's own property stays null.
            if (Configuration.TraceSettings == null)
                Configuration.TraceSettings = new ESObjects.TraceFlags();
            // EncryptionSettings follows the same rule: shared by reference, and defaulted when
            // null.
            Configuration.TM1Connection.EncryptionSettings = this.EncryptionSettings;
            if (Configuration.TM1Connection.EncryptionSettings == null)
                Configuration.TM1Connection.EncryptionSettings = new RenneNia.EncryptionSettings();
            return Configuration;
        }
  

        public string ConnectionType { get; set; }

        public string TM1ODataUrl { get; set; }


        /// <summary>
        /// Authentication type, basic or CAM
        /// </summary>
        public string AuthenticationType { get; set; }


        /// <summary>
        /// User name, used for authentication
        /// </summary>
        public string Username { get; set; }

 

        /// <summary>
        /// Held and copied as plain text into the connection.
        /// </summary>
        public string Password { get; set; }
 
        /// <summary>
        /// Admin user name
        /// </summary>
        public string AdminUsername { get; set; }


        /// <summary>
        /// Admin password
        /// </summary>
        public string AdminPassword { get; set; }

 

        /// <summary>
        /// If true, use a user-provided proxy to connect to a web service (useful for TM1 cloud users)
        /// </summary>
        public bool EnableTM1WebProxy { get; set; }


        /// <summary>
        /// Location of the TM1 web proxy uri (useful for TM1 cloud users)
        /// </summary>
        public string TM1WebURL { get; set; }

        /// <summary>
        /// TM1 version
        /// </summary>
        public string TM1Version { get; set; }

        /// <summary>
        /// Cam Dispatch Uri {if using CAM authentication)
        /// </summary>
        public string CAMDispatchUri { get; set; }


        /// <summary>
        /// Cam Namespace (if authentication type = CAM)
        /// </summary>
        public string CAMNamespace { get; set; }

        /// <summary>
        /// Host name or IP Address of the TM1 tm1p.ini files
        /// </summary>
        public string AdminHost { get; set; }

        /// <summary>
        /// name of the tm1 server
        /// </summary>
        public string TM1Server { get; set; }

        /// <summary>
        /// Fully qualfied path to the certificate file.  This is required if you used self-signed certificates on the TM1 server
        /// </summary>
        public string CertFile { get; set; }

        /// <summary>
        /// Copied unchanged into TM1Connection.CertID.
        /// </summary>
        public string CertID { get; set; }

        /// <summary>
        /// The tm1 installation directory
        /// </summary>
        public string TM1InstallDirectory { get; set; }

        /// <summary>
        /// Proxy Server address and port (if using a proxy) 
        /// </summary>
        public string Proxy { get; set; }

        public string TraceFile { get; set; }

        public string LogFile { get; set; }

        public bool EnableLogging { get; set; }

        public string LogFormat { get; set; }

        public string ConfigVersion { get; set; }

        public ESObjects.TraceFlags TraceSettings { get; set; }

        public RenneNia.EncryptionSettings EncryptionSettings { get; set; }

 
    }
}
