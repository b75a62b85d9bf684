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
        private const string NotRegistered = "Software is not registered or the registration key is invalid.";
        private readonly SiteFixture _site;

        public SiteTests(SiteFixture site)
        {
            _site = site;
        }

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
            Assert.Equal(new[] { "Italy", "Norway", "Spain", "Sweden" }, rows.Select(r => (string)r["Region"]));
            Assert.Equal("Ola", (string)rows[1]["Manager"]);
        }

        [Fact]
        public void OperationsBehindTheLicenceCheckAnswerWithItsRefusal()
        {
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
                Assert.True(((string)response.Value["ErrorInfo"]["Message"]).Contains(NotRegistered), response.Key + ": " + response.Value["ErrorInfo"]["Message"]);
            }
        }

        [Fact]
        public void AnOperationBehindTheLicenceCheckAnswersOverSoapWithItsRefusal()
        {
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
            string name = "test-" + Guid.NewGuid().ToString("N") + ".txt";
            try
            {
                JObject put = Post("ESApplicationFilePut", "{\"Filename\":\"" + name + "\",\"Path\":\"\",\"Content\":[104,105,33]}", "text/plain");
                JObject get = Get("ESApplicationFileGet?Path=" + name);

                Assert.True((bool)put["ErrorInfo"]["Success"]);
                Assert.Equal(new[] { 104, 105, 33 }, get["Results"].Select(b => (int)b));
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
