/*
 * Drives IISMgr, WebDirectory and IIS against the fixture's configuration file, which is rewritten
 * before every test so each one starts from one site and one pool. The tests cover creating,
 * renaming and deleting a pool, and editing and deleting a site. They also create a server
 * application from a product folder, read its settings and delete it. Other tests copy built web
 * files for an upgrade and read the whole server into a tree of items. ServerManager is used
 * directly to read back authentication settings and to add a nested application that the tree must
 * show under a folder node.
 */
using System.IO;
using System.Linq;
using Microsoft.Web.Administration;
using ServerConfiguration;
using Xunit;

namespace Backend.Tests.ServerConfiguration
{
    [Collection("IIS")]
    public class IISMgrTests
    {
        private readonly IISFixture _iis;

        public IISMgrTests(IISFixture iis)
        {
            _iis = iis;
            // xUnit creates a new instance of the class for each test, so Reset runs before every
            // test.
            _iis.Reset();
        }

        [Fact]
        public void ApplicationPoolIsCreatedUpdatedAndDeleted()
        {
            Assert.True(IISMgr.WriteNewApplicationPool("Sales", "Integrated", "v4.0"));
            // UpdateApplicationPool renames the pool and changes its pipeline mode and runtime
            // version in one call.
            Assert.True(IISMgr.UpdateApplicationPool("Sales", "Sales2", "Classic", "v2.0"));
            ApplicationPool pool = IISMgr.GetApplicationPools()["Sales2"];
            Assert.Equal(ManagedPipelineMode.Classic, pool.ManagedPipelineMode);
            Assert.Equal("v2.0", pool.ManagedRuntimeVersion);
            Assert.True(IISMgr.DeletePool("Sales2"));
            Assert.Null(IISMgr.GetApplicationPools()["Sales2"]);
            // Updating a pool that no longer exists returns false.
            Assert.False(IISMgr.UpdateApplicationPool("Sales2", "Sales3", "Integrated", "v4.0"));
        }

        [Fact]
        public void SiteIsEditedAndDeleted()
        {
            string folder = Directory.CreateDirectory(Path.Combine(_iis.Folder, "main")).FullName;
            IISMgr.WriteNewApplicationPool("MainPool", "Integrated", "v4.0");

            // EditSite renames the site, points its root at the new folder and pool, replaces its
            // binding and returns the edited site.
            Site site = IISMgr.EditSite("Default Web Site", "Main", folder, "MainPool", "http", "127.0.0.1:8081:");

            Assert.Equal("Main", site.Name);
            Assert.Equal("127.0.0.1:8081:", site.Bindings[0].BindingInformation);
            Assert.Equal(folder, site.Applications["/"].VirtualDirectories["/"].PhysicalPath);
            Assert.Equal("MainPool", site.Applications["/"].ApplicationPoolName);
            // After the rename, no site is named Default Web Site, so a second edit of it returns
            // null.
            Assert.Null(IISMgr.EditSite("Default Web Site", "Other", folder, "MainPool"));

            Assert.True(IISMgr.DeleteSiteByName("Main"));
            Assert.Null(IISMgr.GetExistingSite("Main"));
        }

