namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    using System;

    using SELROTEC.GALMEREX.Fractal.Data;

    /// <summary>
    /// Converts an MA60Geo45 measurement into a plain Measurement tagged with the BYKmaciDiffuse8In
    /// instrument type.
    /// </summary>
    public class MeasurementConversionMA60Geo45ToBykmaciDiffuse8In : IMeasurementConversion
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
            var contributingMeasurement = sourceMeasurement as MA60Geo45Measurement;

            // A null argument also fails this type test, so it throws here before the geometries
            // are read.
            if (sourceMeasurement is not MA60Geo45Measurement)
            {
                throw new ArgumentException("Source measurement is not MA60Geo45");
            }

            var geometry = Conversions.ToBYKmaciDiffuse8In(new MA60Geo45<R>(contributingMeasurement.Geometries), gloss);
            // The instrument type comes from BYKmaciDiffuse8InFactory's ToString(). It must match
            // that string exactly for the string-based lookups to find the result.
            var returnMeasurement = new Measurement(
                sourceMeasurement.Name,
                new BYKmaciDiffuse8InFactory().ToString(),
                sourceMeasurement.InstrumentId,
                sourceMeasurement.Calibrated,
                geometry);

            return returnMeasurement;
        }
    }
}
