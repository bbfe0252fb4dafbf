using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Converts a Selvera800In measurement into an AM6iDiffuse8In measurement, built by the
    /// target factory.
    /// </summary>
    public class MeasurementConversionSelvera800InToAM6iDiffuse8In : IMeasurementConversion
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
            var dc800InMeasurement = sourceMeasurement as Selvera800InMeasurement;

            // The "as" cast gives null for any other type and for a null argument, so both throw
            // here before any conversion starts.
            if (dc800InMeasurement is null)
            {
                throw new ArgumentException("Source measurement is not a Selvera800InMeasurement");
            }

            var geometry = Conversions.ToAM6iDiffuse8In(new Selvera800In<R>(dc800InMeasurement.Geometries), gloss);
            // The aperture is not passed on, because the factory's CreateMeasurement takes only
            // the name, instrument id, calibration flag and geometry.
            var returnMeasurement = new AM6iDiffuse8InFactory().CreateMeasurement(dc800InMeasurement.Name, dc800InMeasurement.InstrumentId, dc800InMeasurement.Calibrated, geometry);
            return returnMeasurement;
        }       
    }
}
