/*
 * Maps a JSON settings document to an ESConfig. The top-level properties are ESConfig's own
 * settings, and "Connections" maps names to TM1 connection entries. Read builds the ESConfig for
 * the connection in use, and Write merges an ESConfig back into the document. Every change goes
 * through the in-memory JObject, and Save alone writes it out. _config is rebuilt from the
 * document after each change, so it always reflects the document as it now stands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenneNia;

namespace EvviTix.ES.Managed
{
    /// <summary>
    /// The server application's settings file (TM1Connect.config): a JSON object of ESConfig's
    /// settings with the named TM1 connections under "Connections". Passwords stay encrypted in
    /// the file. Built from an ESConfig instead, it holds that config in memory only.
    /// </summary>
    public class ConfigNet : IDisposable
    {
        /// <summary>
        /// Used whenever a connection name is null or empty.
        /// </summary>
        public const string DefaultConnectionName = "Default";

        private readonly string _filename;
        private JObject _document;
        private ESConfig _config;
        /// <summary>
        /// The connection that _config is read for. Only SetConnectionName changes it, not
        /// UpdateConfig.
        /// </summary>
        private string _connectionName = DefaultConnectionName;

        public ConfigNet(string filename)
        {
            _filename = filename;
            // A missing file starts an empty document, which reads as a default ESConfig with an
            // empty TM1Connection.
            _document = File.Exists(filename) ? JObject.Parse(File.ReadAllText(filename)) : new JObject();
            _config = Read(_document, _connectionName);
        }

        public ConfigNet(ESConfig config)
        {
            // Built this way there is no file name, so Save does nothing.
            _config = config ?? new ESConfig();
            _document = new JObject();
            Write(_document, _config, _connectionName);
        }

        public string FileName { get { return _filename; } }

        /// <summary>
        /// The names of the connections the file holds.
        /// </summary>
        public List<string> ConnectionNames
        {
            // A document without a "Connections" object yields an empty list.
            get { return ((_document["Connections"] as JObject)?.Properties().Select(p => p.Name) ?? Enumerable.Empty<string>()).ToList(); }
        }

        /// <summary>
        /// The settings, with the TM1 connection of the connection in use ("Default" unless
        /// SetConnectionName chose another).
        /// </summary>
        public ESConfig GetESConfig()
        {
            return _config;
        }

        public void SetConnectionName(string connectionName)
        {
            // Switching reads the document again. A name with no entry falls back as Read
            // describes.
            _connectionName = String.IsNullOrEmpty(connectionName) ? DefaultConnectionName : connectionName;
            _config = Read(_document, _connectionName);
        }

        public void UpdateConfig(ESConfig managedConfig, string connectionName)
        {
            UpdateConfig(managedConfig, connectionName, false);
        }

        /// <summary>
        /// Takes the settings of managedConfig, and its TM1 connection as the named connection;
        /// the other connections are kept. save writes the file at once.
        /// </summary>
        public void UpdateConfig(ESConfig managedConfig, string connectionName, bool save)
        {
            Write(_document, managedConfig, String.IsNullOrEmpty(connectionName) ? DefaultConnectionName : connectionName);
            // _config is re-read for the connection in use, not connectionName. For example,
            // writing "Test" while "Default" is in use stores Test's connection but keeps
            // Default's in _config, while the shared settings change for both.
            _config = Read(_document, _connectionName);
            if (save)
                Save();
        }

        public void Save()
        {
            // Without a file name the document stays in memory only.
            if (String.IsNullOrEmpty(_filename))
                return;
            File.WriteAllText(_filename, _document.ToString(Formatting.Indented));
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Null values are dropped when writing and skipped when reading, so a missing or null
        /// setting keeps ESConfig's default.
        /// </summary>
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

        private static ESConfig Read(JObject document, string connectionName)
        {
            // The clone lets "Connections" be removed before deserializing without altering the
            // document.
            var settings = (JObject)document.DeepClone();
            settings.Remove("Connections");
            ESConfig config = settings.ToObject<ESConfig>(Serializer) ?? new ESConfig();
            JObject connections = document["Connections"] as JObject;
            // Falls back to the first entry that is a JSON object when the named one is missing.
            // For example, asking for "Default" in a file that holds only "Prod" yields Prod's
            // connection.
            JObject connection = connections?[connectionName] as JObject ?? connections?.Properties().Select(p => p.Value).OfType<JObject>().FirstOrDefault();
            config.TM1Connection = connection == null ? new TM1Connection() : ToConnection(connection);
            return config;
        }

        private static void Write(JObject document, ESConfig config, string connectionName)
        {
            TM1Connection connection = config.TM1Connection;
            // The connection is detached so that, with nulls ignored, it never lands among the
            // top-level settings. The finally block restores it even if serializing throws.
            config.TM1Connection = null;
            try
            {
                JObject settings = JObject.FromObject(config, Serializer);
                // Properties are overwritten one by one, so top-level keys the config does not
                // produce, and "Connections", are kept.
                foreach (JProperty property in settings.Properties().ToList())
                    document[property.Name] = property.Value;
            }
            finally
            {
                config.TM1Connection = connection;
            }
            JObject connections = document["Connections"] as JObject;
            if (connections == null)
                document["Connections"] = connections = new JObject();
            // An existing entry is updated in place, so keys FromConnection skips, such as a null
            // AuthScript or Proxy, keep their old values.
            JObject entry = connections[connectionName] as JObject ?? new JObject();
            FromConnection(connection ?? new TM1Connection(), entry);
            connections[connectionName] = entry;
        }

        private static TM1Connection ToConnection(JObject entry)
        {
            // The key names must match those FromConnection writes, for example "TM1ODataUrl" for
            // ODATAUrl. Missing keys become "".
            Func<string, string> text = key => (string)entry[key] ?? "";
            var connection = new TM1Connection
            {
                ConnectionType = text("ConnectionType"),
                ODATAUrl = text("TM1ODataUrl"),
                AuthType = text("AuthenticationType"),
                UserName = text("Username"),
                PasswordEncrypted = text("Password"),
                AdminUserName = text("AdminUsername"),
                AdminPasswordEncrypted = text("AdminPassword"),
                CamUri = text("CAMDispatchUri"),
                CamNamespace = text("CAMNamespace"),
                AdminHost = text("AdminHost"),
                TM1Server = text("TM1Server"),
                CertFile = text("CertFile"),
                CertID = text("CertID"),
                TM1InstallDirectory = text("TM1InstallDirectory"),
                AuthScript = (string)entry["AuthScript"],
                HeadlessBrowserPath = (string)entry["HeadlessBrowserPath"],
                Proxy = (string)entry["Proxy"]
            };
            // EncryptionSettings is read only when it is a JSON object, and otherwise keeps the
            // new connection's value.
            if (entry["EncryptionSettings"] is JObject encryption)
                connection.EncryptionSettings = encryption.ToObject<EncryptionSettings>();
            return connection;
        }

        private static void FromConnection(TM1Connection connection, JObject entry)
        {
            entry["ConnectionType"] = connection.ConnectionType ?? "";
            entry["TM1ODataUrl"] = connection.ODATAUrl ?? "";
            entry["AuthenticationType"] = connection.AuthType ?? "";
            entry["Username"] = connection.UserName ?? "";
            entry["Password"] = connection.PasswordEncrypted ?? "";
            entry["AdminUsername"] = connection.AdminUserName ?? "";
            entry["AdminPassword"] = connection.AdminPasswordEncrypted ?? "";
            entry["CAMDispatchUri"] = connection.CamUri ?? "";
            entry["CAMNamespace"] = connection.CamNamespace ?? "";
            entry["AdminHost"] = connection.AdminHost ?? "";
            entry["TM1Server"] = connection.TM1Server ?? "";
            entry["CertFile"] = connection.CertFile ?? "";
            entry["CertID"] = connection.CertID ?? "";
            entry["TM1InstallDirectory"] = connection.TM1InstallDirectory ?? "";
            // These optional values are written only when set and read back as null when absent,
            // unlike the fields above, which are always written, as "" when null.
            if (connection.AuthScript != null)
                entry["AuthScript"] = connection.AuthScript;
            if (connection.HeadlessBrowserPath != null)
                entry["HeadlessBrowserPath"] = connection.HeadlessBrowserPath;
            if (connection.Proxy != null)
                entry["Proxy"] = connection.Proxy;
            if (connection.EncryptionSettings != null)
                entry["EncryptionSettings"] = JObject.FromObject(connection.EncryptionSettings);
        }
    }
}
