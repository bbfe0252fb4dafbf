/*
 * Loads an XML document whose root must hold an InstrumentType of "G3", and turns it into a single
 * AM3 measurement. Under the Reflections element, each ReflectionValues block of a Reflection
 * becomes one curve. That curve is attached to the AM3 geometry whose aspecular angle equals the
 * Reflection's integer ResultingAngle. When a structural check fails, the method throws
 * FractalException, or returns an empty list if ignoreErrors is set. A file stream gives the
 * measurement its name, and a memory stream gives the name "noname".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using SELROTEC.GALMEREX.Fractal.Instruments;
using System.Globalization;

namespace SELROTEC.GALMEREX.Fractal.MeasurementImport
{
    public class MeasurementImportAmPro : IMeasurementImport
    {
        private const double GlossCorrection = 0;

        public string DialogFilter
        {
            get { return "AM Pro (*.xml)| *.xml"; }
        }
    
        /// <summary>
        /// This is the strict form: every failed structural check throws instead of returning an
        /// empty list.
        /// </summary>
        public List<Measurement> CreateMeasurement(Stream stream)
        {
            return CreateMeasurement(stream, false);
        }

        public List<Measurement> CreateMeasurement(Stream stream, bool ignoreErrors)
        {
            XDocument xDoc;
            string name;
            // Only FileStream and MemoryStream are accepted. Any other stream type is rejected
            // before anything is read.
            if (stream is FileStream)
            {
                var fileStream = stream as FileStream;
                xDoc = XDocument.Load(fileStream);

                name = Path.GetFileNameWithoutExtension(fileStream.Name);
                // Path.GetFileNameWithoutExtension returns null only for a null path.
                if (name == null)
                {
                    if (ignoreErrors)
                        return new List<Measurement>();
                    throw new FractalException("Not a valid file name");
                }
            }
            else if (stream is MemoryStream)
            {
                var memoryStream = stream as MemoryStream;
                xDoc = XDocument.Load(memoryStream);
                name = "noname";
            }
            else
            {
                if (ignoreErrors)
                        return new List<Measurement>();
                throw new FractalException("Underlying stream object should be of type FileStream or MemoryStream.");
            }

            var root = xDoc.Root;
            if (root == null)
            {
                if (ignoreErrors)
                    return new List<Measurement>();
                throw new FractalException("Not a valid XML file");
            }

            var instrumentType = root.Element("InstrumentType");
            if (instrumentType == null || instrumentType.Value != "G3")
            {
                if (ignoreErrors)
                    return new List<Measurement>();
                throw new FractalException("Not a G3 measurement");
            }

            var kaKos = root.Element("Reflections");
            if (kaKos == null)
            {
                if (ignoreErrors)
                    return new List<Measurement>();
                throw new FractalException("Could not find Reflections element");
            }

            // One collection gathers the curves from every Reflection element, and the instrument
            // is built from it.
            var geometries = new Geometries<R>();

            foreach (var kaKo in kaKos.Elements("Reflection"))
            {
                foreach (var kaKoValues in kaKo.Elements("ReflectionValues"))
                {
                    // The sorted dictionary keeps the wavelengths in ascending order, so the
                    // values reach R in wavelength order whatever the XML order. A value missing
                    // its Wavelength or Reflection child is skipped. A wavelength repeated within
                    // one block makes Add throw ArgumentException, which ignoreErrors does not
                    // catch.
                    var reflections = new SortedDictionary<int, double>();
                    foreach (var kaKoValue in kaKoValues.Elements("ReflectionValue"))
                    {
                        var wavelength = kaKoValue.Element("Wavelength");
                        var reflection = kaKoValue.Element("Reflection");
                        if (wavelength != null && reflection != null)
                        {
                            // Non-numeric text here makes Convert throw FormatException, and
                            // ignoreErrors does not cover that either.
                            var waveLengthValue = Convert.ToInt32(wavelength.Value);
                            var reflectionValue = Convert.ToDouble(reflection.Value, CultureInfo.InvariantCulture);
                            reflections.Add(waveLengthValue, reflectionValue);
                        }
                    }

                    // The geometry is read from the enclosing Reflection, so every
                    // ReflectionValues block under it gets the same angle.
                    var geometry = kaKo.Element("Geometry");
                    if (geometry == null)
                    {
                        if (ignoreErrors)
                            return new List<Measurement>();
                        throw new FractalException("Could not find Geometry element");
                    }

                    var resultingAngleXml = geometry.Element("ResultingAngle");
                    if (resultingAngleXml == null)
                    {
                        if (ignoreErrors)
                            return new List<Measurement>();
                        throw new FractalException("Could not find ResultingAngle element");
                    }
                    var resultingAngle = Convert.ToInt32(resultingAngleXml.Value);
                    // The geometry is matched by plain integer equality. For example, a
                    // ResultingAngle of 45 selects the AM3 geometry whose AspecularAngle is 45.
                    var actualGeometry = AM3Factory.Geometries.FirstOrDefault(g => g.AspecularAngle == resultingAngle);
                    // Only the sorted values are passed on, and the wavelength keys are dropped.
                    // The values are paired with the fixed AM3Factory.Range and the zero
                    // GlossCorrection.
                    geometries.Add(actualGeometry, new R(GlossCorrection, AM3Factory.Range, reflections.Select(c => c.Value).ToArray()));
                }
            }

            // Names longer than 31 characters keep only their first 31 characters. For example, a
            // 40-character file name loses its last 9.
            if (name.Length > 31)
                name = name.Substring(0, 31);
            var instrument = new AM3<R>(geometries);
            var instrumentInfo = new InstrumentInfo("Unknown", null, null, null);
            var data = new AM3Measurement(name, "AM3", true, instrument, null, instrumentInfo);

            // On success the list holds exactly one measurement, even when no Reflection elements
            // were found and the geometries are empty.
            return new List<Measurement> { data };
        }

    }
}
