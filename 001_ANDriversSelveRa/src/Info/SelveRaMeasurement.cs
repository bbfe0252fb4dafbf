/*
 * Holds one spectral reflectance measurement with its wavelength range, specular component and
 * creation time, and converts it to and from three text forms. Raw instrument text is cut into
 * fixed six-digit fields by ExtractMeasurement. Semicolon-separated .dat text goes through LoadDat
 * and GetReflection. XML goes through LoadXml, which tries XmlSerializer first and then the
 * element layout read by LoadOldXml. Save writes the form that the first XML attempt reads back.
 * The static loaders log failures through Trace and return null, while the constructors wrap
 * failures in SelveRaException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using AN.Drivers.SelveRa.Exceptions;

namespace AN.Drivers.SelveRa.Info
{
    public class SelveRaMeasurement
    {
        #region Fields

        /// <summary>
        /// Line end that ExtractMeasurement turns into a single zero digit before the remaining
        /// line breaks are dropped.
        /// </summary>
        private const string Terminator = ":\r\n";

        #endregion
        #region Constructors

        /// <summary>
        /// For Serialization
        /// </summary>
        public SelveRaMeasurement() { }

        public SelveRaMeasurement(Stream stream)
        {
            try
            {
                // LoadXml returns null when both XML formats fail, so reading its Data then throws
                // and is wrapped like any other error.
                var measurement = LoadXml(stream);
                Data = measurement.Data;
                Range = measurement.Range;
                Created = measurement.Created;
                SpecularComponent = measurement.SpecularComponent;
            }
            catch (Exception ex)
            {
                throw new SelveRaException("Error while converting the stream into the SelveRaReflections object (constructor).", ex);
            }
        }

        public SelveRaMeasurement(SelveRaRange range, SpecularComponent specularComponent, double[] reflections, DateTime creationDate)
        {
            // Example: a 10 nm, 400 to 700 nm range needs exactly 31 values. The range is rebuilt
            // from its Step and Width, but the array itself is stored as passed.
            if (reflections.Length != range.Count)
            {
                throw new ArgumentException("The reflecion count did not match with the specified range object.");
            }

            Range = new SelveRaRange(range.Step, range.Width);
            Data = reflections;
            SpecularComponent = specularComponent;
            Created = creationDate;
        }

        /// <summary>
        /// Data is presized and then replaced with the parsed values; any parse failure is wrapped
        /// in a SelveRaException.
        /// </summary>
        public SelveRaMeasurement(SelveRaRange range, SpecularComponent specularComponent, string rawReflections,
                                     DateTime creationDate)
        {
            Range = new SelveRaRange(range.Step, range.Width);
            Data = new double[range.Count];
            SpecularComponent = specularComponent;
            Created = creationDate;
            try
            {
                ExtractMeasurement(rawReflections);
            }
            catch (Exception ex)
            {
                throw new SelveRaException("Error while extracting reflection values from input string.", ex);
            }
        }

        #endregion
        #region Properties

        public double[] Data { get; set; }
        public SelveRaRange Range { get; set; }
        public DateTime Created { get; set; }
        public SpecularComponent SpecularComponent { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// Extracts the Reflection values from the Instrument's response
        /// </summary>
        /// <param name="reflectionValues">The Instrument's response for Reflection query.</param>
        private void ExtractMeasurement(string reflectionValues)
        {
            try
            {
                var valList = new List<double>();

                //Remove the '$RE' command's echo.
                reflectionValues = reflectionValues.Remove(0, 20);
                // Each terminator becomes one zero digit rather than vanishing, so it counts
                // toward the six-character fields cut below.
                reflectionValues = reflectionValues.Replace(Terminator, "0");
                reflectionValues = reflectionValues.Replace("\r\n", "");
                // remove "," and "." as the SE/SI responses are not formatted alike
                reflectionValues = reflectionValues.Replace(",", "");
                reflectionValues = reflectionValues.Replace(".", "");
                // Skips the fields below the range start, counted from 360 nm at six characters
                // each: a range starting at 400 nm with 10 nm steps skips (40 / 10) * 6 = 24
                // characters, while a 360 nm start skips none.
                reflectionValues = reflectionValues.Remove(0, (Convert.ToInt32((Range.Start - 360) / Range.Interval) * 6));
                //For each reflection value extract from the string and convert it to a double.
                for (int i = 1; i <= Range.Count; i += 1)
                {
                    // Each six-digit field is read as a number and divided by 100000, so "085230"
                    // becomes 0.8523. Field i starts at (i - 1) * 6, and text shorter than
                    // Range.Count fields throws.
                    valList.Add(Convert.ToDouble(Convert.ToDouble(reflectionValues.Substring((i - 1) * 6, 6)) / 100000));
                }

                Data = valList.ToArray();
            }
            catch (Exception eX)
            {
                Trace.TraceError(string.Format("Error in extracting measurements: {0}", eX));
                throw new ApplicationException("Invalid conversion to array of doubles for Instrument response.", eX);
            }
        }

        public static SelveRaMeasurement LoadDat(Stream datStream)
        {
            try
            {
                // Rewinds first, so a stream already read to its end still parses; disposing the
                // reader also closes the stream.
                datStream.Seek(0, SeekOrigin.Begin);
                using (TextReader treader = new StreamReader(datStream, Encoding.UTF8))
                {
                    // Line breaks become spaces and every space becomes a semicolon, so all fields
                    // share one separator; runs of spaces leave empty fields, which GetReflection
                    // rejects.
                    var content = treader.ReadToEnd()
                        .Replace("\r\n", " ")
                        .Replace("\n", " ")
                        .Replace(" ", ";");
                    // The first character picks the component: E in either case means SCE,
                    // anything else SCI. The range is always 10 nm steps from 400 to 700 nm.
                    var sepchar = content.Substring(0, 1);
                    var measurement = new SelveRaMeasurement
                        {
                            Range = new SelveRaRange(SelveRaRange.RangeStep.w10nm, SelveRaRange.RangeWidth.w400to700),
                            SpecularComponent = sepchar.Equals("E", StringComparison.OrdinalIgnoreCase) ? SpecularComponent.SCE : SpecularComponent.SCI
                        };
                    // Data is null when GetReflection cannot read every value, but the measurement
                    // itself is still returned.
                    measurement.Data = GetReflection(content, measurement.Range);

                    return measurement;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("Error during deserialization of SelveRaReflections xml. {0}", ex));
            }

            return null;
        }

        public static SelveRaMeasurement LoadReferenceData(string extracted, SpecularComponent comp)
        {
            var split = extracted.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var offset = comp == SpecularComponent.SCI ? 2 : 7;
            var tempfile = new StringBuilder();
            tempfile.AppendLine(split[offset++]);
            tempfile.AppendLine(split[offset++]);
            tempfile.AppendLine(split[offset++]);
            tempfile.AppendLine(split[offset++]);
            tempfile.AppendLine(split[offset]);

            // The five lines are rejoined and parsed as .dat text, so the component of the result
            // comes from their first character, not from comp.
            using (var datstream = new MemoryStream(Encoding.UTF8.GetBytes(tempfile.ToString())))
            {
                return LoadDat(datstream);
            }
        }

        private static double[] GetReflection(string data, SelveRaRange range)
        {
            // Field layout per step: 10 nm reads 31 values after skipping 6 fields, 20 nm reads 16
            // after 4, and 5 nm reads 61 after 4. Any other interval keeps total at 0, so an input
            // of at least four fields yields an empty array.
            var total = 0;
            var startindex = 4;
            switch (range.Interval)
            {
                // R .. ranges from 400 - 700 nm in 5 nm steps with inner part replacement by zeros.
                case 5:
                    total = 61;
                    break;
                // R ..ranges from 400 - 700 nm in 10 nm steps.
                case 10:
                    total = 31;
                    startindex = 6;
                    break;
                // R20 ranges from 400 - 700 nm in 20 nm steps.
                case 20:
                    total = 16;
                    break;
            }

            if (!string.IsNullOrEmpty(data))
            {
                var values = data.Split(';').ToArray();
                // Example for 10 nm: at least 37 fields are needed, and fields 6 to 36 become the
                // 31 values.
                if (values.Length >= (total + startindex))
                {
                    var reflections = new double[total];
                    var success = 0;
                    for (var ix = 0; ix < total; ix++)
                    {
                        double value;
                        if (!string.IsNullOrEmpty(values[ix + startindex]))
                            if (double.TryParse(values[ix + startindex], NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                            {
                                // Values are parsed with the invariant culture and scaled by 0.01,
                                // so 85.2 becomes about 0.852.
                                reflections[ix] = value * 0.01f;
                                success++;
                            }
                    }

                    // One empty or unparsable field makes the whole result null rather than a
                    // partial array.
                    if (success == total)
                    {
                        return reflections;
                    }
                }
            }

            return null;
        }

        public static SelveRaMeasurement LoadXml(Stream xmlStream)
        {
            // check new format
            try
            {
                Trace.TraceInformation("Loading new xml file...");
                var serializer = new XmlSerializer(typeof(SelveRaMeasurement));

                object obj;
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                // The reader leaves the stream open, because XmlReaderSettings.CloseInput defaults
                // to false; the old-format attempt below depends on this after rewinding.
                using (var reader = XmlReader.Create(xmlStream, settings))
                {
                    obj = serializer.Deserialize(reader);
                }
                Trace.TraceInformation("XML file is deserialized successfully.");
                return obj as SelveRaMeasurement;
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("Error during deserialization of SelveRaReflections xml, second attempt to load old format will be performed: {0}", ex));
            }

            // check old format
            try
            {
                Trace.TraceInformation("Loading old xml file...");
                // Needs a seekable stream, since LoadOldXml rewinds to the start; null comes back
                // when both formats fail.
                return LoadOldXml(xmlStream);
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("Error during deserialization of SelveRaReflections xml: {0}", ex));
            }

            return null;
        }

        private static SelveRaMeasurement LoadOldXml(Stream stream)
        {
            // Rewinds because the XmlSerializer attempt may have consumed part of the stream.
            stream.Seek(0, SeekOrigin.Begin);
            using (TextReader treader = new StreamReader(stream, Encoding.UTF8))
            {
                var doc = XDocument.Load(treader, LoadOptions.None);
                // Numbers are parsed with only a decimal point allowed, so a sign or exponent
                // throws; LoadXml catches that and returns null.
                var data =
                    doc.Descendants("Data").Elements("double").Select(
                        array =>
                        double.Parse(array.Value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture)).ToArray();
                var step = doc.Descendants("Range").Elements().First(c => c.Name == "Step").Value;
                var width = doc.Descendants("Range").Elements().First(c => c.Name == "Width").Value;
                // Step text other than w10nm means 20 nm, and Width text other than w400to700
                // means 360 to 750 nm. The pair 20 nm with 360 to 750 nm throws in the
                // constructors below, and so does a value count that differs from Range.Count.
                var step2 = step.Equals("w10nm", StringComparison.OrdinalIgnoreCase) ? SelveRaRange.RangeStep.w10nm : SelveRaRange.RangeStep.w20nm;
                var width2 = width.Equals("w400to700", StringComparison.OrdinalIgnoreCase) ? SelveRaRange.RangeWidth.w400to700 : SelveRaRange.RangeWidth.w360to750;
                // Nothing is read for the component or date, so SCI and DateTime.MinValue are
                // filled in.
                return new SelveRaMeasurement(new SelveRaRange(step2, width2),
                    SpecularComponent.SCI, data, DateTime.MinValue);
            }
        }

        /// <summary>
        /// Writes the XmlSerializer form that LoadXml tries first; any failure is logged and
        /// reported as false.
        /// </summary>
        public static bool Save(SelveRaMeasurement measurement, Stream xmlStream)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(SelveRaMeasurement));
                serializer.Serialize(xmlStream, measurement);
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error during serialization of SelveRaReflections object: {0}", ex);
                return false;
            }
        }

        #endregion
    }
}
