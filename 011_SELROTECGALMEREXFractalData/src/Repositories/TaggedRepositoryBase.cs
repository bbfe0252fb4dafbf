/*
 * Adds tag-based filtering, tag counting and lookup by ID to a repository over the data context.
 * The tag searches forward to query extension methods, run either on the whole set from
 * GetQueryable or on a query the caller supplies. The ID lookup picks a strategy based on how many
 * IDs are passed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace SELROTEC.GALMEREX.Fractal.Data.Repositories
{
   public abstract class TaggedRepositoryBase<TEntity> : FractalRepositoryBase<TEntity> where TEntity : class, ITaggedData
   {
      /// <summary>
      /// Upper bound on the ID count for the chunked path in Find; larger requests go to FindMany.
      /// </summary>
      public const int MaxRecordsEf=5000;

      protected TaggedRepositoryBase(FractalDbContext fractalDbContextInternal) : base(fractalDbContextInternal)
      { }

      public virtual IQueryable<TEntity> SearchByTags(IEnumerable<String> included, IEnumerable<String> excluded, Boolean excludeUntagged)
      {
         return GetQueryable().SearchByTags(included, excluded, excludeUntagged);
      }

      public virtual IQueryable<TEntity> SearchByTags(IQueryable<TEntity> entities, IEnumerable<String> included, IEnumerable<String> excluded, Boolean excludeUntagged)
      {
         return entities.SearchByTags(included, excluded, excludeUntagged);
      }

      public virtual IQueryable<TagCount> SearchTags(IEnumerable<String> included, IEnumerable<String> excluded)
      {
         return GetQueryable().SearchTags(included, excluded);
      }

      public virtual IQueryable<TagCount> SearchTags(IQueryable<TEntity> entities, IEnumerable<String> included, IEnumerable<String> excluded)
      {
         return entities.SearchTags(included, excluded);
      }

      public IQueryable<TagCount> CountTags(IEnumerable<String> tags)
      {
         // Counts, per requested name, the tag rows across all entities; names no entity uses
         // produce no row rather than a zero count.
         return from recipe in GetQueryable()
                from tag in recipe.Tags
                where tags.Contains(tag.Name)
                group tag by tag.Name into g
                select new TagCount { Name = g.Key, Count = g.Count() };
      }

      public IQueryable<TEntity> Find(params Int32[] id)
      {
         int i = 0;
         // Below 256 IDs, a single Contains filter is enough.
         if (id.Length < 256)
            return GetQueryable().Where(e => id.Contains(e.ID));
         
         if (id.Length > MaxRecordsEf)//EF has a limit on parameters per query, so we have to chop it before
         {
            IEnumerable<TEntity> ef = FindMany(id);
            return ef.AsQueryable();
         }

         IQueryable<TEntity> result;
         {
            // IDs are split into 256-element blocks joined with Concat. For 600 IDs: block 0-255,
            // loop block 256-511 (i becomes 512, not below 344), remainder 512-599 of 88 IDs.
            int[] sel0 = new int[256];
            Array.Copy(id, i, sel0, 0, sel0.Length);
            result = GetQueryable().Where(e => sel0.Contains(e.ID));
            i += 256;
            // Stopping one block early leaves a final slice of 0 to 256 IDs for the copy below.
            for (; i < id.Length - 256; i += 256)
            {
               int[] seli = new int[256];
               Array.Copy(id, i, seli, 0, seli.Length);
               // Each new block goes in front of the query built so far.
               result = GetQueryable().Where(e => seli.Contains(e.ID)).Concat(result);
            }
            int[] seln = new int[id.Length - i];
            Array.Copy(id, i, seln, 0, seln.Length);
            result = GetQueryable().Where(e => seln.Contains(e.ID)).Concat(result);
         }

         return result;
      }

      public abstract IEnumerable<TEntity> FindMany(params Int32[] id);
      
      /// <summary>
      /// Single-key lookup through DbSet.Find instead of a query.
      /// </summary>
      public TEntity Find(int id)
      {
         return DbSet.Find(id);
      }
   }
}
