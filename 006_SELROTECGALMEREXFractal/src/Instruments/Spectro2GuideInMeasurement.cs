/*
 * Holds a Spectro2GuideIn measurement, which adds visual coarseness, a fluorescence flag, a
 * fluorescence delta and a Lab array to the base Measurement. These extras travel as an XML
 * string. GetInstrumentSpecificData writes them as a Spectro2GuideSpecificData element.
 * SetInstrumentSpecificData reads that element back, or falls back to the older
 * VisualCoarsenessData element, which carries only coarseness. SpecificData exposes the same four
 * values by name. Any IMeasurement whose InstrumentType is "Spectro2GuideIn" can be wrapped
 * through the copy constructor or ConvertOrNull.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal.Instruments {
    [Serializable]
    public class Spectro2GuideInMeasurement : Measurement {
        static readonly XmlSerializer ObsoleteSerializer;
        static readonly XmlSerializer Serializer;
        /// <summary>
        /// Calling a static method of Spectro2GuideInFactory makes the language run that type's
        /// static initialization first; the returned object is discarded.
        /// </summary>
        static Spectro2GuideInMeasurement() {
            ObsoleteSerializer = new XmlSerializer(typeof (VisualCoarsenessData));
            Serializer = new XmlSerializer(typeof (Spectro2GuideSpecificData));
            // ReSharper disable once ObjectCreationAsStatement
            Spectro2GuideInFactory.Create(0);
        }

        /// <summary>
        /// This leaves VisualCoarseness at 0, not the -1 that both public constructors use when
        /// nothing is passed.
        /// </summary>
        protected Spectro2GuideInMeasurement() {}

        public Spectro2GuideInMeasurement(string name, string instrumentID, bool calibrated,
            Spectro2GuideIn<R> geometries,
            GeometriesBase<float> gloss, bool isFluorescent, float deltaFl, float[] lab,
            InstrumentInfo info = null, string creator = null, DateTime? created = null, int visualCoarseness = -1)
            : base(name, "Spectro2GuideIn", instrumentID, calibrated, geometries, gloss, info) {
            // A null creator is allowed and keeps the base's Creator, but "" or "  " throws.
            if (!(creator == null || !string.IsNullOrWhiteSpace(creator))) {
                throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");
            }
            // Created and Creator are overwritten only when given; otherwise the values set by the
            // base constructor stay.
            if (created != null) {
                Created = created.Value;
            }
            if (creator != null) {
                Creator = creator;
            }
            VisualCoarseness = visualCoarseness;
            IsFluorescent = isFluorescent;
            DeltaFl = deltaFl;
            Lab = lab;
        }

        /// <summary>
        /// IsFluorescent, DeltaFl and Lab keep their defaults (false, 0, null) here.
        /// </summary>
        public Spectro2GuideInMeasurement(string name, string instrumentID, bool calibrated,
            Spectro2GuideIn<R> geometries,
            GeometriesBase<float> gloss = null,
            InstrumentInfo info = null, string creator = null, DateTime? created = null, int visualCoarseness = -1)
            : base(name, "Spectro2GuideIn", instrumentID, calibrated, geometries, gloss, info) {
            if (!(creator == null || !string.IsNullOrWhiteSpace(creator))) {
                throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");
            }
            if (created != null) {
                Created = created.Value;
            }
            if (creator != null) {
                Creator = creator;
            }
            VisualCoarseness = visualCoarseness;
        }

        /// <summary>
        /// The base constructor runs before these checks, so they see source only after the base
        /// has used it.
        /// </summary>
        public Spectro2GuideInMeasurement(IMeasurement source) : base(source) {
            if (source == null) {
                throw new ArgumentNullException("source");
            }

            if (source.InstrumentType != "Spectro2GuideIn") {
                throw new ArgumentException("Instrument type of source measurement is not Spectro2GuideIn.", "source");
            }
        }

        /// <summary>
        /// An existing instance is returned as is, not copied; a matching type string gets a new
        /// wrapper, and any other type gives null.
        /// </summary>
        public static Spectro2GuideInMeasurement ConvertOrNull(IMeasurement measurement) {
            var spectro2GuideInMeasurement = measurement as Spectro2GuideInMeasurement;
            return spectro2GuideInMeasurement ?? (measurement.InstrumentType == "Spectro2GuideIn" ? new Spectro2GuideInMeasurement(measurement) : null);
        }

        public int VisualCoarseness { get; private set; }
        public bool IsFluorescent { get; set; }
        public float DeltaFl { get; set; }
        public float[] Lab { get; set; }

        internal override void SetInstrumentSpecificData() {
            // DTDs are ignored and no resolver is set, so no external documents are fetched while
            // reading.
            var reader = new XmlTextReader(new StringReader(InstrumentSpecificData));
            reader.DtdProcessing = DtdProcessing.Ignore;
            reader.XmlResolver = null;
            // CanDeserialize only tests whether the root element matches, so the same reader can
            // still be offered to the older format when this fails.
            if (Serializer.CanDeserialize(reader)) {
                var obj = Serializer.Deserialize(reader) as Spectro2GuideSpecificData;
                if (obj != null) {
                    VisualCoarseness = obj.VisualCoarseness;
                    IsFluorescent = obj.IsFluorescent;
                    DeltaFl = obj.DeltaFl;
                    Lab = obj.Lab;
                    return;
                }
            }
            // If neither format matches, all four fields keep their current values.
            if (ObsoleteSerializer.CanDeserialize(reader)) {
                var obsoleteObj = ObsoleteSerializer.Deserialize(reader) as VisualCoarsenessData;
                if (obsoleteObj != null) {
                    VisualCoarseness = obsoleteObj.VisualCoarseness;
                }
            }
        }

        internal override string GetInstrumentSpecificData() {
            var sb = new StringBuilder();
            // omit namespaces
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");
            // The four properties are copied into a fresh DTO, and the writer appends straight
            // into sb.
            Serializer.Serialize(new StringWriter(sb), new Spectro2GuideSpecificData {VisualCoarseness = VisualCoarseness, IsFluorescent = IsFluorescent, DeltaFl = DeltaFl, Lab = Lab}, namespaces);
            return sb.ToString();
        }

        public override IReadOnlyDictionary<string, object> SpecificData {
            // A new dictionary is built on every read, but Lab is the same array reference, so
            // changes to its elements show through.
            get {
                var dict = new Dictionary<string, object> {
                    {"VisualCoarseness", VisualCoarseness},
                    {"IsFluorescent", IsFluorescent},
                    {"DeltaFl", DeltaFl},
                    {"Lab", Lab}
                };
                return new ReadOnlyDictionary<string, object>(dict);
            }
        }
    }

    /// <summary>
    /// Its property names become the XML element names, so renaming one breaks reading of strings
    /// that were already stored.
    /// </summary>
    public class Spectro2GuideSpecificData {
        public int VisualCoarseness { get; set; }
        public bool IsFluorescent { get; set; }
        public float DeltaFl { get; set; }
        public float[] Lab { get; set; }
    }
}
