namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    using System;

    using SELROTEC.GALMEREX.Fractal.Data;

    /// <summary>
    /// Converts a BYKmaci measurement into a BYKmaciDiffuse8In measurement by passing its
    /// geometries and the gloss value to Conversions, then building the result through the target
    /// factory.
    /// </summary>
    public class MeasurementConversionBykmaciToBykmaciDiffuse8In : IMeasurementConversion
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

            // Any other measurement type is rejected here, before the geometries are read, so no
            // half-built target measurement is ever returned.
            if (sourceMeasurement is not BYKmaciMeasurement)
            {
                throw new ArgumentException("Source measurement is not BYKmaci");
            }

            var geometry = Conversions.ToBYKmaciDiffuse8In(new BYKmaci<R>(measurement.Geometries), gloss);
            // The name, instrument id and calibration flag are carried over unchanged. Tags are
            // not copied here; the callers in MeasurementConversionFactory add them.
            var returnMeasurement = new BYKmaciDiffuse8InFactory().CreateMeasurement(sourceMeasurement.Name, sourceMeasurement.InstrumentId, sourceMeasurement.Calibrated, geometry);
            return returnMeasurement;
        }       
    }
}
