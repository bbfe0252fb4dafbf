using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal.MeasurementImport
{
    /// <summary>
    /// Reads tab-separated export rows into one TeleFlashMeasurement each. Rows that are short or
    /// that do not yield all sixteen reflectance values are skipped rather than reported.
    /// </summary>
    public class MeasurementImportTeleflash : IMeasurementImport
    {
        /// <summary>
        /// For the <see cref="DialogFilter"/> of the Teleflash export file (<see cref="CreateMeasurement"/>).
        /// </summary>
        public string DialogFilter
        {
            get { return "Teleflash (*.exp)| *.exp"; }
        }

        /// <summary>
        /// Import data from a Teleflash export file
        /// </summary>
        /// <param name="stream">A generic <see cref="Stream"/>.</param>
        /// <returns>
        /// <para>Returns a list of <see cref="Measurement"/>, read from a <paramref name="stream">stream</paramref>.</para>
        /// <para>Throws an exception when an error occurs.</para>
        /// </returns>
        public List<Measurement> CreateMeasurement(Stream stream)
        {
            // Delegates with ignoreErrors set to false.
            return this.CreateMeasurement(stream, false);
        }
        public List<Measurement> CreateMeasurement(Stream stream, bool ignoreErrors)
        {
            var measurements = new List<Measurement>();


            // The reader is given UTF-8 but may switch encoding if the stream starts with a byte
            // order mark. It is not disposed here, so the caller keeps ownership of the stream.
            var sr = new StreamReader(stream, Encoding.UTF8, true, 128);

            bool endOfFile = false;
            while (!endOfFile)
            {
                //Next line
                string line = sr.ReadLine();
                if (line == null)
                {
                    endOfFile = true;
                    continue;
                }

                //Portions
                var fields = line.Split('\t');
                // A row needs 27 columns because the reflectance values occupy columns 11 to 26.
                // Shorter lines, including headers and blank lines, are dropped before any column
                // is indexed.
                if (fields.Length < 27) continue;

                //Buzz
                string buzz = fields[0];
                // The name is cut to at most 31 characters. A longer value keeps only its first 31
                // characters.
                if (buzz.Length > 31) buzz = buzz.Substring(0, 31);

                //Sample name
                string sample = fields[1];
                // An empty sample column becomes "Unknown", so every measurement has a non-empty
                // sample name.
                if (string.IsNullOrEmpty(sample)) sample = "Unknown";
                if (sample.Length > 31) sample = sample.Substring(0, 31);

                //Meas time
                var measTime = DateTime.Now;
                // The date is expected as day.month.year, for example "07.03.2012". Any other
                // shape leaves the time at DateTime.Now.
                string[] t = fields[2].Split('.');
                int d, m, y;
                if (t.Length == 3 && int.TryParse(t[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out d) && int.TryParse(t[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out m) && int.TryParse(t[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out y))
                {
                    // All three parts must parse as integers to reach here. An out-of-range
                    // combination, such as month 13, makes the DateTime constructor throw; the
                    // whole import stops unless errors are ignored, which keeps DateTime.Now.
                    try
                    {
                        measTime = new DateTime(y, m, d);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        if (!ignoreErrors) throw;
                    }
                }

                //Values
                var values = new double[16];
                int valueCount = 0;
                for (int i = 0; i < values.Length; i++)
                {
                    double d1;
                    // Column i + 11 holds the i-th reflectance value and is parsed with the
                    // invariant culture. A comma decimal separator therefore fails to parse.
                    if (double.TryParse(fields[i + 11], NumberStyles.Float, CultureInfo.InvariantCulture, out d1))
                    {
                        // Values arrive as percentages and are stored as fractions. For example,
                        // 45.2 becomes 0.452.
                        values[i] = d1 / 100d;
                        ++valueCount;
                    }
                }
                // A row with even one unparsable value is skipped entirely, so no measurement
                // carries a partly filled curve.
                if (valueCount != values.Length) continue;
                
                var info = new InstrumentInfo
                    (
                    "Unknown",
                    measTime,
                    null,
                    null,
                    null,
                    null,
                    null
                    );

                // Builds the single TeleFlash geometry with the default gloss correction and the
                // factory's wavelength range.
                var geomValues = new Geometries<R>
                {
                    {TeleFlashFactory.Geo, new R(R.DefaultGlossCorrection, TeleFlashFactory.Range, values)}
                };

                measurements.Add(new TeleFlashMeasurement
                    (
                    sample,
                    buzz,
                    true,
                    new TeleFlash<R>(geomValues),
                    null,
                    info,
                    null,
                    measTime
                    ));
            }

            return measurements;
        }
    }
}
