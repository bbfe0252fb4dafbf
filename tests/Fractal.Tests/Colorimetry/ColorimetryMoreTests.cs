using System;
using System.Linq;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Extensions;
using Xunit;

namespace Fractal.Tests.Colorimetry
{
    public class ColorimetryMoreTests
    {
        static Lab Lab(double L, double a, double b) => new Lab(L, a, b, CMF.D65_10);
        static LCh LCh(double L, double C, double h) => new LCh(L, C, h, CMF.D65_10);

        /// <summary>
        /// Absolute values by the published definitions: CIE 15 u′v′, L*u*v*, U*V*W* (u = u′,
        /// v = 2v′/3, W* = 25 Y^1/3 − 17); Hunter Lab with Ka = 175/198.04 (Xn + Yn), Kb = 70/218.11
        /// (Yn + Zn); IEC 61966-2-1 sRGB (grey 128 is Y = 21.586 %); HSV/HSL/HSI of pure red and of
        /// the usual table example (0.628, 0.643, 0.142); a′ of Sharma's CIEDE2000 pair 1.
        /// </summary>
        [Fact]
        public void ConversionsAgainstDefinitions()
        {
            var w = CMF.D65_10.White;
            double s = w.X + 15 * w.Y + 3 * w.Z, un = 4 * w.X / s, vn = 9 * w.Y / s, u = un + 0.01, v = vn - 0.005;
            // Y = 8 at u′, v′: X = 9Y u′/4v′, Z = Y (12 − 3u′ − 20v′)/4v′.
            var c = new XYZ(8 * 9 * u / (4 * v), 8, 8 * (12 - 3 * u - 20 * v) / (4 * v), CMF.D65_10);
            Assert.Equal(u, c.Yuv.u, 9);
            Assert.Equal(v, c.Yuv.v, 9);
            Assert.Equal(9 * u / (6 * u - 16 * v + 12), c.Yxy.x, 9);
            Assert.Equal(4 * v / (6 * u - 16 * v + 12), c.Yxy.y, 9);
            double L = 116 * Math.Cbrt(0.08) - 16;
            Assert.Equal(L, c.Luv.L, 9);
            Assert.Equal(13 * L * 0.01, c.Luv.u, 9);
            Assert.Equal(13 * L * -0.005, c.Luv.v, 9);
            Assert.Equal(33, c.UVW.W, 9);
            Assert.Equal(4.29, c.UVW.U, 9);
            Assert.Equal(-1.43, c.UVW.V, 9);
            double sy = Math.Sqrt(0.08);
            Assert.Equal(100 * sy, c.HunterLab.L, 9);
            Assert.Equal(175 / 198.04 * (w.X + w.Y) * (c.X / w.X - 0.08) / sy, c.HunterLab.a, 9);
            Assert.Equal(70 / 218.11 * (w.Y + w.Z) * (0.08 - c.Z / w.Z) / sy, c.HunterLab.b, 9);

            foreach (var (t, rgb) in new[] { (1.0, 255.0), (0.2158605, 128.0) })
            {
                var grey = new XYZ(w.X * t, w.Y * t, w.Z * t, CMF.D65_10).RGB;
                Assert.Equal(rgb, grey.R, 2);
                Assert.Equal(rgb, grey.G, 2);
                Assert.Equal(rgb, grey.B, 2);
            }
            var red = new RGB(255, 0, 0, CMF.D65_10);
            Assert.Equal((0.0, 1.0, 1.0), (red.HSV.H, red.HSV.S, red.HSV.V));
            Assert.Equal((0.0, 1.0, 0.5), (red.HSL.H, red.HSL.S, red.HSL.L));
            Assert.Equal((0.0, 1.0, 1 / 3.0), (red.HSI.H, red.HSI.S, red.HSI.I));
            var olive = new RGB(0.628 * 255, 0.643 * 255, 0.142 * 255, CMF.D65_10);
            Assert.Equal(61.8, olive.HSV.H, 1);
            Assert.Equal(0.779, olive.HSV.S, 3);
            Assert.Equal(0.643, olive.HSV.V, 9);
            Assert.All(Enumerable.Repeat(olive, Manifest.ConversionsParallelLimit).ToList().HSV(), hsv => Assert.Equal(0.643, hsv.V, 9));
            Assert.Equal(0.638, olive.HSL.S, 3);
            Assert.Equal(0.3925, olive.HSL.L, 9);
            Assert.Equal(61.5, olive.HSI.H, 1);
            Assert.Equal(0.699, olive.HSI.S, 3);
            Assert.Equal(0.471, olive.HSI.I, 9);

            Assert.Equal(2.6774, Lab(50, 2.6772, -79.7751).Lab00.a, 4);
        }

