/*
 * Turns an XML export into Measurement objects. The document is loaded first, then every folder id
 * under FolderTree is mapped to a folder Tag, and then each Measurement child of each Sample
 * becomes one Measurement that carries that sample's tags. CreateSelveRaMeasurement chooses the
 * instrument class from the model text and the Specular attribute, and it derives the spectral
 * range from the wavelength keys. With ignoreErrors set, malformed XML or a missing FolderTree
 * returns an empty list, and a missing Name, Specular, SpectrumMeasurement or nm skips that item.
 * Number parsing, a repeated nm, an empty spectrum and an unsupported Specular value still throw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal.MeasurementImport
{
    /// <summary>
    /// Import Selvera measurement data (XML format)
    /// </summary>
    public class MeasurementImportSelveRa : IMeasurementImport
    {
        /// <summary>
        /// Standard file-dialog filter: display text, then '|', then the file pattern.
        /// </summary>
        public string DialogFilter
        {
            get
            {
                return @"Selvera (*.xml)| *.xml";
            }
        }

        /// <summary>
        /// Strict overload: any structural problem throws FractalException.
        /// </summary>
        public List<Measurement> CreateMeasurement(Stream stream)
        {
            return this.CreateMeasurement(stream, false);
        }

        public List<Measurement> CreateMeasurement(Stream stream, bool ignoreErrors)
        {
            XElement root;

            try
            {
                // DTDs are ignored and no XmlResolver is set, so DTDs and external resources are
                // not loaded while the document is parsed.
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };

                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    root = XDocument.Load(reader).Root;
                }
            }
            catch (XmlException e)
            {
                // Malformed XML gives an empty list when errors are ignored; otherwise the
                // parser's message is wrapped in a FractalException.
                if (ignoreErrors)
                {
                    return new List<Measurement>();
                }

                throw new FractalException(string.Format("Not a valid XML file: {0}", e.Message));
            }

            if (root == null)
            {
                if (ignoreErrors)
                {
                    return new List<Measurement>();
                }

                throw new FractalException("Not a valid XML file");
            }

            // FolderTree is required even when no sample refers to a folder; without it the whole
            // file is rejected or returns empty.
            XElement folderTree = root.Element("FolderTree");

            if (folderTree == null)
            {
                if (ignoreErrors)
                {
                    return new List<Measurement>();
                }

                throw new FractalException("Folder tree element is missing");
            }

            List<Measurement> measurements = new List<Measurement>();
            // Maps folder id to Tag. It is filled completely before any sample is read, so a
            // sample can refer to a folder at any nesting depth.
            Dictionary<string, Tag> folders = new Dictionary<string, Tag>();
            GetFolders(folderTree, folders);

            // These two Tag instances are shared by every flagged sample, rather than a new tag
            // being made per sample.
            Tag substrate = new Tag("Substrate");
            Tag standard = new Tag("Standard");

            foreach (XElement sampleElement in root.Elements("Sample"))
            {
                List<Tag> tags = new List<Tag>();
                XElement isASubstrate = sampleElement.Element("IsASubstrate");

                // Only the exact text "1" sets the flag; values such as "true" or " 1" do not.
                if (isASubstrate != null && isASubstrate.Value == "1")
                {
                    tags.Add(substrate);
                }

                XElement isAStandard = sampleElement.Element("IsAStandard");

                if (isAStandard != null && isAStandard.Value == "1")
                {
                    tags.Add(standard);
                }

                XElement folderIdElement = sampleElement.Element("FolderId");

                // A FolderId with no matching folder adds no tag and raises no error.
                if (folderIdElement != null && folders.ContainsKey(folderIdElement.Value))
                {
                    tags.Add(folders[folderIdElement.Value]);
                }

                DateTime? created = null;
                XElement creationDateElement = sampleElement.Element("CreationDate");

                // When CreationDate is absent, created stays null and is passed on as null to the
                // measurement and its InstrumentInfo.
                if (creationDateElement != null)
                {
                    created = ImportHelper.ConvertToDateTime(creationDateElement.Value);
                }

                XElement nameElement = sampleElement.Element("Name");

                // Name is the only required sample element. In strict mode its absence aborts the
                // whole import; with ignoreErrors the sample and all of its measurements are
                // skipped.
                if (nameElement == null)
                {
                    if (ignoreErrors)
                    {
                        continue;
                    }

                    throw new FractalException("Sample Name element is missing");
                }

                string name = nameElement.Value;

                // Names are cut to 31 characters; for example, a 40-character name keeps its first
                // 31. CreateSelveRaMeasurement applies the same cut, which changes nothing further
                // here.
                if (name.Length > 31)
                {
                    name = name.Substring(0, 31);
                }

                XElement descriptionElement = sampleElement.Element("Description");

                // An empty Description adds no tag; a non-empty one becomes a Tag with
                // "Description" as its second argument.
                if (descriptionElement != null && !string.IsNullOrEmpty(descriptionElement.Value))
                {
                    tags.Add(new Tag(descriptionElement.Value, "Description"));
                }

                // Every Measurement child of the sample becomes its own Measurement, and each one
                // receives the same sample-level tags.
                foreach (var measurementElement in sampleElement.Elements("Measurement"))
                {
                    XAttribute specularAttribute = measurementElement.Attribute("Specular");

                    if (specularAttribute == null)
                    {
                        if (ignoreErrors)
                        {
                            continue;
                        }

                        throw new FractalException("Measurement Specular attribute is missing for " + name);
                    }

                    string specular = specularAttribute.Value;
                    // Both values default to "Unknown" when InstrumentData or its attributes are
                    // missing. An "Unknown" model contains neither "100" nor "800", so it ends up
                    // in the SF600 branch.
                    string model = "Unknown";
                    string serialNumber = "Unknown";

                    XElement instrumentDataElement = measurementElement.Element("InstrumentData");

                    if (instrumentDataElement != null)
                    {
                        XAttribute modelAttribute = instrumentDataElement.Attribute("Model");

                        if (modelAttribute != null)
                        {
                            model = modelAttribute.Value;
                        }

                        XAttribute serialNumberAttribute = instrumentDataElement.Attribute("SerialNumber");

                        if (serialNumberAttribute != null)
                        {
                            serialNumber = serialNumberAttribute.Value;
                        }
                    }

                    XElement spectrumMeasurementElement = measurementElement.Element("SpectrumMeasurement");

                    if (spectrumMeasurementElement == null)
                    {
                        if (ignoreErrors)
                        {
                            continue;
                        }

                        throw new FractalException("Measurement SpectrumMeasurement element is missing for " + name);
                    }

                    // Keyed by wavelength in nm. CreateSelveRaMeasurement takes the first two
                    // entries as start and step, so SV elements need to be ascending and evenly
                    // spaced. A repeated nm makes Add throw ArgumentException, which ignoreErrors
                    // does not catch.
                    Dictionary<int, double> reflection = new Dictionary<int, double>();

                    foreach (XElement svElement in spectrumMeasurementElement.Elements("SV"))
                    {
                        XAttribute nmAttribute = svElement.Attribute("nm");

                        if (nmAttribute == null)
                        {
                            if (ignoreErrors)
                            {
                                continue;
                            }

                            throw new FractalException("SV nm attribute is missing for " + name);
                        }

                        // The nm value goes through Convert.ToInt32 with the current culture. The
                        // reflectance value uses the invariant culture, so '.' is its decimal
                        // separator whatever the machine settings are.
                        reflection.Add(
                            Convert.ToInt32(nmAttribute.Value),
                            Convert.ToDouble(svElement.Value, CultureInfo.InvariantCulture));
                    }

                    // If the measurement had no SV elements, reflection is empty and First()
                    // inside CreateSelveRaMeasurement throws InvalidOperationException.
                    var m = CreateSelveRaMeasurement(name, specular, model, serialNumber, created, reflection);
                    m.Tags.AddRange(tags);
                    measurements.Add(m);
                }
            }

            return measurements;
        }

        /// <summary>
        /// The range comes from the keys. For example, keys 400, 410 … 700 give start 400, interval
        /// 410 − 400 = 10 and a count of 31. With one entry, Take(2).Last() is the first key, so
        /// the interval is 0. A step above 255, or a descending step, makes Convert.ToByte throw
        /// OverflowException.
        /// </summary>
        private static Measurement CreateSelveRaMeasurement(string name, string specular, string model, string serialNumber, DateTime? created, Dictionary<int, double> reflection)
        {
            int startWave = reflection.First().Key;
            byte interval = Convert.ToByte(reflection.Take(2).Last().Key - startWave);
            var range = new Range(startWave, reflection.Count, interval, false);
            var selveraName = name.Substring(0, Math.Min(name.Length, 31));
            var geometries = new Geometries<R>();
            var instrumentInfo = new InstrumentInfo("Unknown", created);

            // The model is matched by substring in the order "100", "800", then everything else as
            // SF600, so a model containing both "100" and "800" takes this branch. Specular is
            // upper-cased, so "i"/"I" select the In geometry and "e"/"E" the Ex geometry. Any
            // other value throws, even when the caller passed ignoreErrors.
            if (model.Contains("100"))
            {
                if (specular.ToUpper() == "I")
                {
                    // Reflectance values are stored in dictionary order without scaling, unlike
                    // the qtx importer, which divides by 100.
                    geometries.Add(DF100InFactory.Geo, new R(R.DefaultGlossCorrection, range, reflection.Select(r => r.Value).ToArray()));
                    return new DF100InMeasurement(selveraName, serialNumber, true, new DF100In<R>(geometries), DF100InFactory.DefaultAperture, null, instrumentInfo, created: created);
                }

                if (specular.ToUpper() == "E")
                {
                    geometries.Add(DF100ExFactory.Geo, new R(R.DefaultGlossCorrection, range, reflection.Select(r => r.Value).ToArray()));
                    return new DF100ExMeasurement(selveraName, serialNumber, true, new DF100Ex<R>(geometries), DF100ExFactory.DefaultAperture, null, instrumentInfo, created: created);
                }

                throw new FractalException(string.Format("Specular {0} cannot be stored for DF100", specular));
            }

            if (model.Contains("800"))
            {
                if (specular.ToUpper() == "I")
                {
                    geometries.Add(Selvera800InFactory.Geo, new R(R.DefaultGlossCorrection, range, reflection.Select(r => r.Value).ToArray()));
                    return new Selvera800InMeasurement(selveraName, serialNumber, true, new Selvera800In<R>(geometries), Selvera800InFactory.DefaultAperture, null, instrumentInfo, created: created);
                }

                if (specular.ToUpper() == "E")
                {
                    geometries.Add(Selvera800ExFactory.Geo, new R(R.DefaultGlossCorrection, range, reflection.Select(r => r.Value).ToArray()));
                    return new Selvera800ExMeasurement(selveraName, serialNumber, true, new Selvera800Ex<R>(geometries), Selvera800ExFactory.DefaultAperture, null, instrumentInfo, created: created);
                }

                throw new FractalException(string.Format("Specular {0} cannot be stored for Selvera800", specular));
            }

            // Every model containing neither "100" nor "800", including the "Unknown" default, is
            // stored as SF600.
            if (specular.ToUpper() == "I")
            {
                geometries.Add(SF600InFactory.Geo, new R(R.DefaultGlossCorrection, range, reflection.Select(r => r.Value).ToArray()));
                return new SF600InMeasurement(selveraName, serialNumber, true, new SF600In<R>(geometries), SF600InFactory.DefaultAperture, null, instrumentInfo, created: created);
            }

            if (specular.ToUpper() == "E")
            {
                geometries.Add(SF600ExFactory.Geo, new R(R.DefaultGlossCorrection, range, reflection.Select(r => r.Value).ToArray()));
                return new SF600ExMeasurement(selveraName, serialNumber, true, new SF600Ex<R>(geometries), SF600ExFactory.DefaultAperture, null, instrumentInfo, created: created);
            }

            throw new FractalException(string.Format("Specular {0} cannot be stored for SF600", specular));
        }

        /// <summary>
        /// Walks the Folder elements of a container and adds one Tag per folder id. When several
        /// folders share an id, the first one visited keeps its name. Folders lacking FolderId or
        /// Name get no tag, but their subfolders are still visited.
        /// </summary>
        private static void GetFolders(XContainer container, Dictionary<string, Tag> folders)
        {
            foreach (XElement folder in container.Elements("Folder"))
            {
                XElement folderIdElement = folder.Element("FolderId");
                XElement nameElement = folder.Element("Name");

                if (folderIdElement != null && nameElement != null && !folders.ContainsKey(folderIdElement.Value))
                {
                    string name = nameElement.Value;

                    // Folder tag names are cut to 31 characters, the same limit used for sample
                    // names.
                    if (name.Length > 31)
                    {
                        name = name.Substring(0, 31);
                    }

                    folders.Add(folderIdElement.Value, new Tag(name, "Folder"));
                }

                foreach (XElement subFolder in folder.Elements("SubFolders"))
                {
                    // Each SubFolders element is passed as the new container, so the Folder
                    // elements directly inside it are found at the next level of recursion.
                    GetFolders(subFolder, folders);
                }
            }
        }
    }
}
