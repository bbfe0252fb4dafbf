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
        /// AM6i, BYK-mac i and CALLABEX readings move between their typed sets, so the three
        /// must share one geometry set.
        /// </summary>
        [Fact]
        public void AM6iBykmaciAndCallabexShareGeometries()
        {
            var am6i = AM6iFactory.Create(1, 2, 3, 4, 5, 6);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, new BYKmaci<int>(am6i).Select(g => g.Value).OrderBy(v => v));
            Assert.Equal(new[] { -15, 15, 25, 45, 75, 110 }, new CALLABEX<int>(am6i).Keys.Select(g => g.AspecularAngle).OrderBy(a => a));
        }
    }
}
