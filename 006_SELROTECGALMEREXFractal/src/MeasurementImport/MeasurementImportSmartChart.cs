/*
 * Reads a SmartChart XML stream and turns it into a list of BYKmaciMeasurement objects, each
 * holding one reflectance curve per geometry in BYKmaciFactory.Geometries plus a set of texture
 * values looked up by numeric key. CreateMeasurement loads the document, checks the root's
 * children for one of four layouts in a fixed order, and hands off to the matching
 * Create...Measurement method. All four layout methods build their measurements through
 * CreateCurve and FindTexture, passing a different parent element and match attribute name per
 * layout. The ignoreErrors flag only affects the structure checks in the layout methods, turning
 * them into empty results or skipped entries; exceptions from CreateCurve, FindTexture and XML
 * parsing still propagate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal.MeasurementImport
{
    /// <summary>
    /// SmartChart files can be exported as XML file from all BYK instruments.
    /// As the same file format is used for different types of measurements, 
    /// we could not rely on the file extension only and reading the file was necessary
    /// </summary>
    public class MeasurementImportSmartChart : IMeasurementImport
    {
        #region public fields

        /// <summary>
        /// Filter string for a file dialog, in "description|pattern" form, so only .xml files are
        /// offered for import.
        /// </summary>
        public string DialogFilter
        {
            get { return "SmartChart (*.xml)| *.xml"; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// should raise an exception if file could not be processed
        /// </summary>
        public List<Measurement> CreateMeasurement(Stream stream)
        {
            // Same as the two-argument overload with ignoreErrors false, so any missing structure
            // raises a FractalException instead of yielding an empty list.
            return CreateMeasurement(stream, false);
        }

        /// <summary>
        /// should raise an exception if file could not be processed
        /// </summary>
        public List<Measurement> CreateMeasurement(Stream stream, bool ignoreErrors)
        {
            // A stream that is not well-formed XML throws here from XDocument.Load, whatever
            // ignoreErrors is set to.
            XDocument doc = XDocument.Load(stream);
            XElement rootElement = doc.Root;
            if (rootElement == null)
            {
                if (ignoreErrors) return new List<Measurement>();
                throw new FractalException("Not a valid XML file");
            }
            // Standard
            XElement standardElement = rootElement.Element("Standard");
            // The layouts are tested in order and the first match wins, so a root that has both a
            // Standard and a StandardGroup child is read only as a single Standard.
            if (standardElement != null)
            {
                return CreateStandardMeasurement(standardElement, ignoreErrors);
            }
            // StandardGroup
            XElement standardGroupElement = rootElement.Element("StandardGroup");
            // Reached only when the root has no Standard child.
            if (standardGroupElement != null)
            {
                return CreateStandardGroupMeasurement(standardGroupElement, ignoreErrors);
            }
            // Calibration File
            XElement calibrateionCheckElement = rootElement.Element("StandardContainers");
            // The StandardContainers layout may yield a standard plus zone measurements per
            // container; see CreateStandardContainerMeasurement.
            if (calibrateionCheckElement != null)
            {
                return CreateStandardContainerMeasurement(calibrateionCheckElement, ignoreErrors);
            }
            // MeasureSeries
            var measureSeriesGroupsElement = rootElement.Elements("MeasureSeriesGroup").ToList();
            // Unlike the other layouts, all MeasureSeriesGroup children of the root are gathered,
            // not just the first, and each is processed in turn.
            if (measureSeriesGroupsElement.Any())
            {
                return CreateMeasureSeriesGroupMeasurement(measureSeriesGroupsElement, ignoreErrors);
            }
            // None of the four known children was found, so the XML is well-formed but has no
            // recognised layout.
            if (ignoreErrors) return new List<Measurement>();
            throw new FractalException("XML file is not a SmartChart file");
        }

        #endregion

        #region private fields

        /// <summary>
        /// Passed as the first argument of every R built in CreateCurve, so all curves share this
        /// value.
        /// </summary>
        private const double GlossCorrection = 0.0;
        /// <summary>
        /// The three names match XML attributes, which are case-sensitive; "Type" is used to find
        /// spectra in the Standard and StandardContainers layouts, "Id" in the group and series
        /// layouts, and "id" to find texture values in the Standard and StandardContainers layouts.
        /// </summary>
        private const string AspecularAngleName1 = "Type";
        private const string AspecularAngleName2 = "Id";
        private const string AspecularAngleName3 = "id";

        /// <summary>
        /// Numeric keys compared as text with an entry's match attribute in FindTexture; key 1207
        /// is matched against the string "1207".
        /// </summary>
        private const int GraininessIndex = 1207;
        private const int SparklingGrade15Index = 1234;
        private const int SparklingGrade45Index = 1236;
        private const int SparklingGrade75Index = 1238;

        private const int SparklingArea15Index = 1195;
        private const int SparklingArea45Index = 1198;
        private const int SparklingArea75Index = 1201;

        private const int SparklingIntensity15Index = 1210;
        private const int SparklingIntensity45Index = 1212;
        private const int SparklingIntensity75Index = 1214;

        /// <summary>
        /// Read only by the Standard and StandardContainers layouts; the group and series layouts
        /// pass their Fluorescent-based value in this argument position instead.
        /// </summary>
        private const int IntEmissionIndex = 1766;

        #endregion

        #region private methods

        /// <summary>
        /// Handles a single Standard element whose spectra are stored as escaped XML text inside
        /// SpectralData, which has to be parsed as a second document before curves and textures can
        /// be read.
        /// </summary>
        private static List<Measurement> CreateStandardMeasurement(XElement standard, bool ignoreErrors)
        {
            // The name attribute is read directly, so a Standard without it fails with a
            // NullReferenceException regardless of ignoreErrors.
            string standardNameString = standard.Attribute("name").Value.Trim();
            // Names are capped at 31 characters; a 40-character name keeps its first 31 characters
            // and drops the last 9.
            if (standardNameString.Length > 31) standardNameString = standardNameString.Substring(0, 31);

            // Messwerte holen
            XElement spectralMeasures = standard.Element("SpectralMeasures");
            // Each missing step in the path SpectralMeasures, SpectralData, Spectrums returns an
            // empty list under ignoreErrors and throws otherwise.
            if (spectralMeasures == null)
            {
                if (ignoreErrors) return new List<Measurement>();
                throw new FractalException("Could not find element 'SpectralMeasures'");
            }
            XElement spectralData = spectralMeasures.Element("SpectralData");
            if (spectralData == null)
            {
                if (ignoreErrors) return new List<Measurement>();
                throw new FractalException("Could not find element 'SpectralData'");
            }

            // The serial number comes from the serialNoMaster attribute of SpectralData, not from
            // the Standard element.
            string serialNumberString = spectralData.Attribute("serialNoMaster").Value;

            // serialized spectral values are split by newlines, so we have to put it together again
            string[] spectralDataStrings = spectralData.Value.Split('\n');
            // Trimming each line and joining them with nothing turns text like "<a>\n  <b/>\n</a>"
            // into "<a><b/></a>"; whitespace at the start or end of a line inside a text value is
            // removed as well.
            var all = new StringBuilder();
            foreach (string s in spectralDataStrings) all.Append(s.Trim());

            // load
            XDocument doc = XDocument.Load(new StringReader(all.ToString()));
            // The nested document's root holds both the Spectrums element and the texture entries,
            // so curves are read from spectraElement but textures from element.
            XElement element = doc.Root;
            if (element == null)
            {
                if (ignoreErrors) return new List<Measurement>();
                throw new FractalException("Could not convert spectral data into XML");
            }
            XElement spectraElement = element.Element("Spectrums");
            if (spectraElement == null)
            {
                if (ignoreErrors) return new List<Measurement>();
                throw new FractalException("Could not find element 'Spectrums'");
            }
            // One curve per geometry is added in BYKmaciFactory.Geometries order; any geometry
            // without a matching Spectrum makes CreateCurve throw.
            var geos = new Geometries<R>();
            foreach (var geo in BYKmaciFactory.Geometries)
            {
                geos.Add(geo, CreateCurve(geo.AspecularAngle, spectraElement, AspecularAngleName1));
            }
            // Each texture key must be present either directly under the nested root or under a
            // ScalesValues child, otherwise FindTexture throws.
            var graininess = FindTexture(GraininessIndex, element, AspecularAngleName3);
            var grade15 = FindTexture(SparklingGrade15Index, element, AspecularAngleName3);
            var grade45 = FindTexture(SparklingGrade45Index, element, AspecularAngleName3);
            var grade75 = FindTexture(SparklingGrade75Index, element, AspecularAngleName3);
            var area15 = FindTexture(SparklingArea15Index, element, AspecularAngleName3);
            var area45 = FindTexture(SparklingArea45Index, element, AspecularAngleName3);
            var area75 = FindTexture(SparklingArea75Index, element, AspecularAngleName3);
            var intensity15 = FindTexture(SparklingIntensity15Index, element, AspecularAngleName3);
            var intensity45 = FindTexture(SparklingIntensity45Index, element, AspecularAngleName3);
            var intensity75 = FindTexture(SparklingIntensity75Index, element, AspecularAngleName3);
            var intEmission = FindTexture(IntEmissionIndex, element, AspecularAngleName3);
            var info = new InstrumentInfo("Unknown", null, null, null, null, null, null);
            // Texture arguments follow the order grade, intensity, area for each angle, which
            // differs from the order they are read in above; keep that order when adding or moving
            // values.
            var measurement = new BYKmaciMeasurement(
                standardNameString,
                serialNumberString,
                true,
                new BYKmaci<R>(geos),
                null, null, null, null, null,
                graininess, grade15, intensity15, area15, grade45, intensity45, area45,
                grade75, intensity75, area75, intEmission, null, info);
            // This layout always yields exactly one measurement when it succeeds.
            return new List<Measurement> { measurement };
        }

        /// <summary>
        /// Each child of StandardContainers may give one measurement tagged "Standard" and, after
        /// it, one measurement tagged "Zone" for each Zone under its Headers, so zones follow their
        /// standard in the returned list.
        /// </summary>
        private static List<Measurement> CreateStandardContainerMeasurement(XContainer standardContainers, bool ignoreErrors)
        {
            var measurements = new List<Measurement>();
            // A single Tag instance per kind is created here and added to every measurement of
            // that kind.
            var tagStandard = new Tag("Standard", null);
            var tagZone = new Tag("Zone", null);

            // Children without a Standard element are skipped silently, including their Headers.
            foreach (var container in standardContainers.Elements())
            {
				var standard = container.Element("Standard");
				if (standard != null) {
					// Under ignoreErrors each failed check below returns a new empty list, so
					// measurements already collected from earlier containers are discarded as
					// well.
					var nameAttribute = standard.Attribute("Name");
					if (nameAttribute == null) {
                    	if (ignoreErrors) return new List<Measurement>();
                    	throw new FractalException("Could not find attribute 'Name' for element 'Standard'");
					}
                	var nameString = nameAttribute.Value;
                	var values = standard.Element("Values");

					if (values == null) {
                    	if (ignoreErrors) return new List<Measurement>();
                    	throw new FractalException("Could not find element 'Values'");
					}

                    // Serial numbers are read per Values element, so a standard and its zones can
                    // carry different serial numbers.
                    var serialNumberAttribute = values.Attribute("DeviceSerialNumber");
					if (serialNumberAttribute == null) {
                    	if (ignoreErrors) return new List<Measurement>();
                    	throw new FractalException("Could not find attribute 'DeviceSerialNumber'");
					}

					var serialNumberString = serialNumberAttribute.Value;

					// Spectrums is passed straight to CreateCurve here, while the zone branch
					// below checks it for null first.
					var spectrums = values.Element("Spectrums");
					var geos = new Geometries<R>();
					foreach (var geo in BYKmaciFactory.Geometries)
					{
						geos.Add(geo, CreateCurve(geo.AspecularAngle, spectrums, AspecularAngleName1));
					}
					var graininess = FindTexture(GraininessIndex, values, AspecularAngleName3);
					var grade15 = FindTexture(SparklingGrade15Index, values, AspecularAngleName3);
					var grade45 = FindTexture(SparklingGrade45Index, values, AspecularAngleName3);
					var grade75 = FindTexture(SparklingGrade75Index, values, AspecularAngleName3);
					var area15 = FindTexture(SparklingArea15Index, values, AspecularAngleName3);
					var area45 = FindTexture(SparklingArea45Index, values, AspecularAngleName3);
					var area75 = FindTexture(SparklingArea75Index, values, AspecularAngleName3);
					var intensity15 = FindTexture(SparklingIntensity15Index, values, AspecularAngleName3);
					var intensity45 = FindTexture(SparklingIntensity45Index, values, AspecularAngleName3);
					var intensity75 = FindTexture(SparklingIntensity75Index, values, AspecularAngleName3);
					var intEmission = FindTexture(IntEmissionIndex, values, AspecularAngleName3);
					var info = new InstrumentInfo("Unknown", null, null, null, null, null, null);
					var measurement = new BYKmaciMeasurement(
						nameString,
						serialNumberString,
						true,
						new BYKmaci<R>(geos),
						null, null, null, null, null,
						graininess, grade15, intensity15, area15, grade45, intensity45, area45,
						grade75, intensity75, area75, intEmission, null, info);
					// The tag marks this entry as the reference, letting callers tell it apart
					// from the zone measurements added next.
					measurement.Tags.Add(tagStandard);
					measurements.Add(measurement);

					// Headers is optional; a container without it yields only its standard.
					var headers = container.Element("Headers");
					if (headers != null)
					{
						foreach(var header in headers.Elements())
						{
							// Header children without a Zone element are skipped.
							var zone = header.Element("Zone");
							if (zone != null) {
								var zoneNameAttribute = zone.Attribute("Name");
								if (zoneNameAttribute == null) {
									if (ignoreErrors) return new List<Measurement>();
									throw new FractalException("Could not find attribute 'Name' for element 'Zone'");
								}
                				var zoneName = zoneNameAttribute.Value;
                				// The standard's local variables are reused for each zone; the
                				// standard measurement has already been added to the list, so
                				// overwriting them does not change it.
                				values = zone.Element("Values");

								if (values == null) {
									if (ignoreErrors) return new List<Measurement>();
									throw new FractalException("Could not find element 'Values' for element 'Zone'");
								}

                    			serialNumberAttribute = values.Attribute("DeviceSerialNumber");
								if (serialNumberAttribute == null) {
                    				if (ignoreErrors) return new List<Measurement>();
                    				throw new FractalException("Could not find attribute 'DeviceSerialNumber'");
								}

								serialNumberString = serialNumberAttribute.Value;

								spectrums = values.Element("Spectrums");

								if (spectrums == null) {
									if (ignoreErrors) return new List<Measurement>();
									throw new FractalException("Could not find element 'Spectrums' for element 'Values'");
								}

								// A fresh Geometries set is needed for each zone so its curves are
								// not mixed with the standard's.
								geos = new Geometries<R>();
								foreach (var geo in BYKmaciFactory.Geometries)
								{
									geos.Add(geo, CreateCurve(geo.AspecularAngle, spectrums, AspecularAngleName1));
								}
								graininess = FindTexture(GraininessIndex, values, AspecularAngleName3);
								grade15 = FindTexture(SparklingGrade15Index, values, AspecularAngleName3);
								grade45 = FindTexture(SparklingGrade45Index, values, AspecularAngleName3);
								grade75 = FindTexture(SparklingGrade75Index, values, AspecularAngleName3);
								area15 = FindTexture(SparklingArea15Index, values, AspecularAngleName3);
								area45 = FindTexture(SparklingArea45Index, values, AspecularAngleName3);
								area75 = FindTexture(SparklingArea75Index, values, AspecularAngleName3);
								intensity15 = FindTexture(SparklingIntensity15Index, values, AspecularAngleName3);
								intensity45 = FindTexture(SparklingIntensity45Index, values, AspecularAngleName3);
								intensity75 = FindTexture(SparklingIntensity75Index, values, AspecularAngleName3);
								intEmission = FindTexture(IntEmissionIndex, values, AspecularAngleName3);
								info = new InstrumentInfo("Unknown", null, null, null, null, null, null);
								measurement = new BYKmaciMeasurement(
									zoneName,
									serialNumberString,
									true,
									new BYKmaci<R>(geos),
									null, null, null, null, null,
									graininess, grade15, intensity15, area15, grade45, intensity45, area45,
									grade75, intensity75, area75, intEmission, null, info);
								// Every zone measurement gets the same shared "Zone" tag.
								measurement.Tags.Add(tagZone);
								measurements.Add(measurement);
							}
						}
					}
                }
            }

            // May be empty if no container held a Standard element.
            return measurements;
        }

        /// <summary>
        /// Reads every MeasureValue found under
        /// StandardData/Standard/ValueSettings/ValueToleranceGroup, producing one measurement per
        /// MeasureValue, all sharing one standard name.
        /// </summary>
        private static List<Measurement> CreateStandardGroupMeasurement(XContainer standardGroup, bool ignoreErrors)
        {
            var measurements = new List<Measurement>();

            var standardDataElement = standardGroup.Element("StandardData");
            if (standardDataElement == null)
            {
                if (ignoreErrors) return new List<Measurement>();
                throw new FractalException("Could not find element 'StandardData'");
            }

            // Elements across every Standard child are gathered, so MeasureValues from all of them
            // end up in one result.
            var standardElements = standardDataElement.Elements("Standard").ToList();
            if (standardElements == null)
            {
                if (ignoreErrors) return new List<Measurement>();
                throw new FractalException("Could not find element 'Standard'");
            }

            // The first Name attribute in document order among all Standard elements is used for
            // every measurement; if none has one, the name is null.
            var standardNameAttribute = standardElements.Attributes("Name").FirstOrDefault();
            var standardNameString = standardNameAttribute?.Value;

            // Elements on a sequence of elements flattens children of all Standard elements,
            // yielding ValueSettings from each.
            var valueSettings = standardElements.Elements("ValueSettings");
            if (valueSettings == null)
            {
                if (ignoreErrors) return new List<Measurement>();
                throw new FractalException("Could not find element 'ValueSettings'");
            }
            var valueToleranceGroups = valueSettings.Elements("ValueToleranceGroup");
            if (valueToleranceGroups == null)
            {
                if (ignoreErrors) return new List<Measurement>();
                throw new FractalException("Could not find element 'ValueToleranceGroup'");
            }

            // No tag is added in this layout, unlike the container and series layouts.
            foreach (var rec in valueToleranceGroups.Elements("MeasureValue"))
            {
                var serialNumberAttribute = rec.Attributes("SerialNumber").FirstOrDefault();
                var serialNumberString = serialNumberAttribute?.Value;
                var fluorescentAttribute = rec.Attributes("Fluorescent").FirstOrDefault();
                var fluorescentString = fluorescentAttribute?.Value;
                bool fluorescent;
                float? glossCorrection = null;
                // bool.TryParse accepts "true" or "false" in any letter case; "True" gives 100,
                // "false" gives 0, and a missing attribute or a value like "yes" leaves the value
                // null.
                if (bool.TryParse(fluorescentString, out fluorescent)) {
                    glossCorrection = fluorescent ? 100.0f : 0;
                }
                var geos = new Geometries<R>();
                foreach (var geo in BYKmaciFactory.Geometries)
                {
                    // This layout matches spectra and textures by the "Id" attribute, directly
                    // under each MeasureValue.
                    geos.Add(geo, CreateCurve(geo.AspecularAngle, rec, AspecularAngleName2));
                }
                // No IntEmission key is read here; the Fluorescent-derived value goes into that
                // argument position instead.
                var graininess = FindTexture(GraininessIndex, rec, AspecularAngleName2);
                var grade15 = FindTexture(SparklingGrade15Index, rec, AspecularAngleName2);
                var grade45 = FindTexture(SparklingGrade45Index, rec, AspecularAngleName2);
                var grade75 = FindTexture(SparklingGrade75Index, rec, AspecularAngleName2);
                var area15 = FindTexture(SparklingArea15Index, rec, AspecularAngleName2);
                var area45 = FindTexture(SparklingArea45Index, rec, AspecularAngleName2);
                var area75 = FindTexture(SparklingArea75Index, rec, AspecularAngleName2);
                var intensity15 = FindTexture(SparklingIntensity15Index, rec, AspecularAngleName2);
                var intensity45 = FindTexture(SparklingIntensity45Index, rec, AspecularAngleName2);
                var intensity75 = FindTexture(SparklingIntensity75Index, rec, AspecularAngleName2);
                var info = new InstrumentInfo("Unknown", null, null, null, null, null, null);
                var measurement = new BYKmaciMeasurement(
                    standardNameString,
                    serialNumberString,
                    true,
                    new BYKmaci<R>(geos),
                    null, null, null, null, null,
                    graininess, grade15, intensity15, area15, grade45, intensity45, area45,
                    grade75, intensity75, area75, glossCorrection, null, info);
                measurements.Add(measurement);
            }
            return measurements;
        }

        /// <summary>
        /// Processes every MeasureSeriesGroup: first the MeasureValues under its Standard elements,
        /// tagged "Standard", then each child of its MeasureSeries, tagged "Serie". Under
        /// ignoreErrors a failed check skips only the current group or series entry instead of
        /// discarding the whole result.
        /// </summary>
        private static List<Measurement> CreateMeasureSeriesGroupMeasurement(IList<XElement> measureSeriesGroups, bool ignoreErrors)
        {
            // Shared tag instances, one per kind, added to every measurement of that kind across
            // all groups.
            var tagStandard = new Tag("Standard", null);
            var tagSerie = new Tag("Serie", null);
            var measurements = new List<Measurement>();
            // Groups are processed in document order, and each group's standard measurements come
            // before its series measurements in the list.
            foreach (var measureSeriesGroup in measureSeriesGroups)
            {
                var standardElements = measureSeriesGroup.Elements("Standard").ToList();
                if (standardElements == null)
                {
                    // continue moves on to the next group, keeping measurements from earlier
                    // groups.
                    if (ignoreErrors) continue;
                    throw new FractalException("Could not find element 'Standard'");
                }
                // As in the StandardGroup layout, the first Name attribute among this group's
                // Standard elements names all its standard measurements, or null if none exists.
                var standardNameAttribute = standardElements.Attributes("Name").FirstOrDefault();
                var standardNameString = standardNameAttribute?.Value;
                var valueSettings = standardElements.Elements("ValueSettings");
                if (valueSettings == null)
                {
                    if (ignoreErrors) continue;
                    throw new FractalException("Could not find element 'ValueSettings'");
                }
                var valueToleranceGroups = valueSettings.Elements("ValueToleranceGroup");
                if (valueToleranceGroups == null)
                {
                    if (ignoreErrors) continue;
                    throw new FractalException("Could not find element 'ValueToleranceGroup'");
                }
                // Same per-value reading as CreateStandardGroupMeasurement, including the
                // Fluorescent mapping of true to 100, false to 0, anything else to null.
                foreach (var measureValue in valueToleranceGroups.Elements("MeasureValue"))
                {
                    var serialNumberAttribute = measureValue.Attributes("SerialNumber").FirstOrDefault();
                    var serialNumberString = serialNumberAttribute?.Value;
                    var fluorescentAttribute = measureValue.Attributes("Fluorescent").FirstOrDefault();
                    var fluorescentString = fluorescentAttribute?.Value;
                    bool fluorescent;
                    float? glossCorrection = null;
                    if (bool.TryParse(fluorescentString, out fluorescent))
                    {
                        glossCorrection = fluorescent ? 100.0f : 0;
                    }
                    var geos = new Geometries<R>();
                    foreach (var geo in BYKmaciFactory.Geometries)
                    {
                        geos.Add(geo, CreateCurve(geo.AspecularAngle, measureValue, AspecularAngleName2));
                    }
                    var graininess = FindTexture(GraininessIndex, measureValue, AspecularAngleName2);
                    var grade15 = FindTexture(SparklingGrade15Index, measureValue, AspecularAngleName2);
                    var grade45 = FindTexture(SparklingGrade45Index, measureValue, AspecularAngleName2);
                    var grade75 = FindTexture(SparklingGrade75Index, measureValue, AspecularAngleName2);
                    var area15 = FindTexture(SparklingArea15Index, measureValue, AspecularAngleName2);
                    var area45 = FindTexture(SparklingArea45Index, measureValue, AspecularAngleName2);
                    var area75 = FindTexture(SparklingArea75Index, measureValue, AspecularAngleName2);
                    var intensity15 = FindTexture(SparklingIntensity15Index, measureValue, AspecularAngleName2);
                    var intensity45 = FindTexture(SparklingIntensity45Index, measureValue, AspecularAngleName2);
                    var intensity75 = FindTexture(SparklingIntensity75Index, measureValue, AspecularAngleName2);
                    var info = new InstrumentInfo("Unknown", null, null, null, null, null, null);
                    var measurement = new BYKmaciMeasurement(
                        standardNameString,
                        serialNumberString,
                        true,
                        new BYKmaci<R>(geos),
                        null, null, null, null, null,
                        graininess, grade15, intensity15, area15, grade45, intensity45, area45,
                        grade75, intensity75, area75, glossCorrection, null, info);
                    measurement.Tags.Add(tagStandard);
                    measurements.Add(measurement);
                }
                // MeasureSeries is optional; without it a group contributes only its standard
                // measurements.
                var measureSeries = measureSeriesGroup.Element("MeasureSeries");
                if (measureSeries == null) continue;
                // Every child of MeasureSeries is read as a series entry, whatever its element
                // name.
                foreach (var measureSerie in measureSeries.Elements())
                {
                    var nameAttribute = measureSerie.Attribute("Name");
                    if (nameAttribute == null)
                    {
                        // Here continue skips only this series entry; later entries and groups are
                        // still read.
                        if (ignoreErrors) continue;
                        throw new FractalException("Could not find attribute 'Name' for element 'MeasureValue'");
                    }
                    var nameString = nameAttribute.Value;

                    var serialNumberAttribute = measureSerie.Attribute("SerialNumber");
                    if (serialNumberAttribute == null)
                    {
                        if (ignoreErrors) continue;
                        throw new FractalException("Could not find attribute 'SerialNumber'");
                    }
                    var serialNumberString = serialNumberAttribute.Value;
                    var geos = new Geometries<R>();
                    foreach (var geo in BYKmaciFactory.Geometries)
                    {
                        geos.Add(geo, CreateCurve(geo.AspecularAngle, measureSerie, AspecularAngleName2));
                    }
                    var graininess = FindTexture(GraininessIndex, measureSerie, AspecularAngleName2);
                    var grade15 = FindTexture(SparklingGrade15Index, measureSerie, AspecularAngleName2);
                    var grade45 = FindTexture(SparklingGrade45Index, measureSerie, AspecularAngleName2);
                    var grade75 = FindTexture(SparklingGrade75Index, measureSerie, AspecularAngleName2);
                    var area15 = FindTexture(SparklingArea15Index, measureSerie, AspecularAngleName2);
                    var area45 = FindTexture(SparklingArea45Index, measureSerie, AspecularAngleName2);
                    var area75 = FindTexture(SparklingArea75Index, measureSerie, AspecularAngleName2);
                    var intensity15 = FindTexture(SparklingIntensity15Index, measureSerie, AspecularAngleName2);
                    var intensity45 = FindTexture(SparklingIntensity45Index, measureSerie, AspecularAngleName2);
                    var intensity75 = FindTexture(SparklingIntensity75Index, measureSerie, AspecularAngleName2);
                    // The Fluorescent attribute is read from the series entry itself and mapped
                    // the same way as for standard values.
                    string fluorescent = measureSerie.Attributes("Fluorescent").FirstOrDefault()?.Value;
                    bool isFluorescent;
                    float? gloss = null;
                    if (bool.TryParse(fluorescent, out isFluorescent))
                    {
                        gloss = isFluorescent ? 100.0f : 0;
                    }
                    var info = new InstrumentInfo("Unknown", null, null, null, null, null, null);
                    var measurement = new BYKmaciMeasurement(
                        nameString,
                        serialNumberString,
                        true,
                        new BYKmaci<R>(geos),
                        null, null, null, null, null,
                        graininess, grade15, intensity15, area15, grade45, intensity45, area45,
                        grade75, intensity75, area75, gloss, null, info);
                    // Series measurements carry their own Name and SerialNumber attributes instead
                    // of the group's standard name.
                    measurement.Tags.Add(tagSerie);
                    measurements.Add(measurement);
                }
            }
            // May be empty if no group had MeasureValues or series entries.
            return measurements;
        }

        /// <summary>
        /// Builds the reflectance curve for one geometry from the first child named "Spectrum"
        /// whose match attribute equals the angle as an integer string; angle 45 is matched against
        /// "45", so "45.0" would not match.
        /// </summary>
        private static R CreateCurve(int aspecularAngle, XContainer element, string aspecularAngleName)
        {
            XElement spectrumElement = (from e in element.Elements()
                                        where e.Name == "Spectrum" && ((string)(e.Attribute(aspecularAngleName))) == aspecularAngle.ToString("0")
                                        select e).FirstOrDefault();
            // Missing geometry data always throws, since ignoreErrors is not passed in here.
            if (spectrumElement == null) throw new FractalException(string.Format("Could not find data for geometry {0}", aspecularAngle));

            // The curve must cover exactly BYKmaciFactory.Range; child elements map to range
            // positions by order, not by any wavelength attribute.
            var values = new double[BYKmaciFactory.Range.Count];
            var elements = spectrumElement.Elements().ToArray();
            // A spectrum with one value too many or too few is rejected instead of being padded or
            // truncated.
            if (elements == null || (elements.Length != values.Length))
                throw new FractalException(string.Format("Invalid reflection values for geometry {0}", aspecularAngle));

            // Values are stored in percent and divided by 100, so "87.5" becomes 0.875; parsing
            // with the invariant culture expects a dot as the decimal separator on any machine.
            for (int i = 0; i < values.Length; i++)
            {
                try
                {
                    // old files save the reflectance as a value attribute, newer files have the reflectance as a value element
                    var value = Convert.ToDouble(string.IsNullOrEmpty(elements[i].Value) ? elements[i].Attribute("Value")?.Value : elements[i].Value, System.Globalization.CultureInfo.InvariantCulture) / 100.0;
                    values[i] = value;
                }
                catch (Exception e)
                {
                    // Any parse failure is rethrown as a FractalException holding the position i
                    // and the original exception text.
                    throw new FractalException(string.Format("Cannot convert wavelength {0} to double: {1}", i, e));
                }
            }
            // Range and values line up by index, which the length check above guarantees.
            return new R(GlossCorrection, BYKmaciFactory.Range, values);
        }

        /// <summary>
        /// Returns the texture value stored under a numeric key, looking first among the direct
        /// children of element and then among the children of its ScalesValues elements.
        /// </summary>
        private static float? FindTexture(int key, XContainer element, string aspecularAngleName)
        {
            // Only the match attribute is compared, not the element name, so any direct child
            // carrying that attribute with the key's text is accepted.
            var textureElement = (from e in element.Elements() 
                                  where (((string)(e.Attribute(aspecularAngleName))) == key.ToString("0")) 
                                  select e).FirstOrDefault();

            if (textureElement == null) {
                // In newer BYK devices like uBYK, some of the scales valies are saved in an ScalesValues element that exist in all BYK devices that measure appearance.
                // For correct data for older devices like Spin, no ScalesValue element must be present, sometimes filled with reflectance values!
                var scalesValues = element.Elements("ScalesValues");
                // Elements on the sequence flattens children of every ScalesValues element, so
                // several ScalesValues blocks are searched together.
                textureElement = (from e in scalesValues.Elements()
                                      where (((string)(e.Attribute(aspecularAngleName))) == key.ToString("0"))
                                      select e).FirstOrDefault();
                // A key missing from both places always throws; callers cannot mark a texture as
                // absent.
                if (textureElement == null) {
                    throw new FractalException(string.Format("Could not find ScalesValue with key {0}", key));
                }
            }
            // NumberStyles.Float with AllowThousands accepts group separators, so "1,234.5" parses
            // as 1234.5; a missing value reaches TryParse as null, fails, and throws.
            float data;
            // old files save the value as a value attribute, newer files have the value as a value element
            if (!float.TryParse(string.IsNullOrEmpty(textureElement.Value) ? textureElement.Attribute("Value")?.Value : textureElement.Value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out data))
                throw new FractalException(string.Format("Could not cast ScalesValue with key {0} to a float", key));
            // Returned as a nullable float to fit the texture parameters of BYKmaciMeasurement,
            // though this method never returns null.
            return data;            
        }

        #endregion
    }
}
