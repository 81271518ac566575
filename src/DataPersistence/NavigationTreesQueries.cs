using Reliable.BusinessDomains.NavigationTrees;
using Reliable.BusinessDomains.NavigationTrees.TreeBuildingService;
using Reliable.CrossCuttingServices.Json;
using RCWebViewDBLibrary.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TreeBuildingService = Reliable.BusinessDomains.NavigationTrees.TreeBuildingService;

namespace Reliable.DataPersistence.NavigationTrees
{
    /// <summary>
    /// Provides our basic queries which fetch item models from the database.
    /// </summary>
    public class NavigationTreesQueries : ICachedNavigationTreeAccessor, INavigationTreeItemsProvider, INavigationTreeIdsProvider, IClientTreeBuildingItemsSource
    {
        /// <summary>
        /// This holds a provider, not a context. Each method below asks it for a fresh context and
        /// disposes that context before returning.
        /// </summary>
        private readonly INavigationTreesDatabaseContextProvider dataContext;
        private readonly IJsonConverter jsonConverter;
        private readonly IJsonDeserializer jsonDeserializer;

        /// <summary>
        /// Constructs an instance of the <see cref="NavigationTreesQueries" /> class.
        /// </summary>
        /// <param name="dataContext">The database context from which we will draw our queries.</param>
        /// <param name="jsonDeserializer">The service used to deserialize JSON strings.</param>
        /// <param name="jsonConverter">The service used to convert objects to JSON strings.</param>
        public NavigationTreesQueries(INavigationTreesDatabaseContextProvider dataContext, IJsonDeserializer jsonDeserializer, IJsonConverter jsonConverter)
        {
            this.dataContext = dataContext;
            this.jsonDeserializer = jsonDeserializer;
            this.jsonConverter = jsonConverter;
        }

        /// <summary>
        /// Retrieves the complete cached tree as a flat collection of <see cref="CachedItemData" />.
        /// </summary>
        /// <param name="treeId">The ID of the tree to retrieve.</param>
        /// <returns>An asynchronous task that returns the cache for the requested tree.</returns>
        public Task<IEnumerable<CachedItemData>> GetCachedTree(int treeId)
        {
            return Task.Run(() =>
            {
                // The context is created inside Task.Run so that it is opened, used and disposed
                // on the same worker thread.
                using (INavigationTreesDatabaseContext dataContext = this.dataContext.GetContextForNewThread())
                {
                    string serializedCachedTree = dataContext.Trees.SingleOrDefault(t => t.Id == treeId)?.Data;

                    // A missing tree or a null Data column returns null, meaning nothing is
                    // cached. An empty string returns an empty array, meaning a cached tree with
                    // no items.
                    if (string.IsNullOrEmpty(serializedCachedTree))
                        return serializedCachedTree is null ? null : Array.Empty<CachedItemData>();

                    return this.jsonDeserializer.DeserializeObject<IEnumerable<CachedItemData>>(serializedCachedTree);
                }
            });
        }

        /// <summary>
        /// Gets a set of all the tree IDs.
        /// </summary>
        /// <returns>A hash set of IDs.</returns>
        public ISet<int> GetNavigationTreeIds()
        {
            using (INavigationTreesDatabaseContext dataContext = this.dataContext.GetContextForNewThread())
            {
                return dataContext.Trees.Select(t => t.Id).ToHashSet();
            }
        }

        /// <summary>
        /// Gets all the tree items for the requested tree which have a non-null parent.
        /// </summary>
        /// <param name="treeId">The ID for the tree we are looking for.</param>
        /// <returns>A list of tree items.</returns>
        public Dictionary<string, List<TreeBuildingService.TreeItem>> GetNonRootLevelTreeItems(int treeId)
        {
            using (INavigationTreesDatabaseContext context = this.dataContext.GetContextForNewThread())
            {
                // ToList reads every row while the context is still open. GroupBy then runs in
                // memory on the string ParentId, so each key appears only once and the Add below
                // cannot hit a duplicate.
                IEnumerable<IGrouping<string, TreeBuildingService.TreeItem>> treeItemsGroupedByParentId = context.FetchTreeItems(treeId, false).Select(treeItem => new TreeBuildingService.TreeItem(treeItem)).ToList().GroupBy(x => x.ParentId);
                Dictionary<string, List<TreeBuildingService.TreeItem>> nonRootLevelTreeItems = new Dictionary<string, List<TreeBuildingService.TreeItem>>();

                foreach (IGrouping<string, TreeBuildingService.TreeItem> grouping in treeItemsGroupedByParentId)
                {
                    nonRootLevelTreeItems.Add(grouping.Key, grouping.ToList());
                }

                return nonRootLevelTreeItems;
            }
        }

