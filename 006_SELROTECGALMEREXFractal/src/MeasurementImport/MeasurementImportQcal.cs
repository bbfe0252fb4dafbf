namespace SELROTEC.GALMEREX.Fractal.MeasurementImport
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Range = SELROTEC.GALMEREX.Fractal.Range;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using SELROTEC.GALMEREX.Fractal.Data;
    using SELROTEC.GALMEREX.Fractal.Exceptions;
    using Instruments;

    /// <summary>
    /// Import Qcal XML formatted files
    /// </summary>
    public class MeasurementImportQcal : IMeasurementImport
    {
        /// <summary>
        /// The gloss correction to use
        /// </summary>
        private const double GlossCorrection = 0;

        /// <summary>
        /// Gets the qcal dialog filter
        /// </summary>
        /// <value>
        /// The qcal dialog filter.
        /// </value>
        public string DialogFilter
        {
            get
            {
                return "Qcal (*.xml)| *.xml";
            }
        }

        #region Public Methods

        /// <summary>
        /// Create measurement from the provided stream
        /// </summary>
        /// <param name="stream">The stream to use</param>
        /// <returns>A <see cref="Measurement"/></returns>
        public List<Measurement> CreateMeasurement(System.IO.Stream stream)
        {
            return this.CreateMeasurement(stream, false);
        }

        /// <summary>
        /// Create measurement from the provided stream
        /// </summary>
        /// <param name="stream">The stream to use</param>
        /// <param name="ignoreErrors">Ignore errors and return what ever that has been processed so far with no null checks</param>
        /// <returns>A <see cref="Measurement"/></returns>
        public List<Measurement> CreateMeasurement(System.IO.Stream stream, bool ignoreErrors)
        {
            XElement root;

            // DTD processing is ignored and no resolver is set, so external entities and DTD
            // references in the file are never fetched.
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                root = XDocument.Load(reader).Root;
            }

            if (root == null)
            {
                if (ignoreErrors)
                {
                    // Return empty..
                    return new List<Measurement>();
                }
                else
                {
                    throw new FractalException("Not a valid XML file");
                }
            }

            // An Import element takes precedence; Task and AverageAngle are only looked at when
            // the root has no Import child.
            XElement import = root.Element("Import");

            if (import != null)
            {
                return this.ImportCreateMeasurement(import, ignoreErrors);
            }
            else
            {
                XElement task = root.Element("Task");

                IEnumerable<XElement> averages = root.Elements("AverageAngle");

                // AverageAngle elements are only used together with a Task, since the device name
                // and type come from the Task.
                if (averages.Any() && task != null)
                {
                    return this.CreateMeasurement(task, averages, ignoreErrors);
                }

                if (task != null)
                {
                    return this.CreateMeasurement(task, ignoreErrors);
                }
            }

            // A root with neither Import nor Task yields an empty list even when ignoreErrors is
            // false.
            return new List<Measurement>();
        }

        /// <summary>
        /// Create measurement from the specified element
        /// </summary>
        /// <param name="task">The xml element to use</param>
        /// <param name="ignoreErrors">Ignore errors and return what ever that has been processed so far with no null checks</param>
        /// <returns>A <see cref="Measurement"/></returns>
        private List<Measurement> CreateMeasurement(XElement task, bool ignoreErrors)
        {
            XElement wavelength = task.Element("Wavelength");

            if (wavelength == null)
            {
                if (ignoreErrors)
                {
                    // Return empty..
                    return new List<Measurement>();
                }
                else
                {
                    throw new FractalException("Wavelength element not found");
                }
            }

            int start = Convert.ToInt32(wavelength.Attribute("Start").Value);
            int end = Convert.ToInt32(wavelength.Attribute("End").Value);
            byte interval = Convert.ToByte(wavelength.Attribute("Interval").Value);

            // Both ends are inclusive, so Start 400, End 700 and Interval 10 give (300 / 10) + 1 =
            // 31 wavelengths. An interval of zero throws DivideByZeroException, and a value
            // outside 0 to 255 fails in Convert.ToByte.
            int count = ((end - start) / interval) + 1;

            Range range = new Range(start, count, interval, false);

            XElement name = task.Element("DeviceName");

            if (name == null)
            {
                if (ignoreErrors)
                {
                    // Return empty..
                    return new List<Measurement>();
                }

                throw new FractalException("DeviceName element not found");
            }

            string deviceName = name.Value;

            XElement type = task.Element("DeviceType");

            if (type == null)
            {
                if (ignoreErrors)
                {
                    // Return empty..
                    return new List<Measurement>();
                }

                throw new FractalException("DeviceType element not found");
            }

            string deviceType = type.Value;

            List<Measurement> result = new List<Measurement>();

            // Unlike the device checks above, a missing TileName in this loop throws even when
            // ignoreErrors is true.
            foreach (XElement measurement in task.Elements("Measurement"))
            {
                DateTime? created = null;

                XElement created2 = measurement.Element("Created");

                if (created2 != null)
                {
                    created = ImportHelper.ConvertToDateTime(created2.Value);
                }

                XElement tileName = measurement.Element("TileName");

                if (tileName == null)
                {
                    throw new FractalException("TileName element not found");
                }

                string testname = tileName.Value;

                // Names are cut to their first 31 characters; two tiles that differ only after
                // that end up with the same name.
                if (testname.Length > 31)
                {
                    testname = testname.Substring(0, 31);
                }

                Geometries<R> geometries = new Geometries<R>();

                foreach (XElement xmlAngle in measurement.Elements("Angle"))
                {
                    // The Resulting angle must be one that GetGeometry maps, or the whole import
                    // fails with a FractalException regardless of ignoreErrors.
                    Geometry geometry = GetGeometry(Convert.ToInt32(xmlAngle.Attribute("Resulting").Value));

                    double[] reflections = new double[count];
                    int wave = start;

                    // Every wavelength in the range needs its own R_ attribute, such as R_400,
                    // R_410 and so on; a missing one causes a NullReferenceException on Value.
                    for (int pos = 0; pos < reflections.Length; pos++)
                    {
                        reflections[pos] = Convert.ToDouble(xmlAngle.Attribute("R_" + wave).Value, CultureInfo.InvariantCulture);
                        wave += interval;
                    }

                    geometries.Add(geometry, new R(GlossCorrection, range, reflections));
                }

                InstrumentInfo info = new Data.InstrumentInfo("Unknown", created);
                Measurement meas = new Data.Measurement(testname, deviceType, deviceName, true, geometries, info: info);

                result.Add(meas);
            }

            return result;
        }

        /// <summary>
        /// Create measurement from the specified element
        /// </summary>
        /// <param name="task">the task element to use</param>
        /// <param name="averages">the average elements to use</param>
        /// <param name="ignoreErrors">Ignore errors and return what ever that has been processed so far with no null checks</param>
        /// <returns>A <see cref="Measurement"/></returns>
        private List<Measurement> CreateMeasurement(XElement task, IEnumerable<XElement> averages, bool ignoreErrors)
        {
            XElement name = task.Element("DeviceName");

            if (name == null)
            {
                if (ignoreErrors)
                {
                    // Return empty..
                    return new List<Measurement>();
                }

                throw new FractalException("DeviceName element not found");
            }

            string deviceName = name.Value;

            XElement type = task.Element("DeviceType");

            if (type == null)
            {
                if (ignoreErrors)
                {
                    // Return empty..
                    return new List<Measurement>();
                }

                throw new FractalException("DeviceType element not found");
            }

            string deviceType = type.Value;

            // Averages are always read on the AM6i wavelength range; the Task's Wavelength element
            // is not consulted in this path.
            Range range = AM6iFactory.Range;

            Dictionary<string, Geometries<R>> collection = new Dictionary<string, Geometries<R>>();

            foreach (XElement average in averages)
            {
                XElement tileName = average.Element("TileName");

                if (tileName == null)
                {
                    if (ignoreErrors)
                    {
                        // Return empty..
                        return new List<Measurement>();
                    }

                    throw new FractalException("TileName element not found");
                }

                string testname = tileName.Value;

                if (testname.Length > 31)
                {
                    testname = testname.Substring(0, 31);
                }

                // Several AverageAngle elements with the same (possibly truncated) tile name are
                // merged into one measurement, one geometry per angle.
                if (!collection.ContainsKey(testname))
                {
                    collection.Add(testname, new Geometries<R>());
                }

                Geometry geometry = GetGeometry(Convert.ToInt32(average.Attribute("Resulting").Value));

                double[] refl = new double[range.Count];
                int wave = range.Offset;

                for (int pos = 0; pos < refl.Length; pos++)
                {
                    refl[pos] = Convert.ToDouble(average.Attribute("R_" + wave).Value, CultureInfo.InvariantCulture);
                    wave += range.Step;
                }

                collection[testname].Add(geometry, new R(GlossCorrection, range, refl));
            }

            // These measurements carry no InstrumentInfo. Their order follows the dictionary's
            // enumeration, not a guaranteed file order.
            return collection.Select(m => new Data.Measurement(m.Key, deviceType, deviceName, true, m.Value)).ToList();
        }

        /// <summary>
        /// Create a measurement from the specified element
        /// </summary>
        /// <param name="import">the import element to use</param>
        /// <param name="ignoreErrors">Ignore errors and return what ever that has been processed so far with no null checks</param>
        /// <returns>A <see cref="Measurement"/></returns>
        private List<Measurement> ImportCreateMeasurement(XElement import, bool ignoreErrors)
        {
            Range range = AM6iFactory.Range;

            List<Measurement> result = new List<Measurement>();

            foreach (XElement xmlExport in import.Elements("Sample"))
            {
                XAttribute name = xmlExport.Attribute("Name");

                if (name == null)
                {
                    if (ignoreErrors)
                    {
                        // Return empty..
                        return new List<Measurement>();
                    }

                    // The message names DeviceName, but what is checked here is the Sample's Name
                    // attribute.
                    throw new FractalException("DeviceName element not found");
                }

                string testname = name.Value;

                if (testname.Length > 31)
                {
                    testname = testname.Substring(0, 31);
                }

                Geometries<R> geometries = new Geometries<R>();

                foreach (XElement xmlReflectance in xmlExport.Elements("Angle"))
                {
                    Geometry geometry = GetGeometry(Convert.ToInt32(xmlReflectance.Attribute("Resulting").Value));

                    XElement reflections = xmlReflectance.Element("Reflections");

                    if (reflections == null)
                    {
                        if (ignoreErrors)
                        {
                            // Return empty..
                            return new List<Measurement>();
                        }

                        throw new FractalException("Reflections element not found");
                    }

                    // The reflectance count is whatever the space-separated list holds; it is not
                    // checked against range.Count before it is paired with the AM6i range.
                    double[] refl = reflections.Value.ToString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => Convert.ToDouble(s, CultureInfo.InvariantCulture)).ToArray();

                    geometries.Add(geometry, new R(GlossCorrection, range, refl));
                }

                // This format supplies no device type or serial, so both are set to "Unknown".
                result.Add(new Data.Measurement(testname, "Unknown", "Unknown", true, geometries));
            }

            return result;
        }

        /// <summary>
        /// Get geometry for the specified resulting angle
        /// </summary>
        /// <param name="resultingAngle">The resulting angle to use</param>
        /// <returns>A <see cref="Geometry"/></returns>
        private static Geometry GetGeometry(int resultingAngle)
        {
            // -8 (SCE) maps to the SF600 Ex geometry, 8 (SCI) to SF600 In. Every other angle not listed throws,
            // so callers cannot skip an unknown angle by passing ignoreErrors.
            switch (resultingAngle)
            {
                case -15: return AM6iFactory.GeoMin15;
                case -8: return SF600ExFactory.Geo;
                case 8: return SF600InFactory.Geo;
                case 25: return AM6iFactory.Geo25;
                case 15: return AM6iFactory.GeoPlus15;
                case 45: return AM6iFactory.Geo45;
                case 75: return AM6iFactory.Geo75;
                case 110: return AM6iFactory.Geo110;
                default:
                    throw new FractalException(string.Format("Resulting angle {0} cannot be converted", resultingAngle));
            }
        }
        #endregion
    }
}
