/*
 * Tests the response types ServiceContractGenerator makes for published objects. A view is fetched
 * from the TM1 server by definition, or a subset or SQL result is built in memory, and wrapped in
 * a published object; the generated type is then filled by Mapper.Map from ESResponse and read
 * back with reflection. For the flattened view, the JSON of the mapped response is also turned
 * back into an ESView through ViewUtils.ViewFromJSON.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;
using AutoMapper;
using Backend.Tests.TM1;
using ESDynamicWCFService;
using ESObjects;
using ESWebService.Utils;
using Xunit;

namespace Backend.Tests.ESWebService
{
    /// <summary>
    /// The response types that ServiceContractGenerator builds for published objects, mapped as
    /// the web service's invokers map them.
    /// </summary>
    [Collection("TM1 server")]
    public class ResponseTypeTests
    {
        private readonly TM1ServerFixture _server;

        public ResponseTypeTests(TM1ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Follows a dotted path of property names by reflection, for example
        /// "Results.RowSet.Rows"; an unknown name makes GetProperty return null, and the next call
        /// throws.
        /// </summary>
        private static object Get(object obj, string path)
        {
            foreach (string name in path.Split('.'))
                obj = obj.GetType().GetProperty(name).GetValue(obj, null);
            return obj;
        }

        [Fact]
        public void FlattenedViewAnswersWithAColumnPerMemberAttributeAndCellAndReadsBack()
        {
            // Flattened view: Version and Measure titles, Region rows with a Manager attribute,
            // Jan and Feb columns.
            var defn = new ESViewDefn { CubeName = "Sales", ViewName = "Units", MethodName = "UnitsFlat", IsFlattened = true, IsPublished = true };
            defn.TitleDims.Add(new ESTitleDefn { Name = "Version", Members = new ESDimensionMemberList(new[] { "Actual" }) });
            defn.TitleDims.Add(new ESTitleDefn { Name = "Measure", Members = new ESDimensionMemberList(new[] { "Units" }) });
            defn.RowDims.Add(new ESRowDefn { Name = "Region", Members = new ESDimensionMemberList(new[] { "Norway", "Sweden" }), Attributes = new List<ESAttributeDefn> { new ESAttributeDefn { Name = "Manager" } } });
            defn.ColumnDims.Add(new ESColumnDefn { Name = "Month", Members = new ESDimensionMemberList(new[] { "Jan", "Feb" }) });
            bool above = false;
            ESView view = _server.Login().Api.TM1ViewByDefn(defn, 0, ref above, false, 0, 0, null);

            // As InvokePublishedView does for a view that is not streamed.
            var published = new ESPublishedView { ViewDefn = defn, Results = new ESResponse { Results = view } };
            Type responseType = ServiceContractGenerator.GenerateResponseType(published);
            object response = Mapper.Map(published.Results, typeof(ESResponse), responseType);

            // The row type is found by walking the generated property types: Results, then RowSet,
            // then the element type of the Rows array.
            Type rowType = responseType.GetProperty("Results").PropertyType.GetProperty("RowSet").PropertyType.GetProperty("Rows").PropertyType.GetElementType();
            // A flattened row has a property for the row member, one named dimension plus
            // attribute (RegionManager), and one per column member.
            Assert.Equal(new[] { "Region", "RegionManager", "Jan", "Feb" }, rowType.GetProperties().Select(p => p.Name));
            object[] rows = (object[])Get(response, "Results.RowSet.Rows");
            // Values are converted with the invariant culture, so the comparison does not depend
            // on the machine's number format.
            Assert.Equal(new[] { "Sweden", "Anna", "20", "0" }, rowType.GetProperties().Select(p => Convert.ToString(p.GetValue(rows[1], null), CultureInfo.InvariantCulture)));
            // Columns describes each flattened column: the member column has Source "Member", and
            // the attribute column names its dimension.
            Assert.Equal("Member", Get(response, "Results.Columns.Region.Source"));
            Assert.Equal("Region", Get(response, "Results.Columns.RegionManager.DimName"));
            Assert.Equal("Actual", Get(response, "Results.TitleDimensions.Version.ID"));

            // The JSON a client gets reads back into the view.
            string json = new JavaScriptSerializer().Serialize(response);
            ESView back = ViewUtils.ViewFromJSON(json);
            Assert.Equal(new[] { "Norway", "Sweden" }, back.RowSet.Rows.Select(r => r.RowDimensions[0].ID));
            Assert.Equal("Ola", back.RowSet.Rows[0].RowDimensions[0].Attributes.Single(a => a.Name == "Manager").Value);
            // Cells are compared as doubles, whatever numeric type the JSON gives back.
            Assert.Equal(new object[] { 10.0, 12.0 }, back.RowSet.Rows[0].Columns.Select(c => Convert.ToDouble(c.Value)).Cast<object>());
            Assert.Equal(new[] { "Actual", "Units" }, back.TitleDimensions.Select(t => t.ID));
        }

        [Fact]
        public void PublishedSqlAnswersWithARecordPerRowAndAFieldPerColumn()
        {
            var results = new SQLResponse { MethodName = "RegionUnits" };
            // SQL rows are lists of name and value pairs; one column name contains a space.
            results.RowSet.Rows.Add(new List<SerializableTuple> { new SerializableTuple("Region Name", "Norway"), new SerializableTuple("Units", 10) });
            results.RowSet.Rows.Add(new List<SerializableTuple> { new SerializableTuple("Region Name", "Spain"), new SerializableTuple("Units", 30) });
            results.RowSet.RowCount = 2;
            var published = new ESPublishedSQL { ODBCDefn = new SQLDefn { MethodName = "RegionUnits" }, Results = new ESResponse { Results = results } };

            Type responseType = ServiceContractGenerator.GenerateResponseType(published);
            object response = Mapper.Map(published.Results, typeof(ESResponse), responseType);

            object[] rows = (object[])Get(response, "Results.RowSet.Rows");
            // The space is dropped from the field name: "Region Name" becomes RegionName.
            Assert.Equal(new[] { "Norway", "Spain" }, rows.Select(r => Get(r, "RegionName")));
            // Units was given as the integer 30 and reads back as the string "30".
            Assert.Equal("30", Get(rows[1], "Units"));
            Assert.Equal(2, Get(response, "Results.RowSet.RowCount"));
            Assert.True((bool)Get(response, "ErrorInfo.Success"));
        }

        [Fact]
        public void PublishedSubsetAnswersWithItsOwnResultType()
        {
            var subset = new ESSubset { DimName = "Region" };
            var response = new ESResponse { Results = subset };

            // This overload takes a method name: the type is named after it plus "Response",
            // Results keeps the ESSubset type, and mapping returns the same subset instance.
            Type responseType = ServiceContractGenerator.GenerateResponseType("NordicRegions", response);
            object mapped = Mapper.Map(response, typeof(ESResponse), responseType);

            Assert.Equal("NordicRegionsResponse", responseType.Name);
            Assert.Equal(typeof(ESSubset), responseType.GetProperty("Results").PropertyType);
            Assert.Same(subset, Get(mapped, "Results"));
        }
    }
}
