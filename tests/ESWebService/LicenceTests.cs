/*
 * Writes the test server's settings into the web service config as the "Default" connection,
 * initialises Global and an ESWeb from it, and checks that an MDX subset request is refused with
 * the unregistered-software message.
 */
using System.IO;
using Backend.Tests.TM1;
using ESResponses;
using ESWebService;
using ESWebService.Utils;
using Xunit;

namespace Backend.Tests.ESWebService
{
    [Collection("TM1 server")]
    public class LicenceTests
    {
        private readonly TM1ServerFixture _server;

        public LicenceTests(TM1ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void AnOperationIsRefusedWhileTheSoftwareIsNotRegistered()
        {
            Directory.CreateDirectory(PathUtils.ESWebDataPath);
            new global::EvviTix.ES.Managed.ConfigNet(PathUtils.ConfigPath).UpdateConfig(_server.Config(), "Default", true);
            // Global.Initialize reads the config just written, so it has to come after
            // UpdateConfig.
            Global.Initialize();
            var web = new ESWeb();
            web.Initialize(Global.GetConfig(), Global.GetDataCache(), Global.GetDefaultConnectionName());

            TM1SubsetByMDXResponse response = web.TM1SubsetByMDX("Region", "{[Region].Members}", false, "", "", "", "", "");

            Assert.False(response.ErrorInfo.Success);
            Assert.Contains("Software is not registered or the registration key is invalid.", response.ErrorInfo.Message);
        }
    }
}
