using System;
using log4net;

namespace ServerConfiguration
{
    /// <summary>
    /// The tool's log, over log4net as the application's config file sets it up.
    /// </summary>
    public static class Lgr
    {
        private static readonly ILog Log;

        static Lgr()
        {
            log4net.Config.XmlConfigurator.Configure();
            Log = LogManager.GetLogger(typeof(Lgr));
        }

        public static void LogError(string message, Exception ex)
        {
            Log.Error(message, ex);
        }

        public static void LogInfo(string message)
        {
            Log.Info(message);
        }

        public static void LogDebug(string message, Exception ex = null)
        {
            Log.Debug(message, ex);
        }
    }
}
