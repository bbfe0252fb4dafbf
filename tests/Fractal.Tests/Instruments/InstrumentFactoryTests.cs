using System;
using System.Linq;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Instruments;
using Xunit;

namespace Fractal.Tests.Instruments
{
    public class InstrumentFactoryTests
    {
        /// <summary>
        /// A factory is found by its name among all registered instrument types (each of which
        /// must construct), and the measurement it creates carries that name and the factory's
        /// range on every geometry.
        /// </summary>
        [Theory]
        [InlineData("AM3", 31)]
        [InlineData("AM6i", 31)]
        [InlineData("BYK-mac i", 31)]
        [InlineData("AutomatchicVision", 31)]
        [InlineData("CALLABEX", 31)]
        [InlineData("Xrite MA60", 35)]
        [InlineData("ColorChecker", 16)]
        [InlineData("ColorChecker Diffuse/8\u00b0In", 16)]
        [InlineData("Spectro2GuideIn", 31)]
        [InlineData("Spectro2GuideEx", 31)]
        public void FactoryFoundByNameCreatesItsMeasurement(string name, int points)
        {
            var factory = name.ToSpectrophotometerType();
            Assert.NotNull(factory);

            var geometries = new Geometries<R>();
            foreach (var geometry in factory.Keys)
                geometries.Add(geometry, new R(0, factory.GetRange(), Enumerable.Repeat(0.3, points).ToArray()));
            var measurement = factory.CreateMeasurement("sample", "1", true, geometries);

            Assert.Equal(name, measurement.InstrumentType);
            Assert.All(measurement.Geometries, g => Assert.Equal(points, g.Value.Range.Count));
            Assert.Contains(SpectrophotometerType.Guess(geometries), t => t.ToString() == name);
        }

        /// <summary>
        /// A d/8 type has the sphere geometry of its Ex or Diffuse/8°In siblings, so Guess on a
        /// set read on a sibling offers it too.
        /// </summary>
        [Theory]
        [InlineData("Selvera 800 Ex", "Selvera SF600 Ex")]
        [InlineData("AM6i Diffuse/8\u00b0In", "AM3 Diffuse/8\u00b0In")]
        public void GuessOffersD8TypeForItsSiblingsSphere(string sibling, string name)
        {
            var geometries = new Geometries<int>();
            foreach (var geometry in sibling.ToSpectrophotometerType().Keys)
                geometries.Add(geometry, 0);
            Assert.Contains(SpectrophotometerType.Guess(geometries), t => t.ToString() == name);
        }

        /// <summary>
        /// AM6i, BYK-mac i and CALLABEX readings move between their typed sets, so the three
        /// must share one geometry set; lookups by aspecular angle expect +25/45/110 on the
        /// ColorChecker.
        /// </summary>
        [Fact]
        public void AM6iBykmaciAndCallabexShareGeometries()
        {
            var am6i = AM6iFactory.Create(1, 2, 3, 4, 5, 6);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, new BYKmaci<int>(am6i).Select(g => g.Value).OrderBy(v => v));
            // A set filled partly through the indexer is still the same set.
            var copy = new Geometries<int> { { am6i.Keys.First(), 1 } };
            foreach (var g in am6i.Skip(1)) copy[g.Key] = g.Value;
            Assert.True(copy.Is(new BYKmaci<int>(am6i)));
            Assert.Equal(new[] { -15, 15, 25, 45, 75, 110 }, new CALLABEX<int>(am6i).Keys.Select(g => g.AspecularAngle).OrderBy(a => a));
            Assert.Equal(new[] { 25, 45, 110 }, ColorCheckerFactory.Geometries.Select(g => g.AspecularAngle));
        }

        /// <summary>
        /// ReCreate re-wraps a set of the same geometries and refuses another set; Convert turns
        /// a multi-angle reading into the Diffuse/8 type ((R45 + R75) / 2 + 0.04) and gives null
        /// for a type it does not convert; Guess finds every type with that geometry set.
        /// </summary>
        [Fact]
        public void ReCreateConvertAndGuessFollowTheGeometrySet()
        {
            var flat = new R(0, AM6iFactory.Range, Enumerable.Repeat(0.3, 31).ToArray());
            var am6i = AM6iFactory.Create(flat, flat, flat, flat, flat, flat);

            Assert.IsType<BYKmaci<R>>(new BYKmaciFactory().ReCreate(am6i));
            Assert.Throws<ArgumentException>(() => new AM3Factory().ReCreate(am6i));

            var d8 = new AM6iDiffuse8InFactory().Convert((GeometriesTyped<R>)am6i, 0);
            Assert.All(d8[AM6iDiffuse8InFactory.Geo], v => Assert.Equal(0.34, v, 9));
            Assert.Null(new AM6iFactory().Convert(new BYKmaci<R>(am6i), 0));

            Streamable.RegisterAllInstruments(); // every type registers when first constructed
            Assert.Equal(new[] { "AM6i", "BYK-mac i", "CALLABEX" }, SpectrophotometerType.Guess(am6i).Select(t => t.ToString()).OrderBy(n => n));
        }
    }
}
