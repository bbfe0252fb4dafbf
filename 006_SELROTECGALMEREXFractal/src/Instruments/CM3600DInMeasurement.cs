using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Represents measurements made with a <see cref="CM3600DInFactory"/> type of instrument.
    /// </summary>
    [Serializable]
    public class CM3600DInMeasurement : Measurement
    {
        /// <summary>
        /// The <see cref="XmlSerializer"/> used to convert instrument-specific data.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Diffuse8SpecificData));
        /// <summary>
        /// Initializes static variables of the <see cref="CM3600DInMeasurement"/> class.
        /// </summary>
        static CM3600DInMeasurement()
        {
            // Calling Create touches CM3600DInFactory, so its static constructor registers the
            // instrument type before any measurement of this class is used; the value 0 itself is
            // discarded.
            CM3600DInFactory.Create(0);
        }
        /// <summary>
        /// Prevents a default instance of the <see cref="CM3600DInMeasurement"/> class from being created.
        /// </summary>
        protected CM3600DInMeasurement() : base() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="CM3600DInMeasurement"/> class.
        /// </summary>
        /// <param name="name">The name of the measurement.</param>
        /// <param name="instrumentID">The ID of the measuring instrument.</param>
        /// <param name="calibrated">true, if the instrument was properly calibrated; otherwise false.</param>
        /// <param name="geometries">The geometric data set.</param>
        /// <param name="aperture">The instrumental aperture.</param>
        /// <param name="gloss">The optional geometric gloss data seat.</param>
        /// <param name="info">Additional instrument information.</param>
        /// <param name="creator">The measurement creator name.</param>
        /// <param name="created">The optional measurement creation date.</param>
        /// <exception cref="System.ArgumentException">
        /// creator is null, empty or only consist of whitespace
        /// </exception>
        public CM3600DInMeasurement(string name, string instrumentID, bool calibrated, CM3600DIn<R> geometries,
            Aperture aperture, GeometriesBase<float> gloss = null, InstrumentInfo info = null,
            string creator = null, DateTime? created = null)
            : base(name, CM3600DInFactory.LongName, instrumentID, calibrated, geometries, gloss, info)
        {
            // The aperture is assigned before the creator check, so a bad creator throws after the
            // base class has already been initialized.
            Aperture = aperture;
            // A null creator is allowed and leaves the base default in place; an empty or
            // whitespace-only creator is rejected.
            if (creator != null && string.IsNullOrWhiteSpace(creator))
            {
                throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.",
                    "creator");
            }
            // Created and Creator are only overwritten when given, so null keeps whatever the base
            // constructor set.
            if (created != null) { Created = created.Value; }
            if (creator != null) { Creator = creator; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CM3600DInMeasurement"/> class by copying
        /// an existing measurements.
        /// </summary>
        /// <param name="source">The measurment to copy.</param>
        /// <exception cref="System.ArgumentException">
        /// Instrument type of source measurement is not <see cref="CM3600DInFactory.LongName"/>
        /// </exception>
        public CM3600DInMeasurement(IMeasurement source) : base(source)
        {
            // The base copy constructor runs before this check, so a source of the wrong type is
            // copied first and rejected afterward.
            try
            {
                if (source.InstrumentType != CM3600DInFactory.LongName)
                {
                    throw new ArgumentException("Instrument type of source measurement is not " +
                        CM3600DInFactory.LongName + ".", nameof(source));
                }
            }
            catch (Exception ex)
            {
                // A null source is reported as ArgumentNullException, with the original failure
                // kept as the inner exception.
                if (source == null) { throw new ArgumentNullException(nameof(source), ex); }
                throw ex;
            }
        }
        /// <summary>
        /// Convert a <see cref="CM3600DInMeasurement"/> instance or create one from an
        /// <see cref="IMeasurement"/> instance instrument that is compatible.
        /// </summary>
        /// <param name="measurement">The instrument to convert.</param>
        /// <returns>Null if the measurement couldn't be created, otherwise a <see cref="CM3600DInMeasurement"/>.</returns>
        public static CM3600DInMeasurement ConvertOrNull(IMeasurement measurement)
        {
            var result = measurement as CM3600DInMeasurement;
            // An existing CM3600DInMeasurement is returned as is, without a copy; any other
            // measurement whose type name matches is copied into a new instance.
            if (!(measurement is CM3600DInMeasurement))
            {
                // A null measurement throws NullReferenceException here instead of returning null.
                if (measurement.InstrumentType != CM3600DInFactory.LongName) { return null; }
                result = new CM3600DInMeasurement(measurement);
            }
            return result;
        }
        /// <summary>
        /// Gets the measurement geometry with matching gloss component.
        /// </summary>
        public IEnumerable<KeyValuePair<int, double>> Geo
        {
            get
            {
                // Single throws if no stored geometry, or more than one, matches the default
                // geometry's string form.
                return ((IMeasurement)this).Geometries.Single(g => g.Geometry == CM3600DInFactory.Geo.ToString(true)).Values;
            }
        }
        /// <summary>
        /// Determines whether the measurement uses default sample illumination and definition.
        /// </summary>
        /// <returns>true, if the measurement uses default sample illumination and defintion; otherwise false.</returns>
        public override bool HasDefaultSettings()
        {
            // Only the aperture is compared, so default settings mean the LAV aperture and nothing
            // else.
            return Aperture == CM3600DInFactory.DefaultAperture;
        }
        /// <summary>
        /// Gets the instrumental aperture.
        /// </summary>
        public Aperture Aperture { get; protected set; }
        /// <summary>
        /// Gets a read-only dictionary stored instrument type-specific data.
        /// </summary>
        public override IReadOnlyDictionary<string, object> SpecificData
        {
            get
            {
                // A new read-only snapshot is built on every call, so later changes to Aperture do
                // not show in a dictionary taken earlier.
                return new ReadOnlyDictionary<string, object>(
                    new Dictionary<string, object>(1)
                    {
                        { nameof(Aperture), Aperture }
                    });
            }
        }
        /// <summary>
        /// Decodes instrument-specific data, then optionally
        /// stores the decoded data in the Specific dictionary.
        /// </summary>
        internal override void SetInstrumentSpecificData()
        {
            // DTD processing is ignored and no XML resolver is set, so the XML cannot pull in
            // external entities or documents while it is parsed.
            var data = Serializer.Deserialize(XmlReader.Create(new StringReader(InstrumentSpecificData),
                new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null })) as Diffuse8SpecificData;
            // If the XML is not a Diffuse8SpecificData, the current aperture is kept.
            if (data == null) { return; }
            Aperture = data.Aperture;
        }
        /// <summary>
        /// Encodes instrument-specific data from the InstrumentSpecific dictionary.
        /// </summary>
        internal override string GetInstrumentSpecificData()
        {
            var specificData = new StringBuilder();
            // Only the aperture is written, in the same Diffuse8SpecificData shape that
            // SetInstrumentSpecificData reads back.
            Serializer.Serialize(new StringWriter(specificData),
                new Diffuse8SpecificData() { Aperture = Aperture });
            return specificData.ToString();
        }
    }
}
