/*
 * Runs TM1APINetManager against a local TM1 server through xUnit tests that share one server
 * fixture. The tests cover views read by definition, streamed or by MDX, server view definitions,
 * subsets, cell writes and clears, element and attribute edits, process runs, application files
 * and blobs, and SQL over a published view. Each test reads its API from a fresh fixture login.
 * SubsetApi opens its own connection because subset create and delete are protected members. All
 * tests see the same model, so several remove what they add before they end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ESManager;
using ESObjects;
using EvviTix.ES.Managed;
using Newtonsoft.Json.Linq;
using RenneNia;
using TM1APINet;
using Xunit;

namespace Backend.Tests.TM1
{
    /// <summary>TM1APINetManager with its protected subset members in reach.</summary>
    public class SubsetApi : TM1APINetManager
    {
        public SubsetApi(LanguageNet language, LoggerNet logger) : base(language, logger) { }

        /// <summary>
        /// Forwards the definition's own DimName and Name, so the subset is created in the
        /// dimension the definition names.
        /// </summary>
        public void Create(ESSubsetDefn defn) { TM1SubsetCreate(defn.DimName, defn.Name, defn); }

        public void Delete(string dim, string subset) { TM1SubsetDelete(dim, subset); }

        /// <summary>
        /// Builds the chain in order: the logger and the data cache are each initialized with the
        /// config before the manager's Initialize receives that cache. Only then does it sign in
        /// with basic authentication as the fixture's admin user.
        /// </summary>
        public static SubsetApi Connect(TM1ServerFixture server)
        {
            var config = new ConfigNet(server.Config());
            var language = new LanguageNet(Path.GetTempPath(), "Language", "en");
            var logger = new LoggerNet(language);
            logger.Initialize(config);
            var cache = new DataCacheNet(language, logger);
            cache.Initialize(config, "Default");
            var api = new SubsetApi(language, logger);
            api.Initialize(config, cache, "Default");
            api.ConnectBasic(new TM1Connection { UserName = "admin", Password = "apple" });
            return api;
        }
    }

    /// <summary>
    /// Joins the collection declared by TM1ServerCollection, so every test here shares one
    /// TM1ServerFixture and xUnit runs them one after another rather than in parallel.
    /// </summary>
    [Collection("TM1 server")]
    public class TM1ODataTests
    {
        private readonly TM1ServerFixture _server;
        private readonly TM1APINetManager _api;

        public TM1ODataTests(TM1ServerFixture server)
        {
            _server = server;
            // xUnit builds a new instance for each test, so every test gets its own freshly
            // logged-in API.
            _api = server.Login().Api;
        }

        /// <summary>
        /// Titles fix Version and Measure, rows come from MDX taking the level-0 Region elements,
        /// and columns are Jan to Mar. With suppressZeros, rows whose cells are all zero are
        /// dropped; Italy is the row that disappears.
        /// </summary>
        private static ESViewDefn UnitsByCountry(bool suppressZeros)
        {
            var defn = new ESViewDefn { CubeName = "Sales", ViewName = "Units by Country", MethodName = "UnitsByCountry", SuppressZerosOnRows = suppressZeros };
            defn.TitleDims.Add(new ESTitleDefn { Name = "Version", Members = new ESDimensionMemberList(new[] { "Actual" }) });
            defn.TitleDims.Add(new ESTitleDefn { Name = "Measure", Members = new ESDimensionMemberList(new[] { "Units" }) });
            defn.RowDims.Add(new ESRowDefn { Name = "Region", MDX = "{TM1FilterByLevel(TM1SubsetAll([Region]), 0)}" });
            defn.ColumnDims.Add(new ESColumnDefn { Name = "Month", Members = new ESDimensionMemberList(new[] { "Jan", "Feb", "Mar" }) });
            return defn;
        }

        private static object[][] Cells(ESView view)
        {
            return view.RowSet.Rows.Select(r => new object[] { r.RowDimensions[0].ID }.Concat(r.Columns.Select(c => (object)Convert.ToDouble(c.Value))).ToArray()).ToArray();
        }

        [Fact]
        public void ViewByDefinitionReadsTheModelsCellsAndSuppressesZeroRows()
        {
            bool above = false;
            ESView view = _api.TM1ViewByDefn(UnitsByCountry(true), 0, ref above, false, 0, 0, null);
            Assert.Equal(new[] { new object[] { "Norway", 10.0, 12.0, 0.0 }, new object[] { "Sweden", 20.0, 0.0, 5.0 }, new object[] { "Spain", 0.0, 30.0, 0.0 } }, Cells(view));
            Assert.Equal(new[] { "Jan", "Feb", "Mar" }, view.RowSet.Rows[0].Columns.Select(c => c.ID));
            Assert.Equal(new[] { "Actual", "Units" }, view.TitleDimensions.Select(t => t.ID));

            // The same view without suppression keeps Italy, whose cells are all zero.
            ESView all = _api.TM1ViewByDefn(UnitsByCountry(false), 0, ref above, false, 0, 0, null);
            Assert.Equal(new[] { "Norway", "Sweden", "Spain", "Italy" }, all.RowSet.Rows.Select(r => r.RowDimensions[0].ID));
        }

        [Fact]
        public void AStreamedViewHandsOnItsHeaderBeforeItsRows()
        {
            var handedOn = new List<ESBase>();
            bool above = false;
            // This overload hands each object to the callback as it is produced. The test records
            // the order in which they arrive.
            _api.TM1ViewByDefn(UnitsByCountry(true), 0, ref above, false, 0, 0, null, false, handedOn.Add, 5000);

            ESView header = Assert.IsType<ESView>(handedOn[0]);
            Assert.Equal(new[] { "Region" }, header.RowTemplate.RowDimensions.Select(d => d.DimName));
            // Everything after the header must be rows, in the same order and with the same zero
            // suppression as the non-streamed read.
            Assert.Equal(new[] { "Norway", "Sweden", "Spain" }, handedOn.Skip(1).Cast<ESRow>().Select(r => r.RowDimensions[0].ID));
        }

        [Fact]
        public void ASessionsLoginLeavesTheConfiguredServiceAccountAsItIs()
        {
            // Config() returns a new ESConfig each call, so changing these credentials affects
            // only this test.
            ESConfig shared = _server.Config();
            shared.TM1Connection.UserName = "admin";
            shared.TM1Connection.Password = "apple";
            var config = new ConfigNet(shared);
            // Each call builds an independent manager over the same ConfigNet, with no data cache.
            Func<TM1APINetManager> session = () =>
            {
                var language = new LanguageNet(Path.GetTempPath(), "Language", "en");
                var api = new TM1APINetManager(language, new LoggerNet(language));
                api.Initialize(config, null, "Default");
                return api;
            };

            TM1APINetManager planner = session();
            // A failed sign-in as another user must not write its credentials back into the shared
            // config. A later session still connects with the service account.
            planner.UpdateConnection("planner", "wrong", "", "");

            Assert.False(planner.IsConnected());
            Assert.Equal("admin", shared.TM1Connection.UserName);
            Assert.True(session().IsConnected());
        }

        [Fact]
        public void MemberChildrenLeavesAndDrillFindTheirDimensionInTheirMdx()
        {
            Assert.Equal(new[] { "Spain", "Italy" }, _api.TM1MemberChildren("Region", "South", "", "", "", "", "", "").Members.Select(m => m.ID));
            Assert.Equal(new[] { "Norway", "Sweden" }, _api.TM1MemberLeaves("Region", "North", "", "", "", "", "", "").Members.Select(m => m.ID));
            Assert.Contains("Italy", _api.TM1MemberDrill("Region", "South", true, "", "", "", "", "", "").Members.Select(m => m.ID));
        }

        [Fact]
        public void AnApplicationLinkAtTheRootIsDeleted()
        {
            // An empty folder places the link at the root, and the delete finds it there by name
            // alone.
            _api.TM1ApplicationURLAdd("http://localhost/plan.html", "Plan", "");
            _api.TM1ApplicationURLDelete("", "Plan");

            Assert.ThrowsAny<Exception>(() => _api.TM1ApplicationDefnGet("Plan", "", false));
        }

        [Fact]
        public void ViewDefinedByMdxAloneReadsItsAxes()
        {
            bool above = false;
            // Only a cube and MDX are given, with no view name or dimension lists, so both axes
            // come from the MDX.
            var defn = new ESViewDefn { CubeName = "Sales", MDX = "SELECT {[Month].[Jan]} ON COLUMNS, {[Region].[Nordics]} ON ROWS FROM [Sales] WHERE ([Version].[Actual],[Measure].[Units])" };
            ESView view = _api.TM1ViewByDefn(defn, 0, ref above, false, 0, 0, null);
            Assert.Equal(new[] { new object[] { "Norway", 10.0 }, new object[] { "Sweden", 20.0 } }, Cells(view));
        }

        [Fact]
        public void ViewDefinitionOfAServerViewLoadsItsSelections()
        {
            // Reads a view saved on the server, not one built here. The rows are given by a named
            // subset rather than by explicit members.
            ESViewDefn defn = _api.TM1ViewDefnGet("Sales", "Units by Country");
            Assert.Equal("Countries", defn.RowDims[0].Subset);
            Assert.Equal(new[] { "Actual" }, defn.TitleDims[0].Members.Take(1));
            Assert.Equal(new[] { "Jan", "Feb", "Mar" }, defn.ColumnDims[0].Members);
            Assert.True(defn.SuppressZerosOnRows);
        }

        [Fact]
        public void SubsetByMdxAndSubsetDefinitionRoundTrip()
        {
            ESSubset children = _api.TM1DimensionMembersByMDX("Region", "{[Region].[South].Children}");
            Assert.Equal(new[] { "Spain", "Italy" }, children.Members.Select(m => m.ID));

            // Subset create and delete are only reachable through SubsetApi, so a second
            // connection is opened here.
            SubsetApi api = SubsetApi.Connect(_server);
            api.Create(new ESSubsetDefn { DimName = "Month", Name = "Spring", MDX = "{[Month].[Mar],[Month].[Apr],[Month].[May]}", Alias = "Caption" });
            ESSubsetDefn saved = api.TM1SubsetDefnGet("Month", "Spring");
            Assert.Equal("{[Month].[Mar],[Month].[Apr],[Month].[May]}", saved.MDX);
            Assert.Equal("Caption", saved.Alias);
            // The Caption alias makes member names come back as March, April and May, not the
            // element IDs.
            Assert.Equal(new[] { "March", "April", "May" }, api.TM1SubsetByDefn(saved).Members.Select(m => m.Name));
            // Deleted at the end so the shared model does not keep the subset.
            api.Delete("Month", "Spring");
            Assert.DoesNotContain("Spring", api.TM1DimensionSubsets("Month").Items.Select(i => i.Name));
        }

        /// <summary>
        /// Rows keep zeros so that both Norway and Italy are always present and can be addressed by
        /// index. The ESPublishedView pairs the definition with freshly read results, which is the
        /// form TM1ViewWrite consumes.
        /// </summary>
        private ESPublishedView Headcount(bool clear)
        {
            var defn = new ESViewDefn { CubeName = "Headcount", ViewName = "Budget staff", Clear = clear, SuppressZerosOnRows = false };
            defn.TitleDims.Add(new ESTitleDefn { Name = "Version", Members = new ESDimensionMemberList(new[] { "Budget" }) });
            defn.RowDims.Add(new ESRowDefn { Name = "Region", Members = new ESDimensionMemberList(new[] { "Norway", "Italy" }) });
            defn.ColumnDims.Add(new ESColumnDefn { Name = "Month", Members = new ESDimensionMemberList(new[] { "Jan", "Feb" }) });
            bool above = false;
            return new ESPublishedView { ViewDefn = defn, Results = new ESResponse { Results = _api.TM1ViewByDefn(defn, 0, ref above, false, 0, 0, null) } };
        }

        [Fact]
        public void CellWrittenIsReadBackAndAClearedViewReadsZeros()
        {
            ESPublishedView view = Headcount(false);
            ESView results = (ESView)view.Results.Results;
            // Row 1, column 1 is Italy in Feb.
            results.RowSet.Rows[1].Columns[1].Value = 7m;
            _api.TM1ViewWrite(view);

            ESView read = (ESView)Headcount(false).Results.Results;
            // Norway's Jan value of 5 comes from the model and is unchanged by the write.
            Assert.Equal(new[] { new object[] { "Norway", 5.0, 0.0 }, new object[] { "Italy", 0.0, 7.0 } }, Cells(read));

            // Writing a view whose definition has Clear set zeroes every cell the view covers.
            // Skip(1) drops the Region ID before comparing.
            _api.TM1ViewWrite(Headcount(true));
            Assert.All(Cells((ESView)Headcount(false).Results.Results), row => Assert.Equal(new object[] { 0.0, 0.0 }, row.Skip(1)));
        }

        [Fact]
        public void ElementInsertedAndDeletedAndAttributeSetAndRead()
        {
            _api.TM1DimensionInsertMember("Region", "North", "Denmark", "Denmark", "N", 1);
            // The new element is appended after the existing children of North.
            Assert.Equal(new[] { "Norway", "Sweden", "Denmark" }, _api.TM1DimensionMembersByMDX("Region", "{[Region].[North].Children}").Members.Select(m => m.ID));

            _api.TM1MemberAttributeSet("Region", "Denmark", "Manager", "Freja");
            Assert.Equal("Freja", _api.TM1MemberAttributeGet("Region", "Denmark", "Manager").Attributes[0].Value);

            // Deleting the element restores North's children, so other tests see the model as
            // before.
            _api.TM1DimensionDeleteMember("Region", "Denmark");
            Assert.Equal(new[] { "Norway", "Sweden" }, _api.TM1DimensionMembersByMDX("Region", "{[Region].[North].Children}").Members.Select(m => m.ID));
        }

        [Fact]
        public void ProcessRunIsRecordedWithItsParametersAndAMissingOneFails()
        {
            _api.TM1ProcessExecute("Load Sales", new List<Parameter> { new Parameter { ParamName = "pYear", ParamValue = "2031" } }, null);
            // The server model logs each process run. The last run of this process is the one just
            // executed.
            TM1Server.ProcessRun run = _server.Host.Server.Model.ProcessRuns.Last(r => r.Process == "Load Sales");
            Assert.Equal("2031", run.Parameters["pYear"]);
            // pScale was not passed, yet it is recorded with the value 1, so parameters left out
            // fall back to a value set on the server side.
            Assert.Equal("1", run.Parameters["pScale"]);

            // An unknown process fails, and its message names the process.
            var e = Assert.ThrowsAny<Exception>(() => _api.TM1ProcessExecute("No Such Process", new List<Parameter>(), null));
            Assert.Contains("No Such Process", e.Message);
        }

        [Fact]
        public void ApplicationFileAndBlobAreWrittenAndReadBack()
        {
            string local = Path.Combine(_server.Files, "upload.txt");
            File.WriteAllText(local, "quarterly report");
            _api.TM1ApplicationFileAdd(local, "report.txt", "Applications/Reports");
            // Passing true makes the definition carry the file's content in Data.
            ESApplicationDefn file = _api.TM1ApplicationDefnGet("report.txt", "Applications/Reports", true);
            Assert.Equal("quarterly report", file.Data);

            _api.TM1BlobCreate("extract.cma");
            // The blob's content is written straight into the server's Blobs folder, bypassing the
            // API. Reading it back through the API then checks that the content is copied out
            // unchanged.
            File.WriteAllText(Path.Combine(_server.Files, "Blobs", "extract.cma"), "\"1|1,1|1\";\"5\"");
            string target = Path.Combine(_server.Files, "out", "extract.cma");
            _api.TM1BlobContentWriteToFile("extract.cma", target);
            Assert.Equal("\"1|1,1|1\";\"5\"", File.ReadAllText(target));
            _api.TM1BlobDelete("extract.cma");
            // Deleting the blob removes its backing file.
            Assert.False(File.Exists(Path.Combine(_server.Files, "Blobs", "extract.cma")));
        }

        [Fact]
        public void ViewBySqlReturnsTheRowsThatMatchTheWhereClause()
        {
            // The published view has a definition but no results. The SQL call has to read the
            // cells itself through v => v.ViewDefn.
            var published = new ESPublishedView { ViewDefn = UnitsByCountry(false) };
            var stream = new MemoryStream();
            // The resolver maps the table name UnitsByCountry to the published view and any other
            // name to null. The JSON answer is written to the stream.
            _api.ESViewBySql("SELECT Region, Jan, Feb FROM UnitsByCountry WHERE Version = 'Actual' AND (Jan > 10 OR Feb >= 30) ORDER BY Region",
                stream, name => name == "UnitsByCountry" ? published : null, null, null, v => v.ViewDefn, null);

            JObject answer = JObject.Parse(Encoding.UTF8.GetString(stream.ToArray()));
            Assert.True((bool)answer["ErrorInfo"]["Success"]);
            Assert.Equal(new[] { "Region", "Jan", "Feb" }, answer["Results"]["Columns"].Select(c => (string)c["Name"]));
            // Norway fails both tests (Jan 10 is not above 10, Feb 12 is below 30). Sweden passes
            // on Jan 20, and Spain passes on Feb 30. ORDER BY puts Spain before Sweden.
            Assert.Equal(new[] { "Spain|0|30", "Sweden|20|0" }, answer["Results"]["Rows"].Select(r => String.Join("|", r.Select(c => (string)c["Value"]))));
        }
    }
}
