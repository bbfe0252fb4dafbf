using System.Collections.Generic;
using System.IO;
using System.Linq;
using ColorExtensions = AN.Drivers.SelveRa.ColorCalculations.ColorExtensions;
using ReflectionInfo = AN.Drivers.SelveRa.ColorCalculations.ReflectionInfo;
using AN.Drivers.SelveRa.Info;
using SELROTEC.GALMEREX.Fractal;
using Xunit;

namespace Fractal.Tests.Colorimetry
{
    public class CmfTests
    {
        static readonly Geometry Geo = new Geometry(45, 0, 0, 10, false);

        /// <summary>
        /// The perfect diffuser under D65/10° has the CIE white point 94.81 / 100 / 107.32; the
        /// result of R.XYZ carries the ranged CMF, handed out once per range.
        /// </summary>
        [Fact]
        public void PerfectWhiteUnderD65_10()
        {
            var white = CMF.D65_10.White;
            Assert.Equal(94.81, white.X, 2);
            Assert.Equal(100, white.Y, 9);
            Assert.Equal(107.32, white.Z, 2);

            var range = new Range(400, 31, 10);
            var xyz = new R(0, range, Enumerable.Repeat(1.0, 31).ToArray()).XYZ(Geo, CMF.D65_10);
            Assert.Same(CMF.D65_10.GetRanged(range), xyz.CMF);
            Assert.Equal(94.761, xyz.X, 3);
            Assert.Equal(100, xyz.Y, 9);
            Assert.Equal(107.268, xyz.Z, 3);
        }

        /// <summary>
        /// D65/10° ranged to 400–700 nm at 20 nm gives the weights the SelveRa driver holds as a
        /// table.
        /// </summary>
        [Fact]
        public void RangedWeightsMatchSelveRaTable()
        {
            var info = new ReflectionInfo(8, new List<double>(new double[16]), new SelveRaRange(SelveRaRange.RangeStep.w20nm, SelveRaRange.RangeWidth.w400to700));
            var expected = ColorExtensions.GetWeights(info);
            var actual = (Spectrum[])CMF.D65_10.GetRanged(new Range(400, 16, 20));
            for (int c = 0; c < 3; c++)
                for (int i = 0; i < 16; i++)
                    Assert.Equal(expected[c][i], actual[c][i], 4);
        }

        /// <summary>
        /// A colour written and read back through the stream contexts carries the canonical
        /// ranged CMF, so it still compares with colours computed in this process.
        /// </summary>
        [Fact]
        public void DecodedColourKeepsCanonicalCmf()
        {
            var cmf = CMF.A_10.GetRanged(new Range(400, 31, 10));
            var lab = new Lab(50, 10, -20, cmf);
            var stream = new MemoryStream();
            var encoder = new EncodeContext(stream);
            encoder.Encode(lab);
            encoder.Flush();
            stream.Position = 0;
            var decoded = new DecodeContext(stream).Decode<Lab>();
            Assert.Same(cmf, decoded.CMF);
            Assert.Equal(-20, decoded.b);
            Assert.Equal(0, (decoded - lab).dEab());
        }

        /// <summary>
        /// A serializable type that is neither registered nor streamable goes through the
        /// BinaryFormatter fallback of the contexts, and the stream stays in step after it.
        /// </summary>
        [Fact]
        public void BinaryFormatterFallbackRoundTrip()
        {
            var stream = new MemoryStream();
            var encoder = new EncodeContext(stream);
            encoder.Encode(new List<double> { 1.5, -2 });
            encoder.Encode(new Range(400, 31, 10));
            encoder.Flush();
            stream.Position = 0;
            var decoder = new DecodeContext(stream);
            Assert.Equal(new List<double> { 1.5, -2 }, decoder.Decode<List<double>>());
            Assert.Equal(new Range(400, 31, 10), decoder.Decode<Range>());
        }

        /// <summary>
        /// Swapping the byte order of a Single or a Double reverses its bytes.
        /// </summary>
        [Fact]
        public void SwapEndiannessReversesBytes()
        {
            Assert.Equal(4.6006E-41f, SELROTEC.GALMEREX.Fractal.Helper.Bit.SwapEndianness(1f));
            Assert.Equal(3.03865194161e-319, SELROTEC.GALMEREX.Fractal.Helper.Bit.SwapEndianness(1.0));
        }
    }
}
