/*
 * Checks how TableMapper.ReturnJsonRecords runs a SQL select over the rows of one published view
 * and writes the result as JSON. The constructor builds a view definition for Actual Units of the
 * level-0 regions across Jan to Mar. It reads the view's results once through a login on the
 * shared server and keeps them in a published view. Records hands a query to the mapper with a
 * resolver that knows only the name UnitsByRegion, then parses the UTF-8 JSON written to the
 * stream. Rows joins each row's cell values with a bar, so a test can compare whole rows as
 * strings.
 */
using System.IO;
using System.Linq;
using System.Text;
using Backend.Tests.TM1;
using ESObjects;
using ESWebService.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests.ESWebService
{
    /// <summary>
    /// The rules of ESViewBySql's table-mapping route over the rows of UnitsByRegion, read from
    /// the TM1 stand-in behind the licence check.
    /// </summary>
    [Collection("TM1 server")]
    public class TableMapperTests
    {
        private readonly ESPublishedView _view;

        public TableMapperTests(TM1ServerFixture server)
        {
            var defn = new ESViewDefn { CubeName = "Sales", MethodName = "UnitsByRegion" };
            defn.TitleDims.Add(new ESTitleDefn { Name = "Version", Members = new ESDimensionMemberList(new[] { "Actual" }) });
            defn.TitleDims.Add(new ESTitleDefn { Name = "Measure", Members = new ESDimensionMemberList(new[] { "Units" }) });
            defn.RowDims.Add(new ESRowDefn { Name = "Region", MDX = "{TM1FilterByLevel(TM1SubsetAll([Region]), 0)}" });
            defn.ColumnDims.Add(new ESColumnDefn { Name = "Month", Members = new ESDimensionMemberList(new[] { "Jan", "Feb", "Mar" }) });
            bool above = false;
            // The ref flag is a required argument of TM1ViewByDefn; its value after the call is
            // not read here.
            _view = new ESPublishedView { ViewDefn = defn, Results = new ESResponse { Results = server.Login().Api.TM1ViewByDefn(defn, 0, ref above, false, 0, 0, null) } };
        }

        private JObject Records(string sql)
        {
            var stream = new MemoryStream();
            // Any table name other than UnitsByRegion resolves to null; the trailing nulls and
            // false are passed as they stand.
            TableMapper.ReturnJsonRecords(sql, stream, name => name == "UnitsByRegion" ? _view : null, null, null, null, false);
            return JObject.Parse(Encoding.UTF8.GetString(stream.ToArray()));
        }

        private static string[] Rows(JObject records)
        {
            return records["Results"]["Rows"].Select(r => string.Join("|", r.Select(c => (string)c["Value"]))).ToArray();
        }

        [Fact]
        public void TheColumnsItSelectsComeInTheirOrderUnderTheirNames()
        {
            JObject records = Records("select Jan as January, Region from UnitsByRegion");

            Assert.Equal(new[] { "January", "Region" }, records["Results"]["Columns"].Select(c => (string)c["Name"]));
            // Rows keep the view's region order, Norway, Sweden and Spain, while cells follow the
            // select list, so Jan comes before Region.
            Assert.Equal(new[] { "10|Norway", "20|Sweden", "0|Spain" }, Rows(records));
        }

        [Fact]
        public void WhereKeepsTheRowsThatMatchItsConditions()
        {
            Assert.Equal(new[] { "Sweden" }, Rows(Records("select Region from UnitsByRegion where Jan > 5 and Feb = 0")));
            // Norway passes on its name and Spain on its Feb value of 30, while Sweden fails both
            // sides of the or.
            Assert.Equal(new[] { "Norway", "Spain" }, Rows(Records("select Region from UnitsByRegion where Region = 'Norway' or Feb >= 30")));
        }

        [Fact]
        public void OrderByOrdersTheRows()
        {
            Assert.Equal(new[] { "Spain|30", "Norway|12", "Sweden|0" }, Rows(Records("select Region, Feb from UnitsByRegion order by Feb desc")));
        }

        [Fact]
        public void DistinctKeepsOneOfEqualRows()
        {
            Assert.Equal(new[] { "0", "5" }, Rows(Records("select distinct Mar from UnitsByRegion")));
        }
    }
}
