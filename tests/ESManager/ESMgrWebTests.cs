using System;
using System.IO;
using ESManager;
using ESObjects;
using Xunit;

namespace Backend.Tests.ESManager
{
    /// <summary>
    /// ESMgrWeb keeps the published objects of the web service under its ESWebData folder.
    /// </summary>
    public class ESMgrWebTests : IDisposable
    {
        private readonly string _data = Path.Combine(Path.GetTempPath(), "eswebdata-" + Guid.NewGuid().ToString("N"));

        public ESMgrWebTests()
        {
            Directory.CreateDirectory(_data);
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

            Assert.Same(view, ESMgrWeb.FindPublishedObject("salesunits"));
            Assert.Same(subset, ESMgrWeb.FindPublishedObject("NordicRegions"));
            Assert.Same(process, ESMgrWeb.FindPublishedObject("LoadSales"));
            Assert.Same(sql, ESMgrWeb.FindPublishedObject("UnitsSql"));
            Assert.Null(ESMgrWeb.FindPublishedObject("Unknown"));

            ESPublishedView saved = ESPublishedView.Load(Path.Combine(_data, "WebMethods", "CustomViews", "Sales", "SalesUnits.view"));
            Assert.Equal("Units", saved.ViewDefn.ViewName);
            Assert.Equal("SalesUnits", ((ESView)saved.Results.Results).ViewName);
        }
    }
}
