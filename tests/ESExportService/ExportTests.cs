using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Backend.Tests.ESWebService;
using ESExportService;
using ESExportService.Classes;
using ESManager;
using ESObjects;
using RenneNia;
using Xunit;

namespace Backend.Tests.ESExportService
{
    /// <summary>
    /// The agent's export of UnitsByRegion, as ESExportItemManager runs it: its TI process runs on
    /// the site's TM1 stand-in and writes the view's cells into a blob, which becomes QVX, CSV or
    /// TXT. It reports its status to the site's web service.
    /// </summary>
    [Collection("Site")]
    public class ExportTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        private ESExportItem Start(string extractType, string password = "apple")
        {
            var connect = new TM1ConnectServer
            {
                Name = "Planning",
                Uri = "http://127.0.0.1:8080",
                WorkingDirectory = Path.Combine(_dir, "work"),
                ExportPath = Path.Combine(_dir, "export"),
                ProcType = ESProcessDatasourceType.DsTm1,
                ConnectData = new ConnectData { ConnectionType = "TM1OData", TM1ODataUrl = "http://127.0.0.1:8010", AuthenticationType = "TM1", AdminUsername = "admin", AdminPassword = password.Encrypt() }
            };
            ESViewDefn defn = ESPublishedView.Load(Path.Combine(SiteFixture.SitePart, "ESWebData", "WebMethods", "CustomViews", "Sales", "UnitsByRegion.view")).ViewDefn;
            defn.IsConnectExtract = true;
            defn.ExtractType = extractType;
            var export = new ESExportItem(connect) { ViewDefn = defn };
            export.Start();
            return export;
        }

        [Fact]
        public void TheViewIsExportedAsCsvWithTheModelsCells()
        {
            ESExportItem export = Start("csv");

            Assert.Equal("Complete", export.ViewDefn.ConnectExtractStatus);
            Assert.Equal(new[] { "Region,Jan,Feb,Mar", "Norway,10,12,0", "Sweden,20,0,5", "Spain,0,30,0" }, File.ReadAllLines(export.ExportPath));
        }

        [Fact]
        public void TheViewIsExportedAsQvxWithTheModelsCells()
        {
            ESExportItem export = Start("qvx");
            byte[] qvx = File.ReadAllBytes(export.ExportPath);

            // A QVX file is its XML table header, a zero byte, then the zero-terminated fields; an
            // empty field (a tab) is a cell that the extract skipped as zero.
            int end = Array.IndexOf(qvx, (byte)0);
            XDocument header = XDocument.Parse(Encoding.UTF8.GetString(qvx, 0, end).TrimStart('\uFEFF'));
            Assert.Equal(new[] { "Region", "Jan", "Feb", "Mar" }, header.Descendants("FieldName").Select(f => f.Value));
            Assert.Equal(new[] { "Norway", "10", "12", "0", "Sweden", "20", "0", "5", "Spain", "0", "30", "0" },
                Encoding.UTF8.GetString(qvx, end + 1, qvx.Length - end - 1).Split('\0').Take(12).Select(f => f == "\t" ? "0" : f));

            // The definition keeps the extract's name in the export folder, so the next poll
            // exports it again.
            export.Start();
            Assert.Equal("Complete", export.ViewDefn.ConnectExtractStatus);
        }

        [Fact]
        public void AWrongPasswordEndsTheExportAsFailed()
        {
            ESTraceLog.Configuration.SetTraceMemory(true);
            ESTraceLog.ClearLog();

            ESExportItem export = Start("csv", "wrong");

            Assert.Equal("Failed", export.ViewDefn.ConnectExtractStatus);
            Assert.Contains(ESTraceLog.ToTextList(), line => line.Contains("Unable to login. Export aborted."));
            Assert.False(File.Exists(export.ExportPath));
        }
    }
}
