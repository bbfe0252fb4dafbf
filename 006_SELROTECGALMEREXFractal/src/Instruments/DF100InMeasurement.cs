using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;

using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Extensions;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// A measurement with geometries identical to those of the Selvera DF 100 In
    /// </summary>
    [Serializable]
    public class DF100InMeasurement : Measurement
    {
        /// <summary>
        /// One serializer for the Diffuse8SpecificData payload, built once in the static
        /// constructor and shared by the read and write of InstrumentSpecificData.
        /// </summary>
        private static readonly XmlSerializer Serializer;

        static DF100InMeasurement()
        {
            Serializer = new XmlSerializer(typeof(Diffuse8SpecificData));
            
            
            
            // Touching DF100InFactory runs its static constructor, which registers the type under
            // LongName; without this, code that resolves the instrument by name could find no
            // factory.
            DF100InFactory.Create(0); //To ensure that DF100InFactory has been registered.
        }

        protected DF100InMeasurement()
        { }

        /// <summary>
        /// Returns the appropriate <see cref="DF100InMeasurement"/> depending on the measurement, or null.
        /// </summary>
        /// <returns>
        /// Returns the given measurement if it already is a <see cref="DF100InMeasurement"/>, 
        /// the converted measurement if it can be converted to a <see cref="DF100InMeasurement"/> or null otherwise.
        /// </returns>
        public static new DF100InMeasurement ConvertOrNull(IMeasurement measurement)
        {
            // A measurement that already has this type is returned as is, not copied.
            DF100InMeasurement ret = measurement as DF100InMeasurement;

            if (ret == null)
            {
                // Only the instrument type string is compared; the geometries are not checked, so
                // a matching name alone is enough to convert.
                if (measurement.InstrumentType != DF100InFactory.LongName)
                    return null;

                ret = new DF100InMeasurement(measurement);
            }

            return ret;
        }

        /// <summary>
        /// Create a Selvera DF100 In measurement from a name, timestamps/created, spectral reflectance and gloss.
        /// </summary>
        public DF100InMeasurement(String name, String instrumentID, Boolean calibrated, DF100In<R> geometries, Aperture aperture, GeometriesBase<float> gloss = null, InstrumentInfo info = null, String creator = null, DateTime? created = null)
            : base(name, DF100InFactory.LongName, instrumentID, calibrated, geometries, gloss, info)
        {
            this.Aperture = aperture;

            // A null creator keeps the base default, but an empty or all-whitespace creator is
            // rejected instead of being ignored.
            if (creator != null && String.IsNullOrWhiteSpace(creator))
                throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");

            // Created and Creator are set only when given, so otherwise the values from the base
            // constructor stay.
            if (created != null)
                Created = created.Value;

            if (creator != null)
                Creator = creator;
        }

        public Aperture Aperture { get; protected set; }

        public override IReadOnlyDictionary<string, object> SpecificData
        {
            get {
                // A new dictionary is built on every read, so callers get a snapshot of Aperture
                // and cannot change it through this view.
                return new ReadOnlyDictionary<string, object>(new Dictionary<string, object>(1)
                {
                    { "Aperture", Aperture }
                });
            }
        }

        internal override void SetInstrumentSpecificData()
        {
            // DTD processing is ignored and no resolver is set, so the stored XML cannot pull in
            // external entities while it is parsed.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            Diffuse8SpecificData lavisData = Serializer.Deserialize(XmlReader.Create(new StringReader(InstrumentSpecificData), settings)) as Diffuse8SpecificData;

            // If the payload does not deserialize to Diffuse8SpecificData, Aperture keeps its
            // current value.
            if(lavisData == null)
                return;

            Aperture = lavisData.Aperture;
        }

        internal override string GetInstrumentSpecificData()
        {
            StringBuilder sb = new StringBuilder();

            // Writes only Aperture; this must stay the inverse of SetInstrumentSpecificData or a
            // saved aperture will not round-trip.
            Serializer.Serialize(new StringWriter(sb), new Diffuse8SpecificData {  Aperture = this.Aperture });

            return sb.ToString();
        }

        /// <summary>
        /// Allow conversions from instruments of class
        /// </summary>
        public DF100InMeasurement(IMeasurement source)
            : base(source)
        {
            // Throws instead of returning null, unlike ConvertOrNull, which checks the same rule
            // first.
            if (source.InstrumentType != DF100InFactory.LongName)
                throw new ArgumentException("Instrument type of source measurement is not " + DF100InFactory.LongName + ".", "source");
            
            //no checking of geometries or name of geometries
        }

        /// <summary>
        /// Geo spectrum
        /// </summary>
        public IEnumerable<KeyValuePair<int, Double>> Geo
        {
            // Single throws if the measurement has no geometry matching Geo, or more than one, so
            // a converted measurement without this geometry fails here.
            get { return ((IMeasurement)this).Geometries.Single(g => g.Geometry == DF100InFactory.Geo.ToString(true)).Values; }
        }

        /// <summary>
        /// Returns true iff the instrument specific settings are the defaults
        /// </summary>
        public override bool HasDefaultSettings()
        {
            // A measurement created through DF100InFactory.CreateMeasurement has
            // Aperture.Undefined, so it does not count as default until its aperture is set to
            // LAV.
            return Aperture == DF100InFactory.DefaultAperture;
        }

    }

}
