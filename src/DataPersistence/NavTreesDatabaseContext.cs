/*
 * Declares the data-access contract for navigation trees: queryable trees, tree items and icons,
 * calls to add, delete, bulk-insert and copy items, fetches of tree items, and explicit
 * transaction commit and rollback. A separate provider hands out context instances. The context is
 * disposable, so each caller disposes the context it obtains.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using Reliable.BusinessDomains.NavigationTrees.TreeBuildingService;
using RCWebViewDBLibrary.Models;

namespace Reliable.DataPersistence.NavigationTrees
{
    public interface INavigationTreesDatabaseContext : IDisposable
    {
        DbTransaction Transaction { get; set; }

        DbConnection Connection { get; }

        IQueryable<UploadedFile> TreeIcons { get; }

        IQueryable<StorageTreeItem> TreeItems { get; }

        IQueryable<NavigationTree> Trees { get; }

        void BulkInsert(List<TreeItem> branchItems);

        void AddNavTreeItem(StorageTreeItem objectToAdd);

        void AddNavTreeItem(IEnumerable<StorageTreeItem> objectToAdd);

        int CopyNavigationTree(int fromId, int toId);

        void DeleteNavTreeItem(StorageTreeItem objectToDelete);

        /// <summary>
        /// rootLevelOnly defaults to true, so a call that passes only the tree ID runs in root-only
        /// mode.
        /// </summary>
        IEnumerable<FetchNavigationTreeItemsResult> FetchTreeItems(int treeId, bool rootLevelOnly = true);

        /// <summary>
        /// parentId defaults to null, so a call that passes only the tree ID sends a null parent.
        /// </summary>
        IList<FetchSortedNavigationTreeItemsResult> FetchOrderedTreeItems(int treeId, Guid? parentId = null);

        void DeleteTree(int treeId);

        void SaveChanges();

        void ToggleTableConstraints(bool on);

        void RollbackTransaction();

        void CommitTransaction();
    }

    public interface INavigationTreesDatabaseContextProvider
    {
        INavigationTreesDatabaseContext GetContextForNewThread();
    }
}
