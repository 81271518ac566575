/*
 * Checks that NavigationTreeUpdater.ReplacePersistedTreeItems swaps one tree's stored items for
 * the given ones without touching another tree, and that a failed replace leaves the old items in
 * place.
 */
using System;
using System.Linq;
using RCWebViewDBLibrary.Models;
using Reliable.BusinessDomains.NavigationTrees.TreeBuildingService;
using Xunit;

namespace NavigationTrees.Tests
{
    public class NavigationTreeUpdaterTests : DatabaseTest
    {
        [Fact]
        public void ReplacePersistedTreeItems_StoresExactlyTheGivenItems()
        {
            Insert(new NavigationTree { Id = 1 }, new NavigationTree { Id = 2 });
            Replace(1, Item("Old"));
            Replace(2, Item("Other tree"));
            TreeItem home = Item("Home");
            TreeItem plant = Item("Plant", after: home);

            Replace(1, home, plant, Item("Boiler", parent: plant));

            Assert.Equal(new[] { "Home", "Plant" }, Queries.GetRootLevelTreeItems(1).Select(item => item.DisplayName).OrderBy(name => name));
            Assert.Equal(3, StoredItems(1).Count);
            Assert.Equal("Other tree", Assert.Single(StoredItems(2)).Name);
        }

        [Fact]
        public void ReplacePersistedTreeItems_FailsAndKeepsTheOldItems_WhenTheReplaceFails()
        {
            Insert(new NavigationTree { Id = 1 });
            Replace(1, Item("Old"));
            TreeItem item = Item("New");

            // Passing the same item twice gives two rows with one ID, so the replace fails, and
            // Old must still be stored afterwards.
            Assert.ThrowsAny<Exception>(() => Replace(1, item, item));

            Assert.Equal("Old", Assert.Single(StoredItems(1)).Name);
        }
    }
}
