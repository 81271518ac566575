// Stand-in for .NET Framework's LINQ to SQL DataContext (System.Data.Linq), which .NET 10 lacks:
// only the members this project calls, handing the work to SQLite through an EF Core context
// over the same connection and transaction.
using System.Data.Common;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using System.Reflection;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace System.Data.Linq
{
    public enum ConflictMode
    {
        FailOnFirstConflict
    }

    public class DataContext : IDisposable
    {
        private readonly Entities entities;
        private SqlTransaction transaction;

        public DataContext(string connection)
        {
            Connection = new SqlConnection(connection);
            entities = new Entities(Connection, GetType().Assembly);
        }

        public DbConnection Connection { get; }

        /// <summary>
        /// The transaction that queries, SubmitChanges and ExecuteCommand join; set it to one the connection began.
        /// </summary>
        public DbTransaction Transaction
        {
            get { return transaction; }
            set
            {
                transaction = value == null ? null : new SqlTransaction((SqliteTransaction)value);
                entities.Database.UseTransaction(transaction?.Inner);
            }
        }

        /// <summary>
        /// Runs a T-SQL command, its {0}, {1}... placeholders bound to the parameters.
        /// </summary>
        public int ExecuteCommand(string command, params object[] parameters)
        {
            return entities.Database.ExecuteSqlRaw(TransactSql.ToSqlite(command), parameters);
        }

        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            return new Table<TEntity>(entities.Set<TEntity>());
        }

        public void SubmitChanges(ConflictMode failureMode)
        {
            entities.SaveChanges();
        }

        /// <summary>
        /// Lays out the tables of the [Table] classes in the context's assembly.
        /// </summary>
        public void CreateDatabase()
        {
            entities.Database.EnsureCreated();
        }

        public void Dispose()
        {
            entities.Dispose();
            Connection.Dispose();
        }

        private sealed class Entities : DbContext
        {
            private readonly Assembly tablesAssembly;

            public Entities(DbConnection connection, Assembly tablesAssembly)
                : base(new DbContextOptionsBuilder().UseSqlite(connection).Options)
            {
                this.tablesAssembly = tablesAssembly;
            }

            protected override void OnModelCreating(ModelBuilder modelBuilder)
            {
                foreach (Type type in tablesAssembly.GetTypes())
                {
                    TableAttribute table = type.GetCustomAttribute<TableAttribute>();
                    if (table != null)
                        modelBuilder.Entity(type).ToTable(table.Name);
                }
            }
        }
    }
}
