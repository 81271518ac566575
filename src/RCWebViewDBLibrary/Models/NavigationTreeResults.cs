/*
 * Define the row shapes read back from tree item fetches. Each row carries the item's own Guid, an
 * optional parent, its neighbours through NextId and PreviousId, and its display data. The sorted
 * form adds the system name and a nullable flag for whether the item has children.
 */
using System;

namespace RCWebViewDBLibrary.Models
{
    /// <summary>
    /// A row of the FetchNavigationTreeItems procedure.
    /// </summary>
    public class FetchNavigationTreeItemsResult
    {
        public Guid TreeItemId { get; set; }

        public Guid? ParentId { get; set; }

        public Guid? NextId { get; set; }

        public Guid? PreviousId { get; set; }

        public string DisplayName { get; set; }

        public int? IconId { get; set; }

        public string IconFileName { get; set; }

        public string Mnemonic { get; set; }

        public string UrlPath { get; set; }

        public int? SystemId { get; set; }

        public string PointType { get; set; }
    }

    /// <summary>
    /// A row of the FetchSortedNavigationTreeItems procedure.
    /// </summary>
    public class FetchSortedNavigationTreeItemsResult : FetchNavigationTreeItemsResult
    {
        public string SystemName { get; set; }

        public bool? HasChildren { get; set; }
    }
}
