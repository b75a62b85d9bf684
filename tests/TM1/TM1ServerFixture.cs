/*
 * Starts a local TM1 server for the "TM1 server" collection, on a free loopback port, using the
 * model file beside the test assembly and a temporary folder unique to this instance. It hands
 * tests configs pointing at that server and logged-in managers. Disposing it stops the server and
 * deletes the folder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ESManager;
using ESObjects;
using RenneNia;
using Xunit;

namespace Backend.Tests.TM1
{
    /// <summary>
    /// Starts the TM1 stand-in server on a free port of 127.0.0.1 for the tests of a collection.
    /// </summary>
    public class TM1ServerFixture : IDisposable
    {
        public TM1ServerFixture()
        {
            // The Guid gives each fixture its own files folder, so runs never share uploaded files
            // or blobs.
            Files = Path.Combine(Path.GetTempPath(), "tm1files-" + Guid.NewGuid().ToString("N"));
            // Binding port 0 makes the operating system pick a free port. The listener is stopped
            // so the server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Host = TM1Server.Host.Start("127.0.0.1", port, ModelPath, Files);
        }

        public TM1Server.Host Host { get; private set; }
        public string Url { get { return Host.Url; } }
        public string Files { get; private set; }

        public static string ModelPath
        {
            get
            {
                // model.json is looked up in the directory of the test assembly.
                return Path.Combine(Path.GetDirectoryName(typeof(TM1ServerFixture).Assembly.Location), "model.json");
            }
        }

        public ESConfig Config()
        {
            var config = new ESConfig();
            // Each call returns a new config, so changes a test makes to it stay local.
            config.TM1Connection = new TM1Connection { ConnectionType = "TM1OData", ODATAUrl = Url };
            return config;
        }

        /// <summary>An ESMgrWin signed in as the given user.</summary>
        public ESMgrWin Login(string user = "admin", string password = "apple")
        {
            var manager = new ESMgrWin(Config());
            manager.Login("127.0.0.1", "Planning", user, password, "", "");
            return manager;
        }

        public void Dispose()
        {
            Host.Dispose();
            // The folder is removed only if it was created.
            if (Directory.Exists(Files))
                Directory.Delete(Files, true);
        }
    }

    /// <summary>
    /// The name must match the Collection attribute on the test classes that share this fixture.
    /// </summary>
    [CollectionDefinition("TM1 server")]
    public class TM1ServerCollection : ICollectionFixture<TM1ServerFixture>
    {
    }
}
