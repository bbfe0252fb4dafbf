using System;
using System.Collections.Generic;
using System.Linq;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Extensions;
using SELROTEC.GALMEREX.Fractal.Helper;
using Xunit;
using Range = SELROTEC.GALMEREX.Fractal.Range;

namespace Fractal.Tests.Colorimetry
{
    public class ColorimetryJobTests
    {
        static readonly Range R400 = new Range(400, 31, 10);
        static readonly Geometry Geo45 = new Geometry(45, 0, 0, 10, false);

        static R Spectrum(Func<int, double> f, Range range = default) =>
            new R(0, Range.IsEmpty(range) ? R400 : range, (Range.IsEmpty(range) ? R400 : range).Select(f).ToArray());

        static Lab Lab(double L, double a, double b) => new Lab(L, a, b, CMF.D65_10);

        /// <summary>
        /// Resampling a spectrum onto the same step with another phase (405 nm -> 400 nm grid)
        /// interpolates instead of copying the values 5 nm off; a linear spectrum stays linear.
        /// </summary>
        [Fact]
        public void ResampleShiftedGrid()
        {
            var r = Spectrum(w => w / 1000.0, new Range(405, 31, 10)).GetRanged(R400);
            Assert.Equal(0.405, r[0], 9);
            for (int i = 1; i < 31; i++)
                Assert.Equal(R400[i] / 1000.0, r[i], 9);
            var half = Spectrum(w => 0.5).XYZ(Geo45, CMF.D65_10);
            Assert.Equal(CMF.D65_10.GetRanged(R400).White.Z / 2, half.Z, 9);
        }

        /// <summary>
        /// Resampling onto a coarser multiple step keeps each target value at its own wavelength,
        /// off the source grid (415 nm at 20 nm) or starting before the source (400 nm on 410 nm).
        /// </summary>
        [Fact]
        public void ResampleCoarserShiftedGrid()
        {
            var off = new Range(415, 15, 20);
            var r = Spectrum(w => w / 1000.0).GetRanged(off);
            for (int i = 0; i < off.Count; i++)
                Assert.Equal(off[i] / 1000.0, r[i], 9);
            var before = new Range(400, 16, 20);
            r = Spectrum(w => w / 1000.0, new Range(410, 30, 10)).GetRanged(before);
            for (int i = 1; i < before.Count - 1; i++)
                Assert.Equal(before[i] / 1000.0, r[i], 9);
        }

        /// <summary>
        /// XYZ through every coordinate class and back gives the XYZ again.
        /// </summary>
        [Fact]
        public void ConversionsRoundTrip()
        {
            var xyz = new XYZ(35, 30, 25, CMF.D65_10);
            var spaces = new Dictionary<string, Coordinate>
            {
                ["Lab"] = xyz.Lab, ["LCh"] = xyz.LCh, ["Luv"] = xyz.Luv, ["Lxy"] = xyz.Lxy, ["Yxy"] = xyz.Yxy,
                ["Yuv"] = xyz.Yuv, ["UVW"] = xyz.UVW, ["HunterLab"] = xyz.HunterLab, ["RGB"] = xyz.RGB,
                ["HSI"] = xyz.HSI, ["HSL"] = xyz.HSL, ["HSV"] = xyz.HSV, ["Lab9"] = xyz.Lab9, ["Lab00"] = xyz.Lab00,
                ["HSV>HSL"] = xyz.HSV.HSL, ["HSL>HSV"] = xyz.HSL.HSV,
            };
            foreach (var space in spaces)
            {
                var back = space.Value.XYZ;
                Assert.True(Math.Abs(back.X - 35) + Math.Abs(back.Y - 30) + Math.Abs(back.Z - 25) < 1e-4, space.Key + ": " + back);
                Assert.Same(CMF.D65_10, back.CMF);
            }
            Assert.Equal(116 * Math.Cbrt(0.3) - 16, xyz.Lab.L, 9);
            Assert.Equal(100, CMF.D65_10.White.HunterLab.L, 9);
            Assert.Equal(0, CMF.D65_10.White.Luv.u, 9);
            // Near black (Y/Yn below 216/24389) L* is linear: 24389/27 * 0.005.
            var dark = new XYZ(0.45, 0.5, 0.55, CMF.D65_10);
            Assert.Equal(4.516481, dark.Lab.L, 6);
            Assert.Equal(0.5, dark.Lab.XYZ.Y, 9);
            Assert.Equal(0.45, dark.Lab.XYZ.X, 9);
        }

