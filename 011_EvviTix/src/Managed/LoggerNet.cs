using System;
using System.IO;
using ESObjects;

namespace EvviTix.ES.Managed
{
    /// <summary>
    /// Writes levelled log lines to the config's LogFile. Each AppSection has the level that
    /// the config's TraceSettings names for it ("Error", "Info", "Debug"...); a line is written
    /// when logging is enabled and its level is at or below that.
    /// </summary>
    public class LoggerNet : IDisposable
    {
        private static readonly object FileLock = new object();
        private readonly LanguageNet _language;
        private ESConfig _config;

        public LoggerNet(LanguageNet language)
        {
            _language = language;
        }

        public string LogFile { get; private set; }

        public void Initialize(ConfigNet config)
        {
            ReadConfig(config);
        }

        public void ReadConfig(ConfigNet config)
        {
            _config = config.GetESConfig();
            LogFile = _config.LogFile;
            if (!String.IsNullOrEmpty(LogFile) && !Path.IsPathRooted(LogFile) && !String.IsNullOrEmpty(config.FileName))
                LogFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(config.FileName)), LogFile);
        }

        /// <summary>
        /// The level configured for a section; None when logging is off.
        /// </summary>
        public LogLevel GetLevel(AppSection section)
        {
            if (_config == null || !_config.EnableLogging || String.IsNullOrEmpty(LogFile) || _config.TraceSettings == null)
                return LogLevel.None;
            string name = SectionName(section);
            string value = name == null ? null : typeof(TraceFlags).GetProperty(name)?.GetValue(_config.TraceSettings, null) as string;
            LogLevel level;
            return !String.IsNullOrEmpty(value) && Enum.TryParse(value, true, out level) ? level : LogLevel.None;
        }

        public bool IsEnabled(AppSection section, LogLevel level)
        {
            return level != LogLevel.None && level <= GetLevel(section);
        }

        public void Write(LogLevel level, AppSection section, string message)
        {
            if (!IsEnabled(section, level))
                return;
            // A level that the language file doesn't name (GetString answers its key) prints its name.
            string key = "LogLevel." + LevelName(level), text = _language?.GetString(key);
            string line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}", DateTime.Now,
                text == null || text == key ? LevelName(level) : text, SectionName(section), message);
            lock (FileLock)
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(LogFile));
                Directory.CreateDirectory(folder);
                File.AppendAllText(LogFile, line + Environment.NewLine);
            }
        }

        /// <summary>
        /// The section's own name, which is also its TraceSettings property.
        /// </summary>
        private static string SectionName(AppSection section)
        {
            int value = (int)section;
            return value >= 0 && value < SectionNames.Length ? SectionNames[value] : section.ToString();
        }

        private static string LevelName(LogLevel level)
        {
            int value = (int)level;
            return value >= 0 && value < LevelNames.Length ? LevelNames[value] : level.ToString();
        }

        private static readonly string[] LevelNames = { "None", "Log", "Error", "Warning", "Info", "Trace", "Debug" };

        private static readonly string[] SectionNames =
        {
            "Startup", "Config", "Connections", "ClientRequests", "ClientResponses", "ServerRequests", "ServerResponses",
            "SQL", "Cache", "Protocol", "TM1Server", "Cubes", "Views", "Dimensions", "Subsets", "Members", "Attributes",
            "Processes", "Chores", "Applications", "Extracts", "StoredProcedures"
        };

        public void Dispose()
        {
        }
    }
}
