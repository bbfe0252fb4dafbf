/*
 * Reads a Qcollect XML stream into a list of AM6i measurements, one for each MeasurementTask under
 * the root's Worklist. The document is loaded first, and the root must hold CreatedFromFileName
 * and Worklist. Each task then supplies a name from ColorCode, a MeasurementTaskID tag, and a
 * BMMeasurement with a serial number, coarseness and glint values, and per-angle reflectances.
 * When ignoreErrors is false, a missing element throws FractalException. When it is true, a
 * missing document-level element returns an empty list, while a missing task-level element drops
 * just that task.
 */
namespace SELROTEC.GALMEREX.Fractal.MeasurementImport
{
    using System;
    using System.Collections.Generic;
    using Range = SELROTEC.GALMEREX.Fractal.Range;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using SELROTEC.GALMEREX.Fractal.Data;
    using SELROTEC.GALMEREX.Fractal.Exceptions;
    using SELROTEC.GALMEREX.Fractal.Instruments;

    /// <summary>
    /// Import Qcollect XML formatted files
    /// </summary>
    public class MeasurementImportQcollect : IMeasurementImport
    {
        /// <summary>
        /// The gloss correction to use
        /// </summary>
        private const double GlossCorrection = 0;

        /// <summary>
        /// Gets the qcollect dialog filter
        /// </summary>
        /// <value>
        /// The qcollect dialog filter.
        /// </value>
        public string DialogFilter
        {
            get
            {
                // The label and the file pattern are separated by a pipe, the format that file
                // dialog filter strings use.
                return "Qcollect (*.xml)| *.xml";
            }
        }

        #region Public Methods

        /// <summary>
        /// Create measurement from the provided stream
        /// </summary>
        /// <param name="stream">The stream to use</param>
        /// <returns>A <see cref="Measurement"/></returns>
        public List<Measurement> CreateMeasurement(Stream stream)
        {
            // This overload is strict: with ignoreErrors false, any missing element throws instead
            // of being skipped.
            return this.CreateMeasurement(stream, false);
        }

        /// <summary>
        /// Create measurement from the provided stream
        /// </summary>
        /// <param name="stream">The stream to use</param>
        /// <param name="ignoreErrors">Ignore errors and return what ever that has been processed so far with no null checks</param>
        /// <returns>A <see cref="Measurement"/></returns>
        public List<Measurement> CreateMeasurement(Stream stream, bool ignoreErrors)
        {
            // The list is created before parsing so that every early exit under ignoreErrors can
            // return it empty.
            List<Measurement> measurements = new List<Measurement>();

            XDocument docImport;

            // DTDs are ignored and no resolver is set, so external references in the document are
            // not fetched during load. The reader is disposed once the whole tree is in memory,
            // and the caller's stream stays open because CloseInput is left at its default.
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                docImport = XDocument.Load(reader);
            }

            XElement xRoot = docImport.Root;

            if (xRoot == null)
            {
                if (ignoreErrors)
                {
                    // Return empty..
                    return measurements;
                }
                else
                {
                    throw new FractalException("Not a valid XML file");
                }
            }

            XElement xFileCreatedFrom = xRoot.Element("CreatedFromFileName");

            if (xFileCreatedFrom == null)
            {
                if (ignoreErrors)
                {
                    // Return empty..
                    return measurements;
                }
                else
                {
                    throw new FractalException("Could not find element CreatedFromFileName");
                }
            }

            // The source file name is read once, and this single Tag instance is attached to every
            // measurement built below.
            Tag tagFile = new Tag(xFileCreatedFrom.Value, "CreatedFromFileName");

            XElement xWorklist = xRoot.Element("Worklist");

            if (xWorklist == null)
            {
                if (ignoreErrors)
                {
                    // Return empty..
                    return measurements;
                }
                else
                {
                    throw new FractalException("Could not find element Worklist");
                }
            }