        /// <summary>
        /// BFD (Luo and Rigg 1987): between two greys only the lightness term is left, and the BFD
        /// lightness is 54.6 log10(Y + 1.5) − 9.6 (about 100 at the white); at one hue and lightness
        /// only ΔC/D_C, D_C = 0.035 C̄/(1 + 0.00365 C̄) + 0.521.
        /// </summary>
        [Fact]
        public void BfdGreyPair()
        {
            static double Y(double L) => 100 * Math.Pow((L + 16) / 116, 3);
            Assert.Equal(54.6 * Math.Log10((Y(60) + 1.5) / (Y(50) + 1.5)), (Lab(60, 0, 0) - Lab(50, 0, 0)).BFD(LCHweights.Empty), 6);
            Assert.Equal(10 / (0.035 * 25 / (1 + 0.00365 * 25) + 0.521), (Lab(50, 30, 0) - Lab(50, 20, 0)).BFD(LCHweights.Empty), 6);
            Assert.Equal(0, (Lab(50, 20, -30) - Lab(50, 20, -30)).BFD(LCHweights.Empty), 9);
        }

        /// <summary>
        /// BFD hue terms of Luo and Rigg (1987): T′ has +0.049 cos(4h̄ + 114°) and R_H begins
        /// −0.260 cos(h̄ − 308°); a pure hue step shows T′, a hue and chroma step R_H. BFD2 takes
        /// the same T′ and R_H with its own D_C. The hue difference is signed and, with the mean
        /// hue, taken the shorter way round, so either colour may be the reference and 355° to 5°
        /// is a step across 0°.
        /// </summary>
        [Theory]
        [InlineData(30, 100, 30, 90, 7.31211, 9.67497)]
        [InlineData(50, 240, 60, 250, 6.98543, 7.90333)]
        [InlineData(60, 250, 50, 240, 6.98543, 7.90333)]
        [InlineData(40, 100, 30, 90, 10.29217, 12.99723)]
        [InlineData(40, 355, 35, 5, 6.20364, 7.68450)]
        [InlineData(35, 5, 40, 355, 6.20364, 7.68450)]
        public void BfdHueTerms(double C1, double h1, double C2, double h2, double bfd, double bfd2)
        {
            var d = LCh(50, C1, h1) - LCh(50, C2, h2);
            Assert.Equal(bfd, d.BFD(LCHweights.Empty), 4);
            Assert.Equal(bfd2, d.BFD2(LCHweights.Empty), 4);
        }

        /// <summary>
        /// LCD, AUDI95 and AUDI2000nf have no published reference values here: identical colours
        /// give 0, the parametric lightness factor divides a lightness difference, and AUDI95's
        /// tolerances widen towards the gloss (15° below 45° below 110°), as in DIN 6175-2.
        /// </summary>
        [Fact]
        public void FormulasWithoutReferenceValues()
        {
            var geo = new Geometry(45, 0, 0, 10, false);
            foreach (var (a, b) in new[] { (0.0, 0.0), (30.0, 10.0), (-20.0, 40.0), (5.0, -35.0) })
            {
                var d = Lab(50, a, b) - Lab(50, a, b);
                Assert.Equal(0, d.LCD(LCHweights.Empty), 9);
                Assert.Equal(0, d.AUDI95(geo), 9);
                Assert.Equal(0, d.AUDI2000nf(LCHweights.Empty), 9);
            }
            var dL = Lab(51, 30, 10) - Lab(50, 30, 10);
            Assert.Equal(dL.AUDI95(geo) / 2, dL.AUDI95(geo, 2, 1, 1, 1, 1), 9);
            Assert.Equal(dL.AUDI2000nf(LCHweights.Empty) / 2, dL.AUDI2000nf(new LCHweights(1, 2, 1, 1)), 9);
            var byAngle = new[] { new Geometry(45, 30, 0, 10, false), geo, new Geometry(45, 65, 180, 10, false) }
                .Select(g => (new[] { Lab(51, 2, 1) } - Lab(50, 2, 1)).AUDI95(g).Max).ToArray();
            Assert.True(byAngle[0] < byAngle[1] && byAngle[1] < byAngle[2], string.Join(" ", byAngle));
        }

