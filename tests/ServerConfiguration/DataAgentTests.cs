/*
 * Checks a round trip of the data agent configuration. IIS.LoadTM1ConnectServers reads
 * DataAgent.config from a DataAgent folder under the tool's assembly path into a tree of site
 * items. Utilities.SaveDataAgentConfig writes an edited DataAgent object back to that same file.
 * The test copies the shipped config in, checks the Planning node, deletes that server, saves, and
 * checks that the other settings survive and the tree comes back empty. The folder is removed in
 * finally, after which loading returns false because the file is gone.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ServerConfiguration;
using Xunit;

namespace Backend.Tests.ServerConfiguration
{
    public class DataAgentTests
    {
        [Fact]
        public void DataAgentConfigIsReadIntoTheTreeAndSavedWithoutADeletedServer()
        {
            string folder = Path.Combine(WebDirectory.AssemblyPath, "DataAgent");
            string file = Path.Combine(folder, "DataAgent.config");
            Directory.CreateDirectory(folder);
            // The data agent's own DataAgent.config, with one server: Planning.
            File.Copy(Path.Combine(WebDirectory.AssemblyPath, "DataAgent.config"), file, true);
            try
            {
                var agents = new SitesFolderItem();
                Assert.True(IIS.LoadTM1ConnectServers(agents));
                SiteItem planning = agents.SiteItems.Single();
                Assert.Equal("Planning", planning.Name);
                // The node's IIS path is the agents path prefix followed by the server name.
                Assert.Equal(Globals.AgentsPath + "Planning", planning.IISFullPath);
                Assert.Equal(ItemType.TM1ConnectServer, planning.ItemType);

                // As the window deletes a server: the rest is saved as it was read.
                var dataAgent = (DataAgent)JsonConvert.DeserializeObject(File.ReadAllText(file), typeof(DataAgent));
                dataAgent.TM1ConnectServers.Remove(dataAgent.TM1ConnectServers.Single(s => s.Name == "Planning"));
                dataAgent.PollingIntervalSeconds = 30;
                // The file read back below is the same DataAgent.config that was loaded, so the
                // save overwrites it.
                Utilities.SaveDataAgentConfig(dataAgent);

                var saved = (DataAgent)JsonConvert.DeserializeObject(File.ReadAllText(file), typeof(DataAgent));
                Assert.Equal(30, saved.PollingIntervalSeconds);
                Assert.Equal("DataAgent.log", saved.LogData.LogFileName);
                Assert.Empty(saved.TM1ConnectServers);
                agents = new SitesFolderItem();
                Assert.True(IIS.LoadTM1ConnectServers(agents));
                Assert.Empty(agents.SiteItems);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
            Assert.False(IIS.LoadTM1ConnectServers(new SitesFolderItem()));
        }
    }
}
