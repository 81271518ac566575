/*
 * Checks NavigationTreeItemDatabaseWriter on a stored tree 1 of five items: Plant and Home at the
 * root, Boiler and then Pump under Plant, and Valve under Boiler. Each test acts through the
 * writer, then reads the rows back directly and counts them to show nothing else changed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RCWebViewDBLibrary.Models;
using Reliable.BusinessDomains.NavigationTrees;
using Reliable.BusinessDomains.NavigationTrees.TreeBuildingService;
using Reliable.DataPersistence.NavigationTrees;
using Xunit;

namespace NavigationTrees.Tests
{
    public class NavigationTreeItemDatabaseWriterTests : DatabaseTest
    {
        private readonly NavigationTreeItemDatabaseWriter writer;
        private readonly TreeItem plant = Item("Plant");
        private readonly TreeItem boiler;

        public NavigationTreeItemDatabaseWriterTests()
        {
            writer = new NavigationTreeItemDatabaseWriter(Contexts);
            boiler = Item("Boiler", parent: plant);
            Insert(new NavigationTree { Id = 1 });
            Replace(1, plant, boiler, Item("Valve", parent: boiler), Item("Pump", parent: plant, after: boiler), Item("Home"));
        }

        [Fact]
        public async Task AddItem_StoresTheItemUnderItsParent_AndGivesItsId()
        {
            CachedItemData data = new CachedItemData { DisplayName = "Fan", IconId = 2, UrlPath = "/fan", PointMnemonic = "F1", PointType = "Motor" };

            // No ItemId is given, so the string returned is the new item's ID, and the test looks
            // up the stored row by it.
            string id = await writer.AddItem(new UpdatedTreeItem { TreeId = 1, ParentId = plant.TreeItemId, ItemData = data });

            StorageTreeItem added = StoredItems(1).Single(item => item.Id == Guid.Parse(id));
            Assert.Equal((plant.Id, "Fan", 2, "/fan", "F1", "Motor"), (added.ParentId, added.Name, added.IconId, added.UrlPath, added.ItemMnemonic, added.Type));
        }

        [Fact]
        public async Task AddItem_ThrowsItemUpdateException_WhenTheParentIdIsNoGuid()
        {
            // "plant" is not a Guid; the count of 5 afterwards shows the failed add stored
            // nothing.
            await Assert.ThrowsAsync<ItemUpdateException>(() => writer.AddItem(new UpdatedTreeItem { TreeId = 1, ParentId = "plant", ItemData = new CachedItemData() }));

            Assert.Equal(5, StoredItems(1).Count);
        }

        [Fact]
        public async Task UpdateItem_ChangesTheStoredItem_AndNothingForAnUnknownId()
        {
            CachedItemData data = new CachedItemData { DisplayName = "Burner", SystemId = 9, PointType = "Heater" };

            await writer.UpdateItem(boiler.TreeItemId, new UpdatedTreeItem { TreeId = 1, ItemId = boiler.Id, ItemData = data });
            // The second call names an ID that is not stored; the count of 5 and the single Burner
            // show that it neither added a row nor changed one.
            await writer.UpdateItem(null, new UpdatedTreeItem { TreeId = 1, ItemId = Guid.NewGuid(), ParentId = plant.TreeItemId, ItemData = data });

            StorageTreeItem updated = StoredItems(1).Single(item => item.Id == boiler.Id);
            // The first update gives no ParentId, and Boiler comes back with none, so an update
            // replaces the parent as well as the data.
            Assert.Equal(((Guid?)null, "Burner", 9, "Heater"), (updated.ParentId, updated.Name, updated.SystemId, updated.Type));
            Assert.Single(StoredItems(1), item => item.Name == "Burner");
            Assert.Equal(5, StoredItems(1).Count);
        }

        [Fact]
        public async Task DeleteItem_RemovesTheWholeBranch_AndNothingElse()
        {
            await writer.DeleteItem(1, plant.TreeItemId);

            // Deleting Plant also removes Boiler, Pump and Valve, which is two levels down, and
            // leaves only Home.
            Assert.Equal("Home", Assert.Single(StoredItems(1)).Name);
        }
    }
}