        /// <summary>
        /// Gets all the root level tree item for the request tree.
        /// </summary>
        /// <param name="treeId">The ID of the tree to search.</param>
        /// <returns>A list of tree items.</returns>
        public List<TreeBuildingService.TreeItem> GetRootLevelTreeItems(int treeId)
        {
            // The first ToList pulls the rows out before the context is disposed. TreeItem objects
            // are then built from the in-memory rows.
            using (INavigationTreesDatabaseContext dataContext = this.dataContext.GetContextForNewThread())
                // We already exclude items with a non-null parent in the data context query.
                return dataContext
                    .FetchTreeItems(treeId)
                    .ToList()
                    .Select(item => new TreeBuildingService.TreeItem(item))
                    .ToList();
        }

        /// <summary>
        /// Gets a listing of the tree items with the given parent in the provided navigation tree.
        /// </summary>
        /// <param name="navigationTreeId">ID of the navigation tree from which to derive the tree item renderings.</param>
        /// <param name="parentId">The parent ID of the items we wish to see.</param>
        /// <returns>A listing of the requested tree item renderings.</returns>
        public IEnumerable<TreeBuildingService.TreeItem> GetTreeItemsAtLevel(int navigationTreeId, Guid? parentId = null)
        {
            return GetTreeItemRenderings(navigationTreeId, parentId);
        }

        /// <summary>
        /// Fetches the <see cref="int" /> representing the total number of tree items with a certain parent ID in a certain tree.
        /// </summary>
        /// <param name="treeId">The ID of the tree to use in the query.</param>
        /// <param name="parentId">The parent ID of the items we wish to query.</param>
        /// <param name="token">A cancellation token to stop execution.</param>
        /// <returns>An <see cref="int" /> representing the total item count asynchronously, or 0 if no items are found.</returns>
        public async Task<int> GetTreeItemsCount(int treeId, string parentId, CancellationToken token)
        {
            // The literal text "null" from callers means the root level, just as a null or empty
            // parentId does in QueryItemMappings.
            parentId = parentId == "null" ? null : parentId;

            // The token only cancels the task if it has not started yet. A count that is already
            // running is not interrupted.
            return await Task.Run(() =>
            {
                using (INavigationTreesDatabaseContext context = this.dataContext.GetContextForNewThread())
                {
                    return QueryItems(context, treeId, parentId).Select(item => item.Id).Count();
                }
            }, token);
        }

        /// <summary>
        /// Fetches the last time a given tree was modified.
        /// </summary>
        /// <param name="treeId">The ID of the tree to query.</param>
        /// <returns>A <see cref="DateTime" /> representing the last time the tree was modified.</returns>
        public DateTime GetCachedTreeLastModified(int treeId)
        {
            using (INavigationTreesDatabaseContext context = this.dataContext.GetContextForNewThread())
            {
                // A missing tree and a tree whose LastModified is null both produce null here.
                DateTime? lastModifiedTreeTime = context.Trees.Where(tree => tree.Id == treeId).Select(tree => tree.LastModified).FirstOrDefault();
                // With no stored time, the current local time is returned, so such a tree reads as
                // just modified.
                return lastModifiedTreeTime ?? DateTime.Now;
            }
        }

        /// <summary>
        /// Fetches the ID of the site if that site exists for a given tree.
        /// </summary>
        /// <param name="treeId">The ID of the tree.</param>
        /// <returns>An <see cref="int" /> representing the site ID, or null if there is no associated site.</returns>
        public int? GetTreesSiteId(int treeId)
        {
            using (INavigationTreesDatabaseContext context = this.dataContext.GetContextForNewThread())
            {
                // Single throws when no tree has this ID. The method returns null only when the
                // tree exists but has no SiteId.
                return context.Trees.Where(tree => tree.Id == treeId).Select(tree => tree.SiteId).Single();
            }
        }

        /// <summary>
        /// Does nothing for this source.
        /// </summary>
        /// <param name="navigationTreeId">The ID of the tree we want.</param>
        public void ResetSource(int navigationTreeId)
        {
        }

        /// <summary>
        /// Updates the cached treeData with an up to date <see cref="IEnumerable{T}"/> cached data.
        /// </summary>
        /// <param name="treeId">The ID of the tree we wish to update.</param>
        /// <param name="treeData">The cache data with which to update the cached data for the given tree.</param>
        public void UpdateCachedTree(int treeId, IEnumerable<CachedItemData> treeData)
        {
            using (INavigationTreesDatabaseContext context = dataContext.GetContextForNewThread())
            {
                // Single throws if the tree does not exist, so this method never creates a tree
                // row.
                NavigationTree treeToUpdate = context.Trees.Where(tree => tree.Id == treeId).Single();
                treeToUpdate.Data = jsonConverter.CompactConvertNoFormatting(treeData);
                // LastModified is written together with Data so that GetCachedTreeLastModified
                // changes whenever the cache is rewritten. The value is local time, the same clock
                // as the fallback above.
                treeToUpdate.LastModified = DateTime.Now;
                context.SaveChanges();
            }
        }