        /// <summary>
        /// LCD reads the reference hue in degrees: the pair LCh(51, 32, h + 2) − LCh(50, 30, h)
        /// turned by 0.0001° across 0°/360° keeps its difference, and turned by 0.5° at 90° it
        /// changes by little, the hue weight being 1 - 0.03 cos(h + 60°) ... - 0.07 cos(4h - 45°).
        /// </summary>
        [Fact]
        public void LcdHueInDegrees()
        {
            double Lcd(double h) => (LCh(51, 32, h + 2) - LCh(50, 30, h)).LCD(LCHweights.Empty);
            Assert.Equal(Lcd(0), Lcd(359.9999), 1e-4);
            Assert.Equal(Lcd(90), Lcd(90.5), 0.05);
        }

        /// <summary>
        /// ΔE_GP of a pure hue step at LCh(50, 30, 90) grows in proportion to the step: the hue
        /// term is a first power, as the lightness and chroma terms.
        /// </summary>
        [Theory]
        [InlineData(1, 0.368)]
        [InlineData(4, 1.460)]
        public void DeltaEgpHueStep(double dh, double expected)
        {
            Assert.Equal(expected, (LCh(50, 30, 90 + dh) - LCh(50, 30, 90)).dEgp(), 3);
        }

        /// <summary>
        /// ΔH*ab takes its sign the short way round the hue circle: 358° to 2° is 4° anticlockwise,
        /// positive, and back again negative; |ΔH*ab| = 2 C sin(2°).
        /// </summary>
        [Fact]
        public void DeltaHabSignAcrossZero()
        {
            double dH = 60 * Math.Sin(Math.PI / 90);
            Assert.Equal(dH, (LCh(50, 30, 2) - LCh(50, 30, 358)).dHab(), 9);
            Assert.Equal(-dH, (LCh(50, 30, 358) - LCh(50, 30, 2)).dHab(), 9);
        }

        /// <summary>
        /// The signed hue differences of MIcmc (CMC ΔH) and ΔH*uv go the shorter way round: 358° to
        /// 2° is the same turn as 8° to 12°, and a Luv step across ±180° has the sign of the same
        /// step turned by 90°.
        /// </summary>
        [Fact]
        public void HueSignsAcrossTheCut()
        {
            Assert.Equal(0.09822, (LCh(50, 30, 2) - LCh(50, 30, 358)).MIcmc(LCh(50, 30, 12) - LCh(50, 30, 8), LCHweights.Empty), 5);
            static double dHuv(double u1, double v1, double u2, double v2) =>
                new Compair<Luv>(new Luv(50, u1, v1, CMF.D65_10), new Luv(50, u2, v2, CMF.D65_10)).dHuv();
            Assert.Equal(-2, dHuv(-30, 1, -30, -1), 9);
            Assert.Equal(-2, dHuv(1, 30, -1, 30), 9);
        }

        /// <summary>
        /// ECCA 52 / ISO 105-A06 standard depth B = √Y (10 C a(φ) − 10) + k, k = 19, 29, 41, 56, 73:
        /// the white (C = 0, Y = 100) gives k − 100; with Y = 1 and 10 C = 1, B − k + 10 = a(φ), one
        /// continuous curve over the hue (the zones' cubics join within the tables' rounding).
        /// </summary>
        [Fact]
        public void EccaStandardDepth()
        {
            var w = CMF.D65_10.White.Yxy;
            var depths = w.StandardColorDepth();
            double[] k = { 19, 29, 41, 56, 73 };
            for (int m = 0; m < 5; m++)
            {
                Assert.Equal(k[m] - 100, depths[m], 6);
                var previous = double.NaN;
                for (int i = 0; i <= 3600; i++)
                {
                    var phi = i * Math.PI / 1800;
                    var a = new Yxy(1, w.x + 0.1 * Math.Cos(phi), w.y + 0.1 * Math.Sin(phi), CMF.D65_10).StandardColorDepth(m) - k[m] + 10;
                    Assert.True(a > 0 && !(Math.Abs(a - previous) > 0.1), $"method {m} at {i / 10.0}°: {previous} -> {a}");
                    previous = a;
                }
            }
        }

