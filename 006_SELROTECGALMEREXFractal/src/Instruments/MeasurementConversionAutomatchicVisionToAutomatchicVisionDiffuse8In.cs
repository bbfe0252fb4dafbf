/*
 * Converts an AutomatchicVision measurement to its diffuse 8 form with the gloss value and builds
 * the result through the matching factory, keeping name, instrument ID and calibration flag.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionAutomatchicVisionToAutomatchicVisionDiffuse8In : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AutomatchicVisionMeasurement;
            // A null source also fails the cast and throws here.
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AutomatchicVision");

            var am6iDiffuse8in = Conversions.ToAutomatchicVisionDiffuse8In(new AutomatchicVision<R>(measurement.Geometries), gloss);
            return new AutomatchicVisionDiffuse8InFactory().CreateMeasurement(sourceMeasurement.Name, sourceMeasurement.InstrumentId, sourceMeasurement.Calibrated, am6iDiffuse8in, null, null);
        }
    }
}
