/*
 * Checks how Settings picks its file and falls back to the product defaults. For a TM1Connect
 * application whose folder does not exist, the file name is built under Web\ESWebData, the
 * defaults are loaded and Globals.LastViewedApplication is cleared. A new ES Settings with no
 * application reads the ES defaults and leaves that global alone. Globals are static, so each step
 * sets the product switch it needs first.
 */
using System.IO;
using ServerConfiguration;
using Xunit;

namespace Backend.Tests.ServerConfiguration
{
    public class SettingsTests
    {
        [Fact]
        public void AnApplicationWithoutItsSettingsFileGetsTheProductDefaultsAndIsForgotten()
        {
            Globals.ProductSwitch = "tm1connect";
            Globals.LastViewedApplication = new ApplicationItem { Name = "Gone" };
            string folder = Path.Combine(Path.GetTempPath(), "noapp-" + System.Guid.NewGuid().ToString("N"));

            var settings = new Settings(ItemType.TM1Connect, new ApplicationItem { PhysicalPath = folder });

            // The file name is the product switch, tm1connect, followed by .config.
            Assert.Equal(folder + "\\Web\\ESWebData\\tm1connect.config", settings.FileName);
            Assert.Equal("TM1OData", (string)settings.Config.Connections.Default.ConnectionType);
            Assert.Null(Globals.LastViewedApplication);
            // A folder that is itself the Web folder holds ESWebData directly.
            Assert.Equal(folder + "\\Web\\ESWebData\\tm1connect.config", new Settings(ItemType.TM1Connect, new ApplicationItem { PhysicalPath = folder + "\\Web\\" }).FileName);

            // A new ES application reads the ES product's defaults beside the tool.
            Globals.ProductSwitch = "es";
            Globals.LastViewedApplication = new ApplicationItem { Name = "Kept" };
            Assert.Equal("TM1OData", (string)new Settings(ItemType.ES).Config.Connections.Default.ConnectionType);
            Assert.Equal("Kept", Globals.LastViewedApplication.Name);
        }
    }
}
