/*
 * Turns an AM3 measurement into an AM3 diffuse 8 measurement with the given gloss, keeping name,
 * instrument ID and calibration flag.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionAM3ToAM3Diffuse8In : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AM3Measurement;
            // A null source also fails the cast, so it throws here as well.
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AM3");

            var am3Diffuse8In = Conversions.ToAM3Diffuse8In(new AM3<R>(measurement.Geometries), gloss);
            return new AM3Diffuse8InFactory().CreateMeasurement(sourceMeasurement.Name, sourceMeasurement.InstrumentId, sourceMeasurement.Calibrated, am3Diffuse8In, null, null);
        }
    }
}
