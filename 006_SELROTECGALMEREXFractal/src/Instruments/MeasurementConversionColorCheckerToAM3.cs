using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Converts a ColorChecker measurement into an AM3 measurement using Conversions.ToAM3 and the
    /// given gloss value.
    /// </summary>
    public class MeasurementConversionColorCheckerToAM3 : IMeasurementConversion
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

            // The type test runs after the "as" cast. For a null argument the "is not" test is
            // true, so null also ends up in this exception.
            if (sourceMeasurement is not ColorCheckerMeasurement)
            {
                throw new ArgumentException("Source measurement is not ColorChecker");
            }

            var geometry = Conversions.ToAM3(new ColorChecker<R>(contributingMeasurement.Geometries), gloss);
            // Only the name, instrument id and calibration flag are copied from the source. The
            // geometry comes from the conversion.
            var returnMeasurement = new AM3Measurement(
                sourceMeasurement.Name,
                sourceMeasurement.InstrumentId,
                sourceMeasurement.Calibrated,
                geometry);

            return returnMeasurement;
        }
    }
}
