/*
 * Gives the IIS tests a private IIS configuration file in a temporary folder. The constructor
 * points the IIS_APPLICATIONHOST environment variable at an applicationHost.xml in that folder.
 * Reset writes the starting configuration and calls IISMgr.RecycleManager, and Dispose clears the
 * variable and deletes the folder.
 */
using System;
using System.IO;
using Xunit;

namespace Backend.Tests.ServerConfiguration
{
    /// <summary>
    /// An IIS stand-in configuration in a folder of its own: one site, "Default Web Site", on
    /// 127.0.0.1:8080 with its pool, which each test starts from.
    /// </summary>
    public class IISFixture : IDisposable
    {
        public IISFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "iis-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "wwwroot"));
            // The file itself is written only by Reset, so Reset must run before any IIS call.
            Environment.SetEnvironmentVariable("IIS_APPLICATIONHOST", Path.Combine(Folder, "applicationHost.xml"));
        }

        public string Folder { get; private set; }

        /// <summary>Writes the configuration the tests start from.</summary>
        public void Reset()
        {
            File.WriteAllText(Path.Combine(Folder, "applicationHost.xml"),
                "<configuration><system.applicationHost>" +
                "<applicationPools><add name=\"DefaultAppPool\" managedRuntimeVersion=\"v4.0\" managedPipelineMode=\"Integrated\" /></applicationPools>" +
                "<sites><site name=\"Default Web Site\" id=\"1\"><application path=\"/\" applicationPool=\"DefaultAppPool\">" +
                "<virtualDirectory path=\"/\" physicalPath=\"" + Path.Combine(Folder, "wwwroot") + "\" /></application>" +
                "<bindings><binding protocol=\"http\" bindingInformation=\"127.0.0.1:8080:\" /></bindings></site></sites>" +
                "</system.applicationHost></configuration>");
            global::ServerConfiguration.IISMgr.RecycleManager();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("IIS_APPLICATIONHOST", null);
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// xUnit shares one fixture across every class in the IIS collection and runs those classes one
    /// after another, which the shared environment variable and file need.
    /// </summary>
    [CollectionDefinition("IIS")]
    public class IISCollection : ICollectionFixture<IISFixture>
    {
    }
}
