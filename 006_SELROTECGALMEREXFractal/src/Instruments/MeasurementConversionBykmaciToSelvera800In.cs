using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Converts a BYKmaci measurement into a Selvera800In measurement. The source has no
    /// aperture, so the result is given the target's default aperture.
    /// </summary>
    public class MeasurementConversionBykmaciToSelvera800In : IMeasurementConversion
    {
        /// <summary>
        /// Convert a Measurement of one spectrophotometer to the equivalent values on another spectrophotometer.
        /// </summary>
        /// <param name="sourceMeasurement">
        /// A measurement that was measured on a source spectrophotometer.  Type must match the conversion class.
        /// </param>
        /// <param name="gloss">
        /// Gloss Measurement to use in the conversion.
        /// </param>
        /// <returns>
        /// A Measurement for the new instument
        /// </returns>
        public Measurement Convert(Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as BYKmaciMeasurement;

            // The "as" cast gives null for any other type, and for a null argument, so both cases
            // end up in this exception.
            if (measurement is null)
            {
                throw new ArgumentException("Source measurement is not BYKmaci");
            }

            var geometry = Conversions.ToSelvera800In(new BYKmaci<R>(measurement.Geometries), gloss);
            // The converted geometry is wrapped in Selvera800In<R> before it is stored, and
            // Selvera800InFactory.DefaultAperture fills the aperture that BYKmaci does not
            // provide.
            var returnMeasurement = new Selvera800InMeasurement(
                measurement.Name,
                measurement.InstrumentId,
                measurement.Calibrated,
                new Selvera800In<R>(geometry),
                Selvera800InFactory.DefaultAperture);

            return returnMeasurement;
        }
    }
}
