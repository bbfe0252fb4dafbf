/*
 * Converts an AutomatchicVision measurement to AM6i geometries with the gloss value and wraps them
 * in a new AM6iMeasurement with the same name, instrument ID and calibration.
 */
using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionAutomatchicVisionToAM6i : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AutomatchicVisionMeasurement;
            // Null and other source types both throw here.
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AutomatchicVision");

            var am6i = Conversions.ToAM6i(new AutomatchicVision<R>(measurement.Geometries), gloss);
            return new AM6iMeasurement(measurement.Name, measurement.InstrumentId, measurement.Calibrated, new AM6i<R>(am6i));
        }
    }
}
