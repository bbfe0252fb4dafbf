/*
 * Checks the colour-difference searches of the measurement repository against figures computed in
 * memory. Fan builds AM6i measurements whose six geometry spectra sit at controlled levels. Labs
 * converts each geometry to Lab under one CMF, and Aggregate reduces per-geometry distances the
 * way each Aggregator value is expected to. The tests store measurements through a context from
 * DataTestBase.Open and run searches. They then compare the repository's matches, scores and
 * stored perception rows with what the same Lab values give in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Data.Repositories;
using SELROTEC.GALMEREX.Fractal.Extensions;
using SELROTEC.GALMEREX.Fractal.Instruments;
using Xunit;
using Aggregator = SELROTEC.GALMEREX.Fractal.Data.Repositories.MeasurementRepository.Aggregator;

namespace Fractal.Tests.Data
{
    public class ColourSearchTests : DataTestBase
    {
        /// <summary>
        /// One colour matching function serves storage, search and the expected values, so stored
        /// perceptions and in-memory Labs are comparable; its universal hash is also the perception
        /// set key checked in the last test.
        /// </summary>
        static readonly CMF Cmf = CMF.D65_10;

        /// <summary>An AM6i measurement whose geometries grow lighter by spread each (the last by last more).</summary>
        static AM6iMeasurement Fan(string name, double level, double spread, double last = 0)
        {
            // Geometry k gets level + spread·k, plus last on k = 5 only. For example, Fan("odd",
            // 0.30, 0.02, 0.06) gives 0.30, 0.32, 0.34, 0.36, 0.38 and 0.46, against the
            // reference's 0.40 at the last geometry. The tilt is fixed at 0.2.
            var r = Enumerable.Range(0, 6).Select(k => Spectrum(AM6iFactory.Range, level + spread * k + (k == 5 ? last : 0), 0.2)).ToArray();
            return new AM6iMeasurement(name, "AM6i-7", true, AM6iFactory.Create(r[0], r[1], r[2], r[3], r[4], r[5]));
        }

        static Geometries<Lab> Labs(Measurement m)
        {
            var labs = new Geometries<Lab>();
            // Each spectrum goes to XYZ for its own geometry key and the shared CMF, then through
            // Coordinate to Lab, kept under the same key so candidate and reference Labs can be
            // paired geometry by geometry.
            foreach (var kv in m.Geometries) labs.Add(kv.Key, ((Coordinate)kv.Value.XYZ(kv.Key, Cmf)).Lab);
            return labs;
        }

        /// <summary>
        /// Expected reduction of per-geometry distances d; any member without its own case falls to
        /// the default, the root of the sum of squares. For d = {3, 4}: Min 3, Max 4, Sum 7, Mean
        /// 3.5, MS 12.5, RMS about 3.54, default 5.
        /// </summary>
        static double Aggregate(Aggregator aggregator, double[] d)
        {
            switch (aggregator)
            {
                case Aggregator.Min: return d.Min();
                case Aggregator.Max: return d.Max();
                case Aggregator.Sum: return d.Sum();
                case Aggregator.Mean: return d.Average();
                case Aggregator.RMS: return Math.Sqrt(d.Average(x => x * x));
                case Aggregator.MS: return d.Average(x => x * x);
                default: return Math.Sqrt(d.Sum(x => x * x));
            }
        }

        /// <summary>
        /// One row per Aggregator enum value, so the theory runs once for each, including any
        /// member that reaches the default branch of Aggregate.
        /// </summary>
        public static IEnumerable<object[]> Aggregators()
        {
            return Enum.GetValues(typeof(Aggregator)).Cast<object>().Select(a => new[] { a });
        }

        [Theory]
        [MemberData(nameof(Aggregators))]
        public void SearchesByDeltaEabAndDeltaEcmc(Aggregator aggregator)
        {
            // The same weights go to the repository search and to the expected CMC distance, so
            // both sides use identical weights.
            var w = new LCHweights(1, 2, 1, 1);
            using (var context = Open())
            {
                var repository = context.GetMeasurementRepository();
                // Reference levels run 0.30 to 0.40 in steps of 0.02 over the six geometries.
                var reference = Fan("ref", 0.30, 0.02);
                // "odd" matches the reference but for one geometry beyond the threshold.
                var candidates = new[] { Fan("near", 0.305, 0.021), Fan("mid", 0.31, 0.024), Fan("far", 0.5, 0.02), Fan("odd", 0.30, 0.02, 0.06) };
                // The reference is stored too, but the wanted list is built only from candidates,
                // so the name comparison below requires the search to leave the reference itself
                // out.
                repository.AddRange(candidates.Concat(new[] { reference }));
                repository.SaveChanges();
                // Perceptions are built for the stored measurements under Cmf before searching;
                // five measurements of six geometries give the 30 rows counted next.
                repository.PrepareSearch(Cmf);
                Assert.Equal(30, context.PerceptionSet.Count());

                var refLabs = Labs(reference);
                // Expected score: the distance between each geometry's Lab and the reference Lab
                // at the same geometry, reduced by the theory's aggregator.
                Func<Measurement, Func<Lab, Lab, double>, double> expected = (m, d) =>
                    Aggregate(aggregator, Labs(m).Select(kv => d(kv.Value, refLabs[kv.Key])).ToArray());
                Func<Lab, Lab, double> eab = (s, r) => (s - r).dEab();
                Func<Lab, Lab, double> ecmc = (s, r) => (s - r).dEcmc(w);

                // Both searches use threshold 3.0 and the theory's aggregator, and are checked by
                // the same rules with their own distance function.
                foreach (var search in new[] {
                    new { Results = repository.SearchByDeltaEab(reference, Cmf, 3.0, aggregator).ToList(), Distance = eab },
                    new { Results = repository.SearchByDeltaEcmc(reference, Cmf, w, 3.0, aggregator).ToList(), Distance = ecmc } })
                {
                    // Which candidates pass depends on aggregator and distance, so the wanted set
                    // is computed, not fixed; NotEmpty keeps the comparison from passing vacuously
                    // when nothing matches.
                    var want = candidates.Where(m => expected(m, search.Distance) < 3.0).ToList();
                    Assert.NotEmpty(want);
                    // Both sides are sorted by name, so the order in which the search returns
                    // results does not matter.
                    Assert.Equal(want.Select(m => m.Name).OrderBy(n => n), search.Results.Select(r => r.Match.Name).OrderBy(n => n));
                    // Each score must equal the in-memory aggregate to six decimal places.
                    foreach (var result in search.Results)
                        Assert.Equal(expected(result.Match, search.Distance), result.Score, 6);
                }
            }
        }

        [Fact]
        public void SearchesByWadeWithEachInstrumentsWeights()
        {
            using (var context = Open())
            {
                var repository = context.GetMeasurementRepository();
                // Spectrum builders over each instrument's own range; the AM3 and ColorChecker
                // measurements below step their three geometries by 0.02, as Fan does.
                Func<double, R> am = level => Spectrum(AM3Factory.Range, level, 0.2);
                Func<double, R> cc = level => Spectrum(ColorCheckerFactory.Range, level, 0.2);
                var am6i = new[] { Fan("ref", 0.30, 0.02), Fan("near", 0.302, 0.021), Fan("far", 0.4, 0.02) };
                // The index is in the name: am3-0 is the reference, am3-1 the near one, am3-2 the
                // far one at 0.4.
                var am3 = new[] { 0.30, 0.302, 0.4 }.Select((l, i) => new AM3Measurement("am3-" + i, "AM3-1", true, AM3Factory.Create(am(l), am(l + 0.02), am(l + 0.04)))).ToArray();
                var colorChecker = new[] { 0.30, 0.302, 0.4 }.Select((l, i) => new ColorCheckerMeasurement("cc-" + i, "CC-1", true, ColorCheckerFactory.Create(cc(l), cc(l + 0.02), cc(l + 0.04)))).ToArray();
                // All nine measurements share one database, yet each search below must return just
                // the near measurement of its own kind.
                repository.AddRange(am6i.Concat<Measurement>(am3).Concat(colorChecker));
                repository.SaveChanges();

                // Each entry pairs a reference with the weights expected for its instrument: the
                // Wade values of the AM6i and AM3 factories, and ColorChecker's Wade2005 set.
                var searches = new[] {
                    new { Near = (Measurement)am6i[1], Reference = (Measurement)am6i[0], Weights = (GeometriesBase<LCHweights>)new AM6iFactory().Wade.Value, Results = repository.SearchByWade(am6i[0], Cmf, 2.0).ToList() },
                    new { Near = (Measurement)am3[1], Reference = (Measurement)am3[0], Weights = (GeometriesBase<LCHweights>)new AM3Factory().Wade.Value, Results = repository.SearchByWade(am3[0], Cmf, 2.0).ToList() },
                    new { Near = (Measurement)colorChecker[1], Reference = (Measurement)colorChecker[0], Weights = (GeometriesBase<LCHweights>)ColorCheckerFactory.Wade2005, Results = repository.SearchByWade(colorChecker[0], Cmf, 2.0).ToList() } };
                foreach (var search in searches)
                {
                    // The expected score is the Wade difference between the near measurement's
                    // Labs and the reference's Labs under those weights.
                    double wade = Labs(search.Near).Wade(Labs(search.Reference), search.Weights);
                    // The near measurement must differ from the reference and still fall under the
                    // 2.0 threshold, or the match checks would prove nothing.
                    Assert.InRange(wade, 0.01, 2.0);
                    // There must be exactly one match, the near one; neither the reference nor the
                    // far measurement may appear.
                    Assert.Same(search.Near, search.Results.Single().Match);
                    Assert.Equal(wade, search.Results.Single().Score, 6);
                }
            }
        }

        [Fact]
        public void PerceptionsAreStoredOncePerMeasurementAndCmf()
        {
            using (var context = Open())
            {
                var measurements = context.GetMeasurementRepository();
                // Preparing again for the same CMF after saving b must add only b's rows; the A_10
                // call then fills a second set for AM6i measurements.
                measurements.Save(Fan("a", 0.3, 0.02));
                measurements.PrepareSearch(Cmf);
                measurements.Save(Fan("b", 0.3, 0.02));
                measurements.PrepareSearch(Cmf);
                measurements.PrepareSearch<AM6iMeasurement>(CMF.A_10);

                var perceptions = new PerceptionRepository(context);
                // Perception rows carry the CMF's universal hash in Set, which separates one CMF's
                // rows from another's.
                int hash = Cmf.GetHashCodeUniversal();
                // Two measurements times six geometries give 12 rows per CMF, and two CMFs give 24
                // in all.
                Assert.Equal(12, perceptions.Count(p => p.Set == hash));
                Assert.Equal(24, perceptions.Count());

                var a = measurements.GetByParameters("a").Single();
                var stored = perceptions.GetAll(p => p.Set == hash && p.MeasurementID == a.ID).ToList();
                var lab = Labs(a)[AM6iFactory.Geo45];
                var geo45 = stored.Single(p => p.Geometry == (int)AM6iFactory.Geo45);
                // Stored L and hue of the 45 geometry must match the in-memory Lab to nine
                // decimals.
                Assert.Equal(lab.L, geo45.L, 9);
                Assert.Equal(lab.LCh.h, geo45.h, 9);

                // Dropping the A_10 rows leaves 12; one row added under set value 7 brings the
                // count to 13, so rows with an arbitrary set value are stored alongside them.
                perceptions.Remove(p => p.Set != hash);
                perceptions.Add(new Perception(7, a.ID, (int)AM6iFactory.Geo45, lab));
                perceptions.SaveChanges();
                Assert.Equal(13, perceptions.Count());
            }
        }
    }
}
