/*
 * Checks the tree copy and the site reset of NavigationTreesCommands against three trees: 1 and 2
 * on site 7, and 3 on site 8. The class is its own IExceptionLogger and gathers what is logged in
 * a list, so a test can tell a failure that was logged from one only answered with a status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Reliable.BusinessDomains.NavigationTrees;
using Reliable.BusinessDomains.NavigationTrees.TreeBuildingService;
using Reliable.DataPersistence.NavigationTrees;
using Xunit;
using TaskStatus = Reliable.BusinessDomains.NavigationTrees.TaskStatus;

namespace NavigationTrees.Tests
{
    public class NavigationTreesCommandsTests : DatabaseTest, IExceptionLogger
    {
        private readonly List<Exception> logged = new List<Exception>();
        private readonly NavigationTreesCommands commands;

        public NavigationTreesCommandsTests()
        {
            commands = new NavigationTreesCommands(Contexts, this);
            Insert(new NavigationTree { Id = 1, SiteId = 7 }, new NavigationTree { Id = 2, SiteId = 7 }, new NavigationTree { Id = 3, SiteId = 8 });
        }

        void IExceptionLogger.Log(Exception exception)
        {
            logged.Add(exception);
        }

        [Fact]
        public async Task CopyTree_ReplacesTheTargetsItemsWithCopies_UnderNewIdsWithTheirLinks()
        {
            TreeItem home = Item("Home");
            TreeItem plant = Item("Plant", after: home);
            Replace(1, home, plant, Item("Boiler", parent: plant));
            Replace(2, Item("Old"));

            Assert.Equal(TaskStatus.JobComplete, await commands.CopyTree(1, 2));

            Dictionary<string, StorageTreeItem> copies = StoredItems(2).ToDictionary(item => item.Name);
            Assert.Equal(new[] { "Boiler", "Home", "Plant" }, copies.Keys.OrderBy(name => name));
            // No copy shares an ID with the source, so the copy has new IDs rather than reused
            // ones.
            Assert.Empty(copies.Values.Select(item => item.Id).Intersect(StoredItems(1).Select(item => item.Id)));
            // The sibling and parent links point at the copies, not at tree 1's items, which shows
            // that every link was remapped.
            Assert.Equal(copies["Plant"].Id, copies["Home"].NextId);
            Assert.Equal(copies["Home"].Id, copies["Plant"].PreviousId);
            Assert.Equal(copies["Plant"].Id, copies["Boiler"].ParentId);
            // The source tree still holds its three rows after the copy.
            Assert.Equal(3, StoredItems(1).Count);
        }

        [Fact]
        public async Task CopyTree_AnswersNotFound_WhenEitherTreeIsMissing_AndFailed_WhenTheDatabaseCantBeReached()
        {
            // A missing tree on either side answers CopyTreeNotFound, and nothing is logged for
            // it.
            Assert.Equal(TaskStatus.CopyTreeNotFound, await commands.CopyTree(4, 1));
            Assert.Equal(TaskStatus.CopyTreeNotFound, await commands.CopyTree(1, 4));
            Assert.Empty(logged);

            // The folder does not exist, so the database cannot be opened; the command answers
            // CopyTreeFailed and logs exactly one exception.
            NavigationTreesDatabaseContextProvider unreachable = new NavigationTreesDatabaseContextProvider(new DatabaseAccessorProvider("Data Source=/no/such/folder/trees.db"));
            Assert.Equal(TaskStatus.CopyTreeFailed, await new NavigationTreesCommands(unreachable, this).CopyTree(1, 2));
            Assert.Single(logged);
        }

        [Fact]
        public async Task Reset_ClearsTheCacheOfEveryTreeOfTheSite_AndNoOther()
        {
            // All three trees are cached first, so the checks below show which caches the reset
            // cleared.
            foreach (int treeId in new[] { 1, 2, 3 })
                Queries.UpdateCachedTree(treeId, new[] { new CachedItemData { DisplayName = "Home" } });

            await commands.Reset(7);

            // After the reset, trees 1 and 2 read as null, the same as never cached, while tree 3
            // on site 8 keeps its one item.
            Assert.Null(await Queries.GetCachedTree(1));
            Assert.Null(await Queries.GetCachedTree(2));
            Assert.Single(await Queries.GetCachedTree(3));
        }
    }
}
