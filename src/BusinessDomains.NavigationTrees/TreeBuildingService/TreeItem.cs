/*
 * Holds one navigation tree item with every ID as a string, built either by hand or from a
 * FetchNavigationTreeItemsResult row, and parses the IDs back to Guids when they are read. The
 * sibling links are crossed: BeforeId holds the row's NextId and AfterId its PreviousId, and
 * NextId and PreviousId read them back the same way, so a row's links survive the round trip.
 */
using System;
using RCWebViewDBLibrary.Models;

namespace Reliable.BusinessDomains.NavigationTrees.TreeBuildingService
{
    /// <summary>
    /// One item of a navigation tree, its IDs as strings.
    /// </summary>
    public class TreeItem
    {
        public TreeItem()
        {
        }

        /// <summary>
        /// Each ID becomes its string form, and a missing parent or sibling stays null rather than
        /// turning into an empty string.
        /// </summary>
        public TreeItem(FetchNavigationTreeItemsResult item)
        {
            TreeItemId = item.TreeItemId.ToString();
            ParentId = item.ParentId?.ToString();
            BeforeId = item.NextId?.ToString();
            AfterId = item.PreviousId?.ToString();
            IconId = item.IconId;
            DisplayName = item.DisplayName;
            PointMnemonic = item.Mnemonic;
            IconFileName = item.IconFileName;
            UrlPath = item.UrlPath;
            SystemId = item.SystemId;
            PointType = item.PointType;
        }

        public string TreeItemId { get; set; }

        public string ParentId { get; set; }

        public string BeforeId { get; set; }

        public string AfterId { get; set; }

        public int? IconId { get; set; }

        public string DisplayName { get; set; }

        public string PointMnemonic { get; set; }

        public string IconFileName { get; set; }

        public string UrlPath { get; set; }

        public int? SystemId { get; set; }

        public string SystemName { get; set; }

        public string PointType { get; set; }

        public bool HasChildren { get; set; }

        public int TreeId { get; set; }

        /// <summary>
        /// This is parsed on every read, so an item whose TreeItemId is not a Guid throws here, not
        /// when the ID is set.
        /// </summary>
        public Guid Id => Guid.Parse(TreeItemId);

        public Guid? ParentGuid => ToGuid(ParentId);

        public Guid? PreviousId => ToGuid(AfterId);

        public Guid? NextId => ToGuid(BeforeId);

        /// <summary>
        /// Null and empty both mean no link, so a hand-built item with "" as its parent reads as
        /// root level.
        /// </summary>
        private static Guid? ToGuid(string id)
        {
            return string.IsNullOrEmpty(id) ? null : Guid.Parse(id);
        }
    }
}
