/*
 * xUnit collection fixture that starts the site once for all tests of the "Site" collection and
 * stops it afterwards. The constructor runs the site's start shell script with RUN set to a unique
 * temp folder, builds one HttpClient that keeps cookies in a shared container, and polls
 * TM1IsAdmin until it answers OK. Dispose disposes the client and runs the stop script with the
 * same RUN folder. SitePart finds the site folder by climbing from the test assembly to the folder
 * that holds Backend.sln.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace Backend.Tests.ESWebService
{
    /// <summary>
    /// Starts the site with its start script (TM1 stand-in, fastcgi-mono-server4, nginx) and stops
    /// it after the tests of the "Site" collection.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        public const string Url = "http://127.0.0.1:8080/ESWeb.svc/";

        /// <summary>
        /// Passed to both scripts, so stop works on what start created.
        /// </summary>
        private readonly string _run = Path.Combine(Path.GetTempPath(), "eswebsite-" + Guid.NewGuid().ToString("N"));

        public SiteFixture()
        {
            Run("start");
            Cookies = new CookieContainer();
            Client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies }) { Timeout = TimeSpan.FromMinutes(3) };
            // Polls once a second; errors from .Result arrive as AggregateException and are
            // ignored for attempts 0 to 59, so after about a minute of failures the exception
            // escapes and the fixture fails. A non-OK answer also waits and retries.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    if (Client.GetAsync(Url + "json/TM1IsAdmin").Result.StatusCode == HttpStatusCode.OK)
                        break;
                }
                catch (AggregateException) when (attempt < 60)
                {
                }
                Thread.Sleep(1000);
            }
        }

        public HttpClient Client { get; private set; }

        public CookieContainer Cookies { get; private set; }

        public static string SitePart
        {
            get
            {
                string dir = Path.GetDirectoryName(typeof(SiteFixture).Assembly.Location);
                while (!File.Exists(Path.Combine(dir, "Backend.sln")))
                    dir = Path.GetDirectoryName(dir);
                return Path.Combine(dir, "006_ESResponses");
            }
        }

        private void Run(string script)
        {
            // UseShellExecute must be false for the RUN environment variable to be passed; the
            // call blocks until the script exits.
            var start = new ProcessStartInfo("sh", Path.Combine(SitePart, "site", script)) { UseShellExecute = false };
            start.EnvironmentVariables["RUN"] = _run;
            using (Process process = Process.Start(start))
                process.WaitForExit();
        }

        public void Dispose()
        {
            Client.Dispose();
            Run("stop");
        }
    }

    /// <summary>
    /// Ties SiteFixture to the "Site" collection, so all classes in it share one running site.
    /// </summary>
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
