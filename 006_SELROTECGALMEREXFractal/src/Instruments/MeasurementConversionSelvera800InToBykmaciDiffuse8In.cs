using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Converts a Selvera800In measurement into a BYKmaciDiffuse8In measurement, built by the
    /// target factory.
    /// </summary>
    public class MeasurementConversionSelvera800InToBykmaciDiffuse8In : IMeasurementConversion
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
            Selvera800InMeasurement selveraMeasurement = sourceMeasurement as Selvera800InMeasurement;
            // The "as" cast gives null for any other type and for a null argument, so both throw
            // here before any conversion starts.
            if (selveraMeasurement == null)
            {
                throw new ArgumentException("Source measurement is not a Selvera800InMeasurement");
            }

            var geometry = Conversions.ToBYKmaciDiffuse8In(new Selvera800In<R>(selveraMeasurement.Geometries), gloss);
            // The source aperture is dropped, because the factory's CreateMeasurement has no
            // aperture argument.
            var returnMeasurement = new BYKmaciDiffuse8InFactory().CreateMeasurement(selveraMeasurement.Name, selveraMeasurement.InstrumentId, selveraMeasurement.Calibrated, geometry);
            return returnMeasurement;
        }       
    }
}
