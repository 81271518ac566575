/*
 * A data context lays out the schema and inserts an empty NavigationTree. A provider on the same
 * connection string then gives contexts to an updater, which replaces the tree's items, and to a
 * query, which reads them back. Both later steps use tree.Id, so the insert is submitted first.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Threading;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Reliable.BusinessDomains.NavigationTrees.TreeBuildingService;
using Reliable.CrossCuttingServices.Json;
using Reliable.DataPersistence.NavigationTrees;

// Lays out a new database in the file named by the first argument, stores a small tree in it, and prints its root level.
string connectionString = "Data Source=" + args[0];
NavigationTree tree = new NavigationTree();

using (RCWebViewDBDataContext database = new RCWebViewDBDataContext(connectionString))
{
    database.CreateDatabase();
    database.GetTable<NavigationTree>().InsertOnSubmit(tree);
    database.SubmitChanges(ConflictMode.FailOnFirstConflict);
}

NavigationTreesDatabaseContextProvider contexts = new NavigationTreesDatabaseContextProvider(new DatabaseAccessorProvider(connectionString));
// Home and Plant point at each other through BeforeId and AfterId, and Boiler names Plant as its
// parent.
string home = Guid.NewGuid().ToString(), plant = Guid.NewGuid().ToString();
List<TreeItem> items = new List<TreeItem>
{
    new TreeItem { TreeItemId = home, BeforeId = plant, DisplayName = "Home", UrlPath = "/" },
    new TreeItem { TreeItemId = plant, AfterId = home, DisplayName = "Plant", UrlPath = "/plant" },
    new TreeItem { TreeItemId = Guid.NewGuid().ToString(), ParentId = plant, DisplayName = "Boiler", UrlPath = "/plant/boiler" }
};

await new NavigationTreeUpdater(contexts).ReplacePersistedTreeItems(tree.Id, items, CancellationToken.None);

JsonService json = new JsonService();
Console.WriteLine($"Root level of tree {tree.Id}:");
// No parent ID is passed, which selects the root level; the one JsonService fills both JSON
// parameters.
foreach (TreeItem item in new NavigationTreesQueries(contexts, json, json).GetTreeItemsAtLevel(tree.Id))
    Console.WriteLine($"  {item.DisplayName} {item.UrlPath}{(item.HasChildren ? " (has children)" : string.Empty)}");
