using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Reliable.BusinessDomains.NavigationTrees.TreeBuildingService;

namespace Reliable.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Reads and writes the cached form of a navigation tree.
    /// </summary>
    public interface ICachedNavigationTreeAccessor
    {
        Task<IEnumerable<CachedItemData>> GetCachedTree(int treeId);

        DateTime GetCachedTreeLastModified(int treeId);

        void UpdateCachedTree(int treeId, IEnumerable<CachedItemData> treeData);
    }

    /// <summary>
    /// Provides the persisted items of a navigation tree.
    /// </summary>
    public interface INavigationTreeItemsProvider
    {
        List<TreeItem> GetRootLevelTreeItems(int treeId);

        Dictionary<string, List<TreeItem>> GetNonRootLevelTreeItems(int treeId);
    }

    /// <summary>
    /// Provides the IDs of the navigation trees and their sites.
    /// </summary>
    public interface INavigationTreeIdsProvider
    {
        ISet<int> GetNavigationTreeIds();

        int? GetTreesSiteId(int treeId);
    }

    /// <summary>
    /// Provides a client's tree one level at a time.
    /// </summary>
    public interface IClientTreeBuildingItemsSource
    {
        IEnumerable<TreeItem> GetTreeItemsAtLevel(int navigationTreeId, Guid? parentId = null);

        Task<int> GetTreeItemsCount(int treeId, string parentId, CancellationToken token);

        void ResetSource(int navigationTreeId);
    }

    public interface INavigationTreeCopier
    {
        Task<TaskStatus> CopyTree(int treeId, int toTreeId);
    }

    public interface IResetClientSiteTree
    {
        Task Reset(int siteId);
    }

    public interface INavigationTreeItemDatabaseWriter
    {
        Task<string> AddItem(UpdatedTreeItem addedItem);

        Task DeleteItem(int treeId, string deletedItemId);

        Task UpdateItem(string itemId, UpdatedTreeItem updatedItem);
    }

    public interface IExceptionLogger
    {
        void Log(Exception exception);
    }
}
