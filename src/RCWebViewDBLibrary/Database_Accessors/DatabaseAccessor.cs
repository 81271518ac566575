/*
 * Gives each unit of work its own database context. The provider keeps only the connection string
 * and builds a new context for every accessor it hands out. The accessor forwards table access and
 * submits to that context, and disposing the accessor disposes the context, so an accessor belongs
 * in a using block and is not shared.
 */
using System;
using System.Data.Linq;

namespace RCWebViewDBLibrary.Database_Accessors
{
    public interface IDatabaseAccessor : IDisposable
    {
        RCWebViewDBDataContext Database { get; }

        Table<T> GetTable<T>() where T : class;

        void SubmitChanges(ConflictMode failureMode);
    }

    public interface IDatabaseAccessorProvider
    {
        IDatabaseAccessor GetDatabaseAccessor();
    }

    public class DatabaseAccessor : IDatabaseAccessor
    {
        public DatabaseAccessor(RCWebViewDBDataContext database)
        {
            Database = database;
        }

        public RCWebViewDBDataContext Database { get; }

        public Table<T> GetTable<T>() where T : class
        {
            return Database.GetTable<T>();
        }

        public void SubmitChanges(ConflictMode failureMode)
        {
            Database.SubmitChanges(failureMode);
        }

        public void Dispose()
        {
            Database.Dispose();
        }
    }

    public class DatabaseAccessorProvider : IDatabaseAccessorProvider
    {
        private readonly string connectionString;

        public DatabaseAccessorProvider(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public IDatabaseAccessor GetDatabaseAccessor()
        {
            // Each call builds a separate context, so tracked changes are not shared between
            // accessors.
            return new DatabaseAccessor(new RCWebViewDBDataContext(connectionString));
        }
    }
}
