/*
 * Turns an AM6i measurement into a ColorCheckerMeasurement using the gloss value, keeping name,
 * instrument ID and calibration flag.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionAM6iToColorChecker : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AM6iMeasurement;
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AM6i");

            var checker = Conversions.ToColorChecker(new AM6i<R>(measurement.Geometries), gloss);
            // No visual coarseness is passed, so the result holds -1.
            return new ColorCheckerMeasurement(sourceMeasurement.Name, sourceMeasurement.InstrumentId, sourceMeasurement.Calibrated, checker);
        }
    }
}
