using System;
using ESObjects;

namespace EvviTix.ES.Managed
{
    /// <summary>
    /// The cache that a connection's TM1 layer keeps its views and dimensions in, with the
    /// cache settings of the config and the request that set it up.
    /// </summary>
    public class DataCacheNet : IDisposable
    {
        private readonly LanguageNet _language;
        private readonly LoggerNet _logger;

        public DataCacheNet(LanguageNet language, LoggerNet logger) : this(language, logger, null)
        {
        }

        public DataCacheNet(LanguageNet language, LoggerNet logger, RequestContextNet context)
        {
            _language = language;
            _logger = logger;
            Context = context;
            ViewCache = new ESCache();
            Settings = new CacheSettings();
        }

        public ESCache ViewCache { get; private set; }
        public CacheSettings Settings { get; private set; }
        public RequestContextNet Context { get; private set; }
        public string ConnectionName { get; private set; }

        public void Initialize(ConfigNet config, string connectionName)
        {
            ReadConfig(config);
            ConnectionName = connectionName;
            _logger?.Write(LogLevel.Info, AppSection.Cache, "Cache initialized for connection [" + connectionName + "]");
        }

        public void ReadConfig(ConfigNet config)
        {
            Settings = config.GetESConfig().CacheSettings ?? new CacheSettings();
        }

        /// <summary>
        /// Stops the timers of the global views.
        /// </summary>
        public void Shutdown()
        {
            ESCache.KillTimers();
        }

        public void Dispose()
        {
            Shutdown();
        }
    }
}
