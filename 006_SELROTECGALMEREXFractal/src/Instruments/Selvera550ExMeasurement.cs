using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Calibration bundle containing Selvera 550 Ex
    /// measurement geometries.
    /// </summary>
    [Serializable]
    public class Selvera550ExMeasurement : Measurement
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Diffuse8SpecificData));

        #region Initialization

        /// <summary>
        /// Ensures the static fields are initialized.
        /// </summary>
        static Selvera550ExMeasurement()
        {
            // ReSharper disable RedundantExpressionStatement
            // ReSharper disable RedundantAssignment
            Selvera550ExFactory.Create(0);
            // ReSharper restore RedundantAssignment
            // ReSharper restore RedundantExpressionStatement
        }

        /// <summary>
        /// Deserializing constructor.
        /// </summary>
        protected Selvera550ExMeasurement() { }

        /// <summary>
        /// Initialize geometries with underling data.
        /// </summary>
        /// <param name="name">Display name of measurement.</param>
        /// <param name="instrumentID">Spectrophotometer unique identifier, or null for undefined.</param>
        /// <param name="calibrated">Set true if calibrated with white tile, false otherwise.</param>
        /// <param name="geometries">Measurement geometries, descriptive meta-data.</param>
        /// <param name="aperture">Measurement aperture.</param>
        /// <param name="gloss">Gloss measurement.</param>
        /// <param name="info">Data aquisition equipment information.</param>
        /// <param name="creator">The name of the creator of this measurement instance, or null if
        /// unknown or if this instance was created by an instrument.</param>
        /// <param name="created">The date of creation of this measurement.</param>
        /// <exception cref="ArgumentException"><para><paramref name="creator"/> is not null and
        /// contains no non-whitespace characters.</para>
        /// </exception>
        public Selvera550ExMeasurement (string name, string instrumentID, bool calibrated,
            Selvera550Ex<R> geometries, Aperture aperture,
            GeometriesBase<float> gloss = null, InstrumentInfo info = null,
            string creator = null, DateTime? created = null)
            : base(name, Selvera550ExFactory.LongName, instrumentID, calibrated, geometries, gloss, info)
        {
            Aperture = aperture;
            if (creator != null && String.IsNullOrWhiteSpace(creator))
                throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");
            if (created.HasValue)
                Created = created.Value;
            if (creator != null)
                Creator = creator;
        }

        #endregion

        #region Specific Data

        /// <summary>
        /// Gets the aperture setting used to measure this measurement.
        /// </summary>
        public Aperture Aperture { get; protected set; }

        /// <summary>
        /// Gets the <see cref="Aperture" /> aperture, which in this
        /// case is the only specific data supported by Selvera 550 Ex.
        /// </summary>
        public override IReadOnlyDictionary<string, object> SpecificData
        {
            get { return new ReadOnlyDictionary<string, object>(new Dictionary<string, object>(1) { { "Aperture", Aperture } }); }
        }

        internal override void SetInstrumentSpecificData()
        {
            var data = Serializer.Deserialize(
                new StringReader(InstrumentSpecificData)) as Diffuse8SpecificData;
            if (data != null) Aperture = data.Aperture;
        }

        internal override string GetInstrumentSpecificData()
        {
            var sb = new StringBuilder();
            Serializer.Serialize(new StringWriter(sb),
                new Diffuse8SpecificData { Aperture = Aperture });
            return sb.ToString();
        }

        #endregion

        #region Conversion

        /// <summary>
        /// Convert a generic measurement to a Selvera 550 Ex measurement.
        /// </summary>
        /// <param name="source">The measurement to convert.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="source"/> is null</exception>
        /// <exception cref="ArgumentException">
        /// <para><paramref name="source"/> does not have
        /// a matching measurement source.</para></exception>
        public Selvera550ExMeasurement (IMeasurement source)
            : base(source)
        {
            try
            {
                if (source.InstrumentType != Selvera550ExFactory.LongName)
                    throw new ArgumentException("Instrument type of source measurement is not " +
                        Selvera550ExFactory.LongName + ".", "source");
            }
            catch (Exception e)
            {
                if (source == null)
                    throw new ArgumentNullException("source", e);
                throw;
            }
        }

        /// <summary>
        /// Conditionally convert a generic measurement to a Selvera 550 Ex
        /// measurement.</summary>
        /// <param name="measurement">The measurement to convert.</param>
        /// <returns><c>Null</c> if the <paramref name="measurement"/>
        /// does not have a matching measurement source, otherwise
        /// a converted measurement.</returns>
        public static Selvera550ExMeasurement ConvertOrNull (IMeasurement measurement)
        {
            var result = measurement as Selvera550ExMeasurement;
            if (!(measurement is Selvera550ExMeasurement))
            {
                if (measurement.InstrumentType != Selvera550ExFactory.LongName)
                    return null;
                result = new Selvera550ExMeasurement(measurement);
            }
            return result;
        }

        #endregion

        #region Geometries

        /// <summary>
        /// Measured reflectance factor geometry.
        /// </summary>
        public IEnumerable<KeyValuePair<int, double>> Geo
        {
            get { return ((IMeasurement)this).Geometries.Single(g => g.Geometry == Selvera550ExFactory.Geo.ToString(true)).Values; }
        }

        #endregion

        #region Default Settings

        /// <summary>
        /// Determines if this instance was measured with the instrument
        /// default settings.
        /// </summary>
        /// <returns>True if the instance was measured with the
        /// instrument default settings, false otherwise.</returns>
        public override bool HasDefaultSettings()
        {
            return Aperture == Selvera550ExFactory.DefaultAperture;
        }

        #endregion
    }
}
