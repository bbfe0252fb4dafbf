using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Converts a BYKmaci measurement into a LabScanXe measurement using Conversions.ToLabScanXe
    /// and the given gloss value.
    /// </summary>
    public class MeasurementConversionBykmaciToLabScanXe : IMeasurementConversion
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
            // The "as" cast gives null for any other type and for a null argument. The exception
            // names the sourceMeasurement parameter.
            if (measurement is null)
            {
                throw new ArgumentException("Source measurement is not BYKmaci", "sourceMeasurement");
            }

            // The geometries are read from the base reference. This is the same object as the cast
            // result, so they are the BYKmaci geometries.
            var geometry = Conversions.ToLabScanXe(new BYKmaci<R>(sourceMeasurement.Geometries), gloss);
            var returnMeasurement = new LabScanXeMeasurement(
                measurement.Name,
                measurement.InstrumentId,
                measurement.Calibrated,
                geometry);

            return returnMeasurement;
        }
    }
}
