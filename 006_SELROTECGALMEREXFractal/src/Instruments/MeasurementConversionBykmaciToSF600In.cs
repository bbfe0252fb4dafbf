using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Converts a BYKmaci measurement into an SF600In measurement. The source has no aperture, so
    /// SF600InFactory.DefaultAperture is used.
    /// </summary>
    public class MeasurementConversionBykmaciToSF600In : IMeasurementConversion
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

            // The "as" cast gives null for any other type and for a null argument, so both are
            // rejected here.
            if (measurement is null)
            {
                throw new ArgumentException("Source measurement is not BYKmaci");
            }

            var geometry = Conversions.ToSF600In(new BYKmaci<R>(measurement.Geometries), gloss);

            // The converted geometry is wrapped in SF600In<R>. The name, instrument id and
            // calibration flag are copied from the source.
            var returnMeasurement = new SF600InMeasurement(
                measurement.Name,
                measurement.InstrumentId,
                measurement.Calibrated,
                new SF600In<R>(geometry),
                SF600InFactory.DefaultAperture);

            return returnMeasurement;
        }
    }
}