        /// <summary>
        /// OSA-UCS: the grey of the D65/10 white chromaticity with Y0 = 30 is the origin
        /// (L = j = g = 0); the DIN99 spaces put the white at L99 = 100.
        /// </summary>
        [Fact]
        public void UniformSpacesReferencePoints()
        {
            var w = CMF.D65_10.White;
            double s = w.X + w.Y + w.Z, x = w.X / s, y = w.Y / s;
            var Y = 30 / (4.4934 * x * x + 4.3034 * y * y - 4.276 * x * y - 1.3744 * x - 2.5643 * y + 1.8103);
            Conversions.XYZ2Ljg(new XYZ(w.X * Y / 100, Y, w.Z * Y / 100, CMF.D65_10), out var L, out var j, out var g, out var C);
            Assert.Equal(0, L, 3);
            Assert.Equal(0, j, 2);
            Assert.Equal(0, g, 2);
            Assert.Equal(0, C, 2);
            // Each DIN99 variant maps the white (L* = 100) to L99 = 100 on the neutral axis.
            Assert.Equal(100, w.Lab9.L, 2);
            Conversions.Lab2Lab9b(w.Lab, out L, out j, out g);
            Assert.Equal(100, L, 2);
            Conversions.Lab2Lab9o(w.Lab, out L, out j, out g);
            Assert.Equal(100, L, 2);
            Conversions.XYZ2Lab9c(w, out L, out j, out g);
            Assert.Equal(100, L, 2);
            Assert.Equal(0, j, 9);
            Conversions.XYZ2Lab9d(w, out L, out j, out g);
            Assert.Equal(100, L, 2);
            Assert.Equal(0, j, 9);
        }

        /// <summary>
        /// A per-geometry set sums its CMC differences, each geometry with its own weights; a
        /// geometry without weights makes the sum undefined.
        /// </summary>
        [Fact]
        public void PerGeometryWade()
        {
            var g2 = new Geometry(45, 30, 0, 10, false);
            var sample = new Geometries<Lab> { { Geo45, Lab(73, 25, -18) }, { g2, Lab(60.4626, -34.1751, 39.4387) } };
            var reference = new Geometries<Lab> { { Geo45, Lab(50, 2.5, 0) }, { g2, Lab(60.2574, -34.0099, 36.2677) } };
            var w = new Geometries<LCHweights> { { Geo45, new LCHweights(1, 2, 1, 1) }, { g2, new LCHweights(1, 2, 1, 1) } };
            Assert.Equal(37.92328 + 1.42049, sample.Wade(reference, w), 4);
            Assert.True(double.IsNaN(sample.Wade(reference, new Geometries<LCHweights> { { Geo45, LCHweights.Empty } })));
        }

        /// <summary>
        /// CIEDE2000 against published test pairs (Sharma, Wu and Dalal 2005), through the
        /// list comparison as well.
        /// </summary>
        [Theory]
        [InlineData(50.0000, 2.6772, -79.7751, 50.0000, 0.0000, -82.7485, 2.0425)]
        [InlineData(50.0000, 0.0000, 0.0000, 50.0000, -1.0000, 2.0000, 2.3669)]
        [InlineData(50.0000, 2.5000, 0.0000, 73.0000, 25.0000, -18.0000, 27.1492)]
        [InlineData(60.2574, -34.0099, 36.2677, 60.4626, -34.1751, 39.4387, 1.2644)]
        [InlineData(2.0776, 0.0795, -1.1350, 0.9033, -0.0636, -0.5514, 0.9082)]
        public void DeltaE2000(double L1, double a1, double b1, double L2, double a2, double b2, double expected)
        {
            Assert.Equal(expected, (Lab(L2, a2, b2) - Lab(L1, a1, b1)).dE2000(LCHweights.Empty), 4);
            var list = new[] { Lab(L2, a2, b2), new Lab(L2, a2, b2, CMF.A_10) } - Lab(L1, a1, b1);
            Assert.Equal(1, list.Count);
            Assert.Equal(expected, list.dE2000(LCHweights.Empty).Max, 4);
        }

