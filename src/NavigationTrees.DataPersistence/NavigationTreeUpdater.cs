/*
 * Replaces every stored item of one tree in a single transaction. The old items are deleted and
 * the new list is bulk-inserted, with constraint checking on the item table switched off while the
 * rows go in and switched back on before the commit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Reliable.BusinessDomains.NavigationTrees.TreeBuildingService;

namespace Reliable.DataPersistence.NavigationTrees
{
    public class NavigationTreeUpdater : INavigationTreeUpdater
    {
        private readonly INavigationTreesDatabaseContextProvider dataContext;

        public NavigationTreeUpdater(INavigationTreesDatabaseContextProvider dataContext)
        {
            this.dataContext = dataContext;
        }

        public Task ReplacePersistedTreeItems(int treeId, List<TreeItem> treeItems, CancellationToken token)
        {
            // The token is handed only to Task.Run, so it cancels the work only if the task has
            // not started yet.
            return Task.Run(
                delegate
                {
                    using (var context = dataContext.GetContextForNewThread())
                    {
                        // Opens the connection explicitly and sets the transaction on the context,
                        // so the delete, the constraint commands and the bulk copy all run inside
                        // it.
                        context.Connection.Open();
                        var transaction = context.Transaction = context.Connection.BeginTransaction(IsolationLevel.ReadUncommitted);

                        try
                        {
                            context.ToggleTableConstraints(false);

                            context.DeleteTree(treeId); //Remove old tree before re-adding

                            // Stamps every item with the target tree id, overwriting whatever it
                            // carried, which changes the objects in the caller's list.
                            foreach (var itemToAdd in treeItems)
                                itemToAdd.TreeId = treeId;

                            context.BulkInsert(treeItems);

                            context.ToggleTableConstraints(true);

                            context.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            // Undoes the delete and any inserted rows before the original
                            // exception is rethrown.
                            context.RollbackTransaction();
                            throw;
                        }
                        finally
                        {
                            transaction?.Dispose();
                        }
                    }
                },
                token);
        }
    }
}
