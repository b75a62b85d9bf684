/*
 * SalesView builds the definition that the cache and config tests also use. It has Region and
 * Product on rows, Month on columns, and Version and Measure as titles. Region's list holds an
 * empty member, and Measure has no members. The tests pin how a definition becomes MDX, how
 * library parameters are substituted, what the instance id depends on, and the order of web method
 * parameters.
 */
using System.Collections.Generic;
using ESObjects;
using Xunit;

namespace Backend.Tests.ESObjects
{
    public class ViewDefnTests
    {
        internal static ESViewDefn SalesView()
        {
            var view = new ESViewDefn { CubeName = "Sales", ViewName = "By Region" };
            // The empty entry is dropped from the generated MDX, as the expected query shows.
            view.RowDims.Add(new ESRowDefn { Name = "Region", Members = new ESDimensionMemberList(new[] { "North", "", "South" }) });
            view.RowDims.Add(new ESRowDefn { Name = "Product", Subset = "All Products" });
            view.ColumnDims.Add(new ESColumnDefn { Name = "Month", MDX = "{[Month].[Jan],[Month].[Feb]}" });
            view.TitleDims.Add(new ESTitleDefn { Name = "Version", Members = new ESDimensionMemberList(new[] { "Actual", "Budget" }) });
            view.TitleDims.Add(new ESTitleDefn { Name = "Measure" });
            return view;
        }

        [Fact]
        public void ToMDXCrossjoinsRowsAndSlicesByTheFirstTitleMember()
        {
            // Row selections are crossjoined with "*". A subset becomes a bracketed member, and
            // only Version's first member, Actual, slices the query.
            Assert.Equal(
                "select {{[Region].[North],[Region].[South]} * [Product].[All Products]} on rows, " +
                "{{[Month].[Jan],[Month].[Feb]}} on columns from [Sales] WHERE ([Version].[Actual])",
                SalesView().ToMDX());

            // Titles without members slice nothing, so the query has no WHERE.
            var unsliced = SalesView();
            // This removes Version, which leaves Measure as the only title, and Measure has no
            // members.
            unsliced.TitleDims.RemoveAt(0);
            Assert.EndsWith("on columns from [Sales]", unsliced.ToMDX());
        }

        [Fact]
        public void LibrarySelectionIsExpandedWithItsParameters()
        {
            var row = new ESRowDefn { Name = "Region" };
            row.Library = new ESLibrary { Name = "Children", MDX = "{[Region].[%Parent%].Children}" };
            // The lower-case name "parent" still replaces %Parent%, so parameter names match
            // without regard to case.
            row.Library.Parameters.Add(new LibraryParameter { Name = "parent", Value = "North" });
            Assert.Equal("{[Region].[North].Children}", row.LibraryToMDX());
        }

        [Fact]
        public void InstanceIdFollowsTheSelectionNotItsCase()
        {
            var a = SalesView();
            var b = SalesView();
            // This has no empty entry and different case, yet gives the same id as a.
            b.RowDims[0].Members = new ESDimensionMemberList(new[] { "NORTH", "south" });
            Assert.Equal(a.GetInstanceId(), b.GetInstanceId());
            b.TitleDims[0].Members[0] = "Budget";
            Assert.NotEqual(a.GetInstanceId(), b.GetInstanceId());
            // The id starts with the view name, with its space removed, followed by an underscore.
            Assert.StartsWith("ByRegion_", a.GetInstanceId());

            // Two titles that share a member don't cancel out: Total and Total isn't All and All.
            var c = SalesView();
            var d = SalesView();
            c.TitleDims[0].Members[0] = "Total";
            c.TitleDims[1].Members = new ESDimensionMemberList(new[] { "Total" });
            d.TitleDims[0].Members[0] = "All";
            d.TitleDims[1].Members = new ESDimensionMemberList(new[] { "All" });
            Assert.NotEqual(c.GetInstanceId(), d.GetInstanceId());
        }

        [Fact]
        public void MethodParamsFollowTheCubeOrderAndSkipExcludedDimensions()
        {
            var view = SalesView();
            // Measure is left out of the web method.
            view.TitleDims[1].IncludeInWebMethod = false;
            view.OrderCubeDimensions(new List<string> { "Version", "Region", "Product", "Month", "Measure" });
            // The parameters take the cube's order given above, not the row, column and title
            // order, and Measure is skipped.
            Assert.Equal(new[] { "Version", "Region", "Product", "Month" }, view.GetMethodParams());
        }
    }
}
