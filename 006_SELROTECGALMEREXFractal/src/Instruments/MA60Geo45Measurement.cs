using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// This class represents a measurement made by an Xrite MA60Geo45, and can be created without the ability to hold geometry data.
    /// </summary>
    [Serializable]
    public class MA60Geo45Measurement : Measurement
    {
        /// <summary>
        /// Creating an instance forces MA60Geo45Factory's static constructor, so the instrument is
        /// registered before the geometry name is published.
        /// </summary>
        static MA60Geo45Measurement()
        {
            MA60Geo45Factory.Create(0);

            // Dictionary-style Add throws on a duplicate key, so this name must be unique across
            // all instruments.
            MeasurementGeometry
                .Geometries
                .Add("Xrite MA60Geo45 45°", MA60Geo45Factory.Geo45);
        }

        /// <summary>
        /// Construct a measurement using the Xrite MA60Geo45.
        /// Without geometry data.
        /// </summary>
        protected MA60Geo45Measurement()
        {
        }

        /// <summary>
        /// Construct a measurement using the Xrite MA60Geo45.
        /// </summary>
        public MA60Geo45Measurement(
            string name,
            string instrumentID,
            bool calibrated,
            MA60Geo45<R> geometries,
            GeometriesBase<float> gloss = null,
            InstrumentInfo info = null,
            string creator = null,
            DateTime? created = null)
            : base(name, MA60Geo45Factory.LongName, instrumentID, calibrated, geometries, gloss, info)
        {
            // Null keeps the base's creator; an empty or whitespace-only name is rejected rather
            // than stored.
            if (creator != null && String.IsNullOrWhiteSpace(creator))
                throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");

            // Overrides only when supplied, so the base's defaults stay otherwise.
            if (created != null)
                Created = created.Value;

            if (creator != null)
                Creator = creator;
        }

        /// <summary>
        /// Construct a measurement with an Xrite MA60Geo45.
        /// This constructor will check if the instrument type of the supplied source measurement
        /// matches that of this class, and will throw an exception if not.
        /// If you aim to convert one measurement from this type without that check, use the convert method on the class instead.
        /// </summary>
        /// <param name="source">Should be instrument type typed as Xrite MA60Geo45</param>
        public MA60Geo45Measurement(IMeasurement source)
            : base(source)
        {
            // The base constructor has already used source; the type check follows, and a null
            // source is reported as ArgumentNullException.
            try
            {
                if (source.InstrumentType != MA60Geo45Factory.LongName)
                    throw new ArgumentException("Instrument type of source measurement is not " + MA60Geo45Factory.LongName + ".", "source");
            }
            catch (Exception e) { throw (source == null) ? new ArgumentNullException("source", e) : e; }
        }

        /// <summary>
        /// Convert a measurement into a MA60Geo45 measurement by casting (no conversion takes place).
        /// </summary>
        /// <param name="measurement"></param>
        /// <returns>If the supplied measurement is made with a different type of instrument, this method returns null.</returns>
        public new static MA60Geo45Measurement ConvertOrNull(IMeasurement measurement)
        {
            // Reuses the instance when it already has this type; otherwise builds a new one only
            // when the instrument name matches. A null argument throws on InstrumentType.
            var m = measurement as MA60Geo45Measurement;
            if (m == null)
            {
                if (measurement.InstrumentType != MA60Geo45Factory.LongName)
                    return null;
                else
                    m = new MA60Geo45Measurement(measurement);
            }
            return m;
        }
    }
}
