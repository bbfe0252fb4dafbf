/*
 * Generic repository over one entity set of the DbContextBase context it is given at construction,
 * a context that other repositories built on it also share. Add and Remove only mark entities in
 * the context's change tracker, and nothing reaches the database until Save or SaveChanges commits
 * every pending change in that context. Queries come back as deferred IQueryable objects, while
 * Count, removal by ID and removal by condition run database queries when called.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;

namespace SELROTEC.GALMEREX.Fractal.Data.Base
{
    public abstract class RepositoryBase<TEntity, TDbContext> where TEntity : class where TDbContext : DbContextBase
    {
        protected RepositoryBase(TDbContext context)
        {
            DatabaseContext = context;
        }

        protected TDbContext DatabaseContext { get; private set; }

        /// <summary>
        /// Resolved from the context on each access rather than cached, and subclasses may override
        /// it.
        /// </summary>
        protected virtual DbSet<TEntity> DbSet
        {
            get { return DatabaseContext.Set<TEntity>(); }
        }

	    public void WriteEdmx(XmlWriter writer)
        {
            EdmxWriter.WriteEdmx(DatabaseContext, writer);
        }

        public IEnumerable<DbEntityValidationResult> GetValidationErrors()
        {
            return DatabaseContext.GetValidationErrors();
        }

        public virtual void Add(TEntity entity)
        {
            DbSet.Add(entity);
        }

        public virtual void AddRange(IEnumerable<TEntity> entities)
        {
            DbSet.AddRange(entities);
        }

        public virtual void Remove(TEntity entity)
        {
            DbSet.Remove(entity);
        }

        public virtual void RemoveRange(IEnumerable<TEntity> entities)
        {
            DbSet.RemoveRange(entities);
        }

        /// <summary>
        /// Find checks the entities the context already tracks before querying by primary key, so
        /// this suits entities with a single int key; an unknown ID is silently ignored.
        /// </summary>
        public virtual void Remove(int ID)
        {
            var entity = DbSet.Find(ID);
            if(entity != null)
                Remove(entity);
        }

        /// <summary>
        /// RemoveRange enumerates the filtered query, loading every matching row, and then marks
        /// each one Deleted.
        /// </summary>
        public virtual void Remove(Expression<Func<TEntity, bool>> whereCondition)
        {
            DbSet.RemoveRange(DbSet.Where(whereCondition));
        }

        public virtual IQueryable<TEntity> GetAll()
        {
            // The cast is to the set's own element type, so it only changes the static type and
            // the query stays unexecuted.
            return DbSet.Cast<TEntity>();
        }

        public virtual IQueryable<TEntity> GetAll(Expression<Func<TEntity, bool>> whereCondition)
        {
            return DbSet.Where(whereCondition);
        }

        public virtual IQueryable<TEntity> GetQueryable()
        {
            return DbSet.AsQueryable<TEntity>();
        }

        public virtual long Count()
        {
            return DbSet.Count();
        }

        /// <summary>
        /// Adds the entity unless the context already tracks it, then saves every pending change in
        /// the context, not just this entity.
        /// </summary>
        public TEntity Save(TEntity entity)
        {
            if (DatabaseContext.Entry(entity).State == EntityState.Detached) Add(entity);
            DatabaseContext.SaveChanges();
            return entity;
        }

        public void SaveChanges()
        {
            DatabaseContext.SaveChanges();
        }

        public virtual long Count(Expression<Func<TEntity, bool>> whereCondition)
        {
            return DbSet.Count(whereCondition);
        }
    }
}
