/*
 * Wraps a database accessor to give the navigation-tree code its tables, change tracking,
 * transaction control, bulk insert and stored routines. Queued adds and deletes are written only
 * when SaveChanges is called, while DeleteTree, CopyNavigationTree, ToggleTableConstraints and
 * BulkInsert act on the database at once. BulkInsert and the transaction members depend on the
 * caller opening Connection and setting Transaction first. NavigationTreesDatabaseContextProvider
 * creates a new accessor and context on every call, and disposing the context disposes that
 * accessor.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Linq;
using System.Data.SqlClient;
using System.Diagnostics.Contracts;
using System.Linq;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Routing;
using Reliable.BusinessDomains.NavigationTrees.TreeBuildingService;

namespace Reliable.DataPersistence.NavigationTrees
{
    public class NavigationTreesDatabaseContext : INavigationTreesDatabaseContext, IDisposable
    {
        private readonly IDatabaseAccessor databaseAccessor;

        public NavigationTreesDatabaseContext(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        public DbConnection Connection => databaseAccessor.Database.Connection;
        /// <summary>
        /// Each of these properties asks the accessor for its table again on every access.
        /// </summary>
        public IQueryable<UploadedFile> TreeIcons => databaseAccessor.GetTable<UploadedFile>();
        public IQueryable<StorageTreeItem> TreeItems => databaseAccessor.GetTable<StorageTreeItem>();
        public IQueryable<NavigationTree> Trees => databaseAccessor.GetTable<NavigationTree>();

        /// <summary>
        /// Reads and sets the transaction on the accessor's database, so commands issued through it
        /// afterwards take part in that transaction.
        /// </summary>
        public DbTransaction Transaction
        {
            get => databaseAccessor.Database.Transaction;
            set => databaseAccessor.Database.Transaction = value;
        }

        /// <summary>
        /// Only queues the insert, and nothing reaches the table until SaveChanges.
        /// </summary>
        public void AddNavTreeItem(StorageTreeItem objectToAdd)
        {
            databaseAccessor
                .GetTable<StorageTreeItem>()
                .InsertOnSubmit(objectToAdd);
        }

        public void AddNavTreeItem(IEnumerable<StorageTreeItem> objectToAdd)
        {
            databaseAccessor
                .GetTable<StorageTreeItem>()
                .InsertAllOnSubmit(objectToAdd);
        }

        public void BulkInsert(List<TreeItem> branchItems)
        {
            // The casts require the connection to be a SqlConnection and Transaction to be a
            // SqlTransaction or null. Passing the current transaction makes the copy part of it.
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)this.Connection,
                       SqlBulkCopyOptions.Default, (SqlTransaction)this.Transaction))
            {
                // Zero means the bulk copy has no timeout, so large trees are not cut off.
                bulkCopy.BulkCopyTimeout = 0;
                bulkCopy.DestinationTableName = "[dbo].[NavigationTree.TreeItem]";

                // Each mapping pairs a TreeItem member, read through ObjectDataReader, with a
                // table column. The names differ only for PointMnemonic, DisplayName, PointType
                // and ParentGuid.
                bulkCopy.ColumnMappings.Add("IconId", "IconId");
                bulkCopy.ColumnMappings.Add("IconFileName", "IconFileName");
                bulkCopy.ColumnMappings.Add("PointMnemonic", "ItemMnemonic");
                bulkCopy.ColumnMappings.Add("UrlPath", "UrlPath");
                bulkCopy.ColumnMappings.Add("DisplayName", "Name");
                bulkCopy.ColumnMappings.Add("PointType", "Type");
                bulkCopy.ColumnMappings.Add("SystemId", "SystemId");
                bulkCopy.ColumnMappings.Add("Id", "Id");
                bulkCopy.ColumnMappings.Add("ParentGuid", "ParentId");
                bulkCopy.ColumnMappings.Add("PreviousId", "PreviousId");
                bulkCopy.ColumnMappings.Add("NextId", "NextId");
                bulkCopy.ColumnMappings.Add("TreeId", "TreeId");

                using (var objectReader = new ObjectDataReader<TreeItem>(branchItems))
                {
                    bulkCopy.WriteToServer(objectReader);
                }
            }
        }

        public void CommitTransaction()
        {
            // This method and RollbackTransaction require a transaction to have been set through
            // Transaction beforehand.
            databaseAccessor.Database.Transaction.Commit();
        }

        public int CopyNavigationTree(int fromId, int toId)
        {
            // States the precondition that both tree ids are positive.
            Contract.Requires(fromId > 0, "fromId");
            Contract.Requires(toId > 0, "toId");

            // Returns the database routine's result, which CopyTree reads as 0 for success.
            return databaseAccessor.Database.CopyNavigationTree(fromId, toId);
        }

        public void DeleteNavTreeItem(StorageTreeItem objectToDelete)
        {
            databaseAccessor
                .GetTable<StorageTreeItem>()
                .DeleteOnSubmit(objectToDelete);
        }

        public void DeleteTree(int treeId)
        {
            // Removes all items of the tree directly in the database, without going through change
            // tracking.
            databaseAccessor.Database.DeleteNavigationTreeItems(treeId);
        }

        public void Dispose()
        {
            databaseAccessor.Dispose();
        }

        public IList<FetchSortedNavigationTreeItemsResult> FetchOrderedTreeItems(int treeId, Guid? parentId = null)
        {
            // Passes parentId through (null by default) along with fixed further arguments, and
            // materializes the rows into a list.
            return databaseAccessor.Database.FetchSortedNavigationTreeItems(treeId, parentId, null, true).ToList();
        }

        public IEnumerable<FetchNavigationTreeItemsResult> FetchTreeItems(int treeId, bool rootLevelOnly = true)
        {
            return databaseAccessor.Database.FetchNavigationTreeItems(treeId, rootLevelOnly);
        }

        public void RollbackTransaction()
        {
            databaseAccessor.Database.Transaction.Rollback();
        }

        public void SaveChanges()
        {
            // Writes all queued inserts, deletes and field changes, stopping at the first
            // concurrency conflict.
            databaseAccessor.SubmitChanges(ConflictMode.FailOnFirstConflict);
        }

        /// <summary>
        /// Re-enabling with CHECK CONSTRAINT applies the checks to later writes without validating
        /// rows written while checking was off.
        /// </summary>
        public void ToggleTableConstraints(bool on)
        {
            if (on)
            {
                databaseAccessor.Database.ExecuteCommand("ALTER TABLE [dbo].[NavigationTree.TreeItem] CHECK CONSTRAINT all");
            }
            else
            {
                databaseAccessor.Database.ExecuteCommand("ALTER TABLE [dbo].[NavigationTree.TreeItem] NOCHECK CONSTRAINT all");
            }
        }
    }

    public sealed class NavigationTreesDatabaseContextProvider : INavigationTreesDatabaseContextProvider
    {
        private readonly IDatabaseAccessorProvider databaseAccessorProvider;

        public NavigationTreesDatabaseContextProvider(IDatabaseAccessorProvider databaseAccessorProvider)
        {
            this.databaseAccessorProvider = databaseAccessorProvider;
        }

        /// <summary>
        /// Every call makes a new accessor, so each returned context is independent and must be
        /// disposed by its caller.
        /// </summary>
        public INavigationTreesDatabaseContext GetContextForNewThread()
        {
            var dbAccessor = databaseAccessorProvider.GetDatabaseAccessor();
            return new NavigationTreesDatabaseContext(dbAccessor);
        }
    }
}
