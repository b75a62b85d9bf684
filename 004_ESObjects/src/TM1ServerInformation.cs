using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;

namespace ESObjects
{
    /// <summary>
    /// Container to host server information and configuration parameters.
    /// </summary>
    public class TM1ServerInformation : ESBase
    {
        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        public string ServerName { get; set; }
        /// <summary>
        /// Gets or sets the admin host.
        /// </summary>
        public string AdminHost { get; set; }
        /// <summary>
        /// Gets or sets the Application Version number, as a String.
        /// </summary>
        public string ProductVersion { get; set; }
        /// <summary>
        /// Gets or sets the major version of the server.
        /// </summary>
        public int VersionMajor { get; set; }
        /// <summary>
        /// Gets or sets the minor version of the server.
        /// </summary>
        public int VersionMinor{ get; set; }
        /// <summary>
        /// Gets or sets the Server port number.
        /// </summary>
        public int PortNumber { get; set; }
        /// <summary>
        /// Gets or sets the Client Message PortNumber.
        /// </summary>
        public int ClientMessagePortNumber { get; set; }
        /// <summary>
        /// Gets or sets the HTTP Port number.
        /// </summary>
        public int HTTPPortNumber { get; set; }
        /// <summary>
        /// Gets or sets a Boolean value representing the Integrated Security Mode of the server.
        /// </summary>
        public bool IntegratedSecurityMode { get; set; }
        /// <summary>
        /// Gets or sets the SecurityModeValue
        /// </summary>
        public string SecurityMode { get; set; }
        /// <summary>
        /// Gets or sets the PrincipalName.
        /// </summary>
        public string PrincipalName { get; set; }
        /// <summary>
        /// Gets or sets the SecurityPackageName.
        /// </summary>
        public string SecurityPackageName { get; set; }
        /// <summary>
        /// Gets or sets the ClientCAMUri(s) which contains a list of values.
        /// </summary>
        public List<string> ClientCAMURIs { get; set; }
        /// <summary>
        /// Gets or sets the Web CAMServer URI.
        /// </summary>
        public string WebCAMURI { get; set; }
        /// <summary>
        /// Gets or sets the clientPingCAMPassport.
        /// </summary>
        public int ClientPingCAMPassport { get; set; }
        /// <summary>
        /// Gets or sets the server CAMURI.
        /// </summary>
        public string ServerCAMURI { get; set; }
        /// <summary>
        /// Gets or sets the ClientCAMURI.
        /// </summary>
        public string ClientCAMURI { get; set; }
        /// <summary>
        /// Gets or sets a Boolean value indicating whether N and C rules can be defined separately.
        /// </summary>
        public bool AllowSeparateNandCRules { get; set; }
        /// <summary>
        /// Gets or sets the location on the TM1 servers where the distributed dump files are moved to (DistributedOutputDir in tm1s.cfg)
        /// </summary>
        public string DistributedOutputDir { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether sandboxing is disabled.
        /// </summary>
        public bool DisableSandboxing { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether JobQueuing is activated or not.
        /// </summary>
        public bool JobQueuing { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether feeders are re-evaluated for fed cells on data change.
        /// </summary>
        public bool ForceReevaluationOfFeedersForFedCellsOnDataChange { get; set; }
        /// <summary>
        /// Gets or sets the full path of the DataBase Directory.
        /// </summary>
        public string DataBaseDirectory { get; set; }
        /// <summary>
        /// Gets or sets a value indicating if unicode upper and lower case conversion is switched on
        /// </summary>
        public bool UnicodeUpperLowerCase { get; set; }
    }
}
