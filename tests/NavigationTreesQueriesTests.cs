/*
 * Checks the reads of NavigationTreesQueries against tree 1 and tree 2. Tree 1 has Home then Plant
 * at the root, Boiler then Pump under Plant, and Valve under Boiler, with Plant in system 3, named
 * Heating; tree 2 has no site and no items. The items are stored out of sibling order, so the
 * level reads must follow the links. The cache test works on both trees through UpdateCachedTree,
 * GetCachedTree and GetCachedTreeLastModified.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RCWebViewDBLibrary.Models;
using Reliable.BusinessDomains.NavigationTrees;
using Reliable.BusinessDomains.NavigationTrees.TreeBuildingService;
using Xunit;

namespace NavigationTrees.Tests
{
    public class NavigationTreesQueriesTests : DatabaseTest
    {
        private readonly TreeItem home = Item("Home");
        private readonly TreeItem plant;
        private readonly TreeItem boiler;
        private readonly TreeItem pump;

        public NavigationTreesQueriesTests()
        {
            plant = Item("Plant", after: home);
            boiler = Item("Boiler", parent: plant);
            pump = Item("Pump", parent: plant, after: boiler);
            plant.SystemId = 3;
            Insert(new NavigationTree { Id = 1, SiteId = 7 }, new NavigationTree { Id = 2 });
            Insert(new NavigationSystem { Id = 3, Name = "Heating" });
            // The order given differs from sibling order: Pump comes before Plant, and Valve
            // before Boiler.
            Replace(1, pump, plant, Item("Valve", parent: boiler), boiler, home);
        }

        [Fact]
        public void GetRootLevelTreeItems_GivesTheItemsWithNoParent()
        {
            TreeItem stored = Queries.GetRootLevelTreeItems(1).Single(item => item.DisplayName == "Plant");

            Assert.Equal(2, Queries.GetRootLevelTreeItems(1).Count);
            // Plant's AfterId is Home's ID, which shows that the Home-to-Plant link set by Item
            // survives storage in its crossed form.
            Assert.Equal((plant.TreeItemId, home.TreeItemId, (string)null, 3), (stored.TreeItemId, stored.AfterId, stored.ParentId, stored.SystemId));
        }

        [Fact]
        public void GetNonRootLevelTreeItems_KeysTheItemsByParentId()
        {
            var levels = Queries.GetNonRootLevelTreeItems(1);

            Assert.Equal(new[] { "Boiler", "Pump" }, levels[plant.TreeItemId].Select(item => item.DisplayName).OrderBy(name => name));
            Assert.Equal("Valve", Assert.Single(levels[boiler.TreeItemId]).DisplayName);
            // Only Plant and Boiler have children, so there are two keys; childless items get no
            // entry at all.
            Assert.Equal(2, levels.Count);
        }

        [Fact]
        public void GetTreeItemsAtLevel_FollowsTheSiblingLinksWhateverTheStoredOrder()
        {
            TreeItem[] root = Queries.GetTreeItemsAtLevel(1).ToArray();
            TreeItem[] children = Queries.GetTreeItemsAtLevel(1, plant.Id).ToArray();

            Assert.Equal(new[] { "Home", "Plant" }, root.Select(item => item.DisplayName));
            // At the root only Plant has children; under Plant, Boiler has Valve and Pump has
            // none.
            Assert.Equal(new[] { false, true }, root.Select(item => item.HasChildren));
            // Home has no SystemId, so its name is null; Plant's system 3 gives Heating.
            Assert.Equal(new[] { null, "Heating" }, root.Select(item => item.SystemName));
            Assert.Equal(new[] { "Boiler", "Pump" }, children.Select(item => item.DisplayName));
            Assert.Equal(new[] { true, false }, children.Select(item => item.HasChildren));
        }

        [Fact]
        public async Task GetTreeItemsCount_CountsTheParentsChildren_WithNullAsTheRootLevel()
        {
            // The string "null" asks for the root level, not a null reference; Pump has no
            // children, so it counts 0.
            Assert.Equal(2, await Queries.GetTreeItemsCount(1, "null", CancellationToken.None));
            Assert.Equal(2, await Queries.GetTreeItemsCount(1, plant.TreeItemId, CancellationToken.None));
            Assert.Equal(0, await Queries.GetTreeItemsCount(1, pump.TreeItemId, CancellationToken.None));
        }

        [Fact]
        public void GetNavigationTreeIds_GivesEveryTreesId()
        {
            Assert.Equal(new[] { 1, 2 }, Queries.GetNavigationTreeIds().OrderBy(id => id));
        }

        [Fact]
        public void GetTreesSiteId_GivesTheTreesSite_OrNull()
        {
            Assert.Equal(7, Queries.GetTreesSiteId(1));
            Assert.Null(Queries.GetTreesSiteId(2));
        }

        [Fact]
        public async Task CachedTree_ComesBackAsStored_NullWhenNothingIsCached_EmptyWhenCachedEmpty()
        {
            DateTime before = DateTime.Now;
            Assert.Null(await Queries.GetCachedTree(1));
            // With nothing cached, the last-modified time still falls between before and now.
            Assert.InRange(Queries.GetCachedTreeLastModified(1), before, DateTime.Now);

            Queries.UpdateCachedTree(1, new[] { new CachedItemData { DisplayName = "Home", IconId = 4, UrlPath = "/" }, new CachedItemData { DisplayName = "Plant", SystemId = 3 } });
            DateTime updated = Queries.GetCachedTreeLastModified(1);
            Queries.UpdateCachedTree(2, Array.Empty<CachedItemData>());
            // After the 20 ms pause, a time taken afresh would differ, so the equality at the end
            // shows tree 1 keeps the time stored by its own update, and tree 2's later update does
            // not change it.
            Thread.Sleep(20);

            CachedItemData[] cached = (await Queries.GetCachedTree(1)).ToArray();
            Assert.Equal(new[] { "Home", "Plant" }, cached.Select(item => item.DisplayName));
            Assert.Equal((4, "/", 3), (cached[0].IconId, cached[0].UrlPath, cached[1].SystemId));
            // A tree cached as an empty list reads back as empty, unlike tree 1 before caching,
            // which read as null.
            Assert.Empty(await Queries.GetCachedTree(2));
            Assert.InRange(updated, before, DateTime.Now);
            Assert.Equal(updated, Queries.GetCachedTreeLastModified(1));
        }
    }
}
