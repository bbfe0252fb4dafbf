/*
 * Converts an AM6i measurement to AM6i diffuse 8 with the gloss value and builds the result
 * through its factory, keeping name, instrument ID and calibration flag.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionAM6iToAM6iDiffuse8In : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AM6iMeasurement;
            // A null source also fails the cast and throws.
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AM6i");

            var am6iDiffuse8in = Conversions.ToAM6iDiffuse8In(new AM6i<R>(measurement.Geometries), gloss);
            return new AM6iDiffuse8InFactory().CreateMeasurement(sourceMeasurement.Name, sourceMeasurement.InstrumentId, sourceMeasurement.Calibrated, am6iDiffuse8in, null, null);
        }
    }
}
