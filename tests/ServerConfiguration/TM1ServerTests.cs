/*
 * Checks that ServerConfiguration.TM1Server signs in over OData at the shared server's URL with
 * the right password, and that Connect returns false for a wrong one.
 */
using Backend.Tests.TM1;
using ServerConfiguration;
using Xunit;

namespace Backend.Tests.ServerConfiguration
{
    [Collection("TM1 server")]
    public class TM1ServerTests
    {
        private readonly TM1ServerFixture _server;

        public TM1ServerTests(TM1ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ConnectionTestSignsInOverODataAndIsRefusedAWrongPassword()
        {
            var connection = new TM1Connection
            {
                UseOData = true,
                ODataURI = _server.Url,
                ServerName = "Planning",
                Username = "admin",
                Password = "apple",
                TM1ConnectionMethod = TM1ConnectionType.TM1Predefined
            };
            // The global:: prefix is needed because, inside Backend.Tests, ServerConfiguration
            // would resolve to this test namespace.
            var tm1 = new global::ServerConfiguration.TM1Server(connection);
            Assert.True(tm1.Connect());
            tm1.Disconnect();

            connection.Password = "wrong";
            Assert.False(new global::ServerConfiguration.TM1Server(connection).Connect());
        }
    }
}