        private IQueryable<StorageTreeItem> GetItemsInRange(INavigationTreesDatabaseContext context, int navigationTreeId, string parentId, int startIndex, int numberOfItems)
        {
            IQueryable<StorageTreeItem> unorderedListing = this.QueryItems(context, navigationTreeId, parentId);
            return unorderedListing.Skip(startIndex).Take(numberOfItems);
        }

        private List<TreeBuildingService.TreeItem> GetTreeItemRenderings(int navigationTreeId, Guid? parentId = null)
        {
            List<TreeBuildingService.TreeItem> treeItems = new List<TreeBuildingService.TreeItem>();
            using (INavigationTreesDatabaseContext dataContext = this.dataContext.GetContextForNewThread())
                foreach (FetchSortedNavigationTreeItemsResult item in dataContext.FetchOrderedTreeItems(navigationTreeId, parentId))
                {
                    TreeBuildingService.TreeItem treeItem = new TreeBuildingService.TreeItem
                    {
                        TreeItemId = item.TreeItemId.ToString(),
                        IconId = item.IconId,
                        DisplayName = item.DisplayName,
                        ParentId = item.ParentId?.ToString(),
                        BeforeId = item.NextId?.ToString(),
                        AfterId = item.PreviousId?.ToString(),
                        PointMnemonic = item.Mnemonic,
                        IconFileName = item.IconFileName,
                        UrlPath = item.UrlPath,
                        SystemId = item.SystemId,
                        SystemName = item.SystemName,
                        PointType = item.PointType,
                        HasChildren = item.HasChildren ?? false
                    };

                    treeItems.Add(treeItem);
                }

            return treeItems;
        }

        /// <summary>
        /// Returns the IDs, as strings, of the items on the requested page that have at least one
        /// child. For example, a page item with three children adds its ID once.
        /// </summary>
        private HashSet<string> GetTreeItemsWithHasChildren(int navigationTreeId, string parentId, int startIndex, int numberOfItems)
        {
            using (INavigationTreesDatabaseContext context = dataContext.GetContextForNewThread())
            {
                // startIndex is the number of rows to skip and numberOfItems the page size. The
                // page is taken at the requested level.
                IQueryable<Guid> paginatedTreeItemIDs = QueryItemMappings(context, navigationTreeId, parentId).Skip(startIndex).Take(numberOfItems).Select(item => item.Id);
                IQueryable<StorageTreeItem> filteredTreeItems;

                if (!string.IsNullOrEmpty(parentId))
                {
                    Guid? parentGuid = string.IsNullOrEmpty(parentId) ? null : Guid.Parse(parentId);
                    // Rows whose parent is the requested parent are the page items themselves, not
                    // their children, so they are left out before the join.
                    filteredTreeItems = context.TreeItems.Where(mapping => mapping.TreeId == navigationTreeId && mapping.ParentId != null && mapping.ParentId != parentGuid);
                }
                else
                {
                    filteredTreeItems = context.TreeItems.Where(mapping => mapping.TreeId == navigationTreeId && mapping.ParentId != null);
                }

                // The join keeps only child rows whose ParentId matches a page item ID. The
                // HashSet collapses the one string each child produces into one entry per parent.
                return filteredTreeItems.Join(paginatedTreeItemIDs, children => children.ParentId, parent => parent, (children, parent) => parent.ToString()).ToHashSet();
            }
        }

        private IQueryable<StorageTreeItem> QueryItemMappings(INavigationTreesDatabaseContext context, int navigationTreeId, string parentId)
        {
            if (!string.IsNullOrEmpty(parentId))
            {
                // Guid.Parse throws FormatException for any non-empty text that is not a GUID.
                // Only GetTreeItemsCount maps "null" away before reaching this point.
                Guid? parentGuid = string.IsNullOrEmpty(parentId) ? null : Guid.Parse(parentId);
                return context.TreeItems.Where(mapEntry => mapEntry.TreeId == navigationTreeId && mapEntry.ParentId == parentGuid);
            }
            else
            {
                // A null or empty parentId selects the root-level items, that is, rows with no
                // parent.
                return context.TreeItems.Where(mapEntry => mapEntry.TreeId == navigationTreeId && mapEntry.ParentId == null);
            }
        }

        private IQueryable<StorageTreeItem> QueryItems(INavigationTreesDatabaseContext context, int navigationTreeId, string parentId)
        {
            return QueryItemMappings(context, navigationTreeId, parentId);
        }
    }
}
