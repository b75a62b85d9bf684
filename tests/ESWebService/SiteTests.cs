/*
 * Tests the running web service over HTTP through the fixture's shared client and cookie
 * container. Get and Post call the JSON endpoints and parse the reply; many facts expect the
 * unregistered-software refusal, while TM1IsAdmin, a published subset, published SQL definitions
 * and file operations answer with data. Other facts cover DELETE with a body, SOAP calls, a
 * connector proxy and a file upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests.ESWebService
{
    /// <summary>
    /// The web service over HTTP, as its start script runs it.
    /// </summary>
    [Collection("Site")]
    public class SiteTests
    {
        /// <summary>
        /// Every refusal check looks for this exact text.
        /// </summary>
        private const string NotRegistered = "Software is not registered or the registration key is invalid.";
        private readonly SiteFixture _site;

        public SiteTests(SiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// GetStringAsync throws on a non-success status, whereas Post parses the body whatever the
        /// status.
        /// </summary>
        private JObject Get(string operation)
        {
            return JObject.Parse(_site.Client.GetStringAsync(SiteFixture.Url + "json/" + operation).Result);
        }

        private JObject Post(string operation, string body, string contentType)
        {
            HttpResponseMessage response = _site.Client.PostAsync(SiteFixture.Url + "json/" + operation, new StringContent(body, Encoding.UTF8, contentType)).Result;
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void TheSiteStartsWithASessionAndTM1IsAdminAnswers()
        {
            JObject response = Get("TM1IsAdmin");

            Assert.True((bool)response["ErrorInfo"]["Success"]);
            Assert.True((bool)response["Results"]);
            // The session cookie lands in the shared container, so later requests carry it.
            Assert.NotNull(_site.Cookies.GetCookies(new Uri(SiteFixture.Url))["ES_SessionID"]);
        }

        [Fact]
        public void APublishedSubsetAnswersWithItsMembers()
        {
            JObject response = Get("NordicRegions");

            Assert.True((bool)response["ErrorInfo"]["Success"]);
            Assert.Equal(new[] { "Norway", "Sweden" }, response["Results"]["Members"].Select(m => (string)m["ID"]));
        }

        [Fact]
        public void APublishedSqlDefinitionAnswersWithTheDatabasesRows()
        {
            JObject response = Get("RegionManagers");

            JArray rows = (JArray)response["Results"]["RowSet"]["Rows"];
            // Rows come back in the order shown; the second row, Norway, has Ola as manager.
            Assert.Equal(new[] { "Italy", "Norway", "Spain", "Sweden" }, rows.Select(r => (string)r["Region"]));
            Assert.Equal("Ola", (string)rows[1]["Manager"]);
        }

        [Fact]
        public void APublishedSqlDefinitionTakesItsRowLimit()
        {
            // RowLimit in the query string keeps only the first two rows.
            JObject response = Get("RegionManagers?RowLimit=2");

            Assert.Equal(new[] { "Italy", "Norway" }, response["Results"]["RowSet"]["Rows"].Select(r => (string)r["Region"]));
        }

        [Fact]
        public void ARefusedViewLeavesNoResponseTypeBehind()
        {
            Assert.Contains(NotRegistered, (string)Get("UnitsByRegion")["ErrorInfo"]["Message"]);

            // The view refused just above still answers for its columns: Region and the three
            // month columns.
            JObject columns = Get("ESViewColumnsGet?CubeName=Sales&ViewName=UnitsByRegion");

            Assert.Equal(new[] { "Region", "Jan", "Feb", "Mar" }, columns["Results"].Select(c => (string)c["Name"]));
        }

        [Fact]
        public void OperationsBehindTheLicenceCheckAnswerWithItsRefusal()
        {
            // Index initialisers run top to bottom, so the requests are sent in the order listed.
            var responses = new Dictionary<string, JObject>
            {
                // Before the published view: a view's response type is made by whichever call
                // comes first, and a refused call has no rows to shape it.
                ["ESViewBySql"] = Post("ESViewBySql", "select Region, Jan from UnitsByRegion where Jan > 5", "text/plain"),
                ["TM1Login"] = Get("TM1Login?UserName=admin&Password=apple"),
                ["TM1ServerCubes"] = Get("TM1ServerCubes?IncludeControlObjects=false&DisplayPublishedOnly=false"),
                ["published view"] = Get("UnitsByRegion"),
                ["published process"] = Get("LoadSales"),
                ["TM1ViewByDefn"] = Post("TM1ViewByDefn", "<ViewDefn><CubeName>Sales</CubeName></ViewDefn>", "text/plain"),
                ["TM1ProcessExecuteByDefn"] = Post("TM1ProcessExecuteByDefn", "{\"ProcessDefn\":{\"Name\":\"Load Sales\",\"Prolog\":\"\",\"MetaData\":\"\",\"Data\":\"\",\"Epilog\":\"\"}}", "application/json"),
                ["TM1PublishedViewBySql"] = Post("TM1PublishedViewBySql", "{\"sql\":\"select Region, Jan from UnitsByRegion where Jan > 5\"}", "application/json")
            };

            foreach (var response in responses)
            {
                Assert.False((bool)response.Value["ErrorInfo"]["Success"], response.Key);
                // The failure text includes the key and the actual message.
                Assert.True(((string)response.Value["ErrorInfo"]["Message"]).Contains(NotRegistered), response.Key + ": " + response.Value["ErrorInfo"]["Message"]);
            }
        }

        [Fact]
        public void AWrappedJsonBodyOfSeveralParametersReachesEachOperation()
        {
            // One body holds the parameters for all six operations and is sent unchanged to each
            // of them.
            string body = "{\"Email\":\"\",\"ProcessName\":\"Load Sales\",\"Param1\":\"2030\",\"ChoreName\":\"Nightly\",\"Name\":\"Plans\",\"Path\":\"\","
                + "\"Type\":\"tm1folder\",\"Reference\":\"\",\"Delete\":false,\"RenameSource\":false}";

            foreach (string operation in new[] { "TM1ProcessExecute", "TM1ProcessExecuteBackground", "TM1ChoreExecuteBackground", "ESApplicationCreate", "ESApplicationRemove", "ESApplicationRename" })
            {
                JObject response = Post(operation, body, "application/json");

                // Details and Message are joined, since the refusal may appear in either.
                Assert.True(((string)response["ErrorInfo"]["Details"] + response["ErrorInfo"]["Message"]).Contains(NotRegistered), operation + ": " + response);
            }
        }

        [Fact]
        public void ESViewBySqlOnTheTableMappingRouteAnswersTheLicenceRefusalWithNoRows()
        {
            JObject response = Post("ESViewBySql", "select Region, Jan from UnitsByRegion", "text/plain");

            Assert.Contains(NotRegistered, (string)response["ErrorInfo"]["Message"]);
            Assert.Null(response["Results"]);
            // A later TM1IsAdmin shows the service still answers after the refusal.
            Assert.True((bool)Get("TM1IsAdmin")["Results"]);
        }

        [Fact]
        public void AnEmptyJsonBodyIsAnsweredAndTheServiceGoesOn()
        {
            JObject response = Post("TM1PublishedViewListGet", "", "application/json");

            Assert.Contains(NotRegistered, (string)response["ErrorInfo"]["Message"]);
            Assert.True((bool)Get("TM1IsAdmin")["Results"]);
        }

        [Fact]
        public void AnOperationThatTakesTheRawBodyTakesItWhateverItsContentType()
        {
            JObject response = Post("ESViewBySql", "select Region, Jan from UnitsByRegion where Jan > 5", "application/json");

            Assert.Contains(NotRegistered, (string)response["ErrorInfo"]["Message"]);
        }

        [Fact]
        public void ADeleteReachesItsOperationWithItsBody()
        {
            // HttpClient has no DELETE helper that takes content, so the request is built by hand.
            var request = new HttpRequestMessage(HttpMethod.Delete, SiteFixture.Url + "json/SQLStoredProcedureDefnDelete")
            {
                Content = new StringContent("{\"StoredProcedureDefn\":{\"Name\":\"Managers\"}}", Encoding.UTF8, "application/json")
            };

            JObject response = JObject.Parse(_site.Client.SendAsync(request).Result.Content.ReadAsStringAsync().Result);

            // ErrorInfo.Method shows which operation the DELETE reached.
            Assert.Equal("SQLStoredProcedureDefnDelete", (string)response["ErrorInfo"]["Method"]);
            Assert.Contains(NotRegistered, (string)response["ErrorInfo"]["Message"]);
        }

        [Fact]
        public void APublishedObjectTakesItsParametersFromTheQueryString()
        {
            // Members are separated by semicolons and replace the subset's members, so Italy
            // appears.
            JObject response = Get("NordicRegions?Members=Norway;Italy");

            Assert.Equal(new[] { "Norway", "Italy" }, response["Results"]["Members"].Select(m => (string)m["ID"]));
        }

        [Fact]
        public void TheConnectorsProxyCallsESViewBySqlOverSoapAsItDeclaresIt()
        {
            var webService = new global::QvTM1FormsConnector.WebServiceManager();
            // The proxy is given the site root and TM1 credentials.
            webService.Initialize("http://127.0.0.1:8080", new global::RenneNia.TM1Connection { AuthType = "TM1", UserName = "admin", Password = "apple" });

            ESResponses.ESViewBySqlResponse response = webService.WebService.ESViewBySql("select Region, Jan from UnitsByRegion");

            Assert.Contains(NotRegistered, response.ErrorInfo.Message);
        }

        [Fact]
        public void AnOperationBehindTheLicenceCheckAnswersOverSoapWithItsRefusal()
        {
            // A SOAP 1.1 envelope; the SOAPAction header names the operation, and it is posted to
            // the soap endpoint.
            var request = new StringContent("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><TM1ServerCubes xmlns=\"http://tempuri.org/\">"
                + "<IncludeControlObjects>false</IncludeControlObjects><DisplayPublishedOnly>false</DisplayPublishedOnly></TM1ServerCubes></s:Body></s:Envelope>", Encoding.UTF8, "text/xml");
            request.Headers.Add("SOAPAction", "\"http://tempuri.org/ESWeb/TM1ServerCubes\"");

            string response = _site.Client.PostAsync(SiteFixture.Url + "soap", request).Result.Content.ReadAsStringAsync().Result;

            Assert.Contains("<TM1ServerCubesResponse", response);
            Assert.Contains(NotRegistered, response);
        }

        [Fact]
        public void AnApplicationFileIsWrittenAndReadBack()
        {
            // A unique name keeps runs apart; finally deletes the file from the site's Forms
            // folder.
            string name = "test-" + Guid.NewGuid().ToString("N") + ".txt";
            try
            {
                // Content is sent as a JSON array of byte values.
                JObject put = Post("ESApplicationFilePut", "{\"Filename\":\"" + name + "\",\"Path\":\"\",\"Content\":[104,105,33]}", "application/json");
                JObject get = Get("ESApplicationFileGet?Path=" + name);

                Assert.True((bool)put["ErrorInfo"]["Success"]);
                Assert.Equal(new[] { 104, 105, 33 }, get["Results"].Select(b => (int)b));

                // A binary file comes back byte for byte.
                Post("ESApplicationFilePut", "{\"Filename\":\"" + name + "\",\"Path\":\"\",\"Content\":[0,200,255,128]}", "application/json");
                // Zero and values above 127 come back unchanged, so the content is not treated as
                // text.
                Assert.Equal(new[] { 0, 200, 255, 128 }, Get("ESApplicationFileGet?Path=" + name)["Results"].Select(b => (int)b));
            }
            finally
            {
                File.Delete(Path.Combine(SiteFixture.SitePart, "ESWebData", "Forms", name));
            }
        }

        [Fact]
        public void AnUploadLandsInTheFormsFolder()
        {
            string name = "upload-" + Guid.NewGuid().ToString("N") + ".txt";
            string path = Path.Combine(SiteFixture.SitePart, "ESWebData", "Forms", name);
            try
            {
                var form = new MultipartFormDataContent();
                form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("uploaded")), "file", name);
                // EnsureSuccessStatusCode throws on a failure status, so a failed upload fails the
                // test here.
                _site.Client.PostAsync("http://127.0.0.1:8080/FileUploadHandler.ashx", form).Result.EnsureSuccessStatusCode();

                Assert.Equal("uploaded", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
