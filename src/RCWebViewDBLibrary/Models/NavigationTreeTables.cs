/*
 * Map classes to the database tables named in their Table attributes, one property per column. A
 * tree item refers to its tree by the integer TreeId, and to its parent and its siblings by the
 * nullable Guids ParentId, PreviousId and NextId. A NavigationTree row holds an optional site, a
 * Data string and a LastModified time.
 */
using System;
using System.Data.Linq.Mapping;

namespace RCWebViewDBLibrary.Models
{
    [Table(Name = "NavigationTree")]
    public class NavigationTree
    {
        public int Id { get; set; }

        public int? SiteId { get; set; }

        public string Data { get; set; }

        public DateTime? LastModified { get; set; }
    }

    [Table(Name = "NavigationTree.TreeItem")]
    public class StorageTreeItem
    {
        public Guid Id { get; set; }

        public int TreeId { get; set; }

        public Guid? ParentId { get; set; }

        public Guid? PreviousId { get; set; }

        public Guid? NextId { get; set; }

        public string Name { get; set; }

        public int? IconId { get; set; }

        public string IconFileName { get; set; }

        public string ItemMnemonic { get; set; }

        public string UrlPath { get; set; }

        public int? SystemId { get; set; }

        public string Type { get; set; }
    }

    [Table(Name = "UploadedFile")]
    public class UploadedFile
    {
        public int Id { get; set; }
    }

    [Table(Name = "System")]
    public class NavigationSystem
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
