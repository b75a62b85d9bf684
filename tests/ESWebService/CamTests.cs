/*
 * Tests sign-on and pages against the running site of the "Site" collection. A manager logs in
 * with CAMPassport authentication, which uses an auth script under the site's ESWebData folder and
 * a headless browser executable, and then lists cubes; a wrong password makes Login return false
 * and leaves a trace line. The other facts fetch the TM1Web page through the site's proxy and call
 * Application.aspx with and without parameters.
 */
using System.IO;
using System.Linq;
using ESManager;
using ESObjects;
using RenneNia;
using Xunit;

namespace Backend.Tests.ESWebService
{
    /// <summary>
    /// CAM sign-on, TM1Web and Application.aspx against the stand-ins that the site's start
    /// script starts: CAM, TM1Web and the headless browser.
    /// </summary>
    [Collection("Site")]
    public class CamTests
    {
        private readonly SiteFixture _site;

        public CamTests(SiteFixture site)
        {
            _site = site;
        }

        private static bool CamLogin(ESMgrWin manager, string password)
        {
            // The folder above the site folder, where the browser executable is found under stubs.
            string repo = Path.GetDirectoryName(SiteFixture.SitePart);
            return manager.Login(new TM1Connection
            {
                AuthType = "CAMPassport",
                UserName = "admin",
                Password = password,
                CamNamespace = "Planning",
                CamUri = "http://127.0.0.1:9300/ibmcognos/cgi-bin/cognos.cgi",
                AuthScript = Path.Combine(SiteFixture.SitePart, "ESWebData", "campassport.js"),
                HeadlessBrowserPath = Path.Combine(repo, "stubs", "HeadlessBrowser", "phantomjs.exe")
            });
        }

        [Fact]
        public void ACamPassportLoginSignsOnThroughCamAndAWrongPasswordIsRefused()
        {
            var config = new ESConfig { TM1Connection = new TM1Connection { ConnectionType = "TM1OData", ODATAUrl = "http://127.0.0.1:8010" } };
            var manager = new ESMgrWin(config);
            // Tracing goes to memory and is cleared, so the later check sees only the lines from
            // this test.
            ESTraceLog.Configuration.SetTraceMemory(true);
            ESTraceLog.ClearLog();

            Assert.True(CamLogin(manager, "apple"));
            Assert.Equal(new[] { "Sales", "Headcount" }, manager.TM1Cubes(false).Items.Select(i => i.Name));

            // A fresh manager, so the successful login above plays no part in this attempt.
            Assert.False(CamLogin(new ESMgrWin(config), "wrong"));
            Assert.Contains(ESTraceLog.ToTextList(), line => line.Contains("Unable to get CAM passport"));
        }

        [Fact]
        public void TM1WebIsReachedThroughTheSitesReverseProxy()
        {
            string page = _site.Client.GetStringAsync("http://127.0.0.1:8080/TM1Web/UrlApi.jsp").Result;

            Assert.Contains("TM1Web UrlApi.jsp", page);
        }

        [Fact]
        public void ApplicationAspxAnswersTheTM1WebPageOrThatItsParametersAreMissing()
        {
            Assert.Contains("TM1Web UrlApi.jsp", _site.Client.GetStringAsync("http://127.0.0.1:8080/Application.aspx?params=Action%3DOpen").Result);
            // Without a params argument the page reports that its parameters are missing.
            Assert.Contains("Application parameters not specified", _site.Client.GetStringAsync("http://127.0.0.1:8080/Application.aspx").Result);
        }
    }
}
