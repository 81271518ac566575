/*
 * Runs the navigation tree's reads and writes on the tree item table through LINQ queries: flat
 * fetches by level, one level ordered by following its sibling links, a whole-tree copy and a
 * delete. Both fetches map rows through ToResult, and the sorted one adds a system name and a
 * has-children flag. CopyNavigationTree deletes first with ExecuteCommand, which runs at once,
 * while its inserts wait for SubmitChanges, so only a transaction set on the context keeps the two
 * together.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using RCWebViewDBLibrary.Models;

namespace RCWebViewDBLibrary
{
    /// <summary>
    /// The RCWebView database, with its navigation tree procedures; they run in the context's transaction.
    /// </summary>
    public class RCWebViewDBDataContext : DataContext
    {
        public RCWebViewDBDataContext(string connection) : base(connection)
        {
        }

        /// <summary>
        /// Fetches the tree's items with no parent, or else the items with a parent.
        /// </summary>
        public IEnumerable<FetchNavigationTreeItemsResult> FetchNavigationTreeItems(int treeId, bool rootLevelOnly)
        {
            // The test (ParentId == null) == rootLevelOnly picks one of two groups: true gives the
            // parentless rows, and false gives every row with a parent, at any depth. AsEnumerable
            // ends the database query, so ToResult runs in memory on the fetched rows.
            return GetTable<StorageTreeItem>()
                .Where(item => item.TreeId == treeId && (item.ParentId == null) == rootLevelOnly)
                .AsEnumerable()
                .Select(ToResult<FetchNavigationTreeItemsResult>)
                .ToList();
        }

        /// <summary>
        /// Fetches the children of the parent (the root level when null) in sibling order, or only the given item of them.
        /// </summary>
        public IEnumerable<FetchSortedNavigationTreeItemsResult> FetchSortedNavigationTreeItems(int treeId, Guid? parentId, Guid? itemId, bool includeHasChildren)
        {
            Table<StorageTreeItem> treeItems = GetTable<StorageTreeItem>();
            Dictionary<Guid, StorageTreeItem> siblings = treeItems.Where(item => item.TreeId == treeId && item.ParentId == parentId).ToDictionary(item => item.Id);
            // This holds every ID that some item in the tree names as its parent, so HasChildren
            // is a membership test; when it is not asked for, the set is null and HasChildren
            // comes out null.
            HashSet<Guid?> parentIds = includeHasChildren ? treeItems.Where(item => item.TreeId == treeId && item.ParentId != null).Select(item => item.ParentId).ToHashSet() : null;
            Dictionary<int, string> systemNames = GetTable<NavigationSystem>().ToDictionary(system => system.Id, system => system.Name);
            List<FetchSortedNavigationTreeItemsResult> sortedItems = new List<FetchSortedNavigationTreeItemsResult>();

            // The walk starts at a sibling with no PreviousId. For Home (next Plant) and Plant
            // (previous Home, next none), it adds Home, then Plant, then stops when NextId is
            // empty.
            StorageTreeItem sibling = siblings.Values.FirstOrDefault(item => item.PreviousId == null);
            // Remove fails for an item already visited, so a loop in the links ends the walk;
            // siblings that the chain never reaches are left out.
            while (sibling != null && siblings.Remove(sibling.Id))
            {
                FetchSortedNavigationTreeItemsResult result = ToResult<FetchSortedNavigationTreeItemsResult>(sibling);
                // The name is null when the item has no SystemId or its ID is not in the systems
                // table.
                result.SystemName = sibling.SystemId.HasValue ? systemNames.GetValueOrDefault(sibling.SystemId.Value) : null;
                result.HasChildren = parentIds?.Contains(sibling.Id);
                sortedItems.Add(result);
                // A NextId that points outside this level gives null and ends the walk here.
                sibling = sibling.NextId.HasValue ? siblings.GetValueOrDefault(sibling.NextId.Value) : null;
            }

            // The itemId filter runs after the whole level is sorted, so a single item is found
            // only if it lies on the chain.
            return sortedItems.Where(item => itemId == null || item.TreeItemId == itemId).ToList();
        }

        /// <summary>
        /// Replaces the items of one tree with copies of another's under new IDs.
        /// </summary>
        /// <returns>0 when the copy is done.</returns>
        public int CopyNavigationTree(int fromId, int toId)
        {
            Table<StorageTreeItem> treeItems = GetTable<StorageTreeItem>();
            List<StorageTreeItem> originals = treeItems.Where(item => item.TreeId == fromId).ToList();
            // Every source item gets a fresh Guid; copyOf remaps the parent and sibling links
            // through this map, so a link to an item outside the source tree throws
            // KeyNotFoundException.
            Dictionary<Guid, Guid> copyIds = originals.ToDictionary(item => item.Id, item => Guid.NewGuid());
            Func<Guid?, Guid?> copyOf = id => id.HasValue ? copyIds[id.Value] : null;

            DeleteNavigationTreeItems(toId);
            treeItems.InsertAllOnSubmit(originals.Select(item => new StorageTreeItem
            {
                Id = copyIds[item.Id],
                TreeId = toId,
                ParentId = copyOf(item.ParentId),
                PreviousId = copyOf(item.PreviousId),
                NextId = copyOf(item.NextId),
                Name = item.Name,
                IconId = item.IconId,
                IconFileName = item.IconFileName,
                ItemMnemonic = item.ItemMnemonic,
                UrlPath = item.UrlPath,
                SystemId = item.SystemId,
                Type = item.Type
            }));
            // The copies reach the database only here, after the delete has already run.
            SubmitChanges(ConflictMode.FailOnFirstConflict);

            // This is 0 whenever it returns; a failure comes out as an exception instead.
            return 0;
        }

        /// <summary>
        /// Removes all of the tree's items.
        /// </summary>
        public int DeleteNavigationTreeItems(int treeId)
        {
            // The {0} is bound as a parameter, and the result is the number of rows deleted.
            return ExecuteCommand("DELETE FROM [dbo].[NavigationTree.TreeItem] WHERE TreeId = {0}", treeId);
        }

        /// <summary>
        /// The constraint lets one mapping fill both result types; the sorted type derives from the
        /// fetch result. ItemMnemonic becomes Mnemonic and Type becomes PointType.
        /// </summary>
        private static T ToResult<T>(StorageTreeItem item) where T : FetchNavigationTreeItemsResult, new()
        {
            return new T
            {
                TreeItemId = item.Id,
                ParentId = item.ParentId,
                NextId = item.NextId,
                PreviousId = item.PreviousId,
                DisplayName = item.Name,
                IconId = item.IconId,
                IconFileName = item.IconFileName,
                Mnemonic = item.ItemMnemonic,
                UrlPath = item.UrlPath,
                SystemId = item.SystemId,
                PointType = item.Type
            };
        }
    }
}
