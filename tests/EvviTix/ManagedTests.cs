/*
 * Exercises the EvviTix configuration, logging and trace code against files in a temporary folder
 * that each test instance creates and deletes on dispose. The config test writes a JSON file with
 * two connections, reads it through ConfigNet and updates the Default connection. It then checks
 * that the file keeps the new password encrypted and leaves the Backup entry alone. The logger
 * test wires a LoggerNet to a language file and to a config whose Views section is set to Info,
 * then checks which writes reach the log. The trace test points the static ESTraceLog at the
 * folder and restores its configuration afterwards.
 */
using System;
using System.IO;
using System.Linq;
using ESManager;
using ESObjects;
using EvviTix.ES;
using EvviTix.ES.Managed;
using Newtonsoft.Json.Linq;
using RenneNia;
using Xunit;

namespace Backend.Tests.EvviTix
{
    public class ManagedTests : IDisposable
    {
        /// <summary>
        /// A new GUID in the name keeps runs and test instances from sharing a folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "managed-" + Guid.NewGuid().ToString("N"));

        public ManagedTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes the config, language and log files the tests
            // write.
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ConfigFileKeepsItsConnectionsAndUpdatesOne()
        {
            string file = Path.Combine(_dir, "TM1Connect.config");
            // The Default password is written already encrypted, since the code reads it in that
            // form; Backup carries only a connection type and a server name.
            File.WriteAllText(file, new JObject
            {
                ["TM1WebUrl"] = "http://127.0.0.1/tm1web",
                ["SessionTimeout"] = 30,
                ["Connections"] = new JObject
                {
                    ["Default"] = new JObject { ["ConnectionType"] = "TM1OData", ["TM1ODataUrl"] = "http://127.0.0.1:8010", ["Username"] = "admin", ["Password"] = "apple".Encrypt() },
                    ["Backup"] = new JObject { ["ConnectionType"] = "TM1API", ["TM1Server"] = "Backup" }
                }
            }.ToString());

            var config = new ConfigNet(file);
            ESConfig esConfig = config.GetESConfig();
            Assert.Equal(30, esConfig.SessionTimeout);
            // GetESConfig hands back the decrypted password of the Default connection.
            Assert.Equal("apple", esConfig.TM1Connection.Password);
            Assert.Equal("TM1OData", esConfig.TM1Connection.ConnectionType);

            esConfig.TM1Connection.Password = "pear";
            esConfig.SessionTimeout = 45;
            config.UpdateConfig(esConfig, "Default", true);

            JObject saved = JObject.Parse(File.ReadAllText(file));
            Assert.Equal(45, (int)saved["SessionTimeout"]);
            // The password is stored in a form other than plain text, yet a fresh ConfigNet below
            // reads it back as pear.
            Assert.NotEqual("pear", (string)saved["Connections"]["Default"]["Password"]);
            Assert.Equal("Backup", (string)saved["Connections"]["Backup"]["TM1Server"]);

            var reloaded = new ConfigNet(file);
            Assert.Equal("pear", reloaded.GetESConfig().TM1Connection.Password);
            // After the connection name is switched, GetESConfig returns the Backup entry instead.
            reloaded.SetConnectionName("Backup");
            Assert.Equal("TM1API", reloaded.GetESConfig().TM1Connection.ConnectionType);
        }

        [Fact]
        public void LoggerWritesOnlyTheLevelsItsSectionEnables()
        {
            var esConfig = new ESConfig { EnableLogging = true, LogFile = Path.Combine(_dir, "es.log") };
            // Only the Views section is given a level, Info, so writes to Cubes are not expected
            // in the log.
            esConfig.TraceSettings.Views = "Info";
            File.WriteAllText(Path.Combine(_dir, "Language.en.json"), "{ \"LogLevel.Info\": \"INFORMATION\" }");
            // The trailing backslash joins the folder to the language file name; Language.en.json
            // supplies the display text for the Info level.
            var logger = new LoggerNet(new LanguageNet(_dir + "\\", "Language", "en"));
            logger.Initialize(new ConfigNet(esConfig));

            logger.Write(LogLevel.Info, AppSection.Views, "view read");
            logger.Write(LogLevel.Warning, AppSection.Views, "view slow");
            logger.Write(LogLevel.Debug, AppSection.Views, "view detail");
            logger.Write(LogLevel.Error, AppSection.Cubes, "cube error");

            string log = File.ReadAllText(esConfig.LogFile);
            Assert.Contains("[INFORMATION] [Views] view read", log);
            // A level that the language file doesn't name prints its own name.
            Assert.Contains("[Warning] [Views] view slow", log);
            // Debug is below the Info level set for Views, so it is dropped.
            Assert.DoesNotContain("view detail", log);
            // An Error on Cubes is dropped even though Error is a severe level, because only Views
            // was given a level.
            Assert.DoesNotContain("cube error", log);
            Assert.True(logger.IsEnabled(AppSection.View, LogLevel.Warn));
            Assert.False(logger.IsEnabled(AppSection.Views, LogLevel.Trace));
        }

        [Fact]
        public void TraceLogWritesEntriesToItsFile()
        {
            ESTraceLog.Configuration.OutType = TraceConfiguration.TraceOutType.File;
            ESTraceLog.Configuration.LogDirectory = _dir;
            ESTraceLog.Configuration.LogFileName = "trace";
            ESTraceLog.Configuration.Verbose = false;
            try
            {
                ESTraceLog.AddItem("first entry", System.Diagnostics.EventLogEntryType.Information);
                ESTraceLog.AddItem(new InvalidOperationException("second entry"));

                var doc = System.Xml.Linq.XDocument.Load(ESTraceLog.GetLogFilePath());
                // Both AddItem forms, a message with an entry type and an exception, become
                // TraceEntry elements in the order added, each with its text in Message.
                Assert.Equal(new[] { "first entry", "second entry" }, doc.Root.Elements("TraceEntry").Select(e => e.Element("Message").Value.Trim()));
            }
            finally
            {
                // ESTraceLog's configuration is static, so it is put back to memory output even
                // when an assert fails; otherwise later tests would write into a folder that
                // Dispose deletes.
                ESTraceLog.Configuration.OutType = TraceConfiguration.TraceOutType.Memory;
                ESTraceLog.Configuration.LogDirectory = null;
            }
        }
    }
}
