// Stand-in for LINQ to SQL's Table<T> (System.Data.Linq): queries and changes go to an EF Core DbSet.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace System.Data.Linq
{
    public sealed class Table<TEntity> : IQueryable<TEntity> where TEntity : class
    {
        private readonly DbSet<TEntity> entities;

        internal Table(DbSet<TEntity> entities)
        {
            this.entities = entities;
        }

        public Type ElementType => typeof(TEntity);

        public Expression Expression => ((IQueryable)entities).Expression;

        public IQueryProvider Provider => ((IQueryable)entities).Provider;

        public IEnumerator<TEntity> GetEnumerator()
        {
            return ((IEnumerable<TEntity>)entities).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void InsertOnSubmit(TEntity entity)
        {
            entities.Add(entity);
        }

        public void InsertAllOnSubmit(IEnumerable<TEntity> entities)
        {
            this.entities.AddRange(entities);
        }

        /// <summary>
        /// Marks an entity for deletion even if it is not attached, where LINQ to SQL throws for
        /// one that is not attached.
        /// </summary>
        public void DeleteOnSubmit(TEntity entity)
        {
            entities.Remove(entity);
        }
    }
}
