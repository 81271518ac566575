/*
 * Declares the one operation that swaps a tree's stored items for a given list, with a
 * cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Reliable.BusinessDomains.NavigationTrees.TreeBuildingService
{
    public interface INavigationTreeUpdater
    {
        Task ReplacePersistedTreeItems(int treeId, List<TreeItem> treeItems, CancellationToken token);
    }
}
