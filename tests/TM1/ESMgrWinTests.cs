/*
 * Runs ESManager's ESMgrWin against the shared TM1 server fixture to check login, the server's
 * object lists, cube views, dimension members and subsets. Each test gets a logged-in manager from
 * the fixture. Lists come back in the server's order, and members can be read either as a tree
 * with chosen attributes or as a flat sorted list.
 */
using System.Linq;
using ESManager;
using ESObjects;
using Xunit;

namespace Backend.Tests.TM1
{
    [Collection("TM1 server")]
    public class ESMgrWinTests
    {
        private readonly TM1ServerFixture _server;

        public ESMgrWinTests(TM1ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void LoginOverODataAndRefusedWithAWrongPassword()
        {
            ESMgrWin manager = _server.Login();
            Assert.True(manager.IsConnected());
            Assert.Equal("Planning", manager.Api.TM1ServerName());
            manager.Disconnect();
            Assert.False(manager.IsConnected());

            var refused = new ESMgrWin(_server.Config());
            // A wrong password makes Login return false and leaves the manager disconnected.
            Assert.False(refused.Login("127.0.0.1", "Planning", "admin", "wrong", "", ""));
            Assert.False(refused.IsConnected());
        }

        [Fact]
        public void ServerListsCubesDimensionsProcessesAndChores()
        {
            ESMgrWin manager = _server.Login();
            Assert.Equal(new[] { "Sales", "Headcount" }, manager.TM1Cubes(false).Items.Select(i => i.Name));
            Assert.Equal(new[] { "Version", "Region", "Month", "Measure" }, manager.Api.TM1ServerDimensions(false).Items.Select(i => i.Name));
            Assert.Equal(7, manager.Api.TM1ServerDimensions(false).Items.Single(i => i.Name == "Region").MemberCount);
            Assert.Equal(new[] { "Load Sales", "Clear Budget" }, manager.Api.TM1ServerProcesses(false).Items.Select(i => i.Name));
            Assert.Equal(new[] { "Nightly Load" }, manager.Api.TM1ServerChores(false).Items.Select(i => i.Name));
        }

        [Fact]
        public void CubeDimensionsAndViewsWithPrivateOnesFirst()
        {
            ESMgrWin manager = _server.Login();
            Assert.Equal(new[] { "Version", "Region", "Month", "Measure" }, manager.TM1CubeDimensions("Sales").Select(d => d.Name));
            Assert.Equal(new[] { "Units by Country" }, manager.TM1CubeViews("Sales").Items.Select(i => i.Name));
            // Calling the API with the private flag set adds the private view, listed before the
            // public one.
            Assert.Equal(new[] { "My Nordics", "Units by Country" }, manager.Api.TM1CubeViews("Sales", true, false, null).Items.Select(i => i.Name));
        }

        [Fact]
        public void DimensionSubsetsAndMembersWithParentsAndLevels()
        {
            ESMgrWin manager = _server.Login();
            Assert.Equal(new[] { "Nordics", "Countries" }, manager.TM1DimensionSubsets("Region").Items.Select(i => i.Name));

            // The last three names are attributes to read, and each member holds their values in
            // that order, as Norway's 0, North and Ola show.
            ESSubset tree = manager.TM1DimensionMembers("Region", false, "", "MemberLevel", "ParentID", "Manager");
            ESMember world = Assert.Single(tree.Members);
            Assert.Equal(new[] { "North", "South" }, world.Children.Select(c => c.ID));
            // Norway sits two levels below World, under North.
            ESMember norway = world.Children[0].Children[0];
            Assert.Equal("Norway", norway.ID);
            Assert.Equal("North", norway.ParentId);
            Assert.Equal(new object[] { 0, "North", "Ola" }, norway.Attributes.Select(a => a.Value));
            // North is one level above the leaves, so its MemberLevel is 1.
            Assert.Equal(1, world.Children[0].Attributes[0].Value);

            // With the flat flag and desc, all seven members come back in one list, sorted by name
            // in descending order.
            ESSubset flat = manager.TM1DimensionMembers("Region", true, "desc", "", "", "", "", "");
            Assert.Equal(new[] { "World", "Sweden", "Spain", "South", "Norway", "North", "Italy" }, flat.Members.Select(m => m.ID));
        }

        [Fact]
        public void SubsetByDefinitionWithAliasAndLineage()
        {
            ESMgrWin manager = _server.Login();
            // The Caption alias supplies each member's Name, and the hierarchy options give each
            // member a lineage that ends with the member itself.
            var row = new ESRowDefn { Name = "Region", Subset = "Nordics", Alias = "Caption", IncludeHierarchy = true, IncludeMemberInHierarchy = true };
            ESSubset subset = manager.TM1SubsetByDefn(row);
            Assert.Equal(new[] { "Norge", "Sverige" }, subset.Members.Select(m => m.Name));
            // Sweden's lineage runs from the root World through North to Sweden itself.
            Assert.Equal(new[] { "World", "North", "Sweden" }, subset.Members[1].Hierarchy.Select(m => m.ID));
        }
    }
}
