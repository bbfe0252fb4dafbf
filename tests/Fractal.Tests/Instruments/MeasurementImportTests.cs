/*
 * Checks each import format against a sample file. For each one it checks the measurement names,
 * instrument types, ids, tags, geometry angles and chosen reflectance values. Import opens a file
 * from the Samples folder under the test output directory. ImportEdited feeds an altered copy of
 * the text through a memory stream, to reach the error paths. ImportUnderDecimalComma runs Import
 * with a comma-decimal current culture. At and Angles read the results back. The ignoreErrors flag
 * goes straight to CreateMeasurement; the tests show that a malformed block or file then gets
 * skipped instead of causing a throw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Instruments;
using SELROTEC.GALMEREX.Fractal.MeasurementImport;
using Xunit;

namespace Fractal.Tests.Instruments
{
    /// <summary>
    /// One import per format through MeasurementImportFactory, reading the sample files in
    /// Instruments/Samples (two samples each, AmPro one per file).
    /// </summary>
    public class MeasurementImportTests
    {
        /// <summary>
        /// The path is relative to AppContext.BaseDirectory, so the sample files must be copied
        /// beside the test assembly. The stream is disposed as soon as CreateMeasurement returns,
        /// so the returned list must already be complete by then.
        /// </summary>
        private static List<Measurement> Import(MeasurementImportType type, string file, bool ignoreErrors = false)
        {
            using (var stream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Instruments", "Samples", file)))
                return MeasurementImportFactory.GetMeasurementImport(type).CreateMeasurement(stream, ignoreErrors);
        }

        /// <summary>
        /// Imports a sample file after an edit to its text.
        /// </summary>
        private static List<Measurement> ImportEdited(MeasurementImportType type, string file, Func<string, string> edit, bool ignoreErrors = false)
        {
            // The edit sees the whole file as one string, and the result is re-encoded as UTF-8,
            // whatever encoding the file on disk uses.
            var text = edit(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Instruments", "Samples", file)));
            using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text)))
                return MeasurementImportFactory.GetMeasurementImport(type).CreateMeasurement(stream, ignoreErrors);
        }

        /// <summary>
        /// Imports under a culture with a decimal comma: a file's own decimal points must read the
        /// same on every machine.
        /// </summary>
        private static List<Measurement> ImportUnderDecimalComma(MeasurementImportType type, string file)
        {
            // The culture is saved so that the finally block can restore it even when the import
            // throws. Otherwise the comma culture would leak into later tests on the same thread.
            var culture = CultureInfo.CurrentCulture;
            // The invariant culture is read-only, so it is cloned before its separators are
            // changed.
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            // Setting the group separator to "." is what exposes culture-dependent parsing. Under
            // this culture, default double parsing treats "0.13" as 13, so the At checks fail
            // unless the importer parses with a fixed culture.
            comma.NumberFormat.NumberGroupSeparator = ".";
            try
            {
                CultureInfo.CurrentCulture = comma;
                return Import(type, file);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        /// <summary>
        /// Single throws if no geometry, or more than one, has this aspecular angle. The index
        /// comes from the range. For example, with an offset of 400 and a step of 10, 700 nm gives
        /// (700 - 400) / 10 = 30.
        /// </summary>
        private static double At(Measurement m, int aspecularAngle, int wavelength)
        {
            var r = m.Geometries.Single(g => g.Key.AspecularAngle == aspecularAngle).Value;
            return r[(wavelength - r.Range.Offset) / r.Range.Step];
        }

        /// <summary>
        /// The angles are sorted, so the assertions do not depend on the order of the geometry set.
        /// </summary>
        private static int[] Angles(Measurement m) { return m.Geometries.Select(g => g.Key.AspecularAngle).OrderBy(a => a).ToArray(); }

        [Fact]
        public void SmartChartGivesStandardAndSeries()
        {
            var m = ImportUnderDecimalComma(MeasurementImportType.SmartChart, "smartchart.xml");
            Assert.Equal(new[] { "Blue standard", "Blue batch 1" }, m.Select(x => x.Name));
            Assert.All(m, x => Assert.Equal("BYK-mac i", x.InstrumentType));
            Assert.Equal(new[] { "Standard", "Serie" }, m.Select(x => x.Tags.Single().Name));
            Assert.Equal(new[] { -15, 15, 25, 45, 75, 110 }, Angles(m[0]));
            Assert.Equal(0.13, At(m[0], 45, 400), 6);
            Assert.Equal(0.26, At(m[1], 45, 700), 6);
            Assert.Equal(1.5f, ((BYKmaciMeasurement)m[0]).SparklingGrade15);
        }

        [Fact]
        public void ColorCareTellsMa60FromMa91()
        {
            // A single file holds readings of both instruments; the instrument type is decided per
            // sample, and the MA91 reading keeps the MA91 range on every geometry.
            var m = Import(MeasurementImportType.ColorCare, "colorcare.asc");
            Assert.Equal(new[] { "Green", "Yellow" }, m.Select(x => x.Name));
            Assert.Equal(new[] { "Xrite MA60", "Xrite MA91" }, m.Select(x => x.InstrumentType));
            Assert.Equal("MA60-77", m[0].InstrumentId);
            Assert.Equal(new[] { "batch", "plant" }, m[0].Tags.Select(t => t.Name));
            Assert.Equal(new[] { 15, 25, 45, 75 }, Angles(m[0]));
            Assert.Equal(0.23, At(m[0], 45, 500), 6);
            Assert.Equal(0.54, At(m[1], 75, 600), 6);
            Assert.All(m[1].Geometries, g => Assert.Equal(MA91Factory.Range, g.Value.Range));
        }

        /// <summary>
        /// The SCE angle -8 lands on the SF600 Ex geometry (SCI +8 on SF600 In).
        /// </summary>
        [Fact]
        public void QcalReadsAnglesAndDecimalsOnAnyMachine()
        {
            var m = ImportUnderDecimalComma(MeasurementImportType.Qcal, "qcal.xml");

            Assert.Equal(new[] { "Tile A", "Tile B" }, m.Select(x => x.Name));
            Assert.All(m, x => Assert.Equal("AM6i", x.InstrumentType));
            Assert.Equal("QC-5", m[0].InstrumentId);
            // The first tile carries only two of the AM6i angles, yet it is still typed AM6i.
            Assert.Equal(new[] { 15, 45 }, Angles(m[0]));
            Assert.Equal(0.33, At(m[0], 45, 700), 6);
            // The second tile's sphere readings sit under the SF600 In and Ex geometry keys.
            Assert.Equal(0.6, m[1].Geometries[SF600InFactory.Geo][0], 6);
            Assert.Equal(0.55, m[1].Geometries[SF600ExFactory.Geo][0], 6);
        }

        [Fact]
        public void AmProGivesOneAm3PerFile()
        {
            // Single throws if the file gives more than one measurement, and that enforces one AM3
            // per file.
            var m = Import(MeasurementImportType.AmPro, "ampro.xml").Single();
            Assert.Equal("ampro", m.Name);
            Assert.Equal("AM3", m.InstrumentType);
            Assert.Equal(new[] { 25, 45, 110 }, Angles(m));
            Assert.Equal(0.11, At(m, 110, 400), 6);
            Assert.Equal(0.14, At(m, 110, 700), 6);
        }

        [Fact]
        public void QcollectGivesAm6iWithTexture()
        {
            // Cast throws if any measurement is not an AM6iMeasurement, so the cast also checks
            // the runtime type that DiffuseCoarseness needs.
            var m = Import(MeasurementImportType.Qcollect, "qcollect.xml").Cast<AM6iMeasurement>().ToList();
            Assert.Equal(new[] { "RED-1", "RED-2" }, m.Select(x => x.Name));
            Assert.Equal("6001", m[0].InstrumentId);
            Assert.Equal(new[] { "11", "line3.qcd" }, m[0].Tags.Select(t => t.Name));
            Assert.Equal(new[] { -15, 15, 25, 45, 75, 110 }, Angles(m[0]));
            Assert.Equal(0.43, At(m[1], 45, 400), 6);
            Assert.Equal(3.25f, m[0].DiffuseCoarseness);
        }

        [Fact]
        public void SelveRaPicksInstrumentBySpecularAndModel()
        {
            var m = Import(MeasurementImportType.SelveRa, "selvera.xml");
            Assert.Equal(new[] { "Red panel", "Red panel", "Grey panel" }, m.Select(x => x.Name));
            // The two "Red panel" entries are one panel read in two specular modes, which gives
            // one In and one Ex measurement.
            Assert.Equal(new[] { "Selvera SF600 In", "Selvera SF600 Ex", "Selvera 800 In" }, m.Select(x => x.InstrumentType));
            Assert.Equal("600123", m[0].InstrumentId);
            Assert.Equal(new[] { "Standard", "Reds" }, m[0].Tags.Select(t => t.Name));
            Assert.Equal(0.28, m[1].Geometries.Single().Value[0], 6);
            Assert.Equal(0.53, m[2].Geometries.Single().Value[30], 6);
        }

        [Fact]
        public void SelveRaQtxScalesPercentAndPicksType()
        {
            var m = Import(MeasurementImportType.SelveRaQtx, "selvera.qtx");
            Assert.Equal(new[] { "Orange", "Violet" }, m.Select(x => x.Name));
            Assert.Equal(new[] { "Selvera SF600 In", "Selvera 800 Ex" }, m.Select(x => x.InstrumentType));
            Assert.Equal(new[] { "9001", "8807179" }, m.Select(x => x.InstrumentId));
            Assert.Equal(0.35, m[0].Geometries.Single().Value[0], 6);
            Assert.Equal(new DateTime(2020, 9, 13, 12, 26, 40), m[0].Created);
            // A bad number in a block fails the import unless errors are ignored.
            Func<string, string> badDate = t => t.Replace("STD_DATETIME=1700000000", "STD_DATETIME=x");
            // Without ignoreErrors the bad number throws FormatException. With it, only the edited
            // block is dropped, which shows that the replaced STD_DATETIME belongs to Violet.
            Assert.Throws<FormatException>(() => ImportEdited(MeasurementImportType.SelveRaQtx, "selvera.qtx", badDate));
            Assert.Equal(new[] { "Orange" }, ImportEdited(MeasurementImportType.SelveRaQtx, "selvera.qtx", badDate, true).Select(x => x.Name));
        }

        /// <summary>
        /// STD_DATETIME counts seconds since 1970 and lands on its second, not a tick before.
        /// </summary>
        [Fact]
        public void SelveRaQtxCreatedOnTheSecond()
        {
            var m = Import(MeasurementImportType.SelveRaQtx, "selvera.qtx");
            // m[1] is Violet, whose raw STD_DATETIME value is the one replaced in the test above.
            // Created is compared for exact equality, so any sub-second error from the conversion
            // fails.
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20), m[1].Created);
        }

        [Fact]
        public void TeleFlashKeepsSampleAsNameAndBuzzAsInstrument()
        {
            var m = Import(MeasurementImportType.TeleFlash, "teleflash.exp");
            Assert.Equal(new[] { "Sky", "Sea" }, m.Select(x => x.Name));
            Assert.All(m, x => Assert.Equal("TF-01", x.InstrumentId));
            Assert.Equal("Xrite TeleFlash", m[0].InstrumentType);
            Assert.Equal(0.275, m[0].Geometries.Single().Value[15], 6);
            // The date is expected in day-first order. That is why the edit below, which turns the
            // middle field into 13, produces an impossible month.
            Assert.Equal(new DateTime(2012, 3, 8), m[1].Created);
            // An impossible date (month 13) does not stop the import when errors are ignored.
            Assert.Equal(2, ImportEdited(MeasurementImportType.TeleFlash, "teleflash.exp", t => t.Replace("08.03.2012", "08.13.2012"), true).Count);
        }

        /// <summary>
        /// A semicolon file's decimal commas are read as decimals whatever the machine's culture.
        /// </summary>
        [Fact]
        public void CsvReadsDecimalCommaAndGroupsRowsPerSample()
        {
            // Rows are grouped into one measurement per sample name. The Stone sample gives three
            // angles, so its rows form a single AM3 measurement.
            var m = Import(MeasurementImportType.CsvExcel, "excel.csv");
            Assert.Equal(new[] { "Sand", "Stone" }, m.Select(x => x.Name));
            Assert.All(m, x => Assert.IsType<AM3Measurement>(x));
            Assert.Equal(new[] { 25, 45, 110 }, Angles(m[1]));
            Assert.Equal(0.21, At(m[0], 45, 400), 6);
            Assert.Equal(0.63, At(m[1], 110, 500), 6);
            // A trailing blank line is skipped.
            Assert.Equal(2, ImportEdited(MeasurementImportType.CsvExcel, "excel.csv", t => t + "\n").Count);
        }

        [Fact]
        public void WrongFormatThrowsOrGivesNothing()
        {
            // A file in the wrong format throws ArgumentException, or yields an empty list when
            // errors are ignored. An undefined enum value fails when the importer is looked up,
            // before any stream is opened.
            Assert.Throws<ArgumentException>(() => Import(MeasurementImportType.ColorCare, "selvera.qtx"));
            Assert.Empty(Import(MeasurementImportType.ColorCare, "selvera.qtx", true));
            Assert.Throws<NotSupportedException>(() => MeasurementImportFactory.GetMeasurementImport((MeasurementImportType)99));
        }
    }
}
