/*
 * Runs tree-wide commands on background tasks: copying one navigation tree's content into another,
 * and clearing the stored data of every tree on a site.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Reliable.BusinessDomains.NavigationTrees;
using TaskStatus = Reliable.BusinessDomains.NavigationTrees.TaskStatus;

namespace Reliable.DataPersistence.NavigationTrees
{
    public class NavigationTreesCommands : INavigationTreeCopier, IResetClientSiteTree
    {
        private readonly INavigationTreesDatabaseContextProvider dataContext;
        private readonly IExceptionLogger exceptionLogger;

        public NavigationTreesCommands(INavigationTreesDatabaseContextProvider dataContext, IExceptionLogger exceptionLogger)
        {
            this.dataContext = dataContext;
            this.exceptionLogger = exceptionLogger;
        }

        public Task<TaskStatus> CopyTree(int treeId, int toTreeId)
        {
            return Task.Run(
                delegate
                {
                    try
                    {
                        using (var context = dataContext.GetContextForNewThread())
                        {
                            // Both trees must exist. If either id is missing, the copy is not
                            // attempted and CopyTreeNotFound is returned.
                            if (!context.Trees.Any(t => t.Id == treeId) || !context.Trees.Any(t => t.Id == toTreeId))
                            {
                                return TaskStatus.CopyTreeNotFound;
                            }

                            // Reads the database routine's result as a status code: 0 maps to
                            // JobComplete, and any other value, for example 1, maps to
                            // CopyTreeFailed.
                            return context.CopyNavigationTree(treeId, toTreeId) == 0 ? TaskStatus.JobComplete : TaskStatus.CopyTreeFailed;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged and reported as CopyTreeFailed instead of being
                        // thrown, so callers see only the status.
                        exceptionLogger.Log(ex);
                        return TaskStatus.CopyTreeFailed;
                    }
                });
        }

        public async Task Reset(int siteId)
        {
            await Task.Run(
                delegate
                {
                    using (var context = dataContext.GetContextForNewThread())
                    {
                        // Clears Data on every tree of the site and saves them all with one
                        // SaveChanges. A site with no trees makes no changes.
                        foreach (var tree in context.Trees.Where(t => t.SiteId == siteId))
                            tree.Data = null;

                        context.SaveChanges();
                    }
                });
        }
    }
}
