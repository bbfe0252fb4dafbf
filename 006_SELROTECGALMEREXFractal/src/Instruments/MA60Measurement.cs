using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// This class represents a measurement made by an Xrite MA60, and can be created without the ability to hold geometry data.
    /// </summary>
    [Serializable]
    public class MA60Measurement : Measurement
    {
        /// <summary>
        /// Touching MA60Factory first runs its static constructor, registering the MA60 before its
        /// four geometry names are published.
        /// </summary>
        static MA60Measurement()
        {
            MA60Factory.Create(0, 0, 0, 0);

            // Each name must be unique in the shared table or Add throws.
            MeasurementGeometry.Geometries.Add("Xrite MA60 15°", MA60Factory.Geo15);
            MeasurementGeometry.Geometries.Add("Xrite MA60 25°", MA60Factory.Geo25);
            MeasurementGeometry.Geometries.Add("Xrite MA60 45°", MA60Factory.Geo45);
            MeasurementGeometry.Geometries.Add("Xrite MA60 75°", MA60Factory.Geo75);
        }

        /// <summary>
        /// Construct a measurement using the Xrite MA60.
        /// Without geometry data.
        /// </summary>
        protected MA60Measurement()
        {
        }

        /// <summary>
        /// Construct a measurement using the Xrite MA60.
        /// </summary>
        public MA60Measurement(
            string name,
            string instrumentID,
            bool calibrated,
            MA60<R> geometries,
            GeometriesBase<float> gloss = null,
            InstrumentInfo info = null,
            string creator = null,
            DateTime? created = null)
            : base(name, MA60Factory.LongName, instrumentID, calibrated, geometries, gloss, info)
        {
            // Null keeps the base's creator; a whitespace-only creator is rejected.
            if (creator != null && String.IsNullOrWhiteSpace(creator))
                throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");

            // Applied only when given, leaving the base's values otherwise.
            if (created != null)
                Created = created.Value;

            if (creator != null)
                Creator = creator;
        }

        /// <summary>
        /// Construct a measurement with an Xrite MA60.
        /// This constructor will check if the instrument type of the supplied source measurement
        /// matches that of this class, and will throw an exception if not.
        /// If you aim to convert one measurement from this type without that check, use the convert method on the class instead.
        /// </summary>
        /// <param name="source">Should be instrument type typed as Xrite MA60</param>
        public MA60Measurement(IMeasurement source)
            : base(source)
        {
            // Type check after base(source); a null source is rewrapped as ArgumentNullException
            // with the original inner exception.
            try
            {
                if (source.InstrumentType != MA60Factory.LongName)
                    throw new ArgumentException("Instrument type of source measurement is not " + MA60Factory.LongName + ".", "source");
            }
            catch (Exception e) { throw (source == null) ? new ArgumentNullException("source", e) : e; }
        }

        /// <summary>
        /// Convert a measurement into a MA60 measurement by casting (no conversion takes place).
        /// </summary>
        /// <param name="measurement"></param>
        /// <returns>If the supplied measurement is made with a different type of instrument, this method returns null.</returns>
        public new static MA60Measurement ConvertOrNull(IMeasurement measurement)
        {
            // Returns the same object when already typed; wraps a matching-name measurement;
            // returns null for other instruments. A null argument throws.
            var m = measurement as MA60Measurement;
            if (m == null)
            {
                if (measurement.InstrumentType != MA60Factory.LongName)
                    return null;
                else
                    m = new MA60Measurement(measurement);
            }
            return m;
        }
    }
}
