/*
 * AM3Measurement holds reflectance for the three AM3 geometries plus one integer visual
 * coarseness. Its static constructor registers display names for those geometries, and the Geo25,
 * Geo45 and Geo110 properties find a reading by matching its geometry key string. The coarseness
 * is persisted as XML: GetInstrumentSpecificData writes it and SetInstrumentSpecificData reads it
 * back from InstrumentSpecificData, so the two must stay symmetric.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{

    /// <summary>
    /// AM3 measurement: reflectance at 25, 45 and 110 degrees plus the visual coarseness,
    /// built like the ColorChecker measurement.
    /// </summary>
    [Serializable]
#pragma warning disable 618 // the legacy interface that ColorTypeExtensions casts to is obsolete
    public class AM3Measurement : Measurement, IAM3Measurement
#pragma warning restore 618
    {
        /// <summary>
        /// One serializer is built per type and shared by every instance for both writing and
        /// reading the coarseness XML.
        /// </summary>
        static readonly XmlSerializer Serializer = new XmlSerializer(typeof(VisualCoarsenessData));

        static AM3Measurement()
        {
            // Called before the registrations so that AM3Factory is initialised and its
            // Geo25, Geo45 and Geo110 fields are set when they are read below.
            AM3Factory.Create<int>(0, 0, 0);
            MeasurementGeometry.Geometries.Add("AM3 25°", AM3Factory.Geo25);
            MeasurementGeometry.Geometries.Add("AM3 45°", AM3Factory.Geo45);
            MeasurementGeometry.Geometries.Add("AM3 110°", AM3Factory.Geo110);
        }

        protected AM3Measurement()
        {
        }

        /// <summary>
        /// Unless a creator or creation time is given, the base constructor's values stay;
        /// visualCoarseness defaults to -1 when not supplied.
        /// </summary>
        public AM3Measurement(string name, string instrumentID, bool calibrated, AM3<R> geometries,
            GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null, int visualCoarseness = -1)
            : base(name, "AM3", instrumentID, calibrated, geometries, gloss, info)
        {
            // Null is accepted, but "" or "   " throws, because IsNullOrWhiteSpace is true for
            // both.
            if (creator != null && String.IsNullOrWhiteSpace(creator))
                throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");

            if (created != null)
                Created = created.Value;

            if (creator != null)
                Creator = creator;

            VisualCoarseness = visualCoarseness;
        }

        #region IAM3Measurement

        public IEnumerable<KeyValuePair<int, double>> Geo25
        {
            // Single throws when no reading, or more than one, has the matching key string, so the
            // geometries must contain each AM3 geometry exactly once.
            get { return ((IMeasurement)this).Geometries.Single(g => g.Geometry == AM3Factory.Geo25.ToString(true)).Values; }
        }

        public IEnumerable<KeyValuePair<int, double>> Geo45
        {
            get { return ((IMeasurement)this).Geometries.Single(delegate(IMeasurementGeometry g) { return g.Geometry == AM3Factory.Geo45.ToString(true); }).Values; }
        }

        public IEnumerable<KeyValuePair<int, double>> Geo110
        {
            get { return ((IMeasurement)this).Geometries.Single(delegate(IMeasurementGeometry g) { return g.Geometry == AM3Factory.Geo110.ToString(true); }).Values; }
        }

        public int VisualCoarseness { get; private set; }

        internal override void SetInstrumentSpecificData()
        {
            // A null result returns early and leaves VisualCoarseness as it was.
            VisualCoarsenessData data = Serializer.Deserialize(new StringReader(InstrumentSpecificData)) as VisualCoarsenessData;
            if (data == null)
                return;
            VisualCoarseness = data.VisualCoarseness;
        }

        internal override string GetInstrumentSpecificData()
        {
            StringBuilder xml = new StringBuilder();
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps the serializer from adding its
            // default xsi and xsd declarations to the root element.
            ns.Add("", "");
            Serializer.Serialize(new StringWriter(xml), new VisualCoarsenessData{VisualCoarseness = VisualCoarseness}, ns);
            return xml.ToString();
        }

        #endregion

        #region Implementation of IMeasurement

        public override IReadOnlyDictionary<string, object> SpecificData
        {
            // Each access builds a new dictionary holding the current coarseness.
            get { return new ReadOnlyDictionary<string, object>(new Dictionary<string, object> {{"VisualCoarseness", VisualCoarseness}}); }
        }

        #endregion
    }
}
