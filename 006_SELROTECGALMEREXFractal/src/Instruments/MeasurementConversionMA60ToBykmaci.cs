namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    using System;

    using SELROTEC.GALMEREX.Fractal.Data;

    /// <summary>
    /// Converts an MA60 measurement into a plain Measurement whose instrument type string is built
    /// from "BYK-mac i".
    /// </summary>
    public class MeasurementConversionMA60ToBykmaci : IMeasurementConversion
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
            var contributingMeasurement = sourceMeasurement as MA60Measurement;

            // A null argument also fails this type test, so it throws here before the geometries
            // are read.
            if (sourceMeasurement is not MA60Measurement)
            {
                throw new ArgumentException("Source measurement is not MA60");
            }

            var geometry = Conversions.ToBYKmaci(new MA60<R>(contributingMeasurement.Geometries), gloss);
            // The type string formats to "BYK-mac i level". String lookups only match it if that
            // equals a registered factory's ToString().
            var returnMeasurement = new Measurement(
                sourceMeasurement.Name,
                string.Format("{0} level", "BYK-mac i"),
                sourceMeasurement.InstrumentId,
                sourceMeasurement.Calibrated,
                geometry);

            return returnMeasurement;
        }
    }
}
