using System.Linq;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Extensions;
using SELROTEC.GALMEREX.Fractal.Instruments;
using Xunit;

namespace Fractal.Tests.Instruments
{
    /// <summary>
    /// The assessment families on measurements the factories create: TaDiff, the OCC checks,
    /// AUDI2000/VALVIVIA, the aircraft Y values, gloss calculation and the Lab conversions.
    /// </summary>
    public class AssessmentTests
    {
        private static GeometriesBase<R> Flat(SpectrophotometerType type, double value, int shiftedAngle = 0, double shift = 0)
        {
            var geometries = new Geometries<R>();
            foreach (var g in type)
                geometries.Add(g.Key, new R(0, g.Value, Enumerable.Repeat(g.Key.AspecularAngle == shiftedAngle ? value + shift : value, g.Value.Count).ToArray()));
            return geometries;
        }

        private static BYKmaciMeasurement Byk(double value, float glints25, int shiftedAngle = 0, double shift = 0)
        {
            return new BYKmaciMeasurement("p", "1", true, new BYKmaci<R>(Flat(new BYKmaciFactory(), value, shiftedAngle, shift)),
                1f, 2f, glints25, 1f, 1f, 3f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, null);
        }

        private static CALLABEXMeasurement Callabex(float glints25)
        {
            return new CALLABEXMeasurement("p", "1", true, new CALLABEX<R>(Flat(new CALLABEXFactory(), 0.3)),
                1f, 2f, glints25, 1f, 1f, 3f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, null, null, null, null, null);
        }

        /// <summary>
        /// TaDiff is the weighted mean of the Wade colour difference and the texture differences:
        /// with equal colour, one glint-25 unit costs the glint-25 weight over the weight sum
        /// (0.19 / 1.0), and two diffuse-coarseness units on the AM6i cost 2 x 0.25.
        /// </summary>
        [Fact]
        public void TaDiffWeighsTextureAgainstColour()
        {
            Assert.Equal(0.19, Byk(0.3, 2f).TaDiff(Byk(0.3, 3f)), 9);
            Assert.Equal(0.19, Callabex(2f).TaDiff(Callabex(3f)), 9);
            Assert.True(Byk(0.3, 2f, 45, 0.05).TaDiff(Byk(0.3, 2f)) > 0);

            var geos = new AM6i<R>(Flat(new AM6iFactory(), 0.3));
            var a = new AM6iMeasurement("a", "1", true, geos, 1f, 0f, 1f, 1f, 1f);
            var b = new AM6iMeasurement("b", "1", true, geos, 3f, 0f, 1f, 1f, 1f);
            Assert.Equal(0.5, a.TaDiff(b), 9);
        }

        /// <summary>
        /// AUDI2000 and VALVIVIA give zero for identical readings and a difference only where the
        /// sample departs from the reference.
        /// </summary>
        [Fact]
        public void Audi2000AndValviviaMarkTheDepartingGeometry()
        {
            var cmf = CMF.D65_10.GetRanged(AM6iFactory.Range);
            var reference = new AM6i<XYZ>(Flat(new AM6iFactory(), 0.3).XYZ(cmf));
            var sample = new AM6i<XYZ>(Flat(new AM6iFactory(), 0.3, 75, 0.05).XYZ(cmf));

            var audi = sample.AUDI2000(reference, LCHweights.Empty);
            var valvivia = sample.VALVIVIA2000(reference, LCHweights.Empty);

            Assert.All(reference.AUDI2000(reference, LCHweights.Empty), g => Assert.Equal(0, g.Value, 12));
            Assert.True(audi[AM6iFactory.Geo75] > 0 && valvivia[AM6iFactory.Geo75] > 0);
            Assert.Equal(0, audi[AM6iFactory.Geo45], 12);
            Assert.Equal(0, valvivia[AM6iFactory.Geo25], 12);
        }

        /// <summary>
        /// Identical sample and reference pass the OCC solid, effect and powder checks, solid with
        /// the standard (ASTM) CMFs of the default version and with the CIE ones of 2021.
        /// </summary>
        [Fact]
        public void OccChecksPassIdenticalPanels()
        {
            var panel = Byk(0.3, 2f);
            Assert.True(panel.OCCsolid(panel, 0));
            Assert.True(panel.OCCsolid(panel, 0, OccSolidFdVersion.OccSolidFd2021));
            Assert.True(panel.OCCeffect(panel));
            Assert.True(panel.OCCeffectPowder(panel));
            var callabex = Callabex(2f);
            Assert.True(callabex.OCCsolid(callabex, 0, OccSolidFdVersion.OccSolidFd2021));
            Assert.True(callabex.OCCeffect(callabex));
            Assert.True(callabex.OCCeffectPowder(callabex));
        }

        /// <summary>
        /// The aircraft brightness values are linear maps of the diffuse Y: a flat 30 % BYK-mac i
        /// reading gives the Diffuse/8 estimate 34 %, so Y = 34 under any observer.
        /// </summary>
        [Fact]
        public void AircraftYValuesMapTheDiffuseY()
        {
            var panel = Byk(0.3, 2f);
            Assert.Equal(34, panel.EmbraerY(), 6);
            Assert.Equal(0.954752696 * 34 + 0.253287722, panel.BoeingY(), 6);
            Assert.Equal(0.985928051 * 34 - 4.310742379, panel.AirbusY(), 6);
            var am3 = new AM3Measurement("p", "1", true, new AM3<R>(Flat(new AM3Factory(), 0.3)));
            Assert.Equal(0.985928051 * am3.EmbraerY() - 4.310742379, am3.AirbusY(), 1);
        }

        [Fact]
        public void GlossCorrectionRoundTrips()
        {
            Assert.Equal(40, GlossCalculationExtensions.Gloss60(GlossCalculationExtensions.GlossCorrectionFactor(40)), 3);
            Assert.Equal(12.5, GlossCalculationExtensions.GetAnGlossFromAnGlossCorrection(GlossCalculationExtensions.GetAnGlossCorrection(12.5)), 6);
            Assert.IsType<SF600ExFactory>(new SF600InFactory().GetExcludedSpectrophotometerType());
        }

        /// <summary>
        /// The Muse Lab fit and its closed-form inverse give back the AM6i 45-degree XYZ.
        /// </summary>
        [Fact]
        public void MuseLabInvertsToTheAm6iXyz()
        {
            var am6i = new AM6i<R>(Flat(new AM6iFactory(), 0.3, 45, 0.1));
            var xyz = ((GeometriesBase<R>)am6i).XYZ(CMF.D65_10.GetRanged(AM6iFactory.Range))[AM6iFactory.Geo45];

            var back = am6i.ToMuseLabD65_10().ToAM6iXYZD65_10();

            Assert.Equal(xyz.X, back.X, 6);
            Assert.Equal(xyz.Y, back.Y, 6);
            Assert.Equal(xyz.Z, back.Z, 6);
        }
    }
}
