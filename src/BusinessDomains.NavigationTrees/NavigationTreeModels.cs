using System;

namespace Reliable.BusinessDomains.NavigationTrees
{
    public enum TaskStatus
    {
        JobComplete,
        CopyTreeNotFound,
        CopyTreeFailed
    }

    /// <summary>
    /// The data of one item as it is kept in a tree's cache.
    /// </summary>
    public class CachedItemData
    {
        public string DisplayName { get; set; }

        public int? IconId { get; set; }

        public string IconFileName { get; set; }

        public int? SystemId { get; set; }

        public string UrlPath { get; set; }

        public string PointMnemonic { get; set; }

        public string PointType { get; set; }
    }

    /// <summary>
    /// An item added to or changed in a tree.
    /// </summary>
    public class UpdatedTreeItem
    {
        public int TreeId { get; set; }

        public Guid? ItemId { get; set; }

        public string ParentId { get; set; }

        public CachedItemData ItemData { get; set; }
    }

    public class ItemUpdateException : Exception
    {
        public ItemUpdateException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
