using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ESExportService;
using ESExportService.Classes;
using ESObjects;
using RenneNia;
using Xunit;

namespace Backend.Tests.ESExportService
{
    /// <summary>
    /// The agent's export: the records its TI process writes (.cma) become a table of the view,
    /// written out as QVX, CSV or TXT. It reports to the site's web service and reads TM1 through
    /// the site's TM1 stand-in.
    /// </summary>
    [Collection("Site")]
    public class ExportTests : IDisposable
    {
        private class Export : ESExportItem
        {
            public Export(TM1ConnectServer server) : base(server) { }

            public bool Process() { return ProcessCmaFile(); }
        }

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        private string Run(string extractType)
        {
            var connect = new TM1ConnectServer
            {
                Name = "Planning",
                Uri = "http://127.0.0.1:8080",
                WorkingDirectory = Path.Combine(_dir, "work"),
                ExportPath = Path.Combine(_dir, "export"),
                ProcType = ESProcessDatasourceType.DsTm1,
                ConnectData = new ConnectData { ConnectionType = "TM1OData", TM1ODataUrl = "http://127.0.0.1:8010", AuthenticationType = "TM1", AdminUsername = "admin", AdminPassword = "apple".Encrypt() }
            };
            var defn = new ESViewDefn { CubeName = "Sales", ViewName = "Units", MethodName = "Units", ExtractType = extractType };
            defn.RowDims.Add(new ESRowDefn { Name = "Region", Members = new ESDimensionMemberList(new[] { "Norway", "Sweden" }) });
            defn.ColumnDims.Add(new ESColumnDefn { Name = "Month", Members = new ESDimensionMemberList(new[] { "Jan", "Feb" }) });
            var export = new Export(connect) { ViewDefn = defn };
            Assert.True(export.Login());

            // Records as the TI process writes them: "row index,column index;value", each ended by
            // CHAR(3), the element indexes of Region (Norway 3, Sweden 4) and Month (Jan 3, Feb 4).
            string end = "\u0003\"";
            File.WriteAllText(export.WorkingPath, "\"3,3;10" + end + "\n\"3,4;12" + end + "\n\"4,3;20" + end + "\n");
            Assert.True(export.Process());
            return export.ExportPath;
        }

        [Fact]
        public void TheRecordsOfTheViewAreWrittenAsQvxCsvAndTxt()
        {
            string[] csv = File.ReadAllLines(Run("csv"));
            string[] txt = File.ReadAllLines(Run("txt"));
            byte[] qvx = File.ReadAllBytes(Run("qvx"));

            Assert.Equal(new[] { "Region,Jan,Feb", "Norway,10,12", "Sweden,20,0" }, csv);
            Assert.Equal(new[] { "Region\tJan\tFeb", "Norway\t10\t12", "Sweden\t20\t0" }, txt);
            // A QVX file is its XML table header, a zero byte, then the zero-terminated fields.
            int end = Array.IndexOf(qvx, (byte)0);
            XDocument header = XDocument.Parse(Encoding.UTF8.GetString(qvx, 0, end).TrimStart('\uFEFF'));
            Assert.Equal(new[] { "Region", "Jan", "Feb" }, header.Descendants("FieldName").Select(f => f.Value));
            Assert.Equal("QVX_TEXT", header.Descendants("Type").First().Value);
            Assert.Equal(new[] { "Norway", "10", "12", "Sweden", "20" }, Encoding.UTF8.GetString(qvx, end + 1, qvx.Length - end - 1).Split('\0').Take(5));
        }
    }
}
