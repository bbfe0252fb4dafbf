/*
 * Turns an AM3 measurement into a ColorCheckerMeasurement using the gloss value, keeping name,
 * instrument ID and calibration flag.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionAM3ToColorChecker : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AM3Measurement;
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AM3");

            var checker = Conversions.ToColorChecker(new AM3<R>(measurement.Geometries), gloss);
            // Visual coarseness is not passed, so it takes the constructor default of -1.
            return new ColorCheckerMeasurement(sourceMeasurement.Name, sourceMeasurement.InstrumentId, sourceMeasurement.Calibrated, checker);
        }
    }
}
