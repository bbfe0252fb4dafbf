/*
 * Reads a text file made of "[STANDARD_DATA n]" blocks of KEY=VALUE lines and turns each block
 * into at most one Measurement. CreateMeasurement cuts the lines between consecutive numbered
 * headers. GetMeasurement parses each slice into properties, builds a reflectance spectrum, and
 * picks an instrument class from STD_INST_TYPE and STD_VIEWING. Blocks with a point-count mismatch
 * or an unsupported type return null and are dropped. Parse exceptions are rethrown unless
 * ignoreErrors is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal.MeasurementImport
{
    public class MeasurementImportSelveraQtx : IMeasurementImport
    {
        /// <summary>
        /// Serial number used when a block's serial is empty or contains "unknown" in any case; it
        /// can be set before calling CreateMeasurement.
        /// </summary>
        public string DefaultInstrumentName { get; set; }

        public MeasurementImportSelveraQtx()
        {
            DefaultInstrumentName = "8807179";
        }

        public string DialogFilter
        {
            get
            {
                return @"Selvera (*.qtx)| *.qtx";
            }
        }

        public List<Measurement> CreateMeasurement(Stream stream)
        {
            return this.CreateMeasurement(stream, false);
        }

        public List<Measurement> CreateMeasurement(Stream stream, bool ignoreErrors)
        {
            // All lines are read up front so that headers can be located by index and the blocks
            // sliced out of the list.
            List<string> lines = ImportHelper.ReadAllLines(stream, System.Text.Encoding.UTF8);
            List<Measurement> result = new List<Measurement>();

            bool doRun = true;
            int i = 0;

            // Block numbers are expected to run from 0 without gaps. With headers 0, 1 and 3,
            // block 1 finds no header 2, so it runs to the end of the file and the loop stops;
            // block 3 is never read, and its header ends the property scan of block 1 because it
            // has no '='.
            while (doRun)
            {
                // FindLine compares whole lines ignoring case, so the header must be the entire
                // line.
                string substr = string.Format("[STANDARD_DATA {0}]", i);
                int start = FindLine(lines, substr);
                int end = FindLine(lines, string.Format("[STANDARD_DATA {0}]", i + 1));

                if (end == -1)
                {
                    end = lines.Count;
                    doRun = false;
                }

                // The slice starts at the header line, which GetMeasurement skips.
                List<string> sub = lines.Skip(start).Take(end - start).ToList();
                Measurement m = null;

                try
                {
                    m = GetMeasurement(sub, i);
                }
                catch (Exception)
                {
                    // throw; rethrows the original exception with its stack trace. With
                    // ignoreErrors, the failing block is dropped and the loop continues with the
                    // next number.
                    if (!ignoreErrors)
                    {
                        throw;
                    }
                }

                if (m != null)
                {
                    result.Add(m);
                }

                i++;
            }

            return result;
        }

        private Measurement GetMeasurement(IList<string> lines, int index)
        {
            try
            {
                Dictionary<string, string> props = new Dictionary<string, string>();

                // Properties are read up to the first line without '='; everything after a blank
                // line is ignored. Only the first two split parts are used, so "A=b=c" stores "b"
                // for key A.
                foreach (string s in lines.Skip(1))
                {
                    string[] spl = s.Split('=');

                    if (spl.Length < 2)
                    {
                        break;
                    }

                    // A repeated key throws; the block is skipped only when errors are ignored.
                    props.Add(spl[0], spl[1]);
                }

                // A missing required key throws KeyNotFoundException, which is logged and rethrown
                // below.
                string name = props["STD_NAME"];

                if (name.Length > 31)
                {
                    name = name.Substring(0, 31);
                }

                // The timestamp is seconds since 1970-01-01, added as seconds. Commas are removed as
                // thousands separators, and the DateTime kind is unspecified.
                double st = Convert.ToDouble(props["STD_DATETIME"].Replace(",", ""));
                DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);
                DateTime msrTime = epoch.AddSeconds(st);

                // Empty entries from doubled or trailing commas are dropped. Values are parsed
                // with the invariant culture and divided by 100, so "45.2" becomes 0.452.
                double[] refl = props["STD_R"].Split(',').Where(r => !String.IsNullOrEmpty(r)).Select(r => Convert.ToDouble(r, CultureInfo.InvariantCulture) / 100.00d).ToArray();
                int refPts = Convert.ToInt32(props["STD_REFLPOINTS"].Replace(",", ""));

                // The declared point count must equal the number of values. A mismatch is logged
                // and the block is skipped without throwing, even in strict mode.
                if (refPts != refl.Length)
                {
                    Console.WriteLine("Measurement {0}:\tinvalid STD_REFLPOINTS {1} instead of {2}  ", index, refPts, refl.Length);
                    return (null);
                }

                int startWave = Convert.ToInt32(props["STD_REFLLOW"].Replace(",", ""));
                // Parsed as an int and then narrowed; an interval above 255 throws
                // OverflowException.
                byte interval = Convert.ToByte(Convert.ToInt32(props["STD_REFLINTERVAL"].Replace(",", "")));
                Range range = new Range(startWave, refPts, interval, false);
                // Any STD_VIEWING containing "SCE" selects the Ex geometry, and every other value
                // selects In.
                bool sce = props["STD_VIEWING"].Contains("SCE");
                string serialnumber = props["STD_INSTRUMENT_SERIAL_NO"];

                if (String.IsNullOrEmpty(serialnumber) || serialnumber.ToLower().Contains("unknown"))
                {
                    serialnumber = DefaultInstrumentName;
                }

                // The spectrum covers the file's full range, and each branch passes it through
                // GetRanged with the chosen factory's Range before storing it.
                R r = new R(R.DefaultGlossCorrection, range, refl);
                string instType = props["STD_INST_TYPE"];
                InstrumentInfo info = new InstrumentInfo("Unknown", msrTime, null, null, null, null, true);

                // The type is matched by substring in the order "100", "200", then
                // "600"/"unknown"/empty, then "800". For example, a type containing both "600" and
                // "800" is stored as SF600, while "X800" reaches the last branch.
                if (instType.Contains("100"))
                {
                    return !sce ? new DF100InMeasurement(name, serialnumber, true, new DF100In<R>(new Geometries<R> { { DF100InFactory.Geo, r.GetRanged(DF100InFactory.Range) } }), DF100InFactory.DefaultAperture, info: info, created: msrTime) : (Measurement)new DF100ExMeasurement(name, serialnumber, true, new DF100Ex<R>(new Geometries<R> { { DF100ExFactory.Geo, r.GetRanged(DF100ExFactory.Range) } }), DF100ExFactory.DefaultAperture, info: info, created: msrTime);
                }

                if (instType.Contains("200"))
                {
                    return !sce ? new Selvera200InMeasurement(name, serialnumber, true, new Selvera200In<R>(new Geometries<R> { { Selvera200InFactory.Geo, r.GetRanged(Selvera200InFactory.Range) } }), Selvera200InFactory.DefaultAperture, info: info, created: msrTime) : (Measurement)new Selvera200ExMeasurement(name, serialnumber, true, new Selvera200Ex<R>(new Geometries<R> { { Selvera200ExFactory.Geo, r.GetRanged(Selvera200ExFactory.Range) } }), Selvera200ExFactory.DefaultAperture, info: info, created: msrTime);
                }

                if (instType.Contains("600") || instType.ToLower().Contains("unknown") || String.IsNullOrEmpty(instType))
                {
                    return !sce ? new SF600InMeasurement(name, serialnumber, true, new SF600In<R>(new Geometries<R> { { SF600InFactory.Geo, r.GetRanged(SF600InFactory.Range) } }), SF600InFactory.DefaultAperture, info: info, created: msrTime) : (Measurement)new SF600ExMeasurement(name, serialnumber, true, new SF600Ex<R>(new Geometries<R> { { SF600ExFactory.Geo, r.GetRanged(SF600ExFactory.Range) } }), SF600ExFactory.DefaultAperture, info: info, created: msrTime);
                }

                if (instType.Contains("800"))
                {
                    return !sce ? new Selvera800InMeasurement(name, serialnumber, true, new Selvera800In<R>(new Geometries<R> { { Selvera800InFactory.Geo, r.GetRanged(Selvera800InFactory.Range) } }), Selvera800InFactory.DefaultAperture, info: info, created: msrTime) : (Measurement)new Selvera800ExMeasurement(name, serialnumber, true, new Selvera800Ex<R>(new Geometries<R> { { Selvera800ExFactory.Geo, r.GetRanged(Selvera800ExFactory.Range) } }), Selvera800ExFactory.DefaultAperture, info: info, created: msrTime);
                }

                // Unsupported types are logged and return null, which CreateMeasurement drops
                // without treating it as an error.
                Console.WriteLine("Measurement {0}\t{1} not supported", index, instType);
                return (null);
            }
            catch (Exception e)
            {
                // Logs the block index with the message, then rethrows so that CreateMeasurement's
                // ignoreErrors setting decides whether the import stops.
                Console.WriteLine("Measurement {0}\t{1}", index, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns the index of the first line equal to the search text ignoring case, or -1 if
        /// there is none; surrounding spaces prevent a match.
        /// </summary>
        private static int FindLine(IEnumerable<string> lines, string searchstring)
        {
            int i = 0;

            foreach (string l in lines)
            {
                if (string.Equals(l, searchstring, StringComparison.OrdinalIgnoreCase))
                {
                    return (i);
                }

                i++;
            }

            return (-1);
        }
        
    }
}