        /// <summary>
        /// CIE94 and CMC(2:1), weighted by the reference (standard) as the standards say;
        /// expected values from the published formulas.
        /// </summary>
        [Fact]
        public void DeltaE94AndCmc()
        {
            var d = Lab(73, 25, -18) - Lab(50, 2.5, 0);
            Assert.Equal(34.68916, d.dE94(LCHweights.Empty), 4);
            Assert.Equal(37.92328, d.dEcmc(new LCHweights(1, 2, 1, 1)), 4);
            d = Lab(60.4626, -34.1751, 39.4387) - Lab(60.2574, -34.0099, 36.2677);
            Assert.Equal(1.39099, d.dE94(LCHweights.Empty), 4);
            Assert.Equal(1.42049, d.dEcmc(new LCHweights(1, 2, 1, 1)), 4);
        }

        /// <summary>
        /// Colours of two different CMFs do not compare; colours from spectra of one range do,
        /// because they carry the one ranged CMF.
        /// </summary>
        [Fact]
        public void CmfMismatch()
        {
            Assert.Throws<ArgumentException>(() => new Lab(50, 0, 0, CMF.A_10) - Lab(50, 0, 0));
            var a = Spectrum(w => 0.3).XYZ(Geo45, CMF.D65_10).Lab;
            var b = Spectrum(w => 0.31).XYZ(Geo45, CMF.D65_10).Lab;
            Assert.True((a - b).dEab() > 0);
        }

        /// <summary>
        /// A pair matched under D65/10 (the second differs by a metameric black) has a
        /// metamerism index under A/10 equal to its colour difference under A/10.
        /// </summary>
        [Fact]
        public void MetamerismIndex()
        {
            var w = ((Spectrum[])CMF.D65_10.GetRanged(R400)).Select(s => s.ToArray()).ToArray();
            var black = R400.Select(l => Math.Cos((l - 400) / 25.0)).ToArray();
            // Gram-Schmidt: take the parts along the three weight functions out of the perturbation.
            var basis = new List<double[]>();
            foreach (var v in w)
            {
                var u = (double[])v.Clone();
                foreach (var e in basis)
                {
                    var p = u.Zip(e, (x, y) => x * y).Sum();
                    for (int i = 0; i < u.Length; i++) u[i] -= p * e[i];
                }
                var n = Math.Sqrt(u.Sum(x => x * x));
                basis.Add(u.Select(x => x / n).ToArray());
            }
            foreach (var e in basis)
            {
                var p = black.Zip(e, (x, y) => x * y).Sum();
                for (int i = 0; i < black.Length; i++) black[i] -= p * e[i];
            }
            var reference = Spectrum(l => 0.5);
            var sample = new R(0, R400, black.Select(x => 0.5 + 0.2 * x).ToArray());
            Assert.Equal(0, (sample.XYZ(Geo45, CMF.D65_10).Lab - reference.XYZ(Geo45, CMF.D65_10).Lab).dEab(), 9);
            var underA = (sample.XYZ(Geo45, CMF.A_10).Lab - reference.XYZ(Geo45, CMF.A_10).Lab).dEab();
            Assert.True(underA > 0.5);
            Assert.Equal(underA, Compair<XYZ>.MI(sample, reference, CMF.D65_10, CMF.A_10, Geo45), 9);
        }

        /// <summary>
        /// CIE whiteness of the perfect white is 100 and of (Y 85, x 0.31, y 0.32) is
        /// 85 + 800 (0.3138 - 0.31) + 1700 (0.3310 - 0.32); ASTM E313 yellowness of the perfect
        /// white is 0; the coefficients are chosen by the CMF name, none for A/10.
        /// </summary>
        [Fact]
        public void WhitenessAndYellowness()
        {
            Assert.Equal(100, CMF.D65_10.White.Yxy.WhitenessCieChina(), 9);
            Assert.Equal(106.74, new Yxy(85, 0.31, 0.32, CMF.D65_10).WhitenessCieChina(), 1);
            Assert.Equal(0, CMF.D65_10.White.Yellowness_ASTM_E313_00(), 1);
            Assert.Equal(0, CMF.StdOneD65_10_10.White.Yellowness_ASTM_E313_00(), 1);
            Assert.True(double.IsNaN(CMF.A_10.White.Yellowness_ASTM_E313_00()));
        }

