/*
 * Converts an AM3 measurement to BYK solid 45 with the gloss value, then builds the result through
 * the factory, keeping name, instrument ID and calibration.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionAM3ToBykSolid45 : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AM3Measurement;
            // Null or non-AM3 sources both throw here.
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AM3");

            var solid45 = BYKSolid45Factory.Convert(new AM3<R>(measurement.Geometries), gloss);
            return new BYKSolid45Factory().CreateMeasurement(sourceMeasurement.Name, sourceMeasurement.InstrumentId, sourceMeasurement.Calibrated, solid45, null, null);
        }
    }
}
