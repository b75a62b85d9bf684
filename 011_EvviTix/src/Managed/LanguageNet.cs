using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace EvviTix.ES.Managed
{
    /// <summary>
    /// The language strings of one region: the JSON object of key and text in
    /// "&lt;prefix&gt;.&lt;region&gt;.json" in the language folder. A key without text reads
    /// as itself.
    /// </summary>
    public class LanguageNet : IDisposable
    {
        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public LanguageNet(string path, string prefix, string region)
        {
            Folder = (path ?? "").TrimEnd('\\', '/');
            Prefix = prefix;
            Region = region;
            FileName = Path.Combine(Folder, prefix + "." + region + ".json");
            if (File.Exists(FileName))
                foreach (var entry in JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FileName)))
                    _strings[entry.Key] = entry.Value;
        }

        public string Folder { get; private set; }
        public string Prefix { get; private set; }
        public string Region { get; private set; }
        public string FileName { get; private set; }

        public string GetString(string key)
        {
            string text;
            return key != null && _strings.TryGetValue(key, out text) ? text : key;
        }

        public void Dispose()
        {
        }
    }
}