        /// <summary>
        /// ASTM E1360 yellowness takes real cube roots: the dark XYZ (10, 9, 4), OSA-UCS Y0 below
        /// 30, gives 3.0616 as the formula does, beside 7.9414 of (70, 75, 30).
        /// </summary>
        [Fact]
        public void YellownessE1360DarkColour()
        {
            Assert.Equal(3.0616, new XYZ(10, 9, 4, CMF.D65_10).Yellowness_ASTM_E1360(), 4);
            Assert.Equal(7.9414, new XYZ(70, 75, 30, CMF.D65_10).Yellowness_ASTM_E1360(), 4);
        }

        /// <summary>
        /// CIECAM02 forward and inverse on the worked example of CIE 159:2004.
        /// </summary>
        [Fact]
        public void Ciecam02WorkedExample()
        {
            var vc = new ColorAppearance.CIECAM02vc(new XYZ(98.88, 90.00, 32.03, CMF.D65_10), 200, 18, ColorAppearance.CIECAM02vc.Surround.Average);
            var color = ColorAppearance.CIECAM02(new XYZ(19.31, 23.93, 10.14, CMF.D65_10), vc);
            Assert.Equal(48.0314, color.J, 3);
            Assert.Equal(38.7789, color.C, 3);
            Assert.Equal(191.0452, color.h, 3);
            Assert.Equal(183.1240, color.Q, 3);
            Assert.Equal(38.7789, color.M, 3);
            Assert.Equal(46.0177, color.s, 3);
            var back = ColorAppearance.CIECAM02(color);
            Assert.Equal(19.31, back.X, 3);
            Assert.Equal(23.93, back.Y, 3);
            Assert.Equal(10.14, back.Z, 3);
            // A yellow past the spectrum locus: its blue response falls below 0.1 and keeps its sign.
            var yellow = ColorAppearance.CIECAM02(new ColorAppearance.CIECAM02color(20, 120, 90, 0, 0, 0, vc));
            Assert.Equal(7.287, yellow.X, 3);
            Assert.Equal(-0.335, yellow.Z, 3);
        }

        /// <summary>
        /// Colour group from the three bands of a spectrum (only the short band high is blue);
        /// grey shade from L* at 45°.
        /// </summary>
        [Fact]
        public void Classify()
        {
            Assert.Equal(ColorGroup.Blue, Spectrum(l => l < 480 ? 0.8 : 0.1).ColorGroup());
            // Y = 19 % gives L* = 50.7, in the band 50..75.
            Assert.Equal(GreyShade.GreyShade4, GreyShade.CalculateGreyShade(new Geometries<R> { { Geo45, Spectrum(l => 0.19) } }));
        }

        /// <summary>
        /// Flop index 2.69 (L15 - L110)^1.11 / L45^0.86, and the covariance of coordinates.
        /// </summary>
        [Fact]
        public void FlopIndexAndCovariance()
        {
            var set = new Geometries<Lab>
            {
                { new Geometry(45, 30, 0, 10, false), Lab(100, 0, 0) },
                { Geo45, Lab(50, 0, 0) },
                { new Geometry(45, 65, 180, 10, false), Lab(20, 0, 0) },
            };
            Assert.Equal(12.0522453, set.FlopIndex(), 6);
            var cov = new List<Lab> { Lab(1, 2, 0), Lab(3, 6, 1), Lab(5, 4, 2) }.Covariance();
            Assert.Equal(4, cov[0, 0], 9);
            Assert.Equal(2, cov[0, 1], 9);
            Assert.Equal(2, cov[1, 0], 9);
            Assert.Equal(1, cov[2, 2], 9);
            Assert.Equal(1, cov[1, 2], 9);
        }
    }
}
