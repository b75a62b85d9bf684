/*
 * Tests a TM1 connection by copying the editor's settings into the ESManager library's connection
 * type and signing in through ESMgrWin. The manager is only created by Connect, so Disconnect has
 * nothing to close until Connect has run.
 */
using ESManager;
using ESObjects;

namespace ServerConfiguration
{
    /// <summary>
    /// Signs in to the TM1 server of a connection through ESMgrWin, to test it.
    /// </summary>
    public class TM1Server
    {
        private readonly TM1Connection _connection;
        private ESMgrWin _manager;

        public TM1Server(TM1Connection connection)
        {
            _connection = connection;
        }

        /// <summary>True when the server accepted the sign-in.</summary>
        public bool Connect()
        {
            // Most null strings become empty. The password, install directory, headless browser
            // path and sign-in script pass through unchanged. UseOData picks the REST connection
            // type over the native one.
            var connection = new RenneNia.TM1Connection
            {
                ConnectionType = _connection.UseOData ? "TM1OData" : "TM1",
                ODATAUrl = _connection.ODataURI ?? "",
                AdminHost = _connection.AdminHost ?? "",
                TM1Server = _connection.ServerName ?? "",
                UserName = _connection.Username ?? "",
                Password = _connection.Password,
                CertFile = _connection.CertFile ?? "",
                CertID = _connection.CertID ?? "",
                CamNamespace = _connection.CAMNamespace ?? "",
                TM1InstallDirectory = _connection.TM1InstallDirectory,
                HeadlessBrowserPath = _connection.HeadlessBrowserPath,
                AuthScript = _connection.AuthScript,
                AuthType = AuthType(_connection.TM1ConnectionMethod)
            };
            // Each call builds a new manager and replaces any earlier one held in _manager.
            _manager = new ESMgrWin(new ESConfig { TM1Connection = connection });
            return _manager.Login(connection);
        }

        public void Disconnect()
        {
            if (_manager != null)
                _manager.Disconnect();
        }

        /// <summary>The sign-in of ESMgrWin.Login that the connection method stands for.</summary>
        private static string AuthType(TM1ConnectionType method)
        {
            // Only the integrated and CAM methods map to a name. TM1Predefined, TM1UserPrompted
            // and Null fall through to the empty string.
            switch (method)
            {
                case TM1ConnectionType.TM1Integrated:
                    return "integrated";
                case TM1ConnectionType.CAMNamespaceIntegrated:
                    return "camnamespaceintegrated";
                case TM1ConnectionType.CAMNamespacePredefined:
                case TM1ConnectionType.CAMNamespaceUserPrompted:
                    return "camnamespace";
                default:
                    return "";
            }
        }
    }
}
