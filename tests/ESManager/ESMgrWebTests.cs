/*
 * Tests that ESMgrWeb stores published views, subsets, processes and SQL definitions and then
 * finds them by web method name, and that an application folder appears in the published
 * application tree. Each test class makes its own folder under the temp path, with a WebMethods
 * subfolder, before any call and deletes it recursively in Dispose, so runs never share files. The
 * first class calls ESMgrWeb.Init with no API and touches only the file store. The second class
 * belongs to the "TM1 server" collection: it adds an application URL through a logged-in API and
 * only then calls Init with that API.
 */
using System;
using System.IO;
using System.Linq;
using Backend.Tests.TM1;
using ESManager;
using ESObjects;
using TM1APINet;
using Xunit;

namespace Backend.Tests.ESManager
{
    /// <summary>
    /// ESMgrWeb keeps the published objects of the web service under its ESWebData folder.
    /// </summary>
    public class ESMgrWebTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so each fact gets a fresh folder whose name
        /// ends in 32 hex digits.
        /// </summary>
        private readonly string _data = Path.Combine(Path.GetTempPath(), "eswebdata-" + Guid.NewGuid().ToString("N"));

        public ESMgrWebTests()
        {
            Directory.CreateDirectory(Path.Combine(_data, "WebMethods"));
            // Null API: this test only saves to and reads from the data folder.
            ESMgrWeb.Init(_data, null);
        }

        public void Dispose()
        {
            Directory.Delete(_data, true);
        }

        [Fact]
        public void PublishedObjectsAreSavedUnderESWebDataAndFoundByTheirMethodNames()
        {
            var view = new ESPublishedView
            {
                ViewDefn = new ESViewDefn { CubeName = "Sales", ViewName = "Units", MethodName = "SalesUnits", IsPublished = true },
                Results = new ESResponse { Results = new ESView { CubeName = "Sales", ViewName = "SalesUnits" } }
            };
            ESMgrWeb.ESPublishedViewSave(view);
            var subset = new ESSubsetDefn { DimName = "Region", Name = "Nordics", WebMethod = "NordicRegions", IsPublished = true };
            ESMgrWeb.ESPublishedSubsetSave(subset);
            var process = new ESProcessDefn { Name = "Load Sales", WebMethod = "LoadSales", IsPublished = true };
            ESMgrWeb.ESPublishedProcessSave(process);
            var sql = new ESPublishedSQL { ODBCDefn = new SQLDefn { MethodName = "UnitsSql", IsPublished = true } };
            ESMgrWeb.ESPublishedODBCSave(sql);

            // The lookup key "salesunits" differs in case from the MethodName "SalesUnits", so
            // this holds only if FindPublishedObject ignores case; Assert.Same requires the very
            // instance that was saved.
            Assert.Same(view, ESMgrWeb.FindPublishedObject("salesunits"));
            Assert.Same(subset, ESMgrWeb.FindPublishedObject("NordicRegions"));
            Assert.Same(process, ESMgrWeb.FindPublishedObject("LoadSales"));
            Assert.Same(sql, ESMgrWeb.FindPublishedObject("UnitsSql"));
            Assert.Null(ESMgrWeb.FindPublishedObject("Unknown"));

            // The view file is named after the method name (SalesUnits), not ViewName (Units), and
            // sits in a folder named after the cube under WebMethods/CustomViews.
            ESPublishedView saved = ESPublishedView.Load(Path.Combine(_data, "WebMethods", "CustomViews", "Sales", "SalesUnits.view"));
            Assert.Equal("Units", saved.ViewDefn.ViewName);
            Assert.Equal("SalesUnits", ((ESView)saved.Results.Results).ViewName);
        }
    }

    [Collection("TM1 server")]
    public class ESMgrWebApplicationTests : IDisposable
    {
        private readonly string _data = Path.Combine(Path.GetTempPath(), "eswebdata-" + Guid.NewGuid().ToString("N"));
        private readonly TM1ServerFixture _server;

        public ESMgrWebApplicationTests(TM1ServerFixture server)
        {
            _server = server;
            Directory.CreateDirectory(Path.Combine(_data, "WebMethods"));
        }

        public void Dispose()
        {
            Directory.Delete(_data, true);
        }

        [Fact]
        public void AnApplicationOfTypeTM1FolderIsListedInTheTree()
        {
            TM1APINetManager api = _server.Login().Api;
            api.TM1ApplicationURLAdd("http://localhost/budget.html", "Budget", "Applications/Plans");
            ESMgrWeb.Init(_data, api);
            var connection = new global::RenneNia.TM1Connection { VersionMajor = 11 };
            string error = "";

            // A TM1Folder application named Plans at the root: ESPath and TM1Path are empty, and
            // error receives any message by ref.
            ESMgrWeb.ESAppSave(new ESApplicationDefn { ESPath = "", Name = "Plans", TM1Path = "", ApplicationTypeEnum = ESApplicationType.TM1Folder }, connection, api, "", false, ref error);
            ESApplicationDefn tree = ESMgrWeb.PublishedApplicationsGet("", connection, api, "", ref error, false, false);

            Assert.Contains("Plans", tree.Children.Select(c => c.Name));
        }
    }
}
