/*
 * Parses an INI-like text export with a [Global] header. The header gives "Number of
 * Measurements=N" and, somewhere in the file, a "Delimiter=" line. Then come sections "[M# i]",
 * each holding subsections "[M# i - j]". A subsection's first line gives an aspecular angle and
 * its later lines give wavelength=value pairs. CreateMeasurement validates the header and cuts the
 * file into one slice of lines per measurement. GetMeasurement turns each slice into a
 * measurement, picking the instrument type from the set of angles present. A bad header throws or
 * gives an empty list, following ignoreErrors, while a slice that cannot be read is simply left
 * out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using SELROTEC.GALMEREX.Fractal.Instruments;
using System.Globalization;

namespace SELROTEC.GALMEREX.Fractal.MeasurementImport
{
    public class MeasurementImportColorCare : IMeasurementImport
    {
        public string DialogFilter
        {
            get { return "ColorCare (*.asc)| *.asc"; }
        }

        public List<Measurement> CreateMeasurement(Stream stream)
        {
            return CreateMeasurement(stream, false);
        }

        public List<Measurement> CreateMeasurement(Stream stream, bool ignoreErrors)
        {
            var measurements = new List<Measurement>();

            // An empty file leaves lines[0] out of range, so the index throws before any
            // ignoreErrors check.
            var lines = ImportHelper.ReadAllLines(stream, Encoding.UTF8);
            

            // The first line must equal "[Global]" exactly, apart from letter case, with no
            // trimming.
            if (!String.Equals(lines[0], "[Global]", StringComparison.OrdinalIgnoreCase))
            {
                if (ignoreErrors)
                    return new List<Measurement>();
                throw new ArgumentException("Provided file is not a RALLETEC file, first line should be [Global]");
            }

            // For example, "Number of Measurements=3" splits into the name and "3". A second '='
            // anywhere on the line gives more than two parts and is rejected.
            var parts = lines[1].Split('=');
            if (parts.Length != 2 || !String.Equals(parts[0], "Number of Measurements", StringComparison.OrdinalIgnoreCase))
            {
                if (ignoreErrors)
                    return new List<Measurement>();
                throw new ArgumentException("Provided file is not a RALLETEC file, second line does not describe the number of measurements");
            }

            int numberOfMeasurements;
            if (!Int32.TryParse(parts[1], out numberOfMeasurements))
            {
                if (ignoreErrors)
                    return new List<Measurement>();
                throw new ArgumentException("Provided file is not a RALLETEC file, cannot convert the number of measurements to an integer");
            }

            var searchLine = "Delimiter=";
            // The first line in the whole file that starts with "Delimiter=" (case-sensitive) and
            // has at least one character after it is used.
            var delimiterLine = lines.FirstOrDefault(l => l.Length > searchLine.Length && String.Equals(searchLine, l.Substring(0, searchLine.Length), StringComparison.InvariantCulture));
            if (delimiterLine == null)
            {
                if (ignoreErrors)
                    return new List<Measurement>();
                throw new FractalException(string.Format("Could not find " + searchLine));
            }
            // Only the first character after the '=' counts. For example, "Delimiter=;x" gives
            // ';'.
            var delimiters = new[] { Convert.ToChar(delimiterLine.Substring(searchLine.Length, 1)) };

            // Sections are numbered from 0, so N measurements are expected at [M# 0] through [M#
            // N-1].
            for (int i = 0; i < numberOfMeasurements; i++)
            {
                // Each lookup scans the whole file, ignoring letter case.
                var measurementLineIndex = FindLine(lines, string.Format("[M# {0}]", i));
                var nextMeasurementLineIndex = FindLine(lines, string.Format("[M# {0}]", i+1));
               
                // The last section has no following marker, so it runs to the end of the file.
                if (nextMeasurementLineIndex == -1)
                    nextMeasurementLineIndex = lines.Count;

                // The slice starts at the "[M# i]" marker and stops just before "[M# i+1]", so the
                // "[M# i - j]" subsections are included.
                var curMeasurement = GetMeasurement(lines.Skip(measurementLineIndex).Take(nextMeasurementLineIndex - measurementLineIndex).ToList(), i, delimiters);

                if (curMeasurement != null)
                    measurements.Add(curMeasurement);
            }

            return measurements;
        }

        /// <summary>
        /// Returns null when the Name or InstrumentID line is missing, when a subsection's angle
        /// line is malformed, or when the set of angles fits no known instrument.
        /// </summary>
        private static Measurement GetMeasurement(IList<string> lines, int index, char[] delimiters)
        {
            var searchLine = "Name=";
            var nameLine = lines.FirstOrDefault(l => l.Length > searchLine.Length && String.Equals(searchLine, l.Substring(0, searchLine.Length), StringComparison.InvariantCulture));
            if (nameLine == null)
                return null;
            // The text after "Name=" is split on the file's delimiter. The first piece is the name
            // and the rest become tags. For example, with ';' the line "Name=Red;gloss; ;matte"
            // gives the name "Red" and the tags "gloss" and "matte", because blank pieces are
            // dropped after trimming.
            var split = nameLine.Substring(searchLine.Length, nameLine.Length - searchLine.Length).Split(delimiters);
            var name = split[0];

            if (name.Length > 31)
                name = name.Substring(0, 31);

            var tags = new List<Tag>();
            if (split.Length > 1)
            {
                for (int i = 1; i < split.Length; i++)
                {
                    var tagName = split[i].Trim();
                    if (!string.IsNullOrEmpty(tagName))
                        tags.Add(new Tag(tagName, null));
                }
            }

            searchLine = "InstrumentID=";
            var instrumentIdLine = lines.FirstOrDefault(l => l.Length > searchLine.Length && String.Equals(searchLine, l.Substring(0, searchLine.Length), StringComparison.InvariantCulture));
            if (instrumentIdLine == null)
                return null;

            // The raw text after "InstrumentID=" is passed as the measurement's second constructor
            // argument.
            var identity = instrumentIdLine.Substring(searchLine.Length, instrumentIdLine.Length - searchLine.Length);

            var curves = new Dictionary<int, Dictionary<int, double>>();
            // At most eight subsections are read, j = 0 to 7. Reading stops at the first missing
            // number, so any subsection after a gap is never read.
            for (int j = 0; j < 8; j++)
            {
                var geometryLineIndex = FindLine(lines, string.Format("[M# {0} - {1}]", index, j));
                if (geometryLineIndex == -1)
                    break;
                // The line right after the subsection header must be "key=angle". Only the angle
                // is used.
                split = lines[geometryLineIndex + 1].Split('=');
                if (split.Length != 2)
                    return null;
                int aspecularAngle;
                if (!Int32.TryParse(split[1], out aspecularAngle))
                    return null;

                // An angle that appears twice in one measurement makes Add throw
                // ArgumentException.
                curves.Add(aspecularAngle, new Dictionary<int, double>());

                // Data lines are read until one fails to parse. The next subsection header has no
                // '=', so it ends the loop. For example, "xx450=0.123" gives wavelength 450 and
                // value 0.123, because the first two characters of the key are dropped.
                for (int i = geometryLineIndex + 2; i < lines.Count; i++)
                {
                    split = lines[i].Split('=');
                    if (split.Length != 2)
                        break;
                    int wl;
                    double value;
                    if (!Int32.TryParse(split[0].Substring(2), out wl))
                        break;

                    // NumberStyles.Any with the invariant culture also accepts signs, exponents,
                    // thousands separators and currency symbols.
                    if (!Double.TryParse(split[1],NumberStyles.Any, CultureInfo.InvariantCulture,  out value))
                        break;
                    curves[aspecularAngle].Add(wl, value);
                }
            }

            var instrumentInfo = new InstrumentInfo("Unknown", null, null,null);

            // BYKmaci is tried only when a curve at angle 9999 exists and the curves cover every
            // BYKmaci geometry angle. Otherwise the method falls through to the MA60 check.
            if (curves.ContainsKey(9999))
            {
                if (BYKmaciFactory.Geometries.Select(g => g.AspecularAngle).All(c => curves.ContainsKey(c)))
                {
                    var geometries = new Geometries<R>();

                    foreach (var geometry in BYKmaciFactory.Geometries)
                    {
                        var refls = curves[geometry.AspecularAngle];

                        // The range comes from the first wavelength read, the point count, and the
                        // step between the first two points. For example, 31 points at 400, 410
                        // and so on give start 400, count 31 and step 10. A curve with fewer than
                        // two points makes First throw, and a step above 255 makes ToByte throw.
                        var range = new Range(refls.First().Key, refls.Count, Convert.ToByte(refls.Skip(1).First().Key - refls.First().Key));

                        var r = new R(R.DefaultGlossCorrection, range, refls.Select(c => c.Value).ToArray()).GetRanged(BYKmaciFactory.Range);
                        geometries.Add(geometry, r);
                    }

                    var bkm = new BYKmaciMeasurement(name, identity, true, new BYKmaci<R>(geometries), null, instrumentInfo);
                    bkm.Tags.AddRange(tags);
                    return bkm;
                }
            }

            // The checks run in order: all MA60 angles, then a lone curve at 45, then all MA91
            // angles. A file with every angle of both MA60 and MA91 therefore becomes MA60. Curves
            // at angles outside the chosen set are ignored.
            if (MA60Factory.Geometries.Select(g => g.AspecularAngle).All(c => curves.ContainsKey(c)))
            {
                   var geometries = new Geometries<R>();

                   foreach (var geometry in MA60Factory.Geometries)
                    {
                       var refls = curves[geometry.AspecularAngle];

                        var range = new Range(refls.First().Key, refls.Count, Convert.ToByte(refls.Skip(1).First().Key - refls.First().Key));

                        var r = new R(R.DefaultGlossCorrection, range, refls.Select(c => c.Value).ToArray()).GetRanged(MA60Factory.Range);
                        geometries.Add(geometry, r);
                    }

                    var bkm = new MA60Measurement(name, identity, true, new MA60<R>(geometries), null, instrumentInfo);
                    bkm.Tags.AddRange(tags);
                    return bkm;
            }

            else if (curves.Count == 1 && curves.ContainsKey(45))
                {
                    // This branch is reached only when exactly one curve exists and its angle is
                    // 45. The curve is fetched through the Geo45 geometry's own AspecularAngle.
                    var geo = MA60Geo45Factory.Geo45;
                    var refls = curves[geo.AspecularAngle];

                        var range = new Range(refls.First().Key, refls.Count, Convert.ToByte(refls.Skip(1).First().Key - refls.First().Key));

                        var r = new R(R.DefaultGlossCorrection, range, refls.Select(c => c.Value).ToArray()).GetRanged(MA60Geo45Factory.Range);
                      
                    var geometries = new Geometries<R>
                    {
                        {geo, r}
                    };

                    var bkm = new MA60Geo45Measurement(name, identity, true, new MA60Geo45<R>(geometries), null, instrumentInfo);
                    bkm.Tags.AddRange(tags);
                    return bkm;
                }

            else if (MA91Factory.Geometries.Select(g => g.AspecularAngle).All(c => curves.ContainsKey(c)))
                {
                    // MA91 is chosen only when the MA60 angle set is incomplete and the curves are
                    // not a single curve at 45.
                    var geometries = new Geometries<R>();

                    foreach (var geometry in MA91Factory.Geometries)
                    {
                        var refls = curves[geometry.AspecularAngle];

                        var range = new Range(refls.First().Key, refls.Count, Convert.ToByte(refls.Skip(1).First().Key - refls.First().Key));

                        var r = new R(R.DefaultGlossCorrection, range, refls.Select(c => c.Value).ToArray()).GetRanged(MA91Factory.Range);
                        geometries.Add(geometry, r);
                    }

                    var bkm = new MA91Measurement(name, identity, true, new MA91<R>(geometries), null, instrumentInfo);
                    bkm.Tags.AddRange(tags);
                    return bkm;
                }

            // No angle set matched, so the caller leaves this measurement out.
            return null;
        }

        /// <summary>
        /// Returns the zero-based index of the first line that equals the search text, ignoring
        /// case, or -1 if there is none. Lines are not trimmed, so a trailing space prevents a
        /// match.
        /// </summary>
        private static int FindLine(IEnumerable<string> lines, string searchstring)
        {
            var index = 0;
            foreach (var line in lines)
            {
                if (String.Equals(line, searchstring, StringComparison.OrdinalIgnoreCase))
                    return index;
                index++;
            }
            return -1;
        }
    }
}
