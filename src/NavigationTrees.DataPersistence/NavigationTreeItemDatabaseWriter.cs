/*
 * Writes single navigation-tree items to storage, and each public method does its work on a
 * thread-pool task with its own context from the provider, disposed when the task ends. AddItem
 * builds a new stored row from the item data and returns its new id. UpdateItem overwrites the
 * fields of an existing row, and DeleteItem removes a row together with all of its descendants.
 * Lookups go through QueryTreeItem, which matches on both tree id and item id, and any failure
 * inside a task surfaces as an ItemUpdateException wrapping the original exception.
 */
using System;
using System.Threading.Tasks;
using Reliable.BusinessDomains.NavigationTrees;
using RCWebViewDBLibrary.Models;
using System.Linq;

namespace Reliable.DataPersistence.NavigationTrees
{
    public class NavigationTreeItemDatabaseWriter : INavigationTreeItemDatabaseWriter
    {
        /// <summary>
        /// Used only to create one new context per operation, so no context is shared between
        /// calls.
        /// </summary>
        private readonly INavigationTreesDatabaseContextProvider contextProvider;

        public NavigationTreeItemDatabaseWriter(INavigationTreesDatabaseContextProvider contextProvider)
        {
            this.contextProvider = contextProvider;
        }

        public Task<string> AddItem(UpdatedTreeItem addedItem)
        {
            return Task.Run(
                delegate
                {
                    using (var context = contextProvider.GetContextForNewThread())
                    {
                        try
                        {
                            // A null display name is stored as an empty string. A null or empty
                            // ParentId makes the item a root, and a non-empty ParentId that is not
                            // a valid Guid makes Guid.Parse throw, which the catch below wraps.
                            var itemToAdd = new StorageTreeItem
                            {
                                Name = addedItem.ItemData.DisplayName ?? string.Empty,
                                IconId = addedItem.ItemData.IconId,
                                IconFileName = addedItem.ItemData.IconFileName,
                                SystemId = addedItem.ItemData.SystemId,
                                UrlPath = addedItem.ItemData.UrlPath,
                                ItemMnemonic = addedItem.ItemData.PointMnemonic,
                                TreeId = addedItem.TreeId,
                                Id = SequentialGuid.SequentialGuidGeneratorBase<SequentialGuid.SequentialSqlGuidGenerator>.Instance.NewGuid(),
                                ParentId = string.IsNullOrEmpty(addedItem.ParentId) ? null : Guid.Parse(addedItem.ParentId),
                                Type = addedItem.ItemData.PointType
                            };

                            // Queues the insert, and the row is written only by SaveChanges below.
                            // The id is generated here before saving, so it can be returned
                            // without reading the row back.
                            context.AddNavTreeItem(itemToAdd);
                            context.SaveChanges();

                            return itemToAdd.Id.ToString();
                        }
                        catch (Exception e)
                        {
                            throw new ItemUpdateException("Failed to add item", e);
                        }
                    }
                });
        }

        public Task DeleteItem(int treeId, string deletedItemId)
        {
            return Task.Run(
                delegate
                {
                    using (var context = contextProvider.GetContextForNewThread())
                    {
                        try
                        {
                            // An empty id yields null, so the delete then does nothing and does
                            // not fail.
                            var itemToDelete = QueryTreeItem(context, treeId, deletedItemId);

                            // A missing item is not an error, and the task completes without any
                            // change.
                            if (null != itemToDelete)
                                DeleteTreeItem(context, itemToDelete);
                        }
                        catch (Exception e)
                        {
                            throw new ItemUpdateException("Failed to delete item: " + deletedItemId, e);
                        }
                    }
                });
        }

        public Task UpdateItem(string itemId, UpdatedTreeItem updatedItem)
        {
            return Task.Run(
                delegate
                {
                    using (var context = contextProvider.GetContextForNewThread())
                    {
                        try
                        {
                            // The row is found by the tree id and item id carried in updatedItem,
                            // and its TreeId itself is not changed.
                            var itemToUpdate = QueryTreeItem(context, updatedItem.TreeId, updatedItem.ItemId?.ToString());

                            if (null != itemToUpdate)
                            {
                                itemToUpdate.Name = updatedItem.ItemData.DisplayName ?? string.Empty;
                                itemToUpdate.IconId = updatedItem.ItemData.IconId;
                                itemToUpdate.IconFileName = updatedItem.ItemData.IconFileName;
                                itemToUpdate.SystemId = updatedItem.ItemData.SystemId;
                                itemToUpdate.UrlPath = updatedItem.ItemData.UrlPath;
                                itemToUpdate.ItemMnemonic = updatedItem.ItemData.PointMnemonic;

                                itemToUpdate.ParentId = string.IsNullOrEmpty(updatedItem.ParentId) ? null : Guid.Parse(updatedItem.ParentId);
                                itemToUpdate.Type = updatedItem.ItemData.PointType;

                                // Writes only when a matching row was found; otherwise the call
                                // completes silently.
                                context.SaveChanges();
                            }
                        }
                        catch (Exception e)
                        {
                            throw new ItemUpdateException("Failed to update item: " + updatedItem.ItemId, e);
                        }
                    }
                });
        }

        /// <summary>
        /// Deletes depth-first, removing each child subtree before its parent and calling
        /// SaveChanges after every item. For example, a root with two leaf children takes three
        /// saves, one for each leaf and then one for the root.
        /// </summary>
        private void DeleteTreeItem(INavigationTreesDatabaseContext context, StorageTreeItem itemToDelete)
        {
            foreach (var child in QueryTreeItemMapForParent(context, itemToDelete.TreeId, itemToDelete.Id.ToString()))
            {
                DeleteTreeItem(context, child);
            }
            context.DeleteNavTreeItem(itemToDelete);

            context.SaveChanges();
        }

        /// <summary>
        /// Returns null for an empty id, while a non-empty id that is not a Guid makes Guid.Parse
        /// throw FormatException.
        /// </summary>
        private StorageTreeItem QueryTreeItem(INavigationTreesDatabaseContext context, int treeId, string itemId)
        {
            if (!string.IsNullOrEmpty(itemId))
            {
                var id = Guid.Parse(itemId);
                return context.TreeItems.FirstOrDefault(item => item.TreeId == treeId && item.Id == id);
            }
            return null;
        }

        /// <summary>
        /// Selects the direct children of parentId within the tree, or the tree's root items
        /// (ParentId null) when parentId is empty. DeleteTreeItem always passes a Guid string, so
        /// it takes the first branch.
        /// </summary>
        private IQueryable<StorageTreeItem> QueryTreeItemMapForParent(INavigationTreesDatabaseContext context, int treeId,
            string parentId)
        {
            if (!string.IsNullOrEmpty(parentId))
            {
                return context.TreeItems.Where(item => item.TreeId == treeId && item.ParentId == Guid.Parse(parentId));
            }
            return context.TreeItems.Where(item => item.TreeId == treeId && item.ParentId == null);
        }

    }
}
