namespace ServerConfiguration
{
    /// <summary>
    /// The TM1 server of a server application as the editor sets it: the REST API at ODataURI,
    /// or the native API through the admin host, server name and SSL certificate.
    /// </summary>
    public class TM1Connection : Connection
    {
        public TM1ConnectionType TM1ConnectionMethod { get; set; }
        public bool UseOData { get; set; }
        public string ODataURI { get; set; }
        public string AdminHost { get; set; }
        public string ServerName { get; set; }
        public string CertID { get; set; }
        public string CertFile { get; set; }
        public string TM1InstallDirectory { get; set; }
        public string CAMNamespace { get; set; }
        public string HeadlessBrowserPath { get; set; }
        public string AuthScript { get; set; }

        public TM1Connection Clone()
        {
            return (TM1Connection)MemberwiseClone();
        }
    }
}
