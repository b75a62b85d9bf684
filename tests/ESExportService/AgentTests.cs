/*
 * Tests the export agent against a real configuration file. The agent reads DataAgent.config from
 * beside its assembly. The constructor keeps that file's shipped text, and Dispose writes it back
 * and deletes the test's temporary folder. As a result, a test can rewrite the file freely.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Backend.Tests.ESWebService;
using ESExportService;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests.ESExportService
{
    /// <summary>
    /// Tests in one named xUnit collection do not run in parallel, which matters because they share
    /// the config file beside the assembly.
    /// </summary>
    [Collection("Site")]
    public class AgentTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agent-" + Guid.NewGuid().ToString("N"));
        private readonly string _configPath = Path.Combine(Path.GetDirectoryName(typeof(ESExportItemManager).Assembly.Location), "DataAgent.config");
        private readonly string _shippedConfig;

        public AgentTests()
        {
            _shippedConfig = File.ReadAllText(_configPath);
        }

        public void Dispose()
        {
            File.WriteAllText(_configPath, _shippedConfig);
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void AMalformedConfigurationIsLeftAsItIs()
        {
            Directory.CreateDirectory(_dir);
            string path = Path.Combine(_dir, "Configuration.xml");
            // Cut-off XML, so loading it must fail.
            File.WriteAllText(path, "<Configuration><Uri>");

            Assert.ThrowsAny<Exception>(() => DrameVel.Configuration.Load(path));
            // The failed load must leave the file's bytes unchanged.
            Assert.Equal("<Configuration><Uri>", File.ReadAllText(path));
        }

        [Fact]
        public void TheAgentPollsTheWebServiceLogsItsRefusalAndGoesOnPolling()
        {
            // The DataAgent.config beside the program, polling every second and logging in a folder
            // of the test.
            Directory.CreateDirectory(_dir);
            JObject config = JObject.Parse(_shippedConfig);
            // A one-second poll lets two refusals be logged well within the wait below.
            config["PollingIntervalSeconds"] = 1;
            config["LogData"]["LogDirectory"] = _dir + "/";
            File.WriteAllText(_configPath, config.ToString());

            var agent = new ESExportItemManager();
            agent.Start(100);
            string log = "";
            // The log is read every 500 ms, at most 120 times (about 60 seconds), until two
            // refusals appear.
            for (int i = 0; i < 120 && Regex.Matches(log, "Software is not registered").Count < 2; i++)
            {
                Thread.Sleep(500);
                string path = Path.Combine(_dir, "DataAgent.log");
                log = File.Exists(path) ? File.ReadAllText(path) : "";
            }
            agent.Stop();

            // Math.Min caps the count at 2, so extra polls still pass and fewer than two fail.
            Assert.Equal(2, Math.Min(2, Regex.Matches(log, "Error occurred in TM1ConnectViewDefnListGet method.  Error reason: Software is not registered or the registration key is invalid.").Count));
        }
    }
}
