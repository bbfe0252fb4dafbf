/*
 * Checks ConvertMeasurement across instrument pairs, plus the refusal paths and the UpdatePanels
 * and MaisaiMeasurement helpers. Flat builds a source measurement through the source type's own
 * CreateMeasurement, so the object has the concrete measurement class that a reading of that
 * instrument would have. The theory converts that measurement and checks four things: the
 * instrument type, that name and tags carry over, the geometry set, and each value. A value is
 * checked either against the row's number or, for NaN rows, against a plausibility band. The later
 * tests work at panel level, and on the error message UpdatePanels returns instead of throwing.
 */
using System;
using System.Linq;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Instruments;
using Xunit;

namespace Fractal.Tests.Instruments
{
    /// <summary>
    /// Every conversion route of MeasurementConversionFactory, run through ConvertMeasurement from
    /// a measurement the source factory creates. The Berns-Petersen coefficients are identity
    /// placeholders, so a flat 30 % reading stays 30 % on those routes; the Diffuse/8 estimates
    /// give (R45 + R75) / 2 + 0.04.
    /// </summary>
    public class MeasurementConversionTests
    {
        /// <summary>
        /// Enumerating a type yields geometry-to-range pairs, so every R gets the range that
        /// geometry declares and is filled with one constant value. The instrument id "7" and the
        /// flag true are fixed, because only the name and tags are compared after conversion.
        /// </summary>
        private static Measurement Flat(SpectrophotometerType type, double value)
        {
            var geometries = new Geometries<R>();
            foreach (var geometry in type)
                geometries.Add(geometry.Key, new R(0, geometry.Value, Enumerable.Repeat(value, geometry.Value.Count).ToArray()));
            return type.CreateMeasurement("panel", "7", true, geometries);
        }

        /// <summary>
        /// A NaN expectation marks a fitted route whose exact output is not pinned down. resultType
        /// is given only where the converted measurement reports an instrument other than the
        /// target, as in AM3 to AM6i giving "AM6i level".
        /// </summary>
        [Theory]
        [InlineData("AM6i", "AM6i Diffuse/8\u00b0In", 0.34)]
        [InlineData("AM6i", "ColorChecker", 0.3)]
        [InlineData("AM6i", "AM3", 0.3)]
        [InlineData("AM6i", "BYK-mac i", 0.3)]
        [InlineData("AM6i", "BYK Solid 45", 0.3)]
        [InlineData("AM6i", "Selvera 800 In", 0.34)]
        [InlineData("AM6i", "Selvera SF600 In", 0.34)]
        [InlineData("AM6i", "Xrite TeleFlash", 0.3)]
        [InlineData("AM6i", "HunterLab LabScan XE", 0.3)]
        [InlineData("AM3", "AM3 Diffuse/8\u00b0In", double.NaN)]
        [InlineData("AM3", "ColorChecker", 0.3)]
        [InlineData("AM3", "AM6i", double.NaN, "AM6i level")]
        [InlineData("AM3", "BYK Solid 45", 0.3)]
        [InlineData("ColorChecker", "ColorChecker Diffuse/8\u00b0In", double.NaN)]
        [InlineData("ColorChecker", "AM3", 0.3)]
        [InlineData("ColorChecker", "AM6i", 0.3, "AM6i level")]
        [InlineData("BYK-mac i", "BYK-mac i Diffuse/8\u00b0In", 0.34)]
        [InlineData("BYK-mac i", "AM6i", 0.3)]
        [InlineData("BYK-mac i", "BYK Solid 45", 0.3)]
        [InlineData("BYK-mac i", "Xrite TeleFlash", 0.3)]
        [InlineData("BYK-mac i", "Selvera 800 In", 0.34)]
        [InlineData("BYK-mac i", "Selvera SF600 In", 0.34)]
        [InlineData("BYK-mac i", "HunterLab LabScan XE", 0.3)]
        [InlineData("AutomatchicVision", "AutomatchicVision Diffuse/8\u00b0In", double.NaN)]
        [InlineData("AutomatchicVision", "BYK Solid 45", 0.3)]
        [InlineData("AutomatchicVision", "Selvera 800 In", double.NaN)]
        [InlineData("AutomatchicVision", "Selvera SF600 In", double.NaN)]
        [InlineData("AutomatchicVision", "AM6i", double.NaN)]
        [InlineData("Selvera 800 In", "Selvera SF600 In", 0.3)]
        [InlineData("Selvera 800 In", "AM6i Diffuse/8\u00b0In", 0.3)]
        [InlineData("Selvera 800 In", "AutomatchicVision Diffuse/8\u00b0In", 0.3)]
        [InlineData("Selvera 800 In", "BYK-mac i Diffuse/8\u00b0In", 0.3)]
        [InlineData("Selvera 800 Ex", "Selvera SF600 Ex", 0.3)]
        [InlineData("Selvera SF600 In", "AM6i Diffuse/8\u00b0In", 0.3)]
        [InlineData("Selvera SF600 In", "AutomatchicVision Diffuse/8\u00b0In", 0.3)]
        [InlineData("Selvera SF600 In", "BYK-mac i Diffuse/8\u00b0In", 0.3)]
        [InlineData("Xrite MA60", "BYK-mac i", 0.3, "BYK-mac i level")]
        [InlineData("Xrite MA60", "BYK-mac i Diffuse/8\u00b0In", double.NaN)]
        [InlineData("Xrite MA60Geo45", "BYK-mac i Diffuse/8\u00b0In", double.NaN)]
        [InlineData("Xrite MA91", "BYK-mac i", 0.3, "BYK-mac i level")]
        [InlineData("Xrite MA91", "BYK-mac i Diffuse/8\u00b0In", double.NaN)]
        [InlineData("CALLABEX", "CALLABEX Diffuse/8\u00b0In", double.NaN)]
        public void RouteConvertsToTargetInstrument(string source, string target, double expected, string resultType = null)
        {
            var sourceType = source.ToSpectrophotometerType();
            var targetType = target.ToSpectrophotometerType();
            var measurement = Flat(sourceType, 0.3);
            measurement.Tags.Add(new Tag("kept"));

            var converted = measurement.ConvertMeasurement(targetType, 0);

            // When a row names a resultType, the converted measurement's InstrumentType is
            // compared with it instead of the target's name.
            Assert.Equal(resultType ?? target, converted.InstrumentType);
            Assert.Equal("panel", converted.Name);
            Assert.Equal("kept", converted.Tags.Single().Name);
            // The geometry set is only compared when the result is the target type itself; a
            // "level" result is not checked against the target's keys.
            if (resultType == null)
                Assert.True(converted.Geometries.Is(targetType.Keys), string.Join(", ", converted.Geometries.Keys));
            // Routes with a fitted formula (NaN here) give some reflectance at 45 degrees (the
            // AutomatchicVision has no 15-degree readings, so its AM6i +-15 stay NaN); the
            // placeholder and Diffuse/8 routes give the value worked out above everywhere.
            foreach (var geometry in converted.Geometries)
                Assert.All(geometry.Value, v => Assert.True(double.IsNaN(expected) ? v > 0 && v < 1 || double.IsNaN(v) && Math.Abs(geometry.Key.AspecularAngle) == 15 : Math.Abs(v - expected) < 1e-9, v.ToString()));
        }

