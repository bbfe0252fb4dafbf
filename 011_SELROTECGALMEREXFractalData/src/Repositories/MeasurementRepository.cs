/*
 * Stores and searches colour measurements by turning each measurement's per-geometry spectral data
 * into CIELAB perceptions through a CMF, caching those perceptions in the perception set under the
 * CMF's hash, and ranking candidates against a reference. PrepareSearch fills that cache for every
 * candidate that has no rows under the hash yet, saving in batches. SearchByDeltaEab and
 * SearchByDeltaEcmc build a per-pair distance expression, an optional Lab bounding-box prefilter
 * and an aggregator with its acceptance mode, then hand all of it to SearchByCustom.
 * SearchByCustom can first write perceptions for unseen candidates through UpdatePerceptions, then
 * joins sample and reference perceptions by geometry in one deferred query, groups by measurement
 * and aggregates the squared distances. The reference's own perceptions must already be stored
 * under the same hash, or the join finds nothing to compare against.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Extensions;
using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal.Data.Repositories
{
    public partial class MeasurementRepository : TaggedRepositoryBase<Measurement>
    {
        /// <summary>
        /// Defines the type of aggregation operation to be performed or available for this
        /// <see cref="MeasurementRepository"/>.
        /// </summary>
        public enum Aggregator
        {
            /// <summary>
            /// Each member is a key into both Aggressors and Modes, and the search methods index
            /// both dictionaries directly, so a new member needs an entry in each or the lookup
            /// throws KeyNotFoundException.
            /// </summary>
            Min,
            Max,
            Sum,
            Mean,
            RMS,
            MS,
            SS
        }

        #region Helper classes

        /// <summary>
        /// Pairs one sample perception with the reference perception of the same geometry.
        /// SearchByCustom builds these through a join in the database query, and UpdatePerceptions
        /// builds them in memory.
        /// </summary>
        [DebuggerDisplay("{ToString()} (Sample: {Sample}), Reference: {Reference}")]
        protected class Compare
        {
            public Perception Sample { get; set; }
            public Perception Reference { get; set; }
        }

        [DebuggerDisplay("{ToString()} (Sample ID: {SampleMeasurementID}), Distance2: {Distance2}")]
        protected class CompareResult
        {
            /// <summary>
            /// MeasurementID is the sample's measurement, so grouping on it collects every geometry
            /// of one candidate. Distance2 is always a squared distance and is compared against
            /// threshold2, the squared threshold.
            /// </summary>
            public int MeasurementID { get; set; }
            public double Distance2 { get; set; }
        }

        [DebuggerDisplay("{ToString()} (Match: {Match}), Score: {Score}")]
        public class SearchResult
        {
            /// <summary>
            /// Score is the square root of the aggregated Distance2, which puts it back in the
            /// units of the threshold the caller passed.
            /// </summary>
            public Measurement Match { get; set; }
            public double Score { get; set; }
        }

        /// <summary>
        /// A plain list that also reports itself as a grouping, so UpdatePerceptions can pass its
        /// in-memory comparisons to the same compiled aggregator that the database query applies to
        /// real GroupBy groups. Key is never set there, so the aggregator's MeasurementID comes out
        /// as zero.
        /// </summary>
        protected class MyGrouping<TKey, TElement> : List<TElement>, IGrouping<TKey, TElement>
        {
            public TKey Key { get; set; }
        }

        /// <summary>
        /// Holds the per-geometry tolerances for the bounding-box prefilters. createBoxCIELab fills
        /// dL, da and db, while createBoxCIELCh fills dL, dC and dH.
        /// </summary>
        private struct GeoWeights
        {
            public Geometry Geometry;
            public R R;
            public double dL;
            public double da;
            public double db;
            public double dC;
            public double dH;
        }
        #endregion

        #region Search aggregation

        /// <summary>
        /// Worked example for two geometries with distances 3 and 4 (Distance2 of 9 and 16): min
        /// takes the square roots, keeps 3 and squares it back to 9, so Score is 3.
        /// </summary>
        private static Expression<Func<IGrouping<int, CompareResult>, CompareResult>> min =
            g => new CompareResult { MeasurementID = g.Key, Distance2 = Math.Pow(g.Min(c => Math.Pow(c.Distance2, 0.5)), 2.0) };

        /// <summary>
        /// With the same distances 3 and 4, max keeps 4 and stores 16, so Score is 4.
        /// </summary>
        private static Expression<Func<IGrouping<int, CompareResult>, CompareResult>> max =
            g => new CompareResult { MeasurementID = g.Key, Distance2 = Math.Pow(g.Max(c => Math.Pow(c.Distance2, 0.5)), 2.0) };

        /// <summary>
        /// Sums the plain distances before squaring: with 3 and 4 this stores (3+4)^2 = 49, so
        /// Score is 7.
        /// </summary>
        private static Expression<Func<IGrouping<int, CompareResult>, CompareResult>> sum =
            g => new CompareResult { MeasurementID = g.Key, Distance2 = Math.Pow(g.Sum(c => Math.Pow(c.Distance2, 0.5)), 2.0) };

        /// <summary>
        /// Averages the plain distances: with 3 and 4 this stores 3.5^2 = 12.25, so Score is 3.5.
        /// </summary>
        private static Expression<Func<IGrouping<int, CompareResult>, CompareResult>> mean =
            g => new CompareResult { MeasurementID = g.Key, Distance2 = Math.Pow(g.Average(c => Math.Pow(c.Distance2, 0.5)), 2.0) };

        /// <summary>
        /// Averages the squared distances without squaring again, so the final square root in the
        /// result makes Score a root mean square: with 3 and 4 this stores 12.5, so Score is about
        /// 3.54.
        /// </summary>
        private static Expression<Func<IGrouping<int, CompareResult>, CompareResult>> rms =
            g => new CompareResult { MeasurementID = g.Key, Distance2 = g.Average(c => c.Distance2) };

        /// <summary>
        /// Squares the mean of the squared distances, so Score ends up as that mean itself: with 3
        /// and 4 this stores 156.25, so Score is 12.5.
        /// </summary>
        private static Expression<Func<IGrouping<int, CompareResult>, CompareResult>> ms =
            g => new CompareResult { MeasurementID = g.Key, Distance2 = Math.Pow(g.Average(c => c.Distance2), 2.0) };

        /// <summary>
        /// Sums the squared distances: with 3 and 4 this stores 25, so Score is 5, the Euclidean
        /// norm over all geometries.
        /// </summary>
        private static Expression<Func<IGrouping<int, CompareResult>, CompareResult>> ss =
            g => new CompareResult { MeasurementID = g.Key, Distance2 = g.Sum(c => c.Distance2) };

        /// <summary>
        /// These are expression trees, so SearchByCustom can pass them to IQueryable.Select for
        /// translation into the database query, and UpdatePerceptions gets the same logic through
        /// Compile.
        /// </summary>
        protected static Dictionary<Aggregator, Expression<Func<IGrouping<int, CompareResult>, CompareResult>>>
            Aggressors = new Dictionary<Aggregator, Expression<Func<IGrouping<int, CompareResult>, CompareResult>>> {
                { Aggregator.Min , min   },
                { Aggregator.Max , max   },
                { Aggregator.Sum , sum   },
                { Aggregator.Mean, mean  },
                { Aggregator.RMS , rms   },
                { Aggregator.MS  , ms    },
                { Aggregator.SS  , ss    } };

        protected enum SelectAccept
        {
            /// <summary>
            /// Drops pairs over the threshold before grouping, then keeps only candidates whose
            /// surviving pair count equals the number of reference geometries.
            /// </summary>
            All,
            /// <summary>
            /// Groups all pairs without dropping any, and lets the aggregated value alone decide
            /// against the threshold.
            /// </summary>
            One,
            /// <summary>
            /// No entry in Modes maps to this value, so only a subclass calling SearchByCustom
            /// directly reaches it.
            /// </summary>
            None
        }

        /// <summary>
        /// All is used where no geometry may exceed the threshold without the aggregate also
        /// exceeding it (Max, Sum). This lets SearchByCustom drop out-of-tolerance geometries
        /// before grouping.
        /// </summary>
        protected static Dictionary<Aggregator, SelectAccept>
            Modes = new Dictionary<Aggregator, SelectAccept> {
                { Aggregator.Min , SelectAccept.One  },
                { Aggregator.Max , SelectAccept.All  },
                { Aggregator.Sum , SelectAccept.All  },
                { Aggregator.Mean, SelectAccept.One  },
                { Aggregator.RMS , SelectAccept.One  },
                { Aggregator.MS  , SelectAccept.One  },
                { Aggregator.SS  , SelectAccept.One  } };
        #endregion

        public MeasurementRepository(FractalDbContext fractalDbContextInternal)
            : base(fractalDbContextInternal)
        {
        }

        public IEnumerable<GeometriesBase<R>> GetFractal(Expression<Func<Measurement, bool>> whereCondition)
        {
            // Filters measurements, projects only their CoreColorData and converts that through
            // the ToFractal extension, so full Measurement entities are not requested.
            return DatabaseContext.MeasurementSet
                .Where(whereCondition)
                .Select(m => m.CoreColorData)
                .ToFractal<GeometriesBase<R>>();
        }

        public IQueryable<Measurement> GetByParameters(string name = null, string creator = null)
        {
            // Each filter is applied only when its argument is non-empty; with both null the query
            // returns every measurement in the set.
            IQueryable<Measurement> query = DbSet.Select(m => m);

            if (!String.IsNullOrEmpty(name))
            {
                query = query.Where(m => m.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            }

            if (!String.IsNullOrEmpty(creator))
            {
                query = query.Where(m => m.Creator.Equals(creator, StringComparison.InvariantCultureIgnoreCase));
            }

            return query;
        }

        /// <summary>
        /// Returns a closure bound to one CMF that turns a geometry's R data into XYZ and then Lab.
        /// Every perception stored under that CMF's hash should come from the same calculator, or
        /// the cache would mix values from different CMFs.
        /// </summary>
        protected static Func<Geometry, R, Lab> createCalculator(CMF cmf)
        {
            return (Geometry geo, R r) => ((Coordinate)r.XYZ(geo, cmf)).Lab;
        }

        [Obsolete("Use cmf.GetHashCode() instead since logic is moved, this implementation will be removed.")]
        public static int CalculateCalculatorHash(CMF cmf)
        {
            // Starts from 5381 and folds each 32-bit word with hash*33 + merge, with int
            // arithmetic wrapping on overflow in the default unchecked context.
            int hash = 5381;
            // Packs the range's Offset, Step and Count into one int, eight bits apart.
            int merge = (cmf.Range.Offset << 8 | cmf.Range.Step) << 8 | cmf.Range.Count;
            // With i starting at 3, the first hash byte completes a word together with the packed
            // range; after that, i is reset to zero and every fourth byte completes the next word.
            int i = 3;
            using (var sha = SHA256.Create())
            {
                foreach (var ch in sha.ComputeHash(Encoding.UTF8.GetBytes(cmf.Name)))
                {
                    merge = merge << 8 | ch;
                    if (++i == 4)
                    {
                        hash = ((hash << 5) + hash) + merge;
                        i = merge = 0;
                    }
                }
            }

            return hash;
        }

        /// <summary>
        /// Computes perceptions only for candidates that have no rows under hash yet, and only for
        /// those whose geometries match the reference's according to Is. A candidate's rows are
        /// queued on the set only when its aggregated distance to the reference falls below
        /// threshold2. Rejected candidates stay missing and are recomputed on every later call.
        /// Nothing is saved here, so SearchByCustom calls SaveChanges after it.
        /// </summary>
        protected virtual void UpdatePerceptions(Measurement reference, IQueryable<Measurement> candidates, int hash,
            Func<Geometry, R, Lab> calculator, Func<IGrouping<int, CompareResult>,
            CompareResult> aggressor, Func<Compare, CompareResult> comparer, double threshold2)
        {
            // Perception set of exis1ting measurements
            DbSet<Perception> perceptionSet = DatabaseContext.PerceptionSet;

            // Subset of existing measurements in the given Perception.Set
            IQueryable<int> perceptions = perceptionSet.Where(p => p.Set == hash).Select(p => p.MeasurementID);

            // Candidates not covered by the existing perceptions.
            IQueryable<Measurement> missing = candidates.Where(c => !perceptions.Contains(c.ID));

            // Reference data
            GeometriesBase<R> qref = reference.Geometries;
            // The reference perceptions are built in memory with Set 0 and are never added to the
            // set; they serve only as comparison targets, looked up by geometry.
            Geometries<Perception> cref = new Geometries<Perception>();
            foreach (var kv in qref)
            {
                Lab lab = calculator(kv.Key, kv.Value);
                cref.Add(kv.Key, new Perception(
                    Set: 0,
                    MeasurementID: reference.ID,
                    Geometry: (int)kv.Key,
                    LabData: lab));
            }

            // Enumerating missing runs the query that excludes measurements already having
            // perception rows under hash.
            foreach (Measurement m in missing)
            {
                if (m.Geometries.Is(qref))
                {
                    // Collects one comparison per geometry of this candidate so the aggregator
                    // sees the whole candidate at once, mirroring one database group.
                    MyGrouping<int, CompareResult> cscandidate = new MyGrouping<int, CompareResult>();
                    var pointsToAdd = new List<Perception>();

                    foreach (var kv in m.Geometries)
                    {
                        Lab lab = calculator(kv.Key, kv.Value);
                        Perception point = new Perception(
                            Set: hash,
                            MeasurementID: m.ID,
                            Geometry: (int)kv.Key,
                            LabData: lab);

                        // Create a distance measure with the reference measurement.
                        cscandidate.Add(comparer(new Compare
                        {
                            Reference = cref[kv.Key],
                            Sample = point
                        }));

                        pointsToAdd.Add(point);
                    }

                    CompareResult aggregated = aggressor(cscandidate);

                    // The test is strict, so with threshold2 of zero no candidate is stored, not
                    // even one identical to the reference.
                    if (aggregated.Distance2 < threshold2)
                    {
                        // All geometries of a candidate are added together or not at all, which
                        // keeps the per-candidate row count equal to the reference's for the All
                        // mode's count check.
                        foreach (var point in pointsToAdd)
                            perceptionSet.Add(point);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as UpdatePerceptions, except that the comparer is chosen per geometry from a
        /// Geometries map, so each geometry can use its own distance formula.
        /// </summary>
        private void UpdatePerceptionsX(Measurement reference, IQueryable<Measurement> candidates, int hash,
            Func<Geometry, R, Lab> calculator, Func<IGrouping<int, CompareResult>,
            CompareResult> aggressor, Geometries<Func<Compare, CompareResult>> comparer, double threshold2)
        {
            // Perception set of exis1ting measurements
            DbSet<Perception> perceptionSet = DatabaseContext.PerceptionSet;

            // Subset of existing measurements in the given Perception.Set
            IQueryable<int> perceptions = perceptionSet.Where(p => p.Set == hash).Select(p => p.MeasurementID);

            // Candidates not covered by the existing perceptions.
            IQueryable<Measurement> missing = candidates.Where(c => !perceptions.Contains(c.ID));

            // Reference data
            GeometriesBase<R> qref = reference.Geometries;
            Geometries<Perception> cref = new Geometries<Perception>();
            foreach (var kv in qref)
            {
                Lab lab = calculator(kv.Key, kv.Value);
                cref.Add(kv.Key, new Perception(
                    Set: 0,
                    MeasurementID: reference.ID,
                    Geometry: (int)kv.Key,
                    LabData: lab));
            }

            foreach (Measurement m in missing)
            {
                if (m.Geometries.Is(qref))
                {
                    MyGrouping<int, CompareResult> cscandidate = new MyGrouping<int, CompareResult>();
                    var pointsToAdd = new List<Perception>();

                    foreach (var kv in m.Geometries)
                    {
                        Lab lab = calculator(kv.Key, kv.Value);
                        Perception point = new Perception(
                            Set: hash,
                            MeasurementID: m.ID,
                            Geometry: (int)kv.Key,
                            LabData: lab);

                        // Create a distance measure with the reference measurement.
                        cscandidate.Add(comparer[kv.Key](new Compare
                        {
                            Reference = cref[kv.Key],
                            Sample = point
                        }));

                        pointsToAdd.Add(point);
                    }

                    CompareResult aggregated = aggressor(cscandidate);

                    if (aggregated.Distance2 < threshold2)
                    {
                        foreach (var point in pointsToAdd)
                            perceptionSet.Add(point);
                    }
                }
            }
        }

        /// <summary>
        /// Prepares perceptions for every measurement in the set, whatever its type.
        /// </summary>
        public virtual void PrepareSearch(
            CMF cmf,
            Action<int> progress = null)
        {
            PrepareSearch(DatabaseContext.MeasurementSet, cmf, progress);
        }

        public virtual void PrepareSearch<T>(
            CMF cmf,
            Action<int> progress = null)
            where T : Measurement
        {
            // Restricts preparation to measurements of type T.
            PrepareSearch(DatabaseContext.MeasurementSet.OfType<T>(), cmf, progress);
        }

        /// <summary>
        /// Writes perceptions under the CMF's hash for every candidate that has none yet, with no
        /// threshold, so later searches can set updatePerceptions to false. Throws
        /// ArgumentNullException for a null candidates or cmf.
        /// </summary>
        public virtual void PrepareSearch(
            IQueryable<Measurement> candidates,
            CMF cmf,
            Action<int> progress = null)
        {
            if (candidates == null)
            {
                throw new ArgumentNullException("candidates");
            }

            if (cmf == null)
            {
                throw new ArgumentNullException("cmf");
            }

            var calculator = createCalculator(cmf);

            // The hash ties stored perceptions to this CMF; searches must compute it the same way
            // to find them.
            int hash = cmf.GetHashCodeUniversal();

            // Save current operations, to avoid unintentional side effects.
            SaveChanges();

            // Perception set of exis1ting measurements
            DbSet<Perception> perceptionSet = DatabaseContext.PerceptionSet;

            // Subset of existing measurements in the given Perception.Set
            IQueryable<int> perceptions = perceptionSet.Where(p => p.Set == hash).Select(p => p.MeasurementID);

            // Candidates not covered by the existing perceptions.
            IQueryable<Measurement> missing = candidates.Where(c => !perceptions.Contains(c.ID));

            // Get the ObjectContext
            System.Data.Entity.Core.Objects.ObjectContext oc = ((IObjectContextAdapter)DatabaseContext).ObjectContext;

            // Avoid auto detect in order to improve speed
            DatabaseContext.Configuration.AutoDetectChangesEnabled = false;

            // Some auxilliary variables
            int progresscounter = 0;
            // Progress is optional; without a callback no reporting happens.
            bool prog = progress != null;
            var buffercount = 0;
            // All new perceptions are built in memory before any is added, so the missing query
            // has been fully enumerated before the set changes.
            var points = new List<Perception>();

            // STEP 1: CREATE ALL PERCEPTIONS.
            foreach (Measurement m in missing)
            {
                foreach (var kv in m.Geometries)
                {
                    points.Add(new Perception(
                        Set: hash,
                        MeasurementID: m.ID,
                        Geometry: (int)kv.Key,
                        LabData: calculator(kv.Key, kv.Value)));
                }
                // In this first phase the counter counts measurements, and progress is reported
                // every 100 of them.
                progresscounter++;

                // Control progress if present
                if (prog && progresscounter % 100 == 0)
                {
                    progress(progresscounter);
                }
            }

            // Restart counter
            progresscounter = 0;

            // Create the buffer
            List<object> buffer = new List<object>();

            // Save perceptions in batches of 1000
            foreach (var pts in points)
            {
                // With automatic change detection off, Add still marks the entity as added, so
                // SaveChanges inserts it.
                perceptionSet.Add(pts);
                buffer.Add(pts);

                // Control database flow-control
                progresscounter++;
                // Saves every 1000 perceptions. For example, 2500 perceptions give saves after
                // 1000 and 2000, and the remaining 500 are written by the final SaveChanges.
                if (++buffercount % 1000 == 0)
                {
                    // Save the perceptions
                    SaveChanges();

                    // Detach all most recent points
                    foreach (object o in buffer)
                    {
                        // Detaching the just-saved perceptions keeps the context from tracking
                        // every inserted row, so each later SaveChanges has only the current batch
                        // to process.
                        oc.Detach(o);
                    }

                    // Clear the buffer
                    buffer.Clear();

                    // Continue logging progress
                    if (prog)
                    {
                        // In this phase the reported value is a count of perceptions, not of
                        // measurements, and it is reported only once per saved batch.
                        progress(progresscounter);
                    }
                }
            }

            // Enable auto-detection of changes
            DatabaseContext.Configuration.AutoDetectChangesEnabled = true;

            // Final save.
            SaveChanges();
        }

        /// <summary>
        /// Builds a deferred query and returns it without running it. The optional predicate
        /// narrows sample perceptions before the join, mode decides how groups are accepted, and
        /// aggressor folds each group into one squared distance compared against threshold2. When
        /// updatePerceptions is true, missing candidate perceptions are written and saved first.
        /// </summary>
        protected virtual IQueryable<SearchResult> SearchByCustom(
            Expression<Func<Compare, CompareResult>> comparer,
            SelectAccept mode,
            Expression<Func<IGrouping<int, CompareResult>, CompareResult>> aggressor,
            IQueryable<Measurement> candidates,
            int hash,
            Func<Geometry, R, Lab> calculator,
            double threshold2,
            Measurement reference,
            Func<IQueryable<Perception>, IQueryable<Perception>> predicate = null,
            Boolean updatePerceptions = true)
        {
            // Check parameters
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }

            if (aggressor == null)
            {
                throw new ArgumentNullException("aggressor");
            }

            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            if (candidates == null)
            {
                throw new ArgumentNullException("candidates");
            }

            if (calculator == null)
            {
                throw new ArgumentNullException("calculator");
            }

            // Positive infinity passes this check and accepts every aggregated distance, while
            // NaN, negative infinity or a negative value throws.
            if (Double.IsNaN(threshold2) || Double.IsNegativeInfinity(threshold2) || threshold2 < 0.0)
            {
                throw new ArgumentOutOfRangeException("threshold2", threshold2, "Search threshold must be positive real-valued.");
            }

            // Perceptions
            if (updatePerceptions)
            {
                // Pending changes are saved first so that only the perceptions queued by
                // UpdatePerceptions go into the next save.
                SaveChanges();

                // The same expressions are compiled here for the in-memory comparison in
                // UpdatePerceptions and used untranslated below in the database query, so both
                // paths apply one formula.
                UpdatePerceptions(reference, candidates, hash, calculator, aggressor.Compile(), comparer.Compile(), threshold2);

                SaveChanges();
            }

            // Obtain the reference
            int referenceID = reference.ID;

            // Reference core
            IQueryable<Perception> cref = DatabaseContext.PerceptionSet
                .Where(p => p.Set == hash && p.MeasurementID == referenceID);

            // Count elements in qref
            int len = cref.Count();

            // Samples
            IQueryable<Perception> qcand = DatabaseContext.PerceptionSet
                .Where(p => p.Set == hash && p.MeasurementID != referenceID);

            // The predicate touches only sample perceptions; the reference rows in cref are never
            // filtered by it.
            if (predicate != null)
            {
                qcand = predicate(qcand);
            }

            // Numerous aggregate functions are defined above in the class before any operation occurs.
            // This makes the processing easier since we can profit from built-in support,
            // however we are not limited to only the mentioned operations.

            // Construct a join between the current reference
            // and the entire set of candidates.
            var ccomparer =
                from p in qcand
                join g in cref on p.Geometry equals g.Geometry
                select new Compare
                {
                    // The join on Geometry pairs each sample row only with the reference row of
                    // the same geometry, so a candidate gets at most one pair per reference
                    // geometry.
                    Sample = p,
                    Reference = g
                };

            // Compute the distance of each sample-reference pair.
            var comparance = ccomparer.Select(comparer);

            // Find all sample IDs with acquisition set equal to the number of elements
            // in the reference. This ensures a complete set of distance measures between
            // sample and reference.
            // That is len = card(cref) = card(qref) = card({g in qgeo where cref.measid == qid}).
            // This is a significant difference to using IEnumerable however since database
            // directives are received ahead of time and global filtering can be performed.
            switch (mode)
            {
                // Max and Sum use this mode because any single distance at or over the threshold
                // already makes their aggregate reach it, so dropping such pairs early loses no
                // match. The count check then also discards candidates missing any reference
                // geometry.
                case SelectAccept.All:
                    {
                        // All distance measures within the threshold are accepted regardless of count.
                        // If this is used along with an Min() aggrer, the selected comparer will always
                        // be less than or equal to the given threshold.
                        IQueryable<IGrouping<int, CompareResult>> complete =
                            comparance
                            .Where(d => d.Distance2 < threshold2)
                            .GroupBy(d => d.MeasurementID)
                            .Where(g => g.Count() == len);

                        // Then determine the total distance metric to each. The one with the smallest/largest
                        // aggregated value is selected given the current aggressor expression (Min(), Max(), Sum())
                        // and then the actual distance is obtained.
                        var result =
                            from r in complete.Select(aggressor)
                            where r.Distance2 < threshold2
                            join c in candidates on r.MeasurementID equals c.ID
                            select new SearchResult
                            {
                                // Score is the square root of the aggregated value, for example 7
                                // for a Sum of 49.
                                Match = c,
                                Score = Math.Pow(r.Distance2, 0.5)
                            };

                        // return the final search result
                        return result;
                    }
                // Candidates are not required to cover every reference geometry here, so the
                // aggregate may be taken over fewer pairs than the reference has.
                case SelectAccept.One:
                    {
                        // Every candidate with at least one distance measure is accepted.
                        IQueryable<IGrouping<int, CompareResult>> complete =
                            comparance
                            .GroupBy(d => d.MeasurementID)
                            .Where(g => g.Count() > 0);

                        // Then determine the total distance metric to each. The one with the smallest/largest
                        // aggregated value is selected given the current aggressor expression (Min(), Max(), Sum())
                        // and then the actual distance is obtained.
                        var result =
                            from r in complete.Select(aggressor)
                            where r.Distance2 < threshold2
                            join c in candidates on r.MeasurementID equals c.ID
                            select new SearchResult
                            {
                                // Score is derived as in the All branch.
                                Match = c,
                                Score = Math.Pow(r.Distance2, 0.5)
                            };

                        // return the final search result
                        return result;
                    }
                // Groups every pair with no count condition at all.
                case SelectAccept.None:
                    {
                        IQueryable<IGrouping<int, CompareResult>> complete =
                            comparance
                            .GroupBy(d => d.MeasurementID);

                        var result =
                            from r in complete.Select(aggressor)
                            where r.Distance2 < threshold2
                            join c in candidates on r.MeasurementID equals c.ID
                            select new SearchResult
                            {
                                Match = c,
                                Score = Math.Pow(r.Distance2, 0.5)
                            };

                        return result;
                    }
                // Only reached for a value added to SelectAccept without a branch here, or for a
                // value cast from an undefined integer.
                default:
                    {
                        throw new NotImplementedException(String.Concat(mode, " has no implementation in SearchByCustom."));
                    }
            }
        }

        public virtual IQueryable<SearchResult> SearchByWade(
            AM6iMeasurement reference,
            CMF cmf,
            double threshold,
            Boolean updatePerceptions = true)
        {
            // Restricts candidates to AM6i measurements, the same type as the reference, and
            // forwards to the overload that takes a candidate query.
            return SearchByWade(
                reference,
                DatabaseContext.MeasurementSet.OfType<AM6iMeasurement>(),
                cmf, threshold,
                updatePerceptions);
        }

        public virtual IQueryable<SearchResult> SearchByWade(
            AM3Measurement reference,
            CMF cmf,
            double threshold,
            Boolean updatePerceptions = true)
        {
            // Restricts candidates to AM3 measurements and forwards in the same way.
            return SearchByWade(
                reference,
                DatabaseContext.MeasurementSet.OfType<AM3Measurement>(),
                cmf,
                threshold,
                updatePerceptions);
        }

        public virtual IQueryable<SearchResult> SearchByWade(
            ColorCheckerMeasurement reference,
            CMF cmf,
            double threshold,
            Boolean updatePerceptions = true)
        {
            // Restricts candidates to ColorChecker measurements and forwards in the same way.
            return SearchByWade(
                reference,
                DatabaseContext.MeasurementSet.OfType<ColorCheckerMeasurement>(),
                cmf,
                threshold,
                updatePerceptions);
        }

        public virtual IQueryable<SearchResult> SearchByDeltaEab(
            Measurement reference,
            CMF cmf,
            double threshold,
            Aggregator aggregator,
            Boolean updatePerceptions = true)
        {
            // Searches the whole measurement set with the given aggregator.
            return SearchByDeltaEab(
                reference,
                DatabaseContext.MeasurementSet,
                cmf,
                threshold,
                aggregator,
                updatePerceptions);
        }

        /// <summary>
        /// Ranks candidates by the CIE76 colour difference, which is the Euclidean distance in
        /// L*a*b*, and passes the squared threshold on, since the comparer produces squared
        /// distances. For example, a threshold of 2 becomes threshold2 = 4. Throws
        /// ArgumentNullException for a null reference, candidates or cmf.
        /// </summary>
        public virtual IQueryable<SearchResult> SearchByDeltaEab(
            Measurement reference,
            IQueryable<Measurement> candidates,
            CMF cmf,
            double threshold,
            Aggregator aggregator,
            Boolean updatePerceptions = true)
        {
            // Check parameters
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            if (candidates == null)
            {
                throw new ArgumentNullException("candidates");
            }

            if (cmf == null)
            {
                throw new ArgumentNullException("cmf");
            }

            var calculator = createCalculator(cmf);

            // Must match the hash PrepareSearch uses, since SearchByCustom reads perceptions
            // stored under it.
            int hash = cmf.GetHashCodeUniversal();
            

            // Compare function.
            Expression<Func<Compare, CompareResult>> comparer = c => new CompareResult
            {
                MeasurementID = c.Sample.MeasurementID,
                Distance2 =
                    // (L*-L_)^2 + (a*-a_)^2 + (b*-b_)^2
                    (c.Sample.L - c.Reference.L) * (c.Sample.L - c.Reference.L) +
                    (c.Sample.a - c.Reference.a) * (c.Sample.a - c.Reference.a) +
                    (c.Sample.b - c.Reference.b) * (c.Sample.b - c.Reference.b)
            };

            // Additional CandidateCandidate->Set->Perception parameters
            Func<IQueryable<Perception>, IQueryable<Perception>> predicate = null;

            // For Max and Sum, pairs outside the threshold are dropped anyway, and for Min the
            // smallest distance under the threshold always lies inside a box that encloses the
            // threshold sphere. In both cases prefiltering by the box does not change which
            // candidates match, while rows outside it never enter the join.
            if (Modes[aggregator] == SelectAccept.All || aggregator == Aggregator.Min)
            {
                // Calculate intervals
                var dL = (GeometriesBase<double>)reference.Geometries.CreateAlike<double>(threshold);
                // The half-widths for all three axes come from CreateAlike with the threshold; a
                // half-width equal to the threshold encloses every point within that ΔE*ab of the
                // reference.
                var da = (GeometriesBase<double>)reference.Geometries.CreateAlike<double>(threshold);
                var db = (GeometriesBase<double>)reference.Geometries.CreateAlike<double>(threshold);

                // The box is centred on the reference's own Lab values for each geometry, computed
                // with the same calculator.
                predicate = createBoxCIELab(reference.Geometries, calculator, dL, da, db);
            }

            // Search by the custom distance function
            return SearchByCustom(comparer, Modes[aggregator], Aggressors[aggregator], candidates, hash, calculator, threshold * threshold, reference, predicate, updatePerceptions);
        }

        public virtual IQueryable<SearchResult> SearchByDeltaEcmc(
            Measurement reference,
            CMF cmf,
            LCHweights w,
            double threshold,
            Aggregator aggregator,
            Boolean updatePerceptions = true)
        {
            // Searches the whole measurement set with the given weights and aggregator.
            return SearchByDeltaEcmc(
                reference,
                DatabaseContext.MeasurementSet,
                cmf,
                w,
                threshold,
                aggregator, updatePerceptions);
        }

         /// <summary>
         /// Ranks candidates by a weighted CMC-style difference whose scaling factors depend on the
         /// reference's Lab values for each geometry. The per-geometry factors are baked into an
         /// expression tree as constants, so the database can evaluate the distance with no extra
         /// tables. Throws ArgumentNullException for a null reference, candidates or cmf.
         /// </summary>
         public virtual IQueryable<SearchResult> SearchByDeltaEcmc(
            Measurement reference,
            IQueryable<Measurement> candidates,
            CMF cmf,
            LCHweights w,
            double threshold,
            Aggregator aggregator,
            Boolean updatePerceptions = true)
        {
            // Check parameters
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            if (candidates == null)
            {
                throw new ArgumentNullException("candidates");
            }

            if (cmf == null)
            {
                throw new ArgumentNullException("cmf");
            }

            var calculator = createCalculator(cmf);

            int hash = cmf.GetHashCodeUniversal();
            

            // Compute the necessary scaling based upon the reference
            var cmcs = new Geometries<CmcScaling>();
            // The scaling factors are computed once from the reference, so the distance for a
            // geometry always uses the reference's lightness and chroma, never the sample's.
            foreach (var kv in reference.Geometries)
            {
                Lab lab = calculator(kv.Key, kv.Value);
                cmcs.Add(kv.Key, new CmcScaling(
                    L: lab.L,
                    a: lab.a,
                    b: lab.b,
                    Cab: lab.LCh.C));
            }

            // Construct a parameter in order to dissect the geometry information.
            var c = Expression.Parameter(typeof(Compare), "c");
            // The properties are accessed by name, so renaming Sample, Reference, Geometry,
            // MeasurementID, L, a, b or C on those classes breaks this expression only when it
            // runs.
            var sample = Expression.Property(c, "Sample");
            var sampleGeo = Expression.Property(sample, "Geometry");
            var sampleId = Expression.Property(sample, "MeasurementID");
            var reference2 = Expression.Property(c, "Reference");

            // de = | [(L-L_)*Sl(G)]^2 +  [(C-C_)*Sc(G)]^2  + [(h-h_)*Sh(G)]^2 |^0.5
            // de = [ 〜d2/w^2 ]^0.5
            // d2 = (L-L_)^2 +  (C-C_)^2  +  (h-h_)^2
            Expression dL = Expression.Subtract(Expression.Property(sample, "L"), Expression.Property(reference2, "L"));
            Expression da = Expression.Subtract(Expression.Property(sample, "a"), Expression.Property(reference2, "a"));
            Expression db = Expression.Subtract(Expression.Property(sample, "b"), Expression.Property(reference2, "b"));
            // dC uses the stored C property of both perceptions, which is the chroma difference.
            Expression dC = Expression.Subtract(Expression.Property(sample, "C"), Expression.Property(reference2, "C"));
            
            // d2 is Δa^2 + Δb^2 − ΔC^2, the squared hue difference ΔH^2, which follows because
            // Δa^2 + Δb^2 equals ΔC^2 + ΔH^2.
            Expression d2 =
                Expression.Subtract(
                    Expression.Add(
                        Expression.Multiply(da, da),
                        Expression.Multiply(db, db)),
                    Expression.Multiply(dC, dC));

            // Add terms based upon geometry.
            Expression Sl = null, Sc = null, Sh = null;
            // For keys k1, k2 and k3 this builds geo == k3 ? s3 : (geo == k2 ? s2 : s1), so a row
            // whose geometry matches no key falls back to the first key's values.
            foreach (var kv in cmcs)
            {
                // Each stored constant is already squared: for w.l = 2 and Sl = 1.5 it is 9, so a
                // lightness difference of 3 contributes 9/9 = 1.
                var sl = Expression.Constant(w.l*kv.Value.Sl * (w.l * kv.Value.Sl));
                var sc = Expression.Constant(w.c*kv.Value.Sc * (w.c * kv.Value.Sc));
                var sh = Expression.Constant(w.h*kv.Value.Sh * (w.h * kv.Value.Sh));

                if (Sl == null)
                {
                    Sl = sl;
                    Sc = sc;
                    Sh = sh;
                }
                else
                {
                    Sl = Expression.Condition(Expression.Equal(sampleGeo, Expression.Constant((int)kv.Key)), sl, Sl);
                    Sc = Expression.Condition(Expression.Equal(sampleGeo, Expression.Constant((int)kv.Key)), sc, Sc);
                    Sh = Expression.Condition(Expression.Equal(sampleGeo, Expression.Constant((int)kv.Key)), sh, Sh);
                }
            }

            // We can now create a weighted Distance expression.
            var LL = Expression.Divide(Expression.Multiply(dL, dL), Sl);
            // The three terms divide each squared difference by its squared weighted scale, for
            // weights w.l, w.c and w.h.
            var CC = Expression.Divide(Expression.Multiply(dC, dC), Sc);
            var HH = Expression.Divide(d2, Sh);

            // Multiplying by w.w squared scales the whole squared distance, so the final square
            // root in Score scales by w.w. With w.w = 1 and the example term of 1 above, Distance2
            // is 1 and Score is 1.
            var ww = Expression.Multiply(Expression.Constant(w.w * w.w), Expression.Add(LL, Expression.Add(CC, HH)));

            // Compare function.
            Expression<Func<Compare, CompareResult>> weightedDeltaEcmc = Expression.Lambda<Func<Compare, CompareResult>>(
                Expression.MemberInit(
                    Expression.New(typeof(CompareResult)),
                    Expression.Bind(typeof(CompareResult).GetMember("MeasurementID")[0], sampleId),
                    Expression.Bind(typeof(CompareResult).GetMember("Distance2" )[0], ww)
                ), c);

            // Cull bounding geometries.
            Func<IQueryable<Perception>, IQueryable<Perception>> predicate = null;

            // Uses the same prefilter rule as SearchByDeltaEab, for the same reasons.
            if (Modes[aggregator] == SelectAccept.All || aggregator == Aggregator.Min)
            {
                // Calculate intervals
                var dLx = new Geometries<double>();
                var dax = new Geometries<double>();

                foreach (var kv in cmcs)
                {
                    // Solving w.w^2 * ΔL^2 / (w.l * Sl)^2 < threshold^2 for ΔL gives the
                    // half-width |threshold * Sl * w.l / w.w|; Abs keeps it positive for negative
                    // weights.
                    dLx.Add(kv.Key, Math.Abs(threshold * (kv.Value.Sl * w.l) / w.w));
                    // The a* and b* half-widths both use the chroma scaling and weight, so the
                    // same value is passed for both axes.
                    dax.Add(kv.Key, Math.Abs(threshold * (kv.Value.Sc * w.c) / w.w));
                }

                predicate = createBoxCIELab(reference.Geometries, calculator, dLx, dax, dax);
            }

            // Search by the custom distance function
            return SearchByCustom(weightedDeltaEcmc, Modes[aggregator], Aggressors[aggregator], candidates, hash, calculator, threshold * threshold, reference, predicate, updatePerceptions);
        }

        /// <summary>
        /// Returns a function that adds one Where clause per reference geometry, and each clause
        /// restricts only rows of that geometry to an open box around the reference's Lab value.
        /// Geometries missing from any of the three tolerance maps get no clause, so their rows
        /// pass unfiltered.
        /// </summary>
        protected virtual Func<IQueryable<Perception>, IQueryable<Perception>> createBoxCIELab(
            GeometriesBase<R> reference,
            Func<Geometry, R, Lab> calculator,
            GeometriesBase<double> dL,
            GeometriesBase<double> da,
            GeometriesBase<double> db)
        {
            // Collects only geometries present in all three tolerance maps, so the indexers below
            // cannot miss.
            var target = new List<GeoWeights>();
            foreach (var kv in reference)
            {
                if (dL.ContainsKey(kv.Key) && da.ContainsKey(kv.Key) && db.ContainsKey(kv.Key))
                {
                    target.Add(new GeoWeights
                    {
                        Geometry = kv.Key,
                        R = kv.Value,
                        dL = dL[kv.Key],
                        da = da[kv.Key],
                        db = db[kv.Key]
                    });
                }
            }

            // Order the geometries by tolerance
            target.Sort((a, b) => (a.dL * a.dL + a.da * a.da + a.db * a.db).CompareTo(b.dL * b.dL + b.da * b.da + b.db * b.db));

            // The Lab centres are recomputed each time the returned function runs, not when it is
            // created.
            return sel =>
            {
                // Find boundaries in L,a*,b*-space
                foreach (var geo in target)
                {
                    Lab xyz = calculator(geo.Geometry, geo.R);
                    var key = (int)geo.Geometry;

                    // For example, with a reference L of 50 and dL of 2, rows of that geometry
                    // need 48 < L < 52.
                    double minL = xyz.L - geo.dL,   maxL = xyz.L + geo.dL;
                    double mina = xyz.a - geo.da,   maxa = xyz.a + geo.da;
                    double minb = xyz.b - geo.db,   maxb = xyz.b + geo.db;

                    // When the lower L bound would be negative, it is left out, so the clause
                    // bounds L only from above.
                    if (minL < 0.0)
                    {
                        sel = sel.Where(p => p.Geometry != key ||
                                            (p.L < maxL &&
                                             mina < p.a && p.a < maxa &&
                                             minb < p.b && p.b < maxb));
                    }
                    else
                    {
                        // Rows of other geometries pass this clause because of the first disjunct,
                        // which is what lets the clauses for all geometries be chained.
                        sel = sel.Where(p => p.Geometry != key ||
                                            (minL < p.L && p.L < maxL &&
                                             mina < p.a && p.a < maxa &&
                                             minb < p.b && p.b < maxb));
                    }
                }

                return sel;
            };
        }

        #region Support for outdated ΔECMC

        /// <summary>
        /// Same structure as createBoxCIELab, but boxes each geometry in lightness, chroma and hue
        /// angle instead.
        /// </summary>
        [Obsolete("createBoxCIELCh is equally fast as createBoxCIELab")]
        protected virtual Func<IQueryable<Perception>, IQueryable<Perception>> createBoxCIELCh(
            GeometriesBase<R> reference,
            Func<Geometry, R, Lab> calculator,
            GeometriesBase<double> dL,
            GeometriesBase<double> dC,
            GeometriesBase<double> dH)
        {
            var target = new List<GeoWeights>();
            foreach (var kv in reference)
            {
                if (dL.ContainsKey(kv.Key) && dC.ContainsKey(kv.Key) && dH.ContainsKey(kv.Key))
                {
                    target.Add(new GeoWeights
                    {
                        Geometry = kv.Key,
                        R = kv.Value,
                        dL = dL[kv.Key],
                        dC = dC[kv.Key],
                        dH = dH[kv.Key]
                    });
                }
            }

            // Orders the geometries by the squared magnitude of their tolerances, smallest first,
            // so the tightest boxes are added to the query first.
            target.Sort((a,b) => (a.dL*a.dL + a.dC*a.dC + a.dH*a.dH).CompareTo(b.dL*b.dL + b.dC*b.dC + b.dH*b.dH));

            return sel =>
            {          
                // Find minimum boundaries in individual geometries
                foreach (var geo in target)
                {
                    // The box is centred on the reference's LCh values for this geometry.
                    LCh xyz = calculator(geo.Geometry, geo.R).LCh;
                    var key = (int)geo.Geometry;

                    double minL = xyz.L - geo.dL, maxL = xyz.L + geo.dL;
                    double minC = xyz.C - geo.dC,    maxC = xyz.C + geo.dC;

                    // When the chroma interval reaches zero, all hues lie inside it, so the clause
                    // bounds only L and C and leaves hue open.
                    if (minC < 0.0)
                    {
                        if (minL < 0.0)
                        {
                            sel = sel.Where(p => p.Geometry != key || (p.L < maxL && p.C < maxC));
                        }
                        else
                        {
                            sel = sel.Where(p => p.Geometry != key || (minL < p.L && p.L < maxL && p.C < maxC));
                        }
                    }
                    else
                    {
                        // Converts the hue tolerance into an angle around the reference hue with
                        // atan2(dH, C), scaled by 360/π.
                        double Δh = Math.Abs(Math.Atan2(geo.dH, xyz.C)) * (360.0 / Math.PI);
                        double minh = xyz.h - Δh, maxh = xyz.h + Δh;

                        // There are 3 cases : 
                        // (1) The luminance is less than zero and the chromatance is greater than zero.
                        // (2) The luminance is greater than zero and the hue is in the range [-ΔH, +ΔH]
                        // (3) Neither
                        // Additionally a boolean modifier must be employed to handle the special
                        // case when the hue angle is out of bounds. 
                        if (minL < 0)
                        {
                            // When the interval dips below 0 degrees, it wraps, so the clause
                            // accepts hues above minh + 360 or below maxh; for example, a centre
                            // of 5 with Δh of 10 accepts h > 355 or h < 15.
                            if (minh < 0)
                            {
                                sel = sel.Where(p => p.Geometry != key || (p.L < maxL && minC < p.C && p.C < maxC && (minh + 360 < p.h || p.h < maxh)));
                            }
                            else if (maxh > 360)
                            {
                                sel = sel.Where(p => p.Geometry != key || (p.L < maxL && minC < p.C && p.C < maxC && (minh < p.h || p.h < maxh - 360)));
                            }
                            else
                            {
                                sel = sel.Where(p => p.Geometry != key || (p.L < maxL && minC < p.C && p.C < maxC && minh < p.h && p.h < maxh));
                            }
                        }
                        else
                        {
                            // Same three hue cases as above, with the lower L bound kept because
                            // minL is not negative.
                            if (minh < 0)
                            {
                                sel = sel.Where(p => p.Geometry != key || (minL < p.L && p.L < maxL && minC < p.C && p.C < maxC && (minh + 360 < p.h || p.h < maxh)));
                            }
                            else if (maxh > 360)
                            {
                                sel = sel.Where(p => p.Geometry != key || (minL < p.L && p.L < maxL && minC < p.C && p.C < maxC && (minh < p.h || p.h < maxh - 360)));
                            }
                            else
                            {
                                sel = sel.Where(p => p.Geometry != key || (minL < p.L && p.L < maxL && minC < p.C && p.C < maxC && minh < p.h && p.h < maxh));
                            }
                        }
                    }
                }

                return sel;
            };
        }
        #endregion

        /// <summary>
        /// This is evaluated lazily, with one database query per id in the given order. Duplicate
        /// ids yield the same measurement more than once. An id with no measurement is skipped, as
        /// Find skips it.
        /// </summary>
        public override IEnumerable<Measurement> FindMany(params int[] id)
        {
            foreach (var item in id)
            {
                // Each id runs its own FirstOrDefault query with IncludeAll applied, so the result
                // always comes from the database and not from entities the context already tracks.
                var measurement = DatabaseContext
                    .MeasurementSet
                    .IncludeAll()
                    .FirstOrDefault(r => r.ID == item);
                if (measurement != null) yield return measurement;
            }
        }
    }
}
