/*
 * Searches stored measurements for those close to a reference by the Wade difference, a CMC ΔE
 * computed per geometry with instrument-specific weights. The public overloads take the weights of
 * each measurement type from its factory and pass them to one protected core. The core turns the
 * reference into expression trees on a shared Compare parameter: a compiled comparer per geometry
 * for the perception update, and one combined distance for the database query. It also gives
 * per-geometry LCh box half-widths, derived from the threshold, for culling candidates. Distances
 * are squared throughout, so the threshold is passed on squared.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal.Data.Repositories
{
    public partial class MeasurementRepository
    {
        /// <summary>
        /// Each overload differs only in the factory whose Wade weights it uses.
        /// </summary>
        public virtual IQueryable<SearchResult> SearchByWade(
            AM6iMeasurement reference,
            IQueryable<AM6iMeasurement> candidates,
            CMF cmf,
            double threshold,
            Boolean updatePerceptions = true)
        {
            return SearchByWade(reference, candidates, new AM6iFactory().Wade.Value, cmf, threshold, updatePerceptions);
        }

        public virtual IQueryable<SearchResult> SearchByWade(
            AM3Measurement reference,
            IQueryable<AM3Measurement> candidates,
            CMF cmf,
            double threshold,
            Boolean updatePerceptions = true)
        {
            return SearchByWade(reference, candidates, new AM3Factory().Wade.Value, cmf, threshold, updatePerceptions);
        }

        public virtual IQueryable<SearchResult> SearchByWade(
            ColorCheckerMeasurement reference,
            IQueryable<ColorCheckerMeasurement> candidates,
            CMF cmf,
            double threshold,
            Boolean updatePerceptions = true)
        {
            return SearchByWade(reference, candidates, new ColorCheckerFactory().Wade.Value, cmf, threshold, updatePerceptions);
        }

        /// <summary>
        /// This searches by the Wade difference: the sum over the geometries of the CMC ΔE, each
        /// geometry with its own instrument weights and the reference's CMC scaling. threshold
        /// bounds the sum, so every single geometry must stay below it as well (Sum aggregation,
        /// All mode), and the LCh box culls candidates per geometry. Score is the Wade difference.
        /// </summary>
        protected virtual IQueryable<SearchResult> SearchByWade(
            Measurement reference,
            IQueryable<Measurement> candidates,
            GeometriesBase<LCHweights> weights,
            CMF cmf,
            double threshold,
            Boolean updatePerceptions)
        {
            // All three inputs are required, but weights is not checked; it must contain every
            // geometry of the reference, or the indexer below fails.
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
            // The CMF's hash goes to both the perception update and the search, together with the
            // calculator built from the same CMF.
            int hash = cmf.GetHashCodeUniversal();
            // Sum selects the matching entries of Aggressors and Modes used in both calls below.
            const Aggregator aggregator = Aggregator.Sum;

            // All the expressions are built on this one parameter instance, which is needed for
            // them to be combined into one lambda and compiled.
            var c = Expression.Parameter(typeof(Compare), "c");
            var sampleGeo = Expression.Property(Expression.Property(c, "Sample"), "Geometry");

            // Per geometry: the comparer for UpdatePerceptionsX, the distance for the database
            // query (G3 ? d3 : (G2 ? d2 : d1), as in SearchByDeltaEcmc) and the box half-widths.
            var comparers = new Geometries<Func<Compare, CompareResult>>();
            var dL = new Geometries<double>();
            var dC = new Geometries<double>();
            var dH = new Geometries<double>();
            Expression distance = null;

            foreach (var kv in reference.Geometries)
            {
                LCHweights w = weights[kv.Key];
                Lab lab = calculator(kv.Key, kv.Value);
                // The CMC scaling comes from the reference's Lab only, so every candidate is
                // judged against the same S_L, S_C and S_H.
                var cmc = new CmcScaling(L: lab.L, a: lab.a, b: lab.b, Cab: lab.LCh.C);

                Expression d2 = WeightedDeltaEcmc2(c, w, cmc);
                comparers.Add(kv.Key, CompareBy(c, d2).Compile());
                // The first geometry becomes the innermost else branch. With three geometries G1,
                // G2 and G3 the result is G3 ? d3 : (G2 ? d2 : d1), so a sample matching no later
                // geometry gets d1.
                distance = distance == null ? d2 : Expression.Condition(Expression.Equal(sampleGeo, Expression.Constant((int)kv.Key)), d2, distance);

                // One term alone must satisfy w²·ΔL²/(l·S_L)² ≤ threshold², giving |ΔL| ≤
                // threshold·l·S_L/w; for example, threshold 2, S_L 1.5, l 1 and w 2 give 1.5. Abs
                // keeps the half-width non-negative.
                dL.Add(kv.Key, Math.Abs(threshold * (cmc.Sl * w.l) / w.w));
                dC.Add(kv.Key, Math.Abs(threshold * (cmc.Sc * w.c) / w.w));
                dH.Add(kv.Key, Math.Abs(threshold * (cmc.Sh * w.h) / w.w));
            }

            if (updatePerceptions)
            {
                SaveChanges();

                // The comparers are compiled per geometry for in-memory use, while the search
                // below gets the distance as an untranslated expression.
                UpdatePerceptionsX(reference, candidates, hash, calculator, Aggressors[aggregator].Compile(), comparers, threshold * threshold);

                SaveChanges();
            }

#pragma warning disable 618
            // createBoxCIELCh is marked obsolete, so warning 618 is silenced for this call only.
            var predicate = createBoxCIELCh(reference.Geometries, calculator, dL, dC, dH);
#pragma warning restore 618

            // false is passed as the last argument because the perceptions were already updated
            // above, when requested.
            return SearchByCustom(CompareBy(c, distance), Modes[aggregator], Aggressors[aggregator], candidates, hash, calculator, threshold * threshold, reference, predicate, false);
        }

        /// <summary>
        /// w.w² · (ΔL²/(l·S_L)² + ΔC²/(c·S_C)² + ΔH²/(h·S_H)²), the squared weighted CMC ΔE of one
        /// geometry, with ΔH² = Δa² + Δb² − ΔC².
        /// </summary>
        private static Expression WeightedDeltaEcmc2(ParameterExpression c, LCHweights w, CmcScaling cmc)
        {
            var sample = Expression.Property(c, "Sample");
            var reference = Expression.Property(c, "Reference");
            Expression dL = Expression.Subtract(Expression.Property(sample, "L"), Expression.Property(reference, "L"));
            Expression da = Expression.Subtract(Expression.Property(sample, "a"), Expression.Property(reference, "a"));
            Expression db = Expression.Subtract(Expression.Property(sample, "b"), Expression.Property(reference, "b"));
            Expression dC = Expression.Subtract(Expression.Property(sample, "C"), Expression.Property(reference, "C"));
            // ΔH² is derived rather than measured; it can come out slightly negative through
            // rounding, since nothing clamps it.
            Expression dH2 = Expression.Subtract(Expression.Add(Expression.Multiply(da, da), Expression.Multiply(db, db)), Expression.Multiply(dC, dC));

            // The divisors are folded into constants when the tree is built, so the query computes
            // only the differences of the sample and the reference.
            var LL = Expression.Divide(Expression.Multiply(dL, dL), Expression.Constant(w.l * cmc.Sl * (w.l * cmc.Sl)));
            var CC = Expression.Divide(Expression.Multiply(dC, dC), Expression.Constant(w.c * cmc.Sc * (w.c * cmc.Sc)));
            var HH = Expression.Divide(dH2, Expression.Constant(w.h * cmc.Sh * (w.h * cmc.Sh)));

            // For example, w.w 1, l 2, S_L 1 and ΔL 1 with no chroma or hue difference give
            // 1·(1/4) = 0.25.
            return Expression.Multiply(Expression.Constant(w.w * w.w), Expression.Add(LL, Expression.Add(CC, HH)));
        }

        private static Expression<Func<Compare, CompareResult>> CompareBy(ParameterExpression c, Expression distance2)
        {
            // Builds c => new CompareResult { MeasurementID = c.Sample.MeasurementID, Distance2 =
            // distance2 }; GetMember(...)[0] throws if either member is missing.
            return Expression.Lambda<Func<Compare, CompareResult>>(
                Expression.MemberInit(
                    Expression.New(typeof(CompareResult)),
                    Expression.Bind(typeof(CompareResult).GetMember("MeasurementID")[0], Expression.Property(Expression.Property(c, "Sample"), "MeasurementID")),
                    Expression.Bind(typeof(CompareResult).GetMember("Distance2")[0], distance2)),
                c);
        }
    }
}
