using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// This class represents a measurement made by an Xrite MA91, and can be created without the ability to hold geometry data.
    /// </summary>
    [Serializable]
    public class MA91Measurement : Measurement
    {
        /// <summary>
        /// Forces MA91Factory registration before its geometry names are published.
        /// </summary>
        static MA91Measurement()
        {
            MA91Factory.Create(0, 0, 0);

            // The names are keys in a shared table; duplicates make Add throw.
            MeasurementGeometry.Geometries.Add("Xrite MA91 25°", MA91Factory.Geo25);
            MeasurementGeometry.Geometries.Add("Xrite MA91 45°", MA91Factory.Geo45);
            MeasurementGeometry.Geometries.Add("Xrite MA91 75°", MA91Factory.Geo75);
        }

        /// <summary>
        /// Construct a measurement using the Xrite MA91.
        /// Without geometry data.
        /// </summary>
        protected MA91Measurement()
        {
        }

        /// <summary>
        /// Construct a measurement using the Xrite MA91.
        /// </summary>
        public MA91Measurement(
            string name,
            string instrumentID,
            bool calibrated,
            MA91<R> geometries,
            GeometriesBase<float> gloss = null,
            InstrumentInfo info = null,
            string creator = null,
            DateTime? created = null)
            : base(name, MA91Factory.LongName, instrumentID, calibrated, geometries, gloss, info)
        {
            // Null keeps the base's creator; a whitespace-only creator is rejected.
            if (creator != null && String.IsNullOrWhiteSpace(creator))
                throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");

            // Set only when supplied.
            if (created != null)
                Created = created.Value;

            if (creator != null)
                Creator = creator;
        }

        /// <summary>
        /// Construct a measurement with an Xrite MA91.
        /// This constructor will check if the instrument type of the supplied source measurement
        /// matches that of this class, and will throw an exception if not.
        /// If you aim to convert one measurement from this type without that check, use the convert method on the class instead.
        /// </summary>
        /// <param name="source">Should be instrument type typed as Xrite MA91</param>
        public MA91Measurement(IMeasurement source)
            : base(source)
        {
            // Runs after base(source); a null source becomes ArgumentNullException.
            try
            {
                if (source.InstrumentType != MA91Factory.LongName)
                    throw new ArgumentException("Instrument type of source measurement is not " + MA91Factory.LongName + ".", "source");
            }
            catch (Exception e) { throw (source == null) ? new ArgumentNullException("source", e) : e; }
        }

        /// <summary>
        /// Convert a measurement into a MA91 measurement by casting (no conversion takes place).
        /// </summary>
        /// <param name="measurement"></param>
        /// <returns>If the supplied measurement is made with a different type of instrument, this method returns null.</returns>
        public new static MA91Measurement ConvertOrNull(IMeasurement measurement)
        {
            // Same instance when already typed; new wrapper when the name matches; null otherwise.
            // A null argument throws.
            var m = measurement as MA91Measurement;
            if (m == null)
            {
                if (measurement.InstrumentType != MA91Factory.LongName)
                    return null;
                else
                    m = new MA91Measurement(measurement);
            }
            return m;
        }
    }
}
