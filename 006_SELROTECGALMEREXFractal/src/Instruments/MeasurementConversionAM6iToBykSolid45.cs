/*
 * Converts an AM6i measurement to BYK solid 45 with the gloss value, then builds the result
 * through the factory, keeping name, instrument ID and calibration.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionAM6iToBykSolid45 : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AM6iMeasurement;
            // Null and non-AM6i sources both throw here.
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AM6i");

            var solid45 = BYKSolid45Factory.Convert(new AM6i<R>(measurement.Geometries), gloss);
            return new BYKSolid45Factory().CreateMeasurement(sourceMeasurement.Name, sourceMeasurement.InstrumentId, sourceMeasurement.Calibrated, solid45, null, null);
        }
    }
}