            // Each task yields at most one measurement. In ignore mode, a missing task-level
            // element moves on to the next task through continue instead of returning.
            foreach (XElement measurementTask in xWorklist.Elements("MeasurementTask"))
            {
                XElement xmlColorCode = measurementTask.Element("ColorCode");

                if (xmlColorCode == null)
                {
                    if (!ignoreErrors)
                    {
                        throw new FractalException("Could not find element ColorCode");
                    }
                    else
                    {
                        continue;
                    }
                }

                string testname = xmlColorCode.Value;

                // Names longer than 31 characters keep only their first 31. For example, a
                // 40-character ColorCode keeps characters 0 to 30, and the error messages below
                // show this shortened name.
                if (testname.Length > 31)
                {
                    testname = testname.Substring(0, 31);
                }

                XElement xmlRecipeID = measurementTask.Element("MeasurementTaskID");

                if (xmlRecipeID == null)
                {
                    if (!ignoreErrors)
                    {
                        throw new FractalException("Could not find element MeasurementTaskID for " + testname);
                    }
                    else
                    {
                        continue;
                    }
                }

                // The task ID is kept as a tag labelled "MeasurementTaskID" and added to the
                // measurement once it is built.
                Tag tagRecipeID = new Tag(xmlRecipeID.Value, "MeasurementTaskID");

                XElement xmlMeasurement = measurementTask.Element("BMMeasurement");

                if (xmlMeasurement == null)
                {
                    if (!ignoreErrors)
                    {
                        throw new FractalException("Could not find element BMMeasurement for " + testname);
                    }
                    else
                    {
                        continue;
                    }
                }

                // The instrument serial number becomes the measurement's device name.
                XElement xmlSerial = xmlMeasurement.Element("SerialNumber");

                if (xmlSerial == null)
                {
                    if (!ignoreErrors)
                    {
                        throw new FractalException("Could not find element SerialNumber for " + testname);
                    }
                    else
                    {
                        continue;
                    }
                }

                string deviceName = xmlSerial.Value;

                XElement xmlVisualCoarseness = xmlMeasurement.Element("VisualCoarseness");

                if (xmlVisualCoarseness == null)
                {
                    if (!ignoreErrors)
                    {
                        throw new FractalException("Could not find element VisualCoarseness for " + testname);
                    }
                    else
                    {
                        continue;
                    }
                }

                // The number is parsed with the invariant culture, so a decimal point is expected
                // whatever the machine locale. Text that cannot be parsed throws FormatException
                // even in ignore mode.
                float visualCoarseness = Convert.ToSingle(xmlVisualCoarseness.Value, System.Globalization.CultureInfo.InvariantCulture);

                XElement xmlDiffuseCoarseness = xmlMeasurement.Element("DiffuseCoarseness");

                if (xmlDiffuseCoarseness == null)
                {
                    if (!ignoreErrors)
                    {
                        throw new FractalException("Could not find element DiffuseCoarseness for " + testname);
                    }
                    else
                    {
                        continue;
                    }
                }

                float diffuseCoarseness = Convert.ToSingle(xmlDiffuseCoarseness.Value, System.Globalization.CultureInfo.InvariantCulture);

                XElement xmlGlint25 = xmlMeasurement.Element("Glint25");

                if (xmlGlint25 == null)
                {
                    if (!ignoreErrors)
                    {
                        throw new FractalException("Could not find element Glint25 for " + testname);
                    }
                    else
                    {
                        continue;
                    }
                }

                float glint25 = Convert.ToSingle(xmlGlint25.Value, System.Globalization.CultureInfo.InvariantCulture);

                XElement xmlGlint45 = xmlMeasurement.Element("Glint45");

                if (xmlGlint45 == null)
                {
                    if (!ignoreErrors)
                    {
                        throw new FractalException("Could not find element Glint45 for " + testname);
                    }
                    else
                    {
                        continue;
                    }
                }

                float glint45 = Convert.ToSingle(xmlGlint45.Value, System.Globalization.CultureInfo.InvariantCulture);

                XElement xmlGlint75 = xmlMeasurement.Element("Glint75");

                if (xmlGlint75 == null)
                {
                    if (!ignoreErrors)
                    {
                        throw new FractalException("Could not find element Glint75 for " + testname);
                    }
                    else
                    {
                        continue;
                    }
                }

                float glint75 = Convert.ToSingle(xmlGlint75.Value, System.Globalization.CultureInfo.InvariantCulture);

                Geometries<R> geometries = new Geometries<R>();

                // Each BMMeasurementAngle adds one geometry. In ignore mode, an entry without an
                // Angle element is skipped for that angle only.
                foreach (XElement xmlAngles in xmlMeasurement.Elements("BMMeasurementAngle"))
                {
                    int angle;

                    XElement xmlAngle = xmlAngles.Element("Angle");

                    if (xmlAngle == null)
                    {
                        if (!ignoreErrors)
                        {
                            throw new FractalException("Could not find element Angle for " + testname);
                        }
                        else
                        {
                            continue;
                        }
                    }

                    angle = Convert.ToInt32(xmlAngle.Value);

                    // The geometry is found by matching its aspecular angle among
                    // AM6iFactory.Geometries. If nothing matches, FirstOrDefault yields the type's
                    // default, which is then added as it is.
                    Geometry geometry = AM6iFactory.Geometries.FirstOrDefault(g => g.AspecularAngle == angle);

                    // The array has 31 slots for 400 to 700 nm in 10 nm steps.
                    double[] reflections = new double[31];

                    for (int pos = 0; pos < reflections.Length; pos++)
                    {
                        // The wavelength comes from the slot index: pos 0 gives 400, pos 5 gives
                        // 450 and pos 30 gives 700, read from elements R400 to R700.
                        int wavelength = 400 + (pos * 10);

                        XElement xmlReflection = xmlAngles.Element("R" + wavelength);

                        if (xmlReflection == null)
                        {
                            if (!ignoreErrors)
                            {
                                throw new FractalException("Could not find angle " + angle + " wavelength " + wavelength + " for " + testname);
                            }
                            else
                            {
                                // A missing wavelength is skipped in ignore mode, so its slot
                                // keeps the array default of 0.0.
                                continue;
                            }
                        }

                        // The file stores percentages and dividing by 100 stores fractions, so
                        // 45.2 becomes 0.452.
                        reflections[pos] = Convert.ToDouble(xmlReflection.Value, System.Globalization.CultureInfo.InvariantCulture) / 100.0;
                    }

                    // Every angle is given AM6iFactory.Range as its wavelength range and the
                    // constant gloss correction of 0.
                    geometries.Add(geometry, new R(GlossCorrection, AM6iFactory.Range, reflections));
                }

                // The instrument is recorded as "Unknown" and no creation time is passed.
                InstrumentInfo info = new Data.InstrumentInfo("Unknown");

                // The collected geometries are wrapped in AM6i<R>. The diffuse and visual
                // coarseness and the three glint values read above go into the measurement
                // alongside them.
                AM6iMeasurement meas = new AM6iMeasurement(testname, deviceName, true, new AM6i<R>(geometries), diffuseCoarseness, visualCoarseness, glint25, glint45, glint75, info: info);
                // Tags are added after construction, so tagFile ends up shared by every
                // measurement in the result.
                meas.Tags.Add(tagRecipeID);
                meas.Tags.Add(tagFile);
                measurements.Add(meas);
            }

            // In ignore mode, this holds only the tasks that passed every element check and may be
            // empty.
            return measurements;
        }
        #endregion
    }
}
