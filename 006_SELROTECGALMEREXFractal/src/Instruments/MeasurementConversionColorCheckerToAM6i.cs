using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Converts a ColorChecker measurement into a plain Measurement whose instrument type string is
    /// built from AM6i rather than taken from an AM6i factory.
    /// </summary>
    public class MeasurementConversionColorCheckerToAM6i : IMeasurementConversion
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
            var contributingMeasurement = sourceMeasurement as ColorCheckerMeasurement;
            // A null argument also fails this "is not" test, so it throws here instead of failing
            // later when the geometries are read.
            if (sourceMeasurement is not ColorCheckerMeasurement)
            {
                throw new ArgumentException("Source measurement is not ColorChecker", "sourceMeasurement");
            }

            var geometry = Conversions.ToAM6i(new ColorChecker<R>(contributingMeasurement.Geometries), gloss);
            // The instrument type string formats to "AM6i level". Lookups elsewhere match
            // measurements by comparing this string with a factory's ToString().
            var returnMeasurement = new Measurement(
                sourceMeasurement.Name,
                string.Format("{0} level", "AM6i"),
                sourceMeasurement.InstrumentId,
                sourceMeasurement.Calibrated,
                geometry);

            return returnMeasurement;
        }
    }
}