        /// <summary>
        /// ECCA colour categories: light near-neutral 1, light pale 2, mid pale 3, strong 4.
        /// </summary>
        [Fact]
        public void EccaCategory()
        {
            Assert.Equal(EccaColorCategory.Category1, CMF.D65_10.White.ToEccaColorCategory());
            Assert.Equal(EccaColorCategory.Category2, Lab(70, 5, 15).XYZ.ToEccaColorCategory());
            Assert.Equal(EccaColorCategory.Category3, Lab(50, 10, 15).XYZ.ToEccaColorCategory());
            Assert.Equal(EccaColorCategory.Category4, Lab(40, 45, 30).XYZ.ToEccaColorCategory());
        }

        /// <summary>
        /// Running figures of {2, 4, 4, 4, 5, 5, 7, 9} (mean 5, Σd² 32, Σd³ 42, Σd⁴ 356) one value
        /// at a time, merged from two parts and with a large batch added (three copies: the same
        /// population figures); the running sequences against two-pass figures of each prefix.
        /// </summary>
        [Fact]
        public void RunningStatistics()
        {
            double[] x = { 2, 4, 4, 4, 5, 5, 7, 9 }, y = { 1, 3, 2, 5, 4, 6, 8, 7 };
            var running = new Statistics();
            foreach (var v in x)
                running.Add(v);
            var batch = new Statistics(x);
            batch.Add(x.Concat(x).ToArray());
            foreach (var st in new[] { running, new Statistics(new Statistics(x.Take(3)), new Statistics(x.Skip(3))), batch })
            {
                Assert.Equal(5, st.Mean, 12);
                Assert.Equal(4, st.VarianceP, 12);
                Assert.Equal(42.0 / 8 / 8, st.SkewnessP, 12);
                Assert.Equal(356.0 / 8 / 16, st.KurtosisP, 12);
            }
            // G1 = √(n(n − 1))/(n − 2) g1; G2 = [(n + 1) n (n − 1) Σd⁴/(Σd²)² − 3 (n − 1)²]/((n − 2)(n − 3)).
            Assert.Equal(Math.Sqrt(56) / 6 * 42 / 64, x.RunningSkewness().Last(), 12);
            Assert.Equal((504 * 356 / 1024.0 - 147) / 30, x.RunningKurtosis().Last(), 12);
            var variance = x.RunningVariance().ToArray();
            var average = x.RunningAverage().ToArray();
            var covariance = x.RunningCovariance(y).ToArray();
            for (int n = 2; n <= 8; n++)
            {
                double mx = x.Take(n).Average(), my = y.Take(n).Average();
                Assert.Equal(mx, average[n - 1], 12);
                Assert.Equal(x.Take(n).Sum(v => (v - mx) * (v - mx)) / (n - 1), variance[n - 1], 12);
                Assert.Equal(x.Take(n).Zip(y, (a, b) => (a - mx) * (b - my)).Sum() / (n - 1), covariance[n - 1], 12);
            }
            // Median, top percentile and Pearson r = Σdxdy / √(ΣdxΣdy) = 31 / √(32 · 42).
            Assert.Equal(2.5, new double[] { 2, 3, 1, 4 }.Median());
            Assert.Equal(9, Statistics.Percentile(x, 100));
            Assert.Equal(31 / Math.Sqrt(32 * 42), new Statistics.Regression(x, y).Correlation, 12);
        }

        /// <summary>Mod is the modulus x − m floor(x/m): 7 mod 4 = 3, −1 mod 4 = 3, 5.5 mod 4 = 1.5.</summary>
        [Fact]
        public void MatrixModIsTheModulus()
        {
            var mod = new Matrix(new[] { 7.0, -1.0, 5.5 }).Mod(4);
            Assert.Equal((3.0, 3.0, 1.5), (mod[0, 0], mod[0, 1], mod[0, 2]));
        }

        /// <summary>
        /// An ADCS shifted by an ADCS difference is not read as Lab: as ADCS.Lab, it reports that
        /// the ADCS conversion is not available.
        /// </summary>
        [Fact]
        public void AdcsShiftIsNotReadAsLab()
        {
            var sample = new ADCS(1, 2, 3, CMF.D65_10);
            var delta = new ADCS(2, 2, 2, CMF.D65_10) - new ADCS(1, 1, 1, CMF.D65_10);
            Assert.Throws<NotSupportedException>(() => sample + delta);
            Assert.Throws<NotSupportedException>(() => sample - delta);
        }
    }
}
