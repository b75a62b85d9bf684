/*
 * Round-trips each configuration type through a file in a temporary folder. Each test gets a fresh
 * folder, created by the constructor and deleted by Dispose. Load on a missing file yields an
 * empty configuration that remembers its path, so a later Save() needs no argument. The config
 * types tested here that are saved with Save() write back to the path they were loaded from.
 */
using System;
using System.IO;
using ESObjects;
using Xunit;

namespace Backend.Tests.ESObjects
{
    public class ConfigFileTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "esobjects-" + Guid.NewGuid().ToString("N"));

        public ConfigFileTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string PathOf(string name) => Path.Combine(_dir, name);

        [Fact]
        public void ApplicationConfigRoundTrips()
        {
            var config = new ESApplicationConfig();
            config.ApplicationDefns.Add(new ESApplicationDefn { Name = "Budget", URL = "/apps/budget" });
            config.Save(PathOf("Applications.cfg"));

            // ESApplicationConfig differs from the others by taking its path on both Save and
            // Load.
            var loaded = ESApplicationConfig.Load(PathOf("Applications.cfg"));
            Assert.Equal("Budget", loaded.ApplicationDefns[0].Name);
            Assert.Equal("/apps/budget", loaded.ApplicationDefns[0].URL);
        }

        [Fact]
        public void SubsetConfigRoundTrips()
        {
            var config = ESSubsetConfig.Load(PathOf("Subsets.xml"));
            Assert.Empty(config.SubsetDefns);
            config.SubsetDefns.Add(new ESSubsetDefn { Name = "Top Regions", DimName = "Region", MDX = "{[Region].Members}", SortDirectionString = "DESC" });
            config.Save();

            var loaded = ESSubsetConfig.Load(PathOf("Subsets.xml"));
            Assert.Equal("Region", loaded.SubsetDefns[0].DimName);
            Assert.Equal("{[Region].Members}", loaded.SubsetDefns[0].MDX);
            Assert.Equal(ESSubsetSortDirection.DESC, loaded.SubsetDefns[0].SortDirection);
            // The method name is the subset name with its space removed, for example "Top Regions"
            // becomes "TopRegions".
            Assert.Equal("TopRegions", loaded.SubsetDefns[0].GetMethodName());

            string whole = File.ReadAllText(PathOf("Subsets.xml"));
            // Keeps only the first half of the file, for example 400 characters of 800, so the XML
            // is broken.
            File.WriteAllText(PathOf("Subsets.xml"), whole.Substring(0, whole.Length / 2));
            // Assert.Throws needs exactly Exception, not a subclass of it.
            Assert.Throws<Exception>(() => ESSubsetConfig.Load(PathOf("Subsets.xml")));
            // The failed load must not rewrite or repair the file.
            Assert.Equal(whole.Length / 2, File.ReadAllText(PathOf("Subsets.xml")).Length);
        }

        [Fact]
        public void ViewConfigRoundTripsActiveFlags()
        {
            var config = ESViewConfig.Load(PathOf("Views.xml"));
            config.AddOrReplace("Sales", "By Region", false);
            config.AddOrReplace("sales", "Totals", true);
            config.Save();

            var loaded = ESViewConfig.Load(PathOf("Views.xml"));
            // "Sales" and "sales" merge into one cube.
            Assert.Single(loaded.Cubes);
            // The lookup finds the inactive "By Region" entry despite the different case and the
            // hyphen in place of the space. An unmatched view would have returned true.
            Assert.False(loaded.IsViewActive("SALES", "By-Region"));
            Assert.True(loaded.IsViewActive("Sales", "Totals"));
            // A view that is not listed counts as active.
            Assert.True(loaded.IsViewActive("Sales", "Unknown"));
        }

        [Fact]
        public void StoredProcConfigRoundTrips()
        {
            var config = SQLStoredProcConfig.Load(PathOf("StoredProcs.xml"));
            config.PublishedStoredProcs.Add(new ESPublishedStoredProc { StoredProcDefn = new SQLStoredProcedureDefn { Name = "usp Totals", IsPublished = true, ReturnsData = true } });
            config.Save();

            var loaded = SQLStoredProcConfig.Load(PathOf("StoredProcs.xml"));
            Assert.Equal("usp Totals", loaded.PublishedStoredProcs[0].StoredProcDefn.Name);
            Assert.True(loaded.PublishedStoredProcs[0].StoredProcDefn.ReturnsData);

            loaded.PublishedStoredProcs.Clear();
            // Saving an empty list must write a file that loads as empty, not one that keeps the
            // old entries.
            loaded.Save();
            Assert.Empty(SQLStoredProcConfig.Load(PathOf("StoredProcs.xml")).PublishedStoredProcs);
        }

        [Fact]
        public void PublishedViewRoundTrips()
        {
            var view = new ESPublishedView { ViewDefn = ViewDefnTests.SalesView(), Results = new ESResponse { Results = new ESView { CubeName = "Sales", ViewName = "By Region" } } };
            view.ViewDefn.IsPublished = true;
            view.Save(_dir);
            // The file goes in a folder named after the cube and is named after the view with its
            // space removed, plus ".view".
            string file = Path.Combine(_dir, "Sales", "ByRegion.view");
            Assert.True(File.Exists(file));

            var loaded = ESPublishedView.Load(file);
            // The definitions are compared by their generated MDX, which covers every dimension's
            // selection.
            Assert.Equal(view.ViewDefn.ToMDX(), loaded.ViewDefn.ToMDX());
            Assert.Equal("By Region", ((ESView)loaded.Results.Results).ViewName);

            loaded.Delete(_dir);
            Assert.False(File.Exists(file));
        }
    }
}
