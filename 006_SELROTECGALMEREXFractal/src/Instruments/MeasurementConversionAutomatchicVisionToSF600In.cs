/*
 * Converts an AutomatchicVision measurement to SF600 geometry with the gloss value, always using
 * the factory's default aperture and keeping name, instrument ID and calibration.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionAutomatchicVisionToSF600In : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AutomatchicVisionMeasurement;
            // A null source also fails the cast and throws here.
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AutomatchicVision");

            var dc800 = Conversions.ToSF600In(new AutomatchicVision<R>(measurement.Geometries), gloss);
            return new SF600InMeasurement(measurement.Name, measurement.InstrumentId, measurement.Calibrated, new SF600In<R>(dc800), SF600InFactory.DefaultAperture);
        }
    }
}
