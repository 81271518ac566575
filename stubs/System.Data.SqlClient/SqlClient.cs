// Stand-in for .NET Framework's SqlClient (System.Data.SqlClient): no SQL Server runs here, so the
// connection is a SQLite one, and the T-SQL this project sends is turned into SQLite's.
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public enum SqlBulkCopyOptions
    {
        Default
    }

    public class SqlConnection : SqliteConnection
    {
        public SqlConnection(string connectionString) : base(connectionString)
        {
        }
    }

    /// <summary>
    /// Wraps the SQLite transaction that a <see cref="SqlConnection" /> began.
    /// </summary>
    public sealed class SqlTransaction : DbTransaction
    {
        internal SqlTransaction(SqliteTransaction inner)
        {
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; }

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        protected override DbConnection DbConnection => Inner.Connection;

        public override void Commit()
        {
            Inner.Commit();
        }

        public override void Rollback()
        {
            Inner.Rollback();
        }
    }

    /// <summary>
    /// Source column names, each with the destination column it is written to.
    /// </summary>
    public sealed class SqlBulkCopyColumnMappingCollection : Dictionary<string, string>
    {
    }

    /// <summary>
    /// Inserts every row of a reader into a table, in the given transaction.
    /// </summary>
    public sealed class SqlBulkCopy : IDisposable
    {
        private readonly SqliteCommand command;

        public SqlBulkCopy(SqlConnection connection, SqlBulkCopyOptions copyOptions, SqlTransaction externalTransaction)
        {
            command = connection.CreateCommand();
            command.Transaction = externalTransaction?.Inner;
        }

        public int BulkCopyTimeout { get; set; }

        public string DestinationTableName { get; set; }

        public SqlBulkCopyColumnMappingCollection ColumnMappings { get; } = new SqlBulkCopyColumnMappingCollection();

        public void WriteToServer(IDataReader reader)
        {
            List<string> sources = ColumnMappings.Keys.ToList();
            command.CommandTimeout = BulkCopyTimeout;
            command.CommandText = TransactSql.ToSqlite(
                $"INSERT INTO {DestinationTableName} ({string.Join(", ", ColumnMappings.Values)}) " +
                $"VALUES ({string.Join(", ", sources.Select((source, index) => "@p" + index))})");

            while (reader.Read())
            {
                command.Parameters.Clear();
                for (int index = 0; index < sources.Count; index++)
                {
                    object value = reader[sources[index]];
                    command.Parameters.AddWithValue("@p" + index, value is Guid id ? id.ToString().ToUpperInvariant() : value);
                }

                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            command.Dispose();
        }
    }

    internal static class TransactSql
    {
        /// <summary>
        /// Drops the [dbo]. schema, and turns ALTER TABLE ... NOCHECK / CHECK CONSTRAINT all into SQLite's deferred constraint checks.
        /// </summary>
        internal static string ToSqlite(string sql)
        {
            return Regex.Replace(
                sql.Replace("[dbo].", string.Empty),
                @"ALTER TABLE \S+ (NO)?CHECK CONSTRAINT all",
                match => "PRAGMA defer_foreign_keys = " + (match.Groups[1].Success ? "ON" : "OFF"),
                RegexOptions.IgnoreCase);
        }
    }
}
