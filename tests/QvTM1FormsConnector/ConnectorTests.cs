/*
 * Tests for the TM1 forms connector. ESConnection must log a failed connect and refuse queries
 * when it has no server, and WebServiceManager must report the login refusal from its LastError.
 * Construction of ESViewTable is tested both with a view definition and with none, and
 * SelectionDlg must build the expected SELECT text. The internal ESViewTable is reached through
 * reflection on the ESConnection assembly, and its private fields are set by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESManager;
using ESObjects;
using QvTM1FormsConnector;
using RenneNia;
using Xunit;

namespace Backend.Tests.QvTM1FormsConnector
{
    /// <summary>
    /// xUnit does not run tests that share a named collection in parallel with each other.
    /// </summary>
    [Collection("Site")]
    public class ConnectorTests
    {
        [Fact]
        public void AConnectionWithoutAServerFailsToConnectAndToExtract()
        {
            // Trace memory is turned on and the log cleared first, so the "Connection Failed"
            // check further down only sees lines from this test.
            ESTraceLog.Configuration.SetTraceMemory(true);
            ESTraceLog.ClearLog();
            var connection = new ESConnection { MParameters = new Dictionary<string, string> { ["UserName"] = "admin" } };

            connection.Init();
            // Assert.Throws matches the exact type, so this passes only if ExtractQuery throws a
            // plain Exception and not a subclass.
            Exception extract = Assert.Throws<Exception>(() => connection.ExtractQuery("SELECT * FROM UnitsByRegion", connection.MTables));

            Assert.Contains(ESTraceLog.ToTextList(), line => line.Contains("Connection Failed"));
            Assert.Equal("Unable to connect.", extract.Message);
        }

        [Fact]
        public void LoginReachesTM1LoginAndReportsItsRefusal()
        {
            var webService = new global::QvTM1FormsConnector.WebServiceManager();

            // The credentials are accepted only far enough to reach the login, which refuses them,
            // so Initialize returns false and the refusal text stays in LastError.
            bool connected = webService.Initialize("http://127.0.0.1:8080", new TM1Connection { AuthType = "TM1", UserName = "admin", Password = "apple" });

            Assert.False(connected);
            Assert.Contains("Software is not registered or the registration key is invalid.", webService.LastError);
        }

        [Fact]
        public void ATableFromADefinitionAloneAsksTheWebServiceForThatView()
        {
            var webService = new global::QvTM1FormsConnector.WebServiceManager();
            webService.Initialize("http://127.0.0.1:8080", new TM1Connection { AuthType = "TM1", UserName = "admin", Password = "apple" });
            Type viewTableType = typeof(ESConnection).Assembly.GetType("QvTM1FormsConnector.ESViewTable");

            // Passing a view definition makes the constructor contact the web service, so its
            // refusal surfaces here. Reflection wraps the constructor's exception in a
            // TargetInvocationException, which is why the message is read from InnerException.
            var invoked = Assert.Throws<System.Reflection.TargetInvocationException>(() => viewTableType.GetConstructor(new[] { typeof(global::QvTM1FormsConnector.WebServiceManager), typeof(ESViewDefn) })
                .Invoke(new object[] { webService, new ESViewDefn { CubeName = "Sales", MethodName = "UnitsByRegion" } }));
            Assert.Contains("Software is not registered or the registration key is invalid.", invoked.InnerException.Message);
        }

        [Fact]
        public void TheSelectKeepsEachDimensionsChoiceInTheWebServicesForms()
        {
            var view = new ESViewDefn { CubeName = "Sales", MethodName = "UnitsByRegion" };
            var version = new ESTitleDefn { Name = "Version", Members = new ESDimensionMemberList(new[] { "Actual" }) };
            var region = new ESRowDefn { Name = "Region", Members = new ESDimensionMemberList(new[] { "Norway", "Sweden" }) };
            var month = new ESColumnDefn { Name = "Month", MDX = "{[Month].[Q1].Children}" };
            var measure = new ESTitleDefn { Name = "Measure", Subset = "All Measures" };
            var scenario = new ESTitleDefn { Name = "Sales Scenario", Library = new ESLibrary { Name = "Level", MDX = "{TM1FilterByLevel(TM1SubsetAll([%dimname%]), %level%)}" } };
            // Each context wraps one definition in the order listed, so index 4 is the scenario
            // with the library.
            var contexts = new ESDimensionDefn[] { version, region, month, measure, scenario }.Select(d => new DimensionContext(d)).ToList();
            // This parameter value shows up in the expected text as "library:Level(level=0)".
            contexts[4].Library.Parameters["level"] = "0";

            string select = SelectionDlg.SelectStatement(view, contexts);

            // In the expected text, a single member gives "=" and two members give "IN". MDX,
            // subset and library choices are tagged with a prefix, and the space is dropped from
            // "Sales Scenario".
            Assert.Equal("SELECT * FROM UnitsByRegion WHERE Version = 'Actual' AND Region IN ('Norway', 'Sweden')"
                + " AND Month = 'mdx:{[Month].[Q1].Children}' AND Measure = 'subset:All Measures' AND SalesScenario = 'library:Level(level=0)'", select);
        }
    }
}

namespace Backend.Tests.QvTM1FormsConnector
{
    using System.Reflection;
    using QlikView.Qvx.QvxLibrary;

    public class ViewTableTests
    {
        /// <summary>
        /// The rows ESViewTable serves for the data table ESViewBySql answers with (reached only
        /// behind the licence check, so the table is set here as the web service would fill it).
        /// </summary>
        [Fact]
        public void TheQvxRowsFollowTheDataTablesColumns()
        {
            Type viewTableType = typeof(ESConnection).Assembly.GetType("QvTM1FormsConnector.ESViewTable");
            // With null for both arguments the constructor finishes without reaching the web
            // service, unlike the call in the test above.
            object viewTable = viewTableType.GetConstructor(new[] { typeof(global::QvTM1FormsConnector.WebServiceManager), typeof(ESViewDefn) })
                .Invoke(new object[] { null, null });
            var data = new ESDataTable
            {
                Columns = new List<ESDataColumnInfo> { new ESDataColumnInfo { Name = "Region" }, new ESDataColumnInfo { Name = "Jan" } },
                Rows = new List<List<ESDataColumn>>
                {
                    new List<ESDataColumn> { new ESDataColumn { Value = "Norway" }, new ESDataColumn { Value = 10.0 } },
                    new List<ESDataColumn> { new ESDataColumn { Value = "Sweden" }, new ESDataColumn { Value = null } }
                }
            };
            var table = new QvxTable();
            // Both private fields are set before CreateFields and GetRows run, because those
            // methods read them in place of what the web service would fill.
            viewTableType.GetField("_dataTable", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(viewTable, data);
            viewTableType.GetField("_table", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(viewTable, table);

            // The fields must be assigned to the table before GetRows, since each row below is
            // indexed by these field objects.
            table.Fields = (QvxField[])viewTableType.GetMethod("CreateFields").Invoke(viewTable, null);
            var rows = ((IEnumerable<QvxDataRow>)viewTableType.GetMethod("GetRows", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(viewTable, null)).ToList();

            Assert.Equal(new[] { "Region", "Jan" }, table.Fields.Select(f => f.FieldName));
            // The double 10.0 comes back as the text "10".
            Assert.Equal(new object[] { "Norway", "10" }, table.Fields.Select(f => rows[0][f]));
            // A null cell value comes back as an empty string.
            Assert.Equal("", rows[1][table.Fields[1]]);
        }
    }
}
