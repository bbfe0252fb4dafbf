using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// A measurement taken by a Selvera 200 In spectrophotometer.
    /// </summary>
    [Serializable]
    public class Selvera200InMeasurement : Measurement
    {
        private static readonly XmlSerializer Serializer = new(typeof(Diffuse8SpecificData));

        /// <summary>
        /// Touching the factory forces its static constructor to run, so the instrument type is
        /// registered before any measurement exists.
        /// </summary>
        static Selvera200InMeasurement()
        {
            _ = Selvera200InFactory.Create(0);
        }

        /// <summary>
        /// Deserialization constructor.  Used to construct a measurement object from a decode context.
        /// </summary>
        protected Selvera200InMeasurement() { }

        /// <summary>
        /// Constructor.  Used to construct a measurement object from already deserialized data.
        /// </summary>
        /// <param name="name">Name or description of the measured color(s).</param>
        /// <param name="instrumentID">Name of the instrument used to take the measurement.</param>
        /// <param name="calibrated">True if the measurement was taken after an appropriate calibration; false otherwise.</param>
        /// <param name="geometries">The measured color(s).</param>
        /// <param name="gloss">Specular gloss</param>
        /// <param name="info">Information about the Instrument.</param>
        public Selvera200InMeasurement(string name,
                                  string instrumentID,
                                  bool calibrated,
                                  Selvera200In<R> geometries,
                                  Aperture aperture,
                                  GeometriesBase<float>? gloss = null,
                                  InstrumentInfo? info = null,
                                  string? creator = null,
                                  DateTime? created = null) : base(name, Selvera200InFactory.LongName, instrumentID, calibrated, geometries, gloss, info)
        {
            Aperture = aperture;

            // A creator may be null but not empty or whitespace; null keeps the default set by the
            // base.
            if (creator is not null && string.IsNullOrWhiteSpace(creator))
                throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", nameof(creator));

            if (created.HasValue)
                this.Created = created.Value;

            if (creator is not null)
                this.Creator = creator;
        }

        public Aperture Aperture { get; protected set; }

        /// <inheritdoc/>
        public override IReadOnlyDictionary<string, object>? SpecificData
        {
            get => new Helper.ReadOnlyDictionary<string, object>
            (
                new Dictionary<string, object>
                {
                    { nameof(this.Aperture), this.Aperture },
                }
            );
        }

        internal override void SetInstrumentSpecificData()
        {
            // Any result that is not Diffuse8SpecificData leaves the aperture unchanged.
            var specificData = Serializer.Deserialize(new StringReader(InstrumentSpecificData)) as Diffuse8SpecificData;
            if (specificData is null)
                return;

            this.Aperture = specificData.Aperture;
        }

        internal override string GetInstrumentSpecificData()
        {
            var xml = new StringBuilder();

            Serializer.Serialize(new StringWriter(xml), new Diffuse8SpecificData { Aperture = this.Aperture });

            return xml.ToString();
        }

        /// <summary>
        /// Creates a measurement using another.
        /// </summary>
        /// <param name="source">Measurement that will supply data.</param>
        public Selvera200InMeasurement(IMeasurement source) : base(source)
        {
            try
            {
                // Only the instrument type string is checked; the geometries are not validated
                // here.
                if (source.InstrumentType != Selvera200InFactory.LongName)
                    throw new ArgumentException($"Instrument type of source measurement is not {Selvera200InFactory.LongName}.", nameof(source));
            }
            catch (Exception ex)
            {
                if (source is null)
                    throw new ArgumentNullException(nameof(source), ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns measurement as Selvera200InMeasurement, or null.
        /// </summary>
        /// <param name="measurement">Measurement to convert.</param>
        /// <returns>The <paramref name="measurement"/> as <see cref="Selvera200InMeasurement"/> or null.</returns>
        public static Selvera200InMeasurement? ConvertOrNull(IMeasurement measurement) 
            => measurement switch
                {
                    Selvera200InMeasurement ex => ex,
                    _ when measurement.InstrumentType == Selvera200InFactory.LongName => new Selvera200InMeasurement(measurement),
                    _ => null
                };

        /// <summary>
        /// Single throws unless exactly one geometry matches the In geometry key.
        /// </summary>
        public IEnumerable<KeyValuePair<int, double>> Geo => ((IMeasurement)this).Geometries.Single(g => g.Geometry == Selvera200InFactory.Geo.ToString(true)).Values;

        /// <summary>
        /// Aperture is the only setting checked; LAV counts as default.
        /// </summary>
        public override bool HasDefaultSettings() => this.Aperture == Selvera200InFactory.DefaultAperture;
    }
}
