/*
 * Gives each test instance a new SQLite file in the temp folder, lays out its tables, and builds
 * the context provider and queries that the tests call, all over one connection string. Helpers
 * write rows straight through a data context, read a tree's stored rows back, and store whole
 * trees through NavigationTreeUpdater. Tests can therefore set up state by one path and check it
 * by another. Dispose deletes the file.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Threading;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Reliable.BusinessDomains.NavigationTrees.TreeBuildingService;
using Reliable.CrossCuttingServices.Json;
using Reliable.DataPersistence.NavigationTrees;

namespace NavigationTrees.Tests
{
    /// <summary>
    /// Each test gets a new SQLite database file, laid out with CreateDatabase(), and the chain a caller builds over it.
    /// </summary>
    public abstract class DatabaseTest : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        protected DatabaseTest()
        {
            // Pooling is off so that closing a connection releases the file, letting Dispose
            // delete it.
            ConnectionString = $"Data Source={file};Pooling=False";
            Contexts = new NavigationTreesDatabaseContextProvider(new DatabaseAccessorProvider(ConnectionString));
            JsonService json = new JsonService();
            Queries = new NavigationTreesQueries(Contexts, json, json);

            using (RCWebViewDBDataContext database = new RCWebViewDBDataContext(ConnectionString))
                database.CreateDatabase();
        }

        protected string ConnectionString { get; }

        protected NavigationTreesDatabaseContextProvider Contexts { get; }

        protected NavigationTreesQueries Queries { get; }

        /// <summary>
        /// Adds rows straight to a table, as the back end's other parts do.
        /// </summary>
        protected void Insert<T>(params T[] rows) where T : class
        {
            using (RCWebViewDBDataContext database = new RCWebViewDBDataContext(ConnectionString))
            {
                // All rows go in one SubmitChanges, so a conflicting row fails the whole call.
                database.GetTable<T>().InsertAllOnSubmit(rows);
                database.SubmitChanges(ConflictMode.FailOnFirstConflict);
            }
        }

        protected List<StorageTreeItem> StoredItems(int treeId)
        {
            // A new context on each call reads what is in the database now, including what the
            // code under test wrote.
            using (RCWebViewDBDataContext database = new RCWebViewDBDataContext(ConnectionString))
                return database.GetTable<StorageTreeItem>().Where(item => item.TreeId == treeId).ToList();
        }

        /// <summary>
        /// Stores the items as the tree's through NavigationTreeUpdater.
        /// </summary>
        protected void Replace(int treeId, params TreeItem[] items)
        {
            // Wait wraps failures in AggregateException, which is why callers expecting a failure
            // use ThrowsAny.
            new NavigationTreeUpdater(Contexts).ReplacePersistedTreeItems(treeId, items.ToList(), CancellationToken.None).Wait();
        }

        protected static TreeItem Item(string name, TreeItem parent = null, TreeItem after = null)
        {
            // Passing after links both sides: Item("Plant", after: home) sets Plant's AfterId to
            // Home's ID and Home's BeforeId to Plant's, which TreeItem reads as Plant.PreviousId
            // and Home.NextId.
            TreeItem item = new TreeItem { TreeItemId = Guid.NewGuid().ToString(), DisplayName = name, ParentId = parent?.TreeItemId, AfterId = after?.TreeItemId };
            if (after != null)
                after.BeforeId = item.TreeItemId;
            return item;
        }

        public void Dispose()
        {
            File.Delete(file);
        }
    }
}
