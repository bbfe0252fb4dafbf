using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Converts a Selvera800Ex measurement into an SF600Ex measurement and keeps the source's
    /// aperture.
    /// </summary>
    public class MeasurementConversionSelvera800ExTo600Ex : IMeasurementConversion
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
            var dc800ExMeasurement = sourceMeasurement as Selvera800ExMeasurement;
            // The "as" cast gives null for any other type and for a null argument, so both are
            // rejected here.
            if (dc800ExMeasurement is null)
            {
                throw new ArgumentException("Source measurement is not a Selvera800ExMeasurement");
            }

            var geometry = Conversions.ToSF600Ex(new Selvera800Ex<R>(dc800ExMeasurement.Geometries), gloss);
            // Unlike the BYKmaci conversions, the source Aperture is passed through unchanged
            // instead of using a default aperture.
            var returnMeasurement = new SF600ExMeasurement(dc800ExMeasurement.Name, dc800ExMeasurement.InstrumentId, dc800ExMeasurement.Calibrated, geometry, dc800ExMeasurement.Aperture);

            return returnMeasurement;
        }
    }
}