        [Fact]
        public void ServerApplicationIsCreatedConfiguredAndDeleted()
        {
            // The product's files: web files under Web, its settings under ESWebData.
            string product = Path.Combine(_iis.Folder, "ES");
            Directory.CreateDirectory(Path.Combine(product, "Web", "bin"));
            Directory.CreateDirectory(Path.Combine(product, "ESWebData"));
            File.WriteAllText(Path.Combine(product, "Web", "web.config"), "<configuration />");
            File.WriteAllText(Path.Combine(product, "ESWebData", "es.config"),
                "{ \"Connections\": { \"Default\": { \"ConnectionType\": \"TM1OData\", \"Username\": \"admin\", \"Password\": \"\" } } }");
            string folder = Path.Combine(_iis.Folder, "Sales");

            // The assertions below show that this call creates the pool, the application and its
            // folder, puts the web files in an esweb subfolder, places es.config where Settings
            // finds it, and turns on Basic authentication.
            Assert.True(WebDirectory.CreateServerApplication("Default Web Site", "/Sales", folder, product, "SalesPool", WebDirectory.AuthenticationType.Basic, true));

            Microsoft.Web.Administration.Application application = IISMgr.GetExistingApplication("Default Web Site", "/Sales");
            Assert.Equal("SalesPool", application.ApplicationPoolName);
            Assert.NotNull(IISMgr.GetApplicationPools()["SalesPool"]);
            // The web service's files go where the configuration test looks: esweb, beside ESWebData.
            Assert.True(File.Exists(Path.Combine(folder, "esweb", "web.config")));
            Assert.Equal(ItemType.ES, IIS.GetApplicationType(folder));
            using (var manager = new ServerManager())
                Assert.Equal("true", manager.GetApplicationHostConfiguration()
                    .GetSection("system.webServer/security/authentication/basicAuthentication", "Default Web Site/Sales")["enabled"]);

            // Its settings are read from its es.config.
            var settings = new Settings(ItemType.ES, new ApplicationItem { PhysicalPath = folder });
            Assert.Equal("admin", (string)settings.Config.Connections.Default.Username);

            // Deleting the application also removes its folder and the pool created for it.
            Assert.True(IISMgr.DeleteApplication("Default Web Site", "/Sales"));
            Assert.Null(IISMgr.GetExistingApplication("Default Web Site", "/Sales"));
            Assert.False(Directory.Exists(folder));
            Assert.Null(IISMgr.GetApplicationPools()["SalesPool"]);
        }

        [Fact]
        public void AnUpgradeCopiesTheBuiltWebServiceFromTheToolsFolder()
        {
            string folder = Path.Combine(_iis.Folder, "Upgraded");

            // Both steps copy from the tool's assembly folder, and && skips the data files if the
            // web files fail.
            Assert.True(WebDirectory.CopyWebFilesFromSourceDirectory(folder, WebDirectory.AssemblyPath, true)
                && WebDirectory.CopyWebDataFilesFromSourceDirectory(folder, WebDirectory.AssemblyPath));

            Assert.True(File.Exists(Path.Combine(folder, "esweb", "ESWeb.svc")));
            Assert.True(File.Exists(Path.Combine(folder, "esweb", "bin", "ESWebService.dll")));
            Assert.True(File.Exists(Path.Combine(folder, "ESWebData", "WebMethods", "Views.xml")));
        }

        [Fact]
        public void ServerTreeHoldsPoolsSitesAndNestedApplications()
        {
            string reports = Path.Combine(_iis.Folder, "reports");
            Directory.CreateDirectory(Path.Combine(reports, "ESWebData"));
            File.WriteAllText(Path.Combine(reports, "ESWebData", "es.config"), "{}");
            using (var manager = new ServerManager())
            {
                // The application is added directly, with an es.config under its ESWebData, and
                // the tree below reports it as an ES item.
                manager.Sites["Default Web Site"].Applications.Add("/Apps/Reports", reports).ApplicationPoolName = "DefaultAppPool";
                manager.CommitChanges();
            }

            var server = (ServerItem)IIS.GetFullTree().Single();

            Assert.Equal(ItemType.Server, server.ItemType);
            // Pools come first and sites second, which is why index 1 below is the sites folder.
            Assert.Equal(new[] { "ApplicationPools", "Sites" }, server.SitesFolderItems.Select(f => f.ItemType.ToString()));
            SiteItem site = server.SitesFolderItems[1].SiteItems.Single();
            Assert.Equal(Globals.WebSitesPath + "Default Web Site", site.IISFullPath);
            // "/Apps" is a folder of the paths that no application ends on.
            ApplicationItem apps = site.ApplicationItems.Single();
            Assert.Equal(ItemType.None, apps.ItemType);
            ApplicationItem application = apps.Children.Single();
            Assert.Equal(ItemType.ES, application.ItemType);
            Assert.Equal("/Apps/Reports", application.VirtualPath);
            Assert.Equal("Default Web Site/Apps/Reports", application.IISFullPath);
            Assert.Equal("DefaultAppPool", application.PoolName);
            // The flat list holds only the nested application: neither the /Apps folder node nor
            // the site's root application appears.
            Assert.Equal(new[] { "/Apps/Reports" }, IIS.GetApplicationsList().Select(a => a.VirtualPath));
        }
    }
}