        /// <summary>
        /// Covers three refusals. A pair without a route throws, and the message names the source.
        /// An unknown name maps to a null factory. UpdatePanels returns an explanatory string
        /// instead of throwing, checked here verbatim with an empty panel array.
        /// </summary>
        [Fact]
        public void PairWithoutRouteAndUnknownNameAreRefused()
        {
            var ex = Assert.Throws<ArgumentException>(() => MeasurementConversionFactory.GetMeasurementConversion(new CALLABEXFactory(), new AM6iFactory()));
            Assert.Contains("CALLABEX", ex.Message);
            Assert.Null("no such instrument".ToSpectrophotometerType());
            Assert.Equal("No conversions from AM3 to TeleFlashFactory",
                MeasurementConversionFactory.UpdatePanels(new AM3Factory(), new TeleFlashFactory(), new Panel[0], 0));
        }

        /// <summary>
        /// UpdatePanels appends a converted copy of every source-type measurement on each panel;
        /// MaisaiMeasurement takes a multi-angle reading to its instrument's Diffuse/8 type.
        /// </summary>
        [Fact]
        public void PanelsAndMaisaiConvertTheirMeasurements()
        {
            var panel = new Panel("board");
            panel.Measurements.Add(Flat(new AM6iFactory(), 0.3));
            panel.Measurements.Add(Flat(new AM3Factory(), 0.3));

            // Only measurements of the source type are converted. The AM3 reading on the same
            // panel is left untouched, which is why the count is 1.
            var message = MeasurementConversionFactory.UpdatePanels(new AM6iFactory(), new AM6iDiffuse8InFactory(), new[] { panel }, 0);

            Assert.Equal("Processed 1 panels and converted 1 measurements.", message);
            // The converted copy is appended after the existing measurements, and the originals
            // stay in place.
            Assert.Equal(new[] { "AM6i", "AM3", "AM6i Diffuse/8\u00b0In" }, panel.Measurements.Select(m => m.InstrumentType));
            var maisai = Flat(new BYKmaciFactory(), 0.3).MaisaiMeasurement(0);
            Assert.Equal("BYK-mac i Diffuse/8\u00b0In", maisai.InstrumentType);
            // The BYK-mac i reading is flat at 0.3, so the Diffuse/8 estimate is 0.3 + 0.04 = 0.34
            // at the single sphere geometry.
            Assert.Equal(0.34, maisai.Geometries.Single().Value[0], 9);
        }
    }
}
