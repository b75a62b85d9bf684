/*
 * Reads service settings from a JSON file into one object. Load is the only way in, and it returns
 * null both when the file is missing and when reading, parsing or deserializing throws. Callers
 * must therefore check for null rather than catch an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ESManager;

namespace ESExportService.Classes
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    [JsonObject(Title = "DataAgent")]
    public class ConnectConfiguration
    {
        public ConnectConfiguration()
        {
        }

        [JsonProperty]
        public  string SecurityProtocol
        {
            get; set;
        }


        [JsonProperty]
        public string ConfigurationFilePath { get; set; }
        [JsonProperty]
        public int PollingIntervalSeconds { get; set; }

        [JsonProperty]
        public  DateTime? LastExecuted { get; set; }

        [JsonProperty]
        public bool EnableLogging { get; set; }

        [JsonProperty]
        public TraceConfiguration LogData { get; set; }

        [JsonProperty]
        public List<TM1ConnectServer> TM1ConnectServers { get; set; }



        public static ConnectConfiguration Load(string configPath)
        {
            // A missing file gives the same null result as a malformed one, so callers cannot tell
            // the two apart.
            if (!System.IO.File.Exists(configPath)) return null;
            try
            {
                using (StreamReader reader = new StreamReader(configPath))
                {
                    var o2 = JObject.Parse(reader.ReadToEnd());
                    // A new default serializer is used here, so properties absent from the JSON
                    // keep their defaults, such as a null server list or a zero polling interval.
                    return new JsonSerializer().Deserialize<ConnectConfiguration>(o2.CreateReader());
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
