/*
 * Filters entities that carry tags by required and forbidden tag names, and counts tag names
 * across the filtered set. Results are built as composed IQueryable expressions that run only when
 * enumerated. Both methods flatten entities into (ID, Name) pairs and choose one query shape
 * depending on whether the included and excluded lists are empty. Included names work as an all-of
 * rule and excluded names as an any-of rule.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SELROTEC.GALMEREX.Fractal.Data
{
    public static class TaggingTools
    {
        /// <summary>
        /// Returns the entities that carry every included name and none of the excluded names. When
        /// excludeUntagged is set, entities with no tags are dropped as well.
        /// </summary>
        public static IQueryable<TEntity> SearchByTags<TEntity>(this IQueryable<TEntity> entities, IEnumerable<string> included, IEnumerable<string> excluded, bool excludeUntagged) where TEntity : class, ITaggedData
        {
            // Both counts are taken up front to pick a branch, and inCount is also the number of
            // matches each entity must reach.
            int inCount = included.Count(), exCount = excluded.Count();

            var tagged =
            from e in entities
            from t in e.Tags
            select new { e.ID, t.Name };

            if (inCount > 0)
            {
                // Keeps an entity ID only when its joined rows equal inCount, which relies on
                // names being distinct on both sides. For example, with included {a,b}, an entity
                // tagged {a,b,c} yields 2 rows and is kept, while one tagged {a} yields 1 row and
                // is dropped.
                var inclusion =
                    from t in tagged
                    join inc in included on t.Name equals inc
                    group t by t.ID into g
                    where g.Count() == inCount
                    select g.Key;

                // excludeUntagged is not checked in this branch, because any entity that passes
                // inclusion has at least one tag.
                if (exCount > 0)
                {
                    var result =
                        from e in entities
                        join item in inclusion on e.ID equals item
                        where !(from t in tagged
                                where excluded.Contains(t.Name)
                                select t.ID).Contains(e.ID)
                        select e;

                    return result;
                }
                else
                {
                    var result =
                        from item in inclusion
                        join e in entities on item equals e.ID
                        select e;

                    return result;
                }
            }

            if (exCount > 0)
            {
                // An entity lands here if even one of its tags is in the excluded list.
                var exclusion =
                    from e in entities
                    where e.Tags.Where(t => excluded.Contains(t.Name)).Count() > 0
                    select e.ID;

                if (excludeUntagged)
                {
                    return from e in entities
                           where e.Tags.Count > 0
                           & !exclusion.Contains(e.ID)
                           select e;
                }

                return from e in entities
                       where !exclusion.Contains(e.ID)
                       select e;
            }

            // Both lists are empty here, so the only possible filter is dropping entities that
            // have no tags.
            if (excludeUntagged)
            {
                return from e in entities
                       where e.Tags.Count > 0
                       select e;
            }

            return entities;
        }

        /// <summary>
        /// Counts how often each tag name occurs among entities that pass the same include and
        /// exclude rules as SearchByTags, without any untagged option.
        /// </summary>
        public static IQueryable<TagCount> SearchTags<TEntity>(this IQueryable<TEntity> entities, IEnumerable<string> included, IEnumerable<string> excluded) where TEntity : class, ITaggedData
        {
            int inCount = included.Count(), exCount = excluded.Count();

            var tagged =
            from e in entities
            from t in e.Tags
            select new { e.ID, t.Name };

            var exclusion =
                from e in entities
                where e.Tags.Any(t => excluded.Contains(t.Name))
                select e.ID;

            if (inCount > 0)
            {
                var inclusion =
                    from inc in included
                    join t in tagged on inc equals t.Name
                    group t by t.ID into g
                    where g.Count() == inCount
                    select g.Key;

                // Names from the included list are left out because every matched entity carries
                // them. For example, with included {a} and entities {a,b}, {a,b,c} and {b}, the
                // result is b:2 and c:1.
                return exCount > 0 ? (from t in tagged
                                      where inclusion.Contains(t.ID)
                                      where !exclusion.Contains(t.ID)
                                      where !included.Contains(t.Name)
                                      group t by t.Name into g
                                      select new TagCount
                                      {
                                          Name = g.Key,
                                          Count = g.Count()
                                      })
                                    : (from t in tagged
                                       where inclusion.Contains(t.ID)
                                       where !included.Contains(t.Name)
                                       group t by t.Name into g
                                       select new TagCount
                                       {
                                           Name = g.Key,
                                           Count = g.Count()
                                       });
            }

            // With no included names, every tag name is counted. Entities with an excluded tag are
            // removed whole, so excluded names never show up in the counts.
            return exCount > 0 ? (from t in tagged
                                  where !exclusion.Contains(t.ID)
                                  group t by t.Name into g
                                  select new TagCount
                                  {
                                      Name = g.Key,
                                      Count = g.Count()
                                  }) : (from t in tagged
                                        group t by t.Name into g
                                        select new TagCount
                                        {
                                            Name = g.Key,
                                            Count = g.Count()
                                        });
        }
    }
}
