using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Converts a BYKmaci measurement into a BYKSolid45 measurement. The geometry math is done by
    /// BYKSolid45Factory.Convert, not by Conversions.
    /// </summary>
    public class MeasurementConversionBykmaciToBykSolid45 : IMeasurementConversion
    {
        /// <summary>
        /// Convert a Measurement of one spectrophotometer to the equivalent values on another spectrophotometer.
        /// </summary>
        /// <param name="sourceMeasurement">
        /// A measurement that was measured on a source spectrophotometer.  Type must match the conversion class.
        /// </param>
        /// <param name="gloss"></param>
        /// <returns>
        /// A Measurement for the new instument
        /// </returns>
        public Measurement Convert(Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as BYKmaciMeasurement;

            // Any other measurement type is rejected here with an ArgumentException, before the
            // geometries are read.
            if (sourceMeasurement is not BYKmaciMeasurement)
            {
                throw new ArgumentException("Source measurement is not BYKmaci");
            }

            var geometry = BYKSolid45Factory.Convert(new BYKmaci<R>(measurement.Geometries), gloss);
            // The name, instrument id and calibration flag are carried over unchanged. The gloss
            // value is only used in the geometry step.
            var returnMeasurement = new BYKSolid45Factory().CreateMeasurement(sourceMeasurement.Name, sourceMeasurement.InstrumentId, sourceMeasurement.Calibrated, geometry);
            return returnMeasurement;
        }       
    }
}
