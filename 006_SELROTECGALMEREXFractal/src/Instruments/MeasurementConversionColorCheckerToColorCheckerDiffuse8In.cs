using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Converts a ColorChecker measurement into a plain Measurement tagged with the
    /// ColorCheckerDiffuse8In instrument type.
    /// </summary>
    public class MeasurementConversionColorCheckerToColorCheckerDiffuse8In : IMeasurementConversion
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
            var measurement = sourceMeasurement as ColorCheckerMeasurement;

            // A null argument also fails this type test, so it throws here before the geometries
            // are read.
            if (sourceMeasurement is not ColorCheckerMeasurement)
            {
                throw new ArgumentException("Source measurement is not ColorChecker");
            }

            var geometry = Conversions.ToColorCheckerDiffuse8In(new ColorChecker<R>(measurement.Geometries), gloss);
            // The instrument type is set to ColorCheckerDiffuse8InFactory's ToString(). It must
            // match that string, because UpdatePanels and MaisaiMeasurement find measurements by
            // string comparison.
            var returnMeasurement = new Measurement(
                sourceMeasurement.Name,
                new ColorCheckerDiffuse8InFactory().ToString(),
                sourceMeasurement.InstrumentId,
                sourceMeasurement.Calibrated,
                geometry);

            return returnMeasurement;
        }       
    }
}
